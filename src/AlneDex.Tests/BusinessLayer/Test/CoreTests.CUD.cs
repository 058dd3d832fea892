/*
 * Drives a full create, retrieve, update and delete cycle on a three-level entity graph inside one
 * business transaction, asserting counts, ids and version numbers after each Persist and after
 * each reload through RootEntity.Repository. The steps must stay in this order, because each
 * step's expected values come from the one before it: the ids captured before removals and the
 * version numbers that start at 1 and rise to 2 only on edited entities.
 */
using QuateZo.Tests;
using Moq;
using MDAUnitTests.Entities.Test;
using NUnit.Framework;
using System;
using System.Linq;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;

namespace AlneDex.Tests.BusinessLayer.Test
{
    [TestFixture]
    public partial class CoreTests : BaseTest
    {
        [Test]
        public void CUD()
        {
            const string businessTransaction = "CUD TEST";

            ApplicationInfo applicationInfo = new ApplicationInfo() { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow };

            SessionInfo sessionInfo = new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode };

            // Every step runs inside this using block, so the transaction object stays alive for
            // the whole cycle and is disposed only after the final delete check.
            using (BusinessTransaction bt = new BusinessTransaction(businessTransaction, applicationInfo, sessionInfo, new ProcessInfo(), false))
            {
                // The aggregated entity is attached to the root through SimpleAggregation, next to
                // the composed child list built below.
                AggregatedEntity wrapper = CreateAggregatedEntity();

                RootEntity root = new RootEntity();
                root.SimpleAggregation = wrapper;
                root.Name = "root";
                // Builds 10 children with 10 grandchildren each, 110 entities under the root,
                // which sets the counts of 10 and then 7 and 8 checked later.
                for (int i = 0; i < 10; i++)
                {
                    ChildEntityList child = new ChildEntityList();
                    child.Name = "child" + i;
                    for (int j = 0; j < 10; j++)
                    {
                        GrandChildListEntity grandChildEntity = new GrandChildListEntity();
                        grandChildEntity.Name = "grandChild" + j;
                        child.Children.Add(grandChildEntity);
                    }

                    root.ListComposition.Add(child);
                }

                root.Persist(); // C - CREATE


                Assert.AreEqual(10, root.ListComposition.Count);

                // Persisting again with nothing changed must not insert the children a second
                // time, so the count stays at 10.
                root.Persist(); // C - not created twice

                Assert.AreEqual(10, root.ListComposition.Count);

                RootEntity root1 = RootEntity.Repository.GetById(root.Id); // R - RETRIEVE

                Assert.AreEqual(10, root1.ListComposition.Count);

                // Persisting a freshly loaded root must not change the graph; the count check
                // after it confirms that nothing was added or lost.
                root1.Persist(); // U - should guarantee that nothing dirty was retrieved

                Assert.AreEqual(10, root1.ListComposition.Count);

                // The child at index 3 is captured before indices 0 to 2 are removed, so after
                // removal it must sit at index 0, and 10 minus 3 leaves 7.
                long deleteChildId = root1.ListComposition[3].Id;

                // D - DELETE - remove composition from aggregate root (2-way binding to avoid redundancy problems)
                root1.ListComposition.RemoveRange(0, 3);
                Assert.AreEqual(deleteChildId, root1.ListComposition[0].Id);
                Assert.AreEqual(7, root1.ListComposition.Count);

                root1.Persist();

                Assert.AreEqual(7, root1.ListComposition.Count);

                // Repeating Persist after the delete must keep both the count and the order.
                root1.Persist();

                Assert.AreEqual(7, root1.ListComposition.Count);
                Assert.AreEqual(deleteChildId, root1.ListComposition[0].Id);

                root1 = RootEntity.Repository.GetById(root.Id);

                Assert.AreEqual(7, root1.ListComposition.Count);

                // Child manipulations
                root1.Name = "root2";

                root1.Persist();

                // Version 2 here means the earlier persists of an unchanged graph did not raise
                // the version; only this rename did.
                Assert.AreEqual(2, root1.VersionNumber);

                root1 = RootEntity.Repository.GetById(root.Id);

                Assert.AreEqual(2, root1.VersionNumber);

                root1.ListComposition[0].Name = root1.ListComposition[0].Name + "xpto"; ;
                root1.ListComposition[1].Name = root1.ListComposition[1].Name + "xpto"; ;
                root1.ListComposition[2].Name = root1.ListComposition[2].Name + "xpto";

                root1.Persist();

                // Only the three renamed children move to version 2, while the others stay at 1,
                // and the grandchildren of an edited child also stay at 1, so an edit does not
                // bump the entities beneath it.
                Assert.AreEqual(2, root1.ListComposition[0].VersionNumber);
                Assert.AreEqual(2, root1.ListComposition[1].VersionNumber);
                Assert.AreEqual(2, root1.ListComposition[2].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[3].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[4].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[5].VersionNumber);

                Assert.AreEqual(1, root1.ListComposition[0].Children[0].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[1].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[2].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[3].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[4].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[5].VersionNumber);

                // The same check is applied to grandchildren: index 2 becomes index 0 after the
                // first two are removed, and 10 minus 2 leaves 8.
                long deleteGrandChildId = root1.ListComposition[0].Children[2].Id;
                root1.ListComposition[0].Children.RemoveRange(0, 2);
                Assert.AreEqual(deleteGrandChildId, root1.ListComposition[0].Children[0].Id);
                Assert.AreEqual(8, root1.ListComposition[0].Children.Count);
                root1.Persist();

                root1 = RootEntity.Repository.GetById(root.Id);
                Assert.AreEqual(8, root1.ListComposition[0].Children.Count);

                root1.ListComposition[0].Children[1].Name = root1.ListComposition[0].Children[1].Name + "xpto";
                root1.ListComposition[0].Children[2].Name = root1.ListComposition[0].Children[2].Name + "xpto";

                // Renaming alone leaves the version at 1; it changes only when Persist runs.
                Assert.AreEqual(1, root1.ListComposition[0].Children[1].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[2].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[3].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[4].VersionNumber);

                root1.Persist();

                Assert.AreEqual(2, root1.ListComposition[0].Children[1].VersionNumber);
                Assert.AreEqual(2, root1.ListComposition[0].Children[2].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[3].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[4].VersionNumber);

                // Reloading shows that the version numbers written by Persist were stored, not
                // only held in memory.
                root1 = RootEntity.Repository.GetById(root.Id);

                Assert.AreEqual(2, root1.ListComposition[0].Children[1].VersionNumber);
                Assert.AreEqual(2, root1.ListComposition[0].Children[2].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[3].VersionNumber);
                Assert.AreEqual(1, root1.ListComposition[0].Children[4].VersionNumber);

                // The total is taken before Delete, so deleting the root must leave exactly one
                // fewer root.
                int countAll = RootEntity.Repository.GetAll().Count;

                root1.Delete();

                Assert.AreEqual(countAll - 1, RootEntity.Repository.GetAll().Count);
            }
        }
    }
}
