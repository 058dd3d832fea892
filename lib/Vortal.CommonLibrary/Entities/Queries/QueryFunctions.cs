using System.Text.RegularExpressions;

namespace Vortal.CommonLibrary.Entities.Queries
{
    /// <summary>The SQL functions that the model's queries use.</summary>
    public static class QueryFunctions
    {
        /// <summary>SQL's LIKE under a case-insensitive collation: % stands for any text, _ for one character.</summary>
        public static bool Like(string value, string pattern)
        {
            if (value == null || pattern == null)
                return false;
            string regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
