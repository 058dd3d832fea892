/*
 * Tests how repository reads and writes respond to state held on a BusinessTransaction: context
 * values added with AddContextValue, and the PersistencePrefix property. Each test opens a
 * transaction in a using block and persists entities. It then changes that state between
 * repository calls and asserts which records come back, so every assertion depends on the state in
 * force when its read ran. The assertions show the context values narrowing reads of
 * InTableSegmentation, both directly and through the InTableSegmentationJoin query. They also show
 * the prefix separating records that are saved and read under different values. PersistEntities
 * persists four InTableSegmentation entities in argument order.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Data.SqlClient;
using System.Linq;

using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.BusinessTransactions;
using MDAUnitTests.Entities;
using NUnit.Framework;

using MDAUnitTests.Entities.Test;
using QuateZo.Tests;

namespace AlneDex.Tests.BusinessLayer.Test
{
    [TestFixture]
    public class SegmentationSchemaTests : BaseTest
    {
        /// <summary>
        /// Builds two pairs of records: elements 1 and 2 have RequiredAttribute "1" and
        /// JoinAttribute "Join1", and elements 3 and 4 have "2" and "Join2". With no context value
        /// set, reads are expected to return nothing. Setting RequiredAttribute returns the
        /// matching pair. Setting NullableAttribute as well returns a single record. The same
        /// expectations are then checked through the join query.
        /// </summary>
        [Test]
        public void InTableWithSingleParameterTest()
        {
            string businessSessionId = "InTableSegmentation";

            var appInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            // The using block disposes the transaction when the test ends; every AddContextValue
            // call below changes this one transaction's state.
            using (var btw = new BusinessTransaction(businessSessionId, appInfo,
                                                     new SessionInfo()
                                                     {
                                                         ResponsibleUser =
                                                             CommonSettings.
                                                                 SystemUserCode,
                                                         LoggedCompanyCode =
                                                             CommonSettings.
                                                                 SystemCompanyCode
                                                     },
                                                     new ProcessInfo(), false))
            {
                // Elements 1 and 2 form the "1" pair; their JoinAttribute "Join1" later links them
                // to join1.
                var tableElement1 = new InTableSegmentation();
                tableElement1.RequiredAttribute = "1";
                tableElement1.JoinAttribute = "Join1";

                var tableElement2 = new InTableSegmentation();
                tableElement2.RequiredAttribute = "1";
                tableElement2.JoinAttribute = "Join1";

                var tableElement3 = new InTableSegmentation();
                tableElement3.RequiredAttribute = "2";
                tableElement3.JoinAttribute = "Join2";

                var tableElement4 = new InTableSegmentation();
                tableElement4.RequiredAttribute = "2";
                tableElement4.JoinAttribute = "Join2";

                // The records are saved before any context value exists, so the empty reads below
                // come from the context, not from a lack of data.
                PersistEntities(tableElement1, tableElement2, tableElement3, tableElement4);

                // first reading - no segmentation values set, so no records are read
                CustomList<InTableSegmentation> dataRead1 = InTableSegmentation.Repository.GetAll();
                // Both reads run under the same empty context and are expected to match, each
                // returning zero records.
                CustomList<InTableSegmentation> dataRead2 = InTableSegmentation.Repository.GetAll();

                Assert.IsNotNull(dataRead1);
                Assert.AreEqual(0, dataRead1.Count);

                Assert.IsNotNull(dataRead2);
                Assert.AreEqual(0, dataRead2.Count);

                // first test - one of session attributes used for segmentation is set (without register with the same value)
                btw.AddContextValue("RequiredAttribute", "1");

                // The assertions on dataRead1 run only after the context has switched to "2", so
                // the test expects the list to keep what GetAll returned at call time.
                dataRead1 = InTableSegmentation.Repository.GetAll();

                btw.AddContextValue("RequiredAttribute", "2");

                dataRead2 = InTableSegmentation.Repository.GetAll();

                Assert.IsNotNull(dataRead1);
                // Only two of the four records carry RequiredAttribute "1". The First/Last checks
                // also expect results in the order PersistEntities saved them.
                Assert.AreEqual(2, dataRead1.Count);
                Assert.AreEqual(tableElement1.Id, dataRead1.First().Id);
                Assert.AreEqual(tableElement2.Id, dataRead1.Last().Id);

                Assert.IsNotNull(dataRead2);
                Assert.AreEqual(2, dataRead2.Count);
                Assert.AreEqual(tableElement3.Id, dataRead2.First().Id);
                Assert.AreEqual(tableElement4.Id, dataRead2.Last().Id);

                // second test - desegmentation - second record in pair modified attribute that belongs to attributes used for desegmentatio
                tableElement1.NullableAttribute = "1";
                tableElement2.NullableAttribute = "2";

                tableElement3.NullableAttribute = "1";
                tableElement4.NullableAttribute = "2";

                // A second Persist on the same instances saves the new NullableAttribute values on
                // the existing records.
                PersistEntities(tableElement1, tableElement2, tableElement3, tableElement4);

                // NullableAttribute is still absent from the context here. The expected counts
                // stay at two per read, so a record's NullableAttribute value does not narrow
                // reads until the context holds a value for it.
                btw.AddContextValue("RequiredAttribute", "1");

                dataRead1 = InTableSegmentation.Repository.GetAll();

                btw.AddContextValue("RequiredAttribute", "2");

                dataRead2 = InTableSegmentation.Repository.GetAll();

                Assert.IsNotNull(dataRead1);
                Assert.AreEqual(2, dataRead1.Count);
                Assert.AreEqual(tableElement1.Id, dataRead1.First().Id);
                Assert.AreEqual(tableElement2.Id, dataRead1.Last().Id);

                Assert.IsNotNull(dataRead2);
                Assert.AreEqual(2, dataRead2.Count);
                Assert.AreEqual(tableElement3.Id, dataRead2.First().Id);
                Assert.AreEqual(tableElement4.Id, dataRead2.Last().Id);

                // third test - combination of segmentation and desegmentation
                btw.AddContextValue("RequiredAttribute", "1");
                // Worked case: Required "1" plus Nullable "1" matches only element 1. Element 2
                // has Required "1" but Nullable "2", and elements 3 and 4 fail on Required.
                btw.AddContextValue("NullableAttribute", "1");

                dataRead1 = InTableSegmentation.Repository.GetAll();

                btw.AddContextValue("RequiredAttribute", "2");
                // AddContextValue is called again with the same key; the expected results show the
                // newest value replacing the earlier one.
                btw.AddContextValue("NullableAttribute", "1");

                dataRead2 = InTableSegmentation.Repository.GetAll();

                Assert.IsNotNull(dataRead1);
                Assert.AreEqual(1, dataRead1.Count);
                Assert.AreEqual(tableElement1.Id, dataRead1.First().Id);

                Assert.IsNotNull(dataRead2);
                Assert.AreEqual(1, dataRead2.Count);
                Assert.AreEqual(tableElement3.Id, dataRead2.First().Id);

                // second case in combination test
                btw.AddContextValue("RequiredAttribute", "1");
                // Swapping Nullable to "2" under Required "1" selects element 2, the other half of
                // the same pair.
                btw.AddContextValue("NullableAttribute", "2");

                dataRead1 = InTableSegmentation.Repository.GetAll();

                btw.AddContextValue("RequiredAttribute", "2");
                btw.AddContextValue("NullableAttribute", "2");

                dataRead2 = InTableSegmentation.Repository.GetAll();

                Assert.IsNotNull(dataRead1);
                Assert.AreEqual(1, dataRead1.Count);
                Assert.AreEqual(tableElement2.Id, dataRead1.First().Id);

                Assert.IsNotNull(dataRead2);
                Assert.AreEqual(1, dataRead2.Count);
                Assert.AreEqual(tableElement4.Id, dataRead2.First().Id);

                //test that does segmentation on attribute of joined entity

                var join1 = new InTableSegmentationJoin();
                join1.JoinAttribute = "Join1";

                var join2 = new InTableSegmentationJoin();
                join2.JoinAttribute = "Join2";

                join1.Persist();
                join2.Persist();

                // Setting both keys to null is expected to behave like the unset context at the
                // start: the join query returns zero rows.
                btw.AddContextValue("RequiredAttribute", null);
                btw.AddContextValue("NullableAttribute", null);

                // Each returned row exposes an InTableId and a JoinId, so the assertions can check
                // both sides of the join.
                var crossRead = InTableSegmentationJoin.Repository.InTableSegmentationInJoin();

                Assert.IsNotNull(crossRead);
                Assert.AreEqual(0, crossRead.Count);

                // With only Required "1" set, the expected rows are elements 1 and 2, each paired
                // with join1 because both carry "Join1".
                btw.AddContextValue("RequiredAttribute", "1");

                crossRead = InTableSegmentationJoin.Repository.InTableSegmentationInJoin();

                Assert.IsNotNull(crossRead);
                Assert.AreEqual(2, crossRead.Count);
                Assert.AreEqual(tableElement1.Id, crossRead.First().InTableId);
                Assert.AreEqual(tableElement2.Id, crossRead.Last().InTableId);
                Assert.AreEqual(join1.Id, crossRead.First().JoinId);
                Assert.AreEqual(join1.Id, crossRead.Last().JoinId);

                // NullableAttribute is still null here, so again only RequiredAttribute narrows
                // the rows. Elements 3 and 4 both pair with join2.
                btw.AddContextValue("RequiredAttribute", "2");

                crossRead = InTableSegmentationJoin.Repository.InTableSegmentationInJoin();

                Assert.IsNotNull(crossRead);
                Assert.AreEqual(2, crossRead.Count);
                Assert.AreEqual(tableElement3.Id, crossRead.First().InTableId);
                Assert.AreEqual(tableElement4.Id, crossRead.Last().InTableId);
                Assert.AreEqual(join2.Id, crossRead.First().JoinId);
                Assert.AreEqual(join2.Id, crossRead.Last().JoinId);

                // The four combinations that follow walk the same table as the direct reads:
                // (1,1)→element 1, (1,2)→element 2, (2,1)→element 3, (2,2)→element 4. Each comes
                // with its pair's join entity.
                btw.AddContextValue("RequiredAttribute", "1");
                btw.AddContextValue("NullableAttribute", "1");

                crossRead = InTableSegmentationJoin.Repository.InTableSegmentationInJoin();

                Assert.IsNotNull(crossRead);
                Assert.AreEqual(1, crossRead.Count);
                Assert.AreEqual(tableElement1.Id, crossRead.First().InTableId);
                Assert.AreEqual(join1.Id, crossRead.First().JoinId);

                btw.AddContextValue("RequiredAttribute", "1");
                btw.AddContextValue("NullableAttribute", "2");

                crossRead = InTableSegmentationJoin.Repository.InTableSegmentationInJoin();

                Assert.IsNotNull(crossRead);
                Assert.AreEqual(1, crossRead.Count);
                Assert.AreEqual(tableElement2.Id, crossRead.First().InTableId);
                Assert.AreEqual(join1.Id, crossRead.First().JoinId);

                btw.AddContextValue("RequiredAttribute", "2");
                btw.AddContextValue("NullableAttribute", "1");

                crossRead = InTableSegmentationJoin.Repository.InTableSegmentationInJoin();

                Assert.IsNotNull(crossRead);
                Assert.AreEqual(1, crossRead.Count);
                Assert.AreEqual(tableElement3.Id, crossRead.First().InTableId);
                Assert.AreEqual(join2.Id, crossRead.First().JoinId);

                btw.AddContextValue("RequiredAttribute", "2");
                btw.AddContextValue("NullableAttribute", "2");

                crossRead = InTableSegmentationJoin.Repository.InTableSegmentationInJoin();

                Assert.IsNotNull(crossRead);
                Assert.AreEqual(1, crossRead.Count);
                Assert.AreEqual(tableElement4.Id, crossRead.First().InTableId);
                Assert.AreEqual(join2.Id, crossRead.First().JoinId);
            }
        }

        /// <summary>
        /// Saves two entities with identical TestAttribute values under different PersistencePrefix
        /// values. It expects each read to see only the entity saved under the current prefix. It
        /// also checks that updates raise VersionNumber, and finally deletes both entities.
        /// </summary>
        [Test]
        public void TablePrefixTests()
        {
            string businessSessionId = "InTableSegmentation";

            var appInfo = new ApplicationInfo()
                          {
                              ClientApplicationName = CommonSettings.ApplicationName,
                              ClientApplicationDateTime = DateTime.UtcNow
                          };

            using (var btw = new BusinessTransaction(businessSessionId, appInfo,
                                                     new SessionInfo()
                                                     {
                                                         ResponsibleUser =
                                                             CommonSettings
                                                                 .
                                                                 SystemUserCode,
                                                         LoggedCompanyCode
                                                             =
                                                             CommonSettings
                                                                 .
                                                                 SystemCompanyCode
                                                     },
                                                     new ProcessInfo(), false))
            {
                var tableElement1 = new PrefixSegmentation();
                tableElement1.TestAttribute = "1";

                var tableElement2 = new PrefixSegmentation();
                tableElement2.TestAttribute = "1";

                // The prefix is assigned before each Persist, so element 1 is stored under
                // "Prefix1" and element 2 under "Prefix2".
                btw.PersistencePrefix = "Prefix1";
                tableElement1.Persist();

                btw.PersistencePrefix = "Prefix2";
                tableElement2.Persist();

                btw.PersistencePrefix = "Prefix1";

                var dataRead1 = PrefixSegmentation.Repository.GetAll();

                Assert.IsNotNull(dataRead1);
                // Only one record is expected even though both entities have TestAttribute "1", so
                // the prefix alone keeps them apart.
                Assert.AreEqual(1, dataRead1.Count);
                Assert.AreEqual(dataRead1.First().Id, tableElement1.Id);

                var entityVersionNumber = tableElement1.VersionNumber;

                // A newly inserted entity is expected to have VersionNumber 1.
                Assert.AreEqual(1, entityVersionNumber);

                btw.PersistencePrefix = "Prefix2";

                var dataRead2 = PrefixSegmentation.Repository.GetAll();

                Assert.IsNotNull(dataRead2);
                Assert.AreEqual(1, dataRead2.Count);
                Assert.AreEqual(dataRead2.First().Id, tableElement2.Id);

                entityVersionNumber = tableElement2.VersionNumber;

                Assert.AreEqual(1, entityVersionNumber);

                // The prefix is restored to "Prefix1" before updating element 1, so each update
                // runs under the prefix its entity was inserted with.
                btw.PersistencePrefix = "Prefix1";

                // update test
                tableElement1.TestAttribute = "2";
                tableElement1.Persist();

                entityVersionNumber = tableElement1.VersionNumber;

                // The update moves VersionNumber from 1 to 2.
                Assert.AreEqual(2, entityVersionNumber);

                btw.PersistencePrefix = "Prefix2";

                tableElement2.TestAttribute = "2";
                tableElement2.Persist();

                entityVersionNumber = tableElement2.VersionNumber;

                Assert.AreEqual(2, entityVersionNumber);

                btw.PersistencePrefix = "Prefix1";

                // Each delete also runs under the prefix its entity was saved with.
                tableElement1.Delete();

                btw.PersistencePrefix = "Prefix2";

                tableElement2.Delete();
            }
        }

        /// <summary>
        /// Persists the entities in argument order. The tests depend on this order when they expect
        /// the first argument's Id first and the second's last in the results.
        /// </summary>
        private static void PersistEntities(InTableSegmentation ent1, InTableSegmentation ent2, InTableSegmentation ent3, InTableSegmentation ent4)
        {
            ent1.Persist();
            ent2.Persist();
            ent3.Persist();
            ent4.Persist();
        }
    }
}
