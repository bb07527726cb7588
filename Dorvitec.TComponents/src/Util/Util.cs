/*
 * Builds the filter strip for a shop selection panel: a flow panel of label and text box pairs
 * whose text boxes carry a customer column name in Tag. MultiSelectPanel.Query reads that Tag to
 * add a LIKE condition on the column.
 */
using System.Windows.Forms;
using Dorvitec.TIDataAccess;

namespace Dorvitec.TComponents.Util
{
    public class Util
    {
        /// <summary>
        /// 店铺选择面板的过滤控件：按店铺编号、简称过滤(文本框的 Tag 为 customer 的字段名)
        /// </summary>
        public static Control GetCustomerFilterControls(IDataAccess dataAccess)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            AddFilter(panel, "店铺编号:", "customer_id");
            AddFilter(panel, "店铺简称:", "abbrev");
            return panel;
        }

        private static void AddFilter(Control panel, string caption, string field)
        {
            Label label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            TextBox text = new TextBox();
            // The Tag text is pasted into the SQL as a column name, so it must name a column of
            // the queried source.
            text.Tag = field;
            panel.Controls.Add(label);
            panel.Controls.Add(text);
        }
    }
}
