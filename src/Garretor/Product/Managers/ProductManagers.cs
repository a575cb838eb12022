/*
 * Declares the recipe, backup and change-log managers and implements them on the generic SQLite
 * repository. Each manager maps one entity type to a table of the same name in the shared database
 * file. The recipe manager adds a transaction that marks one recipe as current, and the backup
 * manager adds a grouped count of backups per recipe row.
 */
using Garretor.Dispenser.Managers.SQLiteManagers;
using Garretor.Product.Entities;
using Garretor.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garretor.Product.Managers
{
    /// <summary>
    /// 配方管理
    /// </summary>
    public interface IProductManager : ISQLiteManager<Product_row>
    {
        ProductConfig ProductConfig { get; }

        /// <summary>
        /// 新增配方，成功时返回该记录。
        /// </summary>
        Task<Product_row?> InsertProductAsync(Product_row product);

        /// <summary>
        /// 修改配方，返回受影响的行数。
        /// </summary>
        Task<int> UpdateProductAsync(Product_row product);

        /// <summary>
        /// 设为当前配方（State 1），原当前配方改为未加载（State 0）。
        /// </summary>
        bool SetCurrentProductAsync(long id, string userName);
    }

    /// <summary>
    /// 配方备份管理
    /// </summary>
    public interface IProductBackupManager : ISQLiteManager<ProductBackup_row>
    {
        /// <summary>
        /// 各配方记录的备份数
        /// </summary>
        Task<List<ProductBackup_count>> GetCountByIdAsync();
    }

    /// <summary>
    /// 配方变更记录管理
    /// </summary>
    public interface IProductLogManager : ISQLiteManager<ProductLog_row>
    {
    }

    public class ProductManager : SQLiteRepository<Product_row>, IProductManager
    {
        public ProductManager(string dbPath) : base(dbPath)
        {
        }

        /// <summary>
        /// Settings are read once when the manager is constructed, so later edits to the
        /// configuration file need a new manager.
        /// </summary>
        public ProductConfig ProductConfig { get; } = ProductConfig.FromAppSettings();

        public async Task<Product_row?> InsertProductAsync(Product_row product)
        {
            return await InsertAsync(product);
        }

        public Task<int> UpdateProductAsync(Product_row product)
        {
            return UpdateAsync(product);
        }

        /// <summary>
        /// The method runs synchronously and returns once both updates have been committed or
        /// rolled back.
        /// </summary>
        public bool SetCurrentProductAsync(long id, string userName)
        {
            return Execute(connection =>
            {
                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    // The load time is stored as Ticks, which matches how the repository stores
                    // DateTime. Rows with State 9 are never made current.
                    command.CommandText = $"UPDATE \"{TableName}\" SET \"State\" = 1, \"LoadTime\" = @loadTime, \"LoadUserId\" = @userName WHERE \"Id\" = @id AND \"State\" <> 9";
                    command.Parameters.AddWithValue("@loadTime", DateTime.Now.Ticks);
                    command.Parameters.AddWithValue("@userName", userName);
                    command.Parameters.AddWithValue("@id", id);
                    // Exactly one row must change. A missing Id or a deleted row rolls back, so
                    // the previous current recipe is kept.
                    if (command.ExecuteNonQuery() != 1)
                    {
                        transaction.Rollback();
                        return false;
                    }
                    // This step runs only after the target row is set, so at most one row keeps
                    // State 1 after the commit.
                    command.CommandText = $"UPDATE \"{TableName}\" SET \"State\" = 0 WHERE \"State\" = 1 AND \"Id\" <> @id";
                    command.ExecuteNonQuery();
                    transaction.Commit();
                    return true;
                }
            });
        }
    }

    public class ProductBackupManager : SQLiteRepository<ProductBackup_row>, IProductBackupManager
    {
        public ProductBackupManager(string dbPath) : base(dbPath)
        {
        }

        /// <summary>
        /// Only recipe rows that have at least one backup appear. For example, backups with
        /// ProductRowId 3, 3 and 7 give (3, 2) and (7, 1).
        /// </summary>
        public Task<List<ProductBackup_count>> GetCountByIdAsync()
        {
            // Task.Run moves the locked database work off the caller's thread.
            return Task.Run(() => Execute(connection =>
            {
                var list = new List<ProductBackup_count>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"SELECT \"ProductRowId\", COUNT(*) FROM \"{TableName}\" GROUP BY \"ProductRowId\"";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new ProductBackup_count { Id = reader.GetInt64(0), Count = reader.GetInt64(1) });
                        }
                    }
                }
                return list;
            }));
        }
    }

    /// <summary>
    /// Uses only the base insert, query and delete operations.
    /// </summary>
    public class ProductLogManager : SQLiteRepository<ProductLog_row>, IProductLogManager
    {
        public ProductLogManager(string dbPath) : base(dbPath)
        {
        }
    }
}
