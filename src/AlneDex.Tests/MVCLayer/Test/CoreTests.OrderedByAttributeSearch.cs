/*
 * Clears every stored house, persists three for-sale houses whose names, room counts and ids all
 * rise from house1 to house3, then calls the houses-for-sale query seven times: once with no order
 * parameter and once for each order option. Because the three attributes rise together, every
 * ascending order must return house1, house2, house3 and every descending order the reverse, so
 * one data set checks all options. All calls share one service client, and the ids of the
 * persisted models are compared against the transformed query results.
 */
using System.Web;
using Vortal.CommonLibrary.MvcLib.Controllers;
using Vortal.CommonLibrary.MvcLib.Models;
using NUnit.Framework;
using System.Linq;
using MDAUnitTests.Services.Contracts.Test;
using MDAUnitTests.Mvc.Test.Models;

namespace AlneDex.Tests.MVCLayer.Test
{
    [TestFixture]
    public partial class CoreTests : QuateZo.Tests.BaseTest
    {
        #region [Tests Methods]

        [Test]
        public void OrderedByAttributeSearch()
        {
            // The client is disposed when the block ends, so every service call in the test must
            // stay inside it.
            using (var svc = new TestServiceClient())
            {
                // Fetching all houses first lets the test remove leftovers that would otherwise
                // take the first result positions; when QueryResult is null nothing is deleted and
                // the test goes on.
                var res = svc.HouseGetAll(new HouseGetAllRequestMessage(MDARequestMessageInfo()));
                if (res.QueryResult != null)
                {
                    // Select is lazy, so Transform runs for each item only as the foreach below
                    // enumerates it.
                    var qRes =
                        res.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));
                    // Deleting each existing house leaves only the three houses created below,
                    // which the fixed positions asserted later depend on.
                    foreach (var q in qRes)
                        q.Delete();
                }

                // All three houses set IsForSale to true so each can appear in the houses-for-sale
                // results; rooms go 1, 2, 3 in the same order as the names.
                var data1 = new HouseModel();
                data1.Name.Value = "house1";
                data1.NumberOfRooms.Value = 1;
                data1.IsForSale.Value = true;

                var data2 = new HouseModel();
                data2.Name.Value = "house2";
                data2.NumberOfRooms.Value = 2;
                data2.IsForSale.Value = true;

                var data3 = new HouseModel();
                data3.Name.Value = "house3";
                data3.NumberOfRooms.Value = 3;
                data3.IsForSale.Value = true;

                // Persist order matters: the IdAsc check expects house1 to have the smallest id,
                // so ids must be assigned in the order the houses are saved.
                data1.Persist();
                data2.Persist();
                data3.Persist();

                var reqMsg = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                // The window from 1 to 10 is wide enough to hold all three houses.
                reqMsg.StartIdx = 1;
                reqMsg.EndIdx = 10;

                var resMsg = svc.HousesForSale(reqMsg);

