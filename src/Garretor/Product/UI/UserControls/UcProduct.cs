/*
 * Lists recipe (product) records from the product manager in a grid and shows the selected
 * record's fields and its log panel. Users can search, create, edit, soft-delete, reorder by drag
 * and load (make current) records, with buttons gated by role and read-only mode. Public async
 * methods give the dispensing program the same operations by code, and Before/After events let it
 * veto or follow the UI actions. The productInfos list mirrors the grid row for row through
 * bindingProductList, and _curProductInfo holds the loaded recipe. RefreshProduct re-queries and
 * rebinds, and both it and an auto-save timer write back any in-memory changes to the current
 * recipe. btnSave.Tag carries the edit mode (0 browse, 1 create, 2 update), which each button
 * click sets and EditMode reads.
 */
using Garretor.Dispenser;
using Garretor.Internationalization;
using Garretor.Logging;
using Garretor.Product;
using Garretor.Product.Entities;
using Garretor.Product.Managers;
using Garretor.Product.UI.Properties;
using Garretor.User;
using Garretor.User.Entities.User;
using Garretor.User.Enums;
using Garretor.Windows;
using Garretor.Windows.Forms;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Timers;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Garretor.Product.UI.UserControls
{
    public partial class UcProduct : ThemeUserControl
    {
        /// <summary>
        /// Win32 import used by SetHintText. The string goes to the target window as a Unicode
        /// pointer in lParam, so the marshalling attribute must stay LPWStr.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        /// <summary>
        /// Only the runtime branch of the constructor creates this, so it stays null in design
        /// mode. That is why several members guard it with ?. before use.
        /// </summary>
        private ILogger _logger = null;

        #region UI 控制
        //UI 控制
        [DllImport("user32")]
        private static extern bool HideCaret(IntPtr hWnd);

        /// <summary>
        /// Public Win32 import that shows or hides a scroll bar of the window with the given
        /// handle; bar selects which one and show is the flag.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowScrollBar(IntPtr hWnd, int bar, int show);
        #endregion

        #region 业务变量
        /// <summary>
        /// Global user manager. Its CurrentUserInfo supplies UserName and the role that
        /// SetLoadButtonStatus checks. The constructor subscribes to its login and logout events,
        /// and the Disposed handler removes them.
        /// </summary>
        private IUserManager _userManager;

        /// <summary>
        /// Resolved by name from GlobalManager with exceptions swallowed, so it can be null after
        /// construction. The query methods resolve it again lazily whenever they find it null.
        /// </summary>
        Garretor.Product.Managers.IProductManager? _productManager;

        /// <summary>
        /// Backup manager handed to BackupBLL.SaveBackupAsync whenever the config's AutoBackup flag
        /// is on. Failures to resolve it are swallowed like those of the product manager.
        /// </summary>
        Garretor.Product.Managers.IProductBackupManager? _productBackupManager;

        /// <summary>
        /// Auto-save timer whose Elapsed handler compares the current recipe in memory with its
        /// stored row. SaveInterval replaces it, and the Disposed handler stops and disposes it.
        /// </summary>
        private ISingleExecutionTimer? _saveTimer;

        /// <summary>
        /// Empty string when nobody is logged in. It is stamped as create, update, load and delete
        /// user and as the user of every log entry written here.
        /// </summary>
        private string UserName => _userManager.CurrentUserInfo?.Username ?? "";

        // 配方列表
        IList<Garretor.Product.Entities.Product_view> productInfos = new List<Garretor.Product.Entities.Product_view>();

        /// <summary>
        /// Unique database Id of the current (loaded) recipe, or 0 when none is known yet. The next
        /// two properties likewise fall back to an empty string.
        /// </summary>
        public long CurrentProductUniqueId
        {
            get => _curProductInfo != null ? _curProductInfo.Id : 0;
        }

        public string CurrentProductId
        {
            get => _curProductInfo != null ? _curProductInfo.ProductId : string.Empty;
        }

        public string CurrentProductName
        {
            get => _curProductInfo != null ? _curProductInfo.Name : string.Empty;
        }

        /// <summary>
        /// Returns the same object that OnAfterLoad receives. RefreshProduct replaces it with a new
        /// ProductInfo each time it finds a loaded row, so a reference taken earlier keeps the
        /// older object.
        /// </summary>
        public ProductInfo? CurrentProductInfo => _curProductInfo;

        /// <summary>
        /// DataSource of dvMain. ShowProductInfos clears and refills it from productInfos in order,
        /// so grid row i is always productInfos[i] after a refresh; every row-index lookup in this
        /// class relies on that.
        /// </summary>
        private BindingList<Garretor.Product.Entities.Product_view> bindingProductList = new BindingList<Garretor.Product.Entities.Product_view>();
        #endregion

        #region 状态显示
        //显示状态
        readonly int FirstShowCellIndex = 1;

        /// <summary>
        /// Values of the State column: 1 marks the recipe loaded on the machine, 0 one not loaded
        /// and 9 a soft-deleted record. Every query here filters out 9, so deleted rows never reach
        /// the list.
        /// </summary>
        readonly int StateValue_Loaded = 1;

        readonly int StateValue_UnLoaded = 0;

        readonly int StateValue_Deleted = 9;

        //操作对象
        private object objLock = new object();

        /// <summary>
        /// Backing flag set only by the UI load path and consumed once by RefreshProduct or
        /// LoadProducts to raise OnAfterLoad.
        /// </summary>
        private bool _need2TriggerAfterLoad = false;

        /// <summary>
        /// 切换配方后自动刷新一次界面。需触发点胶程序的加载OnAfterLoad事件
        /// </summary>
        private bool need2TriggerAfterLoad
        {
            get
            {
                // Both accessors lock objLock because LoadProduct sets the flag on a Task.Run
                // thread while RefreshProduct's continuation reads and clears it on another pool
                // thread.
                lock (objLock)
                {
                    return _need2TriggerAfterLoad;
                }
            }
            set
            {
                lock (objLock)
                {
                    _need2TriggerAfterLoad = value;
                }
            }
        }

        /// <summary>
        /// Becomes true once the first authorization after display has run, so later visibility
        /// changes skip UcProduct_VisibleChanged's work.
        /// </summary>
        private bool hasLoadReset = false;

        /// <summary>
        /// 只读模式
        /// </summary>
        private bool _isReadOnly = false;

        /// <summary>
        /// Public view of _isReadOnly. When it is true, SetLoadButtonStatus disables create,
        /// update, delete and load whatever the user's role.
        /// </summary>
        public bool IsReadOnlyMode => _isReadOnly;

        /// <summary>
        /// Read from the product manager's config on each access, so every save or backup decision
        /// uses the value present at that moment.
        /// </summary>
        private bool IsAutoBackup => _productManager.ProductConfig.AutoBackup;

        /// <summary>
        /// 当前配方
        /// </summary>
        private ProductInfo? _curProductInfo = null;

        /// <summary>
        /// Row index a dragged row was dropped on. DataGridView_DragDrop reselects this row after
        /// re-sorting and rebinding.
        /// </summary>
        private int selectionIdx = 0;

        /// <summary>
        /// Id most recently passed to SetLog, or -1 after a cancel or a deletion. SetLog treats a
        /// previous value of 0, set by btnCreate, as create mode when it next sees a real Id.
        /// </summary>
        private long curProId = -1;
        #endregion

        /// <summary>
        /// Builds the designer controls, then, outside design mode, wires services, fills the list
        /// synchronously and starts auto-save. All failures end in the outer catch and are logged.
        /// </summary>
        public UcProduct()
        {
            // Must run first: the runtime code below adds the log control into pnlLogs, which the
            // designer creates here.
            InitializeComponent();
            try
            {
                // Services, timer and data are skipped in the designer so the control can be
                // placed on a form without a running back end.
                if (!this.DesignMode)
                {
                    _logger = LoggerFactory.Instance.CreateLogger<UcProduct>();
                    _userManager = GlobalUserManager.Instance;
                    try
                    {
                        // Without a user manager only an error is logged; no login or logout
                        // events are subscribed, and later code that reads
                        // _userManager.CurrentUserInfo relies on the catch blocks around it.
                        if (_userManager == null)
                        {
                            var tmpStr = "用户管理未在产品管理前初始化，授权异常！";
                            Debug.WriteLine(tmpStr);
                            _logger.LogError(tmpStr);
                        }
                        else
                        {
                            _userManager.OnUserLoginChanged += UserManager_OnUserLoginChanged;
                            _userManager.OnUserLogoutChanged += UserManager_OnUserLogoutChanged;
                        }
                    }
                    catch
                    {
                    }

                    // Gives the first role-based authorization another chance when the control
                    // becomes visible, because SetLoadButtonStatus needs a created handle and a
                    // logged-in user.
                    this.VisibleChanged += UcProduct_VisibleChanged;

                    try
                    {
                        // Each manager is resolved in its own try so one missing manager does not
                        // stop the other from resolving.
                        _productManager = GlobalManager.Instance.GetManager<Garretor.Product.Managers.IProductManager>("ProductManager");
                    }
                    catch { }

                    try
                    {
                        _productBackupManager = GlobalManager.Instance.GetManager<Garretor.Product.Managers.IProductBackupManager>("ProductBackupManager");
                    }
                    catch { }

                    // The log panel control is declared in the designer part but created here. It
                    // gets its resources from the same resource set and is docked to fill pnlLogs.
                    if (ucProductLogs == null)
                    {
                        this.ucProductLogs = new UcProductLogs()
                        {
                            Dock = DockStyle.Fill,
                        };
                        ComponentResourceManager resources = new ComponentResourceManager(typeof(UcProduct));
                        resources.ApplyResources(this.ucProductLogs, "ucProductLogs");
                        this.ucProductLogs.BackColor = System.Drawing.SystemColors.Control;
                        this.ucProductLogs.Name = "ucProductLogs";
                        this.ucProductLogs.ThisTheme = null;
                        this.pnlLogs.Controls.Add(this.ucProductLogs);
                    }

                    // Synchronous first fill of productInfos and _curProductInfo, so
                    // CurrentProductInfo is usable right after construction, before the control is
                    // loaded.
                    LoadProducts();

                    // The configured AutoSavePeriod becomes both _saveInterval and the timer's
                    // interval. Assigning the field directly bypasses the SaveInterval setter, so
                    // no timer is rebuilt here.
                    _saveInterval = (uint)_productManager.ProductConfig.AutoSavePeriod;
                    _saveTimer = new SingleExecutionTimer(this._saveInterval);
                    // The handler detaches and reattaches itself around each check, so the
                    // subscription made here is the one it toggles.
                    _saveTimer.Elapsed += SaveTimer_Elapsed;
                    _saveTimer.Start();


                    // Tells the log control how many days of logs to keep, from the product
                    // config.
                    ucProductLogs.KeepDays = _productManager.ProductConfig.LogDays;
                    // The language and sign-in subscriptions are removed and the auto-save timer
                    // stopped on dispose, so none calls into this control afterwards.
                    this.Disposed += (ss, ee) =>
                    {
                        // The language subscription itself is added in UcProduct_Load; removing a
                        // handler that was never added is harmless.
                        GlobalInternationalizationManager.Language.OnLanguageChanged -= OnLanguageChanged;
                        if (_userManager != null)
                        {
                            _userManager.OnUserLoginChanged -= UserManager_OnUserLoginChanged;
                            _userManager.OnUserLogoutChanged -= UserManager_OnUserLogoutChanged;
                        }
                        _saveTimer?.Stop();
                        _saveTimer?.Dispose();
                    };
                }
            }
            catch (Exception ex)
            {
                var tmpStr = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(tmpStr);
                _logger.LogError(tmpStr);
            }
        }

        /// <summary>
        /// Runs when the control loads: configures the grid, binds it to bindingProductList and
        /// hooks row numbering, error, drag and reorder events. It then does the first refresh, the
        /// first authorization and the first language pass.
        /// </summary>
        private async void UcProduct_Load(object sender, EventArgs e)
        {
            try
            {
                // Must be off before DataSource is set, otherwise the grid would add a column for
                // every Product_view property beside the designer's twelve.
                dvMain.AutoGenerateColumns = false;
                dvMain.SetDoubleBuffered(true);
                // The top-left header shows the order-number caption, while
                // DataGridView_RowStateChanged writes 1-based numbers into each row header.
                dvMain.TopLeftHeaderCell.Value = ProductResources.StrTableOrderNum;

                dvMain.DataSource = bindingProductList;
                dvMain.RowStateChanged += DataGridView_RowStateChanged;
                dvMain.DataError += DataGridView_DataError;
                dvMain.DragEnter += DataGridView_DragEnter;
                dvMain.DragDrop += DataGridView_DragDrop;
                dvMain.CellMouseMove += DataGridView_CellMouseMove;

                this.SetHintText();
                // EditMode and OnLanguageChanged cast Tag to int, so it has to hold a boxed int (0
                // means browse mode) before the first button click.
                btnSave.Tag = 0;
                //首次加载配方列表
                await RefreshProduct(null);

                // 根据当前登录用户模拟一次登录变更状态。
                UcProduct_VisibleChanged(this, null);
                // Applies the current language once before subscribing, so the control starts in
                // the right culture. OnLanguageChanged also reloads and refreshes the list.
                OnLanguageChanged(this, GlobalInternationalizationManager.Language.GetCurrentLanguage());
                GlobalInternationalizationManager.Language.OnLanguageChanged += OnLanguageChanged;
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// One-shot authorization. It also runs from UcProduct_Load with a null EventArgs to act as
        /// if the current login had just happened.
        /// </summary>
        private void UcProduct_VisibleChanged(object? sender, EventArgs? e)
        {
            try
            {
                if (!hasLoadReset)
                {
                    // Both conditions are needed: SetLoadButtonStatus returns at once without a
                    // handle, and without a user every button would stay disabled, so the flag is
                    // set only after a real authorization.
                    if (_userManager.CurrentUserInfo != null && IsHandleCreated)
                    {
                        _logger?.LogInformation("首次显示配方管理界面，按钮根据角色授权！");

                        SetLoadButtonStatus();
                        hasLoadReset = true;
                    }
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        #region 点胶所需的接口和自定义事件

        #region 事件定义

        //点胶程序需要的事件
        public delegate Image GetProductFigureEventHandler(ProductInfo productInfo);

        /// <summary>
        /// Return value acts as a veto. The UI paths proceed when no handler is attached or when
        /// Invoke returns true, and with several subscribers C# returns the last handler's value.
        /// </summary>
        public delegate bool BeforeEventHandler(ProductInfo productInfo);

        /// <summary>
        /// Notification raised after the database change has succeeded, with the ProductInfo built
        /// for that action.
        /// </summary>
        public delegate void AfterEventHandler(ProductInfo productInfo);

        /// <summary>
        /// The Before events are raised only from the button paths, inside Task.Run, so handlers
        /// run on a thread-pool thread. The public *Async methods never raise them.
        /// </summary>
        public event BeforeEventHandler? OnBeforeCreate;

        public event BeforeEventHandler? OnBeforeUpdate;

        public event BeforeEventHandler? OnBeforeLoad;

        public event BeforeEventHandler? OnBeforeDelete;


        /// <summary>
        /// OnAfterCreate, OnAfterUpdate and OnAfterDelete are raised right after a successful save
        /// and before RefreshProduct. OnAfterLoad is raised later, from RefreshProduct, once the
        /// loaded row is read back.
        /// </summary>
        public event AfterEventHandler? OnAfterCreate;

        public event AfterEventHandler? OnAfterUpdate;

        public event AfterEventHandler? OnAfterLoad;

        public event AfterEventHandler? OnAfterDelete;

        #endregion

        #region 配方记录
        /// <summary>
        /// 获取配方列表。
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public async Task<List<ProductInfo>?> GetProductsAsync(string? keyword = null)
        {
            // Returns live recipes whose ProductId or Name contains the keyword, ordered by Sort,
            // each wrapped in ProductInfo. A null or empty keyword returns all live recipes.
            _logger?.LogInformation($"点胶接口调用: GetProductsAsync({keyword})");
            // An empty result gives an empty list, never null. If the query fails, reading
            // x.Result rethrows its error as an AggregateException to the caller.
            return await QueryProductInfo(keyword).ContinueWith((x) =>
            {
                if (x.Result.Count > 0)
                {
                    return x.Result.Select(y => new ProductInfo(y)).ToList();
                }
                else
                    return new List<ProductInfo>();
            });
        }

        /// <summary>
        /// 根据唯一ID获取指定配方记录。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ProductInfo?> GetProductByIdAsync(long id)
        {
            // Gives null when the Id has no live row, because GetProductRowByIdAsync filters out
            // deleted records and logs its own exceptions.
            _logger?.LogInformation($"点胶接口调用: GetProductByIdAsync({id})");
            Garretor.Product.Entities.ProductInfo? product = null;
            await GetProductRowByIdAsync(id).ContinueWith((x) =>
            {
                if (x != null && x.IsCompleted && x.Result != null)
                    product = new ProductInfo(x.Result);
            });
            return product;
        }

        /// <summary>
        /// 根据唯一ID获取指定配方记录。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Garretor.Product.Entities.Product_row?> GetProductRowByIdAsync(long id)
        {
            // Shared by the public wrappers, the delete path, backup and auto-save. The lookup
            // always excludes State 9, so a soft-deleted Id gives null just as an unknown one
            // does.
            Garretor.Product.Entities.Product_row? product = null;
            try
            {
                if (_productManager == null)
                {
                    _productManager = GlobalManager.Instance.GetManager<Garretor.Product.Managers.IProductManager>("ProductManager");
                }

                if (_productManager != null)
                {
                    // The Id is unique, so at most one row is expected; the Sort ordering only
                    // matters if the store returned several.
                    var (dat, datCount) = await _productManager.GetListAndCountAsync(x => x.State != StateValue_Deleted && x.Id == id, x => x.OrderBy(y => y.Sort));
                    if (datCount > 0)
                    {
                        product = dat.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            return product;
        }

        /// <summary>
        /// 根据配方代号获取配方列表。
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public async Task<List<ProductInfo>> GetProductsByProductIdAsync(string productId)
        {
            // Unlike GetProductRowsByProductIdAsync, this has no try block, so a failing query
            // reaches the caller instead of giving an empty list.
            _logger?.LogInformation($"点胶接口调用: GetProductsByProductIdAsync({productId})");
            List<ProductInfo> products = new List<ProductInfo>();
            if (_productManager == null)
            {
                _productManager = GlobalManager.Instance.GetManager<Garretor.Product.Managers.IProductManager>("ProductManager");
            }

            if (_productManager != null)
            {
                var (dat, datCount) = await _productManager.GetListAndCountAsync(x => x.State != StateValue_Deleted && x.ProductId == productId, x => x.OrderBy(y => y.Sort));

                if (datCount > 0)
                    products = dat.Select(x => new ProductInfo(x)).ToList();
            }

            return products;
        }

        /// <summary>
        /// 根据配方代号和配方名称获取配方列表。
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<List<Product_row>> GetProductsByProductIdAndNameAsync(string productId, string name)
        {
            _logger?.LogInformation($"点胶接口调用: GetProductsByProductIdAndNameAsync({productId},{name})");

            // Exact match on both ProductId and Name among live rows. The update paths use it to
            // keep the pair unique, allowing at most the record being edited itself.
            List<Product_row> products = new List<Product_row>();
            if (_productManager == null)
            {
                _productManager = GlobalManager.Instance.GetManager<Garretor.Product.Managers.IProductManager>("ProductManager");
            }

            if (_productManager != null)
            {
                var (dat, datCount) = await _productManager.GetListAndCountAsync(x => x.State != StateValue_Deleted
                && x.ProductId == productId && x.Name == name, x => x.OrderBy(y => y.Sort));

                if (datCount > 0)
                    products = dat;
            }

            return products;
        }

        /// <summary>
        /// 根据配方代号获取配方列表。
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public async Task<List<Product_row>> GetProductRowsByProductIdAsync(string productId)
        {
            // Same query as GetProductsByProductIdAsync but returns the raw rows, and logs
            // exceptions and returns an empty list instead of throwing.
            List<Product_row> products = new List<Product_row>();
            try
            {
                if (_productManager == null)
                {
                    _productManager = GlobalManager.Instance.GetManager<Garretor.Product.Managers.IProductManager>("ProductManager");
                }

                if (_productManager != null)
                {
                    var (dat, datCount) = await _productManager.GetListAndCountAsync(x => x.State != StateValue_Deleted && x.ProductId == productId, x => x.OrderBy(y => y.Sort));

                    if (datCount > 0)
                        products = dat;
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            return products;
        }

        /// <summary>
        /// 新增配方
        /// </summary>
        /// <param name="productInfo"></param>
        /// <returns>
        /// 0：成功。
        /// 1：配方代号不能为空。
        /// 2：相同代号的配方已存在。
        /// 3：保存失败。
        /// </returns>
        public async Task<int> CreateProductAsync(ProductInfo productInfo)
        {
            // Code path for the dispensing program: validates, checks duplicates, inserts, writes
            // a creation log and refreshes, without raising OnBeforeCreate or OnAfterCreate.
            _logger?.LogInformation($"点胶接口调用: CreateProductAsync({productInfo.ProductId})");
            var errCode = 0;
            if (string.IsNullOrEmpty(productInfo.ProductId))
            {
                // An empty ProductId is rejected before any database call; the letters-and-digits
                // rule of ValidateProductId applies only to the UI path.
                errCode = 1;
            }
            else
            {
                // With Id > 0 the check also matches any row holding that Id, even a deleted one,
                // so reusing an existing Id gives code 2. The double await unwraps the Task<Task>
                // from ContinueWith, so errCode is final before the return.
                await await IsProductInDB(productInfo.Id, productInfo.ProductId, productInfo.Name).ContinueWith(async (x) =>
                {
                    if (x.Result)
                    {
                        errCode = 2;
                    }
                    else
                    {
                        Product_row? newProductInfo = null;
                        // A positive Id is kept through the Product_row(long) constructor;
                        // otherwise the default constructor is used. Sort comes from GetSort, one
                        // past the highest Sort in the list shown.
                        if (productInfo.Id > 0)
                        {
                            newProductInfo = new Product_row(productInfo.Id)
                            {
                                ProductId = productInfo.ProductId,
                                Name = productInfo.Name,
                                Remark = productInfo.Remark,
                                Sort = GetSort(),
                                UpdateTime = DateTime.Now,
                                CreateUserId = this.UserName,
                                UpdateUserId = this.UserName
                            };
                        }
                        else
                        {
                            newProductInfo = new Product_row()
                            {
                                ProductId = productInfo.ProductId,
                                Name = productInfo.Name,
                                Remark = productInfo.Remark,
                                Sort = GetSort(),
                                UpdateTime = DateTime.Now,
                                CreateUserId = this.UserName,
                                UpdateUserId = this.UserName
                            };
                        }

                        if (productInfo.Data != null)
                        {
                            // Copied into a new array so that later changes to the caller's Data
                            // do not alter the row being inserted.
                            newProductInfo.Data = (byte[])productInfo.Data.Clone();
                        }

                        await await InsertProductAsync(newProductInfo).ContinueWith(async (y) =>
                        {
                            if (y.Result)
                            {
                                // Logged with refreshUI false so the log panel is not redrawn for
                                // a record the user may not be viewing. RefreshProduct then
                                // rebinds the grid with the new row.
                                this.SaveLog(new ProductLog_row()
                                {
                                    ProductRowId = newProductInfo!.Id,
                                    User = UserName,
                                    Log = string.Format(ProductResources.StrLogFormatCreateByCode, newProductInfo!.ProductId, newProductInfo!.Name),
                                }, false);
                                await RefreshProduct();
                            }
                            else
                            {
                                errCode = 3;
                            }
                        });
                    }
                });
            }

            return errCode;
        }

        /// <summary>
        /// 保存配方，若传入的Id不存在则创建，否则修改记录。
        /// </summary>
        /// <param name="productInfo"></param>
        /// <returns>
        /// 0：成功。
        /// 1：配方代号不能为空。
        /// 2：相同代号和名称的配方已存在。
        /// 3：保存失败。
        /// 4：传入的配方信息异常。
        /// </returns>
        public async Task<int> SaveProductAsync(ProductInfo productInfo)
        {
            // Same as UpdateProductAsync, except that a missing record is created through
            // CreateProductAsync and the change log uses the save format instead of the update
            // format.
            _logger?.LogInformation($"点胶接口调用: SaveProductAsync({productInfo.ProductId})");
            return await UpdateProductAsync(productInfo, true);
        }

        /// <summary>
        /// 修改配方，根据配方唯一ID修改记录。
        /// </summary>
        /// <param name="productInfo"></param>
        /// <returns>
        /// 0：成功。
        /// 1：配方代号不能为空。
        /// 2：相同代号和名称的配方已存在。
        /// 3：保存失败。
        /// 4：传入的配方信息异常。
        /// </returns>
        public async Task<int> UpdateProductAsync(ProductInfo productInfo, bool useSaveLog = false)
        {
            // Code path for changing a record by its unique Id. It finds the stored row, skips
            // unchanged data, copies the editable fields onto it, increases the version, logs,
            // optionally backs up and refreshes.
            _logger?.LogInformation($"点胶接口调用: UpdateProductAsync({productInfo?.ProductId})");

            var errCode = 0;
            if (productInfo == null)
            {
                errCode = 4;
            }
            else
            {
                if (string.IsNullOrEmpty(productInfo.ProductId))
                {
                    errCode = 1;
                }
                else
                {
                    try
                    {
                        // Allowed when no live row has this ProductId and Name, or only the record
                        // itself does. Example: saving Id 5 as ("A1","Top") while Id 7 already is
                        // ("A1","Top") returns [7], the Ids differ, and the result is 2.
                        var productList = await GetProductsByProductIdAndNameAsync(productInfo.ProductId, productInfo!.Name);

                        if (productList.Count() == 0 || (productList.Count() == 1 && productList[0].Id == productInfo!.Id))
                        {
                            Product_row? thatProductInfo = null;
                            if (productList.Count() == 0)
                            {
                                // No match by ProductId and Name means the name pair is new, so
                                // the stored record is fetched by Id instead.
                                thatProductInfo = await GetProductRowByIdAsync(productInfo!.Id);
                            }
                            else
                            {
                                thatProductInfo = productList[0];
                            }

                            // No live recipe has this Id: Save creates it, Update reports 4.
                            if (thatProductInfo == null)
                            {
                                return useSaveLog ? await CreateProductAsync(productInfo) : 4;
                            }
                            // Full copy of the stored row before it is changed; it becomes the
                            // auto-backup content, so backups hold the previous version.
                            var backupProductInfo = new Product_row();
                            ProductClone(thatProductInfo, backupProductInfo);

                            var newProductInfo = productInfo.ToProduct_row();

                            // Only Id, ProductId, Name, Remark and Data are compared. An identical
                            // record is neither saved nor versioned, and the method returns 0.
                            if (IsProductSame(thatProductInfo, newProductInfo))
                            {
                                Debug.WriteLine("两个记录相同，忽略！");
                            }
                            else
                            {
                                // The change text has to be built before ProductCopy overwrites
                                // the old values it compares against.
                                var logDetail = LogChangedDetail(thatProductInfo, newProductInfo, useSaveLog ? ProductResources.StrLogFormatSaveByCode : ProductResources.StrLogFormatUpdateByCode);

                                // Copies only ProductId, Name, Remark and a fresh copy of Data
                                // onto the stored row, so State, Sort, load and create fields and
                                // the version stay as stored.
                                ProductCopy(newProductInfo, thatProductInfo);

                                thatProductInfo.UpdateTime = DateTime.Now;
                                thatProductInfo!.UpdateUserId = UserName;
                                // This overload takes a Product_row with true, so
                                // VersionSequenceNumber rises by one before the write. Example:
                                // version 3 is written as 4, and on success 4 is copied back into
                                // the caller's productInfo.
                                await await SaveProductAsync(thatProductInfo, true).ContinueWith(async (z) =>
                                {
                                    if (z.Result)
                                    {
                                        productInfo.VersionSequenceNumber = thatProductInfo.VersionSequenceNumber;

                                        SaveLog(new ProductLog_row()
                                        {
                                            ProductRowId = thatProductInfo.Id,
                                            User = UserName,
                                            Log = logDetail
                                        }, false);

                                        if (IsAutoBackup)
                                        {
                                            // Fire-and-forget: the backup result is only logged on
                                            // failure and does not change the returned code.
                                            _ = BackupBLL.SaveBackupAsync(_productBackupManager, backupProductInfo, logDetail, _logger).ContinueWith(x =>
                                            {
                                                if (!x.Result)
                                                {
                                                    _logger.LogError("备份失败！" + logDetail);
                                                }
                                            });
                                        }

                                        await RefreshProduct();
                                    }
                                    else
                                    {
                                        errCode = 3;
                                    }
                                });
                            }
                        }
                        else
                        {
                            errCode = 2;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in lookup, comparison or save is logged and reported as 3.
                        errCode = 3;
                        var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                        Debug.WriteLine(msgLog);
                        _logger.LogError(msgLog);
                    }
                }
            }

            return errCode;
        }

        /// <summary>
        /// 删除配方，根据配方唯一ID删除记录，软删除。
        /// </summary>
        /// <param name="id"></param>
        /// <returns>
        /// 0：成功。
        /// 1：传入的ID的配方记录不存在。
        /// 2：删除失败。
        /// </returns>
        public async Task<int> DeleteProductAsync(long id)
        {
            // Soft delete for the dispensing program: the row stays in the database with State 9
            // and delete time and user, and is saved without raising the version.
            _logger?.LogInformation($"点胶接口调用: DeleteProductAsync({id})");
            var errCode = 0;
            {
                await await GetProductRowByIdAsync(id).ContinueWith(async (y) =>
                {
                    if (y != null && y.IsCompleted)
                    {
                        // GetProductRowByIdAsync gives null for an unknown or already deleted Id,
                        // which is reported as 1.
                        if (y.Result == null)
                        {
                            errCode = 1;
                        }
                        else
                        {
                            Product_row? thatProductInfo = y.Result;

                            thatProductInfo!.State = StateValue_Deleted;
                            thatProductInfo.DeleteTime = DateTime.Now;
                            thatProductInfo.DeleteUserId = UserName;
                            await await SaveProductAsync(thatProductInfo, false).ContinueWith(async (z) =>
                            {
                                if (z.Result)
                                {
                                    SaveLog(new ProductLog_row()
                                    {
                                        ProductRowId = thatProductInfo.Id,
                                        User = UserName,
                                        Log = string.Format(ProductResources.StrLogFormatDeleteByCode, thatProductInfo.ProductId, thatProductInfo.Name)
                                    }, false);
                                    // After a successful delete the refresh drops the row from the
                                    // list, since queries exclude State 9.
                                    await RefreshProduct();
                                }
                                else
                                {
                                    errCode = 2;
                                }
                            });
                        }
                    }
                    else
                    {
                        errCode = 4;
                    }
                });
            }

            return errCode;
        }

        /// <summary>
        /// 切换当前配方，根据传入的唯一ID设置当前配方，返回是否切换成功。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> LoadProductAsync(long id)
        {
            // Looks for the Id only in productInfos, the list currently shown, which may be
            // filtered by the last search keyword. An Id not in that list returns false without
            // touching the database.
            _logger?.LogInformation($"点胶接口调用: LoadProductAsync({id})");
            bool ret = false;
            try
            {
                for (int i = 0; i < productInfos.Count; i++)
                {
                    var item = productInfos[i];
                    if (item.Id == id)
                    {
                        // Loads with byCode true: OnBeforeLoad is skipped, the log uses the
                        // by-code format, and OnAfterLoad is not raised because
                        // need2TriggerAfterLoad stays false.
                        await this.LoadProduct(i, true).ContinueWith((x) =>
                        {
                            ret = x.Result;
                        });
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            return ret;
        }

        /// <summary>
        /// 备份配方
        /// </summary>
        /// <param name="id"></param>
        /// <param name="logInfo"></param>
        /// <returns></returns>
        public async Task<bool> BackupProductAsync(long id, string? logInfo = default)
        {
            // Returns true only when AutoBackup is on in the config, a live row has the Id, and
            // BackupBLL reports success. The other cases log an error and return false.
            _logger?.LogInformation($"点胶接口调用: BackupProductAsync({id})");
            bool ret = false;
            try
            {
                await await GetProductRowByIdAsync(id).ContinueWith(async (x) =>
                {
                    if (this.IsAutoBackup && x != null && x.IsCompleted && x.Result != null)
                    {
                        var thatProductInfo = x.Result;
                        await BackupBLL.SaveBackupAsync(_productBackupManager, thatProductInfo, logInfo, _logger).ContinueWith(xx =>
                        {
                            if (xx.Result)
                            {
                                ret = true;
                            }
                            else
                            {
                                _logger.LogError($"备份失败！ID({id})");
                            }
                        });
                    }
                    else
                    {
                        _logger.LogError($"备份失败！找不到ID({id})对应的产品配方。");
                    }
                });
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            return ret;
        }

        /// <summary>
        /// 设置只读模式。
        /// </summary>
        /// <param name="isReadOnly"></param>
        public void SetReadOnlyMode(bool isReadOnly)
        {
            // Read-only disables create, update, delete and load whatever the role. Without a
            // handle the buttons are set later, on first display.
            _isReadOnly = isReadOnly;
            if (this.IsHandleCreated)
            {
                SetLoadButtonStatus();
            }
        }

        [Obsolete]
        private void SetModeByRole(RoleType role)
        {
            // The role argument is only logged; the buttons are worked out again from the current
            // user as everywhere else.
            _logger?.LogInformation($"SetModeByRole:{role}");
            if (this.IsHandleCreated)
            {
                SetLoadButtonStatus();
            }
        }

        /// <summary>
        /// [Obsolete] 请使用SetReadOnlyMode(true)替代。
        /// </summary>
        [Obsolete]
        public void SetReadOnlyMode()
        {
            // Same effect as SetReadOnlyMode(true).
            _logger?.LogInformation("SetReadOnlyMode by outer.");
            _isReadOnly = true;
            if (this.IsHandleCreated)
            {
                SetLoadButtonStatus();
            }
        }

        /// <summary>
        /// [Obsolete] 请使用SetReadOnlyMode(false)替代。
        /// </summary>
        [Obsolete]
        public void SetEditMode()
        {
            // Same effect as SetReadOnlyMode(false).
            _logger?.LogInformation("SetEditMode by outer.");
            _isReadOnly = false;
            if (this.IsHandleCreated)
            {
                SetLoadButtonStatus();
            }
        }

        #region Button状态控制
        /// <summary>
        /// 根据当前角色设置加载按钮状态
        /// </summary>
        private void SetLoadButtonStatus()
        {
            // Computes three permissions from read-only mode, the user's role and the selected
            // row, then applies them to the four action buttons.
            try
            {
                if (!this.IsHandleCreated)
                    return;

                // Everything starts false, so read-only mode or a missing user leaves all four
                // buttons disabled.
                var canLoad = false;
                var canCreate = false;
                var canEdit = false;
                if (!_isReadOnly)
                {
                    if (_userManager.CurrentUserInfo != null)
                    {
                        canLoad = GetLoadAuthorityByRole(_userManager.CurrentUserInfo.Role);
                        canEdit = GetEditAuthorityByRole(_userManager.CurrentUserInfo.Role);
                        // Creating needs the same role rights as editing.
                        canCreate = canEdit;
                    }

                    // A selected row that is already loaded cannot be edited, deleted or loaded
                    // again, while Create keeps its role-based state.
                    var curIndex = GetCurrentRowIndex(this.dvMain);
                    if (curIndex > -1 && productInfos != null && productInfos.Count > curIndex)
                    {
                        var product = productInfos[curIndex];
                        if (product.State == StateValue_Loaded)
                        {
                            canEdit = false;
                            canLoad = false;
                        }
                    }
                }

                // Each change is queued to the UI thread with BeginInvoke because this runs from
                // worker-thread continuations too. The method returns before the buttons actually
                // change.
                this.btnCreate.BeginInvoke(() =>
                {
                    btnCreate.Enabled = canCreate;
                });

                btnUpdate.BeginInvoke(() =>
                {
                    btnUpdate.Enabled = canEdit;
                });

                btnDelete.BeginInvoke(() =>
                {
                    btnDelete.Enabled = canEdit;
                });

                btnLoad.BeginInvoke(() =>
                {
                    btnLoad.Enabled = canLoad;
                });
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// 根据用户级别，设置加载等按钮状态
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        private bool GetLoadAuthorityByRole(RoleType role)
        {
            // Roles with load rights: Sysmaintainer, Administrator, Operator, Engineer and
            // Examiner. IOTest, Visitor and any other value get none.
            bool canLoad = false;
            switch (role)
            {
                case RoleType.Sysmaintainer:
                case RoleType.Administrator:
                case RoleType.Operator:
                case RoleType.Engineer:
                case RoleType.Examiner:
                    canLoad = true;
                    break;
                case RoleType.IOTest:
                case RoleType.Visitor:
                default:
                    break;
            }

            return canLoad;
        }

        /// <summary>
        /// 根据用户级别，设置加载等按钮状态
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        private bool GetEditAuthorityByRole(RoleType role)
        {
            // Edit rights go to the same roles as load rights except Operator. An Operator can
            // therefore load recipes while Create, Update and Delete stay disabled.
            bool canLoad = false;
            switch (role)
            {
                case RoleType.Sysmaintainer:
                case RoleType.Administrator:
                case RoleType.Engineer:
                case RoleType.Examiner:
                    canLoad = true;
                    break;
                case RoleType.Operator:
                case RoleType.IOTest:
                case RoleType.Visitor:
                default:
                    break;
            }

            return canLoad;
        }

        private void UserManager_OnUserLogoutChanged(object? sender, UserInfo e)
        {
            try
            {
                // Button rights are recomputed from whatever CurrentUserInfo holds after the
                // logout.
                _logger?.LogInformation($"用户({e.Username})退出登录，配方管理界面按钮授权只读。");

                if (this.IsHandleCreated)
                {
                    SetLoadButtonStatus();
                }

            }
            catch (Exception ex)
            {
                var msgLog = "配方管理在用户退出登录异常！ " + ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        private void UserManager_OnUserLoginChanged(object sender, UserInfo e)
        {
            try
            {
                // No handle check is needed here because SetLoadButtonStatus returns early when
                // the handle does not exist yet.
                _logger?.LogInformation($"用户({e.Username})登录，配方管理界面按钮根据角色（{e.Role}）授权。");
                SetLoadButtonStatus();
            }
            catch (Exception ex)
            {
                var msgLog = "配方管理在用户登录异常！ " + ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }
        #endregion
        #endregion

        #endregion


        #region UI

        private void DataGridView_DataError(object? sender, DataGridViewDataErrorEventArgs e)
        {
            // Only commit errors with an exception write a debug line. Because a handler is
            // attached, the grid does not show its default error dialog for any data error.
            if (e.Exception != null
            && e.Context == (DataGridViewDataErrorContexts.Commit))
            {
                System.Diagnostics.Debug.WriteLine("CustomerID value must be unique.");
            }
        }

        private void DataGridView_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            try
            {
                // Row headers show the 1-based index, so the row at index 0 is labelled "1". Each
                // row state change, including rows added by rebinding, renumbers that row.
                e.Row.HeaderCell.Value = string.Format("{0}", e.Row.Index + 1);
            }
            catch (Exception ex)
            {
                var msgLog = (sender as DataGridView).Name + " " + ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        private void DataGridView_DragEnter(object? sender, DragEventArgs e)
        {
            try
            {
                // Move must be allowed here or the drop is refused. The drag starts from a mouse
                // move on the row, so the current row is already the dragged one, and its detail
                // and buttons are shown.
                e.Effect = DragDropEffects.Move;
                var curIndex = GetCurrentRowIndex(this.dvMain);
                if (curIndex > -1)
                {
                    ShowDataDetail(productInfos[curIndex]);
                    SetLoadButtonStatus();
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        private void DataGridView_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Any left-button move over a data row starts a drag of that row; Clicks < 2 keeps
            // double clicks out. DoDragDrop blocks until the drop or cancel.
            if (e.Clicks < 2 && e.Button == MouseButtons.Left)
            {
                var dv = sender as DataGridView;
                if (e.RowIndex > -1)
                    dv.DoDragDrop(dv.Rows[e.RowIndex], DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Reorders by drag: the dropped row takes Sort = target index + 1 and the others are
        /// renumbered around it. Only changed rows are saved, then the list is re-sorted, rebound
        /// and the target row reselected.
        /// </summary>
        private async void DataGridView_DragDrop(object? sender, DragEventArgs e)
        {
            try
            {
                var dv = sender as DataGridView;
                // 由此得到当前鼠标位置下的行Index
                int mouseAtRowIndex = GetRowFromPoint(dv, e.X, e.Y);

                // A drop outside any displayed row does nothing.
                if (mouseAtRowIndex < 0)
                    return;

                selectionIdx = mouseAtRowIndex;

                if (e.Data.GetDataPresent(typeof(DataGridViewRow)))
                {
                    var row = (DataGridViewRow)e.Data.GetData(typeof(DataGridViewRow));

                    // The dragged row's Id is read from the column bound to "Id", and rows are
                    // matched by the Id's text.
                    var gVal = row.Cells.Cast<DataGridViewCell>().First(x => x.OwningColumn.DataPropertyName == "Id").Value;
                    var gid = gVal?.ToString();
                    if (!string.IsNullOrEmpty(gid))
                    {
                        // Example: A,B,C,D with Sort 1 to 4, and D dropped on index 1 (target Sort
                        // 2). A gets 1, B skips 2 and gets 3, C gets 4, D gets 2, giving A1, D2,
                        // B3, C4.
                        for (int i = 0, sort = 1; i < productInfos.Count; i++)
                        {
                            if (mouseAtRowIndex + 1 == sort)
                                sort++;
                            var tmp = productInfos[i].Sort;
                            if (productInfos[i].Id.ToString() == gid)
                            {
                                productInfos[i].Sort = mouseAtRowIndex + 1;
                            }
                            else
                            {
                                productInfos[i].Sort = sort++;
                            }

                            if (tmp != productInfos[i].Sort)
                            {
                                // The two-argument call resolves to the private Product_row
                                // overload with autoIncreaseVersionSN false, so reordering never
                                // raises VersionSequenceNumber.
                                await SaveProductAsync(productInfos[i], false);
                            }
                        }

                        // Re-sorting by the new Sort values and rebinding keeps productInfos and
                        // the grid rows in the same order before the drop row is selected by
                        // index.
                        productInfos = productInfos.OrderBy(x => x.Sort).ToList();
                        ShowProductInfos();

                        // FirstShowCellIndex 1 is the ProductId column; column 0 is the state
                        // column.
                        dv.CurrentCell = dv.Rows[selectionIdx].Cells[FirstShowCellIndex];
                        ShowDataDetail(productInfos[selectionIdx]);
                        SetLoadButtonStatus();

                        ucProductLogs?.Refresh(productInfos[selectionIdx].Id);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// Selects the first row with State 1 and shows its detail, buttons and logs. With no
        /// loaded row in the shown list, nothing changes.
        /// </summary>
        private void SelectedLoadedItem(DataGridView dv)
        {
            try
            {
                for (int i = 0; i < productInfos.Count; i++)
                {
                    var item = productInfos[i];
                    if (item.State == StateValue_Loaded)
                    {
                        dv.CurrentCell = dv.Rows[i].Cells[FirstShowCellIndex];
                        ShowDataDetail(productInfos[i]);
                        SetLoadButtonStatus();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        private void SelectCell(DataGridView dv, int rowIndex, int col)
        {
            try
            {
                // Queued to the UI thread, so the bounds check runs inside the delegate against
                // the row count at that later moment.
                dv.BeginInvoke(new Action(() =>
                {
                    if (rowIndex >= 0 && dv.RowCount > rowIndex)
                    {
                        dv.Rows[rowIndex].Selected = true;
                        dv.CurrentCell = dv.Rows[rowIndex].Cells[col];
                    }
                }));
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// 通过鼠标在DataGridView中的位置获取当前的行 
        /// </summary>
        /// <param name="dv">作用的DataGridView</param>
        /// <param name="x">鼠标位置的X坐标(坐标相对于屏幕)</param>
        /// <param name="y">鼠标位置的Y坐标(坐标相对于屏幕)</param>
        /// <returns>成功返回行号，失败返回-1</returns>
        private int GetRowFromPoint(DataGridView dv, int x, int y)
        {
            try
            {
                for (int i = 0; i < dv.RowCount; i++)
                {
                    Rectangle rec = dv.GetRowDisplayRectangle(i, false);
                    if (dv.RectangleToScreen(rec).Contains(x, y))
                        return i;
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            return -1;
        }

        /// <summary>
        /// 获取当前选中的行
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        private int GetCurrentRowIndex(DataGridView dv)
        {
            try
            {
                // -1 means no current row; callers treat it as "nothing selected" and, for the
                // action buttons, ask the user to pick a row.
                if (dv != null && dv.CurrentRow != null)
                    return dv.CurrentRow.Index;
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            return -1;
        }

        /// <summary>
        /// 获取单元格索引。
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        private (int row, int col) GetCurrentCellIndex(DataGridView dv)
        {
            try
            {
                // The column is -1 when only a current row exists. RefreshProduct uses this pair
                // to restore the selection after rebinding.
                if (dv.CurrentCell != null)
                {
                    return (dv.CurrentCell.RowIndex, dv.CurrentCell.ColumnIndex);
                }
                else if (dv.CurrentRow != null)
                {
                    return (dv.CurrentRow.Index, -1);
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            return (-1, -1);
        }

        /// <summary>
        /// Fills the four detail boxes and switches the log panel to the record. The record's Data
        /// array goes into rdoCurrentSelected.Tag, where the create path reads it when "copy from
        /// selected" is chosen.
        /// </summary>
        private void ShowDataDetail(Garretor.Product.Entities.Product_row? data = null)
        {
            if (data == null)
            {
                // With no record, the boxes are cleared, the copy source is dropped and the log
                // panel is refreshed with Id 0.
                txtProductId.Text = "";
                txtGuid.Text = "";
                txtName.Text = "";
                txtRemark.Text = "";
                rdoCurrentSelected.Tag = null;
                ucProductLogs?.Refresh(0);
            }
            else
            {
                {
                    txtGuid.Text = data.Id.ToString();
                    txtProductId.Text = data.ProductId;
                    txtName.Text = data.Name;
                    txtRemark.Text = data.Remark;
                    rdoCurrentSelected.Tag = data.Data;
                    ucProductLogs?.Refresh(data.Id);
                }

                // In dark mode the Guid box is disabled and the control's theme applied again
                // after the new values are set.
                if (Garretor.Windows.Theme.CurrentTheme != null && (Garretor.Windows.Theme.CurrentTheme as IThemeColors).IsDarkMode)
                {
                    txtGuid.Enabled = false;
                    this.ResetTheme();
                }
            }

        }

        /// <summary>
        /// Shows logs of the grid's current row, or Id 0 when no row is current. The index is
        /// bounds-checked against productInfos.
        /// </summary>
        private void RefreshLogs()
        {
            _logger?.LogInformation("RefreshLogs");
            var curIndex = GetCurrentRowIndex(this.dvMain);
            if (curIndex > -1)
            {
                if (curIndex < productInfos.Count)
                {
                    ucProductLogs?.Refresh(productInfos[curIndex].Id);
                }
            }
            else
            {
                ucProductLogs?.Refresh(0);
            }

        }

        /// <summary>
        /// Turns btnSave.Tag into UI state: 0 browse, 1 create, 2 update. Example: Tag 1 makes the
        /// text boxes editable, labels the mode as create, shows the data-source choice and
        /// Save/Cancel, and hides the four action buttons.
        /// </summary>
        private void EditMode()
        {
            var isEdit = (int)btnSave.Tag > 0;
            var isUpdate = (int)btnSave.Tag == 2;

            this.BeginInvoke(new Action(() =>
            {
                // All UI changes are queued with BeginInvoke because ButtonClick calls this after
                // awaits that may end off the UI thread.
                txtProductId.ReadOnly = !isEdit;
                txtName.ReadOnly = !isEdit;
                txtRemark.ReadOnly = !isEdit;
                lblEditMode.Visible = isEdit;
                if (isUpdate)
                {
                    lblEditMode.Text = ProductResources.StrBtnUpdate;
                    pnlDataSelect.Visible = false;
                }
                else
                {
                    lblEditMode.Text = ProductResources.StrBtnCreate;
                    pnlDataSelect.Visible = isEdit;
                    if (isEdit)
                    {
                        // With an empty list there is no selected row to copy from, so the
                        // data-source choice is hidden and "copy from selected" unchecked. The
                        // create path then takes its data from the current recipe.
                        if (productInfos.Count == 0)
                        {
                            pnlDataSelect.Visible = false;
                            rdoCurrentSelected.Checked = false;
                        }
                    }
                }

                btnSave.Visible = isEdit;
                btnCancel.Visible = isEdit;

                btnCreate.Visible = !isEdit;
                btnUpdate.Visible = !isEdit;
                btnDelete.Visible = !isEdit;
                btnLoad.Visible = !isEdit;

                if (isEdit)
                {
                    // Focus moves to Cancel when entering edit mode.
                    btnCancel.Select();
                }
            }));
        }

        #endregion


        #region 方法

        /// <summary>
        /// 获取指定主键或者指定名称的配方是否已经存在
        /// </summary>
        /// <param name="id"></param>
        /// <param name="productId"></param>
        /// <param name="productName"></param>
        /// <returns></returns>
        private async Task<bool> IsProductInDB(long id, string productId, string productName)
        {
            // Checks whether a record would clash. With Id > 0 it matches that Id in any state, or
            // a live row with the same ProductId and Name. With Id 0 only live rows with the same
            // pair count.
            var isExist = false;
            // 注意lambda表达式的嵌套，若作为参数，无法进行类型推断，因此采用先声明变量的方式初始化一个lambda表达式
            System.Linq.Expressions.Expression<Func<Product_row, bool>> predicate;
            if (id > 0)
                predicate = x => x.Id == id || (x.State != StateValue_Deleted && x.ProductId == productId && x.Name == productName);
            else
                predicate = x => x.Id != 0 && x.State != StateValue_Deleted && x.ProductId == productId && x.Name == productName;
            var (dat, datCount) = await _productManager.GetListAndCountAsync(predicate, x => x.OrderBy(y => y.Sort));
            isExist = datCount > 0;

            return isExist;
        }

        private bool IsDataSame(byte[]? x, byte[]? y)
        {
            // The reference check also covers both being null. Example: an empty array against
            // null is false, while two separate 3-byte arrays with equal bytes are true.
            if (x == y)
                return true;
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;

            if (x.Length != y.Length)
                return false;

            return x.SequenceEqual(y);
        }

        private bool IsProductSame(Product_row? x, Product_row? y)
        {
            // Compares only Id, ProductId, Name, Remark and Data. State, Sort, timestamps, users
            // and the version do not count, so changes limited to those never trigger a save.
            if (x == y)
                return true;
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;

            if (x.Id != y.Id)
                return false;
            if (x.ProductId != y.ProductId)
                return false;
            if (x.Name != y.Name)
                return false;
            if (x.Remark != y.Remark)
                return false;

            return IsDataSame(x.Data, y.Data);
        }

        /// <summary>
        /// 仅将更新字段拷贝
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        private void ProductCopy(Product_row src, Product_row dest)
        {
            // Copies just the user-editable fields.
            try
            {
                dest.ProductId = src.ProductId;
                dest.Name = src.Name;
                dest.Remark = src.Remark;
                // Data is cleared first so a null source also clears the destination; a non-null
                // source is copied into a new array.
                dest.Data = null;
                if (src.Data != null)
                {
                    dest.Data = (byte[])src.Data.Clone();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                _logger?.LogError(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// 拷贝配方记录的全部可写属性，配方数据另行克隆。
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        private void ProductClone(Product_row src, Product_row dest)
        {
            // Copies every writable public property by reflection. They are taken from dest's
            // type, so copying a Product_view into a plain Product_row copies only Product_row's
            // properties; errors are logged, not thrown.
            try
            {
                var props = dest.GetType().GetProperties();
                foreach (var p in props)
                {
                    if (p.CanWrite)
                    {
                        var val = p.GetValue(src);
                        p.SetValue(dest, val);
                    }
                }

                // The reflection loop left dest sharing src's Data array; a separate copy keeps
                // later edits of one from changing the other.
                dest.Data = (byte[])src.Data?.Clone();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                _logger?.LogError(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private async Task<Product_row> ProductCloneAsync(ProductInfo src)
        {
            Product_row ret = src.ToProduct_row();
            try
            {
                await GetProductRowByIdAsync(src.Id).ContinueWith(x =>
                {
                    if (x != null && x.Result != null)
                    {
                        src.ToProduct_row(x.Result);
                        x.Result.Data = (byte[])src.Data.Clone();
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                _logger?.LogError(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// 查询所有产品配方
        /// </summary>
        /// <returns></returns>
        public async Task<List<Product_row>> QueryProductInfo(string? keyword = null)
        {
            // Runs the query on the thread pool behind a wait cursor and restores the default
            // cursor when it finishes. ConfigureAwait(false) means awaiting callers continue on a
            // pool thread, so later UI updates go through Invoke or BeginInvoke.
            return await Task.Run(async () =>
            {
                this.SetCursor(Cursors.WaitCursor);
                return await QueryProducts(keyword).ContinueWith((x) =>
                {
                    this.SetCursor(Cursors.Default);
                    return x.Result;
                });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a predicate that always excludes State 9. A non-empty keyword adds a substring
        /// match on ProductId or Name, so "A1" also finds "A10" and a name like "XA1".
        /// </summary>
        private async Task<List<Product_row>> QueryProducts(string? keyword = null)
        {
            List<Product_row> ret = new List<Product_row>();
            if (_productManager == null)
            {
                _productManager = GlobalManager.Instance.GetManager<Garretor.Product.Managers.IProductManager>("ProductManager");
            }

            if (_productManager != null)
            {
                System.Linq.Expressions.Expression<Func<Product_row, bool>> predicate = x => x.State != StateValue_Deleted;
                if (!string.IsNullOrEmpty(keyword))
                    predicate = predicate.And(x => x.ProductId.Contains(keyword) || x.Name.Contains(keyword));

                var (dat, datCount) = await _productManager.GetListAndCountAsync(predicate, x => x.OrderBy(y => y.Sort));
                if (datCount > 0)
                {
                    ret = dat;
                }
            }

            return ret;
        }

        /// <summary>
        /// Raises the version in memory before writing, unless told not to. Returns true only when
        /// the update task completed and reported more than zero rows; a failed or faulted update
        /// is logged and gives false instead of throwing.
        /// </summary>
        private async Task<bool> SaveProductAsync(Product_row product, bool autoIncreaseVersionSN = true)
        {
            if (autoIncreaseVersionSN)
            {
                // The increment happens on the object itself, before the write. Example: version 3
                // is sent as 4.
                product.VersionSequenceNumber++;
            }
            var ret = await _productManager!.UpdateProductAsync(product).ContinueWith((x) =>
            {
                if (x.Status == TaskStatus.RanToCompletion && x.Result > 0)
                {
                    return true;
                }
                else
                {
                    Debug.WriteLine("SaveProductAsync:" + product.ProductId + " false");
                    _logger?.LogError("SaveProductAsync 数据库更新失败！" + product.ProductId);
                    return false;
                }
            });

            return ret;
        }

        private async Task<bool> InsertProductAsync(Product_row? product)
        {
            // Success means the insert task completed and returned a non-null result; anything
            // else, including a faulted task, gives false.
            var ret = await _productManager.InsertProductAsync(product!).ContinueWith((x) =>
            {
                if (x.Status == TaskStatus.RanToCompletion && x.Result != null)
                {
                    return true;
                }
                else
                    return false;
            });

            return ret;
        }

        private bool ValidateProductId(string? productId)
        {
            // Null, empty or all-blank codes get the "please enter" message. Other codes must be
            // ASCII letters and digits only: "AB12" passes, while "AB-12" or " AB12" get the
            // "correct code" message.
            if (string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(productId.Trim()))
            {
                this.ShowMsg(ProductResources.StrTipsPlsInputProductId, ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }

            // 正则表达式匹配英文字母和数字
            string pattern = @"^[0-9a-zA-Z]*$";
            // 用正则表达式验证输入是不是合法
            if (!System.Text.RegularExpressions.Regex.IsMatch(productId, pattern))
            {
                this.ShowMsg(ProductResources.StrTipsPlsInputCorrectProductId, ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Any name is accepted; it exists to pair with ValidateProductId in the create and update
        /// checks.
        /// </summary>
        private bool ValidateProductName(string name)
        {
            return true;
        }

        /// <summary>
        /// 界面显示配方列表
        /// </summary>
        private void ShowProductInfos()
        {
            try
            {
                // Invoke runs synchronously on the UI thread, so the grid is rebuilt before the
                // caller reads row indexes. Items are inserted in list order, keeping row i equal
                // to productInfos[i].
                dvMain.Invoke(new Action(() =>
                {
                    bindingProductList.Clear();
                    for (int i = 0; i < productInfos.Count; i++)
                    {
                        bindingProductList.Insert(i, productInfos[i]);
                    }
                }));
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }

            _logger?.LogInformation("列表刷新完成");
        }

        /// <summary>
        /// 刷新配方列表和界面数据显示
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="isLoadDataListOnly">是否仅加载数据列表，默认为false。</param>
        /// <returns></returns>
        private async Task RefreshProduct(string? keyword = null, bool isLoadDataListOnly = false)
        {
            // The selection is captured before the list is rebuilt so it can be restored by index
            // afterwards.
            var (beforeFreshSelectedRowIndex, beforeFreshSelectedColIndex) = this.GetCurrentCellIndex(this.dvMain);

            productInfos.Clear();
            await await QueryProductInfo(keyword).ContinueWith(async (x) =>
            {
                _logger?.LogInformation($"从数据库获取新的列表：{x.Result.Count}");
                // Rebuilds productInfos from the query as views, labels loaded rows with the
                // loaded state name, and remembers the first loaded row and the row with the
                // current recipe's Id. It then sorts by Sort.
                if (x.Result.Count > 0)
                {
                    Product_row? loadedRow = null;
                    Product_row? curRow = null;
                    lock (productInfos)
                    {
                        productInfos = x.Result.Select(y => new Product_view(y)).ToList();
                        for (int i = 0; i < productInfos.Count; i++)
                        {
                            if (productInfos[i].State == StateValue_Loaded)
                            {
                                if (loadedRow == null)
                                {
                                    loadedRow = productInfos[i];
                                }
                                productInfos[i].StateName = ProductResources.StrLoadedStateName;
                            }

                            if (_curProductInfo != null && _curProductInfo.Id == productInfos[i].Id)
                            {
                                if (curRow == null)
                                {
                                    curRow = productInfos[i];
                                }
                            }
                        }
                        productInfos = productInfos.OrderBy(y => y.Sort).ToList();
                    }

                    // Without a loaded row, _curProductInfo keeps its previous value and no
                    // OnAfterLoad is raised.
                    if (loadedRow == null) // 首次切换配方之前
                    {
                        _logger?.LogInformation("找不到当前配方！");
                    }
                    else
                    {
                        // The current recipe in memory is applied to a copy of its freshly read
                        // row. Any difference, such as Data changed by the dispensing program, is
                        // saved as an auto-save and copied back into the list row.
                        if (_curProductInfo != null)
                        {
                            var before = curRow;
                            var after = new Product_row();
                            ProductClone(before, after);

                            _curProductInfo.ToProduct_row(after);

                            if (!IsProductSame(before, after))
                            {
                                // 当前配方有变更，则自动保存当前配方。
                                _logger?.LogInformation("保存当前配方");

                                await SaveProductRow(after, before).ContinueWith((xx) =>
                                {
                                    ProductCopy(after, curRow!);
                                });
                            }
                        }

                        // A new ProductInfo is built from the loaded row after that save, so
                        // CurrentProductInfo points to a fresh object each refresh.
                        _curProductInfo = new ProductInfo(loadedRow);
                        // The flag is cleared before OnAfterLoad runs, so one UI load raises the
                        // event exactly once, on this continuation's pool thread.
                        if (need2TriggerAfterLoad)
                        {
                            need2TriggerAfterLoad = false;
                            _logger?.LogInformation("触发点胶事件: OnAfterLoad");
                            this.OnAfterLoad?.Invoke(CurrentProductInfo!);
                            _logger?.LogInformation("触发点胶事件: OnAfterLoad完成");
                        }
                    }
                }

                if (!isLoadDataListOnly)
                {
                    ShowProductInfos();

                    int curIndex = -1;
                    Product_row? productInf = null;
                    if (productInfos.Count > 0)
                    {
                        // Without an earlier selection the grid's own current row is used;
                        // otherwise the old row and column are selected again and their index is
                        // used.
                        if (beforeFreshSelectedRowIndex == -1)
                        {
                            curIndex = GetCurrentRowIndex(this.dvMain);
                        }
                        else
                        {
                            SelectCell(this.dvMain, beforeFreshSelectedRowIndex, beforeFreshSelectedColIndex);
                            curIndex = beforeFreshSelectedRowIndex;
                        }

                        // Out-of-range indexes, for instance when the list has shrunk since the
                        // selection, lead to a cleared detail view.
                        if (curIndex >= 0 && curIndex < productInfos.Count)
                        {
                            productInf = productInfos[curIndex];
                        }
                    }

                    // The continuation may end after the control has been closed; UI work stops
                    // here in that case.
                    if (!IsHandleCreated || IsDisposed)
                        return;
                    // 后台线程操作ui线程刷新界面
                    this.Invoke(new Action(() =>
                    {
                        if (curIndex > -1)
                        {
                            ShowDataDetail(productInf);
                        }
                        else
                        {
                            ShowDataDetail(null);
                        }
                    }));
                    SetLoadButtonStatus();

                    _logger?.LogInformation("刷新配方列表、配方明细、按钮状态。");
                }
            });
        }

        /// <summary>
        /// 执行修改操作
        /// </summary>
        /// <param name="curIndex">当前索引需在外部获取传入，因为传入此方法后dvMain控件的属性会有变化。</param>
        /// <param name="updateProductId"></param>
        /// <param name="updateName"></param>
        /// <returns></returns>
        private async Task UpdateProduct(int curIndex, string? updateProductId, string? updateName)
        {
            // curIndex comes from the caller because by this point on a worker thread the grid's
            // current row may already have changed. It is validated first, then checked for a
            // clashing live ProductId and Name.
            if (ValidateProductId(updateProductId) && ValidateProductName(updateName))
            {
                var productList = await GetProductsByProductIdAndNameAsync(updateProductId!, updateName!);

                // Same uniqueness rule as UpdateProductAsync: no live row with the new pair, or
                // only this record.
                if (productList.Count() == 0 || (productList.Count() == 1 && productList[0].Id == productInfos[curIndex]!.Id))
                {
                    // Snapshot of the row before editing, kept for the auto-backup.
                    var before = new Product_row();
                    ProductClone(productInfos[curIndex]!, before);

                    // The list row is edited in place before OnBeforeUpdate so the handler's
                    // ProductInfo already carries the new values.
                    productInfos[curIndex]!.ProductId = updateProductId;
                    productInfos[curIndex]!.Name = updateName;
                    productInfos[curIndex]!.Remark = txtRemark.Text;
                    productInfos[curIndex]!.UpdateTime = DateTime.Now;
                    productInfos[curIndex]!.UpdateUserId = UserName;

                    var productInfo = new ProductInfo(productInfos[curIndex]!);

                    // Invoke gives null when nothing is attached, which is why the check below
                    // also accepts a missing handler.
                    var canUpdate = OnBeforeUpdate?.Invoke(productInfo);

                    _logger?.LogInformation($"点胶事件返回: OnBeforeUpdate({canUpdate})");

                    if (OnBeforeUpdate == null || (canUpdate.HasValue && canUpdate.Value))
                    {
                        // 赋值Figure
                        if (productInfo.Data != null)
                        {
                            // The handler may have replaced Data on its ProductInfo; a copy of it
                            // becomes the row's data before saving.
                            productInfos[curIndex]!.Data = (byte[])productInfo.Data.Clone();
                        }

                        // Saved with a version increase. SetLog then finds the Before snapshot set
                        // when update mode started, writes the update log and returns its text,
                        // which becomes the backup's description.
                        await await SaveProductAsync(productInfos[curIndex]!, true).ContinueWith(async (x) =>
                        {
                            if (x.Result)
                            {
                                await SetLog(productInfos[curIndex]!.Id).ContinueWith(async (xx) =>
                                {
                                    if (IsAutoBackup)
                                    {
                                        var logDetail = xx.Result;
                                        await BackupBLL.SaveBackupAsync(_productBackupManager, before, logDetail, _logger).ContinueWith((yy) =>
                                        {
                                            if (!yy.Result)
                                            {
                                                _logger.LogError("备份失败！" + logDetail);
                                            }
                                        });
                                    }
                                });

                                // 更新传入的配方信息，以便点胶程序关联界面列表元素
                                productInfo.VersionSequenceNumber = productInfos[curIndex]!.VersionSequenceNumber;
                                OnAfterUpdate?.Invoke(productInfo);

                                _logger?.LogInformation("触发点胶事件: OnAfterUpdate");

                                // Back to browse mode; ButtonClick calls EditMode after this
                                // returns to update the buttons and boxes.
                                btnSave.Tag = 0;
                                await RefreshProduct();
                            }
                            else
                            {
                                // On failure an error log is written and the form stays in update
                                // mode.
                                SaveLog(new ProductLog_row()
                                {
                                    ProductRowId = productInfos[curIndex]!.Id,
                                    User = UserName,
                                    Log = string.Format(ProductResources.StrLogFormatUpdateError, productInfos[curIndex]!.ProductId, productInfos[curIndex]!.Name)
                                });
                            }
                        });
                    }
                }
                else
                {
                    this.ShowMsg(string.Format(ProductResources.StrTipsSameError, productInfos[curIndex]!.Name), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// 执行创建操作
        /// </summary>
        /// <param name="newProductInfo"></param>
        /// <returns></returns>
        private async Task CreateProduct(Product_row newProductInfo)
        {
            // UI create path: validates, checks for a live duplicate pair, asks OnBeforeCreate,
            // inserts, logs and refreshes.
            if (ValidateProductId(newProductInfo.ProductId) && ValidateProductName(newProductInfo.Name))
            {
                await await IsProductInDB(0, newProductInfo.ProductId, newProductInfo.Name).ContinueWith(async (x) =>
                {
                    if (x.Result)
                    {
                        this.ShowMsg(string.Format(ProductResources.StrTipsSameError, newProductInfo.Name), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        var productInfo = new ProductInfo(newProductInfo);
                        // Raised on a pool thread; a false result stops creation without any
                        // message.
                        var canCreate = OnBeforeCreate?.Invoke(productInfo);

                        Debug.WriteLine($"点胶事件返回: OnBeforeCreate({canCreate})");
                        _logger?.LogInformation($"点胶事件返回: OnBeforeCreate({canCreate})");

                        if (OnBeforeCreate == null || (canCreate.HasValue && canCreate.Value))
                        {
                            // 赋值Figure
                            if (productInfo.Data != null)
                            {
                                // The handler may have filled Data, such as a figure, on its
                                // ProductInfo; a copy of it replaces the row's data before insert.
                                newProductInfo.Data = (byte[])productInfo.Data.Clone();
                            }

                            await await InsertProductAsync(newProductInfo).ContinueWith(async (y) =>
                            {
                                if (y.Result)
                                {
                                    // btnCreate had called SetLog(0), so curProId is 0 and Before
                                    // null; this call with the new Id writes the creation log.
                                    await SetLog(newProductInfo.Id);
                                    productInfo = new ProductInfo(newProductInfo);
                                    OnAfterCreate?.Invoke(productInfo);
                                    _logger?.LogInformation("触发点胶事件: OnAfterCreate");

                                    btnSave.Tag = 0;
                                    await RefreshProduct();
                                }
                                else
                                {
                                    SaveLog(new ProductLog_row()
                                    {
                                        ProductRowId = newProductInfo.Id,
                                        User = UserName,
                                        Log = string.Format(ProductResources.StrLogFormatCreateError, newProductInfo.ProductId, newProductInfo.Name)
                                    });
                                }
                            });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 执行加载配方到装备
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadProduct(int curIndex, bool byCode = false)
        {
            // Marks the row loaded, switches the current marker in the database and logs. With
            // byCode true OnBeforeLoad is skipped and no OnAfterLoad follows.
            bool ret = false;
            var productInfo = new ProductInfo(productInfos[curIndex]);
            _logger?.LogInformation("开始调用OnBeforeLoad");
            var canLoad = byCode ? true : OnBeforeLoad?.Invoke(productInfo);

            _logger?.LogInformation($"点胶事件返回: OnBeforeLoad({canLoad})");

            if (byCode || OnBeforeLoad == null || (canLoad.HasValue && canLoad.Value))
            {
                // Only this row is marked loaded in memory. The refresh that follows rereads every
                // row's State, so the previously loaded one drops its loaded state as stored in
                // the database.
                productInfos[curIndex]!.State = StateValue_Loaded;
                productInfos[curIndex]!.LoadTime = DateTime.Now;
                productInfos[curIndex]!.LoadUserId = UserName;

                _logger?.LogInformation("开始变更当前配方信息");
                // The database switch returns a bool synchronously; on false the method returns
                // false with the in-memory row already marked.
                if (_productManager.SetCurrentProductAsync(productInfos[curIndex]!.Id, UserName))
                {
                    _logger?.LogInformation("数据库切换当前标识成功。");

                    SaveLog(new ProductLog_row()
                    {
                        ProductRowId = productInfos[curIndex]!.Id,
                        User = UserName,
                        Log = string.Format(byCode ? ProductResources.StrLogFormatLoadByCode : ProductResources.StrLogFormatLoad, productInfos[curIndex]!.ProductId, productInfos[curIndex]!.Name),
                    }, false);

                    // Only UI loads set the flag that makes the following RefreshProduct raise
                    // OnAfterLoad.
                    if (!byCode)
                    {
                        need2TriggerAfterLoad = true;
                    };
                    await RefreshProduct();
                    ret = true;
                }
                else
                {
                    _logger?.LogInformation("数据库切换当前标识失败！");
                }

            }

            return ret;
        }

        /// <summary>
        /// 加载配方列表
        /// </summary>
        private void LoadProducts()
        {
            // Synchronous load used from the constructor and on language change. It spins on the
            // query task; this works because QueryProductInfo runs on the thread pool with
            // ConfigureAwait(false) and does not need this thread to finish.
            productInfos.Clear();
            var task = QueryProductInfo(null);
            while (!task.IsCompleted)
                System.Threading.Thread.Sleep(0);

            if (task.Result.Count > 0)
            {
                lock (productInfos)
                {
                    productInfos = task.Result.Select(y => new Product_view(y)).ToList();
                    for (int i = 0; i < productInfos.Count; i++)
                    {
                        if (productInfos[i].State == StateValue_Loaded)
                        {
                            // Only loaded rows get a state name. The loaded row sets
                            // _curProductInfo; without one, the previous value stays.
                            productInfos[i].StateName = ProductResources.StrLoadedStateName;
                        }
                    }
                    productInfos = productInfos.OrderBy(x => x.Sort).ToList();

                    var loadedRow = productInfos.FirstOrDefault(x => x.State == StateValue_Loaded);
                    if (loadedRow != null)
                    {
                        _curProductInfo = new ProductInfo(loadedRow);
                        if (need2TriggerAfterLoad)
                        {
                            need2TriggerAfterLoad = false;
                            this.OnAfterLoad?.Invoke(CurrentProductInfo!);
                            _logger?.LogInformation("触发点胶事件: OnAfterLoad");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 把按钮处理封装到一个函数里，同时处理所有控件事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ButtonClick(object sender, EventArgs e)
        {
            // One handler for all buttons, chosen by the button's Name. The button is disabled and
            // a wait cursor shown for the click; the finally block restores both unless a branch
            // set isReleaseLater.
            bool isReleaseLater = false;

            this.SetCursor(Cursors.WaitCursor);
            var btn = sender as Button;
            if (btn != null)
            {
                btn.Enabled = false;
                try
                {
                    string buttonName = btn.Name;
                    var isShowSelect = false;

                    // Read once before any await, so every branch acts on the row that was current
                    // at the click.
                    var curIndex = GetCurrentRowIndex(this.dvMain);

                    _logger?.LogInformation("ButtonClick:" + buttonName);
                    switch (buttonName)
                    {
                        case "btnSearch":
                            await RefreshProduct(txtQueryWords.Text);
                            break;
                        case "btnReset":
                            txtQueryWords.Text = "";
                            await RefreshProduct();
                            break;
                        // Selects the first loaded row in the shown list.
                        case "btnCurrent"://查看当前配方
                            SelectedLoadedItem(dvMain);
                            break;
                        case "btnLoad":
                            if (curIndex > -1)
                            {
                                bool canLoad = true;
                                // A row that is already loaded is not loaded again, and no message
                                // is shown; any other row needs a Yes to the confirmation.
                                if (productInfos[curIndex].State == StateValue_Loaded)
                                {
                                    canLoad = false;
                                }
                                else
                                {
                                    var resLoad = this.ShowMsg(string.Format(ProductResources.StrTipsConfirmLoad, productInfos[curIndex].Name), ProductResources.StrTipsTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (resLoad != DialogResult.Yes)
                                    {
                                        canLoad = false;
                                    }
                                }

                                if (canLoad)
                                {
                                    isReleaseLater = true;
                                    // The load runs on a pool thread. On success isReleaseLater
                                    // stays true, so btnLoad keeps the state set by
                                    // SetLoadButtonStatus during the refresh instead of being
                                    // re-enabled here.
                                    await Task.Run(async () =>
                                    {
                                        _logger?.LogInformation("加载任务开始");
                                        try
                                        {
                                            isReleaseLater = await LoadProduct(curIndex);
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger?.LogInformation("加载任务异常");
                                            var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                                            Debug.WriteLine(msgLog);
                                            _logger.LogError(msgLog);
                                            await RefreshProduct();
                                            this.ShowMsg(string.Format(ProductResources.StrTipsLoadError, ex.Message), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                        }
                                        finally
                                        {
                                            _logger?.LogInformation("加载任务结束");
                                        }
                                    });
                                }
                            }
                            else
                            {
                                isShowSelect = true;
                            }
                            break;
                        case "btnDelete":
                            if (curIndex > -1)
                            {
                                // The loaded recipe cannot be deleted; the user gets a message and
                                // nothing is saved.
                                if (productInfos[curIndex].State == StateValue_Loaded)
                                {
                                    this.ShowMsg(string.Format(ProductResources.StrTipsLoadedCannotDelete, productInfos[curIndex].Name), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    _logger?.LogInformation("当前配方不能删除。");
                                }
                                else
                                {
                                    var resDel = this.ShowMsg(string.Format(ProductResources.StrTipsDeleteConfirm, productInfos[curIndex].Name), ProductResources.StrTipsTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (resDel == DialogResult.Yes)
                                    {
                                        await Task.Run(async () =>
                                        {
                                            var productInfo = new ProductInfo(productInfos[curIndex]);
                                            var canDelete = OnBeforeDelete?.Invoke(productInfo);

                                            _logger?.LogInformation($"点胶事件返回: OnBeforeDelete({canDelete})");

                                            // A veto from OnBeforeDelete ends the branch silently,
                                            // and isReleaseLater stays false so the finally block
                                            // re-enables the button.
                                            if (OnBeforeDelete == null || (canDelete.HasValue && canDelete.Value))
                                            {
                                                isReleaseLater = true;
                                                // Soft delete in memory, saved without a version
                                                // increase. SetLog then sees State 9 and writes the
                                                // delete log under DeleteUserId.
                                                productInfos[curIndex]!.State = StateValue_Deleted;
                                                productInfos[curIndex]!.DeleteTime = DateTime.Now;
                                                productInfos[curIndex]!.DeleteUserId = UserName;
                                                await Task.Run(async () =>
                                                {
                                                    try
                                                    {
                                                        await await SaveProductAsync(productInfos[curIndex], false).ContinueWith(async (x) =>
                                                        {
                                                            if (x.Result)
                                                            {
                                                                await SetLog(productInfos[curIndex]!.Id);

                                                                OnAfterDelete?.Invoke(productInfo);
                                                                _logger?.LogInformation("触发点胶事件: OnAfterDelete");

                                                                await RefreshProduct();
                                                            }
                                                            else
                                                            {
                                                                SaveLog(new ProductLog_row()
                                                                {
                                                                    ProductRowId = productInfos[curIndex]!.Id,
                                                                    User = UserName,
                                                                    Log = string.Format(ProductResources.StrLogFormatDeleteError, productInfos[curIndex]!.ProductId, productInfos[curIndex]!.Name),
                                                                });
                                                            }
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                                                        Debug.WriteLine(msgLog);
                                                        _logger.LogError(msgLog);
                                                        await RefreshProduct();
                                                        this.ShowMsg(string.Format(ProductResources.StrTipsDeleteError, ex.Message), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                                    }
                                                    finally
                                                    {
                                                        // This inner finally restores the cursor and
                                                        // btnDelete, because isReleaseLater told the outer
                                                        // finally to leave them alone.
                                                        this.SetCursor(Cursors.Default);
                                                        this.btnDelete.BeginInvoke(() =>
                                                        {
                                                            btnDelete.Enabled = true; // 恢复按钮状态
                                                        });
                                                    }
                                                });
                                            }
                                        });
                                    }
                                    else
                                    {
                                        _logger?.LogInformation("对话框用户取消删除。");
                                    }
                                }
                            }
                            else
                            {
                                isShowSelect = true;
                            }

                            break;
                        case "btnCreate":
                            // Enters create mode: clears the Guid box, defaults the data source to
                            // the current recipe, and calls SetLog(0), which clears Before and
                            // sets curProId to 0. That call finishes at once because it reaches no
                            // await.
                            btnSave.Tag = 1;
                            txtGuid.Text = "";
                            rdoCurrentRecipe.Checked = true;
                            SetLog(0);
                            break;
                        case "btnUpdate":
                            if (curIndex > -1)
                            {
                                if (productInfos[curIndex].State == StateValue_Loaded)
                                {
                                    this.ShowMsg(string.Format(ProductResources.StrTipsLoadedCannotEdit, productInfos[curIndex].Name), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    _logger?.LogInformation("当前配方不能修改。");
                                }
                                else
                                {
                                    // Enters update mode. SetLog with the row's Id stores the row
                                    // as read from the database in Before, so the update log can
                                    // compare it after the save.
                                    btnSave.Tag = 2;
                                    SetLog(productInfos[curIndex].Id);
                                }
                            }
                            else
                            {
                                isShowSelect = true;
                            }
                            break;
                        case "btnSave":
                            isReleaseLater = true;
                            // Tag 1 means create mode, anything else here means update mode. Both
                            // branches re-enable Save and Cancel in their own finally blocks.
                            if ((int)btnSave.Tag == 1)
                            {
                                #region 新增记录
                                // New records go after the highest Sort in the shown list and
                                // start at version 1.
                                var sort = GetSort();
                                var newProductInfo = new Product_row()
                                {
                                    ProductId = txtProductId.Text,
                                    Name = txtName.Text,
                                    Remark = txtRemark.Text,
                                    Sort = sort,
                                    UpdateTime = DateTime.Now,
                                    CreateUserId = UserName,
                                    UpdateUserId = UserName,
                                    VersionSequenceNumber = 1,
                                };

                                // "Copy from selected" takes the Data array that ShowDataDetail
                                // stored in the radio button's Tag; otherwise the current recipe's
                                // Data is used. Either way the array is assigned without copying,
                                // and missing data is only logged before creation goes on.
                                if (rdoCurrentSelected.Checked)
                                {
                                    if (rdoCurrentSelected.Tag == null)
                                    {
                                        var tmpStr = ProductResources.StrLogFormatSelectedRowNull;
                                        Debug.WriteLine(tmpStr);
                                        _logger.LogError(tmpStr);
                                    }
                                    else
                                    {
                                        newProductInfo.Data = (byte[])rdoCurrentSelected.Tag;
                                    }
                                }
                                else
                                {
                                    if (_curProductInfo == null)
                                    {
                                        var tmpStr = ProductResources.StrLogFormatSelectedRecipeNull;
                                        Debug.WriteLine(tmpStr);
                                        _logger.LogError(tmpStr);
                                    }
                                    else
                                    {
                                        if (_curProductInfo.Data == null)
                                        {
                                            var tmpStr = string.Format(ProductResources.StrLogFormatSelectedRecipeDataNull, _curProductInfo!.Id, _curProductInfo!.ProductId);
                                            Debug.WriteLine(tmpStr);
                                            _logger.LogError(tmpStr);
                                        }

                                        newProductInfo.Data = _curProductInfo.Data;
                                    }
                                }

                                // Cancel is disabled on the UI thread while the create runs on a
                                // pool thread, so edit mode cannot be left halfway through.
                                await Task.Run(async () =>
                                {
                                    this.btnCancel.BeginInvoke(() =>
                                    {
                                        btnCancel.Enabled = false;
                                    });
                                    try
                                    {
                                        await CreateProduct(newProductInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                                        Debug.WriteLine(msgLog);
                                        _logger.LogError(msgLog);
                                        await RefreshProduct();
                                        this.ShowMsg(string.Format(ProductResources.StrSaveFailed, ex.Message), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    }
                                    finally
                                    {
                                        this.SetCursor(Cursors.Default);
                                        this.btnSave.BeginInvoke(() =>
                                        {
                                            btnSave.Enabled = true;
                                        });
                                        this.btnCancel.BeginInvoke(() =>
                                        {
                                            btnCancel.Enabled = true;
                                        });
                                    }
                                });
                                #endregion
                            }
                            else
                            {
                                // Code and name are read on the UI thread before the worker
                                // starts.
                                var updateProductId = txtProductId.Text;
                                var updateName = txtName.Text;
                                await Task.Run(async () =>
                                {
                                    this.btnCancel.BeginInvoke(() =>
                                    {
                                        btnCancel.Enabled = false;
                                    });
                                    try
                                    {
                                        await UpdateProduct(curIndex, updateProductId, updateName);
                                    }
                                    catch (Exception ex)
                                    {
                                        var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                                        Debug.WriteLine(msgLog);
                                        _logger.LogError(msgLog);
                                        await RefreshProduct();
                                        this.ShowMsg(string.Format(ProductResources.StrSaveFailed, ex.Message), ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    }
                                    finally
                                    {
                                        this.SetCursor(Cursors.Default);
                                        this.btnSave.BeginInvoke(() =>
                                        {
                                            btnSave.Enabled = true;
                                        });
                                        this.btnCancel.BeginInvoke(() =>
                                        {
                                            btnCancel.Enabled = true;
                                        });
                                    }
                                });
                            }
                            break;
                        case "btnCancel":
                            // SetLog(-1) clears the Before snapshot and sets curProId to -1. The
                            // refresh then shows the stored values again in place of the edited
                            // ones.
                            await SetLog(-1);
                            btnSave.Tag = 0;//cancel
                            await RefreshProduct();
                            break;
                    }

                    // Load, delete and update without a selected row end here with the "please
                    // select" message.
                    if (isShowSelect)
                    {
                        this.ShowMsg(ProductResources.StrTipsSelectPlease, ProductResources.StrTipsTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }

                    // Applied after every button, so the boxes and buttons always follow
                    // btnSave.Tag as it stands at the end of the click.
                    EditMode();
                }
                catch (Exception ex)
                {
                    var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                    Debug.WriteLine(msgLog);
                    _logger?.LogError(msgLog);
                }
                finally
                {
                    // A load that succeeded or a started save or delete leave isReleaseLater true;
                    // other paths re-enable the button and reset the cursor here.
                    Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} ButtonClick:{btn.Name} finished.");
                    if (!isReleaseLater)
                    {
                        btn.Enabled = true;
                        this.SetCursor(Cursors.Default);
                    }
                }
            }
        }

        /// <summary>
        /// 获取当前最大号排序
        /// </summary>
        /// <returns></returns>
        private int GetSort()
        {
            // Example: Sort values [1,2,5] give 6, and an empty list gives 1 (Count + 1). Only the
            // shown list is used, which may be filtered by the last search.
            var sort = productInfos.Count + 1;
            if (productInfos.Count > 0)
            {
                sort = productInfos.Select(x => x.Sort).Max() + 1;
            }

            return sort;
        }
        #endregion

        #region 测试代码
        private void DvMain_CellClick(object? sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Falls back to the clicked row index when the grid has no current row yet, then
                // shows that row's detail and button rights.
                var curIndex = GetCurrentRowIndex(this.dvMain);
                if (curIndex == -1 && e.RowIndex != -1)
                {
                    curIndex = e.RowIndex;
                }

                if (curIndex > -1 && productInfos != null && productInfos.Count > curIndex)
                {
                    ShowDataDetail(productInfos[curIndex]);
                    SetLoadButtonStatus();
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        private void tlpProductParameters_Resize(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stored copy of a record taken when update mode starts; SetLog compares it with the saved
        /// row to write the change log and then clears it.
        /// </summary>
        private Product_row? Before { get; set; }

        /// <summary>
        /// Writes one log entry through the log control and, unless refreshUI is false, reloads the
        /// panel for the grid's current row. Nothing happens without a log control, and several
        /// callers do not await it.
        /// </summary>
        public async Task SaveLog(ProductLog_row logInf, bool refreshUI = true)
        {
            if (ucProductLogs != null)
            {
                await ucProductLogs.SaveLogAsync(logInf).ContinueWith((x) =>
                {
                    _logger?.LogInformation($"SaveLog ContinueWith refreshUI:{refreshUI}");
                    if (refreshUI) // 编辑时查看其他配方的记录需要保持不刷新，以免被强制显示成编辑记录。
                        RefreshLogs();
                });
            }
        }

        /// <summary>
        /// 同时刷新日志记录的方法。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<string?> SetLog(long id)
        {
            // Keeps the edit log in step with the id passed in. -1 or 0 clears Before; a deleted
            // row writes a delete log; a first call after create mode writes a create log;
            // otherwise the first call stores Before and the next with the same Id writes the
            // update diff.
            string? logDetail = default;
            switch (id)
            {
                case -1:
                case 0:
                    Before = null;
                    break;
                default:
                    // Reads the row by Id without the deleted filter, so a just-deleted record is
                    // still found and its deletion is logged.
                    var (dat, datCount) = await _productManager.GetListAndCountAsync(x => x.Id == id, x => x.OrderBy(y => y.Sort));

                    if (datCount > 0)
                    {
                        var product = dat.FirstOrDefault();
                        // 编辑前赋值
                        if (product.State == StateValue_Deleted)
                        {
                            logDetail = string.Format(ProductResources.StrLogFormatDelete, product.ProductId, product.Name);
                            await ucProductLogs.SaveLogAsync(new ProductLog_row()
                            {
                                ProductRowId = product.Id,
                                Log = logDetail,
                                User = product.DeleteUserId
                            }).ContinueWith((x) => { RefreshLogs(); });
                            // After a deletion curProId becomes -1, so no later call is taken for
                            // create mode.
                            Before = null;
                            id = -1;
                        }
                        else
                        {
                            //新增后立即赋值
                            if (Before == null)
                            {
                                // curProId 0 marks create mode set by btnCreate. Any other
                                // previous id means this call opens update mode and only stores
                                // the row.
                                if (curProId == 0)
                                {
                                    logDetail = string.Format(ProductResources.StrLogFormatCreate, product.ProductId, product.Name);
                                    await ucProductLogs.SaveLogAsync(new ProductLog_row()
                                    {
                                        ProductRowId = product.Id,
                                        Log = logDetail,
                                        User = UserName,
                                    }).ContinueWith((x) => { RefreshLogs(); });
                                }
                                else
                                    Before = product;
                            }
                            else
                            {
                                // The diff is written only for the same Id that opened update
                                // mode; Before is cleared in the log continuation so the next edit
                                // starts fresh.
                                if (Before.Id == id && ucProductLogs != null)
                                {
                                    logDetail = LogChangedDetail(Before, product, ProductResources.StrLogFormatUpdate);
                                    await ucProductLogs.SaveLogAsync(new ProductLog_row()
                                    {
                                        ProductRowId = product.Id,
                                        Log = logDetail,
                                        User = UserName,
                                    }).ContinueWith((x) => { RefreshLogs(); Before = null; });
                                }
                            }
                        }
                    }

                    break;
            }

            curProId = id;
            return logDetail;
        }

        /// <summary>
        /// Starts from the format filled with the old code and name, then appends each changed
        /// field. Example: Name "Top" to "Top2" and Data from 100 to 120 bytes adds "
        /// Name:Top-&gt;Top2 DataLength:100-&gt;120"; equal lengths with different bytes add "
        /// DataChanged.".
        /// </summary>
        private string LogChangedDetail(Product_row before, Product_row after, string formatStr)
        {
            var logDetail = string.Format(formatStr, before.ProductId, before.Name);
            if (before.ProductId != after.ProductId)
            {
                logDetail += " ProductId:" + before.ProductId + "->" + after.ProductId;
            }
            if (before.Name != after.Name)
            {
                logDetail += " Name:" + before.Name + "->" + after.Name;
            }
            if (before.Remark != after.Remark)
            {
                logDetail += " Remark:" + before.Remark + "->" + after.Remark;
            }

            var oLen = 0;
            var nLen = 0;
            if (before.Data != null)
            {
                oLen = before.Data.Length;
            }

            if (after.Data != null)
            {
                nLen = after.Data.Length;
            }

            if (oLen != nLen)
            {
                logDetail += string.Format(" DataLength:{0}->{1}", oLen, nLen);
            }
            else
            {
                if (!IsDataSame(before.Data, after.Data))
                {
                    logDetail += " DataChanged.";
                }
            }
            return logDetail;
        }

        /// <summary>
        /// Default that the constructor replaces with the configured auto-save period.
        /// </summary>
        private uint _saveInterval = 60000;
        public uint SaveInterval
        {
            get
            {
                return _saveInterval;
            }
            set
            {
                // Only a new value rebuilds anything. The old timer is detached, stopped and
                // disposed before a new one starts with the new interval; with no timer yet, only
                // the value is stored.
                if (value != _saveInterval)
                {
                    if (_saveTimer != null)
                    {
                        _saveTimer.Elapsed -= SaveTimer_Elapsed;
                        _saveTimer.Stop();
                        _saveTimer.Dispose();
                    }
                    _saveInterval = value;
                    if (_saveTimer != null)
                    {
                        _saveTimer = new SingleExecutionTimer(this._saveInterval);
                        _saveTimer.Elapsed += SaveTimer_Elapsed;
                        _saveTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Auto-saves the current recipe when its in-memory copy differs from the stored row. The
        /// handler detaches itself before the check so overlapping ticks do not run it twice, and
        /// each finishing branch attaches it again.
        /// </summary>
        private async void SaveTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            try
            {
                if (_curProductInfo != null)
                {
                    _saveTimer!.Elapsed -= SaveTimer_Elapsed;
                    await await GetProductRowByIdAsync(_curProductInfo.Id).ContinueWith(async (x) =>
                    {
                        if (x.Result == null)
                        {
                            _saveTimer!.Elapsed += SaveTimer_Elapsed;
                        }
                        else
                        {
                            // The stored row is cloned and the in-memory recipe applied to the
                            // clone, so IsProductSame compares the stored state with what the
                            // dispensing program holds now.
                            var before = x.Result;
                            var after = new Product_row();
                            ProductClone(before, after);

                            _curProductInfo.ToProduct_row(after);

                            if (IsProductSame(before, after))
                            {
                                _saveTimer!.Elapsed += SaveTimer_Elapsed;
                            }
                            else
                            {
                                await await SaveProductRow(after, before).ContinueWith(async (y) =>
                                {
                                    // After saving, the list is refreshed with the current search
                                    // text so the grid keeps its filter.
                                    await RefreshProduct(this.txtQueryWords.Text);

                                    _saveTimer!.Elapsed += SaveTimer_Elapsed;
                                });
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger.LogError(msgLog);
            }
        }

        /// <summary>
        /// Walks up the parent chain: a control counts as visible only if it and every parent have
        /// a handle and are visible. A null control ends the walk as true, and hidden names are
        /// written to the debug output.
        /// </summary>
        private bool IsVisible(Control control)
        {
            bool ret = true;
            try
            {
                if (control != null)
                {
                    ret = control.IsHandleCreated && control.Visible && IsVisible(control.Parent);
                    if (!ret)
                        Debug.Write(control.Name + " ");
                }
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
            }

            return ret;
        }

        /// <summary>
        /// Stamps time and user, saves with a version increase, logs an auto-save diff and backs up
        /// the previous row when AutoBackup is on. Returns true only when the save succeeded; the
        /// continuation sets ret before the await ends.
        /// </summary>
        private async Task<bool> SaveProductRow(Product_row after, Product_row before)
        {
            bool ret = false;
            after.UpdateTime = DateTime.Now;
            after.UpdateUserId = UserName;

            await SaveProductAsync(after).ContinueWith((x) =>
            {
                if (x.Result)
                {
                    ret = true;
                    var logDetail = LogChangedDetail(before, after, ProductResources.StrLogFormatSaveAuto);
                    Debug.WriteLine(logDetail);

                    _ = SaveLog(new ProductLog_row()
                    {
                        ProductRowId = after.Id,
                        User = UserName,
                        Log = logDetail
                    });

                    if (IsAutoBackup)
                    {
                        _ = BackupBLL.SaveBackupAsync(_productBackupManager, before, logDetail, _logger).ContinueWith(y =>
                        {
                            if (!y.Result)
                            {
                                _logger?.LogError("备份失败！" + logDetail);
                            }
                        });
                    }
                }
                else
                {
                    // A failed save writes an auto-save error log and returns false; no backup is
                    // made.
                    SaveLog(new ProductLog_row()
                    {
                        ProductRowId = after.Id,
                        User = UserName,
                        Log = string.Format(ProductResources.StrLogFormatAutoSaveError, after.ProductId, after.Name)
                    });
                }
            });

            return ret;
        }

        public static void SetHintText(Control control, string text)
        {
            // Sends the edit control's cue-banner message, which shows grey hint text while the
            // box is empty. Reading Handle creates the box's window if it does not exist yet.
            const int EM_SETCUEBANNER = 5377;
            try
            {
                SendMessage(control.Handle, EM_SETCUEBANNER, 0, text);
            }
            catch (DllNotFoundException)
            {
                // Without user32.dll (Mono off Windows) the boxes simply show no hint.
            }
        }

        /// <summary>
        /// Called on load and after each language change so the hints follow ProductResources'
        /// culture.
        /// </summary>
        private void SetHintText()
        {
            SetHintText(txtQueryWords, ProductResources.StrHintTxtQueryWords);
            SetHintText(txtProductId, ProductResources.StrHintTxtProductId);
            SetHintText(txtName, ProductResources.StrHintTxtProductName);
            SetHintText(txtRemark, ProductResources.StrHintTxtRemark);
        }

        /// <summary>
        /// Runs on every language change. The work is marshalled to the UI thread with Invoke; the
        /// async lambda becomes an async void Action, so Invoke returns at its first await.
        /// </summary>
        private void OnLanguageChanged(object? sender, string e)
        {
            try
            {
                if (!IsHandleCreated || IsDisposed)
                    return;

                this.Invoke(new Action(async () =>
                {
                    this.SetLanguage(e);
                    // ProductResources must switch culture before the strings below are read
                    // again, so hints, header, loaded state names and messages come in the new
                    // language.
                    ProductResources.Culture = new System.Globalization.CultureInfo(e.ToDesignedCultureInfoName());

                    // Any edit in progress is dropped and the form returns to browse mode.
                    if (btnSave.Tag != null && (int)btnSave.Tag > 0)
                    {
                        btnSave.Tag = 0;
                        EditMode();
                    };

                    this.SetHintText();

                    dvMain.TopLeftHeaderCell.Value = ProductResources.StrTableOrderNum;

                    // The list is reloaded synchronously, then refreshed, so loaded rows get the
                    // state name in the new language and the grid is rebuilt.
                    LoadProducts();
                    await RefreshProduct();
                }));
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                _logger?.LogError(msgLog);
            }
        }
        #endregion
    }
}
