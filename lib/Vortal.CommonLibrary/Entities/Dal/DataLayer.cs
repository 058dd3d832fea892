using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using SqlServer;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;

namespace Vortal.CommonLibrary.Entities.Dal
{
    /// <summary>
    /// Maps entities to the rows of their tables, does each operation as the generated procedure that did
    /// that work, and logs each one in a StoredProcedureLog with the result sets it really returned.
    /// </summary>
    public static class DataLayer
    {
        private static readonly string[] AuditColumns = { "CreateDate", "CreateUser", "VersionDate", "VersionUser" };

        /// <summary>The table of an entity class, created from its metadata (with those it references) the first time.</summary>
        public static Table TableFor(EntityMetadata meta)
        {
            string name = meta.Name;
            if (Database.Exists(name))
                return Database.GetTable(name);
            var columns = new List<Column>
            {
                new Column("VersionNumber", typeof(int), false),
                new Column("CreateDate", typeof(DateTime), false),
                new Column("CreateUser", typeof(string)),
                new Column("VersionDate", typeof(DateTime), false),
                new Column("VersionUser", typeof(string))
            };
            columns.AddRange(meta.Attributes.Select(a => new Column(a.Name, a.Property.PropertyType,
                !a.Property.PropertyType.IsValueType || Nullable.GetUnderlyingType(a.Property.PropertyType) != null)));
            columns.AddRange(meta.References.Select(r => new Column(r.IdName, typeof(long), r.Nullable, r.EntityType.IsInterface ? null : EntityMetadata.For(r.EntityType).Name)));
            Table table = Database.CreateTable(name, columns);
            foreach (EntityProperty reference in meta.References.Where(r => !r.EntityType.IsInterface))
                TableFor(EntityMetadata.For(reference.EntityType));
            foreach (EntityProperty list in meta.AggregationLists)
                Database.CreateTable(list.LinkTable, new[]
                {
                    new Column("OwnerId", typeof(long), false, name),
                    new Column("TargetId", typeof(long), false, list.EntityType.IsInterface ? null : EntityMetadata.For(list.EntityType).Name),
                    new Column("TargetTypeCode", typeof(int), false)
                });
            return table;
        }

        internal static void Persist(BaseEntity entity)
        {
            using (TransactionScope scope = BaseEntity.CreateTransactionScope())
            {
                Save(entity, true);
                scope.Complete();
            }
        }

        internal static void Save(IList<BaseEntity> entities)
        {
            using (TransactionScope scope = BaseEntity.CreateTransactionScope())
            {
                foreach (BaseEntity entity in entities)
                    Save(entity, true);
                scope.Complete();
            }
        }

        internal static void Delete(BaseEntity entity)
        {
            using (TransactionScope scope = BaseEntity.CreateTransactionScope())
            {
                Delete(entity, true);
                scope.Complete();
            }
        }

        internal static BaseEntity GetById(EntityMetadata meta, long id, bool getAuditFields)
        {
            Table table = TableFor(meta);
            object[] row = table.Get(id);
            Log(meta.Name + "GetById", row == null ? 0 : 1, Columns(table, getAuditFields));
            return row == null ? null : Materialize(meta, table, row, getAuditFields);
        }

        internal static IList<BaseEntity> GetAll(EntityMetadata meta, bool getAuditFields)
        {
            Table table = TableFor(meta);
            List<BaseEntity> entities = table.Rows().Select(row => Materialize(meta, table, row, getAuditFields)).ToList();
            Log(meta.Name + "GetAll", entities.Count, Columns(table, getAuditFields));
            return entities;
        }

        /// <summary>Runs one of the model's queries over the entities of a class, logged as its procedure.</summary>
        internal static List<TResult> Query<TResult>(EntityMetadata meta, string name, Func<IEnumerable<BaseEntity>, IEnumerable<TResult>> query)
        {
            Table table = TableFor(meta);
            List<TResult> results = query(table.Rows().Select(row => Materialize(meta, table, row, false))).ToList();
            Log(meta.Name + name, results.Count, typeof(BaseEntity).IsAssignableFrom(typeof(TResult)) ? Columns(table, false) : typeof(TResult).GetProperties().Length);
            return results;
        }

