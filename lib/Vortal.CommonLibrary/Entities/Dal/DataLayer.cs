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
    /// that work, and logs each one in a StoredProcedureLog with the result sets it really returned. The
    /// current business transaction chooses the tables (its persistence prefix before the entity's table)
    /// and the segment that reads see (its context values).
    /// </summary>
    public static class DataLayer
    {
        /// <summary>
        /// CreateDate, CreateAuthor, CreateAppName, VersionDate, VersionAuthor and VersionAppName.
        /// A row reads Id at 0, VersionNumber at 1, creation at 2 to 4, version at 5 to 7, then
        /// attributes, reference ids and interface type codes.
        /// </summary>
        private const int AuditColumns = 6;

        /// <summary>The table of an entity class under the current prefix, created from its metadata (with those it references) the first time.</summary>
        public static Table TableFor(EntityMetadata meta)
        {
            string prefix = Prefix;
            string name = prefix + meta.Name;
            // An existing table is reused as it stands, whatever the metadata now says.
            if (Database.Exists(name))
                return Database.GetTable(name);
            var columns = new List<Column>
            {
                new Column("VersionNumber", typeof(int), false),
                new Column("CreateDate", typeof(DateTime), false),
                new Column("CreateAuthor", typeof(string)),
                new Column("CreateAppName", typeof(ApplicationNamesEnum), false),
                new Column("VersionDate", typeof(DateTime), false),
                new Column("VersionAuthor", typeof(string)),
                new Column("VersionAppName", typeof(ApplicationNamesEnum), false)
            };
            columns.AddRange(meta.Attributes.Select(a => new Column(a.Name, a.Property.PropertyType,
                !a.Property.PropertyType.IsValueType || Nullable.GetUnderlyingType(a.Property.PropertyType) != null)));
            // An interface-typed reference has no table to point at; its class is kept in the
            // type-code column below.
            columns.AddRange(meta.References.Select(r => new Column(r.IdName, typeof(long), r.Nullable, r.EntityType.IsInterface ? null : prefix + EntityMetadata.For(r.EntityType).Name)));
            columns.AddRange(meta.References.Where(r => r.EntityType.IsInterface).Select(r => new Column(r.TypeCodeName, typeof(int))));
            // The table exists before the recursion, so a self-reference or a cycle of references
            // ends instead of recursing forever.
            Table table = Database.CreateTable(name, columns);
            foreach (EntityProperty reference in meta.References.Where(r => !r.EntityType.IsInterface))
                TableFor(EntityMetadata.For(reference.EntityType));
            foreach (EntityProperty list in meta.AggregationLists)
                Database.CreateTable(prefix + list.LinkTable, new[]
                {
                    new Column("OwnerId", typeof(long), false, name),
                    new Column("TargetId", typeof(long), false, list.EntityType.IsInterface ? null : prefix + EntityMetadata.For(list.EntityType).Name),
                    new Column("TargetTypeCode", typeof(int), false)
                });
            return table;
        }

        internal static void Persist(BaseEntity entity)
        {
            // A single entity logs one Insert or Update procedure per row.
            InScope(() => Save(new[] { entity }, true, false));
        }

        /// <summary>Saves a list of entities, with their compositions, as one procedure for each class of rows written.</summary>
        internal static void Save(IEnumerable<BaseEntity> entities)
        {
            InScope(() => Save(entities.ToList(), true, true));
        }

        internal static void Delete(BaseEntity entity)
        {
            InScope(() => Delete(entity, true));
        }

        /// <summary>Writes in a transaction scope; a failure aborts it, and the current business transaction fails with it.</summary>
        private static void InScope(Action write)
        {
            using (TransactionScope scope = BaseEntity.CreateTransactionScope())
            {
                try
                {
                    write();
                }
                catch (Exception ex)
                {
                    // The business transaction fails before the rethrow. The scope is not
                    // completed, so disposing it rolls the writes back.
                    BusinessTransaction.CurrentContext?.Fail(ex);
                    throw;
                }
                scope.Complete();
            }
        }

        internal static BaseEntity GetById(EntityMetadata meta, long id, bool getAuditFields)
        {
            Table table = TableFor(meta);
            object[] row = table.Get(id);
            if (row != null)
                row = Visible(meta, table, new[] { row }).FirstOrDefault();
            Log(meta.Name + "GetById", row == null ? 0 : 1, Columns(table, getAuditFields));
            return row == null ? null : Materialize(meta, table, row, getAuditFields);
        }

        internal static IList<BaseEntity> GetAll(EntityMetadata meta, bool getAuditFields)
        {
            List<BaseEntity> entities = Read(meta, getAuditFields);
            Log(meta.Name + "GetAll", entities.Count, Columns(TableFor(meta), getAuditFields));
            return entities;
        }

        /// <summary>The entities of a class that reads see (in the segment, matched by the injected joins), read as a procedure's join reads them: unlogged.</summary>
        internal static List<BaseEntity> Read(EntityMetadata meta, bool getAuditFields)
        {
            Table table = TableFor(meta);
            return Visible(meta, table, table.Rows()).Select(row => Materialize(meta, table, row, getAuditFields)).ToList();
        }

        /// <summary>
        /// Runs one of the model's queries over the entities of a class, logged as its procedure. A query that
        /// answers entities returns their whole rows, audit fields included; one that answers records, their fields.
        /// </summary>
        internal static List<TResult> Query<TResult>(EntityMetadata meta, string name, Func<IEnumerable<BaseEntity>, IEnumerable<TResult>> query)
        {
            bool answersEntities = typeof(BaseEntity).IsAssignableFrom(typeof(TResult));
            List<TResult> results = query(Read(meta, answersEntities)).ToList();
            // Entities log the whole columns of their own class's table, audit fields included;
            // records log their property count.
            EntityMetadata answered = typeof(TResult) == typeof(BaseEntity) || !answersEntities ? meta : EntityMetadata.For(typeof(TResult));
            Log(meta.Name + name, results.Count, answersEntities ? Columns(TableFor(answered), true) : typeof(TResult).GetProperties().Length);
            return results;
        }

        /// <summary>Runs one of the model's procedures that change, in place, the rows of the entities it selects.</summary>
        internal static void Execute(EntityMetadata meta, string name, Func<IEnumerable<BaseEntity>, IEnumerable<BaseEntity>> select, Action<BaseEntity> change)
        {
            Table table = TableFor(meta);
            object[] audit = Audit();
            // The selection is materialized before the loop, so the changes cannot alter what it
            // iterates.
            foreach (BaseEntity entity in select(Read(meta, false)).ToList())
            {
                change(entity);
                object[] old = table.Get(entity.Id);
                // The creation fields at 2 to 4 are kept, the version fields are this change's,
                // and the version goes up by one. The entity in memory keeps its old
                // VersionNumber.
                table.Update(entity.Id, Row(entity, meta, entity.VersionNumber + 1, old.Skip(2).Take(3).ToArray(), audit));
            }
            // Logged with no result sets.
            Log(meta.Name + name);
        }

        /// <summary>The entities of a composition, association or aggregation list of an owner, as persisted.</summary>
        internal static IEnumerable<BaseEntity> Children(EntityProperty property, BaseEntity owner)
        {
            EntityMetadata meta = EntityMetadata.For(property.EntityType);
            Table table = TableFor(meta);
            // E.g. back reference "HusbandHouses" reads the column "HusbandHousesId".
            string column = property.BackReference + "Id";
            List<BaseEntity> children = Visible(meta, table, table.Where(column, owner.Id)).Select(row => Materialize(meta, table, row, false)).ToList();
            Log(meta.Name + "GetBy" + column, children.Count, Columns(table, false));
            foreach (BaseEntity child in children)
                child.AttachOwner(property.BackReference, owner);
            return children;
        }

        /// <summary>The ids an aggregation list of an owner links to, in the order they were linked.</summary>
        internal static IEnumerable<long> LinkedIds(EntityProperty property, BaseEntity owner)
        {
            List<long> ids = LinkTableFor(property).Where("OwnerId", owner.Id).Select(link => (long)link[2]).ToList();
            Log(property.LinkTable + "GetByOwnerId", ids.Count, 1);
            return ids;
        }

        /// <summary>The class of an entity that an interface-typed aggregation list of an owner links to, by the type code of its link.</summary>
        internal static Type LinkedType(EntityProperty property, BaseEntity owner, long id)
        {
            // Throws when the owner has no link to the id.
            object[] link = LinkTableFor(property).Where("OwnerId", owner.Id).First(row => (long)row[2] == id);
            return EntityMetadata.ForTypeCode(property.EntityType, (int)link[3]);
        }

        /// <summary>
        /// Writes the entities that are new or changed, then their compositions, then their aggregation links.
        /// A list save writes the rows of each class as one procedure whose result sets answer the new ids
        /// (one column) and the new versions (Id, VersionNumber, VersionDate); otherwise each row is a
        /// procedure of its own.
        /// </summary>
        private static void Save(IList<BaseEntity> entities, bool isRoot, bool asList)
        {
            // Deleted entities are skipped. Rows are grouped by class so that each class is
            // written as one list procedure.
            foreach (IGrouping<EntityMetadata, BaseEntity> group in entities.Where(entity => !entity.IsDeleted).GroupBy(entity => entity.MetaData).ToList())
            {
                EntityMetadata meta = group.Key;
                Table table = TableFor(meta);
                object[] audit = Audit();
                int inserted = 0, updated = 0;
                foreach (BaseEntity entity in group)
                {
                    if (entity.IsNew)
                    {
                        // A new row is version 1, with the same creation and version fields.
                        entity.Id = table.Insert(Row(entity, meta, 1, audit, audit));
                        entity.VersionNumber = 1;
                        inserted++;
                        if (!asList)
                            Log(meta.Name + "Insert", 1, 1);
                        BusinessTransaction.CurrentContext?.LogNIE(entity, NIEActionEnum.Insert, 0, isRoot);
                        // Cleared because the audit fields read earlier no longer match the row.
                        entity.AuditFields = null;
                    }
                    else if (entity.IsDirty)
                    {
                        object[] old = table.Get(entity.Id);
                        int version = entity.VersionNumber;
                        // Only a missing row is caught here; a stored version higher than this one
                        // is overwritten.
                        if (old == null)
                            throw new System.Data.DBConcurrencyException(meta.Name + " #" + entity.Id + " is no longer in the database: it was not updated.");
                        table.Update(entity.Id, Row(entity, meta, version + 1, old.Skip(2).Take(3).ToArray(), audit));
                        entity.VersionNumber = version + 1;
                        updated++;
                        if (!asList)
                            Log(meta.Name + "Update", 1, 1);
                        BusinessTransaction.CurrentContext?.LogNIE(entity, NIEActionEnum.Modify, version, isRoot);
                        entity.AuditFields = null;
                    }
                }
                if (asList && inserted + updated > 0)
                {
                    var resultSets = new List<int>();
                    if (inserted > 0)
                        resultSets.AddRange(new[] { inserted, 1 });
                    if (updated > 0)
                        resultSets.AddRange(new[] { updated, 3 });
                    Log(meta.Name + "SaveList", resultSets.ToArray());
                }
                // Compositions are saved after their owners, so they store the owners' new ids.
                Save(group.SelectMany(entity => Compositions(entity, meta)).ToList(), false, asList);
                foreach (BaseEntity entity in group)
                {
                    SaveLinks(entity, meta);
                    // MarkOld comes last, because the compositions and links above read the
                    // orphans and the added and removed ids it clears.
                    entity.MarkOld();
                }
            }
        }

        /// <summary>Deletes the children that an entity's compositions no longer hold, and answers those they hold.</summary>
        private static IEnumerable<BaseEntity> Compositions(BaseEntity entity, EntityMetadata meta)
        {
            var children = new List<BaseEntity>();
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
                    children.AddRange(list.Cast<BaseEntity>());
                }
                else
                {
                    // Only orphans not pointed at another owner are deleted.
                    foreach (BaseEntity orphan in entity.Orphans.Where(o => o.LoadedReference(property.BackReference) == null).ToList())
                        Delete(orphan, false);
                    BaseEntity child = entity.LoadedReference(property.Name);
                    if (child != null)
                        children.Add(child);
                }
            }
            return children;
        }

        private static void SaveLinks(BaseEntity entity, EntityMetadata meta)
        {
            foreach (EntityProperty property in meta.AggregationLists)
            {
                AggregationIdList ids = entity.LoadedIds(property.Name);
                if (ids == null)
                    continue;
                Table links = LinkTableFor(property);
                List<long> removedIds = ids.RemovedIds ?? new List<long>(), addedIds = ids.AddedIds ?? new List<long>();
                foreach (object[] link in links.Where("OwnerId", entity.Id).Where(link => removedIds.Contains((long)link[2])).ToList())
                    links.Delete((long)link[0]);
                foreach (long added in addedIds)
                    links.Insert(new object[] { entity.Id, added, TypeCode(entity, property, added) });
                if (removedIds.Count > 0 || addedIds.Count > 0)
                    Log(property.LinkTable + "Save", addedIds.Count, 1);
            }
        }

        private static void Delete(BaseEntity entity, bool isRoot)
        {
            // A new or already deleted entity has no row; nothing happens.
            if (entity.IsNew || entity.IsDeleted)
                return;
            EntityMetadata meta = entity.MetaData;
            Table table = TableFor(meta);
            // Children of every kind, and this entity's link rows, are removed before its own row.
            foreach (EntityProperty property in meta.Children)
                foreach (BaseEntity child in Children(property, entity).ToList())
                    Delete(child, false);
            foreach (EntityProperty property in meta.AggregationLists)
            {
                Table links = LinkTableFor(property);
                foreach (object[] link in links.Where("OwnerId", entity.Id).ToList())
                    links.Delete((long)link[0]);
            }
            int deleted = table.Delete(entity.Id);
            Log(meta.Name + "Delete");
            if (deleted > 0)
                BusinessTransaction.CurrentContext?.LogNIE(entity, NIEActionEnum.Delete, entity.VersionNumber, isRoot);
            entity.IsDeleted = true;
        }

        /// <summary>The type code of an entity an aggregation list links to: its class's, or for an interface-typed list that of the item with the id.</summary>
        private static int TypeCode(BaseEntity owner, EntityProperty list, long id)
        {
            if (!list.EntityType.IsInterface)
                return EntityMetadata.For(list.EntityType).TypeCode;
            // An interface-typed item must be in the loaded list; First throws otherwise.
            return owner.LoadedList(list.Name).Cast<BaseEntity>().First(item => item.Id == id).GetSerializationTypeCode();
        }

        /// <summary>
        /// The rows that reads of an entity class see: those whose segmentation attributes hold the current
        /// business transaction's context values, and that each join injected into the class matches.
        /// </summary>
        private static IEnumerable<object[]> Visible(EntityMetadata meta, Table table, IEnumerable<object[]> rows)
        {
            BusinessTransaction context = BusinessTransaction.CurrentContext;
            foreach (EntityProperty attribute in meta.Segmentations)
            {
                object value = context?.GetContextValue(attribute.Name);
                if (value == null)
                {
                    // A mandatory segmentation with no context value hides every row; an optional
                    // one just doesn't filter.
                    if (attribute.Segmentation.Mandatory)
                        return Enumerable.Empty<object[]>();
                    continue;
                }
                int ordinal = table.Ordinal(attribute.Name);
                rows = rows.Where(row => Equals(row[ordinal], value));
            }
            foreach (InjectedJoinAttribute join in meta.InjectedJoins)
            {
                EntityMetadata joined = EntityMetadata.For(join.EntityType);
                Table joinedTable = TableFor(joined);
                int joinedOrdinal = joinedTable.Ordinal(join.JoinedAttribute);
                // The joined class is filtered by its own visibility first. Null values never
                // match, so a row with a null join attribute is hidden.
                var values = new HashSet<object>(Visible(joined, joinedTable, joinedTable.Rows()).Select(row => row[joinedOrdinal]).Where(value => value != null));
                int ordinal = table.Ordinal(join.Attribute);
                rows = rows.Where(row => row[ordinal] != null && values.Contains(row[ordinal]));
            }
            return rows;
        }

        /// <summary>The table, under the current prefix, that links the owners of an aggregation list to its entities.</summary>
        private static Table LinkTableFor(EntityProperty list)
        {
            TableFor(list.Owner);
            return Database.GetTable(Prefix + list.LinkTable);
        }

        /// <summary>
        /// With no business transaction the prefix is null, and concatenation treats it as empty.
        /// </summary>
        private static string Prefix => BusinessTransaction.CurrentContext?.PersistencePrefix;

        /// <param name="created">The date, author and application of the creation.</param>
        /// <param name="changed">The date, author and application of this version.</param>
        private static object[] Row(BaseEntity entity, EntityMetadata meta, int version, object[] created, object[] changed)
        {
            var row = new List<object> { version };
            row.AddRange(created);
            row.AddRange(changed);
            row.AddRange(meta.Attributes.Select(a => a.Property.GetValue(entity)));
            row.AddRange(meta.References.Select(r => entity.GetColumn(r.IdName)));
            row.AddRange(meta.References.Where(r => r.EntityType.IsInterface).Select(r => entity.GetColumn(r.TypeCodeName)));
            return row.ToArray();
        }

        private static BaseEntity Materialize(EntityMetadata meta, Table table, object[] row, bool getAuditFields)
        {
            // true lets non-public constructors create the entity.
            var entity = (BaseEntity)Activator.CreateInstance(meta.Type, true);
            entity.Id = (long)row[0];
            entity.VersionNumber = (int)row[1];
            foreach (EntityProperty attribute in meta.Attributes)
                attribute.Property.SetValue(entity, row[table.Ordinal(attribute.Name)]);
            foreach (EntityProperty reference in meta.References)
                entity.SetColumn(reference.IdName, row[table.Ordinal(reference.IdName)]);
            foreach (EntityProperty reference in meta.References.Where(r => r.EntityType.IsInterface))
                entity.SetColumn(reference.TypeCodeName, row[table.Ordinal(reference.TypeCodeName)]);
            if (getAuditFields)
                entity.AuditFields = new AuditFields
                {
                    CreateDate = (DateTime)row[2],
                    CreateAuthor = (string)row[3],
                    CreateAppName = (ApplicationNamesEnum)row[4],
                    VersionDate = (DateTime)row[5],
                    VersionAuthor = (string)row[6],
                    VersionAppName = (ApplicationNamesEnum)row[7]
                };
            // Must come after the values are set: the setters mark the entity dirty, and
            // MarkLoaded clears that.
            entity.MarkLoaded();
            return entity;
        }

        private static int Columns(Table table, bool getAuditFields)
        {
            // Without the audit fields, six fewer columns are logged.
            return table.Columns.Count - (getAuditFields ? 0 : AuditColumns);
        }

        /// <summary>The date, author and application of a change: those of the current business transaction.</summary>
        private static object[] Audit()
        {
            BusinessTransaction transaction = BusinessTransaction.CurrentContext;
            // With no business transaction, the change carries UTC now, the system user and this
            // application.
            return transaction == null
                ? new object[] { DateTime.UtcNow, CommonSettings.SystemUserCode, CommonSettings.ApplicationName }
                : new object[] { transaction.ClientApplicationDateTime, transaction.ResponsibleUser, transaction.ClientApplicationName };
        }

        /// <summary>Logs a procedure run, with the rows and columns of each result set it returned.</summary>
        private static void Log(string procedure, params int[] resultSets)
        {
            var log = new StoredProcedureLog
            {
                Name = "[dbo].[" + procedure + "]",
                ExecutionUniqueId = ExecutionContext.HasContext ? ExecutionContext.CurrentContext.UniqueId : Guid.Empty
            };
            // The numbers come in (rows, columns) pairs. A trailing odd number is ignored, and
            // none gives a log with no result sets.
            for (int i = 0; i + 1 < resultSets.Length; i += 2)
                log.ResultSets.Add(new StoredProcedureResultSetLog { RowsReturned = resultSets[i], ColumnsReturned = resultSets[i + 1] });
            // Each log is handed over under a fresh key and not written here.
            LatePersister.Add(Guid.NewGuid().ToString(), log);
        }
    }
}
