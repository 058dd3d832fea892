/*
 * Sends a create/update/delete request to the test service that holds one entity to create, with
 * only its Name set. The request is stamped with the system user, application and company. The
 * test checks that exactly one created entity comes back with a service-assigned Id, version 1 and
 * the same name.
 */
using System;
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
	public class TestServiceTests : BaseTest
	{
    [Test]
    public void CreateBT()
    {
      using (TestServiceClient proxy = new TestServiceClient())
      {
        CUDAggregatedEntityRequestMessage request = new CUDAggregatedEntityRequestMessage(new RequestMessageInfo { ApplicationName = Vortal.CommonLibrary.Common.CommonSettings.ApplicationName, CompanyCode = Vortal.CommonLibrary.Common.CommonSettings.SystemCompanyCode, UserCode = Vortal.CommonLibrary.Common.CommonSettings.SystemUserCode });
        request.EntitiesToCreate = new CustomListDataContract<AggregatedEntityCreateDataContract>();
        // The wrapper and its inner Items list are both assigned before the entity is added below.
        request.EntitiesToCreate.Items = new Vortal.CommonLibrary.Collections.CustomList<AggregatedEntityCreateDataContract>();
        var entity1 = new AggregatedEntityCreateDataContract()
          {
            Name = "AggregatedEntity",
          };
        request.EntitiesToCreate.Add(entity1);
        
        var response = proxy.CUDAggregatedEntity(request);

        Assert.IsNotNull(response);
        Assert.IsNotNull(response.CreatedEntities);
        Assert.AreEqual(1, response.CreatedEntities.Count);
        var entity = response.CreatedEntities.Items.First();
        // The create contract sets only Name, so a positive Id shows the service generated the
        // key.
        Assert.IsTrue(entity.Id > 0);
        // A newly created entity is expected to start at version 1.
        Assert.AreEqual(1, entity.VersionNumber);
        Assert.AreEqual(entity1.Name, entity.Name);
      }
    }
	}
}
