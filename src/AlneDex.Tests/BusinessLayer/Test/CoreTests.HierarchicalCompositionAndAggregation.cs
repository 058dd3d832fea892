/*
 * Tests that relationships between test entities keep both sides in step: a root that owns
 * children (one single child and a list of children), and a root that refers by object or by Id to
 * separately saved entities, with non-nullable and nullable Ids. Each test opens a
 * BusinessTransaction with system application and session data and runs all its steps inside a
 * using block. The steps change relations in memory, check back references and Ids, then persist.
 * They reload the root through Repository.GetById and compare it with Equals. Targets that are
 * referred to are persisted before they are assigned, so they already have an Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.BusinessTransactions;
using System.Diagnostics;
using MDAUnitTests.Entities.Test;

using Vortal.CommonLibrary.Collections;
using QuateZo.Tests;
using Vortal.CommonLibrary.Common;

namespace AlneDex.Tests.BusinessLayer.Test
{
    [TestFixture()]
    public partial class CoreTests : BaseTest
    {
        /// <summary>
        /// Tests all derived composition type relationships (unary rel.) with both directions
        /// Tests: Under previous behaviour the Parent only Persited after the link with the child was removed!
        /// </summary>
        [Test()]
        [Ignore()]
        public void SimpleUnaryHierarchicalComposition()
        {
            // The description is passed to the BusinessTransaction constructor as its first
            // argument.
            string description = @"SimpleUnaryHierarchicalComposition TEST";

            ApplicationInfo appInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow,
            };

            // Session data uses the system company and user codes from CommonSettings; the
            // trailing false argument is passed through unchanged.
            var transaction =
                new BusinessTransaction(description, appInfo, new SessionInfo()
                {
                    LoggedCompanyCode = CommonSettings.SystemCompanyCode,
                    ResponsibleUser = CommonSettings.SystemUserCode
                },
                new ProcessInfo(), false);
            
            // Every entity operation below runs before the transaction is disposed at the end of
            // this block.
            using (transaction)
            {
                // All three entities start unsaved and unlinked; the root owns the first one as a
                // single child and the last one through a list.
                RootEntity rootComponentObj = new RootEntity();
                ChildEntity childComponentObj = new ChildEntity();
                ChildEntityList childListComponentObj = new ChildEntityList();

                //Unary derived composition dir 
                Assert.IsNull(childComponentObj.RootEntitySimpleComposition, "Reference is null");
                // For this non-nullable back-reference Id, 0 stands for "no parent".
                Assert.AreEqual(0, childComponentObj.RootEntitySimpleCompositionId, "Reference Id is null");
                // Setting only the parent's property is expected to fill both the child's back
                // reference and its Id.
                rootComponentObj.SimpleComposition = childComponentObj;
                Assert.AreEqual(rootComponentObj, childComponentObj.RootEntitySimpleComposition, "Reference was updated");
                Assert.AreEqual(rootComponentObj.Id, childComponentObj.RootEntitySimpleCompositionId, "Refere Id was updated");
                // Assigning null is expected to reset the child's back reference to null and its
                // Id to 0.
                rootComponentObj.SimpleComposition = null;
                Assert.IsNull(childComponentObj.RootEntitySimpleComposition, "Reference was removed");
                Assert.AreEqual(0, childComponentObj.RootEntitySimpleCompositionId, "Reference Id was removed");
                // The child is linked again so that it is part of the root when the root is
                // persisted.
                rootComponentObj.SimpleComposition = childComponentObj;

                //list derived composition dir 
                Assert.IsNull(childListComponentObj.RootEntityListComposition, "Reference is null");
                Assert.AreEqual(0, childListComponentObj.RootEntityListCompositionId, "Reference Id is null");
                // For the list relation, Add on the collection sets the back reference and Remove
                // clears it.
                rootComponentObj.ListComposition.Add(childListComponentObj);
                Assert.AreEqual(rootComponentObj, childListComponentObj.RootEntityListComposition, "Reference was updated");
                Assert.AreEqual(rootComponentObj.Id, childListComponentObj.RootEntityListCompositionId, "Refere Id was updated");
                rootComponentObj.ListComposition.Remove(childListComponentObj);
                Assert.IsNull(childListComponentObj.RootEntityListComposition, "Reference was removed");
                Assert.AreEqual(0, childListComponentObj.RootEntityListCompositionId, "Reference Id was removed");
                // The list child is added back so that the root's Persist covers it.
                rootComponentObj.ListComposition.Add(childListComponentObj);

                AggregatedEntity aggObj = new AggregatedEntity();

                // The referenced entity is saved on its own. The composed children are not: the
                // root's single Persist below is expected to save them.
                aggObj.Persist();
                rootComponentObj.SimpleAggregation = aggObj;                

                rootComponentObj.Persist();

                // IsNew turning false and Id becoming positive show that persisting the root also
                // stored its composed child.
                Assert.IsFalse(childComponentObj.IsNew, "Child was persisted");
                Assert.IsTrue(rootComponentObj.SimpleComposition.Id > 0, "Child was persisted");
                Assert.AreEqual(rootComponentObj, rootComponentObj.SimpleComposition.RootEntitySimpleComposition, "Reference its intact");
                
                Assert.IsTrue(rootComponentObj.ListComposition.Contains(childListComponentObj), "Reference its intact");
                Assert.AreEqual(rootComponentObj, rootComponentObj.ListComposition.First().RootEntityListComposition, "Reference its intact");

                // A separate instance is read back from storage; Equals is expected to compare
                // relation state, because it fails later once only the relations differ.
                RootEntity rootFreshObj = RootEntity.Repository.GetById(rootComponentObj.Id);
                Assert.IsTrue(rootComponentObj.Equals(rootFreshObj));

                ChildEntity newChildComponentObj = new ChildEntity();
                ChildEntityList newChildListComponentObj = new ChildEntityList();

                // Replacing the single child must detach the old one, leaving its back reference
                // null and its Id 0.
                rootComponentObj.SimpleComposition = newChildComponentObj;
                Assert.IsNull(childComponentObj.RootEntitySimpleComposition, "Reference was removed");
                Assert.AreEqual(0, childComponentObj.RootEntitySimpleCompositionId, "Reference Id was removed");

                // The new list child is added and then removed before any save, so it ends up
                // detached and never reaches the root's stored list.
                rootComponentObj.ListComposition.Add(newChildListComponentObj);
                Assert.AreEqual(rootComponentObj, newChildListComponentObj.RootEntityListComposition, "Reference was updated");
                Assert.AreEqual(rootComponentObj.Id, newChildListComponentObj.RootEntityListCompositionId, "Refere Id was updated");

                rootComponentObj.ListComposition.Remove(newChildListComponentObj);
                Assert.IsNull(newChildListComponentObj.RootEntityListComposition, "Reference was removed");
                Assert.AreEqual(0, newChildListComponentObj.RootEntityListCompositionId, "Reference Id was removed");

                Assert.IsNull(newChildListComponentObj.RootEntityListComposition, "Reference was removed");

                // The in-memory root now points to a different single child than the copy loaded
                // earlier, so the two are no longer equal.
                Assert.IsFalse(rootComponentObj.Equals(rootFreshObj));

                rootComponentObj.Persist(); //Orphans were removed
                
                // The replaced child is deleted explicitly after the root's second Persist.
                childComponentObj.Delete();

                // Deleting the old child does not bring the in-memory root back in line with the
                // stale loaded copy.
                Assert.IsFalse(rootComponentObj.Equals(rootFreshObj));

                // The result is kept in a variable and the transaction's info messages are traced
                // before the assertion, so the messages are logged even when the comparison fails.
                rootFreshObj = RootEntity.Repository.GetById(rootComponentObj.Id);
                bool test = rootComponentObj.Equals(rootFreshObj);

                Trace.WriteLine(transaction.Messages.GetInfos());
                Assert.IsTrue(test, "Entity should be equal");

                // Counts are taken before the root is deleted so that the removal of exactly one
                // row from each repository can be checked.
                int thisCount = RootEntity.Repository.GetAll().Count;
                int childcount = ChildEntity.Repository.GetAll().Count;

                // Example: with 5 roots and 8 children stored, deleting the root should leave 4
                // and 7. Only one ChildEntity is still attached at this point, the new single
                // child. The list children are ChildEntityList items and are not counted here.
                rootComponentObj.Delete();
                Assert.AreEqual(thisCount - 1, RootEntity.Repository.GetAll().Count, "Parent deletion should delete children");
                Assert.AreEqual(childcount - 1, ChildEntity.Repository.GetAll().Count, "Parent deletion should delete children");

            }
        }

        /// <summary>
        /// Checks that a non-nullable aggregation can be set and cleared either through the object
        /// property or through the Id property, and that the two stay in sync.
        /// </summary>
        [Test()]
        [Ignore()]
        public void SimpleMultipleHierarchicalAggregation()
        {
            string description = @"SimpleMultipleHierarchicalAggregation TEST";

            ApplicationInfo appInfo = new ApplicationInfo() {
                ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow,
            };

            var transaction =
                new BusinessTransaction(description, appInfo, new SessionInfo() {
                    LoggedCompanyCode = CommonSettings.SystemCompanyCode, ResponsibleUser = CommonSettings.SystemUserCode },
                new ProcessInfo(), false);
            using (transaction)
            {
                //Prepare target for Aggregation Test
                AggregatedEntity aggObj = new AggregatedEntity();
                // The target is saved first so that it has an Id that both assignment paths can
                // use.
                aggObj.Persist();
                var root = new RootEntity();
                Assert.IsNull(root.SimpleAggregation, "Aggregation is null");
                // With a non-nullable Id, "no aggregation" is shown by 0 rather than null.
                Assert.IsTrue(root.SimpleAggregationId == 0, "Aggregation is null");
                
                //Assign Object to properties
                root.SimpleAggregation = aggObj;
                Assert.AreEqual(aggObj, root.SimpleAggregation, "Aggregation set by object was asigned");
                Assert.AreEqual(aggObj.Id, root.SimpleAggregationId, "Aggregation Id set by object was asigned");

                // Clearing through the object property must also reset the Id to 0.
                root.SimpleAggregation = null;
                Assert.IsNull(root.SimpleAggregation, "Aggregation was cleared");
                Assert.IsTrue(root.SimpleAggregationId == 0, "Aggregation was cleared");

                //Assign Id to properties
                root.SimpleAggregationId = aggObj.Id;
                // Setting only the Id is expected to make the object property return an entity
                // with that Id.
                Assert.AreEqual(aggObj.Id, root.SimpleAggregation.Id, "Aggregation set by Id was asigned");
                Assert.AreEqual(aggObj.Id, root.SimpleAggregationId, "Aggregation Id set by Id was asigned");

                // Setting the Id back to 0 must clear the object property as well.
                root.SimpleAggregationId = 0;
                Assert.IsNull(root.SimpleAggregation, "Aggregation was cleared");
                // The link is restored through the Id before saving, so the stored root carries
                // the aggregation.
                root.SimpleAggregationId = aggObj.Id;

                root.Persist();

                // The fetched root is a separate instance: the assertions below change it while
                // leaving root untouched.
                RootEntity fetchedRoot = RootEntity.Repository.GetById(root.Id);

                Assert.IsTrue(root.Equals(fetchedRoot), "InMemory object its equal to the one from persistence");
                AggregatedEntity aggregated2 = new AggregatedEntity();
                aggregated2.Persist();

                // Pointing the fetched copy at a second saved target changes both its object and
                // its Id, so Equals reports a difference.
                fetchedRoot.SimpleAggregation = aggregated2;
                Assert.AreNotEqual(root.SimpleAggregation.Id, fetchedRoot.SimpleAggregation.Id, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.AreNotEqual(root.SimpleAggregationId, fetchedRoot.SimpleAggregationId, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.IsFalse(root.Equals(fetchedRoot), "No longer equal with the asign of a different AggregatedEntity");

                // Restoring the original target makes the two equal again, so equality follows the
                // aggregation Id and not only the saved state.
                fetchedRoot.SimpleAggregation = aggObj;
                Assert.AreEqual(root.SimpleAggregation.Id, fetchedRoot.SimpleAggregation.Id, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.AreEqual(root.SimpleAggregationId, fetchedRoot.SimpleAggregationId, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.IsTrue(root.Equals(fetchedRoot), "Once more are equal with the asign of a the same AggregatedEntity");

            }
        }

        /// <summary>
        /// Tests all derived aggregation (m:1, hierarquical nullable aggregation) type relationships with both directions
        /// </summary>
        [Test()]
        [Ignore()]
        public void SimpleUnaryNullableHierarchicalAggregation()
        {
            // This variant covers the nullable aggregation, where "no aggregation" is shown by a
            // null Id instead of 0.
            string description = @"SimpleUnaryNullableHierarchicalAggregation TEST";

            ApplicationInfo appInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow,
            };

            var transaction =
                new BusinessTransaction(description, appInfo, new SessionInfo()
                {
                    LoggedCompanyCode = CommonSettings.SystemCompanyCode,
                    ResponsibleUser = CommonSettings.SystemUserCode
                },
                new ProcessInfo(), false);
            using (transaction)
            {
                //Prepare target for Aggregation Test
                AggregatedEntity aggObj = new AggregatedEntity();
                aggObj.Persist();
                var root = new RootEntity();
                Assert.IsNull(root.SimpleNullableAggregation, "Aggregation is null");
                // Unlike the non-nullable case, the Id starts as null, not 0.
                Assert.IsNull(root.SimpleNullableAggregationId, "Aggregation is null");

                //Assign Object to properties
                root.SimpleNullableAggregation = aggObj;
                Assert.AreEqual(aggObj, root.SimpleNullableAggregation, "Aggregation set by object was asigned");
                Assert.AreEqual(aggObj.Id, root.SimpleNullableAggregationId, "Aggregation Id set by object was asigned");

                root.SimpleNullableAggregation = null;
                Assert.IsNull(root.SimpleNullableAggregation, "Aggregation was cleared");
                // Clearing the object must set the nullable Id back to null.
                Assert.IsNull(root.SimpleNullableAggregationId, "Aggregation was cleared");

                //Assign Id to properties
                root.SimpleNullableAggregationId = aggObj.Id;
                // Assigning only the nullable Id is expected to resolve the object with that Id.
                Assert.AreEqual(aggObj.Id, root.SimpleNullableAggregation.Id, "Aggregation set by Id was asigned");
                Assert.AreEqual(aggObj.Id, root.SimpleNullableAggregationId, "Aggregation Id set by Id was asigned");

                //Set the none nullable to force an update!
                root.SimpleAggregation = aggObj;

                // The root is saved with both the nullable and the non-nullable aggregation
                // pointing to the same target.
                root.Persist();

                RootEntity fetchedRoot = RootEntity.Repository.GetById(root.Id);

                Assert.IsTrue(root.Equals(fetchedRoot), "InMemory object its equal to the one from persistence");
                AggregatedEntity aggregated2 = new AggregatedEntity();
                aggregated2.Persist();

                // Changing the fetched copy to another saved target must change its nullable Id
                // and break equality with root.
                fetchedRoot.SimpleNullableAggregation = aggregated2;
                Assert.AreNotEqual(root.SimpleNullableAggregation.Id, fetchedRoot.SimpleNullableAggregation.Id, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.AreNotEqual(root.SimpleNullableAggregationId, fetchedRoot.SimpleNullableAggregationId, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.IsFalse(root.Equals(fetchedRoot), "No longer equal with the asign of a different AggregatedEntity");

                // Pointing back to the first target restores equality, just as in the non-nullable
                // test.
                fetchedRoot.SimpleNullableAggregation = aggObj;
                Assert.AreEqual(root.SimpleNullableAggregation.Id, fetchedRoot.SimpleNullableAggregation.Id, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.AreEqual(root.SimpleNullableAggregationId, fetchedRoot.SimpleNullableAggregationId, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.IsTrue(root.Equals(fetchedRoot), "Once more are equal with the asign of a the same AggregatedEntity");



                //Null Test
                root.SimpleNullableAggregation = null;
                // Clearing the nullable aggregation in memory alone is enough to make root differ
                // from the fetched copy.
                Assert.IsFalse(root.Equals(fetchedRoot));
                // Saving the cleared relation must keep both the object and the Id null on the
                // in-memory root.
                root.Persist();

                Assert.IsNull(root.SimpleNullableAggregation);
                Assert.IsNull(root.SimpleNullableAggregationId);

                // A fresh read must also return null for both, so that null is stored and restored
                // rather than turned into a default Id.
                fetchedRoot = RootEntity.Repository.GetById(root.Id);
                Assert.IsNull(fetchedRoot.SimpleNullableAggregation);
                Assert.IsNull(fetchedRoot.SimpleNullableAggregationId);
                Assert.IsTrue(root.Equals(fetchedRoot), "Entity should be equal");

            }

        }


    }
}
