/*
 * Sends through the provider plug-ins that Utils.NewSms chooses, checks the lines the local
 * gateway recorded, and writes one Sms_Log row directly. The static constructor points provider
 * 1's ServiceUrl in DorvitecSms.ini and provider 2's SDKService setting at the gateway on
 * DORVITEC_GATEWAY_PORT. Each test sends a text made unique by a Guid, so Sent matches only its
 * own lines. Code turns a thrown Exception into the first line of its message, which carries the
 * provider's result code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using Dorvitec.Sms;
using Dorvitec.Sms.Settings;
using Dorvitec.TCommons;
using Dorvitec.TDataAccess;
using Dorvitec.TIDataAccess;
using Xunit;
using YM = Dorvitec.Sms.YM.PostMsgAPI;

/// <summary>
/// J5/J6: the plug-ins through NewSms against the gateway stand-in, and SmsLog against the SQL stand-in.
/// bin/tests/DorvitecSms.ini is the shipped one (copied with 010), its gateway moved to the test port.
/// </summary>
public class SmsTests
{
    static readonly string Ini = Path.Combine(TestEnv.BaseDirectory, "DorvitecSms.ini");
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own DataAccess.
    /// </summary>
    readonly IDataAccess da = new DataAccess(TestEnv.ConnectionString, DataAccessStruct.DatabaseType.SQLServer);

    static SmsTests()
    {
        string url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("DORVITEC_GATEWAY_PORT") ?? "18081");
        // Written to the ini file on disk, so every later read of the file sees the test port.
        YM.WritePrivateProfileString("DorvitecSms", "ServiceUrl", url + "/openmas", Ini);
        // The Emay url that a program's .exe.config gives, at the test gateway's port.
        ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(YM).Assembly
            .GetType("Dorvitec.Sms.YM.Properties.Settings").GetProperty("Default").GetValue(null, null);
        // Changed in memory only, for the YM plug-in's settings object.
        settings["Dorvitec_Sms_DX_SmsAPIServer_SDKService"] = url + "/sdk/SDKService";
    }

    ISms NewSms(int providerID)
    {
        // The account password is kept encoded in the settings and decoded here before the plug-in
        // gets it.
        return Utils.NewSms(da, providerID, AccountSettings.SmsAccount, TSecurity.Decode(AccountSettings.SmsPassword), true);
    }

    static string Text() { return "生日快乐 " + Guid.NewGuid().ToString("N"); }

    static string[] Sent(string text)
    {
        // A gateway line belongs to a test when it ends in a tab and that test's text.
        return File.ReadAllLines(TestEnv.GatewayRecord).Where(l => l.EndsWith("\t" + text)).ToArray();
    }

    static string Code(Action send)
    {
        // Assert.Throws requires exactly Exception, not a subclass. For example, a message whose
        // first line is 307 gives "307".
        return Assert.Throws<Exception>(send).Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None)[0];
    }

    [Fact]
    public void OpenMasFromIniSendsEachNumber()
    {
        ISms sms = NewSms(AccountSettings.SmsProviderID);
        Assert.Equal("Dorvitec.Sms.OpenMAS.PostMsgAPI", sms.GetType().FullName);
        string text = Text();
        // Two numbers separated by "; " are recorded as two lines, each without the space.
        sms.SendMessage("13800000001; 13800000002", text, "");
        Assert.Equal(new[] { "OpenMAS\t13800000001\t" + text, "OpenMAS\t13800000002\t" + text }, Sent(text));
    }

    [Fact]
    public void OpenMasRefusalThrowsItsCode()
    {
        // A wrong password makes the gateway refuse with -2 through both the string and the list
        // overloads, and nothing is recorded.
        ISms sms = Utils.NewSms(da, 1, AccountSettings.SmsAccount, "wrong", true);
        string text = Text();
        Assert.Equal("-2", Code(() => sms.SendMessage("13800000001", text, "")));
        Assert.Equal("-2", Code(() => sms.SendMessage(new List<string> { "13800000001" }, text, "")));
        Assert.Empty(Sent(text));
    }

    [Fact]
    public void YmSendsBatchesOf200UntilARefusedNumber()
    {
        ISms sms = NewSms(2);
        Assert.Equal("Dorvitec.Sms.YM.PostMsgAPI", sms.GetType().FullName);
        decimal balance = sms.GetBalance("", "", "");
        // Index 420 gets the prefix 2 and all others get 1. For example, i=0 gives 13800000000 and
        // i=420 gives 23800000420.
        List<string> numbers = Enumerable.Range(0, 450).Select(i => (i == 420 ? "2" : "1") + (3800000000L + i)).ToList();
        string text = Text();
        Assert.Equal("307", Code(() => sms.SendMessage(numbers, text, "")));
        // Indexes 0–199 and 200–399 go through. The third batch, 400–449, holds index 420, so none
        // of its 50 numbers is recorded.
        Assert.Equal(400, Sent(text).Length);   // 200 + 200 sent, the batch of 50 refused
        Assert.Equal(450, numbers.Count);   // the caller's list is left whole
        // The balance falls by one for each recorded number, 400 in all.
        Assert.Equal(balance - 400, sms.GetBalance("", "", ""));
    }

    [Fact]
    public void YmSendsPast500CharactersOneNumberACall()
    {
        // Padding to 501 characters passes 500. Only the first number is recorded: the second is
        // refused with 307 and the third is never sent.
        string text = Text().PadRight(501, '祝');
        Assert.Equal("307", Code(() => new YM().SendMessage(new List<string> { "13900000001", "23900000002", "13900000003" }, text, "")));
        Assert.Equal(new[] { "Emay\t13900000001\t" + text }, Sent(text));
    }

    [Fact]
    public void YmRefusedRegistrationThrowsItsCode()
    {
        string pass = YM.GetProfileString("DorvitecSms", "Serialpass", 500);
        // Appending 0 to Serialpass makes registration fail with code 10, and the finally block
        // writes the saved value back.
        YM.WritePrivateProfileString("DorvitecSms", "Serialpass", pass + "0", Ini);
        try
        {
            Assert.Equal("10", Code(() => new YM().SendMessage("13900000001", Text(), "")));
        }
        finally
        {
            YM.WritePrivateProfileString("DorvitecSms", "Serialpass", pass, Ini);
        }
    }

    [Fact]
    public void WriteMsgLogWritesSmsLogRow()
    {
        string text = Text();
        SmsLog.WriteMsgLog(da, new SmsLog { user = "admin", tel = "13800000001", msg = text, succeed = true, smsType = "生日短信" });
        DataAccessStruct.CommandStruct cs = new DataAccessStruct.CommandStruct();
        cs.CommandText = "SELECT Tel,Succeed,Vip FROM Sms_Log WHERE MsgContent=@MsgContent";
        cs.CommandType = CommandType.Text;
        // The parameter is typed String and receives its value on the next line.
        cs.Parameters = new IDataParameter[] { da.AddParameter("@MsgContent", DataAccessStruct.DataType.String) };
        cs.Parameters[0].Value = text;
        DataRow row = da.ExecuteQueryDataTable(cs).Rows[0];
        // No vip was set, so the concatenation shows nothing for Vip whether the column holds NULL
        // or empty text.
        Assert.Equal("13800000001|1|", row["Tel"] + "|" + Convert.ToInt32(row["Succeed"]) + "|" + row["Vip"]);
    }
}
