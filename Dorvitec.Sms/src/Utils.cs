/*
 * Looks up a provider's assembly file and type name in Sms_Provider by id, loads that assembly
 * from the application base folder, and creates the type as an ISms. Account and password are set
 * before the optional Initialize and Login calls. ParseString turns null and DBNull column values
 * into empty strings.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Dorvitec.TIDataAccess;

namespace Dorvitec.Sms
{
    /// <summary>
    /// 短信工具类
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// 按服务商编号建立短信接入对象
        /// </summary>
        /// <param name="dataAccess">数据访问对象</param>
        /// <param name="providerID">服务商编号(Sms_Provider.ID)</param>
        /// <param name="account">帐号</param>
        /// <param name="password">密码</param>
        /// <param name="login">是否初始化并登录</param>
        /// <returns>短信接入对象</returns>
        public static ISms NewSms(IDataAccess dataAccess, int providerID, string account, string password, bool login)
        {
            DataAccessStruct.CommandStruct cs = new DataAccessStruct.CommandStruct();
            cs.CommandText = "SELECT AssemblyFile,TypeName FROM Sms_Provider WHERE ID=@ID";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[] { dataAccess.AddParameter("@ID", DataAccessStruct.DataType.Int) };
            cs.Parameters[0].Value = providerID;
            DataTable dt = dataAccess.ExecuteQueryDataTable(cs);
            // An unknown id throws; if several rows match, only the first is used.
            if (dt.Rows.Count == 0)
            {
                throw new Exception(string.Format("短信服务商{0}不存在。", providerID));
            }

            // 插件与程序放在同一目录
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ParseString(dt.Rows[0]["AssemblyFile"]));
            Assembly assembly = Assembly.LoadFile(file);
            // With throwOnError true, a missing type name throws, and the cast throws if the type
            // does not implement ISms.
            ISms sms = (ISms)Activator.CreateInstance(assembly.GetType(ParseString(dt.Rows[0]["TypeName"]), true));
            sms.Account = account;
            sms.Password = password;
            if (login)
            {
                // Initialize runs before Login, and neither return code is checked.
                sms.Initialize();
                sms.Login();
            }
            return sms;
        }

        /// <summary>
        /// 转换为字符串，null 与 DBNull 为空串
        /// </summary>
        public static string ParseString(object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return "";
            }
            return obj.ToString();
        }
    }
}
