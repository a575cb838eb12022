/*
 * Drives the recipe screen UcProduct through sign-in changes, read-only mode, auto-save, closing
 * and language switches, and checks its buttons, stored rows, logs and backups. Each test creates
 * a TestHost, seeds recipes and shows the screen with helpers imported statically from
 * RecipeApiTests. The screen updates itself asynchronously, so the tests poll with TestHost.Until
 * instead of asserting at once, and use FlushAsync from RecipeScreenTests where a state must be
 * shown not to change. Button states are compared through Buttons as a four-character string.
 */
using Garretor.Internationalization;
using Garretor.Product.UI.Properties;
using Garretor.Product.UI.UserControls;
using Garretor.User;
using Garretor.User.Entities.User;
using Garretor.User.Enums;
using System.Windows.Forms;
using Xunit;
using static Garretor.Product.Tests.RecipeApiTests;

namespace Garretor.Product.Tests
{
    /// <summary>
    /// How the recipe screen follows the program: signed-in role and read-only mode, auto-save
    /// of the current recipe, and language.
    /// </summary>
    public class RecipeScreenModeTests
    {
        [Fact]
        public void Buttons_FollowTheSignedInRoleAndReadOnlyMode()
        {
            using (var host = new TestHost(RoleType.Operator))
            {
                TestHost.Run(async () =>
                {
                    // State 1 marks the loaded recipe. Selecting the other recipe as an operator
                    // leaves only Load enabled ("0001").
                    var loaded = Add(host, "A", "Alpha", 1, state: 1);
                    var other = Add(host, "B", "Beta", 2);
                    var uc = await ShowAsync(host);
                    Select(uc, other.Id);
                    await TestHost.Until(() => Buttons(uc) == "0001");

                    // An engineer gets all four buttons on the unloaded recipe. On the loaded one
                    // only Create stays enabled ("1000"), because that recipe cannot be updated,
                    // deleted or loaded again.
                    GlobalUserManager.Instance.Login("eng", RoleType.Engineer);
                    await TestHost.Until(() => Buttons(uc) == "1111");
                    Select(uc, loaded.Id);
                    await TestHost.Until(() => Buttons(uc) == "1000");

                    // With nobody signed in, every button is disabled, whatever row is selected.
                    GlobalUserManager.Instance.Logout();
                    await TestHost.Until(() => Buttons(uc) == "0000");
                    GlobalUserManager.Instance.Login("admin", RoleType.Administrator);
                    Select(uc, other.Id);
                    await TestHost.Until(() => Buttons(uc) == "1111");

                    // Read-only mode overrides the role and turns all buttons off. A new
                    // administrator sign-in does not turn them back on; FlushAsync lets any queued
                    // button update run before that is checked.
                    uc.SetReadOnlyMode(true);
                    Assert.True(uc.IsReadOnlyMode);
                    await TestHost.Until(() => Buttons(uc) == "0000");
                    GlobalUserManager.Instance.Login("admin", RoleType.Administrator);
                    await RecipeScreenTests.FlushAsync(uc);
                    Assert.Equal("0000", Buttons(uc));
                    // Leaving read-only mode brings back the buttons of the signed-in
                    // administrator.
                    uc.SetReadOnlyMode(false);
                    await TestHost.Until(() => Buttons(uc) == "1111");
                });
            }
        }

