/*
 * Copies a recipe row into a new backup row, stamped with the current time and the logged-in
 * user's Dicname, and inserts it through the given backup manager. Success is judged by the Id the
 * insert writes back. Failures are reported as false instead of being thrown.
 */
using Garretor.Product.Entities;
using Garretor.Product.Managers;
using Garretor.User;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Garretor.Product
{
    /// <summary>
    /// 配方备份业务
    /// </summary>
    public static class BackupBLL
    {
        /// <summary>
        /// 备份配方记录，备份用户为当前登录用户。返回是否保存成功。
        /// </summary>
        public static async Task<bool> SaveBackupAsync(IProductBackupManager? backupManager, Product_row product, string? backupLog, ILogger? logger)
        {
            try
            {
                // Callers often get the manager from GlobalManager, which gives null when it is
                // missing, so a missing manager means no backup.
                if (backupManager == null)
                    return false;

                var backup = new ProductBackup_row()
                {
                    ProductRowId = product.Id,
                    ProductId = product.ProductId,
                    ProductCreationTime = product.CreationTime,
                    Name = product.Name,
                    Data = (byte[]?)product.Data?.Clone(),
                    Remark = product.Remark,
                    BackupTime = DateTime.Now,
                    BackupLog = backupLog,
                    BackupUserId = GlobalUserManager.Instance?.CurrentUserInfo?.Dicname,
                    LoadTime = product.LoadTime,
                    UpdateTime = product.UpdateTime,
                };
                await backupManager.InsertAsync(backup);
                // The backup is built with Id 0, so the insert lets the database assign the Id and
                // writes it back. A positive Id means the row was stored.
                return backup.Id > 0;
            }
            catch (Exception ex)
            {
                // Exceptions from the insert, such as database errors, are written to debug output
                // and to the logger, and the method returns false.
                var msgLog = ex.Message + Environment.NewLine + ex.StackTrace;
                Debug.WriteLine(msgLog);
                logger?.LogError(msgLog);
                return false;
            }
        }
    }
}
