using System.Globalization;

namespace CommonLib.util
{
    /// <summary>Numbers in text.</summary>
    public static partial class CommonUtils
    {
        /// <summary>The number, a comma taken for the point; NaN (or 0 with zeroIfNot) when the text is none.</summary>
        public static double getDouble(string s, bool zeroIfNot)
        {
            double d;
            if (s != null && double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return zeroIfNot ? 0 : double.NaN;
        }

        /// <summary>The number written with a point or a comma; a text that is no number is an error.</summary>
        public static double getDoubleFromAnyCulture(string s)
        {
            double d = getDouble(s, false);
            if (double.IsNaN(d)) throw new System.FormatException("Не число: \"" + s + "\"");
            return d;
        }
    }
}
