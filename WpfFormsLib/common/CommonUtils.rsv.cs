namespace CommonLib.util
{
    public static partial class CommonUtils
    {
        /// <summary>The number written with a point or a comma; null when the text is none (getDoubleOrNull).</summary>
        public static double? getDoubleFromAnyCultureOrNull(string s)
        {
            return getDoubleOrNull(s);
        }
    }
}
