/*
 * Each operation hands the request and a lambda to Run from ServiceBase, and the lambda builds the
 * operation's response message. Create, update and delete operations pass the request to the
 * generic Cud, typed by entity class, data contract and response message. Read operations call the
 * static Repository of an entity class and map the result to data contracts: ToDataContract for
 * one entity, List for a sequence. HousesForSale also pages and orders its result, and
 * SaveRootEntity loads or creates an entity, applies the contract to it and persists it.
 */
using System.Linq;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services.Contracts;
using MDAUnitTests.Services.Contracts.Test;
using Vortal.CommonLibrary.SOA;

namespace MDAUnitTests.Services
{
    /// <summary>The service of the Test package: each operation reads and writes through the entities and their repositories.</summary>
    public class TestService : ServiceBase, ITestService
    {
        /// <summary>
        /// The public name of this service; Name returns it, so code outside the class can use the
        /// same text as ServiceBase.
        /// </summary>
        public const string ServiceName = "MDAUnitTests.Test";

        protected override string Name => ServiceName;

        /// <summary>
        /// Every CUD operation has the same shape: only the three type arguments of Cud change, and
        /// they must name matching entity, contract and response types.
        /// </summary>
        public CUDAggregatedEntityResponseMessage CUDAggregatedEntity(CUDAggregatedEntityRequestMessage request) =>
            Run(request, () => Cud<AggregatedEntity, AggregatedEntityDataContract, CUDAggregatedEntityResponseMessage>(request));

        public CUDRootEntityResponseMessage CUDRootEntity(CUDRootEntityRequestMessage request) =>
            Run(request, () => Cud<RootEntity, RootEntityDataContract, CUDRootEntityResponseMessage>(request));

        public CUDHouseResponseMessage CUDHouse(CUDHouseRequestMessage request) =>
            Run(request, () => Cud<House, HouseDataContract, CUDHouseResponseMessage>(request));

        public CUDHusbandResponseMessage CUDHusband(CUDHusbandRequestMessage request) =>
            Run(request, () => Cud<Husband, HusbandDataContract, CUDHusbandResponseMessage>(request));

        public CUDWifeResponseMessage CUDWife(CUDWifeRequestMessage request) =>
            Run(request, () => Cud<Wife, WifeDataContract, CUDWifeResponseMessage>(request));

        public CUDSampleEntityResponseMessage CUDSampleEntity(CUDSampleEntityRequestMessage request) =>
            Run(request, () => Cud<SampleEntity, SampleEntityDataContract, CUDSampleEntityResponseMessage>(request));

        public CUDNonPersistedAttributesEntityResponseMessage CUDNonPersistedAttributesEntity(CUDNonPersistedAttributesEntityRequestMessage request) =>
            Run(request, () => Cud<NonPersistedAttributesEntity, NonPersistedAttributesEntityDataContract, CUDNonPersistedAttributesEntityResponseMessage>(request));

        /// <summary>
        /// GetById receives the request's GetAuditFields flag together with the id, as do the
        /// GetAll reads below.
        /// </summary>
        public NonPersistedAttributesEntityGetByIdResponseMessage NonPersistedAttributesEntityGetById(NonPersistedAttributesEntityGetByIdRequestMessage request) =>
            Run(request, () => new NonPersistedAttributesEntityGetByIdResponseMessage { QueryResult = DataContractMapper.ToDataContract<NonPersistedAttributesEntityDataContract>(NonPersistedAttributesEntity.Repository.GetById(request.Id, request.GetAuditFields)) });

        /// <summary>
        /// List maps each entity of the sequence to the contract type named by its second type
        /// argument.
        /// </summary>
        public RootEntityGetAllResponseMessage RootEntityGetAll(RootEntityGetAllRequestMessage request) =>
            Run(request, () => new RootEntityGetAllResponseMessage { QueryResult = List<RootEntity, RootEntityDataContract>(RootEntity.Repository.GetAll(request.GetAuditFields)) });

        public RootEntityGetByIdResponseMessage RootEntityGetById(RootEntityGetByIdRequestMessage request) =>
            Run(request, () => new RootEntityGetByIdResponseMessage { QueryResult = DataContractMapper.ToDataContract<RootEntityDataContract>(RootEntity.Repository.GetById(request.Id, request.GetAuditFields)) });

        public ChildEntityListGetAllResponseMessage ChildEntityListGetAll(ChildEntityListGetAllRequestMessage request) =>
            Run(request, () => new ChildEntityListGetAllResponseMessage { QueryResult = List<ChildEntityList, ChildEntityListDataContract>(ChildEntityList.Repository.GetAll(request.GetAuditFields)) });

        public GrandChildListEntityGetAllResponseMessage GrandChildListEntityGetAll(GrandChildListEntityGetAllRequestMessage request) =>
            Run(request, () => new GrandChildListEntityGetAllResponseMessage { QueryResult = List<GrandChildListEntity, GrandChildListEntityDataContract>(GrandChildListEntity.Repository.GetAll(request.GetAuditFields)) });

        public HouseGetAllResponseMessage HouseGetAll(HouseGetAllRequestMessage request) =>
            Run(request, () => new HouseGetAllResponseMessage { QueryResult = List<House, HouseDataContract>(House.Repository.GetAll(request.GetAuditFields)) });

