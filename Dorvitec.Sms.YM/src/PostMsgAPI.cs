/*
 * Sends SMS through a web-service SDK client, with its connection settings read from an INI file
 * in the application folder. Every send first registers the serial number, key and password from
 * that file, then passes the serial number and key to each SDK call. A nonzero SDK result becomes
 * an Exception whose message holds the numeric code, a line break, and readable text from errMsg.
 * Lists of numbers go out in batches of up to 200, or one number at a time when the message is
 * longer than 500 characters. The login and initialization members are no-ops that report success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using Dorvitec.Sms;
using System.IO;
using System.Runtime.InteropServices;
using Dorvitec.Sms.YM.SmsAPIServer;

namespace Dorvitec.Sms.YM
{
    /// <summary>
    /// 亿美短信接入
    /// </summary>
    [Description("亿美短信接入")]
    [Category("Dorvitec.Sms")]
    public class PostMsgAPI : ISms
    {
        #region INI文件操作
        /// <summary>
        /// 写ini文件
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Reads one value from the plugin INI file into a buffer of the given size. A missing
        /// section or key yields an empty string, because the default passed is empty. Longer
        /// values are cut to fit the buffer.
        /// </summary>
        public static string GetProfileString(string section, string key , int size)
        {
            StringBuilder temp = new StringBuilder(size);
            GetPrivateProfileString(section, key, "", temp, size, SmsPlugsIniFile);
            return temp.ToString();
        }
        #endregion
        #region 配置文件
        /// <summary>
        /// 短信插件配置数据文件名
        /// </summary>
        private const string DorvitecSmsIni = "DorvitecSms.ini";
        private static string _SmsPlugsIniFile = string.Empty;
        /// <summary>
        /// The path is worked out once and cached for the rest of the process. The base-directory
        /// file wins if it exists; otherwise the sms subfolder path is used without checking that
        /// it exists.
        /// </summary>
        private static string SmsPlugsIniFile
        {
            get
            {
                if (string.IsNullOrEmpty(_SmsPlugsIniFile))
                {
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + DorvitecSmsIni))
                    {
                        _SmsPlugsIniFile = AppDomain.CurrentDomain.BaseDirectory + @"\" + DorvitecSmsIni;
                    }
                    else
                    {
                        _SmsPlugsIniFile = AppDomain.CurrentDomain.BaseDirectory + @"\sms\" + DorvitecSmsIni;
                    }
                }
                return _SmsPlugsIniFile;
            }
        }
        #endregion
        const int MaxMobileNumber = 200;
        const int MaxMessageLength = 500;
        /// <summary>
        /// A single SDK client per instance, shared by registration, sending and balance calls.
        /// </summary>
        SDKService sms = new SDKService();
        private string _Account;
        private string _Password;
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                _Account = value;
            }
        }
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                this._Password = value;
            }
        }
        /// <summary>
        /// 亿美短信服务,不支持密码修改
        /// </summary>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public string ModifyPassword(string newPassword)
        {
            ThrowException("-1", "不支持密码修改");
            return "0";
        }
        /// <summary>
        /// 亿美短信服务,不支持信息接收
        /// </summary>
        /// <returns></returns>
        public string ReceiveMessage()
        {
            ThrowException("-1", "不支持信息接收");

            return "0";
        }
        //
        // 摘要:
        //     获得签名长度,如果发送时,使用强制签名而且最终发送的内容字符串也没有包含前缀签名,则调用此方法计
        //     算出签名字符串的长度
        //
        // 返回结果:
        //     返回签名长度
        public int GetSignLength()
        {
            // The result is the sign length plus 2. For example, a 4-character sign gives 6, and a
            // null or empty sign gives 0.
            UserInfo ui = this.GetUserInfo();
            if (string.IsNullOrEmpty( ui.Sign))
                return 0;
            int length = ui.Sign.Length;
            if(length==0)
                return 0;
            else
                return  length+2;
        }
        /// <summary>
        /// 注册SDK
        /// </summary>
        private int Reg()
        {
            //本产品目前已以序列号码(SDK)方式接入，通过如下序列号，密码进行信息登录
            string SoftwareSerialNo=GetProfileString("DorvitecSms", "SoftwareSerialNo", MaxMessageLength);
			string Key=GetProfileString("DorvitecSms", "Key", MaxMessageLength);
			string Serialpass=GetProfileString("DorvitecSms", "Serialpass", MaxMessageLength);
            // The three INI values are read again on every call, so edits to the file take effect
            // on the next send. The value size limit reuses MaxMessageLength, so each value holds
            // at most 500 characters.
            int nResult = sms.registEx(SoftwareSerialNo, Key, Serialpass);
            //注册SDK的结果判断，如果非0，则出现错误，需要参见返回错误号对照表查询相应错误
            switch (nResult)
            {
                case 0:
                    //success
                    break;
                case 999:
                    //操作频繁
                    break;
                default:
                    ThrowException(nResult.ToString(), errMsg(nResult));
                    break;
            }
            return nResult;
        }
        /// <summary>
        /// Registers again on every call, then sends one message to a single number. It returns an
        /// empty string on success, and a nonzero SDK result throws.
        /// </summary>
        public string SendMessage(string mobile, Object content, string sendtime)
        {
            //注册SDK
            this.Reg();
            string SoftwareSerialNo=GetProfileString("DorvitecSms", "SoftwareSerialNo", MaxMessageLength);
			string Key=GetProfileString("DorvitecSms", "Key", MaxMessageLength);
            //发送信息,返回结果
            string[] mobiles;
            mobiles = new string[] { mobile };
            // The whole content is sent as given, with GBK named as the encoding. The length limit
            // is applied only in the list overload.
            int nResult = sms.sendSMS(SoftwareSerialNo, Key, "", mobiles, content.ToString(), "", "GBK", 5);
            if (nResult != 0)
            {
                ThrowException(nResult.ToString(), errMsg(nResult));
            }
            return "";
        }

        /// <summary>
        /// Text of more than 500 characters is sent one number at a time through the single-number
        /// overload, which registers again for each number. Shorter text goes out in batches of up
        /// to 200 numbers per SDK call.
        /// </summary>
        public string SendMessage(List<string> lsMobile, Object content, string sendtime)
        {
            //注册SDK
            this.Reg();
            string SoftwareSerialNo=GetProfileString("DorvitecSms", "SoftwareSerialNo", MaxMessageLength);
			string Key=GetProfileString("DorvitecSms", "Key", MaxMessageLength);

            // This direct cast throws InvalidCastException if content is not a string, even though
            // the single-number overload accepts any object.
            string msg =(string) content;
            if (msg.Length > MaxMessageLength)
            {
                //发送信息
                foreach (string mobile in lsMobile)
                {
                    SendMessage(mobile, content, sendtime);
                }
            }
            else
            {
                //发送信息,返回结果
                string[] mobiles;
                // A list of exactly 200 numbers also enters the loop and goes out as one batch.
                // For example, 450 numbers are sent as 200, then 200, then 50.
                if (lsMobile.Count >= MaxMobileNumber)
                {
                    // The batches are taken from a copy, so the caller's list stays as it was.
                    lsMobile = new List<string>(lsMobile);
                    //循环发送
                    while (lsMobile.Count >= 1)
                    {
                        int count = lsMobile.Count >= MaxMobileNumber ? MaxMobileNumber : lsMobile.Count;
                        mobiles = new string[count];
                        lsMobile.CopyTo(0, mobiles, 0, count);

                        int nResult = sms.sendSMS(SoftwareSerialNo, Key, "", mobiles, content.ToString(), "", "GBK", 5);
                        // A failed batch throws at once. Batches sent before it stay sent, and the
                        // numbers after it are never tried.
                        if (nResult != 0)
                        {
                            ThrowException(nResult.ToString(), errMsg(nResult));
                        }
                        // Removing the sent batch from the front of the copy is what ends the
                        // loop.
                        lsMobile.RemoveRange(0, count);

                    }
                }
                else
                {
                    //直接发送
                    mobiles = new string[lsMobile.Count];
                    // An empty list reaches this branch and is passed to the SDK as a zero-length
                    // array.
                    lsMobile.CopyTo(mobiles);
                    int nResult = sms.sendSMS(SoftwareSerialNo, Key, "", mobiles, content.ToString(), "", "GBK", 5);
                    if (nResult != 0)
                    {
                        ThrowException(nResult.ToString(), errMsg(nResult));
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// 亿美短信服务,不支持此方法
        /// </summary>
        /// <returns></returns>
        public int GetCorpID()
        {
            return 0;
        }
        /// <summary>
        /// 亿美短信服务,不支持此方法
        /// </summary>
        /// <returns></returns>
        public UserInfo GetUserInfo()
        {
            // Every call throws, so the UserInfo after it is never returned.
            ThrowException("-1", "不支持得到用户信息,使用其它方法");
            return new UserInfo();
        }
        public int GetMobileWordCount()
        {
            return 70;
        }
        public int GetPhoneWordCount()
        {
            return 56;
        }


        /// <summary>
        /// Packs the SDK result code and its text into one message: the code goes on the first line
        /// and the text after it, so a caller can split the message on the first line break. A
        /// plain Exception is thrown, not a typed one.
        /// </summary>
        private void ThrowException(string code, string info)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine(code);
            msg.Append(info);
            throw new Exception(msg.ToString());
        }


        #region  ISms 成员
        /// <summary>
        /// These lifecycle members do no work and return 0. The only per-send setup is the
        /// registration in SendMessage.
        /// </summary>
        public int Initialize()
        {
            return 0;
        }
        public int Uninitialize()
        {
            return 0;
        }
        public int Login()
        {
            return 0;
        }
        public int Logout()
        {
            return 0;
        }
        /// <summary>
        /// Always reads true, and the setter throws away any value given to it. The same holds for
        /// IsLogin.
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
        /// <summary>
        /// Turns an SDK result code into readable text. Code 0 maps to the success text, and any
        /// code not listed falls to the default unknown-error text.
        /// </summary>
        public string errMsg(int code)
        {
            switch (code)
            {
                case 10:
                    return "客户端注册失败";
                case 17:
                    return "发送信息失败";
                case 18:
                    return "发送定时信息失败";
                case -1:
                    return "新密码长度不能大于6";
                case 303:
                    return "客户端网络故障";
                case 305:
                    return "服务器端返回错误，错误的返回值（返回值不是数字字符串）";
                case 307:
                    return "目标电话号码不符合规则，电话号码必须是以0、1开头";
                case 308:
                    return "新密码不是数字，必须是数字";
                case 997:
                    return "平台返回找不到超时的短信，该信息是否成功无法确定";
                case 998:
                    return "由于客户端网络问题导致信息发送超时，该信息是否成功下发无法确定";
                case 999:
                    return "操作频繁";
                case 0:
                    return "成功";
                default:
                    return "未知错误";
            }
        }
        //
        // 摘要:
        //     取余额
        //
        // 参数:
        //   corpID:
        //     企业登陆帐户
        //
        //   username:
        //     企业登陆名称
        //
        //   password:
        //     企业登陆口令
        //
        // 返回结果:
        //     余额
        public decimal GetBalance(string corpID, string username, string password)
        {
            // Uses only the serial number and key from the INI file, and does not register first.
            // The SDK balance is converted with a cast to decimal.
            string SoftwareSerialNo=GetProfileString("DorvitecSms", "SoftwareSerialNo", MaxMessageLength);
			string Key=GetProfileString("DorvitecSms", "Key", MaxMessageLength);
            return (decimal)sms.getBalance(SoftwareSerialNo,Key);
        }


    }
}
