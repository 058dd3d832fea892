/*
 * Binds the generic CUD business transaction and its input to JoinQueryInjection; both stay empty,
 * and the constructor passes the application, session and process info straight to the base.
 */
using Vortal.CommonLibrary.BusinessTransactions;

namespace MDAUnitTests.Entities.Test.BusinessTransactions
{
    public class CUDJoinQueryInjectionBusinessTransactionInput : CUDBusinessTransactionInput<JoinQueryInjection>
    {
    }

    public class CUDJoinQueryInjectionBusinessTransaction : CUDBusinessTransaction<JoinQueryInjection>
    {
        public CUDJoinQueryInjectionBusinessTransaction(ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
            : base(applicationInfo, sessionInfo, processInfo)
        {
        }
    }
}
