/*
 * Reads settings from an ini file named after Configure.ServiceName in the executable's folder
 * through the Win32 GetPrivateProfileString call, and appends timestamped lines to log files.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Dorvitec.Services
{
    /// <summary>
    /// 配置文件访问类
    /// </summary>
    public class Utils
    {
        #region -------------文件读取-------------
        /// <summary>
        /// ini文件读写，要导入的命名空间System.Runtime.InteropServices和System.Text;
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(
            string section,          //段落名
            string key,              //键名 
            string def,              //缺省值
            StringBuilder retVal,    //INI文件中键的字符串值
            int size,                //字符串长度
            string filePath          //INI文件路径及名字
            );

        /// <summary>
        /// 返回字符串值
        /// </summary>
        /// <param name="section">段落名</param>
        /// <param name="key">键名</param>
        /// <param name="size">长度</param>
        public static string GetProfileString(string section, string key, int size)
        {
            // The buffer holds at most size characters, so a longer value comes back cut short.
            StringBuilder temp = new StringBuilder(size);
            // An empty default means a missing key or file yields an empty string.
            GetPrivateProfileString(section, key, "", temp, size, string.Format("{0}\\{1}.ini", Configure.GetBaseDirectory(), Configure.ServiceName));
            return temp.ToString();
        }
        /// <param name="key">键名</param>
        public static string GetConfigString(string key)
        {
            // Every setting lives in the Config section with a 500-character limit.
            return GetProfileString("Config", key, 500);
        }

        #endregion

        /// <summary>
        /// 记录日志信息。
        /// </summary>
        /// <param name="file">日志文件路径。</param>
        /// <param name="content">记录内容。</param>
        public static void WriteLog(string file, string content)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("{0}:{1}", DateTime.Now, content));
            // AppendAllText creates the file when missing, but it throws if the directory does not
            // exist.
            File.AppendAllText(file, sb.ToString());
        }
    }
}
