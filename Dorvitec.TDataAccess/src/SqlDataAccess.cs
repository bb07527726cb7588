/*
 * Builds SQL Server objects from the SqlClient library for the dispatching data access class,
 * which calls these static factories when its database kind is SQLServer. Parameters are mapped
 * from the shared DataType enum to SqlDbType, and connections, commands, adapters and command
 * builders are returned newly made, without opening or configuring anything further.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dorvitec.TIDataAccess;

namespace Dorvitec.TDataAccess
{
	/// <summary>
	/// SQLDataAccess SqlServerData操作
	/// </summary>
	internal class SqlDataAccess
	{
		
		/// <summary>
		/// 分配参数
		/// </summary>
		/// <param name="name">参数名称</param>
		/// <param name="type">参数值类型</param>
		/// <returns>参数</returns>
		public static SqlParameter AddParameter( string name, DataAccessStruct.DataType type )
		{
			// Maps the shared type to SQL Server: String to VarChar, Int to Int, Decimal to
			// Decimal, DateTime to DateTime, Blob to Image, Clob to Text.
			switch (type)
			{
				case DataAccessStruct.DataType.String:
					return new SqlParameter(name, SqlDbType.VarChar);
				case DataAccessStruct.DataType.Int:
					return new SqlParameter(name, SqlDbType.Int);
				case DataAccessStruct.DataType.Decimal:
					return new SqlParameter(name, SqlDbType.Decimal);
				case DataAccessStruct.DataType.DateTime:
					return new SqlParameter(name, SqlDbType.DateTime);
				case DataAccessStruct.DataType.Blob:
					return new SqlParameter(name, SqlDbType.Image);
				case DataAccessStruct.DataType.Clob:
					return new SqlParameter(name, SqlDbType.Text);
				// Any DataType not listed above becomes VarChar, so an unmapped type still yields
				// a parameter.
				default:
					return new SqlParameter(name, SqlDbType.VarChar);
			}
		}

         /// <summary>
		/// 分配参数
		/// </summary>
		/// <param name="name">参数名称</param>
		/// <param name="type">参数类型</param>
		/// <param name="size">参数大小</param>
		/// <returns>参数</returns>
		public static SqlParameter AddParameter( string name, DataAccessStruct.DataType type, int size )
		{
			// Same mapping as the two-argument overload, with size passed as the parameter's Size.
			switch (type)
			{
				case DataAccessStruct.DataType.String:
					return new SqlParameter( name, SqlDbType.VarChar, size );
				case DataAccessStruct.DataType.Int:
					return new SqlParameter( name, SqlDbType.Int, size );
				case DataAccessStruct.DataType.Decimal:
					return new SqlParameter( name, SqlDbType.Decimal, size );
				case DataAccessStruct.DataType.DateTime:
					return new SqlParameter( name, SqlDbType.DateTime, size );
				case DataAccessStruct.DataType.Blob:
					return new SqlParameter( name, SqlDbType.Image, size );
				case DataAccessStruct.DataType.Clob:
					return new SqlParameter( name, SqlDbType.Text, size );
				// Unlisted types again fall back to VarChar, now with the given size.
				default:
					return new SqlParameter( name, SqlDbType.VarChar, size );
			}
		}

        /// <summary>
		/// 分配参数
		/// </summary>
		/// <param name="name">参数名称</param>
		/// <param name="type">参数类型</param>
		/// <param name="size">参数大小</param>
		/// <param name="parameterDirection">参数方向</param>
		/// <returns>参数</returns>
		public static SqlParameter AddParameter( string name, DataAccessStruct.DataType type, int size, ParameterDirection parameterDirection )
		{
			// Each branch builds the parameter with the same mapping and size, then sets its
			// direction before returning it.
			SqlParameter sqlParameter = null;
			switch (type)
			{
				case DataAccessStruct.DataType.String:
					sqlParameter = new SqlParameter( name, SqlDbType.VarChar, size );
					sqlParameter.Direction = parameterDirection;
					return sqlParameter;
				case DataAccessStruct.DataType.Int:
					sqlParameter = new SqlParameter( name, SqlDbType.Int, size );
					sqlParameter.Direction = parameterDirection;
					return sqlParameter;
				case DataAccessStruct.DataType.Decimal:
					sqlParameter = new SqlParameter( name, SqlDbType.Decimal, size );
					sqlParameter.Direction = parameterDirection;
					return sqlParameter;
				case DataAccessStruct.DataType.DateTime:
					sqlParameter = new SqlParameter( name, SqlDbType.DateTime, size );
					sqlParameter.Direction = parameterDirection;
					return sqlParameter;
				case DataAccessStruct.DataType.Blob:
					sqlParameter = new SqlParameter( name, SqlDbType.Image, size );
					sqlParameter.Direction = parameterDirection;
					return sqlParameter;
				case DataAccessStruct.DataType.Clob:
					sqlParameter = new SqlParameter( name, SqlDbType.Text, size );
					sqlParameter.Direction = parameterDirection;
					return sqlParameter;
				default:
					sqlParameter = new SqlParameter( name, SqlDbType.VarChar, size );
					sqlParameter.Direction = parameterDirection;
					return sqlParameter;
			}
		}	


		/// <summary>
		/// 生成连接字符
		/// </summary>
		/// <param name="connectionString">连接字符</param>
		/// <returns>连接对象</returns>
		public static SqlConnection NewConnection( string connectionString )
		{
			// The connection is returned closed; opening it is left to the caller.
			return new SqlConnection( connectionString );
		}

        /// <summary>
        /// 生成命令操作
        /// </summary>
        /// <returns>命令操作</returns>
        public static SqlCommand NewCommand()
		{
			return new SqlCommand();
		}	

		/// <summary>
		/// 生成命令操作
		/// </summary>
		/// <param name="commandText">T-SQL语句 或 存储过程</param>
		/// <param name="connection">数据库连接对象</param>
		/// <returns>命令操作</returns>
		public static SqlCommand NewCommand(string commandText, SqlConnection connection)
		{
			// Ties the text to the connection without setting CommandType or a timeout; the caller
			// sets those.
			return new SqlCommand(commandText, connection);
		}

		/// <summary>
		/// 生成数据适配器
		/// </summary>
		/// <returns>数据适配器</returns>
		public static SqlDataAdapter NewDataAdapater()
		{
			// Has no SelectCommand, which is why the caller tests for null before setting a
			// timeout.
			return new SqlDataAdapter();
		}	

		/// <summary>
		/// 生成数据适配器
		/// </summary>
		/// <param name="command">已生成的数据命令</param>
		/// <returns>数据适配器</returns>
		public static SqlDataAdapter NewDataAdapater( SqlCommand command )
		{
			// The command becomes the adapter's SelectCommand.
			return new SqlDataAdapter( command );
		}	

		/// <summary>
		/// 生成数据适配器
		/// </summary>
		/// <param name="commandText">操作语句或存储过</param>
		/// <param name="connection">连接对象</param>
		/// <returns>数据适配器</returns>		
		public static SqlDataAdapter NewDataAdapater( string commandText, SqlConnection connection )
		{
			return new SqlDataAdapter( commandText, connection );
		}	

		/// <summary>
		/// 生成数据适配器
		/// </summary>
		/// <param name="commandText">操作语句或存储过</param>
		/// <param name="connectionString">连接字符串</param>
		/// <returns>数据适配器</returns>		
		public static SqlDataAdapter NewDataAdapater( string commandText, string connectionString )
		{
			// SqlDataAdapter builds its own SqlConnection from the string, so the adapter owns
			// that connection.
			return new SqlDataAdapter( commandText, connectionString );
		}	

		/// <summary>
		/// 生成命令构建器
		/// </summary>
		/// <returns>命令构建器</returns>
		public static SqlCommandBuilder NewCommandBuilder()
		{
			return new SqlCommandBuilder(); 
		}	

		/// <summary>
		/// 生成命令构建器
		/// </summary>
		/// <param name="da">数据适配器</param>
		/// <returns>命令构建器</returns>
        public static SqlCommandBuilder NewCommandBuilder(SqlDataAdapter da)
		{
			// The builder derives insert, update and delete statements for the adapter from its
			// SelectCommand.
			return new SqlCommandBuilder( da ); 
		}	
	}
}
