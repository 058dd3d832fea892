using System;
using Vortal.CommonLibrary.Common;

namespace Vortal.CommonLibrary.BusinessTransactions
{
    /// <summary>The client application that asks for a business transaction, and when.</summary>
    public class ApplicationInfo
    {
        public ApplicationNamesEnum ClientApplicationName { get; set; }
        public DateTime ClientApplicationDateTime { get; set; }
    }

    /// <summary>The users and company on whose behalf a business transaction runs.</summary>
    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string RepresentativeUser { get; set; }
        public string LoggedCompanyCode { get; set; }
    }

    /// <summary>The business process a transaction belongs to.</summary>
    public class ProcessInfo
    {
        public string ProcessCode { get; set; }
    }

    public enum BusinessTransactionState
    {
        Open,
        Disposed
    }
}
