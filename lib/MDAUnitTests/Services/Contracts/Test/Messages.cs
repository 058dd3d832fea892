/*
 * Declares the request and response types of the TestService's operations. Requests pass their
 * constructor argument straight to their base class, and they declare no parameterless
 * constructor, so none can be built without that argument. CUD requests are typed by an entity's
 * create and update contracts, and their responses by its full contract. Query responses wrap one
 * contract or a CustomListDataContract of them in QueryResponseMessage. Requests and responses
 * that need more fields than a base gives declare them directly on a RequestMessageBase or
 * ResponseMessageBase.
 */
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.SOA;

namespace MDAUnitTests.Services.Contracts.Test
{
    // The request and response messages of the TestService's operations.

    public class CUDAggregatedEntityRequestMessage : CUDRequestMessage<AggregatedEntityCreateDataContract, AggregatedEntityUpdateDataContract>
    {
        /// <summary>
        /// The constructor only hands the RequestMessageInfo to CUDRequestMessage.
        /// </summary>
        public CUDAggregatedEntityRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    /// <summary>
    /// The response adds no members. Its answer type is the full contract, including AuditFields.
    /// </summary>
    public class CUDAggregatedEntityResponseMessage : CUDResponseMessage<AggregatedEntityDataContract> { }

    public class CUDRootEntityRequestMessage : CUDRequestMessage<RootEntityCreateDataContract, RootEntityUpdateDataContract>
    {
        public CUDRootEntityRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class CUDRootEntityResponseMessage : CUDResponseMessage<RootEntityDataContract> { }

    public class CUDHouseRequestMessage : CUDRequestMessage<HouseCreateDataContract, HouseUpdateDataContract>
    {
        public CUDHouseRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class CUDHouseResponseMessage : CUDResponseMessage<HouseDataContract> { }

    public class CUDHusbandRequestMessage : CUDRequestMessage<HusbandCreateDataContract, HusbandUpdateDataContract>
    {
        public CUDHusbandRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class CUDHusbandResponseMessage : CUDResponseMessage<HusbandDataContract> { }

    public class CUDWifeRequestMessage : CUDRequestMessage<WifeCreateDataContract, WifeUpdateDataContract>
    {
        public CUDWifeRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class CUDWifeResponseMessage : CUDResponseMessage<WifeDataContract> { }

    public class CUDSampleEntityRequestMessage : CUDRequestMessage<SampleEntityCreateDataContract, SampleEntityUpdateDataContract>
    {
        public CUDSampleEntityRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class CUDSampleEntityResponseMessage : CUDResponseMessage<SampleEntityDataContract> { }

    public class CUDNonPersistedAttributesEntityRequestMessage : CUDRequestMessage<NonPersistedAttributesEntityCreateDataContract, NonPersistedAttributesEntityUpdateDataContract>
    {
        public CUDNonPersistedAttributesEntityRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class CUDNonPersistedAttributesEntityResponseMessage : CUDResponseMessage<NonPersistedAttributesEntityDataContract> { }

    /// <summary>
    /// GetById requests add nothing to GetByIdRequestMessage.
    /// </summary>
    public class NonPersistedAttributesEntityGetByIdRequestMessage : GetByIdRequestMessage
    {
        public NonPersistedAttributesEntityGetByIdRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    /// <summary>
    /// A GetById response wraps a single contract, while GetAll responses wrap a
    /// CustomListDataContract.
    /// </summary>
    public class NonPersistedAttributesEntityGetByIdResponseMessage : QueryResponseMessage<NonPersistedAttributesEntityDataContract> { }

    public class RootEntityGetAllRequestMessage : GetAllRequestMessage
    {
        public RootEntityGetAllRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class RootEntityGetAllResponseMessage : QueryResponseMessage<CustomListDataContract<RootEntityDataContract>> { }

    public class RootEntityGetByIdRequestMessage : GetByIdRequestMessage
    {
        public RootEntityGetByIdRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class RootEntityGetByIdResponseMessage : QueryResponseMessage<RootEntityDataContract> { }

    public class ChildEntityListGetAllRequestMessage : GetAllRequestMessage
    {
        public ChildEntityListGetAllRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class ChildEntityListGetAllResponseMessage : QueryResponseMessage<CustomListDataContract<ChildEntityListDataContract>> { }

