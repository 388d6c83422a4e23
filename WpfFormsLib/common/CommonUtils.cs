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
    }
}
