/*
 * Reads the service's settings from the Config section of the ini file through
 * Utils.GetConfigString. Nothing is cached, so each property read goes back to the file and picks
 * up edits made to it since. Interval falls back to 0 when the key is missing or not a number, and
 * both install names fall back to Configure.ServiceName when the value is blank.
 */
using Torvoza.Core;

namespace Dorvitec.Services
{
    public class ConfigData
    {
        /// <summary>
        /// 时间间隔，单位为：秒
        /// </summary>
        public int Interval
        {
            get { 
              int i=0;
              // TryParse leaves i at 0 for a missing or non-numeric value, so "abc" gives 0, which
              // Threads.SendThread then turns into a one-second wait.
              int.TryParse(Utils.GetConfigString("Interval"),out i);
              return i;
            }
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return Utils.GetConfigString("ConnectionString");
            }
        }

        /// <summary>
        /// 日志目录
        /// </summary>
        public string LogDir
        {
            get
            {
                return Utils.GetConfigString("LogDir");
            }
        }

        /// <summary>
        /// 服务显示名称
        /// </summary>
        public string InstallServiceDisplayName
        {
            get
            {
                string str = Utils.GetConfigString("InstallServiceDisplayName");

                // GetProfileString returns an empty string for a missing key, so a missing key and
                // a blank value both fall back to the constant.
                if (string.IsNullOrEmpty(str))
                {
                    return Configure.ServiceName;
                }
                return str;
            }
        }

        /// <summary>
        /// 服务名称
        /// </summary>
        public string InstallServiceName
        {
            get
            {
                string str = Utils.GetConfigString("InstallServiceName");

                if (string.IsNullOrEmpty(str))
                {
                    return Configure.ServiceName;
                }

                return str;
            }
        }
    }
}
