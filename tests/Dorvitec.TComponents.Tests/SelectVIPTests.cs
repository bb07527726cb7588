/*
 * Hosts SelectVIP in a shown Form, sets its private fields through F, clicks its query button and
 * reads the sorted Vip column from the grid's DataTable. The static constructor sets
 * Configuration.ConnectionString and reseeds four SV0 members, two stores, two groups, ledger
 * points and two users' store rights. NewSelectVIP types SV0 as the card number, so each query
 * sees only those members. During the click, Query runs a 300 ms timer that reads and closes any
 * message box the query raises, and any text captured that way fails the test.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dorvitec.TCommons;
using Dorvitec.TComponents;
using Dorvitec.TControls;
using Xunit;

/// <summary>
/// J9: SelectVIP hosted in a form, its fields set and its query button clicked, against the SQL stand-in.
/// Seeded: SV01 张甲 SVC1/SVGA 03-12 150 points, SV02 张乙 SVC2/SVGB 03-20 30, SV03 李丙 SVC1/SVGB 07-01 500,
/// SV04 张丁 SVC2/SVGA 12-25 none; svadmin has every store, svuser only SVC2.
/// </summary>
public class SelectVIPTests
{
    static SelectVIPTests()
    {
        Configuration.ConnectionString = TestEnv.ConnectionString;
        // Deletes before inserting, so every run starts from the same rows. SV01's two ledger rows
        // sum to 150.
        Util.NewDataAccess().ExecuteNonQuery(@"
DELETE FROM CustomerVip WHERE Vip LIKE 'SV0%'; DELETE FROM VipLedger WHERE Vip LIKE 'SV0%';
DELETE FROM Customer WHERE Customer_ID LIKE 'SVC%'; DELETE FROM dictgroup WHERE [group] LIKE 'SVG%';
DELETE FROM RightCust WHERE UserNo IN ('svadmin', 'svuser');
INSERT INTO Customer (Customer_ID, Abbrev) VALUES ('SVC1', N'一店'), ('SVC2', N'二店');
INSERT INTO dictgroup ([group]) VALUES (N'SVGA'), (N'SVGB');
INSERT INTO RightCust (UserNo, Customer_ID) VALUES ('svadmin', N'全部'), ('svuser', 'SVC2');
INSERT INTO CustomerVip (Vip, Name, MobileTel, Customer_ID, [Group], BirthDate) VALUES
 ('SV01', N'张甲', '13900000001', 'SVC1', N'SVGA', '1985-03-12'), ('SV02', N'张乙', '13900000002', 'SVC2', N'SVGB', '1990-03-20'),
 ('SV03', N'李丙', '13900000003', 'SVC1', N'SVGB', '1988-07-01'), ('SV04', N'张丁', '13900000004', 'SVC2', N'SVGA', '1979-12-25');
INSERT INTO VipLedger (Vip, Integral) VALUES ('SV01', 100), ('SV01', 50), ('SV02', 30), ('SV03', 500);");
    }

    static T F<T>(object o, string name)
    {
        // GetField returns null for an unknown name, so a misspelt field makes GetValue throw.
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    /// <summary>The control as a host shows it; only the seeded VIPs (card number "SV0").</summary>
    static SelectVIP NewSelectVIP(string userNo = "svadmin", bool useRight = true)
    {
        SelectVIP v = new SelectVIP();
        v.UserNo = userNo;
        v.UseRight = useRight;
        Form form = new Form();
        form.Controls.Add(v);
        form.Show();
        // The card-number prefix keeps every other member out of the results.
        F<TextBox>(v, "vipId").Text = "SV0";
        return v;
    }

    /// <summary>Clicks [查询]; a message box (the query's error) is closed and fails the test.</summary>
    static string[] Query(SelectVIP v)
    {
        string error = null;
        // A Windows Forms timer ticks on the UI thread, which a modal message box keeps pumping,
        // so the handler can close the box while PerformClick waits.
        Timer timer = new Timer { Interval = 300 };
        timer.Tick += delegate
        {
            // ToArray copies the list first, because closing a form changes OpenForms during the
            // loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
            {
                error = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                f.Close();
            }
        };
        timer.Start();
        F<Button>(v, "btnQuery").PerformClick();
        timer.Stop();
        Assert.Null(error);
        // Select() with no filter returns every row of the grid's DataTable.
        return Vips(((DataTable)F<DataGridView>(v, "dataGridView1").DataSource).Select());
    }

    static string[] Vips(DataRow[] rows)
    {
        // Sorting makes the comparison independent of the grid's row order.
        return rows.Select(r => (string)r["vip"]).OrderBy(s => s).ToArray();
    }

    [Fact]
    public void ModuleXmlLoadsTheControlByItsId()
    {
        System.IO.File.WriteAllText(System.IO.Path.Combine(Util.GetDirectoryName(), "module.xml"), "<Modules><Module><id>SelectVIP</id>"
            + "<file>Dorvitec.TComponents.dll</file><type>Dorvitec.TComponents.SelectVIP</type><showas>dialog</showas></Module></Modules>");
        // Reset runs after module.xml is written, so LoadControl and GetControlShowType below see
        // this file's entry.
        Util.Reset();
        Assert.Equal(typeof(SelectVIP).FullName, Util.LoadControl("SelectVIP").GetType().FullName);
        Assert.Equal("dialog", Util.GetControlShowType("SelectVIP"));
        Assert.Null(Util.LoadControl("NoSuchModule"));
    }

    [Fact]
    public void NameAndBirthdayRangeListTheMatchingVips()
    {
        SelectVIP v = NewSelectVIP();
        F<TextBox>(v, "vipName").Text = "张";
        DateTimePicker begin = F<DateTimePicker>(v, "dateBirthBegin"), end = F<DateTimePicker>(v, "dateBirthEnd");
        begin.Value = new DateTime(2000, 3, 1);
        end.Value = new DateTime(2000, 3, 31);
        // 张 matches SV01, SV02 and SV04, and SV04's birthday falls outside the range. The pickers'
        // year differs from every birth year, so only month and day decide.
        begin.Checked = end.Checked = true;
        Assert.Equal(new[] { "SV01", "SV02" }, Query(v));
    }

    [Fact]
    public void IntegralRangeKeepsOnlyTheVipsWithinIt()
    {
        SelectVIP v = NewSelectVIP();
        F<TextBox>(v, "txtBeginIntegral").Text = "100";
        F<TextBox>(v, "txtEndIntegral").Text = "200";
        // SV01's summed 150 lies within the range. SV02 has 30, SV03 has 500 and SV04 has no
        // ledger row.
        Assert.Equal(new[] { "SV01" }, Query(v));
    }

    [Fact]
    public void ChosenStoresAndGroupsNarrowTheList()
    {
        SelectVIP v = NewSelectVIP();
        F<MultiSelectTextBox>(v, "mstbCustomer").Value = "SVC1";
        Assert.Equal(new[] { "SV01", "SV03" }, Query(v));
        // The store stays set, so adding group SVGB leaves SV03, the only SVC1 member in it.
        F<SelectItemTextBox>(v, "sitbGroup").Value = "SVGB";
        Assert.Equal(new[] { "SV03" }, Query(v));
    }

    [Fact]
    public void WithoutTheAllStoreRightOnlyTheUsersStoresAreListed()
    {
        // svuser's only store is SVC2, which gives SV02 and SV04. With UseRight false, all four
        // appear.
        Assert.Equal(new[] { "SV02", "SV04" }, Query(NewSelectVIP("svuser")));
        Assert.Equal(new[] { "SV01", "SV02", "SV03", "SV04" }, Query(NewSelectVIP("svuser", false)));
    }

    [Fact]
    public void SelectAllMakesSelectedRowsReturnEveryRow()
    {
        SelectVIP v = NewSelectVIP();
        Assert.Equal(new[] { "SV01", "SV02", "SV03", "SV04" }, Query(v));
        // A query ticks nothing, so SelectedRows is empty until checkAll is set.
        Assert.Empty(v.SelectedRows);
        F<CheckBox>(v, "checkAll").Checked = true;
        Assert.Equal(new[] { "SV01", "SV02", "SV03", "SV04" }, Vips(v.SelectedRows));
    }

    [Fact]
    public void ATickInTheCurrentRowIsSelected()
    {
        SelectVIP v = NewSelectVIP();
        Query(v);
        DataGridView grid = F<DataGridView>(v, "dataGridView1");
        // Ticking the first cell of the current row gives exactly one selected row.
        grid.CurrentCell.OwningRow.Cells[0].Value = true;
        Assert.Single(v.SelectedRows);
    }
}
