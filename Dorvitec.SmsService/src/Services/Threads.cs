/*
 * Runs the daily send: an endless loop that re-reads the configured hour and minute about every
 * millisecond and calls BirthdayMsg.DoSend when the clock reaches them. The loop only ends when
 * the thread is aborted.
 */
using System;
using System.Threading;

namespace Dorvitec.Services
{
    /// <summary>
    /// 线程集中处理
    /// </summary>
    class Threads
    {
        /// <summary>
        /// 生日短信发送线程
        /// </summary>
        public static void SendThread()
        {
            DateTime RunDateTime = DateTime.MinValue;
            while (true)
            {
                int hour = Configure.ConfigData.Hour;
                int minute = Configure.ConfigData.Minute;
                Thread.Sleep(1);
                DateTime dt = DateTime.Now;
                // With Hour 9 and Minute 30 this is today at 09:30; storing it in RunDateTime
                // keeps the send from repeating during that minute, and changing the configured
                // time allows another run the same day.
                DateTime RightDateTime = dt.Date.Add(new TimeSpan(hour, minute, 0));
                if (RunDateTime != RightDateTime)
                {
                    if (hour == dt.Hour)
                    {
                        if (minute == dt.Minute)
                        {
                            BirthdayMsg.DoSend(dt.Date);
                            RunDateTime = RightDateTime;
                        }
                    }
                }
            }
        }

    }
}
