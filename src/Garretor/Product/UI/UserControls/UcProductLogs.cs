/*
 * Shows the logs of one product in a paged, read-only grid, and deletes old logs on a timer. The
 * Load handler creates the pager with LoadDataListAsync as its loader, and that method calls
 * Refresh, which shows a wait cursor on a pool thread while RefreshData queries the log manager
 * for the current page and fills the bound list through Invoke. CurrentProductId and the pager's
 * page model are shared by these steps: switching products, passing no product or getting an empty
 * result all reset the page to 1. Each method that needs the log manager fetches it from the
 * global manager on first use. Language changes re-apply resources, and the Disposed handler
 * releases the language subscription and the cleanup timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Garretor.Dispenser.Entities.Pages;
using Garretor.Dispenser.Managers.SQLiteManagers;
using Garretor.Dispenser.UI.UserControls.Pages;
using Garretor.Internationalization;
using Garretor.Logging;
using Garretor.Product.Entities;
using Garretor.Product.Managers;
using Garretor.Product.UI.Properties;
using Garretor.Repositories;
using Garretor.Windows;
using Garretor.Windows.Forms;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Timer = System.Timers.Timer;

namespace Garretor.Product.UI.UserControls
{
    public class UcProductLogs : ThemeUserControl
    {
        private ILogger _logger = null;
        /// <summary>
        /// The grid's DataSource. It is only changed inside dvLog.Invoke, so list changes reach the
        /// grid on the UI thread even when the query finishes on a pool thread.
        /// </summary>
        private    BindingList<ProductLog_row> bindingLogList = new BindingList<ProductLog_row>();
        #region Managers

        /// <summary>
        /// Added to DateTime.Now with AddMonths, so the list only covers logs created within the
        /// last six months.
        /// </summary>
        private readonly int MaxQueryMonths = -6;
       
        private IProductLogManager _productLogManager = null;
        #endregion
        /// <summary>
        /// ucPage and _pageModel stay null until the Load handler runs, which is why RefreshData
        /// checks _pageModel before touching the page index.
        /// </summary>
        private   UcPage ucPage;
        private PageModel _pageModel;
        private ISingleExecutionTimer _deleteTimer;

        /// <summary>
        /// 留存天数
        /// 小于0 不删除
        /// </summary>
        
        public int KeepDays = -1;
        #region 详细误报 主从表相关属性
        /// <summary>
        /// The product whose logs are listed. RefreshData replaces it when a different id is
        /// passed, and an id of 0 or less shows an empty grid.
        /// </summary>
        public long CurrentProductId = 0;
        #endregion

        private DataGridView dvLog;
        private Label label1;
        private Panel pnlHeader;
        private Panel pnlMain;
        private Panel pnlFooter;
        private DataGridViewTextBoxColumn colLogID;
        private DataGridViewTextBoxColumn colLogDate;
        private DataGridViewTextBoxColumn colLogContent;
        private DataGridViewTextBoxColumn colLogUserId;
        private IContainer components = null;

        public UcProductLogs()
        {
            // Must run first, because the lines below configure dvLog, which it creates.
            InitializeComponent();
            if (!DesignMode)
            {
                try
                {
                    _logger = LoggerFactory.Instance.CreateLogger<UcProductLogs>();

                    // The designer columns bind by DataPropertyName to CreationTime, Log and User.
                    // Turning autogeneration off keeps other ProductLog_row properties from adding
                    // columns.
                    dvLog.AutoGenerateColumns = false;
                    dvLog.SetDoubleBuffered(true);
                    dvLog.TopLeftHeaderCell.Value =
                        ProductResources.StrTableOrderNum;
                    dvLog.DataSource = bindingLogList;
                    dvLog.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
                    // Each added row raises RowStateChanged, and the handler writes that row's
                    // number into its header.
                    dvLog.RowStateChanged += DataGridView_RowStateChanged;
                    dvLog.DataError += DataGridView_DataError;
                    // Built with an interval argument of 1000*3600 = 3,600,000. Each time it
                    // elapses, DeleteTimer_Elapsed prunes logs according to KeepDays.
                    _deleteTimer = new SingleExecutionTimer(1000*3600);
                    _deleteTimer.Elapsed += DeleteTimer_Elapsed;
                    _deleteTimer.Start();
                    // The global language manager holds this handler, so it is removed when the
                    // control is disposed, and the cleanup timer is released with it. Otherwise
                    // a disposed control would keep receiving language changes and cleanups.
                    Disposed += (ss, ee) =>
                    {
                        GlobalInternationalizationManager.Language.OnLanguageChanged -=
                            OnLanguageChanged;
                        _deleteTimer.Dispose();
                    };
                }
                catch (Exception e)
                {
                }
            }

        }

        /// <summary>
        /// Sets up the parts that need the control loaded. It fetches the log manager, docks the
        /// pager in the footer, applies the current language once, and then subscribes for later
        /// language changes.
        /// </summary>
        private void UcProductLogs_Load(object sender, EventArgs e)
        {
            try
            {
                if (!DesignMode)
                {
                    if (_productLogManager == null)
                    {
                        _productLogManager =
                            Dispenser.GlobalManager.Instance.GetManager<IProductLogManager>("ProductLogManager");
                    }
                    // The pager receives LoadDataListAsync as its loading delegate, so paging
                    // actions come back into this control's query.
                    ucPage = new UcPage(LoadDataListAsync)
                    {
                        Dock = DockStyle.Fill
                    };
                    _pageModel = ucPage.PageModel;
                    pnlFooter.Controls.Add(ucPage);
                    // Called directly because the event only reports later changes. Without this
                    // call, the header and texts would stay in the designer language until the
                    // first switch.
                    OnLanguageChanged(this,
                        GlobalInternationalizationManager.Language.GetCurrentLanguage());
                    GlobalInternationalizationManager.Language.OnLanguageChanged +=
                        OnLanguageChanged;
                }
            }
            catch (Exception exception)
            {
                string msgLog = exception.Message + "\n" + exception.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        public async Task LoadDataListAsync()
        {
            try
            {
                // 更新分页RowCount
                await Refresh(CurrentProductId);
                // Updates the pager buttons once the row count and page are known.
                await ucPage.SetButtonEnable();
            }
            catch (Exception exception)
            {
                string msgLog = exception.Message + "\n" + exception.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// Only inserts the row. The grid is not reloaded here, so the new entry appears only on a
        /// later Refresh.
        /// </summary>
        public async Task SaveLogAsync(ProductLog_row logInf)
        {
            try
            {
                if (_productLogManager == null)
                {
                    _productLogManager =
                        Dispenser.GlobalManager.Instance.GetManager<IProductLogManager>("ProductLogManager");
                }

                if (_productLogManager != null)
                {
                    await _productLogManager.InsertAsync(logInf);
                }
            }
            catch (Exception exception)
            {
                string msgLog = exception.Message + "\n" + exception.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }
        public async Task Refresh(long productId = 0)
        {
            // Runs on a pool thread. ContinueWith restores the default cursor whether RefreshData
            // completed or faulted.
            await Task.Run(async () =>
            {
                SetCursor(Cursors.WaitCursor);
                await RefreshData(productId).ContinueWith(x=>SetCursor(Cursors.Default));
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 根据产品id加载日志数据
        /// </summary>
        /// <param name="productId"></param>
        public async Task RefreshData(long productId = 0)
        {
            try
            {
                // A new product restarts at page 1, so the previous product's page index is not
                // reused. For example, if page 3 is open for product 5, switching to product 8
                // queries page 1.
                if (CurrentProductId != productId)
                {
                    CurrentProductId = productId;
                    if (IsHandleCreated && _pageModel != null)
                    {
                        _pageModel.PageIndex = 1;
                    }    
                }
                if (productId>0)
                {
                    Expression<Func<ProductLog_row, bool>> whereExpCondition =
                        x => x.CreationTime > DateTime.Now.AddMonths(MaxQueryMonths);
                    // Both conditions are combined, so the query only returns this product's logs
                    // from the last six months.
                    Expression<Func<ProductLog_row, bool>> whereExp =
                        whereExpCondition.And(x => x.ProductRowId == productId);
                    if (_productLogManager == null)
                    {
                        _productLogManager =
                            Dispenser.GlobalManager.Instance.GetManager<IProductLogManager>("ProductLogManager");
                    }
                    if (IsHandleCreated && _pageModel != null && _productLogManager!=null)
                    {
                        // The query sorts logs newest first and returns one page (PageIndex,
                        // PageSize) together with the total match count.
                        await _productLogManager.GetListAndCountAsync(whereExp, x => x.OrderByDescending(y => y.CreationTime),
                               _pageModel.PageIndex, _pageModel.PageSize).
                            ContinueWith(
                                async x =>
                                {
                                    (List<ProductLog_row> dat, long datCount) = x.Result;

                                    // The total is set before any rows, so the pager's count
                                    // matches the data that follows.
                                    _pageModel.DataTotalCount = datCount;

                                    if (datCount > 0)
                                    {
                                        await Task.Run(async () =>
                                        {
                                            if (dvLog.InvokeRequired) await Task.Delay(10);

                                            dvLog.Invoke(() =>
                                            {
                                                // Clearing and then inserting replaces the page
                                                // instead of appending to it. Row headers are
                                                // renumbered as each row is added.
                                                bindingLogList.Clear();
                                                bindingLogList.InsertRange(0, dat);
                                                // Widens the header column so larger cross-page
                                                // numbers such as 121 still fit.
                                                dvLog.AutoResizeRowHeadersWidth(
                                                    DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
                                            });
                                            await ucPage.SetButtonEnable();
                                        });
                                    }
                                    else
                                    {
                                        // An empty result resets the page and clears the grid, so
                                        // rows from the previous query do not linger.
                                        _pageModel.PageIndex = 1;

                                        dvLog.Invoke(() =>
                                        {
                                            bindingLogList.Clear();
                                        });

                                        await ucPage.SetButtonEnable();
                                    }
                                }).Unwrap();
                    }
                    
                }
                else
                {
                    // With no product, the grid is emptied and the pager is reset to page 1.
                    if (IsHandleCreated && _pageModel != null)
                    {
                        _pageModel.PageIndex = 1;

                        await ucPage.SetButtonEnable();

                        dvLog.Invoke(() =>
                        {
                            bindingLogList.Clear();
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                string msgLog = exception.Message + "\n" + exception.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }
        #region 表格处理
        /// <summary>
        /// Having any handler attached suppresses the grid's default error dialog. Only errors
        /// raised during a commit are written to debug output, and the rest are ignored.
        /// </summary>
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.Exception != null
                && e.Context == DataGridViewDataErrorContexts.Commit)
            {
                Debug.WriteLine("CustomerID value must be unique.");
            }
        }

        /// <summary>
        /// Uses PreviousCount from the page model. If the handler fires before Load creates
        /// _pageModel, the exception is logged and the header is left unset.
        /// </summary>
        private void DataGridView_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            try
            {
                // Row headers number rows across pages rather than within the page. If
                // PreviousCount is 20, the row at index 0 shows 21 and the next row shows 22.
                e.Row.HeaderCell.Value = string.Format("{0}",(e.Row.Index + 1 + _pageModel.PreviousCount));
            }
            catch (Exception exception)
            {
                string msgLog = (sender as DataGridView).Name + " " + exception.Message + "\n" + exception.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// Runs on a timer thread as async void, so every failure must be caught and logged here,
        /// because no caller can observe it.
        /// </summary>
        private async void DeleteTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (_productLogManager == null)
                {
                    _productLogManager =
                        Dispenser.GlobalManager.Instance.GetManager<IProductLogManager>("ProductLogManager");
                }

                // For example, KeepDays = 30 deletes every log created more than 30 days before
                // now, and 0 deletes everything created before now.
                if (KeepDays >= 0)
                {
                    Expression<Func<ProductLog_row, bool>> whereExpCondition =
                        x => x.CreationTime < DateTime.Now.AddDays(-KeepDays);
                    await _productLogManager.DeleteAsync(whereExpCondition);
                }
            }
            catch (Exception exception)
            {
                string msgLog = exception.Message + "\n" + exception.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        #endregion
        /// <summary>
        /// Returns early until the window handle exists, because Invoke needs it. Invoke runs the
        /// update on the UI thread whatever thread raised the event.
        /// </summary>
        private void OnLanguageChanged(object sender, string e)
        {
            try
            {
                if (!IsHandleCreated || IsDisposed)
                    return;
                this.Invoke(() =>
                {
                    this.SetLanguage(e);
                    // Switches the resource culture first, so the header text read on the next
                    // line comes in the new language.
                    ProductResources.Culture = new CultureInfo(e.ToDesignedCultureInfoName());
                    dvLog.TopLeftHeaderCell.Value =
                        ProductResources.StrTableOrderNum;
                });
            }
            catch (Exception exception)
            {
                string msgLog = exception.Message + Environment.NewLine + exception.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// Only disposes the designer components container. The timer and the language subscription
        /// are released by the Disposed handler registered in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码
        /// <summary>
        /// Docks three panels: a header with a label, the grid in the main panel, and a footer that
        /// Load fills with the pager. The date column is formatted as yyyy-MM-dd HH:mm:ss, and the
        /// content column fills the remaining width.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UcProductLogs));
            DataGridViewCellStyle rowsCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle logIdCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle logDateCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle logContentCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle logUserCellStyle = new DataGridViewCellStyle();
            this.dvLog = new DataGridView();
            this.colLogID = new DataGridViewTextBoxColumn();
            this.colLogDate = new DataGridViewTextBoxColumn();
            this.colLogContent = new DataGridViewTextBoxColumn();
            this.colLogUserId = new DataGridViewTextBoxColumn();
            this.label1 = new Label();
            this.pnlHeader = new Panel();
            this.pnlMain = new Panel();
            this.pnlFooter = new Panel();
            ((ISupportInitialize)(this.dvLog)).BeginInit();
            this.pnlHeader.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // dvLog
            // 
            this.dvLog.AllowUserToAddRows = false;
            this.dvLog.AllowUserToDeleteRows = false;
            this.dvLog.AllowUserToResizeColumns = false;
            this.dvLog.AllowUserToResizeRows = false;
            this.dvLog.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerCellStyle.BackColor = SystemColors.Control;
            headerCellStyle.Font = new Font("宋体", 12F);
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            this.dvLog.ColumnHeadersDefaultCellStyle = headerCellStyle;
            resources.ApplyResources(this.dvLog, "dvLog");
            this.dvLog.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dvLog.Columns.AddRange(new DataGridViewColumn[] {
                this.colLogID,
                this.colLogDate,
                this.colLogContent,
                this.colLogUserId});
            this.dvLog.Name = "dvLog";
            this.dvLog.ReadOnly = true;
            this.dvLog.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dvLog.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            rowsCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            this.dvLog.RowsDefaultCellStyle = rowsCellStyle;
            this.dvLog.RowTemplate.Height = 27;
            this.dvLog.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // colLogID
            // 
            this.colLogID.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            logIdCellStyle.Alignment = DataGridViewContentAlignment.TopCenter;
            this.colLogID.DefaultCellStyle = logIdCellStyle;
            resources.ApplyResources(this.colLogID, "colLogID");
            this.colLogID.Name = "colLogID";
            this.colLogID.ReadOnly = true;
            // 
            // colLogDate
            // 
            this.colLogDate.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colLogDate.DataPropertyName = "CreationTime";
            logDateCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            logDateCellStyle.Format = "yyyy-MM-dd HH:mm:ss";
            this.colLogDate.DefaultCellStyle = logDateCellStyle;
            resources.ApplyResources(this.colLogDate, "colLogDate");
            this.colLogDate.Name = "colLogDate";
            this.colLogDate.ReadOnly = true;
            // 
            // colLogContent
            // 
            this.colLogContent.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.colLogContent.DataPropertyName = "Log";
            logContentCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.colLogContent.DefaultCellStyle = logContentCellStyle;
            resources.ApplyResources(this.colLogContent, "colLogContent");
            this.colLogContent.Name = "colLogContent";
            this.colLogContent.ReadOnly = true;
            // 
            // colLogUserId
            // 
            this.colLogUserId.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.colLogUserId.DataPropertyName = "User";
            logUserCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.colLogUserId.DefaultCellStyle = logUserCellStyle;
            resources.ApplyResources(this.colLogUserId, "colLogUserId");
            this.colLogUserId.Name = "colLogUserId";
            this.colLogUserId.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pnlHeader
            // 
            this.pnlHeader.Controls.Add(this.label1);
            resources.ApplyResources(this.pnlHeader, "pnlHeader");
            this.pnlHeader.Name = "pnlHeader";
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.dvLog);
            resources.ApplyResources(this.pnlMain, "pnlMain");
            this.pnlMain.Name = "pnlMain";
            // 
            // pnlFooter
            // 
            resources.ApplyResources(this.pnlFooter, "pnlFooter");
            this.pnlFooter.Name = "pnlFooter";
            // 
            // UcProductLogs
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlHeader);
            this.Controls.Add(this.pnlFooter);
            this.Name = "UcProductLogs";
            this.Load += new EventHandler(this.UcProductLogs_Load);
            ((ISupportInitialize)(this.dvLog)).EndInit();
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}

namespace Garretor.Product.UI.UserControls.Backup
{
    /// <summary>
    /// A TreeView that discards one window message.
    /// </summary>
    internal class MyTreeView : TreeView
    {
        protected override void WndProc(ref Message m)
        {
            // A message with this code never reaches the base TreeView, so it has no effect. Every
            // other message is handled normally.
            if (m.Msg != 0x0203)
            {
                base.WndProc(ref m);
            }
        }
    }

}
