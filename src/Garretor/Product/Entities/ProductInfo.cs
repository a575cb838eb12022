/*
 * Carries a recipe between the database row and the dispensing program. It copies the identity,
 * text fields, data and version from a row, and can write its content back into a new row or an
 * existing one.
 */
namespace Garretor.Product.Entities
{
    /// <summary>
    /// 点胶程序使用的配方信息
    /// </summary>
    public class ProductInfo
    {
        public ProductInfo(Product_row row)
        {
            Id = row.Id;
            ProductId = row.ProductId;
            Name = row.Name;
            Remark = row.Remark;
            // Cloning detaches this object's data from the row it was read from.
            Data = (byte[]?)row.Data?.Clone();
            VersionSequenceNumber = row.VersionSequenceNumber;
        }

        public long Id { get; set; }

        public string ProductId { get; set; }

        public string Name { get; set; }

        public string Remark { get; set; }

        public byte[]? Data { get; set; }

        public int VersionSequenceNumber { get; set; }

        public Product_row ToProduct_row()
        {
            // The new row gets this Id and version, the current time as its creation and update
            // times, and defaults for State, Sort and the user fields.
            var row = new Product_row(Id)
            {
                VersionSequenceNumber = VersionSequenceNumber,
            };
            return ToProduct_row(row);
        }

        /// <summary>
        /// 把配方内容（代号、名称、备注、数据）写入指定记录。
        /// </summary>
        public Product_row ToProduct_row(Product_row target)
        {
            target.ProductId = ProductId;
            target.Name = Name;
            target.Remark = Remark;
            // This assigns the same array instead of a copy, so later changes to this object's
            // Data array also appear in the target row.
            target.Data = Data;
            return target;
        }
    }
}
