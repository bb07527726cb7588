/*
 * Exposes the service settings as properties, each read from the Config section of the ini file
 * through Utils.GetConfigString on every access, so edits take effect at the next read. Empty text
 * settings fall back to the constants in Configure.
 */
namespace Dorvitec.Services {
    /// <summary>
    /// 读取配置参数
    /// </summary>
    public class ConfigData {
        /// <summary>
        /// 短信发送时间:小时
        /// </summary>
        public int Hour {
            get {
                int val = 0;
                // A missing or non-numeric value leaves val at 0, so an unset time means midnight.
                int.TryParse(Utils.GetConfigString("Hour"), out val);
                return val;
            }
        }

        /// <summary>
        /// 短信发送时间:分钟
        /// </summary>
        public int Minute {
            get {
                int val = 0;
                int.TryParse(Utils.GetConfigString("Minute"), out val);
                return val;
            }
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString {
            get {
                return Utils.GetConfigString("ConnectionString");
            }
        }

        /// <summary>
        /// 日志目录
        /// </summary>
        public string LogDir {
            get {
                return Utils.GetConfigString("LogDir");
            }
        }

        /// <summary>
        /// 消息发送模板
        /// </summary>
        public string MsgTemplate {
            get {
                // An empty value falls back to the default template, which uses the {姓名}, {称谓} and
                // {当前月日} placeholders.
                var val = Utils.GetConfigString("MsgTemplate");
                if (string.IsNullOrEmpty(val))
                {
                    return Configure.MsgTemplate;
                }
                else
                {
                    return val;
                }
            }
        }

        /// <summary>
        /// 安装服务显示名称
        /// </summary>
        public string InstallServiceDisplayName {
            get {
                var name = Utils.GetConfigString("InstallServiceDisplayName");
                // Both service names fall back to the same constant when unset.
                if (string.IsNullOrEmpty(name)) { return Configure.ServiceName; }
                return name;
            }
        }

        /// <summary>
        /// 安装服务名
        /// </summary>
        public string InstallServiceName {
            get {
                var name = Utils.GetConfigString("InstallServiceName");
                if (string.IsNullOrEmpty(name)) { return Configure.ServiceName; }
                return name;
            }
        }
    }
}
