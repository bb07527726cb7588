using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;

/// <summary>
/// Where the stand-ins that test.sh starts are listening (ports from the environment).
/// </summary>
internal static class TestEnv
{
    public static string SqlPort
    {
        get { return Environment.GetEnvironmentVariable("DORVITEC_SQL_PORT") ?? "14331"; }
    }

    public static string ConnectionString
    {
        get { return "Data Source=127.0.0.1," + SqlPort + ";Initial Catalog=Dorvitec;User ID=sa;Password=Dorvitec123"; }
    }

    /// <summary>The file in which the SMS gateway stand-in records each accepted message.</summary>
    public static string GatewayRecord
    {
        get { return Environment.GetEnvironmentVariable("DORVITEC_GATEWAY_RECORD") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gateway-record.txt"); }
    }

    public static string BaseDirectory
    {
        get { return AppDomain.CurrentDomain.BaseDirectory; }
    }

    /// <summary>Runs sql on the SQL stand-in with the values as @p0, @p1, ... and returns its rows.</summary>
    public static DataTable Query(string sql, params object[] values)
    {
        using (SqlConnection cn = new SqlConnection(ConnectionString))
        {
            SqlCommand cmd = new SqlCommand(sql, cn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            DataTable dt = new DataTable();
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }
    }

    /// <summary>The lines of the gateway's record so far.</summary>
    public static string[] Record()
    {
        return File.Exists(GatewayRecord) ? File.ReadAllLines(GatewayRecord) : new string[0];
    }

    /// <summary>Points the connection that Configuration.GetConnectionString reads at the SQL stand-in.</summary>
    public static RegistryKey SetRegistryConnection()
    {
        RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\wow6432node\MCS\CNString");
        key.SetValue("DataSource", "127.0.0.1," + SqlPort);
        key.SetValue("Catalog", "Dorvitec");
        key.SetValue("LoginMode", "sql");
        key.SetValue("UserId", "sa");
        key.SetValue("PassWord", "Dorvitec123");
        key.DeleteValue("PassWord1", false);
        return key;
    }
}
