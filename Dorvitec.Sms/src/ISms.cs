/*
 * Contract that each SMS provider plug-in implements. Credentials are set through Account and
 * Password, and IsInitialized and IsLogin report the state left by the Initialize, Login, Logout
 * and Uninitialize calls. It also covers sending to one or many numbers and querying balance,
 * signature and length limits; the meaning of the returned strings and ints is left to each
 * implementation.
 */
using System;
using System.Collections.Generic;

namespace Dorvitec.Sms
{
    /// <summary>
    /// 短信接入接口，各短信服务商插件实现
    /// </summary>
    public interface ISms
    {
        /// <summary>
        /// 帐号
        /// </summary>
        string Account { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// content is typed Object, so each provider decides what it accepts, and sendtime is
        /// passed as text.
        /// </summary>
        string SendMessage(string mobile, Object content, string sendtime);
        string SendMessage(List<string> lsMobile, Object content, string sendtime);
        string ModifyPassword(string newPassword);
        string ReceiveMessage();
        int GetSignLength();
        int GetCorpID();
        UserInfo GetUserInfo();
        int GetMobileWordCount();
        int GetPhoneWordCount();
        int Initialize();
        int Uninitialize();
        int Login();
        int Logout();
        bool IsInitialized { get; }
        bool IsLogin { get; }
        /// <summary>
        /// Takes its own corp id and credentials rather than using the Account and Password
        /// properties.
        /// </summary>
        decimal GetBalance(string corpID, string username, string password);
    }
}
