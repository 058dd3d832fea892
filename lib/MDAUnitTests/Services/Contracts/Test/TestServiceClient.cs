/*
 * Implements ITestService by forwarding each operation to a TestService instance through
 * ServiceClientBase.Call. Each method passes the request to Call together with a lambda that calls
 * the service method of the same name on the instance it receives. TestModelsAdapter creates one
 * of these clients per call in a using block, so ServiceClientBase must implement IDisposable.
 */
using Vortal.CommonLibrary.SOA;
using MDAUnitTests.Services;

namespace MDAUnitTests.Services.Contracts.Test
{
    /// <summary>The client of the TestService, which runs in this process.</summary>
    public class TestServiceClient : ServiceClientBase<TestService>, ITestService
    {
        /// <summary>
        /// Name returns TestService.ServiceName, so the client and the service share one value.
        /// </summary>
        protected override string Name => TestService.ServiceName;

        /// <summary>
        /// Call takes the request and a lambda over the service instance s. The lambda's return
        /// type fixes the response type Call returns, so each method's response type matches the
        /// service method it wraps.
        /// </summary>
        public CUDAggregatedEntityResponseMessage CUDAggregatedEntity(CUDAggregatedEntityRequestMessage request) => Call(request, s => s.CUDAggregatedEntity(request));
        public CUDRootEntityResponseMessage CUDRootEntity(CUDRootEntityRequestMessage request) => Call(request, s => s.CUDRootEntity(request));
        public CUDHouseResponseMessage CUDHouse(CUDHouseRequestMessage request) => Call(request, s => s.CUDHouse(request));
        public CUDHusbandResponseMessage CUDHusband(CUDHusbandRequestMessage request) => Call(request, s => s.CUDHusband(request));
        public CUDWifeResponseMessage CUDWife(CUDWifeRequestMessage request) => Call(request, s => s.CUDWife(request));
        public CUDSampleEntityResponseMessage CUDSampleEntity(CUDSampleEntityRequestMessage request) => Call(request, s => s.CUDSampleEntity(request));
        public CUDNonPersistedAttributesEntityResponseMessage CUDNonPersistedAttributesEntity(CUDNonPersistedAttributesEntityRequestMessage request) => Call(request, s => s.CUDNonPersistedAttributesEntity(request));
        public NonPersistedAttributesEntityGetByIdResponseMessage NonPersistedAttributesEntityGetById(NonPersistedAttributesEntityGetByIdRequestMessage request) => Call(request, s => s.NonPersistedAttributesEntityGetById(request));
        public RootEntityGetAllResponseMessage RootEntityGetAll(RootEntityGetAllRequestMessage request) => Call(request, s => s.RootEntityGetAll(request));
        public RootEntityGetByIdResponseMessage RootEntityGetById(RootEntityGetByIdRequestMessage request) => Call(request, s => s.RootEntityGetById(request));
        public ChildEntityListGetAllResponseMessage ChildEntityListGetAll(ChildEntityListGetAllRequestMessage request) => Call(request, s => s.ChildEntityListGetAll(request));
        public GrandChildListEntityGetAllResponseMessage GrandChildListEntityGetAll(GrandChildListEntityGetAllRequestMessage request) => Call(request, s => s.GrandChildListEntityGetAll(request));
        public HouseGetAllResponseMessage HouseGetAll(HouseGetAllRequestMessage request) => Call(request, s => s.HouseGetAll(request));
        public HouseGetByIdResponseMessage HouseGetById(HouseGetByIdRequestMessage request) => Call(request, s => s.HouseGetById(request));
        public SampleEntityGetAllResponseMessage SampleEntityGetAll(SampleEntityGetAllRequestMessage request) => Call(request, s => s.SampleEntityGetAll(request));
        public HousesForSaleResponseMessage HousesForSale(HousesForSaleRequestMessage request) => Call(request, s => s.HousesForSale(request));
        public HouseUpdateHousesForSaleStatusResponseMessage HouseUpdateHousesForSaleStatus(HouseUpdateHousesForSaleStatusRequestMessage request) => Call(request, s => s.HouseUpdateHousesForSaleStatus(request));
        public SampleQuerySingleResponseMessage SampleQuerySingle(SampleQuerySingleRequestMessage request) => Call(request, s => s.SampleQuerySingle(request));
        public GetITestEntitiesResponseMessage GetITestEntities(GetITestEntitiesRequestMessage request) => Call(request, s => s.GetITestEntities(request));
        /// <summary>
        /// Because the class implements ITestService, an operation added to the interface fails to
        /// compile until a forwarding line like these is added here.
        /// </summary>
        public SaveRootEntityResponseMessage SaveRootEntity(SaveRootEntityRequestMessage request) => Call(request, s => s.SaveRootEntity(request));
    }
}
