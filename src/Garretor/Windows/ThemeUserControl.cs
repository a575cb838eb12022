using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Garretor.Windows
{
    /// <summary>
    /// 主题颜色
    /// </summary>
    public interface IThemeColors
    {
        bool IsDarkMode { get; }

        Color BackColor { get; }

        Color ForeColor { get; }
    }

    /// <summary>
    /// 主题
    /// </summary>
    public class Theme : IThemeColors
    {
        public static Theme? CurrentTheme { get; set; }

        public bool IsDarkMode { get; set; }

        public Color BackColor { get; set; } = SystemColors.Control;

        public Color ForeColor { get; set; } = SystemColors.ControlText;
    }

    /// <summary>
    /// 支持主题的用户控件
    /// </summary>
    public class ThemeUserControl : UserControl
    {
        /// <summary>
        /// 本控件的主题，为空时使用当前主题。
        /// </summary>
        public Theme? ThisTheme { get; set; }

        /// <summary>
        /// Safe from any thread: before the handle exists, or once it is gone, the call is
        /// dropped; otherwise the change is queued to the UI thread without waiting.
        /// </summary>
        public void SetCursor(Cursor cursor)
        {
            try
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(() => Cursor = cursor));
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 重新应用主题颜色
        /// </summary>
        public void ResetTheme()
        {
            var theme = ThisTheme ?? Theme.CurrentTheme;
            if (theme != null)
            {
                ApplyTheme(this, theme);
            }
        }

        private static void ApplyTheme(Control control, IThemeColors theme)
        {
            control.BackColor = theme.BackColor;
            control.ForeColor = theme.ForeColor;
            foreach (Control child in control.Controls)
            {
                ApplyTheme(child, theme);
            }
        }
    }
}
