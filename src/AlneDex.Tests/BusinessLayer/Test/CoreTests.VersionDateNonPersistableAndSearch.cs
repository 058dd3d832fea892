/*
 * Tests of the entity layer covering four behaviours: version numbers and audit dates across two
 * business transactions, attributes that keep their value in memory after Persist but come back
 * null from the repository, the ordering options of the House for-sale search, and setting a
 * nullable aggregation by object or by Id. Each test opens a business transaction in a using
 * block, creates entities, calls Persist, then reloads them through Repository.GetById to compare
 * stored state with in-memory state. The version test spans two transactions and updates, in the
 * second, the instance it reloaded in the first.
 */
using MDAUnitTests.Entities.Test;
using QuateZo.Tests;
using NUnit.Framework;
using System;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Collections;
using System.Threading;

namespace AlneDex.Tests.BusinessLayer.Test
{
    [TestFixture]
    public partial class CoreTests : BaseTest
    {     
        [Test]
        public void VersionDate()
        {
            // Declared outside the first using block so the same variable carries the entity into
            // the second transaction, where it is updated.
            var root = new RootEntity();

            using (CreateBusinessTransaction("VersionDate TEST"))
            {
                var aggregatedEntity = CreateAggregatedEntity();

                // SimpleAggregation is filled before the first Persist, as the ignored test at the
                // end also does before persisting its root.
                root.SimpleAggregation = aggregatedEntity;
                root.Persist();

                // The version number is read from the in-memory instance right after Persist,
                // while AuditFields on that same instance is still expected to be null.
                Assert.AreEqual(1, root.VersionNumber, "A new Entity was created so the version number must be 1.");
                Assert.IsNull(root.AuditFields);

                // Audit values are read only from this reloaded instance, fetched with the extra
                // true argument, because the persisted instance had no AuditFields.
                root = RootEntity.Repository.GetById(root.Id, true);           

                // With a single persist, creation and version dates are expected to be identical.
                Assert.IsTrue(root.AuditFields.CreateDate == root.AuditFields.VersionDate, "The entity was persisted only once so the createDate must be the same as the versionDate.");
            }

            // The pause puts the second persist at a later moment than the first, so the
            // VersionDate written by the update can differ from CreateDate; without it both writes
            // could land on the same clock value and the inequality check further down could fail.
            Thread.Sleep(100);

            using (CreateBusinessTransaction("VersionDate TEST2"))
            {
                // The reloaded instance, at version 1, is changed so that Persist counts as an
                // update: 1 becomes 2.
                root.Name = "123";
                root.Persist();

                Assert.AreEqual(2, root.VersionNumber, "The entity was updated and was on version 1 so the new version number must be 2.");
                // As after the first Persist, the in-memory instance still has no AuditFields;
                // only the reload below supplies them.
                Assert.IsNull(root.AuditFields);

                root = RootEntity.Repository.GetById(root.Id, true);

                // Reloading again shows the update left CreateDate set rather than resetting it to
                // DateTime's default value.
                Assert.AreNotEqual(default(DateTime), root.AuditFields.CreateDate, "The update operation cannot clear the CreateDate Audit Field.");
                Assert.AreNotEqual(root.AuditFields.CreateDate, root.AuditFields.VersionDate, "The entity was persisted the second time so the createDate must less than the versionDate. root.CreateDate.");
            }
        }
       
        [Test]
        public void NonPersistable()
        {
            // Checks an attribute that Persist does not store: its value stays on the object in
            // memory but is absent after a reload.
            using (CreateBusinessTransaction("NonPersistable TEST"))
            {
                var ent = new NonPersistedAttributesEntity();

                Assert.IsNull(ent.NonPersistedTextAtt, "By default the NonPersistableText Attribute must be empty");
                ent.NonPersistedTextAtt = "asd";
                Assert.AreEqual(ent.NonPersistedTextAtt, "asd", "The Attribute NonPersistableText should have the given value");

                // Persist does not clear the attribute on the instance it is called on, as the
                // next assertion shows.
                ent.Persist();
                Assert.AreEqual(ent.NonPersistedTextAtt, "asd", "The Attribute NonPersistableText should still have the given value");

                // The reloaded instance is built from stored data only, so the attribute returns
                // to its default, null.
                ent = NonPersistedAttributesEntity.Repository.GetById(ent.Id);
                Assert.IsNull(ent.NonPersistedTextAtt, "By default the NonPersistableText Attribute must be empty");
            }
        }

