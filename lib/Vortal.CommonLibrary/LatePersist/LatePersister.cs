using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace Vortal.CommonLibrary.LatePersist
{
    /// <summary>Holds the logs written during a unit of work, by key, until they are persisted or cleared.</summary>
    public static class LatePersister
    {
        private static readonly List<KeyValuePair<string, BaseEntity>> _items = new List<KeyValuePair<string, BaseEntity>>();

        public static void Add(string key, BaseEntity item)
        {
            lock (_items)
                _items.Add(new KeyValuePair<string, BaseEntity>(key, item));
        }

        /// <summary>Everything held, or null when nothing is.</summary>
        public static IList<BaseEntity> GetAll()
        {
            lock (_items)
                return _items.Count == 0 ? null : _items.Select(item => item.Value).ToList();
        }

        public static IEnumerable<T> GetAll<T>() where T : BaseEntity
        {
            lock (_items)
                return _items.Select(item => item.Value).OfType<T>().ToList();
        }

        public static bool Exists(string key)
        {
            lock (_items)
                return _items.Any(item => item.Key == key);
        }

        public static void Clear()
        {
            lock (_items)
                _items.Clear();
        }
    }
}
