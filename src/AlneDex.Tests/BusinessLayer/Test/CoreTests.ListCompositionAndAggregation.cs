/*
 * Checks, inside a business transaction, how a root entity keeps its parts in step as they are
 * attached, detached, saved, reloaded and deleted. Composed children get back references and ids,
 * and aggregated entities keep their list order and added/removed id tracking. Each test changes
 * objects in memory and asserts the back references at once. It then persists, reloads through the
 * repository's GetById and compares the copies with Equals. The transaction's collected messages
 * serve as assertion failure text, so it must stay open around each comparison.
 */
using System;
using MDAUnitTests.Entities.Test;
using Moq;
using System.Linq;
using MDAUnitTests.Entities;
using QuateZo.Tests;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.BusinessTransactions;

using NUnit.Framework;
using System.Diagnostics;

namespace AlneDex.Tests.BusinessLayer.Test
{
    public partial class CoreTests : BaseTest
    {
        /// <summary>
        /// Covers one simple composition and one list composition on the same root, through attach,
        /// detach, persist, reload, replace, clear and cascade delete.
        /// </summary>
        [Test]
        public void SimpleAndListComposition() {
            // All persistence and the later repository reads run inside this transaction, which is
            // disposed when the test ends.
            using( BusinessTransaction businessTransaction = CreateBusinessTransaction( "SimpleAggregation TEST" ) ) {

                RootEntity entityRoot = new RootEntity();
                ChildEntity entC1 = new ChildEntity();
                ChildEntityList entCL1 = new ChildEntityList();

                // A fresh child starts with no parent object and no parent id.
                Assert.IsNull( entC1.RootEntitySimpleComposition, "Reference is null" );
                Assert.AreEqual( null, entC1.RootEntitySimpleCompositionId, "Reference Id is null" );
                // Assigning the property on the parent sets both the child's back reference and
                // its parent id, so the child never needs to be told about the parent.
                entityRoot.SimpleComposition = entC1;
                Assert.AreEqual( entityRoot, entC1.RootEntitySimpleComposition, "Reference was updated" );
                Assert.AreEqual( entityRoot.Id, entC1.RootEntitySimpleCompositionId, "Refere Id was updated" );

                // Setting the property to null detaches the child, clearing both the reference and
                // the id.
                entityRoot.SimpleComposition = null;
                Assert.IsNull( entC1.RootEntitySimpleComposition, "Reference was removed" );
                Assert.AreEqual( null, entC1.RootEntitySimpleCompositionId, "Reference Id was removed" );

                // Reattached so the persisted root carries a simple composition.
                entityRoot.SimpleComposition = entC1;

                Assert.IsNull( entCL1.RootEntityListComposition, "Reference is null" );
                Assert.AreEqual( null, entCL1.RootEntityListCompositionId, "Reference Id is null" );

                // Adding to the composition list sets the back reference in the same way as the
                // simple property does, and Remove clears it.
                entityRoot.ListComposition.Add( entCL1 );
                Assert.AreEqual( entityRoot, entCL1.RootEntityListComposition, "Reference was updated" );
                Assert.AreEqual( entityRoot.Id, entCL1.RootEntityListCompositionId, "Refere Id was updated" );

                entityRoot.ListComposition.Remove( entCL1 );
                Assert.IsNull( entCL1.RootEntityListComposition, "Reference was removed" );
                Assert.AreEqual( null, entCL1.RootEntityListCompositionId, "Reference Id was removed" );

                // The list child goes back in, and an aggregated entity is assigned, before the
                // first Persist. Every Persist in this file follows setting SimpleAggregation.
                entityRoot.ListComposition.Add( entCL1 );
                AggregatedEntity aggEnt1 = CreateAggregatedEntity();
                entityRoot.SimpleAggregation = aggEnt1;

                // Persist cascades to the composed children: entC1 stops being new and gets a
                // positive id.
                entityRoot.Persist();

                Assert.IsFalse( entC1.IsNew, "Child was persisted" );
                Assert.IsTrue( entityRoot.SimpleComposition.Id > 0, "Child was persisted" );
                Assert.AreEqual( entityRoot, entityRoot.SimpleComposition.RootEntitySimpleComposition, "Reference its intact" );
                Assert.IsTrue( entityRoot.ListComposition.Contains( entCL1 ), "Reference its intact" );
                Assert.AreEqual( entityRoot, entityRoot.ListComposition.First().RootEntityListComposition, "Reference its intact" );

                // The copy loaded by id must equal the in-memory root. Whatever messages the
                // transaction gathered are traced and used as the failure text.
                RootEntity rootFirst = RootEntity.Repository.GetById( entityRoot.Id );
                bool areSame = entityRoot.Equals( rootFirst );
                Trace.WriteLine( businessTransaction.Messages.GetAll() );
                Assert.IsTrue( areSame, businessTransaction.Messages.GetAll() );

                ChildEntity entC2 = new ChildEntity();
                ChildEntityList entCL2 = new ChildEntityList();

                // Replacing the composition with entC2 detaches entC1, even though entC1 is
                // already persisted.
                entityRoot.SimpleComposition = entC2;
                Assert.IsNull( entC1.RootEntitySimpleComposition, "Reference was removed" );
                Assert.AreEqual( null, entC1.RootEntitySimpleCompositionId, "Reference Id was removed" );

                entityRoot.ListComposition.Add( entCL2 );
                Assert.AreEqual( entityRoot, entCL2.RootEntityListComposition, "Reference was updated" );
                Assert.AreEqual( entityRoot.Id, entCL2.RootEntityListCompositionId, "Refere Id was updated" );

                // entCL1 is removed while entCL2 stays, so only the removed child loses its back
                // reference.
                entityRoot.ListComposition.Remove( entCL1 );
                Assert.IsNull( entCL1.RootEntityListComposition, "Reference was removed" );
                Assert.AreEqual( null, entCL1.RootEntityListCompositionId, "Reference Id was removed" );

                Assert.IsNull( entCL1.RootEntityListComposition, "Reference was removed" );

                // The unsaved changes make the in-memory root differ from the snapshot loaded
                // earlier.
                Assert.IsFalse( entityRoot.Equals( rootFirst ) );

                // entC1 is no longer owned by the root after the replacement, so it is deleted
                // explicitly here.
                entityRoot.Persist();
                entC1.Delete();

                // rootFirst is still the old snapshot, so it differs until it is reloaded on the
                // next line.
                Assert.IsFalse( entityRoot.Equals( rootFirst ) );
                rootFirst = RootEntity.Repository.GetById( entityRoot.Id );
                // Messages are cleared so the failure text reports only this second comparison.
                businessTransaction.Messages.Clear();
                bool areSame2 = entityRoot.Equals( rootFirst );
                Trace.WriteLine( businessTransaction.Messages.GetInfos() );
                Assert.IsTrue( areSame2, businessTransaction.Messages.GetAll() );

                // Clearing the list before Persist must also remove the stored list children, as
                // the reload below checks.
                entityRoot.ListComposition.Clear();
                entityRoot.Persist();

                rootFirst = RootEntity.Repository.GetById( entityRoot.Id );
                Assert.AreEqual( 0, rootFirst.ListComposition.Count , "The CompositionList was cleared before persist so the list should be empty." );

                // Counts are taken just before the root is deleted. With 5 roots and 3 children
                // stored, the expected counts afterwards are 4 and 2. The one child removed is
                // entC2; entC1 was already deleted.
                int rCount = RootEntity.Repository.GetAll().Count;
                int cCount = ChildEntity.Repository.GetAll().Count;

                entityRoot.Delete();
                Assert.AreEqual( rCount - 1, RootEntity.Repository.GetAll().Count, "Parent deletion should delete children" );
                Assert.AreEqual( cCount - 1, ChildEntity.Repository.GetAll().Count, "Parent deletion should delete children" );

            }
        }


