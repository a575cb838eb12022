/*
 * Defines the stored recipe row and a list-display version of it. The display version copies every
 * public row property by reflection and adds a serial number, the backup count and the state name
 * for the list to fill in.
 */
using System;

namespace Garretor.Product.Entities
{
    /// <summary>
    /// 配方记录
    /// </summary>
    public class Product_row
    {
        public Product_row()
        {
            // Both times are set from one reading, so a new row starts with equal creation and
            // update times.
            CreationTime = DateTime.Now;
            UpdateTime = CreationTime;
        }

        public Product_row(long id) : this()
        {
            Id = id;
        }

        public long Id { get; set; }

        /// <summary>
        /// 配方代号
        /// </summary>
        public string ProductId { get; set; } = "";

        public string Name { get; set; } = "";

        public string Remark { get; set; } = "";

        /// <summary>
        /// 配方数据
        /// </summary>
        public byte[]? Data { get; set; }

        public int Sort { get; set; }

        /// <summary>
        /// 1 已加载，0 未加载，9 已删除。
        /// </summary>
        public int State { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime UpdateTime { get; set; }

        public DateTime? LoadTime { get; set; }

        public DateTime? DeleteTime { get; set; }

        public string? CreateUserId { get; set; }

        public string? UpdateUserId { get; set; }

        public string? LoadUserId { get; set; }

        public string? DeleteUserId { get; set; }

        /// <summary>
        /// 版本号，每次修改加1。
        /// </summary>
        public int VersionSequenceNumber { get; set; }
    }

    /// <summary>
    /// 配方列表显示项
    /// </summary>
    public class Product_view : Product_row
    {
        public Product_view(Product_row row)
        {
            foreach (var p in typeof(Product_row).GetProperties())
            {
                // Every public property of Product_row is copied, so a new row property appears in
                // the view without changing this constructor. SN, BackupCount and StateName stay
                // at their defaults until the list sets them.
                p.SetValue(this, p.GetValue(row));
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int SN { get; set; }

        /// <summary>
        /// 备份数
        /// </summary>
        public long BackupCount { get; set; }

        /// <summary>
        /// 状态名称
        /// </summary>
        public string? StateName { get; set; }
    }
}
