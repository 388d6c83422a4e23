namespace WpfFormsLib.classes.nabivalka
{
    /// <summary>Errors made a level at a time.</summary>
    public partial class ErrorItem
    {
        public void setLevel(int level)
        {
            Level = level;
        }

        /// <summary>A warning leading to target; parts as in create.</summary>
        public static ErrorItem createWarn(object target, params object[] parts)
        {
            ErrorItem e = create(target, parts);
            e.Level = LVL_WARN;
            return e;
        }
    }
}
