using System;
using System.Collections.Generic;

namespace CommonLib.util
{
    /// <summary>Numbers in text that may have none, and the parts of a text between two marks.</summary>
    public static partial class CommonUtils
    {
        /// <summary>The number in the text, a comma taken for the point; null when it has none.</summary>
        public static double? getDoubleOrNull(this string s)
        {
            double d = getDouble(s, false);
            return double.IsNaN(d) ? (double?)null : d;
        }

        /// <summary>
        /// Each part of s from an open mark to the next close mark after it, both marks included, in
        /// order; s is left as it is.
        /// </summary>
        public static List<string> getSpecialTags(ref string s, string open, string close)
        {
            List<string> res = new List<string>();
            int i = s.IndexOf(open, StringComparison.Ordinal);
            while (i >= 0)
            {
                int end = s.IndexOf(close, i + open.Length, StringComparison.Ordinal);
                if (end < 0) break;
                res.Add(s.Substring(i, end + close.Length - i));
                i = s.IndexOf(open, end + close.Length, StringComparison.Ordinal);
            }
            return res;
        }
    }
}
