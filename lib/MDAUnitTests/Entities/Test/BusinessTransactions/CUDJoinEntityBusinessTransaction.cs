/*
 * Closes the generic CUD business transaction and its input over JoinEntity; neither adds members,
 * and the constructor hands the application, session and process info to the base unchanged.
 */
using Vortal.CommonLibrary.BusinessTransactions;

namespace MDAUnitTests.Entities.Test.BusinessTransactions
{
    public class CUDJoinEntityBusinessTransactionInput : CUDBusinessTransactionInput<JoinEntity>
    {
    }

    public class CUDJoinEntityBusinessTransaction : CUDBusinessTransaction<JoinEntity>
    {
        public CUDJoinEntityBusinessTransaction(ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
            : base(applicationInfo, sessionInfo, processInfo)
        {
        }
    }
}
