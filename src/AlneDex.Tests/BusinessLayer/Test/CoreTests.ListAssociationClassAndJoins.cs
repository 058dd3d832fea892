/*
 * Tests the generated entity layer against its repositories: persisting an association class
 * between two parents and cascading its delete, tracking removed ids in composition lists, a
 * repository join query over a composition chain, and a bulk update driven by a list of ids. Each
 * test opens a BusinessTransaction and disposes it at the end. Entities are built in memory,
 * persisted, then read back through the generated Repository objects and compared with the
 * in-memory instances. Row counts are checked against a count taken at the start, so rows already
 * in the table do not affect the asserts.
 */
using System;
using System.Collections.Generic;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using NUnit.Framework;
using QuateZo.Tests;
using MDAUnitTests.Entities.Test;
using Vortal.CommonLibrary.Collections;


namespace AlneDex.Tests.BusinessLayer.Test
{
	public partial class CoreTests : BaseTest
	{
		#region Test methods
		/// <summary>
		/// Checks how a MarriageList linking a Husband and a Wife behaves. Adding it to either
		/// parent's ListMarriage sets the back-reference, and persisting the parents leaves it
		/// unsaved. Once it persists itself, the reread parents equal the in-memory ones. Deleting
		/// either parent removes its association row.
		/// </summary>
		[Test]
		public void ListAssociationClass()
		{
			string processInfoCode = "ListAssociationClass TEST";
			ApplicationInfo applicationinfo = new ApplicationInfo()
			{
				ClientApplicationName = CommonSettings.ApplicationName,
				ClientApplicationDateTime = DateTime.UtcNow
			};				
			// The transaction is created before the try block, and the finally block disposes it
			// even when an assertion fails.
			BusinessTransaction bussinessTransaction = 
				new BusinessTransaction(processInfoCode,
				                       applicationinfo,
	                                   new SessionInfo()
    	                               {
										ResponsibleUser = CommonSettings.SystemUserCode,
										LoggedCompanyCode = CommonSettings.SystemCompanyCode
					                   },
			                           new ProcessInfo(),
										 false);
			try
			{
				// Baseline for the relative count checks; with 5 existing rows, the first
				// association persist is expected to give 6.
				int listCount = MarriageListGenerated.Repository.GetAll().Count;
				
				Husband husband = new Husband();
				Wife wife = new Wife();
				MarriageList listMarriage = new MarriageList();

				// Adding to the parent's list is what fills HusbandListMarriage on the
				// association, as the next assert checks; the wife side works the same way.
				husband.ListMarriage.Add(listMarriage);
				Assert.AreEqual(husband, listMarriage.HusbandListMarriage);

				wife.ListMarriage.Add(listMarriage);
				Assert.AreEqual(wife, listMarriage.WifeListMarriage);				

				// The parents are persisted while the association is still unsaved, so the test
				// can show that persisting a parent does not write the association.
				husband.Persist();
				wife.Persist();				
				
				Husband persistedHusbandWithAssociationListMarriage = HusbandGenerated.Repository.GetById(husband.Id); 
				Wife persistedWifeWithAssociationListMarriage = WifeGenerated.Repository.GetById(wife.Id); 				
				// The reread parent differs from the in-memory one because the in-memory
				// ListMarriage holds an association the store does not have yet.
				Assert.IsFalse(husband.Equals(persistedHusbandWithAssociationListMarriage), "Parents should not persist association class");
				Assert.IsFalse(wife.Equals(persistedWifeWithAssociationListMarriage), "Parents should not persist association class");
				// IsNew still being true confirms that neither parent Persist call saved the
				// association.
				Assert.IsTrue(listMarriage.IsNew, "Parents should not persist association class");
				
				// ChurchName is the only value set on the association before it is saved.
				listMarriage.ChurchName = "SomeChurch";
				
				listMarriage.Persist();
				
				// Parents are reread after the association persists; equality now holds because
				// the stored association matches the in-memory list.
				persistedHusbandWithAssociationListMarriage = HusbandGenerated.Repository.GetById(husband.Id);
				persistedWifeWithAssociationListMarriage = WifeGenerated.Repository.GetById(wife.Id); 
				Assert.IsTrue(husband.Equals(persistedHusbandWithAssociationListMarriage), "Parents should be updated only after association class persist itself");
				Assert.IsTrue(wife.Equals(persistedWifeWithAssociationListMarriage), "Parents should be updated only after association class persist itself");				
							
				int newListsCount = MarriageListGenerated.Repository.GetAll().Count;
				// With a baseline of 5, exactly one new row is expected, giving 6.
				Assert.AreEqual(listCount + 1, newListsCount, "Entity were added, so the total count must increase");
				// The baseline is moved forward so the later checks again expect a change of
				// exactly one.
				listCount = newListsCount;
				
				var listFromDb = MarriageListGenerated.Repository.GetById(listMarriage.Id);
				Assert.IsTrue(listMarriage.Equals(listFromDb));
	
				// A second, independent pair and association are built so the delete steps below
				// can remove one association through a husband and another through a wife.
				Husband husband2 = new Husband();
				Wife wife2 = new Wife();
				MarriageList listMarriage2 = new MarriageList();

				husband2.ListMarriage.Add(listMarriage2);
				Assert.AreEqual(husband2, listMarriage2.HusbandListMarriage);

				wife2.ListMarriage.Add(listMarriage2);
				Assert.AreEqual(wife2, listMarriage2.WifeListMarriage);				

				husband2.Persist();
				wife2.Persist();			
								
				Husband persistedHusbandWithAssociationListMarriage2 = HusbandGenerated.Repository.GetById(husband2.Id); 
				Wife persistedWifeWithAssociationListMarriage2 = WifeGenerated.Repository.GetById(wife2.Id); 				
				Assert.IsFalse(husband2.Equals(persistedHusbandWithAssociationListMarriage2), "Parents should not persist association class");
				Assert.IsFalse(wife2.Equals(persistedWifeWithAssociationListMarriage2), "Parents should not persist association class");
				Assert.IsTrue(listMarriage2.IsNew, "Parents should not persist association class");
				
				listMarriage2.ChurchName = "OtherChurch";
				
				listMarriage2.Persist();
				
				persistedHusbandWithAssociationListMarriage2 = HusbandGenerated.Repository.GetById(husband2.Id);
				persistedWifeWithAssociationListMarriage2 = WifeGenerated.Repository.GetById(wife2.Id); 
				Assert.IsTrue(husband2.Equals(persistedHusbandWithAssociationListMarriage2), "Parents should be updated only after association class persist itself");
				Assert.IsTrue(wife2.Equals(persistedWifeWithAssociationListMarriage2), "Parents should be updated only after association class persist itself");							
				
				var listFromDb2 = MarriageListGenerated.Repository.GetById(listMarriage2.Id);
				Assert.IsTrue(listMarriage2.Equals(listFromDb2), "Should be equal after persist");
				
				newListsCount = MarriageListGenerated.Repository.GetAll().Count;
				// The second association raises the count by one more, for example from 6 to 7.
				Assert.AreEqual(listCount + 1, newListsCount, "Entity were added, so the total count must increase");
				listCount = newListsCount;
				
				// Deleting the first husband should take its MarriageList with it, so the count
				// drops by one, for example from 7 to 6.
				husband.Delete();
				
				newListsCount = MarriageListGenerated.Repository.GetAll().Count;
				Assert.AreEqual(listCount - 1, newListsCount, "Deleting any of the parents should delete the association");
				listCount = newListsCount;
				
				// Deleting a wife from the other pair shows that the cascade works from either
				// side of the association.
				wife2.Delete();
				Assert.AreEqual(listCount - 1, MarriageListGenerated.Repository.GetAll().Count, "Deleting any of the parents should delete the association");
			
			}
			finally{
				if(bussinessTransaction != null)
					bussinessTransaction.Dispose();
			}
				
		}

