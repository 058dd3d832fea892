/*
 * Declares the TestService's operations as methods that each take one request message and return
 * the response message of the matching name. TestServiceClient implements it by forwarding every
 * method to the service.
 */
using MDAUnitTests.Services.Contracts.Test;

namespace MDAUnitTests.Services.Contracts
{
    /// <summary>The operations of the TestService, as the service and its client both offer them.</summary>
    public interface ITestService
    {
        /// <summary>
        /// The CUD operations take an entity's create and update contracts and answer with that
        /// entity's full contract, which includes its audit fields.
        /// </summary>
        CUDAggregatedEntityResponseMessage CUDAggregatedEntity(CUDAggregatedEntityRequestMessage request);
        CUDRootEntityResponseMessage CUDRootEntity(CUDRootEntityRequestMessage request);
        CUDHouseResponseMessage CUDHouse(CUDHouseRequestMessage request);
        CUDHusbandResponseMessage CUDHusband(CUDHusbandRequestMessage request);
        CUDWifeResponseMessage CUDWife(CUDWifeRequestMessage request);
        CUDSampleEntityResponseMessage CUDSampleEntity(CUDSampleEntityRequestMessage request);
        CUDNonPersistedAttributesEntityResponseMessage CUDNonPersistedAttributesEntity(CUDNonPersistedAttributesEntityRequestMessage request);
        /// <summary>
        /// The GetById and GetAll queries answer a QueryResponseMessage. It holds a single contract
        /// for GetById and a CustomListDataContract for GetAll.
        /// </summary>
        NonPersistedAttributesEntityGetByIdResponseMessage NonPersistedAttributesEntityGetById(NonPersistedAttributesEntityGetByIdRequestMessage request);
        RootEntityGetAllResponseMessage RootEntityGetAll(RootEntityGetAllRequestMessage request);
        RootEntityGetByIdResponseMessage RootEntityGetById(RootEntityGetByIdRequestMessage request);
        ChildEntityListGetAllResponseMessage ChildEntityListGetAll(ChildEntityListGetAllRequestMessage request);
        GrandChildListEntityGetAllResponseMessage GrandChildListEntityGetAll(GrandChildListEntityGetAllRequestMessage request);
        HouseGetAllResponseMessage HouseGetAll(HouseGetAllRequestMessage request);
        HouseGetByIdResponseMessage HouseGetById(HouseGetByIdRequestMessage request);
        SampleEntityGetAllResponseMessage SampleEntityGetAll(SampleEntityGetAllRequestMessage request);
        /// <summary>
        /// HousesForSale filters, orders and pages its rows through the fields of its request.
        /// </summary>
        HousesForSaleResponseMessage HousesForSale(HousesForSaleRequestMessage request);
        /// <summary>
        /// This operation sends a list of house ids with one status value, and its response carries
        /// no data of its own.
        /// </summary>
        HouseUpdateHousesForSaleStatusResponseMessage HouseUpdateHousesForSaleStatus(HouseUpdateHousesForSaleStatusRequestMessage request);
        SampleQuerySingleResponseMessage SampleQuerySingle(SampleQuerySingleRequestMessage request);
        /// <summary>
        /// The answer lists contracts typed by ITestEntityDataContract, so it can mix root and
        /// aggregated entities.
        /// </summary>
        GetITestEntitiesResponseMessage GetITestEntities(GetITestEntitiesRequestMessage request);
        /// <summary>
        /// Its request is the only one built from a BusinessTransaction rather than a
        /// RequestMessageInfo.
        /// </summary>
        SaveRootEntityResponseMessage SaveRootEntity(SaveRootEntityRequestMessage request);
    }
}
