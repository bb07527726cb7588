/*
 * Searches VIP card records using many optional criteria and lets the user tick rows to pick from
 * the results. The query button builds one SQL SELECT: getFormula turns each filled input into an
 * " AND" clause, and InitCustomerData copies the stores picked in the store picker into a table to
 * join against. A points range adds a second pass through p_GetVipIntegral. The result is bound to
 * the grid with a leading _checked column, which checkAll_CheckedChanged and SelectedRows both
 * work on. The two pickers get dataAccess at different times, so the DataAccess, UserNo and
 * UseRight values must be set before Load.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Dorvitec.TCommons;
using Dorvitec.TIDataAccess;

namespace Dorvitec.TComponents
{
	/// <summary>
	/// 提供[选择VIP]功能的控件
	/// </summary>
	public class SelectVIP : System.Windows.Forms.UserControl
	{
		#region 自动生成属性
		/// <summary>
		/// Designer-created controls. getFormula reads every search input except the two points
		/// boxes, which btnQuery_Click reads, and mstbCustomer, which InitCustomerData reads. btnOK
		/// has no handler here and only passes DialogResult.OK to the host form.
		/// </summary>
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.DateTimePicker dateBirthEnd;
		private System.Windows.Forms.DateTimePicker dateBirthBegin;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.TextBox address;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox remark;
		private System.Windows.Forms.TextBox tel;
		private System.Windows.Forms.TextBox mobile;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ComboBox sex;
		private System.Windows.Forms.TextBox information;
		private System.Windows.Forms.TextBox height;
		private System.Windows.Forms.TextBox identity;
		private System.Windows.Forms.TextBox discount;
		private System.Windows.Forms.TextBox customerId;
		private System.Windows.Forms.TextBox vipName;
		private System.Windows.Forms.TextBox vipId;
		private System.Windows.Forms.Button btnQuery;
		private System.Windows.Forms.DateTimePicker dateExpireEnd;
		private System.Windows.Forms.DateTimePicker dateExpireBegin;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.DateTimePicker dateEnd;
		private System.Windows.Forms.DateTimePicker dateBegin;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkAll;
		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Windows.Forms.Label label18;
		private Dorvitec.TControls.SelectItemTextBox sitbGroup;
		private System.Windows.Forms.Label label19;
		private Dorvitec.TControls.MultiSelectTextBox mstbCustomer;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.TextBox txtBeginIntegral;
		private System.Windows.Forms.TextBox txtEndIntegral;
		private System.Windows.Forms.CheckBox cbNormalStatus;
		private System.Windows.Forms.CheckBox cbExpireStatus;
		private System.Windows.Forms.CheckBox cbBlackBookStatus;
		#endregion

		#region 变量定义
		/// <summary>
		/// Created with the control and replaceable through DataAccess. btnQuery_Click,
		/// InitCustomerData and Load read it at call time.
		/// </summary>
		private IDataAccess dataAccess = Dorvitec.TCommons.Util.NewDataAccess();
		#endregion

		#region 构造函数及析构函数
		public SelectVIP()
		{
			// 该调用是 Windows.Forms 窗体设计器所必需的。
			InitializeComponent();

			// The group picker needs this data access before it can load dictgroup. Setting
			// DataAccess later does not pass the new value to sitbGroup.
			sitbGroup.DataAccess = dataAccess;
		}

		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Container components are released only on an explicit Dispose, not on finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component 设计器生成的代码
		/// <summary>
		/// Passed to the constructors of both picker controls in InitializeComponent.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Every date picker starts unchecked, so no date filter applies until its box is ticked.
		/// The group query's UNION ALL puts a blank first row in front of the dictgroup rows. Both
		/// pickers start with a null DataAccess and are given one in the constructor and in Load.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnOK = new System.Windows.Forms.Button();
			this.dateBirthEnd = new System.Windows.Forms.DateTimePicker();
			this.dateBirthBegin = new System.Windows.Forms.DateTimePicker();
			this.label17 = new System.Windows.Forms.Label();
			this.address = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.remark = new System.Windows.Forms.TextBox();
			this.tel = new System.Windows.Forms.TextBox();
			this.mobile = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.sex = new System.Windows.Forms.ComboBox();
			this.information = new System.Windows.Forms.TextBox();
			this.height = new System.Windows.Forms.TextBox();
			this.identity = new System.Windows.Forms.TextBox();
			this.discount = new System.Windows.Forms.TextBox();
			this.customerId = new System.Windows.Forms.TextBox();
			this.vipName = new System.Windows.Forms.TextBox();
			this.vipId = new System.Windows.Forms.TextBox();
			this.btnQuery = new System.Windows.Forms.Button();
			this.dateExpireEnd = new System.Windows.Forms.DateTimePicker();
			this.dateExpireBegin = new System.Windows.Forms.DateTimePicker();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.dateEnd = new System.Windows.Forms.DateTimePicker();
			this.dateBegin = new System.Windows.Forms.DateTimePicker();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.checkAll = new System.Windows.Forms.CheckBox();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.label18 = new System.Windows.Forms.Label();
			this.sitbGroup = new Dorvitec.TControls.SelectItemTextBox(this.components);
			this.label19 = new System.Windows.Forms.Label();
			this.mstbCustomer = new Dorvitec.TControls.MultiSelectTextBox(this.components);
			this.label20 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.txtBeginIntegral = new System.Windows.Forms.TextBox();
			this.txtEndIntegral = new System.Windows.Forms.TextBox();
			this.cbNormalStatus = new System.Windows.Forms.CheckBox();
			this.cbExpireStatus = new System.Windows.Forms.CheckBox();
			this.cbBlackBookStatus = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(436, 379);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 136;
			this.btnOK.Text = "确定";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// dateBirthEnd
			// 
			this.dateBirthEnd.Checked = false;
			this.dateBirthEnd.CustomFormat = "MM-dd";
			this.dateBirthEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateBirthEnd.Location = new System.Drawing.Point(443, 166);
			this.dateBirthEnd.Name = "dateBirthEnd";
			this.dateBirthEnd.ShowCheckBox = true;
			this.dateBirthEnd.ShowUpDown = true;
			this.dateBirthEnd.Size = new System.Drawing.Size(70, 21);
			this.dateBirthEnd.TabIndex = 133;
			// 
			// dateBirthBegin
			// 
			this.dateBirthBegin.Checked = false;
			this.dateBirthBegin.CustomFormat = "MM-dd";
			this.dateBirthBegin.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateBirthBegin.Location = new System.Drawing.Point(369, 166);
			this.dateBirthBegin.Name = "dateBirthBegin";
			this.dateBirthBegin.ShowCheckBox = true;
			this.dateBirthBegin.ShowUpDown = true;
			this.dateBirthBegin.Size = new System.Drawing.Size(70, 21);
			this.dateBirthBegin.TabIndex = 132;
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(334, 172);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(35, 12);
			this.label17.TabIndex = 154;
			this.label17.Text = "生日:";
			// 
			// address
			// 
			this.address.Location = new System.Drawing.Point(93, 139);
			this.address.Name = "address";
			this.address.Size = new System.Drawing.Size(420, 21);
			this.address.TabIndex = 127;
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(370, 112);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(35, 12);
			this.label16.TabIndex = 153;
			this.label16.Text = "说明:";
			// 
			// remark
			// 
			this.remark.Location = new System.Drawing.Point(411, 109);
			this.remark.Name = "remark";
			this.remark.Size = new System.Drawing.Size(100, 21);
			this.remark.TabIndex = 126;
			// 
			// tel
			// 
			this.tel.Location = new System.Drawing.Point(251, 109);
			this.tel.Name = "tel";
			this.tel.Size = new System.Drawing.Size(100, 21);
			this.tel.TabIndex = 125;
			// 
			// mobile
			// 
			this.mobile.Location = new System.Drawing.Point(93, 109);
			this.mobile.Name = "mobile";
			this.mobile.Size = new System.Drawing.Size(106, 21);
			this.mobile.TabIndex = 124;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(56, 139);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(35, 12);
			this.label15.TabIndex = 152;
			this.label15.Text = "地址:";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(210, 112);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(35, 12);
			this.label14.TabIndex = 151;
			this.label14.Text = "电话:";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(56, 112);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(35, 12);
			this.label13.TabIndex = 150;
			this.label13.Text = "手机:";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(370, 81);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(35, 12);
			this.label12.TabIndex = 149;
			this.label12.Text = "资料:";
			// 
			// sex
			// 
			this.sex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sex.FormattingEnabled = true;
			this.sex.Items.AddRange(new object[] {
            "",
            "男",
            "女"});
			this.sex.Location = new System.Drawing.Point(411, 15);
			this.sex.Name = "sex";
			this.sex.Size = new System.Drawing.Size(100, 20);
			this.sex.TabIndex = 118;
			// 
			// information
			// 
			this.information.Location = new System.Drawing.Point(411, 78);
			this.information.Name = "information";
			this.information.Size = new System.Drawing.Size(100, 21);
			this.information.TabIndex = 123;
			// 
			// height
			// 
			this.height.Location = new System.Drawing.Point(251, 78);
			this.height.Name = "height";
			this.height.Size = new System.Drawing.Size(100, 21);
			this.height.TabIndex = 122;
			// 
			// identity
			// 
			this.identity.Location = new System.Drawing.Point(93, 78);
			this.identity.Name = "identity";
			this.identity.Size = new System.Drawing.Size(106, 21);
			this.identity.TabIndex = 121;
			// 
			// discount
			// 
			this.discount.Location = new System.Drawing.Point(251, 45);
			this.discount.Name = "discount";
			this.discount.Size = new System.Drawing.Size(100, 21);
			this.discount.TabIndex = 120;
			// 
			// customerId
			// 
			this.customerId.Location = new System.Drawing.Point(93, 45);
			this.customerId.Name = "customerId";
			this.customerId.Size = new System.Drawing.Size(106, 21);
			this.customerId.TabIndex = 119;
			// 
			// vipName
			// 
			this.vipName.Location = new System.Drawing.Point(251, 15);
			this.vipName.Name = "vipName";
			this.vipName.Size = new System.Drawing.Size(100, 21);
			this.vipName.TabIndex = 117;
			// 
			// vipId
			// 
			this.vipId.Location = new System.Drawing.Point(93, 15);
			this.vipId.Name = "vipId";
			this.vipId.Size = new System.Drawing.Size(106, 21);
			this.vipId.TabIndex = 116;
			// 
			// btnQuery
			// 
			this.btnQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnQuery.Location = new System.Drawing.Point(346, 379);
			this.btnQuery.Name = "btnQuery";
			this.btnQuery.Size = new System.Drawing.Size(75, 23);
			this.btnQuery.TabIndex = 135;
			this.btnQuery.Text = "查询";
			this.btnQuery.UseVisualStyleBackColor = true;
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			// 
			// dateExpireEnd
			// 
			this.dateExpireEnd.Checked = false;
			this.dateExpireEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateExpireEnd.Location = new System.Drawing.Point(226, 197);
			this.dateExpireEnd.Name = "dateExpireEnd";
			this.dateExpireEnd.ShowCheckBox = true;
			this.dateExpireEnd.Size = new System.Drawing.Size(104, 21);
			this.dateExpireEnd.TabIndex = 131;
			// 
			// dateExpireBegin
			// 
			this.dateExpireBegin.Checked = false;
			this.dateExpireBegin.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateExpireBegin.Location = new System.Drawing.Point(93, 197);
			this.dateExpireBegin.Name = "dateExpireBegin";
			this.dateExpireBegin.ShowCheckBox = true;
			this.dateExpireBegin.Size = new System.Drawing.Size(104, 21);
			this.dateExpireBegin.TabIndex = 130;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(203, 201);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(17, 12);
			this.label11.TabIndex = 148;
			this.label11.Text = "到";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(31, 201);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(59, 12);
			this.label10.TabIndex = 147;
			this.label10.Text = "失效日期:";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(210, 81);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(35, 12);
			this.label9.TabIndex = 146;
			this.label9.Text = "身高:";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(44, 81);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(47, 12);
			this.label8.TabIndex = 145;
			this.label8.Text = "身份证:";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(370, 18);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(35, 12);
			this.label7.TabIndex = 144;
			this.label7.Text = "性别:";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(210, 48);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(35, 12);
			this.label6.TabIndex = 143;
			this.label6.Text = "折扣:";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(210, 18);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(35, 12);
			this.label5.TabIndex = 142;
			this.label5.Text = "姓名:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(38, 18);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(53, 12);
			this.label4.TabIndex = 141;
			this.label4.Text = "VIP卡号:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(32, 46);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(59, 12);
			this.label3.TabIndex = 140;
			this.label3.Text = "发卡店铺:";
			// 
			// dateEnd
			// 
			this.dateEnd.Checked = false;
			this.dateEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateEnd.Location = new System.Drawing.Point(226, 166);
			this.dateEnd.Name = "dateEnd";
			this.dateEnd.ShowCheckBox = true;
			this.dateEnd.Size = new System.Drawing.Size(104, 21);
			this.dateEnd.TabIndex = 129;
			// 
			// dateBegin
			// 
			this.dateBegin.Checked = false;
			this.dateBegin.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateBegin.Location = new System.Drawing.Point(93, 166);
			this.dateBegin.Name = "dateBegin";
			this.dateBegin.ShowCheckBox = true;
			this.dateBegin.Size = new System.Drawing.Size(104, 21);
			this.dateBegin.TabIndex = 128;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(203, 172);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(17, 12);
			this.label2.TabIndex = 139;
			this.label2.Text = "到";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(28, 172);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(59, 12);
			this.label1.TabIndex = 138;
			this.label1.Text = "发卡日期:";
			// 
			// checkAll
			// 
			this.checkAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkAll.AutoSize = true;
			this.checkAll.Location = new System.Drawing.Point(20, 386);
			this.checkAll.Name = "checkAll";
			this.checkAll.Size = new System.Drawing.Size(72, 16);
			this.checkAll.TabIndex = 137;
			this.checkAll.Text = "选择全部";
			this.checkAll.UseVisualStyleBackColor = true;
			this.checkAll.CheckedChanged += new System.EventHandler(this.checkAll_CheckedChanged);
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.AllowUserToResizeRows = false;
			this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Location = new System.Drawing.Point(20, 255);
			this.dataGridView1.MultiSelect = false;
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.RowHeadersVisible = false;
			this.dataGridView1.RowTemplate.Height = 23;
			this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView1.Size = new System.Drawing.Size(491, 118);
			this.dataGridView1.TabIndex = 134;
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(382, 48);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(23, 12);
			this.label18.TabIndex = 144;
			this.label18.Text = "组:";
			// 
			// sitbGroup
			// 
			this.sitbGroup.BackColor = System.Drawing.Color.White;
			this.sitbGroup.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
			this.sitbGroup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.sitbGroup.CaptionField = "";
			this.sitbGroup.DataAccess = null;
			this.sitbGroup.DataSourceString = "SELECT \'\' 组 UNION ALL SELECT [group] 组 FROM dictgroup";
			this.sitbGroup.IsAlwaysVisibleButton = true;
			this.sitbGroup.IsSingleSelect = false;
			this.sitbGroup.Location = new System.Drawing.Point(411, 45);
			this.sitbGroup.Name = "sitbGroup";
			this.sitbGroup.PrimaryFieldName = "组";
			this.sitbGroup.PrimaryKey = "组";
			this.sitbGroup.ReadOnly = false;
			this.sitbGroup.Size = new System.Drawing.Size(102, 21);
			this.sitbGroup.TabIndex = 156;
			this.sitbGroup.Title = "选择组";
			this.sitbGroup.Value = null;
			// 
			// label19
			// 
			this.label19.AutoSize = true;
			this.label19.Location = new System.Drawing.Point(346, 201);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(59, 12);
			this.label19.TabIndex = 140;
			this.label19.Text = "发卡店铺:";
			// 
			// mstbCustomer
			// 
			this.mstbCustomer.BackColor = System.Drawing.Color.White;
			this.mstbCustomer.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
			this.mstbCustomer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.mstbCustomer.CaptionFieldName = null;
			this.mstbCustomer.DataAccess = null;
			this.mstbCustomer.IsAlwaysVisibleButton = true;
			this.mstbCustomer.IsRefreshedData = false;
			this.mstbCustomer.Location = new System.Drawing.Point(411, 197);
			this.mstbCustomer.Name = "mstbCustomer";
			this.mstbCustomer.PrimaryFieldName = "";
			this.mstbCustomer.ReadOnly = true;
			this.mstbCustomer.Size = new System.Drawing.Size(100, 21);
			this.mstbCustomer.TabIndex = 157;
			this.mstbCustomer.Title = "";
			this.mstbCustomer.Value = null;
			// 
			// label20
			// 
			this.label20.AutoSize = true;
			this.label20.Location = new System.Drawing.Point(31, 230);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(59, 12);
			this.label20.TabIndex = 147;
			this.label20.Text = "积分范围:";
			// 
			// label21
			// 
			this.label21.AutoSize = true;
			this.label21.Location = new System.Drawing.Point(203, 230);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(17, 12);
			this.label21.TabIndex = 148;
			this.label21.Text = "到";
			// 
			// txtBeginIntegral
			// 
			this.txtBeginIntegral.Location = new System.Drawing.Point(93, 227);
			this.txtBeginIntegral.Name = "txtBeginIntegral";
			this.txtBeginIntegral.Size = new System.Drawing.Size(104, 21);
			this.txtBeginIntegral.TabIndex = 158;
			// 
			// txtEndIntegral
			// 
			this.txtEndIntegral.Location = new System.Drawing.Point(226, 227);
			this.txtEndIntegral.Name = "txtEndIntegral";
			this.txtEndIntegral.Size = new System.Drawing.Size(104, 21);
			this.txtEndIntegral.TabIndex = 158;
			// 
			// cbNormalStatus
			// 
			this.cbNormalStatus.AutoSize = true;
			this.cbNormalStatus.Location = new System.Drawing.Point(339, 230);
			this.cbNormalStatus.Name = "cbNormalStatus";
			this.cbNormalStatus.Size = new System.Drawing.Size(48, 16);
			this.cbNormalStatus.TabIndex = 159;
			this.cbNormalStatus.Text = "正常";
			this.cbNormalStatus.UseVisualStyleBackColor = true;
			// 
			// cbExpireStatus
			// 
			this.cbExpireStatus.AutoSize = true;
			this.cbExpireStatus.Location = new System.Drawing.Point(397, 230);
			this.cbExpireStatus.Name = "cbExpireStatus";
			this.cbExpireStatus.Size = new System.Drawing.Size(48, 16);
			this.cbExpireStatus.TabIndex = 159;
			this.cbExpireStatus.Text = "挂失";
			this.cbExpireStatus.UseVisualStyleBackColor = true;
			// 
			// cbBlackBookStatus
			// 
			this.cbBlackBookStatus.AutoSize = true;
			this.cbBlackBookStatus.Location = new System.Drawing.Point(455, 230);
			this.cbBlackBookStatus.Name = "cbBlackBookStatus";
			this.cbBlackBookStatus.Size = new System.Drawing.Size(60, 16);
			this.cbBlackBookStatus.TabIndex = 159;
			this.cbBlackBookStatus.Text = "黑名单";
			this.cbBlackBookStatus.UseVisualStyleBackColor = true;
			// 
			// SelectVIP
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbBlackBookStatus);
			this.Controls.Add(this.cbExpireStatus);
			this.Controls.Add(this.cbNormalStatus);
			this.Controls.Add(this.txtEndIntegral);
			this.Controls.Add(this.txtBeginIntegral);
			this.Controls.Add(this.mstbCustomer);
			this.Controls.Add(this.sitbGroup);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.dateBirthEnd);
			this.Controls.Add(this.dateBirthBegin);
			this.Controls.Add(this.label17);
			this.Controls.Add(this.address);
			this.Controls.Add(this.label16);
			this.Controls.Add(this.remark);
			this.Controls.Add(this.tel);
			this.Controls.Add(this.mobile);
			this.Controls.Add(this.label15);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.sex);
			this.Controls.Add(this.information);
			this.Controls.Add(this.height);
			this.Controls.Add(this.identity);
			this.Controls.Add(this.discount);
			this.Controls.Add(this.customerId);
			this.Controls.Add(this.vipName);
			this.Controls.Add(this.vipId);
			this.Controls.Add(this.btnQuery);
			this.Controls.Add(this.dateExpireEnd);
			this.Controls.Add(this.dateExpireBegin);
			this.Controls.Add(this.label21);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.label20);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label18);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label19);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.dateEnd);
			this.Controls.Add(this.dateBegin);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkAll);
			this.Controls.Add(this.dataGridView1);
			this.Name = "SelectVIP";
			this.Size = new System.Drawing.Size(545, 427);
			this.Load += new System.EventHandler(this.SelectVIP_Load);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region 自定义属性
		/// <summary>
		/// 数据访问类
		/// </summary>
		public IDataAccess DataAccess
		{
			// Only swaps the field. Any picker already given the old instance keeps it.
			set{dataAccess=value;}
			get{return dataAccess;}
		}
		#endregion

		#region 主要处理逻辑
		/// <summary>
		/// 根据给定的条件进行查询
		/// </summary>
		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			// The tick-all box is cleared before the grid gets a new table, so its handler still
			// works on the old data.
			checkAll.Checked=false;
			try
			{
				// -9990 marks "no bound", so a typed -9990 is ignored too. If the text does not
				// parse, TryParse sets the bound to 0, not to the marker, so that bound becomes 0.
				decimal beginIntegral = -9990m, endIntegral = -9990m;
				// Example: begin "100" and end left blank give only the lower bound, so sbIntegral
				// becomes " AND i.IntegralAmount>=100".
				if (!string.IsNullOrEmpty(txtBeginIntegral.Text.Trim())) decimal.TryParse(txtBeginIntegral.Text, out beginIntegral);
				if (!string.IsNullOrEmpty(txtEndIntegral.Text.Trim())) decimal.TryParse(txtEndIntegral.Text, out endIntegral);
				System.Text.StringBuilder sbIntegral = new System.Text.StringBuilder();
				if (beginIntegral != -9990m) sbIntegral.AppendFormat(" AND i.IntegralAmount>={0}", beginIntegral);
				if (endIntegral != -9990m) sbIntegral.AppendFormat(" AND i.IntegralAmount<={0}", endIntegral);
				// Global temp tables with "##" are named from a new GUID without hyphens, so two
				// searches at once never share a table.
				string tempVipTable = "##" + Guid.NewGuid().ToString().Replace("-", ""), tempVipIntegralTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
				// The temp tables, the stored procedure and the final SELECT run as separate
				// statements. The connection is held open across them until the finally block
				// closes it.
				dataAccess.ManualConnection = true;
				// Runs after ManualConnection is switched on, so the table it creates and fills is
				// on the same held connection as the query that joins it.
				string customerCache = InitCustomerData();
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// CAST(0 AS BIT) gives each row an unticked boolean column, which becomes grid
				// column 0. The three date columns come back as yyyy-mm-dd text through style 120,
				// while birthdate stays a date.
				sb.AppendLine("SELECT CAST(0 AS BIT) _checked,a.vip,a.[name],a.sex,a.mobiletel,a.customer_id");
				sb.AppendLine(",CONVERT(CHAR(10),a.begaindate,120) begaindate,CONVERT(CHAR(10),a.expiredate,120) expiredate");
				sb.AppendLine(",CONVERT(CHAR(10),a.input_date,120) input_date,a.discount,a.birthdate");
				// Rows go into a temp table only when a points bound is set, because
				// p_GetVipIntegral reads the VIP list from a table.
				if (sbIntegral.Length > 0) sb.AppendLine(string.Format("INTO [{0}]", tempVipTable));
				// Each clause after this one starts with a space because the join is added with
				// AppendFormat and ends without a line break.
				sb.AppendLine(" FROM customervip a WITH (NOLOCK)");
				// Chosen stores take precedence. Only when no store is chosen, rights are switched on
				// and the user lacks the all-store right is the list limited to the user's rows in
				// RightCust.
				if (!string.IsNullOrEmpty(customerCache))
					sb.AppendFormat("INNER JOIN [{0}] ccc ON a.customer_id=ccc.Customer_Id", customerCache);
				else if (!Dorvitec.TCommons.Util.ExistsAllCustomerRight(UserNo) && UseRight)
					sb.AppendFormat("INNER JOIN [RightCust] rc ON a.customer_id=rc.Customer_Id AND rc.UserNo='{0}'", EscapeSql(UserNo));
				// "1=1" lets every filter from getFormula start with " AND" whether or not any
				// came before it.
				sb.AppendLine(" WHERE 1=1 ");
				// Every clause names the customervip alias "a", except Status, which is
				// unqualified.
				sb.AppendLine(getFormula());
				if (sbIntegral.Length > 0)
				{
					// Each statement runs separately, in order: fill the VIP table, compute points
					// into the second table, then join and filter on points.
					dataAccess.ExecuteNonQuery(sb.ToString());
					// Setting Length to 0 empties the builder so it can hold the next statement.
					sb.Length = 0;
					sb.AppendFormat("EXEC p_GetVipIntegral @VipTable='{0}',@DataTable='{1}'", tempVipTable, tempVipIntegralTable);
					dataAccess.ExecuteNonQuery(sb.ToString());
					sb.Length = 0;
					// a.* from the VIP table has the same columns as the direct SELECT, so the
					// grid and localeGridView see the same names in both branches. The inner join
					// drops any VIP that has no row in the points table.
					sb.AppendFormat("SELECT a.* FROM [{0}] a", tempVipTable);
					sb.AppendLine();
					sb.AppendFormat("INNER JOIN [{0}] i ON a.Vip=i.Vip", tempVipIntegralTable);
					sb.AppendLine();
					sb.AppendFormat("WHERE 1=1 {0}", sbIntegral);
					dataGridView1.DataSource = dataAccess.ExecuteQueryDataTable(sb.ToString());
					// The tables are dropped only after the result is read into the DataTable
					// bound to the grid.
					dataAccess.ExecuteNonQuery(string.Format("DROP TABLE [{0}]",tempVipTable));
					dataAccess.ExecuteNonQuery(string.Format("DROP TABLE [{0}]",tempVipIntegralTable));
				}
				else
					dataGridView1.DataSource = dataAccess.ExecuteQueryDataTable(sb.ToString());
				
				// Only column 0, the _checked tick box, stays editable; every data column is
				// read-only.
				for (int i = 0; i < dataGridView1.Columns.Count; i++)
				{
					dataGridView1.Columns[i].ReadOnly = (i == 0 ? false : true);
				}

				// Runs after binding because the grid creates its columns from the new table, and
				// the header texts are set on those columns.
				localeGridView();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			finally
			{
				// Runs on success and failure alike, so dataAccess returns to its default
				// connection mode for the pickers and later calls.
				dataAccess.Close();
				dataAccess.ManualConnection = false;
			}
		}

		/// <summary>
		/// [全选]/[全不选]
		/// </summary>
		private void checkAll_CheckedChanged(object sender, System.EventArgs e)
		{
			// btnQuery_Click only ever assigns a DataTable here, and before the first query the
			// source is null.
			DataTable tb = (DataTable)dataGridView1.DataSource;
			// With no table bound, or a table without _checked, nothing is ticked.
			if (tb == null || !tb.Columns.Contains("_checked")) return;
			int checkedCol = tb.Columns["_checked"].Ordinal;
			foreach (DataRow row in tb.Rows)
			{
				// Writing to the DataTable updates the bound grid's check boxes. Clearing checkAll
				// sets every row back to false.
				row[checkedCol] = checkAll.Checked;
			}
		}

		/// <summary>
		/// 获取选中的数据源
		/// </summary>
		public DataRow[] SelectedRows
		{
			get
			{
				DataTable tb = (DataTable)dataGridView1.DataSource;
				if (tb == null || !tb.Columns.Contains("_checked")) return null;
				// A tick in the current row stays in that row's edit until the edit ends.
				dataGridView1.BindingContext[tb].EndCurrentEdit();
				// This returns null when no results are loaded and an empty array when none are
				// ticked. "_checked=1" matches the BIT column set to true.
				return tb.Select("_checked=1");
			}
		}
		#endregion

		#region 辅助方法
		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string EscapeSql(string value)
		{
			// Single quotes are doubled so typed text stays inside its SQL string literal, e.g.
			// O'Neil becomes O''Neil. Null stays null.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// 获取查询字符串
		/// </summary>
		private string getFormula()
		{
			// Returns one " AND" line per filled input, or an empty string when nothing is set.
			// Example: VIP number "88" with sex 男 gives " AND a.Vip LIKE '%88%'" and " AND a.Sex
			// LIKE '%男%'". The blank first sex item adds no clause.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string str = vipId.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Vip LIKE '%{0}%'", EscapeSql(str)));
			str = vipName.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Name LIKE '%{0}%'", EscapeSql(str)));
			str = sex.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Sex LIKE '%{0}%'", EscapeSql(str)));
			str = customerId.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Customer_Id LIKE '%{0}%'", EscapeSql(str)));
			str = discount.Text.Trim();
			// Discount is matched exactly, while the other text fields match any value that
			// contains the text.
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Discount='{0}'", EscapeSql(str)));
			// Null means no group was picked. Ticking the blank row from the group query puts ''
			// in the IN list.
			DataRow[] rows = sitbGroup.SelectedRows;
			System.Text.StringBuilder sd = new System.Text.StringBuilder();
			if (rows != null)
				foreach (DataRow row in rows)
				{
					// Each value is read from the picker's PrimaryFieldName column and quoted,
					// giving for example 'A',.
					sd.Append(string.Format("'{0}',", EscapeSql(Convert.ToString(row[sitbGroup.PrimaryFieldName]))));
				}
			str = sd.ToString();
			// Every group carries a trailing comma, which is cut here, e.g. 'A','B', becomes
			// 'A','B'.
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.[Group] IN ({0})", str.Substring(0, str.Length - 1)));
			str = identity.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.IdCard LIKE '%{0}%'", EscapeSql(str)));
			str = height.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Height LIKE '%{0}%'", EscapeSql(str)));
			str = information.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Information LIKE '%{0}%'", EscapeSql(str)));
			str = mobile.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.MobileTel LIKE '%{0}%'", EscapeSql(str)));
			str = tel.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Tel LIKE '%{0}%'", EscapeSql(str)));
			str = remark.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Remark LIKE '%{0}%'", EscapeSql(str)));
			str = address.Text.Trim();
			if (!string.IsNullOrEmpty(str)) sb.AppendLine(string.Format(" AND a.Address LIKE '%{0}%'", EscapeSql(str)));
			if (dateBegin.Checked)
			{
				// Dates are compared as yyyy-MM-dd text, so only the day counts, not the picker's
				// time of day.
				sb.AppendLine(string.Format(" AND a.BegainDate >='{0}'", dateBegin.Value.ToString("yyyy-MM-dd")));
			}
			// End bounds use <=, and begin bounds use >=, so both ends of each date range are
			// inclusive at day level.
			if (dateEnd.Checked)
			{
				sb.AppendLine(string.Format(" AND a.BegainDate <='{0}'", dateEnd.Value.ToString("yyyy-MM-dd")));
			}
			// The expiry range follows the same pattern as the issue range, but against
			// ExpireDate.
			if (dateExpireBegin.Checked)
			{
				sb.AppendLine(string.Format(" AND a.ExpireDate >='{0}'", dateExpireBegin.Value.ToString("yyyy-MM-dd")));
			}
			if (dateExpireEnd.Checked)
			{
				sb.AppendLine(string.Format(" AND a.ExpireDate <='{0}'", dateExpireEnd.Value.ToString("yyyy-MM-dd")));
			}
			if (dateBirthBegin.Checked)
			{
				// Style 112 gives yyyymmdd, and RIGHT(...,4) keeps mmdd, so the year is ignored.
				// For example, 19850312 gives 0312. A range that wraps past year end, such as 1225
				// to 0105, matches nothing.
				sb.AppendLine(string.Format(" AND RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4)>='{0}'", dateBirthBegin.Value.ToString("MMdd")));
			}
			// Example: begin 0301 and end 0331 keep March birthdays of any year. A NULL BirthDate
			// yields NULL, so no birthday bound matches it.
			if (dateBirthEnd.Checked)
			{
				sb.AppendLine(string.Format(" AND RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4)<='{0}'", dateBirthEnd.Value.ToString("MMdd")));
			}
			// Example: ticking 正常 and 黑名单 builds ",'正常','黑名单'". The IN list then gets '正常','黑名单'.
			System.Text.StringBuilder sbStatus = new System.Text.StringBuilder();
			if (cbNormalStatus.Checked)
			{
				sbStatus.Append(",'正常'");
			}
			if (cbExpireStatus.Checked)
			{
				sbStatus.Append(",'挂失'");
			}
			if (cbBlackBookStatus.Checked)
			{
				sbStatus.Append(",'黑名单'");
			}
			// Each status adds a leading comma, and the first one is removed. With no status
			// ticked, cards of every status are returned.
			if (sbStatus.Length>0) 
				sb.AppendFormat(" AND Status IN ({0})", sbStatus.Remove(0, 1));
			// The caller places this right after " WHERE 1=1".
			return sb.ToString();
		}

		/// <summary>
		/// 本地化VIP列头
		/// </summary>
		private void localeGridView()
		{
			// Each header is set only if the query returned that column, so an empty or different
			// column set leaves the grid as it is.
			if (dataGridView1.Columns.Count > 0)
			{
				if (dataGridView1.Columns.Contains("_checked"))
					dataGridView1.Columns["_checked"].HeaderText = " ";
				if (dataGridView1.Columns.Contains("vip"))
					dataGridView1.Columns["vip"].HeaderText = "VIP卡号";
				if (dataGridView1.Columns.Contains("name"))
					dataGridView1.Columns["name"].HeaderText = "姓名";
				if (dataGridView1.Columns.Contains("sex"))
					dataGridView1.Columns["sex"].HeaderText = "性别";
				if (dataGridView1.Columns.Contains("mobiletel"))
					dataGridView1.Columns["mobiletel"].HeaderText = "手机号码";
				if (dataGridView1.Columns.Contains("customer_id"))
					dataGridView1.Columns["customer_id"].HeaderText = "发卡店铺";
				if (dataGridView1.Columns.Contains("begaindate"))
					dataGridView1.Columns["begaindate"].HeaderText = "生效日期";
				if (dataGridView1.Columns.Contains("expiredate"))
					dataGridView1.Columns["expiredate"].HeaderText = "失效日期";
				if (dataGridView1.Columns.Contains("input_date"))
					dataGridView1.Columns["input_date"].HeaderText = "录入日期";
				if (dataGridView1.Columns.Contains("discount"))
					dataGridView1.Columns["discount"].HeaderText = "折扣";
                if (dataGridView1.Columns.Contains("birthdate"))
                    dataGridView1.Columns["birthdate"].HeaderText = "生日";
			}
		}

		/// <summary>
		/// Used as text inside SQL in both btnQuery_Click and Load, always passed through
		/// EscapeSql. A null value is formatted as an empty string.
		/// </summary>
		private string _UserNo;
		/// <summary>
		/// 登录用户
		/// </summary>
		public string UserNo
		{
			set{_UserNo=value;}
			get{return _UserNo;}
		}

		/// <summary>
		/// When false, no store limit from RightCust applies, whatever UserNo holds.
		/// </summary>
		private bool _UseRight;
		/// <summary>
		/// 是否启用权限
		/// </summary>
		public bool UseRight
		{
			set{_UseRight = value;}
			get{return _UseRight;}
		}

		private void SelectVIP_Load(object sender, System.EventArgs e)
		{
			// The store picker is wired at Load rather than in the constructor, so UserNo and
			// UseRight set after construction are in effect here.
			mstbCustomer.DataAccess = dataAccess;
			// The store panel gets its filter controls from the same dataAccess that runs its
			// query.
			mstbCustomer.MultiSelectPanel.FilterControl = Util.Util.GetCustomerFilterControls(dataAccess);
			mstbCustomer.MultiSelectPanel.DataSourceString = "SELECT customer_id 店铺编号,abbrev 店铺简称 FROM customer WITH (NOLOCK)";
			// InitCustomerData reads each picked row through this name, so it must match the 店铺编号
			// alias in DataSourceString.
			mstbCustomer.PrimaryFieldName = "店铺编号";
			mstbCustomer.CaptionFieldName = "店铺编号";
			mstbCustomer.MultiSelectPanel.DataAccess = dataAccess;
			mstbCustomer.Title = "选择店铺";
			mstbCustomer.MultiSelectPanel.IsFirstShowAll = true;
			// Only when rights are switched on and the user lacks the all-store right does the
			// store picker list only the user's stores in RightCust.
			if (!Dorvitec.TCommons.Util.ExistsAllCustomerRight(UserNo) && UseRight) mstbCustomer.MultiSelectPanel.DbWhere = string.Format("EXISTS (SELECT * FROM RightCust WHERE Customer.Customer_ID=RightCust.Customer_ID AND RightCust.UserNo='{0}')", EscapeSql(UserNo));
		}

        /// <summary>
        /// 初始化店铺数据
        /// </summary>
        /// <returns></returns>
        private string InitCustomerData()
        {
            // Tables[1] holds the stores picked in the panel. Null means no store filter, so the
            // query falls back to the rights check.
            if (mstbCustomer.MultiSelectPanel.DataSource == null) return null;
            if (mstbCustomer.MultiSelectPanel.DataSource.Tables[1].Rows.Count <= 0) return null;
            // The name is a new GUID string, placed in brackets wherever it is used in SQL.
            string tempTableName = Dorvitec.TCommons.Util.GetGuidString();
            // TOP 0 INTO copies the customer_id column shape and creates an empty table to fill.
            dataAccess.ExecuteNonQuery(string.Format("SELECT TOP 0 customer_id INTO [{0}] FROM customer WITH (NOLOCK)", tempTableName));
            // The command builder is made from this adapter so that da.Update has an INSERT
            // command for the single customer_id column.
            IDataAdapter da = dataAccess.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableName));
            System.Data.Common.DbCommandBuilder builder = dataAccess.NewCommandBuilder(da);
            DataSet ds = new DataSet();
            // Filling from the empty table brings in its schema, so ds.Tables[0] exists with the
            // customer_id column before rows are added.
            da.Fill(ds);
            foreach (DataRow row in mstbCustomer.MultiSelectPanel.DataSource.Tables[1].Rows)
            {
                // Each picked store adds a one-value row, so N picked stores become N inserted
                // rows.
                ds.Tables[0].Rows.Add(new object[] { row[mstbCustomer.PrimaryFieldName] });
            }
            // Update inserts the added rows through the command builder made from the SELECT on
            // the temp table.
            da.Update(ds);
            // The table is not dropped here. btnQuery_Click only joins it by this name.
            return tempTableName;
        }
        #endregion
    }
}
