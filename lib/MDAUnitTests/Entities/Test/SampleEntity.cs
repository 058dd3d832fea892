using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    public class SampleEntity : SampleEntityGenerated
    {
    }

    [BaseEntityMetaData(1050)]
    public abstract class SampleEntityGenerated : BaseEntity
    {
        public static readonly Repository<SampleEntity> Repository = new Repository<SampleEntity>();

        public string Name { get => Get<string>(); set => Set(value); }
    }
}
