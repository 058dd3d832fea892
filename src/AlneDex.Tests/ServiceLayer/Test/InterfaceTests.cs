/*
 * Calls the test service through its client proxy and checks that a collection can carry items of
 * different concrete contract types. The request is stamped with the system user, application and
 * company from common settings. The test then confirms that the first item has Id 1 and is a
 * RootEntityDataContract, and the last has Id 2 and is an AggregatedEntityDataContract.
 */
using NUnit.Framework;
using System.Linq;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Serialization;
using Vortal.CommonLibrary.SOA;
using MDAUnitTests.Services.Contracts.Test;
using QuateZo.Tests;

namespace AlneDex.Tests.ServiceLayer.Test
{
    [TestFixture]
    public class InterfaceTests : BaseTest
    {
        [Test]
        public void InterfaceDataContractCollection()
        {
            // The using block disposes the proxy when the test ends, even if an assertion throws.
            using (TestServiceClient proxy = new TestServiceClient())
            {
                var request = new GetITestEntitiesRequestMessage(new RequestMessageInfo()
                {
                    UserCode = CommonSettings.SystemUserCode,
                    ApplicationName = CommonSettings.ApplicationName,
                    CompanyCode = CommonSettings.SystemCompanyCode
                });

                var response = proxy.GetITestEntities(request);
                Assert.IsNotNull(response);
                Assert.AreEqual(1, response.Entities.Items.First().Id);
                Assert.AreEqual(2, response.Entities.Items.Last().Id);
                // The type checks fail if the items come back as one shared base type instead of
                // their own subtypes.
                Assert.IsTrue(response.Entities.Items.First() is RootEntityDataContract);
                Assert.IsTrue(response.Entities.Items.Last() is AggregatedEntityDataContract);
            }
        }
    }
}
