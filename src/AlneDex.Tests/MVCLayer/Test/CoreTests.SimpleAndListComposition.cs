/*
 * Checks that putting a child model into a parent's simple or list composition copies the parent's
 * id into the child's back-reference, and that taking it out clears that id. It then runs a root
 * entity through the test service: create with both compositions, read back, replace and remove
 * children, clear the list, add one child, set the list to null, and delete the root. Each write
 * is a CUDRootEntity request that fills one of the create, update or delete lists. Each update
 * response is turned back into the model the next step edits, so the steps must run in this order.
 */
using System.Linq;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using EntityModels = MDAUnitTests.Mvc.Test.Models;
using EntityRequests = MDAUnitTests.Services.Contracts.Test;
using QuateZo.Tests;
using Newtonsoft.Json;
using NUnit.Framework;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.MvcLib;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.SOA;
using Tasks = System.Threading.Tasks;

namespace AlneDex.Tests.MVCLayer.Test
{
    public partial class CoreTests : BaseTest
    {
        #region Composition

        [Test]
        public void SimpleAndListComposition()
        {
            // One client carries every service call, including the aggregated-model helper, and is
            // disposed when the block ends.
            using (var client = new TestServiceClient())
            {
                var parent = new RootEntityModel();
                var reference = new ChildEntityModel();
                var composition = new ChildEntityListModel();
                // A freshly built child has no parent id until it is attached to a parent.
                Assert.IsNull(reference.RootEntitySimpleCompositionId.Value, "Reference is null");
                Assert.AreEqual(null, reference.RootEntitySimpleCompositionId.Value, "Reference Id is null");

                parent.SimpleComposition.Value = reference;
                // Assigning the child through the composition is what writes the parent's id into
                // the child, so the child's own property is never set by hand.
                Assert.AreEqual(parent.Id.Value, reference.RootEntitySimpleCompositionId.Value, "Refere Id was updated");
                parent.SimpleComposition.Value = null;
                Assert.IsNull(reference.RootEntitySimpleCompositionId.Value, "Reference was removed");
                // The child is attached again so that the create request carries a simple child.
                parent.SimpleComposition.Value = reference;

                Assert.IsNull(composition.RootEntityListCompositionId.Value, "Reference is null");
                // A node container is assigned first, because AddChildNode works on the container
                // held in Value.
                parent.ListComposition.Value = new NodeBase<ChildEntityListModelValueNode>();
                parent.ListComposition.Value.AddChildNode(new ChildEntityListModelValueNode(composition));
                Assert.AreEqual(parent.Id.Value, composition.RootEntityListCompositionId.Value, "Reference Id was updated");
                // Remove takes the child model itself, not its wrapping node, and clears that
                // child's back-reference.
                parent.ListComposition.Remove(composition);
                Assert.IsNull(composition.RootEntityListCompositionId.Value, "Reference Id was removed");
                // Re-added so that the created root holds exactly one list child.
                parent.ListComposition.Value.AddChildNode(new ChildEntityListModelValueNode(composition));

                var aggregatedModel = CreateAggregatedEntityModel(client);
                // The aggregation reference is an id copied from an entity that already exists,
                // and it is set before the root is converted for creation.
                parent.SimpleAggregationId.Value = aggregatedModel.Id.Value;

                #region Create,Read and Update Test

                /***************Create a RootEntity with a composition from the RootEntity and one from the merged ChildEntity, list and simple ************************** */

                //Create new Root.
                var request = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                // The Items list is built before Add is called on the contract wrapper.
                request.EntitiesToCreate = new CustomListDataContract<RootEntityCreateDataContract> { Items = new CustomList<RootEntityCreateDataContract>() };
                request.EntitiesToCreate.Add(EntityModels.TestModelsAdapter.TransformToCreate(parent));
                var response = client.CUDRootEntity(request);
                // Only one entity was sent, so the single created result is read at index 0.
                var entity = EntityModels.TestModelsAdapter.Transform(null, response.CreatedEntities.Items[0]);

                // Persistence shows up as IsNew turning false and the child getting a positive id.
                Assert.IsFalse(entity.SimpleComposition.Value.IsNew, "Child was persisted");
                Assert.IsTrue(entity.SimpleComposition.Value.Id.Value > 0, "Child was persisted");
                Assert.AreEqual(entity.Id.Value, entity.SimpleComposition.Value.RootEntitySimpleCompositionId.Value, "Reference its intact");
                Assert.AreEqual(entity.Id.Value, entity.ListComposition.Value.First().Value.RootEntityListCompositionId.Value, "Reference its intact");

                //Act
                var getRequest = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo());
                // Id.Value.Value unwraps the nullable id that the create response filled in.
                getRequest.Id = entity.Id.Value.Value;
                var getResponse = client.RootEntityGetById(getRequest);
                var resultModel = EntityModels.TestModelsAdapter.Transform(null, getResponse.QueryResult);

                var newReference = new ChildEntityModel();
                var newComposition = new ChildEntityListModel();
                //* Update and Create A Child Entity OK
                var previousReference = entity.SimpleComposition.Value;
                entity.SimpleComposition.Value = newReference;
                // Putting a new child in the simple slot detaches the old one and clears its
                // back-reference.
                Assert.IsNull(previousReference.RootEntitySimpleCompositionId.Value, "Reference Id was removed");
                entity.ListComposition.Value.AddChildNode(new ChildEntityListModelValueNode(newComposition));
                Assert.AreEqual(entity.Id.Value, newComposition.RootEntityListCompositionId.Value, "Refere Id was updated");
                // First() is read after the new child was added, so which child gets removed
                // depends on the node order the container keeps.
                var previousComposition = entity.ListComposition.Value.First().Value;
                entity.ListComposition.Remove(previousComposition);
                Assert.IsNull(previousComposition.RootEntityListCompositionId.Value, "Reference Id was removed");
                // The simple slot is emptied, so this update sends no simple child at all.
                entity.SimpleComposition.Value = null;

                //Update the composition
                request = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                request.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract> { Items = new CustomList<RootEntityUpdateDataContract>() };
                request.EntitiesToUpdate.Add(EntityModels.TestModelsAdapter.TransformToUpdate(entity));
                response = client.CUDRootEntity(request);
                // The local model is replaced with the update response, so later edits start from
                // the state the server returned.
                entity = EntityModels.TestModelsAdapter.Transform(null, response.UpdatedEntities.Items[0]);

                //Act
                //Get a new version of the Model.
                getRequest = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo());
                getRequest.Id = entity.Id.Value.Value;
                getResponse = client.RootEntityGetById(getRequest);
                resultModel = EntityModels.TestModelsAdapter.Transform(null, getResponse.QueryResult);

