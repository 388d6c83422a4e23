namespace WpfFormsLib.classes.nabivalka.abn
{
    public partial class EmploItem
    {
        /// <summary>The taxpayer status code (1 a resident, 2 a non-resident …).</summary>
        public string Status { get; set; }
        /// <summary>The INN in the country of citizenship.</summary>
        public string InnInostr { get; set; }
        /// <summary>The employee is not yet in the form's certificates: WinSelectManyEmplo starts with him chosen.</summary>
        public bool NotInNdfl { get; set; }
        /// <summary>What the form gives the item to stand for (a person of the form).</summary>
        public object Tag { get; set; }
    }
}
