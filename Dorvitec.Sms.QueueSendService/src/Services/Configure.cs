using System;

namespace Dorvitec.Services
{
    public class Configure
    {
        //服务名称
        public const string ServiceName = "DorvitecSmsQueueSendService";

        //全局配置数据
        public static ConfigData ConfigData = new ConfigData();

        /// <summary>
        /// 获取程序运行的根目录
        /// </summary>
        /// <returns></returns>
        public static string GetBaseDirectory()
        {
            // For a service this is the folder of the executable, not the working directory, which
            // is the system folder; nor the AppDomain's base, which under installutil is its own.
            return System.IO.Path.GetDirectoryName(typeof(Configure).Assembly.Location);
        }
    }
}
