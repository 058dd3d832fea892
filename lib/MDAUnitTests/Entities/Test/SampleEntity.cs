/*
 * Declares SampleEntity, with four text attributes and six nullable flag, number, date and Guid
 * attributes, and a repository whose two named queries return a single sample entity and all of
 * them.
 */
using System;
using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>An entity that holds one attribute of each kind a sample record has.</summary>
    public class SampleEntity : SampleEntityGenerated
    {
    }

    [BaseEntityMetaData(1050)]
    public abstract class SampleEntityGenerated : BaseEntity
    {
        public static readonly SampleEntityRepository Repository = new SampleEntityRepository();

        /// <summary>
        /// JoinQueryInjectionRepository collects these names to pick the JoinQueryInjection rows
        /// with an equal Name.
        /// </summary>
        public string Name { get => Get<string>(); set => Set(value); }

        public string Code { get => Get<string>(); set => Set(value); }

        public string Description { get => Get<string>(); set => Set(value); }

        public string Email { get => Get<string>(); set => Set(value); }

        public bool? IsActive { get => Get<bool?>(); set => Set(value); }

        public int? Quantity { get => Get<int?>(); set => Set(value); }

        public decimal? Price { get => Get<decimal?>(); set => Set(value); }

        public double? Weight { get => Get<double?>(); set => Set(value); }

        public DateTime? StartDate { get => Get<DateTime?>(); set => Set(value); }

        public Guid? ExternalId { get => Get<Guid?>(); set => Set(value); }
    }

    public class SampleEntityRepository : Repository<SampleEntity>
    {
        /// <summary>The first sample entity.</summary>
        public EntityList<SampleEntity> SampleQuerySingle()
        {
            // Take(1) yields at most one entity, and an empty list when there are none. There is
            // no OrderBy, so which entity comes first depends on the order Query supplies.
            return Query("SampleQuerySingle", entities => entities.Take(1));
        }

        /// <summary>Every sample entity.</summary>
        public EntityList<SampleEntity> SampleQueryList()
        {
            return Query("SampleQueryList", entities => entities);
        }
    }
}
