using System;
using System.Linq;

namespace WpfFormsLib.classes
{
    /// <summary>Comparisons of a value with lists written with commas between the items (the forms' check methods).</summary>
    public static class StringExt
    {
        static string[] items(string csv)
        {
            return csv.Split(',').Select(x => x.Trim()).ToArray();
        }

        /// <summary>The text is one of the items; null is none.</summary>
        public static bool isOneOf(this string s, string csv)
        {
            return s != null && items(csv).Contains(s);
        }

        /// <summary>The text starts with one of the items; null does not.</summary>
        public static bool startsFromOneOf(this string s, string csv)
        {
            return s != null && items(csv).Any(x => s.StartsWith(x, StringComparison.Ordinal));
        }
    }
}
