namespace Garretor.Product.UI.UserControls
{
    partial class UcProduct
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UcProduct));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            this.tlpProductMain = new System.Windows.Forms.TableLayoutPanel();
            this.dvMain = new System.Windows.Forms.DataGridView();
            this.colState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colProductId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colRemark = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUpdateUserId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUpdateTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLoadUserId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLoadTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCreateUserId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCreateTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colVersionSN = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtQueryWords = new System.Windows.Forms.TextBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.pnlLogs = new System.Windows.Forms.Panel();
            this.pnlRecipeEdit = new System.Windows.Forms.Panel();
            this.pnlEditInfo = new System.Windows.Forms.Panel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblRemark = new System.Windows.Forms.Label();
            this.txtRemark = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblProductIdExt = new System.Windows.Forms.Label();
            this.txtGuid = new System.Windows.Forms.TextBox();
            this.lblProductId = new System.Windows.Forms.Label();
            this.txtProductId = new System.Windows.Forms.TextBox();
            this.flpButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnLoad = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCurrent = new System.Windows.Forms.Button();
            this.lblEditMode = new System.Windows.Forms.Label();
            this.pnlDataSelect = new System.Windows.Forms.Panel();
            this.rdoCurrentSelected = new System.Windows.Forms.RadioButton();
            this.rdoCurrentRecipe = new System.Windows.Forms.RadioButton();
            this.lblDataCopy = new System.Windows.Forms.Label();
            this.tlpProductMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dvMain)).BeginInit();
            this.pnlRecipeEdit.SuspendLayout();
            this.pnlEditInfo.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.pnlDataSelect.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpProductMain
            // 
            resources.ApplyResources(this.tlpProductMain, "tlpProductMain");
            this.tlpProductMain.Controls.Add(this.dvMain, 0, 1);
            this.tlpProductMain.Controls.Add(this.txtQueryWords, 0, 0);
            this.tlpProductMain.Controls.Add(this.btnSearch, 1, 0);
            this.tlpProductMain.Controls.Add(this.btnReset, 2, 0);
            this.tlpProductMain.Controls.Add(this.pnlLogs, 3, 0);
            this.tlpProductMain.Controls.Add(this.pnlRecipeEdit, 0, 2);
            this.tlpProductMain.Name = "tlpProductMain";
            // 
            // dvMain
            // 
            this.dvMain.AllowDrop = true;
            this.dvMain.AllowUserToAddRows = false;
            this.dvMain.AllowUserToDeleteRows = false;
            this.dvMain.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dvMain.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 12F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dvMain.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(this.dvMain, "dvMain");
            this.dvMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colState,
            this.colProductId,
            this.colName,
            this.colRemark,
            this.colUpdateUserId,
            this.colUpdateTime,
            this.colLoadUserId,
            this.colLoadTime,
            this.colCreateUserId,
            this.colCreateTime,
            this.colId,
            this.colVersionSN});
            this.tlpProductMain.SetColumnSpan(this.dvMain, 3);
            this.dvMain.MultiSelect = false;
            this.dvMain.Name = "dvMain";
            this.dvMain.ReadOnly = true;
            this.dvMain.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dvMain.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.dvMain.RowTemplate.Height = 26;
            this.dvMain.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dvMain.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dvMain.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DvMain_CellClick);
            // 
            // colState
            // 
            this.colState.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colState.DataPropertyName = "StateName";
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colState.DefaultCellStyle = dataGridViewCellStyle2;
            this.colState.FillWeight = 50F;
            this.colState.Frozen = true;
            resources.ApplyResources(this.colState, "colState");
            this.colState.Name = "colState";
            this.colState.ReadOnly = true;
            // 
            // colProductId
            // 
            this.colProductId.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colProductId.DataPropertyName = "ProductId";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colProductId.DefaultCellStyle = dataGridViewCellStyle3;
            this.colProductId.Frozen = true;
            resources.ApplyResources(this.colProductId, "colProductId");
            this.colProductId.Name = "colProductId";
            this.colProductId.ReadOnly = true;
            // 
            // colName
            // 
            this.colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colName.DataPropertyName = "Name";
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colName.DefaultCellStyle = dataGridViewCellStyle4;
            this.colName.FillWeight = 170F;
            this.colName.Frozen = true;
            resources.ApplyResources(this.colName, "colName");
            this.colName.Name = "colName";
            this.colName.ReadOnly = true;
            this.colName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colRemark
            // 
            this.colRemark.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colRemark.DataPropertyName = "Remark";
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colRemark.DefaultCellStyle = dataGridViewCellStyle5;
            this.colRemark.FillWeight = 150F;
            resources.ApplyResources(this.colRemark, "colRemark");
            this.colRemark.Name = "colRemark";
            this.colRemark.ReadOnly = true;
            // 
            // colUpdateUserId
            // 
            this.colUpdateUserId.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colUpdateUserId.DataPropertyName = "UpdateUserId";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colUpdateUserId.DefaultCellStyle = dataGridViewCellStyle6;
            this.colUpdateUserId.FillWeight = 70F;
            resources.ApplyResources(this.colUpdateUserId, "colUpdateUserId");
            this.colUpdateUserId.Name = "colUpdateUserId";
            this.colUpdateUserId.ReadOnly = true;
            this.colUpdateUserId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colUpdateTime
            // 
            this.colUpdateTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colUpdateTime.DataPropertyName = "UpdateTime";
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle7.Format = "yyyy-MM-dd HH:mm:ss";
            dataGridViewCellStyle7.NullValue = null;
            this.colUpdateTime.DefaultCellStyle = dataGridViewCellStyle7;
            this.colUpdateTime.FillWeight = 120F;
            resources.ApplyResources(this.colUpdateTime, "colUpdateTime");
            this.colUpdateTime.Name = "colUpdateTime";
            this.colUpdateTime.ReadOnly = true;
            this.colUpdateTime.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colLoadUserId
            // 
            this.colLoadUserId.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colLoadUserId.DataPropertyName = "LoadUserId";
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colLoadUserId.DefaultCellStyle = dataGridViewCellStyle8;
            this.colLoadUserId.FillWeight = 70F;
            resources.ApplyResources(this.colLoadUserId, "colLoadUserId");
            this.colLoadUserId.Name = "colLoadUserId";
            this.colLoadUserId.ReadOnly = true;
            this.colLoadUserId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colLoadTime
            // 
            this.colLoadTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colLoadTime.DataPropertyName = "LoadTime";
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle9.Format = "yyyy-MM-dd HH:mm:ss";
            this.colLoadTime.DefaultCellStyle = dataGridViewCellStyle9;
            this.colLoadTime.FillWeight = 120F;
            resources.ApplyResources(this.colLoadTime, "colLoadTime");
            this.colLoadTime.Name = "colLoadTime";
            this.colLoadTime.ReadOnly = true;
            // 
            // colCreateUserId
            // 
            this.colCreateUserId.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colCreateUserId.DataPropertyName = "CreateUserId";
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colCreateUserId.DefaultCellStyle = dataGridViewCellStyle10;
            this.colCreateUserId.FillWeight = 70F;
            resources.ApplyResources(this.colCreateUserId, "colCreateUserId");
            this.colCreateUserId.Name = "colCreateUserId";
            this.colCreateUserId.ReadOnly = true;
            this.colCreateUserId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colCreateTime
            // 
            this.colCreateTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colCreateTime.DataPropertyName = "CreationTime";
            dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle11.Format = "yyyy-MM-dd HH:mm:ss";
            this.colCreateTime.DefaultCellStyle = dataGridViewCellStyle11;
            this.colCreateTime.FillWeight = 120F;
            resources.ApplyResources(this.colCreateTime, "colCreateTime");
            this.colCreateTime.Name = "colCreateTime";
            this.colCreateTime.ReadOnly = true;
            // 
            // colId
            // 
            this.colId.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colId.DataPropertyName = "Id";
            dataGridViewCellStyle12.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colId.DefaultCellStyle = dataGridViewCellStyle12;
            resources.ApplyResources(this.colId, "colId");
            this.colId.Name = "colId";
            this.colId.ReadOnly = true;
            this.colId.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colVersionSN
            // 
            this.colVersionSN.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colVersionSN.DataPropertyName = "VersionSequenceNumber";
            dataGridViewCellStyle13.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.colVersionSN.DefaultCellStyle = dataGridViewCellStyle13;
            resources.ApplyResources(this.colVersionSN, "colVersionSN");
            this.colVersionSN.Name = "colVersionSN";
            this.colVersionSN.ReadOnly = true;
            this.colVersionSN.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colVersionSN.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // txtQueryWords
            // 
            resources.ApplyResources(this.txtQueryWords, "txtQueryWords");
            this.txtQueryWords.Name = "txtQueryWords";
            // 
            // btnSearch
            // 
            resources.ApplyResources(this.btnSearch, "btnSearch");
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.ButtonClick);
            // 
            // btnReset
            // 
            resources.ApplyResources(this.btnReset, "btnReset");
            this.btnReset.Name = "btnReset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.ButtonClick);
            // 
            // pnlLogs
            // 
            resources.ApplyResources(this.pnlLogs, "pnlLogs");
            this.pnlLogs.BackColor = System.Drawing.SystemColors.Control;
            this.pnlLogs.Name = "pnlLogs";
            this.tlpProductMain.SetRowSpan(this.pnlLogs, 3);
            // 
            // pnlRecipeEdit
            // 
            this.tlpProductMain.SetColumnSpan(this.pnlRecipeEdit, 3);
            this.pnlRecipeEdit.Controls.Add(this.pnlEditInfo);
            this.pnlRecipeEdit.Controls.Add(this.flpButtons);
            resources.ApplyResources(this.pnlRecipeEdit, "pnlRecipeEdit");
            this.pnlRecipeEdit.Name = "pnlRecipeEdit";
            // 
            // pnlEditInfo
            // 
            resources.ApplyResources(this.pnlEditInfo, "pnlEditInfo");
            this.pnlEditInfo.Controls.Add(this.flowLayoutPanel2);
            this.pnlEditInfo.Controls.Add(this.flowLayoutPanel1);
            this.pnlEditInfo.Name = "pnlEditInfo";
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.lblName);
            this.flowLayoutPanel2.Controls.Add(this.txtName);
            this.flowLayoutPanel2.Controls.Add(this.lblRemark);
            this.flowLayoutPanel2.Controls.Add(this.txtRemark);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.Name = "txtName";
            this.txtName.ReadOnly = true;
            // 
            // lblRemark
            // 
            resources.ApplyResources(this.lblRemark, "lblRemark");
            this.lblRemark.Name = "lblRemark";
            // 
            // txtRemark
            // 
            resources.ApplyResources(this.txtRemark, "txtRemark");
            this.txtRemark.Name = "txtRemark";
            this.txtRemark.ReadOnly = true;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.lblProductIdExt);
            this.flowLayoutPanel1.Controls.Add(this.txtGuid);
            this.flowLayoutPanel1.Controls.Add(this.lblProductId);
            this.flowLayoutPanel1.Controls.Add(this.txtProductId);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // lblProductIdExt
            // 
            resources.ApplyResources(this.lblProductIdExt, "lblProductIdExt");
            this.lblProductIdExt.Name = "lblProductIdExt";
            // 
            // txtGuid
            // 
            resources.ApplyResources(this.txtGuid, "txtGuid");
            this.txtGuid.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtGuid.Name = "txtGuid";
            this.txtGuid.ReadOnly = true;
            // 
            // lblProductId
            // 
            resources.ApplyResources(this.lblProductId, "lblProductId");
            this.lblProductId.Name = "lblProductId";
            // 
            // txtProductId
            // 
            resources.ApplyResources(this.txtProductId, "txtProductId");
            this.txtProductId.Name = "txtProductId";
            this.txtProductId.ReadOnly = true;
            // 
            // flpButtons
            // 
            resources.ApplyResources(this.flpButtons, "flpButtons");
            this.flpButtons.Controls.Add(this.btnDelete);
            this.flpButtons.Controls.Add(this.btnUpdate);
            this.flpButtons.Controls.Add(this.btnCreate);
            this.flpButtons.Controls.Add(this.btnLoad);
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btnSave);
            this.flpButtons.Controls.Add(this.btnCurrent);
            this.flpButtons.Controls.Add(this.lblEditMode);
            this.flpButtons.Controls.Add(this.pnlDataSelect);
            this.flpButtons.Name = "flpButtons";
            // 
            // btnDelete
            // 
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.ButtonClick);
            // 
            // btnUpdate
            // 
            resources.ApplyResources(this.btnUpdate, "btnUpdate");
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.ButtonClick);
            // 
            // btnCreate
            // 
            resources.ApplyResources(this.btnCreate, "btnCreate");
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(this.ButtonClick);
            // 
            // btnLoad
            // 
            resources.ApplyResources(this.btnLoad, "btnLoad");
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.ButtonClick);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.ButtonClick);
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.ButtonClick);
            // 
            // btnCurrent
            // 
            resources.ApplyResources(this.btnCurrent, "btnCurrent");
            this.btnCurrent.Name = "btnCurrent";
            this.btnCurrent.UseVisualStyleBackColor = true;
            this.btnCurrent.Click += new System.EventHandler(this.ButtonClick);
            // 
            // lblEditMode
            // 
            resources.ApplyResources(this.lblEditMode, "lblEditMode");
            this.lblEditMode.Name = "lblEditMode";
            // 
            // pnlDataSelect
            // 
            resources.ApplyResources(this.pnlDataSelect, "pnlDataSelect");
            this.pnlDataSelect.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlDataSelect.Controls.Add(this.rdoCurrentSelected);
            this.pnlDataSelect.Controls.Add(this.rdoCurrentRecipe);
            this.pnlDataSelect.Controls.Add(this.lblDataCopy);
            this.pnlDataSelect.Name = "pnlDataSelect";
            // 
            // rdoCurrentSelected
            // 
            resources.ApplyResources(this.rdoCurrentSelected, "rdoCurrentSelected");
            this.rdoCurrentSelected.Name = "rdoCurrentSelected";
            this.rdoCurrentSelected.UseVisualStyleBackColor = true;
            // 
            // rdoCurrentRecipe
            // 
            resources.ApplyResources(this.rdoCurrentRecipe, "rdoCurrentRecipe");
            this.rdoCurrentRecipe.Checked = true;
            this.rdoCurrentRecipe.Name = "rdoCurrentRecipe";
            this.rdoCurrentRecipe.TabStop = true;
            this.rdoCurrentRecipe.UseVisualStyleBackColor = true;
            // 
            // lblDataCopy
            // 
            resources.ApplyResources(this.lblDataCopy, "lblDataCopy");
            this.lblDataCopy.Name = "lblDataCopy";
            // 
            // UcProduct
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.tlpProductMain);
            this.Name = "UcProduct";
            this.Load += new System.EventHandler(this.UcProduct_Load);
            this.tlpProductMain.ResumeLayout(false);
            this.tlpProductMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dvMain)).EndInit();
            this.pnlRecipeEdit.ResumeLayout(false);
            this.pnlEditInfo.ResumeLayout(false);
            this.pnlEditInfo.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.pnlDataSelect.ResumeLayout(false);
            this.pnlDataSelect.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tlpProductMain;
        private System.Windows.Forms.DataGridView dvMain;
        private System.Windows.Forms.TextBox txtQueryWords;
        public System.Windows.Forms.Button btnSearch;
        public System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Panel pnlLogs;
        private UcProductLogs ucProductLogs;
        private System.Windows.Forms.Panel pnlRecipeEdit;
        public System.Windows.Forms.Button btnCurrent;
        private System.Windows.Forms.Panel pnlEditInfo;
        private System.Windows.Forms.TextBox txtRemark;
        private System.Windows.Forms.Label lblProductIdExt;
        private System.Windows.Forms.Label lblRemark;
        private System.Windows.Forms.TextBox txtGuid;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblProductId;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtProductId;
        private System.Windows.Forms.FlowLayoutPanel flpButtons;
        public System.Windows.Forms.Button btnDelete;
        public System.Windows.Forms.Button btnUpdate;
        public System.Windows.Forms.Button btnCreate;
        public System.Windows.Forms.Button btnLoad;
        public System.Windows.Forms.Button btnCancel;
        public System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblEditMode;
        private System.Windows.Forms.Panel pnlDataSelect;
        private System.Windows.Forms.RadioButton rdoCurrentSelected;
        private System.Windows.Forms.Label lblDataCopy;
        private System.Windows.Forms.RadioButton rdoCurrentRecipe;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.DataGridViewTextBoxColumn colState;
        private System.Windows.Forms.DataGridViewTextBoxColumn colProductId;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colRemark;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUpdateUserId;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUpdateTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLoadUserId;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLoadTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCreateUserId;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCreateTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn colId;
        private System.Windows.Forms.DataGridViewTextBoxColumn colVersionSN;
    }
}
