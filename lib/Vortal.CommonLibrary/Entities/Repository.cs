using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Entities.Dal;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>Reads and writes the entities of one class; the generated repositories add the model's queries.</summary>
    public abstract class Repository
    {
        private static readonly ConcurrentDictionary<Type, Repository> _repositories = new ConcurrentDictionary<Type, Repository>();

        public abstract Type EntityType { get; }

        /// <summary>The repository of an entity class: the generated one where the class declares it.</summary>
        public static Repository For(Type entityType)
        {
            // One repository per entity type for the process. Under concurrency GetOrAdd may run
            // the factory more than once but keeps only one result.
            return _repositories.GetOrAdd(entityType, type =>
            {
                // Walks the base types, since GetField without FlattenHierarchy does not see
                // static fields declared on a base class.
                for (Type t = type; t != null; t = t.BaseType)
                {
                    var declared = t.GetField("Repository")?.GetValue(null) as Repository;
                    // A repository declared on a base class serves only its own type; a derived
                    // class gets a generic one.
                    if (declared != null && declared.EntityType == type)
                        return declared;
                }
                // MakeGenericType throws when the type does not meet the BaseEntity and new()
                // constraints.
                return (Repository)Activator.CreateInstance(typeof(Repository<>).MakeGenericType(type));
            });
        }

        /// <summary>The entity with the id, as a lazy relationship reads it (through the repository context).</summary>
        internal abstract BaseEntity Find(long id);
    }

    public class Repository<T> : Repository where T : BaseEntity, new()
    {
        public override Type EntityType => typeof(T);

        /// <param name="getAuditFields">Whether the entity comes with its audit fields.</param>
        /// <param name="ignoreCache">Read the database even when the repository context holds the entity, and replace it there.</param>
        /// <param name="returnDeleted">Read the database, and leave the repository context as it is.</param>
        public T GetById(long id, bool getAuditFields = false, bool ignoreCache = false, bool returnDeleted = false)
        {
            RepositoryContext context = RepositoryContext.Current;
            // Within a context one id maps to one instance. returnDeleted neither reads nor writes
            // the context. ignoreCache reads the database, and Set then replaces the held
            // instance.
            if (context != null && !ignoreCache && !returnDeleted && context.Get(typeof(T), id) is T cached)
                return cached;
            var entity = (T)DataLayer.GetById(EntityMetadata.For(typeof(T)), id, getAuditFields);
            // A missing entity (null) is never cached.
            if (entity != null && context != null && !returnDeleted)
                context.Set(entity);
            return entity;
        }

        public EntityList<T> GetAll(bool getAuditFields = false, bool ignoreCache = false)
        {
            return Register(DataLayer.GetAll(EntityMetadata.For(typeof(T)), getAuditFields).Cast<T>(), ignoreCache);
        }

        /// <summary>Persists every entity of the list with its compositions, in one transaction scope, as one procedure for each class of rows written.</summary>
        public void Save(EntityList<T> entities)
        {
            DataLayer.Save(entities);
        }

        public void Delete(T entity)
        {
            entity.Delete();
        }

        internal override BaseEntity Find(long id)
        {
            return GetById(id);
        }

        /// <summary>Runs one of the model's queries over the entities of the class, logged as its procedure.</summary>
        protected EntityList<T> Query(string name, Func<IEnumerable<T>, IEnumerable<T>> query)
        {
            // Entities the query returns are swapped for instances the context already holds.
            return Register(DataLayer.Query(EntityMetadata.For(typeof(T)), name, rows => query(rows.Cast<T>()).Cast<BaseEntity>()).Cast<T>(), false);
        }

        /// <summary>Runs one of the model's queries that answers records rather than entities, logged as its procedure.</summary>
        protected List<TRecord> Query<TRecord>(string name, Func<IEnumerable<T>, IEnumerable<TRecord>> query)
        {
            // Records are not registered in the context.
            return DataLayer.Query(EntityMetadata.For(typeof(T)), name, rows => query(rows.Cast<T>()));
        }

        /// <summary>Runs one of the model's procedures that change the entities it selects, logged as that procedure.</summary>
        protected void Execute(string name, Func<IEnumerable<T>, IEnumerable<T>> select, Action<T> change)
        {
            DataLayer.Execute(EntityMetadata.For(typeof(T)), name, rows => select(rows.Cast<T>()), entity => change((T)entity));
        }

        /// <summary>The entities of another class as the model's queries join them: those that reads of that class see, unlogged.</summary>
        protected static IEnumerable<TJoined> Rows<TJoined>() where TJoined : BaseEntity
        {
            return DataLayer.Read(EntityMetadata.For(typeof(TJoined)), false).Cast<TJoined>();
        }

        private static EntityList<T> Register(IEnumerable<T> entities, bool ignoreCache)
        {
            RepositoryContext context = RepositoryContext.Current;
            // The list has no owner, so adding to it sets no back-references and records no
            // removed ids.
            var list = new EntityList<T>();
            foreach (T entity in entities)
            {
                // The held instance wins, so reading an entity twice in a context yields the same
                // object. With ignoreCache the fresh one is used and replaces it in the context.
                T cached = context == null || ignoreCache ? null : context.Get(typeof(T), entity.Id) as T;
                list.Add(cached ?? entity);
                if (cached == null)
                    context?.Set(entity);
            }
            return list;
        }
    }
}
