/*
 * Customises the hierarchical form processor for a form whose tree tabs after the first each hold
 * one person's ЗЛ. After load, calc, add and copy, it relabels those tabs with the surname and
 * initials. Manual checks report Мероприятие blocks that mix Статья/Пункт with ОснованиеУвольнения
 * or leave a dismissal without a basis, and ЗЛ tabs whose active sections conflict or are empty.
 * When a Мероприятие or a whole ЗЛ is copied, its UUID values are blanked. SzvTd260d drops the
 * Мероприятие check and adds checks of dates against the birth date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows.Controls;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using WpfFormsLib.classes.refplugins;
using System.Windows;

namespace WpfFormsRes.forms.pfr.szvtd
    {
    /// <summary>
    /// Every loop over tree1 here starts at index 1, so the first tree item is never relabelled or
    /// checked as a ЗЛ tab.
    /// </summary>
    public class SzvTd : proc2018_hierar
        {
        /// <summary>
        /// Holds the three name parts read from one tab's panel; they are used only to build the
        /// tab title.
        /// </summary>
        class SpravkaInfo
            {
            public string Fam { get; set; }
            public string Ima { get; set; }
            public string Otch { get; set; }
            }
        protected override void initLegacy(XmlDocument doc)
            {
            // The base initialisation runs first so the СЗВ-ТД section exists before clearAC looks
            // it up.
            base.initLegacy(doc);
            clearAC();
            }
        /// <summary>
        /// Turns AC off on the Руководитель position attribute when abn.isUl() is false or abn.isUP
        /// is true; otherwise the flag keeps whatever the base set.
        /// </summary>
        private void clearAC()
            {
            PanelLight light_tab_sprav = base.getRazdelByAbsoluteTag("СЗВ-ТД");
            PanelAtrib pa = light_tab_sprav.findAtribByXpath(@"Руководитель\УТ2:Должность\@ф");
            if (!abn.isUl()||abn.isUP)
                {
                pa.AC = false;
                }
            }
        public override List<PanelError> calc()
            {
            // Titles are refreshed after the base calculation runs, and the error list is returned
            // unchanged.
            List<PanelError> res = base.calc();
            refreshNamesOnVkladkas();


            return res;
            }
        public override void razdelAdd()
            {
            // The base adds the tab first, so the refresh that follows also titles the new tab.
            base.razdelAdd();
            refreshNamesOnVkladkas();
            }
        public override void razdelCopy()
            {
            base.razdelCopy();
            refreshNamesOnVkladkas();
            }
        /// <summary>
        /// Each header from index 1 on must be a PanelTreeViewItem, or the cast throws. Example:
        /// Fam "Ab", Ima "Cd", Otch "Ef" gives the title "Ab C. E.", and a name left entirely blank
        /// gives "[неизвестный]".
        /// </summary>
        private void refreshNamesOnVkladkas()
            {
            for (int i = 1; i < tree1.Items.Count; i++)
                {
                TreeViewItem tvi = (TreeViewItem)tree1.Items[i];
                PanelTreeViewItem tvi0 = ((PanelTreeViewItem)tvi.Header);
                PanelLight light = tvi0.Hierar.Light;
                SpravkaInfo si = getSpravkaInfo(light);
                bool has;
                string tvitem = getFioForTitul(si.Fam, si.Ima, si.Otch, out has);
                if (!has)
                    {
                    tvitem = "[неизвестный]";
                    }
                tvi0.setDisplay(tvitem);
                }
            }

        private SpravkaInfo getSpravkaInfo(PanelLight light)
            {
            // Each part is read from the attribute named Фамилия inside its own element, and its
            // Value is copied untrimmed.
            PanelAtrib pFam = light.findAtribByXpath(@"УТ2:ФИО/УТ2:Фамилия/@Фамилия");
            PanelAtrib pIma = light.findAtribByXpath(@"УТ2:ФИО/УТ2:Имя/@Фамилия");
            PanelAtrib pOtch = light.findAtribByXpath(@"УТ2:ФИО/УТ2:Отчество/@Фамилия");
            SpravkaInfo res = new SpravkaInfo();
            res.Fam = pFam.Value;
            res.Ima = pIma.Value;
            res.Otch = pOtch.Value;
            return res;
            }

        /// <summary>
        /// Initials take the first character of the raw string, so Ima " Cd" yields a blank
        /// initial. has is false only when the combined text is whitespace, and the caller then
        /// replaces the "[]" result.
        /// </summary>
        private string getFioForTitul(string Fam, string Ima, string Otch, out bool has)
            {
            has = true;
            string res = Fam;
            if (!string.IsNullOrWhiteSpace(Ima))
                {
                res = res + " " + Ima.Substring(0, 1) + ".";
                }
            if (!string.IsNullOrWhiteSpace(Otch))
                {
                res = res + " " + Otch.Substring(0, 1) + ".";
                }
            if (string.IsNullOrWhiteSpace(res))
                {
                res = "[]";
                Fam = res;
                has = false;
                }

            // Trim removes the leading space left when Fam is empty but Ima is set; for example "
            // C." becomes "C.".
            return res.Trim();
            }
        /// <summary>
        /// Base checks run first, then the Мероприятие rule on every panel tagged Мероприятие, then
        /// the section checks for each ЗЛ tab.
        /// </summary>
        protected override void controlManual(List<PanelError> res)
            {
            base.controlManual(res);
            procVkladkas((p) =>
            {
                if (p.TagName == "Мероприятие")
                    {
                    check_статья_или_основание(p, res);
                    }
            });
            for (int i = 1; i < tree1.Items.Count; i++)
                {
                TreeViewItem tvi = (TreeViewItem)tree1.Items[i];
                PanelTreeViewItem panel_curr = ((PanelTreeViewItem)tvi.Header);
                List<PanelHierar> list_mer = panel_curr.Hierar.getChildRazdelsByXpath(@"ТрудоваяДеятельность/Мероприятие");
                List<PanelHierar> list_otm = panel_curr.Hierar.getChildRazdelsByXpath(@"ТрудоваяДеятельность/МероприятиеОтменяемое");
                // Only sections whose Light.Excluded is false count as present.
                List<PanelHierar> list_mer2 = list_mer.Where(a => a.Light.Excluded == false).ToList();
                List<PanelHierar> list_otm2 = list_otm.Where(a => a.Light.Excluded == false).ToList();

                // When neither kind of section is present, the error is raised only if the
                // Заявления block is also empty.
                if (list_mer2.Count == 0 && list_otm2.Count == 0)
                    {
                    PanelLight panel_zajav = panel_curr.Hierar.Light.getPanelOwnByTagName("Заявления");
                    if (panel_zajav.IsEmptyText)
                        {
                        addErrorHierarObjects(res, panel_curr.Hierar.Light, "В сведениях о трудовой деятельности должны быть заполнены блок 'Заявления' или один из разделов 'Мероприятие' или 'Мероприятие отменяемое'");
                        }
                    }
                // Having both kinds present at once is an error whatever the Заявления block
                // holds.
                if (list_mer2.Count!=0 && list_otm2.Count!=0)
                    {
                    addErrorHierarObjects(res, panel_curr.Hierar.Light, "У зарегистрированного лица не могут быть одновременно включены разделы 'Мероприятие' и 'Мероприятие отменяемое'");
                    }
                }
            }

        /// <summary>
        /// sb1 joins the trimmed Статья and Пункт values, and sb2 joins the five trimmed
        /// ОснованиеУвольнения attributes, so a non-empty result means at least one field in that
        /// group is filled.
        /// </summary>
        protected virtual void check_статья_или_основание(PanelLight p, List<PanelError> res)
            {
            PanelAtrib pa_st = p.findAtribByXpath("Статья/@Статья");
            PanelAtrib pa_pu = p.findAtribByXpath("Пункт/@Пункт");
            StringBuilder sb1 = new StringBuilder();
            sb1.Append(pa_st.Value.Trim());
            sb1.Append(pa_pu.Value.Trim());
            List<string> lss = new List<string>() {"НормативныйДокумент","Статья","Часть","Пункт","Подпункт" };
            StringBuilder sb2 = new StringBuilder();
            foreach (string item in lss)
                {
                // Each attribute is looked up by name with the УТ2 prefix under
                // ОснованиеУвольнения.
                object o = p.findObjectByXpathDeep("ОснованиеУвольнения/@УТ2:" + item);
                PanelAtrib pi = o as PanelAtrib;
                sb2.Append(pi.Value.Trim());
                }
            //каждый 0 - если ввод в одно, то второе должно быть обязательно
            if (sb1.ToString().Trim().Length > 0 && sb2.ToString().Trim().Length > 0)
                {
                addErrorHierar(res, "Не могут одновременно заполняться поля Статья/Пункт и блок Основание увольнения", p);
                }
            // The remaining rules apply only to Вид "5", the code the plugins map to Увольнение.
            string vid = p.getAtribValueByTagname("Вид");
            if (vid == "5")
                {
                if (sb1.ToString().Trim().Length == 0 && sb2.ToString().Trim().Length == 0)
                    {
                    addErrorHierar(res, "Если вид мероприятия принимает значение 'УВОЛЬНЕНИЕ' (5), то должны быть заполнены или Статья/Пункт или блок Основание увольнения", p);
                    }
                // An empty sb1 with a filled sb2 means the basis block is in use;
                // НормативныйДокумент is then required, plus at least one of the four other
                // fields. Example: filling only Часть raises the error because НормативныйДокумент
                // is empty.
                if (sb1.ToString().Trim().Length == 0 && sb2.ToString().Length > 0)
                    {
                    string s1 = "Если заполняется блок 'Основание увольнения', то в обязательном порядке должны быть заполнены элементы 'Нормативный документ' и хотя бы один из элементов: 'Статья', 'Часть', 'Пункт', 'Подпункт'";
                    object o1 = p.findObjectByXpathDeep("ОснованиеУвольнения/@УТ2:" + "НормативныйДокумент");
                    PanelAtrib pi1 = o1 as PanelAtrib;
                    if (pi1.IsEmpty)
                        {
                        addErrorHierarObjects(res, p, s1);
                        }
                    else
                        {
                        List<string> lss1 = new List<string>() { "Статья", "Часть", "Пункт", "Подпункт" };
                        StringBuilder sb3 = new StringBuilder();
                        foreach (string item in lss1)
                            {
                            object o = p.findObjectByXpathDeep("ОснованиеУвольнения/@УТ2:" + item);
                            PanelAtrib pi = o as PanelAtrib;
                            // These values are appended untrimmed, so a value made only of spaces
                            // counts as filled here.
                            sb3.Append(pi.Value);
                            }
                        if (sb3.ToString().Length==0)
                            {
                            addErrorHierarObjects(res, p, s1);
                            }
                        }
                    }
                }

            }

        public override void xmlLoadFromDoc(XmlDocument doc)
            {
            // After the base load fills the panels, titles are rebuilt and clearAC is applied
            // again.
            base.xmlLoadFromDoc(doc);
            refreshNamesOnVkladkas();
            if (!IsDatabaseSaveLoad)
                {
                }

            clearAC();
            }

        private void writeExtra(XmlTextWriter w)
            {
            }
        protected override Action<XmlTextWriter> getWriteExtraDataMethod()
            {
            // Supplies writeExtra, which writes nothing, as the extra-data writer.
            return writeExtra;
            }
        protected override void razdelAddAfter(PanelLight pnew)
            {
            base.razdelAddAfter(pnew);
            }
        /// <summary>
        /// After the base hook runs, a copied Мероприятие has its UUID child emptied, and a copied
        /// ЗЛ has the UUID of each ТрудоваяДеятельность/Мероприятие emptied. Each such node must
        /// have a UUID child, otherwise setting InnerText throws and the exception is rethrown.
        /// </summary>
        protected override void beforeLoadAtRazdelCoping(XmlNode n)
            {
            try
                {
                base.beforeLoadAtRazdelCoping(n);
                if (n.Name == "Мероприятие")
                    {
                    XmlNode x1 = n.SelectSingleNode("UUID");
                    x1.InnerText="";
                    }
                if (n.Name == "ЗЛ")
                    {
                    XmlNodeList xnl=n.SelectNodes("ТрудоваяДеятельность/Мероприятие");
                    foreach (XmlNode item in xnl)
                    {
                        XmlNode x1 = item.SelectSingleNode("UUID");
                        x1.InnerText="";
                    }
                    }
                }
            catch (Exception)
                {
                throw;
                }
      }
      }
    /// <summary>
    /// Variant that turns off the Мероприятие check and offers m1 and m2 as birth-date checks; the
    /// two differ only in how many levels up the person panel sits.
    /// </summary>
    public class SzvTd260d:SzvTd
      {
        protected override void check_статья_или_основание(PanelLight p, List<PanelError> res)
        {
         //тут нет контроля - так как это делается в родителе по контроллу
        }
        /// <summary>
        /// Дата изменения индивидуальных сведений должна быть позднее даты рождения
        /// </summary>
        /// <param name="pa1"></param>
        /// <param name="res"></param>
        public void m1(WpfFormsLib.forms.CheckInfo pa1, List<PanelError> res)
        {
            // Three levels up from the checked date attribute.
            m_common(pa1, res, @"..\..\..");
        }
        public void m2(WpfFormsLib.forms.CheckInfo pa1, List<PanelError> res)
        {
            // Four levels up, for a date nested one level deeper.
            m_common(pa1, res, @"..\..\..\..");
        }
        /// <summary>
        /// An empty date ends the check. The birth date comes from ДатаРождения when
        /// ДатаРожденияОсобая is excluded; otherwise it is built from the day, month and year of
        /// the special block, and any missing part ends the check.
        /// </summary>
        public void m_common(WpfFormsLib.forms.CheckInfo pa1, List<PanelError> res,string points)
        {
            PanelAtrib p = pa1.atrib as PanelAtrib;
            if (p.IsEmpty) return;//контроль под атрибутом (такой есть)  деактивирует настоящий
            PanelLight pl = p.getParentByPoints(points);
            PanelLight pl_dr = pl.getPanelOwnByTagName("ДатаРождения");
            PanelLight pl_dro = pl.getPanelOwnByTagName("ДатаРожденияОсобая");
            string birthDate = "";
            if (pl_dro.Excluded)
            {
                birthDate = pl_dr.getAtribByIndex(0).Value;
                if (string.IsNullOrWhiteSpace(birthDate)) return;
            }
            else
            {
                //если незаполнены, то выходим
                string day = pl_dro.getAtribValueByTagname("УТ2:День");
                string month = pl_dro.getAtribValueByTagname("УТ2:Месяц");
                string year = pl_dro.getAtribValueByTagname("УТ2:Год");
                if (day.Trim() != "" && month.Trim() != "" && year.Trim() != "")
                {
                    // Example: День 5, Месяц 3, Год 1990 gives "5.3.1990" for DateTime.Parse.
                    birthDate = day + "." + month + "." + year;
                }
                else return;
            }

            //конвертация дат в объекты
            DateTime dtmom = DateTime.Parse(p.Value);
            // Both strings are parsed with DateTime.Parse under the current culture, and a value
            // it cannot read throws FormatException.
            DateTime dtbirth = DateTime.Parse(birthDate);
            // Equal dates pass; only a date strictly earlier than the birth date is reported.
            if (dtmom < dtbirth)
            {
                addErrorHierarObjects(res, pa1.TreeViewItem, pa1.RazdelName, p, "не может быть меньше даты рождения");
            }

        }


        protected override void controlManual(List<PanelError> res)
        {
            // Runs the inherited checks unchanged; because check_статья_или_основание is
            // overridden to do nothing, the Мероприятие rule is skipped.
            base.controlManual(res);
            
        }

        }
    }
