/*
 * Defines a recipe change-log row whose creation time is set to the current time when the row is
 * constructed.
 */
using System;

namespace Garretor.Product.Entities
{
    /// <summary>
    /// 配方变更记录
    /// </summary>
    public class ProductLog_row
    {
        public ProductLog_row()
        {
            CreationTime = DateTime.Now;
        }

        public long Id { get; set; }

        public long ProductRowId { get; set; }

        public string? User { get; set; }

        public string? Log { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
