/*
 * Exercises the service's create, update and delete handling of a three-level entity tree through
 * one TestServiceClient session, checking record counts and version numbers after each call. It
 * first records how many root, child and grandchild records exist. It then creates a root with 10
 * children of 10 grandchildren each, updates it, removes children and grandchildren, renames
 * nodes, and finally deletes the root. After each CUD call the returned contract is turned back
 * into a model, and often re-read by id, so every step works on the state the previous call left.
 * The closing counts must equal the starting ones, so the test expects deleting the root to remove
 * its whole tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateZo.Tests;
using MDAUnitTests.Entities;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.SOA;

namespace AlneDex.Tests.MVCLayer.Test
{
    [TestFixture]
    public partial class CoreTests : BaseTest
    {
        #region Test Method

        /// <summary>
        /// One long scenario rather than separate tests, because each step reuses the root id, node
        /// order and version numbers that the previous service call produced.
        /// </summary>
        [Test]
        public void CUD()
        {
            // The client is disposed at the end of the using block; every request in the scenario
            // goes through this one instance.
            using (var svc = new TestServiceClient())
            {
                // Baseline counts are taken first so the later asserts compare deltas and do not
                // depend on what the store already holds; a null QueryResult counts as zero.
                var listResult = svc.RootEntityGetAll(new RootEntityGetAllRequestMessage(MDARequestMessageInfo()));
                var entityCount = listResult.QueryResult == null ? 0 : listResult.QueryResult.Count;
                var childListResult = svc.ChildEntityListGetAll(new ChildEntityListGetAllRequestMessage(MDARequestMessageInfo()));
                var SurvivingEntitiesBeforeTest = childListResult.QueryResult == null ? 0 : childListResult.QueryResult.Count;
                var grandChildListResult = svc.GrandChildListEntityGetAll(new GrandChildListEntityGetAllRequestMessage(MDARequestMessageInfo()));
                var grandChildSurviving = grandChildListResult.QueryResult == null ? 0 : grandChildListResult.QueryResult.Count;
                //create support entity for simple aggregation
                var mdl = new AggregatedEntityModel();
                // The aggregated entity exists only so the root has a valid id to point at through
                // SimpleAggregationId.
                mdl.Name.Value = "Name";
                // Each CUD request starts with an empty list whose Items is created up front, so
                // the Add on the next line has a collection to append to.
                var supportCUD = new CUDAggregatedEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToCreate = new CustomListDataContract<AggregatedEntityCreateDataContract>() { Items = new CustomList<AggregatedEntityCreateDataContract>() } };
                supportCUD.EntitiesToCreate.Add(TestModelsAdapter.TransformToCreate(mdl));
                var supportResult = svc.CUDAggregatedEntity(supportCUD);
                //Create tests
                // ReSharper disable once UseObjectOrCollectionInitializer
                var ddm = new RootEntityModel();
                // Items[0] is the only entity created by the previous request, so its Id is the
                // aggregated record just stored.
                ddm.SimpleAggregationId.Value = supportResult.CreatedEntities.Items[0].Id;
                ddm.Name.Value = "root";
                // The tree is built in memory first: 10 children, each holding 10 grandchildren,
                // so one create call must persist 1 root, 10 children and 100 grandchildren.
                ddm.ListComposition.Value = new NodeBase<ChildEntityListModelValueNode>();
                for (var i = 0; i < 10; i++)
                {
                    var child = new ChildEntityListModel();
                    child.Name.Value = "child" + i;
                    child.Children.Value = new NodeBase<GrandChildListEntityModelValueNode>();
                    for (var j = 0; j < 10; j++)
                    {
                        var grandChild = new GrandChildListEntityModel();
                        grandChild.Name.Value = "grandChild" + j;
                        child.Children.Value.AddChildNode(new GrandChildListEntityModelValueNode(grandChild));
                    }
                    ddm.ListComposition.Value.AddChildNode(new ChildEntityListModelValueNode(child));
                }
                // The whole tree goes to the service as a single root create contract; children
                // and grandchildren travel inside it rather than as separate requests.
                var supportCUD1 = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToCreate = new CustomListDataContract<RootEntityCreateDataContract>() { Items = new CustomList<RootEntityCreateDataContract>() } };
                supportCUD1.EntitiesToCreate.Add(TestModelsAdapter.TransformToCreate(ddm));
                var supportResult1 = svc.CUDRootEntity(supportCUD1);
                // The created root as returned by the service is converted back into a model,
                // giving the test the ids and version numbers it uses from here on.
                var dmtst = TestModelsAdapter.Transform(null, supportResult1.CreatedEntities.Items[0]);
                Assert.AreEqual(10, dmtst.ListComposition.Value.ChildNodesCount);
                listResult = svc.RootEntityGetAll(new RootEntityGetAllRequestMessage(MDARequestMessageInfo()));
                // Each count check subtracts what this test added: for example, a store holding 5
                // roots before the test must report 6 now, and 6 - 1 equals the baseline 5.
                Assert.AreEqual(entityCount, listResult.QueryResult == null ? 0 : listResult.QueryResult.Count - 1);
                childListResult = svc.ChildEntityListGetAll(new ChildEntityListGetAllRequestMessage(MDARequestMessageInfo()));
                // Children grew by exactly 10 and grandchildren by 100, one per node built above.
                Assert.AreEqual(SurvivingEntitiesBeforeTest, childListResult.QueryResult == null ? 0 : childListResult.QueryResult.Count - 10);
                grandChildListResult = svc.GrandChildListEntityGetAll(new GrandChildListEntityGetAllRequestMessage(MDARequestMessageInfo()));
                Assert.AreEqual(grandChildSurviving, grandChildListResult.QueryResult == null ? 0 : grandChildListResult.QueryResult.Count - 100);

                // Sending the root back unchanged as an update checks that an update does not
                // duplicate or drop the composed children, so all three counts must stay at the
                // post-create values.
                var supportCUD2 = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() } };
                supportCUD2.EntitiesToUpdate.Add(TestModelsAdapter.TransformToUpdate(dmtst));
                var supportResult2 = svc.CUDRootEntity(supportCUD2);
                dmtst = TestModelsAdapter.Transform(null, supportResult2.UpdatedEntities.Items[0]);
                Assert.AreEqual(10, dmtst.ListComposition.Value.ChildNodesCount);
                listResult = svc.RootEntityGetAll(new RootEntityGetAllRequestMessage(MDARequestMessageInfo()));
                Assert.AreEqual(entityCount, listResult.QueryResult == null ? 0 : listResult.QueryResult.Count - 1);
                childListResult = svc.ChildEntityListGetAll(new ChildEntityListGetAllRequestMessage(MDARequestMessageInfo()));
                Assert.AreEqual(SurvivingEntitiesBeforeTest, childListResult.QueryResult == null ? 0 : childListResult.QueryResult.Count - 10);
                grandChildListResult = svc.GrandChildListEntityGetAll(new GrandChildListEntityGetAllRequestMessage(MDARequestMessageInfo()));
                Assert.AreEqual(grandChildSurviving, grandChildListResult.QueryResult == null ? 0 : grandChildListResult.QueryResult.Count - 100);
                // The root is re-read by id so the asserts check what the store holds, not only
                // what the update call echoed back; the second read on the following lines must
                // give the same result.
                var supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = dmtst.Id.Value.Value };
                var getByIdResponse = svc.RootEntityGetById(supportGetReq);
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                Assert.AreEqual(10, dmtst.ListComposition.Value.ChildNodesCount);
                supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = dmtst.Id.Value.Value };
                getByIdResponse = svc.RootEntityGetById(supportGetReq);
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                Assert.AreEqual(10, dmtst.ListComposition.Value.ChildNodesCount);

                #region Remove Children
                // delete 3 children
                var remainingChildId = dmtst.ListComposition.Value[3].Value.Id.Value.Value;
                // The three ids are captured before RemoveRange, since afterwards those nodes are
                // no longer reachable in the tree.
                var childRemovalIds = new List<long>() { dmtst.ListComposition.Value[0].Value.Id.Value.Value, dmtst.ListComposition.Value[1].Value.Id.Value.Value, dmtst.ListComposition.Value[2].Value.Id.Value.Value };
                // Removing the first three nodes shifts the node at index 3 to index 0, which the
                // next assert checks against the id saved beforehand.
                dmtst.ListComposition.Value.RemoveRange(0, 3);
                Assert.AreEqual(remainingChildId, dmtst.ListComposition.Value[0].Value.Id.Value.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value.ChildNodesCount);
                var removeChildrenCUD = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() } };
                // The update contract is built from the trimmed tree, and the removed child ids
                // are then listed explicitly in DeletedEntities of the ListComposition part.
                var childrenUpdate = TestModelsAdapter.TransformToUpdate(dmtst);
                childrenUpdate.ListComposition.DeletedEntities = new CustomListDataContract<long>() { Items = new CustomList<long>() };
                childrenUpdate.ListComposition.DeletedEntities.AddRange(childRemovalIds);
                removeChildrenCUD.EntitiesToUpdate.Add(childrenUpdate);
                supportResult2 = svc.CUDRootEntity(removeChildrenCUD);
                dmtst = TestModelsAdapter.Transform(null, supportResult2.UpdatedEntities.Items[0]);
                // Both the update response and the fresh reads must show 7 children, with the
                // former fourth child now first.
                Assert.AreEqual(7, dmtst.ListComposition.Value.ChildNodesCount);
                supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = dmtst.Id.Value.Value };
                getByIdResponse = svc.RootEntityGetById(supportGetReq);
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                Assert.AreEqual(7, dmtst.ListComposition.Value.ChildNodesCount);
                Assert.AreEqual(remainingChildId, dmtst.ListComposition.Value[0].Value.Id.Value.Value);
                supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = dmtst.Id.Value.Value };
                getByIdResponse = svc.RootEntityGetById(supportGetReq);
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                Assert.AreEqual(7, dmtst.ListComposition.Value.ChildNodesCount);
                #endregion

                #region Update Children
                // Only the root name changes here; the asserts expect the root version to be 4
                // after create, plain update, child removal and this rename.
                dmtst.Name.Value = "root2";
                var supportCUD7 = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() } };
                supportCUD7.EntitiesToUpdate.Add(TestModelsAdapter.TransformToUpdate(dmtst));
                supportResult2 = svc.CUDRootEntity(supportCUD7);
                dmtst = TestModelsAdapter.Transform(null, supportResult2.UpdatedEntities.Items[0]);
                Assert.AreEqual(4, dmtst.VersionNumber.Value.Value);
                supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = dmtst.Id.Value.Value };
                getByIdResponse = svc.RootEntityGetById(supportGetReq);
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                Assert.AreEqual(4, dmtst.VersionNumber.Value.Value);

                //do some name changing

                dmtst.ListComposition.Value[0].Value.Name.Value += "xpto"; ;
                // Three child names get a suffix; the next update is the fifth call on the tree,
                // and the asserts expect version 5 on the first six children.
                dmtst.ListComposition.Value[1].Value.Name.Value += "xpto"; ;
                dmtst.ListComposition.Value[2].Value.Name.Value += "xpto"; ;

                var supportCUD3 = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() } };
                supportCUD3.EntitiesToUpdate.Add(TestModelsAdapter.TransformToUpdate(dmtst));
                supportResult2 = svc.CUDRootEntity(supportCUD3);
                dmtst = TestModelsAdapter.Transform(null, supportResult2.UpdatedEntities.Items[0]);
                // Children 0 to 5 are all expected at version 5, including ones whose names did
                // not change, so an update of the root is expected to advance each child's
                // version.
                Assert.AreEqual(5, dmtst.ListComposition.Value[0].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[1].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[2].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[3].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[4].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[5].Value.VersionNumber.Value.Value);
                #endregion

                #region Check children propagation

                // The grandchildren of the first child are also expected at version 5, so the
                // version change is expected to reach the third level of the tree.
                Assert.AreEqual(5, dmtst.ListComposition.Value[0].Value.Children.Value[0].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[0].Value.Children.Value[2].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[0].Value.Children.Value[3].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[0].Value.Children.Value[4].Value.VersionNumber.Value.Value);
                Assert.AreEqual(5, dmtst.ListComposition.Value[0].Value.Children.Value[5].Value.VersionNumber.Value.Value);

                // delete 2 grandChildren
                var childID = dmtst.ListComposition.Value[0].Value.Children.Value[2].Value.Id.Value.Value;
                // As with the children, the two grandchild ids are saved before RemoveRange; the
                // node at index 2 moves to index 0 and the count drops from 10 to 8.
                var removalIds = new List<long>() { dmtst.ListComposition.Value[0].Value.Children.Value[0].Value.Id.Value.Value, dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.Id.Value.Value };
                dmtst.ListComposition.Value[0].Value.Children.Value.RemoveRange(0, 2);
                Assert.AreEqual(childID, dmtst.ListComposition.Value[0].Value.Children.Value[0].Value.Id.Value.Value);
                Assert.AreEqual(8, dmtst.ListComposition.Value[0].Value.Children.Value.ChildNodesCount);
                var supportCUD4 = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() } };
                var grandChildrenUpdate = TestModelsAdapter.TransformToUpdate(dmtst);
                // The deletions are attached to the first existing child in the update contract,
                // which the test treats as the same child as ListComposition.Value[0] in the
                // model.
                grandChildrenUpdate.ListComposition.ExistingEntities.Items[0].Children.DeletedEntities = new CustomListDataContract<Int64>() { Items = new CustomList<long>() };
                grandChildrenUpdate.ListComposition.ExistingEntities.Items[0].Children.DeletedEntities.AddRange(removalIds);
                supportCUD4.EntitiesToUpdate.Add(grandChildrenUpdate);
                supportResult2 = svc.CUDRootEntity(supportCUD4);
                dmtst = TestModelsAdapter.Transform(null, supportResult2.UpdatedEntities.Items[0]);
                supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = dmtst.Id.Value.Value };
                getByIdResponse = svc.RootEntityGetById(supportGetReq);
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                // The count is checked on a fresh read by id, so the store must have removed the
                // two grandchildren, not only the response.
                Assert.AreEqual(8, dmtst.ListComposition.Value[0].Value.Children.Value.ChildNodesCount);

                //check propagation of name change
                dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.Name.Value += "xpto";
                // The edited name is kept so it can be compared with what the service returns
                // after the update.
                var name = dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.Name.Value;
                dmtst.ListComposition.Value[0].Value.Children.Value[2].Value.Name.Value += "xpto";
                // These edits are only local, so the versions are still the 6 left by the previous
                // call, the grandchild removal.
                Assert.AreEqual(6, dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.VersionNumber.Value.Value);
                Assert.AreEqual(6, dmtst.ListComposition.Value[0].Value.Children.Value[2].Value.VersionNumber.Value.Value);
                Assert.AreEqual(6, dmtst.ListComposition.Value[0].Value.Children.Value[3].Value.VersionNumber.Value.Value);
                Assert.AreEqual(6, dmtst.ListComposition.Value[0].Value.Children.Value[4].Value.VersionNumber.Value.Value);

                // This seventh update on the tree must return the edited name and version 7 on
                // grandchildren 1 to 4, edited or not.
                var supportCUD5 = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() } };
                supportCUD5.EntitiesToUpdate.Add(TestModelsAdapter.TransformToUpdate(dmtst));
                supportResult2 = svc.CUDRootEntity(supportCUD5);
                dmtst = TestModelsAdapter.Transform(null, supportResult2.UpdatedEntities.Items[0]);
                Assert.AreEqual(name, dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.Name.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.VersionNumber.Value.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[2].Value.VersionNumber.Value.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[3].Value.VersionNumber.Value.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[4].Value.VersionNumber.Value.Value);
                supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = dmtst.Id.Value.Value };
                getByIdResponse = svc.RootEntityGetById(supportGetReq);
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                // A fresh read by id must show the same version 7, so the increments were stored
                // and not only returned.
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[1].Value.VersionNumber.Value.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[2].Value.VersionNumber.Value.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[3].Value.VersionNumber.Value.Value);
                Assert.AreEqual(7, dmtst.ListComposition.Value[0].Value.Children.Value[4].Value.VersionNumber.Value.Value);

                // The id is kept in a local because dmtst is replaced by the null result of the
                // read after the delete.
                var rootid = dmtst.Id.Value.Value;
                // Deletion sends only the root id in EntitiesToDelete; no child or grandchild ids
                // are listed.
                var supportCUD6 = new CUDRootEntityRequestMessage(MDARequestMessageInfo()) { EntitiesToDelete = new CustomListDataContract<long>() { Items = new CustomList<long>() } };
                supportCUD6.EntitiesToDelete.Add(rootid);
                supportResult2 = svc.CUDRootEntity(supportCUD6);

                supportGetReq = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo()) { Id = rootid };
                getByIdResponse = svc.RootEntityGetById(supportGetReq);
                // Reading the deleted id must give a QueryResult that converts to a null model.
                dmtst = TestModelsAdapter.Transform(null, getByIdResponse.QueryResult);
                Assert.IsNull(dmtst);
                listResult = svc.RootEntityGetAll(new RootEntityGetAllRequestMessage(MDARequestMessageInfo()));
                // All three counts must be back at their baselines with no offset, so the 10
                // children and the 8 remaining grandchildren of the first child, with those of the
                // others, are expected to be gone along with the root.
                Assert.AreEqual(entityCount, listResult.QueryResult == null ? 0 : listResult.QueryResult.Count);
                childListResult = svc.ChildEntityListGetAll(new ChildEntityListGetAllRequestMessage(MDARequestMessageInfo()));
                Assert.AreEqual(SurvivingEntitiesBeforeTest, childListResult.QueryResult == null ? 0 : childListResult.QueryResult.Count);
                grandChildListResult = svc.GrandChildListEntityGetAll(new GrandChildListEntityGetAllRequestMessage(MDARequestMessageInfo()));
                Assert.AreEqual(grandChildSurviving, grandChildListResult.QueryResult == null ? 0 : grandChildListResult.QueryResult.Count);
                #endregion
            }
        }
        #endregion
    }
}
