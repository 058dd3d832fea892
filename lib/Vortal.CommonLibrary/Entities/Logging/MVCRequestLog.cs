using System;

namespace Vortal.CommonLibrary.Entities.Logging
{
    /// <summary>The log of one MVC request: the address asked for, written when the request ends.</summary>
    [BaseEntityMetaData(7)]
    public class MVCRequestLog : BaseEntity
    {
        public string Url { get; set; }
        public string Querystring { get; set; }
        public Guid ExecutionUniqueId { get; set; }
    }
}
