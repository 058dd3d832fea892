/*
 * Declares ITestEntity and RootEntity, the top of the test graph. RootEntity composes ChildEntity
 * and ChildEntityList, aggregates AggregatedEntity and ITestEntity items, and exposes id twins and
 * id lists for its aggregations. RootEntityRepository adds two named queries that walk from a root
 * down those relationships.
 */
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>An interface of the model, implemented by RootEntity and AggregatedEntity.</summary>
    public interface ITestEntity
    {
    }

    public class RootEntity : RootEntityGenerated, ITestEntity
    {
    }

    [BaseEntityMetaData(1001)]
    public abstract class RootEntityGenerated : BaseEntity
    {
        public static readonly RootEntityRepository Repository = new RootEntityRepository();

        public string Name { get => Get<string>(); set => Set(value); }

        [Composition]
        public ChildEntity SimpleComposition { get => GetReference<ChildEntity>(); set => SetReference(value); }

        [Composition]
        public ChildEntity SimpleNullableComposition { get => GetReference<ChildEntity>(); set => SetReference(value); }

        /// <summary>
        /// The list compositions here have no setter, so they are reached only through GetList.
        /// </summary>
        [Composition]
        public EntityList<ChildEntityList> ListComposition => GetList<ChildEntityList>();

        [Composition]
        public EntityList<ChildEntity> ListNullableComposition => GetList<ChildEntity>();

        [Aggregation]
        public AggregatedEntity SimpleAggregation { get => GetReference<AggregatedEntity>(); set => SetReference(value); }

        /// <summary>
        /// GetReferenceId's null becomes 0 through ??, so with no aggregated entity this reads 0,
        /// while the nullable twin below keeps null. Setting 0 passes 0 to SetReferenceId, not
        /// null.
        /// </summary>
        public long SimpleAggregationId { get => GetReferenceId() ?? 0; set => SetReferenceId(value); }

        [Aggregation]
        public AggregatedEntity SimpleNullableAggregation { get => GetReference<AggregatedEntity>(); set => SetReference(value); }

        public long? SimpleNullableAggregationId { get => GetReferenceId(); set => SetReferenceId(value); }

        [Aggregation]
        public EntityList<AggregatedEntity> ListAggregation => GetList<AggregatedEntity>();

        public AggregationIdList ListAggregationIds => GetIds(nameof(ListAggregation));

        /// <summary>
        /// A null RemovedIds makes ?. yield a null int?, and null &gt; 0 is false. So the flag is
        /// false when the ids are null or empty, and true once at least one id has been removed.
        /// </summary>
        public bool ListAggregationRemovedIdsFilled => ListAggregationIds.RemovedIds?.Count > 0;

        [Aggregation]
        public EntityList<AggregatedEntity> ListNullableAggregation => GetList<AggregatedEntity>();

        public AggregationIdList ListNullableAggregationIds => GetIds(nameof(ListNullableAggregation));

        /// <summary>
        /// Typed by the interface, so either a RootEntity or an AggregatedEntity fits here.
        /// </summary>
        [Aggregation]
        public ITestEntity ChildEntity { get => GetReference<ITestEntity>(); set => SetReference(value); }

        public long? ChildEntityId { get => GetReferenceId(); set => SetReferenceId(value); }

        [Aggregation]
        public EntityList<ITestEntity> ChildEntities => GetList<ITestEntity>();

        public bool ChildEntitiesFilled => IsFilled();
    }

    /// <summary>A row of the JoinTest query: a grand child under the simple composition of a root.</summary>
    public class JoinTestResultSet
    {
        public long ResultId { get; set; }
    }

    public class RootEntityRepository : Repository<RootEntity>
    {
        /// <summary>The grand children of the root's simple composition, joined root to child to grand child.</summary>
        public List<JoinTestResultSet> JoinTest(string rootEntityId)
        {
            // Matches by comparing root.Id.ToString() with the string, so "42" finds Id 42 but
            // "042" finds nothing. Roots without a SimpleComposition are dropped before
            // SelectMany, so no null composition is walked. Each grand child under the composition
            // then yields one row holding its own Id.
            return Query("JoinTest", roots => roots
                .Where(root => root.Id.ToString() == rootEntityId && root.SimpleComposition != null)
                .SelectMany(root => root.SimpleComposition.Children)
                .Select(grandChild => new JoinTestResultSet { ResultId = grandChild.Id }));
        }

        /// <summary>The entities aggregated in the list aggregation of a root.</summary>
        public EntityList<AggregatedEntity> ByRootEntityListAggregation(long rootEntityId)
        {
            // Flattens the ListAggregation of the root with this Id and wraps the result in a new
            // EntityList; an Id that no root has leaves nothing to flatten.
            return new EntityList<AggregatedEntity>(Query("ByRootEntityListAggregation", roots => roots
                .Where(root => root.Id == rootEntityId)
                .SelectMany(root => root.ListAggregation)));
        }
    }
}
