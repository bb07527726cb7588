/*
 * Plays the same role as the OLE DB factory, but for System.Data.OracleClient. DataType values map
 * to OracleType: Int to Int32, Double to Double, DateTime to DateTime, ByteStream to Blob and
 * LongChar to Clob. Char and any unrecognised value map to VarChar. The connection, command,
 * adapter and command builder factories chain in the same order as their OLE DB counterparts, and
 * each call returns a new object for the caller to own.
 */
using System;

using System.Data;
using System.Data.OracleClient;
using static Dorvitec.TIDataAccess.DataAccessStruct;

namespace Dorvitec.TDataAccess
{
    /// <summary>
    /// Internal and stateless; every member is a static factory.
    /// </summary>
    internal class OracleDataAccess
    {
        #region AddParameter

        /// <summary>
        /// Creates the parameter without a size, leaving the length to be inferred from the
        /// assigned value.
        /// </summary>
        public static OracleParameter AddParameter(string name, DataType type)
        {
            switch (type)
            {
                case DataType.Char:
                    return new OracleParameter(name, OracleType.VarChar);
                case DataType.Int:
                    return new OracleParameter(name, OracleType.Int32);
                case DataType.Double:
                    return new OracleParameter(name, OracleType.Double);
                case DataType.DateTime:
                    return new OracleParameter(name, OracleType.DateTime);
                case DataType.ByteStream:
                    // The Blob parameter is built through its properties rather than the
                    // two-argument constructor. The resulting parameter carries only the name and
                    // the Blob type.
                    OracleParameter pOraByte = new OracleParameter();
                    pOraByte.ParameterName = name;
                    pOraByte.OracleType = OracleType.Blob;
                    return pOraByte;
                case DataType.LongChar:
                    return new OracleParameter(name, OracleType.Clob);
                default:
                    return new OracleParameter(name, OracleType.VarChar);
            }
        }

        /// <summary>
        /// Passes the size for every type. For example, AddParameter("p", DataType.Int, 10) yields
        /// an Int32 parameter whose Size is 10, even though Int32 is fixed width.
        /// </summary>
        public static OracleParameter AddParameter(string name, DataType type, int size)
        {
            switch (type)
            {
                case DataType.Char:
                    return new OracleParameter(name, OracleType.VarChar, size);
                case DataType.Int:
                    return new OracleParameter(name, OracleType.Int32, size);
                case DataType.Double:
                    return new OracleParameter(name, OracleType.Double, size);
                case DataType.DateTime:
                    return new OracleParameter(name, OracleType.DateTime, size);
                case DataType.ByteStream:
                    // As in the unsized overload, the Blob parameter is built through properties,
                    // with Size assigned after the type.
                    OracleParameter pOraByte = new OracleParameter();
                    pOraByte.ParameterName = name;
                    pOraByte.OracleType = OracleType.Blob;
                    pOraByte.Size = size;
                    return pOraByte;
                case DataType.LongChar:
                    return new OracleParameter(name, OracleType.Clob, size);
                // Unrecognised types become VarChar with the given size.
                default:
                    return new OracleParameter(name, OracleType.VarChar, size);
            }
        }

        public static OracleParameter AddParameter(string name, DataType type, int size, ParameterDirection parameterDirection)
        {
            // Every branch assigns the parameter and its Direction before returning, so the
            // initial null never escapes.
            OracleParameter pOracle = null;
            switch (type)
            {
                case DataType.Char:
                    pOracle = new OracleParameter(name, OracleType.VarChar, size);
                    pOracle.Direction = parameterDirection;
                    return pOracle;
                case DataType.Int:
                    pOracle = new OracleParameter(name, OracleType.Int32, size);
                    pOracle.Direction = parameterDirection;
                    return pOracle;
                case DataType.Double:
                    pOracle = new OracleParameter(name, OracleType.Double, size);
                    pOracle.Direction = parameterDirection;
                    return pOracle;
                case DataType.DateTime:
                    pOracle = new OracleParameter(name, OracleType.DateTime, size);
                    pOracle.Direction = parameterDirection;
                    return pOracle;
                case DataType.ByteStream:
                    // Unlike the two overloads above, the Blob case here uses the sized
                    // constructor directly and then sets Direction, for example Output to read a
                    // Blob back from a procedure.
                    pOracle = new OracleParameter(name, OracleType.Blob, size);
                    pOracle.Direction = parameterDirection;                    
                    return pOracle;
                case DataType.LongChar:
                    pOracle = new OracleParameter(name, OracleType.Clob, size);
                    pOracle.Direction = parameterDirection;
                    return pOracle;
                default:
                    pOracle = new OracleParameter(name, OracleType.VarChar, size);
                    pOracle.Direction = parameterDirection;
                    return pOracle;
            }
        } 
        #endregion

        #region New Connection

        /// <summary>
        /// The connection is created closed and must be opened by the caller.
        /// </summary>
        public static OracleConnection NewConnection(string connectionString)
        {
            return new OracleConnection(connectionString);
        }
        #endregion

        #region New Command
        /// <summary>
        /// The command has no text or connection, and both must be set before execution.
        /// </summary>
        public static OracleCommand NewCommand()
        {
            return new OracleCommand();
        }
        public static OracleCommand NewCommand(string commandText, OracleConnection connection)
        {
            return new OracleCommand(commandText, connection);
        }
        #endregion

        #region New DataAdapater
        /// <summary>
        /// The adapter starts without a SelectCommand, which must be assigned before Fill or
        /// command building.
        /// </summary>
        public static OracleDataAdapter NewDataAdapater()
        {
            return new OracleDataAdapter();
        }

        public static OracleDataAdapter NewDataAdapater(OracleCommand command)
        {
            return new OracleDataAdapter(command);
        }

        public static OracleDataAdapter NewDataAdapater(string commandText, OracleConnection connection)
        {
            return new OracleDataAdapter(commandText, connection);
        }

        /// <summary>
        /// The adapter builds its own OracleConnection from the connection string instead of using
        /// an existing one.
        /// </summary>
        public static OracleDataAdapter NewDataAdapater(string commandText, string connectionString)
        {
            return new OracleDataAdapter(commandText, connectionString);
        }
        #endregion

        #region New CommandBuilder

        /// <summary>
        /// The builder starts without an adapter; DataAdapter must be assigned before it can
        /// generate commands.
        /// </summary>
        public static OracleCommandBuilder NewCommandBuilder()
        {
            return new OracleCommandBuilder();
        }

        /// <summary>
        /// Ties the builder to the adapter, so insert, update and delete commands are derived from
        /// its select command.
        /// </summary>
        public static OracleCommandBuilder NewCommandBuilder(OracleDataAdapter da)
        {
            return new OracleCommandBuilder(da);
        }
        #endregion
    }
}
