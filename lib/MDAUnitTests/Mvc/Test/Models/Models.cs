/*
 * Declares the Test package's concrete model classes, each built on a generated base, together
 * with wrapper nodes that let a model stand as a value in a tree model. ITestEntityModel is the
 * shared shape of models with an Int64 id and a collection of child entities. Because that
 * collection holds ITestEntityModelValueNode items, whose values are again ITestEntityModel, these
 * types can describe trees of entities of mixed concrete types at any depth.
 */
using MDAUnitTests.Mvc.Test.Models.Generated;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes;

namespace MDAUnitTests.Mvc.Test.Models
{
    /// <summary>
    /// These bodies are empty, so every member of each model comes from its ...Generated base class
    /// in the Generated namespace.
    /// </summary>
    public class RootEntityModel : RootEntityModelGenerated { }
    public class ChildEntityModel : ChildEntityModelGenerated { }
    public class GrandChildEntityModel : GrandChildEntityModelGenerated { }
    public class ChildEntityListModel : ChildEntityListModelGenerated { }
    public class GrandChildListEntityModel : GrandChildListEntityModelGenerated { }
    public class AggregatedEntityModel : AggregatedEntityModelGenerated { }
    public class HouseModel : HouseModelGenerated { }
    public class HusbandModel : HusbandModelGenerated { }
    public class WifeModel : WifeModelGenerated { }
    public class SampleEntityModel : SampleEntityModelGenerated { }
    public class NonPersistedAttributesEntityModel : NonPersistedAttributesEntityModelGenerated { }
    public class HousesForSaleQueryResultSetModel : HousesForSaleQueryResultSetModelGenerated { }
    public class ValidationEntityModel : ValidationEntityModelGenerated { }

    /// <summary>The models of the entities that implement ITestEntity.</summary>
    public interface ITestEntityModel
    {
        Int64ValueNode Id { get; }
        /// <summary>
        /// Each item of this collection wraps another ITestEntityModel, which has its own
        /// ChildEntities, so one entity can hold a tree of children of any depth.
        /// </summary>
        ITestEntityModelValueNodeCollection ChildEntities { get; }
    }

    /// <summary>
    /// Each node class has two constructors. The parameterless one relies on the base's default
    /// constructor, and the other hands the model to ModelValueNode as the node's value.
    /// </summary>
    public class RootEntityModelValueNode : ModelValueNode<RootEntityModel>
    {
        public RootEntityModelValueNode() { }
        public RootEntityModelValueNode(RootEntityModel value) : base(value) { }
    }

    public class ChildEntityModelValueNode : ModelValueNode<ChildEntityModel>
    {
        public ChildEntityModelValueNode() { }
        public ChildEntityModelValueNode(ChildEntityModel value) : base(value) { }
    }

    public class GrandChildEntityModelValueNode : ModelValueNode<GrandChildEntityModel>
    {
        public GrandChildEntityModelValueNode() { }
        public GrandChildEntityModelValueNode(GrandChildEntityModel value) : base(value) { }
    }

    public class ChildEntityListModelValueNode : ModelValueNode<ChildEntityListModel>
    {
        public ChildEntityListModelValueNode() { }
        public ChildEntityListModelValueNode(ChildEntityListModel value) : base(value) { }
    }

    public class GrandChildListEntityModelValueNode : ModelValueNode<GrandChildListEntityModel>
    {
        public GrandChildListEntityModelValueNode() { }
        public GrandChildListEntityModelValueNode(GrandChildListEntityModel value) : base(value) { }
    }

    public class HouseModelValueNode : ModelValueNode<HouseModel>
    {
        public HouseModelValueNode() { }
        public HouseModelValueNode(HouseModel value) : base(value) { }
    }

    /// <summary>
    /// The node is typed by the interface rather than by a concrete model, so one collection of
    /// these nodes can hold root and other entity models side by side.
    /// </summary>
    public class ITestEntityModelValueNode : ModelValueNode<ITestEntityModel>
    {
        public ITestEntityModelValueNode() { }
        public ITestEntityModelValueNode(ITestEntityModel value) : base(value) { }
    }

    /// <summary>
    /// The collection takes both the node type and the model type it wraps, and adds nothing to
    /// ModelValueNodeCollection.
    /// </summary>
    public class ITestEntityModelValueNodeCollection : ModelValueNodeCollection<ITestEntityModelValueNode, ITestEntityModel> { }
}
