/*
 * Base control that pairs a borderless text box with a "..." button inside a padded user control
 * and paints its own border. Clicking the button calls the subclass's SelectItems, and both
 * subclasses use it to call ShowForm, which shows their content in a modal OK/Cancel dialog.
 * NewGrid supplies the read-only, whole-row grid that both subclasses use. The button appears when
 * the control gains focus and hides when it leaves, unless IsAlwaysVisibleButton is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorvitec.TControls
{
    /// <summary>
    /// 带选择按钮的文本框，SelectItemTextBox 与 MultiSelectTextBox 共用
    /// </summary>
    public abstract class ButtonTextBox : UserControl
    {
        /// <summary>
        /// Protected so that subclasses can write the displayed text directly.
        /// </summary>
        protected TextBox textBox = new TextBox();
        private Button button = new Button();
        private Color borderColor = SystemColors.ControlDark;
        private bool isAlwaysVisibleButton;

        /// <summary>
        /// container may be null when the control is created in code; when one is given, the
        /// control is disposed along with it.
        /// </summary>
        protected ButtonTextBox(IContainer container)
        {
            if (container != null) container.Add(this);
            // The one-pixel padding keeps the docked text box off the edge, leaving room for the
            // border drawn in OnPaint.
            Padding = new Padding(1);
            textBox.BorderStyle = BorderStyle.None;
            textBox.Dock = DockStyle.Fill;
            button.Text = "...";
            button.Dock = DockStyle.Right;
            button.Width = 20;
            button.Visible = false;
            button.Click += delegate { SelectItems(); };
            // 不总显示按钮时，按钮只在焦点位于本控件时出现
            Enter += delegate { button.Visible = true; };
            // On leaving, the button stays visible only if IsAlwaysVisibleButton is true.
            Leave += delegate { button.Visible = isAlwaysVisibleButton; };
            // Adding the text box first gives the button the higher index, so docking places the
            // right-docked button first and the filled text box takes only the remaining width.
            Controls.Add(textBox);
            Controls.Add(button);
        }

        /// <summary>
        /// 按钮打开的选择窗口
        /// </summary>
        protected abstract void SelectItems();

        /// <summary>
        /// 边框颜色
        /// </summary>
        public Color BorderColor
        {
            get { return borderColor; }
            // Invalidate repaints the control so the new border colour shows at once.
            set { borderColor = value; Invalidate(); }
        }

        /// <summary>
        /// 是否总显示选择按钮
        /// </summary>
        public bool IsAlwaysVisibleButton
        {
            get { return isAlwaysVisibleButton; }
            // Takes effect immediately; setting it to false while the control has focus hides the
            // button until the next Enter.
            set { isAlwaysVisibleButton = value; button.Visible = value; }
        }

        /// <summary>
        /// 文本框是否只读(只读时只能通过按钮选择)
        /// </summary>
        public bool ReadOnly
        {
            get { return textBox.ReadOnly; }
            set { textBox.ReadOnly = value; }
        }

        /// <summary>
        /// 选择窗口的标题
        /// </summary>
        public string Title { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, borderColor, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// 以对话框显示选择内容，按[确定]返回 true
        /// </summary>
        protected bool ShowForm(Control content, Action shown)
        {
            using (Form form = new Form())
            {
                Button ok = new Button(), cancel = new Button();
                ok.Text = "确定";
                ok.DialogResult = DialogResult.OK;
                cancel.Text = "取消";
                cancel.DialogResult = DialogResult.Cancel;
                FlowLayoutPanel bar = new FlowLayoutPanel();
                bar.Dock = DockStyle.Bottom;
                bar.FlowDirection = FlowDirection.RightToLeft;
                bar.Height = 32;
                // In right-to-left flow the first control added sits at the far right, so Cancel
                // is rightmost and OK appears to its left.
                bar.Controls.Add(cancel);
                bar.Controls.Add(ok);
                content.Dock = DockStyle.Fill;
                form.Controls.Add(content);
                // The content is added before the bar, so the bottom-docked bar is laid out first
                // and the content fills the rest.
                form.Controls.Add(bar);
                form.Text = Title;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(520, 380);
                // shown runs once the dialog is first displayed, for example to set row selection
                // in a grid that is already laid out.
                if (shown != null) form.Shown += delegate { shown(); };
                bool b = form.ShowDialog(FindForm()) == DialogResult.OK;
                // 内容控件留给下次再用，不随窗口释放
                form.Controls.Remove(content);
                return b;
            }
        }

        /// <summary>
        /// 只读、整行选择的表格
        /// </summary>
        internal static DataGridView NewGrid(bool multiSelect)
        {
            DataGridView grid = new DataGridView();
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            // Whole-row selection lets callers read the selected rows through SelectedRows or
            // Row.Selected.
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = multiSelect;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.Dock = DockStyle.Fill;
            return grid;
        }
    }
}
