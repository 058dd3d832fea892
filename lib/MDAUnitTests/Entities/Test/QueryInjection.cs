using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    public class JoinEntity : JoinEntityGenerated
    {
    }

    [BaseEntityMetaData(1043)]
    public abstract class JoinEntityGenerated : BaseEntity
    {
        public static readonly Repository<JoinEntity> Repository = new Repository<JoinEntity>();

        public string Name { get => Get<string>(); set => Set(value); }
    }

    /// <summary>An entity whose reads carry the join, by name, to JoinEntity that the model injects.</summary>
    public class JoinQueryInjection : JoinQueryInjectionGenerated
    {
    }

    [BaseEntityMetaData(1044)]
    [InjectedJoin(typeof(JoinEntity), nameof(Name), nameof(JoinEntity.Name))]
    public abstract class JoinQueryInjectionGenerated : BaseEntity
    {
        public static readonly JoinQueryInjectionRepository Repository = new JoinQueryInjectionRepository();

        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class JoinQueryInjectionRepository : Repository<JoinQueryInjection>
    {
        /// <summary>The entities (with the injected join) that a SampleEntity of the same name joins in the query's own join clause.</summary>
        public EntityList<JoinQueryInjection> JoinQueryInjectionInJoinClause()
        {
            return Query("JoinQueryInjectionInJoinClause", rows =>
            {
                var names = new HashSet<string>(Rows<SampleEntity>().Select(sample => sample.Name));
                return rows.Where(row => row.Name != null && names.Contains(row.Name));
            });
        }
    }
}
