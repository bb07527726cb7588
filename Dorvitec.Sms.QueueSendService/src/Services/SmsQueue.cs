/*
 * Processes the SmsQueue table in one pass per call. Every queued row is read into memory and sent
 * through an ISms built from AccountSettings. For each send that does not throw, the row is
 * deleted and a success record is inserted into Sms_Log on the same connection. Rows with an empty
 * MobileTel, and rows whose send throws, stay in the queue for a later pass. Progress, totals and
 * any exception are appended to a daily log file under LogDir, and a static flag makes the method
 * return at once while it is still set by an earlier call.
 */
using System;
using Torvoza.Core;
using System.Data;
using Dorvitec.Sms.Settings;
using System.Data.SqlClient;
using Dorvitec.TCommons;

namespace Dorvitec.Services
{
    public class SmsQueue
    {
        /// <summary>
        /// Set on entry and cleared in finally, so the early return inside try also clears it.
        /// </summary>
        static bool running = false;

        /// <summary>
        /// 处理队列短信数据
        /// </summary>
        /// <param name="Date"></param>
        public static void DoSend(DateTime Date)
        {
            if (running)
            {
                return;
            }
            running = true;

            // The file is named SS plus Date formatted as yyyyMMdd, giving one log per day;
            // Threads passes DateTime.Today.
            string fileName = string.Format("{0}\\SS{1}.log", Configure.ConfigData.LogDir, Date.ToString("yyyyMMdd"));

            try
            {
                Utils.WriteLog(fileName, "开始执行排队短信发送。");

                string connStr = Configure.ConfigData.ConnectionString;
                // Returning here still runs finally, so the separator line is written and running
                // is cleared.
                if (string.IsNullOrEmpty(connStr)) 
                {
                    Utils.WriteLog(fileName, "数据库连接字符串不存在，终止操作。");
                    return;
                }

                // Start time, used in the closing log line to report how long the pass took.
                DateTime time = DateTime.Now;

                int sendCount = 0, failCount = 0;

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();

                    Utils.WriteLog(fileName, "正在整理队列内短信数据。");

                    DataTable dt = new DataTable();
                    string query = "SELECT * FROM SmsQueue";

                    SqlCommand cmd = new SqlCommand(query, conn);
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    // All rows are loaded before any send, so the deletes made inside the loop do
                    // not change the set being looped over.
                    sda.Fill(dt);

                    foreach (DataRow row in dt.Rows)
                    {

                        // ConvertToInt gives 0 for a null, blank or unconvertible ID, and that
                        // value is then used in the delete.
                        int queueId = ConvertService.ConvertToInt(row["ID"]);
                        string mobileTel = ConvertService.ConvertToString(row["MobileTel"]);
                        string message = ConvertService.ConvertToString(row["Message"]);

                        // Skipped rows are counted in neither total and are never deleted.
                        if (string.IsNullOrEmpty(mobileTel)) continue;

                        string smsUserName = AccountSettings.SmsAccount;
                        // The account settings are read, and the password decoded, again for each
                        // row.
                        string smsUserPass = TSecurity.Decode(AccountSettings.SmsPassword);
                        int smsProviderId = AccountSettings.SmsProviderID;


                        // A new data-access object and ISms are created for every row, using the
                        // connection string from the config.
                        TIDataAccess.IDataAccess ida = new TDataAccess.DataAccess(Configure.ConfigData.ConnectionString, TIDataAccess.DataAccessStruct.DatabaseType.SqlServer2000);
                        Dorvitec.Sms.ISms sms = Dorvitec.Sms.Utils.NewSms(ida, smsProviderId, smsUserName, smsUserPass, true);

                        bool flag = true;//发送是否成功

                        // Any exception from one send is caught here, so that message counts as
                        // failed and stays queued while the loop moves on to the next row.
                        try
                        {
                            sms.SendMessage(mobileTel, message, "");
                            sendCount++;
                        }
                        catch
                        {
                            failCount++;
                            flag = false;
                        }
                        if (flag) //成功则从队列表里删除
                        {
                            // Deleting by ID removes only the row that was just sent.
                            string delsql = "DELETE FROM SmsQueue WHERE ID=@ID";

                            SqlCommand delcmd = new SqlCommand(delsql, conn);
                            delcmd.Parameters.Add("@ID", SqlDbType.Int).Value = queueId;
                            delcmd.ExecuteNonQuery();


                            string addsql = @"INSERT INTO Sms_Log([Operator],[Tel],[Vip],[VipName],[MsgContent],[Succeed],[Status],[SmsType],[Account],[Customer_ID])
                                                  VALUES(@Operator,@MobileTel,@Vip,@VipName,@Message,@Succeed,@Status,@SmsType,@Account,@Customer_ID)
                                                ";

                            SqlCommand addcmd = new SqlCommand(addsql, conn);

                            addcmd.Parameters.Add("@Operator", SqlDbType.VarChar, 50).Value = ConvertService.ConvertToString(row["Operator"]);
                            addcmd.Parameters.Add("@MobileTel", SqlDbType.VarChar, 1000).Value = mobileTel;
                            addcmd.Parameters.Add("@Vip", SqlDbType.VarChar, 50).Value = ConvertService.ConvertToString(row["Vip"]);
                            addcmd.Parameters.Add("@VipName", SqlDbType.VarChar, 50).Value = ConvertService.ConvertToString(row["VipName"]);
                            addcmd.Parameters.Add("@Message", SqlDbType.VarChar, 500).Value = message;
                            // Succeed is always 1 and Status is always the success text, because
                            // only rows whose send did not throw reach this insert.
                            addcmd.Parameters.Add("@Succeed", SqlDbType.Int, 50).Value = 1;
                            addcmd.Parameters.Add("@Status", SqlDbType.VarChar, 50).Value = "发送成功";
                            addcmd.Parameters.Add("@SmsType", SqlDbType.VarChar, 50).Value = ConvertService.ConvertToString(row["SmsType"]); 
                            addcmd.Parameters.Add("@Account", SqlDbType.VarChar, 50).Value = ConvertService.ConvertToString(row["Account"]); 
                            addcmd.Parameters.Add("@Customer_ID", SqlDbType.VarChar, 50).Value = ConvertService.ConvertToString(row["Customer_ID"]); 

                            addcmd.ExecuteNonQuery();
                        }
                    }
                }

                // Example: 5 rows, one with a blank phone and one whose send throws, gives 3
                // succeeded and 1 failed.
                Utils.WriteLog(fileName, string.Format("执行排队短信发送完毕，成功{0}条，失败{1}条。耗时{2}。", sendCount,failCount, DateTime.Now - time));
            }
            catch (Exception err)
            {
                // An exception while opening the connection, querying, deleting or inserting ends
                // the whole pass. Rows already handled stay deleted and logged, and the rest stay
                // queued.
                Utils.WriteLog(fileName, string.Format("执行排队短信发送失败，{0}。", err.Message));
            }
            finally
            {
                Utils.WriteLog(fileName, "=====================================================");
                running = false;
            }
        }
    }
}
