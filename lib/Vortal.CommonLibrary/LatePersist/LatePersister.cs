using System;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace Vortal.CommonLibrary.LatePersist
{
    /// <summary>Holds the logs written during the unit of work on this thread (as its business transaction is held), by key, until they are persisted or cleared.</summary>
    public static class LatePersister
    {
        /// <summary>
        /// One list per thread, created on first use through Items; an initializer here would run
        /// for the first thread only.
        /// </summary>
        [ThreadStatic]
        private static List<KeyValuePair<string, BaseEntity>> _items;

        private static List<KeyValuePair<string, BaseEntity>> Items => _items ?? (_items = new List<KeyValuePair<string, BaseEntity>>());

        public static void Add(string key, BaseEntity item)
        {
            // Keys may repeat, because Add never checks Exists.
            Items.Add(new KeyValuePair<string, BaseEntity>(key, item));
        }

        /// <summary>Everything held, or null when nothing is.</summary>
        public static IList<BaseEntity> GetAll()
        {
            // Null rather than an empty list when nothing is held. The typed overload below
            // answers an empty list instead.
            return Items.Count == 0 ? null : Items.Select(item => item.Value).ToList();
        }

        public static IEnumerable<T> GetAll<T>() where T : BaseEntity
        {
            return Items.Select(item => item.Value).OfType<T>().ToList();
        }

        public static bool Exists(string key)
        {
            return Items.Any(item => item.Key == key);
        }

        public static void Clear()
        {
            Items.Clear();
        }
    }
}
