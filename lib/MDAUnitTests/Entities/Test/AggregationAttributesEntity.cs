/*
 * Declares an entity that points at AggregationEntity by aggregation three times, once as a single
 * reference with an id twin and twice as lists, and declares the empty AggregationEntity itself.
 * Each concrete class is empty and takes its members and its static Repository from an abstract
 * base over BaseEntity.
 */
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>An entity with a simple and two list aggregations.</summary>
    public class AggregationAttributesEntity : AggregationAttributesEntityGenerated
    {
    }

    [BaseEntityMetaData(1032)]
    public abstract class AggregationAttributesEntityGenerated : BaseEntity
    {
        public static readonly Repository<AggregationAttributesEntity> Repository = new Repository<AggregationAttributesEntity>();

        [Aggregation]
        public AggregationEntity Aggregation { get => GetReference<AggregationEntity>(); set => SetReference(value); }

        public long? AggregationId { get => GetReferenceId(); set => SetReferenceId(value); }

        [Aggregation]
        public EntityList<AggregationEntity> AggregationList => GetList<AggregationEntity>();

        /// <summary>
        /// The ids are fetched by the list property's name through nameof, so a rename of
        /// AggregationList carries over here; NullableAggregationList has no such ids property.
        /// </summary>
        public AggregationIdList AggregationListIds => GetIds(nameof(AggregationList));

        [Aggregation]
        public EntityList<AggregationEntity> NullableAggregationList => GetList<AggregationEntity>();
    }

    /// <summary>The entity that AggregationAttributesEntity aggregates.</summary>
    public class AggregationEntity : AggregationEntityGenerated
    {
    }

    [BaseEntityMetaData(1033)]
    public abstract class AggregationEntityGenerated : BaseEntity
    {
        public static readonly Repository<AggregationEntity> Repository = new Repository<AggregationEntity>();
    }
}
