using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    public class SampleEntity : SampleEntityGenerated
    {
    }

    [BaseEntityMetaData(1050)]
    public abstract class SampleEntityGenerated : BaseEntity
    {
        public static readonly SampleEntityRepository Repository = new SampleEntityRepository();

        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class SampleEntityRepository : Repository<SampleEntity>
    {
        /// <summary>The first sample entity.</summary>
        public EntityList<SampleEntity> SampleQuerySingle()
        {
            return Query("SampleQuerySingle", entities => entities.Take(1));
        }

        /// <summary>Every sample entity.</summary>
        public EntityList<SampleEntity> SampleQueryList()
        {
            return Query("SampleQueryList", entities => entities);
        }
    }
}
