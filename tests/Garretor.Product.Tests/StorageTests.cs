/*
 * Drives the recipe screen through create, update, load and delete calls, waits until their backup
 * and log rows appear, and then opens new managers on the same database file to read everything
 * back. Because the second half reads only the file, its checks show that the data outlasted the
 * screen's own managers.
 */
using Garretor.Product.Managers;
using Xunit;

namespace Garretor.Product.Tests
{
    /// <summary>
    /// What the recipe screen's calls store is read back by managers opened anew on the same
    /// file, as after a restart of the program.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void RecipesBackupsAndLogs_AreReadBackAfterARestart()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var uc = await RecipeApiTests.ShowAsync(host);
                    Assert.Equal(0, await uc.CreateProductAsync(RecipeApiTests.Info("K1", "kept", data: new byte[] { 1, 2 })));
                    Assert.Equal(0, await uc.CreateProductAsync(RecipeApiTests.Info("D1", "gone")));
                    var kept = (await uc.GetProductsByProductIdAsync("K1")).Single();
                    var gone = (await uc.GetProductsByProductIdAsync("D1")).Single();
                    kept.Remark = "r2";
                    Assert.Equal(0, await uc.UpdateProductAsync(kept));
                    Assert.True(await uc.LoadProductAsync(kept.Id));
                    Assert.Equal(0, await uc.DeleteProductAsync(gone.Id));
                    // The screen's calls return before these rows are all readable, so the test
                    // polls. The counts match the calls made: three on K1 and two on D1.
                    await TestHost.Until(() => RecipeApiTests.Backups(host, kept.Id).Count == 1
                        && RecipeApiTests.Logs(host, kept.Id).Count == 3
                        && RecipeApiTests.Logs(host, gone.Id).Count == 2);

                    var products = new ProductManager(host.DbPath);
                    var backups = new ProductBackupManager(host.DbPath);
                    var logs = new ProductLogManager(host.DbPath);
                    // Ordering by Id puts K1, created first, at rows[0] and D1 at rows[1].
                    var (rows, count) = await products.GetListAndCountAsync(x => true, x => x.OrderBy(y => y.Id));
                    Assert.Equal(2, count);
                    Assert.Equal(("K1", "kept", "r2", 1, 1), (rows[0].ProductId, rows[0].Name, rows[0].Remark, rows[0].State, rows[0].VersionSequenceNumber));
                    Assert.Equal(new byte[] { 1, 2 }, rows[0].Data);
                    // The deleted recipe is still stored and counted among the two rows, now with
                    // state 9 and the deleting user.
                    Assert.Equal(("D1", 9, "tester"), (rows[1].ProductId, rows[1].State, rows[1].DeleteUserId));
                    var (backupRows, _) = await backups.GetListAndCountAsync(x => true, null);
                    Assert.Equal((kept.Id, "", "tester"), (backupRows.Single().ProductRowId, backupRows.Single().Remark, backupRows.Single().BackupUserId));
                    Assert.Equal((kept.Id, 1L), (await backups.GetCountByIdAsync()).Select(x => (x.Id, x.Count)).Single());
                    var (logRows, logCount) = await logs.GetListAndCountAsync(x => true, null);
                    // Five is the three K1 logs plus the two D1 logs awaited above.
                    Assert.Equal(5, logCount);
                    Assert.All(logRows, x => Assert.Equal("tester", x.User));
                });
            }
        }
    }
}
