/*
 * Exercises the persistence layer's identity cache and the paired object/Id properties of a root
 * entity against a live database inside business transactions. RepositoryContextTests checks that
 * a RepositoryContext makes repeated GetById and GetAll calls return the same instances while it
 * is open. It also checks that ignore-cache reads bypass those instances, and that reads outside
 * any context return fresh objects. The three aggregation tests then drive RootEntity's
 * SimpleAggregation and SimpleNullableAggregation through assignment, persistence, reload,
 * equality and deletion. They show how the non-nullable link is stored as 0 when empty and the
 * nullable one as null.
 */
#region Using Directives

using System;
using System.Linq;
using MDAUnitTests.Entities.Test;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;

using NUnit.Framework;

    #endregion

namespace AlneDex.Tests.BusinessLayer.Test
{
    [TestFixture]
    public partial class CoreTests : QuateZo.Tests.BaseTest
    {
        #region RepositoryContext


        [Test]
        public void RepositoryContextTests()
        {

            // Both lines yield the same runtime Type object, so comparing with == and
            // ReferenceEquals agree; the later ContainsEntity(typeof(AggregatedEntity), ...) calls
            // pass this same Type value.
            var type1 = typeof(AggregatedEntity);
            var type2 = typeof(AggregatedEntity);
            Assert.IsTrue(type1 == type2);
            Assert.IsTrue(ReferenceEquals(type1, type2));

            using (CreateBusinessTransaction("NonNullableSimpleAggregationExceptionWhenInserting TEST"))
            {

                // Creates the row every lookup below uses; all GetById calls in this test go
                // through aggEntity1.Id.
                var aggEntity1 = CreateAggregatedEntity();

                // With no context, objects retrieved should be different
                var aggEntity2 = AggregatedEntityGenerated.Repository.GetById(aggEntity1.Id);
                // No context is open yet, so this second read is asserted to be a distinct
                // instance from the one just created.
                Assert.IsFalse(aggEntity1 == aggEntity2, "Without a context objects should be different");
                // Context should be empty
                Assert.IsNull(RepositoryContext.Current, "Context is null");

                // The context's lifetime is the using block; the assertions after the block rely
                // on disposal having emptied it.
                using (RepositoryContext context1 = new RepositoryContext())
                {

                    // The first read inside the context is the instance every later plain GetById
                    // in this block must return.
                    aggEntity2 = AggregatedEntityGenerated.Repository.GetById(aggEntity1.Id);

                    // Entity should be retrieve again and again, always the same object, only one
                    for (int i = 0; i < 10; i++)
                    {
                        // Ten repeated reads must all be reference-equal to aggEntity2 and must
                        // leave the entity tracked by the same Id.
                        Assert.IsTrue(aggEntity2 == AggregatedEntityGenerated.Repository.GetById(aggEntity1.Id),
                                      "With a context, there should be only one object");
                        Assert.IsTrue(context1.ContainsEntity(typeof(AggregatedEntity), aggEntity1.Id), "Object should be in context.");
                    }
                    // Context should have only one object
                    Assert.AreEqual(1, context1.GetEntities<AggregatedEntity>().Count(),
                                    "Only one object should be added to context");


                    // Calling GetById with the ignore cache flag should retrieve a different object
                    // but it should not erase the entity in context
                    for (int i = 0; i < 10; i++)
                    {
                        // With ignoreCache the repository returns a new object each time, yet the
                        // tracked instance stays in the context and the count check below still
                        // expects exactly 1.
                        Assert.IsFalse(aggEntity2 == AggregatedEntityGenerated.Repository.GetById(aggEntity1.Id, ignoreCache: true, returnDeleted: true),
                                      "Calling ignore cache equals to true should get real objects");
                        Assert.IsTrue(context1.ContainsEntity(typeof(AggregatedEntity), aggEntity1.Id), "Object should be in context.");
                    }
                    // Context should have only one object
                    Assert.AreEqual(1, context1.GetEntities<AggregatedEntity>().Count(),
                                    "Only one object should be added to context");

                    // Even checking with generics in ContainsEntity should find the same object, always the same object, only one
                    for (int i = 0; i < 10; i++)
                    {
                        // The same identity check again, now using the generic ContainsEntity
                        // overload, to show both overloads see the one tracked instance.
                        Assert.IsTrue(aggEntity2 == AggregatedEntityGenerated.Repository.GetById(aggEntity1.Id),
                                      "With a context, there should be only one object");
                        Assert.IsTrue(context1.ContainsEntity<AggregatedEntity>(aggEntity1.Id), "Object should be in context.");
                    }
                    // Context should have only one object
                    Assert.AreEqual(1, context1.GetEntities<AggregatedEntity>().Count(),
                                    "Only one object should be added to context");


                    // There should be only one inside the context, the first one
                    aggEntity2 = AggregatedEntityGenerated.Repository.GetById(aggEntity1.Id);

                    // Entity should be retrieve again and again, always the same object, only one
                    for (int i = 0; i < 10; i++)
                    {
                        // The ignore-cache reads above did not replace the tracked object, so a
                        // plain read still returns the original aggEntity2 reference.
                        Assert.IsTrue(aggEntity2 == AggregatedEntityGenerated.Repository.GetById(aggEntity1.Id),
                                      "With a context, there should be only one object");
                        Assert.IsTrue(context1.ContainsEntity<AggregatedEntity>(aggEntity1.Id), "Object should be in context.");
                    }
                    // Context should have only one object
                    Assert.AreEqual(1, context1.GetEntities<AggregatedEntity>().Count(),
                                    "Only one object should be added to context");

                } // When we exit context, the entities are cleared automatically

                // Now with the entity in a list, GetAll
                {
                    // Both lists are loaded with no context open, since context1 was disposed when
                    // its block ended.
                    var list1 = AggregatedEntityGenerated.Repository.GetAll();
                    {
                        // The index-by-index comparison below assumes both GetAll calls return the
                        // same rows in the same order; a shorter list2 would make list2[i] throw.
                        var list2 = AggregatedEntityGenerated.Repository.GetAll();

                        // With no context, objects retrieved should be different
                        for (int i = 0; i < list1.Count; i++)
                            Assert.IsFalse(list1[i] == list2[i], "Without context should be different objects");




                        // A second context reuses the name context1, which is allowed because the
                        // earlier variable went out of scope with its block.
                        using (RepositoryContext context1 = new RepositoryContext())
                        // Create context again and retrieve entities, should be all added
                        {

                            // Reloading inside the new context fills it, so list1 and list2 now
                            // hold the same tracked instances.
                            list1 = AggregatedEntityGenerated.Repository.GetAll();
                            list2 = AggregatedEntityGenerated.Repository.GetAll();

                            // With a context, all objects retrieved should be the same
                            for (int i = 0; i < list1.Count; i++)
                            {
                                // Each position must hold one shared instance, and each Id must
                                // now be tracked by the context.
                                Assert.IsTrue(list1[i] == list2[i], "With a context objects should be the same");
                                Assert.IsTrue(context1.ContainsEntity<AggregatedEntity>(list1[i].Id), "Objects should be added to context");
                            }
                            // Context should have all objects added
                            Assert.AreEqual(list1.Count, context1.GetEntities<AggregatedEntity>().Count(),
                                            "All objects should be added to context");


                            // Context forces all the entities in the aggregation to be the same
                            // If we reload one previously loaded, even knowing its not there, we will get the one
                            // from the first query that is in context
                            aggEntity2 = AggregatedEntityGenerated.Repository.GetById(list1.First().Id);
                            // A single-row read by Id returns the instance that GetAll already put
                            // in the context, rather than a new one.
                            Assert.IsTrue(aggEntity2 == list1.First(),
                                          "With context object should be the same");

                            // If we reload with force searches anyway and replace context object
                            list2 = AggregatedEntityGenerated.Repository.GetAll(false, true);
                            // list1 still holds the instances loaded before the forced reload, so
                            // each is asserted to differ from the newly read list2 entries.
                            for (int i = 0; i < list1.Count; i++)
                                Assert.IsFalse(list1[i] == list2[i], "With ignore cache objects should be different");




                        } // When we exit context, the entities are cleared automatically

                    }
                }

            }

        }



