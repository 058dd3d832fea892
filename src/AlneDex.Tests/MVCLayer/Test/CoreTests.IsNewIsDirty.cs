/*
 * Tracks the IsNew and IsDirty flags of the test models through a full create, update and delete
 * cycle against the test service. Freshly built models are expected to be new and clean, and any
 * value assignment should make them dirty. A model rebuilt from a service response should be
 * neither new nor dirty. Each update round sends the root through TransformToUpdate, then replaces
 * the local variable with the model rebuilt from the response, so every later check starts from
 * that clean state.
 */
using System.Transactions;
using NUnit.Framework;
using Vortal.CommonLibrary.SOA;
using MDAUnitTests.Mvc.Test;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib;
using Moq;
using Vortal.CommonLibrary.Collections;
using QuateZo.Tests;

namespace AlneDex.Tests.MVCLayer.Test
{
    public partial class CoreTests : BaseTest
    {
        [Test]
        public void IsNewIsDirty()
        {          
            // One client instance serves every request in the test and is disposed when the block
            // ends.
            using (TestServiceClient client = new TestServiceClient())
            {
                AggregatedEntityModel aggregate = new AggregatedEntityModel();
                aggregate.Name.Value = "Name";                

                CUDAggregatedEntityRequestMessage aggregateMessage = new CUDAggregatedEntityRequestMessage(MDARequestMessageInfo());
                aggregateMessage.EntitiesToCreate = new CustomListDataContract<AggregatedEntityCreateDataContract>() { Items = new CustomList<AggregatedEntityCreateDataContract>() };
                // The request carries a single create item, so the response's
                // CreatedEntities.Items[0] is that entity.
                aggregateMessage.EntitiesToCreate.Add(aggregate.TransformToCreate());

                CUDAggregatedEntityResponseMessage responseMessage = client.CUDAggregatedEntity(aggregateMessage);

                // A default-constructed model is expected to be new and clean; the assertions
                // below mark the boundary where the first assignment flips IsDirty.
                RootEntityModel entity = new RootEntityModel();
                Assert.IsTrue(entity.IsNew);
                Assert.IsFalse(entity.IsDirty);
                // Setting one property is enough to make the model dirty, but it stays new because
                // it has not yet come back from the service.
                entity.SimpleAggregationId.Value = responseMessage.CreatedEntities.Items[0].Id;
                Assert.IsTrue(entity.IsNew);
                Assert.IsTrue(entity.IsDirty);

                entity.Name.Value = "root";
                entity.ListComposition.Value = new NodeBase<ChildEntityListModelValueNode>();
                // Builds 10 children, each with 10 grandchildren, so 100 grandchildren sit under
                // the root before it is sent.
                for (int i = 0; i < 10; i++)
                {
                    ChildEntityListModel nChild = new ChildEntityListModel();
                    Assert.IsTrue(nChild.IsNew);
                    Assert.IsFalse(nChild.IsDirty);
                    nChild.Name.Value = "child" + i;
                    nChild.Children.Value = new NodeBase<GrandChildListEntityModelValueNode>();
                    // The child is already dirty because its Name and Children were assigned,
                    // before it is attached to any parent.
                    Assert.IsTrue(nChild.IsNew);
                    Assert.IsTrue(nChild.IsDirty);
                    for (int j = 0; j < 10; j++)
                    {
                        GrandChildListEntityModel nGrCh = new GrandChildListEntityModel();
                        Assert.IsTrue(nGrCh.IsNew);
                        Assert.IsFalse(nGrCh.IsDirty);
                        nGrCh.Name.Value = "grandChild" + j;
                        nChild.Children.Value.AddChildNode(new GrandChildListEntityModelValueNode(nGrCh));
                        Assert.IsTrue(nGrCh.IsNew);
                        Assert.IsTrue(nGrCh.IsDirty);
                    }
                    entity.ListComposition.Value.AddChildNode(new ChildEntityListModelValueNode(nChild));
                }

                Assert.IsTrue(entity.IsNew);
                Assert.IsTrue(entity.IsDirty);

                CUDRootEntityRequestMessage message = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                message.EntitiesToCreate = new CustomListDataContract<RootEntityCreateDataContract>() { Items = new CustomList<RootEntityCreateDataContract>() };
                // TransformToCreate converts the whole tree in one request, so the create call
                // persists the root together with its nested list.
                message.EntitiesToCreate.Add(entity.TransformToCreate());

                CUDRootEntityResponseMessage responseMessage1 = client.CUDRootEntity(message);

                // Rebuilding the model from the response data is what produces the not-new,
                // not-dirty state that the following assertions expect.
                RootEntityModel test_entity_1 = TestModelsAdapter.Transform(null, responseMessage1.CreatedEntities.Items[0]);

                // Only the 10 direct children are counted; the grandchildren are not checked after
                // the round trip.
                Assert.AreEqual(10, test_entity_1.ListComposition.Value.ChildNodesCount);
                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsFalse(test_entity_1.IsDirty);
                // Changes a value two levels down the tree. The next assertions expect this nested
                // change to make the root itself dirty.
                test_entity_1.ListComposition.Value[0].Value.Children.Value[0].Value.Name.Value = "testing123";

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsTrue(test_entity_1.IsDirty);

                message = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                message.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() };
                // The same model goes into EntitiesToUpdate instead of EntitiesToCreate, because
                // test_entity_1 is no longer new.
                message.EntitiesToUpdate.Add(test_entity_1.TransformToUpdate());

                responseMessage1 = client.CUDRootEntity(message);
                // Reassigning test_entity_1 throws away the dirty local copy; later steps work on
                // the clean model returned for this update.
                test_entity_1 = TestModelsAdapter.Transform(null, responseMessage1.UpdatedEntities.Items[0]);


                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsFalse(test_entity_1.IsDirty);

                ChildEntityModel cs = new ChildEntityModel();
                cs.Name.Value = "childName";
                cs.Children.Value = new NodeBase<GrandChildEntityModelValueNode>();

                GrandChildEntityModel gcs = new GrandChildEntityModel();
                gcs.Name.Value = "grandName";
                cs.Children.Value.AddChildNode(new GrandChildEntityModelValueNode(gcs));

                gcs = new GrandChildEntityModel();
                gcs.Name.Value = "grandName2";
                cs.Children.Value.AddChildNode(new GrandChildEntityModelValueNode(gcs));

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsFalse(test_entity_1.IsDirty);
                test_entity_1.SimpleComposition.Value = cs;

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsTrue(test_entity_1.IsDirty);

                message = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                message.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() };
                message.EntitiesToUpdate.Add(test_entity_1.TransformToUpdate());

