/*
 * Tests MVC models and their adapters against the test service: transforming contracts to models
 * and back, dirty tracking of a string list, id changes tracked as added and removed ids, and
 * errors of a nested model reaching ModelState and the rendered summary. The helpers Aggregated
 * and PersistedRoot persist models, each root getting a fresh aggregated entity as its
 * SimpleAggregationId, and hand back ids or models the tests read back through GetById.
 */
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Web.UI;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Common.Shared.ValidatorRules;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Vortal.CommonLibrary.MvcLib.ViewElements.Elements;
using Vortal.CommonLibrary.SOA;

namespace QuateZo.Tests
{
    [TestFixture]
    public class MvcModelTests : BaseTest
    {
        [Test]
        public void ModelReadWithAuditFieldsTransformsBack()
        {
            RootEntityModel model;
            using (var client = new TestServiceClient())
            {
                // Reads a freshly persisted root and asks for its audit fields too.
                var request = new RootEntityGetByIdRequestMessage(new RequestMessageInfo { ApplicationName = CommonSettings.ApplicationName }) { Id = PersistedRoot().Id.Value.Value, GetAuditFields = true };
                model = TestModelsAdapter.Transform(null, client.RootEntityGetById(request).QueryResult);
            }
            model.Name.Value = "changed";
            RootEntityDataContract contract = TestModelsAdapter.Transform(model);
            Assert.AreEqual("changed", contract.Name);
            // The audit fields came in with the read, yet the contract made from the model carries
            // none.
            Assert.IsNull(contract.AuditFields);
        }

        [Test]
        public void InterfaceTypedChildrenTransformToTheirContracts()
        {
            var model = new RootEntityModel();
            model.ChildEntities.Value = new NodeBase<ITestEntityModelValueNode>();
            // Two children of different model classes behind the same node type; each must become
            // its own contract class, in order.
            model.ChildEntities.Value.AddChildNode(new ITestEntityModelValueNode(new AggregatedEntityModel()));
            model.ChildEntities.Value.AddChildNode(new ITestEntityModelValueNode(new RootEntityModel()));
            CustomList<ITestEntityDataContract> items = TestModelsAdapter.Transform(model).ChildEntities.Items;
            Assert.IsInstanceOf<AggregatedEntityDataContract>(items[0]);
            Assert.IsInstanceOf<RootEntityDataContract>(items[1]);
        }

        [Test]
        public void AddingToAStringListMakesTheModelDirty()
        {
            // The model starts from a contract holding the single string a, so adding b is its
            // only change.
            var model = ModelAdapter.Transform<NonPersistedAttributesEntityModel>(null, new NonPersistedAttributesEntityDataContract { TextListAtt = new CustomList<string> { "a" } });
            model.TextListAtt.Value.AddChildNode(new StringValueNode("b"));
            Assert.IsTrue(model.IsDirty);
        }

        [Test]
        public void AggregationIdChangedInPlaceIsTracked()
        {
            // Three aggregated entities; the root below lists second and third, and PersistedRoot
            // makes a fourth for SimpleAggregationId.
            long first = Aggregated(), second = Aggregated(), third = Aggregated();
            RootEntityModel model = RootEntityModel.GetById(PersistedRoot(second, third).Id.Value.Value);
            // Replaces the first id in place, second becoming first, without adding or removing a
            // node.
            model.ListAggregationIds.Value[0].Value = first;
            Assert.IsTrue(model.IsDirty);
            // The in-place change counts as first added and second removed.
            CollectionAssert.AreEqual(new[] { first }, model.ListAggregationIds.AddedIds);
            CollectionAssert.AreEqual(new[] { second }, model.ListAggregationIds.RemovedIds);
            model.Persist();
            // Read back after persisting, the root holds first and third, in any order.
            CollectionAssert.AreEquivalent(new[] { first, third }, RootEntityModel.GetById(model.Id.Value.Value).ListAggregationIds.Value.Select(node => node.Value.Value));
        }

        [Test]
        public void ErrorsOfANestedModelReachModelStateAndSummary()
        {
            var model = new RootEntityModel();
            model.SimpleComposition.Value = new ChildEntityModel();
            model.SimpleComposition.Value.Name.Rules.Add(new RequiredRule());
            var modelState = new ModelStateDictionary();
            // The only rule is Required on the nested Name, left unset, so validation fails.
            Assert.IsFalse(model.Validate(modelState));
            // The error is stored under the key Name, not under a path through SimpleComposition.
            Assert.AreEqual("Value is required.", modelState["Name"].Errors[0].ErrorMessage);
            using (var output = new StringWriter())
            {
                using (var htmlWriter = new HtmlTextWriter(output))
                {
                    // The summary reaches the model through the delegate and must render the
                    // nested error too.
                    new MVCViewValidationSummary { ValueNode = () => model }.Render(htmlWriter);
                    StringAssert.Contains("Value is required.", output.ToString());
                }
            }
        }

        /// <summary>
        /// Persists an aggregated model named aggregated and returns its id.
        /// </summary>
        private static long Aggregated()
        {
            var model = new AggregatedEntityModel();
            model.Name.Value = "aggregated";
            model.Persist();
            return model.Id.Value.Value;
        }

        /// <summary>
        /// Persists a root named root with a fresh aggregated entity and the given ids in its list,
        /// in order; with no ids the list is empty.
        /// </summary>
        private static RootEntityModel PersistedRoot(params long[] ids)
        {
            var model = new RootEntityModel();
            model.Name.Value = "root";
            model.SimpleAggregationId.Value = Aggregated();
            model.ListAggregationIds.Value = new NodeBase<Int64ValueNode>();
            foreach (long id in ids)
                model.ListAggregationIds.Value.AddChildNode(new Int64ValueNode(id));
            model.Persist();
            return model;
        }
    }
}
