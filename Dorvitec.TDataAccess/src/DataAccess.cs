/*
 * Wraps ADO.NET behind one object whose database kind, set at construction, picks at each call
 * which provider helper builds connections, commands, parameters, adapters and command builders;
 * Xml and unknown kinds get the OleDb helper. The ExecuteNonQuery, ExecuteScalar and transaction
 * methods sit on those factories: each takes a connection from NewConnection, opens it if closed,
 * runs its commands and closes it afterwards unless manual mode is on. In manual mode
 * NewConnection caches the connection it makes in the shared Connection field, and Open and Close
 * act on that field, so the caller controls its lifetime across calls.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Data;
using Dorvitec.TIDataAccess;

namespace Dorvitec.TDataAccess
{
    /// <summary>
    /// 说明：数据访问类
    /// </summary>
    public class DataAccess:IDataAccess
    {
        #region IDataAccess 成员
        //连接字符串
        private string connectionString;
        /// <summary>
        /// 获取设置连接字符串
        /// </summary>
        public string ConnectionString
        {
            // Stored as given with no checking. NewConnection and the string-only NewDataAdapater
            // read it on every call, so a change reaches connections made afterwards but not ones
            // already built.
            set
            {
                connectionString = value;
            }
            get
            {
                return connectionString;
            }
        }

        //数据库类型
        private DataAccessStruct.DatabaseType dbType;
        /// <summary>
        /// 获取设置数据库类型
        /// </summary>
        public DataAccessStruct.DatabaseType DbType
        {
            // Every factory method switches on this value. Xml, OleDb and any value outside the
            // listed cases all get OleDb objects, so changing it after construction switches
            // providers for later calls only.
            set
            {
                dbType = value;
            }
            get
            {
                return dbType;
            }
        }

        /**
         * 全局操作对象
         * 调试代码备用
         * */
        private IDbConnection connection;
        /// <summary>
        /// 获取设置全局连接
        /// </summary>
        public IDbConnection Connection
        {
            // NewConnection hands this object back instead of building one only while manual mode
            // is on and the field is not null; outside manual mode the field is never read or
            // written by NewConnection.
            set
            {
                this.connection = value;
            }
            get
            {
                return connection;
            }
        }

        //是否人工操作
        private bool manualConnection;
        /// <summary>
        /// 获取设置是否人工操作
        /// 调试代码备用
        /// </summary>
        public bool ManualConnection
        {
            // When true, NewConnection reuses and caches the shared connection, the Execute
            // methods skip closing it in their finally blocks, and Open and Close stop returning
            // early.
            set
            {
                manualConnection = value;
            }
            get
            {
                return manualConnection;
            }
        }

        //超时时长
        private int commandTimeOut = 600;
        /// <summary>
        /// 获取设置操作超时
        /// </summary>
        public int CommandTimeOut
        {
            // Copied onto commands when they are built, so a change does not reach commands that
            // already exist. ADO.NET reads CommandTimeout in seconds, so the default of 600 allows
            // ten minutes.
            set
            {
                this.commandTimeOut = value;
            }
            get
            {
                return commandTimeOut;
            }
        }

        /// <summary>
        /// 自动分辨连接串的构造
        /// </summary>
        /// <param name="connectionString">连接串，若以Encode开头，将会先做解密</param>
        /// <param name="dbTypeName">数据库类型名称，SQLServer,Oracle,Xml,OleDb</param>
        public DataAccess(string connectionString, string dbTypeName)
        {
            // Keeps a working copy so the prefix can be cut off before the name is matched below.
            string _dbTypeName=dbTypeName;

            // The "Encode" prefix is six characters long, which is why Substring(6) leaves the
            // bare name: "EncodeOracle" becomes "Oracle" and the connection string is decoded. A
            // null dbTypeName throws a NullReferenceException here.
            if (dbTypeName.StartsWith("Encode")) //检查链接是否加密 Encode+DbTypeName
            {
                _dbTypeName = dbTypeName.Substring(6);
                // The string returned by TCommons.TSecurity.Decode replaces the parameter before
                // it is stored below, so the property only ever holds the decoded form.
                connectionString = TCommons.TSecurity.Decode(connectionString); 
            }

            this.CommandTimeOut = 600;

            this.ConnectionString = connectionString;
            // Matching is exact and case-sensitive: "Oracle" selects Oracle, but "oracle", "MySql"
            // or an empty name all fall through to the default and become SQLServer.
            switch (_dbTypeName)
            {
                case "SQLServer":
                    this.DbType = DataAccessStruct.DatabaseType.SQLServer;
                    break;
                case "Oracle":
                    this.DbType = DataAccessStruct.DatabaseType.Oracle;
                    break;
                case "Xml":
                    this.DbType = DataAccessStruct.DatabaseType.Xml;
                    break;
                case "OleDb":
                    this.DbType = DataAccessStruct.DatabaseType.OleDb ;
                    break;
                default:
                    this.DbType = DataAccessStruct.DatabaseType.SQLServer;
                    break;
            }
        }

        /// <summary>
        /// 建立数据访问类 Connection Type可以自动判断
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="dbType">数据库类型</param>
        public DataAccess(string connectionString, DataAccessStruct.DatabaseType dbType)
        {
            // Neither decoding nor name matching happens here; the timeout keeps its field
            // initializer value of 600.
            this.ConnectionString = connectionString;
            this.DbType = dbType;
        }

        /// <summary>
        /// 建立数据访问类 Type,Connection Type,ProviderName都可以自动判断
        /// 注: 这个方法假定 ProviderType = SQLServer
        /// </summary>
        public DataAccess()
        {                                 
            // Reads the application configuration entry named "Connection String"; its
            // ProviderName carries the type name, optionally with the "Encode" prefix. If the
            // entry is absent the indexer returns null and this line throws a
            // NullReferenceException.
            this.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection String"].ConnectionString;
            
            string dbTypeName=System.Configuration.ConfigurationManager.ConnectionStrings["Connection String"].ProviderName;

            if (dbTypeName.StartsWith("Encode")) //检查链接是否加密 Encode+DbTypeName
            {
                // Six characters are removed just as in the string constructor, so
                // "EncodeSQLServer" leaves "SQLServer".
                dbTypeName = dbTypeName.Substring(6);
                // This decodes the already-assigned field, which the first statement filled in
                // through the property, and then overwrites it with the decoded value.
                this.ConnectionString = TCommons.TSecurity.Decode(connectionString); 
            }

            // Same exact, case-sensitive mapping as the string constructor, with unknown names
            // becoming SQLServer; the timeout stays at its initializer value.
            switch (dbTypeName)
            {
                case "SQLServer":
                    this.DbType = DataAccessStruct.DatabaseType.SQLServer;
                    break;
                case "Oracle":
                    this.DbType = DataAccessStruct.DatabaseType.Oracle;
                    break;
                case "Xml":
                    this.DbType = DataAccessStruct.DatabaseType.Xml;
                    break;
                case "OleDb":
                    this.DbType = DataAccessStruct.DatabaseType.OleDb;
                    break;
                default:
                    this.DbType = DataAccessStruct.DatabaseType.SQLServer;
                    break;
            }
        }

        /// <summary>
        /// 添加参数,与存储过程配合使用
        /// </summary>
        /// <param name="name">参数名称</param>
        /// <param name="type">参数值类型</param>
        /// <returns>参数</returns>
        public IDbDataParameter AddParameter(string name, DataAccessStruct.DataType type)
        {
            // Only builds the parameter; it is not attached to any command. It reaches one when
            // placed in a CommandStruct's Parameters, which NewCommand(CommandStruct, ...) copies
            // into the command it creates.
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    return SqlDataAccess.AddParameter(name, type);
                case DataAccessStruct.DatabaseType.Oracle:
                    return OracleDataAccess.AddParameter(name, type);
                case DataAccessStruct.DatabaseType.Xml:
                    return OleDbDataAccess.AddParameter(name, type);
                case DataAccessStruct.DatabaseType.OleDb:
                    return OleDbDataAccess.AddParameter(name, type);
                default:
                    return OleDbDataAccess.AddParameter(name, type);
            }
        }

        /// <summary>
        /// 添加参数,与存储过程配合使用
        /// </summary>
        /// <param name="name">参数名称</param>
        /// <param name="type">参数类型</param>
        /// <param name="size">参数大小</param>
        /// <returns>参数</returns>
        public IDbDataParameter AddParameter(string name, DataAccessStruct.DataType type, int size)
        {
            // Same dispatch as the two-argument overload, with size passed through to the provider
            // helper.
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    return SqlDataAccess.AddParameter(name, type, size);
                case DataAccessStruct.DatabaseType.Oracle:
                    return OracleDataAccess.AddParameter(name, type, size);
                case DataAccessStruct.DatabaseType.Xml:
                    return OleDbDataAccess.AddParameter(name, type, size);
                case DataAccessStruct.DatabaseType.OleDb:
                    return OleDbDataAccess.AddParameter(name, type, size);
                default:
                    return OleDbDataAccess.AddParameter(name, type, size);
            }
        }
        /// <summary>
        /// 添加参数,与存储过程配合使用
        /// </summary>
        /// <param name="name">参数名称</param>
        /// <param name="type">参数类型</param>
        /// <param name="size">参数大小</param>
        /// <param name="parameterDirection">参数方向</param>
        /// <returns>参数</returns>
        public IDbDataParameter AddParameter(string name, DataAccessStruct.DataType type, int size, ParameterDirection parameterDirection)
        {
            // Same dispatch again; the helper also sets the parameter's direction, so output and
            // return-value parameters can be built here.
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    return SqlDataAccess.AddParameter(name, type, size, parameterDirection);
                case DataAccessStruct.DatabaseType.Oracle:
                    return OracleDataAccess.AddParameter(name, type, size, parameterDirection);
                case DataAccessStruct.DatabaseType.Xml:
                    return OleDbDataAccess.AddParameter(name, type, size, parameterDirection);
                case DataAccessStruct.DatabaseType.OleDb:
                    return OleDbDataAccess.AddParameter(name, type, size, parameterDirection);
                default:
                    return OleDbDataAccess.AddParameter(name, type, size, parameterDirection);
            }
        }
        /// <summary>
        /// 生成连接字符
        /// </summary>
        /// <returns>连接对象</returns>
        public IDbConnection NewConnection()
        {
            // Stays null only until the switch assigns it; every branch assigns, so a provider
            // object always comes back unless a helper returns null.
            IDbConnection conn = null;

            //如果是人工连接操作的话,传出连接
            if (this.manualConnection && connection!=null)
            {
                // Manual mode with a cached connection: the same object is returned on every call,
                // possibly already open, which is why callers test its State before opening it.
                return connection;
            }

            // The new connection is created closed; opening it is left to the caller, to Open, or
            // to a DataAdapter's Fill.
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    conn = SqlDataAccess.NewConnection(this.ConnectionString);
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    conn = OracleDataAccess.NewConnection(this.ConnectionString);
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    conn = OleDbDataAccess.NewConnection(this.ConnectionString);
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    conn = OleDbDataAccess.NewConnection(this.ConnectionString);
                    break;
                default:
                    conn = OleDbDataAccess.NewConnection(this.ConnectionString);
                    break;
            }

            //如果是人工连接操作的话
            if (this.manualConnection)
            {
                // Caches the first connection made in manual mode. Later calls then take the early
                // return above, so all work shares one connection until Connection is reset to
                // null.
                connection = conn;
            }

            return conn;
        }
        /// <summary>
        /// 生成命令操作
        /// </summary>
        /// <returns>命令操作</returns>
        public IDbCommand NewCommand()
        {
            // A bare command with no text or connection; those must be set by the caller before
            // execution.
            IDbCommand cmd = null;

            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    cmd = SqlDataAccess.NewCommand();
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    cmd = OracleDataAccess.NewCommand();
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    cmd = OleDbDataAccess.NewCommand();
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    cmd = OleDbDataAccess.NewCommand();
                    break;
                default:
                    cmd = OleDbDataAccess.NewCommand();
                    break;
            }

            // Guards against a helper returning null before the timeout is copied on.
            if (cmd != null)
            {
                cmd.CommandTimeout = this.commandTimeOut;
            }

            return cmd;

        }

        /// <summary>
        /// 生成命令操作
        /// </summary>
        /// <param name="commandText">T-SQL语句 或 存储过程</param>
        /// <param name="connection">数据库连接对象</param>
        /// <returns>命令操作</returns>
        public IDbCommand NewCommand(string commandText, IDbConnection connection)
        {
            IDbCommand cmd = null;

            // The connection is cast to the provider's concrete type, so it must come from
            // NewConnection of the same DbType; a connection of another provider throws an
            // InvalidCastException, while null passes the cast unchanged.
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    cmd = SqlDataAccess.NewCommand(commandText, (System.Data.SqlClient.SqlConnection)connection);
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    cmd = OracleDataAccess.NewCommand(commandText, (System.Data.OracleClient.OracleConnection)connection);
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    cmd = OleDbDataAccess.NewCommand(commandText, (System.Data.OleDb.OleDbConnection)connection);
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    cmd = OleDbDataAccess.NewCommand(commandText, (System.Data.OleDb.OleDbConnection)connection);
                    break;
                default:
                    cmd = OleDbDataAccess.NewCommand(commandText, (System.Data.OleDb.OleDbConnection)connection);
                    break;
            }

            if (cmd != null)
            {
                // The timeout is applied after creation so every command built here carries the
                // current CommandTimeOut.
                cmd.CommandTimeout = this.commandTimeOut;
            }
            return cmd;
        }

        /// <summary>
        /// 生成命令操作
        /// 文本执行命令模式
        /// </summary>
        /// <param name="commandText">T-SQL语句</param>
        /// <param name="connection">数据库连接对象</param>
        /// <param name="transaction">事务对象</param>
        /// <returns>命令操作</returns>
        public IDbCommand NewCommand(string commandText, IDbConnection connection, IDbTransaction transaction)
        {
            // Builds through the two-argument overload, so the cast rules and the timeout from
            // there also apply here.
            IDbCommand cmd = this.NewCommand(commandText, connection);

            // Forces text mode, so whatever is passed is sent as a statement rather than as a
            // stored procedure name.
            cmd.CommandType = CommandType.Text;

            // A null transaction is allowed and leaves the command outside any transaction;
            // ExecuteNonQuery and ExecuteScalar with a CommandStruct pass null on purpose.
            if (transaction != null)
            {
                cmd.Transaction = transaction;
            }

            return cmd;
        }

        /// <summary>
        /// 生成命令操作
        /// 指定执行命令
        /// </summary>
        /// <param name="commandStruct">命令结构体</param>
        /// <param name="connection">数据库连接对象</param>
        /// <param name="transaction">事务对象</param>
        /// <returns>命令操作</returns>
        public IDbCommand NewCommand(DataAccessStruct.CommandStruct commandStruct, IDbConnection connection, IDbTransaction transaction)
        {
            // Text, type and parameters all come from the struct, so a stored procedure can be run
            // by setting its CommandType to StoredProcedure.
            IDbCommand cmd = this.NewCommand(commandStruct.CommandText, connection);
            cmd.CommandType = commandStruct.CommandType;
            if (transaction != null)
            {
                cmd.Transaction = transaction;
            }
            // A struct with no Parameters list gives a command without parameters instead of
            // failing.
            if (commandStruct.Parameters != null)
            {
                // The struct's own parameter objects are added, not copies, so values written to
                // output parameters by execution can be read back from the struct afterwards.
                foreach (IDataParameter pa in commandStruct.Parameters)
                {
                    cmd.Parameters.Add(pa);
                }
            }
            return cmd;
        }

        /// <summary>
        /// 生成数据适配器
        /// </summary>
        /// <returns>数据适配器</returns>
        public IDataAdapter NewDataAdapater()
        {
            // An adapter with no commands; its SelectCommand is null unless the helper sets one,
            // which is why the provider branches test it before setting a timeout.
            IDataAdapter da = null;
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    da = SqlDataAccess.NewDataAdapater();
                    // The check is reached only for SQLServer and Oracle; the OleDb branches
                    // return the adapter with no timeout applied.
                    if (((System.Data.SqlClient.SqlDataAdapter)da).SelectCommand != null)
                    {
                        ((System.Data.SqlClient.SqlDataAdapter)da).SelectCommand.CommandTimeout = this.commandTimeOut;
                    }
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    da = OracleDataAccess.NewDataAdapater();
                    if (((System.Data.OracleClient.OracleDataAdapter)da).SelectCommand != null)
                    {
                        ((System.Data.OracleClient.OracleDataAdapter)da).SelectCommand.CommandTimeout = this.commandTimeOut;
                    }
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    da = OleDbDataAccess.NewDataAdapater();
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    da = OleDbDataAccess.NewDataAdapater();
                    break;
                default:
                    da = OleDbDataAccess.NewDataAdapater();
                    break;
            }
            return da;
        }

        /// <summary>
        /// 生成数据适配器
        /// </summary>
        /// <param name="command">已生成的数据命令</param>
        /// <returns>数据适配器</returns>
        public IDataAdapter NewDataAdapater(IDbCommand command)
        {
            // The adapter uses the command as its SelectCommand, so the timeout is whatever the
            // command already carries, which NewCommand sets.
            IDataAdapter da = null;
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    da = SqlDataAccess.NewDataAdapater((System.Data.SqlClient.SqlCommand)command);
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    da = OracleDataAccess.NewDataAdapater((System.Data.OracleClient.OracleCommand)command);
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    da = OleDbDataAccess.NewDataAdapater((System.Data.OleDb.OleDbCommand)command);
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    da = OleDbDataAccess.NewDataAdapater((System.Data.OleDb.OleDbCommand)command);
                    break;
                default:
                    da = OleDbDataAccess.NewDataAdapater((System.Data.OleDb.OleDbCommand)command);
                    break;
            }
            return da;
        }

        /// <summary>
        /// 生成数据适配器
        /// </summary>
        /// <param name="commandText">操作语句或存储过程名 为参数传递做准备</param>
        /// <param name="connection">连接对象</param>
        /// <returns>数据适配器</returns>
        public IDataAdapter NewDataAdapater(string commandText, IDbConnection connection)
        {
            // The connection is cast the same way as in NewCommand, and the adapter's select
            // command gets the provider's default timeout because none is set here.
            IDataAdapter da = null;
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    da = SqlDataAccess.NewDataAdapater(commandText, (System.Data.SqlClient.SqlConnection)connection);
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    da = OracleDataAccess.NewDataAdapater(commandText, (System.Data.OracleClient.OracleConnection)connection);
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    da = OleDbDataAccess.NewDataAdapater(commandText, (System.Data.OleDb.OleDbConnection)connection);
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    da = OleDbDataAccess.NewDataAdapater(commandText, (System.Data.OleDb.OleDbConnection)connection);
                    break;
                default:
                    da = OleDbDataAccess.NewDataAdapater(commandText, (System.Data.OleDb.OleDbConnection)connection);
                    break;
            }
            return da;
        }

        /// <summary>
        /// 生成数据适配器
        /// </summary>
        /// <param name="commandText">操作语句或存储过程名 为参数传递做准备</param>
        /// <returns>数据适配器</returns>
        public IDataAdapter NewDataAdapater(string commandText)
        {
            // Only the SQLServer branch sets the timeout; the other branches leave the select
            // command at the provider default.
            IDataAdapter da = null;
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    // The adapter builds its own connection from ConnectionString, so manual mode
                    // and the cached Connection are not involved, and Fill opens and closes that
                    // connection itself.
                    da = SqlDataAccess.NewDataAdapater(commandText, this.ConnectionString);
                    ((System.Data.SqlClient.SqlDataAdapter)da).SelectCommand.CommandTimeout = this.commandTimeOut;
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    da = OracleDataAccess.NewDataAdapater(commandText, this.ConnectionString);
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    da = OleDbDataAccess.NewDataAdapater(commandText, this.ConnectionString);
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    da = OleDbDataAccess.NewDataAdapater(commandText, this.ConnectionString);
                    break;
                default:
                    da = OleDbDataAccess.NewDataAdapater(commandText, this.ConnectionString);
                    break;
            }
            return da;
        }

        /// <summary>
        /// 执行事务
        /// </summary>
        /// <param name="commandStructList">命令结构体数组</param>
        public void ExecuteTran(ArrayList commandStructList)
        {
            // In manual mode this may return the cached connection, already open and possibly used
            // by other calls.
            IDbConnection connection = NewConnection();

            try
            {
                // Opening only when closed lets the method run on a cached connection the caller
                // has already opened with Open.
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }

                // One transaction covers the whole list, so either every command commits or none
                // does.
                IDbTransaction transaction = connection.BeginTransaction();

                try
                {
                    // Each element is cast to CommandStruct by the foreach; an element of another
                    // type throws an InvalidCastException inside the try and so triggers the
                    // rollback. An empty list commits an empty transaction.
                    foreach (DataAccessStruct.CommandStruct state in commandStructList)
                    {
                        NewCommand(state, connection, transaction).ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                catch
                {
                    // Rolls back on the first failing command and rethrows the original exception,
                    // so the commands before it are undone too.
                    transaction.Rollback();
                    throw;
                }
            }
            catch
            {
                // Rethrows unchanged; it exists only so the finally block below runs on every
                // path.
                throw;
            }
            finally
            {
                // Outside manual mode the connection is closed whether the work succeeded or
                // failed; in manual mode it is left open for the caller to close with Close.
                if (!this.manualConnection && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 执行Sql事务
        /// 文本执行命令模式
        /// </summary>
        /// <param name="commandTextList">T-SQL数组</param>
        public void ExecuteSqlTran(ArrayList commandTextList)
        {
            // Same connection handling as ExecuteTran, but the list holds plain SQL strings run in
            // text mode.
            IDbConnection connection = NewConnection();
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }


                // A single transaction spans all statements, so a failure in the third of three
                // statements also undoes the first two.
                IDbTransaction transaction = connection.BeginTransaction();

                try
                {
                    // Each element must be a string; any other element type throws an
                    // InvalidCastException in the try, which rolls back.
                    foreach (string commandText in commandTextList)
                    {
                        NewCommand(commandText, connection, transaction).ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                catch
                {
                    // Undoes every statement already run, then rethrows the original exception.
                    transaction.Rollback();
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Outside manual mode the connection is closed whether or not the transaction
                // succeeded.
                if (!this.manualConnection && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }

        }

        /// <summary>
        /// 执行Sql
        /// 文本执行命令模式
        /// </summary>
        /// <param name="sqlString">T-SQL语句</param>
        /// <returns>隐射记录数</returns>
        public int ExecuteNonQuery(string sqlString)
        {
            // No transaction is used, so the statement commits on its own.
            IDbConnection connection = NewConnection();
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }
                // The command is built by the two-argument NewCommand, so its CommandType is the
                // provider default rather than being forced to Text, and the count of affected
                // rows is returned.
                return NewCommand(sqlString, connection).ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (!this.manualConnection && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 执行Command,适合于不用返回结果的操作
        /// </summary>
        /// <param name="commandStruct">命令结构体</param>
        /// <returns>隐射记录数</returns>
        public int ExecuteNonQuery(DataAccessStruct.CommandStruct commandStruct)
        {
            // Runs one CommandStruct outside a transaction, with its own CommandType and
            // parameters.
            IDbConnection connection = NewConnection();
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }
                // Output parameter values can be read from the struct's parameter objects after
                // this returns, because those same objects were added to the command.
                return NewCommand(commandStruct, connection, null).ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (!this.manualConnection && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }


        /// <summary>
        /// 单值操作
        /// 文本执行命令模式
        /// </summary>
        /// <param name="sqlString">T-SQL语句</param>
        /// <returns>过滤后记录的第一行第一列</returns>
        public object ExecuteScalar(string sqlString)
        {
            // Opens, runs and then closes the connection, as ExecuteNonQuery does, unless manual
            // mode is on.
            IDbConnection connection = NewConnection();
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }
                // ADO.NET gives back the first column of the first row, null when there are no
                // rows and DBNull.Value when that cell holds a database null.
                return NewCommand(sqlString, connection).ExecuteScalar();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (!this.manualConnection && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 单值操作
        /// </summary>
        /// <param name="commandStruct">命令结构体</param>
        /// <returns>过滤后记录的第一行第一列</returns>
        public object ExecuteScalar(DataAccessStruct.CommandStruct commandStruct)
        {
            // Same as the string overload, but text, type and parameters come from the struct.
            IDbConnection connection = NewConnection();
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }
                // No transaction is attached, so the command runs and commits on its own.
                return NewCommand(commandStruct, connection, null).ExecuteScalar();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (!this.manualConnection && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 执行Sql获取内存表
        /// </summary>
        /// <param name="sqlString">操作字符串</param>
        /// <returns>DataSet</returns>
        public DataSet ExecuteQueryDataSet(string sqlString)
        {
            // No explicit open or close is needed: Fill opens the adapter's closed connection and
            // closes it again when done.
            DataSet ds = new DataSet();
            // A batch returning several result sets fills several tables, named Table, Table1 and
            // so on.
            NewDataAdapater(sqlString).Fill(ds);
            return ds;
        }

        /// <summary>
        /// 执行Sql获取内存表
        /// </summary>
        /// <param name="sqlString">操作字符串</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteQueryDataTable(string sqlString)
        {
            // Fills a whole DataSet and keeps only the first table.
            DataSet ds = new DataSet();
            NewDataAdapater(sqlString).Fill(ds);
            // A statement that returns no result set leaves the DataSet empty, so null is returned
            // instead of throwing on Tables[0].
            if (ds.Tables.Count < 1)
            {
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 执行Sql获取内存表
        /// </summary>
        /// <param name="sqlString">操作字符串</param>
        /// <param name="tableIndex">表索引</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteQueryDataTable(string sqlString, int tableIndex)
        {
            DataSet ds = new DataSet();
            NewDataAdapater(sqlString).Fill(ds);
            // Returns null when the index is past the last table: with two result sets, index 1
            // gives the second table and index 2 gives null.
            if (ds.Tables.Count <= tableIndex)
            {
                return null;
            }
            return ds.Tables[tableIndex];
        }

        /// <summary>
        /// 执行Sql获取内存表
        /// </summary>
        /// <param name="commandStruct">命令结构体</param>
        /// <returns>DataSet</returns>
        public DataSet ExecuteQueryDataSet(DataAccessStruct.CommandStruct commandStruct)
        {
            DataSet ds = new DataSet();
            // In manual mode NewConnection returns the cached connection; Fill leaves it open if
            // it was already open and otherwise opens and closes it around the fill.
            NewDataAdapater(NewCommand(commandStruct, this.NewConnection(), null)).Fill(ds);
            return ds;
        }

        /// <summary>
        /// 执行Sql获取内存表
        /// </summary>
        /// <param name="commandStruct">命令结构体</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteQueryDataTable(DataAccessStruct.CommandStruct commandStruct)
        {
            DataSet ds = new DataSet();
            // Same fill as the CommandStruct DataSet overload; null stands for an empty result
            // instead of a missing table.
            NewDataAdapater(NewCommand(commandStruct, this.NewConnection(), null)).Fill(ds);
            if (ds.Tables.Count < 1)
            {
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 执行Sql获取内存表
        /// </summary>
        /// <param name="commandStruct">命令结构体</param>
        /// <param name="tableIndex">表索引</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteQueryDataTable(DataAccessStruct.CommandStruct commandStruct, int tableIndex)
        {
            DataSet ds = new DataSet();
            NewDataAdapater(NewCommand(commandStruct, this.NewConnection(), null)).Fill(ds);
            // Same bound as the string overload: the index must be below the table count, or null
            // is returned.
            if (ds.Tables.Count <= tableIndex)
            {
                return null;
            }
            return ds.Tables[tableIndex];
        }

        /// <summary>
        /// 打开全局连接,人工控制时使用
        /// </summary>
        public void Open()
        {
            //只有人工控制连接时才需要这个方法
            if (!this.manualConnection)
            {
                // Outside manual mode every call manages its own connection, so there is nothing
                // to open.
                return;
            }

            // Nothing is cached until NewConnection has run at least once in manual mode, or a
            // connection has been assigned to Connection.
            if (this.connection == null)
            {
                return;
            }

            // No state check here, so the cached connection must be closed when this is called;
            // IDbConnection implementations throw when opening an open connection.
            this.connection.Open();
        }

        /// <summary>
        /// 关闭全局连接,人工控制时使用
        /// </summary>
        public void Close()
        { //只有人工控制连接时才需要这个方法
            // Outside manual mode the Execute methods already close their own connections.
            if (!this.manualConnection)
            {
                return;
            }

            if (this.connection == null)
            {
                return;
            }

            // The state test makes repeated Close calls harmless; the cached connection stays in
            // the field and can be opened again.
            if (this.connection.State != ConnectionState.Closed)
            {
                this.connection.Close();
            }
        }


        /// <summary>
        /// 生成命令构建器
        /// </summary>
        /// <returns>命令构建器</returns>
        public System.Data.Common.DbCommandBuilder NewCommandBuilder()
        {
            // Dispatches on DbType as the other factories do; the builder is created with no
            // adapter attached.
            System.Data.Common.DbCommandBuilder cb = null;
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    cb = SqlDataAccess.NewCommandBuilder();
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    cb = OracleDataAccess.NewCommandBuilder();
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    cb = OleDbDataAccess.NewCommandBuilder();
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    cb = OleDbDataAccess.NewCommandBuilder();
                    break;
                default:
                    cb = OleDbDataAccess.NewCommandBuilder();
                    break;
            }

            // Guards against a helper returning null.
            if (cb == null)
            {
                return null;
            }

            // A builder created without an adapter has no adapter to carry timeouts, so it is
            // returned as is.
            if (cb.DataAdapter == null)
            {
                return cb;
            }

            System.Data.Common.DbCommand dc;


            // The same timeout is written onto each of the adapter's commands that is not null,
            // one after another.
            dc = cb.DataAdapter.InsertCommand;

            if (dc != null)
            {
                dc.CommandTimeout = this.commandTimeOut;
            }

            dc = cb.DataAdapter.DeleteCommand;
            if (dc != null)
            {
                dc.CommandTimeout = this.commandTimeOut;
            }


            dc = cb.DataAdapter.SelectCommand;
            if (dc != null)
            {
                dc.CommandTimeout = this.commandTimeOut;
            }

            return cb;
        }

        /// <summary>
        /// 生成命令构建器
        /// </summary>
        /// <param name="da">数据适配器</param>
        /// <returns>命令构建器</returns>
        public System.Data.Common.DbCommandBuilder NewCommandBuilder(IDataAdapter da)
        {
            // The adapter is cast to the provider's concrete type, so it must come from
            // NewDataAdapater with the same DbType, or an InvalidCastException follows.
            System.Data.Common.DbCommandBuilder cb = null;
            switch (this.DbType)
            {
                case DataAccessStruct.DatabaseType.SQLServer:
                    cb = SqlDataAccess.NewCommandBuilder((System.Data.SqlClient.SqlDataAdapter)da);
                    break;
                case DataAccessStruct.DatabaseType.Oracle:
                    cb = OracleDataAccess.NewCommandBuilder((System.Data.OracleClient.OracleDataAdapter)da);
                    break;
                case DataAccessStruct.DatabaseType.Xml:
                    cb = OleDbDataAccess.NewCommandBuilder((System.Data.OleDb.OleDbDataAdapter)da);
                    break;
                case DataAccessStruct.DatabaseType.OleDb:
                    cb = OleDbDataAccess.NewCommandBuilder((System.Data.OleDb.OleDbDataAdapter)da);
                    break;
                default:
                    cb = OleDbDataAccess.NewCommandBuilder((System.Data.OleDb.OleDbDataAdapter)da);
                    break;
            }

            // Guards against a helper returning null before the adapter's commands are touched.
            if (cb == null)
            {
                return null;
            }

            System.Data.Common.DbCommand dc;

            
            // Any of the adapter's commands that is present receives the current CommandTimeOut; a
            // null one is skipped.
            dc = cb.DataAdapter.InsertCommand;

            if (dc != null)
            {
                dc.CommandTimeout = this.commandTimeOut;
            }

            dc = cb.DataAdapter.DeleteCommand;
            if (dc != null)
            {
                dc.CommandTimeout = this.commandTimeOut;
            }


            dc = cb.DataAdapter.SelectCommand;
            if (dc != null)
            {
                dc.CommandTimeout = this.commandTimeOut;
            }

            return cb;
        }

        #endregion

  
    }
}
