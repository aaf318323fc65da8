// Replaces the maker's libmpv string extensions (not served): only the members the program calls,
// written from its callers.
namespace libmpv.Extensions
{
    public static class StringExtensions
    {
        public static readonly string NewLine = System.Environment.NewLine;

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsHttp(this string value) => value != null
            && (value.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase));

        public static string UnsafeSubstring(this string value, int startIndex) => value.Substring(startIndex);

        public static string UnsafeSubstring(this string value, int startIndex, int length) => value.Substring(startIndex, length);
    }
}