        /// <summary>Runs one of the model's procedures that change, in place, the rows of the entities it selects.</summary>
        internal static void Execute(EntityMetadata meta, string name, Func<IEnumerable<BaseEntity>, IEnumerable<BaseEntity>> select, Action<BaseEntity> change)
        {
            Table table = TableFor(meta);
            DateTime now = DateTime.UtcNow;
            foreach (BaseEntity entity in select(table.Rows().Select(row => Materialize(meta, table, row, false))).ToList())
            {
                change(entity);
                object[] old = table.Get(entity.Id);
                table.Update(entity.Id, Row(entity, meta, entity.VersionNumber + 1, (DateTime)old[2], (string)old[3], now, CurrentUser()));
            }
            Log(meta.Name + name);
        }

        /// <summary>The entities of a composition, association or aggregation list of an owner, as persisted.</summary>
        internal static IEnumerable<BaseEntity> Children(EntityProperty property, BaseEntity owner)
        {
            EntityMetadata meta = EntityMetadata.For(property.EntityType);
            if (property.Kind == RelationKind.Aggregation)
            {
                TableFor(property.Owner);
                Table links = Database.GetTable(property.LinkTable);
                List<object[]> rows = links.Where("OwnerId", owner.Id).ToList();
                Log(property.LinkTable + "GetByOwnerId", rows.Count, 1);
                return rows.Select(row => Repository.For(property.EntityType.IsInterface ? BaseEntityDeserializer.GetType((int)row[3]) : property.EntityType)
                    .Find((long)row[2])).ToList();
            }
            Table table = TableFor(meta);
            string column = property.BackReference + "Id";
            List<BaseEntity> children = table.Where(column, owner.Id).Select(row => Materialize(meta, table, row, false)).ToList();
            Log(meta.Name + "GetBy" + column, children.Count, Columns(table, false));
            foreach (BaseEntity child in children)
                child.AttachOwner(property.BackReference, owner);
            return children;
        }

        private static void Save(BaseEntity entity, bool isRoot)
        {
            if (entity.IsDeleted)
                return;
            EntityMetadata meta = entity.MetaData;
            Table table = TableFor(meta);
            DateTime now = DateTime.UtcNow;
            string user = CurrentUser();
            if (entity.IsNew)
            {
                entity.Id = table.Insert(Row(entity, meta, 1, now, user, now, user));
                entity.VersionNumber = 1;
                Log(meta.Name + "Insert", 1, 1);
                BusinessTransaction.CurrentContext?.LogNIE(entity, NIEActionEnum.Insert, 0, isRoot);
                entity.AuditFields = null;
            }
            else if (entity.IsDirty)
            {
                object[] old = table.Get(entity.Id);
                int version = entity.VersionNumber;
                if (old != null)
                    table.Update(entity.Id, Row(entity, meta, version + 1, (DateTime)old[2], (string)old[3], now, user));
                entity.VersionNumber = version + 1;
                Log(meta.Name + "Update", 1, 1);
                BusinessTransaction.CurrentContext?.LogNIE(entity, NIEActionEnum.Modify, version, isRoot);
                entity.AuditFields = null;
            }
            foreach (EntityProperty property in meta.Children.Where(p => p.Kind == RelationKind.Composition))
            {
                if (property.IsList)
                {
                    IRelationList list = entity.LoadedList(property.Name);
                    if (list == null)
                        continue;
                    foreach (long removed in list.RemovedIds)
                        foreach (BaseEntity child in Children(property, entity).Where(child => child.Id == removed))
                            Delete(child, false);
                    foreach (BaseEntity child in list)
                        Save(child, false);
                }
                else
                {
                    foreach (BaseEntity orphan in entity.Orphans.Where(o => o.LoadedReference(property.BackReference) == null).ToList())
                        Delete(orphan, false);
                    BaseEntity child = entity.LoadedReference(property.Name);
                    if (child != null)
                        Save(child, false);
                }
            }
            foreach (EntityProperty property in meta.AggregationLists)
            {
                IRelationList list = entity.LoadedList(property.Name);
                if (list == null)
                    continue;
                Table links = Database.GetTable(property.LinkTable);
                List<long> removedIds = list.RemovedIds, addedIds = list.AddedIds;
                if (removedIds.Count == 0 && addedIds.Count == 0)
                    continue;
                // The links of an interface-typed list carry each entity's type (ids alone may repeat across classes): written anew.
                bool anyType = property.EntityType.IsInterface;
                foreach (object[] link in links.Where("OwnerId", entity.Id).Where(link => anyType || removedIds.Contains((long)link[2])).ToList())
                    links.Delete((long)link[0]);
                foreach (object[] link in anyType
                    ? list.Cast<BaseEntity>().Select(item => new object[] { entity.Id, item.Id, item.GetSerializationTypeCode() })
                    : addedIds.Select(id => new object[] { entity.Id, id, EntityMetadata.For(property.EntityType).TypeCode }))
                    links.Insert(link);
                Log(property.LinkTable + "Save", addedIds.Count, 1);
            }
            entity.MarkOld();
        }

