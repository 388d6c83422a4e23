namespace WpfFormsLib.classes
{
    /// <summary>
    /// The reporting organisation or person: tax and statistics requisites, and who signs for it.
    /// </summary>
    public partial class Abonent
    {
        public int Id { get; set; }
        public string Inn { get; set; }
        public string Kpp { get; set; }
        public string NaimOrg { get; set; }
        /// <summary>The short name; empty when the organisation has none.</summary>
        public string NaimOrgShort { get; set; }
        /// <summary>The OKTMO codes of the abonent's territories, ";" between them.</summary>
        public string Oktmo { get; set; }
        public string Okpo { get; set; }
        /// <summary>The abonent's ОКОПФ and ОКФС entries from its classifiers, "code-text" each, ";" between them.</summary>
        public string OkopfList { get; set; }
        public string OkfsList { get; set; }
        /// <summary>The abonent's separate subdivisions, "KPP-name" each, ";" between them.</summary>
        public string ObosobList { get; set; }
        public string Phone { get; set; }
        /// <summary>Codes of the tax office the abonent reports to and of the one it is registered with.</summary>
        public string Taxcode1 { get; set; }
        public string Taxcode2 { get; set; }
        /// <summary>The name of the tax office Taxcode2Anyway.</summary>
        public string Taxcode2NameAnyway { get; set; }
        public string PfrRegNom { get; set; }
        public string FssRegNom { get; set; }
        /// <summary>An individual's own name; the head's for an organisation.</summary>
        public string Fam { get; set; }
        public string Ima { get; set; }
        public string Otch { get; set; }
        /// <summary>The head's position.</summary>
        public string Dolgnost { get; set; }
        /// <summary>Reports are signed by a representative.</summary>
        public bool isUP { get; set; }
        /// <summary>The representative is an organisation.</summary>
        public bool PredstIsUl { get; set; }
        /// <summary>The representative's (or its signer's) name, its document of authority and its organisation.</summary>
        public string PredstFam { get; set; }
        public string PredstIma { get; set; }
        public string PredstOtch { get; set; }
        public string PredstDoc { get; set; }
        public string PredstNaimOrg { get; set; }

        /// <summary>
        /// A legal entity has a 10-digit INN; an individual has 12 digits.
        /// </summary>
        public bool isUl()
        {
            return Inn != null && Inn.Trim().Length == 10;
        }

        public string getKppIfUl()
        {
            return isUl() ? Kpp : "";
        }

        /// <summary>The abonent reports to the office it is registered with (no second code, or the same).</summary>
        public bool IsSameTaxcode
        {
            get { return string.IsNullOrEmpty(Taxcode2) || Taxcode2 == Taxcode1; }
        }

        public string Taxcode2Anyway
        {
            get { return IsSameTaxcode ? Taxcode1 : Taxcode2; }
        }
    }
}
