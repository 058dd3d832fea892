/*
 * Checks how a root entity tracks the ids in its list aggregation across edits, persists and
 * reloads, all inside one BusinessTransaction. It builds two root entities that share one simple
 * aggregation, gives each two list ids, persists both, reloads them through the repository, and
 * compares counts, order and equality. It then clears, re-adds, removes and adds ids, and after
 * each step checks AddedIds and RemovedIds. They are filled after unsaved edits and null after a
 * persist or a fresh load. At the end it deletes both roots and checks that the repository's list
 * aggregation query returns nothing for the deleted root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services;
using QuateZo.Tests;
using NUnit.Framework;
using Moq;
using Newtonsoft.Json;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.MvcLib;

namespace AlneDex.Tests.BusinessLayer.Test
{
    [TestFixture]
    public partial class CoreTests : BaseTest
    {
        [Test]
        // AddedIds für Aggregationslisten sind leer statt zu erwarten zu sein bei Persist für bereits gespeicherte Entität
        public void ListAggregationIds()
        {
            // Passed as the first argument of the BusinessTransaction below.
            string objectCode = "ListAggregationIds TEST";
            var applicationInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };
            // Every persist, load and delete in the test runs within this single transaction,
            // which is disposed at the end of the using block.
            using (BusinessTransaction btx = new BusinessTransaction(objectCode, applicationInfo, new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo(), false))
            {
                // INIT
                RootEntity rootEntity = new RootEntity();
                AggregatedEntity aggrEnt = CreateAggregatedEntity();
                AggregatedEntity aggrEntList1 = CreateAggregatedEntity();
                AggregatedEntity aggrEntList2 = CreateAggregatedEntity();

                // The same aggrEnt is also set on rootEntityB below, so the two roots differ in
                // their list ids.
                rootEntity.SimpleAggregation = aggrEnt;
                rootEntity.ListAggregationIds.Add(aggrEntList1.Id);
                rootEntity.ListAggregationIds.Add(aggrEntList2.Id);

                Assert.AreEqual(2, rootEntity.ListAggregationIds.Count, "ListAggregation has two items.");
                // The count is checked before and after Persist, so saving a new entity must
                // neither drop nor duplicate list ids.
                rootEntity.Persist();

                Assert.AreEqual(2, rootEntity.ListAggregationIds.Count, "ListAggregation has two items.");

                // The reload gives a second instance, which must have the same two ids and compare
                // equal to the in-memory one.
                RootEntity sameRootEntity = RootEntity.Repository.GetById(rootEntity.Id);

                Assert.AreEqual(2, sameRootEntity.ListAggregationIds.Count, "ListAggregation has two items.");
                Assert.IsTrue(rootEntity.Equals(sameRootEntity));

                RootEntity rootEntityB = new RootEntity();

                AggregatedEntity aggrEntBList1 = CreateAggregatedEntity();
                AggregatedEntity aggrEntBList2 = CreateAggregatedEntity();

                rootEntityB.SimpleAggregation = aggrEnt;
                rootEntityB.ListAggregationIds.Add(aggrEntBList1.Id);
                rootEntityB.ListAggregationIds.Add(aggrEntBList2.Id);

                rootEntityB.Persist();

                // Sharing SimpleAggregation is not enough for equality, because the persisted
                // roots differ in their other data.
                Assert.IsFalse(rootEntity.Equals(rootEntityB));

                // Reloading rootEntity after rootEntityB was saved shows that saving B left A's
                // stored list unchanged.
                sameRootEntity = RootEntity.Repository.GetById(rootEntity.Id);

                Assert.IsNotNull(rootEntity.ListAggregationIds, "List aggregation ids should be in sync with objects");
                Assert.IsNotNull(sameRootEntity.ListAggregationIds, "List aggregation ids should be in sync with objects");
                Assert.IsTrue(rootEntity.Equals(sameRootEntity));

                Assert.AreEqual(2, rootEntity.ListAggregationIds.Count);
                Assert.AreEqual(2, sameRootEntity.ListAggregationIds.Count);
                // First and Last show that insertion order survives persist and reload:
                // aggrEntList1 comes before aggrEntList2.
                Assert.AreEqual(aggrEntList1.Id, rootEntity.ListAggregationIds.First());
                Assert.AreEqual(aggrEntList2.Id, rootEntity.ListAggregationIds.Last());
                Assert.AreEqual(aggrEntList1.Id, sameRootEntity.ListAggregationIds.First());
                Assert.AreEqual(aggrEntList2.Id, sameRootEntity.ListAggregationIds.Last());

                RootEntity otherRootEntity = RootEntity.Repository.GetById(rootEntityB.Id);

                Assert.IsTrue(rootEntityB.Equals(otherRootEntity));
                Assert.AreEqual(2, rootEntityB.ListAggregationIds.Count);
                Assert.AreEqual(2, otherRootEntity.ListAggregationIds.Count);
                Assert.AreEqual(aggrEntBList1.Id, rootEntityB.ListAggregationIds.First());
                Assert.AreEqual(aggrEntBList2.Id, rootEntityB.ListAggregationIds.Last());
                Assert.AreEqual(aggrEntBList1.Id, otherRootEntity.ListAggregationIds.First());
                Assert.AreEqual(aggrEntBList2.Id, otherRootEntity.ListAggregationIds.Last());

                // Read before Clear, because Clear drops Count to 0. With two stored ids,
                // RemovedIds must then hold 2.
                var removedIdsCount = otherRootEntity.ListAggregationIds.Count;

                otherRootEntity.ListAggregationIds.Clear();

                Assert.AreEqual(0, otherRootEntity.ListAggregationIds.Count,
                    "After clear the collection of aggregations must be empty.");
                Assert.AreEqual(removedIdsCount, otherRootEntity.ListAggregationIds.RemovedIds.Count,
                    "Since two items were removed the removedIds List must have two ids.");

                // Persisting writes both removals. The in-memory list stays empty afterwards.
                otherRootEntity.Persist();

                Assert.AreEqual(0, otherRootEntity.ListAggregationIds.Count,
                    "After clear the collection of aggregations must be empty.");

                // A fresh load shows that the removals were stored and not only held in memory.
                otherRootEntity = RootEntity.Repository.GetById(rootEntityB.Id);

                Assert.AreEqual(0, otherRootEntity.ListAggregationIds.Count,
                    "After clear the collection of aggregations must be empty.");
                
                // Adding an entity to the object list ListAggregation registers its id in
                // ListAggregationIds.AddedIds. RemovedIds stays null, because the reload reset
                // tracking.
                otherRootEntity.ListAggregation.Add(aggrEntBList2);

                Assert.AreEqual(1, otherRootEntity.ListAggregation.Count, "One was added so there has to be one.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.RemovedIds, "RemovedIds has be empty.");
                Assert.AreEqual(1, otherRootEntity.ListAggregationIds.AddedIds.Count, "One aggregated entity was inserted so there has to be one addedId.");

                // After Persist, both tracking lists are reset to null while the item itself is
                // kept.
                otherRootEntity.Persist();

                Assert.AreEqual(1, otherRootEntity.ListAggregation.Count, "One was added so there has to be one.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.RemovedIds, "RemovedIds has be empty.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.AddedIds, "Just came from Db so addedIds has to be empty.");

                otherRootEntity = RootEntity.Repository.GetById(otherRootEntity.Id);

                Assert.AreEqual(1, otherRootEntity.ListAggregation.Count, "One was added so there has to be one.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.RemovedIds, "RemovedIds has to be empty.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.AddedIds, "Just came from Db so addedIds has to be empty.");

                // Removing an id that is already stored records it in RemovedIds. AddedIds stays
                // null.
                otherRootEntity.ListAggregationIds.RemoveAt(0);

                Assert.AreEqual(0, otherRootEntity.ListAggregationIds.Count, "The only item was removed so the collection must be empty.");

                Assert.AreEqual(1, otherRootEntity.ListAggregationIds.RemovedIds.Count, "RemovedIds must have the removed Item.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.AddedIds, "Added Ids must be emtpy.");

                // After this persist the stored list is empty and both tracking lists are null
                // again.
                otherRootEntity.Persist();

                Assert.AreEqual(0, otherRootEntity.ListAggregationIds.Count, "The collection must be empty.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.RemovedIds, "RemovedIds has to be empty.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.AddedIds, "Added Ids must be emtpy.");

                // An id added after a persist shows up in AddedIds with count 1.
                otherRootEntity.ListAggregationIds.Add(aggrEntBList1.Id);

                Assert.AreEqual(1, otherRootEntity.ListAggregationIds.Count, "The collection must have one item.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.RemovedIds, "RemovedIds has to be empty.");
                Assert.AreEqual(1, otherRootEntity.ListAggregationIds.AddedIds.Count, "Added Ids must have one item.");

                // Removing an id that was added in the same unsaved session takes it out of
                // AddedIds, which becomes empty but not null. It does not go into RemovedIds, so
                // adding and then removing leaves nothing to persist.
                otherRootEntity.ListAggregationIds.RemoveAt(0);

                Assert.AreEqual(0, otherRootEntity.ListAggregationIds.Count, "The collection must be empty.");
                Assert.IsNull(otherRootEntity.ListAggregationIds.RemovedIds, "RemovedIds has to be empty.");
                Assert.AreEqual(0, otherRootEntity.ListAggregationIds.AddedIds.Count, "Added Ids must be empty.");

                #region CleanUp

                // These ids are added to the in-memory rootEntityB only. They are never persisted,
                // because the next line replaces rootEntityB with a fresh load.
                rootEntityB.ListAggregationIds.Add(aggrEntBList1.Id);
                rootEntityB.ListAggregationIds.Add(aggrEntBList2.Id);

                rootEntityB = RootEntity.Repository.GetById(rootEntityB.Id);

                // The id is kept before Delete so that the query after the deletes can still use
                // it.
                long rootEntityId = rootEntityB.Id;

                // Both roots are deleted. They share aggrEnt as their SimpleAggregation.
                rootEntity.Delete();

                rootEntityB.Delete();

                // After the delete, querying the list aggregation by the deleted root's id must
                // give an empty list, so no links remain for that root.
                EntityList<AggregatedEntity> tempListAggregation = RootEntity.Repository.ByRootEntityListAggregation(rootEntityId);

                Assert.AreEqual(0, tempListAggregation.Count);

                #endregion
            }
        }

    }
}