        public HouseGetByIdResponseMessage HouseGetById(HouseGetByIdRequestMessage request) =>
            Run(request, () => new HouseGetByIdResponseMessage { QueryResult = DataContractMapper.ToDataContract<HouseDataContract>(House.Repository.GetById(request.Id, request.GetAuditFields)) });

        public SampleEntityGetAllResponseMessage SampleEntityGetAll(SampleEntityGetAllRequestMessage request) =>
            Run(request, () => new SampleEntityGetAllResponseMessage { QueryResult = List<SampleEntity, SampleEntityDataContract>(SampleEntity.Repository.GetAll(request.GetAuditFields)) });

        public HousesForSaleResponseMessage HousesForSale(HousesForSaleRequestMessage request) =>
            Run(request, () =>
            {
                // A null OrderParam defaults to NumberOfRoomsDesc. The cast maps the contract enum
                // to the entity enum by numeric value, so the two enums must keep the same values.
                var order = (HousesForSaleOrderParamEnum)(request.OrderParam ?? HousesForSaleOrderParamDataContract.NumberOfRoomsDesc);
                // StartIdx and EndIdx are 1-based and inclusive, and a StartIdx of 0 or less
                // counts as 1. With StartIdx 3 and EndIdx 5, Skip(2) and Take(5 - 3 + 1 = 3)
                // return items 3 to 5. With EndIdx 0 or less, Take(int.MaxValue) removes the upper
                // bound. With StartIdx 5 and EndIdx 3, Take(-1) returns nothing.
                var houses = House.Repository.HousesForSale(request.NumberOfRooms, request.MinimumNumberOfRooms, order)
                    .Skip(request.StartIdx > 0 ? request.StartIdx - 1 : 0)
                    .Take(request.EndIdx > 0 ? request.EndIdx - (request.StartIdx > 0 ? request.StartIdx : 1) + 1 : int.MaxValue);
                // Houses for sale map to their own result-set contract, not to HouseDataContract.
                return new HousesForSaleResponseMessage { QueryResult = List<House, HousesForSaleQueryResultSetDataContract>(houses) };
            });

        public HouseUpdateHousesForSaleStatusResponseMessage HouseUpdateHousesForSaleStatus(HouseUpdateHousesForSaleStatusRequestMessage request) =>
            Run(request, () =>
            {
                // The repository updates the status of every listed house id; the response carries
                // no data.
                House.Repository.HouseUpdateHousesForSaleStatus(request.HousesIds, request.Status);
                return new HouseUpdateHousesForSaleStatusResponseMessage();
            });

        /// <summary>
        /// FirstOrDefault keeps only the first row of the query and yields null when the query
        /// returns none.
        /// </summary>
        public SampleQuerySingleResponseMessage SampleQuerySingle(SampleQuerySingleRequestMessage request) =>
            Run(request, () => new SampleQuerySingleResponseMessage { QueryResult = DataContractMapper.ToDataContract<SampleEntityDataContract>(SampleEntity.Repository.SampleQuerySingle().FirstOrDefault()) });

        /// <summary>
        /// The sample of the model's interface-typed contracts: a root entity (1) holding an aggregated entity (3)
        /// and a root entity (4), and an aggregated entity (2) holding an aggregated entity (5) and a root entity (6),
        /// answered as ITestEntity contracts of their own classes.
        /// </summary>
        public GetITestEntitiesResponseMessage GetITestEntities(GetITestEntitiesRequestMessage request) =>
            Run(request, () =>
            {
                var root = new RootEntity { Id = 1 };
                root.ChildEntities.Add(new AggregatedEntity { Id = 3 });
                root.ChildEntities.Add(new RootEntity { Id = 4 });
                var aggregated = new AggregatedEntity { Id = 2 };
                aggregated.ChildEntities.Add(new AggregatedEntity { Id = 5 });
                aggregated.ChildEntities.Add(new RootEntity { Id = 6 });
                // The array is typed as ITestEntity, so List receives both entities through the
                // interface and not as their concrete classes.
                return new GetITestEntitiesResponseMessage { Entities = List<ITestEntity, ITestEntityDataContract>(new ITestEntity[] { root, aggregated }) };
            });

        /// <summary>Creates the root entity the request carries, or updates it when it has an id.</summary>
        public SaveRootEntityResponseMessage SaveRootEntity(SaveRootEntityRequestMessage request) =>
            Run(request, () =>
            {
                // An id of 0 marks a new entity; any other id loads the stored one through the
                // GetById overload that takes only the id.
                RootEntity entity = request.RootEntity.Id == 0 ? new RootEntity() : RootEntity.Repository.GetById(request.RootEntity.Id);
                // The contract's values are copied onto the entity before Persist, so the save
                // writes the client's values.
                DataContractMapper.Apply(request.RootEntity, entity);
                entity.Persist();
                // The entity is mapped after Persist, so the response shows the entity as it
                // stands after saving, not the request's copy.
                return new SaveRootEntityResponseMessage { RootEntity = DataContractMapper.ToDataContract<RootEntityDataContract>(entity) };
            });
    }
}
