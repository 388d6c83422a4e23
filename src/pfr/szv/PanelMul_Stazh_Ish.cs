/*
 * Summary panel for one staff period (root element "СтажевыйПериод", block "ish"). verbose1 shows
 * the period's start and end dates and the count of ЛьготныйСтаж entries in cells ish_1 to ish_3,
 * and ish_0 holds the one-based row number. Before the editor opens, preprocessPageFirst makes the
 * child's first page neither clonable nor selectable. Through preprocess1 it then sets reference
 * names and value restrictions on text boxes by Id, choosing a longer idДопСведенияИС list when
 * the page type is not Ish.
 */
using CommonLib;
using System.Collections.Generic;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.pfr.szv
{
    public class PanelMul_Stazh_Ish : PanelMulSzvBase
    {

        protected override pfr_szv_stazh.SzvTypes getTypeOfPage()
        {
            return pfr_szv_stazh.SzvTypes.Ish;
        }

        protected override string getNameOfBlock()
        {
            return "ish";
        }

        protected override string getRootNodeName()
        {
            return "СтажевыйПериод";
        }

        protected override void verbose1(XmlDocument doc, XmlNamespaceManager nsm)
        {
            base.verbose1(doc, nsm);

            XmlNode dateFrom = doc.DocumentElement.SelectSingleNode(
                "a:СтажевыйПериод/ИС:Период/УТ:С", nsm);
            XmlNode dateTo = doc.DocumentElement.SelectSingleNode(
                "a:СтажевыйПериод/ИС:Период/УТ:По", nsm);
            XmlNodeList lstStaj = doc.DocumentElement.SelectNodes(
                "a:СтажевыйПериод/ИС:ЛьготныйСтаж", nsm);

            string df = getStr(dateFrom);
            string dt = getStr(dateTo);
            int cnt = lstStaj.Count;
            // No ЛьготныйСтаж entries still shows 1. Zero or one entry both show "1", and three
            // entries show "3".
            if (cnt == 0)
                cnt = 1;
            writeValue("ish_1", df);
            writeValue("ish_2", dt);
            writeValue("ish_3", cnt.ToString());
        }
        public override void updateNumber()
        {
            // Number is zero-based, so the first row shows 1.
            writeValue("ish_0", (Number + 1).ToString());
        }

        protected override void preprocessPageFirst(PanelMul pan)
        {
            base.preprocessPageFirst(pan);
            pan.IsClonable = false;
            pan.IsSelectable = false;
            pan.highlight(false);
            preprocess1(pan);
        }

        /// <summary>
        /// Uses the type from getTypeOfPage, so for PanelMul_Stazh_Korr the Ish branches are
        /// skipped. osnovanie1 is left untouched, and idДопСведенияИС gets the correction reference
        /// and the longer list.
        /// </summary>
        public void preprocess1(PanelMul pan)
        {
            pfr_szv_stazh.SzvTypes tp = getTypeOfPage();

            if (tp == pfr_szv_stazh.SzvTypes.Ish)
            {
                setRestr(pan, "osnovanie1",
"-1☻string☺3☻4☺5☻РКС☺5☻МКС☺5☻РКСМ☺5☻МКСР☺5☻Ч31☺5☻Ч33☺5☻Ч34☺5☻Ч35☺5☻Ч36"
                );
                setRefById(pan, "osnovanie1", "osnovanie11");
            }

            setRefById(pan, "osnovanie2", "osnovanie21");
            setRefById(pan, "osnovanie3", "osnovanie31");
            if( tp == pfr_szv_stazh.SzvTypes.Ish)
            {
                setRefById(pan, "idДопСведенияИС", "ДопСведенияИС1");
                setRestr(pan, "idДопСведенияИС",
"-1☻normalizedString☺3☻10☺5☻ДЕТИ☺5☻ДЕКРЕТ☺5☻ДОГОВОР☺5☻УВПЕРИОД☺5☻ДЛОТПУСК☺5☻АДМИНИСТР☺5☻ВРНЕТРУД☺5☻ВАХТА☺5☻МЕСЯЦ☺5☻КВАЛИФ☺5☻ОБЩЕСТ☺5☻СДКРОВ☺5☻ОТСТРАН☺5☻ПРОСТОЙ☺5☻УЧОТПУСК☺5☻МЕДНЕТРУД☺5☻НЕОПЛДОГ☺5☻НЕОПЛАВТ☺5☻ДОПВЫХ☺5☻ДЛДЕТИ☺5☻ЧАЭС☺5☻НЕОПЛ☺5☻ДЕТИПРЛ"

                );
            }
            else
            {
                // Корректировка
                setRefById(pan, "idДопСведенияИС", "ДопСведенияИС1_korr");
                setRestr(pan, "idДопСведенияИС",
"-1☻normalizedString☺3☻10☺5☻ДЕТИ☺5☻ДЕКРЕТ☺5☻ДОГОВОР☺5☻УВПЕРИОД☺5☻ДЛОТПУСК☺5☻АДМИНИСТР☺5☻ВРНЕТРУД☺5☻ВАХТА☺5☻МЕСЯЦ☺5☻КВАЛИФ☺5☻ОБЩЕСТ☺5☻СДКРОВ☺5☻ОТСТРАН☺5☻ПРОСТОЙ☺5☻УЧОТПУСК☺5☻МЕДНЕТРУД☺5☻НЕОПЛДОГ☺5☻НЕОПЛАВТ☺5☻ДОПВЫХ☺5☻ДЛДЕТИ☺5☻ЧАЭС☺5☻НЕОПЛ☺5☻ДЕТИПРЛ☺5☻ЗГДС☺5☻ЗГД☺5☻ЗГГС☺5☻ЗМС☺5☻ЗМД☺5☻СЛПРИЗ☺5☻ТРУДЛИЦО☺5☻ПРОЖСУПР☺5☻ПРЗАГР"
                );



            }

            setRefById(pan, "idКодОУТ", "ис_код");

            setRestr(pan, "idКодОУТ",
"-1☻string☺5☻ЗП12А☺5☻27-1☺5☻ЗП12Б☺5☻27-2☺5☻ЗП12В☺5☻27-3☺5☻ЗП12Г☺5☻27-4☺5☻ЗП12Д☺5☻27-5☺5☻ЗП12Е☺5☻27-6☺5☻ЗП12Ж☺5☻27-7☺5☻ЗП12З☺5☻27-8☺5☻ЗП12И☺5☻27-9☺5☻ЗП12К☺5☻27-10☺5☻ЗП12Л☺5☻ЗП12М☺5☻28-ОС☺5☻27-ОС☺5☻ЗП12О☺5☻28-ПЖ☺5☻27-ПЖ☺5☻СЕВ26☺5☻28-СЕВ"
                );
            setRestr(pan, "osnovanie2",
            "-1☻normalizedString☺3☻7☺5☻СЕЗОН☺5☻ПОЛЕ☺5☻УИК104☺5☻ВОДОЛАЗ☺5☻ЛЕПРО"
            );
            setRestr(pan, "osnovanie3",
"-1☻normalizedString☺5☻ЗП78ГР☺5☻27-11ГР☺5☻ЗП78ВП☺5☻27-11ВП☺5☻ЗП78ФЛ☺5☻27-12☺5☻ЗП78СС☺5☻28-СП☺5☻27-СП☺5☻ЗП80ПД☺5☻28-ПД☺5☻27-ПД☺5☻ЗП80РК☺5☻28-ПДРК☺5☻27-ПДРК☺5☻ЗП81ГД☺5☻28-ГД☺5☻27-ГД☺5☻ЗП81СМ☺5☻28-СМ☺5☻27-СМ☺5☻ХИРУРГД☺5☻28-ГДХР☺5☻27-ГДХР☺5☻ХИРУРСМ☺5☻28-СМХР☺5☻27-СМХР☺5☻ТВОРЧ15☺5☻ТВОРЧ20☺5☻ТВОРЧ25☺5☻ТВОРЧ30☺5☻САМОЛЕТ☺5☻СПЕЦАВ☺5☻СПАСАВ☺5☻УЧЛЕТ☺5☻ВЫСШПИЛ☺5☻НОРМАПР☺5☻НОРМСП☺5☻РЕАКТИВН☺5☻ЛЕТРАБ☺5☻ЛЕТИСП☺5☻ОПЫТИСП☺5☻ИСПКЛС1☺5☻ИТСИСП☺5☻ИТСМАВ☺5☻ИНСПЕКТ☺5☻УВД☺5☻27-14☺5☻ИТС☺5☻27-15"
    );
        }

        /// <summary>
        /// Sets the reference name only on TextBox1 fields that have a button. Other attributes
        /// with the same Id are skipped.
        /// </summary>
        private void setRefById(PanelMul pan, string id, string val)
        {
            List<ITagableAttrib> lst = pan.getAtribsById(id);
            for (int i = 0; i < lst.Count; i++)
            {
                TextBox1 tb = lst[i] as TextBox1;
                if (tb != null && tb.IsHasButton)
                {
                    tb.RefText = val;
                }
            }
        }
        /// <summary>
        /// Sets restr on every TextBox1 with the given Id, whether or not it has a button, passing
        /// the string as is.
        /// </summary>
        private void setRestr(PanelMul pan, string id, string val)
        {
            List<ITagableAttrib> lst = pan.getAtribsById(id);
            for (int i = 0; i < lst.Count; i++)
            {
                TextBox1 tb = lst[i] as TextBox1;
                if (tb != null)
                {
                    tb.restr = val;
                }
            }
        }

    }
}