		/// <summary>
		/// Checks the RemovedIds bookkeeping of composition lists. Unsaved items leave no trace
		/// when removed. Persisted items are recorded in removal order and un-recorded when added
		/// back, and the list empties after the owner persists.
		/// </summary>
		[Test]
		public void RemovedIds()
		{
			string processInfoCode = "RemovedIds TEST";			
			ApplicationInfo applicationinfo = new ApplicationInfo()
			{
				ClientApplicationName = CommonSettings.ApplicationName,
				ClientApplicationDateTime = DateTime.UtcNow
			};
			BusinessTransaction bussinessTransaction = 
				new BusinessTransaction(processInfoCode,
				                        applicationinfo,
	                                    new SessionInfo()
	                                    {
									     ResponsibleUser = CommonSettings.SystemUserCode,
									     LoggedCompanyCode = CommonSettings.SystemCompanyCode
					                    },
			                            new ProcessInfo(),
										false);
			try
			{			
				RootEntity rootEntity = new RootEntity();			

				ChildEntityList child1 = new ChildEntityList();
				ChildEntityList child2 = new ChildEntityList();

				GrandChildListEntity grandChild1 = new GrandChildListEntity();
				GrandChildListEntity grandChild2 = new GrandChildListEntity();
			
				rootEntity.ListComposition.Add(child1);
				rootEntity.ListComposition.Add(child2);						
				// Both children are new and have no stored rows, so clearing the list must not
				// record them.
				rootEntity.ListComposition.Clear();
				Assert.IsTrue(rootEntity.ListComposition.RemovedIds.Count == 0, "If entity its new, then it should not be added to removed ids list.");								
							
				AggregatedEntity aggEntity = CreateAggregatedEntity();
				// The aggregation is set before the root is first persisted in this test.
				rootEntity.SimpleAggregation = aggEntity;
					
				rootEntity.ListComposition.Add(child1);
				rootEntity.ListComposition.Add(child2);						
				// After this persist the children have stored Ids, so later removals are recorded.
				rootEntity.Persist();
				// Clear on persisted items records both child ids.
				rootEntity.ListComposition.Clear();
				Assert.IsTrue(rootEntity.ListComposition.RemovedIds.Contains(child1.Id), "Existing entities should be added to removed ids list.");
				Assert.IsTrue(rootEntity.ListComposition.RemovedIds.Contains(child2.Id), "Existing entities should be added to removed ids list.");				
				
				// Re-adding child1 removes only its id; child2 stays recorded until it is re-added
				// too.
				rootEntity.ListComposition.Add(child1);
				Assert.IsFalse(rootEntity.ListComposition.RemovedIds.Contains(child1.Id), "An item that once was deleted, if added again, should be removed from the removed ids list.");
				Assert.IsTrue(rootEntity.ListComposition.RemovedIds.Contains(child2.Id), "Existing entities should be added to removed ids list.");
				
				rootEntity.ListComposition.Add(child2);
				Assert.IsFalse(rootEntity.ListComposition.RemovedIds.Contains(child1.Id), "An item that once was deleted, if added again, should be removed from the removed ids list.");
				Assert.IsFalse(rootEntity.ListComposition.RemovedIds.Contains(child2.Id), "An item that once was deleted, if added again, should be removed from the removed ids list.");

				child1.Children.Add(grandChild1);
				Assert.IsTrue(child1.Children.Contains(grandChild1), "The child must have the grandchild1 on the Children list.");
				Assert.AreEqual(1, child1.Children.Count, "After adding grandChild the Children collection must have 1 item.");
		
				child1.Children.Add(grandChild2);
				Assert.IsTrue(child1.Children.Contains(grandChild2), "The child must have the grandchild2 on the Children list.");
				Assert.AreEqual(2, child1.Children.Count, "After adding grandChild2 the Children collection must have 2 items.");
		
				// This persist stores both grandchildren so they get Ids before the removal
				// checks.
				rootEntity.Persist();
		
				// Removing a persisted grandchild records its Id at index 0.
				child1.Children.Remove(grandChild1);
				Assert.IsTrue(child1.Children.Contains(grandChild2), "The child must have the grandchild2 on the Children list.");
				Assert.AreEqual(1, child1.Children.Count, "After removing grandChild1 the Children collection must have 1 item.");
				Assert.AreEqual(1, child1.Children.RemovedIds.Count, "After removing grandChild1 the RemovedIds collection must have 1 item.");
				Assert.AreEqual(grandChild1.Id, child1.Children.RemovedIds[0], "The removed Ids should be the grandchild1 Id.");
			
				// Clear appends the remaining grandchild after the earlier removal, so RemovedIds
				// reads [grandChild1.Id, grandChild2.Id].
				child1.Children.Clear();
				Assert.AreEqual(0, child1.Children.Count, "The Children collection must be empty after the Clear() operation.");
				Assert.AreEqual(2, child1.Children.RemovedIds.Count, "After removing grandChild2 the RemovedIds collection must have 2 item.");
				Assert.AreEqual(grandChild1.Id, child1.Children.RemovedIds[0], "The first removedId should be the grandchild1 Id.");
				Assert.AreEqual(grandChild2.Id, child1.Children.RemovedIds[1], "The second removedId should be the grandchild2 Id.");
			
				// Persisting the root flushes the pending removals, and the asserted result is an
				// empty RemovedIds on the nested list.
				rootEntity.Persist();
			
				Assert.AreEqual(0, child1.Children.RemovedIds.Count, "After persisting the removedIds collection must be empty.");
			
				// After that persist child1 is a stored entity, so removing it from the root list
				// records its id again.
				rootEntity.ListComposition.Remove(child1);
				Assert.IsTrue(rootEntity.ListComposition.RemovedIds.Contains(child1.Id), "Existing entities should be added to removed ids list.");
		
				rootEntity.Delete();
						
			}
			finally{
				if(bussinessTransaction != null)
					bussinessTransaction.Dispose();
			}
		}

