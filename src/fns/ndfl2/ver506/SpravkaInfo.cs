using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fns.ndfl2.ver506
{
    /// <summary>The name of the income recipient of a certificate (its ПолучДох/ФИО).</summary>
    public class SpravkaInfo
    {
        public string Fam { get; set; }
        public string Ima { get; set; }
        public string Otch { get; set; }

        /// <summary>The recipient's name of the certificate's element; empty parts when it has no ПолучДох/ФИО.</summary>
        public static SpravkaInfo getSpravkaInfo(PanelLight spr)
        {
            PanelLight poluchDoh = spr.getPanelOwnByTagName("ПолучДох");
            PanelLight fio = poluchDoh == null ? null : poluchDoh.getPanelOwnByTagName("ФИО");
            if (fio == null) return new SpravkaInfo { Fam = "", Ima = "", Otch = "" };
            return new SpravkaInfo
            {
                Fam = fio.getAtribValueByTagname("Фамилия"),
                Ima = fio.getAtribValueByTagname("Имя"),
                Otch = fio.getAtribValueByTagname("Отчество")
            };
        }
    }
}
