/*
 * UI tests for the recipe list and the backup list. Each test seeds rows through the host's
 * repositories and shows the controls. It drives them through private fields and handlers reached
 * by reflection, and answers modal dialogs from timers. It then checks the grid rows, the texts
 * collected in host.Messages, and the rows read back from the database. Drive has to be armed
 * before the click that opens a modal dialog, because that click blocks until the dialog closes.
 */
using Garretor.Product.Entities;
using Garretor.Product.UI.Forms;
using Garretor.Product.UI.UserControls.Backup;
using Mono.Data.Sqlite;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Garretor.Product.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// Instance-private lookup for the grid handlers the tests call directly, such as the
        /// count-link click and the cell double-click.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Every item box of the revert dialog. Choose sets each one, so no test depends on which
        /// boxes start ticked. Ticking only checkBox1 reverts the remark alone, as a later test
        /// checks.
        /// </summary>
        private static readonly string[] _itemBoxes = { "chbProductID", "chbProductName", "checkBox1", "chbProductDT", "chbProductHR", "chbSaveTime", "chbLoadTime" };

        /// <summary>
        /// Creation and update time are both set to created, so that argument fixes the order of
        /// the seeded recipes. The insert result is nullable, hence the !.
        /// </summary>
        private static async Task<Product_row> AddProductAsync(TestHost host, string productId, DateTime created, string name = "new", string remark = "new remark", byte[]? data = null)
        {
            return (await host.Products.InsertProductAsync(new Product_row { ProductId = productId, Name = name, Remark = remark, Data = data, CreationTime = created, UpdateTime = created }))!;
        }

        /// <summary>
        /// Each field differs from what AddProductAsync writes: Name old/new, Remark, Data {1},
        /// creation three days earlier and update two days earlier. After a revert, every stored
        /// field therefore shows whether it came from the backup.
        /// </summary>
        private static Task<ProductBackup_row> AddBackupAsync(TestHost host, Product_row product, DateTime time, string note, string user = "tester", long logId = 0)
        {
            return host.Backups.InsertAsync(new ProductBackup_row
            {
                ProductRowId = product.Id,
                ProductId = product.ProductId,
                ProductCreationTime = product.CreationTime.AddDays(-3),
                Name = "old",
                Remark = "old remark",
                Data = new byte[] { 1 },
                BackupTime = time,
                BackupLog = note,
                BackupUserId = user,
                ProductLogRowId = logId,
                UpdateTime = product.UpdateTime.AddDays(-2),
                CreationTime = time,
            });
        }

        /// <summary>
        /// Blocks on the query and fails unless exactly one row has the id. It reads the database,
        /// not the grid.
        /// </summary>
        private static Product_row Stored(TestHost host, long id)
        {
            return host.Products.GetListAndCountAsync(x => x.Id == id, null!).Result.Item1.Single();
        }

        private static List<ProductBackup_row> StoredBackups(TestHost host, long productRowId)
        {
            // All backups stored for one recipe row, whichever list shows them.
            return host.Backups.GetListAndCountAsync(x => x.ProductRowId == productRowId, null!).Result.Item1;
        }

        /// <summary>
        /// Makes the database refuse every INSERT or UPDATE on a table, as a full or locked file does.
        /// </summary>
        private static void Refuse(TestHost host, string statement, string table)
        {
            // A separate connection to the same file adds a BEFORE trigger that aborts each
            // matching statement with 'refused'. The trigger lasts for the rest of the test. Its
            // name is built from the statement alone, so one INSERT and one UPDATE refusal can
            // coexist, but a second refusal of the same kind would clash.
            using (var connection = new SqliteConnection("Data Source=" + host.DbPath))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = $"CREATE TRIGGER \"refuse{statement}\" BEFORE {statement} ON \"{table}\" BEGIN SELECT RAISE(ABORT, 'refused'); END";
                command.ExecuteNonQuery();
            }
        }

        private static DataGridView Grid(Control list)
        {
            // Both list controls keep their grid in a field named dvData.
            return TestHost.Field<DataGridView>(list, "dvData");
        }

        private static List<T> Items<T>(Control list)
        {
            // Reads the bound object of every row in display order. A row bound to another type
            // makes the cast throw.
            return Grid(list).Rows.Cast<DataGridViewRow>().Select(r => (T)r.DataBoundItem).ToList();
        }

        private static void Click(Control owner, string button)
        {
            TestHost.Field<Button>(owner, button).PerformClick();
        }

        private static void Select(Control list, int row)
        {
            var grid = Grid(list);
            // Making a cell current selects its row for the buttons that act on the current row.
            // Column 2 is the same cell the double-click calls name.
            grid.CurrentCell = grid.Rows[row].Cells[2];
        }

        /// <summary>
        /// Shows the recipe list and the backup list joined by example/Program.cs,
        /// and waits until the recipe list shows the given number of rows.
        /// </summary>
        private static async Task<(UcProductList, UcBackupList)> ShowBackupPagesAsync(TestHost host, int rows)
        {
            var page = new Panel();
            // Builds both pages the way the example program joins them, so the tests exercise that
            // wiring.
            var (productList, backupList) = Garretor.Product.Example.Program.AddBackupPages(page);
            host.Show(page);
            // Rows arrive after the control is shown, so the count is polled rather than read at
            // once.
            await TestHost.Until(() => Grid(productList).Rows.Count == rows);
            return (productList, backupList);
        }

        /// <summary>
        /// Clicks the backup-count link of a recipe row and waits for its backups.
        /// </summary>
        private static async Task OpenBackupsAsync(UcProductList productList, UcBackupList backupList, int row, int backups)
        {
            // Calls the private content-click handler as a click on column 7 of the given row, the
            // backup-count link. The wait then needs the backup list shown, the recipe list
            // hidden, and the expected number of backups.
            typeof(UcProductList).GetMethod("dvData_CellContentClick", Private)!
                .Invoke(productList, new object[] { Grid(productList), new DataGridViewCellEventArgs(7, row) });
            await TestHost.Until(() => backupList.Visible && !productList.Visible && Grid(backupList).Rows.Count == backups);
        }

        /// <summary>
        /// Waits on the message loop for a modal form that matches and then acts on it once; used
        /// for the revert dialog (ShowDialog) and message boxes that must not be answered OK.
        /// </summary>
        private static System.Windows.Forms.Timer Drive(Func<Form, bool> match, Action<Form> act)
        {
            // A forms timer ticks on the message loop that a modal ShowDialog or MessageBox keeps
            // pumping. It can therefore reach the dialog while the click that opened it is still
            // blocked.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form != null)
                {
                    // Stopped before act, so the act runs once even if the form stays open through
                    // more ticks.
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
            // Returned so that a caller whose dialog never appears can dispose it.
            return timer;
        }

        /// <summary>
        /// Ticks exactly the given item boxes of the revert dialog and sets "back up first".
        /// </summary>
        private static void Choose(Form dialog, bool saveFirst, params string[] boxes)
        {
            var confirm = TestHost.Field<UcBackupConfirm>(dialog, "ucBackupConfirm");
            foreach (var box in _itemBoxes)
            {
                // Boxes that are not named are unticked explicitly; with no names given, every box
                // ends unticked.
                TestHost.Field<CheckBox>(confirm, box).Checked = boxes.Contains(box);
            }
            TestHost.Field<CheckBox>(confirm, "chbSaveBeforeRevert").Checked = saveFirst;
        }

        private static void Press(Form dialog, string button)
        {
            // The dialog's buttons sit on its UcBackupConfirm, not on the form itself.
            Click(TestHost.Field<UcBackupConfirm>(dialog, "ucBackupConfirm"), button);
        }

        [Fact]
        public void ProductList_ShowsRecipesWithBackupCountsAndRefreshes()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var now = DateTime.Now;
                    // A is older than B, so the newest-first list shows B1 above A1. Both A
                    // backups go through BackupBLL.
                    var a = await AddProductAsync(host, "A1", now.AddHours(-2));
                    var b = await AddProductAsync(host, "B1", now.AddHours(-1));
                    Assert.True(await BackupBLL.SaveBackupAsync(host.Backups, a, "one", null));
                    Assert.True(await BackupBLL.SaveBackupAsync(host.Backups, a, "two", null));

                    var (productList, _) = await ShowBackupPagesAsync(host, 2);
                    await TestHost.Until(() => Items<Product_view>(productList).Any(x => x.BackupCount == 2));
                    Assert.Equal(new[] { "B1", "A1" }, Items<Product_view>(productList).Select(x => x.ProductId));
                    // SN numbers the shown rows from 1 in display order.
                    Assert.Equal(new[] { 1, 2 }, Items<Product_view>(productList).Select(x => x.SN));
                    // The count cell holds boxed longs, so the expected values must be 0L and 2L;
                    // boxed ints would not compare equal.
                    Assert.Equal(new object[] { 0L, 2L }, Grid(productList).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colBackupCount"].Value));

                    await BackupBLL.SaveBackupAsync(host.Backups, b, "three", null);
                    await AddProductAsync(host, "C1", now);
                    Click(productList, "btnRefresh");
                    // After refresh the new C1, created now, leads, and B1's count rises from 0 to
                    // 1.
                    await TestHost.Until(() => Items<Product_view>(productList).Select(x => x.ProductId + ":" + x.BackupCount).SequenceEqual(new[] { "C1:0", "B1:1", "A1:2" }));
                });
            }
        }

        [Fact]
        public void BackupList_OpensFromTheCountLinkNewestFirstWithUsersAndNotes_RefreshesAndReturns()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var now = DateTime.Now;
                    var a = await AddProductAsync(host, "A1", now.AddDays(-2));
                    var b = await AddProductAsync(host, "B1", now.AddDays(-1));
                    var log = await host.Logs.InsertAsync(new ProductLog_row { ProductRowId = a.Id, User = "tester", Log = "note from the log" });
                    // A gets three backups and B gets one. The middle A backup names user ghost
                    // and points at a log row.
                    await AddBackupAsync(host, a, now.AddHours(-2), "oldest");
                    await AddBackupAsync(host, a, now.AddHours(-1), "backup note", "ghost", log.Id);
                    await AddBackupAsync(host, b, now.AddMinutes(-30), "of B1");
                    Assert.True(await BackupBLL.SaveBackupAsync(host.Backups, a, "newest", null));

                    var (productList, backupList) = await ShowBackupPagesAsync(host, 2);
                    // Row 1 is A1, since B1 is newer and comes first.
                    await OpenBackupsAsync(productList, backupList, 1, 3);
                    var shown = Items<ProductBackup_view>(backupList);
                    // Newest first. The backup tied to a log shows the log text instead of its own
                    // note. User ghost yields no user name, while tester does. B1's backup is left
                    // out.
                    Assert.Equal(new[] { "newest", "note from the log", "oldest" }, shown.Select(x => x.Log));
                    Assert.Equal(new[] { "tester", null, "tester" }, shown.Select(x => x.BackupUserName));
                    Assert.Equal(new[] { 1, 2, 3 }, shown.Select(x => x.SN));
                    Assert.All(shown, x => Assert.Equal(a.Id, x.ProductRowId));

                    // Dated a minute ahead, so after refresh it is the first of four rows.
                    await AddBackupAsync(host, a, now.AddMinutes(1), "added");
                    Click(backupList, "btnRefresh");
                    await TestHost.Until(() => Grid(backupList).Rows.Count == 4 && Items<ProductBackup_view>(backupList)[0].Log == "added");

                    Click(backupList, "btnReturn");
                    await TestHost.Until(() => !backupList.Visible && productList.Visible);
                    // Back on the recipe list, A1's count has risen to four.
                    await TestHost.Until(() => Items<Product_view>(productList).Single(x => x.Id == a.Id).BackupCount == 4);
                });
            }
        }

        [Fact]
        public void Revert_TakesTheChosenFieldsAfterBothConfirmationsAndBacksUpFirst()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // Product data {2} against backup data {1} tells which bytes end up stored.
                    var a = await AddProductAsync(host, "A1", DateTime.Now.AddDays(-1), data: new byte[] { 2 });
                    var backup = await AddBackupAsync(host, a, DateTime.Now, "old version");
                    var (productList, backupList) = await ShowBackupPagesAsync(host, 1);
                    await OpenBackupsAsync(productList, backupList, 0, 1);
                    Select(backupList, 0);

                    // OK answers the first confirmation message; Drive then handles the item
                    // dialog.
                    host.Answer(DialogResult.OK);
                    Drive(f => f is FormBackupConfirm, dialog =>
                    {
                        Choose(dialog, true, "chbProductName", "chbProductDT", "chbProductHR");
                        Press(dialog, "btnConfirm");
                    });
                    Click(backupList, "btnRevert");
                    await TestHost.Until(() => host.Messages.Contains("回退成功!"));

                    // The first message is the confirmation asked before the dialog opens.
                    Assert.StartsWith("确定要回退到", host.Messages[0]);
                    var reverted = Stored(host, a.Id);
                    // The three chosen boxes bring back Name, the backup's product creation time,
                    // and Data. The recipe id, remark and update time stay as they were.
                    Assert.Equal(("old", backup.ProductCreationTime.Ticks), (reverted.Name, reverted.CreationTime.Ticks));
                    Assert.Equal(new byte[] { 1 }, reverted.Data);
                    Assert.Equal(("A1", "new remark", a.UpdateTime.Ticks), (reverted.ProductId, reverted.Remark, reverted.UpdateTime.Ticks));
                    // Backing up first adds one more backup, which holds the pre-revert name and
                    // data.
                    var before = Assert.Single(StoredBackups(host, a.Id), x => x.Id != backup.Id);
                    Assert.Equal(("回退前备份", "new"), (before.BackupLog, before.Name));
                    Assert.Equal(new byte[] { 2 }, before.Data);
                });
            }
        }

        [Fact]
        public void Revert_IsRefusedWithoutChosenItemsLeavesTheRecipeWhenCancelledAndSkipsTheBackupWhenUnticked()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = await AddProductAsync(host, "A1", DateTime.Now.AddDays(-1));
                    await AddBackupAsync(host, a, DateTime.Now, "old version");
                    var (productList, backupList) = await ShowBackupPagesAsync(host, 1);
                    await OpenBackupsAsync(productList, backupList, 0, 1);
                    Select(backupList, 0);

                    // Cancelling the first confirmation opens no dialog.
                    var dialogOpened = false;
                    // The confirmation box is found by its type name and answered with Cancel,
                    // which closes it. The dialog driver is disposed after the click, since it
                    // should never fire.
                    var cancelBox = Drive(f => f.GetType().Name.Contains("MessageBox"), box => box.DialogResult = DialogResult.Cancel);
                    using (Drive(f => f is FormBackupConfirm, dialog => { dialogOpened = true; Press(dialog, "btnCancel"); }))
                    {
                        Click(backupList, "btnRevert");
                    }
                    cancelBox.Dispose();
                    Assert.False(dialogOpened);

                    // Nothing ticked is refused and the dialog stays open; its Cancel reverts nothing.
                    host.Answer(DialogResult.OK);
                    var stillOpen = false;
                    Drive(f => f is FormBackupConfirm, dialog =>
                    {
                        Choose(dialog, true);
                        Press(dialog, "btnConfirm");
                        // Read between the two presses: after a refused confirm, the dialog is
                        // still open.
                        stillOpen = dialog.Visible;
                        Press(dialog, "btnCancel");
                    });
                    // The click returns only once the dialog closes, so the flag is already set
                    // when it is checked.
                    Click(backupList, "btnRevert");
                    Assert.True(stillOpen);
                    Assert.Equal("请选择最少一个回退项!", host.Messages.Last());
                    // Neither name nor remark changed.
                    Assert.Equal(("new", "new remark"), (Stored(host, a.Id).Name, Stored(host, a.Id).Remark));

                    // Without "back up first" only the chosen field changes and no backup is added.
                    Drive(f => f is FormBackupConfirm, dialog =>
                    {
                        // Only checkBox1, without backing up first: the remark reverts, the name
                        // stays, and the backup count stays at one.
                        Choose(dialog, false, "checkBox1");
                        Press(dialog, "btnConfirm");
                    });
                    Click(backupList, "btnRevert");
                    await TestHost.Until(() => host.Messages.Contains("回退成功!"));
                    Assert.Equal(("new", "old remark"), (Stored(host, a.Id).Name, Stored(host, a.Id).Remark));
                    Assert.Single(StoredBackups(host, a.Id));
                    // With the confirmation prompts filtered out, only the refusal and the success
                    // remain, in that order.
                    Assert.Equal(new[] { "请选择最少一个回退项!", "回退成功!" }, host.Messages.Where(x => !x.StartsWith("确定要回退到")));
                });
            }
        }

        [Fact]
        public void RevertDataAsync_ReportsAMissingRecordNothingToChangeOrAFailedWrite()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = await AddProductAsync(host, "A1", DateTime.Now.AddDays(-1));
                    var backup = await AddBackupAsync(host, a, DateTime.Now, "old version");
                    var (productList, _) = await ShowBackupPagesAsync(host, 1);
                    host.Answer(DialogResult.OK);

                    // Calls the revert directly, first with a missing backup id and then with a
                    // missing recipe id. The third call uses the key Name, which picks no field,
                    // while ProductName and Remark do.
                    await productList.RevertDataAsync(a.Id, backup.Id + 100, new List<string> { "ProductName" }, true);
                    await productList.RevertDataAsync(a.Id + 100, backup.Id, new List<string> { "ProductName" }, true);
                    await productList.RevertDataAsync(a.Id, backup.Id, new List<string> { "Name" }, false);
                    await TestHost.Until(() => host.Messages.Count == 3);

                    // Each missing row is reported with the id that was not found.
                    Assert.Equal($"数据库异常!配方ID:{backup.Id + 100}不存在！", host.Messages[0]);
                    Assert.Equal($"数据库异常!配方ID:{a.Id + 100}不存在！", host.Messages[1]);
                    Assert.Equal("回退操作失败!" + Environment.NewLine + "没有选择要变更的内容！", host.Messages[2]);
                    Assert.Equal("new", Stored(host, a.Id).Name);
                    Assert.Single(StoredBackups(host, a.Id));

                    // With "back up first" the call returns once the revert is written and shown;
                    // a refused backup cancels the revert and a refused update is reported.
                    await productList.RevertDataAsync(a.Id, backup.Id, new List<string> { "Remark" }, true);
                    Assert.Equal(("回退成功!", "old remark", 2), (host.Messages.Last(), Stored(host, a.Id).Remark, StoredBackups(host, a.Id).Count));
                    // The INSERT trigger stays in place, so the next revert with backup-first
                    // stops at the backup and leaves the name.
                    Refuse(host, "INSERT", "ProductBackup_row");
                    await productList.RevertDataAsync(a.Id, backup.Id, new List<string> { "ProductName" }, true);
                    Assert.Equal("new", Stored(host, a.Id).Name);
                    Refuse(host, "UPDATE", "Product_row");
                    // Backup-first is off because the INSERT refusal is still in place. The
                    // refused UPDATE yields two messages, the second carrying the task state.
                    await productList.RevertDataAsync(a.Id, backup.Id, new List<string> { "ProductName" }, false);
                    // Seven messages: three from the first calls, then the four checked below.
                    await TestHost.Until(() => host.Messages.Count == 7);
                    Assert.Equal(new[]
                    {
                        "回退成功!",
                        "回退前备份失败！" + Environment.NewLine + "回退取消！",
                        "数据库更新失败!" + Environment.NewLine + "配方ID:" + a.Id,
                        "回退操作失败!" + Environment.NewLine + "IsCompleted:True Result:False",
                    }, host.Messages.Skip(3));
                    Assert.Equal("new", Stored(host, a.Id).Name);
                });
            }
        }

        [Fact]
        public void ProductList_SelectModeConfirmsCancelsAndRefusesDuplicates_CompareDescribeAndDbCompareRaiseCallbacks()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var now = DateTime.Now;
                    var a = await AddProductAsync(host, "A1", now.AddHours(-2));
                    await AddProductAsync(host, "B1", now.AddHours(-1));
                    // Select mode, set before the control is shown, must still show the confirm
                    // button.
                    var early = new UcProductList();
                    early.SetSelectMode(true);
                    host.Show(early);
                    Assert.True(TestHost.Field<Button>(early, "btnSelectConfirm").Visible);
                    var list = host.Show(new UcProductList());
                    await TestHost.Until(() => Grid(list).Rows.Count == 2);
                    var raised = new List<string>();
                    list.OnCompare = x => raised.Add("compare " + x?.ProductId);
                    list.OnDescribe = () => raised.Add("describe");
                    list.OnDbCompare = () => raised.Add("dbcompare");
                    list.OnSelectConfirm = x => raised.Add("select " + x.ProductId);
                    list.OnSelectCancel = () => raised.Add("cancel");
                    // A1 counts as already chosen, so selecting it is refused.
                    list.IsSelectDuplicated += id => id == a.Id;
                    host.Answer(DialogResult.OK);

                    // Row 0 is B1, the newer recipe.
                    Select(list, 0);
                    Click(list, "btnCompare");
                    Click(list, "btnDescribe");
                    ((Button)list.Controls.Find("btnDbCompare", true).Single()).PerformClick();
                    Assert.Equal(new[] { "compare B1", "describe", "dbcompare" }, raised);

                    // Outside select mode a double-click selects nothing.
                    var doubleClick = typeof(UcProductList).GetMethod("dvData_CellDoubleClick", Private)!;
                    doubleClick.Invoke(list, new object[] { Grid(list), new DataGridViewCellEventArgs(2, 0) });
                    // Still three: the double-click raised nothing.
                    Assert.Equal(3, raised.Count);

                    list.SetSelectMode(true);
                    Assert.False(TestHost.Field<Button>(list, "btnCompare").Visible);
                    Assert.True(TestHost.Field<Button>(list, "btnSelectConfirm").Visible);
                    // Row 0 is still current, so confirm and the double-click each select B1. Row
                    // 1, A1, is then refused as a duplicate, and Cancel raises its callback.
                    Click(list, "btnSelectConfirm");
                    doubleClick.Invoke(list, new object[] { Grid(list), new DataGridViewCellEventArgs(2, 0) });
                    Select(list, 1);
                    Click(list, "btnSelectConfirm");
                    Click(list, "btnSelectCancel");
                    Assert.Equal(new[] { "select B1", "select B1", "cancel" }, raised.Skip(3));
                    await TestHost.Until(() => host.Messages.Count == 1);
                    Assert.Equal("只能选择不同的配方进行比对!", host.Messages[0]);

                    // With no current cell, confirm asks for a selection and raises nothing,
                    // leaving six entries.
                    Grid(list).CurrentCell = null;
                    Click(list, "btnSelectConfirm");
                    await TestHost.Until(() => host.Messages.Count == 2);
                    Assert.Equal("请先选择一个配方!", host.Messages[1]);
                    Assert.Equal(6, raised.Count);
                });
            }
        }

        [Fact]
        public void BackupList_SelectModeConfirmsCancelsAndRefusesDuplicatesOrNoSelection()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = await AddProductAsync(host, "A1", DateTime.Now.AddDays(-1));
                    var older = await AddBackupAsync(host, a, DateTime.Now.AddHours(-1), "older");
                    await AddBackupAsync(host, a, DateTime.Now, "newer");
                    // Select mode, set before showing, hides Revert and shows Confirm.
                    var early = new UcBackupList();
                    early.SetSelectMode(true);
                    host.Show(early);
                    Assert.False(TestHost.Field<Button>(early, "btnRevert").Visible);
                    Assert.True(TestHost.Field<Button>(early, "btnSelectConfirm").Visible);
                    var list = new UcBackupList();
                    // Chooses whose backups the list loads, before it is shown.
                    list.SetProductId(a.Id);
                    host.Show(list);
                    await TestHost.Until(() => Grid(list).Rows.Count == 2);
                    var raised = new List<string>();
                    list.OnSelectConfirm = x => raised.Add("select " + x.Log);
                    list.OnSelectCancel = () => raised.Add("cancel");
                    // The older backup, shown in row 1, counts as already chosen.
                    list.IsSelectDuplicated += id => id == older.Id;
                    host.Answer(DialogResult.OK);

                    var doubleClick = typeof(UcBackupList).GetMethod("dvData_CellDoubleClick", Private)!;
                    Select(list, 0);
                    // Not in select mode yet, so the double-click raises nothing.
                    doubleClick.Invoke(list, new object[] { Grid(list), new DataGridViewCellEventArgs(2, 0) });
                    Assert.Empty(raised);

                    list.SetSelectMode(true);
                    Assert.False(TestHost.Field<Button>(list, "btnRevert").Visible);
                    // Row 0, the newer backup, is selected by confirm and again by the
                    // double-click. Row 1 is refused, and Cancel raises its callback.
                    Click(list, "btnSelectConfirm");
                    doubleClick.Invoke(list, new object[] { Grid(list), new DataGridViewCellEventArgs(2, 0) });
                    Select(list, 1);
                    Click(list, "btnSelectConfirm");
                    Click(list, "btnSelectCancel");
                    Assert.Equal(new[] { "select newer", "select newer", "cancel" }, raised);
                    await TestHost.Until(() => host.Messages.Count == 1);
                    Assert.Equal("只能选择不同的配方备份进行比对!", host.Messages[0]);

                    // With no current cell, confirm asks for a backup and raises nothing.
                    Grid(list).CurrentCell = null;
                    Click(list, "btnSelectConfirm");
                    await TestHost.Until(() => host.Messages.Count == 2);
                    Assert.Equal("请先选择一个备份!", host.Messages[1]);
                    Assert.Equal(3, raised.Count);
                });
            }
        }
    }
}