		/// <summary>
		/// Builds a root with a single composed child holding three grandchildren and checks that
		/// JoinTest, given the root id, returns exactly those three ids in insertion order.
		/// </summary>
		[Test]
		public void MultipleJoins(){
			string processInfoCode = "MultipleJoins TEST";	
			
			ApplicationInfo applicationinfo = new ApplicationInfo()
			{
				ClientApplicationName = CommonSettings.ApplicationName,
				ClientApplicationDateTime = DateTime.UtcNow
			};				
			BusinessTransaction bussinessTransaction = 
				new BusinessTransaction(processInfoCode,
				                        applicationinfo,
	                                    new SessionInfo()
	                                    {
									     ResponsibleUser = CommonSettings.SystemUserCode,
									     LoggedCompanyCode = CommonSettings.SystemCompanyCode
					                    },
			                            new ProcessInfo(),
										false);
			try
			{				
				RootEntity rootEntity = new RootEntity();

				ChildEntity child = new ChildEntity();
				GrandChildEntity gwEntity1 = new GrandChildEntity();
				GrandChildEntity gwEntity2 = new GrandChildEntity();
				GrandChildEntity gwEntity3 = new GrandChildEntity();
				
				// Children is given a fresh EntityList before the grandchildren are added to it.
				child.Children = new EntityList<GrandChildEntity>();
				child.Children.Add(gwEntity1);
				child.Children.Add(gwEntity2);
				child.Children.Add(gwEntity3);

				rootEntity.SimpleComposition = child;
				
				AggregatedEntity aggEntity = CreateAggregatedEntity();
				rootEntity.SimpleAggregation = aggEntity;

				// One list child is added so the root's list composition is not empty when
				// persisted.
				rootEntity.ListComposition.Add(new ChildEntityList());
				
				rootEntity.Persist();

				// JoinTest takes the root id as a string; the asserts below expect one result per
				// grandchild reached through SimpleComposition.
				var resultList = RootEntityGenerated.Repository.JoinTest(rootEntity.Id.ToString());

				Assert.AreEqual(3, resultList.Count, "The number of grand children is correct");
				// The checks assume the rows come back in the order the grandchildren were added.
				Assert.AreEqual(gwEntity1.Id, resultList[0].ResultId, "Grandchild id is correct.");
				Assert.AreEqual(gwEntity2.Id, resultList[1].ResultId, "Grandchild id is correct.");
				Assert.AreEqual(gwEntity3.Id, resultList[2].ResultId, "Grandchild id is correct.");
			}
			finally{
				if(bussinessTransaction != null)
					bussinessTransaction.Dispose();
			}
		}
		
