namespace CommonLib.util
{
    public static partial class CommonUtils
    {
        /// <summary>
        /// Why the text is no OGRN: 13 digits whose last is the rest of the first 12 divided by 11
        /// (its last digit), or an individual entrepreneur's 15 whose last is that of the first 14
        /// by 13; null when it is one, or empty.
        /// </summary>
        public static string checkOGRN(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            s = s.Trim();
            if (!isDigitString(s) || s.Length != 13 && s.Length != 15) return "ОГРН должен состоять из 13 или 15 цифр";
            long body = long.Parse(s.Substring(0, s.Length - 1));
            long control = body % (s.Length == 13 ? 11 : 13) % 10;
            return control == s[s.Length - 1] - '0' ? null : "Неверное контрольное число ОГРН";
        }
    }
}
