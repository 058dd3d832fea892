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

            ((Generic.PrimitiveAttributesEntityGenerated)d).BinaryAtt = Encoding.Default.GetBytes("A byte array!");
            ((Generic.PrimitiveAttributesEntityGenerated)d).BooleanAtt = true;
            ((Generic.PrimitiveAttributesEntityGenerated)d).DateTimeAtt = DateTime.UtcNow;
            ((Generic.PrimitiveAttributesEntityGenerated)d).DecimalAtt = Decimal.MaxValue;
            ((Generic.PrimitiveAttributesEntityGenerated)d).DoubleAtt = Double.MaxValue;
            ((Generic.PrimitiveAttributesEntityGenerated)d).EnumAtt = Generic.PrimitiveAttributeEntityLovEnum.Option1;
            ((Generic.PrimitiveAttributesEntityGenerated)d).GuidAtt = Guid.NewGuid();
            ((Generic.PrimitiveAttributesEntityGenerated)d).IntAtt = Int32.MaxValue;
            ((Generic.PrimitiveAttributesEntityGenerated)d).LongAtt = Int64.MaxValue;
            ((Generic.PrimitiveAttributesEntityGenerated)d).LongTextAtt = "SOME VERY LONG TEXT";
            ((Generic.PrimitiveAttributesEntityGenerated)d).ShortAtt = Int16.MaxValue;
            ((Generic.PrimitiveAttributesEntityGenerated)d).SingleAtt = Single.MaxValue;
            ((Generic.PrimitiveAttributesEntityGenerated)d).TextAtt = "SOME TEXT";

            return d;
        }

		#endregion



        #region Mock: V.2

        public static RequestContext MockForTesting(Controller baseController, string controllerName, string actionName)
        {
            return MockForTesting(baseController, controllerName, actionName, null);
        }

        public static RequestContext MockForTesting(Controller baseController, string controllerName, string actionName, string queryString)
        {
            return MockForTesting(baseController, controllerName, actionName, queryString, "GET");
        }
        #endregion
    }
}
