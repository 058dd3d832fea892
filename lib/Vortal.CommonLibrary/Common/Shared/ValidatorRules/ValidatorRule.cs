namespace Vortal.CommonLibrary.Common.Shared.ValidatorRules
{
    /// <summary>A rule that a value must keep, and the message that tells when it does not.</summary>
    public abstract class ValidatorRule
    {
        protected ValidatorRule(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }

        public abstract bool IsValid(object value);

        /// <summary>Whether the value is missing: null, or text that is empty or white space.</summary>
        public static bool IsMissing(object value)
        {
            return value == null || value is string text && string.IsNullOrWhiteSpace(text);
        }
    }

    public class RequiredRule : ValidatorRule
    {
        public RequiredRule() : base("Value is required.")
        {
        }

        public override bool IsValid(object value)
        {
            return !IsMissing(value);
        }
    }
}