        [Test]
        public void NonPersistableList()
        {
            // Same check as NonPersistable, applied to a list attribute wrapped in a CustomList.
            using (CreateBusinessTransaction("NonPersistableList TEST"))
            {
                var ent = new NonPersistedAttributesEntity();

                Assert.IsNull(ent.TextListAtt, "By default the NonPersistableTextList Attribute must be empty");
                // Three items, so the count of 3 confirms the assignment before and after Persist.
                ent.TextListAtt = new CustomList<string>(new System.Collections.Generic.List<string>() { "123", "456", "789" });
                Assert.AreEqual(3, ent.TextListAtt.Count, "The Attribute NonPersistableTextList should have the given values");

                ent.Persist();
                Assert.AreEqual(3, ent.TextListAtt.Count, "The Attribute NonPersistableTextList should still have the given values");

                // After reload the list is null, not an empty list, because it was never stored.
                ent = NonPersistedAttributesEntity.Repository.GetById(ent.Id);
                Assert.IsNull(ent.TextListAtt, "By default the NonPersistableTextList Attribute must be empty");
            }
        }

        [Test]
        public void OrderedByAttributeSearch()
        {
            using (CreateBusinessTransaction("OrderedByAttributeSearch TEST"))
            {
                // Every existing House is deleted first so HousesForSale returns only the three
                // created here and positions 0 to 2 can be checked directly.
                House.Repository.GetAll().ForEach(house => house.Delete());

                // The three sort keys agree: names "house1" < "house2" < "house3" compare in the
                // same order as rooms 1 < 2 < 3, so every ascending option expects house1, house2,
                // house3 and every descending one the reverse.
                House house1 = new House { Name = "house1", NumberOfRooms = 1, IsForSale = true };
                House house2 = new House { Name = "house2", NumberOfRooms = 2, IsForSale = true };
                House house3 = new House { Name = "house3", NumberOfRooms = 3, IsForSale = true };

                // Persisting in this order is what the Id-based assertions rely on: house1 is
                // expected to get the smallest Id and house3 the largest.
                house1.Persist();
                house2.Persist();
                house3.Persist();

                // Called without orderByParam, the search is expected to sort by NumberOfRooms
                // descending: house3 (3 rooms) first, house1 (1 room) last.
                var ret = House.Repository.HousesForSale();
                Assert.AreEqual(ret[0].Id, house3.Id, "Order By NumberOfRooms DESC was default. house3 should be first");
                Assert.AreEqual(ret[1].Id, house2.Id, "Order By NumberOfRooms DESC was default. house2 should be second");
                Assert.AreEqual(ret[2].Id, house1.Id, "Order By NumberOfRooms DESC was default. house1 should be third");

                // Each later call passes one HousesForSaleOrderParamEnum value by name and reuses
                // ret for the result.
                ret = House.Repository.HousesForSale(orderByParam: HousesForSaleOrderParamEnum.IdAsc);
                Assert.AreEqual(ret[0].Id, house1.Id, "Order By Id ASC. house1 should be first");
                Assert.AreEqual(ret[1].Id, house2.Id, "Order By Id ASC. house2 should be second");
                Assert.AreEqual(ret[2].Id, house3.Id, "Order By Id ASC. house3 should be third");

                ret = House.Repository.HousesForSale(orderByParam: HousesForSaleOrderParamEnum.IdDesc);
                Assert.AreEqual(ret[0].Id, house3.Id, "Order By Id DESC. house3 should be first");
                Assert.AreEqual(ret[1].Id, house2.Id, "Order By Id DESC. house2 should be second");
                Assert.AreEqual(ret[2].Id, house1.Id, "Order By Id DESC. house1 should be third");

                ret = House.Repository.HousesForSale(orderByParam: HousesForSaleOrderParamEnum.NameAsc);
                Assert.AreEqual(ret[0].Id, house1.Id, "Order By Name ASC. house1 should be first");
                Assert.AreEqual(ret[1].Id, house2.Id, "Order By Name ASC. house2 should be second");
                Assert.AreEqual(ret[2].Id, house3.Id, "Order By Name ASC. house3 should be third");

                ret = House.Repository.HousesForSale(orderByParam: HousesForSaleOrderParamEnum.NameDesc);
                Assert.AreEqual(ret[0].Id, house3.Id, "Order By Name DESC. house3 should be first");
                Assert.AreEqual(ret[1].Id, house2.Id, "Order By Name DESC. house2 should be second");
                Assert.AreEqual(ret[2].Id, house1.Id, "Order By Name DESC. house1 should be third");

                ret = House.Repository.HousesForSale(orderByParam: HousesForSaleOrderParamEnum.NumberOfRoomsAsc);
                Assert.AreEqual(ret[0].Id, house1.Id, "Order By NumberOfRooms ASC. house1 should be first");
                Assert.AreEqual(ret[1].Id, house2.Id, "Order By NumberOfRooms ASC. house2 should be second");
                Assert.AreEqual(ret[2].Id, house3.Id, "Order By NumberOfRooms ASC. house3 should be third");

                ret = House.Repository.HousesForSale(orderByParam: HousesForSaleOrderParamEnum.NumberOfRoomsDesc);
                Assert.AreEqual(ret[0].Id, house3.Id, "Order By NumberOfRooms DESC. house3 should be first");
                Assert.AreEqual(ret[1].Id, house2.Id, "Order By NumberOfRooms DESC. house2 should be second");
                Assert.AreEqual(ret[2].Id, house1.Id, "Order By NumberOfRooms DESC. house1 should be third");
            }
            
        }
        
     
        [Ignore("Not working now")]
        [Test]
        public void SimpleUnaryNullableHierarchicalComposition()
        {
            // Unlike the other tests, the transaction is built by hand from application, session
            // and process info taken from CommonSettings instead of through
            // CreateBusinessTransaction.
            string operationName = "SimpleUnaryNullableHierarchicalComposition TEST";
            ApplicationInfo appInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };
            SessionInfo sessionInfo = new SessionInfo()
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };
            ProcessInfo processInfo = new ProcessInfo();

