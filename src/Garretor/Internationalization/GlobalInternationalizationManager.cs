/*
 * Holds the current language name in a singleton and announces changes through an event.
 * Subscribers can then re-apply control resources with the SetLanguage extension. That extension
 * maps a language name to the culture the resources were designed in and walks the control tree,
 * applying resources by control and column name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Garretor.Internationalization
{
    /// <summary>
    /// 全局多语言管理
    /// </summary>
    public class GlobalInternationalizationManager
    {
        public static GlobalInternationalizationManager Language { get; } = new GlobalInternationalizationManager();

        /// <summary>
        /// No validation is done, so any string passed to SetLanguage becomes the current language.
        /// </summary>
        private string _language = "zh-CN";

        /// <summary>
        /// 语言变更事件，参数为新的语言名称。
        /// </summary>
        public event EventHandler<string>? OnLanguageChanged;

        public string GetCurrentLanguage()
        {
            return _language;
        }

        /// <summary>
        /// 切换语言并通知订阅者。
        /// </summary>
        public void SetLanguage(string language)
        {
            _language = language;
            // The event is raised on the caller's thread, and it is raised even when the language
            // is unchanged.
            OnLanguageChanged?.Invoke(this, language);
        }
    }

    /// <summary>
    /// 多语言扩展方法
    /// </summary>
    public static class InternationalizationExtensions
    {
        /// <summary>
        /// 资源设计时所用的区域名称：英文为 "en"，其余为中文 "zh-CN"。
        /// </summary>
        public static string ToDesignedCultureInfoName(this string language)
        {
            // For example, "en-US" and "EN" give "en", while "zh-TW", "ja" and an empty string all
            // give "zh-CN".
            if (!string.IsNullOrEmpty(language) && language.StartsWith("en", StringComparison.OrdinalIgnoreCase))
                return "en";
            return "zh-CN";
        }

        /// <summary>
        /// 按指定语言重新应用控件、其命名子控件和表格列的本地化资源。
        /// </summary>
        public static void SetLanguage(this Control control, string language)
        {
            var culture = new CultureInfo(language.ToDesignedCultureInfoName());
            // Resources are looked up by the control's runtime type, so a derived control uses the
            // resource set of the derived class.
            var resources = new ComponentResourceManager(control.GetType());
            resources.ApplyResources(control, "$this", culture);
            ApplyResources(resources, control, culture);
        }

        private static void ApplyResources(ComponentResourceManager resources, Control parent, CultureInfo culture)
        {
            foreach (Control child in parent.Controls)
            {
                // Skipping an unnamed child also skips all of its descendants, because the
                // recursion below is never reached for it.
                if (string.IsNullOrEmpty(child.Name))
                    continue;
                resources.ApplyResources(child, child.Name, culture);
                if (child is DataGridView grid)
                {
                    foreach (DataGridViewColumn column in grid.Columns)
                    {
                        // Grid columns are not in Controls, so they need their own pass, keyed by
                        // column name.
                        resources.ApplyResources(column, column.Name, culture);
                    }
                }
                // A nested user control applies its own resources.
                if (!(child is UserControl))
                {
                    ApplyResources(resources, child, culture);
                }
            }
        }
    }
}
