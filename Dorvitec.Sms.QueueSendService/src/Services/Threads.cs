/*
 * Runs the sending loop for the life of the thread: one SmsQueue pass for today's date, then a
 * wait of Interval seconds.
 */
using System;
using Torvoza.Core;
using System.Threading;

namespace Dorvitec.Services
{
    class Threads
    {
        /// <summary>
        /// 发送短信线程
        /// </summary>
        public static void SendThread()
        {
            // Interval is read only once, so changing it in the ini file takes effect only after a
            // restart.
            int interval = Configure.ConfigData.Interval * 1000;
            // Example: Interval 30 gives 30000 ms, while a missing value gives 0 and so 1000 ms.
            if (interval == 0) interval = 1000;

            while (true)
            {
                SmsQueue.DoSend(DateTime.Today);

                System.Threading.Thread.Sleep(interval);
            }
        }

    }
}