                responseMessage1 = client.CUDRootEntity(message);
                test_entity_1 = TestModelsAdapter.Transform(null, responseMessage1.UpdatedEntities.Items[0]);

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsFalse(test_entity_1.IsDirty);

                cs = new ChildEntityModel();
                cs.Name.Value = "childName";
                cs.Children.Value = new NodeBase<GrandChildEntityModelValueNode>();

                gcs = new GrandChildEntityModel();
                gcs.Name.Value = "grandName";
                cs.Children.Value.AddChildNode(new GrandChildEntityModelValueNode(gcs));

                gcs = new GrandChildEntityModel();
                gcs.Name.Value = "grandName2";
                cs.Children.Value.AddChildNode(new GrandChildEntityModelValueNode(gcs));

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsFalse(test_entity_1.IsDirty);
                // This repeats the single-composition check for the nullable composition property,
                // with the same expected flag changes.
                test_entity_1.SimpleNullableComposition.Value = cs;

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsTrue(test_entity_1.IsDirty);

                message = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                message.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() };
                message.EntitiesToUpdate.Add(test_entity_1.TransformToUpdate());

                responseMessage1 = client.CUDRootEntity(message);
                test_entity_1 = TestModelsAdapter.Transform(null, responseMessage1.UpdatedEntities.Items[0]);

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsFalse(test_entity_1.IsDirty);


                // Replacing the nullable list with a fresh NodeBase and filling it repeats the
                // earlier 10-by-10 build on an existing, clean root. The root is expected to turn
                // dirty but stay not new.
                test_entity_1.ListNullableComposition.Value = new NodeBase<ChildEntityModelValueNode>();
                for (int i = 0; i < 10; i++)
                {
                    ChildEntityModel nChild = new ChildEntityModel();
                    Assert.IsTrue(nChild.IsNew);
                    Assert.IsFalse(nChild.IsDirty);
                    nChild.Name.Value = "child" + i;
                    nChild.Children.Value = new NodeBase<GrandChildEntityModelValueNode>();
                    Assert.IsTrue(nChild.IsNew);
                    Assert.IsTrue(nChild.IsDirty);
                    for (int j = 0; j < 10; j++)
                    {
                        GrandChildEntityModel nGrCh = new GrandChildEntityModel();
                        Assert.IsTrue(nGrCh.IsNew);
                        Assert.IsFalse(nGrCh.IsDirty);
                        nGrCh.Name.Value = "grandChild" + j;
                        nChild.Children.Value.AddChildNode(new GrandChildEntityModelValueNode(nGrCh));
                        Assert.IsTrue(nGrCh.IsNew);
                        Assert.IsTrue(nGrCh.IsDirty);
                    }
                    test_entity_1.ListNullableComposition.Value.AddChildNode(new ChildEntityModelValueNode(nChild));
                }

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsTrue(test_entity_1.IsDirty);

                message = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                message.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>() { Items = new CustomList<RootEntityUpdateDataContract>() };
                // This update sends the root with all four compositions filled, carrying over the
                // values persisted by the earlier rounds.
                message.EntitiesToUpdate.Add(test_entity_1.TransformToUpdate());

                responseMessage1 = client.CUDRootEntity(message);
                test_entity_1 = TestModelsAdapter.Transform(null, responseMessage1.UpdatedEntities.Items[0]);

                Assert.IsFalse(test_entity_1.IsNew);
                Assert.IsFalse(test_entity_1.IsDirty);

                // Id is unwrapped twice, first its Value wrapper and then the nullable long. This
                // requires the service to have returned an Id, which it does for entities it has
                // stored.
                long id = test_entity_1.Id.Value.Value;

                message = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                // A delete request takes only ids, so no transform of the model is needed.
                message.EntitiesToDelete = new CustomListDataContract<long>() { Items = new CustomList<long>() };
                message.EntitiesToDelete.Add(id);

                // Removes the root entity created above, using the id the service assigned to it.
                responseMessage1 = client.CUDRootEntity(message);

            }
        }
    }
}
