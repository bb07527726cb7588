/*
 * Reads SMS account values from the DorvitecSms section of an INI file through the Win32
 * GetPrivateProfileString call. The file is read again on every property access, so edits to it
 * are picked up without a restart. The file is looked for in the application base directory first
 * and then in its sms subfolder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Dorvitec.Sms.Settings
{
    /// <summary>
    /// 短信帐号设置，读自 DorvitecSms.ini 的 [DorvitecSms] 节(程序目录，否则其 sms 目录)
    /// </summary>
    public class AccountSettings
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        private static string IniFile
        {
            get
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "\\DorvitecSms.ini";
                // The fallback path is returned without checking that it exists; when neither file
                // is present, the lookup below returns its empty default.
                return File.Exists(file) ? file : AppDomain.CurrentDomain.BaseDirectory + "\\sms\\DorvitecSms.ini";
            }
        }

        private static string GetValue(string key)
        {
            // The 500-character buffer includes the terminating null, so longer values come back
            // cut to 499 characters.
            StringBuilder sb = new StringBuilder(500);
            GetPrivateProfileString("DorvitecSms", key, "", sb, 500, IniFile);
            return sb.ToString();
        }

        /// <summary>
        /// 短信帐号
        /// </summary>
        public static string SmsAccount
        {
            get { return GetValue("SmsAccount"); }
        }

        /// <summary>
        /// 短信密码(TSecurity.Encode 加密)
        /// </summary>
        public static string SmsPassword
        {
            get { return GetValue("SmsPassword"); }
        }

        /// <summary>
        /// 短信服务商编号
        /// </summary>
        public static int SmsProviderID
        {
            get
            {
                int id = 0;
                // A missing or non-numeric entry leaves id at 0; for example, "abc" gives 0 and
                // "3" gives 3.
                int.TryParse(GetValue("SmsProviderID"), out id);
                return id;
            }
        }
    }
}
