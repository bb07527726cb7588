/*
 * Reads settings with the Win32 GetPrivateProfileString from an ini file that is named after
 * Configure.ServiceName and sits in the executable's folder. Also appends timestamped lines to log
 * files.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Dorvitec.Services
{
    public class Utils
    {
        #region 读取ini文件
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 读取服务ini配置文件中指定section、key的值。
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string GetProfileString(string section, string key, int size)
        {
            StringBuilder temp = new StringBuilder(size);
            // With the default "", a missing file, section or key all come back as an empty
            // string. The value is cut to size minus one characters, so 499 when called from
            // GetConfigString.
            GetPrivateProfileString(section, key, "", temp, size, string.Format("{0}\\{1}.ini", Configure.GetBaseDirectory(), Configure.ServiceName));
            return temp.ToString();
        }

        /// <summary>
        /// 获取config文件的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetConfigString(string key)
        {
            return GetProfileString("Config", key, 500);
        }

        #endregion

        #region 日志

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="content"></param>
        public static void WriteLog(string file, string content)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(string.Format("{0}:{1}", DateTime.Now, content));
            // AppendAllText creates the file when it does not exist, but the folder must already
            // exist.
            File.AppendAllText(file, str.ToString());
        }

        #endregion
    }
}
