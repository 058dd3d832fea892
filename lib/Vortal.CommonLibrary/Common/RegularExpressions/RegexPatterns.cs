namespace Vortal.CommonLibrary.Common.RegularExpressions
{
    /// <summary>The patterns of the formats that values are validated against.</summary>
    public static class RegexPatterns
    {
        public const string Url = @"^https?://[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*(:\d+)?(/\S*)?$";

        public const string Email = @"^[\w.%+-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,6}$";
    }
}
