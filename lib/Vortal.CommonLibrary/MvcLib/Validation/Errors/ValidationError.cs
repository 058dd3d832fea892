using Vortal.CommonLibrary.MvcLib.TreeModel;

namespace Vortal.CommonLibrary.MvcLib.Validation.Errors
{
    /// <summary>A rule that the value of a node does not keep, as a validation found it.</summary>
    public class ValidationError
    {
        public ValidationError(Node node, string message)
        {
            Node = node;
            Message = message;
        }

        public Node Node { get; }
        public string Message { get; }
    }
}
