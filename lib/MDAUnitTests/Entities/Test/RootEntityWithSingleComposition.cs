/*
 * Declares an entity with a name and one ChildEntity held by composition, the owner behind
 * ChildEntity.RootEntityWithSingleCompositionSimpleComposition; the empty concrete class takes its
 * members and static Repository from the abstract base.
 */
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    public class RootEntityWithSingleComposition : RootEntityWithSingleCompositionGenerated
    {
    }

    [BaseEntityMetaData(1045)]
    public abstract class RootEntityWithSingleCompositionGenerated : BaseEntity
    {
        public static readonly Repository<RootEntityWithSingleComposition> Repository = new Repository<RootEntityWithSingleComposition>();

        public string Name { get => Get<string>(); set => Set(value); }

        [Composition]
        public ChildEntity SimpleComposition { get => GetReference<ChildEntity>(); set => SetReference(value); }
    }
}
