namespace WpfFormsLib.classes
{
    /// <summary>
    /// The reporting organisation or person: tax and statistics requisites.
    /// </summary>
    public class Abonent
    {
        public int Id { get; set; }
        public string Inn { get; set; }
        public string Kpp { get; set; }
        public string NaimOrg { get; set; }
        public string Okpo { get; set; }
        public string Phone { get; set; }
        /// <summary>Codes of the tax office the abonent reports to and of the one it is registered with.</summary>
        public string Taxcode1 { get; set; }
        public string Taxcode2 { get; set; }
        public string PfrRegNom { get; set; }
        public string FssRegNom { get; set; }

        /// <summary>
        /// A legal entity has a 10-digit INN; an individual has 12 digits.
        /// </summary>
        public bool isUl()
        {
            return Inn != null && Inn.Trim().Length == 10;
        }
    }
}
