using System;

namespace Dorvitec.Services
{
    /// <summary>
    /// 配置数据管理
    /// </summary>
    public class Configure
    {
        /// <summary>
        /// 服务名
        /// </summary>
        public const string ServiceName = "Dorvitec.SmsService";

        /// <summary>
        /// 消息发送模板
        /// </summary>
        public const string MsgTemplate = "尊敬的{姓名}{称谓}，{当前月日}是您的生日，恭祝你生日快乐！";

        /// <summary>
        /// 配置文件信息
        /// </summary>
        public static ConfigData ConfigData = new ConfigData();

        /// <summary>
        /// 获取程序启动的目录
        /// </summary>
        /// <returns>程序的启动目录</returns>
        public static string GetBaseDirectory()
        {
            // The executable's folder, not the working directory, which may differ; nor the
            // AppDomain's base, which under installutil is installutil's own folder.
            return System.IO.Path.GetDirectoryName(typeof(Configure).Assembly.Location);
        }
    }
}
