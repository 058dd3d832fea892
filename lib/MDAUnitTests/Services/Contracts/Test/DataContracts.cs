/*
 * Defines the plain property classes the TestService exchanges. For each entity, the update
 * contract derives from the create contract, and where a full contract exists it derives from the
 * update contract. An update can therefore be used wherever a create is expected. Links between
 * entities appear in three forms: a long id, an AggregationListDataContract of ids, or a
 * composition that embeds the owned entity's own contracts. The root and aggregated contracts also
 * implement ITestEntityDataContract. Its ChildEntities lists further contracts of that interface,
 * so these contracts can nest.
 */
using System;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.SOA;

namespace MDAUnitTests.Services.Contracts.Test
{
    // The data contracts of the TestService: for each entity, what a client sends to create it, what it
    // sends to update it (with its id and version) and what the service answers (with its audit fields).

    public class AggregatedEntityCreateDataContract
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Through inheritance this class carries Name from the create contract, adding Id and
    /// VersionNumber to it.
    /// </summary>
    public class AggregatedEntityUpdateDataContract : AggregatedEntityCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    /// <summary>
    /// The Id inherited from the update contract also serves as the Id that ITestEntityDataContract
    /// requires.
    /// </summary>
    public class AggregatedEntityDataContract : AggregatedEntityUpdateDataContract, ITestEntityDataContract
    {
        public AuditFields AuditFields { get; set; }
        /// <summary>
        /// The list holds interface-typed contracts, so the children of one entity can be of
        /// different contract types.
        /// </summary>
        public CustomListDataContract<ITestEntityDataContract> ChildEntities { get; set; }
    }

    /// <summary>The contracts of the entities that implement ITestEntity.</summary>
    public interface ITestEntityDataContract
    {
        /// <summary>
        /// The interface requires setters as well as getters, so an implementing contract must
        /// expose a writable Id.
        /// </summary>
        long Id { get; set; }
        CustomListDataContract<ITestEntityDataContract> ChildEntities { get; set; }
    }

    public class GrandChildEntityCreateDataContract
    {
        public string Name { get; set; }
    }

    public class GrandChildEntityUpdateDataContract : GrandChildEntityCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class ChildEntityCreateDataContract
    {
        public string Name { get; set; }
        /// <summary>
        /// These ids carry the owning RootEntity's id. Each name matches one RootEntity composition
        /// whose item type is ChildEntity: SimpleComposition, SimpleNullableComposition and
        /// ListNullableComposition. All three are nullable because a child sits in at most one of
        /// them.
        /// </summary>
        public long? RootEntitySimpleCompositionId { get; set; }
        public long? RootEntitySimpleNullableCompositionId { get; set; }
        public long? RootEntityListNullableCompositionId { get; set; }
        /// <summary>
        /// The composition list takes both the child's create and update contract types. The same
        /// list can therefore carry children of either kind.
        /// </summary>
        public CompositionListDataContract<GrandChildEntityCreateDataContract, GrandChildEntityUpdateDataContract> Children { get; set; }
    }

    public class ChildEntityUpdateDataContract : ChildEntityCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class GrandChildListEntityCreateDataContract
    {
        public string Name { get; set; }
    }

    public class GrandChildListEntityUpdateDataContract : GrandChildListEntityCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class GrandChildListEntityDataContract : GrandChildListEntityUpdateDataContract
    {
        public AuditFields AuditFields { get; set; }
    }

    public class ChildEntityListCreateDataContract
    {
        public string Name { get; set; }
        /// <summary>
        /// This is the only owner id here, matching RootEntity's ListComposition, whose items are
        /// ChildEntityList contracts.
        /// </summary>
        public long? RootEntityListCompositionId { get; set; }
        public CompositionListDataContract<GrandChildListEntityCreateDataContract, GrandChildListEntityUpdateDataContract> Children { get; set; }
    }

    public class ChildEntityListUpdateDataContract : ChildEntityListCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class ChildEntityListDataContract : ChildEntityListUpdateDataContract
    {
        public AuditFields AuditFields { get; set; }
    }

