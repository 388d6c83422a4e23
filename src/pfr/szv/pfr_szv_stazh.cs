/*
 * Builds, reads and validates the XML of a report whose common ОДВ-1 block is followed by at most
 * one section: СЗВ-ИСХ, СЗВ-КОРР or СЗВ-СТАЖ. On load, the type is found by searching the document
 * for one of four namespace URIs. That namespace is bound to the prefix "a" so XPath can reach the
 * nodes, and the ОДВ-1 node fills the first page while each section node fills its own cloned tab.
 * On save, the root default namespace and the written radio value come from the checked radio
 * button, and ОДВ-1 gets service info and a fill date around it. typeCurrent is set in
 * loadReferences from ProcInfo.Params and drives reference lists, which panels are excluded or
 * excludable, file names and the rules check() applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using CommonLib.util;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows;

namespace WpfFormsRes.forms.pfr.szv
{
    /// <summary>
    /// Form processor for the ОДВ-1 report and its three optional sections; it overrides hooks of
    /// FormProcGeneric for loading, saving, cloning and checking.
    /// </summary>
    public class pfr_szv_stazh: FormProcGeneric
    {
        /// <summary>
        /// Created once in the constructor and used as the last part of getFilename, so every file
        /// name this form instance produces ends with the same GUID.
        /// </summary>
        string guid;
        /// <summary>
        /// Assigned from pageFirst in loadReferences; createRadioButtons, set4panels, check1Odv and
        /// setExcludeRazdel5Odv read it, so those run only after loadReferences.
        /// </summary>
        PanelMul panelFirst;
        /// <summary>
        /// Parent panel of the "placeholder" text block, holding only the three radio buttons added
        /// by createRadioButtons; stays null when that placeholder is absent, which getTypeSelected
        /// tolerates by returning null.
        /// </summary>
        Panel panelRadio;
        /// <summary>
        /// Odv stands for the plain ОДВ-1 report with no section; it is the default and the
        /// fallback of every type lookup except getNameSpaceByType, which falls back to Stazh.
        /// </summary>
        public enum SzvTypes
        {
            Stazh, Ish, Korr, Odv
        }
        /// <summary>
        /// These strings are used three ways: as radio button Content, as the tag names of the
        /// section panels found by getRazdelByTagName, and as the report code placed in file names
        /// and import filters.
        /// </summary>
        const string SZV_ISH = "СЗВ-ИСХ";
        const string SZV_KORR = "СЗВ-КОРР";
        const string SZV_STAZH = "СЗВ-СТАЖ";
        const string SZV_ODV = "ОДВ-1";
        /// <summary>
        /// PUSTO is the text a КодСОУТ field holds when the stored value is empty; PUSTO_DB is the
        /// marker written for an empty КодСОУТ in database saves, and it is turned back into ""
        /// when loaded.
        /// </summary>
        const string PUSTO = "ПУСТО";
        const string PUSTO_DB = "PUSTO_DB";
        /// <summary>
        /// Prefix-to-namespace pairs shared by getManager, writeRootAttribsCommonOnly and
        /// getListWithAllNamespaces; the keys must match the prefixes used in tag names such as
        /// "УТ:ИНН" and "ИС:Наименование".
        /// </summary>
        Dictionary<string, string> mapCommonNamespaces = new Dictionary<string, string>
    {
      { "УТ", "http://пф.рф/унифицированныеТипы/2014-01-01" }
    , { "АФ", "http://пф.рф/АФ" }
    , { "АФ2", "http://пф.рф/АФ/2016-06-21" }
    , { "ВС", "http://пф.рф/ВС/типы/2014-01-01" }
    , { "ИС", "http://пф.рф/ВС/типыИС/2017-01-01" }
    , { "РВ", "http://пф.рф/ВС/типыРВ/2014-01-01" }
    };
        /// <summary>
        /// Changed only by showByIndex; while it stays Odv no section is loaded in xmlLoadFromDoc
        /// and getCode returns ОДВ-1.
        /// </summary>
        SzvTypes typeCurrent = SzvTypes.Odv;
        public pfr_szv_stazh()
        {
            guid = Guid.NewGuid().ToString();
            
            engineLib.log("*** создали форму pfr_szv_stazh...", false);
        }

        /// <summary>
        /// Values of the Основание field for which checkOsnovanieKorr reports an error if a
        /// Выработка block is filled; matching is exact and case-sensitive through List.Contains.
        /// </summary>
        List<string> osnoList = new List<string>("28-СМ,27-СМ,28-ГД,27-ГД,28-СМХР,27-СМХР,28-ГДХР,27-ГДХР".Split(','));

        /// <summary>
        /// After the base clear, finds the first panel tagged СНИЛС in the TabItem that contains
        /// the button and blanks its first attribute. Any exception, such as no enclosing tab, is
        /// swallowed so the clear itself still counts as done.
        /// </summary>
        public override void clearMultyFields(Button b, PanelNabivalka nabi, TextBox1 t)
        {
            base.clearMultyFields(b, nabi, t);
            TextBox1 tbLocal = engineLib.getTextBoxFromButton(b);
            try {
                TabItem ti = CommonWpfLib.utils.CommonHelper.getAncestor(typeof(TabItem), b) as TabItem;
                FormProcGeneric p = nabi.getProc();
                PanelMul[] arrPan = p.findPanelMulByTagname1(ti, "СНИЛС");
                if (arrPan.Length > 0) {
                    PanelMul pan = arrPan[0];
                    List<WpfFormsLib.classes.nabivalka.IEditableAtrib> al = pan.getAllAtribs1();
                    if (al.Count > 0) {
                        al[0].setText(""); 
                    }
                }
            } catch (Exception ) {
                
            }
        }

        void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                DbfReader r = new DbfReader(@"c:\0\KPS.DBF");
                List<Dictionary<string, object>> list = r.load();
                List<string> resultList = new List<string>();
                List<string> nullList = new List<string>();
                foreach (Dictionary<string, object> map in list)
                {
                    try
                    {
                        string code = map["COD"].ToString();
                        object name = map["NAME"];
                        string s = "";
                        if (name != null) s = name.ToString(); else nullList.Add(code);
                        Encoding enc1 = Encoding.GetEncoding(866),
                            enc2 = Encoding.GetEncoding(1251);

                        var bytes1 = enc1.GetBytes(s);
                        var result = enc2.GetString(bytes1);

                        code = code.Replace("-", "#MINUS#");

                        string r1 = code + "-" + result;
                        resultList.Add(r1);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                File.WriteAllLines("res.txt", resultList.ToArray());
            }
            catch (Exception )
            {
            }
        }




        public override string getRootTagName()
        {
            return "ЭДПФР";
        }
        public override WpfFormsLib.classes.nabivalka.dirs.DirGeneric getDirection()
        {
            return new WpfFormsLib.classes.nabivalka.dirs.DirPfr();
        }

        /// <summary>
        /// PanelMul elements write their own tags through procTags, passing this form and the
        /// shared sbResLog; any other element goes through the base writer.
        /// </summary>
        public override void processTags(XmlTextWriter w, UIElement ui)
        {
            PanelMul p = ui as PanelMul;
            if (p == null) base.processTags(w, ui);
            else {
                p.procTags(w, this, sbResLog, "");
            }
        }
        /// <summary>
        /// Writes one element with text content, for example write1(w, "АФ:GUID", id) produces that
        /// element containing id.
        /// </summary>
        private void write1(XmlTextWriter w, string s, string v)
        {
            w.WriteStartElement(s);
            w.WriteString(v);
            w.WriteEndElement();
        }

        /// <summary>
        /// Just before the ОДВ-1 element opens, writes a СлужебнаяИнформация block. Both GUID
        /// fields get a freshly generated value on every write, so two saves of the same form
        /// differ there. The time is UTC with a literal ".0Z" suffix, and the program name comes
        /// from engineLib. Any other panel falls through to the base hook.
        /// </summary>
        protected override void beforeOpenTagWriting(XmlTextWriter w, ITagablePanel pan1)
        {
            if (pan1.TagName == SZV_ODV)
            {
                w.WriteStartElement("СлужебнаяИнформация");
                write1(w, "АФ:GUID", Guid.NewGuid().ToString());
                write1(w, "АФ:ВОтветНа", Guid.NewGuid().ToString());
                write1(w, "АФ:ДатаВремя", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));
                write1(w, "АФ2:ПрограммаПодготовки", engineLib.getProgName());
                w.WriteEndElement();
            }
            else base.beforeOpenTagWriting(w, pan1);
        }
        /// <summary>
        /// Appends ДатаЗаполнения as the last child of ОДВ-1, using the local date in yyyy-MM-dd
        /// form, while the service block above uses UTC.
        /// </summary>
        protected override void beforeElementEnding(XmlTextWriter w, ITagablePanel pm)
        {
            if (pm.TagName == SZV_ODV)
            {
                w.WriteStartElement("ДатаЗаполнения");
                w.WriteString(DateTime.Now.ToString("yyyy-MM-dd"));
                w.WriteEndElement();
            }
            else base.beforeElementEnding(w, pm);
        }


        /// <summary>
        /// Ish, Korr and Odv map to their own namespace and any other value, in practice Stazh,
        /// maps to the СЗВ-СТАЖ namespace.
        /// </summary>
        public string getNameSpaceByType(SzvTypes t)
        {
            if (t == SzvTypes.Ish) return getNamespace_Ish();
            else if (t == SzvTypes.Korr) return getNamespace_Korr();
            else if (t == SzvTypes.Odv) return getNamespace_ODV();
            else return getNamespace_Stazh();
            
        }
        /// <summary>
        /// XPath has no way to address a default namespace without a prefix, so the report type's
        /// namespace is registered under "a" next to the common prefixes; every query in this class
        /// then uses "a:" for unprefixed elements.
        /// </summary>
        public XmlNamespaceManager getManager(XmlDocument doc, SzvTypes ty)
        {
            XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);

            foreach(var pair in mapCommonNamespaces)
                nsm.AddNamespace(pair.Key, pair.Value);

            string ns = getNameSpaceByType(ty);
            nsm.AddNamespace("a", ns);
            return nsm;
        }
        /// <summary>
        /// These four URIs are both the default namespace written on save and the strings
        /// getTypeByInnerTag searches for on load.
        /// </summary>
        public string getNamespace_ODV()
        {
            return @"http://пф.рф/ВС/ОДВ-1/2017-01-01";
        }
        public string getNamespace_Stazh()
        {
            return @"http://пф.рф/ВС/СЗВ-СТАЖ/2017-01-01";
        }
        public string getNamespace_Korr()
        {
            return @"http://пф.рф/ВС/СЗВ-КОРР/2017-01-01";
        }
        public string getNamespace_Ish()
        {
            return @"http://пф.рф/ВС/СЗВ-ИСХ/2017-01-01";
        }
        /// <summary>
        /// Plain substring search over the whole root OuterXml, tried in the order Ish, Stazh,
        /// Korr; a document containing none of those URIs anywhere, in attributes or text, is
        /// treated as Odv.
        /// </summary>
        private SzvTypes getTypeByInnerTag(XmlDocument doc)
        {
            if (doc.DocumentElement.OuterXml.Contains(getNamespace_Ish())) return SzvTypes.Ish;
            else if (doc.DocumentElement.OuterXml.Contains(getNamespace_Stazh())) return SzvTypes.Stazh;
            else if (doc.DocumentElement.OuterXml.Contains(getNamespace_Korr())) return SzvTypes.Korr;
            else return SzvTypes.Odv;
        }
        /// <summary>
        /// Loads a saved document into the form after the base load has run. The detected type t
        /// only chooses the namespace for XPath, while which section gets loaded follows
        /// typeCurrent, set earlier from ProcInfo.Params. References are reloaded before any panel
        /// is filled, and the ОДВ-1 node goes into the first page.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);

            SzvTypes t = getTypeByInnerTag(doc);
            XmlNamespaceManager nsm = getManager(doc, t);

            reloadRefsOfPanels();

            string tag = "a:ОДВ-1";
            XmlNode node = doc.DocumentElement.SelectSingleNode(tag, nsm);

            (pageFirst as PanelMul).loadPfr(node, this, nsm, clonePanelPure);

            // At most one of these runs; for Odv no section node is read even if the document
            // contains one.
            if (typeCurrent == SzvTypes.Ish) loadRazdel(doc, nsm, SZV_ISH);
            if (typeCurrent == SzvTypes.Korr) loadRazdel(doc, nsm, SZV_KORR);
            if (typeCurrent == SzvTypes.Stazh) loadRazdel(doc, nsm, SZV_STAZH);

            // The chosen radio is restored only for database loads, reading the radio element that
            // writeExtraInfo stored.
            if (IsDatabaseSaveLoad) loadRadio(doc);
            // For a correction report the period code lists depend on each tab's corrected year,
            // so they are rebuilt from the loaded years without clearing the loaded codes.
            if (typeCurrent == SzvTypes.Korr)
            {
                reloadKorrPeriodsByCorrYears();
            }
            // After the data is in place, the section-5 exclusion, the period codes and the
            // Код_odv restrictions are recomputed from the loaded values and typeCurrent.
            setExcludeТипСведенийСтаж();
            setPeriodCode();
            setRestrOdv1_5_8(tab1);

        }
        /// <summary>
        /// Calls activatePerCode with clear=false for every period_year1 field, so each tab gets a
        /// period code list for the year it already holds.
        /// </summary>
        public void reloadKorrPeriodsByCorrYears()
        {
            List<TextBox1> list = findElementsById<TextBox1>(tab1, "period_year1");
            foreach (TextBox1 tb in list) {
                activatePerCode(tb, false);
            }
        }
        /// <summary>
        /// Adds the radio element after the base extra info; loadRadio and getNodeViaNsm read it
        /// back under a:extra_node_rennefen_uchet.
        /// </summary>
        protected override void writeExtraInfo(XmlTextWriter w)
        {
            base.writeExtraInfo(w);
            writeRadios(w);
        }
        private XmlNamespaceManager getManager(XmlDocument doc)
        {
            SzvTypes t = getTypeByInnerTag(doc);
            return getManager(doc, t);
        }

        /// <summary>
        /// Returns the excludedPages node inside the extra node, resolving "a" to the namespace
        /// detected in this document; null when either node is missing.
        /// </summary>
        protected override XmlNode getNodeViaNsm(XmlDocument doc)
        {
            XmlNamespaceManager nsm = getManager(doc);

            string s = "a:extra_node_rennefen_uchet/a:excludedPages";
            return doc.DocumentElement.SelectSingleNode(s, nsm);

        }

        /// <summary>
        /// Loads every section node with the given tag, in document order, into tabs cloned from
        /// the section's template tab. Zero matches returns before any cloning, leaving the
        /// template tab untouched. The loop assumes getClonedTabs returns at least as many tabs as
        /// there are nodes, in the same order.
        /// </summary>
        private void loadRazdel(XmlDocument doc, XmlNamespaceManager nsm, string tag1)
        {
            log("загружаем раздел по тегу " + tag1);
            XmlNodeList list = doc.DocumentElement.SelectNodes("a:" + tag1, nsm);
            log("найдено узлов: " + list.Count);
            if (list.Count == 0) return;

            PanelMul p = getRazdelByTagName(tab1, tag1);
            TabItem tabItem = FormProcGeneric.getTabItemByElement(p);
            List<TabItem> listTabs = getClonedTabs(tabItem, list);

            log("всего табов получилось: " + listTabs.Count);

            // Only for СЗВ-КОРР are references reloaded again, after the tabs have been cloned and
            // before they are filled.
            if (tag1 == SZV_KORR) reloadRefsOfPanels();

            for (int i = 0; i < list.Count; i++)
            {
                XmlNode node = list[i];

                PanelMul panel2 = getMainElementOfTabItemAsPanel(listTabs[i]);

                panel2.loadPfr(node, this, nsm, clonePanelPure);
            }

        }

        /// <summary>
        /// Reads the stored radio value, an enum name such as "Korr", and checks the matching
        /// button. radio_Click is called by hand because setting IsChecked in code does not raise
        /// Click, and the section exclusions depend on it. A blank value returns and leaves the
        /// radios as they are.
        /// </summary>
        private void loadRadio(XmlDocument doc)
        {
            XmlNamespaceManager nsm = getManager(doc);
            string s = "a:extra_node_rennefen_uchet";
            XmlNode nCm = doc.DocumentElement.SelectSingleNode(s, nsm);

            XmlNode node = nCm.SelectSingleNode("a:radio", nsm);
            if (string.IsNullOrWhiteSpace(node.InnerText)) return;
            foreach (RadioButton r in panelRadio.Children)
            {
                string ss = ((SzvTypes)r.Tag).ToString();
                if (ss == node.InnerText)
                {
                    r.IsChecked = true;
                    radio_Click(r, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the action on every radio button with its SzvTypes tag; the cast holds because
        /// createRadioButtons removes the placeholder and adds only radio buttons tagged with that
        /// enum.
        /// </summary>
        private void processRadio(Action<RadioButton, SzvTypes> act)
        {
            foreach (RadioButton r in panelRadio.Children)
            {
                SzvTypes szvType = (SzvTypes)r.Tag;
                act(r, szvType);
            }
        }

        public override void loadExcludedPagesInfo(XmlDocument doc1)
        {
            base.loadExcludedPagesInfo(doc1);
        }
        /// <summary>
        /// Writes the enum name of the first checked radio, or an empty radio element when none is
        /// checked; loadRadio returns early on that empty value.
        /// </summary>
        private void writeRadios(XmlTextWriter w)
        {
            w.WriteStartElement("radio");
            foreach (RadioButton r in panelRadio.Children)
            {
                if (r.IsChecked == true)
                {
                    string ss = ((SzvTypes)r.Tag).ToString();
                    w.WriteString(ss);
                    break;
                }
            }
            w.WriteEndElement();
        }
        /// <summary>
        /// Returns the type of the first checked radio; null when the radio panel does not exist or
        /// nothing is checked.
        /// </summary>
        private SzvTypes? getTypeSelected()
        {
            if (panelRadio != null)
            {
                foreach (RadioButton r in panelRadio.Children)
                {
                    if (r.IsChecked == true)
                    {
                        return ((SzvTypes)r.Tag);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// With nothing checked the default namespace is ОДВ-1; otherwise it follows the checked
        /// radio, for example Korr gives the СЗВ-КОРР namespace.
        /// </summary>
        private string getNamespaceDef()
        {
            var r = getTypeSelected();
            if (r == null) return getNamespace_ODV();
            SzvTypes t = (SzvTypes)r;
            return getNameSpaceByType(t);
        }
        /// <summary>
        /// Writes the default xmlns from the checked radio, then one xmlns:prefix declaration per
        /// common namespace, so every prefixed tag name written later resolves.
        /// </summary>
        public override void writeRootAttribs(XmlTextWriter w)
        {
            
            string s = getNamespaceDef();

            attr(w, "xmlns", s);
            writeRootAttribsCommonOnly(w);
        }
        /// <summary>
        /// Also used by getCloneOfElement to declare the same prefixes on its temporary root.
        /// </summary>
        public void writeRootAttribsCommonOnly(XmlTextWriter w)
        {
            foreach (var pair in mapCommonNamespaces)
            {
                attr(w, "xmlns:" + pair.Key, pair.Value);
            }
        }

        public override void OnPanelExcluding(PanelMul p)
        {
            base.OnPanelExcluding(p);
            if (p.Id == "stra")
            {
                List<PanelMul> list = (pageFirst as PanelMul).findPanelsById("stra");
            }
        }

        /// <summary>
        /// Copies the year of the form's period into every field with Id period_year.
        /// </summary>
        private void setYear()
        {
            List<TextBox1> list = findElementsById<TextBox1>(tab1, "period_year");
            string val = FormInfo.PeriodOnForm.Year.ToString();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Text = val;
            }
        }
        /// <summary>
        /// The insurer fields and the year are filled only when ProcInfo is present; false here
        /// means the AC flags of those fields are not forced on.
        /// </summary>
        protected override void setAbonentInfo()
        {
            base.setAbonentInfo();
            if (FormInfo.ProcInfo != null)
            {
                setStrahovatelInfo(false);
                setYear();
            }
        }
        /// <summary>
        /// Must run before any method that reads panelFirst. It hides the КоличествоЗЛ panel and
        /// marks it pass, then builds the radio row and reset button. When ProcInfo is present it
        /// hides tabs 1 to 3 and shows the one named by Params. Params "ish", "korr" and "stazh"
        /// open tabs 1, 2 and 3 and set typeCurrent to Ish, Korr and Stazh; null or any other value
        /// leaves Odv.
        /// </summary>
        protected override void loadReferences()
        {
            base.loadReferences();

            panelFirst = pageFirst as PanelMul;

            PanelMul kol_zl1 = panelFirst.findPanelById("КоличествоЗЛ");
            if (kol_zl1 != null)
            {
                kol_zl1.Pass = true;
                kol_zl1.Visibility = Visibility.Hidden;
            }

            createRadioButtons();
            if (FormInfo.ProcInfo != null)
            {
                hideExcept(-1);
                if (FormInfo.ProcInfo.Params != null)
                {
                    if (FormInfo.ProcInfo.Params == "ish")
                    {
                        showByIndex(1, SzvTypes.Ish);
                    }
                    if (FormInfo.ProcInfo.Params == "korr")
                    {
                        showByIndex(2, SzvTypes.Korr);
                    }
                    if (FormInfo.ProcInfo.Params == "stazh")
                    {
                        showByIndex(3, SzvTypes.Stazh);
                    }
                }
                // Runs after typeCurrent is settled, so a Korr report gets the corrected-year
                // reference on its period_year1 fields.
                setPeriodsAtCreateOrClone(true);
                // For plain ОДВ-1 the КоличествоЗЛ box is made pass, auto-calculated, not required
                // and not switchable by the user.
                if (typeCurrent == SzvTypes.Odv)
                {
                    TextBox1 tbKolZl = panelFirst.findTextBoxById("КоличествоЗЛ");
                    tbKolZl.Pass = true;
                    tbKolZl.CanAC = false;
                    tbKolZl.AC = true;
                    tbKolZl.Required = false;

                    PanelMul kol_zl = panelFirst.findPanelByTagName("КоличествоЗЛ");
                    kol_zl.Pass = true;

                }
            }
        }

        /// <summary>
        /// Called when handlers are attached to an element; for tab1 itself it stops after the base
        /// call. For a newly cloned element it preprocesses the panel when the clone was requested
        /// from a PanelMul_Stazh_Ish and re-checks its text boxes. It then redoes the period setup,
        /// and when ProcInfo is present also the Код_odv restriction, the insurer fields with AC
        /// forced on, and the year.
        /// </summary>
        public override void setHandlers(UIElement uiTarget)
        {
            base.setHandlers(uiTarget);
            if (uiTarget == tab1) return;
            else
            {
                if (panelCaller != null && panelCaller is PanelMul_Stazh_Ish)
                {
                    PanelMul_Stazh_Ish m1 = new PanelMul_Stazh_Ish();
                    m1.preprocess1(uiTarget as PanelMul);

                    (uiTarget as PanelMul).checkTextBoxes();
                }
                setPeriodsAtCreateOrClone(false);
            }
            // ОДВ-1-8 в зависимости от типа отчета
            if (FormInfo.ProcInfo != null)
            {
                setRestrOdv1_5_8(uiTarget);

                setStrahovatelInfo(true);
            setYear();
            }
        }  
        /// <summary>
        /// For every Код_odv attribute under uiTarget, Ish and Odv use the ис_код reference and
        /// restriction, Korr and Stazh use ис_код1 and the 2017 restriction. The restriction is
        /// then decoded and the field re-checked against it. The casts assume each found attribute
        /// is also an ICheckAttrib and a TextBox1.
        /// </summary>
        private void setRestrOdv1_5_8(UIElement uiTarget)
        {
            ITagableAttrib[] arr = findAtribsById(uiTarget, new string[] { "ИС:Код_odv" });
            foreach (ITagableAttrib p in arr)
            {
                if (typeCurrent == SzvTypes.Ish || typeCurrent == SzvTypes.Odv)
                {
                    ((ICheckAttrib)p).RefText = "ис_код";
                    ((ICheckAttrib)p).restr = "#restr_ис_код";
                }
                else
                {
                    ((ICheckAttrib)p).RefText = "ис_код1";
                    ((ICheckAttrib)p).restr = "#restr_ис_код2017";
                }
                restrDecoded(p as WpfFormsLib.classes.nabivalka.IEditableAtrib);
                (p as TextBox1).checkAndRed();
            }

        }
        /// <summary>
        /// Shared by first load and cloning: insurer fields first, corrected-year references only
        /// for Korr, then period codes.
        /// </summary>
        private void setPeriodsAtCreateOrClone(bool isLoadRef)
        {
            setStrahovatelInfo(isLoadRef);
            if (typeCurrent == SzvTypes.Korr) setCorrectPeriodsYears();
            setPeriodCode();
        }
        /// <summary>
        /// Fills every period_code field from the form period. For "korr" and "stazh" the value is
        /// "0". For "ish" or null Params the full period string is looked up in the map from
        /// generic_pfr, with null Params asking for its alternative map, and a missing key gives
        /// "". The value is also appended to the field's restriction string and CalcMember is
        /// cleared, so the field is not recalculated.
        /// </summary>
        private void setPeriodCode()
        {
            if (FormInfo.ProcInfo == null) return;
            List<TextBox1> list = findElementsById<TextBox1>(tab1, "period_code");
            string s = "0";
            if (FormInfo.ProcInfo.Params == "ish" || FormInfo.ProcInfo.Params == null)
            {
                string sPer = FormInfo.PeriodOnForm.getFull();

                var map = generic_pfr.getMapFilterSzvStazh(FormInfo.ProcInfo.Params == null);
                if (map.ContainsKey(sPer))
                    s = map[sPer];
                else s = "";
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Text = s;
                list[i].restr = "-1☻string☺1☻1☺5☻" + s;
                list[i].CalcMember = "";
            }
        }

        /// <summary>
        /// Only the first type_sved field is changed. For Odv its reference offers codes 1 and 2
        /// and its text is kept; for every other type it offers only 0 and the text is set to "0".
        /// The context menu is rebuilt so the new list is what the button shows.
        /// </summary>
        private void setTypSvedReference()
        {
            List<TextBox1> list = findElementsById<TextBox1>(tab1, "type_sved");
            if (list.Count > 0) 
            {
                TextBox1 t = list[0];
                string sContent;
                if (typeCurrent == SzvTypes.Odv)
                {
                    sContent = "1-Корректирующая\r\n2-Отменяющая";
                }
                else
                {
                    sContent = "0-Исходная";
                    t.setText("0");
                }
                addRefToMapOrUpdate(t.RefText, sContent);
                t.CanAC = false;
                t.createContextMenu();
            }
        }
        /// <summary>
        /// Handles every Страхователь panel except the one with Id "korr". When isLoadReference is
        /// true the four fields get CanAC and AC turned on first. Each field is then passed its
        /// value from abn: registration number, INN, KPP and short name or FIO. Each of the four
        /// tags must exist in the panel, since the found box is used without a null check.
        /// </summary>
        private void setStrahovatelInfo(bool isLoadReference)
        {
            PanelMul[] arr = findPanelMulByTagname(tab1, "Страхователь");
            for (int i = 0; i < arr.Length; i++)
            {
                PanelMul p = arr[i];
                if (p.Id == "korr") continue;

                string[] arrTag = "УТ:РегНомер,УТ:ИНН,УТ:КПП,ИС:Наименование".Split(',');
                if (isLoadReference)
                {
                    foreach (string tg in arrTag)
                    {
                        TextBox1 t = p.findTextBoxByTagName(tg);
                        t.CanAC = true;
                        t.AC = true;
                    }
                }

                p.setValueToTextBoxByTagNameIfAC("УТ:РегНомер", abn.PfrRegNom);
                p.setValueToTextBoxByTagNameIfAC("УТ:ИНН", abn.Inn);
                p.setValueToTextBoxByTagNameIfAC("УТ:КПП", abn.getKppIfUl());
                p.setValueToTextBoxByTagNameIfAC("ИС:Наименование", abn.getNaimOrgShortOrFio());
            }
        }

        /// <summary>
        /// Points every period_year1 field at the period_year_corr reference, which
        /// loadReferencesPure fills with years.
        /// </summary>
        private void setCorrectPeriodsYears()
        {
            List<TextBox1> list = findElementsById<TextBox1>(tab1, "period_year1");
            foreach (TextBox1 p in list) p.RefText = "period_year_corr";
        }

        /// <summary>
        /// When a corrected year is picked, the period code in the same tab is cleared and its list
        /// rebuilt for that year. After any pick the section-5 exclusion is re-evaluated, because
        /// ТипСведенийСтаж may have changed.
        /// </summary>
        protected override void afterRefPressed(TextBox1 textBox1, Button btn, string valNew, string valOld, string[] sarr)
        {
            base.afterRefPressed(textBox1, btn, valNew, valOld, sarr);

            if (textBox1.Id == "period_year1")  // корректируемый год
            {
                activatePerCode(textBox1, true);
            }
            setExcludeТипСведенийСтаж();
        }
        /// <summary>
        /// Only for СЗВ-СТАЖ: the ОснованияДНП panels stay included only when ТипСведенийСтаж is
        /// exactly "0". "2" excludes them, and so does an empty field.
        /// </summary>
        private void setExcludeТипСведенийСтаж()
        {
            if (typeCurrent != SzvTypes.Stazh) return;
            TextBox1 tbTypeSved = findTextBoxByIdFree(tab1, "ТипСведенийСтаж");
            setExcludeRazdel5Odv(tbTypeSved.Text != "0");
        }
        /// <summary>
        /// Does nothing unless the trimmed year is exactly four digits. Otherwise the first
        /// period_code1 field in the year's tab and its reference button are enabled, the field is
        /// emptied when clear is true, and the field is given a reference named after the year,
        /// such as period_code_2015. Because each year has its own reference name, tabs with
        /// different years keep separate lists.
        /// </summary>
        private void activatePerCode(TextBox1 tbYear, bool clear)
        {
            string s = tbYear.Text.Trim();
            if (string.IsNullOrWhiteSpace(s) || s.Length != 4 || !CommonUtils.isDigitString(s)) return;
            TabItem ti = FormProcGeneric.getTabItemByElement(tbYear);
            List<TextBox1> list = findElementsById<TextBox1>(ti, "period_code1");
            if (list.Count > 0)
            {
                list[0].IsEnabled = true;
                if (list[0].IsHasButton)
                {
                    Button btn = list[0].getRefButt();
                    btn.IsEnabled = true;
                }
                if (clear) list[0].Text = "";

                string refText = "period_code_" + s;

                list[0].RefText = refText;
                string periodsString;
                string valueMap = getPeriodsString(s, out periodsString);
                addRefToMapOrUpdate(refText, valueMap);
            }
        }
        /// <summary>
        /// Builds the period code list for one year. Every key of the generic_pfr map must contain
        /// a '-', and the part after the first '-' is compared with the year. For year "2015", a
        /// key "&lt;p&gt;-2015" with value "3" adds the line "3-" followed by the PeriodItem text
        /// of &lt;p&gt;, or &lt;p&gt; itself when it does not parse. Lines are joined with CRLF,
        /// and periodsString collects the matched values in its own joined form.
        /// </summary>
        private string getPeriodsString(string year, out string periodsString)
        {
            Dictionary<string, string> map = generic_pfr.getMapFilterSzvStazh();
            List<string> list = new List<string>();
            List<string> listPeriods = new List<string>();
            foreach (var pair in map)
            {
                string[] sarr = pair.Key.Split('-');
                if (sarr[1] == year)
                {
                    var pi = PeriodItem.parse(sarr[0]);
                    string valPeriod;
                    if (pi == null) valPeriod = sarr[0];
                    else valPeriod = pi.ToString();
                    list.Add(pair.Value + "-" + valPeriod);

                    listPeriods.Add("5☻" + pair.Value);
                }
            }
            periodsString = string.Join("☺", listPeriods);


            return string.Join("\r\n", list);

        }


        /// <summary>
        /// After the base references, period_year_corr gets the years 1996 to 2018, 23 lines such
        /// as "1996-", each a code with an empty label. type_sved is then set up for the current
        /// type, and the Код_odv restriction is applied to the first page when ProcInfo is present.
        /// </summary>
        public override void loadReferencesPure()
        {
            base.loadReferencesPure();

            List<string> list = new List<string>();
            for (int i = 1996; i < 2019; i++)
            {
                list.Add(i.ToString() + "-");
            }

            addRefToMapOrUpdate("period_year_corr", string.Join("\r\n", list));
            setTypSvedReference();

            if (FormInfo.ProcInfo != null)
            {
                setRestrOdv1_5_8(panelFirst);
            }
        }
        private string getReferenceContentForPeriod()
        {
            PeriodInfo info = FormInfo.PeriodOnForm;

            int g = info.Year;
            if (g == 2010)
            {
                return $"1-1 полугодие {g}\r\n2-2 полугодие 2010\r\n0-весь год 2010";
            }
            else if (g >= 2011 && g <= 2013)
            {
                return "1-с 01.01.гггг по 31.03.гггг\r\n2-с 01.04.гггг по 30.06.гггг\r\n3-с 01.07.гггг по 30.09.гггг\r\n4-с 01.10.гггг по 31.12.гггг\r\n0-с 01.01.гггг по 31.12.гггг";
            }
            else if (g >= 2014 && g <= 2016)
            {
                return "3-с 01.01.гггг по 31.03.гггг\r\n6-с 01.04.гггг по 30.06.гггг\r\n9-с 01.07.гггг по 30.09.гггг\r\n0-с 01.10.гггг по 31.12.гггг";
            }
            else return "0-с 01.01.гггг по 31.12.гггг";
        }

        /// <summary>
        /// Runs only when the "placeholder" text block exists. The placeholder is swapped for three
        /// radio buttons in the order ИСХ, КОРР, СТАЖ, and the row is hidden. Each button's Content
        /// is the section tag that radio_Click looks up and its Tag is the enum that writeRadios
        /// and getTypeSelected read. The reset button is created first and needs its own
        /// placeholder1 block.
        /// </summary>
        private void createRadioButtons()
        {
            TextBlock1 u = findTextBlockByIdFree(panelFirst, "placeholder");
            if (u != null)
            {
                createButton();
                panelRadio = (u.Parent as Panel);
                panelRadio.Visibility = Visibility.Hidden;
                panelRadio.Children.Remove(u);

                RadioButton r = new RadioButton() { Content = SZV_ISH};
                r.Tag = SzvTypes.Ish;
                r.Margin = new Thickness(0, 0, 10, 0);
                r.Click += new RoutedEventHandler(radio_Click);
                panelRadio.Children.Add(r);
                r = new RadioButton() { Content = SZV_KORR };
                r.Tag = SzvTypes.Korr;
                r.Margin = new Thickness(0, 0, 10, 0);
                r.Click += new RoutedEventHandler(radio_Click);
                panelRadio.Children.Add(r);
                r = new RadioButton() { Content = SZV_STAZH };
                r.Tag = SzvTypes.Stazh;
                r.Margin = new Thickness(0, 0, 10, 0);
                r.Click += new RoutedEventHandler(radio_Click);
                panelRadio.Children.Add(r);
            }
        }
        /// <summary>
        /// typeCurrent is set before radio_Click runs, because set4panels inside it branches on
        /// typeCurrent. Only tab x is made visible here, and the radio for tt is checked.
        /// </summary>
        private void showByIndex(int x, SzvTypes tt)
        {
            typeCurrent = tt;
            TabItem t = tab1.Items[x] as TabItem;
            t.Visibility = Visibility.Visible;
            processRadio((r, t1) => {
                if (t1 == tt)
                {
                    r.IsChecked = true;
                    radio_Click(r, null);
                }
            });
        }

        /// <summary>
        /// Unchecks all radios and excludes all three sections, then hides tabs 1 to 3 except the
        /// given index; -1 hides all three. Tab 0, the ОДВ-1 page, is never touched.
        /// </summary>
        private void hideExcept(int exept)
        {
            uncheckRadio_Click(null, null);
            for (int i = 1; i < 4; i++)
            {
                TabItem t = tab1.Items[i] as TabItem;
                if (exept != -1 && exept == i)
                {
                }
                else t.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Replaces the placeholder1 text block with a "Сбросить" button that calls
        /// uncheckRadio_Click; its panel is hidden as well.
        /// </summary>
        private void createButton()
        {
            TextBlock1 u = findTextBlockByIdFree(panelFirst, "placeholder1");
            Panel p = (u.Parent as Panel);
            p.Visibility = Visibility.Hidden;
            p.Children.Remove(u);
            Button btn = new Button();
            btn.Content = "Сбросить";
            p.Children.Add(btn);
            btn.Click += new RoutedEventHandler(uncheckRadio_Click);
        }

        /// <summary>
        /// Excludes every section and unchecks every radio, but leaves typeCurrent unchanged.
        /// </summary>
        void uncheckRadio_Click(object sender, RoutedEventArgs e)
        {
            excludeRazdels();
            foreach (RadioButton r in panelRadio.Children)
            {
                r.IsChecked = false;
            }
        }
        protected override string getDateFormat() { return "yyyy-MM-dd"; }

        private void excludeRazdels()
        {
            getRazdelByTagName(tab1, SZV_ISH).Excluded = true;
            getRazdelByTagName(tab1, SZV_KORR).Excluded = true;
            getRazdelByTagName(tab1, SZV_STAZH).Excluded = true;
        }

        /// <summary>
        /// Excludes all sections and re-includes the one whose tag equals the radio's Content.
        /// Insurance panels are enabled for ИСХ and КОРР, and ОснованияДНП is excluded for КОРР and
        /// СТАЖ. sender must be a RadioButton; e is never read, which is why callers pass null.
        /// </summary>
        void radio_Click(object sender, RoutedEventArgs e)
        {
            excludeRazdels();

            RadioButton r = sender as RadioButton;
            string tag1 = r.Content as string;
            getRazdelByTagName(tab1, tag1).Excluded = false;
            bool enab = false;
            if (tag1 == SZV_ISH || tag1 == SZV_KORR) enab = true;
            set4panels(enab);
            setExcludeRazdel5Odv(tag1 == SZV_KORR || tag1 == SZV_STAZH);
        }

        private void setExcludeRazdel5Odv(bool excl)
        {
            var list = panelFirst.findPanelsByTagName("ОснованияДНП");
            foreach (PanelMul p in list)
            {
                p.Excluded = excl;
            }
        }

        /// <summary>
        /// First step: Страховая, Накопительная and ТарифСВ are excluded and non-excludable when
        /// enab is false, and the reverse when true. Korr then forces Страховая and Накопительная
        /// excluded and all three fixed, so ТарифСВ stays included. Ish starts from all three
        /// excluded and fixed. For years 2002 to 2013 it re-includes Страховая and Накопительная as
        /// excludable, and from 2014 it includes only ТарифСВ. Example: Ish in 2015 leaves only
        /// ТарифСВ in.
        /// </summary>
        private void set4panels(bool enab)
        {
            PanelMul p1 = panelFirst.findPanelByTagName("Страховая");
            PanelMul p2 = panelFirst.findPanelByTagName("Накопительная");
            PanelMul p3 = panelFirst.findPanelByTagName("ТарифСВ");

            p3.Excluded = p2.Excluded = p1.Excluded = !enab;
            p3.IsExcludable = p2.IsExcludable = p1.IsExcludable = enab;

            if (typeCurrent == SzvTypes.Korr)
            {
                p1.Excluded = true;
                p2.Excluded = true;
                p1.IsExcludable = false;
                p2.IsExcludable = false;
                p3.IsExcludable = false;
            }

            if (typeCurrent == SzvTypes.Ish)
            {
                p2.Excluded = p1.Excluded = p3.Excluded = true;
                p2.IsExcludable = p1.IsExcludable = p3.IsExcludable = false;
                if (FormInfo.PeriodOnForm.Year >= 2002
                    && FormInfo.PeriodOnForm.Year <= 2013)
                {
                    p1.Excluded = false;
                    p2.Excluded = false;
                    p1.IsExcludable = p2.IsExcludable = true;
                }
                if (FormInfo.PeriodOnForm.Year >= 2014) p3.Excluded = false;
            }

            
            // Every Уплата panel follows enab, so they are excluded for СТАЖ and included for ИСХ
            // and КОРР.
            List<PanelMul> listU = panelFirst.findPanelsByTagName("Уплата");
            for (int i = 0; i < listU.Count; i++) listU[i].Excluded = !enab;
        }

        /// <summary>
        /// For each included ИСХ section, counts filled column groups in Начисления: each pair
        /// counts 1 when either field has text, and the single non-exceeding field counts 1 on its
        /// own. Example: СВстрахователя and Страховая both filled give 1+0+1+0 = 2, which is an
        /// error. Each СтажевыйПериод panel then runs its own window check and must be a
        /// PanelMulSzvBase.
        /// </summary>
        private void check2Ish( List<ErrorItem> a)
        {
            PanelMul[] arr = getRazdelsByTagName(tab1, SZV_ISH);
            foreach (PanelMul p in arr)
            {
                if (p.Excluded) continue;
                PanelMul p2 = p.findPanelByTagName("Начисления");

                int n1 = getValuesOfPair(p2, "СВстрахователя", "СВизЗаработка"),
                    n2 = getValuesOfPair(p2, "СВпоТарифу", "СВпоДопТарифу"),
                    n3 = getValuesOfPair(p2, "Страховая", "Накопительная");
                string sn = p2.findTextBoxValueByTagNameTrimmed("СВпоТарифуНеПревышающие", "");
                int n4 = string.IsNullOrWhiteSpace(sn) ? 0 : 1;

                int nSum = n1 + n2 + n3 + n4;
                if (nSum > 1) addError(a, p2, "В блоке [5. Сведения о начисленных страховых взносах за отчетный период] могут одновременно быть заполнены только столбцы 1 и 2, 3 и 4, 5 и 6 или 7");

                List<PanelMul> listST = p.findPanelsByTagName("СтажевыйПериод");
                foreach (PanelMulSzvBase p4 in listST)
                {
                    p4.checkViaWindow(a, this);
                }
            }
        }

        /// <summary>
        /// After the panels are walked, for Ish only, each of the three column pairs in every
        /// included ИСХ section is made mutually required.
        /// </summary>
        protected override void afterThruPanels()
        {
            base.afterThruPanels();
            if (typeCurrent == SzvTypes.Ish)
            {
                PanelMul[] arr = getRazdelsByTagName(tab1, SZV_ISH);
                foreach (PanelMul p in arr)
                {
                    if (p.Excluded) continue;
                    PanelMul p2 = p.findPanelByTagName("Начисления");

                    WpfFormsLib.classes.nabivalka.IEditableAtrib pSvStraho = p2.findAtribByTagName("СВстрахователя");
                    WpfFormsLib.classes.nabivalka.IEditableAtrib pSvZarabotok = p2.findAtribByTagName("СВизЗаработка");
                    WpfFormsLib.classes.nabivalka.IEditableAtrib pTarifPer = p2.findAtribByTagName("СВпоТарифу");
                    WpfFormsLib.classes.nabivalka.IEditableAtrib pDopTarif = p2.findAtribByTagName("СВпоДопТарифу");
                    WpfFormsLib.classes.nabivalka.IEditableAtrib pStrahovaya = p2.findAtribByTagName("Страховая");
                    WpfFormsLib.classes.nabivalka.IEditableAtrib pNakopit = p2.findAtribByTagName("Накопительная");

                    setRequireForPair(pSvStraho, pSvZarabotok);
                    setRequireForPair(pTarifPer, pDopTarif);
                    setRequireForPair(pStrahovaya, pNakopit);
                }
            }
        }

        /// <summary>
        /// Both flags are reset, then the empty member of a half-filled pair becomes required.
        /// Example: a "100", b blank makes b required; both filled or both blank leaves neither
        /// required.
        /// </summary>
        private void setRequireForPair(
            WpfFormsLib.classes.nabivalka.IEditableAtrib a, 
            WpfFormsLib.classes.nabivalka.IEditableAtrib b)
        {
            a.Required = b.Required = false;
            if (string.IsNullOrWhiteSpace(a.getText()) && !string.IsNullOrWhiteSpace(b.getText()))
            {
                a.Required = true;
            }
            if (string.IsNullOrWhiteSpace(b.getText()) && !string.IsNullOrWhiteSpace(a.getText()))
            {
                b.Required = true;
            }
        }

        /// <summary>
        /// Returns 1 when either trimmed value is non-blank and 0 otherwise; it tells whether a
        /// column pair is used, not how many fields are filled.
        /// </summary>
        private int getValuesOfPair(PanelMul p, string s1, string s2)
        {
            string a = p.findTextBoxValueByTagNameTrimmed(s1, "");
            string b = p.findTextBoxValueByTagNameTrimmed(s2, "");
            string sum = a + b;
            if (string.IsNullOrWhiteSpace(sum)) return 0;
            else return 1;
        }
        private int getValuesOfSingle(PanelMul p, string s1)
        {
            string a = p.findTextBoxValueByTagNameTrimmed(s1, "");
            if (string.IsNullOrWhiteSpace(a)) return 0;
            else return 1;
        }


        /// <summary>
        /// For each included КОРР section, every Суммы block may use only one column group of
        /// ДоначисленоСВ. blockNum counts the Суммы blocks from 1 and appears in the message. When
        /// ТипСведений text is "1", blocks 3 to 6 must be empty. Months must not repeat among Суммы
        /// blocks or among ВыплатыДТ blocks, and each СтажевыйПериод runs its window check.
        /// </summary>
        private void check3Korr(List<ErrorItem> a)
        {

            PanelMul[] arr = getRazdelsByTagName(tab1, SZV_KORR);
            foreach (PanelMul pRazdel in arr)
            {
                if (pRazdel.Excluded) continue;

                List<PanelMul> list = pRazdel.findPanelsByTagName("Суммы");
                int blockNum = 1;
                foreach (PanelMul panelZL in list)
                {
                    PanelMul p2 = panelZL.findPanelByTagName("ДоначисленоСВ");
                    int n1 = getValuesOfPair(p2, "СВстрахователя", "СВизЗаработка"),
                        n2 = getValuesOfPair(p2, "Страховая", "Накопительная"),
                        n3 = getValuesOfSingle(p2, "СВпоТарифу");
                    int nSum = n1 + n2 + n3;
                    if (nSum > 1) addError(a, panelZL, $"В блоке [4. Сведения о корректировке данных о заработке (вознаграждении), доходе, сумме выплат и иных вознаграждений, начисленных и уплаченных страховых взносах][{blockNum}] могут быть заполнены только столбцы 7 и 8, 9 и 10 или 11");
                    blockNum++;
                }
                PanelMul p = pRazdel.findPanelById("ТипСведений");
                string s = p.getAllText();
                if (s == "1")
                {
                    neZapoln(pRazdel, a, "ДанныеЗЛ", "3. Сведения о корректировке данных");
                    neZapoln(pRazdel, a, "Суммы", "4. Сведения о корректировке данных о заработке");
                    neZapoln(pRazdel, a, "ВыплатыДТ", "5. Сведения о корректировке данных о сумме выплат...");
                    neZapoln(pRazdel, a, "СтажевыйПериод", "6. Сведения о корректировке периодов работы застрахованного лица");
                }
                checkMonth(pRazdel, "Суммы", a);
                List<PanelMul> listS = pRazdel.findPanelsByTagName("СтажевыйПериод");
                foreach (PanelMulSzvBase pLS in listS) pLS.checkViaWindow(a, this);

                checkMonth(pRazdel, "ВыплатыДТ", a);
            }
        }

        /// <summary>
        /// Month values are compared after ToLower, so "Январь" and "январь" count as a repeat.
        /// Blank months are skipped, and the error goes on the second and every later duplicate,
        /// never the first.
        /// </summary>
        private void checkMonth(PanelMul pKorr, string panelTagName, List<ErrorItem> a)
        {
            List<PanelMul> list = pKorr.findPanelsByTagName(panelTagName);
            List<string> listMonths = new List<string>();
            foreach (PanelMul pp in list)
            {
                string s = pp.findTextBoxValueByTagNameTrimmed("Месяц");
                if (!string.IsNullOrWhiteSpace(s))
                {
                    s = s.ToLower();
                    if (listMonths.Contains(s))
                    {
                        addError(a, pp, "Месяц не должен повторяться");
                    }
                    else listMonths.Add(s);
                }
            }
        }
        /// <summary>
        /// Shortcut that reports the Тип сведений value as ОТМН in the message.
        /// </summary>
        private void neZapoln(PanelMul pKorr, List<ErrorItem> a, string tag1, string descr)
        {
            neZapoln(pKorr, a, tag1, descr, "ОТМН");
        }

        /// <summary>
        /// Adds one error for each panel with the tag whose IsEmptyText is true; i is the 1-based
        /// block number shown in the message.
        /// </summary>
        private void require(PanelMul pKorr, List<ErrorItem> a, string tag1, string descr, string val)
        {
            List<PanelMul> list = pKorr.findPanelsByTagName(tag1);
            int i=1;
            foreach (PanelMul p in list)
            {
                if (p.IsEmptyText) addError(a, p, $"Блок [{descr}][{i}] обязателен к заполнению, если значение поля «Тип сведений» = {val}");
                i++;
            }
        }
        /// <summary>
        /// Adds one error for each panel with the tag that holds any non-blank text.
        /// </summary>
        private void neZapoln(PanelMul pKorr, List<ErrorItem> a, string tag1, string descr, string val)
        {
            List<PanelMul> list = pKorr.findPanelsByTagName(tag1);
            int i = 1;
            foreach (PanelMul p in list)
            {
                string s = p.getAllText();
                if (!string.IsNullOrWhiteSpace(s)) addError(a, p, $"Блок [{descr}][{i}] не заполняется, если значение поля «Тип сведений» = {val}");
                i++;
            }
        }
        /// <summary>
        /// Skips when the СЗВ-СТАЖ section is missing or excluded. ТипСведений "2" makes blocks СВ
        /// and Уплата required, "0" or "1" forbid them, and any other value checks neither. Each ЗЛ
        /// panel then runs its window check, and SNILS values are compared with spaces turned into
        /// hyphens, so a space and a hyphen in the same place count as equal. A null Snils is
        /// skipped after the window check.
        /// </summary>
        private void check4Stazh(List<ErrorItem> a)
        {
            #region usual

            PanelMul p1 = getRazdelByTagName(tab1, SZV_STAZH);
            if (p1 == null || p1.Excluded) return;
            PanelMul p2 = p1.findPanelById("ТипСведений");
            string s = p2.getAllText();

            if (s == "2")
            {
                require(p1, a, "СВ", "4. Сведения о начисленных (уплаченных)...", "Назначение пенсии");
                require(p1, a, "Уплата", "5. Сведения об уплаченных пенсионных взносах...", "Назначение пенсии");

            }
            if (s.Equals("0") || s.Equals("1"))
            {
                neZapoln(p1, a, "СВ", "4. Сведения о начисленных (уплаченных)...", "Исходная или Дополняющая");
                neZapoln(p1, a, "Уплата", "5. Сведения об уплаченных пенсионных взносах...", "Исходная или Дополняющая");
            }

            List<PanelMul> li = p1.findPanelsByTagName("ЗЛ");
            List<string> snils = new List<string>();
            foreach (PanelMul_ZL p3 in li)
            {
                p3.checkViaWindow(a, this);
                if (p3.Snils == null) continue;
                string sNils = p3.Snils.Replace(" ", "-");
                if (snils.Contains(sNils))
                {
                    addError(a, p3, "Повторяющийся СНИЛС");
                }
                else snils.Add(sNils);
            }

            #endregion
        }

        /// <summary>
        /// Only for Ish and Korr. Страховая and Накопительная may be filled only for years 2002 to
        /// 2013, and for Korr also only when ТипСведенийКорр is "2". ТарифСВ may be filled only
        /// from 2014. Example: Korr for 2010 with type "1" and Страховая filled gives an error.
        /// </summary>
        private void check1Odv(List<ErrorItem> a)
        {
            if (typeCurrent == SzvTypes.Ish || typeCurrent == SzvTypes.Korr)
            {
                PanelMul pStrah = panelFirst.findPanelByTagName("Страховая");
                PanelMul pNakop = panelFirst.findPanelByTagName("Накопительная");
                PanelMul pTarif = panelFirst.findPanelByTagName("ТарифСВ");
                TextBox1 tbTI = findTextBoxById("ТипСведенийКорр");

                bool canS = FormInfo.PeriodOnForm.Year >= 2002
                    && FormInfo.PeriodOnForm.Year <= 2013;
                bool canT = FormInfo.PeriodOnForm.Year >= 2014;

                if (typeCurrent == SzvTypes.Ish)
                {
                    if (!pStrah.IsEmptyText)
                    {
                        if (!canS) addError(a, pStrah, "Заполняется только для отчетных периодов с 2002 по 2013 годы. Для прочих отчетных периодов не заполняется");
                    }
                    if (!pNakop.IsEmptyText)
                    {
                        if (!canS) addError(a, pNakop, "Заполняется только для отчетных периодов с 2002 по 2013 годы. Для прочих отчетных периодов не заполняется");
                    }
                }
                if (typeCurrent == SzvTypes.Korr)
                {
                    if (!pStrah.IsEmptyText)
                    {
                        if (!canS || tbTI.Text.Trim()!="2") 
                            addError(a, pStrah, "Заполняется только для отчетных периодов с 2002 по 2013 годы и если 'Тип сведений'='ОСОБ'. Для прочих отчетных периодов не заполняется");
                    }
                    if (!pNakop.IsEmptyText)
                    {
                        if (!canS || tbTI.Text.Trim() != "2")
                            addError(a, pNakop, "Заполняется только для отчетных периодов с 2002 по 2013 годы и если 'Тип сведений'='ОСОБ'. Для прочих отчетных периодов не заполняется");
                    }
                }
                if (!pTarif.IsEmptyText)
                {
                    if (!canT) addError(a, pTarif, "Заполняется только для отчетных периодов с 2014 года. Для прочих отчетных периодов не заполняется");
                }
            }
        }

        /// <summary>
        /// Collects the base errors, then the ОДВ-1, ИСХ, КОРР and СТАЖ rules in that order, then
        /// the ЗЛ dismissal date and date years, and for СтажевыйПериод the date years and the
        /// Основание rule, all into one list.
        /// </summary>
        public override List<ErrorItem> check()
        {
            List<ErrorItem> list = base.check();
            check1Odv(list);
            check2Ish(list);
            check3Korr(list);
            check4Stazh(list);
            PanelMul p1 = getRazdelByTagName(tab1, "ЗЛ");
            if (p1 != null)
            {
                PanelMul p2 = p1.findPanelByTagName("ДатаУвольнения");
                string ss = p2.getAllText();
                // checkYear comes from setPeriodOnForm; a set dismissal date must be December 31 of
                // that year, for example "2017-12-31".
                string s = $"{checkYear}-12-31";
                if (!string.IsNullOrWhiteSpace(ss) && ss != s) addError(list, p2, $"дата увольнения или {s} или не заполняется");

                checkDates(list, p1);
            }

            PanelMul p = getRazdelByTagName(tab1, "СтажевыйПериод");
            if (p != null) 
            {
                checkDates(list, p);
                checkOsnovanieKorr(list, p);
            }

            return list;
        }

        /// <summary>
        /// findElementByLink returns an object that is cast to List&lt;PanelMul&gt;, and its first
        /// element is the Основание panel. When its text is in osnoList, the hours block is checked
        /// if found; the calendar block is checked only when the hours block was not found. The
        /// error is attached to the attr1 attribute of the Основание panel.
        /// </summary>
        private void checkOsnovanieKorr(List<ErrorItem> a, PanelMul p)
        {
            List<PanelMul> list = 
                (List<PanelMul>)p.findElementByLink("[ИС:ЛьготныйСтаж/ИС:ВЛ/ИС:Основание]", this);
            PanelMul p0 = list[0];
            string ss = p0.getAllText();
            if(!string.IsNullOrWhiteSpace(ss) && osnoList.Contains(ss))
            {
                object o1 = p.findElementByLink("[ИС:ЛьготныйСтаж/ИС:ВЛ/ВС:ВыработкаВчасах]", this);
                object o2 = p.findElementByLink("[ИС:ЛьготныйСтаж/ИС:ВЛ/ВС:ВыработкаКалендарная]", this);
                /*
                132.80.1 "При значениях "Основания" 28-СМ, 27-СМ, 28-ГД, 27-ГД, 
                28-СМХР, 27-СМХР, 28-ГДХР или 27-ГДХР блоки "Выработка в часах" и 
                "Выработка календарная" не могут заполняться"*/
                WpfFormsLib.classes.nabivalka.IEditableAtrib atr = p0.findAtribByTagName("attr1");
                if (o1 != null) checkEmptyText(o1, a, atr);
                else if (o2 != null) checkEmptyText(o2, a, atr);
            }
        }
        /// <summary>
        /// o must be a List&lt;PanelMul&gt; with at least one panel; an error is added when its
        /// first panel holds any non-blank text.
        /// </summary>
        private void checkEmptyText(object o, List<ErrorItem> a, WpfFormsLib.classes.nabivalka.IEditableAtrib atr)
        {
            PanelMul p = (o as List<PanelMul>)[0];
            string s = p.getAllText();
            if(!string.IsNullOrWhiteSpace(s))
                addError(a, atr as FrameworkElement, @"При значениях 'Основания' 28-СМ, 27-СМ, 28-ГД, 27-ГД, 28-СМХР, 27-СМХР, 28-ГДХР или 27-ГДХР блоки 'Выработка в часах' и 'Выработка календарная' не могут заполняться");
        }


        /// <summary>
        /// Zero until setPeriodOnForm is called; while zero, checkDateOne reports nothing.
        /// </summary>
        int checkYear;
        string checkYearLabel = "---";
        /// <summary>
        /// checkYearLabel is shown only in the year error message next to the number.
        /// </summary>
        public void setPeriodOnForm(int year, string yearLabel)
        {
            checkYear = year;
            checkYearLabel = yearLabel;
        }
        /// <summary>
        /// Checks the year of the УТ:С and УТ:По dates under the panel; both must be DatePicker1
        /// attributes.
        /// </summary>
        private void checkDates(List<ErrorItem> a, PanelMul p)
        {
            checkDateOne(a, p, "УТ:С");
            checkDateOne(a, p, "УТ:По");
        }
        /// <summary>
        /// Example: with checkYear 2017, a selected date in 2016 gives an error, while an
        /// unselected date is never reported.
        /// </summary>
        private void checkDateOne(List<ErrorItem> a, PanelMul p, string tag)
        {
            DatePicker1 d = p.findAtribByTagName(tag) as DatePicker1;
            if (checkYear != 0 && d.SelectedDate.HasValue && d.SelectedDate.Value.Year != checkYear)
            {
                    addError(a, d, $"Год должен быть равен {checkYearLabel}, {checkYear}");
            }
        }
        /// <summary>
        /// Each entry is a ready-made declaration string, prefixes first and then one default xmlns
        /// entry for each of the four report types.
        /// </summary>
        internal List<string> getListWithAllNamespaces()
        {
            List<string> l = new List<string>();
            foreach (var pair in mapCommonNamespaces) {
                l.Add("xmlns:" + pair.Key + "=\"" + pair.Value + "\"");
            }
            l.Add("xmlns=\"" + getNamespace_Ish() + "\"");
            l.Add("xmlns=\"" + getNamespace_Korr() + "\"");
            l.Add("xmlns=\"" + getNamespace_ODV() + "\"");
            l.Add("xmlns=\"" + getNamespace_Stazh() + "\"");
            return l;
        }


        public override Encoding getEncoding()
        {
            return Encoding.UTF8;
        }

        /// <summary>
        /// КодСОУТ is the only field given the ПУСТО handling below.
        /// </summary>
        bool isPustoField(ITagableAttrib a)
        {
            return a.TagName != null && a.TagName.Equals("КодСОУТ");
        }
        /// <summary>
        /// Loading direction: a TrueFalse field turns "true" and "false" into "1" and "0". For
        /// КодСОУТ an empty value becomes ПУСТО and the PUSTO_DB marker becomes "". Everything else
        /// goes to the base.
        /// </summary>
        protected override string processAtrValueBeforeSet(ITagableAttrib a, string s, object o)
        {
            if (a.Id != null && a.Id == "TrueFalse")
            {
                if (s == "true") return "1";
                else if (s == "false") return "0";
                else return base.processAtrValueBeforeSet(a, s, o);
            }
            else if (isPustoField(a))
            {
                if (s.Equals(""))
                    return PUSTO;
                else if (s.Equals(PUSTO_DB))
                        return "";
                    else return base.processAtrValueBeforeSet(a, s, o);
            }
            else return base.processAtrValueBeforeSet(a, s, o);
        }


        /// <summary>
        /// Saving direction, the reverse of processAtrValueBeforeSet. TrueFalse "1" and "0" become
        /// "true" and "false". An empty КодСОУТ becomes PUSTO_DB in database saves and ""
        /// otherwise, and any field showing ПУСТО is written as "".
        /// </summary>
        protected override string processAtrValue(TextBox1 tb)
        {
            if (tb.Id != null && tb.Id == "TrueFalse")
            {
                if (tb.Text == "1") return "true";
                else if (tb.Text == "0") return "false";
                else return base.processAtrValue(tb);
            }
            else if (isPustoField(tb) && tb.Text.Equals(""))
            {
                if (IsDatabaseSaveLoad)
                {
                    return PUSTO_DB;
                }
                else
                    return "";
            }
            else if (tb.Text == PUSTO)
            {
                return "";
            }
            else return base.processAtrValue(tb);
        }
        /// <summary>
        /// Chooses the stylesheet from the checked radio: none gives the ОДВ-1 sheet, Ish and Stazh
        /// their own, and anything else the КОРР sheet.
        /// </summary>
        public override string getSaxonFilename()
        {
            
            var o = getTypeSelected();

            if (o == null)
                return "odv-1_2017.xsl";
            else
            {
                SzvTypes t = (SzvTypes)o;
                if (t == SzvTypes.Ish) return "szv-ish_2017.xsl";
                else if (t == SzvTypes.Stazh) return "szv-stazh_2017.xsl";
                else return "szv-korr_2017.xsl";
            }
        }
        /// <summary>
        /// A grid whose TagName attribute is СЗВ-КОРР gets the fixed width 1132 outside dev mode;
        /// every other grid uses the base width.
        /// </summary>
        public override double getPageWidthFromTab(XmlNode nGrid, double pWidth)
        {
            XmlAttribute aTagNameGrid = nGrid.Attributes["TagName"];
            if (aTagNameGrid != null && aTagNameGrid.Value == SZV_KORR && !engineLib.IsDevMode)
            {
                return 1132;
            }
            else
                return base.getPageWidthFromTab(nGrid, pWidth);
        }

        public override string getStringNeZadanSpravochnik(TextBox1 tb)
        {
            if (tb.Id == "period_code1")
            {
                return "Сначала надо выбрать год, за который корректируются данные";
            }
            else
                return base.getStringNeZadanSpravochnik(tb);
        }

        /// <summary>
        /// Joins the registration number, the office code without hyphens, the code of typeCurrent,
        /// the local date as yyyyMMdd and the per-form GUID.
        /// </summary>
        public override string getFilename()
        {
            string ss = abn.PfrCodeTO.Replace("-","");
            return $@"ПФР_{abn.PfrRegNom}_{ss}_{getCode()}_{DateTime.Now.ToString("yyyyMMdd")}_{guid}.xml";
        }
        /// <summary>
        /// Takes the type from ProcInfo.Params rather than typeCurrent, so the filter is right even
        /// before loadReferences has run; ProcInfo must not be null. The mask matches any ПФР_ file
        /// whose name contains the type code.
        /// </summary>
        public override string getFilterForImportFile(WpfFormsLib.classes.Abonent abn1)
        {
            var type1 = SzvTypes.Odv;
            if (FormInfo.ProcInfo.Params != null)
            {
                if (FormInfo.ProcInfo.Params == "ish")
                {
                    type1 = SzvTypes.Ish;
                }
                if (FormInfo.ProcInfo.Params == "korr")
                {
                    type1 = SzvTypes.Korr;
                }
                if (FormInfo.ProcInfo.Params == "stazh")
                {
                    type1 = SzvTypes.Stazh;
                }
            }
            return $@"Файлы ПФР|ПФР_*{getCode(type1)}*.xml";
        }

        private string getCode()
        {
            return getCode(typeCurrent);
        }
        /// <summary>
        /// Odv and any unmatched value give ОДВ-1.
        /// </summary>
        private string getCode(SzvTypes tt1)
        {
            if (tt1 == SzvTypes.Ish)
            {
                return SZV_ISH;
            }
            else if (tt1 == SzvTypes.Korr)
            {
                return SZV_KORR;
            }
            else if (tt1 == SzvTypes.Stazh)
            {
                return SZV_STAZH;
            }
            else
                return SZV_ODV;

        }

        /// <summary>
        /// Reads only the insurer INN from ОДВ-1/Страхователь; when the node is missing or blank
        /// the returned Abonent keeps its defaults.
        /// </summary>
        public override Abonent readAbonentDataFromXml(XmlDocument doc)
        {
            Abonent a = new Abonent();

            SzvTypes t = getTypeByInnerTag(doc);
            XmlNamespaceManager nsm = getManager(doc, t);

            XmlNode node = doc.DocumentElement.SelectSingleNode("a:ОДВ-1/a:Страхователь/УТ:ИНН",nsm);
            if (node != null && !string.IsNullOrWhiteSpace(node.InnerText))
                a.Inn = node.InnerText;

            return a;
        }
        public override List<ImportCheckItem> checkImportingFormat(System.Xml.XmlDocument doc)
        {
            return new List<ImportCheckItem>();
        }

        public override bool isUseModernCloning()
        {
            return true;
        }

        private void log1(string s)
        {
        }
        /// <summary>
        /// Creates a fresh panel from the source's template and reloads its references. For a full
        /// clone the source is serialized with IsDatabaseSaveLoad forced on, so values such as an
        /// empty КодСОУТ are written in their database form. The XML is then wrapped in a temporary
        /// root that declares the current type's namespace and the common prefixes, reparsed, and
        /// loaded into the new panel before the flag is restored. The built content is detached
        /// from newPanel before returning, because a WPF element can have only one logical parent.
        /// </summary>
        protected override UIElement getCloneOfElement(byte[] barr1, PanelMul panSource, bool isFull)
        {
            
            PanelMul newPanel = panSource.getInitialPanel(this);
            reloadRefsOfPanels(newPanel);
            log1("начинаем");

            if (isFull)
            {
                log1("full");
                bool wasDatabaseSaveLoad = IsDatabaseSaveLoad;
                IsDatabaseSaveLoad = true;
                reloadRefsOfPanels();


                string ss = panSource.serializeToXml(this).Trim();

                // Anything before the first '<', such as a byte order mark, is cut off so the text
                // can be embedded as raw XML.
                int nIndex = ss.IndexOf("<");
                log1("индекс: " + nIndex);
                if (nIndex != 0)
                {
                    int nChar = ss[0];
                    log1("код символа: " + nChar);
                    ss = ss.Remove(0, nIndex);
                }

                log1("сериализовали: " + ss);

                XmlDocument doc = new XmlDocument();
                try
                {
                    MemoryStream ms = new MemoryStream();
                    XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
                    w.WriteStartDocument();
                    w.WriteStartElement("root");
                    string ss2 = (typeCurrent == SzvTypes.Odv ? getNamespace_ODV()
                        : (typeCurrent == SzvTypes.Ish ? getNamespace_Ish()
                        : (typeCurrent == SzvTypes.Korr ? getNamespace_Korr() : getNamespace_Stazh())));
                    w.WriteAttributeString("xmlns", ss2);
                    writeRootAttribsCommonOnly(w);
                    w.WriteRaw(ss);
                    w.WriteEndElement();
                    w.WriteEndDocument();
                    w.Flush();
                    w.Close();

                    byte[] barr = ms.ToArray();
                    ms = new MemoryStream(barr);
                    doc.Load(ms);
                }
                catch (Exception )
                {
                    throw new Exception("Ошибка создания хмл-документа из строки " + ss);
                }
                if (WpfFormsLib.engineLib.IsDevMode)
                {
                    string s1 = doc.DocumentElement.OuterXml;
                }
                // The serialized source is the only child of the temporary root, so ChildNodes[0]
                // is the cloned panel's node.
                XmlNode n = doc.DocumentElement.ChildNodes[0];

                XmlNamespaceManager nsm = getManager(doc);
                
                newPanel.loadPfr(n, this, nsm, clonePanelPure);
                IsDatabaseSaveLoad = wasDatabaseSaveLoad;
            }
            log1("завершили");
            UIElement result = newPanel.Child;
            newPanel.Child = null;
            return result;
        }

        /// <summary>
        /// Reads period_year1 from the TabItem that contains ui; blank gives 0, and any other text
        /// is parsed as an int.
        /// </summary>
        public int getCorrectedYear(UIElement ui)
        {
            TabItem ti = FormProcGeneric.getTabItemByElement(ui as FrameworkElement);
            ITagableAttrib a = findAtribById(ti, "period_year1");
            string s = a.getText();
            if (string.IsNullOrWhiteSpace(s)) return 0;
            else
                return int.Parse(s);
        }

        /// <summary>
        /// Set through setCaller; setHandlers checks whether it is a PanelMul_Stazh_Ish to decide
        /// on preprocessing a newly cloned element.
        /// </summary>
        PanelMulSzvBase panelCaller = null;
        internal void setCaller(PanelMulSzvBase panelCaller1)
        {
            panelCaller = panelCaller1;
        }

        /// <summary>
        /// Besides the base rule, a КодСОУТ attribute showing ПУСТО is passed as well.
        /// </summary>
        protected override bool getIsPassAtrib(WpfFormsLib.classes.nabivalka.IEditableAtrib atrEdit)
        {
            var p1 = base.getIsPassAtrib(atrEdit);
            bool pPust;
            try
            {
                pPust = atrEdit.TagName != null && atrEdit.TagName.Equals("КодСОУТ") && atrEdit.getText().Equals(PUSTO);
            }
            catch (Exception)
            {
                throw;
            }
            return p1 || pPust;
        }

        /// <summary>
        /// Every standard reference lookup on this form uses RefPluginStandardDates.
        /// </summary>
        public override WpfFormsLib.classes.refplugins.RefPluginStandard getStandardPlugin(string[] sarr1, TextBox1 tbTarget)
        {
            return new RefPluginStandardDates(sarr1, tbTarget);
        }

        /// <summary>
        /// Outside database loads, a Выработка block is excluded right after loading when all its
        /// text is blank, and the exclusion hook is called for it; database loads and every other
        /// panel use the base behaviour.
        /// </summary>
        public override void afterLoadPfrNode(PanelMul p)
        {
            if (!IsDatabaseSaveLoad && p.TagName != null && ( p.TagName.Equals("ВС:ВыработкаВчасах") || p.TagName.Equals("ВС:ВыработкаКалендарная")))
            {
                string ss = p.getAllText();
                p.Excluded = string.IsNullOrWhiteSpace(ss);
                this.OnPanelExcluding(p);
            }
            else
            base.afterLoadPfrNode(p);
        }
        /// <summary>
        /// ТипСведенийСтаж opts out of the usual AC handling.
        /// </summary>
        protected override bool isUsualAcBehavior(TextBox1 t)
        {
            if (t.Id!=null && t.Id.Equals("ТипСведенийСтаж"))
            {
                return false;
            }
            else
                return base.isUsualAcBehavior(t);
        }

        /// <summary>
        /// A Выработка panel counts as passable only when all its text is blank; other panels use
        /// the base rule.
        /// </summary>
        public override bool isPassEmptyPanel(PanelMul p)
        {
            if (p.TagName == "ВС:ВыработкаВчасах" || p.TagName == "ВС:ВыработкаКалендарная")
            {
                string ss = p.getAllText();
                return string.IsNullOrWhiteSpace(ss);
            }
            else
            return base.isPassEmptyPanel(p);
        }

    }
}
