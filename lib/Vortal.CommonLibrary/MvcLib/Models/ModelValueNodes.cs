/*
 * Provides tree-model value nodes for the parts of a model that hold other models or ids, and
 * moves them to and from service data contracts through ModelAdapter. ModelValueNode holds one
 * child model, ModelValueNodeCollection a list of them, and AggregationIdsValueNode a list of ids.
 * When a child model enters or leaves, its back reference to the owner is set or cleared; the two
 * list nodes also mark the owner dirty. For any of this to happen, a node must know its Owner.
 * Both lists keep the ids they last read, so that ToContract can report what was added or removed
 * since.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Vortal.CommonLibrary.SOA;

namespace Vortal.CommonLibrary.MvcLib.Models
{
    /// <summary>A node that holds a model; in a model's property it is a composition whose child points back at the owner.</summary>
    public class ModelValueNode<TModel> : ValueNode<TModel>, IModelHolder where TModel : class
    {
        /// <summary>
        /// Required by the new() constraint that the collection puts on its item node type.
        /// </summary>
        public ModelValueNode()
        {
        }

        public ModelValueNode(TModel value) : base(value)
        {
        }

        /// <summary>
        /// Exposes the held model as a one-item sequence, or as none when the value is null or not
        /// a ModelBase.
        /// </summary>
        IEnumerable<ModelBase> IModelHolder.Models => Value is ModelBase model ? new[] { model } : Enumerable.Empty<ModelBase>();

        /// <summary>
        /// Back references need an owner, so a node not yet attached to a model changes value
        /// without touching them. The old child is unlinked before the new one is linked, both
        /// under the owner's entity name and this property's name.
        /// </summary>
        protected override void OnValueChanged(TModel old, TModel value)
        {
            if (Owner == null)
                return;
            ModelBase.SetBackReference(old, null, Owner.EntityName, Name);
            ModelBase.SetBackReference(value, Owner, Owner.EntityName, Name);
        }

        internal override void FromContract(object value)
        {
            var model = Value as ModelBase;
            // Reads Id from the contract by reflection. It is null when the contract is null or
            // has no Id property.
            long? id = (long?)value?.GetType().GetProperty("Id")?.GetValue(value);
            // The held model is updated in place only when it is the same entity or still new. For
            // example, with a held id of 5 and a contract id of 7, Transform gets null and builds
            // a fresh model. A null contract makes Transform return null, which empties the node.
            Load((TModel)(object)ModelAdapter.Transform(model != null && (model.Id.Value == id || model.IsNew) ? model : null, value, typeof(TModel)));
        }

        internal override object ToContract(Type contractType)
        {
            return Value == null ? null : ModelAdapter.ToDataContract((ModelBase)(object)Value, contractType);
        }
    }

    /// <summary>
    /// The list of a composition: its items point back at the owner, and it knows which persisted items were
    /// removed from it (an existing item removed goes in, added back comes out, a new item never goes in).
    /// </summary>
    public class ModelValueNodeCollection<TValueNode, TModel> : ValueNode<NodeBase<TValueNode>>, INodeListener, IModelHolder
        where TValueNode : ModelValueNode<TModel>, new() where TModel : class
    {
        /// <summary>
        /// The ids of the items as last read from a contract; RemovedIds compares the current items
        /// against them.
        /// </summary>
        private readonly List<long> _persistedIds = new List<long>();

        /// <summary>
        /// For example, with ids 3, 4 and 5 read and the list now holding 4 and a new item,
        /// RemovedIds is 3 and 5. A null list counts every read id as removed.
        /// </summary>
        public List<long> RemovedIds => _persistedIds.Where(id => Value == null || !Value.Any(node => Id(node.Value) == id)).ToList();

        IEnumerable<ModelBase> IModelHolder.Models => Value == null ? Enumerable.Empty<ModelBase>() : Value.Select(node => node.Value).OfType<ModelBase>();

        /// <summary>
        /// Models are compared by reference, not by id.
        /// </summary>
        public bool Contains(TModel model)
        {
            return Value != null && Value.Any(node => node.Value == model);
        }

        public bool Remove(TModel model)
        {
            TValueNode node = Value?.FirstOrDefault(candidate => candidate.Value == model);
            return node != null && Value.RemoveChildNode(node);
        }

        /// <summary>
        /// Replacing the whole list moves the listener to the new list. It then runs Removed for
        /// each old item and Added for each new one, so back references and dirtiness follow just
        /// as they do for single edits.
        /// </summary>
        protected override void OnValueChanged(NodeBase<TValueNode> old, NodeBase<TValueNode> value)
        {
            if (old != null)
            {
                old.Listener = null;
                foreach (TValueNode node in old)
                    ((INodeListener)this).Removed(node);
            }
            if (value != null)
            {
                value.Listener = this;
                foreach (TValueNode node in value)
                    ((INodeListener)this).Added(node);
            }
        }

        /// <summary>
        /// With no owner, adding an item does nothing here. Otherwise its model is pointed back at
        /// the owner and the owner is marked dirty.
        /// </summary>
        void INodeListener.Added(Node node)
        {
            if (Owner != null)
            {
                ModelBase.SetBackReference(((TValueNode)node).Value, Owner, Owner.EntityName, Name);
                Owner.MarkDirty();
            }
        }

        void INodeListener.Removed(Node node)
        {
            if (Owner != null)
            {
                ModelBase.SetBackReference(((TValueNode)node).Value, null, Owner.EntityName, Name);
                Owner.MarkDirty();
            }
        }

        /// <summary>
        /// Takes the models a contract lists: those the list holds already (by id, or the new ones in their
        /// order) are updated in place and keep their places; the others follow.
        /// </summary>
        internal override void FromContract(object value)
        {
            // A composition contract gives its ExistingItems, and any other contract is read
            // through its Items property. A null contract or null Items gives an empty sequence,
            // which empties the list.
            IEnumerable contracts = value is ICompositionListDataContract composition ? composition.ExistingItems
                : (IEnumerable)value?.GetType().GetProperty("Items").GetValue(value) ?? Enumerable.Empty<object>();
            List<TValueNode> nodes = Value?.ToList() ?? new List<TValueNode>();
            var kept = new List<TValueNode>();
            var added = new List<TValueNode>();
            foreach (object contract in contracts)
            {
                long id = (long)contract.GetType().GetProperty("Id").GetValue(contract);
                // An item with the contract's id is matched first. Failing that, the first unsaved
                // item (id 0 or below) not yet matched is taken, so new items pair with returned
                // contracts in order. For example, with [new A, new B] and contracts 10 and 11, A
                // takes 10 and B takes 11.
                TValueNode node = nodes.FirstOrDefault(candidate => Id(candidate.Value) == id)
                    ?? nodes.FirstOrDefault(candidate => Id(candidate.Value) <= 0 && !kept.Contains(candidate));
                if (node == null)
                {
                    node = new TValueNode();
                    added.Add(node);
                }
                else
                {
                    kept.Add(node);
                }
                // A matched item's model is updated in place; an unmatched new node has a null
                // value, so Transform builds a model for it.
                node.Load((TModel)(object)ModelAdapter.Transform(node.Value as ModelBase, contract, typeof(TModel)));
            }
            // Items the contract no longer lists are dropped. Kept items stay in their old order
            // and new ones come after: old [5, 6, 7] with contract [7, 9, 5] gives [5, 7, 9].
            List<TValueNode> all = nodes.Where(kept.Contains).Concat(added).ToList();
            // An empty result is stored as null, not as an empty list.
            Load(all.Count == 0 ? null : new NodeBase<TValueNode>(all) { Listener = this });
            // The ids just read become the baseline for RemovedIds, so nothing counts as removed
            // right after a read.
            _persistedIds.Clear();
            _persistedIds.AddRange(all.Select(node => Id(node.Value)));
        }

        /// <summary>A composition list contract (new items, existing items, ids of the removed ones) or a plain list of contracts.</summary>
        internal override object ToContract(Type contractType)
        {
            // A plain list contract carries every item in Items, or is null when the list is null.
            // It has no place for removals.
            if (!typeof(ICompositionListDataContract).IsAssignableFrom(contractType))
            {
                Type item = contractType.GetGenericArguments()[0];
                return Value == null ? null : Activator.CreateInstance(contractType).With("Items", List(item, Value.Select(node => node.Value)));
            }
            // The first generic argument is the contract type of new items, and the second that of
            // existing ones.
            Type[] types = contractType.GetGenericArguments();
            List<TModel> models = Value?.Select(node => node.Value).ToList() ?? new List<TModel>();
            List<long> removed = RemovedIds;
            // Items with id 0 or below go as new and positive ids as existing. Each part that
            // would be empty is left null; for example, with no removals DeletedEntities is null.
            return Activator.CreateInstance(contractType)
                .With("NewEntities", Contracts(types[0], models.Where(model => Id(model) <= 0)))
                .With("ExistingEntities", Contracts(types[1], models.Where(model => Id(model) > 0)))
                .With("DeletedEntities", removed.Count == 0 ? null : new CustomListDataContract<long> { Items = new CustomList<long>(removed) });
        }

        private static object Contracts(Type item, IEnumerable<TModel> models)
        {
            IList list = List(item, models);
            return list.Count == 0 ? null : Activator.CreateInstance(typeof(CustomListDataContract<>).MakeGenericType(item)).With("Items", list);
        }

        private static IList List(Type item, IEnumerable<TModel> models)
        {
            var list = (IList)Activator.CreateInstance(typeof(CustomList<>).MakeGenericType(item));
            foreach (TModel model in models)
                list.Add(ModelAdapter.ToDataContract((ModelBase)(object)model, item));
            return list;
        }

        private static long Id(TModel model)
        {
            // A null model, one that is not a ModelBase, or one with no id counts as 0, which
            // means new.
            return (model as ModelBase)?.Id.Value ?? 0;
        }
    }

    /// <summary>The ids of an aggregation list, with those added and removed (or changed in place) since it was read (each list exists once something went in it).</summary>
    public class AggregationIdsValueNode : ValueNode<NodeBase<Int64ValueNode>>, INodeListener
    {
        /// <summary>
        /// Replaced by a freshly loaded list on each FromContract. Between reads, it follows the
        /// nodes added to or removed from the list.
        /// </summary>
        private AggregationIdList _ids = new AggregationIdList();

        public List<long> AddedIds => Ids.AddedIds;

        public List<long> RemovedIds => Ids.RemovedIds;

        /// <summary>The ids, with those the list's items were changed to in place taken in.</summary>
        private AggregationIdList Ids
        {
            get
            {
                // Editing an item's value in place does not call the listener, so this getter
                // reconciles. Ids no longer present are removed and new values are added: with 3
                // and 4 tracked and an item edited from 4 to 8, 4 goes out and 8 comes in. A null
                // item value counts as 0.
                List<long> values = Value?.Select(node => node.Value.GetValueOrDefault()).ToList() ?? new List<long>();
                foreach (long id in _ids.Except(values).ToList())
                    _ids.Remove(id);
                foreach (long id in values.Except(_ids).ToList())
                    _ids.Add(id);
                return _ids;
            }
        }

        /// <summary>
        /// Mirrors the collection: the listener moves to the new list, and the ids follow the
        /// swapped items.
        /// </summary>
        protected override void OnValueChanged(NodeBase<Int64ValueNode> old, NodeBase<Int64ValueNode> value)
        {
            if (old != null)
            {
                old.Listener = null;
                foreach (Int64ValueNode node in old)
                    _ids.Remove(node.Value.GetValueOrDefault());
            }
            if (value != null)
            {
                value.Listener = this;
                foreach (Int64ValueNode node in value)
                    _ids.Add(node.Value.GetValueOrDefault());
            }
        }

        void INodeListener.Added(Node node)
        {
            _ids.Add(((Int64ValueNode)node).Value.GetValueOrDefault());
            Owner?.MarkDirty();
        }

        void INodeListener.Removed(Node node)
        {
            _ids.Remove(((Int64ValueNode)node).Value.GetValueOrDefault());
            Owner?.MarkDirty();
        }

        internal override void FromContract(object value)
        {
            // A null contract and a null id list both read as no ids, which leaves the node null.
            // Otherwise each new item node carries this node's Owner.
            List<long> ids = ((AggregationListDataContract)value)?.ExistingAggregationIds ?? new List<long>();
            _ids = new AggregationIdList();
            _ids.Load(ids);
            Load(ids.Count == 0 ? null : new NodeBase<Int64ValueNode>(ids.Select(id => new Int64ValueNode(id) { Owner = Owner })) { Listener = this });
        }

        internal override object ToContract(Type contractType)
        {
            // Each of the three reads goes through the Ids getter, so in-place edits are taken in
            // before the lists are built. An AddedIds or RemovedIds that is null is sent as null.
            return new AggregationListDataContract
            {
                ExistingAggregationIds = new CustomList<long>(Ids),
                NewAggregationIds = AddedIds == null ? null : new CustomList<long>(AddedIds),
                DeletedAggregationIds = RemovedIds == null ? null : new CustomList<long>(RemovedIds)
            };
        }
    }

    internal static class ContractExtensions
    {
        /// <summary>Sets a property of a contract by name; answers the contract.</summary>
        public static object With(this object contract, string property, object value)
        {
            // A property name the contract lacks makes GetProperty return null, and SetValue then
            // throws. Returning the contract lets several calls chain on one object.
            contract.GetType().GetProperty(property).SetValue(contract, value);
            return contract;
        }
    }
}
