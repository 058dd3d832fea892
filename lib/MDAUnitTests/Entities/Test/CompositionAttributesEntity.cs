/*
 * Declares the owner behind ChildEntity.CompositionAttributesEntityComposition and
 * ChildEntityList.CompositionAttributesEntityCompositionList: one ChildEntity and a list of
 * ChildEntityList, both held by composition and both replaceable through setters. Each of the
 * three Filled flags calls IsFilled() with no argument.
 */
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>An entity with a simple and a list composition.</summary>
    public class CompositionAttributesEntity : CompositionAttributesEntityGenerated
    {
    }

    [BaseEntityMetaData(1031)]
    public abstract class CompositionAttributesEntityGenerated : BaseEntity
    {
        public static readonly Repository<CompositionAttributesEntity> Repository = new Repository<CompositionAttributesEntity>();

        [Composition]
        public ChildEntity Composition { get => GetReference<ChildEntity>(); set => SetReference(value); }

        public bool CompositionFilled => IsFilled();

        [Composition]
        public EntityList<ChildEntityList> CompositionList { get => GetList<ChildEntityList>(); set => SetList(value); }

        public bool CompositionListFilled => IsFilled();

        public bool CompositionListRemovedIdsFilled => IsFilled();
    }
}
