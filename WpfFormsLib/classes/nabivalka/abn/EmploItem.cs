using System;

namespace WpfFormsLib.classes.nabivalka.abn
{
    /// <summary>An employee of the abonent, as a reference plugin hands it to a form to fill a person's fields.</summary>
    public partial class EmploItem
    {
        public string Fam { get; set; }
        public string Ima { get; set; }
        public string Otch { get; set; }
        public string Inn { get; set; }
        public string Snils { get; set; }
        /// <summary>Series and number of the identity document.</summary>
        public string SerNom { get; set; }
        /// <summary>The code of the kind of the identity document.</summary>
        public string KodUdLich { get; set; }
        /// <summary>The code of the country of citizenship.</summary>
        public string Grazhd { get; set; }
        /// <summary>The birth date; null when it is not known.</summary>
        public DateTime? Date1 { get; set; }
    }
}