            using (BusinessTransaction transaction = new BusinessTransaction(operationName, appInfo, sessionInfo, processInfo))
            {
                // The aggregated entity is persisted first so it has an Id that can be assigned
                // through SimpleNullableAggregationId.
                var aggregatatedEntityBeforePersist = new AggregatedEntity();                
                aggregatatedEntityBeforePersist.Persist();

                RootEntity rootSimpleUnaryNullableNoPersist1 = new RootEntity();
                //SimpleNullableAggregation
                Assert.IsNull(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation, "Aggregation is null");
                // On a new root both the object and the Id of the nullable aggregation start as
                // null.
                Assert.IsNull(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId, "Aggregation is null");

                // Assigning the object is expected to fill the matching Id as well.
                rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation = aggregatatedEntityBeforePersist;
                Assert.AreEqual(aggregatatedEntityBeforePersist, rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation, "Aggregation set by object was asigned");
                Assert.AreEqual(aggregatatedEntityBeforePersist.Id, rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId, "Aggregation Id set by object was asigned");

                // Assigning null is expected to clear both the object and the Id.
                rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation = null;
                Assert.IsNull(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation, "Aggregation was cleared");
                Assert.IsNull(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId, "Aggregation was cleared");

                // Assigning only the Id is expected to resolve the object, since the next line
                // reads SimpleNullableAggregation.Id without a separate load.
                rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId = aggregatatedEntityBeforePersist.Id;
                Assert.AreEqual(aggregatatedEntityBeforePersist.Id, rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation.Id, "Aggregation set by Id was asigned");
                Assert.AreEqual(aggregatatedEntityBeforePersist.Id, rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId, "Aggregation Id set by Id was asigned");

                rootSimpleUnaryNullableNoPersist1.SimpleAggregation = aggregatatedEntityBeforePersist;
                rootSimpleUnaryNullableNoPersist1.Persist();

                // The reloaded root is a separate instance, compared with the persisted one
                // through Equals.
                var rootSimpleUnaryNullableFromPersist1 = RootEntity.Repository.GetById(rootSimpleUnaryNullableNoPersist1.Id);

                Assert.IsTrue(rootSimpleUnaryNullableNoPersist1.Equals(rootSimpleUnaryNullableFromPersist1), "InMemory object its equal to the one from persistence");
                              
                var aggregated = new AggregatedEntity();                
                aggregated.Persist();

                // Pointing the reloaded copy at a different aggregated entity makes the two roots
                // differ in Id and in Equals.
                rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregation = aggregated;
                Assert.AreNotEqual(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation.Id, rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregation.Id, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.AreNotEqual(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId, rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregationId, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.IsFalse(rootSimpleUnaryNullableNoPersist1.Equals(rootSimpleUnaryNullableFromPersist1), "No longer equal with the asign of a different AggregatedEntity");

                // Restoring the original aggregated entity makes Equals true again, so Equals is
                // expected to follow the nullable aggregation's value.
                rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregation = aggregatatedEntityBeforePersist;
                Assert.AreEqual(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation.Id, rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregation.Id, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.AreEqual(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId, rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregationId, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.IsTrue(rootSimpleUnaryNullableNoPersist1.Equals(rootSimpleUnaryNullableFromPersist1), "Once more are equal with the asign of a the same AggregatedEntity");

                // Clearing the aggregation on only one of the two instances breaks equality again.
                rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation = null;
                Assert.IsFalse(rootSimpleUnaryNullableNoPersist1.Equals(rootSimpleUnaryNullableFromPersist1));

                // Persisting with the aggregation cleared keeps both properties null on the
                // instance, and the reload below confirms null was stored.
                rootSimpleUnaryNullableNoPersist1.Persist();
                Assert.IsNull(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregation);
                Assert.IsNull(rootSimpleUnaryNullableNoPersist1.SimpleNullableAggregationId);

                rootSimpleUnaryNullableFromPersist1 = RootEntity.Repository.GetById(rootSimpleUnaryNullableNoPersist1.Id);
                Assert.IsNull(rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregation);
                Assert.IsNull(rootSimpleUnaryNullableFromPersist1.SimpleNullableAggregationId);

                // Both instances now hold a null aggregation, so they are expected to be equal.
                Assert.IsTrue(rootSimpleUnaryNullableNoPersist1.Equals(rootSimpleUnaryNullableFromPersist1), "Entity should be equal");
            }
        }


    }
}
