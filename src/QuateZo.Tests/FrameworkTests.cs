/*
 * Covers assorted framework behaviour: a repository query filtering houses for sale, a service
 * update whose composition points at another root's child, a range rule on text that is no number,
 * BTLogs kept per thread by LatePersister, a decimal surviving an XML round trip, and an
 * aggregation list whose id list follows each insert and replacement. Each test sets up its
 * entities, acts once and asserts on repository reads, validation errors or logs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Common.Shared.ValidatorRules;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;
using Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Vortal.CommonLibrary.SOA;

namespace QuateZo.Tests
{
    [TestFixture]
    public class FrameworkTests : BaseTest
    {
        [Test]
        public void HousesForSaleAnswersNoHouseThatIsNotForSale()
        {
            // The only house is not for sale, so the query must answer nothing.
            new House { Name = "Barn", NumberOfRooms = 2, IsForSale = false }.Persist();
            CollectionAssert.IsEmpty(House.Repository.HousesForSale());
        }

        [Test]
        public void CompositionContractOfAnotherEntitysChildLeavesThatChildAlone()
        {
            var aggregated = new AggregatedEntity { Name = "Shared" };
            aggregated.Persist();
            // Both roots share one aggregated entity but each owns its own composed child.
            var first = new RootEntity { Name = "First", SimpleAggregation = aggregated, SimpleComposition = new ChildEntity { Name = "First's" } };
            var second = new RootEntity { Name = "Second", SimpleAggregation = aggregated, SimpleComposition = new ChildEntity { Name = "Second's" } };
            first.Persist();
            second.Persist();

            // The update for First names Second's child as its composition, renamed to Taken;
            // VersionNumber is the one First was just persisted with.
            var contract = new RootEntityUpdateDataContract { Id = first.Id, VersionNumber = first.VersionNumber, Name = "First", SimpleAggregationId = aggregated.Id,
                SimpleComposition = new ChildEntityUpdateDataContract { Id = second.SimpleComposition.Id, Name = "Taken" } };
            using (var client = new TestServiceClient())
                client.CUDRootEntity(new CUDRootEntityRequestMessage(new RequestMessageInfo { ApplicationName = CommonSettings.ApplicationName })
                {
                    EntitiesToUpdate = new CustomListDataContract<RootEntityUpdateDataContract> { Items = new CustomList<RootEntityUpdateDataContract> { contract } }
                });

            // Second's child keeps its name and stays with Second, and First keeps its own child,
            // so the update must neither rename nor move another root's child.
            Assert.AreEqual("Second's", ChildEntity.Repository.GetById(second.SimpleComposition.Id).Name);
            Assert.AreEqual(second.SimpleComposition.Id, RootEntity.Repository.GetById(second.Id).SimpleComposition.Id);
            Assert.AreEqual(first.SimpleComposition.Id, RootEntity.Repository.GetById(first.Id).SimpleComposition.Id);
        }

        [Test]
        public void ComparisonRuleOnTextThatIsNoNumberIsInvalid()
        {
            // The value is text that is no number, so the int range 1 to 10 can't hold and
            // validation fails with the rule's message.
            var node = new StringValueNode("many") { Rules = { new RangeRule<int>(1, 10) } };
            Assert.IsFalse(node.Validate());
            Assert.AreEqual("Value must be between 1 and 10.", node.Errors.Single().Message);
        }

        [Test]
        public void LogsOfAnotherThreadAreItsOwn()
        {
            // Writes one BTLog named Mine on this thread before the other thread runs.
            using (new BusinessTransaction("Mine", new ApplicationInfo(), new SessionInfo(), new ProcessInfo(), false))
            {
            }
            IList<BaseEntity> theirs = null;
            var other = new Thread(() =>
            {
                using (new BusinessTransaction("Theirs", new ApplicationInfo(), new SessionInfo(), new ProcessInfo(), false))
                {
                }
                // Read and cleared on the other thread; theirs is read below only after Join, once
                // that thread has finished.
                theirs = LatePersister.GetAll();
                LatePersister.Clear();
            });
            other.Start();
            other.Join();

            // The other thread saw only its own log, and clearing there left this thread's Mine
            // log in place.
            Assert.AreEqual("Theirs", ((BTLog)theirs.Single()).Name);
            Assert.AreEqual("Mine", LatePersister.GetAll<BTLog>().Single().Name);
        }

        [Test]
        public void XmlKeepsEveryDecimal()
        {
            var entity = new PrimitiveAttributesEntity { DecimalAtt = 1.2345m };
            string xml;
            using (var text = new StringWriter())
            {
                // The writer is disposed before ToString so its buffered output reaches the
                // StringWriter; with no declaration the text begins with the entity's element.
                using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    entity.SerializeToXml(writer, null);
                xml = text.ToString();
            }

            PrimitiveAttributesEntity clone;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // Moves the reader onto that first element before the deserializer reads it.
                reader.Read();
                clone = BaseEntityDeserializer.DeserializeFromXml<PrimitiveAttributesEntity>(reader, null);
            }
            // All four decimal places of 1.2345 must come back.
            Assert.AreEqual(1.2345m, clone.DecimalAtt);
        }

        [Test]
        public void AggregationListKeepsItsIdsInTheOrderOfItsItems()
        {
            // Persisted first so that each has an id for ListAggregationIds.
            AggregatedEntity[] aggregated = Enumerable.Range(1, 4).Select(i => new AggregatedEntity { Name = "Aggregated" + i }).ToArray();
            foreach (AggregatedEntity entity in aggregated)
                entity.Persist();
            var root = new RootEntity();
            root.ListAggregation.Add(aggregated[0]);
            root.ListAggregation.Add(aggregated[1]);

            // After the two adds the list is a0, a1; inserting a2 at 0 gives a2, a0, a1, and
            // replacing index 1 with a3 gives a2, a3, a1.
            root.ListAggregation.Insert(0, aggregated[2]);
            root.ListAggregation[1] = aggregated[3];

            // The id list must follow the items in the same order after both changes.
            CollectionAssert.AreEqual(new[] { aggregated[2].Id, aggregated[3].Id, aggregated[1].Id }, root.ListAggregationIds);
            CollectionAssert.AreEqual(new[] { aggregated[2], aggregated[3], aggregated[1] }, root.ListAggregation);
        }
    }
}
