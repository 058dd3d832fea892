using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Vortal.CommonLibrary.Collections;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>The type code and persistence name of an entity class, as the generator writes them.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class BaseEntityMetaDataAttribute : Attribute
    {
        public BaseEntityMetaDataAttribute(int typeCode)
        {
            TypeCode = typeCode;
        }

        public int TypeCode { get; }
    }

    /// <summary>The entity (or list) belongs to its owner: persisted and deleted with it.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CompositionAttribute : Attribute
    {
    }

    /// <summary>The entity (or list) is referenced by id and lives on its own.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AggregationAttribute : Attribute
    {
    }

    /// <summary>An association class: persisted by itself, deleted with either of its owners.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AssociationAttribute : Attribute
    {
    }

    /// <summary>The attribute lives in memory only.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NonPersistedAttribute : Attribute
    {
    }

    /// <summary>
    /// Reads of the entity keep only the rows whose attribute holds the current business transaction's
    /// context value of the attribute's name. While that value is null, a mandatory segmentation reads
    /// no rows and an optional one does not filter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SegmentationAttribute : Attribute
    {
        public bool Mandatory { get; set; }
    }

    /// <summary>
    /// A join clause that every read of the entity carries: only the rows that some row of the joined
    /// entity class matches (its attribute holding the same value as the entity's) are read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class InjectedJoinAttribute : Attribute
    {
        public InjectedJoinAttribute(Type entityType, string attribute, string joinedAttribute)
        {
            EntityType = entityType;
            Attribute = attribute;
            JoinedAttribute = joinedAttribute;
        }

        public Type EntityType { get; }
        public string Attribute { get; }
        public string JoinedAttribute { get; }
    }

    public enum RelationKind
    {
        /// <summary>A value of the entity itself.</summary>
        None,
        /// <summary>An aggregated entity, kept by its id.</summary>
        Reference,
        /// <summary>The owner of a composition or association, kept by its id.</summary>
        Parent,
        Composition,
        Association,
        Aggregation
    }

    /// <summary>One attribute or relationship of an entity class.</summary>
    public sealed class EntityProperty
    {
        internal EntityProperty(EntityMetadata owner, PropertyInfo property, RelationKind kind, Type entityType, bool isList)
        {
            Owner = owner;
            Property = property;
            Kind = kind;
            EntityType = entityType;
            IsList = isList;
            Persisted = property.GetCustomAttribute<NonPersistedAttribute>() == null && !typeof(CustomList<string>).IsAssignableFrom(property.PropertyType);
            Segmentation = property.GetCustomAttribute<SegmentationAttribute>();
        }

        public EntityMetadata Owner { get; }
        public PropertyInfo Property { get; }
        public string Name => Property.Name;
        public RelationKind Kind { get; }
        public Type EntityType { get; }
        public bool IsList { get; }
        public bool Persisted { get; }
        public SegmentationAttribute Segmentation { get; }

        /// <summary>The column of a reference or parent: the property's name and "Id".</summary>
        public string IdName => Name + "Id";

        /// <summary>The column that keeps the class (its type code) of what an interface-typed reference points at.</summary>
        public string TypeCodeName => Name + "TypeCode";

        /// <summary>Whether a reference's id may be empty (its Id property is a long?).</summary>
        public bool Nullable => Owner.Type.GetProperty(IdName)?.PropertyType != typeof(long);

        /// <summary>The child's property that points back at the owner of a composition or association.</summary>
        public string BackReference => Owner.Name + Name;

        /// <summary>The table that links the owner to the entities of an aggregation list.</summary>
        public string LinkTable => Owner.Name + Name;
    }

    /// <summary>What the data layer, the serializers and equality know of an entity class, read once from its properties.</summary>
    public sealed class EntityMetadata
    {
        private static readonly ConcurrentDictionary<Type, EntityMetadata> _cache = new ConcurrentDictionary<Type, EntityMetadata>();
        private readonly Dictionary<string, EntityProperty> _byName;

        private EntityMetadata(Type type)
        {
            Type = type;
            Name = type.Name;
            var attribute = (BaseEntityMetaDataAttribute)Attribute.GetCustomAttribute(type, typeof(BaseEntityMetaDataAttribute));
            TypeCode = attribute?.TypeCode ?? 0;
            var types = new List<Type>();
            for (Type t = type; t != null && t != typeof(BaseEntity); t = t.BaseType)
                types.Insert(0, t);
            List<PropertyInfo> all = types.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .OrderBy(p => p.MetadataToken)).ToList();
            var properties = new List<EntityProperty>();
            foreach (PropertyInfo p in all)
            {
                EntityProperty property = Classify(p, all);
                if (property != null)
                    properties.Add(property);
            }
            Properties = properties.AsReadOnly();
            _byName = properties.ToDictionary(p => p.Name);
            InjectedJoins = type.GetCustomAttributes<InjectedJoinAttribute>(true).ToList().AsReadOnly();
        }

        public Type Type { get; }
        public string Name { get; }
        public string ClassName => Type.FullName;
        public int TypeCode { get; }
        public IList<EntityProperty> Properties { get; }

        /// <summary>The persisted values of the entity itself.</summary>
        public IEnumerable<EntityProperty> Attributes => Properties.Where(p => p.Kind == RelationKind.None && p.Persisted);

        /// <summary>The relationships kept by id in the entity's own row.</summary>
        public IEnumerable<EntityProperty> References => Properties.Where(p => p.Kind == RelationKind.Reference || p.Kind == RelationKind.Parent);

        /// <summary>The compositions and associations whose rows point back at the entity.</summary>
        public IEnumerable<EntityProperty> Children => Properties.Where(p => p.Kind == RelationKind.Composition || p.Kind == RelationKind.Association);

        /// <summary>The attributes whose values segment the reads of the entity.</summary>
        public IEnumerable<EntityProperty> Segmentations => Attributes.Where(p => p.Segmentation != null);

        /// <summary>The join clauses that every read of the entity carries.</summary>
        public IList<InjectedJoinAttribute> InjectedJoins { get; }

        public IEnumerable<EntityProperty> AggregationLists => Properties.Where(p => p.Kind == RelationKind.Aggregation && p.IsList);

        public static EntityMetadata For(Type type)
        {
            return _cache.GetOrAdd(type, t => new EntityMetadata(t));
        }

        /// <summary>The entity class, of those beside the declared type that implement or extend it, that a type code stands for.</summary>
        public static Type ForTypeCode(Type declared, int typeCode)
        {
            return declared.Assembly.GetTypes()
                .First(t => !t.IsAbstract && declared.IsAssignableFrom(t) && typeof(BaseEntity).IsAssignableFrom(t) && For(t).TypeCode == typeCode);
        }

        public EntityProperty this[string name] => _byName.TryGetValue(name, out EntityProperty property) ? property : null;

        private EntityProperty Classify(PropertyInfo p, List<PropertyInfo> all)
        {
            Type listItem = ListItemType(p.PropertyType);
            Type target = listItem ?? p.PropertyType;
            if (typeof(BaseEntity).IsAssignableFrom(target) || target.IsInterface && listItem != null || target.IsInterface && all.Any(o => o.Name == p.Name + "Id"))
            {
                RelationKind kind = p.IsDefined(typeof(CompositionAttribute)) ? RelationKind.Composition
                    : p.IsDefined(typeof(AssociationAttribute)) ? RelationKind.Association
                    : p.IsDefined(typeof(AggregationAttribute)) ? RelationKind.Reference
                    : listItem == null && all.Any(o => o.Name == p.Name + "Id") ? RelationKind.Parent
                    : RelationKind.None;
                if (kind == RelationKind.Reference && listItem != null)
                    kind = RelationKind.Aggregation;
                return kind == RelationKind.None ? null : new EntityProperty(this, p, kind, target, listItem != null);
            }
            bool relationId = p.Name.EndsWith("Id") && all.Any(o => o.Name + "Id" == p.Name && o != p);
            if (relationId || !p.CanRead || !p.CanWrite || p.GetSetMethod() == null)
                return null;
            return new EntityProperty(this, p, RelationKind.None, null, false);
        }

        private static Type ListItemType(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EntityList<>))
                    return t.GetGenericArguments()[0];
            return null;
        }
    }
}
