/*
 * Holds the log record of one business transaction. Its two lists are created with each instance
 * and have no setter, so callers fill them in place and they are never null.
 */
using System;
using Vortal.CommonLibrary.Common;

namespace Vortal.CommonLibrary.Entities.Logging
{
    public enum BTResultEnum
    {
        /// <summary>
        /// Being the first member (0), Successful is the value a new BTLog's Result holds until it
        /// is set.
        /// </summary>
        Successful,
        Failed
    }

    /// <summary>The log of a business transaction: who ran it, how it ended, what it touched and enlisted.</summary>
    [BaseEntityMetaData(1)]
    public class BTLog : BaseEntity
    {
        public string Name { get; set; }
        public string ResponsibleUserName { get; set; }
        public string RepresentativeUserName { get; set; }
        public ApplicationNamesEnum ClientApplicationName { get; set; }
        public DateTime ClientApplicationDateTime { get; set; }
        public Guid ExecutionUniqueId { get; set; }
        public BTResultEnum Result { get; set; }
        public string FailureReason { get; set; }
        public string DetailedFailureReason { get; set; }
        public long? ParentTransactionId { get; set; }
        public EntityList<BTLog> EnlistedTransactions { get; } = new EntityList<BTLog>();
        public EntityList<NIELog> RelatedNIEs { get; } = new EntityList<NIELog>();

        public bool EnlistedTransactionsFilled
        {
            // True once at least one enlisted transaction has been added. An empty list reads as
            // not filled, so this cannot tell an unloaded list from one that is really empty.
            get { return EnlistedTransactions.Count > 0; }
        }
    }
}
