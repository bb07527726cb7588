/*
 * Entry point that passes one SmsService instance to ServiceBase.Run so it runs as a Windows
 * service.
 */
using System.ServiceProcess;
using Dorvitec.Services;

namespace Dorvitec.Sms.QueueSendService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new SmsService()};

            ServiceBase.Run(ServicesToRun);

        }
    }
}
