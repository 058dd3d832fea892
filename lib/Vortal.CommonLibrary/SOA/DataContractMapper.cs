/*
 * Copies values between entities and service data contracts by reflection, matching properties by
 * name. ToDataContract walks a contract type's writable properties and fills each one from the
 * entity's property of the same name, recursing into child entities and building composition lists
 * and list wrappers. Apply goes the other way: it writes plain values, merges aggregation id
 * changes, applies nested contracts onto the entity's composition children, and then marks the
 * entity dirty. Concrete contract classes for interface or abstract declared types are looked up
 * once and kept in a shared cache.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;

namespace Vortal.CommonLibrary.SOA
{
    /// <summary>
    /// Maps entities to the data contracts of a service and contracts back onto entities, property by
    /// property of the same name: attributes and reference ids as they are, compositions as the contracts
    /// of their entities, aggregation lists as their ids.
    /// </summary>
    public static class DataContractMapper
    {
        /// <summary>
        /// Keyed by the pair of entity type and declared contract type. It is filled only when the
        /// declared type is an interface or abstract.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, Type>, Type> _contractTypes = new ConcurrentDictionary<Tuple<Type, Type>, Type>();

        public static TContract ToDataContract<TContract>(BaseEntity entity) where TContract : class
        {
            return (TContract)ToDataContract(entity, typeof(TContract));
        }

        public static object ToDataContract(BaseEntity entity, Type contractType)
        {
            if (entity == null)
                return null;
            // The instance is built from the concrete type, so the declared type may be an
            // interface or an abstract base.
            contractType = ContractTypeFor(entity.GetType(), contractType);
            object contract = Activator.CreateInstance(contractType);
            // Read-only contract properties are skipped. A contract property with no entity
            // property of the same name gets a null value and keeps its default.
            foreach (PropertyInfo target in contractType.GetProperties().Where(p => p.CanWrite))
            {
                PropertyInfo source = entity.GetType().GetProperty(target.Name);
                object value = source?.GetValue(entity);
                // The tests run in order and the first match wins. A child entity becomes its own
                // contract, and an AggregationIdList becomes its ids. Any other sequence becomes a
                // list contract only when the target is of that kind. Anything else is copied only
                // when its type fits the target, either directly or as the underlying type of a
                // nullable. Values that fit none of these leave the target at its default.
                if (value is BaseEntity child)
                    target.SetValue(contract, ToDataContract(child, target.PropertyType));
                else if (value is AggregationIdList ids)
                    target.SetValue(contract, new AggregationListDataContract { ExistingAggregationIds = new CustomList<long>(ids) });
                else if (value is IEnumerable items && typeof(ICompositionListDataContract).IsAssignableFrom(target.PropertyType))
                    target.SetValue(contract, ToCompositionList(items, target.PropertyType));
                else if (value is IEnumerable && target.PropertyType.IsGenericType && target.PropertyType.GetGenericTypeDefinition() == typeof(CustomListDataContract<>))
                    target.SetValue(contract, ToList((IEnumerable)value, target.PropertyType));
                else if (value != null && (target.PropertyType.IsInstanceOfType(value) || Nullable.GetUnderlyingType(target.PropertyType) == value.GetType()))
                    target.SetValue(contract, value);
            }
            return contract;
        }

        /// <summary>Writes a contract onto an entity; the entity is then written when persisted, as the client sent it.</summary>
        public static void Apply(object contract, BaseEntity entity)
        {
            foreach (PropertyInfo source in contract.GetType().GetProperties())
            {
                // Apply never writes these three values onto the entity.
                if (source.Name == "Id" || source.Name == "VersionNumber" || source.Name == "AuditFields")
                    continue;
                PropertyInfo target = entity.GetType().GetProperty(source.Name);
                if (target == null)
                    continue;
                object value = source.GetValue(contract);
                EntityProperty property = entity.MetaData[source.Name];
                // Deleted ids are removed before new ids are added, so an id in both lists ends up
                // present. A missing list counts as empty, and ExistingAggregationIds is not read.
                if (value is AggregationListDataContract ids)
                {
                    var entityIds = (AggregationIdList)target.GetValue(entity);
                    foreach (long id in ids.DeletedAggregationIds ?? new CustomList<long>())
                        entityIds.Remove(id);
                    foreach (long id in ids.NewAggregationIds ?? new CustomList<long>())
                        entityIds.Add(id);
                }
                else if (property != null && property.Kind == RelationKind.Composition && property.IsList)
                {
                    if (value != null)
                        ApplyList((ICompositionListDataContract)value, (IRelationList)target.GetValue(entity), property.EntityType);
                }
                else if (property != null && property.Kind == RelationKind.Composition)
                {
                    var child = (BaseEntity)target.GetValue(entity);
                    // A null contract counts as id 0. A contract's id is read through its Id
                    // property.
                    long id = value == null ? 0 : (long)value.GetType().GetProperty("Id").GetValue(value);
                    // Example: the entity holds child 5 and the contract carries id 7, or the
                    // entity holds no child and the contract carries 7. Either way the property is
                    // skipped. Past this test, a non-null contract either has the current child's
                    // id or has id 0.
                    if (value != null && id != 0 && child?.Id != id)
                        continue; // not this entity's child: left alone, as a list leaves the items it does not hold
                    // So Find is reached only with id 0; it builds a fresh child that replaces any
                    // current one. A contract with the child's own id is applied onto that child
                    // in place, and a null contract clears the property.
                    if (value != null && (child == null || child.Id != id))
                        child = Find(property.EntityType, id);
                    if (value != null)
                        Apply(value, child);
                    target.SetValue(entity, value == null ? null : child);
                }
                else if ((property == null || property.Kind == RelationKind.None) && target.CanWrite && target.GetSetMethod() != null)
                {
                    target.SetValue(entity, value);
                }
            }
            // Runs whether or not any value changed.
            entity.MarkDirty();
        }

        private static void ApplyList(ICompositionListDataContract contract, IRelationList list, Type entityType)
        {
            // A snapshot taken before any removal; it is used to find items by id for both
            // deletions and updates.
            List<BaseEntity> items = list.Cast<BaseEntity>().ToList();
            foreach (long id in contract.DeletedIds)
                list.Remove(items.FirstOrDefault(item => item.Id == id));
            // An existing contract whose id matches no item of the list is ignored; it is neither
            // fetched nor added.
            foreach (object existing in contract.ExistingItems)
            {
                long id = (long)existing.GetType().GetProperty("Id").GetValue(existing);
                BaseEntity item = items.FirstOrDefault(candidate => candidate.Id == id);
                if (item != null)
                    Apply(existing, item);
            }
            foreach (object created in contract.NewItems)
            {
                // Each new item is a fresh instance of the relation's entity type, filled by Apply
                // before it joins the list.
                BaseEntity item = Find(entityType, 0);
                Apply(created, item);
                list.Add(item);
            }
        }

        /// <summary>The persisted entity with the id, or a new one for id 0.</summary>
        private static BaseEntity Find(Type entityType, long id)
        {
            return id == 0 ? (BaseEntity)Activator.CreateInstance(entityType) : Repository.For(entityType).Find(id);
        }

        private static object ToCompositionList(IEnumerable items, Type contractType)
        {
            var contract = (ICompositionListDataContract)Activator.CreateInstance(contractType);
            // The second type argument is the update contract type, so every current child is
            // exported as an existing item.
            Type itemType = contractType.GetGenericArguments()[1];
            contract.SetExisting(items.Cast<BaseEntity>().Select(item => ToDataContract(item, itemType)).ToList());
            return contract;
        }

        private static object ToList(IEnumerable items, Type contractType)
        {
            Type itemType = contractType.GetGenericArguments()[0];
            // The items go into a CustomList of the wrapper's own item type. Entities among them
            // are converted; other values are added as they are.
            IList list = (IList)Activator.CreateInstance(typeof(CustomList<>).MakeGenericType(itemType));
            foreach (object item in items)
                list.Add(item is BaseEntity entity ? ToDataContract(entity, itemType) : item);
            object contract = Activator.CreateInstance(contractType);
            contractType.GetProperty("Items").SetValue(contract, list);
            return contract;
        }

        /// <summary>The contract of an entity class where the declared type is an interface or a base: "[Entity]DataContract" beside it.</summary>
        private static Type ContractTypeFor(Type entityType, Type declared)
        {
            if (!declared.IsInterface && !declared.IsAbstract)
                return declared;
            // The search covers the declared type's assembly for a type named after the entity's
            // metadata name plus "DataContract" that is assignable to the declared type. First
            // throws InvalidOperationException when there is no such type.
            return _contractTypes.GetOrAdd(Tuple.Create(entityType, declared), key => declared.Assembly.GetTypes()
                .First(t => t.Name == EntityMetadata.For(entityType).Name + "DataContract" && declared.IsAssignableFrom(t)));
        }
    }
}
