using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Common.Shared.ValidatorRules;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib.Validation.Errors;

namespace Vortal.CommonLibrary.MvcLib.TreeModel
{
    /// <summary>A node of a model tree: a value, a list of nodes, or a model.</summary>
    public abstract class Node
    {
        /// <summary>The model that holds this node in one of its properties; it turns dirty when the node changes.</summary>
        internal ModelBase Owner { get; set; }

        /// <summary>The name of the owner's property that holds this node.</summary>
        internal string Name { get; set; }

        /// <summary>How views name and label the node.</summary>
        public NodeIdentifier NodeId { get; set; }

        /// <summary>Whether the node was valid at its latest validation (true before any).</summary>
        public bool IsValid { get; private set; } = true;

        /// <summary>Whether the node was valid at the validation before the latest one.</summary>
        public bool WasValid { get; private set; } = true;

        /// <summary>What the latest validation found wrong with the node.</summary>
        public IList<ValidationError> Errors { get; } = new List<ValidationError>();

        /// <summary>Validates the node: answers, and keeps as IsValid, whether it has no error.</summary>
        public bool Validate()
        {
            WasValid = IsValid;
            Errors.Clear();
            IsValid = ValidateInternal();
            return IsValid;
        }

        /// <summary>Fills Errors; answers whether what the node holds is valid too.</summary>
        protected virtual bool ValidateInternal()
        {
            return true;
        }

        /// <summary>Takes the value a data contract carries, as read from the service (nothing turns dirty).</summary>
        internal abstract void FromContract(object value);

        /// <summary>The value as a data contract of the given type carries it.</summary>
        internal abstract object ToContract(Type contractType);
    }

    /// <summary>How views name a node (the field's id) and label it.</summary>
    public class NodeIdentifier
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    /// <summary>What a list of nodes tells the value node that holds it.</summary>
    internal interface INodeListener
    {
        void Added(Node node);
        void Removed(Node node);
    }

    /// <summary>A list of child nodes.</summary>
    public class NodeBase<T> : Node, IEnumerable<T> where T : Node
    {
        private readonly List<T> _nodes = new List<T>();

        public NodeBase()
        {
        }

        internal NodeBase(IEnumerable<T> nodes)
        {
            _nodes.AddRange(nodes);
        }

        internal INodeListener Listener { get; set; }

        public int ChildNodesCount => _nodes.Count;

        public T this[int index] => _nodes[index];

        public void AddChildNode(T node)
        {
            InsertChildNode(_nodes.Count, node);
        }

        public void InsertChildNode(int index, T node)
        {
            _nodes.Insert(index, node);
            Listener?.Added(node);
        }

        public bool RemoveChildNode(T node)
        {
            int index = _nodes.IndexOf(node);
            if (index >= 0)
                RemoveChildNodeAt(index);
            return index >= 0;
        }

        public void RemoveChildNodeAt(int index)
        {
            T node = _nodes[index];
            _nodes.RemoveAt(index);
            Listener?.Removed(node);
        }

        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; i++)
                RemoveChildNodeAt(index);
        }

        public void ClearChildNodes()
        {
            while (_nodes.Count > 0)
                RemoveChildNodeAt(_nodes.Count - 1);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void FromContract(object value)
        {
            throw new NotSupportedException("A list of nodes is read through the value node that holds it.");
        }

        internal override object ToContract(Type contractType)
        {
            throw new NotSupportedException("A list of nodes is written through the value node that holds it.");
        }
    }

    /// <summary>A node that holds a value; setting a new one makes the model that holds the node dirty.</summary>
    public class ValueNode<T> : Node
    {
        private T _value;

        public ValueNode()
        {
        }

        public ValueNode(T value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                T old = _value;
                if (EqualityComparer<T>.Default.Equals(old, value))
                    return;
                _value = value;
                OnValueChanged(old, value);
                Owner?.MarkDirty();
            }
        }

        public bool HasValue => _value != null;

        /// <summary>The rules the value keeps; a missing value needs none of them unless one requires it.</summary>
        public IList<ValidatorRule> Rules { get; } = new List<ValidatorRule>();

        protected override bool ValidateInternal()
        {
            if (ValidatorRule.IsMissing(_value) && !Rules.OfType<RequiredRule>().Any())
                return true;
            foreach (ValidatorRule rule in Rules.Where(rule => !rule.IsValid(_value)))
                Errors.Add(new ValidationError(this, rule.ErrorMessage));
            return Errors.Count == 0;
        }

        /// <summary>Keeps what depends on the value in step when it changes.</summary>
        protected virtual void OnValueChanged(T old, T value)
        {
        }

        /// <summary>Sets the value as read, without making anything dirty.</summary>
        internal void Load(T value)
        {
            _value = value;
        }

        internal override void FromContract(object value)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            _value = value == null ? default(T) : (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
        }

        internal override object ToContract(Type contractType)
        {
            Type type = Nullable.GetUnderlyingType(contractType) ?? contractType;
            if (_value == null)
                return contractType.IsValueType && Nullable.GetUnderlyingType(contractType) == null ? Activator.CreateInstance(contractType) : null;
            return type.IsEnum ? Enum.ToObject(type, _value) : Convert.ChangeType(_value, type);
        }
    }
}
