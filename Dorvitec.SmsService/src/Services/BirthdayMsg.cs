/*
 * Sends the day's birthday SMS messages: it loads the member rows whose birth month and day match
 * today and whose Flag is unset, fills the message template from each row, and sends the text to
 * the row's mobile number through the Dorvitec.Sms client. A static flag keeps a second call from
 * starting while one is running. Each stage is appended to a per-date log through Utils.WriteLog,
 * and every setting is read through Configure.ConfigData.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dorvitec.TDataAccess;
using Dorvitec.TIDataAccess;
using Dorvitec.Sms;
using Dorvitec.Sms.Settings;

namespace Dorvitec.Services
{
    /// <summary>
    /// 会员生日短信处理类
    /// </summary>
    public class BirthdayMsg
    {
        private static bool running = false;

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="Date">指定发送日期</param>
        public static void DoSend(DateTime Date)
        {
            // A call made while another is in progress returns at once and logs nothing.
            if (running == true)
            {
                return;
            }
            running = true;
            // One log file per send date, named SS followed by Date as yyyyMMdd; Date is used only
            // here.
            string file = string.Format("{0}\\SS{1}.log", Configure.ConfigData.LogDir, Date.ToString("yyyyMMdd"));
            try
            {
                Utils.WriteLog(file, "开始执行会员生日短信发送。");
                string cnn = Configure.ConfigData.ConnectionString;
                if (string.IsNullOrEmpty(cnn))
                {
                    Utils.WriteLog(file, "数据库连接字符串不存在，终止操作。");
                    // This return still passes through the finally block, so the running flag is
                    // cleared.
                    return;
                }
                DateTime begin = DateTime.Now;
                int successCount = 0;
                int errorCount = 0;
                using (SqlConnection cn = new SqlConnection(cnn))
                {
                    cn.Open();

                    Utils.WriteLog(file, "正在整理符合生日条件的VIP数据。");
                    // Month and day come from the current day, not from Date, and the year is
                    // ignored, so members of any birth year match.
                    DateTime today = DateTime.Today;
                    DataTable dt = new DataTable();
                    string query = @"SELECT * FROM CustomerVip 
                            WHERE (Flag IS NULL OR Flag=0) AND DATEPART(MONTH,BirthDate)=@Month AND DATEPART(DAY,BirthDate)=@Day";
                    SqlCommand cmd = new SqlCommand(query, cn);
                    cmd.Parameters.AddWithValue("@Month", today.Month);
                    cmd.Parameters.AddWithValue("@Day", today.Day);
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(dt);
                    foreach (DataRow row in dt.Rows)
                    {
                        string msg = Configure.ConfigData.MsgTemplate;
                        // Without both braces the template is sent as it stands.
                        if (msg.Contains("{") && msg.Contains("}"))
                        {
                            // Only the values 男 and 女 become a form of address; any other sex
                            // value is used as is.
                            string strCallName = Torvoza.Core.ConvertService.ConvertToString(row["sex"]).Trim();
                            switch (strCallName)
                            {
                                case "男": strCallName = "先生"; break;
                                case "女": strCallName = "女士"; break;
                            }
                            // Month is not padded but day is, so the fifth of March gives 3月05日.
                            msg = msg.Replace("{当前日期}", today.ToString("yyyy年M月dd日"))
                                .Replace("{当前月日}", today.ToString("M月dd日"))
                                .Replace("{姓名}", Torvoza.Core.ConvertService.ConvertToString(row["Name"]).Trim())
                                .Replace("{称谓}", strCallName);
                            foreach (DataColumn col in dt.Columns)
                            {
                                // Column placeholders must be written in lower case, such as
                                // {mobiletel}, because the column name is lowered before matching.
                                msg = msg.Replace("{" + col.ColumnName.ToLower() + "}", Torvoza.Core.ConvertService.ConvertToString(row[col.ColumnName]).Trim());
                            }
                        }
                        string mob = Torvoza.Core.ConvertService.ConvertToString(row["MobileTel"]);
                        // Rows without a mobile number are skipped and count as neither success
                        // nor failure.
                        if (!string.IsNullOrEmpty(mob))
                        {
                            string account = AccountSettings.SmsAccount;
                            string password = TCommons.TSecurity.Decode(AccountSettings.SmsPassword);
                            int providerID = AccountSettings.SmsProviderID;
                            IDataAccess dataAccess = new DataAccess(Configure.ConfigData.ConnectionString, DataAccessStruct.DatabaseType.SQLSERVER);
                            ISms sms = Dorvitec.Sms.Utils.NewSms(dataAccess, providerID, account, password, true);
                            // A failed send only raises the error count, and the loop goes on to
                            // the next member.
                            try
                            {
                                sms.SendMessage(mob, msg, "");
                                successCount++;
                            }
                            catch
                            {
                                errorCount++;
                            }
                        }
                    }
                    Utils.WriteLog(file, string.Format("执行VIP生日短信发送完毕，成功{0}条，失败{1}条。耗时{2}。", successCount, errorCount, DateTime.Now - begin));
                }
            }
            catch (Exception ex)
            {
                // An error outside the per-message try, such as a failed connection or query, ends
                // the run, and the counts are not logged.
                Utils.WriteLog(file, string.Format("执行VIP生日短信发送失败，{0}。", ex.Message));
            }
            finally
            {
                Utils.WriteLog(file, "=====================================================");
                // Clearing the flag here lets the next scheduled call run even after a failure.
                running = false;
            }
        }
    }
}
