/*
 * Entry point that hands a single SendService instance to the Windows service control manager via
 * ServiceBase.Run.
 */
using System.ServiceProcess;

namespace Dorvitec.Sms.SendService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new SendService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
