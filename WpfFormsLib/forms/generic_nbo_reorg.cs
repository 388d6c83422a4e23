using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A tax form that may be filed for a reorganised company: the first page has the panel
    /// СвРеоргЮЛ (fields "формРеоргИд", "инн_реорг", "кпп_реорг"), written inside НПЮЛ when the form
    /// of reorganisation is given, and the document codes "ПоМесту" and "Период", whose lists are
    /// fitted to the form's period and checked.
    /// </summary>
    public abstract class generic_nbo_reorg : generic_nbo
    {
        protected const string ID_SV_REORG = "СвРеоргЮЛ";
        protected const string ID_FORM_REORG = "формРеоргИд";
        /// <summary>The codes of ПоМесту that file for a successor: they need СвРеоргЮЛ.</summary>
        static readonly string[] PO_MESTU_SUCCESSOR = { "215", "216" };

        protected PanelMul panSvReorg;
        protected TextBox1 tbPoMestu;
        protected TextBox1 tbPeriod;
        protected TextBox1 tbFormReorg;
        protected TextBox1 tbInnReorg;
        protected TextBox1 tbKppReorg;

        #region references

        /// <summary>
        /// "periods" holds the main and the reorganisation codes (the field offers those of the
        /// form's period, filterRefPeriod); "kbk" the lines of "kbkrefauto" marked with the form's
        /// hashtag.
        /// </summary>
        protected override void loadReferences()
        {
            base.loadReferences();
            mapRefsLocal["periods"] = string.Join("\r\n", getPeriodLinesAll());
            string tag = getHashtagForKbk();
            if (tag != null)
                mapRefsLocal["kbk"] = string.Join("\r\n", getReferenceLines(uc.PanelReference.REF_KBK)
                    .Where(l => l.Contains("#" + tag)).Select(l => l.Substring(0, l.IndexOf('#')).Trim()));
            tbPoMestu = findTextBoxByIdFree(pageFirst, "ПоМесту");
            tbPeriod = findTextBoxByIdFree(pageFirst, "Период");
            panSvReorg = findFirstPanelMulById(pageFirst, ID_SV_REORG);
            if (panSvReorg == null) return;
            tbFormReorg = panSvReorg.findTextBoxById(ID_FORM_REORG);
            tbInnReorg = panSvReorg.findTextBoxById("инн_реорг");
            tbKppReorg = panSvReorg.findTextBoxById("кпп_реорг");
        }

        static string[] refLines(string content)
        {
            return getRefStringFromFreeStrings(content).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        static string code(string line)
        {
            return splitReferenceLine(line)[0];
        }

        /// <summary>The hashtag ("#tag" at the end of a line) of the form's budget codes in "kbkrefauto"; none by default.</summary>
        protected virtual string getHashtagForKbk()
        {
            return null;
        }

        /// <summary>The layout's list "po_mestu" when it has one, else generic_nbo's codes.</summary>
        protected override string getRefContentPoMestu()
        {
            XmlNode n = doc1 == null ? null : doc1.DocumentElement.SelectSingleNode("lists/list[@name='po_mestu']");
            return n != null ? n.InnerText : base.getRefContentPoMestu();
        }

        /// <summary>The codes of Период of the months.</summary>
        protected virtual string getPerContMonth()
        {
            return "01-январь\r\n02-февраль\r\n03-март\r\n04-апрель\r\n05-май\r\n06-июнь\r\n07-июль\r\n08-август\r\n"
                + "09-сентябрь\r\n10-октябрь\r\n11-ноябрь\r\n12-декабрь";
        }

        /// <summary>For a monthly form the months' codes, else generic_nbo's.</summary>
        protected override string getRefContentPeriods()
        {
            return FormInfo.PeriodOnForm.Period.Cat == PerCat.Month ? getPerContMonth() : base.getRefContentPeriods();
        }

        /// <summary>A monthly form's Период is its month's code.</summary>
        public override void setActualPeriod()
        {
            base.setActualPeriod();
            PeriodItem p = FormInfo.PeriodOnForm.Period;
            string[] months = refLines(getPerContMonth());
            if (p.Cat == PerCat.Month && p.Num <= months.Length) setCustomValueFree(pageFirst, "Период", code(months[p.Num - 1]));
        }

        /// <summary>The codes of the periods from the year's start (first quarter, half year, nine months, year).</summary>
        protected string getPerContKvartNarastItog()
        {
            return base.getPerContKvart();
        }

        /// <summary>The reorganisation codes of the quarters; the last one is the year's.</summary>
        protected virtual string getRefContentReorgDefaultKvartal()
        {
            return base.getRefContentPeriodsReorg();
        }

        string[] getPeriodLinesAll()
        {
            return refLines(getRefContentPeriods()).Concat(refLines(getRefContentPeriodsReorg())).Distinct().ToArray();
        }

        public override string[] filterRef(string[] lines, TextBox1 tb)
        {
            lines = base.filterRef(lines, tb);
            if (tb == null || tb != tbPeriod) return lines;
            return filterRefPeriod(lines, refLines(getRefContentPeriods()), refLines(getRefContentPeriodsReorg()));
        }

        /// <summary>The codes of Период the form's period may have.</summary>
        public List<string> getPeriodCodesOfForm()
        {
            return filterRefPeriod(getPeriodLinesAll(), refLines(getRefContentPeriods()), refLines(getRefContentPeriodsReorg()))
                .Select(code).ToList();
        }

        /// <summary>The codes of ПоМесту the form may have.</summary>
        public List<string> getPoMestuCodes()
        {
            return refLines(getRefContentPoMestu()).Select(code).ToList();
        }

        /// <summary>
        /// The lines of sarr1 whose codes fit the form's period: when the main codes sa are one for
        /// each period of its category (quarters, months), the main code at its place and the
        /// reorganisation code (arr2) at its place when they are as many; else all of sa.
        /// </summary>
        protected virtual string[] filterRefPeriod(string[] sarr1, string[] sa, string[] arr2)
        {
            PeriodItem p = FormInfo.PeriodOnForm.Period;
            int i = p.Num - 1;
            List<string> codes = new List<string>();
            if (p.Cat.Count > 1 && sa.Length == p.Cat.Count && i < sa.Length)
            {
                codes.Add(code(sa[i]));
                if (arr2.Length == sa.Length) codes.Add(code(arr2[i]));
            }
            else
                codes.AddRange(sa.Select(code));
            return sarr1.Where(l => codes.Contains(code(l))).ToArray();
        }

        #endregion

        #region alternative amounts

        /// <summary>
        /// The form's amounts come in pairs: a field and its "alt" field (Descr="alt", TagName the
        /// field's with "1" added, in the same panel) for the amount to reduce. A file has one
        /// attribute of the field's name, the alt amount with a minus; the database keeps both.
        /// </summary>
        protected virtual bool IsFormHasAlterNalPuAtribs()
        {
            return false;
        }

        /// <summary>The main field of an alt field; null for another field or form.</summary>
        TextBox1 getMainOfAlt(ITagableAttrib a)
        {
            if (!IsFormHasAlterNalPuAtribs() || a.Descr != "alt" || a.TagName == null || !a.TagName.EndsWith("1")) return null;
            PanelMul p = CommonWpfLib.utils.CommonHelper.getFirstParentByType((DependencyObject)a, typeof(PanelMul)) as PanelMul;
            return p == null ? null : p.findTextBoxByTagName(a.TagName.Substring(0, a.TagName.Length - 1));
        }

        protected internal override string processTagName(ITagableAttrib a)
        {
            TextBox1 main = IsDatabaseSaveLoad ? null : getMainOfAlt(a);
            return main != null ? main.TagName : base.processTagName(a);
        }

        protected internal override string processAtrValue(TextBox1 tb)
        {
            string s = base.processAtrValue(tb);
            return !IsDatabaseSaveLoad && getMainOfAlt(tb) != null && s.Length > 0 && !s.StartsWith("-") ? "-" + s : s;
        }

        /// <summary>In a file only the filled one of a pair is written.</summary>
        protected override void beforeUploadActions()
        {
            base.beforeUploadActions();
            processAll<TextBox1>(a =>
            {
                TextBox1 main = getMainOfAlt(a);
                if (main == null) return;
                main.Pass = !IsDatabaseSaveLoad && main.IsEmpty && a.IsNonEmpty;
                a.Pass = !IsDatabaseSaveLoad && !main.Pass;
            });
        }

        /// <summary>A file's negative amount goes into the alt field of its pair.</summary>
        void loadAlterAmounts()
        {
            processAll<TextBox1>(a =>
            {
                TextBox1 main = getMainOfAlt(a);
                if (main == null || IsDatabaseSaveLoad || !main.getText().Trim().StartsWith("-")) return;
                a.setText(main.getText().Trim().TrimStart('-'));
                main.setText("");
            });
        }

        #endregion

        #region abonent

        /// <summary>An individual has no reorganised company: the panel is neither shown nor written.</summary>
        protected override void setAbonentInfo()
        {
            base.setAbonentInfo();
            if (panSvReorg != null && !abn.isUl())
            {
                panSvReorg.Pass = true;
                panSvReorg.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region write and read

        /// <summary>СвРеоргЮЛ closes НПЮЛ when the form of reorganisation is given (always for the database).</summary>
        protected internal override void beforeElementEnding(XmlTextWriter w, ITagablePanel pm)
        {
            base.beforeElementEnding(w, pm);
            if (pm.TagName == TAG_NPUL && panSvReorg != null && (IsDatabaseSaveLoad || !tbFormReorg.IsEmpty))
                processTags(w, panSvReorg);
        }

        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            if (panSvReorg != null)
                loadPanels(new List<PanelMul> { panSvReorg }, doc.DocumentElement.SelectSingleNode("Документ/СвНП/" + TAG_NPUL));
            loadAlterAmounts();
        }

        /// <summary>
        /// Loads the pages after the first from the main node again, with as many of each
        /// repeatable page (first) and panel (IsClonable, by Id) as the file has elements of its tag;
        /// a panel that may be switched off is on when the file has its element (PanelMul.restoreExcl).
        /// </summary>
        public virtual void xmlLoadAuto(XmlDocument doc)
        {
            XmlNode main = doc.DocumentElement.SelectSingleNode(isNeedsMainTag() ? "Документ/" + getMainNodeName() : "Документ");
            if (main == null) return;
            foreach (PanelMul t in getPages().Where(p => p.IsClonable && string.IsNullOrEmpty(p.Ref)).GroupBy(p => new { p.Id, p.TagName }).Select(g => g.First()).ToList())
                xmlClonePanelsFromNodesList(t, main.SelectNodes(t.TagName));
            List<PanelMul> pages = getPages().Where(p => p != pageFirst && string.IsNullOrEmpty(p.Ref)).ToList();
            Dictionary<string, int> used = new Dictionary<string, int>();
            foreach (PanelMul p in pages) expandRepeated(p, nextNode(main, p, used));
            loadPanels(pages, main);
            loadAlterAmounts();
        }

        /// <summary>
        /// The first page with the TagName from parent's element of that name, with its panels: on
        /// when the file has it (PanelMul.restoreExcl).
        /// </summary>
        public void xmlLoadRazdel(XmlNode parent, string tag)
        {
            PanelMul p = getPages().Find(x => x.TagName == tag);
            if (p == null) throw new InvalidOperationException("В макете формы нет раздела " + tag);
            XmlNode n = parent.SelectSingleNode(tag);
            p.restoreExcl(n);
            setValuesToPanelWithStatesFull(p, n);
        }

        /// <summary>Switches each panel of the list off (excl) or on.</summary>
        public void setExcludingToList(bool excl, List<PanelMul> lst)
        {
            lst.ForEach(p => p.Excluded = excl);
        }

        /// <summary>The element of the panel under parent: parent for an inline panel, else the next one of its tag.</summary>
        static XmlNode nextNode(XmlNode parent, PanelMul p, Dictionary<string, int> used)
        {
            if (parent == null || p.IsInline) return parent;
            int i;
            used.TryGetValue(p.TagName, out i);
            used[p.TagName] = i + 1;
            XmlNodeList nodes = parent.SelectNodes(p.TagName);
            return i < nodes.Count ? nodes[i] : null;
        }

        void expandRepeated(PanelMul owner, XmlNode node)
        {
            if (!owner.IsInline) owner.restoreExcl(node);
            if (node == null) return;
            foreach (PanelMul t in owner.getPanelsOfElement().Where(x => x.IsClonable && !x.IsInline)
                .GroupBy(x => x.Id).Select(g => g.First()).ToList())
                xmlClonePanelsFromNodesList(t, node.SelectNodes(t.TagName));
            Dictionary<string, int> used = new Dictionary<string, int>();
            foreach (PanelMul p in owner.getPanelsOfElement()) expandRepeated(p, nextNode(node, p, used));
        }

        #endregion

        #region check

        /// <summary>Besides the fields: ПоМесту, the form of reorganisation and Период.</summary>
        public override List<ErrorItem> check()
        {
            List<ErrorItem> res = base.check();
            if (tbPoMestu != null) checkPoMestu(res);
            if (panSvReorg != null && !panSvReorg.Pass) checkFormReorg(res);
            checkPeriod(res);
            checkRazdelsRequired(res);
            return res;
        }

        /// <summary>
        /// Keys: the TagName of the first page of a page set; values: formulas (CalcedItemGeneric,
        /// paths from the whole form) of which one giving "1" makes the set required. A comment
        /// /*==…==*/ of a formula names its rule in the error.
        /// </summary>
        protected virtual Dictionary<string, List<string>> getMapRazdelsCheck()
        {
            return new Dictionary<string, List<string>>();
        }

        /// <summary>A page set the user has switched off (not one given another way) while a rule of getMapRazdelsCheck makes it required.</summary>
        void checkRazdelsRequired(List<ErrorItem> res)
        {
            foreach (KeyValuePair<string, List<string>> kvp in getMapRazdelsCheck())
                foreach (TabControl1 t in getInnerTabControls(kvp.Key))
                {
                    if (!t.Excluded || !t.cbExclude.IsEnabled) continue;
                    string rule = kvp.Value.FirstOrDefault(f => new CalcedItemGeneric(null, tab1, this).calcExpr(f) == "1");
                    if (rule == null) continue;
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(rule, @"/\*==(.*?)==\*/");
                    addError(res, t.PanelFirst, "Раздел", t.PanelFirst.Descr ?? kvp.Key, "должен быть включен:", m.Success ? m.Groups[1].Value : rule);
                }
        }

        /// <summary>ПоМесту is a code of its list; a successor's code needs the reorganised company.</summary>
        protected virtual void checkPoMestu(List<ErrorItem> a)
        {
            if (tbPoMestu.IsEmpty) return;
            if (!getPoMestuCodes().Contains(tbPoMestu.Text.Trim()))
                addError(a, tbPoMestu, "значение", tbPoMestu.Text, "не из списка кодов места представления");
            if (isPoMestuOfSuccessor(tbPoMestu.Text.Trim()) && tbFormReorg != null && tbFormReorg.IsEmpty)
                addError(a, tbFormReorg, "обязателен при", tbPoMestu, "равном " + string.Join(" или ", PO_MESTU_SUCCESSOR));
        }

        /// <summary>The code of ПоМесту files for a successor: the reorganised company must be given.</summary>
        public static bool isPoMestuOfSuccessor(string poMestu)
        {
            return PO_MESTU_SUCCESSOR.Contains(poMestu);
        }

        /// <summary>ПоМесту may be poMestu only when the 5th and 6th characters of the KPP are one of kpp56.</summary>
        protected void checkPoMestuKpp56(List<ErrorItem> a, string poMestu, params string[] kpp56)
        {
            string k = getKpp56();
            if (k != null && tbPoMestu.Text.Trim() == poMestu && !kpp56.Contains(k))
                addError(a, tbPoMestu, "может принимать значение " + poMestu + " только если 5 и 6 знаки КПП равны "
                    + string.Join(", ", kpp56));
        }

        /// <summary>The 5th and 6th characters of the organisation's KPP on the form; null for an individual or a short KPP.</summary>
        protected string getKpp56()
        {
            if (!abn.isUl()) return null;
            PanelMul np = findFirstPanelMulByTagname(pageFirst, TAG_NPUL);
            TextBox1 tb = np == null ? null : np.findTextBoxByTagName("КПП");
            string kpp = tb == null ? abn.Kpp : tb.getText().Trim();
            return kpp != null && kpp.Length >= 6 ? kpp.Substring(4, 2) : null;
        }

        /// <summary>
        /// The reorganised company's INN and KPP are given for a form of reorganisation other than
        /// liquidation (0); else they are absent.
        /// </summary>
        public static bool isReorgInnKppNeeded(string formReorg)
        {
            return !string.IsNullOrWhiteSpace(formReorg) && formReorg.Trim() != "0";
        }

        /// <summary>INN and KPP of the reorganised company by isReorgInnKppNeeded.</summary>
        protected virtual void checkFormReorg(List<ErrorItem> list)
        {
            string val = tbFormReorg.getText().Trim();
            if (val.Length == 0 && (!tbInnReorg.IsEmpty || !tbKppReorg.IsEmpty))
                addError(list, tbFormReorg, "Не выбрано значение, хотя заполнены ИНН или КПП");
            bool need = isReorgInnKppNeeded(val);
            foreach (TextBox1 tb in new[] { tbInnReorg, tbKppReorg })
            {
                if (need && tb.IsEmpty)
                    addError(list, tb, "обязателен при", tbFormReorg, "не равном 0");
                if (val == "0" && !tb.IsEmpty)
                    addError(list, tb, "должен отсутствовать если", tbFormReorg, "равен 0");
            }
        }

        /// <summary>Период is one of the codes of the form's period.</summary>
        void checkPeriod(List<ErrorItem> a)
        {
            if (tbPeriod == null || tbPeriod.IsEmpty) return;
            if (!getPeriodCodesOfForm().Contains(tbPeriod.Text.Trim()))
                addError(a, tbPeriod, "значение", tbPeriod.Text, "не соответствует периоду формы", FormInfo.PeriodOnForm.ToString());
        }

        #endregion

        #region sections

        /// <summary>The page sets of the form whose first page has the TagName.</summary>
        public List<TabControl1> getInnerTabControls(string tag)
        {
            List<TabControl1> res = new List<TabControl1>();
            processElements(tab1, ui =>
            {
                if (ui is TabControl1 t && t.PanelFirst != null && t.PanelFirst.TagName == tag) res.Add(t);
            });
            return res;
        }

        /// <summary>The panels with the TagName under tc whose field with the Id holds val.</summary>
        public PanelMul[] getRazdelsByTagNameFilteredId(TabControl tc, string tag, string id, string val)
        {
            return getRazdelsByTagName(tc, tag).Where(p => p.findTextBoxValueTrimmed(id) == val).ToArray();
        }

        /// <summary>
        /// A section (a tagged page of the form or of a page set) that is switched on must be
        /// filled, but for those whose TagName is in exceptions.
        /// </summary>
        public void checkEmptyRazdels(List<ErrorItem> res, List<string> exceptions = null)
        {
            foreach (PanelMul p in getPanelsUnder(tab1))
                if ((p.ParentPanel == null || p.OwnerTabs != null) && p != pageFirst && !string.IsNullOrEmpty(p.TagName)
                    && !p.Excluded && !p.Pass && p.IsEmptyText && (exceptions == null || !exceptions.Contains(p.TagName)))
                    addError(res, p, "Раздел", p.Descr ?? p.TagName, "включен, но не заполнен: заполните или отключите его");
        }

        /// <summary>The first page whose TagName starts with tag; null when there is none.</summary>
        public PanelMul findRazdelByTagNameStart(string tag)
        {
            return findRazdelsByTagNameStart(tag).FirstOrDefault();
        }

        #endregion

        #region errors

        /// <summary>The same error for each of the elements.</summary>
        public void addErrors(List<ErrorItem> res, List<UIElement> targets, params object[] parts)
        {
            foreach (UIElement t in targets) addError(res, t, parts);
        }

        /// <summary>The fields with the Ids under p may not both be filled.</summary>
        public void addErrorCannotBeBoth(List<ErrorItem> res, PanelMul p, string id1, string id2)
        {
            TextBox1 t1 = p.findTextBoxById(id1);
            TextBox1 t2 = p.findTextBoxById(id2);
            if (!t1.IsEmpty && !t2.IsEmpty) addError(res, t2, "и", t1, "не могут быть заполнены одновременно");
        }

        /// <summary>Exactly one of the fields with the Ids under p is filled.</summary>
        public void addErrorOnlyOneOfTwoMustBe(List<ErrorItem> res, PanelMul p, string id1, string id2)
        {
            addErrorCannotBeBoth(res, p, id1, id2);
            TextBox1 t1 = p.findTextBoxById(id1);
            if (t1.IsEmpty && p.findTextBoxById(id2).IsEmpty)
                addError(res, t1, "или", p.findTextBoxById(id2), "должно быть заполнено");
        }

        /// <summary>Only one of the pair (an amount and its opposite) under p is given.</summary>
        public void checkMustBeOnlyOne(List<ErrorItem> res, PanelMul p, string id1, string id2)
        {
            addErrorCannotBeBoth(res, p, id1, id2);
        }

        #endregion
    }

    /// <summary>A generic_nbo_reorg form whose format version is the end of its class name ("…503" is 5.03).</summary>
    public abstract class generic_nbo_reorg1 : generic_nbo_reorg
    {
        protected override string getVersForm()
        {
            string n = GetType().Name;
            return n.Substring(n.Length - 3, 1) + "." + n.Substring(n.Length - 2);
        }

        /// <summary>The pages are loaded with their repeatable panels.</summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            xmlLoadAuto(doc);
        }
    }
}
