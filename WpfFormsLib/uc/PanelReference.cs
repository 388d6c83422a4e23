namespace WpfFormsLib.uc
{
    /// <summary>Reference lists: "code-text" lines, a dash inside the code written "#MINUS#".</summary>
    public static class PanelReference
    {
        public const string MINUS = "#MINUS#";

        /// <summary>A line's code (its "#MINUS#" made a dash again) and text.</summary>
        public static void getValuesOfOneRefString(string line, out string val, out string desc)
        {
            string[] parts = forms.FormProcGeneric.splitReferenceLine(line);
            val = parts[0].Replace(MINUS, "-");
            desc = parts[1];
        }
    }
}
