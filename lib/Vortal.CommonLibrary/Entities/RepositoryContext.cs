/*
 * Keeps a per-thread map of loaded entities, keyed first by runtime type and then by id. Creating
 * a context makes it the thread's current one and remembers the one it replaced, so nested
 * contexts form a stack. Disposing the current one clears its map and brings the previous one
 * back. Repository code reads from the map with Get and records what it loads with Set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>
    /// While open, every repository read on this thread answers the one object it holds for an entity,
    /// so that the same entity is never loaded twice. It forgets them all when disposed.
    /// </summary>
    public sealed class RepositoryContext : IDisposable
    {
        /// <summary>
        /// ThreadStatic gives each thread its own current context, null until one is created there,
        /// so a context opened on one thread is never seen by another.
        /// </summary>
        [ThreadStatic]
        private static RepositoryContext _current;

        private readonly Dictionary<Type, Dictionary<long, BaseEntity>> _entities = new Dictionary<Type, Dictionary<long, BaseEntity>>();
        private readonly RepositoryContext _previous;

        public RepositoryContext()
        {
            _previous = _current;
            _current = this;
        }

        public static RepositoryContext Current => _current;

        public bool ContainsEntity(Type type, long id)
        {
            return _entities.TryGetValue(type, out Dictionary<long, BaseEntity> byId) && byId.ContainsKey(id);
        }

        public bool ContainsEntity<T>(long id) where T : BaseEntity
        {
            return ContainsEntity(typeof(T), id);
        }

        public IEnumerable<T> GetEntities<T>() where T : BaseEntity
        {
            return _entities.TryGetValue(typeof(T), out Dictionary<long, BaseEntity> byId) ? byId.Values.Cast<T>().ToList() : new List<T>();
        }

        internal BaseEntity Get(Type type, long id)
        {
            return _entities.TryGetValue(type, out Dictionary<long, BaseEntity> byId) && byId.TryGetValue(id, out BaseEntity entity) ? entity : null;
        }

        internal void Set(BaseEntity entity)
        {
            if (!_entities.TryGetValue(entity.GetType(), out Dictionary<long, BaseEntity> byId))
                _entities.Add(entity.GetType(), byId = new Dictionary<long, BaseEntity>());
            // The indexer is used rather than Add, so setting an entity whose id is already held
            // replaces the earlier object instead of throwing.
            byId[entity.Id] = entity;
        }

        public void Dispose()
        {
            _entities.Clear();
            // Only the current context restores the previous one. Disposing an outer context while
            // an inner one is open clears its entities but leaves the inner one current.
            if (_current == this)
                _current = _previous;
        }
    }
}
