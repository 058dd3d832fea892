/*
 * Checks two behaviours of the entity layer, each inside a business transaction opened with the
 * system user and company from CommonSettings. The first test walks a root entity's aggregation
 * list through adds, removes, clears and a persist, and checks that AddedIds and RemovedIds
 * describe the difference from the last persisted contents, not a log of every operation. The
 * second test checks that an association class linking two parents is saved only by its own
 * Persist. It also checks that the parents' stored state matches the in-memory objects only after
 * that save, and that deleting either parent removes the association. Repository counts are
 * compared with a baseline taken before each step, so rows already in the store do not affect the
 * assertions.
 */
using MDAUnitTests.Entities.Test;
using NUnit.Framework;
using System.Linq;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using System;

namespace AlneDex.Tests.BusinessLayer.Test
{
    /// <summary>
    /// Tests for the Core of the system
    /// </summary>
    public partial class CoreTests : QuateZo.Tests.BaseTest
    {
        #region Object Entity Tests

        /// <summary>
        /// Test ListAggregationAddedRemovedIds behaviour
        /// </summary>
        [Test]
        public void ListAggregationAddedRemovedIds()
        {
            // The name is passed to the BusinessTransaction below together with the application
            // and session details; both tests open their transaction the same way.
            string methodName = "ListAggregationAddedRemovedIds TEST";

            ApplicationInfo applicationInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = System.DateTime.UtcNow
            };

