/*
 * Multi-select text box that opens one long-lived MultiSelectPanel in the shared dialog. It shows
 * the chosen rows' CaptionFieldName values, or their PrimaryFieldName values when no caption field
 * is set, joined by commas. Value reads and writes the chosen rows' PrimaryFieldName values as a
 * comma list, and writing it queries and selects matching rows through SelectKeys. After the
 * dialog, OK commits the chosen table's changes and Cancel rolls them back to the last commit.
 */
using System;
using System.ComponentModel;
using System.Data;
using Dorvitec.TIDataAccess;

namespace Dorvitec.TControls
{
    /// <summary>
    /// 通过 MultiSelectPanel 选择多项的文本框
    /// </summary>
    public class MultiSelectTextBox : ButtonTextBox
    {
        /// <summary>
        /// A single panel kept for the control's lifetime, so its data and chosen rows survive
        /// between openings.
        /// </summary>
        private MultiSelectPanel multiSelectPanel = new MultiSelectPanel();

        public MultiSelectTextBox(IContainer container) : base(container)
        {
        }

        /// <summary>
        /// 选择面板
        /// </summary>
        public MultiSelectPanel MultiSelectPanel
        {
            get { return multiSelectPanel; }
        }

        /// <summary>
        /// 数据访问类(即选择面板的数据访问类)
        /// </summary>
        public IDataAccess DataAccess
        {
            get { return multiSelectPanel.DataAccess; }
            set { multiSelectPanel.DataAccess = value; }
        }

        /// <summary>
        /// 主字段名，Value 由已选行的此字段组成
        /// </summary>
        public string PrimaryFieldName
        {
            get { return multiSelectPanel.PrimaryFieldName; }
            set { multiSelectPanel.PrimaryFieldName = value; }
        }

        /// <summary>
        /// 文本框显示的字段
        /// </summary>
        public string CaptionFieldName { get; set; }

        /// <summary>
        /// 每次打开是否重新查询
        /// </summary>
        public bool IsRefreshedData { get; set; }

        /// <summary>
        /// 已选行的主字段值，以逗号分隔
        /// </summary>
        public object Value
        {
            // Null until the panel has queried once; after that, an empty choice gives "".
            get { return multiSelectPanel.DataSource == null ? null : Join(PrimaryFieldName); }
            set
            {
                string s = Convert.ToString(value);
                if (string.IsNullOrEmpty(s))
                {
                    if (multiSelectPanel.DataSource != null) multiSelectPanel.DataSource.Tables[1].Clear();
                }
                else multiSelectPanel.SelectKeys(s.Split(','));
                ShowText();
            }
        }

        private string Join(string field)
        {
            DataRow[] rows = multiSelectPanel.DataSource.Tables[1].Select();
            return string.Join(",", Array.ConvertAll(rows, r => Convert.ToString(r[field])));
        }

        private void ShowText()
        {
            textBox.Text = multiSelectPanel.DataSource == null ? "" : Join(CaptionFieldName ?? PrimaryFieldName);
        }

        protected override void SelectItems()
        {
            // Re-querying uses the current filter text and leaves the chosen rows as they are;
            // before the first query there is nothing to refresh.
            if (IsRefreshedData && multiSelectPanel.DataSource != null) multiSelectPanel.Query(false);
            bool ok = ShowForm(multiSelectPanel, null);
            DataSet ds = multiSelectPanel.DataSource;
            // OK keeps the moves made in the dialog, and Cancel undoes them back to the state last
            // committed.
            if (ds != null) { if (ok) ds.Tables[1].AcceptChanges(); else ds.Tables[1].RejectChanges(); }
            ShowText();
        }
    }
}
