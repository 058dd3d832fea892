using System;

namespace Vortal.CommonLibrary.Entities.Logging
{
    /// <summary>The log of a service operation as its client called it.</summary>
    [BaseEntityMetaData(5)]
    public class ServiceOperationCallLog : BaseEntity
    {
        public string Name { get; set; }
        public Guid ExecutionUniqueId { get; set; }
    }

    /// <summary>The log of a service operation as the service ran it.</summary>
    [BaseEntityMetaData(6)]
    public class ServiceOperationExecutionLog : BaseEntity
    {
        public string Name { get; set; }
        public Guid ExecutionUniqueId { get; set; }
    }
}