        /// <summary>
        /// Passes only if Persist throws SqlException; a new RootEntity has SimpleAggregationId 0
        /// (as SimpleAggregation asserts), and the insert is expected to be refused by the
        /// database.
        /// </summary>
        [Test]
        [ExpectedException(typeof(System.Data.SqlClient.SqlException))]
        public void NonNullableSimpleAggregationExceptionWhenInserting()
        {

            var transaction = "NonNullableSimpleAggregationExceptionWhenInserting TEST";
            // The application and session details are the context the BusinessTransaction is
            // opened with; the same setup repeats in the two tests below.
            ApplicationInfo appInfo = new ApplicationInfo
                                          {
                                              ClientApplicationName = CommonSettings.ApplicationName,
                                              ClientApplicationDateTime = DateTime.UtcNow
                                          };

            // The insert must happen inside this transaction scope; the expected exception escapes
            // the using block and ends the test.
            using (new BusinessTransaction(transaction, appInfo, new SessionInfo
                                                                  {
                                                                      ResponsibleUser = CommonSettings.SystemUserCode,
                                                                      LoggedCompanyCode = CommonSettings.SystemCompanyCode
                                                                  }, new ProcessInfo()))
            {

                // No aggregation is set before Persist, which is the condition this test depends
                // on.
                RootEntity entity = new RootEntity();
                entity.Persist();
            }
        }





