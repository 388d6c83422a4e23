using System.Linq;

namespace WpfFormsLib.classes.nabivalka.abn
{
    public partial class EmploItem
    {
        /// <summary>Surname, name and patronymic, those given, separated by spaces.</summary>
        public string getFio()
        {
            return string.Join(" ", new[] { Fam, Ima, Otch }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }
    }
}
