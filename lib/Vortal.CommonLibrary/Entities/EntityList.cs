using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>What an entity list of a relationship reports to the entity that owns it.</summary>
    internal interface IRelationList : IEnumerable
    {
        void Load(IEnumerable<BaseEntity> items);
        void MarkPersisted();
        void Add(BaseEntity item);
        void AddId(long id);
        void Restore(IEnumerable<long> ids, IEnumerable<long> addedIds, IEnumerable<long> removedIds);
        List<long> Ids { get; }
        List<long> RemovedIds { get; }
        List<long> AddedIds { get; }
    }

    /// <summary>
    /// A list of entities. Owned by an entity's composition, association or aggregation, it keeps the
    /// back-references of its items in step and knows which persisted items were removed and which added.
    /// An aggregation may also hold entities known by their ids alone: they are read when the list is.
    /// </summary>
    public class EntityList<T> : IList<T>, IReadOnlyList<T>, IRelationList where T : class
    {
        private readonly List<T> _items = new List<T>();
        private readonly List<long> _unloadedIds = new List<long>();
        private readonly List<long> _persistedIds = new List<long>();
        private readonly List<long> _removedIds = new List<long>();
        private readonly BaseEntity _owner;
        private readonly EntityProperty _property;

        public EntityList()
        {
        }

        public EntityList(IEnumerable<T> items)
        {
            _items.AddRange(items);
        }

        internal EntityList(BaseEntity owner, EntityProperty property)
        {
            _owner = owner;
            _property = property;
        }

        public int Count => Items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { return Items[index]; }
            set
            {
                T old = Items[index];
                _items[index] = value;
                Removed(old);
                Added(value);
            }
        }

        /// <summary>The ids of persisted items taken out of the list since it was last persisted.</summary>
        public List<long> RemovedIds
        {
            get { return _removedIds.ToList(); }
        }

        /// <summary>The ids of items in the list that were not in it when it was last persisted.</summary>
        public List<long> AddedIds
        {
            get { return Ids.Where(id => !_persistedIds.Contains(id)).ToList(); }
        }

        /// <summary>The ids of the items, those not read yet included.</summary>
        private List<long> Ids => _items.Select(Id).Concat(_unloadedIds).ToList();

        /// <summary>The items, once those known by id alone are read.</summary>
        private List<T> Items
        {
            get
            {
                if (_unloadedIds.Count > 0)
                {
                    Repository repository = Repository.For(_property.EntityType);
                    _items.AddRange(_unloadedIds.Select(id => repository.Find(id)).Where(entity => entity != null).Cast<T>());
                    _unloadedIds.Clear();
                }
                return _items;
            }
        }

        public void Add(T item)
        {
            Items.Add(item);
            Added(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Add(item);
        }

        public void Insert(int index, T item)
        {
            Items.Insert(index, item);
            Added(item);
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = Items[index];
            _items.RemoveAt(index);
            Removed(item);
        }

        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; i++)
                RemoveAt(index);
        }

        public void Clear()
        {
            while (Items.Count > 0)
                RemoveAt(_items.Count - 1);
        }

        public int IndexOf(T item)
        {
            return Items.FindIndex(candidate => ReferenceEquals(candidate, item));
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void ForEach(Action<T> action)
        {
            Items.ToList().ForEach(action);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void IRelationList.Load(IEnumerable<BaseEntity> items)
        {
            _items.AddRange(items.Cast<T>());
            ((IRelationList)this).MarkPersisted();
        }

        void IRelationList.MarkPersisted()
        {
            _persistedIds.Clear();
            _persistedIds.AddRange(Ids.Where(id => id != 0));
            _removedIds.Clear();
        }

        void IRelationList.Add(BaseEntity item)
        {
            Add((T)(object)item);
        }

        void IRelationList.AddId(long id)
        {
            _unloadedIds.Add(id);
            if (_persistedIds.Contains(id))
                _removedIds.Remove(id);
        }

        /// <summary>Takes back the state of a list as serialized: the ids of items not read, those added and those removed.</summary>
        void IRelationList.Restore(IEnumerable<long> ids, IEnumerable<long> addedIds, IEnumerable<long> removedIds)
        {
            _unloadedIds.AddRange(ids);
            _persistedIds.AddRange(ids.Except(addedIds).Concat(removedIds));
            _removedIds.AddRange(removedIds);
        }

        List<long> IRelationList.Ids => Ids;

        private static long Id(T item)
        {
            return ((BaseEntity)(object)item).Id;
        }

        /// <summary>Whether the item counts as persisted in the list: an aggregation's link, a child that is not new.</summary>
        private bool WasPersisted(BaseEntity item)
        {
            return _property?.Kind == RelationKind.Aggregation ? _persistedIds.Contains(item.Id) : !item.IsNew;
        }

        private void Added(T item)
        {
            var entity = (BaseEntity)(object)item;
            if (WasPersisted(entity))
                _removedIds.Remove(entity.Id);
            if (_owner != null && _property.Kind != RelationKind.Aggregation)
                entity.SetOwner(_property.BackReference, _owner);
        }

        private void Removed(T item)
        {
            var entity = (BaseEntity)(object)item;
            if (_items.Any(other => ReferenceEquals(other, item)))
                return;
            if (WasPersisted(entity))
                _removedIds.Add(entity.Id);
            if (_owner != null && _property.Kind != RelationKind.Aggregation)
                entity.SetOwner(_property.BackReference, null);
        }
    }

    /// <summary>The ids of an aggregation list: those it holds, with those added and removed since it was persisted.</summary>
    public class AggregationIdList
    {
        private readonly IRelationList _list;

        internal AggregationIdList(IRelationList list)
        {
            _list = list;
        }

        public int Count => _list.Ids.Count;

        public List<long> AddedIds => _list.AddedIds;

        public List<long> RemovedIds => _list.RemovedIds;

        /// <summary>Adds to the aggregation the entity with the id; it is read when the list is.</summary>
        public void Add(long id)
        {
            _list.AddId(id);
        }
    }
}
