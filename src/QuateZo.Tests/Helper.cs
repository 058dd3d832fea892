/*
 * Test helpers build a PrimitiveAttributesEntity whose attributes are all set, and create request
 * contexts for controllers. The two MockForTesting overloads shown fill in defaults, first no
 * query string and then the GET method, and forward to the five-argument overload that builds the
 * context.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Routing;
using Moq;
using System.Web.Mvc;
using System.Security.Principal;
using NUnit.Framework;
using Generic = MDAUnitTests.Entities.Test;
using Vortal.CommonLibrary.Common.Shared.ValidatorRules;


namespace QuateZo.Tests
{
    public static partial class Helper
    {

        private static Func<string> MethodGetRawUrl = delegate { return null; };

		#region CreatePrimitiveAttributesEntityWithNonNullableAttributes

		public static Generic.PrimitiveAttributesEntity CreatePrimitiveAttributesEntityWithNonNullableAttributes()
        {
            var d = new Generic.PrimitiveAttributesEntity();

            d.BinaryAtt = Encoding.Default.GetBytes("A byte array!");
            d.BooleanAtt = true;
            // UtcNow differs on every call, so two entities built here never share this value.
            d.DateTimeAtt = DateTime.UtcNow;
            // Each numeric attribute gets its type's MaxValue, which tests the top of its storage
            // range.
            d.DecimalAtt = Decimal.MaxValue;
            d.DoubleAtt = Double.MaxValue;
            d.EnumAtt = Generic.PrimitiveAttributeEntityLovEnum.Option1;
            d.GuidAtt = Guid.NewGuid();
            d.IntAtt = Int32.MaxValue;
            d.LongAtt = Int64.MaxValue;
            d.LongTextAtt = "SOME VERY LONG TEXT";
            d.ShortAtt = Int16.MaxValue;
            d.SingleAtt = Single.MaxValue;
            d.TextAtt = "SOME TEXT";

            return d;
        }

		#endregion



        #region Mock: V.2

        public static RequestContext MockForTesting(Controller baseController, string controllerName, string actionName)
        {
            // Passes null as the query string, so the request carries none.
            return MockForTesting(baseController, controllerName, actionName, null);
        }

        public static RequestContext MockForTesting(Controller baseController, string controllerName, string actionName, string queryString)
        {
            // Sets the HTTP method to GET when the caller gives none.
            return MockForTesting(baseController, controllerName, actionName, queryString, "GET");
        }
        #endregion
    }
}
