/*
 * Integration tests that drive a TestServiceClient through create, update, get-by-id and delete
 * requests for root entities linked to aggregated entities, plus a bulk for-sale status change on
 * houses. Every request message is built with MDARequestMessageInfo, which stamps the application,
 * company and user codes from CommonSettings. CreateAggregatedEntity sends one create request per
 * call and returns the whole response, so callers read CreatedEntities.Items[0] to get the new
 * entity or its id. ListAggregation and NIEIdList run all their service calls inside a
 * BaseEntity.CreateTransactionScope block opened before the client. AggregatedEntitiesResponse has
 * no scope and no assertions.
 */
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.SOA;

namespace AlneDex.Tests.ServiceLayer.Test
{
    /// <summary>
    /// The class holds no fields; both helpers are static, and each test opens and disposes its own
    /// client.
    /// </summary>
    [TestFixture]
    public class AssociationTestsModel : QuateZo.Tests.BaseTest
    {
        /// <summary>
        /// Passes as long as every service call succeeds and each response carries at least one
        /// created item, because Items[0] throws on an empty list; nothing is asserted.
        /// </summary>
        [Test]
        public void AggregatedEntitiesResponse()
        {
            // Unlike the other two tests, this one opens no transaction scope around the client.
            using (var client = new TestServiceClient())
            {
                //Create aggregated entities response - that's how we get back new aggregated entities
                var newRootEntity = new RootEntityCreateDataContract();

                // Each call is a separate round trip creating one entity, so these three lines
                // yield three distinct aggregated entities.
                var newAggAssociation = CreateAggregatedEntity(client).CreatedEntities.Items[0];
                var newAggComposition = CreateAggregatedEntity(client).CreatedEntities.Items[0];
                var newAggListAssociation = CreateAggregatedEntity(client).CreatedEntities.Items[0];

                // The first aggregated entity is referenced twice, as the simple aggregation and
                // as the first entry of the list aggregation.
                newRootEntity.SimpleAggregationId = newAggAssociation.Id;
                newRootEntity.ListAggregationIds = new AggregationListDataContract();
                // New ids go into NewAggregationIds; the list ends up holding all three ids,
                // first, second and third in creation order.
                newRootEntity.ListAggregationIds.NewAggregationIds = new CustomList<System.Int64>();
                newRootEntity.ListAggregationIds.NewAggregationIds.Add(newAggAssociation.Id);
                newRootEntity.ListAggregationIds.NewAggregationIds.Add(newAggComposition.Id);
                newRootEntity.ListAggregationIds.NewAggregationIds.Add(newAggListAssociation.Id);

                //Create root
                CUDRootEntityRequestMessage cudCreateRE = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                // The wrapper and its Items list are both created before Add is called, the same
                // pattern used for every request in this class.
                cudCreateRE.EntitiesToCreate = new CustomListDataContract<RootEntityCreateDataContract>
                {
                    Items = new CustomList<RootEntityCreateDataContract>()
                };
                cudCreateRE.EntitiesToCreate.Add(newRootEntity);
                // Only EntitiesToCreate is set, so this CUD call performs a create alone and
                // returns the result in CreatedEntities.
                CUDRootEntityResponseMessage returnvalue = client.CUDRootEntity(cudCreateRE);

                RootEntityDataContract createdRootEntity = returnvalue.CreatedEntities.Items[0];
            }
        }

