/*
 * Checks how a failing BusinessTransaction ends: a SqlException inside its using block rolls back
 * what was persisted and writes one failed BTLog, a failure inside a nested transaction fails the
 * one it is enlisted in, and a failing outer transaction discards the NIEs of the transactions
 * enlisted in it. Results are read back from the repository and from the LatePersister logs.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using MDAUnitTests.Entities.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;

namespace QuateZo.Tests
{
    [TestFixture]
    public class BusinessTransactionFailureTests : BaseTest
    {
        [Test]
        public void SqlExceptionInUsingBlockRollsBackAndIsLogged()
        {
            // Needs no outer transaction, as an application has none: BaseTest's is suppressed and none is opened.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                House house = new House { Name = "Cabin", NumberOfRooms = 2 };
                // The House is persisted first and the RootEntity without its aggregation then
                // throws, so the House's insert has to be undone when the transaction fails.
                SqlException exception = Assert.Throws<SqlException>(() =>
                {
                    using (new BusinessTransaction("Shop.Stock", new ApplicationInfo(), new SessionInfo(), new ProcessInfo()))
                    {
                        house.Persist();
                        new RootEntity { Name = "No aggregation" }.Persist();
                    }
                });

                // The test expects error number 515 from that second persist.
                Assert.AreEqual(515, exception.Number);
                // Null here means the House's row was rolled back even though its own Persist
                // succeeded.
                Assert.IsNull(House.Repository.GetById(house.Id));
                // There is exactly one log; its failure reason is the exception's message and its
                // single NIE was discarded.
                BTLog log = LatePersister.GetAll<BTLog>().Single();
                Assert.AreEqual(BTResultEnum.Failed, log.Result);
                Assert.AreEqual(exception.Message, log.FailureReason);
                Assert.AreEqual(NIEActionResultEnum.Discarded, log.RelatedNIEs.Single().ActionResult);
            }
        }

        [Test]
        public void SqlExceptionInEnlistedTransactionFailsTheOneItIsEnlistedIn()
        {
            // Needs no outer transaction, as above.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                Assert.Throws<SqlException>(() =>
                {
                    // The second transaction is opened inside the first, and the persist fails in
                    // it.
                    using (new BusinessTransaction("Shop.Stock", new ApplicationInfo(), new SessionInfo(), new ProcessInfo()))
                    using (new BusinessTransaction("Shop.Delivery", new ApplicationInfo(), new SessionInfo(), new ProcessInfo()))
                        new RootEntity { Name = "No aggregation" }.Persist();
                });

                // Only one BTLog is expected in all, and it records the failure.
                Assert.AreEqual(BTResultEnum.Failed, LatePersister.GetAll<BTLog>().Single().Result);
            }
        }

        [Test]
        public void FailureOfOuterTransactionDiscardsNIEsOfEnlistedOnes()
        {
            // Unlike the two tests above, this one keeps BaseTest's ambient transaction.
            using (BusinessTransactionWithException outer = new BusinessTransactionWithException(new ApplicationInfo(), new SessionInfo(), new ProcessInfo()))
            {
                // The inner transaction ends without error before the outer one fails.
                using (new BusinessTransaction("Inner", new ApplicationInfo(), new SessionInfo(), new ProcessInfo()))
                    new House { Name = "Shed", NumberOfRooms = 1 }.Persist();
                // Execute throws an InvalidOperationException, failing the outer transaction while
                // it is still open.
                Assert.Throws<InvalidOperationException>(outer.Execute);
            }

            BTLog log = LatePersister.GetAll<BTLog>().Single();
            // The House's NIE is reached through the outer log's single enlisted transaction and
            // must be discarded, though the inner transaction itself ended normally.
            Assert.AreEqual(NIEActionResultEnum.Discarded, log.EnlistedTransactions.Single().RelatedNIEs.Single().ActionResult);
        }
    }
}
