using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes.nabivalka.abn;

namespace WpfFormsLib.classes
{
    public partial class Abonent
    {
        /// <summary>The code of the pension fund's territorial office ("087-001").</summary>
        public string PfrCodeTO { get; set; }
        /// <summary>The abonent's employees (the settings' abonent/emplo elements).</summary>
        public List<EmploItem> Emplo { get; } = new List<EmploItem>();

        /// <summary>Surname, name and patronymic, those given.</summary>
        public string getFioFull()
        {
            return string.Join(" ", new[] { Fam, Ima, Otch }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>An organisation's short name (its name when it has none); an individual's full name.</summary>
        public string getNaimOrgShortOrFio()
        {
            if (!isUl()) return getFioFull();
            return string.IsNullOrWhiteSpace(NaimOrgShort) ? NaimOrg : NaimOrgShort;
        }

        /// <summary>The employees, each an EmploItem.</summary>
        public List<object> getEmploFullCollection()
        {
            return Emplo.Cast<object>().ToList();
        }
    }
}
