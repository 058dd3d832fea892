using System;

namespace Vortal.CommonLibrary.Entities.Logging
{
    /// <summary>The log of one procedure the data layer ran, with the result sets it returned.</summary>
    [BaseEntityMetaData(3)]
    public class StoredProcedureLog : BaseEntity
    {
        public string Name { get; set; }
        public Guid ExecutionUniqueId { get; set; }
        public EntityList<StoredProcedureResultSetLog> ResultSets { get; } = new EntityList<StoredProcedureResultSetLog>();
    }

    /// <summary>One result set of a procedure: how many rows and columns it really returned.</summary>
    [BaseEntityMetaData(4)]
    public class StoredProcedureResultSetLog : BaseEntity
    {
        public int RowsReturned { get; set; }
        public int ColumnsReturned { get; set; }
    }
}