        [Fact]
        public void ReadOnlyModeSetBeforeTheScreenIsShown_AppliesWhenItIsShown()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // The mode is set on a screen that has not been shown yet, and showing the
                    // screen must still apply it.
                    Add(host, "A", "Alpha", 1);
                    var uc = new UcProduct();
                    uc.SetReadOnlyMode(true);
                    await ShowAsync(host, uc);
                    await TestHost.Until(() => Buttons(uc) == "0000");
                });
            }
        }

        [Fact]
        public void AutoSave_SavesChangesToTheCurrentRecipeWithLogAndBackup()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // A short auto-save period, so that several periods pass during the one-second
                    // wait below.
                    host.Products.ProductConfig.AutoSavePeriod = 300;
                    // The loaded recipe (state 1) is the current recipe, and that is the one
                    // auto-save watches.
                    var a = Add(host, "A", "Alpha", 1, state: 1, data: new byte[] { 1 });
                    var uc = await ShowAsync(host);

                    // Changing the current recipe object in memory, without pressing any button,
                    // is what auto-save picks up.
                    var current = uc.CurrentProductInfo!;
                    current.Remark = "r2";
                    current.Data = new byte[] { 1, 2 };
                    await TestHost.Until(() => Row(host, a.Id).Remark == "r2");
                    var row = Row(host, a.Id);
                    // The save raises the version from 1 to 2 and records the signed-in user as
                    // the updater.
                    Assert.Equal((2, "tester"), (row.VersionSequenceNumber, row.UpdateUserId));
                    Assert.Equal(new byte[] { 1, 2 }, row.Data);

                    // The expected log is the auto-save format filled with the old ID and name,
                    // followed by each changed field as old->new. Here Remark goes from empty to
                    // r2 and the data length goes from 1 to 2 bytes.
                    var log = string.Format(ProductResources.StrLogFormatSaveAuto, "A", "Alpha") + " Remark:->r2 DataLength:1->2";
                    await TestHost.Until(() => Logs(host, a.Id).Count == 1 && Backups(host, a.Id).Count == 1);
                    Assert.Equal(log, Logs(host, a.Id)[0].Log);
                    // The backup keeps the content from before the save (empty remark, one byte of
                    // data) together with the same log text.
                    var backup = Backups(host, a.Id)[0];
                    Assert.Equal(("", log), (backup.Remark, backup.BackupLog));
                    Assert.Equal(new byte[] { 1 }, backup.Data);
                    // The grid row picks up the new remark too.
                    await TestHost.Until(() => Listed(uc).Single().Remark == "r2");

                    // Later periods find nothing changed and write nothing (no condition to await).
                    await Task.Delay(1000);
                    Assert.Equal(2, Row(host, a.Id).VersionSequenceNumber);
                    Assert.Single(Logs(host, a.Id));
                });
            }
        }

        [Fact]
        public void AutoSave_SavesPendingChangesOfTheCurrentRecipeBeforeAnotherIsLoaded()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    // No auto-save period is set here, so any save of A has to come from loading
                    // B.
                    var a = Add(host, "A", "Alpha", 1, state: 1);
                    var b = Add(host, "B", "Beta", 2);
                    var uc = await ShowAsync(host);

                    uc.CurrentProductInfo!.Name = "Alpha2";
                    // Loading B first saves A's pending name change and then unloads A. A ends at
                    // version 2 and state 0.
                    Assert.True(await uc.LoadProductAsync(b.Id));

                    Assert.Equal(("Alpha2", 2, 0), (Row(host, a.Id).Name, Row(host, a.Id).VersionSequenceNumber, Row(host, a.Id).State));
                    Assert.Equal(b.Id, uc.CurrentProductUniqueId);
                    await TestHost.Until(() => Logs(host, a.Id).Count == 1);
                    // The log names A by its name before the change and then lists the change.
                    Assert.Equal(string.Format(ProductResources.StrLogFormatSaveAuto, "A", "Alpha") + " Name:Alpha->Alpha2", Logs(host, a.Id)[0].Log);
                });
            }
        }

        [Fact]
        public void Closing_StopsAutoSaveAndSignInHandling()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    host.Products.ProductConfig.AutoSavePeriod = 300;
                    var a = Add(host, "A", "Alpha", 1, state: 1);
                    var closed = await ShowAsync(host);
                    // Disposing the host form closes the first screen.
                    closed.FindForm()!.Dispose();
                    // Reads the event's backing delegate by reflection. A null field means there
                    // are no handlers, which the empty array covers.
                    var loginHandlers = TestHost.Field<EventHandler<UserInfo>?>(GlobalUserManager.Instance, "OnUserLoginChanged")?.GetInvocationList() ?? new Delegate[0];
                    Assert.DoesNotContain(loginHandlers, x => x.Target == closed);
                    // A second screen is shown. Only this one should still be saving.
                    var uc = await ShowAsync(host);

                    uc.CurrentProductInfo!.Remark = "new";
                    await TestHost.Until(() => Row(host, a.Id).Remark == "new");
                    // Several periods pass; there is no condition to await.
                    await Task.Delay(1000);
                    // Version 2 after several periods shows that the change was saved once and
                    // that the closed screen did not save it again.
                    Assert.Equal(("new", 2), (Row(host, a.Id).Remark, Row(host, a.Id).VersionSequenceNumber));
                });
            }
        }

        [Fact]
        public void LanguageChange_SwitchesTextsMessagesAndLogs()
        {
            using (var host = new TestHost())
            {
                TestHost.Run(async () =>
                {
                    Add(host, "A", "Alpha", 1, state: 1);
                    var b = Add(host, "B", "Beta", 2);
                    var uc = await ShowAsync(host);
                    var grid = TestHost.Field<DataGridView>(uc, "dvMain");
                    try
                    {
                        // The default language shows Chinese texts for the button and the state
                        // cell.
                        Assert.Equal(("新建", "当前"), (uc.btnCreate.Text, grid.Rows[0].Cells["colState"].Value as string));
                        GlobalInternationalizationManager.Language.SetLanguage("en-US");
                        await TestHost.Until(() => uc.btnCreate.Text == "Create" && (grid.Rows[0].Cells["colState"].Value as string) == "Current");
                        Assert.Equal(("Recipe ID", "No."), (grid.Columns["colProductId"].HeaderText, grid.TopLeftHeaderCell.Value as string));

                        // Loading B while English is active writes the load log in English.
                        Assert.True(await uc.LoadProductAsync(b.Id));
                        await TestHost.Until(() => Logs(host, b.Id).Count == 1);
                        Assert.Equal("Dispensing program loaded recipe, ID: B, name: Beta", Logs(host, b.Id)[0].Log);

                        // OK answers the message box that the failed save brings up. The empty
                        // recipe ID is refused with an English message.
                        host.Answer(DialogResult.OK);
                        await EditAndSaveAsync(uc, null, "", "X");
                        await TestHost.Until(() => host.Messages.Count == 1);
                        Assert.Equal("Please enter the recipe ID.", host.Messages[0]);

                        // Switching back leaves the unsaved creation and shows Chinese again.
                        GlobalInternationalizationManager.Language.SetLanguage("zh-CN");
                        await TestHost.Until(() => uc.btnCreate.Visible && uc.btnCreate.Text == "新建");
                        Assert.False(uc.btnSave.Visible);
                    }
                    finally
                    {
                        // Restores the default language even when an assertion fails, so later
                        // tests still see Chinese texts.
                        GlobalInternationalizationManager.Language.SetLanguage("zh-CN");
                    }
                });
            }
        }

        /// <summary>
        /// Enabled state of Create, Update, Delete and Load, as "1" or "0" each.
        /// </summary>
        private static string Buttons(UcProduct uc)
        {
            // For example, a screen with only Load enabled gives "0001".
            return string.Concat(new[] { uc.btnCreate, uc.btnUpdate, uc.btnDelete, uc.btnLoad }.Select(x => x.Enabled ? "1" : "0"));
        }
    }
}
