/*
 * Supplies value nodes for text, long and int integers, booleans and dates, plus a text list node
 * that maps to a CustomList of strings and marks its owner dirty as texts are added or removed.
 */
using System;
using System.Linq;
using Vortal.CommonLibrary.Collections;

namespace Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes
{
    public class StringValueNode : ValueNode<string>
    {
        public StringValueNode() { }
        public StringValueNode(string value) : base(value) { }
    }

    public class Int64ValueNode : ValueNode<long?>
    {
        public Int64ValueNode() { }
        public Int64ValueNode(long? value) : base(value) { }
    }

    public class Int32ValueNode : ValueNode<int?>
    {
        public Int32ValueNode() { }
        public Int32ValueNode(int? value) : base(value) { }
    }

    public class BooleanValueNode : ValueNode<bool?>
    {
        public BooleanValueNode() { }
        public BooleanValueNode(bool? value) : base(value) { }
    }

    public class DateTimeValueNode : ValueNode<DateTime?>
    {
        public DateTimeValueNode() { }
        public DateTimeValueNode(DateTime? value) : base(value) { }
    }

    /// <summary>A list of texts, as a data contract carries it in a CustomList; a text added or removed makes the model dirty.</summary>
    public class StringListValueNode : ValueNode<NodeBase<StringValueNode>>, INodeListener
    {
        internal override void FromContract(object value)
        {
            var texts = (CustomList<string>)value;
            // Load sets the value without marking anything dirty, and the list built here gets
            // this node as its Listener, so later adds and removals reach Added and Removed; a
            // null CustomList leaves the value null.
            Load(texts == null ? null : new NodeBase<StringValueNode>(texts.Select(text => new StringValueNode(text))) { Listener = this });
        }

        internal override object ToContract(Type contractType)
        {
            // Copies each node's text, nulls included, into a new CustomList; a null list answers
            // null.
            return Value == null ? null : new CustomList<string>(Value.Select(node => node.Value));
        }

        void INodeListener.Added(Node node)
        {
            Owner?.MarkDirty();
        }

        void INodeListener.Removed(Node node)
        {
            Owner?.MarkDirty();
        }
    }
}