        /// <summary>
        /// Checks that a list composition cleared after its first save stays empty when saved
        /// through the repository's Save instead of Persist.
        /// </summary>
        [Test]
        public void ListCompositionSave() {
            using( CreateBusinessTransaction( "ListCompositionSave TEST" ) ) {
                AggregatedEntity aggEnt1 = CreateAggregatedEntity();
                RootEntity entity = new RootEntity();
                RootEntity foundEntityFirst = null;

                ChildEntityList lcentity = new ChildEntityList();
                entity.ListComposition.Add( lcentity );

                entity.SimpleAggregation = aggEnt1;

                entity.Persist();
                // The clear happens after Persist, so only the later repository Save can store the
                // empty list.
                entity.ListComposition.Clear();

                // Save takes a list, so the single root is wrapped in an EntityList.
                EntityList<RootEntity> entityWrapper = new EntityList<RootEntity>();
                entityWrapper.Add( entity );
                RootEntity.Repository.Save( entityWrapper );

                foundEntityFirst = RootEntity.Repository.GetById( entity.Id );

                Assert.AreEqual( 0, foundEntityFirst.ListComposition.Count );
            }
        }

        /// <summary>
        /// Checks that list aggregations keep their order and tracked ids across persist and
        /// reload, and that one aggregated entity can be shared by two roots.
        /// </summary>
        [Test]
        public void ListAggregation() {
            string btName = "ListAggregation TEST";
            // The transaction is built by hand here from the common application, user and company
            // settings instead of through CreateBusinessTransaction.
            ApplicationInfo appInfo = new ApplicationInfo {
                ClientApplicationName = Vortal.CommonLibrary.Common.CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };
            SessionInfo sessionInfo = new SessionInfo {
                ResponsibleUser = Vortal.CommonLibrary.Common.CommonSettings.SystemUserCode,
                LoggedCompanyCode = Vortal.CommonLibrary.Common.CommonSettings.SystemCompanyCode
            };
            ProcessInfo procInfo = new ProcessInfo();

            var businessTransaction = new BusinessTransaction(
                btName,
                appInfo,
                sessionInfo,
                procInfo,
                false );

            using( businessTransaction ) {
                RootEntity entity = new RootEntity(); //create
                AggregatedEntity aggEnt1 = CreateAggregatedEntity();
                AggregatedEntity aggEnt2 = CreateAggregatedEntity();
                AggregatedEntity aggEnt4 = CreateAggregatedEntity();

                entity.SimpleAggregation = aggEnt1;

                // Insertion order matters: later assertions expect aggEnt2 first and aggEnt4 last,
                // both in memory and after reload.
                entity.ListAggregation.Add( aggEnt2 );
                entity.ListAggregation.Add( aggEnt4 );

                Assert.AreEqual( 2, entity.ListAggregation.Count, "ListAggregation has two items." );

                entity.Persist();

                Assert.AreEqual( 2, entity.ListAggregation.Count, "ListAggregation has two items." );

                RootEntity foundEntityFirst = RootEntity.Repository.GetById( entity.Id );


                Assert.AreEqual( 2, foundEntityFirst.ListAggregation.Count, "ListAggregation has two items." );
                Assert.IsTrue( entity.Equals( foundEntityFirst ) );

                RootEntity entity2 = new RootEntity();
                AggregatedEntity aggEnt3 = CreateAggregatedEntity();
                AggregatedEntity aggEnt5 = CreateAggregatedEntity();

                // aggEnt1 becomes the simple aggregation of a second root as well. Aggregated
                // entities may be referenced by more than one root, unlike composed children.
                entity2.SimpleAggregation = aggEnt1;

                entity2.ListAggregation.Add( aggEnt3 );
                entity2.ListAggregation.Add( aggEnt5 );

                entity2.Persist();


                // Roots with different aggregations must not compare equal.
                Assert.IsFalse( entity.Equals( entity2 ) );

                foundEntityFirst = RootEntity.Repository.GetById( entity.Id );

                // The id tracking must exist both on the object built in memory and on the one
                // loaded from the repository.
                Assert.IsNotNull( entity.ListAggregationIds, "List aggregation ids should be in sync with objects" );
                Assert.IsNotNull( foundEntityFirst.ListAggregationIds, "List aggregation ids should be in sync with objects" );

                Assert.IsTrue( entity.Equals( foundEntityFirst ) );

                Assert.AreEqual( 2, entity.ListAggregation.Count );
                Assert.AreEqual( 2, foundEntityFirst.ListAggregation.Count );
                // Order is checked by id on both the original and the reloaded copy, for each
                // root.
                Assert.AreEqual( aggEnt2.Id, entity.ListAggregation.First().Id );
                Assert.AreEqual( aggEnt4.Id, entity.ListAggregation.Last().Id );
                Assert.AreEqual( aggEnt2.Id, foundEntityFirst.ListAggregation.First().Id );
                Assert.AreEqual( aggEnt4.Id, foundEntityFirst.ListAggregation.Last().Id );

                RootEntity entity3 = RootEntity.Repository.GetById( entity2.Id );
                Assert.IsTrue( entity2.Equals( entity3 ) );

                Assert.AreEqual( 2, entity2.ListAggregation.Count );
                Assert.AreEqual( 2, entity3.ListAggregation.Count );
                Assert.AreEqual( aggEnt3.Id, entity2.ListAggregation.First().Id );
                Assert.AreEqual( aggEnt5.Id, entity2.ListAggregation.Last().Id );
                Assert.AreEqual( aggEnt3.Id, entity3.ListAggregation.First().Id );
                Assert.AreEqual( aggEnt5.Id, entity3.ListAggregation.Last().Id );

                // Overwriting index 0 swaps aggEnt3 for aggEnt2. The tracking records this as
                // aggEnt2 in AddedIds and aggEnt3 in RemovedIds.
                entity3.ListAggregation[ 0 ] = aggEnt2;

                Assert.AreEqual( aggEnt2.Id, entity3.ListAggregation.First().Id );

                Assert.IsTrue( entity3.ListAggregationIds.AddedIds.Contains( aggEnt2.Id ), "Added Ids must contain the aggEnt2 Id." );
                Assert.IsTrue( entity3.ListAggregationIds.RemovedIds.Contains( aggEnt3.Id ), "Added Ids must contain the aggEnt4 Id." );



                // Clearing empties the list. The count is checked before Persist, after Persist
                // and after a fresh reload, so the cleared state must reach storage.
                entity3.ListAggregation.Clear();

                Assert.AreEqual( 0, entity3.ListAggregation.Count, "After clear the collection of aggregations must be empty.");

                entity3.Persist();

                Assert.AreEqual( 0, entity3.ListAggregation.Count, "After clear the collection of aggregations must be empty.");


                // entity3 was loaded from entity2's id, so reloading that id shows what was
                // actually stored.
                entity3 = RootEntity.Repository.GetById( entity2.Id );

                Assert.AreEqual( 0, entity3.ListAggregation.Count, "After clear the collection of aggregations must be empty.");


                // Only the two roots are deleted here; the aggregated entities are left in place.
                entity.Delete();
                entity2.Delete();
            }

        }

    }
}
