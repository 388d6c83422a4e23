namespace WpfFormsLib.classes
{
    /// <summary>The requisites the social insurance forms add.</summary>
    public partial class Abonent
    {
        public string Ogrn { get; set; }
        /// <summary>The code of the abonent's social insurance office (код подчиненности).</summary>
        public string FssKodPodchi { get; set; }

        /// <summary>An organisation's name; an individual's surname, name and patronymic.</summary>
        public string NaimOrgOrFio
        {
            get { return isUl() ? NaimOrg : string.Join(" ", new[] { Fam, Ima, Otch }).Trim(); }
        }
    }
}
