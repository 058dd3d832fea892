using System;
using System.Web.UI;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.Validation.Errors;

namespace Vortal.CommonLibrary.MvcLib.ViewElements.Elements
{
    /// <summary>Renders the errors that the latest validation found in a model, node by node, as lists.</summary>
    public class MVCViewValidationSummary
    {
        /// <summary>The model whose errors the summary shows, read when it renders.</summary>
        public Func<Node> ValueNode { get; set; }

        public void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "left");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            if (ValueNode?.Invoke() is ModelBase model)
                foreach (Node node in model.InvalidNodes)
                    RenderNode(writer, node);
            writer.RenderEndTag();
        }

        /// <summary>A node's errors, under its label where it has a NodeIdentifier.</summary>
        private static void RenderNode(HtmlTextWriter writer, Node node)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            if (node.NodeId != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.For, node.NodeId.Name);
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.WriteEncodedText(node.NodeId.Label);
                writer.RenderEndTag();
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (ValidationError error in node.Errors)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(error.Message);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
