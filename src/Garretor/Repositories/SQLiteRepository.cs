/*
 * Maps an entity type to a SQLite table through reflection and gives it insert, update, delete and
 * in-memory query operations. Every operation runs through Execute, which takes a process-wide
 * lock, opens a fresh connection and creates the table on first use. Reads load the whole table
 * and filter with compiled predicates in memory. DateTime values are stored as Ticks, bools as 0
 * or 1 and enums as integers, and FromDb reverses these conversions when reading.
 */
using Garretor.Dispenser.Managers.SQLiteManagers;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Garretor.Repositories
{
    /// <summary>
    /// SQLite 数据表仓储：表名为实体类名，列为实体的公共属性，Id 为自增主键。
    /// </summary>
    public class SQLiteRepository<T> : ISQLiteManager<T> where T : class, new()
    {
        private readonly string _connectionString;

        /// <summary>
        /// Only public instance properties that can be read and written and have a type ColumnType
        /// accepts are kept. Their order fixes the column order in CREATE, SELECT and INSERT, and
        /// ReadAll depends on that order when it reads by index.
        /// </summary>
        private readonly PropertyInfo[] _properties;

        /// <summary>
        /// Every T must have a public Id property that converts to long. Without one, the first
        /// operation fails.
        /// </summary>
        private readonly PropertyInfo _idProperty;

        /// <summary>
        /// The flag is per instance and is set only after the CREATE statement succeeds. CREATE
        /// TABLE IF NOT EXISTS leaves an existing table as it is, so that table's columns must
        /// already match T.
        /// </summary>
        private bool _tableCreated = false;

        /// <summary>
        /// Derived managers use this name in their own SQL, for example "Product_row".
        /// </summary>
        protected string TableName { get; } = typeof(T).Name;

        public SQLiteRepository(string dbPath)
        {
            _connectionString = new SqliteConnectionStringBuilder { DataSource = dbPath }.ToString();
            _properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && ColumnType(p.PropertyType) != null)
                .ToArray();
            _idProperty = typeof(T).GetProperty("Id")!;
        }

        public Task<(List<T>, long)> GetListAndCountAsync(Expression<Func<T, bool>> predicate, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy, int pageIndex = 0, int pageSize = 0)
        {
            return Task.Run(() =>
            {
                // The whole table is read under the lock, and filtering, ordering and paging then
                // happen in memory after the lock is released.
                var rows = Execute(ReadAll).Where(predicate.Compile()).AsQueryable();
                // With a null orderBy, rows stay in the order the table returned them.
                var ordered = orderBy != null ? orderBy(rows) : rows;
                // The count is taken before paging, so it is the total number of matching rows.
                long count = ordered.LongCount();
                // For example, 45 matches with pageIndex 3 and pageSize 20 skip 40 and return 5
                // rows with a count of 45. A pageIndex of 0 is treated as 1, and a pageSize of 0
                // returns all 45.
                var page = pageSize > 0 ? ordered.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize) : ordered;
                return (page.ToList(), count);
            });
        }

        public Task<T> InsertAsync(T entity)
        {
            return Task.Run(() => Execute(connection =>
            {
                // An Id of 0 means a new row. The Id column is left out so that AUTOINCREMENT
                // assigns it. A nonzero Id is inserted as given, and an existing Id makes the
                // insert fail.
                var isNew = Convert.ToInt64(_idProperty.GetValue(entity)) == 0;
                var columns = _properties.Where(p => !(isNew && p == _idProperty)).ToArray();
                using (var command = connection.CreateCommand())
                {
                    // Parameters are named by position, @p0, @p1 and so on, matching the columns
                    // array.
                    command.CommandText = $"INSERT INTO \"{TableName}\" ({string.Join(", ", columns.Select(p => $"\"{p.Name}\""))}) VALUES ({string.Join(", ", columns.Select((p, i) => "@p" + i))})";
                    for (int i = 0; i < columns.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, ToDb(columns[i].GetValue(entity)));
                    }
                    command.ExecuteNonQuery();
                }
                if (isNew)
                {
                    using (var command = connection.CreateCommand())
                    {
                        // last_insert_rowid belongs to the connection, so it must be read on this
                        // same connection before it closes, while the lock keeps other inserts
                        // out.
                        command.CommandText = "SELECT last_insert_rowid()";
                        _idProperty.SetValue(entity, FromDb(command.ExecuteScalar(), _idProperty.PropertyType));
                    }
                }
                return entity;
            }));
        }

        /// <summary>
        /// 按 Id 更新记录的全部列，返回受影响的行数。
        /// </summary>
        public Task<int> UpdateAsync(T entity)
        {
            return Task.Run(() => Execute(connection =>
            {
                // Every non-Id column is overwritten from the entity, so a partly filled entity
                // clears the columns it leaves unset. No matching Id returns 0.
                var columns = _properties.Where(p => p != _idProperty).ToArray();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"UPDATE \"{TableName}\" SET {string.Join(", ", columns.Select((p, i) => $"\"{p.Name}\" = @p{i}"))} WHERE \"Id\" = @id";
                    for (int i = 0; i < columns.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, ToDb(columns[i].GetValue(entity)));
                    }
                    command.Parameters.AddWithValue("@id", ToDb(_idProperty.GetValue(entity)));
                    return command.ExecuteNonQuery();
                }
            }));
        }

        public Task<int> DeleteAsync(Expression<Func<T, bool>> predicate)
        {
            return Task.Run(() => Execute(connection =>
            {
                // Matches are found in memory from the full table, and only their Ids are deleted.
                var ids = ReadAll(connection).Where(predicate.Compile()).Select(x => _idProperty.GetValue(x)).ToList();
                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = $"DELETE FROM \"{TableName}\" WHERE \"Id\" = @id";
                    // One parameter is reused for each delete, and all deletes commit together, so
                    // either every one is applied or none is.
                    var idParameter = command.Parameters.Add("@id", System.Data.DbType.Int64);
                    foreach (var id in ids)
                    {
                        idParameter.Value = id;
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                // The result is the number of Ids matched before deletion.
                return ids.Count;
            }));
        }

        /// <summary>
        /// 打开连接（首次使用时建表）并在数据库锁内执行。
        /// </summary>
        protected TResult Execute<TResult>(Func<SqliteConnection, TResult> work)
        {
            // The lock is static and shared by every repository, so database calls across the
            // whole process run one at a time.
            lock (SQLiteDatabase.Lock)
            {
                using (var connection = new SqliteConnection(_connectionString))
                {
                    connection.Open();
                    if (!_tableCreated)
                    {
                        using (var command = connection.CreateCommand())
                        {
                            // The Id property always becomes INTEGER PRIMARY KEY AUTOINCREMENT,
                            // and every other property takes the type from ColumnType, for example
                            // "\"Name\" TEXT".
                            var columns = _properties.Select(p => p == _idProperty ? "\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT" : $"\"{p.Name}\" {ColumnType(p.PropertyType)}");
                            command.CommandText = $"CREATE TABLE IF NOT EXISTS \"{TableName}\" ({string.Join(", ", columns)})";
                            command.ExecuteNonQuery();
                        }
                        _tableCreated = true;
                    }
                    return work(connection);
                }
            }
        }

        private List<T> ReadAll(SqliteConnection connection)
        {
            var list = new List<T>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT {string.Join(", ", _properties.Select(p => $"\"{p.Name}\""))} FROM \"{TableName}\"";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var entity = new T();
                        for (int i = 0; i < _properties.Length; i++)
                        {
                            // Values are read by index, which relies on the SELECT listing columns
                            // in _properties order.
                            _properties[i].SetValue(entity, FromDb(reader.GetValue(i), _properties[i].PropertyType));
                        }
                        list.Add(entity);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 列类型；不能存储的属性类型为null。时间以 Ticks 整数存储。
        /// </summary>
        private static string? ColumnType(Type type)
        {
            // Nullable types are unwrapped first, so DateTime? maps to INTEGER like DateTime.
            // Classes, lists and other unsupported types give null and are not stored.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return "TEXT";
            if (type == typeof(byte[]))
                return "BLOB";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "REAL";
            if (type.IsEnum || type == typeof(DateTime) || type == typeof(bool) || type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte))
                return "INTEGER";
            return null;
        }

        /// <summary>
        /// For example, a DateTime becomes its Ticks as a long, true becomes 1L, an enum becomes
        /// its long value and null becomes DBNull. Other values pass through unchanged.
        /// </summary>
        private static object ToDb(object? value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case DateTime time:
                    return time.Ticks;
                case bool flag:
                    return flag ? 1L : 0L;
                case Enum _:
                    return Convert.ToInt64(value);
                default:
                    return value;
            }
        }

        private static object? FromDb(object? value, Type type)
        {
            // Null is also returned for non-nullable properties, and reflection then sets them to
            // their default, so a NULL read into an int property gives 0.
            if (value == null || value is DBNull)
                return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            // This reverses the Ticks encoding from ToDb.
            if (type == typeof(DateTime))
                return new DateTime(Convert.ToInt64(value));
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(byte[]))
                return value;
            // This covers narrowing and bools. For example, a stored 1 read into a bool property
            // gives true, and a long read into an int property is converted.
            return Convert.ChangeType(value, type);
        }
    }

    /// <summary>
    /// 数据库公共锁：所有表共用，同一时刻只有一个连接访问数据库文件。
    /// </summary>
    internal static class SQLiteDatabase
    {
        /// <summary>
        /// This object is what Execute locks on, so every repository instance and entity type
        /// shares it.
        /// </summary>
        internal static readonly object Lock = new object();
    }
}
