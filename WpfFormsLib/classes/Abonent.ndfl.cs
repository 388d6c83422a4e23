namespace WpfFormsLib.classes
{
    public partial class Abonent
    {
        /// <summary>The representative organisation's INN and KPP (when reports are signed through one).</summary>
        public string PredstInn { get; set; }
        public string PredstKpp { get; set; }
    }
}