    public class GrandChildListEntityGetAllRequestMessage : GetAllRequestMessage
    {
        public GrandChildListEntityGetAllRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class GrandChildListEntityGetAllResponseMessage : QueryResponseMessage<CustomListDataContract<GrandChildListEntityDataContract>> { }

    public class HouseGetAllRequestMessage : GetAllRequestMessage
    {
        public HouseGetAllRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class HouseGetAllResponseMessage : QueryResponseMessage<CustomListDataContract<HouseDataContract>> { }

    public class HouseGetByIdRequestMessage : GetByIdRequestMessage
    {
        public HouseGetByIdRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class HouseGetByIdResponseMessage : QueryResponseMessage<HouseDataContract> { }

    public class SampleEntityGetAllRequestMessage : GetAllRequestMessage
    {
        public SampleEntityGetAllRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    public class SampleEntityGetAllResponseMessage : QueryResponseMessage<CustomListDataContract<SampleEntityDataContract>> { }

    /// <summary>
    /// This request carries its own filter, order and paging fields on top of RequestMessageBase.
    /// </summary>
    public class HousesForSaleRequestMessage : RequestMessageBase
    {
        public HousesForSaleRequestMessage(RequestMessageInfo info) : base(info) { }

        /// <summary>
        /// Both room filters are nullable, so either can be left unset.
        /// </summary>
        public int? NumberOfRooms { get; set; }
        public int? MinimumNumberOfRooms { get; set; }
        /// <summary>
        /// The nullable OrderParam lets a request choose no order at all.
        /// </summary>
        public HousesForSaleOrderParamDataContract? OrderParam { get; set; }

        /// <summary>The first row to answer, counting from 1 (0: from the first).</summary>
        public int StartIdx { get; set; }

        /// <summary>The last row to answer, counting from 1 (0: to the last).</summary>
        public int EndIdx { get; set; }
    }

    /// <summary>
    /// Following the StartIdx and EndIdx rules, a request with 11 and 20 asks for rows 11 to 20,
    /// and one with 0 and 0 asks for every row.
    /// </summary>
    public class HousesForSaleResponseMessage : QueryResponseMessage<CustomListDataContract<HousesForSaleQueryResultSetDataContract>> { }

    public class HouseUpdateHousesForSaleStatusRequestMessage : RequestMessageBase
    {
        public HouseUpdateHousesForSaleStatusRequestMessage(RequestMessageInfo info) : base(info) { }

        /// <summary>
        /// Status is a single bool sent with the whole id list, not one value per house.
        /// </summary>
        public EntityIdListDataRecord HousesIds { get; set; }
        public bool Status { get; set; }
    }

    /// <summary>
    /// The response adds no fields to ResponseMessageBase.
    /// </summary>
    public class HouseUpdateHousesForSaleStatusResponseMessage : ResponseMessageBase { }

    /// <summary>
    /// This request adds no fields, so it holds only the RequestMessageInfo.
    /// </summary>
    public class SampleQuerySingleRequestMessage : RequestMessageBase
    {
        public SampleQuerySingleRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    /// <summary>
    /// The answer is one SampleEntity contract rather than a list.
    /// </summary>
    public class SampleQuerySingleResponseMessage : QueryResponseMessage<SampleEntityDataContract> { }

    public class GetITestEntitiesRequestMessage : RequestMessageBase
    {
        public GetITestEntitiesRequestMessage(RequestMessageInfo info) : base(info) { }
    }

    /// <summary>
    /// Entities is declared directly on ResponseMessageBase and is typed by the interface. It can
    /// therefore hold root and aggregated contracts together.
    /// </summary>
    public class GetITestEntitiesResponseMessage : ResponseMessageBase
    {
        public CustomListDataContract<ITestEntityDataContract> Entities { get; set; }
    }

    public class SaveRootEntityRequestMessage : RequestMessageBase
    {
        /// <summary>
        /// This is the only request here whose constructor takes a BusinessTransaction instead of a
        /// RequestMessageInfo.
        /// </summary>
        public SaveRootEntityRequestMessage(BusinessTransaction businessTransaction) : base(businessTransaction) { }

        /// <summary>
        /// The request sends a full RootEntityDataContract, including AuditFields and
        /// ChildEntities, rather than the create and update contracts that CUDRootEntity uses. The
        /// response returns the same contract type.
        /// </summary>
        public RootEntityDataContract RootEntity { get; set; }
    }

    public class SaveRootEntityResponseMessage : ResponseMessageBase
    {
        public RootEntityDataContract RootEntity { get; set; }
    }
}
