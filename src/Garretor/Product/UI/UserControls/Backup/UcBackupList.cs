/*
 * Lists the backups of one product in a grid, fills in each row's serial number, user name and log
 * text, and turns the title-bar buttons into callbacks for the host. A refresh starts from the
 * Refresh button, from each visibility change, and after a revert. RefreshData runs LoadData, then
 * LoadUsers, then GetLogs, and copies the finished rows into the grid's binding list on the grid's
 * thread. Managers can be handed in through SetDbManager; any that are still null are looked up
 * from global instances on first use and then kept. Select mode swaps the revert button for
 * confirm and cancel buttons, and confirm passes the chosen row through the optional
 * IsSelectDuplicated check before raising OnSelectConfirm.
 */
using Garretor.Dispenser;
using Garretor.Logging;
using Garretor.User;
using Garretor.Windows.Forms;
using Garretor.Product.Entities;
using Garretor.Product.Managers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Garretor.Product.UI.Forms;

namespace Garretor.Product.UI.UserControls.Backup
{
    public partial class UcBackupList : UcDataTable
    {
        /// <summary>
        /// 日志
        /// </summary>
        ILogger _logger = null;

        /// <summary>
        /// 显示备份列表的对象
        /// </summary>
        List<ProductBackup_view> lstProductBackups = new List<ProductBackup_view>();
        /// <summary>
        /// bindingList is bound to the grid once, in Load, and each refresh clears and refills it
        /// from lstProductBackups. The confirm path indexes lstProductBackups by grid row index, so
        /// both lists must keep the same order.
        /// </summary>
        BindingList<ProductBackup_view> bindingList = new BindingList<ProductBackup_view>();

        /// <summary>
        /// 备份所有者（配方ID）
        /// </summary>
        long ProductId;

        /// <summary>
        /// 仓储/管理
        /// </summary>
        IUserManager _userManager = null;
        /// <summary>
        /// These managers are read by the loading methods on a background path; a null one is
        /// filled from a global lookup the first time it is needed.
        /// </summary>
        IProductLogManager _productLogManager = null;
        IProductBackupManager _productBackupManager = null;


        /// <summary>
        /// 回退（配方ID，配方历史ID[可以方便查询所有备份]，备份名组）
        /// </summary>
        public Action<long, long, List<string>,bool> OnRevert = null;

        /// <summary>
        /// 返回
        /// </summary>
        public Action? OnReturn = null;

        /// <summary>
        /// 选择配方历史确认
        /// </summary>
        public Action<ProductBackup_view>? OnSelectConfirm = null;   // 所选记录
        /// <summary>
        /// Raised by the cancel button with no checks; the grid and the selection are left
        /// unchanged.
        /// </summary>
        public Action? OnSelectCancel = null;

        /// <summary>
        /// 设置选择备份时的校验功能
        ///     1、不能选择重复ID的配方备份
        /// </summary>

        public event Func<long, bool>? IsSelectDuplicated = null;

        /// <summary>
        /// Only builds the designer layout; the logger and the grid binding are not set up until
        /// the Load event.
        /// </summary>
        public UcBackupList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取数据仓库或数据管理器
        /// </summary>
        public void SetDbManager(IUserManager? _userManager = null,
                                 IProductLogManager? _productLogManager = null,
                                 IProductBackupManager? _productBackupManager = null)
        {
            // All three are overwritten on each call, so passing null for one manager clears it
            // and the next load looks it up globally again.
            this._userManager = _userManager;
            this._productLogManager = _productLogManager;
            this._productBackupManager = _productBackupManager;
        }

        /// <summary>
        /// 设置配方ID
        /// </summary>
        /// <param name="productId"></param>
        public void SetProductId(long productId)
        {
            // A value above 0 limits the next load to backups whose ProductRowId matches; 0 or
            // below lists backups of every product. Nothing reloads here; the change shows on the
            // next refresh.
            ProductId = productId;
        }

