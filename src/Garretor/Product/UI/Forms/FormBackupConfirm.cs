/*
 * Shows the revert-confirmation control as a dialog and keeps the chosen items and the
 * back-up-first choice in public fields. The caller reads those fields after the dialog closes
 * with OK.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Garretor.Product.UI.Forms
{
    /// <summary>
    /// 回退确认窗体
    /// </summary>
    public partial class FormBackupConfirm : Form
    {
        /// <summary>
        /// 选中的回退项
        /// </summary>
        public List<string> itemNames = new List<string>();

        /// <summary>
        /// 回退前是否先备份
        /// </summary>
        public bool NeedSaveBeforeRevert;

        public FormBackupConfirm()
        {
            InitializeComponent();
            // The choices are stored before DialogResult is set, so they are already in place when
            // ShowDialog returns OK.
            ucBackupConfirm.OnConfirm = (items, save) =>
            {
                // The field keeps the list object passed in by the control rather than a copy.
                itemNames = items;
                NeedSaveBeforeRevert = save;
                DialogResult = DialogResult.OK;
                Close();
            };
            ucBackupConfirm.OnCancel = () =>
            {
                // On cancel, itemNames and NeedSaveBeforeRevert keep their earlier values.
                DialogResult = DialogResult.Cancel;
                Close();
            };
        }
    }
}
