/*
 * Declares MVC model bases that mirror the Test entities, with one value node per attribute,
 * reference id, id list or relationship. Every node property is get-only with an initializer, so
 * each model instance builds its own nodes once. A composition becomes either a nested model node
 * or a ModelValueNodeCollection that pairs a node type with a model type. The models that can be
 * saved or loaded do so by handing themselves, or their concrete type, to TestModelsAdapter.
 */
using Vortal.CommonLibrary.Common.Shared.ValidatorRules;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes;

namespace MDAUnitTests.Mvc.Test.Models.Generated
{
    // The generated MVC models of the Test package's entities: a value node for each attribute, reference
    // id and relationship that the service's data contracts carry.

    public abstract class RootEntityModelGenerated : ModelBase, ITestEntityModel
    {
        /// <summary>
        /// The property can't be reassigned, so code reads and writes through the node it already
        /// holds.
        /// </summary>
        public StringValueNode Name { get; } = new StringValueNode();
        /// <summary>
        /// Both aggregation ids use Int64ValueNode, although the entity types SimpleAggregationId
        /// as long and SimpleNullableAggregationId as long?.
        /// </summary>
        public Int64ValueNode SimpleAggregationId { get; } = new Int64ValueNode();
        public Int64ValueNode SimpleNullableAggregationId { get; } = new Int64ValueNode();
        /// <summary>
        /// These mirror the entity's AggregationIdList properties of the same names.
        /// </summary>
        public AggregationIdsValueNode ListAggregationIds { get; } = new AggregationIdsValueNode();
        public AggregationIdsValueNode ListNullableAggregationIds { get; } = new AggregationIdsValueNode();
        public ChildEntityModelValueNode SimpleComposition { get; } = new ChildEntityModelValueNode();
        public ChildEntityModelValueNode SimpleNullableComposition { get; } = new ChildEntityModelValueNode();
        /// <summary>
        /// Each list composition is a ModelValueNodeCollection whose first type argument is the
        /// node for each item and whose second is the model that node wraps.
        /// </summary>
        public ModelValueNodeCollection<ChildEntityListModelValueNode, ChildEntityListModel> ListComposition { get; } = new ModelValueNodeCollection<ChildEntityListModelValueNode, ChildEntityListModel>();
        public ModelValueNodeCollection<ChildEntityModelValueNode, ChildEntityModel> ListNullableComposition { get; } = new ModelValueNodeCollection<ChildEntityModelValueNode, ChildEntityModel>();
        /// <summary>
        /// An interface-typed collection, matching the entity's EntityList&lt;ITestEntity&gt;.
        /// RootEntityModelGenerated and AggregatedEntityModelGenerated both implement
        /// ITestEntityModel.
        /// </summary>
        public ITestEntityModelValueNodeCollection ChildEntities { get; } = new ITestEntityModelValueNodeCollection();

        /// <summary>
        /// Persist passes the model itself to TestModelsAdapter. Of these bases, only the root,
        /// aggregated, house and non-persisted-attributes models offer Persist, and only the house
        /// model offers Delete.
        /// </summary>
        public void Persist() => TestModelsAdapter.Persist(this);

        /// <summary>
        /// Static and generic over the concrete RootEntityModel, so callers get the derived class
        /// rather than this abstract base.
        /// </summary>
        public static RootEntityModel GetById(long id) => TestModelsAdapter.GetById<RootEntityModel>(id);
    }

