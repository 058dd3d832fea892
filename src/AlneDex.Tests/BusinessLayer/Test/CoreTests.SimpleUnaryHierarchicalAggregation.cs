/*
 * Runs an integration test of parent-to-child links on a root entity: a single composed child, a
 * list of composed children and a single aggregated entity. It checks that setting, clearing and
 * replacing a child updates the child's back-reference and its parent id, that persisting the root
 * stores its composed child, and that a reloaded root equals the in-memory one only when both hold
 * the same state. It then checks that deleting the root removes exactly one root row and one child
 * row. All steps run in order inside one business transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using System.Diagnostics;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.BusinessTransactions;
using MDAUnitTests.Entities.Test;
using QuateZo.Tests;
namespace AlneDex.Tests.BusinessLayer.Test
{
    [TestFixture]
    public partial class CoreTests : BaseTest
    {
       
        /// <summary>
        /// NUnit skips this test in normal runs; it executes only when selected explicitly.
        /// </summary>
        [Ignore]
        [Test]
        public void SimpleUnaryHierarchicalAggregation()
        {
            var name = "SimpleUnaryHierarchicalAggregation TEST";
            var ai = new ApplicationInfo()
            {
                ClientApplicationName = Vortal.CommonLibrary.Common.CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            var si = new SessionInfo()
            {
                ResponsibleUser = Vortal.CommonLibrary.Common.CommonSettings.SystemUserCode,
                LoggedCompanyCode = Vortal.CommonLibrary.Common.CommonSettings.SystemCompanyCode
            };

            // Every persist, load and delete below runs inside this transaction, which is disposed
            // when the block ends.
            using (BusinessTransaction bt = new BusinessTransaction(name, ai, si, new ProcessInfo(), false))
            {

                var root = new RootEntity();
                var item1 = new ChildEntity();
                var item11 = new ChildEntityList();

                Assert.IsNull(item1.RootEntitySimpleComposition, "Reference is null");
                // A parent id of 0 is the "no parent" state that the later removals are expected
                // to restore.
                Assert.AreEqual(0, item1.RootEntitySimpleCompositionId, "Reference Id is null");


                root.SimpleComposition = item1;

                Assert.AreEqual(root, item1.RootEntitySimpleComposition, "Reference was updated");
                Assert.AreEqual(root.Id, item1.RootEntitySimpleCompositionId, "Refere Id was updated");
                // Clearing the composition must also clear the child's back-reference and reset
                // its parent id to 0. The child is then reattached so that it gets persisted with
                // the root.
                root.SimpleComposition = null;
                Assert.IsNull(item1.RootEntitySimpleComposition, "Reference was removed");
                Assert.AreEqual(0, item1.RootEntitySimpleCompositionId, "Reference Id was removed");
                root.SimpleComposition = item1;



                Assert.IsNull(item11.RootEntityListComposition, "Reference is null");
                Assert.AreEqual(0, item11.RootEntityListCompositionId, "Reference Id is null");


                // Adding to and removing from the list composition must keep back-references in
                // step, just as the single property does.
                root.ListComposition.Add(item11);
                Assert.AreEqual(root, item11.RootEntityListComposition, "Reference was updated");
                Assert.AreEqual(root.Id, item11.RootEntityListCompositionId, "Refere Id was updated");
                root.ListComposition.Remove(item11);
                Assert.IsNull(item11.RootEntityListComposition, "Reference was removed");
                Assert.AreEqual(0, item11.RootEntityListCompositionId, "Reference Id was removed");
                root.ListComposition.Add(item11);

                var itemAggregated = new AggregatedEntity();

                // The aggregated entity is persisted on its own before it is linked. Only the
                // composed child is expected to be stored by the root's Persist, as the following
                // checks show.
                itemAggregated.Persist();
                root.SimpleAggregation = itemAggregated;

                root.Persist();

                Assert.IsFalse(item1.IsNew, "Child was persisted");
                Assert.IsTrue(root.SimpleComposition.Id > 0, "Child was persisted");

                Assert.AreEqual(root, root.SimpleComposition.RootEntitySimpleComposition, "Reference its intact");
                Assert.IsTrue(root.ListComposition.Contains(item11), "Reference its intact");
                Assert.AreEqual(root, root.ListComposition.First().RootEntityListComposition, "Reference its intact");

                var rootPers = RootEntity.Repository.GetById(root.Id);

                // A freshly loaded copy is expected to equal the saved in-memory root.
                Assert.IsTrue(root.Equals(rootPers));
                var item2 = new ChildEntity();
                var item21 = new ChildEntityList();

                // Replacing the composed child must detach the previous one, item1, as asserted
                // next.
                root.SimpleComposition = item2;

                Assert.IsNull(item1.RootEntitySimpleComposition, "Reference was removed");
                Assert.AreEqual(0, item1.RootEntitySimpleCompositionId, "Reference Id was removed");

                root.ListComposition.Add(item21);
                Assert.AreEqual(root, item21.RootEntityListComposition, "Reference was updated");
                Assert.AreEqual(root.Id, item21.RootEntityListCompositionId, "Refere Id was updated");
                root.ListComposition.Remove(item21);
                Assert.IsNull(item21.RootEntityListComposition, "Reference was removed");
                Assert.AreEqual(0, item21.RootEntityListCompositionId, "Reference Id was removed");


                Assert.IsNull(item21.RootEntityListComposition, "Reference was removed");

                // After the child swap, the root must no longer equal the copy loaded before the
                // change.
                Assert.IsFalse(root.Equals(rootPers));
                root.Persist();
                // item1 is no longer linked to the root, so it is deleted directly.
                item1.Delete();
                Assert.IsFalse(root.Equals(rootPers));

                rootPers = RootEntity.Repository.GetById(root.Id);
                var eq = root.Equals(rootPers);

#pragma warning disable S3257 // Directly displaying the temporary variable to avoid Compiler optimization of StackFrames
                Trace.WriteLine(bt.Messages.GetInfos());
                Assert.IsTrue(eq, "Entity should be equal");
#pragma warning restore S3257 // Directly displaying the temporary variable to avoid Compiler optimization of StackFrames

                // Counts taken before the delete serve as the baseline for the cascade checks.
                var ps = RootEntity.Repository.GetAll().Count;
                var os = ChildEntity.Repository.GetAll().Count;

                root.Delete();

                Assert.AreEqual(ps - 1, RootEntity.Repository.GetAll().Count, "Parent deletion should delete children");

                // Only the one remaining composed child, item2, is expected to go; list items are
                // a separate type and are not counted here.
                Assert.AreEqual(os - 1, ChildEntity.Repository.GetAll().Count, "Parent deletion should delete children");

            }

            
        }
    }
}
