/*
 * Two-grid picker. The query button builds SQL from DataSourceString, DbWhere and the filter
 * control's text boxes, runs it through DataAccess, and loads the rows into Tables[0] of a DataSet
 * created on the first query. The ">" and "<" buttons copy selected rows into Tables[1] or delete
 * them from it. MultiSelectTextBox commits or rolls back those pending changes after its dialog
 * closes, and SelectKeys rebuilds the chosen rows from key values. PrimaryFieldName identifies
 * rows for the duplicate check and for key matching, so it must be set before either is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Dorvitec.TIDataAccess;

namespace Dorvitec.TControls
{
    /// <summary>
    /// 多选面板：左边列出查询结果，右边是已选的行
    /// </summary>
    public class MultiSelectPanel : UserControl
    {
        private Panel top = new Panel();
        private Control filterControl;
        /// <summary>
        /// Both grids allow several rows to be selected, so several rows move with one click.
        /// </summary>
        private DataGridView gridAll = ButtonTextBox.NewGrid(true), gridChosen = ButtonTextBox.NewGrid(true);
        private DataSet dataSource;
        /// <summary>
        /// Set through MultiSelectTextBox.PrimaryFieldName.
        /// </summary>
        internal string PrimaryFieldName;

        public MultiSelectPanel()
        {
            Button query = new Button(), add = new Button(), remove = new Button();
            query.Text = "查询";
            query.Dock = DockStyle.Right;
            query.Click += delegate { Query(false); };
            add.Text = ">";
            add.Click += delegate { Move(gridAll, true); };
            remove.Text = "<";
            remove.Click += delegate { Move(gridChosen, false); };
            top.Dock = DockStyle.Top;
            top.Height = 30;
            top.Controls.Add(query);
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.TopDown;
            buttons.Dock = DockStyle.Fill;
            add.Width = remove.Width = 36;
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            TableLayoutPanel body = new TableLayoutPanel();
            body.Dock = DockStyle.Fill;
            body.ColumnCount = 3;
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            // The fixed 44-pixel middle column holds the 36-pixel move buttons, and the two grids
            // share the rest equally.
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 44));
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            body.Controls.Add(gridAll, 0, 0);
            body.Controls.Add(buttons, 1, 0);
            body.Controls.Add(gridChosen, 2, 0);
            Controls.Add(body);
            // The body is added before the top bar, so the top-docked bar is laid out first and
            // the body fills what is left.
            Controls.Add(top);
        }

        /// <summary>
        /// 数据访问类
        /// </summary>
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// 列出可选项的查询语句(不带 WHERE)
        /// </summary>
        public string DataSourceString { get; set; }

        /// <summary>
        /// 附加的查询条件
        /// </summary>
        public string DbWhere { get; set; }

        /// <summary>
        /// 第一次显示时是否列出全部行
        /// </summary>
        public bool IsFirstShowAll { get; set; }

        /// <summary>
        /// 过滤条件控件：其中 Tag 为字段名的文本框，输入的内容按 LIKE 过滤
        /// </summary>
        public Control FilterControl
        {
            get { return filterControl; }
            set
            {
                // The previous filter is removed first, so only one filter control sits in the top
                // bar.
                if (filterControl != null) top.Controls.Remove(filterControl);
                filterControl = value;
                if (value == null) return;
                value.Dock = DockStyle.Fill;
                top.Controls.Add(value);
                // BringToFront gives the filter index 0, so it is docked last and fills the space
                // left beside the right-docked query button.
                value.BringToFront();
            }
        }

        /// <summary>
        /// Tables[0] 为查询结果，Tables[1] 为已选的行；未查询过时为 null
        /// </summary>
        public DataSet DataSource
        {
            get { return dataSource; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Loads automatically only when nothing has been queried yet, so showing the panel
            // again does not re-run the query.
            if (dataSource == null && IsFirstShowAll) Query(true);
        }

        /// <summary>
        /// 按 DbWhere 和过滤控件的输入查询，all 为 true 时不看过滤控件
        /// </summary>
        internal void Query(bool all)
        {
            StringBuilder sb = new StringBuilder(DataSourceString);
            // "WHERE 1=1" lets every later condition start with AND. For example, with DbWhere
            // "type='A'" and "bei" typed in the abbrev box, the text ends in "WHERE 1=1 AND
            // (type='A') AND abbrev LIKE @p0". DataSourceString must therefore have no WHERE of
            // its own.
            sb.Append(" WHERE 1=1");
            // The parentheses keep any OR inside DbWhere from widening the conditions added after
            // it.
            if (!string.IsNullOrEmpty(DbWhere)) sb.AppendFormat(" AND ({0})", DbWhere);
            List<IDataParameter> ps = new List<IDataParameter>();
            if (!all && filterControl != null)
                foreach (Control c in filterControl.Controls)
                {
                    // Only direct children of the filter control are checked; nested boxes, boxes
                    // without a Tag and blank boxes add no condition.
                    if (!(c is TextBox) || c.Tag == null || c.Text.Trim().Length == 0) continue;
                    // Naming parameters by the current count gives @p0, @p1 and so on, so each
                    // name is unique.
                    IDataParameter p = DataAccess.AddParameter("@p" + ps.Count, DataAccessStruct.DataType.VarChar);
                    // Wrapping the text in % makes a contains match; for example, " bei " becomes
                    // "%bei%".
                    p.Value = "%" + c.Text.Trim() + "%";
                    sb.AppendFormat(" AND {0} LIKE {1}", c.Tag, p.ParameterName);
                    ps.Add(p);
                }
            DataAccessStruct.CommandStruct cs = new DataAccessStruct.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = ps.ToArray();
            DataTable t = DataAccess.ExecuteQueryDataTable(cs);
            // The first query builds the DataSet from empty clones of the result's schema and
            // binds both grids once. Later queries reuse these tables, so the first result fixes
            // the columns.
            if (dataSource == null)
            {
                dataSource = new DataSet();
                DataTable chosen = t.Clone();
                chosen.TableName = "Selected";
                dataSource.Tables.Add(t.Clone());
                dataSource.Tables.Add(chosen);
                gridAll.DataSource = dataSource.Tables[0];
                gridChosen.DataSource = dataSource.Tables[1];
            }
            // Clearing and importing into the existing table keeps the grid bound and leaves the
            // chosen rows in Tables[1] untouched.
            dataSource.Tables[0].Clear();
            foreach (DataRow r in t.Rows) dataSource.Tables[0].ImportRow(r);
        }

        /// <summary>
        /// 把主字段值在 keys 中的行设为已选
        /// </summary>
        internal void SelectKeys(ICollection<string> keys)
        {
            // Query(true) ignores the filter text so that keys can match any row allowed by
            // DbWhere; keys with no row in that result are dropped.
            Query(true);
            dataSource.Tables[1].Clear();
            foreach (DataRow r in dataSource.Tables[0].Rows)
                if (keys.Contains(Convert.ToString(r[PrimaryFieldName]))) dataSource.Tables[1].ImportRow(r);
            // AcceptChanges makes these rows the baseline, so a later RejectChanges after Cancel
            // returns to them.
            dataSource.Tables[1].AcceptChanges();
        }

        private void Move(DataGridView grid, bool add)
        {
            if (dataSource == null) return;
            DataTable chosen = dataSource.Tables[1];
            List<DataRow> rows = new List<DataRow>();
            // The rows are collected first because deleting while looping over SelectedRows would
            // change that collection.
            foreach (DataGridViewRow gr in grid.SelectedRows) rows.Add(((DataRowView)gr.DataBoundItem).Row);
            // Adding copies the values as a new row unless a row with the same PrimaryFieldName
            // value is already chosen. Select() skips deleted rows, so a row removed and added
            // again in the same session counts as absent.
            foreach (DataRow r in rows)
            {
                // This path only runs for gridChosen, so the rows belong to the chosen table. Rows
                // added since the last commit vanish at once, while committed ones stay marked
                // deleted until AcceptChanges or come back on RejectChanges.
                if (!add) r.Delete();
                else if (Array.TrueForAll(chosen.Select(), c => !Equals(c[PrimaryFieldName], r[PrimaryFieldName]))) chosen.Rows.Add(r.ItemArray);
            }
        }
    }
}
