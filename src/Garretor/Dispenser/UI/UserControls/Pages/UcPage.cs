/*
 * Provides a pager bar with first, previous, next and last buttons and a "page/pages (total)"
 * label. A click moves PageModel.PageIndex and then awaits the load callback given by the owner.
 * The owner is expected to update DataTotalCount and call SetButtonEnable after loading, because
 * the buttons start disabled and only SetButtonEnable enables them.
 */
using Garretor.Dispenser.Entities.Pages;
using Garretor.Windows.Forms;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Garretor.Dispenser.UI.UserControls.Pages
{
    /// <summary>
    /// 分页控件：首页、上一页、下一页、末页，显示“当前页/总页数 (总数)”。
    /// </summary>
    public class UcPage : UserControl
    {
        /// <summary>
        /// The owner's reload routine. It reads PageModel to know which page to fetch.
        /// </summary>
        private readonly Func<Task> _load;
        private readonly Button btnFirst;
        private readonly Button btnPrevious;
        private readonly Button btnNext;
        private readonly Button btnLast;
        private readonly Label lblPage;

        public PageModel PageModel { get; } = new PageModel();

        /// <param name="load">页码变更后调用，重新加载当前页数据。</param>
        public UcPage(Func<Task> load)
        {
            _load = load;
            btnFirst = NewButton("btnFirst", "|<");
            btnPrevious = NewButton("btnPrevious", "<");
            btnNext = NewButton("btnNext", ">");
            btnLast = NewButton("btnLast", ">|");
            lblPage = new Label
            {
                Name = "lblPage",
                AutoSize = true,
                Margin = new Padding(6, 9, 6, 0),
            };
            var flpPage = new FlowLayoutPanel
            {
                Name = "flpPage",
                Dock = DockStyle.Fill,
                WrapContents = false,
            };
            flpPage.Controls.AddRange(new Control[] { btnFirst, btnPrevious, lblPage, btnNext, btnLast });
            Controls.Add(flpPage);
            Name = "UcPage";
            Size = new Size(400, 36);
        }

        private Button NewButton(string name, string text)
        {
            var button = new Button
            {
                Name = name,
                Text = text,
                Size = new Size(40, 28),
                Enabled = false,
            };
            // All four buttons share one handler that tells them apart by control Name, so
            // renaming a button breaks its click.
            button.Click += Button_Click;
            return button;
        }

        private async void Button_Click(object? sender, EventArgs e)
        {
            try
            {
                // An unknown sender leaves PageIndex unchanged but still reloads the current page.
                switch ((sender as Control)?.Name)
                {
                    case "btnFirst":
                        PageModel.PageIndex = 1;
                        break;
                    case "btnPrevious":
                        PageModel.PageIndex = Math.Max(1, PageModel.PageIndex - 1);
                        break;
                    case "btnNext":
                        // Next is clamped to PageCount. With 45 records and a page size of 20,
                        // PageCount is 3, so clicking Next on page 3 stays on page 3.
                        PageModel.PageIndex = Math.Min(PageModel.PageCount, PageModel.PageIndex + 1);
                        break;
                    case "btnLast":
                        PageModel.PageIndex = PageModel.PageCount;
                        break;
                }
                // Errors from the reload are only written to debug output, and the page index
                // keeps its new value.
                await _load();
            }
            catch (Exception ex)
            {
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
            }
        }

        /// <summary>
        /// 按当前页启用按钮并更新页码显示，可在任意线程调用。
        /// </summary>
        public Task SetButtonEnable()
        {
            // Before the handle exists, or after the control is disposed, nothing is updated and
            // the buttons keep their current states.
            if (!IsHandleCreated || IsDisposed)
                return Task.CompletedTask;

            ControlExtensions.Invoke(this, () =>
            {
                var pageIndex = PageModel.PageIndex;
                var pageCount = PageModel.PageCount;
                btnFirst.Enabled = pageIndex > 1;
                btnPrevious.Enabled = pageIndex > 1;
                // For example, on page 1 of 1 every button is disabled, and on page 2 of 3 every
                // button is enabled.
                btnNext.Enabled = pageIndex < pageCount;
                btnLast.Enabled = pageIndex < pageCount;
                lblPage.Text = $"{pageIndex}/{pageCount} ({PageModel.DataTotalCount})";
            });
            return Task.CompletedTask;
        }
    }
}
