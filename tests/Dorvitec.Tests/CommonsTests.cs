/*
 * Checks TCommons and TDataAccess helpers: round trips through TSecurity and both Configuration
 * ciphers, DataAccess set up from a type name, and RConvert's fallbacks for bad input. It also
 * covers ini profile strings, the registry connection string, XML export and hot-key registration.
 * The registry test sets PassWord1 and deletes it again at its end.
 */
using System;
using System.IO;
using Dorvitec.TCommons;
using Dorvitec.TDataAccess;
using Dorvitec.TIDataAccess;
using Microsoft.Win32;
using Xunit;

public class CommonsTests
{
    [Fact]
    public void TSecurityDecodesWhatItEncodes()
    {
        string text = "会员生日短信 Dorvitec 123";
        string encoded = TSecurity.Encode(text);
        // Encoding must change the text, so an Encode that returned its input would fail here.
        Assert.NotEqual(text, encoded);
        Assert.Equal(text, TSecurity.Decode(encoded));
    }

    [Fact]
    public void EncryptAndEncryptExUseTheirOwnAlphabets()
    {
        Assert.Equal("k888eAxK90t", Configuration.Encrypt("Dorvitec123", "TorvoZa"));
        // With the same input and key, the two outputs differ only in two characters, so the
        // alphabets are not the same.
        Assert.Equal("k888eAxK46t", Configuration.EncryptEx("Dorvitec123", "TorvoZa"));
        // Both ciphers are their own inverse, which GetConnectionString relies on for PassWord1.
        Assert.Equal("a b", Configuration.Encrypt(Configuration.Encrypt("a b", "TorvoZa"), "TorvoZa"));
    }

    [Fact]
    public void DataAccessChoosesTheTypeAndDecodesEncodedStrings()
    {
        string plain = "Data Source=127.0.0.1;User ID=sa";
        // The type name EncodeOracle both selects Oracle and has the string decoded, so
        // ConnectionString reads back as plain text.
        DataAccess oracle = new DataAccess(TSecurity.Encode(plain), "EncodeOracle");
        Assert.Equal(DataAccessStruct.DatabaseType.Oracle, oracle.DbType);
        Assert.Equal(plain, oracle.ConnectionString);
        Assert.Equal(600, oracle.CommandTimeOut);

        DataAccess oleDb = new DataAccess(plain, "OleDb");
        Assert.Equal(DataAccessStruct.DatabaseType.OleDb, oleDb.DbType);
        Assert.Equal(plain, oleDb.ConnectionString);
        // The lower-case name sqlserver still selects SQLServer.
        Assert.Equal(DataAccessStruct.DatabaseType.SQLServer, new DataAccess(plain, "sqlserver").DbType);
    }

    [Fact]
    public void RConvertRules()
    {
        // ConvertToBool trims its input and accepts 1 and True. Other text and DBNull give false.
        Assert.True(RConvert.ConvertToBool(" 1 "));
        Assert.True(RConvert.ConvertToBool("True"));
        Assert.False(RConvert.ConvertToBool("yes"));
        Assert.False(RConvert.ConvertToBool(DBNull.Value));
        // The arguments are a start index and a length: from index 2, length 2 gives 34, and
        // length -1 takes the rest, 345.
        Assert.Equal(34, RConvert.ConvertToInt("12345", 2, 2));
        Assert.Equal(345, RConvert.ConvertToInt("12345", 2, -1));
        // Unparsable input gives 0, DateTime.MinValue or Guid.Empty instead of throwing.
        Assert.Equal(0, RConvert.ConvertToInt("abc"));
        Assert.Equal(12.5m, RConvert.ConvertToDecimal("12.5"));
        Assert.Equal(DateTime.MinValue, RConvert.ConvertToDateTime("not a date"));
        Assert.Equal(Guid.Empty, RConvert.ConvertToGuid(null));
        Assert.Equal(Guid.Empty, RConvert.ConvertToGuid(""));
        Assert.Equal(DataAccessStruct.DatabaseType.Xml, RConvert.ConvertToEnum<DataAccessStruct.DatabaseType>("Xml"));
        int hour, minute;
        RConvert.ParseTime("08:30", out hour, out minute);
        Assert.Equal(8, hour);
        Assert.Equal(30, minute);
    }

    [Fact]
    public void ProfileStringIsWrittenAndReadBackBesideTheProgram()
    {
        Util.WriteProfileString("Test", "门店", "总店");
        Assert.True(File.Exists(Path.Combine(Util.GetDirectoryName(), Configuration.AppName + ".ini")));
        // Reading with section test finds what was written under Test, and a key that is absent
        // gives empty text.
        Assert.Equal("总店", Util.GetProfileString("test", "门店", 100));
        Assert.Equal("", Util.GetProfileString("Test", "Absent", 100));
    }

    [Fact]
    public void ConnectionStringComesFromTheRegistry()
    {
        RegistryKey key = TestEnv.SetRegistryConnection();
        // The port comes from TestEnv.SqlPort.
        string expected = "server=127.0.0.1," + TestEnv.SqlPort + ";database=Dorvitec;uid=sa;pwd=Dorvitec123";
        Assert.Equal(expected, Configuration.GetConnectionString());
        // PassWord1, when present, wins and is read through EncryptEx.
        key.SetValue("PassWord1", Configuration.EncryptEx("Dorvitec123", "TorvoZa"));
        // The result is unchanged, so the stored PassWord1 is turned back into the plain password.
        Assert.Equal(expected, Configuration.GetConnectionString());
        // Removed so that later reads fall back to the plain value.
        key.DeleteValue("PassWord1");
    }

    [Fact]
    public void ExportDataWritesXml()
    {
        System.Data.DataTable vips = new System.Data.DataTable("vip");
        vips.Columns.Add("name");
        vips.Rows.Add("王芳");
        string file = Path.GetTempPath() + "\\export" + Guid.NewGuid().ToString("N") + ".xml";
        new ExportData { DataSource = vips, ExportType = ExportData.enumExportType.XML }.Export(file);
        System.Data.DataSet read = new System.Data.DataSet();
        read.ReadXml(file);
        // ReadXml brings the table back under its name vip.
        Assert.Equal("王芳", read.Tables["vip"].Rows[0]["name"]);
        File.Delete(file);
    }

    [Fact]
    public void HotKeyRegistrationsAreExclusive()
    {
        IntPtr window = new IntPtr(4711);
        var keys = System.Windows.Forms.Keys.F9;
        Assert.True(WinHotKey.RegisterHotKey(window, 1, WinHotKey.KeyModifiers.Control, keys));
        // While window 1's Control+F9 is held, a second registration with the same window and id,
        // or the same keys from another window, is refused.
        Assert.False(WinHotKey.RegisterHotKey(window, 1, WinHotKey.KeyModifiers.Alt, keys));
        Assert.False(WinHotKey.RegisterHotKey(new IntPtr(4712), 2, WinHotKey.KeyModifiers.Control, keys));
        Assert.True(WinHotKey.UnregisterHotKey(window, 1));
        // Unregistering an id already released returns false.
        Assert.False(WinHotKey.UnregisterHotKey(window, 1));
    }
}