                // ClearChildNodes empties the existing container but keeps it, unlike setting
                // Value to null later.
                entity.ListComposition.Value.ClearChildNodes();
                request = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                request.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract> { Items = new CustomList<RootEntityUpdateDataContract>() };
                request.EntitiesToUpdate.Add(EntityModels.TestModelsAdapter.TransformToUpdate(entity));
                response = client.CUDRootEntity(request);
                entity = EntityModels.TestModelsAdapter.Transform(null, response.UpdatedEntities.Items[0]);

                //Act
                //Get a new version of the Model.
                getRequest = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo());
                getRequest.Id = entity.Id.Value.Value;
                getResponse = client.RootEntityGetById(getRequest);
                resultModel = EntityModels.TestModelsAdapter.Transform(null, getResponse.QueryResult);

                // A list that was cleared before saving comes back as a null Value, not as an
                // empty container.
                Assert.IsNull(resultModel.ListComposition.Value, "The CompositionList was cleared before persist so the list should be empty.");
                // A new container is assigned because the cleared entity's list may be null, as
                // the read above shows.
                entity.ListComposition.Value = new NodeBase<ChildEntityListModelValueNode>();
                entity.ListComposition.Value.AddChildNode(new ChildEntityListModelValueNode(newComposition));
                Assert.AreEqual(1, entity.ListComposition.Value.ChildNodesCount, "One item was added so the collection count must be 1.");
                request = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                request.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract> { Items = new CustomList<RootEntityUpdateDataContract>() };
                request.EntitiesToUpdate.Add(EntityModels.TestModelsAdapter.TransformToUpdate(entity));
                response = client.CUDRootEntity(request);
                entity = EntityModels.TestModelsAdapter.Transform(null, response.UpdatedEntities.Items[0]);
                // The count is checked again on the update response: one child added locally
                // should give a count of 1 after the round trip.
                Assert.AreEqual(1, entity.ListComposition.Value.ChildNodesCount, "One item was added so the collection count must be 1.");

                // Here the list itself is set to null, which is a different case from clearing its
                // nodes.
                entity.ListComposition.Value = null;
                Assert.IsNull(entity.ListComposition.Value, "The List Value was set to null so it should be empty.");
                request = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                request.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract> { Items = new CustomList<RootEntityUpdateDataContract>() };
                request.EntitiesToUpdate.Add(EntityModels.TestModelsAdapter.TransformToUpdate(entity));
                response = client.CUDRootEntity(request);
                entity = EntityModels.TestModelsAdapter.Transform(null, response.UpdatedEntities.Items[0]);
                // The update response keeps the null list, so a null Value survives the save.
                Assert.IsNull(entity.ListComposition.Value, "After being set to null the composition must be empty.");

                var allEntitiesResponse = client.RootEntityGetAll(new RootEntityGetAllRequestMessage(MDARequestMessageInfo()));
                // A null QueryResult counts as zero roots, so the count arithmetic below still
                // works on an empty store.
                var previousCount = allEntitiesResponse.QueryResult == null ? 0 : allEntitiesResponse.QueryResult.Count;

                request = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                request.EntitiesToDelete = new CustomListDataContract<long> { Items = new CustomList<long>() };
                request.EntitiesToDelete.Add(entity.Id.Value.Value);
                // The delete response is not read; the effect is checked only through the before
                // and after counts.
                client.CUDRootEntity(request);

                allEntitiesResponse = client.RootEntityGetAll(new RootEntityGetAllRequestMessage(MDARequestMessageInfo()));
                var postCount = allEntitiesResponse.QueryResult == null ? 0 : allEntitiesResponse.QueryResult.Count;

                // The assertion counts root entities. For example, 5 roots before the delete must
                // give 4 after, whatever happens to the children.
                Assert.AreEqual(previousCount - 1, postCount, "Parent deletion should delete children");
                #endregion
            }
        }
        
        #endregion Composition
    }
}
