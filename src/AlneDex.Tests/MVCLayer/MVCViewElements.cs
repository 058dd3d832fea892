/*
 * Renders a validation summary for a model that has been validated and compares the HTML to exact
 * expected strings. The same summary element and model are rendered twice: first with no node
 * identifier on the model's attributes, then after TextAtt1 gets one, which changes how its errors
 * are grouped.
 */
using QuateZo.Tests;
using NUnit.Framework;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.ViewElements.Elements;
using MDAUnitTests.Mvc.Test.Models;
using Vortal.CommonLibrary.MvcLib.Validation.Errors;
using System.IO;
using System.Web.UI;

namespace AlneDex.Tests.MVCLayer
{
    [TestFixture]
    public class MVCViewElements : BaseTest
    {
        /// <summary>
        /// The Ignore attribute makes NUnit skip this test while it still compiles.
        /// </summary>
        [Ignore("Ignoring this test til M-91 is resolved")]
        [Test]
        public void MVCViewValidationSummaryTests()
        {
            var summElement = new MVCViewValidationSummary();
            var valModel = new ValidationEntityModel();
            // The summary reads the model through a delegate, so each Render sees the model as it
            // is at that moment.
            summElement.ValueNode = () => valModel;
            valModel.Validate(null);
            using(var output = new StringWriter())
            {
                using(var htmlWriter = new HtmlTextWriter(output))
                {
                    summElement.Render(htmlWriter);
                    Assert.AreEqual("<div align=\"left\"><ul><li><span>Value is required.</span><ul><li><span>Value is required.</span></li></ul><ul><li><span>Value is required.</span></li></ul></li><li><span>Invalid Url format.</span></li></ul></div>", output.ToString());
                }
            }

            NodeIdentifier nId = new NodeIdentifier();
            nId.Name = "Id";
            nId.Label = "Label";
            // With Name "Id" and Label "Label", the second expected output nests this attribute's
            // two errors under a label for="Id"; no new Validate call is made between the renders.
            valModel.TextAtt1.NodeId = nId;
            using (var output = new StringWriter())
            {
                using (var htmlWriter = new HtmlTextWriter(output))
                {
                    summElement.Render(htmlWriter);
                    Assert.AreEqual("<div align=\"left\"><ul><li><label for=\"Id\">Label</label><ul><li><span>Value is required.</span></li><li><span>Invalid Url format.</span></li></ul></li></ul><ul><li><span>Value is required.</span></li></ul><ul><li><span>Value is required.</span></li></ul></div>", output.ToString());
                }
            }
        }
    }
}
