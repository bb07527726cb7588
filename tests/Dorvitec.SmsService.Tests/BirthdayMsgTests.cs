/*
 * Runs the birthday service's BirthdayMsg.DoSend and ProjectInstaller against the test database
 * and gateway. Ini deletes today's log and writes the service's ini, with a message template and
 * install names. It also rewrites DorvitecSms.ini to provider 1 at the test port and leaves it
 * that way. The send test then compares the filled template on the gateway and the summary in the
 * log.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Dorvitec.Services;
using Xunit;

/// <summary>
/// J1/J4: the birthday service's BirthdayMsg and ProjectInstaller, with Dorvitec.SmsService.ini written
/// beside them; DorvitecSms.ini's provider 1 (OpenMAS) sends to the gateway stand-in on the test port.
/// </summary>
public class BirthdayMsgTests
{
    const string AddVip = "INSERT INTO CustomerVip(Vip,Name,Sex,MobileTel,BirthDate,Flag) VALUES(@p0,@p1,@p2,@p3,@p4,@p5)";
    static readonly string Log = Path.Combine(TestEnv.BaseDirectory, "logs", "SS" + DateTime.Today.ToString("yyyyMMdd") + ".log");

    static void Ini(string cnn)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Log));
        File.Delete(Log);
        // The expected gateway line shows how each field fills in, including the title chosen from
        // Sex.
        File.WriteAllText(Path.Combine(TestEnv.BaseDirectory, "Dorvitec.SmsService.ini"), "[Config]\nConnectionString=" + cnn + "\nLogDir=" + Path.GetDirectoryName(Log)
            + "\nMsgTemplate={姓名}{称谓}，{当前月日}({当前日期})，卡号{vip}\nInstallServiceName=BirthdaySms\nInstallServiceDisplayName=会员生日短信\n");
        string sms = Path.Combine(TestEnv.BaseDirectory, "DorvitecSms.ini");
        string port = Environment.GetEnvironmentVariable("DORVITEC_GATEWAY_PORT") ?? "18081";
        // The inner Replace sets ServiceUrl and the outer one sets SmsProviderID, and all other
        // lines keep their text.
        File.WriteAllText(sms, Regex.Replace(Regex.Replace(File.ReadAllText(sms), @"(?m)^ServiceUrl=.*$", "ServiceUrl=http://127.0.0.1:" + port + "/openmas"), @"(?m)^SmsProviderID=.*$", "SmsProviderID=1"));
    }

    [Fact]
    public void DoSendSendsTheFilledTemplateToTodaysBirthdaysOnly()
    {
        Ini(TestEnv.ConnectionString);
        // Same month and day as today in another year, so only month and day can make a match.
        DateTime today = DateTime.Today, birth = new DateTime(1992, today.Month, today.Day);
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        // Clears every member, so the four rows below are the only candidates.
        TestEnv.Query("DELETE FROM CustomerVip");
        // Only the first is expected to be sent. The second has Flag 1, the third's birthday is a
        // day later, and the fourth has no number.
        TestEnv.Query(AddVip, "B" + tag, "王芳", "女", "13800000011", birth, 0);
        TestEnv.Query(AddVip, "F" + tag, "李雷", "男", "13800000012", birth, 1);
        TestEnv.Query(AddVip, "D" + tag, "赵敏", "女", "13800000013", birth.AddDays(1), 0);
        TestEnv.Query(AddVip, "N" + tag, "周强", "男", DBNull.Value, birth, 0);
        int before = TestEnv.Record().Length;
        BirthdayMsg.DoSend(today);
        Assert.Equal(new[] { "OpenMAS\t13800000011\t王芳女士，" + today.ToString("M月dd日") + "(" + today.ToString("yyyy年M月dd日") + ")，卡号B" + tag }, TestEnv.Record().Skip(before));
        // Members filtered out are not counted as failures, so the counts are 1 and 0.
        Assert.Contains("执行VIP生日短信发送完毕，成功1条，失败0条。", File.ReadAllText(Log));
    }

    [Fact]
    public void DoSendWithoutConnectionStringLogsItAndSendsNothing()
    {
        Ini("");
        int before = TestEnv.Record().Length;
        BirthdayMsg.DoSend(DateTime.Today);
        // With no connection string, the gateway record keeps its length and only the stop message
        // is logged.
        Assert.Equal(before, TestEnv.Record().Length);
        Assert.Contains("数据库连接字符串不存在，终止操作。", File.ReadAllText(Log));
    }

    [Fact]
    public void ProjectInstallerNamesTheServiceFromTheIni()
    {
        Ini("");
        ServiceInstaller si = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
        Assert.Equal("BirthdaySms|会员生日短信", si.ServiceName + "|" + si.DisplayName);
    }

    [Fact]
    public void ConvertServiceGivesLongABigintColumn()
    {
        Assert.Equal("BIGINT", Torvoza.Core.ConvertService.ConvertToSqlType(typeof(long)));
    }
}