        /// <summary>
        /// Walks one root entity through create, re-read, clearing its list aggregation, update,
        /// re-read and delete, with a second root created and updated in between.
        /// </summary>
        [Test]
        public void ListAggregation()
        {
            using (BaseEntity.CreateTransactionScope())
            {
                using (TestServiceClient client = new TestServiceClient())
                {
                    //Create object - aggregate entities first
                    var newRootEntity = new RootEntityCreateDataContract();

                    // itemId_1 becomes the simple aggregation; itemId_2 and itemId_3 become the
                    // two list entries.
                    long itemId_1 = CreateAggregatedEntity(client).CreatedEntities.Items[0].Id;
                    long itemId_2 = CreateAggregatedEntity(client).CreatedEntities.Items[0].Id;
                    long itemId_3 = CreateAggregatedEntity(client).CreatedEntities.Items[0].Id;

                    newRootEntity.SimpleAggregationId = itemId_1;
                    newRootEntity.ListAggregationIds = new AggregationListDataContract();
                    newRootEntity.ListAggregationIds.NewAggregationIds = new CustomList<System.Int64>();
                    newRootEntity.ListAggregationIds.NewAggregationIds.Add(itemId_2);
                    newRootEntity.ListAggregationIds.NewAggregationIds.Add(itemId_3);

                    //Validate
                    newRootEntity.ListAggregationIds.ExistingAggregationIds = new CustomList<System.Int64>();
                    // ExistingAggregationIds is filled with the same two ids as NewAggregationIds,
                    // so the contract lists each id in both collections before it is sent.
                    newRootEntity.ListAggregationIds.ExistingAggregationIds.Add(itemId_2);
                    newRootEntity.ListAggregationIds.ExistingAggregationIds.Add(itemId_3);

                    // Checks only the request contract built locally; no service call has happened
                    // yet.
                    Assert.AreEqual(2, newRootEntity.ListAggregationIds.NewAggregationIds.Count, "ListAggregation has two items.");

                    CUDRootEntityRequestMessage cudCreateRE = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                    cudCreateRE.EntitiesToCreate = new CustomListDataContract<RootEntityCreateDataContract>
                    {
                        Items = new CustomList<RootEntityCreateDataContract>()
                    };
                    cudCreateRE.EntitiesToCreate.Add(newRootEntity);
                    CUDRootEntityResponseMessage returnvalue = client.CUDRootEntity(cudCreateRE);
                    RootEntityDataContract createdRootEntity = returnvalue.CreatedEntities.Items[0];
                    // The service's answer reports the two list ids as existing, which the later
                    // First/Last assertions check for order too.
                    Assert.AreEqual(2, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Count, "ListAggregation has two items.");

                    //Set Aggregation
                    RootEntityCreateDataContract newrootEntity2 = new RootEntityCreateDataContract();
                    // Two fresh aggregated entities for the second root's list, while its simple
                    // aggregation reuses itemId_1, so both roots point at the same entity in that
                    // slot.
                    long itemId2_1 = CreateAggregatedEntity(client).CreatedEntities.Items[0].Id;
                    long itemId2_2 = CreateAggregatedEntity(client).CreatedEntities.Items[0].Id;

                    newrootEntity2.SimpleAggregationId = itemId_1;
                    newrootEntity2.ListAggregationIds = new AggregationListDataContract();
                    newrootEntity2.ListAggregationIds.NewAggregationIds = new CustomList<System.Int64>();
                    newrootEntity2.ListAggregationIds.NewAggregationIds.Add(itemId2_1);
                    newrootEntity2.ListAggregationIds.NewAggregationIds.Add(itemId2_2);
                    newrootEntity2.ListAggregationIds.ExistingAggregationIds = new CustomList<System.Int64>();
                    newrootEntity2.ListAggregationIds.ExistingAggregationIds.Add(itemId2_1);
                    newrootEntity2.ListAggregationIds.ExistingAggregationIds.Add(itemId2_2);

                    // Despite the variable name, this is another create request, identical in
                    // shape to the first one.
                    CUDRootEntityRequestMessage cudSetAggregationRe = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                    cudSetAggregationRe.EntitiesToCreate = new CustomListDataContract<RootEntityCreateDataContract>
                    {
                        Items = new CustomList<RootEntityCreateDataContract>()
                    };
                    cudSetAggregationRe.EntitiesToCreate.Add(newrootEntity2);
                    CUDRootEntityResponseMessage returnValue2 = client.CUDRootEntity(cudSetAggregationRe);
                    RootEntityDataContract createdRootEntity2 = returnValue2.CreatedEntities.Items[0];


                    //Update RootEntity
                    CUDRootEntityRequestMessage cudUpdateRe = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                    cudUpdateRe.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>
                    {
                        Items = new CustomList<RootEntityUpdateDataContract>()
                    };
                    // Every field of the returned contract is copied into the update contract,
                    // including VersionNumber from the latest response, so the update resends the
                    // entity's current state unchanged.
                    cudUpdateRe.EntitiesToUpdate.Add(new RootEntityUpdateDataContract
                    {
                        Id = createdRootEntity2.Id,
                        ListAggregationIds = createdRootEntity2.ListAggregationIds,
                        ListComposition = createdRootEntity2.ListComposition,
                        ListNullableAggregationIds = createdRootEntity2.ListNullableAggregationIds,
                        ListNullableComposition = createdRootEntity2.ListNullableComposition,
                        Name = createdRootEntity2.Name,
                        SimpleAggregationId = createdRootEntity2.SimpleAggregationId,
                        SimpleComposition = createdRootEntity2.SimpleComposition,
                        SimpleNullableAggregationId = createdRootEntity2.SimpleNullableAggregationId,
                        SimpleNullableComposition = createdRootEntity2.SimpleNullableComposition,
                        VersionNumber = createdRootEntity2.VersionNumber
                    });
                    CUDRootEntityResponseMessage returnValue1 = client.CUDRootEntity(cudUpdateRe);
                    // createdRootEntity2 now holds the updated entity, so the assertions below on
                    // it check the update result rather than the create result.
                    createdRootEntity2 = returnValue1.UpdatedEntities.Items[0];

                    //Assertions
                    Assert.IsNotNull(newRootEntity.ListAggregationIds, "List aggregation ids should be in sync with objects");
                    Assert.IsNotNull(createdRootEntity.ListAggregationIds, "List aggregation ids should be in sync with objects");

                    // Assertions on newRootEntity and newrootEntity2 look at the request
                    // contracts; those on createdRootEntity and createdRootEntity2 look at what
                    // the service returned.
                    Assert.AreEqual(2, newRootEntity.ListAggregationIds.NewAggregationIds.Count);
                    Assert.AreEqual(2, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Count);

                    // First and Last pin the order: itemId_2 must come before itemId_3 in both the
                    // request and the response.
                    Assert.AreEqual(itemId_2, newRootEntity.ListAggregationIds.NewAggregationIds.First());
                    Assert.AreEqual(itemId_3, newRootEntity.ListAggregationIds.NewAggregationIds.Last());
                    Assert.AreEqual(itemId_2, createdRootEntity.ListAggregationIds.ExistingAggregationIds.First());
                    Assert.AreEqual(itemId_3, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Last());

                    Assert.AreEqual(2, newrootEntity2.ListAggregationIds.NewAggregationIds.Count);
                    Assert.AreEqual(2, createdRootEntity2.ListAggregationIds.ExistingAggregationIds.Count);

                    Assert.AreEqual(itemId2_1, newrootEntity2.ListAggregationIds.NewAggregationIds.First());
                    Assert.AreEqual(itemId2_2, newrootEntity2.ListAggregationIds.NewAggregationIds.Last());
                    Assert.AreEqual(itemId2_1, createdRootEntity2.ListAggregationIds.ExistingAggregationIds.First());
                    Assert.AreEqual(itemId2_2, createdRootEntity2.ListAggregationIds.ExistingAggregationIds.Last());



                    //GetById
                    RootEntityGetByIdRequestMessage requestGetById = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo());
                    // Re-reads the first root from the service so the next assertions see stored
                    // data rather than the create response.
                    requestGetById.Id = createdRootEntity.Id;
                    RootEntityGetByIdResponseMessage responseGetById = client.RootEntityGetById(requestGetById);
                    createdRootEntity = responseGetById.QueryResult;
                    Assert.IsNotNull(createdRootEntity.ListAggregationIds,
                        "The list of aggregationIds must not be null because it has 2 values.");
                    Assert.AreEqual(2, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Count, "ListAggregation has two items.");
                    Assert.AreEqual(itemId_2, createdRootEntity.ListAggregationIds.ExistingAggregationIds.First());
                    Assert.AreEqual(itemId_3, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Last());

                    //Update - clear
                    createdRootEntity.ListAggregationIds.DeletedAggregationIds = new CustomList<long>();
                    // Clearing is expressed by moving every existing id into DeletedAggregationIds
                    // and then emptying ExistingAggregationIds; AddRange must run before Clear,
                    // otherwise nothing would be copied into the deleted list.
                    createdRootEntity.ListAggregationIds.DeletedAggregationIds.AddRange(createdRootEntity.ListAggregationIds.ExistingAggregationIds);
                    createdRootEntity.ListAggregationIds.ExistingAggregationIds.Clear();
                    // Both counts are checked locally before sending: 0 existing and 2 deleted,
                    // the two ids itemId_2 and itemId_3.
                    Assert.AreEqual(0, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Count,
                        "After clear the collection of aggregations must be empty.");
                    Assert.AreEqual(2, createdRootEntity.ListAggregationIds.DeletedAggregationIds.Count,
                        "After clear the collection of aggregations deleted items must have all items.");

                    //Update
                    cudUpdateRe = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                    cudUpdateRe.EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract>
                    {
                        Items = new CustomList<RootEntityUpdateDataContract>()
                    };
                    // The update carries the modified ListAggregationIds with its deleted ids; all
                    // other fields are resent as read.
                    cudUpdateRe.EntitiesToUpdate.Add(new RootEntityUpdateDataContract
                    {
                        Id = createdRootEntity.Id,
                        ListAggregationIds = createdRootEntity.ListAggregationIds,
                        ListComposition = createdRootEntity.ListComposition,
                        ListNullableAggregationIds = createdRootEntity.ListNullableAggregationIds,
                        ListNullableComposition = createdRootEntity.ListNullableComposition,
                        Name = createdRootEntity.Name,
                        SimpleAggregationId = createdRootEntity.SimpleAggregationId,
                        SimpleComposition = createdRootEntity.SimpleComposition,
                        SimpleNullableAggregationId = createdRootEntity.SimpleNullableAggregationId,
                        SimpleNullableComposition = createdRootEntity.SimpleNullableComposition,
                        VersionNumber = createdRootEntity.VersionNumber
                    });
                    returnvalue = client.CUDRootEntity(cudUpdateRe);
                    createdRootEntity = returnvalue.UpdatedEntities.Items[0];
                    // The update response must already show the list as empty.
                    Assert.AreEqual(0, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Count,
                        "After clear the collection of aggregations must be empty.");

                    // A fresh get-by-id confirms the cleared list is what the service now returns,
                    // not only what the update echoed.
                    requestGetById = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo());
                    requestGetById.Id = createdRootEntity.Id;
                    responseGetById = client.RootEntityGetById(requestGetById);
                    createdRootEntity = responseGetById.QueryResult;

                    Assert.AreEqual(0, createdRootEntity.ListAggregationIds.ExistingAggregationIds.Count,
                        "After clear the collection of aggregations must be empty.");

                    //Delete
                    cudUpdateRe = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                    // A delete request carries only entity ids, not contracts.
                    cudUpdateRe.EntitiesToDelete = new CustomListDataContract<long>
                    {
                        Items = new CustomList<long>()
                    };

                    cudUpdateRe.EntitiesToDelete.Add(createdRootEntity.Id);

                    // The delete response is assigned but not checked; the following read decides
                    // the outcome.
                    returnvalue = client.CUDRootEntity(cudUpdateRe);

                    requestGetById = new RootEntityGetByIdRequestMessage(MDARequestMessageInfo());
                    requestGetById.Id = createdRootEntity.Id;
                    responseGetById = client.RootEntityGetById(requestGetById);
                    createdRootEntity = responseGetById.QueryResult;

                    // After deletion the service is expected to answer get-by-id with a null
                    // QueryResult rather than fail.
                    Assert.IsNull(createdRootEntity, "The entity was deleted so it should be null.");
                }
            }
        }

        /// <summary>
        /// Creates two houses with opposite IsForSale values, sets both to true through one update
        /// request that takes a list of ids, then re-reads each house to check the stored value.
        /// </summary>
        [Test]
        public void NIEIdList()
        {
            using (BaseEntity.CreateTransactionScope())
            {
                using (TestServiceClient client = new TestServiceClient())
                {
                    // Create two new houses
                    HouseCreateDataContract cudCreateDataContract1 = new HouseCreateDataContract();
                    // house1 starts as for sale and house2 not, so the update changes only house2
                    // and house1 checks that a true value stays true.
                    cudCreateDataContract1.Name = "house1";
                    cudCreateDataContract1.IsForSale = true;

                    CUDHouseRequestMessage cudCreateRequest1 = new CUDHouseRequestMessage(MDARequestMessageInfo());
                    cudCreateRequest1.EntitiesToCreate = new CustomListDataContract<HouseCreateDataContract>
                    {
                        Items = new CustomList<HouseCreateDataContract>()
                    };

                    cudCreateRequest1.EntitiesToCreate.Add(cudCreateDataContract1);

                    // Each house is created by its own CUD request, so the two creates are
                    // separate round trips.
                    CUDHouseResponseMessage cudCreateResponse1 = client.CUDHouse(cudCreateRequest1);

                    HouseDataContract house1 = cudCreateResponse1.CreatedEntities.Items[0];

                    HouseCreateDataContract cudCreateDataContract2 = new HouseCreateDataContract();
                    cudCreateDataContract2.Name = "house2";
                    cudCreateDataContract2.IsForSale = false;

                    CUDHouseRequestMessage cudCreateRequest2 = new CUDHouseRequestMessage(MDARequestMessageInfo());
                    cudCreateRequest2.EntitiesToCreate = new CustomListDataContract<HouseCreateDataContract>
                    {
                        Items = new CustomList<HouseCreateDataContract>()
                    };

                    cudCreateRequest2.EntitiesToCreate.Add(cudCreateDataContract2);

                    CUDHouseResponseMessage cudCreateResponse2 = client.CUDHouse(cudCreateRequest2);

                    HouseDataContract house2 = cudCreateResponse2.CreatedEntities.Items[0];

                    // Validate that the created houses have the right values
                    Assert.IsTrue(house1.IsForSale.Value, "House1 IsForSale was set to true.");
                    Assert.IsFalse(house2.IsForSale.Value, "House2 IsForSale was set to false.");

                    // Update the houses
                    List<long> houseIdsToUpdate = new List<long>();
                    houseIdsToUpdate.Add(house1.Id);
                    houseIdsToUpdate.Add(house2.Id);

                    HouseUpdateHousesForSaleStatusRequestMessage updateRequest = new HouseUpdateHousesForSaleStatusRequestMessage(MDARequestMessageInfo());
                    updateRequest.Status = true;
                    // The two ids are wrapped in EntityIdListDataRecord, the form the status
                    // update request takes for its house list.
                    updateRequest.HousesIds = new EntityIdListDataRecord(houseIdsToUpdate);

                    // The update's response is discarded; success is judged only by the reads that
                    // follow.
                    client.HouseUpdateHousesForSaleStatus(updateRequest);

                    // Validate that the updates have worked
                    HouseGetByIdRequestMessage messageGetById = new HouseGetByIdRequestMessage(MDARequestMessageInfo());
                    messageGetById.Id = house1.Id;
                    HouseGetByIdResponseMessage responseGetById = client.HouseGetById(messageGetById);
                    house1 = responseGetById.QueryResult;

                    // A new request message is built for the second read instead of reusing the
                    // first.
                    messageGetById = new HouseGetByIdRequestMessage(MDARequestMessageInfo());
                    messageGetById.Id = house2.Id;
                    responseGetById = client.HouseGetById(messageGetById);
                    house2 = responseGetById.QueryResult;

                    Assert.IsTrue(house1.IsForSale.Value, "House1 IsForSale was set to true and should still be true.");
                    // This assertion carries the test: house2 must now be true after starting
                    // false.
                    Assert.IsTrue(house2.IsForSale.Value, "House2 IsForSale was set to false but the update should have updated it to true.");
                }
            }
        }

        /// <summary>
        /// Builds a create request with a single aggregated entity named "SampleAgg" and returns
        /// the service response unmodified; every call creates another entity under the same name,
        /// so callers tell them apart by the returned Id.
        /// </summary>
        private static CUDAggregatedEntityResponseMessage CreateAggregatedEntity(TestServiceClient client)
        {
            //Create test aggregated entity
            AggregatedEntityCreateDataContract newAgg = new AggregatedEntityCreateDataContract();
            newAgg.Name = "SampleAgg";

            CUDAggregatedEntityRequestMessage cudCreateAagg = new CUDAggregatedEntityRequestMessage(MDARequestMessageInfo());
            cudCreateAagg.EntitiesToCreate = new CustomListDataContract<AggregatedEntityCreateDataContract>();
            cudCreateAagg.EntitiesToCreate.Items = new CustomList<AggregatedEntityCreateDataContract>();
            cudCreateAagg.EntitiesToCreate.Add(newAgg);
            CUDAggregatedEntityResponseMessage returnValue = client.CUDAggregatedEntity(cudCreateAagg);
            return returnValue;
        }

        /// <summary>
        /// Creates a new RequestMessageInfo on every call from the CommonSettings application name,
        /// system company code and system user code; every request in this class is built with it.
        /// </summary>
        private static RequestMessageInfo MDARequestMessageInfo()
        {
            var message = new RequestMessageInfo
            {
                ApplicationName = CommonSettings.ApplicationName,
                CompanyCode = CommonSettings.SystemCompanyCode,
                UserCode = CommonSettings.SystemUserCode
            };

            return message;
        }
    }
}
