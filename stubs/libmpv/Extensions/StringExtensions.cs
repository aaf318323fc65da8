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

        public static readonly string Empty = string.Empty;

        public static bool Any(this string value) => !string.IsNullOrEmpty(value);

        public static string TrimFast(this string value, params char[] trimChars) => value == null ? string.Empty
            : trimChars == null || trimChars.Length == 0 ? value.Trim() : value.Trim(trimChars);

        public static bool EqualsFast(this string a, string b) => string.Equals(a, b, System.StringComparison.Ordinal);

        public static int FastIndexOfString(this string value, string find) => value == null || find == null ? -1 : value.IndexOf(find, System.StringComparison.Ordinal);

        public static int FastIndexOfIgnoreCase(this string value, string find) => value == null || find == null ? -1 : value.IndexOf(find, System.StringComparison.OrdinalIgnoreCase);

        public static string FastToUpper(this string value) => value?.ToUpperInvariant() ?? string.Empty;

        public static bool IsDigit(this string value) => !string.IsNullOrEmpty(value) && System.Linq.Enumerable.All(value, char.IsDigit);

        /// <summary>The extension of a path or address, with its dot; empty when it has none or is not a path.</summary>
        public static string SafeExtension(this string path)
        {
            try { return System.IO.Path.GetExtension(path) ?? string.Empty; }
            catch (System.ArgumentException) { return string.Empty; }
        }

        /// <summary>The file name of a path or address; the text itself when it is not a path.</summary>
        public static string SafeFileName(this string path)
        {
            try { return System.IO.Path.GetFileName(path) ?? string.Empty; }
            catch (System.ArgumentException) { return path ?? string.Empty; }
        }

        /// <summary>The text with every character a file name may not hold replaced by the given one.</summary>
        public static string GetSafeFileName(this string name, char replacement)
        {
            char[] chars = (name ?? string.Empty).ToCharArray();
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                if (System.Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = replacement;
            }
            return new string(chars);
        }

        public static long CurrentUnixTimestamp() => System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>A Unix time in seconds as local date and time text.</summary>
        public static string UnixTimeStampToString(this long timestamp) =>
            System.DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime.ToString(System.Globalization.CultureInfo.CurrentCulture);

        /// <summary>True for a whole http or https address with a host, the form a portal or server address takes.</summary>
        public static bool IsValidPortal(this string value) =>
            System.Uri.TryCreate(value, System.UriKind.Absolute, out System.Uri uri)
            && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps) && uri.Host.Length > 0;

        /// <summary>True for a MAC address written as six pairs of hex digits joined by colons, e.g. 00:1A:79:0B:2C:3D.</summary>
        public static bool IsValidMac(this string value)
        {
            if (value == null || value.Length != 17)
                return false;
            for (int i = 0; i < value.Length; i++)
            {
                if (i % 3 == 2 ? value[i] != ':' : !System.Uri.IsHexDigit(value[i]))
                    return false;
            }
            return true;
        }

        /// <summary>As IndexOfAnyArray, ignoring case.</summary>
        public static int IndexOfAnyArrayInsensitive(this string value, string[] finds) =>
            IndexOfAnyArray(value, finds, System.StringComparison.OrdinalIgnoreCase);

        public static int IndexOfQuick(this string value, char find, int startIndex) => value == null ? -1 : value.IndexOf(find, startIndex);

        /// <summary>Decodes Base64 text as UTF-8; false, with the text unchanged, when it is not Base64.</summary>
        public static bool TryGetFromBase64String(this string value, out string result)
        {
            result = value;
            if (string.IsNullOrEmpty(value))
                return false;
            var bytes = new byte[value.Length];
            if (!System.Convert.TryFromBase64String(value, bytes, out int written))
                return false;
            result = System.Text.Encoding.UTF8.GetString(bytes, 0, written);
            return true;
        }

        public static bool StartsWithIgnoreCase(this string value, string find) => value != null && find != null && value.StartsWith(find, System.StringComparison.OrdinalIgnoreCase);

        public static bool StartsWithQuick(this string value, string find) => value != null && find != null && value.StartsWith(find, System.StringComparison.Ordinal);

        /// <summary>The position in finds of the first string the text holds; -1 when it holds none.</summary>
        public static int IndexOfAnyArray(this string value, string[] finds) =>
            IndexOfAnyArray(value, finds, System.StringComparison.Ordinal);

        private static int IndexOfAnyArray(string value, string[] finds, System.StringComparison comparison)
        {
            if (value == null || finds == null)
                return -1;
            for (int i = 0; i < finds.Length; i++)
            {
                if (finds[i] != null && value.IndexOf(finds[i], comparison) != -1)
                    return i;
            }
            return -1;
        }

        /// <summary>The proxy address trimmed, or empty when it is blank or no address a proxy can take (host:port or an absolute address).</summary>
        public static string GetSafeProxy(this string value)
        {
            string proxy = value?.Trim() ?? string.Empty;
            if (proxy.Length == 0)
                return string.Empty;
            return System.Uri.TryCreate(proxy.Contains("://") ? proxy : "http://" + proxy, System.UriKind.Absolute, out System.Uri uri) && uri.Host.Length > 0 ? proxy : string.Empty;
        }
    }
}
