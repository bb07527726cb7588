/*
 * Runs the scheduled birthday SMS job. It reads the send mode, day, lead time and clock times from
 * OptionsSettings, loads one message template, then polls every second for the configured minute.
 * On a match it builds a GUID-named work table of matching CustomerVip rows and, if the template
 * asks, fills point and stored-value balances through stored procedures. Each VIP row's columns
 * are substituted into the template's {ColumnName} placeholders, and the message is sent through
 * an ISms session opened and closed per recipient, then logged with SmsLog. Errors in a pass go to
 * a dated text file, and the connection is closed after every pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Dorvitec.TCommons;
using Dorvitec.TIDataAccess;
using static Dorvitec.TIDataAccess.DataAccessStruct;
using Dorvitec.Sms.Settings;
using System.Data;

namespace Dorvitec.Sms.SendService
{
    public class Threads
    {
        /// <summary>
        /// Null, DBNull and unparsable text all yield DateTime.MinValue, because TryParse leaves
        /// its out value at default(DateTime) on failure.
        /// </summary>
        public static DateTime ConvertToDateTime(object obj)
        {
            DateTime dtm = DateTime.MinValue;
            if (obj == null || obj == DBNull.Value)
                return dtm;
            DateTime.TryParse(obj.ToString(), out dtm);
            return dtm;
        }

       /// <summary>
       /// Loops forever and returns only when the send type is invalid or the template is missing
       /// or empty, which ends the worker thread.
       /// </summary>
       public static void SendThread()
       {
           OptionsSettings os = new OptionsSettings();
           int stype = 0;
           // Type 1 sends on a fixed day of each month to VIPs born in that month; type 2 sends
           // every day to VIPs whose birthday is beforedays ahead. A non-numeric setting parses to
           // 0 and stops the thread here.
           int.TryParse(os.SmsSendType, out stype);
           if (stype != 1 && stype != 2)
               return;

           // Failed parses leave 0: a day1 of 0 never equals a calendar day, so type 1 never
           // sends, and a beforedays of 0 targets today's birthdays.
           int day1 = 0;
           int.TryParse(os.SmsSendDay1, out day1);
           int beforedays = 0;
           int.TryParse(os.SmsSendBeforeDays, out beforedays);
           // Both times are compared as exact HH:mm strings, so they must be stored in 24-hour,
           // two-digit form such as 09:05.
           string time1 = os.SmsSendTime1;
           string time2 = os.SmsSendTime2;

           IDataAccess da = Util.NewDataAccess();
           da.ConnectionString = Configuration.GetConnectionString();

           string content = string.Empty;
           StringBuilder sbsql = new StringBuilder();
           sbsql.AppendLine("SELECT Content FROM Sms_MessageTemplate");
           sbsql.AppendLine("WHERE Name=@Name");
           CommandStruct cs = new CommandStruct();
           cs.CommandText = sbsql.ToString();
           cs.Parameters = new IDataParameter[]{
                da.AddParameter("Name", DataType.VarChar)
           };
           cs.Parameters[0].Value = os.SmsTemplateName;
           cs.CommandType = CommandType.Text;
           // The template is read once, before the loop, so later edits to it are not seen by this
           // loop.
           object obj = da.ExecuteScalar(cs);
           if (obj == DBNull.Value || obj == null)
               return;
           content = obj.ToString();
           if (string.IsNullOrEmpty(content))
               return;
           // Balance lookups run only when the template uses these placeholders. They match the
           // column aliases in the final SELECT, so the replacement loop fills them from the
           // computed balances.
           bool existsIntegral = content.Contains("{积分余额}");
           bool existsAmount = content.Contains("{储值余额}");
           string getIntegralFunc = "p_GetVipIntegral";
           string getAmountFunc = "p_GetVipAmount";
           // If the VIPGradeIntegralBase user table exists, the other pair of balance procedures
           // is used. Both pairs take the same three parameters.
           string selectObjectSql = "select count(1) from sysobjects where id = object_id(N'VIPGradeIntegralBase') and OBJECTPROPERTY(id, N'IsUserTable') = 1";
           if (Convert.ToInt32(da.ExecuteScalar(selectObjectSql)) > 0)
           {
               getIntegralFunc = "p_VipGetIntegral";
               getAmountFunc = "p_VipGetAmount";
           }
           string sql = string.Empty;
           while (true)
           {
               Thread.Sleep(1000);
               // ts is last send minus now, and Days truncates toward zero, so any send within the
               // past 24 hours gives 0 and the pass is skipped. Example: a send 23 hours ago gives
               // -23h, Days 0, skip; 25 hours ago gives Days -1, and the pass goes on. A MinValue
               // last send always passes.
               DateTime lastSendTime = ConvertToDateTime(os.SmsLastSendTime);
               TimeSpan ts = lastSendTime - DateTime.Now;
               if (ts.Days == 0)
                   continue;

               DataTable dt = null;
               DateTime dtm = DateTime.Now;
               try
               {
                   // Keeps one connection for all commands of the pass, which the GUID-named work
                   // tables rely on. The finally block switches this off, and it also runs when a
                   // case below uses continue.
                   da.ManualConnection = true;
                   string datatablename = Util.GetGuidString();
                   switch (stype)
                   {
                       case 1:
                           if (day1 != dtm.Day || time1 != dtm.ToString("HH:mm"))
                               continue;
                           // The send time is recorded before any query runs, so a pass that fails
                           // afterwards still blocks another attempt for the next 24 hours.
                           os.SmsLastSendTime = dtm.ToString();
                           // The builder still holds the template query. It is cleared and reused
                           // for the SELECT INTO that creates the work table with balance columns
                           // set to 0.
                           sbsql.Remove(0, sbsql.Length);
                           sbsql.AppendFormat("SELECT Vip,CAST(0 AS DECIMAL(18,2)) Integral,CAST(0 AS DECIMAL(18,2)) Amount INTO [{0}] FROM CustomerVip ", datatablename);
                           sbsql.AppendLine("WHERE ISNULL(Flag,0)=0");
                           // Flag must be null or 0; with UsePostedVip, only rows whose Posted is
                           // 1 are included.
                           if (os.UsePostedVip)
                           {
                               sbsql.AppendLine("AND ISNULL(Posted,0)=1");
                           }
                           sbsql.AppendLine("AND DATEPART(MONTH,BirthDate)=@Month");
                           cs = new CommandStruct();
                           cs.CommandText = sbsql.ToString();
                           cs.Parameters = new IDataParameter[]{
                                da.AddParameter("Month", DataType.Integer)
                           };
                           cs.Parameters[0].Value = dtm.Month;
                           cs.CommandType = CommandType.Text;
                           da.ExecuteNonQuery(cs);
                           break;
                       //提前几天发送的VIP
                       case 2:
                           // Type 2 ignores day1 and runs at time2 on every day.
                           if (time2 != dtm.ToString("HH:mm"))
                               continue;
                           // The target birthday is today plus beforedays and crosses month ends.
                           // Example: 28 January plus 5 days gives month 2, day 2.
                           DateTime dayafter = dtm.AddDays(beforedays);
                           os.SmsLastSendTime = dtm.ToString();
                           sbsql.Remove(0, sbsql.Length);
                           sbsql.AppendFormat("SELECT Vip,CAST(0 AS DECIMAL(18,2)) Integral,CAST(0 AS DECIMAL(18,2)) Amount INTO [{0}] FROM CustomerVip ", datatablename);
                           sbsql.AppendLine("WHERE ISNULL(Flag,0)=0");
                           if (os.UsePostedVip)
                           {
                               sbsql.AppendLine("AND ISNULL(Posted,0)=1");
                           }
                           sbsql.AppendLine("AND DATEPART(MONTH,BirthDate)=@Month AND DATEPART(DAY,BirthDate)=@Day");
                           cs = new CommandStruct();
                           cs.CommandText = sbsql.ToString();
                           cs.Parameters = new IDataParameter[]{
                                da.AddParameter("Month", DataType.Integer),                           
                                da.AddParameter("Day", DataType.Integer)
                           };
                           cs.Parameters[0].Value = dayafter.Month;
                           cs.Parameters[1].Value = dayafter.Day;
                           cs.CommandType = CommandType.Text;
                           da.ExecuteNonQuery(cs);
                           break;
                       default:
                           continue;
                   }
                   // The procedure writes per-VIP points, as of today's yyyy-MM-dd date, into a
                   // second GUID-named table. Its IntegralAmount is copied into the work table by
                   // Vip, and the table is then dropped. VIPs missing from it keep 0.
                   if (existsIntegral)
                   {
                       string tablename = Util.GetGuidString();
                       cs = new CommandStruct();
                       cs.CommandText = getIntegralFunc;
                       cs.Parameters = new IDataParameter[]{   
                            da.AddParameter("VipTable", DataType.VarChar),
                            da.AddParameter("EndDate", DataType.VarChar),
                            da.AddParameter("DataTable", DataType.VarChar)
                       };
                       cs.Parameters[0].Value = datatablename;
                       cs.Parameters[1].Value = dtm.ToString("yyyy-MM-dd");
                       cs.Parameters[2].Value = tablename;
                       cs.CommandType = CommandType.StoredProcedure;
                       da.ExecuteNonQuery(cs);
                       sql = string.Format(@"UPDATE A SET Integral=B.IntegralAmount 
                                                         FROM [{0}] A
                                                            INNER JOIN [{1}] B ON A.Vip=b.Vip
                                            ", datatablename, tablename);
                       da.ExecuteNonQuery(sql);
                       da.ExecuteNonQuery(Util.GetDropTmpTableString(tablename));
                   }
                   // Same pattern for stored value, copying B.Amount into the work table's Amount.
                   if (existsAmount)
                   {
                       string tablename = Util.GetGuidString();
                       cs = new CommandStruct();
                       cs.CommandText = getAmountFunc;
                       cs.Parameters = new IDataParameter[]{   
                            da.AddParameter("VipTable", DataType.VarChar),
                            da.AddParameter("EndDate", DataType.VarChar),
                            da.AddParameter("DataTable", DataType.VarChar)
                       };
                       cs.Parameters[0].Value = datatablename;
                       cs.Parameters[1].Value = dtm.ToString("yyyy-MM-dd");
                       cs.Parameters[2].Value = tablename;
                       cs.CommandType = CommandType.StoredProcedure;
                       da.ExecuteNonQuery(cs);
                       sql = string.Format(@"UPDATE A SET Amount=B.Amount 
                                                         FROM [{0}] A
                                                            INNER JOIN [{1}] B ON A.Vip=b.Vip
                                            ", datatablename, tablename);
                       da.ExecuteNonQuery(sql);
                       da.ExecuteNonQuery(Util.GetDropTmpTableString(tablename));
                   }
                   // Balances are exposed under the placeholder names, so they substitute like any
                   // other CustomerVip column. The work table is dropped once the rows are in
                   // memory.
                   sql = string.Format(@"SELECT a.*,b.Integral 积分余额,b.Amount 储值余额
                                        FROM CustomerVip a
                                            INNER JOIN [{0}] b ON a.Vip=b.Vip
                                ", datatablename);
                   dt = da.ExecuteQueryDataTable(sql);
                   da.ExecuteNonQuery(Util.GetDropTmpTableString(datatablename));
                   //初始化
                   string account = AccountSettings.SmsAccount;
                   string pwd = TSecurity.Decode(AccountSettings.SmsPassword);
                   int providerid = AccountSettings.SmsProviderID;
                   ISms isms = Utils.NewSms(da, providerid, account, pwd, true);
                   // Each row is a separate send and log entry. An exception for one recipient is
                   // recorded in its log, and the loop moves on to the next row.
                   foreach (DataRow row in dt.Rows)
                   {
                       string msg = content;
                       foreach (DataColumn col in dt.Columns)
                       {
                           // Every column is tried as a {ColumnName} placeholder, so the template
                           // can use any CustomerVip column by its exact name. DBNull values
                           // become empty text.
                           msg = msg.Replace("{" + col.ColumnName + "}", row[col].ToString());
                       }
                       string sendMsg = string.Empty;
                       try
                       {
                           // The session is opened only when needed and closed in finally after
                           // each message, so every recipient gets a fresh initialize and login.
                           if (!isms.IsInitialized)
                           {
                               isms.Initialize();
                           }
                           if (!isms.IsLogin)
                           {
                               isms.Login();
                           }
                           isms.SendMessage(row["mobiletel"].ToString(), msg, "");//发送信息
                       }
                       catch (Exception ex)
                       {
                           // A non-empty exception message marks the send as failed and becomes
                           // the log status.
                           sendMsg = ex.Message;
                       }
                       finally
                       {
                           if (isms.IsLogin)
                           {
                               isms.Logout();
                           }
                           if (isms.IsInitialized)
                           {
                               isms.Uninitialize();
                           }
                           // Logging runs in finally, so an entry is written whether or not the
                           // send succeeded. An exception during teardown or logging escapes to
                           // the outer catch and ends the rest of the pass.
                           SmsLog log = new SmsLog();
                           {
                               log.user = "AutoSend";
                               log.tel = row["mobiletel"].ToString();
                               log.vip = Utils.ParseString(row["vip"]);
                               log.vipName = Utils.ParseString(row["name"]);
                               log.msg = msg;
                               log.succeed = string.IsNullOrEmpty(sendMsg);
                               log.smsType = "";
                               log.status = string.IsNullOrEmpty(sendMsg) ? "发送成功" : sendMsg;
                               log.account = isms.Account;
                               SmsLog.WriteMsgLog(da, log);
                           }
                       }
                   }
               }
               catch (Exception ex)
               {
                   // Errors from the whole pass are appended to yyyyMMddException.txt for the
                   // current day, in the directory returned by Util.GetDirectoryName.
                   string txtName = string.Format("{0}\\{1}Exception.txt", Util.GetDirectoryName(), DateTime.Today.ToString("yyyyMMdd"));
                   System.IO.StreamWriter sw = System.IO.File.AppendText(txtName);
                   sw.WriteLine(string.Format("{0}:{1}", DateTime.Now, ex.Message));
                   sw.Close();
               }
               finally
               {
                   // Runs after every pass, including passes left early through continue, so
                   // manual connection mode is switched off and the connection closed before the
                   // next sleep.
                   da.ManualConnection = false;
                   da.Close();
               }
               Thread.Sleep(1);
           }
       }
    }
}
