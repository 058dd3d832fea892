/*
 * The common base of the entities. Generated properties read and write through Get, Set and the
 * reference and list helpers, which key everything by the calling property's name. An entity is
 * new until MarkOld or MarkLoaded. Set, SetReferenceId and SetOwner raise IsDirty only on a real
 * change. Relationships of an entity read from the database (after MarkLoaded) load through
 * DataLayer when first asked for, each at most once. A new entity never queries for its children.
 * Equals compares by content in a fixed order and notes the first difference in the current
 * business transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Transactions;
using System.Xml;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities.Dal;
using Vortal.CommonLibrary.Serialization;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>When, by whom and from which application an entity was created and last changed; read only when asked for.</summary>
    public class AuditFields
    {
        public DateTime CreateDate { get; set; }
        public string CreateAuthor { get; set; }
        public ApplicationNamesEnum CreateAppName { get; set; }
        public DateTime VersionDate { get; set; }
        public string VersionAuthor { get; set; }
        public ApplicationNamesEnum VersionAppName { get; set; }
    }

    /// <summary>
    /// The base of every entity (NIE). It keeps the values and relationships that the generated classes
    /// declare, tracks what changed since the entity was read or persisted, loads relationships lazily,
    /// compares entities by content and writes itself to XML and to a binary stream.
    /// </summary>
    public abstract class BaseEntity
    {
        /// <summary>
        /// Attribute values and reference ids, keyed by property name. Ids sit under names ending
        /// in "Id", and the dictionary is created on the first write.
        /// </summary>
        private Dictionary<string, object> _values;
        /// <summary>
        /// Related entities held in memory, keyed by relationship name. A stored null is an answer
        /// too: GetReference returns it without loading.
        /// </summary>
        private Dictionary<string, BaseEntity> _references;
        private Dictionary<string, IRelationList> _lists;
        private Dictionary<string, AggregationIdList> _idLists;
        /// <summary>
        /// Names of relationships already loaded from the database, so each loads at most once.
        /// </summary>
        private HashSet<string> _loaded;
        /// <summary>
        /// Persisted compositions that were replaced through SetReference. MarkOld empties this.
        /// </summary>
        private List<BaseEntity> _orphans;
        private bool _isNew = true;
        /// <summary>
        /// Set only by MarkLoaded. Without it, GetReference, GetList and GetIds never query for
        /// children or linked ids.
        /// </summary>
        private bool _materialized;

        public long Id { get; set; }

        public int VersionNumber { get; set; }

        public bool IsNew => _isNew;

        public bool IsDirty { get; private set; }

        public bool IsDeleted { get; internal set; }

        public AuditFields AuditFields { get; internal set; }

        public string ClassName => GetType().FullName;

        internal EntityMetadata MetaData => EntityMetadata.For(GetType());

        public static TransactionOptions DefaultTransactionOptions
        {
            // A new options object on each read, with read-committed isolation and the longest
            // timeout the transaction manager allows.
            get { return new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TransactionManager.MaximumTimeout }; }
        }

        public static TransactionScope CreateTransactionScope()
        {
            // Required joins the ambient transaction when there is one, so a nested scope commits
            // with its outer one.
            return new TransactionScope(TransactionScopeOption.Required, DefaultTransactionOptions);
        }

        public static BaseEntityMetaDataAttribute GetMetaDataAttribute(Type type)
        {
            return (BaseEntityMetaDataAttribute)Attribute.GetCustomAttribute(type, typeof(BaseEntityMetaDataAttribute));
        }

        public virtual string GetNickName()
        {
            // A metadata name X and an Id of 7 give "X#7"; a new entity shows its Id as 0.
            return MetaData.Name + "#" + Id;
        }

        /// <summary>Writes the entity and its compositions, in a transaction scope, if anything changed.</summary>
        public virtual void Persist()
        {
            DataLayer.Persist(this);
        }

        /// <summary>Deletes the entity with its compositions, associations and aggregation links.</summary>
        public virtual void Delete()
        {
            DataLayer.Delete(this);
        }

        public virtual Repository GetRepository()
        {
            return Repository.For(GetType());
        }

        /// <summary>Whether this version can be merged into another version of the same entity: no value that both hold differs.</summary>
        public virtual bool AutoMergeIsPossible(BaseEntity entityToMergeTo)
        {
            // Only attributes are compared, and a null on either side never conflicts. "A" against
            // null merges, while "A" against "B" does not.
            return entityToMergeTo != null && entityToMergeTo.GetType() == GetType() && entityToMergeTo.Id == Id
                && MetaData.Attributes.All(a => a.Property.GetValue(this) == null || a.Property.GetValue(entityToMergeTo) == null
                    || SameValue(a.Property.GetValue(this), a.Property.GetValue(entityToMergeTo)));
        }

        /// <summary>Writes into another version of the same entity the values and references that this one holds.</summary>
        public virtual void MergeVersions(BaseEntity entityToMergeTo)
        {
            // Null values of this version leave the target's values as they are. References are
            // copied only when this version holds an id. With versions 3 and 5, the target ends at
            // 5.
            foreach (EntityProperty attribute in MetaData.Attributes.Where(a => a.Property.GetValue(this) != null))
                attribute.Property.SetValue(entityToMergeTo, attribute.Property.GetValue(this));
            foreach (EntityProperty reference in MetaData.References.Where(r => GetReferenceId(r.IdName) != null))
                entityToMergeTo.SetReferenceId(GetReferenceId(reference.IdName), reference.IdName);
            entityToMergeTo.VersionNumber = Math.Max(VersionNumber, entityToMergeTo.VersionNumber);
        }

        #region Serialization

        /// <summary>The code that stands for the entity's class in serialized forms.</summary>
        public virtual int GetSerializationTypeCode()
        {
            return MetaData.TypeCode;
        }

        /// <summary>The element that holds the entity in XML, unless a configuration names another.</summary>
        public virtual string GetXmlSerializationElementName()
        {
            return ClassName;
        }

        /// <summary>Id and VersionNumber, the persisted attributes and the references' ids as XML attributes; compositions, associations and lists as elements.</summary>
        public virtual XmlSerializationConfig GetDefaultXmlSerializationConfiguration()
        {
            return EntityXmlSerializer.DefaultConfig(MetaData);
        }

        /// <summary>Writes the entity as one element, with the fields the configuration (or the default one) names.</summary>
        public void SerializeToXml(XmlWriter writer, XmlSerializationConfig config)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            EntityXmlSerializer.Write(this, writer, config ?? GetDefaultXmlSerializationConfiguration(), null);
        }

        /// <summary>Reads the fields that the configuration (or the default one) names from the element the reader is on.</summary>
        public void DeserializeFromXml(XmlReader reader, XmlSerializationConfig config)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            EntityXmlSerializer.Read(this, reader, config ?? GetDefaultXmlSerializationConfiguration());
        }

        /// <summary>Writes the entity, with its values and relationships, to the stream (left open).</summary>
        public void SerializeToBinary(Stream stream)
        {
            // The writer leaves the stream open, so the caller can keep writing or seek on it.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                EntityBinarySerializer.Write(writer, this);
        }

        #endregion

        /// <summary>The entity now stands as persisted: nothing in it is new or changed.</summary>
        public void MarkOld()
        {
            _isNew = false;
            IsDirty = false;
            // Orphans are dropped here because the persisted state no longer counts them. The
            // lists and id lists likewise take their current content as persisted.
            _orphans = null;
            if (_lists != null)
                foreach (IRelationList list in _lists.Values)
                    list.MarkPersisted();
            if (_idLists != null)
                foreach (AggregationIdList ids in _idLists.Values)
                    ids.MarkPersisted();
        }

        #region Values and relationships, for the generated classes

        protected T Get<T>([CallerMemberName] string name = null)
        {
            // An absent or null value gives default(T), so Get<int> of an unset name answers 0.
            return _values != null && _values.TryGetValue(name, out object value) && value != null ? (T)value : default(T);
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            object old = null;
            _values?.TryGetValue(name, out old);
            // Setting the value already held changes nothing, not even IsDirty.
            if (Equals(old, value))
                return;
            (_values ?? (_values = new Dictionary<string, object>()))[name] = value;
            // An unknown name gives null metadata here, so the value is stored without marking the
            // entity dirty.
            if (MetaData[name]?.Persisted ?? false)
                IsDirty = true;
        }

        protected T GetReference<T>([CallerMemberName] string name = null) where T : class
        {
            // A cached entry, even null, is answered without going to the repository or the data
            // layer.
            if (_references != null && _references.TryGetValue(name, out BaseEntity cached))
                return cached as T;
            EntityProperty property = MetaData[name];
            BaseEntity loaded = null;
            if (property.Kind == RelationKind.Reference || property.Kind == RelationKind.Parent)
            {
                long? id = GetReferenceId(property.IdName);
                // A null or 0 id means no reference; nothing is cached, so a later id is still
                // honoured.
                if (id.GetValueOrDefault() == 0)
                    return null;
                // For an interface-typed reference, the concrete type comes from the type code
                // stored under the property's TypeCodeName.
                Type type = property.EntityType.IsInterface ? EntityMetadata.ForTypeCode(property.EntityType, Get<int>(property.TypeCodeName)) : property.EntityType;
                loaded = Repository.For(type).Find(id.Value);
            }
            else if (_materialized && Load(name))
            {
                // Load records the name even when no child is found. Because nothing is cached
                // then, later calls return null without querying again.
                loaded = DataLayer.Children(property, this).FirstOrDefault();
            }
            if (loaded != null)
                Cache(name, loaded);
            return loaded as T;
        }

        protected void SetReference<T>(T value, [CallerMemberName] string name = null) where T : class
        {
            EntityProperty property = MetaData[name];
            var entity = value as BaseEntity;
            if (property.Kind == RelationKind.Reference || property.Kind == RelationKind.Parent)
            {
                // A reference or parent only moves the cache and the id; no back-reference is
                // touched.
                SetOwner(name, entity);
                return;
            }
            // Reading the current value first, which may load it, lets the code detach it below.
            var old = GetReference<BaseEntity>(name);
            if (ReferenceEquals(old, entity))
                return;
            Cache(name, entity);
            if (old != null)
            {
                old.SetOwner(property.BackReference, null);
                // A replaced composition that was already persisted is queued in _orphans for the
                // data layer. A new one is simply dropped.
                if (!old.IsNew && property.Kind == RelationKind.Composition)
                    (_orphans ?? (_orphans = new List<BaseEntity>())).Add(old);
            }
            if (entity != null)
            {
                // Putting back a child that was orphaned takes it out of the queue again.
                _orphans?.Remove(entity);
                entity.SetOwner(property.BackReference, this);
            }
        }

        protected internal long? GetReferenceId([CallerMemberName] string name = null)
        {
            // "HusbandHousesId" gives "HusbandHouses". A cached entity's Id wins over the stored
            // one, so an owner that gets its id after being set still reads right.
            string relation = name.Substring(0, name.Length - 2);
            if (_references != null && _references.TryGetValue(relation, out BaseEntity cached) && cached != null)
                return cached.Id;
            return Get<long?>(name);
        }

        protected internal void SetReferenceId(long? id, [CallerMemberName] string name = null)
        {
            string relation = name.Substring(0, name.Length - 2);
            // Zero and null both mean no reference.
            if (id == 0)
                id = null;
            long? old = GetReferenceId(name);
            // A cached entity with another id, or a cached null, no longer matches the new id and
            // is dropped so that it reloads.
            if (_references != null && _references.TryGetValue(relation, out BaseEntity cached) && cached?.Id != id)
                _references.Remove(relation);
            (_values ?? (_values = new Dictionary<string, object>()))[name] = id;
            // Null and 0 count as equal here, so changing from one to the other does not make the
            // entity dirty.
            if (old.GetValueOrDefault() != id.GetValueOrDefault())
                IsDirty = true;
        }

        protected EntityList<T> GetList<T>([CallerMemberName] string name = null) where T : class
        {
            EntityProperty property = MetaData[name];
            if (_lists == null)
                _lists = new Dictionary<string, IRelationList>();
            bool aggregation = property.Kind == RelationKind.Aggregation;
            if (!_lists.TryGetValue(name, out IRelationList list))
                _lists.Add(name, list = new EntityList<T>(this, property, aggregation ? GetIds(name) : null));
            if (aggregation)
                ((EntityList<T>)list).Synchronize(id => Repository.For(property.EntityType.IsInterface ? DataLayer.LinkedType(property, this, id) : property.EntityType).Find(id) as T);
            else if (_materialized && Load(name))
                list.Load(DataLayer.Children(property, this));
            return (EntityList<T>)list;
        }

        /// <summary>Makes the relationship's list hold the items of the given one.</summary>
        protected void SetList<T>(EntityList<T> value, [CallerMemberName] string name = null) where T : class
        {
            EntityList<T> list = GetList<T>(name);
            if (ReferenceEquals(list, value))
                return;
            // A null value empties the list; otherwise the items are copied before Clear, then
            // added back.
            List<T> items = value?.ToList() ?? new List<T>();
            list.Clear();
            list.AddRange(items);
        }

        /// <summary>The ids of an aggregation list, in step with its entities.</summary>
        protected AggregationIdList GetIds(string listName)
        {
            if (_idLists == null)
                _idLists = new Dictionary<string, AggregationIdList>();
            if (!_idLists.TryGetValue(listName, out AggregationIdList ids))
            {
                _idLists.Add(listName, ids = new AggregationIdList());
                // The linked ids are read only for an entity read from the database, and only when
                // the id list is first created.
                if (_materialized)
                    ids.Load(DataLayer.LinkedIds(MetaData[listName], this));
            }
            return ids;
        }

        /// <summary>
        /// Whether a relationship holds something in memory, without loading it ("<c>XFilled</c>" asks of X),
        /// or whether a list has persisted items removed ("<c>XRemovedIdsFilled</c>").
        /// </summary>
        protected bool IsFilled([CallerMemberName] string name = null)
        {
            // "HusbandHousesFilled" checks HusbandHouses, while "XRemovedIdsFilled" checks whether
            // list X has persisted items removed. Neither ever loads.
            string relation = name.Substring(0, name.Length - "Filled".Length);
            bool removed = relation.EndsWith("RemovedIds");
            IRelationList list = LoadedList(removed ? relation.Substring(0, relation.Length - "RemovedIds".Length) : relation);
            if (list != null)
                return (removed ? list.RemovedIds : list.Ids).Count > 0;
            // For a reference, only a non-null cached entity counts; a stored id alone does not.
            return !removed && LoadedReference(relation) != null;
        }

        #endregion

        #region For the data layer

        /// <summary>Points a parent or reference at an entity (or none), keeping its id in step.</summary>
        internal void SetOwner(string name, BaseEntity owner)
        {
            EntityProperty property = MetaData[name];
            long? old = GetReferenceId(property.IdName);
            Cache(name, owner);
            (_values ?? (_values = new Dictionary<string, object>()))[property.IdName] = owner?.Id;
            if (old.GetValueOrDefault() != (owner?.Id).GetValueOrDefault())
                IsDirty = true;
        }

        /// <summary>The entity is to be written when persisted, whether or not a value changed.</summary>
        internal void MarkDirty()
        {
            IsDirty = true;
        }

        internal object GetColumn(string column)
        {
            if (column.EndsWith("TypeCode", StringComparison.Ordinal))
                return LoadedReference(column.Substring(0, column.Length - "TypeCode".Length))?.GetSerializationTypeCode() ?? Get<int?>(column);
            EntityProperty property = MetaData[column];
            if (property != null)
                return property.Property.GetValue(this);
            // Any other name is taken as a reference id column, and 0 is written as null.
            long? id = GetReferenceId(column);
            return id == 0 ? null : id;
        }

        /// <summary>
        /// Stores a column read from the database with no dirty tracking.
        /// </summary>
        internal void SetColumn(string column, object value)
        {
            (_values ?? (_values = new Dictionary<string, object>()))[column] = value;
        }

        internal void AttachOwner(string name, BaseEntity owner)
        {
            // Caches the owner without touching its id or IsDirty, unlike SetOwner.
            Cache(name, owner);
        }

        internal IRelationList LoadedList(string name)
        {
            return _lists != null && _lists.TryGetValue(name, out IRelationList list) ? list : null;
        }

        internal AggregationIdList LoadedIds(string name)
        {
            return _idLists != null && _idLists.TryGetValue(name, out AggregationIdList ids) ? ids : null;
        }

        internal BaseEntity LoadedReference(string name)
        {
            return _references != null && _references.TryGetValue(name, out BaseEntity cached) ? cached : null;
        }

        internal IEnumerable<BaseEntity> Orphans => _orphans ?? Enumerable.Empty<BaseEntity>();

        /// <summary>The entity was read from the database: its relationships load when first asked for.</summary>
        internal void MarkLoaded()
        {
            _materialized = true;
            _isNew = false;
            // A read entity starts clean and old, and its relationships load lazily from here on.
            IsDirty = false;
        }

        /// <summary>Whether a relationship of an entity read from the database is still to be loaded (and is now).</summary>
        private bool Load(string name)
        {
            if (_loaded == null)
                _loaded = new HashSet<string>();
            // HashSet.Add is true only the first time a name is added.
            return _loaded.Add(name);
        }

        private void Cache(string name, BaseEntity entity)
        {
            (_references ?? (_references = new Dictionary<string, BaseEntity>()))[name] = entity;
        }

        #endregion

        #region Equality by content

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var other = obj as BaseEntity;
            if (other == null || other.GetType() != GetType())
                return false;
            // Checks run in a fixed order: Id, VersionNumber, attributes, reference ids,
            // aggregation ids, then children. The first difference is reported and ends the
            // comparison.
            if (Id != other.Id)
                return Differs("Id", Id, other.Id);
            if (VersionNumber != other.VersionNumber)
                return Differs("VersionNumber", VersionNumber, other.VersionNumber);
            foreach (EntityProperty attribute in MetaData.Attributes)
            {
                object mine = attribute.Property.GetValue(this), theirs = attribute.Property.GetValue(other);
                if (!SameValue(mine, theirs))
                    return Differs(attribute.Name, mine, theirs);
            }
            foreach (EntityProperty reference in MetaData.References)
            {
                long mine = GetReferenceId(reference.IdName).GetValueOrDefault(), theirs = other.GetReferenceId(reference.IdName).GetValueOrDefault();
                if (mine != theirs)
                    return Differs(reference.IdName, mine, theirs);
            }
            foreach (EntityProperty list in MetaData.AggregationLists)
            {
                // GetIds may read linked ids from the database for a materialized entity. The
                // order of ids matters: [1,2] differs from [2,1].
                List<long> mine = GetIds(list.Name).ToList(), theirs = other.GetIds(list.Name).ToList();
                if (!mine.SequenceEqual(theirs))
                    return Differs(list.Name + "Ids", string.Join(",", mine), string.Join(",", theirs));
            }
            foreach (EntityProperty child in MetaData.Children)
            {
                object mine = child.Property.GetValue(this), theirs = child.Property.GetValue(other);
                if (child.IsList)
                {
                    // Child lists are compared item by item, in order, each with this same Equals,
                    // so a difference is reported with its index.
                    List<object> myItems = ((IEnumerable)mine).Cast<object>().ToList(), theirItems = ((IEnumerable)theirs).Cast<object>().ToList();
                    if (myItems.Count != theirItems.Count)
                        return Differs(child.Name + ".Count", myItems.Count, theirItems.Count);
                    for (int i = 0; i < myItems.Count; i++)
                        if (!Equals(myItems[i], theirItems[i]))
                            return Differs(child.Name + "[" + i + "]", myItems[i], theirItems[i]);
                }
                else if (!Equals(mine, theirs))
                {
                    return Differs(child.Name, mine, theirs);
                }
            }
            return true;
        }

        private static bool SameValue(object mine, object theirs)
        {
            // Byte arrays compare by content; other values use object.Equals.
            return mine is byte[] bytes && theirs is byte[] otherBytes ? bytes.SequenceEqual(otherBytes) : Equals(mine, theirs);
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ Id.GetHashCode(); // of what Equals compares first, so that equal entities hash alike
        }

        /// <summary>Notes in the current business transaction why two entities differ; answers false.</summary>
        private bool Differs(string what, object mine, object theirs)
        {
            // Without a current business transaction, the difference goes unreported and the
            // answer is still false.
            BusinessTransaction.CurrentContext?.Messages.Add(MessageTypeEnum.Info,
                string.Format("{0}.{1} differs: '{2}' <> '{3}'", GetNickName(), what, mine ?? "null", theirs ?? "null"));
            return false;
        }

        #endregion
    }
}
