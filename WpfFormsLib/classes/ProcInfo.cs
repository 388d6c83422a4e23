namespace WpfFormsLib.classes
{
    /// <summary>The catalogue entry a form is opened as: its format version.</summary>
    public class ProcInfo
    {
        /// <summary>The version of the format the form writes (ВерсФорм).</summary>
        public string Version { get; set; }
    }

    public partial class FormInfo
    {
        /// <summary>The catalogue entry the form is opened as; a 2018 form without one gets its template's version.</summary>
        public ProcInfo ProcInfo { get; set; }
    }
}
