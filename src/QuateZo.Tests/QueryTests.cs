/*
 * Integration tests checking that audit fields on SampleEntity records (authors, dates and
 * application names) are filled only when a read asks for them. The first test saves one entity
 * with SaveBaseEntityBusinessTransaction inside a scope from BaseEntity.CreateTransactionScope,
 * then reads it back through the repository's GetAll overloads. The second test goes through
 * TestServiceClient: it creates an entity with CUDSampleEntity, reads it with SampleEntityGetAll
 * with and without GetAuditFields, and maps each result to an MVC model with
 * TestModelsAdapter.Transform. AssertAuditFields serves the repository test, and the service test
 * deletes what it created in a finally block.
 */
using System;
using System.Linq;
using System.Transactions;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.SOA;
using MDAUnitTests.Mvc.Test.Models;

namespace QuateZo.Tests
{
    [TestFixture]
    public class QueryTests : BaseTest
    {
        /// <summary>
        /// Reads the saved entity back through five GetAll calls. The asserts require a first
        /// argument of true for AuditFields to be populated, while omitting it or passing false
        /// leaves it null whatever the second argument is.
        /// </summary>
        [Test]
        public void GetAuditFields()
        {
            using (BaseEntity.CreateTransactionScope())
            {
                SampleEntity sampleEntity = new SampleEntity {Name = "Something"};

                // ClientApplicationDateTime is captured once here, and AssertAuditFields expects
                // both CreateDate and VersionDate to equal the transaction's
                // ClientApplicationDateTime, so the asserts tie the stored dates to this client
                // value.
                ApplicationInfo applicationInfo = new ApplicationInfo
                    {ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow};

                // AssertAuditFields later reads ResponsibleUser, ClientApplicationDateTime and
                // ClientApplicationName back from this transaction object as the expected audit
                // values.
                SaveBaseEntityBusinessTransaction<SampleEntity> saveBt = new SaveBaseEntityBusinessTransaction<SampleEntity>(
                    sampleEntity,
                    applicationInfo,
                    new SessionInfo{ ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode},
                    new ProcessInfo());
                // The finally block disposes the transaction even when an assertion inside the try
                // throws.
                try
                {
                    saveBt.Execute();

                    #region no params
                    CustomList<SampleEntity> ents = SampleEntity.Repository.GetAll();

                    Assert.IsNotNull(ents);
                    // A count of exactly 1 assumes the entity saved above is the only row GetAll
                    // returns within this scope.
                    Assert.AreEqual(1, ents.Count);
                    Assert.IsNull(ents.First().AuditFields);
                    #endregion

                    #region only first parameter
                    ents = SampleEntity.Repository.GetAll(false);

                    Assert.IsNotNull(ents);
                    Assert.AreEqual(1, ents.Count);
                    Assert.IsNull(ents.First().AuditFields);
                    #endregion

                    #region first and second param
                    ents = SampleEntity.Repository.GetAll(false, true);

                    Assert.IsNotNull(ents);
                    Assert.AreEqual(1, ents.Count);
                    Assert.IsNull(ents.First().AuditFields);
                    #endregion

                    #region only first parameter
                    ents = SampleEntity.Repository.GetAll(true);

                    Assert.IsNotNull(ents);
                    Assert.AreEqual(1, ents.Count);

                    // The reloaded instance replaces the saved one, so the audit checks run
                    // against what was read back, not against the object that was passed to the
                    // save.
                    sampleEntity = ents.First();
                    AssertAuditFields(sampleEntity, saveBt);
                    #endregion

                    #region first and second param
                    ents = SampleEntity.Repository.GetAll(true, true);

                    sampleEntity = ents.First();
                    Assert.IsNotNull(ents);
                    Assert.AreEqual(1, ents.Count);
                    Assert.IsNotNull(ents.First().AuditFields);

                    AssertAuditFields(sampleEntity, saveBt);
                    #endregion
                }
                finally
                {
                    if (saveBt != null)
                        saveBt.Dispose();
                }
            }
        }

