/*
 * Keeps a process-wide table of named manager objects, so that code which registers a manager and
 * code which later fetches it by name share one instance. A ConcurrentDictionary holds the table,
 * so registration and lookup may happen on different threads.
 */
using System.Collections.Concurrent;

namespace Garretor.Dispenser
{
    /// <summary>
    /// 全局管理器注册表
    /// </summary>
    public class GlobalManager
    {
        public static GlobalManager Instance { get; } = new GlobalManager();

        private readonly ConcurrentDictionary<string, object> _managers = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// 以名称注册管理器，同名则替换。
        /// </summary>
        public void RegisterManager(string name, object manager)
        {
            _managers[name] = manager;
        }

        /// <summary>
        /// 按名称获取管理器，未注册时为null。
        /// </summary>
        public T? GetManager<T>(string name) where T : class
        {
            // The lookup also yields null when the name exists but the stored object is not a T.
            // For example, fetching "ProductManager" as IProductBackupManager returns null.
            return _managers.TryGetValue(name, out var manager) ? manager as T : null;
        }
    }
}
