/*
 * Supplies fixtures with fixed outcomes: four BusinessTransaction subclasses, and an MVC
 * controller. The transactions' ExecuteInternal either throws, persists an aggregated entity and
 * then a root entity, deletes the two in reverse order, or persists both and then throws. The
 * controller's actions return an empty result, throw, or call a test service and keep its
 * response. Set the Agg and Root properties before running a transaction, because ExecuteInternal
 * uses them without null checks.
 */
using System;
using System.Web.Mvc;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services.Contracts.Test;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.MvcLib.Controllers;
using Vortal.CommonLibrary.MvcLib.StaticContent;
using Vortal.CommonLibrary.SOA;

// ReSharper disable once CheckNamespace
namespace QuateZo.Tests {
	public class BusinessTransactionWithException : BusinessTransaction {
		#region Constants

		/// <summary>
		/// Passed to the base constructor as the transaction's name.
		/// </summary>
		public const string BT_NAME = "BusinessTransactionWithException";
		public const string EXCEPTION_MESSAGE = "This is a business transaction that triggers an error";

		#endregion
		#region Constructors

		public BusinessTransactionWithException( ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo )
			: base( BT_NAME, applicationInfo, sessionInfo, processInfo ) { }

		#endregion
		#region Methods

		/// <summary>
		/// Fails unconditionally with InvalidOperationException carrying EXCEPTION_MESSAGE, so a
		/// caller can match both the exception type and the text.
		/// </summary>
		protected override void ExecuteInternal() {
			throw new InvalidOperationException( EXCEPTION_MESSAGE );
		}

		#endregion
	}

	public class BusinessTransactionWithNIE : BusinessTransaction {
		#region Constants

		public const string BT_NAME = "BusinessTransactionWithNIE";
		public const string EXCEPTION_MESSAGE = "This is a business transaction that inserts/updates a NIE.";

		#endregion
		#region Constructors

		public BusinessTransactionWithNIE( ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo )
			: base( BT_NAME, applicationInfo, sessionInfo, processInfo ) { }

		#endregion
		#region Methods

		/// <summary>
		/// Agg is persisted before Root; if Agg is null, a NullReferenceException is raised before
		/// Root is touched.
		/// </summary>
		protected override void ExecuteInternal() {
			Agg.Persist();
			Root.Persist();
		}

		#endregion
		#region Properties

		public AggregatedEntity Agg { get; set; }
		public RootEntity Root { get; set; }

		#endregion
	}

	public class BusinessTransactionWithNIEDeletion : BusinessTransaction {
		#region Constants

		public const string BT_NAME = "BusinessTransactionWithNIEDeletion";
		public const string EXCEPTION_MESSAGE = "This is a business transaction that deletes a NIE.";

		#endregion
		#region Constructors

		public BusinessTransactionWithNIEDeletion( ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo )
			: base( BT_NAME, applicationInfo, sessionInfo, processInfo ) { }

		#endregion
		#region Methods

		/// <summary>
		/// Deletes in the reverse of the insert order used by BusinessTransactionWithNIE: Root
		/// first, then Agg.
		/// </summary>
		protected override void ExecuteInternal() {
			Root.Delete();
			Agg.Delete();
		}

		#endregion
		#region Properties

		public AggregatedEntity Agg { get; set; }
		public RootEntity Root { get; set; }

		#endregion
	}

	public class BusinessTransactionWithNIEAndException : BusinessTransaction {
		#region Constants

		public const string BT_NAME = "BusinessTransactionWithNIEAndException";
		public const string EXCEPTION_MESSAGE = "This is a business transaction that inserts/updates a NIE but throws a Exception.";

		#endregion
		#region Constructors

		public BusinessTransactionWithNIEAndException( ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo )
			: base( BT_NAME, applicationInfo, sessionInfo, processInfo ) { }

		#endregion
		#region Methods

		protected override void ExecuteInternal() {
			Agg.Persist();
			Root.Persist();

			// Thrown only after both Persist calls have returned, so the failure happens after the
			// entities were written through Persist.
			throw new Exception( EXCEPTION_MESSAGE );
		}

		#endregion
		#region Properties

		public AggregatedEntity Agg { get; set; }
		public RootEntity Root { get; set; }

		#endregion
	}

	public class LoggingTestsController : FenlalioControllerBase {
		#region Creation

		public LoggingTestsController() { }

		public LoggingTestsController( IStaticContentHelper helper ) : base( helper ) { }

		#endregion
		#region Actions

		public ActionResult Success() {
			return new EmptyResult();
		}

		/// <summary>
		/// Always throws, so this action never produces a result.
		/// </summary>
		public ActionResult Fail() {
			throw new Exception( "This action must fail!" );
		}

		public ActionResult CallService() {
			// The using block disposes the client when the block ends, including when
			// SampleQuerySingle throws.
			using ( var client = new TestServiceClient() ) {
				// The request is built entirely from CommonSettings: the system user code, the
				// application name and the system company code.
				var request = new SampleQuerySingleRequestMessage( new RequestMessageInfo {
					UserCode = CommonSettings.SystemUserCode, ApplicationName = CommonSettings.ApplicationName, CompanyCode = CommonSettings.SystemCompanyCode
				} );

				// Stored on the controller so the response can be read after the action returns;
				// if the call throws, the property keeps its previous value.
				ResponseMessage = client.SampleQuerySingle( request );
			}

			return new EmptyResult();
		}

		/// <summary>
		/// Null until CallService completes a call, since no other member sets it.
		/// </summary>
		public SampleQuerySingleResponseMessage ResponseMessage { get; set; }

		#endregion
	}
}
