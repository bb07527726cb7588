/*
 * Drives Threads.SendThread against the test database and gateway. The static constructor seeds a
 * message template and four members whose Vip starts with Tag, and Logs and Gateway use that
 * prefix to pick out this run's rows. SetOptions edits setting values in this dll's .config as
 * XML, and Send uses it to schedule a send for the current minute. Send then runs the thread until
 * the expected Sms_Log rows appear and starts a second thread to show that nothing is sent twice
 * that day. In its finally block it restores the saved provider and aborts both threads.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using Dorvitec.Sms.SendService;
using Xunit;
using YM = Dorvitec.Sms.YM.PostMsgAPI;

/// <summary>
/// J3/J4 for 005: Threads.SendThread against the SQL and gateway stand-ins through the YM plug-in,
/// OptionsSettings from this dll's .config (the runner's own, see test.sh) (rewritten to send now), the connection from the registry.
/// </summary>
public class SendServiceTests
{
    /// <summary>
    /// The running AppDomain's configuration file, which SetOptions loads and saves.
    /// </summary>
    static readonly string Config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
    static readonly string Ini = Path.Combine(TestEnv.BaseDirectory, "DorvitecSms.ini");
    /// <summary>
    /// Built from the current time to the second, e.g. 14:05:09 gives S5140509, and used to prefix
    /// every seeded Vip.
    /// </summary>
    static readonly string Tag = "S5" + DateTime.Now.ToString("HHmmss");
    /// <summary>
    /// {未知} is no known field, and the expected messages keep it as literal text.
    /// </summary>
    const string Template = "{Name}({Vip})您好，积分{积分余额}，储值{储值余额}。{未知}";

    static SendServiceTests()
    {
        TestEnv.SetRegistryConnection();
        // Here the gateway url is written into the config file through SetOptions instead of being
        // set in memory.
        SetOptions("Dorvitec_Sms_DX_SmsAPIServer_SDKService", "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("DORVITEC_GATEWAY_PORT") ?? "18081") + "/sdk/SDKService");

        // Deleting first keeps one template by this name across runs.
        TestEnv.Query("DELETE FROM Sms_MessageTemplate WHERE Name=@p0; INSERT INTO Sms_MessageTemplate(Name,Content) VALUES(@p0,@p1)", "测试生日模板", Template);
        // Adding 40 days always lands in a later month, because no month has more than 31 days, so
        // type 1 never picks B.
        DateTime month = new DateTime(1992, DateTime.Today.Month, 1), ahead = DateTime.Today.AddDays(40);
        // A is posted, born this month, with a valid number. B's birthday is ahead. C is not
        // posted. D is posted and born this month, but has a number starting with 2, which the
        // gateway refuses.
        Member("A", "张三", "13800005001", month, true, 120.5m, 88m);
        Member("B", "李四", "13800005002", new DateTime(1992, ahead.Month, ahead.Day), true, 5m, 0m);
        Member("C", "王五", "13800005003", month, false, 0m, 0m);
        Member("D", "赵六", "23800005004", month, true, 0m, 0m);
    }

    /// <summary>A member and one VipLedger row of points and stored value.</summary>
    static void Member(string vip, string name, string tel, DateTime birth, bool posted, decimal integral, decimal amount)
    {
        TestEnv.Query("INSERT INTO CustomerVip(Vip,Name,MobileTel,BirthDate,Posted) VALUES(@p0,@p1,@p2,@p3,@p4)", Tag + vip, name, tel, birth, posted);
        TestEnv.Query("INSERT INTO VipLedger(Vip,Integral,Amount) VALUES(@p0,@p1,@p2)", Tag + vip, integral, amount);
    }

    static void SetOptions(params string[] nameValues)
    {
        XDocument doc = XDocument.Load(Config);
        // Arguments are name, value pairs. Single throws when a setting name is missing or
        // repeated, so a misspelt name fails at once.
        for (int i = 0; i < nameValues.Length; i += 2)
            doc.Descendants("setting").Single(s => (string)s.Attribute("name") == nameValues[i]).Element("value").Value = nameValues[i + 1];
        doc.Save(Config);
    }

    static string[] Gateway()
    {
        // The Vip, and so Tag, appears in each message text, which is how this run's gateway lines
        // are found.
        return TestEnv.Record().Where(l => l.Contains(Tag)).ToArray();
    }

    static DataRow[] Logs()
    {
        return TestEnv.Query("SELECT Vip,Tel,MsgContent,Succeed,Status,Operator FROM Sms_Log WHERE Vip LIKE @p0 ORDER BY ID", Tag + "%").Select();
    }

    /// <summary>
    /// Sets the send type with today's day and minute, clears the last send time and runs SendThread
    /// (through the YM plug-in) until the expected new log rows are there; then checks that neither it
    /// nor a restarted thread sends again within the day. Returns the new rows by Vip and gateway lines.
    /// </summary>
    static DataRow[] Send(string type, int expected, out string[] sent)
    {
        int start = Logs().Length, before = Gateway().Length;
        // Within the last five seconds of a minute, it waits until the next minute so that the
        // HH:mm written below still matches when the thread checks it. For example, at 12:00:57 it
        // wakes at 12:01:03.
        if (DateTime.Now.Second > 54)
            Thread.Sleep(6000);
        DateTime now = DateTime.Now;
        // The day and both send times are set to now, so whichever of them the send type reads
        // matches.
        SetOptions("SmsSendType", type, "SmsSendDay1", now.Day.ToString(), "SmsSendTime1", now.ToString("HH:mm"), "SmsSendTime2", now.ToString("HH:mm"));
        // An empty last send time lets the first thread treat today as not yet sent.
        new OptionsSettings().SmsLastSendTime = "";
        // Saves the current provider so the finally block can restore it.
        string provider = YM.GetProfileString("DorvitecSms", "SmsProviderID", 10);
        YM.WritePrivateProfileString("DorvitecSms", "SmsProviderID", "2", Ini);
        // Background threads do not keep the process alive. restarted stays null until it is
        // started, so the finally block aborts only threads that ran.
        Thread first = new Thread(Threads.SendThread) { IsBackground = true }, restarted = null;
        try
        {
            first.Start();
            // Polls every 100 ms, up to 300 times, and stops as soon as the expected number of new
            // rows exists.
            for (int i = 0; i < 300 && Logs().Length < start + expected; i++)
                Thread.Sleep(100);
            DataRow[] logs = Logs();
            sent = Gateway();
            // The first thread must have stamped today as its last send time.
            Assert.Equal(DateTime.Today, Threads.ConvertToDateTime(new OptionsSettings().SmsLastSendTime).Date);
            restarted = new Thread(Threads.SendThread) { IsBackground = true };
            restarted.Start();
            Thread.Sleep(3000);
            // Three seconds later the restarted thread has added no log row and sent no message,
            // so the stamp stops a repeat on the same day.
            Assert.Equal(logs.Length, Logs().Length);
            Assert.Equal(sent, Gateway());
            // the run's work tables are dropped
            Assert.Equal(0, TestEnv.Query("SELECT COUNT(*) FROM tempdb..sysobjects WHERE name LIKE '##%'").Rows[0][0]);
            // Drops earlier lines and rows, and sorts the rows by Vip so that A comes before D.
            sent = sent.Skip(before).ToArray();
            return logs.Skip(start).OrderBy(r => (string)r["Vip"]).ToArray();
        }
        finally
        {
            YM.WritePrivateProfileString("DorvitecSms", "SmsProviderID", provider, Ini);
            first.Abort();
            if (restarted != null)
                restarted.Abort();
        }
    }

    [Fact]
    public void TypeOneSendsThePostedBirthdaysOfTheMonthOnceADay()
    {
        string[] sent;
        DataRow[] logs = Send("1", 2, out sent);
        // Amounts get two decimals, so 120.5 becomes 120.50 and 88 becomes 88.00.
        string msg = "张三(" + Tag + "A)您好，积分120.50，储值88.00。{未知}";
        Assert.Equal(new[] { Tag + "A", Tag + "D" }, logs.Select(r => (string)r["Vip"]));
        // Skip(1) drops Vip, which leaves Tel, MsgContent, Succeed, Status and Operator.
        Assert.Equal(new object[] { "13800005001", msg, 1, "发送成功", "AutoSend" }, logs[0].ItemArray.Skip(1));
        Assert.Equal(0, logs[1]["Succeed"]);
        // D's refused number is logged as failed, with the gateway's code 307 and its text as the
        // status.
        Assert.StartsWith("307\n目标电话号码不符合规则", (string)logs[1]["Status"]);
        Assert.Equal(new[] { "Emay\t13800005001\t" + msg }, sent);
    }

    [Fact]
    public void TypeTwoSendsTheBirthdaysBeforeDaysAhead()
    {
        string[] sent;
        string msg = "李四(" + Tag + "B)您好，积分5.00，储值0.00。{未知}";
        // Type 2 finds only B, whose birthday is 40 days ahead, and Assert.Single fails on any
        // other count.
        Assert.Equal(msg, Assert.Single(Send("2", 1, out sent))["MsgContent"]);
        Assert.Equal(new[] { "Emay\t13800005002\t" + msg }, sent);
    }

    [Fact]
    public void ProjectInstallerNamesTheServiceFromOptionsSettings()
    {
        ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
        Assert.Equal("SmsSendServiceTest", installer.ServiceName);
        Assert.Equal("Dorvitec短信模板生日发送服务(测试)", installer.DisplayName);
        Assert.Equal("测试用", installer.Description);
    }
}
