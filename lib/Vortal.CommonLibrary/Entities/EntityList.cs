/*
 * Keeps the entity lists of relationships in step with their owners. For a composition or
 * association list (owner given, no id list), each add sets the item's back-reference to the owner
 * and each removal clears it, while persisted items taken out are tracked by id. For an
 * aggregation list, each change is mirrored into an AggregationIdList, which records added and
 * removed ids against the ids last persisted. A version counter lets Synchronize rebuild the
 * entities after the ids were changed directly. The owning entity drives loading, persisting and
 * restoring through IRelationList.
 */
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
        void Add(BaseEntity item);
        bool Remove(BaseEntity item);
        void Load(IEnumerable<BaseEntity> items);
        void MarkPersisted();
        List<long> Ids { get; }
        List<long> AddedIds { get; }
        List<long> RemovedIds { get; }

        /// <summary>Takes back the state of a list as serialized: its ids, those added and those removed.</summary>
        void Restore(IEnumerable<long> ids, IEnumerable<long> addedIds, IEnumerable<long> removedIds);
    }

    /// <summary>
    /// A list of entities. Owned by an entity's composition, association or aggregation, it keeps the
    /// back-references of its items in step and knows which persisted items were removed.
    /// </summary>
    public class EntityList<T> : CustomList<T>, IList<T>, IRelationList where T : class
    {
        private readonly List<long> _removedIds = new List<long>();
        private readonly BaseEntity _owner;
        private readonly EntityProperty _property;
        private readonly AggregationIdList _ids;
        /// <summary>
        /// Starts below any Version the id list can have (it starts at 0), so the first Synchronize
        /// always rebuilds.
        /// </summary>
        private int _idsVersion = -1;

        public EntityList()
        {
        }

        public EntityList(IEnumerable<T> items) : base(items)
        {
        }

        internal EntityList(BaseEntity owner, EntityProperty property, AggregationIdList ids)
        {
            _owner = owner;
            _property = property;
            _ids = ids;
        }

        public new T this[int index]
        {
            get { return base[index]; }
            set
            {
                // The old item is reported as removed only after the new one has taken its slot,
                // so Removed's Contains check still finds it if it also stands elsewhere in the
                // list.
                T old = base[index];
                base[index] = value;
                Removed(old);
                Added(value, index);
            }
        }

        /// <summary>The ids of persisted items taken out of the list since it was last persisted.</summary>
        public List<long> RemovedIds
        {
            // Returns a copy. For an aggregation list, an id list that has no removals yet gives
            // an empty list.
            get { return _ids != null ? _ids.RemovedIds?.ToList() ?? new List<long>() : _removedIds.ToList(); }
        }

        public new void Add(T item)
        {
            base.Add(item);
            Added(item);
        }

        public new void AddRange(IEnumerable<T> items)
        {
            // Snapshot first, so adding a list to itself does not enumerate it while it grows.
            foreach (T item in items.ToList())
                Add(item);
        }

        public new void Insert(int index, T item)
        {
            base.Insert(index, item);
            Added(item, index);
        }

        public new bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public new void RemoveAt(int index)
        {
            T item = base[index];
            base.RemoveAt(index);
            Removed(item);
        }

        public new void RemoveRange(int index, int count)
        {
            // Removes at the same index each time, since later items shift down into it.
            for (int i = 0; i < count; i++)
                RemoveAt(index);
        }

        public new void Clear()
        {
            // Removes one item at a time through RemoveAt, so back-references and removed ids are
            // recorded for each item.
            while (Count > 0)
                RemoveAt(Count - 1);
        }

        /// <summary>Where the very item stands (entities equal by content are still other items).</summary>
        public new int IndexOf(T item)
        {
            // Matches by reference, so Remove, Contains and Removed's check treat two equal but
            // distinct entities as different items.
            return FindIndex(candidate => ReferenceEquals(candidate, item));
        }

        public new bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        void IRelationList.Add(BaseEntity item)
        {
            Add((T)(object)item);
        }

        bool IRelationList.Remove(BaseEntity item)
        {
            return Remove((T)(object)item);
        }

        void IRelationList.Load(IEnumerable<BaseEntity> items)
        {
            // Bypasses Added, so loaded items neither change the id list nor have their
            // back-reference set.
            base.AddRange(items.Cast<T>());
            ((IRelationList)this).MarkPersisted();
        }

        /// <summary>Makes an aggregation list hold the entities of its ids again, once they changed by themselves (each item it held stands for one id).</summary>
        internal void Synchronize(Func<long, T> find)
        {
            // Only for aggregation lists. It returns at once unless the ids changed without going
            // through this list.
            if (_idsVersion == _ids.Version)
                return;
            List<T> old = this.ToList();
            base.Clear();
            foreach (long id in _ids)
            {
                // Reuses an existing instance with the id, taking each one once so that repeated
                // ids consume separate items. For example, items with ids [5,7] and ids [7,9]
                // become [the old 7, find(9)].
                int index = old.FindIndex(item => Id(item) == id);
                base.Add(index < 0 ? find(id) : old[index]);
                if (index >= 0)
                    old.RemoveAt(index);
            }
            _idsVersion = _ids.Version;
        }

        void IRelationList.MarkPersisted()
        {
            _removedIds.Clear();
        }

        /// <summary>
        /// An aggregation list answers its id list; any other list answers the ids of its items.
        /// </summary>
        List<long> IRelationList.Ids => _ids?.ToList() ?? this.Select(Id).ToList();

        List<long> IRelationList.AddedIds => _ids?.AddedIds?.ToList() ?? new List<long>();

        void IRelationList.Restore(IEnumerable<long> ids, IEnumerable<long> addedIds, IEnumerable<long> removedIds)
        {
            // Only an aggregation list keeps its ids and additions; other lists restore just the
            // removed ids.
            if (_ids != null)
                _ids.Restore(ids, addedIds, removedIds);
            else
                _removedIds.AddRange(removedIds);
        }

        private static long Id(T item)
        {
            return ((BaseEntity)(object)item).Id;
        }

        private void Added(T item, int index = -1)
        {
            if (_ids != null)
            {
                _ids.Insert(index < 0 ? _ids.Count : index, Id(item)); // where the item stands, so that the ids keep its order
                // Keeping the version current after the list's own change stops the next
                // Synchronize from rebuilding.
                _idsVersion = _ids.Version;
            }
            else if (_owner != null)
            {
                var entity = (BaseEntity)(object)item;
                // Adding back a persisted item cancels its removal record. New entities have no
                // removal record to cancel.
                if (!entity.IsNew)
                    _removedIds.Remove(entity.Id);
                entity.SetOwner(_property.BackReference, _owner);
            }
        }

        private void Removed(T item)
        {
            if (_ids != null)
            {
                _ids.Remove(Id(item));
                _idsVersion = _ids.Version;
            }
            else if (_owner != null && !Contains(item))
            {
                // Reached only once the very item is gone from the list, so a copy still present
                // keeps its back-reference.
                var entity = (BaseEntity)(object)item;
                if (!entity.IsNew)
                    _removedIds.Add(entity.Id);
                entity.SetOwner(_property.BackReference, null);
            }
        }
    }

    /// <summary>
    /// The ids of an aggregation list, in step with its entities: those added since it was persisted and
    /// those removed from it are listed apart (each list exists once something went in it).
    /// </summary>
    public class AggregationIdList : IList<long>, IReadOnlyList<long>
    {
        /// <summary>
        /// The current ids, in the order of the list's items.
        /// </summary>
        private readonly List<long> _ids = new List<long>();
        /// <summary>
        /// The ids as of the last load, persist or restore. Additions and removals are measured
        /// against them.
        /// </summary>
        private readonly List<long> _persistedIds = new List<long>();

        public List<long> AddedIds { get; private set; }

        public List<long> RemovedIds { get; private set; }

        /// <summary>
        /// Raised by every change, load, restore and persist. EntityList compares it to know when
        /// to rebuild.
        /// </summary>
        internal int Version { get; private set; }

        public int Count => _ids.Count;

        public bool IsReadOnly => false;

        public long this[int index]
        {
            get { return _ids[index]; }
            set
            {
                // Replacing is a removal plus an insertion, so both are recorded.
                RemoveAt(index);
                Insert(index, value);
            }
        }

        public void Add(long id)
        {
            Insert(_ids.Count, id);
        }

        public void Insert(int index, long id)
        {
            _ids.Insert(index, id);
            Version++;
            // Putting back an id removed since persistence cancels that removal instead of listing
            // it as added. For example, with persisted [1,2], removing 2 gives RemovedIds [2], and
            // inserting 2 again leaves RemovedIds empty and AddedIds untouched.
            if (RemovedIds != null && RemovedIds.Remove(id))
                return;
            if (!_persistedIds.Contains(id))
                (AddedIds ?? (AddedIds = new List<long>())).Add(id);
        }

        public bool Remove(long id)
        {
            int index = _ids.IndexOf(id);
            if (index >= 0)
                RemoveAt(index);
            return index >= 0;
        }

        public void RemoveAt(int index)
        {
            long id = _ids[index];
            _ids.RemoveAt(index);
            Version++;
            // Taking out an id added since persistence cancels the addition. An id that was
            // neither added nor persisted is not recorded anywhere.
            if (AddedIds != null && AddedIds.Remove(id))
                return;
            if (_persistedIds.Contains(id))
                (RemovedIds ?? (RemovedIds = new List<long>())).Add(id);
        }

        public void Clear()
        {
            // Goes through RemoveAt so every persisted id is recorded as removed.
            while (_ids.Count > 0)
                RemoveAt(_ids.Count - 1);
        }

        public int IndexOf(long id) => _ids.IndexOf(id);

        public bool Contains(long id) => _ids.Contains(id);

        public void CopyTo(long[] array, int arrayIndex) => _ids.CopyTo(array, arrayIndex);

        public IEnumerator<long> GetEnumerator() => _ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The ids as read from the database.</summary>
        internal void Load(IEnumerable<long> ids)
        {
            // Appends to the current ids, then takes all of them as persisted.
            _ids.AddRange(ids);
            MarkPersisted();
        }

        internal void Restore(IEnumerable<long> ids, IEnumerable<long> addedIds, IEnumerable<long> removedIds)
        {
            List<long> added = addedIds.ToList(), removed = removedIds.ToList();
            _ids.AddRange(ids);
            // Rebuilds the persisted ids as the current ids without those added but with those
            // removed. For example, ids [1,3] with added [3] and removed [2] give [1,2].
            _persistedIds.AddRange(ids.Except(added).Concat(removed));
            // Empty lists become null, as they are when nothing was ever put in them.
            AddedIds = added.Count == 0 ? null : added;
            RemovedIds = removed.Count == 0 ? null : removed;
            Version++;
        }

        internal void MarkPersisted()
        {
            // The current ids become the new baseline, so AddedIds and RemovedIds start empty
            // (null).
            _persistedIds.Clear();
            _persistedIds.AddRange(_ids);
            AddedIds = null;
            RemovedIds = null;
            Version++;
        }
    }
}
