/*
 * Exposes the SMS birthday service's configuration through ApplicationSettingsBase. Each property
 * reads its value from the settings store by a string key and falls back to the
 * DefaultSettingValue attribute when the .config has no entry. Every value is read-only and
 * application-scoped except SmsLastSendTime, which is user-scoped and written back on each
 * assignment. Send type, day, lead days and times are kept as strings, so whoever reads them must
 * parse and range-check them.
 */
namespace Dorvitec.Sms.SendService
{
    /// <summary>
    /// 服务设置，取自程序的 .config；SmsLastSendTime 为用户设置，赋值即保存
    /// </summary>
    public sealed class OptionsSettings : global::System.Configuration.ApplicationSettingsBase
    {
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SmsSendService")]
        public string ServiceName
        {
            // The indexer key must match the property name exactly, because
            // ApplicationSettingsBase looks the setting up by that name and throws if no such
            // property exists.
            get { return ((string)(this["ServiceName"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dorvitec短信模板生日发送服务")]
        public string ServiceDisplayName
        {
            get { return ((string)(this["ServiceDisplayName"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("按短信模板定时给生日会员发送短信")]
        public string ServiceDescription
        {
            get { return ((string)(this["ServiceDescription"])); }
        }

        /// <summary>
        /// 发送方式：1 每月SmsSendDay1日发送当月生日会员，2 提前SmsSendBeforeDays天发送
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string SmsSendType
        {
            // Kept as text ("1" or "2" per the summary above); nothing here checks that the value
            // is one of those.
            get { return ((string)(this["SmsSendType"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string SmsSendDay1
        {
            // A day of the month kept as text with default "1"; no parsing or range check happens
            // here.
            get { return ((string)(this["SmsSendDay1"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public string SmsSendBeforeDays
        {
            // Default "3"; like the other numeric settings, it reaches the caller as an unparsed
            // string.
            get { return ((string)(this["SmsSendBeforeDays"])); }
        }

        /// <summary>
        /// 发送时间(HH:mm)，发送方式1
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("09:00")]
        public string SmsSendTime1
        {
            get { return ((string)(this["SmsSendTime1"])); }
        }

        /// <summary>
        /// 发送时间(HH:mm)，发送方式2
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("09:00")]
        public string SmsSendTime2
        {
            get { return ((string)(this["SmsSendTime2"])); }
        }

        /// <summary>
        /// 短信模板名称(Sms_MessageTemplate.Name)
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("生日祝福")]
        public string SmsTemplateName
        {
            get { return ((string)(this["SmsTemplateName"])); }
        }

        /// <summary>
        /// 只发送已发卡(Posted)的会员
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePostedVip
        {
            // The cast works because the property is declared bool, so the settings infrastructure
            // converts the default text "False" to a bool.
            get { return ((bool)(this["UsePostedVip"])); }
        }

        /// <summary>
        /// 上次发送时间
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SmsLastSendTime
        {
            get { return ((string)(this["SmsLastSendTime"])); }
            set
            {
                // Because this is the only user-scoped setting, it is the only value here that
                // Save writes back.
                this["SmsLastSendTime"] = value;
                // Saving inside the setter makes every assignment write the user config file at
                // once, with no separate Save call needed.
                this.Save();
            }
        }
    }
}
