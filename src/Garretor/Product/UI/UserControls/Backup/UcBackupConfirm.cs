/*
 * Lets the user pick which items to revert and passes that choice to the host through two
 * delegates the host assigns. Both buttons share one click handler, which branches on the clicked
 * control's Name. The logger is set only when the control loads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garretor.Windows.Forms;
using Garretor.Logging;
using Microsoft.Extensions.Logging;

namespace Garretor.Product.UI.UserControls.Backup
{
    public partial class UcBackupConfirm : Garretor.Windows.ThemeUserControl
    {
        private ILogger _logger = null;

        /// <summary>
        /// Receives the Text of each checked box in the group box, not its field name (chbSaveTime
        /// reports "UpdateTime"), plus whether the auto-backup box is checked.
        /// </summary>
        public Action<List<string>, bool> OnConfirm = null;
        public Action OnCancel = null;

        public UcBackupConfirm()
        {
            InitializeComponent();
        }
        
        private void Button_Click(object sender, EventArgs e)
        {
            try
            {
                string btnName = (sender as Control).Name;
                switch (btnName)
                {
                    case "btnConfirm":
                        List<string> itemNames = new List<string>();
                        // Order follows the group's Controls collection, so with every box checked
                        // the list starts "Remark", "LoadTime", "UpdateTime". chbSaveBeforeRevert
                        // sits outside the group and is never listed.
                        foreach (Control chb in grpBackupItems.Controls)
                        {
                            CheckBox cb = chb as CheckBox;
                            if (cb != null && cb.Checked)
                            {
                                itemNames.Add(cb.Text);
                            }
                        }
                        // With nothing checked, OnConfirm is not called.
                        if (itemNames.Count > 0)
                        {
                            OnConfirm?.Invoke(itemNames, chbSaveBeforeRevert.Checked);
                        }
                        else
                        {
                            this.ShowMsg("请选择最少一个回退项!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    
                    case "btnCancel":
                        OnCancel?.Invoke();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here; before Load runs, _logger is null, so they reach only
                // debug output.
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }
        
        private void UcBackupConfirm_Load(object sender, EventArgs e)
{
    try
    {
        _logger = LoggerFactory.Instance.CreateLogger<UcBackupConfirm>();
    }
    catch (Exception ex)
    {
        string msgLog = ex.Message + "\n" + ex.StackTrace;
        System.Diagnostics.Debug.WriteLine(msgLog);
        _logger?.LogError(msgLog);
    }
}
    }
}
