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
        /// <summary>
        /// Stays null until Load runs, so errors before then only reach Debug output.
        /// </summary>
        private ILogger _logger = null;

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
                // Dispatch is by control Name, so both buttons share this handler; any other
                // sender falls through silently.
                string str_BtnName = (sender as Control).Name;
                switch (str_BtnName)
                {
                    case "btnConfirm":
                        List<string> list_DtColumn = new List<string>();
                        // Only direct children of grpBackupItems are scanned, in Controls order,
                        // so the list order follows the designer's Add order and
                        // chbSaveBeforeRevert is never included.
                        foreach (Control chb in grpBackupItems.Controls)
                        {
                            CheckBox cb = chb as CheckBox;
                            if (cb != null && cb.Checked)
                            {
                                // The checkbox Text, not its Name, goes into the list, so renaming
                                // a caption changes the restored field; chbSaveTime sends
                                // "UpdateTime" and chbProductHR sends "CreationTime".
                                list_DtColumn.Add(cb.Text);
                            }
                        }
                        // With nothing ticked the callback is not raised and an error box is shown
                        // instead.
                        if (list_DtColumn.Count > 0)
                        {
                            OnConfirm?.Invoke(list_DtColumn, chbSaveBeforeRevert.Checked);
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
                string str_EstringMsg = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(str_EstringMsg);
                _logger?.LogError(str_EstringMsg);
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
        string str_EstringMsg = ex.Message + "\n" + ex.StackTrace;
        System.Diagnostics.Debug.WriteLine(str_EstringMsg);
        _logger?.LogError(str_EstringMsg);
    }
}
    }
}