        /// <summary>
        /// true hides the revert button and shows confirm and cancel; false does the opposite. The
        /// grid data is not reloaded.
        /// </summary>
        public void SetSelectMode(bool isSelectMode)
        {
            try
            {
                // Before the handle exists the buttons are set directly, so a mode set right
                // after construction is shown when the control is.
                if (this.IsDisposed) return;
                if (this.DesignMode == true) return;

                ControlExtensions.Invoke(this, new Action(() =>
                {
                    btnRevert.Visible = !isSelectMode;
                    btnSelectCancel.Visible = isSelectMode;
                    btnSelectConfirm.Visible = isSelectMode;
                }));
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here and in the other handlers; before Load has
                // run, _logger is still null, so they reach only the debug output.
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }

        #region 控件事件
        /// <summary>
        /// 初始化控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcBackup_Load(object? sender, EventArgs e)
        {
            try
            {
                // The logger is first created here, which is why every catch block uses a
                // null-conditional call.
                _logger = LoggerFactory.Instance.CreateLogger<UcBackupList>();

                // With auto-generation off, only the designer columns are shown, each filled
                // through its DataPropertyName; otherwise the grid would add a column for every
                // public property of ProductBackup_view.
                dvData.AutoGenerateColumns = false;
                dvData.DataSource = bindingList;
                dvData.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
                dvData.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }

        private void Button_Click(object? sender, EventArgs e)
        {
            try
            {
                // Each case is picked by the control's Name, so a renamed button matches no case
                // and its click does nothing. A sender that is not a Control throws here, and the
                // catch logs it.
                string? btnName = (sender as Control).Name;
                switch (btnName)
                {
                    case "btnSelectConfirm":
                        // Confirm needs both a selected row and a current row; if either is
                        // missing, a message is shown and no callback is raised.
                        if (dvData.SelectedRows == null || dvData.CurrentRow == null || dvData.SelectedRows?.Count == 0 || dvData.CurrentRow?.Index == -1)
                            this.ShowMsg("请先选择一个备份!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        else if (dvData.SelectedRows?.Count > 1)
                            this.ShowMsg("一次只能选择一个备份进行比较!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        else
                        {
                            // The row is taken from CurrentRow, not from SelectedRows, and is
                            // looked up in lstProductBackups by that row index.
                            var row = lstProductBackups[dvData.CurrentRow.Index];

                            // With no subscriber, every valid selection is confirmed. With
                            // subscribers, a true result blocks the confirm; with several
                            // subscribers, the last one's return value decides, as for any
                            // multicast Func.
                            if (IsSelectDuplicated == null) this.OnSelectConfirm?.Invoke(row);
                            else
                            {
                                if (IsSelectDuplicated(row.Id))
                                {
                                    this.ShowMsg("只能选择不同的配方备份进行比对!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                else
                                {
                                    this.OnSelectConfirm?.Invoke(row);
                                }
                            }
                        }
                        break;
                    case "btnSelectCancel":
                        OnSelectCancel?.Invoke();
                        break;
                    case "btnRefresh":     // 刷新
                        RefreshData();
                        break;
                    case "btnReturn":       // 返回
                        OnReturn?.Invoke();
                        break;
                    case "btnRevert":      // 回退
                        // Revert reads the backup Id and time from the hidden colId cell and the
                        // colBackupTime cell. The casts expect a long and a DateTime, and a null
                        // cell value throws into the catch below.
                        if (dvData.SelectedRows.Count == 0)
                            this.ShowMsg("请先选择一个备份!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        else if (dvData.SelectedRows.Count > 1)
                            this.ShowMsg("只能选择一个备份回退!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        else
                        {
                            var backupId = (long)dvData.SelectedRows[0].Cells["colId"].Value;
                            var dt = (DateTime)dvData.SelectedRows[0].Cells["colBackupTime"].Value;
                            // Two confirmations are needed: this OK/Cancel box and then the
                            // FormBackupConfirm dialog. OnRevert runs only when both return OK.
                            if (this.ShowMsg($"确定要回退到 {dt:yyyy-MM-dd HH:mm:ss} 的版本吗？", "回退确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                            {
                                using FormBackupConfirm frmBackupConfirm = new FormBackupConfirm();
                                var result = frmBackupConfirm.ShowDialog();
                                if (result == DialogResult.OK)
                                {
                                    //记录日志
                                    _logger?.LogInformation($"配方（ID:{ProductId})回退到备份(ID:{backupId})!");

                                    // The item names and the save-before-revert flag come from the
                                    // dialog. The grid is reloaded after the handler returns, so
                                    // the list reflects whatever the handler changed.
                                    OnRevert?.Invoke(ProductId, backupId, frmBackupConfirm.itemNames, frmBackupConfirm.NeedSaveBeforeRevert);
                                    RefreshData();
                                }
                            };
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }

        /// <summary>
        /// PerformClick raises Click only when the button can be selected, so outside select mode,
        /// while the confirm button is hidden, a double-click does nothing.
        /// </summary>
        private void dvData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            btnSelectConfirm.PerformClick();
        }

        /// <summary>
        /// This fires both when the control is shown and when it is hidden, so hiding it also
        /// starts a reload.
        /// </summary>
        private void UcBackup_VisibleChanged(object? sender, EventArgs e)
        {
            try
            {
                RefreshData();
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }
        #endregion


        #region 内部方法

        /// <summary>
        /// async void, so callers cannot await the reload or see its errors. Exceptions inside the
        /// continuation are caught and logged below.
        /// </summary>
        private async void RefreshData()
        {
            await LoadData().ContinueWith(async x =>
            {
                try
                {
                    // LoadData yields an empty list, not null, when nothing is found, so an empty
                    // result still reaches the grid update and clears the old rows.
                    if (x.IsCompleted && x.Result != null)
                    {
                        // A fresh list replaces the old one on each refresh; the binding list is
                        // not touched until the final Invoke.
                        lstProductBackups = x.Result.Select(y => new ProductBackup_view(y)).ToList();

                        await LoadUsers().ContinueWith(async y =>
                        {
                            bool getUserSucceed = false;
                            if (y.IsCompleted && y != null)
                            {
                                getUserSucceed = true;
                            }

                            List<long> logIds = new List<long>();
                            for (int i = 0; i < lstProductBackups.Count; i++)
                            {
                                // SN is the 1-based position in the newest-first order; for
                                // example, three backups get SN 1, 2 and 3, with the newest as 1.
                                lstProductBackups[i].SN = i + 1;

                                if (getUserSucceed)
                                {
                                    var users = y.Result;
                                    // A user is matched when Dicname equals the row's
                                    // BackupUserId, and that same Dicname is shown as the name;
                                    // rows with no match keep their BackupUserName.
                                    var user = users.FirstOrDefault(z => z.Dicname == lstProductBackups[i].BackupUserId);
                                    if (user != null)
                                    {
                                        lstProductBackups[i].BackupUserName = user.Dicname;
                                    }
                                }

                                // A ProductLogRowId of 0 means no linked log; such rows are left
                                // out of the log query and keep their Log value.
                                if (lstProductBackups[i].ProductLogRowId != 0)
                                {
                                    logIds.Add(lstProductBackups[i].ProductLogRowId);
                                }
                            }

                            // The log query is skipped entirely when no row has a linked log.
                            if (logIds.Count > 0)
                            {
                                await GetLogs(logIds).ContinueWith(logs =>
                                {
                                    if (logs.IsCompleted && logs.Result != null)
                                    {
                                        for (int i = 0; i < lstProductBackups.Count; i++)
                                        {
                                            if (lstProductBackups[i].ProductLogRowId != 0)
                                            {
                                                var log = logs.Result.FirstOrDefault(z => z.Id == lstProductBackups[i].ProductLogRowId);
                                                if (log != null)
                                                {
                                                    lstProductBackups[i].Log = log.Log;
                                                }
                                            }
                                        }
                                    }
                                });
                            }

                            // Without a window handle, the grid is not updated, and the rows stay
                            // only in lstProductBackups until the next refresh.
                            if (this.IsHandleCreated)
                            {
                                ControlExtensions.Invoke(this.dvData, new Action(() =>
                                {
                                    bindingList.Clear();
                                    bindingList.InsertRange(0, lstProductBackups);
                                }));
                            }
                        }).Unwrap();
                    }
                }
                catch (Exception ex)
                {
                    string msgLog = ex.Message + "\n" + ex.StackTrace;
                    System.Diagnostics.Debug.WriteLine(msgLog);
                    _logger?.LogError(msgLog);
                }
            });
        }

        /// <summary>
        /// 异步加载数据
        /// </summary>
        /// <returns></returns>
        public async Task<List<ProductBackup_row>> LoadData() => await Task.Run<List<ProductBackup_row>>(async () =>
        {
            // The wait cursor is set before the query and reset in the continuation;
            // LoadDataListAsync catches its own errors, so the reset still runs after a failed
            // query.
            this.SetCursor(Cursors.WaitCursor);
            return await LoadDataListAsync().ContinueWith<List<ProductBackup_row>>(x =>
            {
                this.SetCursor(Cursors.Default);
                return x.Result;
            });
        }).ConfigureAwait(false);

        private async Task<List<ProductBackup_row>> LoadDataListAsync()
        {
            List<ProductBackup_row> ret = new List<ProductBackup_row>();
            try
            {
                // By default, the filter matches every backup with a nonzero Id; the product
                // filter below replaces it rather than adding to it.
                System.Linq.Expressions.Expression<Func<ProductBackup_row, bool>> predicate = (x) => x.Id != 0;
                if (ProductId > 0)
                    predicate = (x) => x.ProductRowId == ProductId;

                if (_productBackupManager == null)
                    _productBackupManager = GlobalManager.Instance.GetManager<IProductBackupManager>("ProductBackupManager");
                if (_productBackupManager != null)
                {
                    // Rows are ordered newest first by CreationTime, with paging arguments 0 and
                    // 50 passed to the manager.
                    await _productBackupManager.GetListAndCountAsync(predicate, x => x.OrderByDescending(y => y.CreationTime), 0, 50)
                    .ContinueWith((x) =>
                    {
                        var (entities, totalRecordCount) = x.Result;
                        // A total count of 0 leaves ret as the empty list, which callers treat as
                        // "no backups".
                        if (totalRecordCount > 0)
                        {
                            ret = entities;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }

            return ret;
        }

        private async Task<List<Garretor.User.Entities.User.UserInfo>> LoadUsers()
        {
            List<Garretor.User.Entities.User.UserInfo> ret = new List<Garretor.User.Entities.User.UserInfo>();
            try
            {
                if (_userManager == null)
                {
                    _userManager = Garretor.User.GlobalUserManager.Instance;
                }
                if (_userManager != null)
                {
                    // An exception here returns an empty list. RefreshData still counts this as
                    // success, so no user names are filled in.
                    return await _userManager.GetVisibleUserList();
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }

            return ret;
        }

        private async Task<List<ProductLog_row>> GetLogs(List<long> ids)
        {
            List<ProductLog_row> ret = new List<ProductLog_row>();
            try
            {
                // The id list is captured by the predicate, so the query matches any ProductLog
                // row whose Id is in it.
                System.Linq.Expressions.Expression<Func<ProductLog_row, bool>> predicate = (x) => ids.Contains(x.Id);

                if (_productLogManager == null)
                    _productLogManager = GlobalManager.Instance.GetManager<IProductLogManager>("ProductLogManager");
                if (_productLogManager != null)
                {
                    // Uses the same newest-first order and the same paging arguments, 0 and 50, as
                    // the backup query.
                    await _productLogManager.GetListAndCountAsync(predicate, x => x.OrderByDescending(y => y.CreationTime), 0, 50)
                        .ContinueWith((x) =>
                        {
                            var (entities, totalRecordCount) = x.Result;
                            if (totalRecordCount > 0)
                            {
                                ret = entities;
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                System.Diagnostics.Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }

            return ret;
        }

        #endregion
    }
}
