/*
 * Checks which JoinQueryInjection rows two repository queries return as matching rows are added to
 * other entity tables, going only by the counts asserted. Inside one transaction scope the test
 * first bulk-creates ten JoinEntity and ten JoinQueryInjection rows through CUD business
 * transactions. It then saves single entities with SaveBaseEntityBusinessTransaction and re-reads
 * counts after each step. Each transaction gets a new ApplicationInfo and a SessionInfo for the
 * system user and company. Order matters: each assertion counts rows left by all earlier saves in
 * the scope, so moving or dropping a save changes every expected number after it.
 */
using System;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Entities.Test.BusinessTransactions;
using NUnit.Framework;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;

namespace QuateZo.Tests
{
    [TestFixture]
    public class QueryInjectionTests : BaseTest
    {
        [Test]
        public void JoinQueryInjectionTests()
        {
            // Every save and query runs inside this scope. Expecting exactly ten JoinEntity rows
            // after saving ten means GetAll sees no other JoinEntity rows before this test's
            // saves.
            using (BaseEntity.CreateTransactionScope())
            {
                EntityList<JoinEntity> joinEntities = new EntityList<JoinEntity>();
                EntityList<JoinQueryInjection> joinQueryInjections = new EntityList<JoinQueryInjection>();

                // The prefixes differ ("JoinEntity3" against "JoinQueryInjection3"), so no
                // bulk-created JoinQueryInjection shares a Name with any JoinEntity, and the zero
                // count asserted further down depends on that.
                for (int i = 0; i < 10; i++)
                {
                    JoinEntity joinEntity = new JoinEntity
                    {
                        Name = "JoinEntity" + i.ToString(),
                    };

                    joinEntities.Add(joinEntity);

                    JoinQueryInjection joinQueryInjection = new JoinQueryInjection
                    {
                        Name = "JoinQueryInjection" + i.ToString(),
                    };

                    joinQueryInjections.Add(joinQueryInjection);
                }

                //Save initial data
                ApplicationInfo applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                // One Execute creates every entity in Input.EntitiesToCreate. The using block
                // disposes the transaction once it returns.
                using (CUDJoinEntityBusinessTransaction transaction = new CUDJoinEntityBusinessTransaction(applicationInfo, new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    transaction.Input = new CUDJoinEntityBusinessTransactionInput();
                    transaction.Input.EntitiesToCreate = joinEntities;
                    transaction.Execute();
                }

                // A new ApplicationInfo is built before each transaction, so each one carries a
                // UtcNow timestamp taken just before it runs.
                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                using (CUDJoinQueryInjectionBusinessTransaction transaction = new CUDJoinQueryInjectionBusinessTransaction(applicationInfo, new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    transaction.Input = new CUDJoinQueryInjectionBusinessTransactionInput();
                    transaction.Input.EntitiesToCreate = joinQueryInjections;
                    transaction.Execute();
                }

                CustomList<JoinEntity> joinEntitiesRetrieved = JoinEntity.Repository.GetAll();
                Assert.IsNotNull(joinEntitiesRetrieved);
                // All ten bulk-created JoinEntity rows are expected back.
                Assert.AreEqual(10, joinEntitiesRetrieved.Count);

                CustomList<JoinQueryInjection> joinQueryInjectionsRetrieved = JoinQueryInjection.Repository.GetAll();
                Assert.IsNotNull(joinQueryInjectionsRetrieved);
                // None are expected even though ten were created. Together with the later counts,
                // this fits GetAll returning a JoinQueryInjection only when a JoinEntity with the
                // same Name exists.
                Assert.AreEqual(0, joinQueryInjectionsRetrieved.Count);

                JoinEntity joinEntity0 = new JoinEntity
                {
                    Name = "Name",
                };

                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                // Saves the single entity passed to the constructor, unlike the list-based CUD
                // transactions above.
                using (SaveBaseEntityBusinessTransaction<JoinEntity> saveBaseEntityBusinessTransaction = new SaveBaseEntityBusinessTransaction<JoinEntity>(joinEntity0, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    saveBaseEntityBusinessTransaction.Execute();
                }

                JoinQueryInjection joinQueryInjection0 = new JoinQueryInjection
                {
                    Name = "Name",
                };

                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                using (SaveBaseEntityBusinessTransaction<JoinQueryInjection> saveBaseEntityBusinessTransaction = new SaveBaseEntityBusinessTransaction<JoinQueryInjection>(joinQueryInjection0, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    saveBaseEntityBusinessTransaction.Execute();
                }

                joinEntitiesRetrieved = JoinEntity.Repository.GetAll();
                Assert.IsNotNull(joinEntitiesRetrieved);
                // 10 bulk rows plus joinEntity0 give 11.
                Assert.AreEqual(11, joinEntitiesRetrieved.Count);

                joinQueryInjectionsRetrieved = JoinQueryInjection.Repository.GetAll();
                Assert.IsNotNull(joinQueryInjectionsRetrieved);
                // The first JoinQueryInjection sharing a Name ("Name") with a saved JoinEntity, so
                // the count goes from 0 to 1.
                Assert.AreEqual(1, joinQueryInjectionsRetrieved.Count);

                // A second row with the same Name is accepted, and the count is expected to reach
                // 2, so duplicate names each count.
                JoinQueryInjection joinQueryInjection1 = new JoinQueryInjection
                {
                    Name = "Name",
                };

                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                using (SaveBaseEntityBusinessTransaction<JoinQueryInjection> saveBaseEntityBusinessTransaction = new SaveBaseEntityBusinessTransaction<JoinQueryInjection>(joinQueryInjection1, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    saveBaseEntityBusinessTransaction.Execute();
                }

                joinEntitiesRetrieved = JoinEntity.Repository.GetAll();
                Assert.IsNotNull(joinEntitiesRetrieved);
                // Saving a JoinQueryInjection leaves the JoinEntity count at 11.
                Assert.AreEqual(11, joinEntitiesRetrieved.Count);

                joinQueryInjectionsRetrieved = JoinQueryInjection.Repository.GetAll();
                Assert.IsNotNull(joinQueryInjectionsRetrieved);
                Assert.AreEqual(2, joinQueryInjectionsRetrieved.Count);

                joinQueryInjection0.Name = "Name1"; //Here we change the object that was previously save to "Name1" and check if the JoinClauseInjection still returns none record

                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                // This resaves the object already stored. The count falls from 2 to 1, which shows
                // the save updates the existing row and does not insert one. With an insert, both
                // "Name" rows would remain and the count would stay 2.
                using (SaveBaseEntityBusinessTransaction<JoinQueryInjection> saveBaseEntityBusinessTransaction = new SaveBaseEntityBusinessTransaction<JoinQueryInjection>(joinQueryInjection0, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    saveBaseEntityBusinessTransaction.Execute();
                }

                //Run the query again to make sure that the resulting set is equal to one
                joinEntitiesRetrieved = JoinEntity.Repository.GetAll();
                Assert.IsNotNull(joinEntitiesRetrieved);
                // No JoinEntity was saved since the last check, so this stays 11.
                Assert.AreEqual(11, joinEntitiesRetrieved.Count);

                joinQueryInjectionsRetrieved = JoinQueryInjection.Repository.GetAll();
                Assert.IsNotNull(joinQueryInjectionsRetrieved);
                // Only joinQueryInjection1 still shares the Name "Name" with a JoinEntity.
                Assert.AreEqual(1, joinQueryInjectionsRetrieved.Count);

                joinQueryInjectionsRetrieved = JoinQueryInjection.Repository.JoinQueryInjectionInJoinClause(); //This is with the JoinClauseInjection property
                Assert.IsNotNull(joinQueryInjectionsRetrieved);
                // Zero is expected here although a JoinEntity and a JoinQueryInjection both named
                // "Name" exist. This query therefore needs more than the match that GetAll
                // accepted just above.
                Assert.AreEqual(0, joinQueryInjectionsRetrieved.Count);

                // A SampleEntity named "Name3" is saved before the matching JoinQueryInjection and
                // JoinEntity. The steps below then add the other two one at a time.
                SampleEntity sampleEntity = new SampleEntity
                {
                    Name = "Name3",
                };

                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                using (SaveBaseEntityBusinessTransaction<SampleEntity> saveBaseEntityBusinessTransaction = new SaveBaseEntityBusinessTransaction<SampleEntity>(sampleEntity, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    saveBaseEntityBusinessTransaction.Execute();
                }

                // The variable is reassigned to a new object. The earlier one stays saved with the
                // Name "Name1".
                joinQueryInjection0 = new JoinQueryInjection
                {
                    Name = "Name3",
                };

                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                // Now a JoinQueryInjection and a SampleEntity share "Name3", but no JoinEntity
                // does.
                using (SaveBaseEntityBusinessTransaction<JoinQueryInjection> saveBaseEntityBusinessTransaction = new SaveBaseEntityBusinessTransaction<JoinQueryInjection>(joinQueryInjection0, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    saveBaseEntityBusinessTransaction.Execute();
                }

                joinQueryInjectionsRetrieved = JoinQueryInjection.Repository.JoinQueryInjectionInJoinClause(); //We should not have any result yet as we didn't create any JoinEntity with Name = Name3
                Assert.IsNotNull(joinQueryInjectionsRetrieved);
                Assert.AreEqual(0, joinQueryInjectionsRetrieved.Count, "There should not be any rows returned until we create a JoinEntity with the Name property equals to \"Name3\"!");

                JoinEntity joinEntity1 = new JoinEntity
                {
                    Name = "Name3",
                };

                applicationInfo = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                // Adding the JoinEntity named "Name3" is the only change before the next query.
                using (SaveBaseEntityBusinessTransaction<JoinEntity> saveBaseEntityBusinessTransaction = new SaveBaseEntityBusinessTransaction<JoinEntity>(joinEntity1, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo()))
                {
                    saveBaseEntityBusinessTransaction.Execute();
                }

                joinQueryInjectionsRetrieved = JoinQueryInjection.Repository.JoinQueryInjectionInJoinClause(); //Now with the JoinEntity created, we should be able to retrieve some result
                Assert.IsNotNull(joinQueryInjectionsRetrieved);
                // Exactly one row is expected, because only the new joinQueryInjection0 is named
                // "Name3". Across all three calls, the counts fit a query that returns a row only
                // when both a JoinEntity and a SampleEntity share its Name: "Name" has no
                // SampleEntity, and "Name3" first lacked a JoinEntity.
                Assert.AreEqual(1, joinQueryInjectionsRetrieved.Count);
            }
        }
    }
}
