using System.Collections.Generic;

namespace Vortal.CommonLibrary.Collections
{
    /// <summary>A list of values (texts, ids) as entities and data contracts carry them.</summary>
    public class CustomList<T> : List<T>
    {
        public CustomList()
        {
        }

        public CustomList(IEnumerable<T> items) : base(items)
        {
        }
    }
}
