/*
 * Exercises the public recipe calls of UcProduct and its buttons against an SQLite database owned
 * by the test host. Recipes are seeded directly through the host's stores, and the control is
 * shown and awaited with ShowAsync. Each call's return code, the stored rows, the log and backup
 * entries and the on-screen list are then checked. Failures are forced by adding SQLite triggers
 * or dropping the table through Sql. The button tests drive the grid and buttons through
 * reflection and wait for the asynchronous work with TestHost.Until. Throughout, State 9 marks a
 * deleted recipe and State 1 the loaded one.
 */
using Garretor.Internationalization;
using Garretor.Product.Entities;
using Garretor.Product.Managers;
using Garretor.Product.UI.Properties;
using Garretor.Product.UI.UserControls;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Garretor.Product.Tests
{
    /// <summary>
    /// The calls the dispensing program makes on UcProduct.
    /// </summary>
    public class RecipeApiTests
    {
        [Fact]
        public void Queries_ReturnLiveRecipesOrderedBySortAndTheCurrentOne()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // alpha is seeded in State 1, so it is the current recipe. gone, in State 9,
                    // is deleted and must not come back from any query.
                    var alpha = Add(host, "A1", "Alpha", 2, state: 1, data: new byte[] { 1, 2 });
                    var beta = Add(host, "B2", "Beta", 1);
                    var gamma = Add(host, "A1", "Gamma", 3);
                    var gone = Add(host, "A1", "Alpha", 4, state: 9);
                    var uc = await ShowAsync(host);

                    // Live recipes are ordered by Sort, not by insertion: Beta (1), Alpha (2),
                    // Gamma (3). The deleted Alpha with Sort 4 is left out.
                    Assert.Equal(new[] { beta.Id, alpha.Id, gamma.Id }, (await uc.GetProductsAsync()).Select(x => x.Id));
                    // The filter matches part of a name ("amm" in Gamma) as well as a ProductId
                    // ("B2"), and returns an empty list when nothing matches.
                    Assert.Equal(new[] { gamma.Id }, (await uc.GetProductsAsync("amm")).Select(x => x.Id));
                    Assert.Equal(new[] { beta.Id }, (await uc.GetProductsAsync("B2")).Select(x => x.Id));
                    Assert.Empty(await uc.GetProductsAsync("none"));

                    var byId = await uc.GetProductByIdAsync(alpha.Id);
                    // The version is the 1 that Add seeds.
                    Assert.Equal(("A1", "Alpha", 1), (byId!.ProductId, byId.Name, byId.VersionSequenceNumber));
                    Assert.Equal(new byte[] { 1, 2 }, byId.Data);
                    Assert.Null(await uc.GetProductByIdAsync(gone.Id));
                    Assert.Null(await uc.GetProductByIdAsync(999));

                    // Both lookups by ProductId skip the deleted row that also has "A1", and keep
                    // Sort order.
                    Assert.Equal(new[] { alpha.Id, gamma.Id }, (await uc.GetProductsByProductIdAsync("A1")).Select(x => x.Id));
                    Assert.Equal(new[] { alpha.Id, gamma.Id }, (await uc.GetProductRowsByProductIdAsync("A1")).Select(x => x.Id));
                    // ProductId and Name must both match, and only live rows count.
                    Assert.Equal(new[] { alpha.Id }, (await uc.GetProductsByProductIdAndNameAsync("A1", "Alpha")).Select(x => x.Id));
                    Assert.Empty(await uc.GetProductsByProductIdAndNameAsync("B2", "Alpha"));

                    Assert.Equal((alpha.Id, "A1", "Alpha"), (uc.CurrentProductUniqueId, uc.CurrentProductId, uc.CurrentProductName));
                    Assert.Equal(new byte[] { 1, 2 }, uc.CurrentProductInfo!.Data);
                });
            }
        }

        [Fact]
        public void CreateProductAsync_ReturnsDoneEmptyIdExistsOrSaveFailed()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    Add(host, "P1", "One", 5);
                    // The deleted row still owns its Id, which is used below to show that a
                    // deleted row's key stays taken.
                    var deleted = Add(host, "P2", "Two", 6, state: 9);
                    var uc = await ShowAsync(host);

                    // CreateProductAsync returns 0 when done, 1 for an empty ProductId, 2 when the
                    // ProductId and Name or the Id is already taken, and 3 when the save failed.
                    Assert.Equal(1, await uc.CreateProductAsync(Info("", "Empty")));
                    Assert.Equal(2, await uc.CreateProductAsync(Info("P1", "One")));
                    // A caller's Id counts as taken even when its recipe was deleted.
                    Assert.Equal(2, await uc.CreateProductAsync(Info("P9", "Nine", deleted.Id)));
                    // Neither refused call may leave a row behind.
                    Assert.Equal(2, Rows(host).Count);

                    // Only live recipes block the same ProductId and Name.
                    var data = new byte[] { 7, 8 };
                    Assert.Equal(0, await uc.CreateProductAsync(Info("P2", "Two", data: data)));
                    // Rows includes deleted rows, so the new P2 is picked out by its State 0 next
                    // to the deleted one.
                    var created = Rows(host).Single(x => x.ProductId == "P2" && x.State == 0);
                    // Both user columns hold the test user's name.
                    Assert.Equal((6, "tester", "tester"), (created.Sort, created.CreateUserId, created.UpdateUserId));
                    Assert.Equal(data, created.Data);
                    Assert.Contains(Listed(uc), x => x.Id == created.Id);
                    // The log entry is polled for rather than assumed to exist when the call
                    // returns.
                    await TestHost.Until(() => Logs(host, created.Id).Count == 1);
                    Assert.Equal(string.Format(ProductResources.StrLogFormatCreateByCode, "P2", "Two"), Logs(host, created.Id)[0].Log);

                    // A positive Id from the caller becomes the new key.
                    Assert.Equal(0, await uc.CreateProductAsync(Info("P3", "Three", 500)));
                    Assert.Equal("P3", Row(host, 500).ProductId);

                    // The trigger aborts every insert into Product_row. The next create therefore
                    // fails inside the database and must report 3 and store no row.
                    Sql(host, "CREATE TRIGGER refuse BEFORE INSERT ON Product_row BEGIN SELECT RAISE(ABORT, 'refused'); END");
                    Assert.Equal(3, await uc.CreateProductAsync(Info("P4", "Four")));
                    Assert.DoesNotContain(Rows(host), x => x.ProductId == "P4");
                });
            }
        }

        [Fact]
        public void UpdateAndSaveProductAsync_ReturnTheirCodesAndLogAndBackUpOnlyRealChanges()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var one = Add(host, "P1", "One", 1, data: new byte[] { 1 });
                    Add(host, "P2", "Two", 2);
                    var uc = await ShowAsync(host);

                    // UpdateProductAsync and SaveProductAsync return 0 when done, 1 for an empty
                    // ProductId, 2 when the ProductId and Name clash with another live recipe, 3
                    // when the save failed, and 4 when there is no recipe (null info or an unknown
                    // Id).
                    Assert.Equal(4, await uc.UpdateProductAsync(null!));
                    var info = (await uc.GetProductByIdAsync(one.Id))!;
                    info.ProductId = "";
                    Assert.Equal(1, await uc.UpdateProductAsync(info));
                    info.ProductId = "P2";
                    info.Name = "Two";
                    // Renaming P1/One to P2/Two would duplicate the live P2, so the save is
                    // refused with 2.
                    Assert.Equal(2, await uc.SaveProductAsync(info));

                    // Unchanged: done, but nothing is written, logged or backed up.
                    info = (await uc.GetProductByIdAsync(one.Id))!;
                    Assert.Equal(0, await uc.UpdateProductAsync(info));
                    // The version is still 1, which shows that nothing was written.
                    Assert.Equal(1, Row(host, one.Id).VersionSequenceNumber);

                    info.Remark = "r2";
                    // Two real changes: Remark goes from empty to "r2" and Data from one byte to
                    // two.
                    info.Data = new byte[] { 1, 2 };
                    Assert.Equal(0, await uc.UpdateProductAsync(info));
                    var row = Row(host, one.Id);
                    // A real change raises VersionSequenceNumber from 1 to 2, both in the stored
                    // row and in the caller's info object.
                    Assert.Equal(("r2", 2, 2, "tester"), (row.Remark, row.VersionSequenceNumber, info.VersionSequenceNumber, row.UpdateUserId));
                    Assert.Equal(new byte[] { 1, 2 }, row.Data);
                    // The log text is the UpdateByCode line followed by one "Field:old->new" part
                    // per change. Data is reported by its length, 1->2.
                    var log = string.Format(ProductResources.StrLogFormatUpdateByCode, "P1", "One") + " Remark:->r2 DataLength:1->2";
                    await TestHost.Until(() => Logs(host, one.Id).Count == 1 && Backups(host, one.Id).Count == 1);
                    Assert.Equal(log, Logs(host, one.Id)[0].Log);
                    var backup = Backups(host, one.Id)[0];
                    // The backup keeps the values from before the update (empty Remark, Data {1})
                    // and has the log text as its BackupLog.
                    Assert.Equal(("", log), (backup.Remark, backup.BackupLog));
                    Assert.Equal(new byte[] { 1 }, backup.Data);
                    // The screen's list shows the change as well.
                    Assert.Equal("r2", Listed(uc).Single(x => x.Id == one.Id).Remark);

                    info.Name = "Uno";
                    Assert.Equal(0, await uc.SaveProductAsync(info));
                    await TestHost.Until(() => Logs(host, one.Id).Count == 2);
                    // SaveProductAsync logs with its own format, still naming the old "One", and
                    // raises the version to 3.
                    Assert.Contains(Logs(host, one.Id), x => x.Log == string.Format(ProductResources.StrLogFormatSaveByCode, "P1", "One") + " Name:One->Uno");
                    Assert.Equal(("Uno", 3), (Row(host, one.Id).Name, info.VersionSequenceNumber));

                    // Aborting every update of Product_row makes the next change report 3 and
                    // leaves Remark at "r2".
                    Sql(host, "CREATE TRIGGER refuse BEFORE UPDATE ON Product_row BEGIN SELECT RAISE(ABORT, 'refused'); END");
                    info.Remark = "r3";
                    Assert.Equal(3, await uc.UpdateProductAsync(info));
                    Assert.Equal("r2", Row(host, one.Id).Remark);
                });
            }
        }

        [Fact]
        public void UpdateSaveAndCreate_DoNotReportSuccessWhenNothingWasStored()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var uc = await ShowAsync(host);

                    // An unknown Id: Update reports 4, Save creates the recipe as documented.
                    Assert.Equal(4, await uc.UpdateProductAsync(Info("P1", "One", 900)));
                    // The refused update stored no row.
                    Assert.Empty(Rows(host));
                    Assert.Equal(0, await uc.SaveProductAsync(Info("P1", "One", data: new byte[] { 5 })));
                    // The recipe is found by ProductId, because the call was given Id 0.
                    var info = (await uc.GetProductsByProductIdAsync("P1")).Single();
                    Assert.Equal(new byte[] { 5 }, info.Data);

                    // A database that can no longer be read: save failed.
                    Sql(host, "DROP TABLE Product_row");
                    info.Remark = "changed";
                    // With the table gone, the change cannot be stored and must report 3 rather
                    // than 0 or 4.
                    Assert.Equal(3, await uc.UpdateProductAsync(info));
                });
            }
        }

        [Fact]
        public void DeleteProductAsync_SoftDeletesOrReportsNoSuchRecipeOrFailure()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var one = Add(host, "P1", "One", 1);
                    var gone = Add(host, "P2", "Two", 2, state: 9);
                    var three = Add(host, "P3", "Three", 3);
                    var uc = await ShowAsync(host);

                    // DeleteProductAsync returns 0 when done, 1 when no live recipe has that Id
                    // (already deleted or unknown), and 2 when the change failed.
                    Assert.Equal(1, await uc.DeleteProductAsync(gone.Id));
                    Assert.Equal(1, await uc.DeleteProductAsync(999));

                    Assert.Equal(0, await uc.DeleteProductAsync(one.Id));
                    var row = Row(host, one.Id);
                    // The delete is soft: the row stays, with State 9, the deleting user and a
                    // delete time, and its version is not raised.
                    Assert.Equal((9, "tester", 1), (row.State, row.DeleteUserId, row.VersionSequenceNumber));
                    Assert.NotNull(row.DeleteTime);
                    Assert.DoesNotContain(Listed(uc), x => x.Id == one.Id);
                    await TestHost.Until(() => Logs(host, one.Id).Count == 1);
                    Assert.Equal(string.Format(ProductResources.StrLogFormatDeleteByCode, "P1", "One"), Logs(host, one.Id)[0].Log);
                    // A second delete of the same row finds no live recipe and reports 1.
                    Assert.Equal(1, await uc.DeleteProductAsync(one.Id));

                    Sql(host, "CREATE TRIGGER refuse BEFORE UPDATE ON Product_row BEGIN SELECT RAISE(ABORT, 'refused'); END");
                    // The update trigger makes the State change fail, so the call reports 2 and
                    // State stays 0.
                    Assert.Equal(2, await uc.DeleteProductAsync(three.Id));
                    Assert.Equal(0, Row(host, three.Id).State);
                });
            }
        }

        [Fact]
        public void LoadProductAsync_SwitchesTheCurrentRecipe()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = Add(host, "A", "Alpha", 1);
                    var b = Add(host, "B", "Beta", 2);
                    var uc = await ShowAsync(host);
                    // With no recipe in State 1, nothing is current: Id 0, blank strings and no
                    // info.
                    Assert.Equal((0L, "", "", true), (uc.CurrentProductUniqueId, uc.CurrentProductId, uc.CurrentProductName, uc.CurrentProductInfo == null));

                    Assert.True(await uc.LoadProductAsync(a.Id));
                    // Loading b after a moves State 1 from a back to 0 and records the loading
                    // user on b.
                    Assert.True(await uc.LoadProductAsync(b.Id));
                    Assert.Equal((b.Id, "B", "Beta"), (uc.CurrentProductUniqueId, uc.CurrentProductId, uc.CurrentProductName));
                    Assert.Equal((0, 1, "tester"), (Row(host, a.Id).State, Row(host, b.Id).State, Row(host, b.Id).LoadUserId));
                    // Only the loaded recipe gets a state name in the list. a, with Sort 1, is
                    // listed first and has none.
                    Assert.Equal(new[] { null, ProductResources.StrLoadedStateName }, Listed(uc).Select(x => x.StateName));
                    await TestHost.Until(() => Logs(host, b.Id).Count == 1);
                    Assert.Equal(string.Format(ProductResources.StrLogFormatLoadByCode, "B", "Beta"), Logs(host, b.Id)[0].Log);

                    // An unknown Id reports false and leaves b current.
                    Assert.False(await uc.LoadProductAsync(999));
                    Assert.Equal(b.Id, uc.CurrentProductUniqueId);
                });
            }
        }

        [Fact]
        public void BackupProductAsync_StoresABackupOnlyOfALiveRecipeWithAutoBackupOn()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = Add(host, "A", "Alpha", 1, data: new byte[] { 3 });
                    var gone = Add(host, "B", "Beta", 2, state: 9);
                    var uc = await ShowAsync(host);

                    // A live recipe with AutoBackup on is copied, with the given text as its
                    // BackupLog.
                    Assert.True(await uc.BackupProductAsync(a.Id, "before change"));
                    var backup = Backups(host, a.Id).Single();
                    Assert.Equal(("A", "Alpha", "before change", "tester"), (backup.ProductId, backup.Name, backup.BackupLog, backup.BackupUserId));
                    Assert.Equal(new byte[] { 3 }, backup.Data);

                    Assert.False(await uc.BackupProductAsync(gone.Id, "x"));
                    Assert.False(await uc.BackupProductAsync(999, "x"));
                    // With AutoBackup off, even a live recipe refuses a backup.
                    host.Products.ProductConfig.AutoBackup = false;
                    Assert.False(await uc.BackupProductAsync(a.Id, "x"));
                    // None of the refused calls stored anything: a still has one backup and gone
                    // has none.
                    Assert.Single(Backups(host, a.Id));
                    Assert.Empty(Backups(host, gone.Id));
                });
            }
        }

        [Fact]
        public void Buttons_AskTheBeforeEventsWhoseFalseRefusesTheAction()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = Add(host, "A", "Alpha", 1, state: 1);
                    var b = Add(host, "B", "Beta", 2);
                    var uc = await ShowAsync(host);
                    var asked = new ConcurrentQueue<string>();
                    // Each handler records that it was asked and returns false, which must cancel
                    // the action.
                    uc.OnBeforeCreate += x => Refuse(asked, "create " + x.ProductId);
                    uc.OnBeforeUpdate += x => Refuse(asked, "update " + x.Name);
                    uc.OnBeforeDelete += x => Refuse(asked, "delete " + x.Id);
                    uc.OnBeforeLoad += x => Refuse(asked, "load " + x.Id);
                    // The confirmation dialogs are answered Yes, so only the before events can
                    // stop an action.
                    host.Answer(DialogResult.Yes);

                    await EditAndSaveAsync(uc, null, "N1", "New");
                    // A refused save leaves the edit open with Save enabled, so the test cancels
                    // before the next action.
                    await TestHost.Until(() => asked.Count == 1 && uc.btnSave.Enabled);
                    await ClickAsync(uc.btnCancel);
                    await EditAndSaveAsync(uc, b.Id, null, "Beta2");
                    await TestHost.Until(() => asked.Count == 2 && uc.btnSave.Enabled);
                    await ClickAsync(uc.btnCancel);

                    await TestHost.Until(() => uc.btnDelete.Visible);
                    Select(uc, b.Id);
                    await ClickAsync(uc.btnDelete);
                    await TestHost.Until(() => asked.Count == 3 && uc.btnDelete.Enabled);
                    Select(uc, b.Id);
                    await ClickAsync(uc.btnLoad);
                    await TestHost.Until(() => asked.Count == 4 && uc.btnLoad.Enabled);

                    Assert.Equal(new[] { "create N1", "update Beta2", "delete " + b.Id, "load " + b.Id }, asked);
                    // Only delete and load ask for confirmation, and each message is formatted
                    // with the recipe's name.
                    Assert.Equal(new[] { string.Format(ProductResources.StrTipsDeleteConfirm, "Beta"), string.Format(ProductResources.StrTipsConfirmLoad, "Beta") }, host.Messages);
                    // Nothing was created, changed or deleted, and a, not b, is still the loaded
                    // recipe.
                    Assert.Equal(2, Rows(host).Count);
                    var row = Row(host, b.Id);
                    Assert.Equal(("Beta", 0, 1), (row.Name, row.State, row.VersionSequenceNumber));
                    Assert.Equal(1, Row(host, a.Id).State);
                });
            }
        }

        [Fact]
        public void Buttons_RaiseEachAfterEventOnceWithTheResultingRecipe()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = Add(host, "A", "Alpha", 1, state: 1);
                    var b = Add(host, "B", "Beta", 2);
                    var uc = await ShowAsync(host);
                    var raised = new ConcurrentQueue<string>();
                    // The event must carry the stored recipe, so its Id is checked against b's.
                    uc.OnAfterCreate += x => raised.Enqueue($"create {x.ProductId} {x.Id > b.Id}");
                    uc.OnAfterUpdate += x => raised.Enqueue($"update {x.Name} v{x.VersionSequenceNumber}");
                    uc.OnAfterLoad += x => raised.Enqueue("load " + x.Id);
                    uc.OnAfterDelete += x => raised.Enqueue("delete " + x.ProductId);
                    host.Answer(DialogResult.Yes);

                    await EditAndSaveAsync(uc, null, "N1", "New");
                    // The list must grow to three rows before the next edit, so that the grid is
                    // settled before a row is selected.
                    await TestHost.Until(() => raised.Count == 1 && uc.btnUpdate.Visible && Listed(uc).Count == 3);
                    var created = Rows(host).Single(x => x.ProductId == "N1");
                    await EditAndSaveAsync(uc, b.Id, null, "Beta2");
                    await TestHost.Until(() => raised.Count == 2 && uc.btnUpdate.Visible);

                    Select(uc, b.Id);
                    await ClickAsync(uc.btnLoad);
                    // After the load, the list must show b as loaded and be bound again before the
                    // next row is selected (see Bound).
                    await TestHost.Until(() => raised.Count == 3 && Listed(uc).Single(x => x.Id == b.Id).State == 1 && Bound(uc));
                    // Loading b cleared a's loaded state.
                    Assert.Equal(0, Row(host, a.Id).State);

                    Select(uc, created.Id);
                    await ClickAsync(uc.btnDelete);
                    await TestHost.Until(() => raised.Count == 4 && Listed(uc).All(x => x.Id != created.Id));

                    // Each after event fired exactly once, in action order, carrying the recipe as
                    // it stands after the action: the update shows the new name Beta2 and version
                    // 2.
                    Assert.Equal(new[] { "create N1 True", "update Beta2 v2", "load " + b.Id, "delete N1" }, raised);
                    // The confirmations use the current names, Beta2 and New.
                    Assert.Equal(new[] { string.Format(ProductResources.StrTipsConfirmLoad, "Beta2"), string.Format(ProductResources.StrTipsDeleteConfirm, "New") }, host.Messages);
                    Assert.Equal((1, 9), (Row(host, b.Id).State, Row(host, created.Id).State));
                });
            }
        }

        [Fact]
        public void ApiCalls_RaiseNoneOfTheEvents()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = Add(host, "A", "Alpha", 1);
                    var uc = await ShowAsync(host);
                    var raised = new ConcurrentQueue<string>();
                    uc.OnBeforeCreate += x => Refuse(raised, "before create");
                    uc.OnBeforeUpdate += x => Refuse(raised, "before update");
                    uc.OnBeforeLoad += x => Refuse(raised, "before load");
                    uc.OnBeforeDelete += x => Refuse(raised, "before delete");
                    uc.OnAfterCreate += x => raised.Enqueue("after create");
                    uc.OnAfterUpdate += x => raised.Enqueue("after update");
                    uc.OnAfterLoad += x => raised.Enqueue("after load");
                    uc.OnAfterDelete += x => raised.Enqueue("after delete");

                    // Every call below succeeds, yet no before or after handler may run.
                    Assert.Equal(0, await uc.CreateProductAsync(Info("B", "Beta")));
                    var info = (await uc.GetProductByIdAsync(a.Id))!;
                    info.Remark = "changed";
                    Assert.Equal(0, await uc.UpdateProductAsync(info));
                    Assert.True(await uc.LoadProductAsync(a.Id));
                    var b = Rows(host).Single(x => x.ProductId == "B");
                    Assert.Equal(0, await uc.DeleteProductAsync(b.Id));
                    await uc.GetProductsAsync();

                    Assert.Empty(raised);
                });
            }
        }

        private static bool Refuse(ConcurrentQueue<string> asked, string what)
        {
            // The event is recorded first, so a refusal can still be counted.
            asked.Enqueue(what);
            return false;
        }

        internal static ProductInfo Info(string productId, string name, long id = 0, byte[]? data = null)
        {
            // A positive id is put on the row as its key. 0 is passed when the caller gives none.
            return new ProductInfo(new Product_row(id) { ProductId = productId, Name = name, Data = data });
        }

        internal static Product_row Add(TestHost host, string productId, string name, int sort, int state = 0, byte[]? data = null)
        {
            // Seeded rows start at version 1, and the update tests count up from it.
            var row = new Product_row { ProductId = productId, Name = name, Sort = sort, State = state, Data = data, VersionSequenceNumber = 1 };
            // Blocks on the insert, because the seeding helpers are synchronous.
            return host.Products.InsertAsync(row).Result;
        }

        internal static List<Product_row> Rows(TestHost host)
        {
            // The predicate accepts every row, so deleted rows are included.
            return host.Products.GetListAndCountAsync(x => true, null).Result.Item1;
        }

        internal static Product_row Row(TestHost host, long id)
        {
            return Rows(host).Single(x => x.Id == id);
        }

        internal static List<ProductLog_row> Logs(TestHost host, long productRowId)
        {
            // Entries are ordered by Id so tests can index them.
            return host.Logs.GetListAndCountAsync(x => x.ProductRowId == productRowId, x => x.OrderBy(y => y.Id)).Result.Item1;
        }

        internal static List<ProductBackup_row> Backups(TestHost host, long productRowId)
        {
            return host.Backups.GetListAndCountAsync(x => x.ProductRowId == productRowId, x => x.OrderBy(y => y.Id)).Result.Item1;
        }

        /// <summary>
        /// Runs SQL on the test database through a connection of its own.
        /// </summary>
        internal static void Sql(TestHost host, string sql)
        {
            // Takes the exact Mono.Data.Sqlite assembly name that the product assembly references
            // and creates its SqliteConnection by reflection, without naming the type at compile
            // time.
            var name = typeof(ProductManager).Assembly.GetReferencedAssemblies().First(x => x.Name == "Mono.Data.Sqlite");
            var type = Assembly.Load(name).GetType("Mono.Data.Sqlite.SqliteConnection", true)!;
            using (var connection = (DbConnection)Activator.CreateInstance(type, "Data Source=" + host.DbPath)!)
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Shows a new UcProduct and waits until its load (list read, language applied and the
        /// second refresh bound to the grid) is over.
        /// </summary>
        internal static async Task<UcProduct> ShowAsync(TestHost host, UcProduct? control = null)
        {
            // Counts the live recipes before showing the control; the loaded list must reach this
            // number.
            var live = Rows(host).Count(x => x.State != 9);
            var uc = host.Show(control ?? new UcProduct());
            // This is the private backing field of the OnLanguageChanged event. It is read to tell
            // when the control has subscribed to language changes.
            var languageHandlers = typeof(GlobalInternationalizationManager).GetField("OnLanguageChanged", BindingFlags.Instance | BindingFlags.NonPublic)!;
            await TestHost.Until(() =>
            {
                var handlers = (Delegate?)languageHandlers.GetValue(GlobalInternationalizationManager.Language);
                // Loading counts as finished only when the control's handler is subscribed, the
                // list holds every live recipe and the grid is bound to that very list.
                return handlers != null && handlers.GetInvocationList().Any(x => x.Target == uc) && Listed(uc).Count == live && Bound(uc);
            });
            return uc;
        }

        /// <summary>
        /// True once the grid shows the list the last refresh read (a rebinding resets the
        /// grid's current cell, so rows are selected only after it).
        /// </summary>
        internal static bool Bound(UcProduct uc)
        {
            var grid = TestHost.Field<DataGridView>(uc, "dvMain");
            var list = Listed(uc);
            // Compares by reference, so a grid still bound to an earlier list of the same length
            // counts as not bound.
            return grid.Rows.Count == list.Count && grid.Rows.Cast<DataGridViewRow>().All(x => ReferenceEquals(x.DataBoundItem, list[x.Index]));
        }

        /// <summary>
        /// The recipes the screen currently lists, in grid order.
        /// </summary>
        internal static IList<Product_view> Listed(UcProduct uc)
        {
            return TestHost.Field<IList<Product_view>>(uc, "productInfos");
        }

        /// <summary>
        /// Makes the recipe's row current and clicks it, as the user does.
        /// </summary>
        internal static void Select(UcProduct uc, long id)
        {
            var grid = TestHost.Field<DataGridView>(uc, "dvMain");
            var row = grid.Rows.Cast<DataGridViewRow>().First(x => ((Product_row)x.DataBoundItem).Id == id);
            // Column 1 is made current before the private click handler is called directly with
            // the same cell's coordinates, so both point to the same row.
            grid.CurrentCell = row.Cells[1];
            typeof(UcProduct).GetMethod("DvMain_CellClick", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(uc, new object[] { grid, new DataGridViewCellEventArgs(1, row.Index) });
        }

        internal static async Task ClickAsync(Button button)
        {
            // Waits first, because PerformClick raises Click only when the button can be selected,
            // which needs it enabled and visible.
            await TestHost.Until(() => button.Enabled && button.Visible);
            button.PerformClick();
        }

        /// <summary>
        /// Clicks Create (no row) or selects the row and clicks Update, fills in the boxes and
        /// clicks Save.
        /// </summary>
        internal static async Task EditAndSaveAsync(UcProduct uc, long? rowId, string? productId, string name)
        {
            // Waits until the screen shows Update, then starts the edit through Create or through
            // the row's Update.
            await TestHost.Until(() => uc.btnUpdate.Visible);
            if (rowId == null)
            {
                await ClickAsync(uc.btnCreate);
            }
            else
            {
                Select(uc, rowId.Value);
                await ClickAsync(uc.btnUpdate);
            }
            // Save appears once the edit has started.
            await TestHost.Until(() => uc.btnSave.Visible);
            // A null productId leaves the box's current ProductId unchanged, as for an edit that
            // only renames.
            if (productId != null)
            {
                TestHost.Field<TextBox>(uc, "txtProductId").Text = productId;
            }
            TestHost.Field<TextBox>(uc, "txtName").Text = name;
            await ClickAsync(uc.btnSave);
        }
    }
}
