/*
 * Tests the recipe screen end to end against a TestHost store: listing, search, jumping to the
 * loaded recipe, create, update, delete, load and drag reordering. Each action is checked against
 * the stored rows, logs and backups. Handlers with no public entry, such as the grid's cell click
 * and drop, are invoked by reflection, and private controls are read through TestHost.Field. The
 * screen works asynchronously and applies its results on the UI thread, so every action is
 * followed by a wait. PressAsync covers buttons that turn off while busy, SaveAsync covers leaving
 * edit mode, and FlushAsync covers UI work already queued.
 */
using Garretor.Product.Entities;
using Garretor.Product.UI.Properties;
using Garretor.Product.UI.UserControls;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Garretor.Product.Tests
{
    /// <summary>
    /// The recipe screen (UcProduct) driven through its buttons and grid as an operator would.
    /// </summary>
    public class RecipeScreenTests
    {
        /// <summary>
        /// Finds the screen's private instance methods, such as the cell click and drop handlers.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        [Fact]
        public void Show_ListsLiveRecipesBySortMarksTheLoadedOneAndShowsTheClickedRowWithItsLog()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // The sorts are 3, 1, 2 and 2, and C1 is deleted (state 9). The list must show
                    // B1, D1, A1 in Sort order and leave C1 out. Only B1, with state 1, gets the
                    // loaded mark.
                    var a = await AddAsync(host, "A1", "a", 3, remark: "ra");
                    await AddAsync(host, "B1", "b", 1, state: 1);
                    await AddAsync(host, "C1", "c", 2, state: 9);
                    await AddAsync(host, "D1", "d", 2);
                    // A log row for A, which must appear in the log panel once A is clicked.
                    await host.Logs.InsertAsync(new ProductLog_row { ProductRowId = a.Id, Log = "a-log", User = "tester" });

                    // Three rows are expected, because the deleted recipe is not listed.
                    var uc = await ShowAsync(host, 3);

                    Assert.Equal(new[] { "B1", "D1", "A1" }, Column(uc, "colProductId"));
                    Assert.Equal(new[] { ProductResources.StrLoadedStateName, null, null }, Column(uc, "colState"));
                    Assert.Equal("B1", uc.CurrentProductId);

                    // Row 2 is A1. Clicking it fills the detail boxes and loads A1's log.
                    await ClickRowAsync(uc, 2);
                    Assert.Equal(a.Id.ToString(), Text(uc, "txtGuid"));
                    Assert.Equal("A1", Text(uc, "txtProductId"));
                    Assert.Equal("a", Text(uc, "txtName"));
                    Assert.Equal("ra", Text(uc, "txtRemark"));
                    await TestHost.Until(() => LogTexts(uc).SequenceEqual(new[] { "a-log" }));
                });
            }
        }

        [Fact]
        public void Search_FindsTheKeywordInProductIdOrNameAndResetShowsAll()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // AB1 matches "AB" on its ID and CD2 matches on its name zAB. EF3 matches
                    // neither.
                    await AddAsync(host, "AB1", "x", 1);
                    await AddAsync(host, "CD2", "zAB", 2);
                    await AddAsync(host, "EF3", "y", 3);
                    var uc = await ShowAsync(host, 3);

                    TestHost.Field<TextBox>(uc, "txtQueryWords").Text = "AB";
                    await PressAsync(uc.btnSearch);
                    Assert.Equal(new[] { "AB1", "CD2" }, Column(uc, "colProductId"));

                    // Reset clears the keyword and lists all three recipes again.
                    await PressAsync(uc.btnReset);
                    Assert.Equal("", Text(uc, "txtQueryWords"));
                    Assert.Equal(new[] { "AB1", "CD2", "EF3" }, Column(uc, "colProductId"));
                });
            }
        }

        [Fact]
        public void Current_SelectsAndShowsTheLoadedRecipe()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    await AddAsync(host, "A1", "a", 1);
                    await AddAsync(host, "B1", "b", 2);
                    var c = await AddAsync(host, "C1", "c", 3, state: 1);
                    var uc = await ShowAsync(host, 3);
                    // Starts from another row, so that the jump to the loaded C1 at row 2 can be
                    // seen.
                    await ClickRowAsync(uc, 0);

                    await PressAsync(uc.btnCurrent);

                    Assert.Equal(2, TestHost.Field<DataGridView>(uc, "dvMain").CurrentRow.Index);
                    Assert.Equal(c.Id.ToString(), Text(uc, "txtGuid"));
                    Assert.Equal("C1", Text(uc, "txtProductId"));
                });
            }
        }

        [Fact]
        public void Create_SavesTheFilledInRecipeWithTheLoadedRecipesDataAndLogsIt()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // A1 is loaded and holds data {1, 2}. B1 holds different data, so the test can
                    // tell whose data the new recipe receives.
                    await AddAsync(host, "A1", "a", 1, state: 1, data: new byte[] { 1, 2 });
                    await AddAsync(host, "B1", "b", 4, data: new byte[] { 7, 8, 9 });
                    // A deleted recipe with the same ProductId and Name does not block the creation.
                    await AddAsync(host, "NEW1", "new", 5, state: 9);
                    var uc = await ShowAsync(host, 2);
                    // Row 1 (B1) is selected, yet by default the new recipe's data comes from the
                    // loaded A1.
                    await ClickRowAsync(uc, 1);

                    await StartEditAsync(uc, uc.btnCreate);
                    SetText(uc, "txtProductId", "NEW1");
                    SetText(uc, "txtName", "new");
                    SetText(uc, "txtRemark", "nr");
                    await SaveAsync(uc);

                    var row = (await LiveRowsAsync(host)).Single(x => x.ProductId == "NEW1");
                    // The new recipe is live (state 0), at version 1 and Sort 5, and created by
                    // the signed-in user.
                    Assert.Equal(("new", "nr", 0, 5, 1, "tester"), (row.Name, row.Remark, row.State, row.Sort, row.VersionSequenceNumber, row.CreateUserId));
                    Assert.Equal(new byte[] { 1, 2 }, row.Data);
                    // The list is refreshed and shows the new recipe last.
                    Assert.Equal(new[] { "A1", "B1", "NEW1" }, Column(uc, "colProductId"));
                    Assert.Equal(new[] { string.Format(ProductResources.StrLogFormatCreate, "NEW1", "new") }, await LogsAsync(host, row.Id));
                });
            }
        }

        [Fact]
        public void Create_CopiesTheSelectedRowsDataWhenThatSourceIsChosen()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    await AddAsync(host, "A1", "a", 1, state: 1, data: new byte[] { 1, 2 });
                    await AddAsync(host, "B1", "b", 2, data: new byte[] { 7, 8, 9 });
                    var uc = await ShowAsync(host, 2);
                    await ClickRowAsync(uc, 1);

                    await StartEditAsync(uc, uc.btnCreate);
                    // Choosing the selected row as the source copies B1's data {7, 8, 9} instead
                    // of the loaded recipe's data.
                    TestHost.Field<RadioButton>(uc, "rdoCurrentSelected").Checked = true;
                    SetText(uc, "txtProductId", "B2");
                    await SaveAsync(uc);

                    Assert.Equal(new byte[] { 7, 8, 9 }, (await LiveRowsAsync(host)).Single(x => x.ProductId == "B2").Data);
                });
            }
        }

        [Fact]
        public void Create_RefusesEmptyNonAlphanumericAndDuplicateIdsAndCancelLeavesWithoutSaving()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    await AddAsync(host, "A1", "a", 1);
                    var uc = await ShowAsync(host, 1);
                    // OK answers each validation message box.
                    host.Answer(DialogResult.OK);
                    await StartEditAsync(uc, uc.btnCreate);

                    // Three invalid attempts follow: a blank ID, an ID containing a hyphen, and
                    // the ID and name of an existing live recipe. The duplicate message names the
                    // recipe by its name.
                    foreach (var (id, name) in new[] { (" ", "n"), ("A-1", "n"), ("A1", "a") })
                    {
                        SetText(uc, "txtProductId", id);
                        SetText(uc, "txtName", name);
                        // Each attempt must add one message and enable Save again. The count
                        // starts from the messages already shown.
                        var shown = host.Messages.Count;
                        uc.btnSave.PerformClick();
                        await TestHost.Until(() => host.Messages.Count > shown && uc.btnSave.Enabled);
                    }

                    Assert.Equal(new[]
                    {
                        ProductResources.StrTipsPlsInputProductId,
                        ProductResources.StrTipsPlsInputCorrectProductId,
                        string.Format(ProductResources.StrTipsSameError, "a"),
                    }, host.Messages);
                    // After the refusals the screen is still in edit mode.
                    Assert.True(uc.btnSave.Visible);

                    SetText(uc, "txtProductId", "X1");
                    // Cancel drops the typed X1, leaving no new row and no log at all.
                    await PressAsync(uc.btnCancel);
                    await TestHost.Until(() => !uc.btnSave.Visible && uc.btnCreate.Visible);
                    Assert.Equal(new[] { "A1" }, (await LiveRowsAsync(host)).Select(x => x.ProductId));
                    Assert.Equal(0, (await host.Logs.GetListAndCountAsync(x => true, null)).Item2);
                });
            }
        }

        [Fact]
        public void Update_SavesTheChangesLogsThemBacksUpThePreviousContentAndRaisesTheVersion()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // With AutoBackup on, an update stores the previous content as a backup.
                    host.Products.ProductConfig.AutoBackup = true;
                    await AddAsync(host, "A1", "a", 1, state: 1);
                    // B1 starts at version 3 with remark r, so the save must bring it to version
                    // 4.
                    var b = await AddAsync(host, "B1", "b", 2, remark: "r", version: 3);
                    var uc = await ShowAsync(host, 2);
                    await ClickRowAsync(uc, 1);

                    await StartEditAsync(uc, uc.btnUpdate);
                    SetText(uc, "txtName", "b2");
                    SetText(uc, "txtRemark", "r2");
                    await SaveAsync(uc);

                    var row = (await LiveRowsAsync(host)).Single(x => x.Id == b.Id);
                    Assert.Equal(("B1", "b2", "r2", 4, "tester"), (row.ProductId, row.Name, row.Remark, row.VersionSequenceNumber, row.UpdateUserId));
                    // The update log uses the ID and name from before the change, then lists each
                    // changed field as old->new.
                    var log = string.Format(ProductResources.StrLogFormatUpdate, "B1", "b") + " Name:b->b2 Remark:r->r2";
                    Assert.Equal(new[] { log }, await LogsAsync(host, b.Id));
                    // Polls until a backup exists. The backup must hold the old name and remark
                    // along with the same log text.
                    await TestHost.Until(() => host.Backups.GetListAndCountAsync(x => true, null).Result.Item2 > 0);
                    var backup = (await host.Backups.GetListAndCountAsync(x => true, null)).Item1.Single();
                    Assert.Equal((b.Id, "B1", "b", "r", log), (backup.ProductRowId, backup.ProductId, backup.Name, backup.Remark, backup.BackupLog));
                    Assert.Equal("b2", Column(uc, "colName")[1]);
                    // After the refresh the edited row is still the one the buttons act on.
                    await FlushAsync(uc);
                    // Row 1 is the grid's current row again after the refresh.
                    Assert.Equal(1, TestHost.Field<DataGridView>(uc, "dvMain").CurrentRow.Index);
                });
            }
        }

        [Fact]
        public void Update_RefusesTheLoadedRecipeAndBacksUpNothingWithAutoBackupOff()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // AutoBackup is off, so the update below must write a log but store no backup.
                    host.Products.ProductConfig.AutoBackup = false;
                    await AddAsync(host, "A1", "a", 1, state: 1);
                    var b = await AddAsync(host, "B1", "b", 2);
                    var uc = await ShowAsync(host, 2);
                    host.Answer(DialogResult.OK);

                    // Clicking the loaded A1 at row 0 disables Update.
                    await ClickRowAsync(uc, 0);
                    Assert.False(uc.btnUpdate.Enabled);
                    // Arrow keys move onto the loaded row without updating the buttons.
                    await ClickRowAsync(uc, 1);
                    // Update is still enabled from B1, so the press reaches the handler. The
                    // handler refuses with a message naming a and does not enter edit mode.
                    MoveTo(uc, 0);
                    await PressAsync(uc.btnUpdate);
                    Assert.Equal(new[] { string.Format(ProductResources.StrTipsLoadedCannotEdit, "a") }, host.Messages);
                    Assert.False(uc.btnSave.Visible);

                    await ClickRowAsync(uc, 1);
                    await StartEditAsync(uc, uc.btnUpdate);
                    SetText(uc, "txtName", "b2");
                    await SaveAsync(uc);

                    Assert.Equal("b2", (await LiveRowsAsync(host)).Single(x => x.Id == b.Id).Name);
                    // The update writes one log and, as checked next, no backup.
                    Assert.Single(await LogsAsync(host, b.Id));
                    Assert.Equal(0, (await host.Backups.GetListAndCountAsync(x => true, null)).Item2);
                });
            }
        }

        [Fact]
        public void Delete_SoftDeletesTheConfirmedRecipeAndLogsIt()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    await AddAsync(host, "A1", "a", 1, state: 1);
                    var b = await AddAsync(host, "B1", "b", 2);
                    var uc = await ShowAsync(host, 2);
                    // Yes confirms the delete prompt.
                    host.Answer(DialogResult.Yes);
                    await ClickRowAsync(uc, 1);

                    await PressAsync(uc.btnDelete);

                    Assert.Equal(new[] { string.Format(ProductResources.StrTipsDeleteConfirm, "b") }, host.Messages);
                    // Read without the live filter, because the row is soft deleted. It must have
                    // state 9, the deleting user and a delete time.
                    var row = (await host.Products.GetListAndCountAsync(x => x.Id == b.Id, null)).Item1.Single();
                    Assert.Equal((9, "tester"), (row.State, row.DeleteUserId));
                    Assert.NotNull(row.DeleteTime);
                    Assert.Equal(new[] { "A1" }, Column(uc, "colProductId"));
                    Assert.Equal(new[] { string.Format(ProductResources.StrLogFormatDelete, "B1", "b") }, await LogsAsync(host, b.Id));
                });
            }
        }

        [Fact]
        public void Delete_RefusesTheLoadedRecipeAndKeepsARecipeWhoseDeletionIsNotConfirmed()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    await AddAsync(host, "A1", "a", 1, state: 1);
                    await AddAsync(host, "B1", "b", 2);
                    var uc = await ShowAsync(host, 2);
                    // No declines the delete prompt, so B1 must survive.
                    host.Answer(DialogResult.No);

                    await ClickRowAsync(uc, 0);
                    Assert.False(uc.btnDelete.Enabled);
                    // Arrow keys move onto the loaded row without updating the buttons.
                    await ClickRowAsync(uc, 1);
                    // Pressing Delete with the loaded row current gives the refusal and no prompt.
                    // Moving back to B1 and pressing again gives the prompt, which is answered No.
                    MoveTo(uc, 0);
                    await PressAsync(uc.btnDelete);
                    MoveTo(uc, 1);
                    await PressAsync(uc.btnDelete);

                    Assert.Equal(new[]
                    {
                        string.Format(ProductResources.StrTipsLoadedCannotDelete, "a"),
                        string.Format(ProductResources.StrTipsDeleteConfirm, "b"),
                    }, host.Messages);
                    // Both rows keep their states and stay listed.
                    Assert.Equal(new[] { (1, "A1"), (0, "B1") }, (await LiveRowsAsync(host)).Select(x => (x.State, x.ProductId)));
                    Assert.Equal(2, TestHost.Field<DataGridView>(uc, "dvMain").Rows.Count);
                });
            }
        }

        [Fact]
        public void Load_MakesTheConfirmedRecipeCurrentUnloadsThePreviousAndRaisesOnAfterLoadOnce()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    await AddAsync(host, "A1", "a", 1, state: 1);
                    var b = await AddAsync(host, "B1", "b", 2);
                    var uc = await ShowAsync(host, 2);
                    // Collects the ids passed to OnAfterLoad. The handler and the final check take
                    // the same lock.
                    var loaded = new List<long>();
                    uc.OnAfterLoad += p =>
                    {
                        lock (loaded)
                        {
                            loaded.Add(p.Id);
                        }
                    };
                    host.Answer(DialogResult.Yes);
                    await ClickRowAsync(uc, 1);

                    // The test calls PerformClick instead of PressAsync and waits until the load
                    // has taken effect: B is current and its row is marked. FlushAsync then runs
                    // the queued UI work.
                    uc.btnLoad.PerformClick();
                    await TestHost.Until(() => uc.CurrentProductUniqueId == b.Id && Column(uc, "colState")[1] != null);
                    await FlushAsync(uc);

                    Assert.Equal(new[] { string.Format(ProductResources.StrTipsConfirmLoad, "b") }, host.Messages);
                    // A1 is unloaded to state 0 and B1 becomes state 1.
                    Assert.Equal(new[] { (0, "A1"), (1, "B1") }, (await LiveRowsAsync(host)).Select(x => (x.State, x.ProductId)));
                    Assert.Equal(new[] { null, ProductResources.StrLoadedStateName }, Column(uc, "colState"));
                    // Reset refreshes the list once more. The check that follows still expects
                    // exactly one OnAfterLoad, carrying B's id.
                    await PressAsync(uc.btnReset);
                    lock (loaded)
                    {
                        Assert.Equal(new[] { b.Id }, loaded);
                    }
                });
            }
        }

        [Fact]
        public void Load_IsRefusedByOnBeforeLoadAndNotRepeatedForTheLoadedRecipe()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = await AddAsync(host, "A1", "a", 1, state: 1);
                    await AddAsync(host, "B1", "b", 2);
                    var uc = await ShowAsync(host, 2);
                    var afterLoads = 0;
                    // A handler that returns false vetoes the load after it has been confirmed.
                    uc.OnBeforeLoad += p => false;
                    uc.OnAfterLoad += p => Interlocked.Increment(ref afterLoads);
                    host.Answer(DialogResult.Yes);

                    await ClickRowAsync(uc, 0);
                    // Load is disabled on the loaded A1.
                    Assert.False(uc.btnLoad.Enabled);
                    await ClickRowAsync(uc, 1);
                    // B1 is confirmed, which adds one message, but OnBeforeLoad refuses the load.
                    await PressAsync(uc.btnLoad);
                    // Arrow keys move onto the loaded row without updating the buttons.
                    MoveTo(uc, 0);
                    // Pressing Load on the already loaded A1 shows no prompt at all, so the
                    // messages hold only the one for b.
                    await PressAsync(uc.btnLoad);

                    Assert.Equal(new[] { string.Format(ProductResources.StrTipsConfirmLoad, "b") }, host.Messages);
                    Assert.Equal(new[] { (1, "A1"), (0, "B1") }, (await LiveRowsAsync(host)).Select(x => (x.State, x.ProductId)));
                    // A stays the current recipe and OnAfterLoad never runs.
                    Assert.Equal(a.Id, uc.CurrentProductUniqueId);
                    Assert.Equal(0, afterLoads);
                });
            }
        }

        [Fact]
        public void Drag_PutsTheDraggedRowAtTheTargetRowAndSavesTheRenumberedSort()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // The sorts are 1, 2, 3 and 5, with a gap, and all rows are at version 2. This
                    // lets the test tell renumbering apart from a version change.
                    foreach (var (id, sort) in new[] { ("A1", 1), ("B1", 2), ("C1", 3), ("D1", 5) })
                    {
                        await AddAsync(host, id, id, sort, version: 2);
                    }
                    var uc = await ShowAsync(host, 4);
                    var grid = TestHost.Field<DataGridView>(uc, "dvMain");
                    // The private drop handler is called directly with a DragEventArgs built by
                    // Drag.
                    var drop = typeof(UcProduct).GetMethod("DataGridView_DragDrop", Private);
                    // A point near the grid's lower right corner. Dropping there leaves the sorts
                    // at 1, 2, 3, 5.
                    var outside = grid.PointToScreen(new System.Drawing.Point(grid.Width - 2, grid.Height - 2));
                    // The screen centre of row 1, where D1 from row 3 is dropped.
                    var target = grid.RectangleToScreen(grid.GetRowDisplayRectangle(1, false));
                    var center = new System.Drawing.Point(target.X + target.Width / 2, target.Y + target.Height / 2);

                    drop.Invoke(uc, new object[] { grid, Drag(grid.Rows[3], outside) });
                    Assert.Equal(new[] { 1, 2, 3, 5 }, (await LiveRowsAsync(host)).Select(x => x.Sort));

                    // Dropping D1 on row 1 puts D1 there and pushes B1 and C1 down one place each.
                    drop.Invoke(uc, new object[] { grid, Drag(grid.Rows[3], center) });
                    await TestHost.Until(() => Column(uc, "colProductId").SequenceEqual(new[] { "A1", "D1", "B1", "C1" }));

                    var rows = await LiveRowsAsync(host);
                    // Sorts are renumbered 1 to 4 by position, so D1 goes from 5 to 2 and C1 from
                    // 3 to 4. The version stays at 2.
                    Assert.Equal(new[] { ("A1", 1), ("D1", 2), ("B1", 3), ("C1", 4) }, rows.Select(x => (x.ProductId, x.Sort)));
                    Assert.All(rows, x => Assert.Equal(2, x.VersionSequenceNumber));
                    // The dropped row becomes the current row and fills the detail boxes.
                    Assert.Equal(1, grid.CurrentRow.Index);
                    Assert.Equal("D1", Text(uc, "txtProductId"));
                });
            }
        }

        private static async Task<Product_row> AddAsync(TestHost host, string productId, string name, int sort, int state = 0, string remark = "", byte[]? data = null, int version = 1)
        {
            // Inserts a recipe row straight into the store. The defaults are a live row (state 0)
            // with an empty remark, no data and version 1.
            return await host.Products.InsertAsync(new Product_row
            {
                ProductId = productId,
                Name = name,
                Remark = remark,
                Sort = sort,
                State = state,
                Data = data,
                VersionSequenceNumber = version,
            });
        }

        /// <summary>
        /// Shows the screen and waits until both list refreshes of its Load (the first one and the
        /// one the language pass starts) have finished.
        /// </summary>
        internal static async Task<UcProduct> ShowAsync(TestHost host, int rows)
        {
            var uc = new UcProduct();
            var resets = 0;
            // The handlers are attached before the screen is shown, so no Reset raised by its Load
            // is missed.
            TestHost.Field<BindingList<Product_view>>(uc, "bindingProductList").ListChanged += (s, e) =>
            {
                if (e.ListChangedType == ListChangedType.Reset)
                    resets++;
            };
            var logResets = 0;
            var logs = TestHost.Field<UcProductLogs>(uc, "ucProductLogs");
            TestHost.Field<BindingList<ProductLog_row>>(logs, "bindingLogList").ListChanged += (s, e) =>
            {
                if (e.ListChangedType == ListChangedType.Reset)
                    logResets++;
            };
            host.Show(uc);
            // Each refresh rebinds the list, then shows the details, which clears or fills the
            // log panel; after both, only the queued button states remain.
            await TestHost.Until(() => resets >= 2 && logResets >= 2 && TestHost.Field<DataGridView>(uc, "dvMain").Rows.Count == rows);
            // Then runs the button states that the refreshes queued.
            await FlushAsync(uc);
            return uc;
        }

        /// <summary>
        /// Clicks a row as a user does: the row becomes current, the click handler runs and the
        /// button states it queues are applied.
        /// </summary>
        internal static async Task ClickRowAsync(UcProduct uc, int index)
        {
            // Makes the row current first. It then calls the private cell click handler for column
            // 1 of that row, the same cell MoveTo selected.
            var grid = MoveTo(uc, index);
            typeof(UcProduct).GetMethod("DvMain_CellClick", Private).Invoke(uc, new object[] { grid, new DataGridViewCellEventArgs(1, index) });
            await FlushAsync(uc);
        }

        /// <summary>
        /// Makes a row current as the arrow keys do, without a click.
        /// </summary>
        private static DataGridView MoveTo(UcProduct uc, int index)
        {
            var grid = TestHost.Field<DataGridView>(uc, "dvMain");
            grid.CurrentCell = grid.Rows[index].Cells[1];
            return grid;
        }

        /// <summary>
        /// Clicks a button whose handler disables it while working, and waits until it is enabled
        /// again.
        /// </summary>
        private static async Task PressAsync(Button button)
        {
            // Fails with the button's name if the button is disabled or hidden, instead of
            // clicking it.
            Assert.True(button.Enabled && button.Visible, button.Name + " cannot be clicked.");
            button.PerformClick();
            await TestHost.Until(() => button.Enabled);
        }

        /// <summary>
        /// Waits until the work the control has already queued on the UI thread has run.
        /// </summary>
        internal static Task FlushAsync(Control control)
        {
            // BeginInvoke posts behind the messages already queued for the control's thread, so
            // the task completes only after they have run.
            var done = new TaskCompletionSource<bool>();
            control.BeginInvoke(new Action(() => done.SetResult(true)));
            return done.Task;
        }

        private static async Task StartEditAsync(UcProduct uc, Button button)
        {
            await PressAsync(button);
            // Edit mode has begun once Save is shown.
            await TestHost.Until(() => uc.btnSave.Visible);
        }

        private static async Task SaveAsync(UcProduct uc)
        {
            uc.btnSave.PerformClick();
            // Saving is finished when Save is enabled again and hidden, which means edit mode has
            // ended.
            await TestHost.Until(() => uc.btnSave.Enabled && !uc.btnSave.Visible);
        }

        private static DragEventArgs Drag(DataGridViewRow row, System.Drawing.Point screenPoint)
        {
            // Carries the row as the drag data, with no keys pressed and Move as both the allowed
            // and the current effect.
            return new DragEventArgs(new DataObject(row), 0, screenPoint.X, screenPoint.Y, DragDropEffects.Move, DragDropEffects.Move);
        }

        private static async Task<List<Product_row>> LiveRowsAsync(TestHost host)
        {
            // Returns live rows only (state 9 marks a deleted row), ordered by Sort. Item1 is the
            // list and Item2 the count.
            return (await host.Products.GetListAndCountAsync(x => x.State != 9, q => q.OrderBy(x => x.Sort))).Item1;
        }

        private static async Task<List<string>> LogsAsync(TestHost host, long productRowId)
        {
            // Returns the log texts of one recipe in Id order.
            return (await host.Logs.GetListAndCountAsync(x => x.ProductRowId == productRowId, q => q.OrderBy(x => x.Id))).Item1.Select(x => x.Log).ToList();
        }

        private static string?[] Column(UcProduct uc, string column)
        {
            // Cells with no string value, such as the state cell of a recipe that is not loaded,
            // give null.
            return TestHost.Field<DataGridView>(uc, "dvMain").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value as string).ToArray();
        }

        private static string?[] LogTexts(UcProduct uc)
        {
            // The log grid sits inside the nested UcProductLogs control.
            var grid = TestHost.Field<DataGridView>(TestHost.Field<UcProductLogs>(uc, "ucProductLogs"), "dvLog");
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colLogContent"].Value as string).ToArray();
        }

        private static string Text(UcProduct uc, string textBox)
        {
            return TestHost.Field<TextBox>(uc, textBox).Text;
        }

        private static void SetText(UcProduct uc, string textBox, string text)
        {
            TestHost.Field<TextBox>(uc, textBox).Text = text;
        }
    }
}
