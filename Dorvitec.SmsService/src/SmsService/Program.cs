/*
 * Entry point that hands a single SmsService to ServiceBase.Run, which blocks while the service
 * runs.
 */
using System.ServiceProcess;

namespace Dorvitec.SmsService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new Services.SmsService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
