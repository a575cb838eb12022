/*
 * Checks the change-log panel that UcProduct shows for the selected recipe: page size,
 * newest-first order, filtering by recipe and age, and the timed cleanup of old entries. Recipes
 * and log rows are written straight into the test host's stores. The screen is then shown and a
 * row clicked through RecipeScreenTests. The panel's private grid, pager and page label are
 * reached by reflection through TestHost.Field. Each test runs inside TestHost.Run and polls with
 * TestHost.Until, because the panel fills its grid asynchronously after a selection.
 */
using Garretor.Dispenser.UI.UserControls.Pages;
using Garretor.Product.Entities;
using Garretor.Product.UI.UserControls;
using System.Reflection;
using System.Runtime.Serialization;
using System.Timers;
using System.Windows.Forms;
using Xunit;

namespace Garretor.Product.Tests
{
    public class ChangeLogTests
    {
        /// <summary>
        /// Flags used to find the panel's private instance handler by reflection.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static async Task<Product_row> AddProductAsync(TestHost host, string productId, int sort)
        {
            return (await host.Products.InsertProductAsync(new Product_row { ProductId = productId, Name = productId, Sort = sort }))!;
        }

        private static Task AddLogAsync(TestHost host, long productRowId, string log, DateTime time)
        {
            return host.Logs.InsertAsync(new ProductLog_row { ProductRowId = productRowId, User = "tester", Log = log, CreationTime = time });
        }

        private static List<ProductLog_row> AllLogs(TestHost host)
        {
            // Reads every stored entry, whatever its recipe or age, and passes no ordering.
            // Callers therefore count entries or read a single remaining one rather than rely on
            // order.
            return host.Logs.GetListAndCountAsync(x => true, null!).Result.Item1;
        }

        private static UcProductLogs Panel(UcProduct uc)
        {
            return TestHost.Field<UcProductLogs>(uc, "ucProductLogs");
        }

        private static DataGridView LogGrid(UcProduct uc)
        {
            return TestHost.Field<DataGridView>(Panel(uc), "dvLog");
        }

        private static UcPage Pager(UcProduct uc)
        {
            return TestHost.Field<UcPage>(Panel(uc), "ucPage");
        }

        private static string[] Shown(DataGridView logGrid)
        {
            // Reads the Log text of each bound row in grid order, so assertions compare the exact
            // sequence the user sees.
            return logGrid.Rows.Cast<DataGridViewRow>().Select(r => ((ProductLog_row)r.DataBoundItem).Log!).ToArray();
        }

        private static string PageText(UcPage pager)
        {
            return TestHost.Field<Label>(pager, "lblPage").Text;
        }

        /// <summary>
        /// Fires the hourly cleanup of the screen's log panel as its timer would.
        /// </summary>
        private static void RunCleanup(UcProduct uc)
        {
            // Creates the timer arguments without calling any constructor. The private handler is
            // then invoked with the panel as sender, the way the timer's Elapsed event would call
            // it.
            var args = (ElapsedEventArgs)FormatterServices.GetUninitializedObject(typeof(ElapsedEventArgs));
            typeof(UcProductLogs).GetMethod("DeleteTimer_Elapsed", Private)!.Invoke(Panel(uc), new object[] { Panel(uc), args });
        }

        [Fact]
        public void SelectedRecipe_ShowsRecentLogsNewestFirstOnePageAtATimeWithRowNumbersAcrossPages()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = await AddProductAsync(host, "A1", 1);
                    var b = await AddProductAsync(host, "B1", 2);
                    var now = DateTime.Now;
                    // Twenty-five entries, a0 to a24, each one minute older than the last, so a0
                    // is the newest. They fill one full page of 20 and five more on a second page.
                    for (int i = 0; i < 25; i++)
                    {
                        await AddLogAsync(host, a.Id, "a" + i, now.AddMinutes(-i));
                    }
                    // This entry is just over six months old and must be neither shown nor
                    // counted, so the total stays 25. B's b0, stamped the same moment as a0, must
                    // not appear under recipe A either.
                    await AddLogAsync(host, a.Id, "too old", now.AddMonths(-6).AddDays(-1));
                    await AddLogAsync(host, b.Id, "b0", now);

                    var uc = await RecipeScreenTests.ShowAsync(host, 2);
                    var logGrid = LogGrid(uc);
                    var pager = Pager(uc);
                    await RecipeScreenTests.ClickRowAsync(uc, 0);
                    // The pager label reads page/pages (total): 25 entries at 20 per page give
                    // "1/2 (25)".
                    await TestHost.Until(() => logGrid.Rows.Count == 20 && PageText(pager) == "1/2 (25)");
                    Assert.Equal(Enumerable.Range(0, 20).Select(i => "a" + i), Shown(logGrid));
                    // Row headers number the entries from 1. They are polled for separately rather
                    // than checked together with the rows.
                    await TestHost.Until(() => logGrid.Rows[0].HeaderCell.Value as string == "1");