        [Test]
        public void GetAuditFieldsFromService()
        {
            // The using block disposes the client after the finally cleanup below has made its
            // delete call.
            using (TestServiceClient testClient = new TestServiceClient())
            {
                // Declared outside the try so the finally block can see an id. It is reassigned by
                // each read, so cleanup uses the last item fetched.
                SampleEntityDataContract data = null;
                try
                {
                    #region Create entity
                    CUDSampleEntityRequestMessage cudReq = new CUDSampleEntityRequestMessage(
                        new RequestMessageInfo
                        {
                            ApplicationName = CommonSettings.ApplicationName,
                            UserCode = CommonSettings.SystemUserCode
                        });

                    // Both the list wrapper and its Items collection are created before Add is
                    // called on the wrapper.
                    cudReq.EntitiesToCreate = new CustomListDataContract<SampleEntityCreateDataContract>();
                    cudReq.EntitiesToCreate.Items = new CustomList<SampleEntityCreateDataContract>();

                    SampleEntityCreateDataContract createDC = new SampleEntityCreateDataContract {Name = "Something"};
                    cudReq.EntitiesToCreate.Add(createDC);

                    CUDSampleEntityResponseMessage cudResponse = testClient.CUDSampleEntity(cudReq);
                    #endregion

                    #region SampleEntityGetAll
                    // The create response carries the new entity's contract, and the asserts
                    // expect it without audit fields.
                    data = cudResponse.CreatedEntities.Items.First();
                    // The first mapping passes null as the existing model. Later calls pass the
                    // previous model back in, and the asserts check that its AuditFields follows
                    // the latest data contract, going from null to populated.
                    SampleEntityModel mvcModel = MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.Transform(null, data);

                    #region data
                    Assert.IsNotNull(data);
                    Assert.IsNull(data.AuditFields);
                    #endregion

                    #region mvcModel
                    Assert.IsNotNull(mvcModel);
                    Assert.IsNull(mvcModel.AuditFields);
                    #endregion

                    #region SampleEntityGetAll
                    // The read request is built from the create request's Info, and each call is
                    // given a fresh ExecutionContextId before it is sent.
                    SampleEntityGetAllRequestMessage req = new SampleEntityGetAllRequestMessage(cudReq.Info);
                    req.Info.ExecutionContextId = Guid.NewGuid();

                    SampleEntityGetAllResponseMessage getAllResponse = testClient.SampleEntityGetAll(req);
                    Assert.IsNotNull(req);
                    #endregion

                    #region data
                    data = getAllResponse.QueryResult.Items.First();
                    mvcModel = MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.Transform(mvcModel, data);

                    Assert.IsNotNull(data);
                    Assert.IsNull(data.AuditFields);
                    #endregion

                    #region mvcModel
                    Assert.IsNotNull(mvcModel);
                    Assert.IsNull(mvcModel.AuditFields);
                    #endregion
                    #endregion

                    #region SampleEntityGetAll
                    // The same request is reused with only GetAuditFields switched on and a new
                    // execution id.
                    req.GetAuditFields = true;
                    req.Info.ExecutionContextId = Guid.NewGuid();

                    getAllResponse = testClient.SampleEntityGetAll(req);

                    #region data
                    data = getAllResponse.QueryResult.Items.First();
                    mvcModel = MDAUnitTests.Mvc.Test.Models.TestModelsAdapter.Transform(mvcModel, data);

                    Assert.IsNotNull(data);
                    Assert.IsNotNull(data.AuditFields);
                    // The creation and version values are both expected to be the create request's
                    // user code and application name, because the entity was created once and
                    // never updated.
                    Assert.AreEqual(data.AuditFields.CreateAuthor, cudReq.Info.UserCode);
                    Assert.AreEqual(data.AuditFields.VersionAuthor, cudReq.Info.UserCode);
                    Assert.AreEqual(data.AuditFields.CreateAppName, cudReq.Info.ApplicationName);
                    Assert.AreEqual(data.AuditFields.VersionAppName, cudReq.Info.ApplicationName);
                    #endregion

                    #region mvcModel
                    Assert.IsNotNull(mvcModel);
                    Assert.IsNotNull(mvcModel.AuditFields);
                    // On the model side each audit value is wrapped, so it is reached through
                    // Value at both levels.
                    Assert.AreEqual(mvcModel.AuditFields.Value.CreateAuthor.Value, cudReq.Info.UserCode);
                    Assert.AreEqual(mvcModel.AuditFields.Value.VersionAuthor.Value, cudReq.Info.UserCode);
                    Assert.AreEqual(mvcModel.AuditFields.Value.CreateAppName.Value, cudReq.Info.ApplicationName);
                    Assert.AreEqual(mvcModel.AuditFields.Value.VersionAppName.Value, cudReq.Info.ApplicationName);
                    #endregion
                    #endregion
                }
                finally
                {
                    // Deletes only when an entity with a positive Id was obtained. If the create
                    // call throws before data is assigned, data stays null and nothing is deleted.
                    if (data != null && data.Id > 0)
                    {
                        #region Delete entity
                        // Unlike the create request, this delete request also sets CompanyCode.
                        CUDSampleEntityRequestMessage cudReq = new CUDSampleEntityRequestMessage(
                            new RequestMessageInfo
                            {
                                ApplicationName = CommonSettings.ApplicationName,
                                CompanyCode = CommonSettings.SystemCompanyCode,
                                UserCode = CommonSettings.SystemUserCode
                            });

                        cudReq.EntitiesToDelete = new CustomListDataContract<long>();
                        cudReq.EntitiesToDelete.Items = new CustomList<long>();
                        cudReq.EntitiesToDelete.Add(data.Id);

                        testClient.CUDSampleEntity(cudReq);
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Both the creation and the version fields are compared with the same transaction values,
        /// since the entity was saved once and not edited afterwards.
        /// </summary>
        private static void AssertAuditFields(SampleEntity ent, Vortal.CommonLibrary.BusinessTransactions.BusinessTransaction saveBt)
        {
            Assert.IsNotNull(ent.AuditFields);
            Assert.AreEqual(saveBt.ResponsibleUser, ent.AuditFields.CreateAuthor);
            Assert.AreEqual(saveBt.ResponsibleUser, ent.AuditFields.VersionAuthor);
            Assert.AreEqual(saveBt.ClientApplicationDateTime, ent.AuditFields.CreateDate);
            Assert.AreEqual(saveBt.ClientApplicationDateTime, ent.AuditFields.VersionDate);
            Assert.AreEqual(saveBt.ClientApplicationName, ent.AuditFields.CreateAppName);
            Assert.AreEqual(saveBt.ClientApplicationName, ent.AuditFields.VersionAppName);
        }
    }
}
