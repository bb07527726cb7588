/*
 * Runs the queue service's SmsQueue.DoSend and ProjectInstaller against the test database, the
 * local gateway and the service's own ini, which Ini rewrites first. The static constructor points
 * the YM plug-in's SDKService setting at the gateway port, so provider 2 sends there. The send
 * test seeds SmsQueue and switches DorvitecSms.ini to provider 2 for the call only. It then checks
 * the gateway record, the rows left queued, Sms_Log and the day's log file.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Dorvitec.Services;
using Xunit;

/// <summary>
/// J2/J4: the queue service's SmsQueue and ProjectInstaller, with DorvitecSmsQueueSendService.ini
/// written beside them; provider 2 (YM) sends to the gateway stand-in, which refuses numbers not
/// starting with 0 or 1 (code 307).
/// </summary>
public class SmsQueueTests
{
    /// <summary>
    /// Fixed once when the class loads, from today in yyyyMMdd form, so Ini and the final check
    /// name the same file.
    /// </summary>
    static readonly string Log = Path.Combine(TestEnv.BaseDirectory, "logs", "SS" + DateTime.Today.ToString("yyyyMMdd") + ".log");
    static readonly string SmsIni = Path.Combine(TestEnv.BaseDirectory, "DorvitecSms.ini");

    static SmsQueueTests()
    {
        // The Emay url that a program's .exe.config gives, at the test gateway's port.
        string url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("DORVITEC_GATEWAY_PORT") ?? "18081") + "/sdk/SDKService";
        // Reflection fetches the settings object's Default instance, and the indexer changes the
        // value in memory only, leaving the config file on disk as it was.
        ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(Dorvitec.Sms.YM.PostMsgAPI).Assembly
            .GetType("Dorvitec.Sms.YM.Properties.Settings").GetProperty("Default").GetValue(null, null);
        settings["Dorvitec_Sms_DX_SmsAPIServer_SDKService"] = url;
    }

    static void Ini(string cnn)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Log));
        // Deleting today's log means the Contains checks see only lines written after this point.
        File.Delete(Log);
        // An empty cnn writes a bare ConnectionString= line, which is all the installer test
        // needs.
        File.WriteAllText(Path.Combine(TestEnv.BaseDirectory, "DorvitecSmsQueueSendService.ini"), "[Config]\nInterval=1\nConnectionString=" + cnn
            + "\nLogDir=" + Path.GetDirectoryName(Log) + "\nInstallServiceName=QueueSms\nInstallServiceDisplayName=排队短信\n");
    }

    [Fact]
    public void DoSendDeletesAndLogsSentRowsAndKeepsFailedOnes()
    {
        Ini(TestEnv.ConnectionString);
        // The Guid makes this run's text unique, and ini keeps the shipped file so it can be put
        // back.
        string text = "排队短信 " + Guid.NewGuid().ToString("N"), ini = File.ReadAllText(SmsIni);
        TestEnv.Query("DELETE FROM SmsQueue");
        string insert = "INSERT INTO SmsQueue(MobileTel,Message,Operator,Vip,VipName,SmsType,Account,Customer_ID) VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7)";
        // Three rows, told apart by suffixes A, B and C: a number starting with 1 that the gateway
        // accepts, one starting with 2 that it refuses, and a null MobileTel.
        TestEnv.Query(insert, "13900000021", text + "A", "admin", "V021", "张三", "营销短信", "admin", "C01");
        TestEnv.Query(insert, "23900000022", text + "B", "admin", "V022", "李四", "营销短信", "admin", "C01");
        TestEnv.Query(insert, DBNull.Value, text + "C", "admin", "V023", "王五", "营销短信", "admin", "C01");
        // Counts the gateway lines before the send, so only the lines DoSend adds are compared.
        int before = TestEnv.Record().Length;
        // The multiline pattern replaces only the SmsProviderID line and leaves the rest of the
        // file as shipped.
        File.WriteAllText(SmsIni, Regex.Replace(ini, @"(?m)^SmsProviderID=.*$", "SmsProviderID=2"));
        try
        {
            SmsQueue.DoSend(DateTime.Today);
        }
        finally
        {
            File.WriteAllText(SmsIni, ini);
        }
        Assert.Equal(new[] { "Emay\t13900000021\t" + text + "A" }, TestEnv.Record().Skip(before));
        // B and C remain, in insert order, so only the sent row leaves the queue.
        Assert.Equal(new[] { text + "B", text + "C" }, TestEnv.Query("SELECT Message FROM SmsQueue ORDER BY ID").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        DataTable log = TestEnv.Query("SELECT Tel,Vip,VipName,Succeed,Status,SmsType,Customer_ID FROM Sms_Log WHERE MsgContent LIKE @p0", text + "%");
        Assert.Equal("13900000021|V021|张三|1|发送成功|营销短信|C01", string.Join("|", log.Rows.Cast<DataRow>().Single().ItemArray));
        // The counts are 1 and 1 for three rows, so the row without a number is counted in
        // neither.
        Assert.Contains("执行排队短信发送完毕，成功1条，失败1条。", File.ReadAllText(Log));
    }

    [Fact]
    public void ProjectInstallerNamesTheServiceFromTheIni()
    {
        Ini("");
        ServiceInstaller si = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
        Assert.Equal("QueueSms|排队短信", si.ServiceName + "|" + si.DisplayName);
    }

    [Fact]
    public void ConvertServiceKeepsDatesAndLongsWhole()
    {
        Assert.Equal(DbType.DateTime, Torvoza.Core.ConvertService.ConvertDbType(typeof(DateTime)));
        Assert.Equal("BIGINT", Torvoza.Core.ConvertService.ConvertToSqlType(typeof(long)));
    }
}
