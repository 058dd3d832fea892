/*
 * Tests the AllAttributesEntity repository queries GetAll and QuickSearch, each inside its own
 * BusinessTransaction. The helpers build that transaction and create persisted entities whose Text
 * is "test" plus a counter. GetAll is checked against a count taken at the start, so rows already
 * in the store do not change the result.
 */
using System;
using System.Linq;
using System.Text;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Entities.Dal;
using Vortal.CommonLibrary.Entities.Queries;
using NUnit.Framework;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Entities;
using QuateZo.Tests;
using System.Transactions;

namespace AlneDex.Tests.BusinessLayer.Test
{
    /// <summary>
    /// This test class will hold all the unit tests for the background queries.
    /// </summary>
    [TestFixture]
    public class QueriesTests : BaseTest
    {
        #region GetAll

        [Test]
        public void GetAll()
        {
            // Unit Test Case:
            // 1 - Validate if we can call a "GetAll" on a specific data entity

            using (CreateBusinessTransaction("GetAll TEST")) {
                // Baseline count; for example with 5 rows already present, the asserts expect 8
                // after three creates, 7 after one delete and 5 again at the end.
                int countBefore = AllAttributesEntity.Repository.GetAll().Count;
                AllAttributesEntity entity1 = CreateAllAttributesEntity(1);
                AllAttributesEntity entity2 = CreateAllAttributesEntity(2);
                AllAttributesEntity entity3 = CreateAllAttributesEntity(3);

                int count = AllAttributesEntity.Repository.GetAll().Count;
                Assert.AreEqual(countBefore + 3, count);

                AllAttributesEntity.Repository.Delete(entity1);
                count = AllAttributesEntity.Repository.GetAll().Count;
                Assert.AreEqual(countBefore + 2, count);

                AllAttributesEntity.Repository.Delete(entity2);
                AllAttributesEntity.Repository.Delete(entity3);
                count = AllAttributesEntity.Repository.GetAll().Count;
                Assert.AreEqual(countBefore, count);
            }
        }
        #endregion

        #region helpers

        private static BusinessTransaction CreateBusinessTransaction(string transName)
        {
            string processCode = transName;
            var appInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            var sessionInfo = new SessionInfo()
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };
            var processInfo = new ProcessInfo();

            return new BusinessTransaction(processCode, appInfo, sessionInfo, processInfo, false);
        }

        /// <summary>
        /// Persists at once, so a transaction must already be open; the other attributes are fixed
        /// and only Text varies.
        /// </summary>
        private static AllAttributesEntity CreateAllAttributesEntity(int counter)
        {
            AllAttributesEntity allEntity = new AllAttributesEntity();
            allEntity.Text = "test" + counter;
            allEntity.Enum = EnumAttributeEnum.Running;
            allEntity.Binary = Encoding.Default.GetBytes("Something");
            allEntity.Boolean = true;
            allEntity.Persist();
            return allEntity;
        }
        #endregion

        #region GetResultSet

        [Test]
        public void GetResultSet()
        {
            // Unit Test Case:
            // 1 - Validate if we can call the "QuickSearch" on a specific data entity

            string transName = "GetResultSet TEST";
            // This test disposes the transaction in finally instead of a using block, so it is
            // still disposed when an assert throws.
            var tran = CreateBusinessTransaction(transName);
            try {
                AllAttributesEntity entity1 = CreateAllAttributesEntity(1);
                // Text is overwritten and saved again, so the second Persist updates an entity
                // that is already saved.
                entity1.Text = "123";
                entity1.Persist();
                AllAttributesEntity entity2 = CreateAllAttributesEntity(2);
                entity2.Text = "12345";
                entity2.Persist();
                AllAttributesEntity entity3 = CreateAllAttributesEntity(3);
                entity3.Text = "6789";
                entity3.Persist();
                QuickSearchQueryParameters param = new QuickSearchQueryParameters();
                param.SearchCriteria = "12345";
                // This query runs with the exact criterion before SearchCriteria is changed; its
                // result is checked further down.
                var result = AllAttributesEntity.Repository.QuickSearch(param);
                param.SearchCriteria = "%12%";
                // The pattern "%12%" matches the texts "123" and "12345" but not "6789", giving
                // the expected count of 2.
                Assert.AreEqual(2, AllAttributesEntity.Repository.QuickSearch(param).Count);

                Assert.AreEqual(1, result.Count);
                // The QuickSearch result exposes the entity's Text through Name, so the single
                // match must be entity2 by both its text and its Id.
                Assert.AreEqual(entity2.Text, result[0].Name);
                Assert.AreEqual(entity2.Id, result[0].Id);
            } finally {
                tran.Dispose();
            }
        }
        #endregion
    }
}
