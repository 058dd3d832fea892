/*
 * Closes the generic CUD business transaction and its input over SampleEntity; neither adds
 * members, and the constructor forwards the application, session and process info to the base as
 * given.
 */
using Vortal.CommonLibrary.BusinessTransactions;

namespace MDAUnitTests.Entities.Test.BusinessTransactions
{
    public class CUDSampleEntityBusinessTransactionInput : CUDBusinessTransactionInput<SampleEntity>
    {
    }

    public class CUDSampleEntityBusinessTransaction : CUDBusinessTransaction<SampleEntity>
    {
        public CUDSampleEntityBusinessTransaction(ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
            : base(applicationInfo, sessionInfo, processInfo)
        {
        }
    }
}
