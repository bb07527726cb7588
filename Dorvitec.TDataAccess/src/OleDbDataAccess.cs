/*
 * Maps the provider-neutral DataType values to OLE DB parameter types, and puts static factory
 * methods in front of the OLE DB connection, command, data adapter and command builder
 * constructors. The factories chain through their signatures. A connection from NewConnection can
 * be passed to NewCommand or NewDataAdapater. A command can be wrapped by an adapter. An adapter
 * can be handed to NewCommandBuilder, which derives insert, update and delete commands from the
 * adapter's select command. The class holds no state, so each call returns a new object that the
 * caller owns and disposes.
 */
using System;

using static Dorvitec.TIDataAccess.DataAccessStruct;
using System.Data.OleDb;
using System.Data;

namespace Dorvitec.TDataAccess
{
    /// <summary>
    /// All members are static, so no instance is ever created. Being internal, only code in this
    /// assembly can call these factories.
    /// </summary>
    internal class OleDbDataAccess
    {
        #region AddParameter

        /// <summary>
        /// Creates the parameter with no size, so the provider infers the length from the value.
        /// Double maps to Decimal rather than a floating type, so a value such as 1.5 is sent as a
        /// decimal.
        /// </summary>
        public static OleDbParameter AddParameter(string name, DataType type)
        {
            switch (type)
            {
                case DataType.Char:
                    return new OleDbParameter(name, OleDbType.VarChar);
                case DataType.Int:
                    return new OleDbParameter(name, OleDbType.Integer);
                case DataType.Double:
                    return new OleDbParameter(name, OleDbType.Decimal);
                case DataType.DateTime:
                    return new OleDbParameter(name, OleDbType.Date);
                case DataType.ByteStream:
                    return new OleDbParameter(name, OleDbType.Binary);
                case DataType.LongChar:
                    return new OleDbParameter(name, OleDbType.LongVarChar);
                // Any DataType value not listed above falls back to VarChar, the same as Char.
                default:
                    return new OleDbParameter(name, OleDbType.VarChar);
            }     
        }

        /// <summary>
        /// Uses the same mapping as the unsized overload but passes the size for every type,
        /// including fixed-width ones such as Integer and Date. Callers can therefore supply one
        /// size argument whatever the type.
        /// </summary>
        public static OleDbParameter AddParameter(string name, DataType type, int size)
        {
            switch (type)
            {
                case DataType.Char:
                    return new OleDbParameter(name, OleDbType.VarChar,size);
                case DataType.Int:
                    return new OleDbParameter(name, OleDbType.Integer, size);
                case DataType.Double:
                    return new OleDbParameter(name, OleDbType.Decimal, size);
                case DataType.DateTime:
                    return new OleDbParameter(name, OleDbType.Date, size);
                case DataType.ByteStream:
                    return new OleDbParameter(name, OleDbType.Binary, size);
                case DataType.LongChar:
                    return new OleDbParameter(name, OleDbType.LongVarChar, size);
                default:
                    return new OleDbParameter(name, OleDbType.VarChar, size);
            }
        }

        /// <summary>
        /// Adds Direction to the sized overload so stored-procedure output and return values can be
        /// read back.
        /// </summary>
        public static OleDbParameter AddParameter(string name, DataType type, int size,ParameterDirection parameterDirection)
        {
            // Each branch creates the parameter, sets its Direction, and returns it, so the
            // initial null is never returned.
            OleDbParameter pOleDb=null;
            switch (type)
            {
                case DataType.Char:
                     pOleDb= new OleDbParameter(name, OleDbType.VarChar, size);
                     pOleDb.Direction=parameterDirection;
                     return pOleDb;
                case DataType.Int:
                     pOleDb = new OleDbParameter(name, OleDbType.Integer, size);
                     pOleDb.Direction = parameterDirection;
                     return pOleDb;
                case DataType.Double:
                     pOleDb = new OleDbParameter(name, OleDbType.Decimal, size);
                     pOleDb.Direction = parameterDirection;
                     return pOleDb;
                case DataType.DateTime:
                     pOleDb = new OleDbParameter(name, OleDbType.Date, size);
                     pOleDb.Direction = parameterDirection;
                     return pOleDb;
                case DataType.ByteStream:
                     pOleDb = new OleDbParameter(name, OleDbType.Binary, size);
                     pOleDb.Direction = parameterDirection;
                     return pOleDb;
                case DataType.LongChar:
                     pOleDb = new OleDbParameter(name, OleDbType.LongVarChar, size);
                     pOleDb.Direction = parameterDirection;
                     return pOleDb;
                // An unrecognised type still gets the requested size and direction, as a VarChar
                // parameter.
                default:
                     pOleDb = new OleDbParameter(name, OleDbType.VarChar, size);
                     pOleDb.Direction = parameterDirection;
                     return pOleDb;
            }          
        }        
        #endregion

        #region New Connection
        
        /// <summary>
        /// The connection is created closed; callers must open it before executing any command on
        /// it.
        /// </summary>
        public static OleDbConnection NewConnection(string connectionString)
        {          
            return new OleDbConnection(connectionString);
        }
        #endregion

        #region New Command
        /// <summary>
        /// The returned command has neither text nor connection, and both must be assigned before
        /// it can execute.
        /// </summary>
        public static OleDbCommand NewCommand()
        {
            return new OleDbCommand();
        }
        public static OleDbCommand NewCommand(string commandText, OleDbConnection connection)
        {
            return new OleDbCommand(commandText, connection);
        }
        #endregion

        #region New DataAdapater
        /// <summary>
        /// The empty adapter has no SelectCommand, so one must be assigned before Fill or before
        /// the adapter is given to NewCommandBuilder.
        /// </summary>
        public static OleDbDataAdapter NewDataAdapater()
        {
            return new OleDbDataAdapter();
        }

        public static OleDbDataAdapter NewDataAdapater(OleDbCommand command)
        {
            return new OleDbDataAdapter(command);
        }

        public static OleDbDataAdapter NewDataAdapater(string commandText, OleDbConnection connection)
        {
            return new OleDbDataAdapter(commandText, connection);
        }

        /// <summary>
        /// Takes a connection string instead of a connection, so the adapter creates its own
        /// OleDbConnection from it.
        /// </summary>
        public static OleDbDataAdapter NewDataAdapater(string commandText, string connectionString)
        {
            return new OleDbDataAdapter(commandText, connectionString);
        }
        #endregion

        #region New CommandBuilder

        /// <summary>
        /// The builder has no adapter attached, so its DataAdapter must be set before it can
        /// generate commands.
        /// </summary>
        public static OleDbCommandBuilder NewCommandBuilder()
        {
            return new OleDbCommandBuilder();
        }

        /// <summary>
        /// Binds the builder to the adapter, which lets it generate insert, update and delete
        /// commands from the adapter's select command.
        /// </summary>
        public static OleDbCommandBuilder NewCommandBuilder(OleDbDataAdapter da)
        {
            return new OleDbCommandBuilder(da);
        }
        #endregion
    }
}
