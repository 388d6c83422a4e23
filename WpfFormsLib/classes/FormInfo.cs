namespace WpfFormsLib.classes
{
    /// <summary>
    /// What a form is opened for: the reporting period and the correction number.
    /// </summary>
    public class FormInfo
    {
        public PeriodInfo PeriodOnForm { get; set; }
        /// <summary>0 for the primary filing.</summary>
        public int Corr { get; set; }
    }
}
