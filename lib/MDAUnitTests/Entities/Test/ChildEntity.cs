/*
 * Declares the entities beneath RootEntity and the other composition owners, plus the aggregation
 * target. ChildEntity and ChildEntityList each hold a name, one back reference with a long? id
 * twin for each owner property that composes them, and a composed list of grand children. Each
 * grand child holds a name and a back reference to the list that owns it. AggregatedEntity
 * implements ITestEntity and aggregates ITestEntity items in turn, and every concrete class is
 * empty over an abstract BaseEntity base with a static Repository.
 */
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    public class ChildEntity : ChildEntityGenerated
    {
    }

    [BaseEntityMetaData(1002)]
    public abstract class ChildEntityGenerated : BaseEntity
    {
        public static readonly Repository<ChildEntity> Repository = new Repository<ChildEntity>();

        public string Name { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Back references are named after the owner type plus the owner property:
        /// RootEntity.SimpleComposition pairs with RootEntitySimpleComposition,
        /// RootEntity.ListNullableComposition with RootEntityListNullableComposition, and
        /// CompositionAttributesEntity.Composition with CompositionAttributesEntityComposition.
        /// </summary>
        public RootEntity RootEntitySimpleComposition { get => GetReference<RootEntity>(); set => SetReference(value); }

        /// <summary>
        /// The id twin goes through GetReferenceId and SetReferenceId rather than the object, and
        /// it stays long?, so null passes through, unlike RootEntity's SimpleAggregationId.
        /// </summary>
        public long? RootEntitySimpleCompositionId { get => GetReferenceId(); set => SetReferenceId(value); }

        public RootEntity RootEntitySimpleNullableComposition { get => GetReference<RootEntity>(); set => SetReference(value); }

        public long? RootEntitySimpleNullableCompositionId { get => GetReferenceId(); set => SetReferenceId(value); }

        public RootEntity RootEntityListNullableComposition { get => GetReference<RootEntity>(); set => SetReference(value); }

        public long? RootEntityListNullableCompositionId { get => GetReferenceId(); set => SetReferenceId(value); }

        public RootEntityWithSingleComposition RootEntityWithSingleCompositionSimpleComposition { get => GetReference<RootEntityWithSingleComposition>(); set => SetReference(value); }

        public long? RootEntityWithSingleCompositionSimpleCompositionId { get => GetReferenceId(); set => SetReferenceId(value); }

        public CompositionAttributesEntity CompositionAttributesEntityComposition { get => GetReference<CompositionAttributesEntity>(); set => SetReference(value); }

        public long? CompositionAttributesEntityCompositionId { get => GetReferenceId(); set => SetReferenceId(value); }

        /// <summary>
        /// Unlike RootEntity's get-only list compositions, this list has a setter that calls
        /// SetList, so the whole list can be replaced.
        /// </summary>
        [Composition]
        public EntityList<GrandChildEntity> Children { get => GetList<GrandChildEntity>(); set => SetList(value); }
    }

    public class GrandChildEntity : GrandChildEntityGenerated
    {
    }

    [BaseEntityMetaData(1003)]
    public abstract class GrandChildEntityGenerated : BaseEntity
    {
        public static readonly Repository<GrandChildEntity> Repository = new Repository<GrandChildEntity>();

        public string Name { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Points back to ChildEntity.Children, following the same owner-type-plus-property naming.
        /// </summary>
        public ChildEntity ChildEntityChildren { get => GetReference<ChildEntity>(); set => SetReference(value); }

        public long? ChildEntityChildrenId { get => GetReferenceId(); set => SetReferenceId(value); }
    }

    public class ChildEntityList : ChildEntityListGenerated
    {
    }

    [BaseEntityMetaData(1004)]
    public abstract class ChildEntityListGenerated : BaseEntity
    {
        public static readonly Repository<ChildEntityList> Repository = new Repository<ChildEntityList>();

        public string Name { get => Get<string>(); set => Set(value); }

        public RootEntity RootEntityListComposition { get => GetReference<RootEntity>(); set => SetReference(value); }

        public long? RootEntityListCompositionId { get => GetReferenceId(); set => SetReferenceId(value); }

        /// <summary>
        /// The second owner of ChildEntityList is CompositionAttributesEntity.CompositionList; the
        /// first is RootEntity.ListComposition.
        /// </summary>
        public CompositionAttributesEntity CompositionAttributesEntityCompositionList { get => GetReference<CompositionAttributesEntity>(); set => SetReference(value); }

        public long? CompositionAttributesEntityCompositionListId { get => GetReferenceId(); set => SetReferenceId(value); }

        [Composition]
        public EntityList<GrandChildListEntity> Children { get => GetList<GrandChildListEntity>(); set => SetList(value); }
    }

    public class GrandChildListEntity : GrandChildListEntityGenerated
    {
    }

    [BaseEntityMetaData(1005)]
    public abstract class GrandChildListEntityGenerated : BaseEntity
    {
        public static readonly Repository<GrandChildListEntity> Repository = new Repository<GrandChildListEntity>();

        public string Name { get => Get<string>(); set => Set(value); }

        public ChildEntityList ChildEntityListChildren { get => GetReference<ChildEntityList>(); set => SetReference(value); }

        public long? ChildEntityListChildrenId { get => GetReferenceId(); set => SetReferenceId(value); }
    }

    /// <summary>
    /// Implementing ITestEntity lets an AggregatedEntity sit in RootEntity.ChildEntity, in
    /// RootEntity.ChildEntities and in another AggregatedEntity's ChildEntities. Unlike the
    /// composed children, it holds no reference back to whatever aggregates it.
    /// </summary>
    public class AggregatedEntity : AggregatedEntityGenerated, ITestEntity
    {
    }

    [BaseEntityMetaData(1006)]
    public abstract class AggregatedEntityGenerated : BaseEntity
    {
        public static readonly Repository<AggregatedEntity> Repository = new Repository<AggregatedEntity>();

        public string Name { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Typed by the interface, so the list can hold RootEntity and AggregatedEntity items side
        /// by side; it has no setter.
        /// </summary>
        [Aggregation]
        public EntityList<ITestEntity> ChildEntities => GetList<ITestEntity>();
    }
}
