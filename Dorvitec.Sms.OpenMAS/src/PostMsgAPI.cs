/*
 * Implements the Dorvitec.Sms.ISms contract on top of an OpenMas.Sms gateway client, with sending
 * as the working path and password change, receiving, user info and balance throwing instead. The
 * gateway URL and corporate ID come from an INI file, which is located on first use and read
 * through the Win32 profile API on each send. Account and password come from instance properties
 * that the caller sets. Each send parses the gateway's reply as an int; unless it is 1, an
 * Exception is thrown whose message is the raw reply, a line break and the errMsg text. The
 * lifecycle and login members do no work and report success.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Dorvitec.Sms.OpenMAS
{
    [System.ComponentModel.Category("Dorvitec.Sms")]
    [System.ComponentModel.Description("OpenMAS短信接入")]
    public class PostMsgAPI:Dorvitec.Sms.ISms
	{
        #region IniFile
        /// <summary>
        /// The path is resolved once per process. The first access picks DorvitecSms.ini in the
        /// application base directory if that file exists; otherwise it takes the path in the sms
        /// subfolder without checking that one exists. Later accesses return the cached path, so
        /// moving the file takes effect only after a restart.
        /// </summary>
        private static string SmsPlugsIniFile
        {
            get
            {
                if (string.IsNullOrEmpty(_SmsPlugsIniFile))
                {
                    if (System.IO.File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "\\DorvitecSms.ini"))
                        _SmsPlugsIniFile = System.AppDomain.CurrentDomain.BaseDirectory + "\\DorvitecSms.ini";
                    else
                        _SmsPlugsIniFile = System.AppDomain.CurrentDomain.BaseDirectory + "\\sms\\DorvitecSms.ini";
                }
                

                return _SmsPlugsIniFile;
            }
        }     
        /// <summary>
        /// Empty means the path is not yet resolved; the getter fills it on first use.
        /// </summary>
        private static string _SmsPlugsIniFile = string.Empty;
        #endregion

        #region In Api

        #region WritePrivateProfileString函数
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        #endregion

        #region GetPrivateProfileString函数
        /// <summary>
        /// 读取配置文件（ini）指定节点（[]）中指定关键字（=）的值
        /// </summary>
        /// <param name="section">[]</param>
        /// <param name="key">=</param>
        /// <param name="def">默认值</param>
        /// <param name="retVal">返回值</param>
        /// <param name="size">长度</param>
        /// <param name="filePath">路径</param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        public static extern int GetPrivateProfileString(string section, string key, string def,
            StringBuilder retVal, int size, string filePath);
        #endregion

        #region GetProfileString方法
        /// <summary>
        /// Reads the key under [section] in the resolved INI file. A missing key or file yields the
        /// empty default. The buffer holds size characters including the terminator, so a longer
        /// value is cut to size-1 characters.
        /// </summary>
        public static string GetProfileString(string section, string key,
                                                int size)
        {
            StringBuilder sb = new StringBuilder(size);
            GetPrivateProfileString(section, key, "", sb, size, SmsPlugsIniFile);

            return sb.ToString();
        }
        #endregion
        #endregion
        #region Property
        private static string OpenMasUrl
        {
            get
            {
                // This is read from the INI file on every access, so each send picks up edits
                // without a restart.
                return GetProfileString("DorvitecSms", "ServiceUrl", 500); //服务器URL
            }
        }

        private string _Account;
        /// <summary>
        /// 帐号
        /// </summary>
        public string Account
        {
            get { return _Account; }
            set { _Account = value; }
        }

        private string _Password;
        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        #endregion

        #region 常量定义
        const int MaxMobileNumber = 200;
        const int MaxMessageLength = 70;
        #endregion
        #region ISms implementers

        #region ModifyPassword
        /// <summary>
        /// ModifyPassword
        /// </summary>
        /// <param name="newPassword">新密码</param>
        /// <returns></returns>
        public string ModifyPassword(string newPassword)
        {
            // The return after the throw is only there for the compiler, which cannot see that
            // ThrowException has no path that returns.
            ThrowException("-1", "不支持密码修改");
            return "0";
        }
        #endregion

        #region ReceiveMessage
        /// <summary>
        /// ReceiveMessage
        /// </summary>
        /// <returns></returns>
        public string ReceiveMessage()
        {
            ThrowException("-1", "不支持信息接收");

            return "0";
        }
        #endregion

        #region GetSignLength
        /// <summary>
        /// GetSignLength 得到用户签名
        /// </summary>
        /// <returns></returns>
        public int GetSignLength()
        {
            UserInfo ui = GetUserInfo();

            if (string.IsNullOrEmpty(ui.Sign)) return 0;

            int len = ui.Sign.Length;
            if (len == 0)
                return 0;
            else
                return len + 2;
        }
        #endregion

        #region SendMessage
        /// <summary>
        /// SendMessage发送消息
        /// </summary>
        /// <param name="mobile">发送手机号码</param>
        /// <param name="content">内容</param>
        /// <param name="sendtime">发送时间:空格</param>
        /// <returns></returns>
        public string SendMessage(string mobile, object content, string sendtime)
        {
            // The corporate ID is read on each call. Account and password come from the
            // properties, which must be set before sending.
            string corpID = GetProfileString("DorvitecSms", "SmsCorpID", 500); //短信企业账号         
            string username = Account;
            string password = Password;

            // The client is created per call with the URL currently in the INI file. Content is
            // passed with a direct cast, so content that is not a string throws
            // InvalidCastException before the gateway is called.
            OpenMas.Sms oms = new OpenMas.Sms(OpenMasUrl);
            
            // Normalizes the number list: semicolons become commas and all spaces are removed. For
            // example, "a; b,c" becomes "a,b,c" and splits into three entries; a trailing comma
            // would leave an empty last entry.
            mobile = mobile.Replace(";", ",");
            mobile = mobile.Replace(" ", "");
            string[] smobile = mobile.Split(',');

            // Any gateway result other than 1 becomes an exception; on success an empty string is
            // returned.
            string ret = oms.SendMessage(smobile, (string)content, corpID, username, password);
            int code = 0;
            // A reply that is not an integer leaves code at 0, which errMsg reports with its
            // default text. For example, reply "-5" gives an exception message of "-5", a line
            // break and the text for -5.
            int.TryParse(ret, out code);
            if (code != 1)
            {
                ThrowException(ret, errMsg(code));
            }
            return "";
        }

        /// <summary>
        /// Same flow as the string overload, but the numbers are passed as given, with no separator
        /// or space cleanup; a null list throws on ToArray.
        /// </summary>
        public string SendMessage(List<string> lsMobile, object content, string sendtime)
        {
            string corpID = GetProfileString("DorvitecSms", "SmsCorpID", 500); //短信企业账号         
            string username = Account;
            string password = Password;

            OpenMas.Sms oms = new OpenMas.Sms(OpenMasUrl);


            string ret = oms.SendMessage(lsMobile.ToArray(), (string)content, corpID, username, password);
            int code = 0;
            int.TryParse(ret, out code);
            if (code != 1)
            {
                ThrowException(ret, errMsg(code));
            }
            return "";
        }
        #endregion
        
        #region GetCorpID
        /// <summary>
        /// GetCorpID
        /// </summary>
        /// <returns></returns>
        public int GetCorpID()
        {
            // Returns 0 without reading SmsCorpID; the send methods read that INI value
            // themselves.
            return 0;
        }
        #endregion

        #region GetUserInfo
        /// <summary>
        /// GetUserInfo
        /// </summary>
        /// <returns></returns>
        public UserInfo GetUserInfo()
        {
            ThrowException("-1", "不支持得到用户信息,使用其它方法");
            return new UserInfo();
        }
        #endregion

        #region GetMobileWordCount
        public int GetMobileWordCount()
        {
            // Reports the fixed limit of 70 characters per message to callers.
            return PostMsgAPI.MaxMessageLength;
        }
        #endregion

        #region GetPhoneWordCount
        public int GetPhoneWordCount()
        {
            //固话太多，无法确定
            return 56;
        }
        #endregion

        #region ThrowException
        /// <summary>
        /// 抛出异常
        /// </summary>
        private void ThrowException(string code, string info)
        {
            // The message holds the code, a line break (Environment.NewLine), then the text, so a
            // catcher can split the first line back out as the code.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(code);
            sb.Append(info);

            throw new System.Exception(sb.ToString());
        }
        #endregion
        #region IPlugImpl Members
        /// <summary>
        /// These lifecycle and login hooks do no work and return 0.
        /// </summary>
        public int Initialize()
        {
            return 0;
        }

        public int Uninitialize()
        {
            return 0;
        }
        #endregion
        #region ISmsImpl Members

        public int Login()
        {
            return 0;
        }

        public int Logout()
        {
            return 0;
        }

        /// <summary>
        /// Always reports true; assigned values are discarded. IsLogin below behaves the same way.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        public bool IsLogin
        {
            get
            {
                return true;
            }
            set
            {

            }
        }
        #endregion

        #endregion

        #region 
        /// <summary>
        /// Maps a gateway result code to message text, with 1 meaning success. Any unlisted code
        /// falls to the default, including 0 from a reply that could not be parsed.
        /// </summary>
        public string errMsg(int code)
        {
            string strMsg = "";

            switch (code)
            {
                case 1:
                    strMsg = "成功";
                    break;
                case -1:
                    strMsg = "没有订购该产品";
                    break;
                case -2:
                    strMsg = "企业代码，帐号和密码验证失败或是帐号被注销";
                    break;
                case -3:
                    strMsg = "手机号码为空";
                    break;
                case -4:
                    strMsg = "内容为空或含有非法字符";
                    break;
                case -5:
                    strMsg = "企业余额不足";
                    break;
                case -6:
                    strMsg = "请输入WebServices参数内容";
                    break;
                case -7:
                    strMsg = "登录成功";
                    break;
                case -8:
                    strMsg = "号码超过系统设置的每次批量提交的数量";
                    break;
                case -9:
                    strMsg = "消息字符超过系统设置的字符长度";
                    break;
                case -10:
                    strMsg = "账号余额不足";
                    break;
                case -100:
                    strMsg = "其它错误";
                    break;
                default:
                    strMsg = "未知错误";
                    break;
            }         

            return strMsg;
        }
        #endregion

        public decimal GetBalance(string corpID, string username, string password)
        {
            // Like ModifyPassword, ReceiveMessage and GetUserInfo, this always throws with code
            // "-1", so the return is never reached.
            ThrowException("-1", "不支持得到余额方法,使用其它方法");

            return 0;
        }
	}
}
