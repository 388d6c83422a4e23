/*
 * Summary panel for the person element ЗЛ (block "1", type Stazh). verbose1 writes the surname,
 * first name and patronymic to zl_1 to zl_3 and the СНИЛС to zl_4, and zl_0 holds the one-based
 * row number.
 */
using System.Xml;
using WpfFormsLib;

namespace WpfFormsRes.forms.pfr.szv
{
    public class PanelMul_ZL : PanelMulSzvBase
    {
        protected override pfr_szv_stazh.SzvTypes getTypeOfPage()
        {
            return pfr_szv_stazh.SzvTypes.Stazh;
        }

        protected override string getRootNodeName()
        {
            return "ЗЛ";
        }

        protected override string getNameOfBlock()
        {
            return "1";
        }

        protected override void verbose1(XmlDocument doc, XmlNamespaceManager nsm)
        {
            XmlNode fio = doc.DocumentElement.SelectSingleNode(
                "a:ЗЛ/a:ФИО", nsm);
            XmlNode snils = doc.DocumentElement.SelectSingleNode(
                "a:ЗЛ/a:СНИЛС", nsm);

            if (fio != null)
            {
                XmlNode fam = fio.SelectSingleNode("УТ:Фамилия", nsm);
                XmlNode nam = fio.SelectSingleNode("УТ:Имя", nsm);
                XmlNode pat = fio.SelectSingleNode("УТ:Отчество", nsm);
                writeValue(mapOrig, "zl_1", getStr(fam));
                writeValue(mapOrig, "zl_2", getStr(nam));
                writeValue(mapOrig, "zl_3", getStr(pat));
            }

            // Snils is reset on every refresh, so it stays null when the fragment has no СНИЛС.
            // When ФИО is absent, the name cells keep the blanks that verbose set.
            Snils = null;
            if (snils != null)
            {
                Snils = getStr(snils);
                writeValue(mapOrig, "zl_4", Snils);
            }
        }
        public string Snils { get; set; }

        public override void updateNumber()
        {
            writeValue("zl_0", (Number + 1).ToString());
        }
    }
}
