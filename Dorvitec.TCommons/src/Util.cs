/*
 * Gathers shared helpers: ini-file access beside the executable, a module catalogue from
 * module.xml that maps ids to controls in plug-in assemblies, a lazily loaded data-access factory,
 * and several SQL Server lookups built on that factory. The catalogue lives in the static
 * datasource, and Reset must fill it before LoadControl or GetControlShowType can find anything.
 * The factory reads Configuration.ConnectionString and DatabaseType on each call, so those must be
 * set first. Every path is built from GetDirectoryName.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Reflection;


namespace Dorvitec.TCommons
{
    public class Util
    {
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key,
             string def, StringBuilder retVal, int size, string filePath); 

        public static string GetDirectoryName()
        {
            // Trailing separators are trimmed so callers can always append a single backslash.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
        public static string GetProfileString(string section, string key, int size)
        {
            StringBuilder retVal = new StringBuilder(size);
            // With the empty default, a missing section or key yields an empty string, which
            // ExportData treats as no configured type.
            GetPrivateProfileString(section, key, "",
                    retVal, size, Util.GetDirectoryName() + "\\" + Configuration.AppName + ".ini");
            return retVal.ToString();
        }
        public static long WriteProfileString(string section, string key, string val)
        {
            return WritePrivateProfileString(section, key, val, Util.GetDirectoryName() + "\\" + Configuration.AppName + ".ini");
        }

        public static Control LoadControl(string id)
        {
            if (datasource == null || !datasource.Tables.Contains("Module")) return null;

            // Single quotes in id are doubled so the value stays one literal inside the DataTable
            // filter expression. A null id is matched as an empty id.
            DataRow[] rows = datasource.Tables["Module"].Select("id='" + (id == null ? "" : id.Replace("'", "''")) + "'");
            if (rows.Length <= 0)
            {
                return null;
            }

            DataRow row = rows[0];
            if (row["file"] == System.DBNull.Value || row["file"].ToString().Trim().Equals(""))
            {
                return null;
            }
            if (row["type"] == System.DBNull.Value || row["type"].ToString().Trim().Equals(""))
            {
                return null;
            }
            string strPath = Util.GetDirectoryName();
            // The assembly is loaded from the base directory and the type is created through its
            // parameterless constructor. A type name not found in that assembly leaves type null,
            // and CreateInstance then throws.
            Assembly assembly = System.Reflection.Assembly.LoadFile(strPath + "\\" + row["file"].ToString());
            Type type = assembly.GetType(row["type"].ToString());
            Control control = (Control)Activator.CreateInstance(type);

            return control;
        }
        public static void Reset()
        {
            if (datasource != null)
            {
                datasource.Clear();
            }
            // datasource ends up null when module.xml is absent, so the lookups return null until
            // a later Reset finds the file, and DataSource can then return null as well.
            datasource = null;
            string filePath = Util.GetDirectoryName() + "\\module.xml";

            if (!System.IO.File.Exists(filePath))
            {
                datasource = null;
                return;
            }
            if (datasource == null)
            {
                datasource = new DataSet();
            }
            datasource.ReadXml(filePath);
        }
        public static string GetControlShowType(string id)
        {
            if (datasource == null || !datasource.Tables.Contains("Module")) return null;

            DataRow[] rows = datasource.Tables["Module"].Select("id='" + (id == null ? "" : id.Replace("'", "''")) + "'");
            if (rows.Length <= 0)
            {
                return null;
            }

            DataRow row = rows[0];
            // An unknown id returns null, while a row without a showas value returns an empty
            // string, so callers can tell the two cases apart.
            if (row["showas"] == System.DBNull.Value || row["showas"].ToString().Trim().Equals(""))
            {
                return "";
            }
            return row["showas"].ToString(); 
        }
        /// <summary>
        /// Starts as an empty DataSet with no Module table, so LoadControl and GetControlShowType
        /// return null until the first Reset.
        /// </summary>
        private static DataSet datasource = new DataSet();
        public static DataSet DataSource
        {
            get
            { 
                return datasource;
            }
        }
        private static bool isLoaded = false;
        private static Type typeDataAccess = null;
        public static TIDataAccess.IDataAccess NewDataAccess()
        {
            // The assembly and type are resolved on the first call only and cached in
            // typeDataAccess. Each call still builds a new instance with the current connection
            // string and database type.
            if (!isLoaded)
            {
                string strPath = Util.GetDirectoryName();
                Assembly assembly = System.Reflection.Assembly.LoadFile(strPath + "\\Dorvitec.TDataAccess.Dll");
                typeDataAccess = assembly.GetType("Dorvitec.TDataAccess.DataAccess");
                isLoaded = true;
            }
            return (TIDataAccess.IDataAccess)Activator.CreateInstance(typeDataAccess, Configuration.ConnectionString, Configuration.DatabaseType);
        }

        public static bool validateByCredentials(string user, string password)
        {
            bool b = false;

            try
            {
                TIDataAccess.IDataAccess da = NewDataAccess();

                TIDataAccess.DataAccessStruct.CommandStruct strSql = new TIDataAccess.DataAccessStruct.CommandStruct();
                // Passwords are compared in Encrypt form with the fixed code word, so rows in
                // RIGHT must hold Encrypt output rather than plain text.
                strSql.CommandText = "SELECT COUNT(*) FROM [RIGHT] WITH (NOLOCK) WHERE userno=@p1 and password=@p2";
                strSql.CommandType = CommandType.Text;
                strSql.Parameters = new IDataParameter[] { da.AddParameter("@p1", TIDataAccess.DataAccessStruct.DataType.cmVarChar), da.AddParameter("@p2", TIDataAccess.DataAccessStruct.DataType.cmVarChar) };
                strSql.Parameters[0].Value = user;
                strSql.Parameters[1].Value = Configuration.Encrypt(password, "TorvoZa");

                object o = da.ExecuteScalar(strSql);

                // COUNT(*) comes back as an int, and one or more matching rows means the
                // credentials are valid.
                if (o != System.DBNull.Value && (int)o >= 1)
                {
                    b = true;
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is rewrapped, keeping its message; other exceptions pass
                // through unchanged.
                throw new Exception(ex.Message);
            }
            return b;
        }
        /// <summary>
        /// 得到一个Guid的字符串
        /// </summary>
        /// <returns></returns>
        public static string GetGuidString()
        {
            // The ## prefix makes the 32 hex digits a SQL Server global temporary table name, the
            // form GetDropTmpTableString expects.
            return "##" + System.Guid.NewGuid().ToString().Replace("-", "");
        }
        /// <summary>
        /// 得到删除临时表的语句
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>创建表的Sql字符串</returns>
        public static string GetDropTmpTableString(string tableName)
        {
            // Example: ##abc gives IF OBJECT_ID(N'tempdb..##abc') IS NOT NULL DROP TABLE [##abc].
            // The check looks in tempdb because temporary tables live there.
            return string.Concat("IF OBJECT_ID(N'tempdb..",
                                 tableName, 
                                 "') IS NOT NULL DROP TABLE [",
                                 tableName, 
                                 "]");
        }
        public static bool ExistsAllCustomerRight(string userNo)
        {
            bool b = false;
            try
            {
                TIDataAccess.IDataAccess da = NewDataAccess();

                TIDataAccess.DataAccessStruct.CommandStruct strSql = new TIDataAccess.DataAccessStruct.CommandStruct();
                // Matches only the fixed Customer_ID literal in the query, so rows for single
                // customers do not count.
                strSql.CommandText = "SELECT COUNT(*) FROM [RightCust] WITH (NOLOCK) WHERE UserNo=@UserNo AND Customer_ID='全部'";
                strSql.CommandType = CommandType.Text;
                strSql.Parameters = new IDataParameter[] { da.AddParameter("@UserNo", TIDataAccess.DataAccessStruct.DataType.cmVarChar) };
                strSql.Parameters[0].Value = userNo;

                object o = da.ExecuteScalar(strSql);

                if (o != System.DBNull.Value && (int)o >= 1)
                {
                    b = true;
                }
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
            return b;
        }
        /// <summary>
        /// 判断某个数据库表中是否存在某个字段，存在则返回true,不存在则返回false
        /// </summary>
        /// <param name="dataAccess">dataAccess</param>
        /// <param name="tableName">tableName</param>
        /// <param name="fieldName">fieldName</param>
        public static bool ExistsField(TIDataAccess.IDataAccess dataAccess, string tableName, string fieldName)
        {
            if (dataAccess == null)
            {
                // A null dataAccess is replaced by a new one from NewDataAccess, so Configuration
                // must already be set up.
                dataAccess = Util.NewDataAccess();
            }

            string cmdText = "SELECT COUNT(0) FROM syscolumns WHERE id = OBJECT_ID(@TableName) AND name = @FieldName";
            TIDataAccess.DataAccessStruct.CommandStruct strSql = new TIDataAccess.DataAccessStruct.CommandStruct();
            strSql.CommandText = cmdText;
            strSql.CommandType = CommandType.Text;
            strSql.Parameters = new IDataParameter[] {
                                                dataAccess.AddParameter("@TableName", TIDataAccess.DataAccessStruct.DataType.cmVarChar),
                                                dataAccess.AddParameter("@FieldName", TIDataAccess.DataAccessStruct.DataType.cmVarChar)
                                      };
            strSql.Parameters[0].Value = tableName;
            strSql.Parameters[1].Value = fieldName;

            // The count is 0 or 1 because the query filters on one object id and one column name,
            // and ConvertToBool maps 1 to true and 0 to false.
            return RConvert.ConvertToBool(dataAccess.ExecuteScalar(strSql));
        }

        /// <summary>
        /// 判断某个数据库中是否存在某个表，存在则返回true,不存在则返回false
        /// </summary>
        /// <param name="dataAccess">dataAccess</param>
        /// <param name="tableName">tableName</param>
        public static bool ExistsTable(TIDataAccess.IDataAccess dataAccess, string tableName)
        {
            // IsUserTable limits the match to user tables, so a view with the same name returns
            // false.
            return ExistDBObject(dataAccess, tableName, "IsUserTable");
        }

        public static bool ExistDBObject(TIDataAccess.IDataAccess dataAccess, string item, string type)
        {
            if (dataAccess == null)
            {
                dataAccess = Util.NewDataAccess();
            }

            // OBJECT_ID of an unknown name is NULL, so nothing matches and the count is 0. type is
            // an OBJECTPROPERTY name such as IsUserTable, and that property must equal 1.
            string cmdText = "SELECT COUNT(0) FROM sysobjects WHERE id = OBJECT_ID(@Item) AND OBJECTPROPERTY(id,@Type) = 1";
            TIDataAccess.DataAccessStruct.CommandStruct strSql = new TIDataAccess.DataAccessStruct.CommandStruct();
            strSql.CommandText = cmdText;
            strSql.CommandType = CommandType.Text;
            strSql.Parameters = new IDataParameter[] {
                                                dataAccess.AddParameter("@Item", TIDataAccess.DataAccessStruct.DataType.cmVarChar),
                                                dataAccess.AddParameter("@Type", TIDataAccess.DataAccessStruct.DataType.cmVarChar)
                                      };
            strSql.Parameters[0].Value = item;
            strSql.Parameters[1].Value = type;

            return RConvert.ConvertToBool(dataAccess.ExecuteScalar(strSql));

        }
    }
}
