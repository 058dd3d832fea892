/*
 * Helpers for CoreTests that create an aggregated entity through the test service and build the
 * request identity from common settings. CreateAggregatedEntityModel sends a single create request
 * and returns a model rebuilt from the service response, not the local one.
 */
using QuateZo.Tests;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.SOA;

namespace AlneDex.Tests.MVCLayer.Test
{
    public partial class CoreTests : BaseTest
    {
        ///Creates aggregated entity with predefined model
        private static AggregatedEntityModel CreateAggregatedEntityModel(TestServiceClient client)
        {
            var model = new AggregatedEntityModel();
            model.Name.Value = "SampleAgg";
            var createPPSEntityReq = new CUDAggregatedEntityRequestMessage(MDARequestMessageInfo());
            // The list is created with an empty Items collection so that the Add below has a
            // collection to put the entity in.
            createPPSEntityReq.EntitiesToCreate =
                new CustomListDataContract<AggregatedEntityCreateDataContract> { Items = new Vortal.CommonLibrary.Collections.CustomList<AggregatedEntityCreateDataContract>() { } };
            createPPSEntityReq.EntitiesToCreate.Add(TestModelsAdapter.TransformToCreate(model));

            var createPPSEntityResp = client.CUDAggregatedEntity(createPPSEntityReq);
            // Items[0] is taken because exactly one entity was sent; the local model is replaced
            // so the caller gets the values the service returned.
            model = TestModelsAdapter.Transform(null, createPPSEntityResp.CreatedEntities.Items[0]);

            return model;
        }

        //Returns RequestMessageInfo class for usage in MDA libraries
        private static RequestMessageInfo MDARequestMessageInfo()
        {
            return new RequestMessageInfo()
            {
                ApplicationName = Vortal.CommonLibrary.Common.CommonSettings.ApplicationName,
                CompanyCode = Vortal.CommonLibrary.Common.CommonSettings.SystemCompanyCode,
                UserCode = Vortal.CommonLibrary.Common.CommonSettings.SystemUserCode
            };
        }
    }
}
