using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Garretor.Dispenser.Managers.SQLiteManagers
{
    /// <summary>
    /// SQLite 数据表管理
    /// </summary>
    public interface ISQLiteManager<T> where T : class, new()
    {
        /// <summary>
        /// 查询一页记录和符合条件的总数。pageSize 为0时返回全部；页码从1开始，0也表示第一页。
        /// </summary>
        Task<(List<T>, long)> GetListAndCountAsync(Expression<Func<T, bool>> predicate, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy, int pageIndex = 0, int pageSize = 0);

        /// <summary>
        /// 插入记录；Id 为0时由数据库生成并写回记录。
        /// </summary>
        Task<T> InsertAsync(T entity);

        /// <summary>
        /// 删除符合条件的记录，返回删除数。
        /// </summary>
        Task<int> DeleteAsync(Expression<Func<T, bool>> predicate);
    }
}
