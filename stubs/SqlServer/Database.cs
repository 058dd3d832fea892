// Stand-in for SQL Server: SQL Server can't be had here and no served package behaves as it does
// through SqlClient. This is a small in-memory database: tables with bigint identity keys, NOT NULL
// and foreign-key constraints raising System.Data.SqlClient.SqlException, and enlistment in the
// ambient System.Transactions transaction so that a scope disposed without Complete rolls back.
// It knows nothing of any entity: the application model declares the tables.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Transactions;

namespace SqlServer
{
    /// <summary>A column of a table: its name, type, whether it allows NULL and the table it references.</summary>
    public sealed class Column
    {
        public Column(string name, Type type, bool nullable = true, string references = null)
        {
            Name = name;
            Type = type;
            Nullable = nullable;
            References = references;
        }

        public string Name { get; }
        public Type Type { get; }
        public bool Nullable { get; }
        public string References { get; }
    }

    /// <summary>The databases' catalog: the tables by name, and the ambient transactions enlisted.</summary>
    public static class Database
    {
        private static readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, UndoLog> _transactions = new Dictionary<string, UndoLog>();

        /// <summary>Creates the table (column 0 is the bigint identity key "Id") unless it exists already.</summary>
        public static Table CreateTable(string name, IList<Column> columns)
        {
            lock (_tables)
            {
                if (!_tables.TryGetValue(name, out Table table))
                {
                    table = new Table(name, columns);
                    _tables.Add(name, table);
                }
                return table;
            }
        }

        public static bool Exists(string name)
        {
            lock (_tables)
                return _tables.ContainsKey(name);
        }

        public static Table GetTable(string name)
        {
            lock (_tables)
            {
                if (_tables.TryGetValue(name, out Table table))
                    return table;
            }
            throw Error(208, $"Invalid object name '{name}'.");
        }

        internal static IEnumerable<Table> Tables
        {
            get { lock (_tables) return new List<Table>(_tables.Values); }
        }

        /// <summary>Records how to undo a change in the ambient transaction, enlisting in it the first time.</summary>
        internal static void Record(Action undo)
        {
            Transaction current = Transaction.Current;
            if (current == null)
                return;
            string key = current.TransactionInformation.LocalIdentifier;
            lock (_transactions)
            {
                if (!_transactions.TryGetValue(key, out UndoLog log))
                {
                    log = new UndoLog(key);
                    _transactions.Add(key, log);
                    current.EnlistVolatile(log, EnlistmentOptions.None);
                }
                log.Undo.Push(undo);
            }
        }

        private static void End(UndoLog log, bool rollback)
        {
            lock (_transactions)
            {
                _transactions.Remove(log.Key);
                if (rollback)
                    while (log.Undo.Count > 0)
                        log.Undo.Pop()();
            }
        }

        /// <summary>A SqlException as SQL Server's own client raises it (its constructor is not public).</summary>
        public static SqlException Error(int number, string message)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            foreach (ConstructorInfo ctor in typeof(SqlError).GetConstructors(flags))
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length < 7 || parameters[0].ParameterType != typeof(int))
                    continue;
                object[] args = { number, (byte)0, (byte)16, "localhost", message, "", 1, 0u, null };
                Array.Resize(ref args, parameters.Length);
                var error = (SqlError)ctor.Invoke(args);
                typeof(SqlErrorCollection).GetMethod("Add", flags, null, new[] { typeof(SqlError) }, null).Invoke(errors, new object[] { error });
                break;
            }
            ConstructorInfo exceptionCtor = typeof(SqlException).GetConstructor(flags, null,
                new[] { typeof(string), typeof(SqlErrorCollection), typeof(Exception), typeof(Guid) }, null);
            return (SqlException)exceptionCtor.Invoke(new object[] { message, errors, null, Guid.Empty });
        }

        private sealed class UndoLog : IEnlistmentNotification
        {
            public UndoLog(string key)
            {
                Key = key;
            }

            public string Key { get; }
            public Stack<Action> Undo { get; } = new Stack<Action>();

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                preparingEnlistment.Prepared();
            }

            public void Commit(Enlistment enlistment)
            {
                End(this, false);
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                End(this, true);
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                End(this, true);
                enlistment.Done();
            }
        }
    }
}
