/*
 * Checks that a house can belong to two different parent types, a husband holding many houses and
 * a wife holding one, and that each parent sets only its own key on the house. A husband with one
 * house is created through CUDHusband and read back. A second house is then added and the husband
 * is updated, and both houses are checked against the husband's Id. A wife with one house is
 * created through CUDWife, then both parents are deleted. Each step uses the model the service
 * returned in the step before it, so the steps must run in this order.
 */
using System;
using System.Linq;
using MDAUnitTests.Services.Contracts.Test;
using QuateZo.Tests;
using NUnit.Framework;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.SOA;
using MDAUnitTests.Mvc.Test.Models;

using HouseModel = MDAUnitTests.Mvc.Test.Models.HouseModel;
using HusbandModel = MDAUnitTests.Mvc.Test.Models.HusbandModel;
using WifeModel = MDAUnitTests.Mvc.Test.Models.WifeModel;

namespace AlneDex.Tests.MVCLayer.Test
{
    [TestFixture]
    public partial class CoreTests : BaseTest
    {
        [Test]
        public void MultiReferencedCompositions()
        {
            using (var testClient = new TestServiceClient())
            {
                var husbandModel = new HusbandModel();

                // The husband's collection starts as a null node, while the wife's single house
                // starts with HasValue false.
                Assert.IsNull(husbandModel.Houses.Value);

                var wifeModel = new WifeModel();

                Assert.IsFalse(wifeModel.Houses.HasValue);

                var husbandHouseModel1 = new HouseModel();
                husbandHouseModel1.Name.Value = "husbHouse1";

                // A new house has no owner yet, so neither key is set.
                Assert.IsFalse(husbandHouseModel1.HusbandHousesId.HasValue);
                Assert.IsFalse(husbandHouseModel1.WifeHousesId.HasValue);

                var husbandHouseModel2 = new HouseModel();
                husbandHouseModel2.Name.Value = "husbHouse2";

                var wifeHouseModelPre = new HouseModel();
                wifeHouseModelPre.Name.Value = "wifHouse";
                Assert.IsFalse(wifeHouseModelPre.HusbandHousesId.HasValue);
                Assert.IsFalse(wifeHouseModelPre.WifeHousesId.HasValue);

                // A node is assigned first because Houses.Value starts null, and AddChildNode is
                // called on that node.
                husbandModel.Houses.Value = new NodeBase<HouseModelValueNode>();
                husbandModel.Houses.Value.AddChildNode(new HouseModelValueNode(husbandHouseModel1));

                Assert.AreEqual(1, husbandModel.Houses.Value.ChildNodesCount);
                Assert.AreEqual(husbandHouseModel1.HusbandHousesId.Value, husbandModel.Id.Value, "When adding a compostition entity the child entity's ParentEntity Id must be set.");
                // Only the husband-side key is set, so the wife-side key stays empty.
                Assert.IsFalse(husbandHouseModel1.WifeHousesId.HasValue);

                //Create
                var request = new CUDHusbandRequestMessage(MDARequestMessageInfo());

                // A new empty list means the request carries only this one husband to create.
                request.EntitiesToCreate = new CustomListDataContract<HusbandCreateDataContract>() { Items = new CustomList<HusbandCreateDataContract>() };
                request.EntitiesToCreate.Add(TestModelsAdapter.TransformToCreate(husbandModel));

                var response = testClient.CUDHusband(request);
                var createdHusbandModel = TestModelsAdapter.Transform(null, response.CreatedEntities.Items[0]);
                // The house is read from the returned husband rather than from husbandHouseModel1,
                // so the asserts below check what came back from the service.
                var createdHusbandHouseModel1 = createdHusbandModel.Houses.Value[0].Value;

                Assert.AreEqual(1, createdHusbandModel.Houses.Value.ChildNodesCount);
                Assert.AreEqual(createdHusbandHouseModel1.HusbandHousesId.Value, createdHusbandModel.Id.Value);
                Assert.IsFalse(createdHusbandHouseModel1.WifeHousesId.HasValue);

                createdHusbandModel.Houses.Value.AddChildNode(new HouseModelValueNode(husbandHouseModel2));
                Assert.AreEqual(2, createdHusbandModel.Houses.Value.ChildNodesCount);

                // Adding the second child must not change the keys already on the first child.
                Assert.IsTrue(createdHusbandHouseModel1.HusbandHousesId.Value == createdHusbandModel.Id.Value);
                Assert.IsNull(createdHusbandHouseModel1.WifeHousesId.Value);
                Assert.AreEqual(husbandHouseModel2.HusbandHousesId.Value, createdHusbandModel.Id.Value);
                Assert.IsNull(husbandHouseModel2.WifeHousesId.Value);

                //Update
                request = new CUDHusbandRequestMessage(MDARequestMessageInfo());
                request.EntitiesToUpdate = new CustomListDataContract<HusbandUpdateDataContract>() { Items = new CustomList<HusbandUpdateDataContract>() };
                // The update sends both houses: house1, which the create call already returned,
                // and house2, which is newly added.
                request.EntitiesToUpdate.Add(TestModelsAdapter.TransformToUpdate(createdHusbandModel));
                response = testClient.CUDHusband(request);
                var updatedHusbandModel = TestModelsAdapter.Transform(null, response.UpdatedEntities.Items[0]);
                // The houses are matched by name rather than by position. Single throws if no
                // house or more than one house has that name, so the two names must stay distinct.
                HouseModel updatedHusbandHouseModel1 = updatedHusbandModel.Houses.Value.Single(h => h.Value.Name.Value == "husbHouse1").Value;
                HouseModel updatedHusbandHouseModel2 = updatedHusbandModel.Houses.Value.Single(h => h.Value.Name.Value == "husbHouse2").Value;

                // A count of two shows that the update did not duplicate or drop a house.
                Assert.AreEqual(2, updatedHusbandModel.Houses.Value.ChildNodesCount);

                Assert.AreEqual(updatedHusbandHouseModel1.HusbandHousesId.Value, updatedHusbandModel.Id.Value);
                Assert.IsFalse(updatedHusbandHouseModel1.WifeHousesId.HasValue);
                Assert.AreEqual(updatedHusbandHouseModel2.HusbandHousesId.Value, updatedHusbandModel.Id.Value);
                Assert.IsFalse(updatedHusbandHouseModel2.WifeHousesId.HasValue);

                // Adding new wife in one to many reference
                wifeModel.Houses.Value = wifeHouseModelPre;

                Assert.IsNotNull(wifeModel.Houses);
                Assert.IsFalse(wifeHouseModelPre.HusbandHousesId.HasValue);
                Assert.AreEqual(wifeHouseModelPre.WifeHousesId.Value, wifeModel.Id.Value);

                var request2 = new CUDWifeRequestMessage(MDARequestMessageInfo());
                request2.EntitiesToCreate = new CustomListDataContract<WifeCreateDataContract>() { Items = new CustomList<WifeCreateDataContract>() };
                request2.EntitiesToCreate.Add(TestModelsAdapter.TransformToCreate(wifeModel));
                var response2 = testClient.CUDWife(request2);
                var createdWifeModel = TestModelsAdapter.Transform(null, response2.CreatedEntities.Items[0]);
                // Houses on the wife holds a single HouseModel, not a node collection.
                var createdWifeHouseModel = createdWifeModel.Houses.Value;

                Assert.IsNotNull(createdWifeModel.Houses);
                Assert.IsFalse(createdWifeHouseModel.HusbandHousesId.HasValue);
                // The key must still point at the wife after the create round trip.
                Assert.AreEqual(createdWifeHouseModel.WifeHousesId.Value, createdWifeModel.Id.Value);

                //Delete
                request = new CUDHusbandRequestMessage(MDARequestMessageInfo());
                request.EntitiesToDelete = new CustomListDataContract<long>() { Items = new CustomList<long>() };
                // Id.Value is unwrapped a second time to get the long that the delete list holds.
                request.EntitiesToDelete.Add(updatedHusbandModel.Id.Value.Value);

                // The delete response is not checked; this call only removes the husband created
                // above.
                testClient.CUDHusband(request);

                // The wife is deleted through its own request, since the husband request holds
                // only husband ids.
                request2 = new CUDWifeRequestMessage(MDARequestMessageInfo());
                request2.EntitiesToDelete = new CustomListDataContract<long>() { Items = new CustomList<long>() };
                request2.EntitiesToDelete.Add(createdWifeModel.Id.Value.Value);

                testClient.CUDWife(request2);
            }
        }
    }
}
