/*
 * Text box that picks rows from a single table loaded once from DataSourceString and then cached.
 * The button shows the table in a grid in the shared dialog, marks the current rows, and on OK
 * stores the grid's selected rows. Value converts to and from comma-joined PrimaryKey values,
 * while the text shows CaptionField values, or PrimaryFieldName values when no caption field is
 * set. Typed text is fed back into Value when the box is validated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Dorvitec.TIDataAccess;

namespace Dorvitec.TControls
{
    /// <summary>
    /// 从 DataSourceString 的结果中选择一项或多项的文本框
    /// </summary>
    public class SelectItemTextBox : ButtonTextBox
    {
        private DataTable table;
        private DataRow[] selectedRows;

        public SelectItemTextBox(IContainer container) : base(container)
        {
            // 手工输入的内容按主键值(逗号分隔)选择
            textBox.Validated += delegate { if (textBox.Modified) Value = textBox.Text; };
        }

        /// <summary>
        /// 数据访问类
        /// </summary>
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// 列出可选项的查询语句
        /// </summary>
        public string DataSourceString { get; set; }

        /// <summary>
        /// 是否单选
        /// </summary>
        public bool IsSingleSelect { get; set; }

        /// <summary>
        /// 主字段名
        /// </summary>
        public string PrimaryFieldName { get; set; }

        /// <summary>
        /// 主键字段，Value 由选中行的此字段组成
        /// </summary>
        public string PrimaryKey { get; set; }

        /// <summary>
        /// 文本框显示的字段，为空时显示主字段
        /// </summary>
        public string CaptionField { get; set; }

        /// <summary>
        /// 选中的行，未选时为 null
        /// </summary>
        public DataRow[] SelectedRows
        {
            get { return selectedRows; }
        }

        /// <summary>
        /// 选中行的主键值，以逗号分隔
        /// </summary>
        public object Value
        {
            get { return selectedRows == null ? null : Join(selectedRows, PrimaryKey); }
            set
            {
                string s = Convert.ToString(value);
                // Empty or null input clears the selection, so Value then reads null.
                if (string.IsNullOrEmpty(s)) { SetSelectedRows(null); return; }
                List<string> keys = new List<string>(s.Split(','));
                // Keys with no row are dropped. If no key matches, the result is an empty array
                // rather than null, so Value then reads "".
                SetSelectedRows(Array.FindAll(GetTable().Select(), r => keys.Contains(Convert.ToString(r[PrimaryKey]))));
            }
        }

        private DataTable GetTable()
        {
            // The table is loaded on first use and kept, so later changes to DataSourceString are
            // not picked up.
            return table ?? (table = DataAccess.ExecuteQueryDataTable(DataSourceString));
        }

        private void SetSelectedRows(DataRow[] rows)
        {
            selectedRows = rows;
            string caption = string.IsNullOrEmpty(CaptionField) ? PrimaryFieldName : CaptionField;
            textBox.Text = rows == null ? "" : Join(rows, caption);
            // Clearing Modified stops the Validated handler from feeding the text just shown back
            // into Value.
            textBox.Modified = false;
        }

        private static string Join(DataRow[] rows, string field)
        {
            return string.Join(",", Array.ConvertAll(rows, r => Convert.ToString(r[field])));
        }

        protected override void SelectItems()
        {
            // A new grid is built for each opening; it allows several rows unless IsSingleSelect
            // is set.
            DataGridView grid = NewGrid(!IsSingleSelect);
            grid.DataSource = GetTable();
            // 打开时选中已选的行
            Action shown = delegate
            {
                // Clearing first drops any row the grid selected on its own, so only rows stored
                // in selectedRows end up marked. The reference match works because the grid shows
                // the same cached table.
                grid.ClearSelection();
                foreach (DataGridViewRow r in grid.Rows)
                    r.Selected = selectedRows != null && Array.IndexOf(selectedRows, ((DataRowView)r.DataBoundItem).Row) >= 0;
            };
            // Cancel leaves the current selection unchanged.
            if (!ShowForm(grid, shown)) return;
            List<DataRow> rows = new List<DataRow>();
            foreach (DataGridViewRow r in grid.Rows)
                if (r.Selected) rows.Add(((DataRowView)r.DataBoundItem).Row);
            // OK with no row selected clears the selection to null.
            SetSelectedRows(rows.Count > 0 ? rows.ToArray() : null);
        }
    }
}
