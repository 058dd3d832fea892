using System.Collections.Generic;

namespace Vortal.CommonLibrary.Collections
{
    /// <summary>A list of entity ids handed to a procedure as one table-valued parameter.</summary>
    public class EntityIdListDataRecord
    {
        public EntityIdListDataRecord(IEnumerable<long> ids)
        {
            Ids = new List<long>(ids);
        }

        public IList<long> Ids { get; }
    }
}
