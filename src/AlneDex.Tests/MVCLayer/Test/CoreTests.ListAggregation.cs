/*
 * An NUnit test drives a root entity's list of aggregated ids through create, save, reload, edit
 * and delete, using the model layer for most steps and a test service client for setup and
 * deletion. One client is shared by every step: it creates the aggregated entities and, at the
 * end, sends the delete request. The list is a tree node whose Int64 children hold ids. Between
 * saves the list records pending adds and removes in AddedIds and RemovedIds, and the test checks
 * when those are null, empty or counted. Each stage reads back the list after a Persist or a
 * GetById, so the steps must run in this order.
 */
using MDAUnitTests.Entities;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Mvc.Test.Models.Generated;
using MDAUnitTests.Services.Contracts.Test;
using QuateZo.Tests;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlneDex.Tests.MVCLayer.Test
{


    [TestFixture]
    public partial class CoreTests : BaseTest
    {
        /// <summary>
        /// Several checks are made twice in a row on the same object, so repeated reads of the list
        /// must return the same count and the same first and last ids.
        /// </summary>
        [Test]
        public void ListAggregation()
        {
            // The client is disposed when the block ends, after the delete request at the end has
            // been sent through it.
            using (var client = new TestServiceClient())
            {
                // The new root has no id until its first Persist, and GetById later reads that id
                // through Id.Value.Value.
                RootEntityModel aggregationRoot = new RootEntityModel();
                AggregatedEntityModel aggr1 = CreateAggregatedEntityModel(client);
                AggregatedEntityModel aggr2 = CreateAggregatedEntityModel(client);
                AggregatedEntityModel aggr3 = CreateAggregatedEntityModel(client);
                // Both roots point their simple aggregation at aggr1 while their lists hold
                // different entities, so one root can share a simple target with another without
                // the lists mixing.
                aggregationRoot.SimpleAggregationId.Value = aggr1.Id.Value;

                // A fresh node is assigned before any child is added. Children keep the order of
                // the AddChildNode calls, which the First and Last checks rely on.
                aggregationRoot.ListAggregationIds.Value = new Vortal.CommonLibrary.MvcLib.TreeModel.NodeBase<Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes.Int64ValueNode>();
                aggregationRoot.ListAggregationIds.Value.AddChildNode(aggr2.Id);
                aggregationRoot.ListAggregationIds.Value.AddChildNode(aggr3.Id);

                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "ListAggregation has two items.");
                aggregationRoot.Persist();
                // Persist must not drop or reorder the in-memory children.
                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "ListAggregation has two items.");

                // A second root with its own list checks that saving one root leaves the other
                // root's list unchanged.
                RootEntityModel secondAggr = new RootEntityModel();
                AggregatedEntityModel aggr4 = CreateAggregatedEntityModel(client);
                AggregatedEntityModel aggr5 = CreateAggregatedEntityModel(client);
                secondAggr.SimpleAggregationId.Value = aggr1.Id.Value;

                secondAggr.ListAggregationIds.Value = new Vortal.CommonLibrary.MvcLib.TreeModel.NodeBase<Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes.Int64ValueNode>();
                secondAggr.ListAggregationIds.Value.AddChildNode(aggr4.Id);
                secondAggr.ListAggregationIds.Value.AddChildNode(aggr5.Id);
                // Saving twice with no change in between must not duplicate children: the list
                // must still hold exactly aggr4 then aggr5.
                secondAggr.Persist();
                secondAggr.Persist();

                Assert.IsNotNull(aggregationRoot.ListAggregationIds,
                    "List aggregation ids should be in sync with objects");
                Assert.IsNotNull(aggregationRoot.ListAggregationIds,
                    "List aggregation ids should be in sync with objects");

                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount);
                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount);

                Assert.AreEqual(aggr2.Id.Value, aggregationRoot.ListAggregationIds.Value.First().Value);
                Assert.AreEqual(aggr3.Id.Value, aggregationRoot.ListAggregationIds.Value.Last().Value);
                Assert.AreEqual(aggr2.Id.Value, aggregationRoot.ListAggregationIds.Value.First().Value);
                Assert.AreEqual(aggr3.Id.Value, aggregationRoot.ListAggregationIds.Value.Last().Value);

                Assert.AreEqual(2, secondAggr.ListAggregationIds.Value.ChildNodesCount);
                Assert.AreEqual(2, secondAggr.ListAggregationIds.Value.ChildNodesCount);
                Assert.AreEqual(aggr4.Id.Value, secondAggr.ListAggregationIds.Value.First().Value);
                Assert.AreEqual(aggr5.Id.Value, secondAggr.ListAggregationIds.Value.Last().Value);
                Assert.AreEqual(aggr4.Id.Value, secondAggr.ListAggregationIds.Value.First().Value);
                Assert.AreEqual(aggr5.Id.Value, secondAggr.ListAggregationIds.Value.Last().Value);

                // Reloading by id shows the list round-trips through storage with both ids in
                // their original order.
                aggregationRoot = RootEntityModel.GetById(aggregationRoot.Id.Value.Value);
                Assert.IsNotNull(aggregationRoot.ListAggregationIds.Value,
                    "The list of aggregationIds must not be null because it has 2 values.");
                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount, "ListAggregation has two items.");
                Assert.IsNotNull(aggregationRoot.ListAggregationIds, "List aggregation ids should be in sync with objects");
                Assert.AreEqual(aggr2.Id.Value, aggregationRoot.ListAggregationIds.Value.First().Value);
                Assert.AreEqual(aggr3.Id.Value, aggregationRoot.ListAggregationIds.Value.Last().Value);

                // Clearing leaves an empty node in memory with a count of 0. After Persist, and
                // again after a reload, Value is null, so a saved empty list comes back as no
                // list.
                aggregationRoot.ListAggregationIds.Value.ClearChildNodes();
                Assert.AreEqual(0, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "After clear the collection of aggregations must be empty.");
                aggregationRoot.Persist();
                Assert.IsNull(aggregationRoot.ListAggregationIds.Value,
                    "After clear the collection of aggregations must be empty.");
                aggregationRoot = RootEntityModel.GetById(aggregationRoot.Id.Value.Value);
                Assert.IsNull(aggregationRoot.ListAggregationIds.Value,
                    "After clear the collection of aggregations must be empty.");

                // The list is rebuilt on the reloaded root because its Value is null at this
                // point.
                aggregationRoot.ListAggregationIds.Value = new Vortal.CommonLibrary.MvcLib.TreeModel.NodeBase<Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes.Int64ValueNode>();
                aggregationRoot.ListAggregationIds.Value.AddChildNode(aggr2.Id);
                aggregationRoot.ListAggregationIds.Value.AddChildNode(aggr3.Id);

                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "Two items were added so the collection count must be 2.");
                aggregationRoot.Persist();
                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "Two items were added so the collection count must be 2.");
                // Saving resets change tracking: both AddedIds and RemovedIds are null, not empty,
                // until the next edit.
                Assert.IsNull(aggregationRoot.ListAggregationIds.RemovedIds,
                    "RemovedIds has to be empty.");
                Assert.IsNull(aggregationRoot.ListAggregationIds.AddedIds,
                    "Just came from Db so addedIds has to be empty.");

                // Removing index 0 drops aggr2, which was saved, so it is recorded as one removed
                // id while AddedIds stays null.
                aggregationRoot.ListAggregationIds.Value.RemoveChildNodeAt(0);
                Assert.AreEqual(1, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "One item was removed so the collection must have only one item.");
                Assert.AreEqual(1, aggregationRoot.ListAggregationIds.RemovedIds.Count,
                    "RemovedIds must have the removed Item.");
                Assert.IsNull(aggregationRoot.ListAggregationIds.AddedIds,
                    "Added Ids must be emtpy.");

                // Once this save runs, only aggr3 remains, and the tracking lists are null again.
                aggregationRoot.Persist();
                Assert.AreEqual(1, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "The collection must have one item.");
                Assert.IsNull(aggregationRoot.ListAggregationIds.RemovedIds,
                    "RemovedIds has to be empty.");
                Assert.IsNull(aggregationRoot.ListAggregationIds.AddedIds,
                    "Added Ids must be emtpy.");

                // Adding aggr4 after a save starts AddedIds with one entry and leaves RemovedIds
                // null.
                aggregationRoot.ListAggregationIds.Value.AddChildNode(aggr4.Id);

                Assert.AreEqual(2, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "The collection must have two items.");
                Assert.IsNull(aggregationRoot.ListAggregationIds.RemovedIds,
                    "RemovedIds has to be empty.");
                Assert.AreEqual(1, aggregationRoot.ListAggregationIds.AddedIds.Count,
                    "Added Ids must have one item.");

                // Index 1 is the aggr4 just added, so the list goes from [aggr3, aggr4] to
                // [aggr3]. The pending add is withdrawn: AddedIds stays as an empty list with a
                // count of 0, and RemovedIds stays null because aggr4 was never saved.
                aggregationRoot.ListAggregationIds.Value.RemoveChildNodeAt(1);
                Assert.AreEqual(1, aggregationRoot.ListAggregationIds.Value.ChildNodesCount,
                    "The collection must be empty.");
                Assert.IsNull(aggregationRoot.ListAggregationIds.RemovedIds,
                    "RemovedIds has to be empty.");
                Assert.AreEqual(0, aggregationRoot.ListAggregationIds.AddedIds.Count,
                    "Added Ids must be empty.");

                // Setting Value to null replaces the list outright, and the null survives the
                // following Persist.
                aggregationRoot.ListAggregationIds.Value = null;
                Assert.IsNull(aggregationRoot.ListAggregationIds.Value,
                    "The List Value was set to null so it should be empty.");

                aggregationRoot.Persist();
                Assert.IsNull(aggregationRoot.ListAggregationIds.Value,
                "After being set to null the collection of aggregations must be empty.");

                // Deletion goes through the service contract instead of the model.
                // EntitiesToDelete gets an empty Items list before the root's id is added to it.
                CUDRootEntityRequestMessage request = new CUDRootEntityRequestMessage(MDARequestMessageInfo());
                request.EntitiesToDelete = new Vortal.CommonLibrary.SOA.CustomListDataContract<long>()
                {
                    Items = new Vortal.CommonLibrary.Collections.CustomList<long>()
                };
                request.EntitiesToDelete.Add(aggregationRoot.Id.Value.Value);

                client.CUDRootEntity(request);

                // After the delete, GetById returns null for the removed id.
                aggregationRoot = RootEntityModel.GetById(aggregationRoot.Id.Value.Value);
                Assert.IsNull(aggregationRoot, "The entity was deleted so it should be null.");
            }
        }
    }
}