                // This sequence is also lazy, so each ElementAt call below enumerates and
                // transforms the items again from the start.
                var resMsg1Models =
                        resMsg.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));

                // With OrderParam left unset, the expected default is rooms descending: 3 rooms,
                // then 2, then 1.
                Assert.AreEqual(resMsg1Models.ElementAt(0).Id.Value, data3.Id.Value,"Order By NumberOfRooms DESC was default. house3 should be first");
                Assert.AreEqual(resMsg1Models.ElementAt(1).Id.Value, data2.Id.Value,"Order By NumberOfRooms DESC was default. house2 should be second");
                Assert.AreEqual(resMsg1Models.ElementAt(2).Id.Value, data1.Id.Value,"Order By NumberOfRooms DESC was default. house1 should be third");

                // A fresh request is built for each query, so only the order parameter differs
                // from the first call.
                reqMsg = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                reqMsg.StartIdx = 1;
                reqMsg.EndIdx = 10;
                reqMsg.OrderParam = HousesForSaleOrderParamDataContract.IdAsc;

                resMsg = svc.HousesForSale(reqMsg);

                var resMsg2Models =
                        resMsg.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));

                // Id ascending must match persist order, house1 first.
                Assert.AreEqual(resMsg2Models.ElementAt(0).Id.Value, data1.Id.Value,"Order By Id ASC. house1 should be first");
                Assert.AreEqual(resMsg2Models.ElementAt(1).Id.Value, data2.Id.Value,"Order By Id ASC. house2 should be second");
                Assert.AreEqual(resMsg2Models.ElementAt(2).Id.Value, data3.Id.Value,"Order By Id ASC. house3 should be third");

                reqMsg = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                reqMsg.StartIdx = 1;
                reqMsg.EndIdx = 10;
                reqMsg.OrderParam = HousesForSaleOrderParamDataContract.IdDesc;

                resMsg = svc.HousesForSale(reqMsg);

                var resMsg3Models =
                        resMsg.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));

                Assert.AreEqual(resMsg3Models.ElementAt(0).Id.Value, data3.Id.Value,"Order By Id DESC. house3 should be first");
                Assert.AreEqual(resMsg3Models.ElementAt(1).Id.Value, data2.Id.Value,"Order By Id DESC. house2 should be second");
                Assert.AreEqual(resMsg3Models.ElementAt(2).Id.Value, data1.Id.Value,"Order By Id DESC. house1 should be third");

                reqMsg = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                reqMsg.StartIdx = 1;
                reqMsg.EndIdx = 10;
                // Ordinal name order puts "house1" before "house2" before "house3", the same order
                // as the room counts.
                reqMsg.OrderParam = HousesForSaleOrderParamDataContract.NameAsc;

                resMsg = svc.HousesForSale(reqMsg);

                var resMsg4Models =
                        resMsg.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));

                Assert.AreEqual(resMsg4Models.ElementAt(0).Id.Value, data1.Id.Value,"Order By Name ASC. house1 should be first");
                Assert.AreEqual(resMsg4Models.ElementAt(1).Id.Value, data2.Id.Value,"Order By Name ASC. house2 should be second");
                Assert.AreEqual(resMsg4Models.ElementAt(2).Id.Value, data3.Id.Value,"Order By Name ASC. house3 should be third");

                reqMsg = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                reqMsg.StartIdx = 1;
                reqMsg.EndIdx = 10;
                reqMsg.OrderParam = HousesForSaleOrderParamDataContract.NameDesc;

                resMsg = svc.HousesForSale(reqMsg);

                var resMsg5Models =
                        resMsg.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));

                Assert.AreEqual(resMsg5Models.ElementAt(0).Id.Value, data3.Id.Value,"Order By Name DESC. house3 should be first");
                Assert.AreEqual(resMsg5Models.ElementAt(1).Id.Value, data2.Id.Value,"Order By Name DESC. house2 should be second");
                Assert.AreEqual(resMsg5Models.ElementAt(2).Id.Value, data1.Id.Value,"Order By Name DESC. house1 should be third");

                reqMsg = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                reqMsg.StartIdx = 1;
                reqMsg.EndIdx = 10;
                // Rooms ascending gives 1, 2, 3, so the expected order matches the Id and Name
                // ascending checks.
                reqMsg.OrderParam = HousesForSaleOrderParamDataContract.NumberOfRoomsAsc;

                resMsg = svc.HousesForSale(reqMsg);

                var resMsg6Models =
                        resMsg.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));

                Assert.AreEqual(resMsg6Models.ElementAt(0).Id.Value, data1.Id.Value,"Order By NumberOfRooms ASC. house1 should be first");
                Assert.AreEqual(resMsg6Models.ElementAt(1).Id.Value, data2.Id.Value,"Order By NumberOfRooms ASC. house2 should be second");
                Assert.AreEqual(resMsg6Models.ElementAt(2).Id.Value, data3.Id.Value,"Order By NumberOfRooms ASC. house3 should be third");

                reqMsg = new HousesForSaleRequestMessage(MDARequestMessageInfo());
                reqMsg.StartIdx = 1;
                reqMsg.EndIdx = 10;
                // Rooms descending should reproduce the order already expected from the default
                // request.
                reqMsg.OrderParam = HousesForSaleOrderParamDataContract.NumberOfRoomsDesc;

                resMsg = svc.HousesForSale(reqMsg);

                var resMsg7Models =
                        resMsg.QueryResult.Items.Select(
                            h =>
                                TestModelsAdapter.Transform(null, h));

                Assert.AreEqual(resMsg7Models.ElementAt(0).Id.Value, data3.Id.Value,"Order By NumberOfRooms DESC. house3 should be first");
                Assert.AreEqual(resMsg7Models.ElementAt(1).Id.Value, data2.Id.Value,"Order By NumberOfRooms DESC. house2 should be second");
                Assert.AreEqual(resMsg7Models.ElementAt(2).Id.Value, data1.Id.Value,"Order By NumberOfRooms DESC. house1 should be third");
            }
        }
        #endregion
    }
}
