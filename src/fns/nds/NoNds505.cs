/*
 * Defines a tax declaration form whose main XML node is "НДС" and whose seven appendix tabs, keyed
 * by tag name in mapPrilsPages, can each be written to and read from a separate file or kept
 * inside the database copy. Nearly every appendix step goes through processPrils, which finds the
 * first inner tab control for each map key and skips excluded appendices unless asked not to. On
 * export, the root attributes, file id, closing tags and after-upload file writing each walk the
 * appendices in turn. On import, the user chooses whether to load the referenced appendix files or
 * keep their names as links. Validation and calculation use the four tab references cached by
 * loadReferences, so that method must run before check and calc1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes;
using WpfFormsRes.forms.fns.nds.nds505;
using System;

namespace WpfFormsRes.forms.fns.nds
{
    /// <summary>
    /// Form type for version 5.05 of the declaration; the base class supplies loading, saving,
    /// checking and period handling, and these overrides add the appendix tabs.
    /// </summary>
    public class NoNds505 : generic_nbo_reorg
    {
        protected override string getVersForm()
        {
            return ("5.05");
        }

        protected override string getFilePrefix()
        {
            // This prefix is also used to build the import dialog filter in
            // getFilterForImportFile.
            return ("NO_NDS");
        }

        /// <summary>
        /// Maps the tag name of an appendix's first panel to the tab control type created for it;
        /// the keys also drive processPrils, loadReferences and the paired write and read of
        /// appendix file names.
        /// </summary>
        Dictionary<string, Type> mapPrilsPages = new Dictionary<string, Type>()
        {
              { "КнПокСтр", typeof(TabControlNds505p8) }
             ,{ "КнПокДЛСтр", typeof(TabControlNds505p81) }
             ,{ "КнПродСтр", typeof(TabControlNds505p9) }
             ,{ "КнПродДЛСтр", typeof(TabControlNds505p91) }
             ,{ "ЖУчВыстСчФСтр", typeof(TabControlNds505p10) }
             ,{ "ЖУчПолучСчФСтр", typeof(TabControlNds505p11) }
             ,{ "ВыстСчФ_173.5", typeof(TabControlNds505p12) }
        };

        /// <summary>
        /// Multi-instance panels write their own tags with the shared result log; every other
        /// element takes the base path.
        /// </summary>
        public override void processTags(XmlTextWriter w, UIElement ui)
        {
            PanelMul ptmp = ui as PanelMul;
            if (ptmp != null) { ptmp.procTags(w, this, sbResLog, ""); return; }
            base.processTags(w, ui);
        }

        protected override String getMainNodeName()
        {
            // Must match the "Документ/НДС" paths used below when importing.
            return "НДС";
        }

        protected override string getHashtagForKbk()
        {
            return "nds";
        }

        /// <summary>
        /// Writes a ПризнНал attribute for every appendix only when at least one is included, with
        /// "1" for included and "0" for excluded ones, then ПризнНал8-12 as "1" or "0". Example: if
        /// only the purchase book tab is included, innerCnt is 1, all seven appendix flags are
        /// written and ПризнНал8-12 is "1"; if none is included, just ПризнНал8-12="0" is written.
        /// </summary>
        public override void writeRootAttribs(XmlTextWriter w)
        {
            base.writeRootAttribs(w);

            int innerCnt = 0;
            processPrils((t) => { innerCnt++; });
            if (innerCnt > 0)
            {
                // The second pass uses runEvenExclude so excluded appendices still get an explicit
                // "0" flag.
                processPrils(true, (t) => 
                    {
                        string num = t.getNumberFromPrefix();
                        string val = "1";
                        if (t.Excluded)
                            val = "0";
                        w.WriteAttributeString("ПризнНал" + num, val);
                    }
                );
            }
            string priz812 = "0";
            if (innerCnt > 0) priz812 = "1";
            w.WriteAttributeString("ПризнНал8-12", priz812);
        }

        /// <summary>
        /// Public wrapper giving outside callers the same id, including the side effect of creating
        /// each included appendix's id.
        /// </summary>
        public String getIdFile1()
        {
            return getIdFile();
        }

        protected override string getIdFile()
        {
            // Each included appendix derives its own file id from the main one, so calling this
            // has side effects on the appendices as well as returning the id.
            string id = base.getIdFile();
            processPrils((t) => { t.createIdFile(id); });
            return id;
        }

        public override void endInfo(XmlTextWriter w)
        {
            // Included appendices write their reference tags into the main file before the base
            // closes the document.
            processPrils((t) => { t.writeTagToMainFile(w); });
            base.endInfo(w);
        }

        private void processPrils(Action<TabControlNds505Generic> act)
        {
            processPrils(false, act);
        }

        /// <summary>
        /// runEvenExclude lets callers reach excluded appendices, for example to write their flags
        /// or file names. Assumes every key in mapPrilsPages has at least one inner tab control
        /// whose first item is a TabControlNds505Generic.
        /// </summary>
        private void processPrils(bool runEvenExclude, Action<TabControlNds505Generic> act)
        {
            foreach (KeyValuePair<string, Type> kvp in mapPrilsPages)
            {
                List<TabControl1> tcs = getInnerTabControls(kvp.Key);
                TabControlNds505Generic t = tcs[0] as TabControlNds505Generic;
                if (!t.Excluded || runEvenExclude)
                    act(t);
            }
        }

        public override void afterUpload(string full)
        {
            // Outside database mode each included appendix is saved as its own file in the same
            // folder as the uploaded main file.
            base.afterUpload(full);
            if (!IsDatabaseSaveLoad)
            {
                processPrils((t) => { t.writeAsFile(System.IO.Path.GetDirectoryName(full), this); });
            }
        }

        /// <summary>
        /// For a fake tab control, the tag of its first panel selects the appendix type, created
        /// through its parameterless constructor; an unknown tag yields null and any other fake
        /// goes to the base.
        /// </summary>
        public override System.Windows.FrameworkElement getElementFromIFake(WpfFormsLib.classes.fake.IFake iFake)
        {
            if (iFake is TabControlFake)
            {
                TabControlFake tc = iFake as TabControlFake;
                GridSplittered2 gs = tc.getPanelFirst();
                if (mapPrilsPages.ContainsKey(gs.TagName))
                {
                    return (TabControlNds505Generic)Activator.CreateInstance(mapPrilsPages[gs.TagName]);
                }
                else
                    return null;
            }
            else
                return base.getElementFromIFake(iFake);
        }

        public override bool isUseModernCloning()
        {
            return true;
        }

        /// <summary>
        /// Builds a clone from the source panel's initial panel; when isFull is set, the source's
        /// current values are copied by serializing them to XML and loading that XML back into the
        /// new panel.
        /// </summary>
        protected override UIElement getCloneOfElement(byte[] barr1, PanelMul panSource, bool isFull)
        {
            PanelMul pm1 = panSource.getInitialPanel(this);

            UIElement retui;

            if (isFull)
            {
                // Serialization runs in database mode so the XML carries full panel state; the
                // previous mode is restored afterwards.
                bool saveVal = IsDatabaseSaveLoad;
                IsDatabaseSaveLoad = true;

                string forDeser = panSource.serializeToXml(this);

                XmlDocument docDeser = new XmlDocument();
                // A null resolver stops the parser from fetching any external resources while
                // loading the serialized text.
                docDeser.XmlResolver = null;
                try
                {
                    docDeser.LoadXml(forDeser);
                }
                catch (Exception)
                {
                    throw new Exception("Ошибка создания хмл-документа из строки " + forDeser);
                }

                setValuesToPanelWithStatesFull(pm1, docDeser.DocumentElement);

                IsDatabaseSaveLoad = saveVal;
            }

            // The child is detached from its temporary holder because a WPF element can have only
            // one parent, so it can be placed elsewhere by the caller.
            retui = pm1.Child;
            pm1.Child = null;

            return retui;
        }

        protected override bool IsFormHasAlterNalPuAtribs()
        {
            return true;
        }

        public override string getFilterForImportFile(Abonent abn1)
        {
            // With the prefix "NO_NDS" this gives the dialog filter "Файлы
            // NO_NDS_*.xml|NO_NDS_*.xml".
            String st1 = getFilePrefix() + "_";
            return string.Format("Файлы {0}*.xml|{0}*.xml", st1);
        }
        
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            // Order matters: base loading first, then auto loading, then the appendix file
            // handling, which depends on import mode.
            base.xmlLoadFromDoc(doc);
            if (IsDatabaseSaveLoad)
            {
                // In database mode this node is removed from the passed document before auto
                // loading, and its tab is filled below straight from the НДС node; the caller's
                // document is changed.
                XmlNode n1 = doc.DocumentElement.SelectSingleNode("Документ/НДС/ВыстСчФ_173.5[@НаимВыстСчФ_173.5]");
                if (n1 != null)
                    n1.ParentNode.RemoveChild(n1);
            }
            base.xmlLoadAuto(doc);
            if (IsDatabaseSaveLoad)
            {
                XmlNode ndsn = doc.DocumentElement.SelectSingleNode("Документ/НДС");
                var t1s = getInnerTabControls("ВыстСчФ_173.5");
                TabControl1 t1 = t1s[0];
                xmlLoadRootRazdels(t1, ndsn);

                (t1 as TabControlNds505Generic).resetPages();
            }

            // Database copies keep appendix file names in an extra node written by writeExtraInfo.
            if (IsDatabaseSaveLoad)
                xmlLoadPathsOfOuterPrils(doc);

            if (!IsDatabaseSaveLoad)
            {
                // For a file import, referenced appendix files are either loaded now or just
                // remembered as names to use on upload, and such tabs are switched on.
                Dictionary<string, string> map = getInnerTagFiles(doc);
                if (map.Count > 0)
                {
                    string s1 = "В импортируемом документе имеются ссылки на файлы приложений. Если в приложениях много данных, загрузка может занять очень большое время. Действительно хотите загрузить эти данные (если не хотите - программа просто использует имена файлов как ссылки при выгрузке)?";
                    if (WpfFormsLib.engineLib.ask(s1))
                        loadFilesFromInnerTags(doc); 
                    else
                    {
                        foreach (KeyValuePair<string, string> kvp in map)
                        {
                            TabControlNds505Generic t1 = getTabByMaintagFilename(kvp.Key);
                            t1.setFilenameImport(kvp.Value);
                            t1.Excluded = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches all appendices, excluded ones too, and returns the first one whose main-file
        /// tag equals s, or null if none matches.
        /// </summary>
        private TabControlNds505Generic getTabByMaintagFilename(string s)
        {
            TabControlNds505Generic ret = null;
            processPrils(true, (t) => { if(ret==null && t.TagnameInMainFile == s) ret = t; });
            return ret;
        }

        /// <summary>
        /// For each appendix tag found under Документ/НДС, the first attribute is taken as a file
        /// name relative to the folder of the imported document; existing files are loaded and
        /// missing names are collected and reported together at the end.
        /// </summary>
        private void loadFilesFromInnerTags(XmlDocument doc)
        {
            List<String> miss = new List<string>();
            processPrils(true, (t) => 
                {
                    XmlNode n1 = doc.DocumentElement.SelectSingleNode("Документ/НДС/" + t.TagnameInMainFile);
                    if (n1 != null)
                    {
                        if (n1.Attributes.Count > 0)
                        {
                            string val = n1.Attributes[0].Value;
                            if (!string.IsNullOrWhiteSpace(val))
                            {
                                string folder = System.IO.Path.GetDirectoryName(importedFromWay);
                                string file1 = System.IO.Path.Combine(folder, val);
                                if (System.IO.File.Exists(file1))
                                {
                                    t.loadOuterDoc(file1);
                                }
                                else
                                {
                                    miss.Add(val);
                                }
                            }
                        }
                    }
                }
            );
            if (miss.Count > 0)
            {
                string s1 = "В папке, из которой был загружен документ, не обнаружились следующие перечисленные в нем файлы приложений:\r\n\r\n";
                s1 += string.Join("\r\n", miss);
                WpfFormsLib.engineLib.tell(s1);
            }
        }

        /// <summary>
        /// Same lookup as loadFilesFromInnerTags but only builds a map from main-file tag to full
        /// file path, without touching disk; blank names are left out, so an empty map means no
        /// appendix files are referenced.
        /// </summary>
        private Dictionary<string,string> getInnerTagFiles(XmlDocument doc)
        {
            Dictionary<string, string> map = new Dictionary<string,string>();
            processPrils(true, (t) =>
                {
                    XmlNode n1 = doc.DocumentElement.SelectSingleNode("Документ/НДС/" + t.TagnameInMainFile);
                    if (n1 != null)
                    {
                        if (n1.Attributes.Count > 0)
                        {
                            string val = n1.Attributes[0].Value;
                            if (!string.IsNullOrWhiteSpace(val))
                            {
                                string folder = System.IO.Path.GetDirectoryName(importedFromWay);
                                string file1 = System.IO.Path.Combine(folder, val);
                                map.Add(t.TagnameInMainFile, file1);
                            }
                        }
                    }
                }
            );
            return map;
        }

        /// <summary>
        /// Outside database mode, appendix tabs report true here and bypass the base rule, because
        /// their data is handled as separate files; in database mode the base decides for them too.
        /// </summary>
        protected override bool IsInnerTabMustBePassed(TabControl1 t1)
        {
            if (!IsDatabaseSaveLoad)
                if (mapPrilsPages.ContainsKey(t1.PanelFirst.TagName))
                    return true;

            return base.IsInnerTabMustBePassed(t1);
        }

        protected override void writeAtribsOfUnion(TabControl1 t1, XmlTextWriter w)
        {
            base.writeAtribsOfUnion(t1, w);
            // Only in database mode do appendix tabs add their own union attributes after the base
            // ones.
            if (IsDatabaseSaveLoad && t1 is TabControlNds505Generic)
                (t1 as TabControlNds505Generic).writeUnionAtribs(w, this);
        }

        /// <summary>
        /// Reorganization period list for monthly forms, codes 71 to 82, turned into reference
        /// content by the base helper.
        /// </summary>
        private string getRefContentReorgMonth()
        {
            string s1 = @"71-январь при реорганизации (ликвидации) организации
72-февраль при реорганизации (ликвидации) организации
73-март при реорганизации (ликвидации) организации
74-апрель при реорганизации (ликвидации) организации
75-май при реорганизации (ликвидации) организации
76-июнь при реорганизации (ликвидации) организации
77-июль при реорганизации (ликвидации) организации
78-август при реорганизации (ликвидации) ликвидации организации
79-сентябрь при реорганизации (ликвидации) организации
80-октябрь при реорганизации (ликвидации) организации
81-ноябрь при реорганизации (ликвидации) организации
82-декабрь при реорганизации (ликвидации) организации";
            return getRefStringFromFreeStrings(s1);
        }

        protected override string getRefContentReorgDefaultKvartal()
        {
            string s1 = @"51–1 квартал при реорганизации (ликвидации) организации
54–2 квартал при реорганизации (ликвидации) организации
55–3 квартал при реорганизации (ликвидации) организации
56–4 квартал при реорганизации (ликвидации) организации";

            return getRefStringFromFreeStrings(s1);
        }

        /// <summary>
        /// The form's period category picks the quarterly or monthly reorganization list.
        /// </summary>
        protected override string getRefContentPeriodsReorg()
        {
            if (FormInfo.PeriodOnForm.Period.Cat == PerCat.Квартальный) // квартал
                return getRefContentReorgDefaultKvartal();
            else
                return getRefContentReorgMonth();
        }

        protected override string getPerContKvart()
        {
            string s1 = @"21–1 квартал
22–2 квартал
23–3 квартал
24–4 квартал";

            return getRefStringFromFreeStrings(s1);
        }

        protected override string getPerContMonth()
        {
            string s1 = @"01-январь
02-февраль
03-март
04-апрель
05-май
06-июнь
07-июль
08-август
09-сентябрь
10-октябрь
11-ноябрь
12-декабрь";

            return getRefStringFromFreeStrings(s1);
        }

        /// <summary>
        /// Same choice for ordinary periods: codes 21 to 24 for quarterly forms, 01 to 12
        /// otherwise.
        /// </summary>
        protected override string getRefContentPeriods()
        {
            if (FormInfo.PeriodOnForm.Period.Cat == PerCat.Квартальный)
            {
                return getPerContKvart();
            }
            else
            {
                return getPerContMonth();
            }
        }
        #region nab

        /// <summary>
        /// Cached tabs for sections 8, 8.1, 9 and 9.1, set by loadReferences and used by checking
        /// and calc1.
        /// </summary>
        TabControl1 tab8;
        TabControl1 tab81;
        TabControl1 tab9;
        TabControl1 tab91;

        protected override void loadReferences()
        {
            base.loadReferences();
            tab8 = getInnerTabControls("КнПокСтр")[0];
            tab81 = getInnerTabControls("КнПокДЛСтр")[0];
            tab9 = getInnerTabControls("КнПродСтр")[0];
            tab91 = getInnerTabControls("КнПродДЛСтр")[0];
        }

        /// <summary>
        /// A month period (01 to 12) with a non-empty ПоМесту other than "250" is an error; further
        /// code checks are passed to checkPoMestuKpp56.
        /// </summary>
        protected override void checkPoMestu(List<WpfFormsLib.classes.nabivalka.ErrorItem> a)
        {
            if (tbPoMestu.IsNonEmpty && tbPoMestu.Text != "250" && months.Contains(tbPeriod.Text))
                addError(a, tbPoMestu, "При значении периода 01-12 значение ПоМесту может быть только 250");
            checkPoMestuKpp56(a, "227", "4T", "5G");
            checkPoMestuKpp56(a, "250", "36", "76", "51");
            checkPoMestuKpp56(a, "213", "50");
        }

        /// <summary>
        /// Runs the base checks, then form-specific ones; appendix filename checks use the id from
        /// getIdFile, which also refreshes each included appendix's id.
        /// </summary>
        public override System.Collections.Generic.List<WpfFormsLib.classes.nabivalka.ErrorItem> check()
        {
            List<ErrorItem> ret = base.check();
            checkEmptyRazdels(ret, new List<string>() { "СумУплНП" });
            checkWarn_81_91(ret);
            check_3_1(ret);

            // With ПоМесту "231", every excluded СумУплНА section in tab1 is reported as required.
            if (tbPoMestu.Text == "231")
            {
                var rs =  getRazdelsByTagName(tab1,"СумУплНА");
                foreach(PanelMul pm in rs)
                {
                    if (pm.Excluded)
                        addError(ret, pm, "Раздел обязателен при ПоМесту=231");
                }
            }

            string idFile = getIdFile();
            processPrils((t) => { t.checkImportFilename(ret, idFile); });

            check_8_Req(ret);

            return ret;
        }

        /// <summary>
        /// Section 8.1 needs section 8, and 9.1 needs 9; the error is attached to the first panel
        /// of the missing section.
        /// </summary>
        private void check_8_Req(List<ErrorItem> a)
        {
            if (!tab81.Excluded && tab8.Excluded)
                addError(a, tab8.PanelFirst, "раздел должен быть включен, если включен раздел 8.1");
            if (!tab91.Excluded && tab9.Excluded)
                addError(a, tab9.PanelFirst, "раздел должен быть включен, если включен раздел 9.1");
        }

        /// <summary>
        /// Any included СумВосУпл panel in the СумУпл164 tab is an error unless the period is "24"
        /// or "56"; for example period "21" with two included panels gives two errors.
        /// </summary>
        private void check_3_1(List<ErrorItem> a)
        {
            TabControl1 tSum3 = getInnerTabControls("СумУпл164")[0];
            List<PanelMul> smvos = tSum3.getPanelsByTagName("СумВосУпл");
            bool isOkPeriod = tbPeriod.Text == "24" || tbPeriod.Text == "56"; // "24|56"
            foreach (PanelMul pm in smvos)
            {
                if (!isOkPeriod && !pm.Excluded)
                    addError(a, pm, "Элемент может присутствовать только при значении <Период>= (24 | 56)");
            }
        }

        /// <summary>
        /// On a primary filing (Corr of 0), including 8.1 or 9.1 gives a warning, not an error,
        /// because those appendices cover changes made after the tax period.
        /// </summary>
        private void checkWarn_81_91(List<ErrorItem> a)
        {
            string s = "Приложение заполняется в случаях внесения изменений в книгу {0} по истечении налогового периода, проверьте Ваши введенные данные";

            string sp = string.Format(s,"покупок");
            string sr = string.Format(s,"продаж");

            if (FormInfo.Corr == 0 && !tab81.Excluded)
                addErrorWarn(a, tab81, sp);

            if (FormInfo.Corr == 0 && !tab91.Excluded)
                addErrorWarn(a, tab91, sr);
        }

        #endregion nab

        #region calc
        /// <summary>
        /// When both tabs of a pair are not ExcludedExt, totals from the last included panel of 8
        /// or 9 are copied into the first included panel of 8.1 or 9.1 through
        /// setValueToTextBoxByIdIfAC.
        /// </summary>
        protected override void calc1()
        {
            base.calc1();
            if (!(tab8 as TabControlNds505Generic).ExcludedExt && !(tab81 as TabControlNds505Generic).ExcludedExt)
            {
                // Field 190 of section 8 feeds field 005 of section 8.1.
                string val = tab8.PanelLastIncluded.findTextBoxValueTrimmed("190");
                tab81.PanelFirstIncluded.setValueToTextBoxByIdIfAC("005", val);
            }

            if (!(tab91 as TabControlNds505Generic).ExcludedExt && !(tab9 as TabControlNds505Generic).ExcludedExt)
            {
                // Section 9 fields 230 to 280 feed section 9.1 fields 020 to 070 in that order.
                setOnePair("230", "020");
                setOnePair("240", "030");
                setOnePair("250", "040");
                setOnePair("260", "050");
                setOnePair("270", "060");
                setOnePair("280", "070");
            }
        }

        private void setOnePair(string src, string dst)
        {
            string val = tab9.PanelLastIncluded.findTextBoxValueTrimmed(src);
            tab91.PanelFirstIncluded.setValueToTextBoxByIdIfAC(dst, val);
        }
        #endregion calc

        #region loadalter
        public override void init(XmlDocument doc)
        {
            base.init(doc);
        }

        /// <summary>
        /// On corrective filings (Corr above 0), an included appendix whose first included panel
        /// has "1" in the field named by getPrizSvedAtribName gets AutoActive switched off on all
        /// its panels and their nested panels.
        /// </summary>
        protected override void afterThruPanels()
        {
            base.afterThruPanels();
            if (FormInfo.Corr > 0)
                processPrils(false, (t) =>
                    {
                        string attname = t.getPrizSvedAtribName();
                        if (t.PanelFirstIncluded != null)
                        {
                            var a = t.PanelFirstIncluded.findTextBoxValueTrimmed(attname);
                            if (a == "1")
                            {
                                var pms = t.getPanels();
                                foreach (PanelMul pm in pms)
                                {
                                    var ips = pm.getAllPanels();
                                    for(int i=0; i<ips.Count; i++)
                                        ips[i].AutoActive = false;
                                    pm.AutoActive = false;
                                }
                            }
                        }
                    });
        }

        #endregion loadalter

        #region manualset

        /// <summary>
        /// When section НалНеПодтв0 is included, its field 050 becomes required only if at least
        /// one СумОпер6 panel has text; for example two panels with one filled makes it required,
        /// all empty makes it optional.
        /// </summary>
        protected override void manualCondiReq()
        {
            base.manualCondiReq();

            PanelMul p6 = getRazdelByTagName(tab1, "НалНеПодтв0");
            if (!p6.Excluded)
            {

                List<PanelMul> sumopers = p6.findPanelsByTagName("СумОпер6");
                List<PanelMul> requiredSO = sumopers
                    .Where(a => !a.IsEmptyText).ToList();

                TextBox1 tb50 = p6.findTextBoxById("050");
                tb50.Required = requiredSO.Count > 0;
            }
        }

        #endregion manualset

        protected override Dictionary<string, List<string>> getMapRazdelsCheck()
        {
            Dictionary<string, List<string>> map = new Dictionary<string, List<string>>();
            List<string> sl;


            sl = new List<string>();
            sl.Add(@"sum(\СумУпл164\СумНалВыч\НалВычОбщ)>0 /*==НалВычОбщ>0 (Раздел 3, с. 190)==*/");
            sl.Add(@"sum(\НалПодтв0\СумОпер4\030)>0 /*==НалВычПод>0 (Раздел 4, с. 030)==*/");
            sl.Add(@"sum(\НалПодтв0\СумОпер4\040)>0 /*==НалНеПод>0 (Раздел 4, с. 040)==*/");
            sl.Add(@"sum(\НалВычПред0\СумПер\СумОпер5\050)>0 /*==НалВычПод>0 (Раздел 5, с. 050)==*/");
            sl.Add(@"sum(\НалВычПред0\СумПер\СумОпер5\070)>0 /*==НалВычНеПод>0 (Раздел 5, с. 070)==*/");
            sl.Add(@"sum(\НалНеПодтв0\СумОпер6\040)>0 /*==НалВычНеПод>0 (Раздел 6, с. 040)==*/");
            sl.Add(@"sum(\НалНеПодтв0\КорНалИзмЦен\КорНалБазаУм)>0 /*==КорНалБазаУм>0 (Раздел 6, с. 140)==*/");
            map.Add("КнПокСтр", sl);

            sl = new List<string>();
            sl.Add(@"sum(\СумУпл164\СумНалОб\НалВосстОбщ)>0 /*==НалВосстОбщ>0 (Раздел 3, с. 118)==*/");
            sl.Add(@"sum(\НалПодтв0\СумОпер4\050)>0 /*==НалВосст>0 (Раздел 4, с. 050)==*/");
            sl.Add(@"sum(\НалПодтв0\КорНБВозврТов\080)>0 /*==НалВосст>0 (Раздел 4, с. 080)==*/");
            sl.Add(@"sum(\НалНеПодтв0\СумОпер6\030)>0 /*==СумНал164>0 (Раздел 6, с. 030)==*/");
            sl.Add(@"sum(\НалНеПодтв0\КорНалВозврТов\100)>0 /*==НалВосст>0 (Раздел 6, с. 100)==*/");
            sl.Add(@"sum(\НалНеПодтв0\КорНалИзмЦен\КорНалБазаУв)>0 /*==КорНалБазаУв>0 (Раздел 6, с. 120)==*/");
            map.Add("КнПродСтр", sl);

            sl = new List<string>();
            sl.Add(@"sum(\СумУплНП\030)>0 /*==СумПУ_173.5>0 (Раздел 1, с. 030)==*/");
            map.Add("ВыстСчФ_173.5", sl);

            return map;
        }

        /// <summary>
        /// Restores appendix file names from the extra node by position: the n-th pril goes to the
        /// n-th appendix visited by processPrils with runEvenExclude, matching the order
        /// writeExtraInfo writes them, so the pril count must match the appendix count.
        /// </summary>
        private void xmlLoadPathsOfOuterPrils(XmlDocument doc)
        {
            XmlNode n1 = doc.DocumentElement.SelectSingleNode("extra_node_rennefen_uchet");
            if (n1 == null)
                return;
            XmlNodeList nlPrils = n1.SelectNodes("prils/pril");
            if (nlPrils.Count == 0)
                return;

            int cntr = 0;

            processPrils(true, (t) =>
                {
                    XmlNode nn = nlPrils[cntr];
                    t.setFilenameImport(nn.InnerText);
                    cntr++;
                }
            );
        }

        /// <summary>
        /// Writes one pril entry per appendix, excluded ones included, so xmlLoadPathsOfOuterPrils
        /// can pair them back by position.
        /// </summary>
        protected override void writeExtraInfo(XmlTextWriter w)
        {
            base.writeExtraInfo(w);
            w.WriteStartElement("prils");
            processPrils(true, (t) =>
                {
                    string fn = t.getFilenameImport();
                    w.WriteStartElement("pril");
                    w.WriteString(fn);
                    w.WriteEndElement();
                }
            );
            w.WriteEndElement();
        }

        /// <summary>
        /// Month period codes "01" to "12" used by checkPoMestu.
        /// </summary>
        List<String> months = new List<string>(("01,02,03,04,05,06,07,08,09,10,11,12").Split(','));
    }
}
