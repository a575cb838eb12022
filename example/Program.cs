/*
 * Starts a standalone window that opens the recipe database, logs a user in and shows the recipe
 * and backup screens without the dispensing program. Main reads up to four positional arguments,
 * registers three managers that all point at the same database file, logs in, sets the language
 * and then runs the form from CreateMainForm. The managers and the login are set up before the
 * form is built, so the controls created in CreateMainForm can look them up when they start.
 */
using Garretor.Dispenser;
using Garretor.Internationalization;
using Garretor.Product.Managers;
using Garretor.Product.UI.UserControls;
using Garretor.Product.UI.UserControls.Backup;
using Garretor.User;
using Garretor.User.Enums;
using System;
using System.IO;
using System.Windows.Forms;

namespace Garretor.Product.Example
{
    /// <summary>
    /// 示例程序：代替点胶程序打开配方数据库、登录用户，并显示配方管理和配方备份界面。
    /// 参数：[数据库文件] [用户名] [角色] [语言]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Each argument falls back to a default when it is missing, so running with no
            // arguments opens products.db beside the executable as "admin", Administrator,
            // "zh-CN".
            var dbPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.db");
            var userName = args.Length > 1 ? args[1] : "admin";
            // Enum.Parse ignores case here, so "administrator" is accepted, but a name that is not
            // a RoleType member throws and the program stops before any window opens.
            var role = args.Length > 2 ? (RoleType)Enum.Parse(typeof(RoleType), args[2], true) : RoleType.Administrator;
            var language = args.Length > 3 ? args[3] : "zh-CN";

            // The registration names are the keys for GlobalManager.GetManager, which returns null
            // for any name that was never registered, so they must match the names the controls
            // look up.
            GlobalManager.Instance.RegisterManager("ProductManager", new ProductManager(dbPath));
            GlobalManager.Instance.RegisterManager("ProductBackupManager", new ProductBackupManager(dbPath));
            GlobalManager.Instance.RegisterManager("ProductLogManager", new ProductLogManager(dbPath));

            GlobalUserManager.Instance.Login(userName, role);
            GlobalInternationalizationManager.Language.SetLanguage(language);

            Application.EnableVisualStyles();
            Application.Run(CreateMainForm(userName, role));
        }

        /// <summary>
        /// 在同一页上放置配方列表和备份列表：点击备份数打开该配方的备份，回退后刷新配方列表。
        /// </summary>
        internal static (UcProductList, UcBackupList) AddBackupPages(Control page)
        {
            var productList = new UcProductList { Dock = DockStyle.Fill };
            var backupList = new UcBackupList { Dock = DockStyle.Fill, Visible = false };
            // Only one of the two lists is visible at a time. This handler switches from the
            // recipe list to the backups of the chosen recipe.
            productList.OnViewProductBackup = id =>
            {
                backupList.SetProductId(id);
                productList.Visible = false;
                backupList.Visible = true;
            };
            productList.OnRevertFinished = productList.RefreshData;
            // The revert task is discarded rather than awaited, so this handler returns at once,
            // and the recipe list refreshes through OnRevertFinished.
            backupList.OnRevert = (productId, backupId, items, needBackup) => _ = productList.RevertDataAsync(productId, backupId, items, needBackup);
            // Returning refreshes the recipe list so its backup counts and data reflect any revert
            // done while the backup list was shown.
            backupList.OnReturn = () =>
            {
                backupList.Visible = false;
                productList.Visible = true;
                productList.RefreshData();
            };
            // Both lists fill the same page, and visibility alone decides which one is seen.
            page.Controls.Add(backupList);
            page.Controls.Add(productList);
            return (productList, backupList);
        }

        private static Form CreateMainForm(string userName, RoleType role)
        {
            var form = new Form
            {
                Text = "配方管理",
                Size = new System.Drawing.Size(1400, 860),
                StartPosition = FormStartPosition.CenterScreen,
            };

            var tabs = new TabControl { Dock = DockStyle.Fill };
            var tabProduct = new TabPage("配方");
            var tabBackup = new TabPage("备份");
            tabs.TabPages.Add(tabProduct);
            tabs.TabPages.Add(tabBackup);

            tabProduct.Controls.Add(new UcProduct { Dock = DockStyle.Fill });

            // The returned pair of lists is not needed here because the two lists are already
            // wired to each other.
            AddBackupPages(tabBackup);

            var menu = new MenuStrip();
            var menuLanguage = new ToolStripMenuItem("语言 Language");
            menuLanguage.DropDownItems.Add("中文", null, (s, e) => GlobalInternationalizationManager.Language.SetLanguage("zh-CN"));
            menuLanguage.DropDownItems.Add("English", null, (s, e) => GlobalInternationalizationManager.Language.SetLanguage("en-US"));
            var menuUser = new ToolStripMenuItem("用户 User");
            // The login item logs back in with the same user name and role that were given at
            // startup.
            menuUser.DropDownItems.Add($"登录 Login ({userName}, {role})", null, (s, e) => GlobalUserManager.Instance.Login(userName, role));
            menuUser.DropDownItems.Add("退出 Logout", null, (s, e) => GlobalUserManager.Instance.Logout());
            menu.Items.Add(menuLanguage);
            menu.Items.Add(menuUser);

            // The menu is added after the tabs, which puts it at the back of the z-order. It is
            // therefore docked first at the top, and the filled tab control takes the space that
            // is left.
            form.Controls.Add(tabs);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;
            return form;
        }
    }
}
