/*
 * Shows products from the product store in a grid, with a backup count for each, and passes the
 * user's actions to callbacks that the host assigns. Load resolves the two managers, binds the
 * grid to bindingList and calls RefreshData. RefreshData loads rows on a worker thread, adds the
 * backup counts, and copies lstProducts into bindingList on the grid's thread. Buttons are
 * dispatched by control name, and SetSelectMode swaps the compare and describe pair for the
 * confirm and cancel pair. RevertDataAsync fetches one product and one backup by Id, can first
 * save a snapshot of the product, then copies the chosen fields back and saves the product.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

using Garretor.Dispenser;
using Garretor.Windows.Forms;
using Garretor.Product.Entities;
using Garretor.Product.Managers;


namespace Garretor.Product.UI.UserControls.Backup
{
    /// <summary>
    /// 配方列表(备份查看归属用)
    /// </summary>
    public partial class UcProductList : Garretor.Windows.Forms.UcDataTable
    {
        #region  公共对象
        //日志
        private ILogger _logger = null;
        #endregion

        #region 数据区
        //配方列表
        private List<Product_view> lstProducts = new List<Product_view>();
        /// <summary>
        /// The grid's data source; it is refilled from lstProducts in the same order, so a grid row
        /// index is also an index into lstProducts.
        /// </summary>
        private BindingList<Product_view> bindingList = new BindingList<Product_view>();
        #endregion

        /// <summary>
        /// 设置管理类
        /// </summary>
        /// <param name="_productManager"></param>
        /// <param name="_productBackupManager"></param>
        public void SetDbManager(IProductManager _productManager, IProductBackupManager _productBackupManager)
        {
            // Managers set here are used as they are; any that stay null are looked up by name in
            // GlobalManager on Load, refresh or revert.
            this._productManager = _productManager;
            this._productBackupManager = _productBackupManager;
        }
        //产品数据库
        private IProductManager _productManager = null;
        //产品备份数据库
        private IProductBackupManager _productBackupManager = null;

        /// <summary>
        /// 浏览备份事件
        /// </summary>
        public Action<Int64> OnViewProductBackup = null;
        /// <summary>
        /// 与当前配方进行比对
        /// </summary>
        public Action<Product_view> OnCompare = null;
        /// <summary>
        /// 与数据库进行比对
        /// </summary>
        public Action? OnDbCompare = null;
        /// <summary>
        /// 结构详细描述
        /// </summary>
        public Action? OnDescribe = null;
        /// <summary>
        /// 判断选择项是否已选择
        /// </summary>
        public event Func<Int64, bool>? IsSelectDuplicated;
        /// <summary>
        /// 选择确认
        /// </summary>
        public Action<Product_view>? OnSelectConfirm = null;
        /// <summary>
        /// 选择取消
        /// </summary>
        public Action? OnSelectCancel = null;
        /// <summary>
        /// 回退完成
        /// </summary>
        public Action? OnRevertFinished = null;

        /// <summary>
        /// Only the designer layout is built here; managers, logger and data are set up in the Load
        /// handler.
        /// </summary>
        public UcProductList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once when the control is first shown. The logger is created first so that the catch
        /// below can log failures from the later steps.
        /// </summary>
        private void UcProductList_Load(object sender, EventArgs e)
        {
            try
            {
                _logger = Logging.LoggerFactory.Instance.CreateLogger<UcProductList>();
                if (_productManager == null)
                {
                    // The string keys must match the names under which the managers are registered
                    // in GlobalManager; a miss leaves the manager null, and the loads below then
                    // return empty lists.
                    _productManager = GlobalManager.Instance.GetManager<IProductManager>("ProductManager");
                }
                if (_productBackupManager == null)
                {
                    _productBackupManager = GlobalManager.Instance.GetManager<IProductBackupManager>("ProductBackupManager");
                }
                // 
                dvData.AutoGenerateColumns = false;
                // 把排列好的列表集合设置成数据源
                dvData.DataSource = bindingList;
                // 
                dvData.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
                // Mono refuses to size hidden row headers, so only visible ones are sized.
                if (dvData.RowHeadersVisible)
                    dvData.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
                //
                RefreshData();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed load leaves an empty grid rather
                // than an exception for the host.
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }

        /// <summary>
        /// 更新显示
        /// </summary>
        public async void RefreshData()
        {
            // 加载配方数据集合
            await LoadData().ContinueWith(x =>
            {
                try
                {
                    // LoadDataListAsync catches its own errors and returns an empty list, so this
                    // Result normally holds rows or nothing.
                    lstProducts = x.Result.Select(y => new Product_view(y)).ToList();

                    // This continuation is not awaited, so RefreshData finishes before the counts
                    // are merged and the grid is filled.
                    LoadBackupCount().ContinueWith(z =>
                    {
                        // 加载备份数
                        for (int i = 0; i < lstProducts.Count; ++i)
                        {
                            // SN is 1-based display numbering in load order, e.g. three rows get
                            // 1, 2 and 3, and it is bound to the first column.
                            lstProducts[i].SN = i + 1;
                            // LoadBackupCount returns an empty list when the counts can't be read,
                            // and every row then keeps its default BackupCount.
                            if (z.IsCompleted && z.Result != null)
                            {
                                // Counts are matched to products by Id; a product with no entry in
                                // the count list keeps its default count instead of being given
                                // zero.
                                var found = z.Result.FirstOrDefault(zz => zz.Id == lstProducts[i].Id);
                                if (found != null) lstProducts[i].BackupCount = found.Count;
                            }
                        }

                        // If the control has no window handle yet, the merged list is kept in
                        // lstProducts but the grid is not updated.
                        if (this.IsHandleCreated)
                        {
                            // The bound list is changed on the grid's thread, because this
                            // continuation runs on a pool thread and the grid reacts to list
                            // changes.
                            ControlExtensions.Invoke(this.dvData, new Action(() =>
                            {
                                // 把排列好的列表集合设置成数据源
                                bindingList.Clear();
                                bindingList.InsertRange(0, lstProducts);
                            }));
                        }
                    });
                }
                catch (Exception ex)
                {
                    string msgLog = ex.Message + "\n" + ex.StackTrace;
                    Debug.WriteLine(msgLog);
                    _logger?.LogError(msgLog);
                }
            });
        }

        /// <summary>
        /// 从数据库获取最新配方数据
        /// </summary>
        public async Task<List<Product_row>> LoadData()
        {
            // The load runs on the thread pool. The cursor is set to wait first and set back to
            // the default only after the list has arrived.
            return await Task.Run<List<Product_row>>(async () =>
            {
                SetCursor(Cursors.WaitCursor);

                // No exception reaches this continuation, because LoadDataListAsync catches its
                // own, so the cursor is always reset.
                return await LoadDataListAsync().ContinueWith<List<Product_row>>(x =>
                {
                    SetCursor(Cursors.Default);

                    return x.Result;
                });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 加载指定的数据
        /// </summary>
        /// <returns></returns>
        private async Task<List<Product_row>> LoadDataListAsync()
        {
            // Starts empty, so a missing manager, a failed query or zero matches all yield an
            // empty list rather than null.
            List<Product_row> ret = new();

            try
            {
                // Matches every row with a nonzero Id; the query sorts by creation time, newest
                // first, with the paging arguments 0 and 50.
                Expression<Func<Product_row, bool>> predicate = x => x.Id != 0;

                if (_productManager == null)
                {
                    _productManager = GlobalManager.Instance.GetManager<IProductManager>("ProductManager");
                }
                if (_productManager != null)
                {
                    await _productManager.GetListAndCountAsync(predicate, x => x.OrderByDescending(y => y.CreationTime), 0, 50).ContinueWith(x/*Task<(List<Product_row>, long)>*/ =>
                    {
                        // Only a query that ran to completion is read; a faulted or cancelled one
                        // leaves ret empty and is not rethrown.
                        if (x != null && x.Status == TaskStatus.RanToCompletion)
                        {
                            var (entities, totalRecordCount) = x.Result;
                            // Rows are taken only when the reported total is above zero, so a zero
                            // total with rows returned still gives an empty list.
                            if (totalRecordCount > 0)
                            {
                                ret = entities;
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }

            return ret;
        }

        /// <summary>
        /// 加载备份数目
        /// </summary>
        /// <returns></returns>
        private async Task<List<ProductBackup_count>> LoadBackupCount()
        {
            // Starts empty; RefreshData treats an empty list as no counts at all.
            List<ProductBackup_count> ret = new();

            try
            {
                if (_productBackupManager == null)
                {
                    _productBackupManager = GlobalManager.Instance.GetManager<IProductBackupManager>("ProductBackupManager");
                }
                if (_productBackupManager != null)
                {
                    await _productBackupManager.GetCountByIdAsync().ContinueWith(x/*Task<List<ProductBackup_count>>*/ =>
                    {
                        // The result is used only when the task ran to completion and returned a
                        // list, so failures fall back to the empty list.
                        if (x != null && x.Status == TaskStatus.RanToCompletion && x.Result != null)
                        {
                            ret = x.Result;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }

            return ret;
        }


        /// <summary>
        /// 按钮事件响应函数
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            try
            {
                var ctr = sender as Control;
                // Cases compare against the designer's control Name values, so renaming a button
                // in the designer silently detaches it from its action.
                switch (ctr?.Name)
                {
                    case "btnRefresh":
                        RefreshData();
                        break;
                    case "btnDbCompare":
                        OnDbCompare?.Invoke();
                        break;
                    case "btnCompare":
                        #region 当前选择
                        int index = -1;
                        if (dvData.CurrentRow != null) index = dvData.CurrentRow.Index;
                        // The current row's index selects the matching item in lstProducts. With
                        // no current row the callback still runs, with null.
                        if (index != -1) OnCompare?.Invoke(lstProducts[index]); else OnCompare?.Invoke(null);
                        #endregion  
                        break;
                    case "btnDescribe":
                        OnDescribe?.Invoke();
                        break;
                    case "btnSelectConfirm":
                        // The grid has MultiSelect off and FullRowSelect on, so at most one row
                        // can be selected; the checks below reject the case where a current row
                        // exists but none is selected.
                        if (dvData.CurrentRow == null)
                        {
                            this.ShowMsg("请先选择一个配方!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }
                        var current = dvData.CurrentRow.Index;
                        if (dvData.SelectedCells.Count > 0 || current == -1)
                        {
                            // Exactly one selected row is required. With the grid's settings this
                            // else branch shows its message when no row is selected at all.
                            if (dvData.SelectedRows.Count == 1)
                            {
                                var item = lstProducts[current];
                                // Without a subscriber the item is confirmed directly. With
                                // several subscribers only the last one's return value decides, as
                                // with any multicast Func.
                                if (IsSelectDuplicated == null)
                                {
                                    OnSelectConfirm?.Invoke(item);
                                }
                                else
                                {
                                    // A true result means the host already holds this Id, and the
                                    // item is not passed on.
                                    if (IsSelectDuplicated.Invoke(item.Id))
                                    {
                                        this.ShowMsg("只能选择不同的配方进行比对!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    else
                                    {
                                        OnSelectConfirm?.Invoke(item);
                                    }
                                }
                            }
                            else
                            {
                                this.ShowMsg("只能选择一个配方!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            this.ShowMsg("请先选择一个配方!", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case "btnSelectCancel":
                        OnSelectCancel?.Invoke();
                        break;
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }

        /// <summary>
        /// Fires for clicks on cell content, including the link in the backup count column.
        /// </summary>
        private void dvData_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // 备份浏览链接
                if (e.ColumnIndex == 7 && e.RowIndex > -1)
                {
                    // Column 7 is colBackupCount and cell 1 is colId, by the designer's column
                    // order; reordering those columns changes what is clicked and passed.
                    var row = dvData.Rows[e.RowIndex];
                    // The cast unboxes the cell value, so it expects the bound Id to be a long; a
                    // header click has RowIndex -1 and is skipped above.
                    OnViewProductBackup?.Invoke((Int64)row.Cells[1].Value);
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }

        /// <summary>
        /// 从备份恢复数据
        /// </summary>
        public async Task RevertDataAsync(long productId, long backupId, List<string> backupItems, bool isNeedBackup = false)
        {
            try
            {
                if (_productManager == null)
                {
                    _productManager = GlobalManager.Instance.GetManager<IProductManager>("ProductManager");
                }
                if (_productBackupManager == null)
                {
                    _productBackupManager = GlobalManager.Instance.GetManager<IProductBackupManager>("ProductBackupManager");
                }

                // Each lookup returns null unless exactly one row has the Id, and it shows its own
                // message then, so the revert simply does nothing further.
                var productInfo = await GetProduct(productId);
                var backupInfo = await GetBackup(backupId);
                if (productInfo != null && backupInfo != null)
                {
                    if (isNeedBackup)
                    {
                        // 从备份恢复数据前先进行备份
                        ProductBackup_row bkInf = new()
                        {
                            ProductRowId = productInfo.Id,
                            ProductId = productInfo.ProductId,
                            ProductCreationTime = productInfo.CreationTime,
                            Name = productInfo.Name,
                            Data = productInfo.Data,
                            Remark = productInfo.Remark,
                            BackupTime = System.DateTime.Now,
                            BackupLog = "回退前备份",
                            LoadTime = productInfo.LoadTime,
                            UpdateTime = productInfo.UpdateTime,
                        };
                        // The backup is inserted before the product is changed, so the state
                        // before the revert can be recovered. Only an insert that ran to
                        // completion lets the revert go on; a faulted one cancels it.
                        await _productBackupManager.InsertAsync(bkInf).ContinueWith(async x =>
                        {
                            // Inside this continuation the insert's status is read rather than
                            // awaited, so a failed insert becomes the error branch below instead
                            // of an exception.
                            if (x.Status == TaskStatus.RanToCompletion)
                            {
                                _logger?.LogInformation($"回退前备份成功！备份ID:{bkInf.Id}");

                                // The async lambda makes ContinueWith return a nested task; the
                                // Unwrap below lets the outer await wait for this revert too.
                                await Revert(backupItems, productInfo, backupInfo); // 从备份恢复数据
                            }
                            else
                            {
                                _logger?.LogError($"回退前备份失败！回退取消！");
                                this.ShowMsg("回退前备份失败！" + System.Environment.NewLine + "回退取消！", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }).Unwrap();
                    }
                    else
                    {
                        await Revert(backupItems, productInfo, backupInfo); // 从备份恢复数据
                    }
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }

        /// <summary>
        /// 回退操作
        /// </summary>
        /// <param name="backupItems"></param>
        /// <param name="productInfo"></param>
        /// <param name="backupInfo"></param>
        /// <returns></returns>
        private async Task Revert(List<string> backupItems, Product_row productInfo, ProductBackup_row backupInfo)
        {
            // Marks whether any known key was found; an empty list or unknown keys leave it false
            // and nothing is written.
            bool hadChange = false;
            // 记录变更前内容
            string changeLog = $"配方（ID:{productInfo.Id} ProductID:{productInfo.ProductId} ProductName:{productInfo.Name} UpdateTime:{productInfo.UpdateTime}）" +
                                $"从备份（ID:{backupInfo.Id} ProductID:{backupInfo.ProductId} ProductName:{backupInfo.Name} CreationTime:{backupInfo.CreationTime}）回退。";
            // Keys are plain string matches against the list, case-sensitive, e.g. "ProductName"
            // restores Name, but "Name" is ignored.
            if (backupItems.Contains("ProductID"))
            {
                changeLog += ("ProductId由“" + productInfo.ProductId + "”回退为“" + backupInfo.ProductId + "”;");
                productInfo.ProductId = backupInfo.ProductId;
                hadChange = true;
            }
            if (backupItems.Contains("ProductName"))
            {
                changeLog += ("Name由“" + productInfo.Name + "”回退为“" + backupInfo.Name + "”;");
                productInfo.Name = backupInfo.Name;
                hadChange = true;
            }
            if (backupItems.Contains("Data"))
            {
                changeLog += $"Data由“{productInfo.Data}”回退为“{backupInfo.Data}”;";
                productInfo.Data = backupInfo.Data;
                hadChange = true;
            }
            if (backupItems.Contains("Remark"))
            {
                changeLog += ("Remark由“" + productInfo.Remark + "”回退为“" + backupInfo.Remark + "”;");
                productInfo.Remark = backupInfo.Remark;
                hadChange = true;
            }
            if (backupItems.Contains("CreationTime"))
            {
                changeLog += $"CreationTime由“{productInfo.CreationTime:yyyy-MM-dd HH:mm:ss.fff}”回退为“{backupInfo.ProductCreationTime:yyyy-MM-dd HH:mm:ss.fff}”;";
                // The product's creation time is taken from the backup's ProductCreationTime; the
                // backup's own CreationTime appears only in the log header.
                productInfo.CreationTime = backupInfo.ProductCreationTime;
                hadChange = true;
            }
            if (backupItems.Contains("UpdateTime"))
            {
                changeLog += $"UpdateTime由“{productInfo.UpdateTime:yyyy-MM-dd HH:mm:ss.fff}”回退为“{backupInfo.UpdateTime:yyyy-MM-dd HH:mm:ss.fff}”;";
                productInfo.UpdateTime = backupInfo.UpdateTime;
                hadChange = true;
            }
            if (backupItems.Contains("LoadTime"))
            {
                changeLog += $"LoadTime由“{productInfo.LoadTime:yyyy-MM-dd HH:mm:ss.fff}”回退为“{backupInfo.LoadTime:yyyy-MM-dd HH:mm:ss.fff}”;";
                productInfo.LoadTime = backupInfo.LoadTime;
                hadChange = true;
            }

            // Fields of productInfo may already hold backup values here, but nothing is saved once
            // the control has no handle or is disposed.
            if (IsHandleCreated == false || IsDisposed) return;

            if (hadChange)
            {
                // The in-memory row is saved, and the log text is written only after SetProduct
                // reports success.
                await SetProduct(productInfo).ContinueWith(x =>
                {
                    if (x.IsCompleted && x.Result)
                    {
                        _logger?.LogInformation(changeLog);

                        // The message and OnRevertFinished run on the control's thread; the host
                        // uses the callback to refresh its display.
                        ControlExtensions.Invoke(this, new Action(() =>
                        {
                            this.ShowMsg("回退成功!", "消息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // 重新刷新画面
                            OnRevertFinished?.Invoke();
                        }));
                    }
                    else
                    {
                        _logger?.LogError($"回退操作失败!IsCompleted:{x.IsCompleted} Result:{x.Result}");
                        this.ShowMsg($"回退操作失败!{System.Environment.NewLine}IsCompleted:{x.IsCompleted} Result:{x.Result}", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // 重新刷新画面
                        OnRevertFinished?.Invoke();
                    }
                });
            }
            else
            {
                ControlExtensions.Invoke(this, new Action(() =>
                {
                    _logger?.LogError($"回退操作失败!没有选择要变更的内容！");
                    this.ShowMsg("回退操作失败!" + System.Environment.NewLine + "没有选择要变更的内容！", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
            }
        }

        /// <summary>
        /// 修改指定Product
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SetProduct(Product_row productInfo)
        {
            // True only when the update ran to completion and affected at least one row. A missing
            // manager returns false with no message.
            bool ret = false;

            if (_productManager != null)
            {
                await _productManager.UpdateProductAsync(productInfo).ContinueWith(x/*Task<int>*/ =>
                {
                    // A faulted or cancelled update is reported with the product Id, and a zero
                    // row count with that count.
                    if (x.Status == TaskStatus.RanToCompletion)
                    {
                        if (x.Result > 0)
                        {
                            ret = true;
                        }
                        else
                        {
                            this.ShowMsg($"数据库更新失败!{System.Environment.NewLine}受影响数:{x.Result}", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        this.ShowMsg($"数据库更新失败!{System.Environment.NewLine}配方ID:{productInfo.Id}", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                });
            }
            return ret;
        }

        /// <summary>
        /// 获取指定Product
        /// </summary>
        /// <returns></returns>
        private async Task<Product_row?> GetProduct(long productId)
        {
            // Stays null unless the query finds exactly one row, e.g. a total of 0 or 2 shows a
            // message and returns null.
            Product_row ret = null;

            if (_productManager != null)
            {
                Expression<Func<Product_row, bool>> predicate = x => x.Id == productId;
                await _productManager.GetListAndCountAsync(predicate, x => x.OrderByDescending(y => y.CreationTime), 0, 50).ContinueWith(x/*Task<(List<Product_row>, long)>*/ =>
                {
                    // Reading Result on a faulted query throws here; the exception passes out
                    // through the awaits to RevertDataAsync's catch.
                    var (entities, totalRecordCount) = x.Result;
                    if (totalRecordCount == 1)
                    {
                        ret = entities[0];
                    }
                    else
                    {
                        if (totalRecordCount == 0)
                        {
                            this.ShowMsg($"数据库异常!配方ID:{productId}不存在！", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            this.ShowMsg($"数据库异常!重复的配方ID:{productId}有{totalRecordCount}条记录！", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                });
            }
            return ret;
        }

        /// <summary>
        /// 获取指定Backup
        /// </summary>
        /// <returns></returns>
        private async Task<ProductBackup_row?> GetBackup(long backupId)
        {
            // Same rule as GetProduct: only a unique match is returned, and any other count shows
            // a message and yields null.
            ProductBackup_row ret = null;

            if (_productBackupManager != null)
            {
                Expression<Func<ProductBackup_row, bool>> predicate = x => x.Id == backupId;
                await _productBackupManager.GetListAndCountAsync(predicate, x => x.OrderByDescending(y => y.CreationTime), 0, 50).ContinueWith(x =>
                {
                    var (entities, totalRecordCount) = x.Result;
                    if (totalRecordCount == 1)
                    {
                        ret = entities[0];
                    }
                    else
                    {
                        if (totalRecordCount == 0)
                        {
                            this.ShowMsg($"数据库异常!配方ID:{backupId}不存在！", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            this.ShowMsg($"数据库异常!重复的配方ID:{backupId}有{totalRecordCount}条记录！", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                });
            }
            return ret;
        }

        #region 功能区
        /// <summary>
        /// 更改当前选择模式
        /// </summary>
        public void SetSelectMode(bool isSelectMode)
        {
            // Only the compare, describe, confirm and cancel buttons are toggled; refresh and
            // database compare stay as they are in both modes.
            try
            {
                // Before a handle exists the buttons are set directly, so a select mode set
                // right after construction is applied when the control is shown.
                if (IsDisposed) return;

                // Skipped in the designer, so the designer's Visible settings stay as they are
                // there.
                if (DesignMode == false)
                {
                    ControlExtensions.Invoke(this, new Action(() =>
                    {
                        btnCompare.Visible = !isSelectMode;
                        btnDescribe.Visible = !isSelectMode;
                        btnSelectCancel.Visible = isSelectMode;
                        btnSelectConfirm.Visible = isSelectMode;
                    }));
                }
            }
            catch (Exception ex)
            {
                string msgLog = ex.Message + "\n" + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }
        #endregion

        /// <summary>
        /// 双击表项
        /// </summary>
        private void dvData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // PerformClick raises Click only when the button can be selected, so while
            // btnSelectConfirm is hidden outside select mode a double-click does nothing.
            btnSelectConfirm.PerformClick();
        }
    }
}
