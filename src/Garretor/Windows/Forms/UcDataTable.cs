/*
 * Builds, in code, a 1024×768 control with a 35-pixel title strip holding one label, above a data
 * panel that fills the rest. Layout is suspended while the children are placed and resumed once at
 * the end.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garretor.Windows.Forms
{
    /// <summary>
    /// 数据表格控件：上方标题栏，下方数据区。
    /// </summary>
    public class UcDataTable : ThemeUserControl
    {
        /// <summary>
        /// Protected, so derived controls can set the title and put content into pnlData.
        /// </summary>
        protected Panel pnlTitle;
        protected Label lblTitle;
        protected Panel pnlData;

        public UcDataTable()
        {
            pnlTitle = new Panel();
            lblTitle = new Label();
            pnlData = new Panel();
            pnlTitle.SuspendLayout();
            SuspendLayout();

            lblTitle.AutoSize = true;
            lblTitle.Location = new Point(3, 7);
            lblTitle.Name = "lblTitle";

            pnlTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pnlTitle.Controls.Add(lblTitle);
            pnlTitle.Location = new Point(1, 0);
            pnlTitle.Name = "pnlTitle";
            pnlTitle.Size = new Size(1022, 35);

            // Anchored on all four sides, so resizing the control grows the data area, while the
            // title strip only widens.
            pnlData.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlData.Location = new Point(1, 36);
            pnlData.Name = "pnlData";
            pnlData.Size = new Size(1022, 731);

            Controls.Add(pnlData);
            Controls.Add(pnlTitle);
            Font = new Font("宋体", 12F);
            Name = "UcDataTable";
            Size = new Size(1024, 768);
            pnlTitle.ResumeLayout(false);
            pnlTitle.PerformLayout();
            ResumeLayout(false);
        }
    }
}
