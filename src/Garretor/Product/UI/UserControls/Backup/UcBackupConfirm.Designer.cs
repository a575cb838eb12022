namespace Garretor.Product.UI.UserControls.Backup
{
    partial class UcBackupConfirm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chbProductID = new System.Windows.Forms.CheckBox();
            this.btnConfirm = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpBackupItems = new System.Windows.Forms.GroupBox();
            this.chbLoadTime = new System.Windows.Forms.CheckBox();
            this.chbSaveTime = new System.Windows.Forms.CheckBox();
            this.chbProductHR = new System.Windows.Forms.CheckBox();
            this.chbProductDT = new System.Windows.Forms.CheckBox();
            this.chbProductName = new System.Windows.Forms.CheckBox();
            this.chbSaveBeforeRevert = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.grpBackupItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // chbProductID
            // 
            this.chbProductID.Checked = true;
            this.chbProductID.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbProductID.Location = new System.Drawing.Point(52, 47);
            this.chbProductID.Margin = new System.Windows.Forms.Padding(4);
            this.chbProductID.Name = "chbProductID";
            this.chbProductID.Size = new System.Drawing.Size(163, 46);
            this.chbProductID.TabIndex = 0;
            this.chbProductID.Text = "ProductID";
            this.chbProductID.UseVisualStyleBackColor = true;
            // 
            // btnConfirm
            // 
            this.btnConfirm.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnConfirm.Location = new System.Drawing.Point(222, 268);
            this.btnConfirm.Margin = new System.Windows.Forms.Padding(4);
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.Size = new System.Drawing.Size(100, 32);
            this.btnConfirm.TabIndex = 1;
            this.btnConfirm.Text = "确定";
            this.btnConfirm.UseVisualStyleBackColor = true;
            this.btnConfirm.Click += new System.EventHandler(this.Button_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(370, 268);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.Button_Click);
            // 
            // grpBackupItems
            // 
            this.grpBackupItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpBackupItems.Controls.Add(this.checkBox1);
            this.grpBackupItems.Controls.Add(this.chbLoadTime);
            this.grpBackupItems.Controls.Add(this.chbSaveTime);
            this.grpBackupItems.Controls.Add(this.chbProductHR);
            this.grpBackupItems.Controls.Add(this.chbProductDT);
            this.grpBackupItems.Controls.Add(this.chbProductName);
            this.grpBackupItems.Controls.Add(this.chbProductID);
            this.grpBackupItems.Location = new System.Drawing.Point(20, 20);
            this.grpBackupItems.Margin = new System.Windows.Forms.Padding(4);
            this.grpBackupItems.Name = "grpBackupItems";
            this.grpBackupItems.Padding = new System.Windows.Forms.Padding(4);
            this.grpBackupItems.Size = new System.Drawing.Size(651, 210);
            this.grpBackupItems.TabIndex = 3;
            this.grpBackupItems.TabStop = false;
            this.grpBackupItems.Text = "请选择要回退的项";
            // 
            // chbLoadTime
            // 
            this.chbLoadTime.Checked = true;
            this.chbLoadTime.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbLoadTime.Location = new System.Drawing.Point(475, 95);
            this.chbLoadTime.Margin = new System.Windows.Forms.Padding(4);
            this.chbLoadTime.Name = "chbLoadTime";
            this.chbLoadTime.Size = new System.Drawing.Size(163, 46);
            this.chbLoadTime.TabIndex = 0;
            this.chbLoadTime.Text = "LoadTime";
            this.chbLoadTime.UseVisualStyleBackColor = true;
            // 
            // chbSaveTime
            // 
            this.chbSaveTime.Checked = true;
            this.chbSaveTime.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbSaveTime.Location = new System.Drawing.Point(272, 95);
            this.chbSaveTime.Margin = new System.Windows.Forms.Padding(4);
            this.chbSaveTime.Name = "chbSaveTime";
            this.chbSaveTime.Size = new System.Drawing.Size(163, 46);
            this.chbSaveTime.TabIndex = 0;
            this.chbSaveTime.Text = "UpdateTime";
            this.chbSaveTime.UseVisualStyleBackColor = true;
            // 
            // chbProductHR
            // 
            this.chbProductHR.Checked = true;
            this.chbProductHR.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbProductHR.Location = new System.Drawing.Point(52, 95);
            this.chbProductHR.Margin = new System.Windows.Forms.Padding(4);
            this.chbProductHR.Name = "chbProductHR";
            this.chbProductHR.Size = new System.Drawing.Size(163, 46);
            this.chbProductHR.TabIndex = 0;
            this.chbProductHR.Text = "CreationTime";
            this.chbProductHR.UseVisualStyleBackColor = true;
            // 
            // chbProductDT
            // 
            this.chbProductDT.Checked = true;
            this.chbProductDT.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbProductDT.Location = new System.Drawing.Point(475, 47);
            this.chbProductDT.Margin = new System.Windows.Forms.Padding(4);
            this.chbProductDT.Name = "chbProductDT";
            this.chbProductDT.Size = new System.Drawing.Size(163, 46);
            this.chbProductDT.TabIndex = 0;
            this.chbProductDT.Text = "Data";
            this.chbProductDT.UseVisualStyleBackColor = true;
            // 
            // chbProductName
            // 
            this.chbProductName.Checked = true;
            this.chbProductName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbProductName.Location = new System.Drawing.Point(272, 47);
            this.chbProductName.Margin = new System.Windows.Forms.Padding(4);
            this.chbProductName.Name = "chbProductName";
            this.chbProductName.Size = new System.Drawing.Size(163, 46);
            this.chbProductName.TabIndex = 0;
            this.chbProductName.Text = "ProductName";
            this.chbProductName.UseVisualStyleBackColor = true;
            // 
            // chbSaveBeforeRevert
            // 
            this.chbSaveBeforeRevert.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.chbSaveBeforeRevert.AutoSize = true;
            this.chbSaveBeforeRevert.Checked = true;
            this.chbSaveBeforeRevert.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbSaveBeforeRevert.Location = new System.Drawing.Point(222, 237);
            this.chbSaveBeforeRevert.Name = "chbSaveBeforeRevert";
            this.chbSaveBeforeRevert.Size = new System.Drawing.Size(171, 24);
            this.chbSaveBeforeRevert.TabIndex = 4;
            this.chbSaveBeforeRevert.Text = "回退前自动备份";
            this.chbSaveBeforeRevert.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Location = new System.Drawing.Point(52, 149);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(4);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(163, 46);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Remark";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // UcBackupConfirm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chbSaveBeforeRevert);
            this.Controls.Add(this.grpBackupItems);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConfirm);
            this.Font = new System.Drawing.Font("宋体", 12F);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UcBackupConfirm";
            this.Size = new System.Drawing.Size(690, 310);
            this.Load += new System.EventHandler(this.UcBackupConfirm_Load);
            this.grpBackupItems.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox chbProductID;
        private System.Windows.Forms.Button btnConfirm;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox grpBackupItems;
        private System.Windows.Forms.CheckBox chbProductHR;
        private System.Windows.Forms.CheckBox chbProductDT;
        private System.Windows.Forms.CheckBox chbProductName;
        private System.Windows.Forms.CheckBox chbLoadTime;
        private System.Windows.Forms.CheckBox chbSaveTime;
        private System.Windows.Forms.CheckBox chbSaveBeforeRevert;
        private System.Windows.Forms.CheckBox checkBox1;
    }
}
