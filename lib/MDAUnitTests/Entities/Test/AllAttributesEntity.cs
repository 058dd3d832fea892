/*
 * Declares AllAttributesEntity, whose four attributes cover binary, bool, enum and text values,
 * with a repository that adds the named QuickSearch query. Also declares
 * NonPersistedAttributesEntity, whose two [NonPersisted] attributes sit beside a plain, persisted
 * Name.
 */
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Queries;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>
    /// Members take the C# defaults 0 and 1 in declaration order, so reordering them changes their
    /// numbers.
    /// </summary>
    public enum EnumAttributeEnum
    {
        Stopped,
        Running
    }

    public class AllAttributesEntity : AllAttributesEntityGenerated
    {
    }

    [BaseEntityMetaData(1020)]
    public abstract class AllAttributesEntityGenerated : BaseEntity
    {
        /// <summary>
        /// Typed as AllAttributesEntityRepository rather than the generic Repository, so
        /// QuickSearch can be called as AllAttributesEntity.Repository.QuickSearch.
        /// </summary>
        public static readonly AllAttributesEntityRepository Repository = new AllAttributesEntityRepository();

        public byte[] Binary { get => Get<byte[]>(); set => Set(value); }

        public bool Boolean { get => Get<bool>(); set => Set(value); }

        public EnumAttributeEnum Enum { get => Get<EnumAttributeEnum>(); set => Set(value); }

        public string Text { get => Get<string>(); set => Set(value); }
    }

    public class QuickSearchQueryParameters
    {
        /// <summary>The text to look for, with SQL's % and _ wildcards.</summary>
        public string SearchCriteria { get; set; }
    }

    /// <summary>A row of the QuickSearch query.</summary>
    public class QuickSearchResultSet
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class AllAttributesEntityRepository : Repository<AllAttributesEntity>
    {
        public List<QuickSearchResultSet> QuickSearch(QuickSearchQueryParameters parameters)
        {
            // Runs the query named QuickSearch, keeping rows whose Text passes QueryFunctions.Like
            // against SearchCriteria. Each kept row becomes a result with the entity's Id and with
            // Name filled from Text, since this entity has no Name attribute.
            return Query("QuickSearch", entities => entities
                .Where(entity => QueryFunctions.Like(entity.Text, parameters.SearchCriteria))
                .Select(entity => new QuickSearchResultSet { Id = entity.Id, Name = entity.Text }));
        }
    }

    /// <summary>An entity whose attributes live in memory only.</summary>
    public class NonPersistedAttributesEntity : NonPersistedAttributesEntityGenerated
    {
    }

    [BaseEntityMetaData(1021)]
    public abstract class NonPersistedAttributesEntityGenerated : BaseEntity
    {
        public static readonly Repository<NonPersistedAttributesEntity> Repository = new Repository<NonPersistedAttributesEntity>();

        public string Name { get => Get<string>(); set => Set(value); }

        [NonPersisted]
        public string NonPersistedTextAtt { get => Get<string>(); set => Set(value); }

        [NonPersisted]
        public CustomList<string> TextListAtt { get => Get<CustomList<string>>(); set => Set(value); }
    }
}
