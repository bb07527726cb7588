/*
 * Writes a DataTable to a file in the format chosen by ExportType. XML goes straight through
 * DataTable.WriteXml. The other three formats open a Jet OLE DB connection, create a table whose
 * column types come from the application ini file via Util.GetProfileString, read back its empty
 * schema, copy every source row into it and let generated commands insert them. DataSource and
 * ExportType must be set before Export is called.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;

namespace Dorvitec.TCommons
{
    public class ExportData
    {
        public enum enumExportType
        {
            XLS, DBF, XML, TXT
        };

        private string configSectionName = "Lin.Zhou";
        public string ConfigSectionName
        {
            get { return configSectionName; }
            set { configSectionName = value; }
        }

        private enumExportType exportType = enumExportType.TXT;
        /// <summary>
        /// 导出数据类型
        /// </summary>
        public enumExportType ExportType
        {
            get { return exportType; }
            set { exportType = value; }
        }

        private DataTable dataSource;
        /// <summary>
        /// 数据源
        /// </summary>
        public DataTable DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        /// <summary>
        /// 导出函数
        /// </summary>
        /// <param name="file">文件全名包括路径，文件名不含扩展名</param>
        public void Export(String file)
        {
     
            // A table with no columns is refused here, before any file is touched, even for XML.
            if (dataSource == null || dataSource.Columns.Count <= 0)
            {
                throw new Exception("导出的数据源不能为空数据!");
            }

            string fileName = file.Substring(file.LastIndexOf('\\') + 1);
            string connectionString = "", connectionFormat;
            // Without a backslash in file, LastIndexOf returns -1 and this Substring throws before
            // any format is chosen.
            string path = file.Substring(0, file.LastIndexOf('\\'));
            int lastIndex;

            switch (exportType)
            {
                // For dBase the connection points at the folder, and the table name is the file
                // name up to its last .dbf in any letter case. For example, C:\out\Sales.DBF gives
                // folder C:\out and table Sales.
                case enumExportType.DBF:
                    {
                        connectionFormat = "Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=dbase 5.0;Persist Security Info=False;Data Source={0}";
                        connectionString = string.Format(connectionFormat, path);
                        lastIndex = fileName.LastIndexOf(".dbf", StringComparison.OrdinalIgnoreCase);
                        if (0 <= lastIndex)
                        {
                            fileName = fileName.Substring(0, lastIndex);
                        }
                        break;
                    }
                // For Excel the connection points at the workbook itself, and the name without
                // .xls becomes the sheet that the CREATE TABLE adds.
                case enumExportType.XLS:
                    {
                        connectionFormat = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=Excel 8.0";
                        connectionString = string.Format(connectionFormat, file);
                        lastIndex = fileName.LastIndexOf(".xls", StringComparison.OrdinalIgnoreCase);
                        if (0 <= lastIndex)
                        {
                            fileName = fileName.Substring(0, lastIndex);
                        }
                        break;
                    }
                // For text the folder is the data source and the file name keeps or gains .txt, so
                // Report becomes Report.txt.
                case enumExportType.TXT:
                    {
                        // 文本驱动以文件名作表名，文件须带扩展名
                        connectionFormat = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"text;HDR=Yes;FMT=Delimited\"";
                        connectionString = string.Format(connectionFormat, path);
                        if (!fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                        {
                            fileName += ".txt";
                        }
                        break;
                    }
                case enumExportType.XML:
                    {
                        // Writes file exactly as given, with no extension added, and skips every
                        // OLE DB step.
                        dataSource.WriteXml(file);
                        return;
                    }
            }

            try
            {
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    connection.Open();
                    // The table must exist before the SELECT runs. WHERE 1=2 returns no rows, only
                    // the schema, so the filled DataSet gets matching empty columns.
                    string createTableString = GetCreateTableString(fileName);
                    OleDbCommand command = new OleDbCommand(createTableString, connection);
                    command.ExecuteNonQuery();
                    string selectTableString = GetSelectTableString(fileName);
                    OleDbDataAdapter adapter = new OleDbDataAdapter(selectTableString, connection);
                    // The command builder must exist before Update so the adapter can derive an
                    // INSERT from the SELECT. Update then inserts each row added below.
                    OleDbCommandBuilder builder = new OleDbCommandBuilder(adapter);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    foreach (DataRow row in dataSource.Rows)
                    {
                        // ItemArray values go in by position, which lines up because the table was
                        // created from dataSource.Columns in the same order.
                        ds.Tables[0].Rows.Add(row.ItemArray);
                    }
                    adapter.Update(ds);
                }
            }
            catch(Exception ex)
            {
                    throw ex;
            }
        }

        /// <summary>
        /// 得到字段所对应的数据格类
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private string GetFieldType(string fieldName)
        {
            // The empty default passed by GetProfileString means a missing section or key comes
            // back as an empty string.
            return Util.GetProfileString(configSectionName, fieldName, 255);
        }

        /// <summary>
        /// GetCreateTableString 取得创建表的Sql字符串
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>创建表的Sql字符串</returns>
        private string GetCreateTableString(string tableName)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format("CREATE TABLE [{0}] (", tableName));
            bool first = true;
            string sFieldType;
            foreach (DataColumn column in dataSource.Columns)
            {
                sFieldType = GetFieldType(column.ColumnName);
                // Columns with no configured type fall back to CHAR(254). Example: columns Name
                // and Qty, with Qty set to INTEGER in the section, produce CREATE TABLE [t] (
                // [Name] CHAR(254) NULL ,[Qty] INTEGER NULL ) on separate lines.
                if (string.IsNullOrEmpty(sFieldType))
                {
                    sFieldType = "CHAR(254)";
                }
                if (first)
                {
                    builder.AppendLine(string.Format("[{0}] {1} NULL", column.ColumnName, sFieldType));
                }
                else
                {
                    builder.AppendLine(string.Format(",[{0}] {1} NULL", column.ColumnName, sFieldType));
                }
                first = false;
            }

            builder.AppendLine(")");
            return builder.ToString();
        }

        /// <summary>
        /// GetSelectTableString 取得查询表的Sql字符串
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>查询表的Sql字符串</returns>
        private string GetSelectTableString(string tableName)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("SELECT ");
            builder.AppendLine(string.Format(" * FROM [{0}] WHERE 1=2", tableName));

            return builder.ToString();
        }

    }

}
