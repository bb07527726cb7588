/*
 * Database-neutral access contract. Callers set ConnectionString and DbType, create provider
 * parameters with AddParameter, and package SQL text, command type and parameters in a
 * CommandStruct. They then run it through ExecuteNonQuery, ExecuteScalar or the ExecuteQuery
 * methods. Factory methods return the provider's connection, command, adapter and command builder
 * objects for code that needs them directly. SmsLog writes through ExecuteNonQuery, and the
 * selection controls read through ExecuteQueryDataTable.
 */
using System.Collections;
using System.Data;

namespace Dorvitec.TIDataAccess
{
    /// <summary>
    /// 说明：数据访问接口
    /// </summary>
    public interface IDataAccess
    {
        string ConnectionString { get; set; }
        DataAccessStruct.DatabaseType DbType { get; set; }
        IDbConnection Connection { get; set; }
        bool ManualConnection { get; set; }
        int CommandTimeOut { get; set; }

        /// <summary>
        /// Callers in this codebase set Value on the returned parameter themselves and place it in
        /// CommandStruct.Parameters.
        /// </summary>
        IDbDataParameter AddParameter(string name, DataAccessStruct.DataType type);
        IDbDataParameter AddParameter(string name, DataAccessStruct.DataType type, int size);
        IDbDataParameter AddParameter(string name, DataAccessStruct.DataType type, int size, ParameterDirection parameterDirection);

        IDbConnection NewConnection();
        IDbCommand NewCommand();
        IDbCommand NewCommand(string commandText, IDbConnection connection);
        IDbCommand NewCommand(string commandText, IDbConnection connection, IDbTransaction transaction);
        IDbCommand NewCommand(DataAccessStruct.CommandStruct commandStruct, IDbConnection connection, IDbTransaction transaction);

        IDataAdapter NewDataAdapater();
        IDataAdapter NewDataAdapater(IDbCommand command);
        IDataAdapter NewDataAdapater(string commandText, IDbConnection connection);
        IDataAdapter NewDataAdapater(string commandText);

        /// <summary>
        /// The list is an untyped ArrayList, so its element type is not checked at compile time.
        /// </summary>
        void ExecuteTran(ArrayList commandStructList);
        void ExecuteSqlTran(ArrayList commandTextList);
        int ExecuteNonQuery(string sqlString);
        int ExecuteNonQuery(DataAccessStruct.CommandStruct commandStruct);
        object ExecuteScalar(string sqlString);
        object ExecuteScalar(DataAccessStruct.CommandStruct commandStruct);
        DataSet ExecuteQueryDataSet(string sqlString);
        DataTable ExecuteQueryDataTable(string sqlString);
        DataTable ExecuteQueryDataTable(string sqlString, int tableIndex);
        DataSet ExecuteQueryDataSet(DataAccessStruct.CommandStruct commandStruct);
        DataTable ExecuteQueryDataTable(DataAccessStruct.CommandStruct commandStruct);
        DataTable ExecuteQueryDataTable(DataAccessStruct.CommandStruct commandStruct, int tableIndex);

        void Open();
        void Close();
        System.Data.Common.DbCommandBuilder NewCommandBuilder();
        System.Data.Common.DbCommandBuilder NewCommandBuilder(IDataAdapter da);
    }
}
