/*
 * Tests how list compositions on the MVC models track the ids of removed items. Clearing unsaved
 * children records nothing, removing persisted children records their ids, and adding an item back
 * drops its id again. Nested grandchild collections record removals in the order they happen, and
 * a model rebuilt from a service response starts with an empty list. Every save goes through the
 * same `CUDRootEntity` call and is mapped back into a fresh model with
 * `TestModelsAdapter.Transform`, so later cases work on the persisted data returned by earlier
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using System.Transactions;

namespace AlneDex.Tests.MVCLayer.Test
{
    [TestFixture]
    public partial class CoreTests : QuateZo.Tests.BaseTest
    {
        /// <summary>
        /// The cases run as one sequence and depend on each other: case 2 saves the data that cases
        /// 3 to 6 inspect, so reordering or splitting them breaks the later assertions.
        /// </summary>
        [Test]
        public void RemovedIds()
        {
            // One client serves every create and update round trip in the test and is disposed
            // when the using block ends.
            using (MDAUnitTests.Services.Contracts.Test.TestServiceClient serviceClient = new MDAUnitTests.Services.Contracts.Test.TestServiceClient())
            {
                MDAUnitTests.Mvc.Test.Models.RootEntityModel rootEntityModel = new MDAUnitTests.Mvc.Test.Models.RootEntityModel();
                // These two variables are reassigned later to the children read back from the
                // service, so id-based assertions after case 2 use persisted instances.
                MDAUnitTests.Mvc.Test.Models.ChildEntityListModel childEntity = new MDAUnitTests.Mvc.Test.Models.ChildEntityListModel();
                MDAUnitTests.Mvc.Test.Models.ChildEntityListModel childEntity2 = new MDAUnitTests.Mvc.Test.Models.ChildEntityListModel();
                MDAUnitTests.Mvc.Test.Models.GrandChildListEntityModel grandChildEntity = new MDAUnitTests.Mvc.Test.Models.GrandChildListEntityModel();
                MDAUnitTests.Mvc.Test.Models.GrandChildListEntityModel grandChildEntity2 = new MDAUnitTests.Mvc.Test.Models.GrandChildListEntityModel();
                
                //CASE 1 - The items should not be added to removedIds if they are new entities.
                rootEntityModel.ListComposition.Value = new Vortal.CommonLibrary.MvcLib.TreeModel.NodeBase<MDAUnitTests.Mvc.Test.Models.ChildEntityListModelValueNode>();
                // These children were never saved, so they have no id for the composition to
                // record when they are removed.
                rootEntityModel.ListComposition.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.ChildEntityListModelValueNode(childEntity));
                rootEntityModel.ListComposition.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.ChildEntityListModelValueNode(childEntity2));
                // Clearing removes both unsaved children at once; the test expects `RemovedIds` to
                // stay empty because neither has an id.
                rootEntityModel.ListComposition.Value.ClearChildNodes();
                Assert.IsTrue(rootEntityModel.ListComposition.RemovedIds.Count == 0, "If entity its new, then it should not be added to removed ids list.");

                //CASE 2 - Should add the removed to removed ids if they are not new entities.
                
                //Saving sample data.
                MDAUnitTests.Mvc.Test.Models.AggregatedEntityModel aggregatedEntityModel = CreateAggregatedEntityModel(serviceClient);
                // The root is given the id of a freshly created aggregated entity before it is
                // sent for creation.
                rootEntityModel.SimpleAggregationId.Value = aggregatedEntityModel.Id.Value;
                // The same model instances cleared in case 1 are added again, this time to be
                // saved.
                rootEntityModel.ListComposition.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.ChildEntityListModelValueNode(childEntity));
                rootEntityModel.ListComposition.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.ChildEntityListModelValueNode(childEntity2));

                MDAUnitTests.Services.Contracts.Test.CUDRootEntityRequestMessage cudRequestMessage = new MDAUnitTests.Services.Contracts.Test.CUDRootEntityRequestMessage(MDARequestMessageInfo());
                // `EntitiesToCreate` is given an empty `Items` list before `Add` is called on it.
                cudRequestMessage.EntitiesToCreate = new Vortal.CommonLibrary.SOA.CustomListDataContract<MDAUnitTests.Services.Contracts.Test.RootEntityCreateDataContract>() { Items = new Vortal.CommonLibrary.Collections.CustomList<MDAUnitTests.Services.Contracts.Test.RootEntityCreateDataContract>() };
                cudRequestMessage.EntitiesToCreate.Add(MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.TransformToCreate(rootEntityModel));
                // The same service operation handles both creates (here) and updates (later),
                // depending on which request list is filled.
                MDAUnitTests.Services.Contracts.Test.CUDRootEntityResponseMessage cudResponseMessage = serviceClient.CUDRootEntity(cudRequestMessage);
                // Only one root was sent, so the single created entity is at index 0; the null
                // first argument makes `Transform` build a new model rather than update an
                // existing one.
                MDAUnitTests.Mvc.Test.Models.RootEntityModel rootEntityModelDB = MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.Transform(null, cudResponseMessage.CreatedEntities.Items[0]);
                // Children are rebound to the returned model in the order the response lists them,
                // so their ids are filled for the checks that follow.
                childEntity = rootEntityModelDB.ListComposition.Value[0].Value;
                childEntity2 = rootEntityModelDB.ListComposition.Value[1].Value;

                //CASE 3 - Removed ids should be empty after persisting.
                Assert.AreEqual(0, rootEntityModelDB.ListComposition.RemovedIds.Count, "If entity has been persisted, then the removedIds list must be empty.");

                //CASE 4 - Existing items are added to the removedIds and taken out again when added back.
                rootEntityModelDB.ListComposition.Value.ClearChildNodes();
                // The second `.Value` reads the id itself, which the test expects to be set for
                // any child that has been persisted.
                Assert.IsTrue(rootEntityModelDB.ListComposition.RemovedIds.Contains(childEntity.Id.Value.Value), "Existing entities should be added to removed ids list.");
                Assert.IsTrue(rootEntityModelDB.ListComposition.RemovedIds.Contains(childEntity2.Id.Value.Value), "Existing entities should be added to removed ids list.");
                rootEntityModelDB.ListComposition.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.ChildEntityListModelValueNode(childEntity));
                Assert.IsFalse(rootEntityModelDB.ListComposition.RemovedIds.Contains(childEntity.Id.Value.Value), "An item that once was deleted, if added again, should be removed from the removed ids list.");
                Assert.IsTrue(rootEntityModelDB.ListComposition.RemovedIds.Contains(childEntity2.Id.Value.Value), "Existing entities should be added to removed ids list.");
                rootEntityModelDB.ListComposition.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.ChildEntityListModelValueNode(childEntity2));
                Assert.IsFalse(rootEntityModelDB.ListComposition.RemovedIds.Contains(childEntity.Id.Value.Value), "An item that once was deleted, if added again, should be removed from the removed ids list.");
                Assert.IsFalse(rootEntityModelDB.ListComposition.RemovedIds.Contains(childEntity2.Id.Value.Value), "An item that once was deleted, if added again, should be removed from the removed ids list.");
                
                //CASE 5 - Get nested collections for deletion.
                childEntity.Children.Value = new Vortal.CommonLibrary.MvcLib.TreeModel.NodeBase<MDAUnitTests.Mvc.Test.Models.GrandChildListEntityModelValueNode>();
                childEntity.Children.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.GrandChildListEntityModelValueNode(grandChildEntity));
                // Membership is checked through the composition's `Contains` as well as through
                // the node count.
                Assert.IsTrue(childEntity.Children.Contains(grandChildEntity), "The child must have the grandchild1 on the Children list.");
                Assert.AreEqual(1, childEntity.Children.Value.ChildNodesCount, "After adding grandChild the Children collection must have 1 item.");

                childEntity.Children.Value.AddChildNode(new MDAUnitTests.Mvc.Test.Models.GrandChildListEntityModelValueNode(grandChildEntity2));
                Assert.IsTrue(childEntity.Children.Contains(grandChildEntity2), "The child must have the grandchild2 on the Children list.");
                Assert.AreEqual(2, childEntity.Children.Value.ChildNodesCount, "After adding grandChild2 the Children collection must have 2 items.");
                // Both grandchildren are new, so adding them records nothing.
                Assert.AreEqual(0, childEntity.Children.RemovedIds.Count, "No items have been deleted yet so removedIds should be empty.");
                
                //Updating the sample data.
                cudRequestMessage = new MDAUnitTests.Services.Contracts.Test.CUDRootEntityRequestMessage(MDARequestMessageInfo());
                cudRequestMessage.EntitiesToUpdate = new Vortal.CommonLibrary.SOA.CustomListDataContract<MDAUnitTests.Services.Contracts.Test.RootEntityUpdateDataContract>() { Items = new Vortal.CommonLibrary.Collections.CustomList<MDAUnitTests.Services.Contracts.Test.RootEntityUpdateDataContract>() };
                // The update carries both children (re-added in case 4) and the two new
                // grandchildren, so the response should report two children and two grandchildren.
                cudRequestMessage.EntitiesToUpdate.Add(MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.TransformToUpdate(rootEntityModelDB));
                cudResponseMessage = serviceClient.CUDRootEntity(cudRequestMessage);
                // The model is replaced by the updated entity so the grandchildren come back with
                // ids.
                rootEntityModelDB = MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.Transform(null, cudResponseMessage.UpdatedEntities.Items[0]);

                //Asserts the sample data.
                Assert.AreEqual(2, rootEntityModelDB.ListComposition.Value.ChildNodesCount, "RootEntity from DB must have two items in the ListComposition collection.");
                // This null check guards the count on the next line, which would otherwise fail on
                // a null `Value`.
                Assert.IsNotNull(rootEntityModelDB.ListComposition.Value[0].Value.Children.Value, "The Children collection must not be null since it must have elements.");
                Assert.AreEqual(2, rootEntityModelDB.ListComposition.Value[0].Value.Children.Value.ChildNodesCount, "The first child of RootEntity from DB must have two items in the Children collection.");

                childEntity = rootEntityModelDB.ListComposition.Value[0].Value;
                childEntity2 = rootEntityModelDB.ListComposition.Value[1].Value;
                // The grandchildren are taken from the response so that their ids are set before
                // they are removed.
                grandChildEntity = childEntity.Children.Value[0].Value;
                grandChildEntity2 = childEntity.Children.Value[1].Value;

                // Removal goes through the composition's `Remove`, not through the node tree, and
                // the test expects the id to be recorded either way.
                childEntity.Children.Remove(grandChildEntity);
                Assert.IsTrue(childEntity.Children.Contains(grandChildEntity2), "The child must have the grandchild2 on the Children list.");
                Assert.AreEqual(1, childEntity.Children.Value.ChildNodesCount, "After removing grandChild1 the Children collection must have 1 item.");
                Assert.AreEqual(1, childEntity.Children.RemovedIds.Count, "After removing grandChild1 the RemovedIds collection must have 1 item.");
                // `RemovedIds` keeps removal order: after this step it holds only grandchild1's
                // id, at index 0.
                Assert.AreEqual(grandChildEntity.Id.Value.Value, childEntity.Children.RemovedIds[0], "The removed Ids should be the grandchild1 Id.");
                
                // Clearing after the single `Remove` appends the remaining grandchild, so the list
                // becomes [grandchild1, grandchild2] rather than being rebuilt.
                childEntity.Children.Value.ClearChildNodes();
                Assert.AreEqual(0, childEntity.Children.Value.ChildNodesCount, "The Children collection must be empty after the Clear() operation.");
                Assert.AreEqual(2, childEntity.Children.RemovedIds.Count, "After removing grandChild2 the RemovedIds collection must have 2 item.");
                Assert.AreEqual(grandChildEntity.Id.Value.Value, childEntity.Children.RemovedIds[0], "The first removedId should be the grandchild1 Id.");
                Assert.AreEqual(grandChildEntity2.Id.Value.Value, childEntity.Children.RemovedIds[1], "The second removedId should be the grandchild2 Id.");

                // A second update sends the model with both grandchildren marked as removed.
                cudRequestMessage = new MDAUnitTests.Services.Contracts.Test.CUDRootEntityRequestMessage(MDARequestMessageInfo());
                cudRequestMessage.EntitiesToUpdate = new Vortal.CommonLibrary.SOA.CustomListDataContract<MDAUnitTests.Services.Contracts.Test.RootEntityUpdateDataContract>() { Items = new Vortal.CommonLibrary.Collections.CustomList<MDAUnitTests.Services.Contracts.Test.RootEntityUpdateDataContract>() };
                cudRequestMessage.EntitiesToUpdate.Add(MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.TransformToUpdate(rootEntityModelDB));
                cudResponseMessage = serviceClient.CUDRootEntity(cudRequestMessage);
                // The model is rebuilt from the response, so the removal state checked below comes
                // from the returned data, not from the edited model.
                rootEntityModelDB = MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.Transform(null, cudResponseMessage.UpdatedEntities.Items[0]);
                // `childEntity` is rebound to the returned child so the next check reads its fresh
                // `Children` collection.
                childEntity = rootEntityModelDB.ListComposition.Value[0].Value;
                childEntity2 = rootEntityModelDB.ListComposition.Value[1].Value;
                // A freshly transformed model starts with no removed ids, even though removals
                // were sent in the request.
                Assert.AreEqual(0, childEntity.Children.RemovedIds.Count, "After persisting the removedIds collection must be empty.");

                //CASE 6 - Removal of a child entity.
                rootEntityModelDB.ListComposition.Remove(childEntity);
                Assert.IsTrue(rootEntityModelDB.ListComposition.RemovedIds.Contains(childEntity.Id.Value.Value), "Existing entities should be added to removed ids list.");
            }
        }
    }
}
