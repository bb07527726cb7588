using System.Data;

namespace Dorvitec.TIDataAccess
{
    /// <summary>
    /// 说明：数据访问结构定义
    /// </summary>
    public static class DataAccessStruct
    {
        /// <summary>
        /// 数据库类型
        /// SQLSERVER、SqlServer2000 为 SQLServer 的别名
        /// </summary>
        public enum DatabaseType
        {
            SQLServer,
            Oracle,
            Xml,
            OleDb,
            SQLSERVER = SQLServer,
            SqlServer2000 = SQLServer
        }

        /// <summary>
        /// 参数值类型
        /// 各库所用的名称取同一值：Char、VarChar、cmVarChar 同 String，Integer 同 Int，
        /// Double 同 Decimal，ByteStream 同 Blob，LongChar 同 Clob
        /// </summary>
        public enum DataType
        {
            String,
            Int,
            Decimal,
            DateTime,
            Blob,
            Clob,
            Char = String,
            VarChar = String,
            cmVarChar = String,
            Integer = Int,
            Double = Decimal,
            ByteStream = Blob,
            LongChar = Clob
        }

        /// <summary>
        /// 命令结构体
        /// </summary>
        public struct CommandStruct
        {
            /// <summary>
            /// T-SQL语句 或 存储过程名称
            /// </summary>
            public string CommandText;

            /// <summary>
            /// 命令类型
            /// </summary>
            public CommandType CommandType;

            /// <summary>
            /// 参数
            /// </summary>
            public IDataParameter[] Parameters;
        }
    }
}
