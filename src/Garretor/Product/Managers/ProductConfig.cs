/*
 * Reads recipe settings from the program's appSettings, and any key that is missing or cannot be
 * parsed keeps its default.
 */
using System.Configuration;

namespace Garretor.Product.Managers
{
    /// <summary>
    /// 配方管理设置，读自程序配置文件的 appSettings。
    /// </summary>
    public class ProductConfig
    {
        /// <summary>
        /// 修改配方时自动备份修改前的内容
        /// </summary>
        public bool AutoBackup { get; set; } = true;

        /// <summary>
        /// 当前配方自动保存周期（毫秒）
        /// </summary>
        public int AutoSavePeriod { get; set; } = 60000;

        /// <summary>
        /// 变更记录留存天数，小于0不删除。
        /// </summary>
        public int LogDays { get; set; } = -1;

        /// <summary>
        /// For example, AutoSavePeriod="abc" or no LogDays key keeps 60000 and -1. bool.TryParse
        /// accepts "true" or "False" in any case.
        /// </summary>
        public static ProductConfig FromAppSettings()
        {
            var settings = ConfigurationManager.AppSettings;
            var config = new ProductConfig();
            if (bool.TryParse(settings["AutoBackup"], out var autoBackup))
                config.AutoBackup = autoBackup;
            if (int.TryParse(settings["AutoSavePeriod"], out var autoSavePeriod))
                config.AutoSavePeriod = autoSavePeriod;
            if (int.TryParse(settings["LogDays"], out var logDays))
                config.LogDays = logDays;
            return config;
        }
    }
}
