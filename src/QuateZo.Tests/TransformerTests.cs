/*
 * An NUnit test that saves a root entity model through the test service again and again, changing
 * it between saves. After each save it merges the response back into the same model and checks
 * that values, child counts and object identity are kept. The changes are an aggregation id, a
 * single child, list insertions and a list removal. Every save runs inside one transaction scope
 * and reuses one business transaction.
 */
using NUnit.Framework;
using MDAUnitTests.Entities;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.MvcLib.STS;
using MDAUnitTests.Mvc.Test.Models;
using Vortal.CommonLibrary.Entities;
using System;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib;
using MDAUnitTests.Services.Contracts.Test;

namespace QuateZo.Tests
{
	[TestFixture]
	public class TransformerTests : BaseTest
	{
		/// <summary>
		/// After the base setup, sets the current user context from the configured IP address and
		/// the operating-system user name.
		/// </summary>
		public override void Start()
		{
			base.Start();
			UserContext.CurrentUserContext = new UserContext(CommonSettings.IpAddress, Environment.UserName, Environment.UserName, null);
		}

		public override void End()
		{
		}

		[Test()]
		public void VerifyChildPointers_Test()
		{
			// Every save below, and the Persist call, runs inside this one scope from BaseEntity.
			using (BaseEntity.CreateTransactionScope())
			{
				var processType = "Test";
				var applicationInfo = new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow };
				// Built once and passed to every request message in this test.
				var businessTransaction = new BusinessTransaction(processType, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo { }, false);
				var rootEntity = new RootEntityModel();
				rootEntity.Name.Value = "TEST";

				var aggregatedModel = new AggregatedEntityModel();
				aggregatedModel.Name.Value = "agg";
				// Persisted first so that its Id has a value to copy into the root's
				// SimpleAggregationId.
				aggregatedModel.Persist();

				rootEntity.SimpleAggregationId.Value = aggregatedModel.Id.Value;

				// result1 points to the same object as rootEntity, and result2 starts as null, so
				// the two Transform calls below cover merging into an existing model and building
				// a new one.
				RootEntityModel result1 = rootEntity;
				RootEntityModel result2 = null;

				using (var service = new TestServiceClient())
				{
					var serviceRequest = new SaveRootEntityRequestMessage(businessTransaction);
					serviceRequest.RootEntity = TestModelsAdapter.Transform(rootEntity);
					var response = service.SaveRootEntity(serviceRequest);
					// Merges into an existing target and ignores the return value, so the asserts
					// below check that the target object stays the same.
					TestModelsAdapter.Transform(result1, response.RootEntity);
					// With a null target the returned object is used, and it must be a different
					// instance from rootEntity.
					result2 = TestModelsAdapter.Transform(result2, response.RootEntity);
				}
				Assert.AreSame(rootEntity, result1);
				Assert.AreNotSame(rootEntity, result2);

				var simpleComposition = new ChildEntityModel();
				simpleComposition.Name.Value = "simpleComp";
				rootEntity.SimpleComposition.Value = simpleComposition;

				using (var service = new TestServiceClient())
				{
					var serviceRequest = new SaveRootEntityRequestMessage(businessTransaction);
					serviceRequest.RootEntity = TestModelsAdapter.Transform(rootEntity);
					var response = service.SaveRootEntity(serviceRequest);
					TestModelsAdapter.Transform(rootEntity, response.RootEntity);
				}
				Assert.AreSame(rootEntity, result1);
				// The child set before the save must still be the same object after the response
				// is merged.
				Assert.AreSame(rootEntity.SimpleComposition.Value, simpleComposition);

				// The list composition is a tree node whose children wrap ChildEntityListModel
				// values.
				rootEntity.ListComposition.Value = new NodeBase<ChildEntityListModelValueNode>();
				var child1 = new ChildEntityListModelValueNode(new ChildEntityListModel());
				child1.Value.Name.Value = "child1";
				child1.Value.Name.Value = "child1";
				rootEntity.ListComposition.Value.AddChildNode(child1);

				using (var service = new TestServiceClient())
				{
					var serviceRequest = new SaveRootEntityRequestMessage(businessTransaction);
					serviceRequest.RootEntity = TestModelsAdapter.Transform(rootEntity);
					var response = service.SaveRootEntity(serviceRequest);
					TestModelsAdapter.Transform(rootEntity, response.RootEntity);
				}
				Assert.AreEqual(rootEntity.ListComposition.Value[0].Value.Name.Value, child1.Value.Name.Value);
				Assert.AreEqual(rootEntity.ListComposition.Value.ChildNodesCount, 1);
				// After the round trip, index 0 must hold the same child1 model object, not a
				// copy.
				Assert.AreSame(rootEntity.ListComposition.Value[0].Value, child1.Value);

				var child2 = new ChildEntityListModelValueNode(new ChildEntityListModel());
				child2.Value.Name.Value = "child2";
				child2.Value.Name.Value = "child2";
				// Inserting at index 0 moves child1 to index 1, so after the save the order is
				// child2, then child1, and both instances are kept.
				rootEntity.ListComposition.Value.InsertChildNode(0, child2);

				using (var service = new TestServiceClient())
				{
					var serviceRequest = new SaveRootEntityRequestMessage(businessTransaction);
					serviceRequest.RootEntity = TestModelsAdapter.Transform(rootEntity);
					var response = service.SaveRootEntity(serviceRequest);
					TestModelsAdapter.Transform(rootEntity, response.RootEntity);
				}
				Assert.AreEqual(rootEntity.ListComposition.Value[0].Value.Name.Value, child2.Value.Name.Value);
				Assert.AreEqual(rootEntity.ListComposition.Value.ChildNodesCount, 2);
				Assert.AreSame(rootEntity.ListComposition.Value[0].Value, child2.Value);
				Assert.AreSame(rootEntity.ListComposition.Value[1].Value, child1.Value);

				// Removing child1 leaves only child2, so after the next save the count drops from
				// 2 to 1.
				rootEntity.ListComposition.Value.RemoveChildNode(child1);

				using (var service = new TestServiceClient())
				{
					var serviceRequest = new SaveRootEntityRequestMessage(businessTransaction);
					serviceRequest.RootEntity = TestModelsAdapter.Transform(rootEntity);
					var response = service.SaveRootEntity(serviceRequest);
					TestModelsAdapter.Transform(rootEntity, response.RootEntity);
				}
				Assert.AreEqual(rootEntity.ListComposition.Value[0].Value.Name.Value, child2.Value.Name.Value);
				Assert.AreEqual(rootEntity.ListComposition.Value.ChildNodesCount, 1);
				Assert.AreSame(rootEntity.ListComposition.Value[0].Value, child2.Value);
			}
		}
	}
}
