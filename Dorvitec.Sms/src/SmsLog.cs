/*
 * Carries one SMS send record in public fields and inserts it into the Sms_Log table with a
 * parameterised INSERT through IDataAccess. Each call runs a single insert.
 */
using System.Data;
using Dorvitec.TIDataAccess;

namespace Dorvitec.Sms
{
    /// <summary>
    /// 短信发送日志
    /// </summary>
    public class SmsLog
    {
        public string user;
        public string tel;
        public string vip;
        public string vipName;
        public string msg;
        /// <summary>
        /// Written as 1 for true and 0 for false in the Succeed column.
        /// </summary>
        public bool succeed;
        public string smsType;
        public string status;
        public string account;

        /// <summary>
        /// 写入短信日志(Sms_Log)
        /// </summary>
        public static void WriteMsgLog(IDataAccess dataAccess, SmsLog log)
        {
            DataAccessStruct.CommandStruct cs = new DataAccessStruct.CommandStruct();
            cs.CommandText = @"INSERT INTO Sms_Log([Operator],[Tel],[Vip],[VipName],[MsgContent],[Succeed],[Status],[SmsType],[Account])
                               VALUES(@Operator,@Tel,@Vip,@VipName,@MsgContent,@Succeed,@Status,@SmsType,@Account)";
            cs.CommandType = CommandType.Text;
            // The parameters are filled by position from the values array below, so their order
            // must match that array field for field.
            cs.Parameters = new IDataParameter[] {
                dataAccess.AddParameter("@Operator", DataAccessStruct.DataType.String),
                dataAccess.AddParameter("@Tel", DataAccessStruct.DataType.String),
                dataAccess.AddParameter("@Vip", DataAccessStruct.DataType.String),
                dataAccess.AddParameter("@VipName", DataAccessStruct.DataType.String),
                dataAccess.AddParameter("@MsgContent", DataAccessStruct.DataType.String),
                dataAccess.AddParameter("@Succeed", DataAccessStruct.DataType.Int),
                dataAccess.AddParameter("@Status", DataAccessStruct.DataType.String),
                dataAccess.AddParameter("@SmsType", DataAccessStruct.DataType.String),
                dataAccess.AddParameter("@Account", DataAccessStruct.DataType.String)
            };
            // succeed becomes 1 or 0 to fit the Int parameter declared for @Succeed.
            object[] values = { log.user, log.tel, log.vip, log.vipName, log.msg, log.succeed ? 1 : 0, log.status, log.smsType, log.account };
            for (int i = 0; i < values.Length; i++)
            {
                // Null fields are written as empty strings; for example, a log with no vipName
                // stores "" in VipName rather than DBNull.
                cs.Parameters[i].Value = values[i] ?? "";
            }
            dataAccess.ExecuteNonQuery(cs);
        }
    }
}
