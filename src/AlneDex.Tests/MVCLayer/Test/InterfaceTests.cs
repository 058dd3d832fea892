/*
 * Fetches the test entities from the test service, converts the response into a value node
 * collection and checks the concrete types and ids that come back. The assertions rely on the
 * service returning a fixed data set in a fixed order: a root entity with Id 1 and an aggregated
 * entity with Id 2 at top level, each holding two children of mixed types.
 */
using QuateZo.Tests;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using System.Linq;
using Vortal.CommonLibrary.SOA;

namespace AlneDex.Tests.MVCLayer.Test
{
    /// <summary>
    /// Tests created to test if interface code is functioning properly
    /// </summary>
    [TestFixture]
    public class InterfaceTests : BaseTest
    {
        /// <summary>
        /// Gets all entities from server and creates interface from code and tests if it is properly populated
        /// </summary>
        [Test]
        public void InterfaceModelTests()
        {
            using (var client = new TestServiceClient())
            {
                // The request identity uses the same common settings as MDARequestMessageInfo in
                // CoreTests, written out inline here.
                GetITestEntitiesRequestMessage req = new GetITestEntitiesRequestMessage(new RequestMessageInfo()
                {
                    ApplicationName = Vortal.CommonLibrary.Common.CommonSettings.ApplicationName,
                    CompanyCode = Vortal.CommonLibrary.Common.CommonSettings.SystemCompanyCode,
                    UserCode = Vortal.CommonLibrary.Common.CommonSettings.SystemUserCode
                });
                var response = client.GetITestEntities(req);
                ITestEntityModelValueNodeCollection iCollection = new ITestEntityModelValueNodeCollection();
                iCollection.Value = TestModelsAdapter.Transform(null, response.Entities);

                Assert.IsNotNull(iCollection.Value);
                // Types are checked with "is" because one collection can hold different concrete
                // models at each position.
                Assert.IsTrue(iCollection.Value.First().Value is RootEntityModel);
                Assert.IsTrue(iCollection.Value.Last().Value is AggregatedEntityModel);
                Assert.AreEqual(1, iCollection.Value.First().Value.Id.Value);
                Assert.AreEqual(2, iCollection.Value.Last().Value.Id.Value);
                Assert.IsTrue(iCollection.Value.First().Value.ChildEntities.Value.First().Value is AggregatedEntityModel);
                Assert.IsTrue(iCollection.Value.First().Value.ChildEntities.Value.Last().Value is RootEntityModel);
                // Children of entity 1 are expected to be an aggregated entity with Id 3 and a
                // root entity with Id 4; only the first and last children are checked.
                Assert.AreEqual(3, iCollection.Value.First().Value.ChildEntities.Value.First().Value.Id.Value);
                Assert.AreEqual(4, iCollection.Value.First().Value.ChildEntities.Value.Last().Value.Id.Value);

                Assert.IsTrue(iCollection.Value.Last().Value.ChildEntities.Value.First().Value is AggregatedEntityModel);
                Assert.IsTrue(iCollection.Value.Last().Value.ChildEntities.Value.Last().Value is RootEntityModel);
                Assert.AreEqual(5, iCollection.Value.Last().Value.ChildEntities.Value.First().Value.Id.Value);
                Assert.AreEqual(6, iCollection.Value.Last().Value.ChildEntities.Value.Last().Value.Id.Value);
            }
        }
    }
}
