/*
 * Defines the stored backup of a recipe row, a list-display version of it and the backup count for
 * each recipe row. The display class copies every public property of the stored row by reflection
 * and adds fields for the list to fill in.
 */
using System;

namespace Garretor.Product.Entities
{
    /// <summary>
    /// 配方备份记录
    /// </summary>
    public class ProductBackup_row
    {
        public ProductBackup_row()
        {
            // Rows read back from the database are first built here with the current time, and the
            // stored value then overwrites it.
            CreationTime = DateTime.Now;
        }

        public long Id { get; set; }

        /// <summary>
        /// 所属配方记录的Id
        /// </summary>
        public long ProductRowId { get; set; }

        public string ProductId { get; set; } = "";

        public DateTime ProductCreationTime { get; set; }

        public string Name { get; set; } = "";

        public byte[]? Data { get; set; }

        public string Remark { get; set; } = "";

        public DateTime BackupTime { get; set; }

        public string? BackupLog { get; set; }

        public string? BackupUserId { get; set; }

        /// <summary>
        /// BackupBLL does not set this, so new backups keep 0.
        /// </summary>
        public long ProductLogRowId { get; set; }

        public DateTime? LoadTime { get; set; }

        public DateTime UpdateTime { get; set; }

        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// 备份列表显示项
    /// </summary>
    public class ProductBackup_view : ProductBackup_row
    {
        public ProductBackup_view(ProductBackup_row row)
        {
            // Every public property of ProductBackup_row is copied, so a property added to the row
            // is carried over without changing this constructor.
            foreach (var p in typeof(ProductBackup_row).GetProperties())
            {
                p.SetValue(this, p.GetValue(row));
            }
            // Log mirrors BackupLog at construction time, and later changes to either one do not
            // update the other.
            Log = row.BackupLog;
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int SN { get; set; }

        /// <summary>
        /// The copy loop leaves this and SN unset, so the list that shows the views must fill them
        /// in.
        /// </summary>
        public string? BackupUserName { get; set; }

        /// <summary>
        /// 备份说明
        /// </summary>
        public string? Log { get; set; }
    }

    /// <summary>
    /// 配方的备份数
    /// </summary>
    public class ProductBackup_count
    {
        /// <summary>
        /// 配方记录的Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// In GetCountByIdAsync, Id is the grouped ProductRowId, and Count is the number of backup
        /// rows for it.
        /// </summary>
        public long Count { get; set; }
    }
}