        /// <summary>
        /// Checks that the object property and the Id property of the non-nullable link stay in
        /// step, then that the link survives persistence and drives entity equality.
        /// </summary>
        [Test]
        public void SimpleAggregation()
        {

            var transaction = "SimpleAggregation TEST";
            ApplicationInfo appInfo = new ApplicationInfo
                                          {
                                              ClientApplicationName = CommonSettings.ApplicationName,
                                              ClientApplicationDateTime = DateTime.UtcNow
                                          };

            using (new BusinessTransaction(transaction, appInfo, new SessionInfo
                                                                      {
                                                                          ResponsibleUser = CommonSettings.SystemUserCode,
                                                                          LoggedCompanyCode = CommonSettings.SystemCompanyCode
                                                                      }, new ProcessInfo()))
            {

                // The aggregated row must exist before it can be linked by object or by Id.
                AggregatedEntity aggEntity = this.CreateAggregatedEntity();



                RootEntity entity = new RootEntity();
                // An unset non-nullable link reads as a null object and an Id of 0, not a null Id.
                Assert.IsNull(entity.SimpleAggregation, "Aggregation is null");
                Assert.IsTrue(entity.SimpleAggregationId == 0, "Aggregation is null");
                // Assigning the object also sets the Id; for example an aggregated entity with Id
                // 7 makes SimpleAggregationId 7.
                entity.SimpleAggregation = aggEntity;
                Assert.AreEqual(aggEntity, entity.SimpleAggregation, "Aggregation set by object was asigned");
                Assert.AreEqual(aggEntity.Id, entity.SimpleAggregationId, "Aggregation Id set by object was asigned");
                // Clearing the object resets the Id to 0.
                entity.SimpleAggregation = null;
                Assert.IsNull(entity.SimpleAggregation, "Aggregation was cleared");
                Assert.IsTrue(entity.SimpleAggregationId == 0, "Aggregation was cleared");
                // Setting only the Id makes the object property return an entity with that Id, so
                // reads resolve the object from the Id.
                entity.SimpleAggregationId = aggEntity.Id;
                Assert.AreEqual(aggEntity.Id, entity.SimpleAggregation.Id, "Aggregation set by Id was asigned");
                Assert.AreEqual(aggEntity.Id, entity.SimpleAggregationId, "Aggregation Id set by Id was asigned");
                // Setting the Id to 0 makes the object property read as null again.
                entity.SimpleAggregationId = 0;
                Assert.IsNull(entity.SimpleAggregation, "Aggregation was cleared");


                // The link is set again before Persist, because persisting without it is what the
                // exception test above expects to fail.
                entity.SimpleAggregationId = aggEntity.Id;
                entity.Persist();




                // Reloads by Id so entity2 comes from storage, and checks the stored state equals
                // the in-memory one.
                RootEntity entity2 = RootEntityGenerated.Repository.GetById(entity.Id);
                Assert.IsTrue(entity.Equals(entity2), "InMemory object its equal to the one from persistence");

                // A second CreateAggregatedEntity call produces a row with a different Id, which
                // the not-equal assertions below rely on.
                AggregatedEntity aggEntity2 = this.CreateAggregatedEntity();
                entity2.SimpleAggregation = aggEntity2;
                Assert.AreNotEqual(entity.SimpleAggregation.Id, entity2.SimpleAggregation.Id, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.AreNotEqual(entity.SimpleAggregationId, entity2.SimpleAggregationId, "Aggregation changed with the asign of a different AggregatedEntity");
                // Equality between the two roots changes with the aggregation, so the link takes
                // part in Equals.
                Assert.IsFalse(entity.Equals(entity2), "No longer equal with the asign of a different AggregatedEntity");

                // Reassigning the original aggregated entity brings the Ids and Equals back in
                // line.
                entity2.SimpleAggregation = aggEntity;
                Assert.AreEqual(entity.SimpleAggregation.Id, entity2.SimpleAggregation.Id, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.AreEqual(entity.SimpleAggregationId, entity2.SimpleAggregationId, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.IsTrue(entity.Equals(entity2), "Once more are equal with the asign of a the same AggregatedEntity");

                // Deletes the persisted root through the reloaded instance, which has the same Id
                // as entity.
                entity2.Delete();


            }


        }

        /// <summary>
        /// Same checks as SimpleAggregation for the nullable link, plus a round trip that stores a
        /// cleared link as null.
        /// </summary>
        [Test]
        public void SimpleNullableAggregation()
        {

            var transaction = "SimpleNullableAggregation TEST";
            ApplicationInfo appInfo = new ApplicationInfo
                                          {
                                              ClientApplicationName = CommonSettings.ApplicationName,
                                              ClientApplicationDateTime = DateTime.UtcNow
                                          };

            using (new BusinessTransaction(transaction, appInfo, new SessionInfo
                                                                      {
                                                                          ResponsibleUser = CommonSettings.SystemUserCode,
                                                                          LoggedCompanyCode = CommonSettings.SystemCompanyCode
                                                                      }, new ProcessInfo()))
            {

                AggregatedEntity aggEntity = this.CreateAggregatedEntity();



                RootEntity entity = new RootEntity();
                Assert.IsNull(entity.SimpleNullableAggregation, "Aggregation is null");
                // Unlike the non-nullable pair, an unset nullable link has a null Id rather than
                // 0.
                Assert.IsNull(entity.SimpleNullableAggregationId, "Aggregation is null");
                entity.SimpleNullableAggregation = aggEntity;
                Assert.AreEqual(aggEntity, entity.SimpleNullableAggregation, "Aggregation set by object was asigned");
                Assert.AreEqual(aggEntity.Id, entity.SimpleNullableAggregationId, "Aggregation Id set by object was asigned");
                entity.SimpleNullableAggregation = null;
                Assert.IsNull(entity.SimpleNullableAggregation, "Aggregation was cleared");
                // Clearing the object leaves the Id null, not 0.
                Assert.IsNull(entity.SimpleNullableAggregationId, "Aggregation was cleared");
                entity.SimpleNullableAggregationId = aggEntity.Id;
                Assert.AreEqual(aggEntity.Id, entity.SimpleNullableAggregation.Id, "Aggregation set by Id was asigned");
                Assert.AreEqual(aggEntity.Id, entity.SimpleNullableAggregationId, "Aggregation Id set by Id was asigned");
                // The non-nullable link must also be set, or Persist would fail the same way the
                // exception test expects.
                entity.SimpleAggregation = aggEntity;


                entity.Persist();




                // The reload must match the in-memory entity, including the nullable link just set
                // by Id.
                RootEntity entity2 = RootEntityGenerated.Repository.GetById(entity.Id);
                Assert.IsTrue(entity.Equals(entity2), "InMemory object its equal to the one from persistence");

                AggregatedEntity aggEntity2 = this.CreateAggregatedEntity();
                entity2.SimpleNullableAggregation = aggEntity2;
                Assert.AreNotEqual(entity.SimpleNullableAggregation.Id, entity2.SimpleNullableAggregation.Id, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.AreNotEqual(entity.SimpleNullableAggregationId, entity2.SimpleNullableAggregationId, "Aggregation changed with the asign of a different AggregatedEntity");
                Assert.IsFalse(entity.Equals(entity2), "No longer equal with the asign of a different AggregatedEntity");

                entity2.SimpleNullableAggregation = aggEntity;
                Assert.AreEqual(entity.SimpleNullableAggregation.Id, entity2.SimpleNullableAggregation.Id, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.AreEqual(entity.SimpleNullableAggregationId, entity2.SimpleNullableAggregationId, "Aggregation is now equal with the asign of the same AggregatedEntity");
                Assert.IsTrue(entity.Equals(entity2), "Once more are equal with the asign of a the same AggregatedEntity");

                // Clearing the link on entity alone makes the two roots unequal again.
                entity.SimpleNullableAggregation = null;
                Assert.IsFalse(entity.Equals(entity2));

                // Persists the cleared link so the reload below reads it back from storage.
                entity.Persist();

                Assert.IsNull(entity.SimpleNullableAggregation);
                Assert.IsNull(entity.SimpleNullableAggregationId);
                // Reloading confirms that null was stored, not 0 or the old Id, and that the two
                // roots are equal once more.
                entity2 = RootEntityGenerated.Repository.GetById(entity.Id);
                Assert.IsNull(entity2.SimpleNullableAggregation);
                Assert.IsNull(entity2.SimpleNullableAggregationId);
                Assert.IsTrue(entity.Equals(entity2), "Entity should be equal");


                // Deletes the persisted root through the reloaded instance.
                entity2.Delete();


            }


        }




        #endregion




    }

}
