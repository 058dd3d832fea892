/*
 * An integration test that runs a full cycle against the house service through a test client. It
 * deletes every stored house, creates ten houses with chosen room counts and sale flags, runs the
 * houses-for-sale query with exact and minimum room filters, turns one result into a model, and
 * deletes the houses it created. All steps share the service's stored data, so they must run in
 * this order, and every expected count assumes the ten created houses are the only ones stored.
 */
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.SOA;

namespace AlneDex.Tests.MVCLayer.Test {

    [TestFixture]
    public partial class CoreTests: QuateZo.Tests.BaseTest
    {
        [Test]
        public void QueryResultSet()
        {
            // The using block disposes the client when the test ends, including when a failed
            // assertion throws out of it.
            using( TestServiceClient tsc = new TestServiceClient())
            {

                // make sure collection is empty
                CUDHouseRequestMessage request = new CUDHouseRequestMessage( MDARequestMessageInfo());
                // The test reads a null QueryResult as an empty store, and only builds a delete
                // request when the result is non-null.
                var response = tsc.HouseGetAll( new HouseGetAllRequestMessage( MDARequestMessageInfo()) );
                if( response.QueryResult != null)
                {
                    request.EntitiesToDelete = new CustomListDataContract<long>();
                    // Every existing Id goes into one CUD request, so a single call clears the
                    // store, including houses left by an earlier run that stopped before its
                    // cleanup.
                    request.EntitiesToDelete.Items = new CustomList<long>( response.QueryResult.Items.Select( h => h.Id));
                    tsc.CUDHouse( request);
                }
                // This passes only if the service returns a null QueryResult, not an empty list,
                // once no houses remain.
                Assert.IsNull( tsc.HouseGetAll( new HouseGetAllRequestMessage( MDARequestMessageInfo())).QueryResult);

                // fill collection with some mock items - not using a loop to leave room for tweaking inputs
                HouseModel house1 = new HouseModel();
                house1.Name.Value = "house1";
                // Each house is built 100 days further back than the one before, so build dates
                // run from 100 to 1000 days before now.
                house1.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 100));
                house1.IsForSale.Value = true;
                // Room counts come in pairs (1,1,2,2,3,3,4,4,5,5) across houses 1 to 10, so each
                // exact room query can match two houses before the sale flag is applied.
                house1.NumberOfRooms.Value = 1;
                house1.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house2 = new HouseModel();
                house2.Name.Value = "house2";
                house2.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 200));
                house2.IsForSale.Value = true;
                house2.NumberOfRooms.Value = 1;
                house2.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house3 = new HouseModel();
                house3.Name.Value = "house3";
                house3.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 300));
                house3.IsForSale.Value = true;
                house3.NumberOfRooms.Value = 2;
                house3.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house4 = new HouseModel();
                house4.Name.Value = "house4";
                house4.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 400));
                house4.IsForSale.Value = true;
                house4.NumberOfRooms.Value = 2;
                house4.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house5 = new HouseModel();
                house5.Name.Value = "house5";
                house5.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 500));
                house5.IsForSale.Value = true;
                house5.NumberOfRooms.Value = 3;
                house5.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house6 = new HouseModel();
                house6.Name.Value = "house6";
                house6.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 600));
                house6.IsForSale.Value = true;
                house6.NumberOfRooms.Value = 3;
                house6.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house7 = new HouseModel();
                house7.Name.Value = "house7";
                house7.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 700));
                house7.IsForSale.Value = true;
                house7.NumberOfRooms.Value = 4;
                house7.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house8 = new HouseModel();
                house8.Name.Value = "house8";
                house8.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 800));
                // Houses 8, 9 and 10 are the only ones not for sale, so they never appear in the
                // houses-for-sale results below.
                house8.IsForSale.Value = false;
                house8.NumberOfRooms.Value = 4;
                house8.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house9 = new HouseModel();
                house9.Name.Value = "house9";
                house9.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 900));
                house9.IsForSale.Value = false;
                house9.NumberOfRooms.Value = 5;
                house9.ViewDescription.Value = "A marvelous view over the ocean.";

                HouseModel house10 = new HouseModel();
                house10.Name.Value = "house10";
                house10.BuildDate.Value = DateTime.UtcNow.Subtract( TimeSpan.FromDays( 1000));
                house10.IsForSale.Value = false;
                house10.NumberOfRooms.Value = 5;
                house10.ViewDescription.Value = "A marvelous view over the ocean.";

                // fill up the collection with model data
                request = new CUDHouseRequestMessage( MDARequestMessageInfo());
                request.EntitiesToCreate = new CustomListDataContract<HouseCreateDataContract>();
                // Items is given an empty list before any Add call on the contract.
                request.EntitiesToCreate.Items = new CustomList<HouseCreateDataContract>();
                request.EntitiesToCreate.Add( house1.TransformToCreate());
                request.EntitiesToCreate.Add( house2.TransformToCreate());
                request.EntitiesToCreate.Add( house3.TransformToCreate());
                request.EntitiesToCreate.Add( house4.TransformToCreate());
                request.EntitiesToCreate.Add( house5.TransformToCreate());
                request.EntitiesToCreate.Add( house6.TransformToCreate());
                request.EntitiesToCreate.Add( house7.TransformToCreate());
                request.EntitiesToCreate.Add( house8.TransformToCreate());
                request.EntitiesToCreate.Add( house9.TransformToCreate());
                request.EntitiesToCreate.Add( house10.TransformToCreate());
                var cudResponse = tsc.CUDHouse( request);
                // The created Ids are kept so the final cleanup deletes only the houses this test
                // made.
                List<long> houseIdToDelete = cudResponse.CreatedEntities.Items.Select( ent => ent.Id).ToList();
                Assert.AreEqual( 10, cudResponse.CreatedEntities.Count);

                // query for houses for sale with 3 rooms
                HousesForSaleRequestMessage queryRequest = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                // With three rooms, houses 5 and 6 match and both are for sale, so two results are
                // expected.
                queryRequest.NumberOfRooms = 3;
                var queryResponse = tsc.HousesForSale( queryRequest);
                Assert.AreEqual( 2, queryResponse.QueryResult.Count);
                Assert.IsNotNull( queryResponse.QueryResult.Items.SingleOrDefault( h=> h.Name == "house5"));
                Assert.IsNotNull( queryResponse.QueryResult.Items.SingleOrDefault( h=> h.Name == "house6"));
                // House 7 has four rooms, which shows the exact room filter leaves it out.
                Assert.IsNull( queryResponse.QueryResult.Items.SingleOrDefault( h => h.Name == "house7"));
                // transform to model
                HousesForSaleQueryResultSetModel hfsqrs = TestModelsAdapter.Transform( null, queryResponse.QueryResult.Items.SingleOrDefault( h=> h.Name == "house5"));
                // The model's Id is read through two Value properties, and it must equal the Id
                // the create call returned for house5, so the query and the create refer to the
                // same record.
                Assert.AreEqual( hfsqrs.Id.Value.Value, cudResponse.CreatedEntities.Items.SingleOrDefault(ent => ent.Name == "house5").Id);
                Assert.AreEqual( hfsqrs.Name.Value, "house5");
                Assert.AreEqual( hfsqrs.NumberOfRooms.Value, 3);

                // query for houses with 4 rooms
                queryRequest = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                // Houses 7 and 8 both have four rooms, but house 8 is not for sale, so only one
                // result is expected.
                queryRequest.NumberOfRooms = 4;
                queryResponse = tsc.HousesForSale( queryRequest);
                Assert.AreEqual( 1, queryResponse.QueryResult.Count);
                Assert.IsNotNull( queryResponse.QueryResult.Items.SingleOrDefault( h=> h.Name == "house7"));
                Assert.IsNull( queryResponse.QueryResult.Items.SingleOrDefault( h => h.Name == "house8"));

                // query for houses with 1 or more rooms
                queryRequest = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                // All ten houses have at least one room, so this filter alone keeps every house,
                // and the sale flag cuts the result to houses 1 to 7.
                queryRequest.MinimumNumberOfRooms = 1;
                queryResponse = tsc.HousesForSale( queryRequest);
                Assert.AreEqual( 7, queryResponse.QueryResult.Count);
                Assert.IsNotNull( queryResponse.QueryResult.Items.SingleOrDefault( h=> h.Name == "house7"));
                // House 8 passes the room minimum but is still absent, which shows the sale filter
                // still applies when a minimum is given.
                Assert.IsNull( queryResponse.QueryResult.Items.SingleOrDefault( h => h.Name == "house8"));

                // clean up
                request = new CUDHouseRequestMessage( MDARequestMessageInfo());
                // The delete request is built from the Ids captured at creation. If an assertion
                // fails earlier, this step does not run, and the next run's opening delete removes
                // those houses.
                request.EntitiesToDelete = new CustomListDataContract<long>{ Items = new CustomList<long>(houseIdToDelete)};
                tsc.CUDHouse( request);
            }
        }
    }
}
