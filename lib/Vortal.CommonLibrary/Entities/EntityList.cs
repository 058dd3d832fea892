using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Collections;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>What an entity list of a relationship reports to the entity that owns it.</summary>
    internal interface IRelationList : IEnumerable
    {
        void Load(IEnumerable<BaseEntity> items);
        void MarkPersisted();
        List<long> RemovedIds { get; }
        List<long> AddedIds { get; }
    }

    /// <summary>
    /// A list of entities. Owned by an entity's composition, association or aggregation, it keeps the
    /// back-references of its items in step and knows which persisted items were removed and which added.
    /// </summary>
    public class EntityList<T> : IList<T>, IReadOnlyList<T>, IRelationList where T : class
    {
        private readonly List<T> _items = new List<T>();
        private readonly List<long> _persistedIds = new List<long>();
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

        /// <summary>The items as a plain list, as the model's reads are often kept.</summary>
        public static implicit operator CustomList<T>(EntityList<T> list)
        {
            return list == null ? null : new CustomList<T>(list);
        }

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                T old = _items[index];
                _items[index] = value;
                Removed(old);
                Added(value);
            }
        }

        /// <summary>The ids of persisted items that are no longer in the list.</summary>
        public List<long> RemovedIds
        {
            get { return _persistedIds.Where(id => !_items.Any(item => Id(item) == id)).ToList(); }
        }

        /// <summary>The ids of items in the list that were not in it when it was last persisted.</summary>
        public List<long> AddedIds
        {
            get { return _items.Select(Id).Where(id => !_persistedIds.Contains(id)).ToList(); }
        }

        public void Add(T item)
        {
            _items.Add(item);
            Added(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Add(item);
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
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
            T item = _items[index];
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
            while (_items.Count > 0)
                RemoveAt(_items.Count - 1);
        }

        public int IndexOf(T item)
        {
            return _items.FindIndex(candidate => ReferenceEquals(candidate, item));
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void ForEach(Action<T> action)
        {
            _items.ToList().ForEach(action);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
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
            _persistedIds.AddRange(_items.Select(Id).Where(id => id != 0));
        }

        private static long Id(T item)
        {
            return ((BaseEntity)(object)item).Id;
        }

        private void Added(T item)
        {
            if (_owner != null && _property.Kind != RelationKind.Aggregation)
                ((BaseEntity)(object)item).SetOwner(_property.BackReference, _owner);
        }

        private void Removed(T item)
        {
            if (_owner != null && _property.Kind != RelationKind.Aggregation && !_items.Contains(item))
                ((BaseEntity)(object)item).SetOwner(_property.BackReference, null);
        }
    }

    /// <summary>The ids of an aggregation list: those it holds, those added and those removed since it was persisted.</summary>
    public class AggregationIdList
    {
        public AggregationIdList(List<long> ids, List<long> addedIds, List<long> removedIds)
        {
            Ids = ids;
            AddedIds = addedIds;
            RemovedIds = removedIds;
        }

        public List<long> Ids { get; }
        public List<long> AddedIds { get; }
        public List<long> RemovedIds { get; }
    }
}