            // All entity calls in the test run inside this using block, so the transaction is
            // disposed when the body ends, whether the test passes or an assertion throws.
            using (BusinessTransaction businessTransaction = new BusinessTransaction(methodName, applicationInfo, new SessionInfo()
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            }, new ProcessInfo()))
            {
                RootEntity rootEntity = null;
                AggregatedEntity simpleAggregation = null;
                AggregatedEntity ae1 = null;
                AggregatedEntity ae2 = null;
                AggregatedEntity ae3 = null;
                AggregatedEntity ae4 = null;

                rootEntity = new RootEntity();
                // CreateAggregatedEntity is defined elsewhere in the partial class; the test
                // relies on each result already having an Id before any persist, since AddedIds is
                // compared against ae1.Id while nothing has been stored yet.
                simpleAggregation = CreateAggregatedEntity();
                ae1 = CreateAggregatedEntity();
                ae2 = CreateAggregatedEntity();
                ae3 = CreateAggregatedEntity();
                ae4 = CreateAggregatedEntity();

                // ListAggregationRemovedIdsFilled is a flag on the root that the test checks next
                // to the RemovedIds count; a fresh root has nothing to remove.
                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No items have been removed so the RemovedIds should not be filled");
                // The null checks mean a fresh root may either lack the tracking object or hold an
                // empty AddedIds; both count as not filled.
                Assert.IsFalse(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "No items have been Added so the AddedIds should not be filled.");

                rootEntity.SimpleAggregation = simpleAggregation;
                //Not persisted
                rootEntity.ListAggregation.Add(ae1);

                // The root has not been persisted yet, so every item put in the list is new and
                // adding ae1 leaves exactly ae1's id in AddedIds.
                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No items have been removed so the RemovedIds should not be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An Item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have one item.");
                Assert.AreEqual(ae1.Id, rootEntity.ListAggregationIds.AddedIds[0], "The AddedIds should have one item.");

                rootEntity.ListAggregation.Add(ae2);
                rootEntity.ListAggregation.Add(ae3);

                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No items have been removed so the RemovedIds should not be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An Item has been Added so the AddedIds should be filled.");
                // After ae2 and ae3 are added as well, AddedIds holds three ids.
                Assert.AreEqual(3, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have 3 item.");

                // Removing an item that was only added since the last persist drops it from
                // AddedIds (3 becomes 2) and is not recorded as a removal, because there is no
                // stored link to delete.
                rootEntity.ListAggregation.Remove(ae3);

                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "An item that hasn't been persisted was removed so the RemovedIds should not be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An Item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(2, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have 2 item.");

                // Clearing a list with no persisted contents empties AddedIds and still leaves
                // RemovedIds unfilled.
                rootEntity.ListAggregation.Clear();

                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No persisted items have been removed so the RemovedIds should not be filled");
                Assert.IsFalse(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "No items have been Added so the AddedIds should not be filled.");

                rootEntity.ListAggregation.Add(ae1);
                rootEntity.ListAggregation.Add(ae2);
                rootEntity.ListAggregation.Add(ae3);

                // Persist makes ae1, ae2 and ae3 the new baseline, and from here on both lists are
                // measured against these three.
                rootEntity.Persist();

                // Right after the persist both tracking lists are empty, even though the list
                // itself holds three items.
                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No persisted items have been removed so the RemovedIds should not be filled");
                Assert.IsFalse(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "No items have been Added so the AddedIds should not be filled.");

                // ae4 is not part of the persisted baseline, so it becomes the single added id.
                rootEntity.ListAggregation.Add(ae4);

                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No persisted items have been removed so the RemovedIds should not be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have one item.");

                // ae3 is in the baseline, so removing it now goes to RemovedIds, and the flag
                // turns true.
                rootEntity.ListAggregation.Remove(ae3);

                Assert.IsTrue(rootEntity.ListAggregationRemovedIdsFilled, "Persisted items have been removed so the RemovedIds should be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have one item.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.RemovedIds.Count, "The RemovedIds should have 1 item.");

                rootEntity.ListAggregation.Remove(ae2);

                Assert.IsTrue(rootEntity.ListAggregationRemovedIdsFilled, "Persisted items have been removed so the RemovedIds should be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have one item.");
                Assert.AreEqual(2, rootEntity.ListAggregationIds.RemovedIds.Count, "The RemovedIds should have 2 items.");

                // With ae1 removed too, all three persisted items are removed ids while ae4 stays
                // the one added id: added 1, removed 3.
                rootEntity.ListAggregation.Remove(ae1);

                Assert.IsTrue(rootEntity.ListAggregationRemovedIdsFilled, "Persisted items have been removed so the RemovedIds should be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have one item.");
                Assert.AreEqual(3, rootEntity.ListAggregationIds.RemovedIds.Count, "The RemovedIds should have 3 items.");

                // Re-adding a persisted item cancels its removal instead of counting as an add:
                // putting ae1 and ae2 back takes RemovedIds from 3 to 1 (only ae3 left) and leaves
                // AddedIds at 1.
                rootEntity.ListAggregation.Add(ae1);
                rootEntity.ListAggregation.Add(ae2);

                Assert.IsTrue(rootEntity.ListAggregationRemovedIdsFilled, "Persisted items have been removed so the RemovedIds should be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have one item.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.RemovedIds.Count, "The RemovedIds should have 1 item.");

                // Putting ae3 back empties RemovedIds and the flag turns false again, so the flag
                // follows the current removed count, not earlier removals.
                rootEntity.ListAggregation.Add(ae3);

                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No persisted items have been removed so the RemovedIds should not be filled");
                Assert.IsTrue(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "An item has been Added so the AddedIds should be filled.");
                Assert.AreEqual(1, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have one item.");
                Assert.AreEqual(0, rootEntity.ListAggregationIds.RemovedIds.Count, "The RemovedIds should be empty.");

                // Clear now meets a mix: ae4 was only added, so it drops out of AddedIds, while
                // ae1, ae2 and ae3 were persisted and each becomes a removed id.
                rootEntity.ListAggregation.Clear();

                Assert.IsTrue(rootEntity.ListAggregationRemovedIdsFilled, "All persisted items have been removed so the RemovedIds should be filled");
                Assert.IsFalse(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "The added item has been removed so the AddedIds should not be filled.");
                // Reading AddedIds.Count directly requires the tracking object and its AddedIds to
                // still exist after a Clear, only empty.
                Assert.AreEqual(0, rootEntity.ListAggregationIds.AddedIds.Count, "The AddedIds should have no items.");
                Assert.AreEqual(3, rootEntity.ListAggregationIds.RemovedIds.Count, "The RemovedIds should have all the persisted items(3).");

                // Restoring exactly the three persisted items brings the list back to its
                // baseline, so both lists end empty, the same as just after Persist.
                rootEntity.ListAggregation.Add(ae1);
                rootEntity.ListAggregation.Add(ae2);
                rootEntity.ListAggregation.Add(ae3);

                Assert.IsFalse(rootEntity.ListAggregationRemovedIdsFilled, "No persisted items have been removed so the RemovedIds should not be filled");
                Assert.IsFalse(rootEntity.ListAggregationIds != null && rootEntity.ListAggregationIds.AddedIds != null && rootEntity.ListAggregationIds.AddedIds.Count > 0, "No items have been Added so the AddedIds should not be filled.");

                // The root persisted earlier is deleted before the transaction block closes.
                rootEntity.Delete();
                
            }
        }
        #endregion

        #region Associations

        /// <summary>
        /// Test simple association (class)
        /// </summary>
        [Test]
        public void SimpleAssociationClass()
        {
            // Used as the transaction name, as in the first test.
            string methodName = "SimpleAssociationClass TEST";

            ApplicationInfo applicationInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = System.DateTime.UtcNow
            };

            using (BusinessTransaction businessTransaction = new BusinessTransaction(methodName, applicationInfo, new SessionInfo()
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            }, new ProcessInfo()))
            {
                int before;

                // GetAll().Count counts every stored Marriage, so the test keeps this number as a
                // baseline and asserts only on the change.
                before = Marriage.Repository.GetAll().Count;

                Husband husband;
                Wife wife;

                Marriage marriage;

                husband = new Husband();
                wife = new Wife();
                marriage = new Marriage();

                // Assigning the association on a parent fills the matching back reference on the
                // marriage, so the association class knows both ends before anything is stored.
                husband.SimpleMarriage = marriage;
                Assert.AreEqual(husband, marriage.HusbandSimpleMarriage);

                wife.SimpleMarriage = marriage;
                Assert.AreEqual(wife, marriage.WifeSimpleMarriage);

                // Both parents are persisted while the marriage is still new, to check that saving
                // a parent does not also save the association class.
                husband.Persist();
                wife.Persist();

                Husband persistedHusband;
                Wife persistedWife;

                // Reloading from the repository gives the stored state to compare with the
                // in-memory objects.
                persistedHusband = Husband.Repository.GetById(husband.Id);
                persistedWife = Wife.Repository.GetById(wife.Id);

                // The in-memory parents refer to an unsaved marriage, so they are expected not to
                // equal their reloaded copies, and the marriage must still be new.
                Assert.IsFalse(husband.Equals(persistedHusband), "Parents should not persist association class");
                Assert.IsFalse(wife.Equals(persistedWife), "Parents should not persist association class");
                Assert.IsTrue(marriage.IsNew, "Parents should not persist association class");

                marriage.ChurchName = "SomeChurch";
                // Only the marriage's own Persist is expected to store it and bring the stored
                // parents in line with the in-memory ones.
                marriage.Persist();

                // Reloaded after the marriage is saved, each parent should now equal its in-memory
                // object.
                persistedHusband = Husband.Repository.GetById(husband.Id);
                persistedWife = Wife.Repository.GetById(wife.Id);

                Assert.IsTrue(husband.Equals(persistedHusband), "Parents should be updated only after association class persist itself");
                Assert.IsTrue(wife.Equals(persistedWife), "Parents should be updated only after association class persist itself");

                int afterFirstIteration;

                // One marriage was saved, so the count must be the baseline plus one.
                afterFirstIteration = Marriage.Repository.GetAll().Count;

                Assert.AreEqual(before + 1, afterFirstIteration, "Entity were added, so the total count must increase");

                // Moving the baseline forward lets each later count check a single change.
                before = afterFirstIteration;

                Marriage persistedMarriage;

                // The marriage reloaded by Id must equal the in-memory one once it has been
                // persisted.
                persistedMarriage = Marriage.Repository.GetById(marriage.Id);

                Assert.IsTrue(marriage.Equals(persistedMarriage));

                //Second
                Husband husband2;
                // The second round repeats the same steps with new objects and another church
                // name, so the behaviour is also checked with a second association stored next to
                // the first.
                Wife wife2;

                Marriage marriage2;

                husband2 = new Husband();
                wife2 = new Wife();
                marriage2 = new Marriage();

                husband2.SimpleMarriage = marriage2;

                wife2.SimpleMarriage = marriage2;

                husband2.Persist();
                wife2.Persist();

                Husband persistedHusband2;
                Wife persistedWife2;

                persistedHusband2 = Husband.Repository.GetById(husband2.Id);
                persistedWife2 = Wife.Repository.GetById(wife2.Id);

                // As in the first round, before marriage2 is saved the parents differ from their
                // stored copies and marriage2 is still new.
                Assert.IsFalse(husband2.Equals(persistedHusband2), "Parents should not persist association class");
                Assert.IsFalse(wife2.Equals(persistedWife2), "Parents should not persist association class");
                Assert.IsTrue(marriage2.IsNew, "Parents should not persist association class");

                marriage2.ChurchName = "OtherChurch";
                marriage2.Persist();

                persistedHusband2 = Husband.Repository.GetById(husband2.Id);
                persistedWife2 = Wife.Repository.GetById(wife2.Id);

                Assert.IsTrue(husband2.Equals(persistedHusband2), "Parents should be updated only after association class persist itself");
                Assert.IsTrue(wife2.Equals(persistedWife2), "Parents should be updated only after association class persist itself");

                Marriage unchangedMarriage;

                // After its persist, marriage2 reloaded by Id must equal the in-memory object.
                unchangedMarriage = Marriage.Repository.GetById(marriage2.Id);

                Assert.IsTrue(marriage2.Equals(unchangedMarriage), "Should be equal after persist");

                int afterSecondIteration;

                afterSecondIteration = Marriage.Repository.GetAll().Count;

                // The second saved marriage raises the count by one more.
                Assert.AreEqual(before + 1, afterSecondIteration, "Entity were added, so the total count must increase");

                before = afterSecondIteration;

                //DeleteParent
                husband.Delete();

                // husband belongs to the first marriage, so deleting him is expected to remove
                // that marriage and lower the count by one.
                int afterFirstDelete;

                afterFirstDelete = Marriage.Repository.GetAll().Count;

                Assert.AreEqual(before - 1, afterFirstDelete, "Deleting any of the parents should delete the association");

                // The baseline moves again so the next delete is measured on its own.
                before = afterFirstDelete;
                //DeleteParent
                wife2.Delete();

                // wife2 belongs to the second marriage, so deleting her from the other side should
                // remove marriage2 as well; together the two deletes show that either parent can
                // remove the association.
                int afterSecondDelete;

                afterSecondDelete = Marriage.Repository.GetAll().Count;

                Assert.AreEqual(before - 1, afterSecondDelete, "Deleting any of the parents should delete the association");

            }
        }

        #endregion Associations
    }
}
