using Garretor.Dispenser;
using Garretor.Internationalization;
using Garretor.Product.Managers;
using Garretor.User;
using Garretor.User.Enums;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garretor.Product.Tests
{
    /// <summary>
    /// Runs test bodies on one UI thread with a message loop, as the dispensing program does, on a
    /// fresh SQLite file whose managers are registered in GlobalManager.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        private static readonly Form _uiForm = StartUiThread();

        private readonly List<Form> _forms = new List<Form>();

        public string DbPath { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");

        public ProductManager Products { get; }

        public ProductBackupManager Backups { get; }

        public ProductLogManager Logs { get; }

        /// <summary>
        /// Texts of the message boxes answered by <see cref="Answer"/>.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        public TestHost(RoleType role = RoleType.Administrator)
        {
            Products = new ProductManager(DbPath);
            Backups = new ProductBackupManager(DbPath);
            Logs = new ProductLogManager(DbPath);
            GlobalManager.Instance.RegisterManager("ProductManager", Products);
            GlobalManager.Instance.RegisterManager("ProductBackupManager", Backups);
            GlobalManager.Instance.RegisterManager("ProductLogManager", Logs);
            Run(() =>
            {
                GlobalInternationalizationManager.Language.SetLanguage("zh-CN");
                GlobalUserManager.Instance.Login("tester", role);
                return Task.CompletedTask;
            });
        }

        private static Form StartUiThread()
        {
            Form? form = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    form = new Form { ShowInTaskbar = false };
                    _ = form.Handle;
                    ready.Set();
                    Application.Run();
                })
                { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            return form!;
        }

        /// <summary>
        /// Runs the body on the UI thread and waits for it.
        /// </summary>
        public static void Run(Func<Task> body, int timeoutMs = 30000)
        {
            Task? task = null;
            _uiForm.Invoke(new Action(() => task = body()));
            if (!task!.Wait(timeoutMs))
                throw new TimeoutException("The UI work did not finish.");
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Shows the control in a form, so that it loads and gets its handle.
        /// </summary>
        public T Show<T>(T control) where T : Control
        {
            var form = new Form { Size = new System.Drawing.Size(1300, 800) };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            _forms.Add(form);
            return control;
        }

        /// <summary>
        /// Waits on the UI thread, letting the message loop run, until the condition holds.
        /// </summary>
        public static async Task Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The condition was not met in time.");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Answers the next message boxes with the given result and records their texts.
        /// </summary>
        public void Answer(DialogResult result)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name.Contains("MessageBox") && form.Visible)
                    {
                        Messages.Add(form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) as string ?? form.Text);
                        form.DialogResult = result;
                    }
                }
            };
            timer.Start();
            _forms.Add(new Form { Tag = timer });
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(target);
        }

        public void Dispose()
        {
            Run(() =>
            {
                foreach (var form in _forms)
                {
                    (form.Tag as System.Windows.Forms.Timer)?.Dispose();
                    form.Dispose();
                }
                return Task.CompletedTask;
            });
            try
            {
                File.Delete(DbPath);
            }
            catch (IOException)
            {
            }
        }
    }
}