        private static void Delete(BaseEntity entity, bool isRoot)
        {
            if (entity.IsNew || entity.IsDeleted)
                return;
            EntityMetadata meta = entity.MetaData;
            Table table = TableFor(meta);
            foreach (EntityProperty property in meta.Children)
                foreach (BaseEntity child in Children(property, entity).ToList())
                    Delete(child, false);
            foreach (EntityProperty property in meta.AggregationLists)
            {
                Table links = Database.GetTable(property.LinkTable);
                foreach (object[] link in links.Where("OwnerId", entity.Id).ToList())
                    links.Delete((long)link[0]);
            }
            int deleted = table.Delete(entity.Id);
            Log(meta.Name + "Delete");
            if (deleted > 0)
                BusinessTransaction.CurrentContext?.LogNIE(entity, NIEActionEnum.Delete, entity.VersionNumber, isRoot);
            entity.IsDeleted = true;
        }

        private static object[] Row(BaseEntity entity, EntityMetadata meta, int version, DateTime created, string createdBy, DateTime changed, string changedBy)
        {
            var row = new List<object> { version, created, createdBy, changed, changedBy };
            row.AddRange(meta.Attributes.Select(a => a.Property.GetValue(entity)));
            row.AddRange(meta.References.Select(r => entity.GetColumn(r.IdName)));
            return row.ToArray();
        }

        private static BaseEntity Materialize(EntityMetadata meta, Table table, object[] row, bool getAuditFields)
        {
            var entity = (BaseEntity)Activator.CreateInstance(meta.Type, true);
            entity.Id = (long)row[0];
            entity.VersionNumber = (int)row[1];
            foreach (EntityProperty attribute in meta.Attributes)
                attribute.Property.SetValue(entity, row[table.Ordinal(attribute.Name)]);
            foreach (EntityProperty reference in meta.References)
                entity.SetColumn(reference.IdName, row[table.Ordinal(reference.IdName)]);
            if (getAuditFields)
                entity.AuditFields = new AuditFields
                {
                    CreateDate = (DateTime)row[2],
                    CreateUser = (string)row[3],
                    VersionDate = (DateTime)row[4],
                    VersionUser = (string)row[5]
                };
            entity.MarkLoaded();
            return entity;
        }

        private static int Columns(Table table, bool getAuditFields)
        {
            return table.Columns.Count - (getAuditFields ? 0 : AuditColumns.Length);
        }

        private static string CurrentUser()
        {
            return BusinessTransaction.CurrentContext?.ResponsibleUser ?? CommonSettings.SystemUserCode;
        }

        /// <summary>Logs a procedure run, with the rows and columns of each result set it returned.</summary>
        private static void Log(string procedure, params int[] resultSets)
        {
            var log = new StoredProcedureLog
            {
                Name = "[dbo].[" + procedure + "]",
                ExecutionUniqueId = ExecutionContext.HasContext ? ExecutionContext.CurrentContext.UniqueId : Guid.Empty
            };
            for (int i = 0; i + 1 < resultSets.Length; i += 2)
                log.ResultSets.Add(new StoredProcedureResultSetLog { RowsReturned = resultSets[i], ColumnsReturned = resultSets[i + 1] });
            LatePersister.Add(Guid.NewGuid().ToString(), log);
        }
    }
}
