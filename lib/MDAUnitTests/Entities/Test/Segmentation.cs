using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>An entity whose reads are segmented, in its own table, by the session values of two of its attributes.</summary>
    public class InTableSegmentation : InTableSegmentationGenerated
    {
    }

    [BaseEntityMetaData(1040)]
    public abstract class InTableSegmentationGenerated : BaseEntity
    {
        public static readonly Repository<InTableSegmentation> Repository = new Repository<InTableSegmentation>();

        [Segmentation(Mandatory = true)]
        public string RequiredAttribute { get => Get<string>(); set => Set(value); }

        [Segmentation]
        public string NullableAttribute { get => Get<string>(); set => Set(value); }

        public string JoinAttribute { get => Get<string>(); set => Set(value); }
    }

    public class InTableSegmentationJoin : InTableSegmentationJoinGenerated
    {
    }

    [BaseEntityMetaData(1041)]
    public abstract class InTableSegmentationJoinGenerated : BaseEntity
    {
        public static readonly InTableSegmentationJoinRepository Repository = new InTableSegmentationJoinRepository();

        public string JoinAttribute { get => Get<string>(); set => Set(value); }
    }

    /// <summary>A row of the InTableSegmentationInJoin query.</summary>
    public class InTableSegmentationInJoinResultSet
    {
        public long InTableId { get; set; }
        public long JoinId { get; set; }
    }

    public class InTableSegmentationJoinRepository : Repository<InTableSegmentationJoin>
    {
        /// <summary>The segmented entities joined, by their join attribute, to these.</summary>
        public List<InTableSegmentationInJoinResultSet> InTableSegmentationInJoin()
        {
            return Query("InTableSegmentationInJoin", joins => Rows<InTableSegmentation>()
                .Join(joins, inTable => inTable.JoinAttribute, join => join.JoinAttribute,
                    (inTable, join) => new InTableSegmentationInJoinResultSet { InTableId = inTable.Id, JoinId = join.Id }));
        }
    }

    /// <summary>An entity kept in the tables of the persistence prefix of the business transaction.</summary>
    public class PrefixSegmentation : PrefixSegmentationGenerated
    {
    }

    [BaseEntityMetaData(1042)]
    public abstract class PrefixSegmentationGenerated : BaseEntity
    {
        public static readonly Repository<PrefixSegmentation> Repository = new Repository<PrefixSegmentation>();

        public string TestAttribute { get => Get<string>(); set => Set(value); }
    }
}
