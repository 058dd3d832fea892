/*
 * RegexRule compiles its pattern once and tests the invariant-culture text of a value against it.
 * UrlRule and EmailRule supply a pattern from RegexPatterns and their own error message.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Vortal.CommonLibrary.Common.RegularExpressions;

namespace Vortal.CommonLibrary.Common.Shared.ValidatorRules
{
    /// <summary>The value's text matches a pattern; a missing value matches none.</summary>
    public class RegexRule : ValidatorRule
    {
        private readonly Regex regex;

        public RegexRule(string pattern) : this(pattern, "Invalid format.")
        {
        }

        /// <summary>
        /// Protected, so only subclasses can replace the default message.
        /// </summary>
        protected RegexRule(string pattern, string errorMessage) : base(errorMessage)
        {
            regex = new Regex(pattern);
        }

        public override bool IsValid(object value)
        {
            // A missing value fails before any match is tried, so these rules reject empty input
            // even when the pattern would accept it.
            return !IsMissing(value) && regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    public class UrlRule : RegexRule
    {
        public UrlRule() : base(RegexPatterns.Url, "Invalid Url format.")
        {
        }
    }

    public class EmailRule : RegexRule
    {
        public EmailRule() : base(RegexPatterns.Email, "Invalid e-mail format.")
        {
        }
    }
}
