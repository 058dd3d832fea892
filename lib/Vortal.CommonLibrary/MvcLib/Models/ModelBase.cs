using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Mvc;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Vortal.CommonLibrary.MvcLib.Validation.Errors;

namespace Vortal.CommonLibrary.MvcLib.Models
{
    /// <summary>
    /// The base of the MVC models of entities: a tree of value nodes with the entity's id and version. A new
    /// model has a temporary negative id until it is read back from the service; a change to any node below
    /// it makes it dirty.
    /// </summary>
    public abstract class ModelBase : Node
    {
        /// <summary>
        /// Shared by every model type. Interlocked keeps ids distinct when models are built on
        /// several threads at once.
        /// </summary>
        private static long _lastTemporaryId;
        private bool _dirty;

        protected ModelBase()
        {
            // The first model gets -1, the next -2, and so on, so IsNew holds until a real
            // positive id is loaded. Derived property initializers have already run, so Nodes
            // below sees their nodes. A node that is still null here is skipped.
            Id.Load(-Interlocked.Increment(ref _lastTemporaryId));
            foreach (KeyValuePair<PropertyInfo, Node> node in Nodes())
            {
                node.Value.Owner = this;
                // The property name is the fallback key under which Validate reports the node's
                // errors.
                node.Value.Name = node.Key.Name;
            }
        }

        public Int64ValueNode Id { get; } = new Int64ValueNode();

        public Int32ValueNode VersionNumber { get; } = new Int32ValueNode();

        public AuditFieldsModelValueNode AuditFields { get; set; }

        /// <summary>
        /// True for the temporary negative ids, for 0 and for no value at all.
        /// </summary>
        public bool IsNew => !(Id.Value > 0);

        /// <summary>
        /// MarkDirty sets only this model's flag, so dirtiness of children is found by walking
        /// down.
        /// </summary>
        public bool IsDirty => _dirty || ChildModels.Any(child => child.IsDirty);

        /// <summary>The name of the entity the model stands for (the class name without "Model").</summary>
        internal string EntityName
        {
            get
            {
                Type type = GetType();
                // Walks up to the class directly below ModelBase, so a subclass answers the same
                // name as its base. For example, a class named PersonModelGenerated gives Person.
                while (type.BaseType != null && type.BaseType != typeof(ModelBase))
                    type = type.BaseType;
                string name = type.Name.Replace("Generated", "");
                return name.EndsWith("Model") ? name.Substring(0, name.Length - "Model".Length) : name;
            }
        }

        /// <summary>The models held below this one, in its model value nodes and their lists.</summary>
        internal IEnumerable<ModelBase> ChildModels => Nodes().Select(node => node.Value).OfType<IModelHolder>().SelectMany(holder => holder.Models);

        /// <summary>
        /// Validates every node of the model and the models below it; answers whether all are valid. The errors
        /// go into the MVC model state too, when one is given, under each node's name.
        /// </summary>
        public bool Validate(ModelStateDictionary modelState)
        {
            // Must run first: InvalidNodes reports the errors of the latest validation.
            bool valid = Validate();
            foreach (Node node in InvalidNodes)
                foreach (ValidationError error in node.Errors)
                    modelState?.AddModelError(node.NodeId?.Name ?? node.Name, error.Message);
            return valid;
        }

        protected override bool ValidateInternal()
        {
            bool valid = true;
            // A node property that returns the model itself would recurse without end.
            foreach (Node node in Nodes().Select(node => node.Value).Where(node => node != this))
                valid &= node.Validate();
            foreach (ModelBase child in ChildModels)
                valid &= child.Validate();
            return valid;
        }

        /// <summary>The errors of the model's nodes and of the models below it, node by node, as the latest validation found them.</summary>
        public IEnumerable<Node> InvalidNodes => Nodes().Select(node => node.Value).Where(node => node.Errors.Count > 0).Concat(ChildModels.SelectMany(child => child.InvalidNodes));

        internal void MarkDirty()
        {
            _dirty = true;
        }

        /// <summary>The model (and those below it) stands as read from the service.</summary>
        internal void MarkClean()
        {
            // Unlike MarkDirty, this reaches every model below.
            _dirty = false;
            foreach (ModelBase child in ChildModels)
                child.MarkClean();
        }

        /// <summary>Points the node "Owner + property + Id" of a child model at its owner (or at none).</summary>
        internal static void SetBackReference(object child, ModelBase owner, string ownerEntity, string property)
        {
            // For example, owner entity Order and property Lines look for OrderLinesId. A child
            // without that property is left as it is. A null owner empties the id.
            var id = child?.GetType().GetProperty(ownerEntity + property + "Id")?.GetValue(child) as Int64ValueNode;
            if (id != null)
                id.Value = owner?.Id.Value;
        }

        internal IEnumerable<KeyValuePair<PropertyInfo, Node>> Nodes()
        {
            // Only public, non-indexed properties of a Node type that hold a value.
            foreach (PropertyInfo property in GetType().GetProperties())
                if (typeof(Node).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0 && property.GetValue(this) is Node node)
                    yield return new KeyValuePair<PropertyInfo, Node>(property, node);
        }

        internal override void FromContract(object value)
        {
            throw new NotSupportedException("A model is read through ModelAdapter.Transform.");
        }

        internal override object ToContract(Type contractType)
        {
            return ModelAdapter.ToDataContract(this, contractType);
        }
    }

    /// <summary>A node that holds models: they are part of the model that holds the node.</summary>
    internal interface IModelHolder
    {
        IEnumerable<ModelBase> Models { get; }
    }

    /// <summary>When, by whom and from which application the entity was created and last changed.</summary>
    public class AuditFieldsModel
    {
        public DateTimeValueNode CreateDate { get; } = new DateTimeValueNode();
        public StringValueNode CreateAuthor { get; } = new StringValueNode();
        public ValueNode<ApplicationNamesEnum?> CreateAppName { get; } = new ValueNode<ApplicationNamesEnum?>();
        public DateTimeValueNode VersionDate { get; } = new DateTimeValueNode();
        public StringValueNode VersionAuthor { get; } = new StringValueNode();
        public ValueNode<ApplicationNamesEnum?> VersionAppName { get; } = new ValueNode<ApplicationNamesEnum?>();
    }

    public class AuditFieldsModelValueNode : ValueNode<AuditFieldsModel>
    {
        public AuditFieldsModelValueNode(AuditFieldsModel value) : base(value)
        {
        }
    }
}
