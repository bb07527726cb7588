/*
 * Sample host that sets the connection string and loads the "SelectVIP" control by name. It sets
 * the control's UserNo from the first argument and UseRight to true through reflection, and shows
 * the control filling a dialog. On OK it prints each selected row's vip, name and mobiletel to the
 * console, separated by tabs.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Dorvitec.TCommons;

namespace Dorvitec.TComponents.Example
{
    /// <summary>
    /// 示例：按 module.xml 载入[选择VIP]控件，按[确定]后输出选中的 VIP
    /// 用法：Dorvitec.TComponents.Example.exe 用户编号
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // 连接串取自注册表 SOFTWARE\(wow6432node\)MCS\CNString
            Configuration.ConnectionString = Configuration.GetConnectionString();
            Util.Reset();
            Control control = Util.LoadControl("SelectVIP");
            // 控件由 module.xml 按文件载入，其属性通过反射设置和读取
            control.GetType().GetProperty("UserNo").SetValue(control, args.Length > 0 ? args[0] : "", null);
            control.GetType().GetProperty("UseRight").SetValue(control, true, null);
            Form form = new Form();
            form.Text = "选择VIP";
            form.ClientSize = control.Size;
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            // The plain form has no buttons of its own, so an OK result can only come from the
            // loaded control setting the dialog result.
            if (form.ShowDialog() != DialogResult.OK) return;
            DataRow[] rows = (DataRow[])control.GetType().GetProperty("SelectedRows").GetValue(control, null);
            // A null SelectedRows means nothing was chosen, so nothing is printed.
            if (rows == null) return;
            foreach (DataRow row in rows) Console.WriteLine("{0}\t{1}\t{2}", row["vip"], row["name"], row["mobiletel"]);
        }
    }
}