		/// <summary>
		/// Checks a bulk repository update that receives several entity ids at once, wrapped in an
		/// EntityIdListDataRecord, and sets IsForSale on all of them.
		/// </summary>
		[Test]
        public void NIEIdList()
        {
			// The using block disposes the transaction when the test ends, including when an
			// assertion throws.
			using (CreateBusinessTransaction("NIEIdList TEST"))
            {
                House house1 = new House();
				house1.Name = "house1";
				house1.IsForSale = true;
				house1.Persist();

                House house2 = new House();
				house2.Name = "house2";
				house2.IsForSale = false;
				house2.Persist();

				// IsForSale is read through Value, so it is a nullable bool; it is set before
				// Persist, so Value is present here.
				bool bBeforeUpdate = house2.IsForSale.Value;
				Assert.IsFalse(bBeforeUpdate, "House2 IsForSale was set to false.");

                List<long> ids = new List<long>();
                ids.Add(house1.Id);
                ids.Add(house2.Id);
                // Both ids go into one call, with true as the new IsForSale value for every listed
                // house.
                HouseGenerated.Repository.HouseUpdateHousesForSaleStatus(new EntityIdListDataRecord(ids), true);

				// Both houses are reread so the asserts check stored values instead of the
				// in-memory objects set up earlier.
				house1 = HouseGenerated.Repository.GetById(house1.Id);
				house2 = HouseGenerated.Repository.GetById(house2.Id);
				bool bAfterUpdate = house1.IsForSale.Value;
				// house1 was already true, so this shows the update keeps that value; house2 shows
				// it changes a false value to true.
				Assert.IsTrue(bAfterUpdate, "House1 IsForSale was set to true and should still be true.");
				Assert.IsTrue(house2.IsForSale.Value, "House2 IsForSale was set to false but the update should have updated it to true."); 
			}
		}
		
		#endregion
	}
}