    public abstract class ChildEntityModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
        /// <summary>
        /// Of ChildEntity's five back-reference ids, only the three to RootEntity appear here.
        /// </summary>
        public Int64ValueNode RootEntitySimpleCompositionId { get; } = new Int64ValueNode();
        public Int64ValueNode RootEntitySimpleNullableCompositionId { get; } = new Int64ValueNode();
        public Int64ValueNode RootEntityListNullableCompositionId { get; } = new Int64ValueNode();
        public ModelValueNodeCollection<GrandChildEntityModelValueNode, GrandChildEntityModel> Children { get; } = new ModelValueNodeCollection<GrandChildEntityModelValueNode, GrandChildEntityModel>();
    }

    public abstract class GrandChildEntityModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
    }

    public abstract class ChildEntityListModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
        /// <summary>
        /// Only ChildEntityList's RootEntity owner id appears here, not its
        /// CompositionAttributesEntity one.
        /// </summary>
        public Int64ValueNode RootEntityListCompositionId { get; } = new Int64ValueNode();
        public ModelValueNodeCollection<GrandChildListEntityModelValueNode, GrandChildListEntityModel> Children { get; } = new ModelValueNodeCollection<GrandChildListEntityModelValueNode, GrandChildListEntityModel>();
    }

    public abstract class GrandChildListEntityModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
    }

    public abstract class AggregatedEntityModelGenerated : ModelBase, ITestEntityModel
    {
        public StringValueNode Name { get; } = new StringValueNode();
        public ITestEntityModelValueNodeCollection ChildEntities { get; } = new ITestEntityModelValueNodeCollection();

        public void Persist() => TestModelsAdapter.Persist(this);
    }

    public abstract class HouseModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
        public Int32ValueNode NumberOfRooms { get; } = new Int32ValueNode();
        public BooleanValueNode IsForSale { get; } = new BooleanValueNode();
        public DateTimeValueNode BuildDate { get; } = new DateTimeValueNode();
        public StringValueNode ViewDescription { get; } = new StringValueNode();
        /// <summary>
        /// These ids follow the names of Husband.Houses and Wife.Houses, the two compositions that
        /// own a House.
        /// </summary>
        public Int64ValueNode HusbandHousesId { get; } = new Int64ValueNode();
        public Int64ValueNode WifeHousesId { get; } = new Int64ValueNode();

        public void Persist() => TestModelsAdapter.Persist(this);

        public void Delete() => TestModelsAdapter.Delete(this);

        public static HouseModel GetById(long id) => TestModelsAdapter.GetById<HouseModel>(id);
    }

    public abstract class HusbandModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
        public ModelValueNodeCollection<HouseModelValueNode, HouseModel> Houses { get; } = new ModelValueNodeCollection<HouseModelValueNode, HouseModel>();
    }

    public abstract class WifeModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
        /// <summary>
        /// A single HouseModelValueNode, mirroring Wife's single House, whereas
        /// HusbandModelGenerated's Houses is a collection.
        /// </summary>
        public HouseModelValueNode Houses { get; } = new HouseModelValueNode();
    }

    public abstract class SampleEntityModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
    }

    public abstract class NonPersistedAttributesEntityModelGenerated : ModelBase
    {
        public StringValueNode Name { get; } = new StringValueNode();
        /// <summary>
        /// The non-persisted text still gets a node like any other attribute, and the entity's
        /// CustomList&lt;string&gt; maps to a StringListValueNode.
        /// </summary>
        public StringValueNode NonPersistedTextAtt { get; } = new StringValueNode();
        public StringListValueNode TextListAtt { get; } = new StringListValueNode();

        public void Persist() => TestModelsAdapter.Persist(this);

        public static NonPersistedAttributesEntityModel GetById(long id) => TestModelsAdapter.GetById<NonPersistedAttributesEntityModel>(id);
    }

    /// <summary>A row of the HousesForSale query.</summary>
    public abstract class HousesForSaleQueryResultSetModelGenerated : ModelBase
    {
        /// <summary>
        /// Holds only the three row values; this base has no Persist, Delete or GetById.
        /// </summary>
        public StringValueNode Name { get; } = new StringValueNode();
        public Int32ValueNode NumberOfRooms { get; } = new Int32ValueNode();
        public BooleanValueNode IsForSale { get; } = new BooleanValueNode();
    }

    /// <summary>A model whose attributes carry the validator rules.</summary>
    public abstract class ValidationEntityModelGenerated : ModelBase
    {
        /// <summary>
        /// Rules = { ... } is a collection initializer: it calls Add on the Rules collection the
        /// node already has, rather than assigning a new collection.
        /// </summary>
        public StringValueNode TextAtt1 { get; } = new StringValueNode { Rules = { new RequiredRule(), new UrlRule() } };
        public StringValueNode TextAtt2 { get; } = new StringValueNode { Rules = { new EmailRule() } };
        /// <summary>
        /// TextAtt3 and TextAtt4 share a pattern of four digits, a hyphen and three digits, so
        /// "1234-567" fits and "123-4567" does not; only TextAtt3 also carries RequiredRule.
        /// </summary>
        public StringValueNode TextAtt3 { get; } = new StringValueNode { Rules = { new RequiredRule(), new RegexRule(@"^\d{4}-\d{3}$") } };
        public StringValueNode TextAtt4 { get; } = new StringValueNode { Rules = { new RegexRule(@"^\d{4}-\d{3}$") } };
        public StringValueNode TextAtt5 { get; } = new StringValueNode { Rules = { new RequiredRule() } };
        /// <summary>
        /// RangeRule is built with the bounds 0 and 10 for Num1.
        /// </summary>
        public Int32ValueNode Num1 { get; } = new Int32ValueNode { Rules = { new RangeRule<int>(0, 10) } };
        /// <summary>
        /// Num2 to Num6 each compare against the same value, 10, with a different rule type, so a
        /// single input such as 10 can be tried against every comparison.
        /// </summary>
        public Int32ValueNode Num2 { get; } = new Int32ValueNode { Rules = { new GreaterThanRule<int>(10) } };
        public Int32ValueNode Num3 { get; } = new Int32ValueNode { Rules = { new GreaterOrEqualRule<int>(10) } };
        public Int32ValueNode Num4 { get; } = new Int32ValueNode { Rules = { new LowerThanRule<int>(10) } };
        public Int32ValueNode Num5 { get; } = new Int32ValueNode { Rules = { new LowerOrEqualRule<int>(10) } };
        public Int32ValueNode Num6 { get; } = new Int32ValueNode { Rules = { new EqualRule<int>(10) } };
    }
}