    public class RootEntityCreateDataContract
    {
        public string Name { get; set; }
        /// <summary>
        /// SimpleAggregationId is a plain long, so a create contract always carries a value. Left
        /// unset, it is 0. SimpleNullableAggregationId can instead be null.
        /// </summary>
        public long SimpleAggregationId { get; set; }
        public long? SimpleNullableAggregationId { get; set; }
        /// <summary>
        /// Each aggregation list carries ids of linked entities rather than their contracts.
        /// </summary>
        public AggregationListDataContract ListAggregationIds { get; set; }
        public AggregationListDataContract ListNullableAggregationIds { get; set; }
        /// <summary>
        /// The single compositions are typed as update contracts even in the create contract, so
        /// they also carry the child's Id and VersionNumber.
        /// </summary>
        public ChildEntityUpdateDataContract SimpleComposition { get; set; }
        public ChildEntityUpdateDataContract SimpleNullableComposition { get; set; }
        public CompositionListDataContract<ChildEntityListCreateDataContract, ChildEntityListUpdateDataContract> ListComposition { get; set; }
        public CompositionListDataContract<ChildEntityCreateDataContract, ChildEntityUpdateDataContract> ListNullableComposition { get; set; }
    }

    public class RootEntityUpdateDataContract : RootEntityCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class RootEntityDataContract : RootEntityUpdateDataContract, ITestEntityDataContract
    {
        public AuditFields AuditFields { get; set; }
        public CustomListDataContract<ITestEntityDataContract> ChildEntities { get; set; }
    }

    public class HouseCreateDataContract
    {
        public string Name { get; set; }
        /// <summary>
        /// These fields are nullable so that an unset value stays distinct from 0 or false.
        /// </summary>
        public int? NumberOfRooms { get; set; }
        public bool? IsForSale { get; set; }
        public DateTime? BuildDate { get; set; }
        public string ViewDescription { get; set; }
        /// <summary>
        /// A house's owner id can come from Husband.Houses, which is a composition list, or from
        /// Wife.Houses, which is a single contract.
        /// </summary>
        public long? HusbandHousesId { get; set; }
        public long? WifeHousesId { get; set; }
    }

    public class HouseUpdateDataContract : HouseCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class HouseDataContract : HouseUpdateDataContract
    {
        public AuditFields AuditFields { get; set; }
    }

    public class HusbandCreateDataContract
    {
        public string Name { get; set; }
        public CompositionListDataContract<HouseCreateDataContract, HouseUpdateDataContract> Houses { get; set; }
    }

    public class HusbandUpdateDataContract : HusbandCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class HusbandDataContract : HusbandUpdateDataContract
    {
        public AuditFields AuditFields { get; set; }
    }

    public class WifeCreateDataContract
    {
        public string Name { get; set; }
        /// <summary>
        /// Despite its plural name, Wife.Houses holds a single HouseUpdateDataContract, not a list.
        /// </summary>
        public HouseUpdateDataContract Houses { get; set; }
    }

    public class WifeUpdateDataContract : WifeCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class WifeDataContract : WifeUpdateDataContract
    {
        public AuditFields AuditFields { get; set; }
    }

    public class SampleEntityCreateDataContract
    {
        public string Name { get; set; }
    }

    public class SampleEntityUpdateDataContract : SampleEntityCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class SampleEntityDataContract : SampleEntityUpdateDataContract
    {
        public AuditFields AuditFields { get; set; }
    }

    public class NonPersistedAttributesEntityCreateDataContract
    {
        public string Name { get; set; }
        public string NonPersistedTextAtt { get; set; }
        /// <summary>
        /// TextListAtt is a CustomList of plain strings rather than a list of contracts.
        /// </summary>
        public CustomList<string> TextListAtt { get; set; }
    }

    public class NonPersistedAttributesEntityUpdateDataContract : NonPersistedAttributesEntityCreateDataContract
    {
        public long Id { get; set; }
        public int VersionNumber { get; set; }
    }

    public class NonPersistedAttributesEntityDataContract : NonPersistedAttributesEntityUpdateDataContract
    {
        public AuditFields AuditFields { get; set; }
    }

    /// <summary>
    /// Each value pairs a column with a sort direction. HousesForSaleRequestMessage.OrderParam
    /// takes one of them.
    /// </summary>
    public enum HousesForSaleOrderParamDataContract
    {
        IdAsc,
        IdDesc,
        NameAsc,
        NameDesc,
        NumberOfRoomsAsc,
        NumberOfRoomsDesc
    }

    /// <summary>A row of the HousesForSale query.</summary>
    public class HousesForSaleQueryResultSetDataContract
    {
        /// <summary>
        /// A row carries Id and three House fields, without VersionNumber or AuditFields.
        /// </summary>
        public long Id { get; set; }
        public string Name { get; set; }
        public int? NumberOfRooms { get; set; }
        public bool? IsForSale { get; set; }
    }
}
