// Replaces the maker's libmpv number helpers (not served): only the members the program calls.
using System;
using System.Globalization;

namespace libmpv.Extensions
{
    public static class FastNumber
    {
        /// <summary>Number of pages of perPage items that hold total items.</summary>
        public static int Ceiling(long total, int perPage) => perPage <= 0 ? 0 : (int)((total + perPage - 1) / perPage);

        public static long ParseLong(this string value) => long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result) ? result : 0L;

        public static int ParseInt(this string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;

        public static bool AboutEquals(double a, double b) => Math.Abs(a - b) < 1e-6;
    }
}
