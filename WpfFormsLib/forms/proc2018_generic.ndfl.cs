namespace WpfFormsLib.forms
{
    public abstract partial class proc2018_generic
    {
        /// <summary>
        /// The version of the form's catalogue entry (FormInfo.ProcInfo.Version) is the root's
        /// ВерсФорм, written and required of an imported file, over the template's: versions that
        /// differ only in it share one template.
        /// </summary>
        void setVersFormOfEntry()
        {
            string v = FormInfo == null || FormInfo.ProcInfo == null ? null : FormInfo.ProcInfo.Version;
            if (!string.IsNullOrEmpty(v)) hierarMain.Light.Atribs["ВерсФорм"] = v;
        }
    }
}