                    TestHost.Field<Button>(pager, "btnNext").PerformClick();
                    await TestHost.Until(() => logGrid.Rows.Count == 5 && PageText(pager) == "2/2 (25)");
                    Assert.Equal(Enumerable.Range(20, 5).Select(i => "a" + i), Shown(logGrid));
                    // Page 2 continues the numbering: (2 - 1) * 20 + 1 = 21 for its first row,
                    // a20.
                    await TestHost.Until(() => logGrid.Rows[0].HeaderCell.Value as string == "21");
                    // On the last page only backward navigation stays enabled.
                    Assert.False(TestHost.Field<Button>(pager, "btnNext").Enabled);
                    Assert.True(TestHost.Field<Button>(pager, "btnPrevious").Enabled);

                    TestHost.Field<Button>(pager, "btnPrevious").PerformClick();
                    await TestHost.Until(() => logGrid.Rows.Count == 20 && PageText(pager) == "1/2 (25)");
                    Assert.Equal("a0", Shown(logGrid)[0]);
                });
            }
        }

        [Fact]
        public void SelectingAnotherRecipe_StartsAtPageOneAndARecipeWithoutLogsClearsTheGrid()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = await AddProductAsync(host, "A1", 1);
                    var b = await AddProductAsync(host, "B1", 2);
                    await AddProductAsync(host, "C1", 3);
                    var now = DateTime.Now;
                    // Twenty-one entries give two pages, and the second holds only a20.
                    for (int i = 0; i < 21; i++)
                    {
                        await AddLogAsync(host, a.Id, "a" + i, now.AddMinutes(-i));
                    }
                    await AddLogAsync(host, b.Id, "b0", now);

                    var uc = await RecipeScreenTests.ShowAsync(host, 3);
                    var logGrid = LogGrid(uc);
                    var pager = Pager(uc);
                    await RecipeScreenTests.ClickRowAsync(uc, 0);
                    await TestHost.Until(() => logGrid.Rows.Count == 20);
                    TestHost.Field<Button>(pager, "btnLast").PerformClick();
                    await TestHost.Until(() => logGrid.Rows.Count == 1 && PageText(pager) == "2/2 (21)");

                    // Selecting B must restart at page 1 of B's single entry instead of staying on
                    // page 2.
                    await RecipeScreenTests.ClickRowAsync(uc, 1);
                    await TestHost.Until(() => Shown(logGrid).SequenceEqual(new[] { "b0" }) && PageText(pager) == "1/1 (1)");

                    await RecipeScreenTests.ClickRowAsync(uc, 2);
                    // A recipe with no entries empties the grid but still reports one page: "1/1
                    // (0)".
                    await TestHost.Until(() => logGrid.Rows.Count == 0 && PageText(pager) == "1/1 (0)");

                    // A refresh returns once the grid shows the entries.
                    await Panel(uc).Refresh(b.Id);
                    // Checked without polling, since returning only after the grid is filled is
                    // what the awaited Refresh must guarantee.
                    Assert.Equal(new[] { "b0" }, Shown(logGrid));
                });
            }
        }

        [Fact]
        public void HourlyCleanup_DeletesEntriesOlderThanLogDaysAndKeepsAllWhenNegative()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    var a = await AddProductAsync(host, "A1", 1);
                    var now = DateTime.Now;
                    // The three entries straddle a 30-day limit: two are older than 30 days and
                    // one is newer.
                    await AddLogAsync(host, a.Id, "40 days", now.AddDays(-40));
                    await AddLogAsync(host, a.Id, "31 days", now.AddDays(-31));
                    await AddLogAsync(host, a.Id, "29 days", now.AddDays(-29));

                    // With a negative LogDays, every entry must survive the cleanup.
                    host.Products.ProductConfig.LogDays = -1;
                    RunCleanup(await RecipeScreenTests.ShowAsync(host, 1));
                    // With LogDays < 0 nothing is started, so there is no result to wait for.
                    await Task.Delay(500);
                    Assert.Equal(3, AllLogs(host).Count);

                    // With LogDays at 30, the 40-day and 31-day entries are deleted and only the
                    // 29-day one remains.
                    host.Products.ProductConfig.LogDays = 30;
                    RunCleanup(await RecipeScreenTests.ShowAsync(host, 1));
                    await TestHost.Until(() => AllLogs(host).Count == 1);
                    Assert.Equal("29 days", AllLogs(host)[0].Log);
                });
            }
        }
    }
}
