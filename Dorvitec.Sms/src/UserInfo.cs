namespace Dorvitec.Sms
{
    /// <summary>
    /// 短信用户信息
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 用户签名
        /// </summary>
        public string Sign;
    }
}
