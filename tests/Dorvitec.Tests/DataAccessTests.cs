/*
 * Runs DataAccess against the test SQL Server. It covers parameter and command objects for each
 * database type, parameterized text, a stored procedure on a connection kept open, transactions,
 * command-builder inserts, and the Util credential and existence checks. Command builds a
 * CommandStruct from name, value pairs with every parameter typed VarChar. NewVip gives
 * 13-character keys, so rows from different runs are unlikely to meet.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using Dorvitec.TCommons;
using Dorvitec.TDataAccess;
using Dorvitec.TIDataAccess;
using Xunit;

/// <summary>
/// DataAccess and the TCommons database calls against the SQL Server stand-in that test.sh starts.
/// </summary>
public class DataAccessTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets a fresh DataAccess chosen by
    /// the type name SQLServer.
    /// </summary>
    readonly DataAccess da = new DataAccess(TestEnv.ConnectionString, "SQLServer");

    static DataAccessStruct.CommandStruct Command(IDataAccess da, string text, CommandType type, params object[] nameValues)
    {
        DataAccessStruct.CommandStruct cs = new DataAccessStruct.CommandStruct();
        cs.CommandText = text;
        cs.CommandType = type;
        // Integer division turns pairs into parameters, so three arguments give one parameter and
        // the odd last name is dropped.
        cs.Parameters = new IDataParameter[nameValues.Length / 2];
        for (int i = 0; i < cs.Parameters.Length; i++)
        {
            cs.Parameters[i] = da.AddParameter((string)nameValues[2 * i], DataAccessStruct.DataType.VarChar);
            cs.Parameters[i].Value = nameValues[2 * i + 1];
        }
        return cs;
    }

    static string NewVip()
    {
        // T plus the first 12 hex digits of a Guid.
        return "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
    }

    [Fact]
    public void EachDatabaseTypeBuildsItsProvidersObjects()
    {
        // The callers' type names (cmVarChar, Integer, LongChar, SqlServer2000) reach each provider's switch
        // (Mono has no OleDb provider, so that path is not run here).
        IDataParameter sql = new DataAccess("", DataAccessStruct.DatabaseType.SqlServer2000).AddParameter("@a", DataAccessStruct.DataType.cmVarChar);
        Assert.Equal(SqlDbType.VarChar, ((SqlParameter)sql).SqlDbType);
        // An empty connection string is enough for building parameters and commands here.
        OracleParameter oracle = (OracleParameter)new DataAccess("", "Oracle").AddParameter("a", DataAccessStruct.DataType.Integer, 4);
        Assert.Equal(OracleType.Int32, oracle.OracleType);
        oracle = (OracleParameter)new DataAccess("", "Oracle").AddParameter("a", DataAccessStruct.DataType.LongChar, 10, ParameterDirection.Output);
        Assert.Equal(OracleType.Clob, oracle.OracleType);
        Assert.Equal(ParameterDirection.Output, oracle.Direction);
        Assert.IsType<OracleCommand>(new DataAccess("", "Oracle").NewCommand());
    }

    [Fact]
    public void ParameterizedQueryKeepsChineseText()
    {
        string vip = NewVip();
        // Chinese text travels through VarChar-typed parameters and reads back unchanged by table
        // and by scalar.
        da.ExecuteNonQuery(Command(da, "INSERT INTO CustomerVip(Vip,Name,Sex) VALUES(@Vip,@Name,@Sex)", CommandType.Text, "@Vip", vip, "@Name", "王小明", "@Sex", "男"));
        DataTable dt = da.ExecuteQueryDataTable(Command(da, "SELECT Name,Sex FROM CustomerVip WHERE Vip=@Vip", CommandType.Text, "@Vip", vip));
        Assert.Equal(1, dt.Rows.Count);
        Assert.Equal("王小明", dt.Rows[0]["Name"]);
        Assert.Equal("男", da.ExecuteScalar(Command(da, "SELECT Sex FROM CustomerVip WHERE Vip=@Vip", CommandType.Text, "@Vip", vip)));
    }

    [Fact]
    public void StoredProcedureRunsOnAManualConnectionThatKeepsTempTables()
    {
        string vip = NewVip(), vips = Util.GetGuidString(), result = Util.GetGuidString();
        // Two ledger rows, 30 and 12.5, committed together. Only the first is dated before the
        // EndDate passed below.
        da.ExecuteSqlTran(new ArrayList {
            "INSERT INTO VipLedger(Vip,Integral,LedgerDate) VALUES('" + vip + "',30,'2024-01-05')",
            "INSERT INTO VipLedger(Vip,Integral,LedgerDate) VALUES('" + vip + "',12.5,'2024-03-01')" });
        // Keeps one connection open across the calls below, so the ## table made by the first call
        // still exists for the procedure.
        da.ManualConnection = true;
        try
        {
            da.ExecuteNonQuery("SELECT '" + vip + "' Vip INTO [" + vips + "]");
            // The procedure gets the member table name, an end date and the name of the result
            // table it fills. These parameter names have no @.
            da.ExecuteNonQuery(Command(da, "p_GetVipIntegral", CommandType.StoredProcedure, "VipTable", vips, "EndDate", "2024-02-01", "DataTable", result));
            // Only the row before EndDate counts, so the result is 30, not 42.5.
            Assert.Equal(30m, Convert.ToDecimal(da.ExecuteScalar("SELECT IntegralAmount FROM [" + result + "]")));
            // A nonzero count converts to true, which shows the input table outlives the call.
            Assert.True(Convert.ToBoolean(da.ExecuteScalar("SELECT COUNT(*) FROM [" + vips + "]")));
        }
        finally
        {
            // Close ends the kept connection, and resetting ManualConnection lets later calls open
            // their own connection.
            da.Close();
            da.ManualConnection = false;
        }
        // The ## tables go with the connection that made them.
        Assert.Throws<SqlException>(() => da.ExecuteScalar("SELECT COUNT(*) FROM [" + vips + "]"));
    }

    [Fact]
    public void ExecuteTranRollsEveryCommandBackWhenOneFails()
    {
        string vip = NewVip();
        ArrayList commands = new ArrayList {
            Command(da, "INSERT INTO CustomerVip(Vip,Name) VALUES(@Vip,'回滚')", CommandType.Text, "@Vip", vip),
            Command(da, "INSERT INTO NoSuchTable(Vip) VALUES(@Vip)", CommandType.Text, "@Vip", vip) };
        // The second command fails, so ExecuteTran throws and the first insert is undone, leaving
        // a count of 0.
        Assert.Throws<SqlException>(() => da.ExecuteTran(commands));
        Assert.Equal(0, da.ExecuteScalar(Command(da, "SELECT COUNT(*) FROM CustomerVip WHERE Vip=@Vip", CommandType.Text, "@Vip", vip)));
        // The same Vip inserts cleanly afterwards, which shows that nothing was left behind and
        // that a single-command transaction commits.
        da.ExecuteTran(new ArrayList { Command(da, "INSERT INTO CustomerVip(Vip,Name) VALUES(@Vip,'提交')", CommandType.Text, "@Vip", vip) });
        Assert.Equal(1, da.ExecuteScalar(Command(da, "SELECT COUNT(*) FROM CustomerVip WHERE Vip=@Vip", CommandType.Text, "@Vip", vip)));
    }

    [Fact]
    public void CommandBuilderInsertsTheAddedRow()
    {
        string id = NewVip();
        SqlDataAdapter adapter = (SqlDataAdapter)da.NewDataAdapater("SELECT * FROM [Customer]");
        // The builder made here gives the adapter the INSERT that Update needs.
        da.NewCommandBuilder(adapter);
        DataTable dt = new DataTable();
        adapter.Fill(dt);
        // Rows.Add fills columns in order, so the key goes to Customer's first column and the name
        // to its second.
        dt.Rows.Add(id, "新门店");
        adapter.Update(dt);
        Assert.Equal("新门店", da.ExecuteScalar("SELECT Abbrev FROM Customer WHERE Customer_ID='" + id + "'"));
    }

    [Fact]
    public void UtilDatabaseChecks()
    {
        // Set before the Util calls below, some of which are given no DataAccess.
        Configuration.ConnectionString = TestEnv.ConnectionString;
        string user = NewVip();
        // The password is stored as Encrypt gives it, which is what validateByCredentials compares.
        da.ExecuteNonQuery(Command(da, "INSERT INTO [RIGHT](userno,password) VALUES(@u,@p)", CommandType.Text, "@u", user, "@p", Configuration.Encrypt("pass 1", "TorvoZa")));
        Assert.True(Util.validateByCredentials(user, "pass 1"));
        Assert.False(Util.validateByCredentials(user, "pass 2"));

        da.ExecuteNonQuery(Command(da, "INSERT INTO RightCust(UserNo,Customer_ID) VALUES(@u,'C01')", CommandType.Text, "@u", user));
        // A right to one store is not the all-store right. Adding the 全部 row turns the check true.
        Assert.False(Util.ExistsAllCustomerRight(user));
        da.ExecuteNonQuery(Command(da, "INSERT INTO RightCust(UserNo,Customer_ID) VALUES(@u,'全部')", CommandType.Text, "@u", user));
        Assert.True(Util.ExistsAllCustomerRight(user));

        Assert.True(Util.ExistsTable(null, "CustomerVip"));
        Assert.False(Util.ExistsTable(null, "VIPGradeIntegralBase"));
        // A procedure name is not reported as a table, yet ExistDBObject with IsProcedure finds
        // it.
        Assert.False(Util.ExistsTable(da, "p_GetVipIntegral"));
        Assert.True(Util.ExistDBObject(da, "p_GetVipIntegral", "IsProcedure"));
        Assert.True(Util.ExistsField(da, "CustomerVip", "MobileTel"));
        Assert.False(Util.ExistsField(da, "CustomerVip", "NoSuchField"));
    }
}
