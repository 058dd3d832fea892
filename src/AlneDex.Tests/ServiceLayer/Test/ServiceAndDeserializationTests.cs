/*
 * Runs three checks against the test service and the binary deserializer: a paged, ordered query
 * of houses for sale, a binary round trip of an interface-typed list holding unsaved entities of
 * two classes, and the logs written for a service call made outside any execution context. Each
 * test builds its data, acts through a TestServiceClient or the serializer, then reads the answer
 * or the LatePersister logs.
 */
using System;
using System.IO;
using System.Linq;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using QuateZo.Tests;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;
using Vortal.CommonLibrary.SOA;

namespace AlneDex.Tests.ServiceLayer.Test
{
    [TestFixture]
    public class ServiceAndDeserializationTests : BaseTest
    {
        /// <summary>
        /// Request info naming the application, company and user from CommonSettings; both service
        /// tests build their request messages with it.
        /// </summary>
        private static RequestMessageInfo Info()
        {
            return new RequestMessageInfo { ApplicationName = CommonSettings.ApplicationName, CompanyCode = CommonSettings.SystemCompanyCode, UserCode = CommonSettings.SystemUserCode };
        }

        [Test]
        public void HousesForSaleFromTheFirstRowAnswersUpToEndIdx()
        {
            // All three houses are for sale, so only the ordering and the indices decide which
            // come back.
            foreach (string name in new[] { "Elm", "Birch", "Cedar" })
                new House { Name = name, NumberOfRooms = 3, IsForSale = true }.Persist();

            using (TestServiceClient client = new TestServiceClient())
            {
                // Sorted by name the rows are Birch, Cedar, Elm; the expected answer holds the
                // first two, so with StartIdx 0 and EndIdx 2 Elm stays out.
                HousesForSaleRequestMessage request = new HousesForSaleRequestMessage(Info()) { OrderParam = HousesForSaleOrderParamDataContract.NameAsc, StartIdx = 0, EndIdx = 2 };
                CollectionAssert.AreEqual(new[] { "Birch", "Cedar" }, client.HousesForSale(request).QueryResult.Items.Select(house => house.Name).ToArray());
            }
        }

        [Test]
        public void InterfaceTypedListOfUnsavedEntitiesDeserializesEachItem()
        {
            RootEntity root = new RootEntity { Name = "Shed" };
            root.ChildEntities.Add(new AggregatedEntity { Name = "Rake" });
            root.ChildEntities.Add(new RootEntity { Name = "Loft" });

            RootEntity clone;
            using (MemoryStream stream = new MemoryStream())
            {
                root.SerializeToBinary(stream);
                // Writing leaves the stream at its end; without the rewind the reader would start
                // there and find nothing.
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                    clone = BaseEntityDeserializer.DeserializeFromBinary<RootEntity>(reader);
            }

            // Each item keeps its own class through the round trip: the first an AggregatedEntity,
            // the second a RootEntity still named Loft.
            Assert.IsInstanceOf<AggregatedEntity>(clone.ChildEntities[0]);
            Assert.AreEqual("Loft", ((RootEntity)clone.ChildEntities[1]).Name);
        }

        [Test]
        public void CallOutsideAnyExecutionContextIsLinkedToItsExecution()
        {
            Assert.IsFalse(ExecutionContext.HasContext);
            using (TestServiceClient client = new TestServiceClient())
                client.SampleQuerySingle(new SampleQuerySingleRequestMessage(Info()));

            // Single throws unless exactly one log of its kind exists, so the call must write one
            // call log, one execution log and one BTLog, all with the same non-empty execution id.
            Guid id = LatePersister.GetAll<ServiceOperationCallLog>().Single().ExecutionUniqueId;
            Assert.AreNotEqual(Guid.Empty, id);
            Assert.AreEqual(id, LatePersister.GetAll<ServiceOperationExecutionLog>().Single().ExecutionUniqueId);
            Assert.AreEqual(id, LatePersister.GetAll<BTLog>().Single().ExecutionUniqueId);
        }
    }
}
