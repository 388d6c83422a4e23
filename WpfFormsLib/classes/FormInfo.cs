namespace WpfFormsLib.classes
{
    /// <summary>
    /// The catalogue entry of a form processor: its parameters and the format version it writes.
    /// </summary>
    public class ProcInfo
    {
        public string Params { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// What a form is opened for: the reporting period, the correction number and the catalogue entry.
    /// </summary>
    public class FormInfo
    {
        public PeriodInfo PeriodOnForm { get; set; }
        /// <summary>0 for the primary filing.</summary>
        public int Corr { get; set; }
        public ProcInfo ProcInfo { get; set; }
    }
}
