using System;
using System.IO;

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
}
