// Stand-in for SQL Server: one table of the in-memory database (see Database.cs). Column 0 is the
// bigint identity key; foreign-key columns are indexed, checked on write and on delete.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServer
{
    public sealed class Table
    {
        private readonly SortedDictionary<long, object[]> _rows = new SortedDictionary<long, object[]>();
        private readonly Dictionary<int, Dictionary<long, HashSet<long>>> _indexes = new Dictionary<int, Dictionary<long, HashSet<long>>>();
        private long _identity;

        internal Table(string name, IList<Column> columns)
        {
            Name = name;
            Columns = new[] { new Column("Id", typeof(long), false) }.Concat(columns).ToList().AsReadOnly();
            for (int i = 1; i < Columns.Count; i++)
                if (Columns[i].References != null)
                    _indexes.Add(i, new Dictionary<long, HashSet<long>>());
        }

        public string Name { get; }
        public IList<Column> Columns { get; }

        public int Ordinal(string column)
        {
            for (int i = 0; i < Columns.Count; i++)
                if (string.Equals(Columns[i].Name, column, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw Database.Error(207, $"Invalid column name '{column}'.");
        }

        /// <summary>Inserts a row (values without the key) and answers its new identity.</summary>
        public long Insert(object[] values)
        {
            var row = new object[Columns.Count];
            Array.Copy(values, 0, row, 1, Columns.Count - 1);
            Check(row, "INSERT");
            long id = ++_identity;
            row[0] = id;
            Add(row);
            Database.Record(() => Remove(id));
            return id;
        }

        /// <summary>Replaces the values of a row; answers how many rows it touched.</summary>
        public int Update(long id, object[] values)
        {
            if (!_rows.TryGetValue(id, out object[] old))
                return 0;
            var row = new object[Columns.Count];
            Array.Copy(values, 0, row, 1, Columns.Count - 1);
            row[0] = id;
            Check(row, "UPDATE");
            Remove(id);
            Add(row);
            Database.Record(() => { Remove(id); Add(old); });
            return 1;
        }

        /// <summary>Deletes a row unless another row references it; answers how many rows it touched.</summary>
        public int Delete(long id)
        {
            if (!_rows.TryGetValue(id, out object[] old))
                return 0;
            foreach (Table other in Database.Tables)
                foreach (KeyValuePair<int, Dictionary<long, HashSet<long>>> index in other._indexes)
                    if (string.Equals(other.Columns[index.Key].References, Name, StringComparison.OrdinalIgnoreCase)
                        && index.Value.TryGetValue(id, out HashSet<long> referencing) && referencing.Count > 0)
                        throw Database.Error(547, $"The DELETE statement conflicted with the REFERENCE constraint on table \"{other.Name}\", column '{other.Columns[index.Key].Name}'.");
            Remove(id);
            Database.Record(() => Add(old));
            return 1;
        }

        public object[] Get(long id)
        {
            return _rows.TryGetValue(id, out object[] row) ? (object[])row.Clone() : null;
        }

        /// <summary>Every row, in key order.</summary>
        public IEnumerable<object[]> Rows()
        {
            return _rows.Values.Select(row => (object[])row.Clone()).ToList();
        }

        /// <summary>The rows whose column holds the value, in key order (through the index of a foreign key).</summary>
        public IEnumerable<object[]> Where(string column, object value)
        {
            int ordinal = Ordinal(column);
            if (_indexes.TryGetValue(ordinal, out Dictionary<long, HashSet<long>> index))
            {
                if (value == null || !index.TryGetValue(Convert.ToInt64(value), out HashSet<long> ids))
                    return new object[0][];
                return ids.OrderBy(id => id).Select(Get).ToList();
            }
            // Equals makes a null value match rows whose column is NULL, and a boxed int never
            // matches a stored long, unlike SQL Server, where = NULL matches no row under the
            // default ANSI_NULLS setting and numeric types are converted before comparing.
            return _rows.Values.Where(row => Equals(row[ordinal], value)).Select(row => (object[])row.Clone()).ToList();
        }

        /// <summary>
        /// Values are not checked against the column's Type here, unlike SQL Server, which converts
        /// a value to the column's type or rejects it.
        /// </summary>
        private void Check(object[] row, string statement)
        {
            for (int i = 1; i < Columns.Count; i++)
            {
                Column column = Columns[i];
                if (row[i] == null)
                {
                    if (!column.Nullable)
                        throw Database.Error(515, $"Cannot insert the value NULL into column '{column.Name}', table '{Name}'; column does not allow nulls. {statement} fails.");
                }
                else if (column.References != null && Database.GetTable(column.References).Get(Convert.ToInt64(row[i])) == null)
                {
                    throw Database.Error(547, $"The {statement} statement conflicted with the FOREIGN KEY constraint on column '{column.Name}'. The conflict occurred in table \"{column.References}\".");
                }
            }
        }

        private void Add(object[] row)
        {
            long id = (long)row[0];
            _rows[id] = row;
            foreach (KeyValuePair<int, Dictionary<long, HashSet<long>>> index in _indexes)
            {
                if (row[index.Key] == null)
                    continue;
                long key = Convert.ToInt64(row[index.Key]);
                if (!index.Value.TryGetValue(key, out HashSet<long> ids))
                    index.Value.Add(key, ids = new HashSet<long>());
                ids.Add(id);
            }
        }

        private void Remove(long id)
        {
            object[] row = _rows[id];
            _rows.Remove(id);
            foreach (KeyValuePair<int, Dictionary<long, HashSet<long>>> index in _indexes)
                if (row[index.Key] != null)
                    index.Value[Convert.ToInt64(row[index.Key])].Remove(id);
        }
    }
}
