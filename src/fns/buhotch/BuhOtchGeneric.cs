/*
 * Builds a reporting form on top of generic_nbo with sections for capital changes and cash
 * movement, plus an extra "Дополнительно" tab holding three attachment pickers kept in listBuhDop.
 * Loading a saved or imported XML document goes through xmlLoadFromDoc, which fills title and
 * address panels and then calls loadIzmKap and loadDvizhDen. Those rely on load1, runVpis and
 * loadVpok to clone template panels so that each repeated XML node gets its own panel. On export,
 * beginInfo names the attachments, endInfo writes their elements and afterUpload copies the files
 * next to the output. check adds attachment, OKOPF-dependent and row-sum checks to the base
 * checks.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonLib;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using WpfFormsRes.compo;
using System.Xml;
using System;
using CommonWpfLib;

namespace WpfFormsRes.forms.fns.buhotch {

    /// <summary>
    /// Subclasses must supply getListOfOkopf. They can override getPageIzmKap, getPageDvizh,
    /// getRasIzmKap and getRasDvizhDen when their tab layout or detail panels differ from the
    /// defaults used here.
    /// </summary>
    public abstract class BuhOtchGeneric : generic_nbo {

        /// <summary>
        /// Tag of the unit-of-measure box on the title page; filterRef narrows its reference rows,
        /// and writeExtraDocAtribs writes it as a document attribute.
        /// </summary>
        private const string ID_OKEI = "ОКЕИ";
        /// <summary>
        /// Looked up with findPanelMulByTagname on pageFirst, while ID_ATRIBS_NP below holds the
        /// same text and is looked up with findPanelByTagName inside the title panel.
        /// </summary>
        protected const string ID_PANEL_ATRIBS_NP = "atribsNp";
        private const string ID_ATRIBS_NP = "atribsNp";

        /// <summary>
        /// Filled by getElemsToSelectFiles during loadReferences. Every attachment step (save,
        /// load, naming, writing, copying, checking) iterates this list, so it stays empty until
        /// loadReferences has run.
        /// </summary>
        private List<PanelBuhDop> listBuhDop = new List<PanelBuhDop>();

        /// <summary>
        /// Both pages are cached in loadReferences; loadDvizhDen returns early when pageDvizhDen is
        /// null.
        /// </summary>
        protected PanelMul pageIzmKap;
        protected PanelMul pageDvizhDen;
        private const string UVEL_PRED = "uvel_pred";
        private const string UMEN_PRED = "umen_pred";

        /// <summary>
        /// afterOpenTagWriting uses this map: opening a tag named, for example, "ПрибУб" writes the
        /// attribute ОКУД="0710002" instead of running the base behavior.
        /// </summary>
        Dictionary<string, string> mapOkud = new Dictionary<string, string>{
            { "Баланс", "0710001" },
            { "ПрибУб", "0710002" },
            { "ОтчетИзмКап", "0710003" },
            { "ДвижениеДен", "0710004" },
            { "ЦелИсп", "0710006" }
        };

        // кэширующая переменная
        private List<string> listOkopf;

        /// <summary>
        /// The abstract getListOfOkopf is called here, from the base constructor, so a subclass
        /// override runs before the subclass's own constructor body and field initializers have
        /// been applied.
        /// </summary>
        public BuhOtchGeneric()
            : base() {
            // одноразово считаем список oкопф. далее будем их сравнивать с полем Okopf
            listOkopf = getListOfOkopf();
        }

        /// <summary>
        /// Должна реализовываться для каждой формы в части списка ОКОПФ,
        /// для котоых первый (не титульный) лист обязателен к заполнению
        /// </summary>
        protected abstract List<string> getListOfOkopf();

        protected override
        void loadReferences() {
            // The base references are loaded first, because the page lookups below search elements
            // that the base set-up provides.
            base.loadReferences();
            var dp = findElementsById<DatePicker1>(pageFirst, "ДатаУтвОтч")[0];
            // The approval date cannot be picked later than the moment references were loaded; the
            // limit is not refreshed afterwards.
            dp.DisplayDateEnd = DateTime.Now;
            //
            pageIzmKap = getPageIzmKap();
            // Both pages must be cached here, before xmlLoadFromDoc calls loadIzmKap and
            // loadDvizhDen.
            pageDvizhDen = getPageDvizh();
            // создаем и добавляем выбор файла
            var fileElems = getElemsToSelectFiles();
            // The attachment panel is wrapped in a grid and appended to tab1 after the existing
            // tabs, so it becomes the last tab at this point.
            var g = TabControlFake.getGridForPage(fileElems, this);
            var ti = addTabPure("Дополнительно", g);
            tab1.Items.Add(ti);
            var prp = getPanelWithNPatribs();
            var tbOkei = prp.findTextBoxByTagName(ID_OKEI);
            // Links the unit box to the "okei" reference, whose rows filterRef later restricts to
            // the two allowed codes.
            tbOkei.RefText = "okei";
            //
            addRefFromClassifById(pageFirst, "ОКОПФ", abn.OkopfList, "ОКОПФ", "ОКОПФ");
            // Both classifier boxes on the first page draw their lists from the current abonent's
            // classifier lists.
            addRefFromClassifById(pageFirst, "ОКФС", abn.OkfsList, "ОКФС", "ОКФС");
        }

        public override void loadReferencesPure() {
            base.loadReferencesPure();
            // Tab index 1 is the page that also holds the address panel АдрРФ; when no КодРегион
            // box exists there, nothing is changed.
            var mp = getMainElementOfTabItemByIndex(1);
            var tb = findTextBoxByIdFree(mp, "КодРегион");
            if (tb != null) {
                tb.CanAC = true;
                tb.AC = true;
                var content = getRegionsRefContent();
                addRefToMapAndsetToElem(tb, "regions", content);
            }
        }

        private PanelMul getPanelWithNPatribs() {
            var pList = findPanelMulByTagname(pageFirst, ID_PANEL_ATRIBS_NP);
            // Takes the first match by index, so the first page must contain a panel with this tag
            // or the lookup throws.
            return pList[0];
        }

        public override
        string[] filterRef(string[] sarr1, TextBox1 cbr) {
            if (cbr.TagName == ID_OKEI) {
                // поддерживаем только тысячи и миллионы
                return filterByRequisit(sarr1, "384;385".Split(';'));
            }
            // Every box other than the unit box keeps the base filtering.
            return base.filterRef(sarr1, cbr);
        }

        protected override void setAbonentInfo() {
            base.setAbonentInfo();
            var tb = findTextBoxByIdFree(pageFirst, "ОКПО");
            // Skipped when the first page has no ОКПО box.
            if (tb != null) tb.setTextIfAC(abn.Okpo);
        }

        protected virtual PanelMul getPageDvizh() {
            // By default cash movement sits at tab index 5 and capital changes at index 4 (see
            // getPageIzmKap).
            return getMainElementOfTabItemByIndex(5) as PanelMul;
        }
        /// <summary>
        /// Builds the explanatory text and three PanelBuhDop pickers. Each picker is registered in
        /// listBuhDop in this order, and its first argument matches the tag that loadOne and
        /// xmlLoadFromDoc compare against Tag1. Only the first picker gets an okud value.
        /// </summary>
        private Panel getElemsToSelectFiles() {
            var th = new Thickness(3);
            var sp = new StackPanel();
            // выводим надпись
            var tb = new TextBlock();
            tb.Background = Brushes.Wheat;
            tb.FontWeight = FontWeights.Bold;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Margin = th;
            tb.Text = "Выберите, если нужно, файлы пояснения, аудиторского заключения или заявления ревизионного союза сельскохозяйственных производителей. При выгрузке файлы будут переименованы в соответствии с форматом и скопированы в ту же папку.";
            sp.Children.Add(tb);
            //
            var buttsPanel = new PanelBuhDop("Пояснения", "NO_BUHPZ", "НаимФайлПЗ") {
                Margin = th,
                okud = "0710005",
            };
            listBuhDop.Add(buttsPanel);
            sp.Children.Add(buttsPanel);
            //
            buttsPanel = new PanelBuhDop("АудитЗакл", "NO_BUHAZ", "НаимФайлАЗ") {
                Margin = th,
            };
            listBuhDop.Add(buttsPanel);
            sp.Children.Add(buttsPanel);
            //
            buttsPanel = new PanelBuhDop("ЗаявСХПр", "NO_BUHZSHP", "НаимФайлЗСХП") {
                Margin = th,
            };
            listBuhDop.Add(buttsPanel);
            sp.Children.Add(buttsPanel);
            //
            return sp;
        }

        /// <summary>
        /// Only attachments whose file name is set and whose file exists get their element written,
        /// and these elements are written before the base part runs.
        /// </summary>
        public override void endInfo(XmlTextWriter w) {
            foreach (var panBuhDop1 in listBuhDop) {
                if (panBuhDop1.FileNotEmptyAndExist) {
                    panBuhDop1.write(w);
                }
            }
            base.endInfo(w);
        }

        /// <summary>
        /// Saves the raw attachment paths, one dop element per nonblank path with its tag
        /// attribute, whether or not the file still exists. xmlLoadFromDoc reads them back from
        /// buh_dop/dop under extra_node_rennefen_uchet.
        /// </summary>
        protected override void writeExtraInfo(XmlTextWriter w) {
            base.writeExtraInfo(w);
            w.WriteStartElement("buh_dop");
            foreach (var panBuhDop1 in listBuhDop) {
                var fn = panBuhDop1.Filename;
                if (!string.IsNullOrWhiteSpace(fn)) {
                    start(w, "dop", "tag", panBuhDop1.getTag());
                    w.WriteString(fn);
                    end(w);
                }
            }
            end(w);
        }

        /// <summary>
        /// Does nothing for a null node; otherwise it passes the children named nodeName to
        /// runVpis.
        /// </summary>
        protected void setVpis(XmlNode n, string nodeName, PanelMul pBase, PanelMul pAdded) {
            if (n == null) return;
            var childs1 = n.SelectNodes(nodeName);
            runVpis(childs1, pBase, pAdded);
        }

        /// <summary>
        /// Fills one detail panel per XML element. The template is the panel in balanceRas that
        /// carries pp's NameRef; the first element goes into the template itself and each further
        /// element into a fresh clone. For example, three elements give the template plus two
        /// clones, and element i fills list2[i]. Nothing happens when balanceRas is null, there are
        /// no elements, NameRef is blank or no template is found.
        /// </summary>
        protected void runVpis(XmlNodeList childs1, PanelMul pp, PanelMul balanceRas) {
            if (balanceRas == null) return;
            var list1 = new List<XmlNode>();
            foreach (XmlNode c in childs1)
                if (c.NodeType == XmlNodeType.Element)
                    list1.Add(c);
            if (list1.Count > 0 && !string.IsNullOrWhiteSpace(pp.NameRef)) {
                var p = balanceRas.findPanelsByRef(pp.NameRef);
                if (p != null) {
                    var list2 = new List<PanelMul>();
                    list2.Add(p);
                    for (int i = 1; i < list1.Count; i++) {
                        var p1 = clonePanelPure(p);
                        list2.Add(p1);
                    }
                    // Loading any detail row switches the detail panel back on, so it is included
                    // when the form is written.
                    if (list1.Count > 0) balanceRas.Excluded = false;
                    for (int i = 0; i < list1.Count; i++) {
                        var c = list1[i];
                        if (c.NodeType == XmlNodeType.Element)
                            setValuesToPanelWithStates(list2[i], c);
                    }
                }
            }
        }

        public override
        void xmlLoadFromDoc(XmlDocument doc) {
            base.xmlLoadFromDoc(doc);
            // The address is read from under СвНП/НПЮЛ, the place where beforeElementEnding writes
            // it.
            var svAdr = doc.DocumentElement.SelectSingleNode("Документ/СвНП/НПЮЛ/АдрРФ");
            var mp = getMainElementOfTabItemByIndex(1);
            var panMulAdr = findFirstPanelMulById(mp, "АдрРФ");
            if (panMulAdr != null) {
                setValuesToPanelWithStates(panMulAdr, svAdr);
            }
            // Restores attachment paths saved by writeExtraInfo. For each picker, the first dop
            // whose tag equals its Tag1 wins, and pickers without a match keep their current file
            // name.
            var extraNode = doc.DocumentElement.SelectSingleNode("extra_node_rennefen_uchet");
            if (extraNode != null) {
                var l1 = extraNode.SelectNodes("buh_dop/dop");
                foreach (var panBuh in listBuhDop) {
                    foreach (XmlNode node1 in l1) {
                        var sTag = XmlUtils.ReadAttr(node1, "tag");
                        if (sTag != null && panBuh.Tag1 == sTag) {
                            var fname = node1.InnerText;
                            panBuh.Filename = fname;
                            break;
                        }
                    }
                }
            }
            // The taxpayer attribute panel is filled from both the СвНП node and the document
            // node, because its values are written at both levels: writeExtraAtribsForSvNp writes
            // under СвНП and writeExtraDocAtribs writes on the document element.
            var svNode = doc.DocumentElement.SelectSingleNode("Документ/СвНП");
            var docNode = doc.DocumentElement.SelectSingleNode("Документ");
            var p1 = getPanelTitul();
            var p2 = p1.findPanelByTagName(ID_ATRIBS_NP);
            if (p2 != null) {
                setValuesToPanelWithStates(p2, svNode);
                setValuesToPanelWithStates(p2, docNode);
            }
            // загружаем изменения капитала
            loadIzmKap(doc);
            // загружаем отчет о движении денег
            loadDvizhDen(doc);
            // теперь загружаем последнюю страницу - отдельно
            // с Пояснениями, аудиторами
            if (!IsDatabaseSaveLoad) {
                // These run after the extra-node restore, so file names taken from exported
                // attributes replace paths restored earlier.
                loadOne(doc, "Пояснения", "НаимФайлПЗ");
                loadOne(doc, "АудитЗакл", "НаимФайлАЗ");
                loadOne(doc, "ЗаявСХПр", "НаимФайлЗСХП");
            }
        }
        private void loadOne(XmlDocument doc, string sTag, string sAtr) {
            // если в сохраненном файле, имена файлов есть, то их не надо грузить из сохраненного в базе
            string xp = "Документ/" + sTag + "/@" + sAtr;
            var nv = doc.DocumentElement.SelectSingleNode(xp);
            if (nv == null) return;
            string fName = (nv as XmlAttribute).Value;
            string folderWorig = Path.GetDirectoryName(importedFromWay);
            string fFull = Path.Combine(folderWorig, fName);
            foreach (PanelBuhDop panBuh in listBuhDop) {
                if (panBuh.Tag1.Equals(sTag)) {
                    panBuh.Filename = fFull;
                    break;
                }
            }
        }

        public override string getFilename() {
            return base.getFilename();
        }

        public override void beginInfo(XmlTextWriter w) {
            // The base header is written first; names must then be created here, before endInfo
            // writes the attachment elements and afterUpload copies the files.
            base.beginInfo(w);
            // добавление сведений о файлах
            createNames();
        }
        /// <summary>
        /// Only attachments whose file exists get a new name. The name joins the prefix, two tax
        /// codes, INN and KPP (with no separator between them), the form guid, the date-time and a
        /// fresh GUID, then keeps the original extension. The fresh GUID makes the name differ on
        /// every export.
        /// </summary>
        private void createNames() {
            foreach (var panBuhDop1 in listBuhDop) {
                if (panBuhDop1.FileNotEmptyAndExist) {
                    var ext = Path.GetExtension(panBuhDop1.Filename);
                    var newName = string.Format("{0}_{1}_{2}_{3}{4}_{5}_{6}_{7}" + ext,
                        panBuhDop1.getPrefix(), getTaxCode1(), getTaxCode2(), getInn(), getKpp(),
                      guid, getDateTimeSimple(), System.Guid.NewGuid().ToString("N"));
                    panBuhDop1.setNewName(newName);
                }
            }
        }

        public override void afterUpload(string full) {
            base.afterUpload(full);
            // копируем файлы
            var folder = Path.GetDirectoryName(full);
            foreach (var panBuhDop1 in listBuhDop) {
                if (string.IsNullOrWhiteSpace(panBuhDop1.Filename)) continue;
                var newName = panBuhDop1.getNameNew();
                // An attachment with no new name is skipped; createNames assigns names only to
                // existing files.
                if (newName == null)
                    continue;
                var fwDest = Path.Combine(folder, newName);
                // File.Copy is called without overwrite, so it throws if a file with the
                // destination name already exists.
                File.Copy(panBuhDop1.Filename, fwDest);
            }
        }

        protected override void writeExtraDocAtribs(XmlTextWriter w) {
            base.writeExtraDocAtribs(w);
            // The approval date and unit code are written as document attributes from the first
            // tab, and xmlLoadFromDoc reads them back through the document node.
            var mp = getMainElementOfTabItemByIndex(0) as PanelMul;
            writeAttrFoundedById(mp, w, "ДатаУтвОтч");
            writeAttrFoundedById(mp, w, ID_OKEI);
        }

        protected PanelMul getPanelTitul() {
            var tp = getMainElementOfTabItemByIndex(0);
            // The title block is the panel with id "111" on tab index 0.
            return findFirstPanelMulById(tp, "111");
        }
        protected override void writeExtraAtribsForSvNp(XmlTextWriter w) {
            base.writeExtraAtribsForSvNp(w);
            var panMul = getPanelTitul();
            var p = panMul.findPanelByTagName(ID_ATRIBS_NP);
            if (p == null) return;
            // The panel's Pass and PassHalf flags are saved, forced for this one call to
            // processTags, and then put back, so later writing of the same panel sees its own
            // settings.
            var q = p.Pass;
            var r = p.PassHalf;
            p.Pass = false;
            p.PassHalf = true;
            processTags(w, p);
            p.Pass = q;
            p.PassHalf = r;
        }

        protected override void beforeElementEnding
            (XmlTextWriter w, ITagablePanel pm) {
            base.beforeElementEnding(w, pm);
            // The address panel from tab index 1 is written inside НПЮЛ just before that element
            // closes, which matches the path xmlLoadFromDoc reads.
            if (pm.Id == "НПЮЛ") {
                var tab = tab1.Items[1] as TabItem;
                var panAdr = findFirstPanelMulById(tab, "АдрРФ");
                processTags(w, panAdr);
            }
        }

        protected override void writePhone(XmlTextWriter w) {
            // ничего не делаем
            ;
        }

        protected void
            load1(PanelMul panelBase, XmlNode nBase) {
            // Loads without a detail panel, so runVpis returns at once and only the main panels
            // are filled.
            load1(panelBase, nBase, null);
        }

        protected void
          load1(PanelMul panelBase, XmlNode nBase, PanelMul balanceRas) {
            // Walks the panel and its subpanels alongside the XML. Each matched pair is filled,
            // and while panelBase is not excluded, the node's children are offered to runVpis as
            // detail rows for balanceRas.
            xmlLoadPanelWithSubPanels(panelBase, nBase, (n, pp) => {
                setValuesToPanelWithStates(pp, n);
                if (!panelBase.Excluded) {
                    runVpis(n.ChildNodes, pp, balanceRas);
                }
            });
        }

        private void
          loadVpok(XmlNode nodeVneOb, string UVEL, PanelMul balRas, string god1) {
            if (balRas == null) return;
            if (nodeVneOb == null) return;
            var childs1 = nodeVneOb.SelectNodes(UVEL);
            List<PanelMul> templates = balRas.findSomePanels((p) => p.Id == god1 && p.TagName == UVEL);
            List<PanelMul> list1 = xmlClonePanelsFromNodesList(templates[0], childs1);
            for (int i = 0; i < childs1.Count; i++) setValuesToPanelWithStates(list1[i], childs1[i]);
        }
        /// <summary>
        /// Loads one year block of ДвиженКап: the increase block with its detail rows and both
        /// kinds of ВПок lists, then the decrease block and three single-row panels. If the year
        /// node is absent, nothing is loaded for that year.
        /// </summary>
        protected void loadGod(PanelMul balanceRas, PanelMul god, XmlNode izm, string god1) {
            var pan1 = god.findPanelByTagName("УвеличКапитал");
            var node1 = izm.SelectSingleNode("ДвиженКап/" + god1);
            if (node1 == null) return;
            var cap1 = node1.SelectSingleNode("УвеличКапитал");
            load1(pan1, cap1, balanceRas);
            loadVpok(cap1, "ВПокУвелКап", balanceRas, god1);
            loadVpok(node1, "ВПокДвижКап", balanceRas, god1);
            //
            pan1 = god.findPanelByTagName("УменКапитал");
            cap1 = izm.SelectSingleNode("ДвиженКап/" + god1 + "/УменКапитал");
            load1(pan1, cap1, balanceRas);
            var n2 = izm.SelectSingleNode("ДвиженКап/" + god1 + "/ИзмДобавКап");
            var n3 = izm.SelectSingleNode("ДвиженКап/" + god1 + "/ИзмРезервКап");
            var n4 = izm.SelectSingleNode("ДвиженКап/" + god1 + "/Кап31дек");
            var p2 = god.findPanelByTagName("ИзмДобавКап");
            var p3 = god.findPanelByTagName("ИзмРезервКап");
            var p4 = god.findPanelByTagName("Кап31дек");
            setValuesToPanelWithStates(p2, n2);
            setValuesToPanelWithStates(p3, n3);
            setValuesToPanelWithStates(p4, n4);
        }

        /// <summary>
        /// загрузка информации в отчете о движении денег
        /// </summary>
        protected void
          loadOper(XmlNode dvi, string oper, string sFirst,
          PanelMul panVpis, int num, string v1, string v2) {
            // Row ids are derived from num: receipts use "post{num}1" and "post{num}2", payments
            // use num+1. For num 3, receipts fill post31 (СумОтч) and post32 (СумПред), and
            // payments fill post41 and post42.
            string s1 = "post" + num.ToString() + "1";
            string s2 = "post" + num.ToString() + "2";
            num++;
            var nz = dvi.SelectSingleNode(oper);
            if (nz == null) return;
            var p = pageDvizhDen.findPanelByTagName(oper);
            if (p == null) return;
            // Restores the included/excluded state of the operation group from its node before any
            // child is filled.
            p.restoreExcl(nz);
            var pp = p.findPanelByTagName("Поступ");
            var n0 = nz.SelectSingleNode("Поступ");
            if (n0 != null && pp != null) {
                pp.restoreExcl(n0);
                load1(pp, n0, panVpis);
                pp.setValueToTextBoxById(s2, XmlUtils.ReadAttr(n0, "СумПред"));
                pp.setValueToTextBoxById(s1, XmlUtils.ReadAttr(n0, "СумОтч"));
                // Detail nodes named v1 under Поступ use the template that the holder panel's
                // NameRef points to inside panVpis.
                setVpis(n0, v1, pp.findPanelByTagName("holder"), panVpis);
            }
            s1 = "post" + num.ToString() + "1";
            s2 = "post" + num.ToString() + "2";
            var pl = p.findPanelByTagName("Платеж");
            n0 = nz.SelectSingleNode("Платеж");
            if (n0 != null && pl != null) {
                pl.restoreExcl(n0);
                load1(pl, n0, panVpis);
                pl.setValueToTextBoxById(s2, XmlUtils.ReadAttr(n0, "СумПред"));
                pl.setValueToTextBoxById(s1, XmlUtils.ReadAttr(n0, "СумОтч"));
                setVpis(n0, v2, pl.findPanelByTagName("holder"), panVpis);
            }
            // The balance row (for example СальдоТек) is filled from the attributes of its node.
            var r1 = p.findPanelByTagName(sFirst);
            var pr = nz.SelectSingleNode(sFirst);
            if (r1 != null && pr != null) {
                r1.setValuesFromAtribs(pr);
            }
        }

        protected virtual PanelMul getRasDvizhDen() {
            // Without a subclass override there is no detail panel, so runVpis skips cash movement
            // detail rows.
            return null;
        }
        /// <summary>
        /// загрузка "отчета о движении денег"
        /// </summary>
        protected void loadDvizhDen(XmlDocument doc) {
            // A failure while loading the cash flow page is shown to the user, and the rest of
            // the report still loads.
            try {
                var dvi = doc.DocumentElement.SelectSingleNode("Документ/ДвижениеДен");
                if (dvi == null) return;
                if (pageDvizhDen == null) return;
                // The page is switched on as soon as the document contains a cash movement node,
                // even if later steps fail.
                pageDvizhDen.Excluded = false;
                var balanceRas = getRasDvizhDen();
                // The starting numbers 1, 3 and 5 give each group two row-id pairs, so the three
                // groups use post1x through post6x without overlap.
                loadOper(dvi, "ТекОпер", "СальдоТек", balanceRas, 1, "ВПокТекПост", "ВПокТекПлат");
                loadOper(dvi, "ИнвОпер", "СальдоИнв", balanceRas, 3, "ВПокИнвПост", "ВПокИнвПлат");
                loadOper(dvi, "ФинОпер", "СальдоФин", balanceRas, 5, "ВПокФинПост", "ВПокФинПлат");
                loadSingle(doc, "Документ/ДвижениеДен/СальдоОтч", pageDvizhDen);
                loadSingle(doc, "Документ/ДвижениеДен/ОстНачОтч", pageDvizhDen);
                loadSingle(doc, "Документ/ДвижениеДен/ОстКонОтч", pageDvizhDen);
                loadSingle(doc, "Документ/ДвижениеДен/ВлИзмКурс", pageDvizhDen);
            }
            catch (Exception ex) {
                engineLib.runEx(ex);
            }
        }

        protected virtual PanelMul getPageIzmKap() {
            return getMainElementOfTabItemByIndex(4) as PanelMul;
        }

        protected virtual PanelMul getRasIzmKap() {
            // Returning null disables detail-row loading for capital changes, and the final
            // exclusion step at the end of loadIzmKap is then skipped.
            return null;
        }

        /// <summary>
        /// загрузка "изменения капитала"
        /// </summary>
        protected void
          loadIzmKap(XmlDocument doc) {
            // Unlike loadDvizhDen, this step uses pageIzmKap without a null check once the
            // document has an ОтчетИзмКап node.
            var izm = doc.DocumentElement.SelectSingleNode("Документ/ОтчетИзмКап");
            if (izm == null) return;
            pageIzmKap.Excluded = false;
            var balRas = getRasIzmKap();
            var p01 = pageIzmKap.findPanelByTagName("ДвиженКап");
            // The opening balance row is filled before the two year blocks.
            loadSingle(doc, "Документ/ОтчетИзмКап/ДвиженКап/Кап31ДекПред", p01);
            //
            var god = p01.findPanelByTagName("ПредГод");
            loadGod(balRas, god, izm, "ПредГод");
            //
            god = p01.findPanelByTagName("ОтчетГод");
            loadGod(balRas, god, izm, "ОтчетГод");
            //
            var korrekt = pageIzmKap.findPanelByTagName("Коррект");
            //
            var pan1 = korrekt.findPanelByTagName("КапитВс");
            var nod1 = izm.SelectSingleNode("Коррект/КапитВс");
            load1(pan1, nod1, balRas);
            //
            pan1 = korrekt.findPanelByTagName("НераспПриб");
            nod1 = izm.SelectSingleNode("Коррект/НераспПриб");
            load1(pan1, nod1, balRas);
            //
            pan1 = korrekt.findPanelByTagName("ДрСтатКап");
            nod1 = izm.SelectSingleNode("Коррект/ДрСтатКап");
            load1(pan1, nod1, balRas);
            //
            loadSingle(doc, "Документ/ОтчетИзмКап/ЧистАктив", pageIzmKap);
            // After loading, the detail panel is excluded again only if it holds no text at all,
            // so a panel switched on by runVpis but left blank does not go into the output.
            if (balRas != null) {
                string s = balRas.getAllText();
                balRas.Excluded = string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Applies only the node's attributes to the panel tagged tag; no child panels are filled.
        /// </summary>
        protected void loadSingle1(XmlNode nodeWithAtrib1, string tag, PanelMul panBase) {
            var pan1 = panBase.findPanelByTagName(tag);
            pan1.setValuesFromAtribs(nodeWithAtrib1);
        }
        protected void
          loadSingle(XmlDocument doc, string xpath, PanelMul panBase) {
            var node = doc.DocumentElement.SelectSingleNode(xpath);
            var sarr = xpath.Split('/');
            var tag = sarr[sarr.Length - 1];
            var pan1 = panBase.findPanelByTagName(tag);
            setValuesToPanelWithStates(pan1, node);
        }

        protected void
          loadSingle(XmlNode nodeSimple, PanelMul panBase, string tag) {
            var pan1 = panBase.findPanelByTagName(tag);
            pan1.setValuesFromAtribs(nodeSimple);
        }

        protected override void calc1() {
            base.calc1();
        }

        private void checkUvel(List<ErrorItem> a, string s) {
            var p = pageIzmKap.findPanelById(s);
            double d1 = sumElemsInArrayFree(p, "b0,b1,b2,b3,b4".Split(','));
            checkUvelUmenCommon(a, s, d1,
              "должно содержать сумму значений всех граф по этой строке");
        }
        private void checkUmen(List<ErrorItem> a, string s) {
            var p = pageIzmKap.findPanelById(s);
            double d1 = sumElemsInArrayFree(p, "b0,b2,b3,b4".Split(','));
            var tb1 = p.findTextBoxById("b1");
            if (tb1 == null)
                return;
            if (tb1.IsDouble) {
                double d2 = tb1.getDouble();
                d1 = d1 - d2;
            }
            checkUvelUmenCommon(a, s, d1,
              "должно содержать сумму значений всех граф по этой строке за вычетом графы 2");
        }
        private void  checkUvelUmenCommon(List<ErrorItem> a, string s, double d, string erText) {
            var p = pageIzmKap.findPanelById(s);
            var tb1 = p.findTextBoxById("b5");
            if (tb1 == null)
                return;
            if (!tb1.IsInteger) return;
            if (tb1.IsEmpty) return;
            double d2 = tb1.getDouble();
            //
            if (d != d2)
                addError(a, tb1, ErrorItem.LVL_WARN,
                  erText);
        }

        private void
          runUmenUvel(string s) {
            var p = pageIzmKap.findPanelById(s);
            double sum1 = 0;
            for (int i = 0; i < 6; i++) {
                var ss = p.getAtribsById("a" + i.ToString());
                double sum2 = getSum(ss);
                string s2 = "";
                if (sum2 > 0) {
                    s2 = getStringFromDouble(sum2);
                    if (i != 5) sum1 = sum1 + sum2;
                }
                p.setValueToTextBoxByIdIfAC("b" + i.ToString(), s2);
                if (i == 5) {
                    string s3 = getStringFromDoubleIfNotZero(sum1);
                    p.setValueToTextBoxByIdIfAC("b" + i.ToString(), s3);
                }
            }
        }
        // расширенный вывод тэга - с обрамлением кавычками
        protected override void afterOpenTagWriting(
          XmlTextWriter w, System.Windows.UIElement ui, string tag) {
            // Tags listed in mapOkud get their ОКУД attribute and skip the base handling; all
            // other tags, blank ones included, go to the base.
            if (!string.IsNullOrWhiteSpace(tag) && mapOkud.ContainsKey(tag)) {
                attr(w, "ОКУД", mapOkud[tag]);
            }else base.afterOpenTagWriting(w, ui, tag);
        }

        private string getOkopfFromTitle() {
            var panmul = getPanelWithNPatribs();
            // Reads the ОКОПФ box of the taxpayer attribute panel, trimmed; check uses it in
            // checkRazdel2ByOkopf.
            return panmul.findTextBoxValueTrimmed("ОКОПФ");
        }

        protected PanelMul getRazdelPribUb() {
            return getSomeRazdelByTag("ПрибУб");
        }

        /// <summary>
        /// Returns the first section whose TagName matches; later matches are ignored. Throws if
        /// none is found, so callers such as check fail loudly on forms without the section.
        /// </summary>
        protected PanelMul getSomeRazdelByTag(string s) {
            PanelMul p1 = null;
            processRazdels((p) => {
                if(p1 == null)
                if (p.TagName == s) {
                    p1 = p;
                }
            });
            if (p1 == null)
                throw new Exception("На форме не найден раздел " + s);
            return p1;
        }

        public override List<ErrorItem> check() {
            var lst = base.check();
            // проверка тех разделов, которые обязательы для окопф в шапке
            checkRazdel2ByOkopf(lst);
            // Blank attachment paths are allowed, but a path that names a missing file is reported
            // against that picker's text box.
            foreach (var panBuhDop1 in listBuhDop) {
                var pathExt = panBuhDop1.Filename;
                if (!string.IsNullOrWhiteSpace(pathExt))
                    if (!File.Exists(pathExt)) {
                        var tb1 = panBuhDop1.getTextBox();
                        addError(lst, tb1, "Не найден файл для поля [" + panBuhDop1.Title + "]");
                    }
            }
            //
            processRazdelsAllWithTab((f, ti, num) => {
                // последние три страницы по нулям не ругаются - обычно полностью пустые
                if (num >= 3) {
                    // Only tabs with index 3 and up are checked for included but empty sections.
                    var pm1 = f as PanelMul;
                    if (pm1 != null)
                        if (!pm1.Excluded) {
                            if (pm1.IsEmptyText) {
                                addError(lst, pm1, "Если раздел включен, он должен быть заполнен");
                            }
                        }
                }
                var panMul = f as PanelMul;
                if (panMul != null) {
                    if (!panMul.Excluded) {
                        // The capital-changes section gets its row-sum checks only while it is
                        // included.
                        if (panMul.Id == "ОтчетИзмКап") {
                            checkRazdel0710003(lst, panMul);
                        }
                    }
                }
            });
            return lst;
        }
        private void checkRazdel0710003(List<ErrorItem> a, PanelMul p) {
            // Each call checks a total row against three part rows.
            checkCellAndSum(a, p, "3500", "3400 3410 3420");
            checkCellAndSum(a, p, "a260", "a259 a252 a251");
            checkCellAndSum(a, p, "a279", "a272 a271 a267");
        }
        /// <summary>
        /// Skips when the total is not a number and treats a NaN sum of the parts as 0. For
        /// example, parts 100, 20 and 5 sum to 125, so a total of 120 gets a warning. The values
        /// are compared with exact equality.
        /// </summary>
        private void checkCellAndSum(List<ErrorItem> a, PanelMul p,  string id, string ids) {
            var tb = p.findTextBoxById(id);
            if (!tb.IsDouble) return;
            var d1 = tb.getDouble();
            string[] ss = ids.Split(' ');
            double d2 = sumElemsInArrayFree(p, ss);
            if (double.IsNaN(d2)) d2 = 0.0;
            if (d2 != d1) {
                addError(a, tb, ErrorItem.LVL_WARN, "должно содержать сумму значений трех предыдущих строк по этому столбцу");
            }
        }

        private void checkRazdel2ByOkopf(List<ErrorItem> a) {
            // The ПрибУб section becomes required when OKOPF is filled in and absent from
            // listOkopf. An excluded section asks the user to include it; an included one with no
            // text asks for at least one filled block.
            var s = getOkopfFromTitle();
            // если не указано, то проверять не будем - но дадим ошибку на титульном листе - незаполнено
            if(!string.IsNullOrWhiteSpace(s))
                if (!listOkopf.Contains(s)) {
                    var p = getRazdelPribUb();
                    string msg0 = "Раздел является обязательным при текущем значении ОКОПФ на титульном листе";
                    if (p.Excluded)
                        addError(a, p, msg0 + ". Его нужно включить и заполнить");
                    else {
                        var s1 = p.getAllText();
                        if (string.IsNullOrWhiteSpace(s1)) {
                            addError(a, p, msg0 + ". Хотя бы один блок должен быть включен и заполнен");
                        }
                    }
                }
        }

        protected override string getRefContentPeriods() {
            // Each line of the periods reference is a code followed by its description, with lines
            // separated by CRLF.
            return "34-год\r\n90 – год при реорганизации (ликвидации) организации (ликвидационная, заключительная отчетность)\r\n94 – год при реорганизации (ликвидации) организации (промежуточная, вступительная отчетность)";
        }

        public override bool IsGoodAbonentType(Abonent a) {
            // Only abonents for which isUl() returns true are accepted; all others are rejected
            // before the base check runs.
            if (!a.isUl()) return false;
            return base.IsGoodAbonentType(a);
        }

        public override FrameworkElement getTextBox(AttribFakeGeneric fake) {
            // A Descr of "0" keeps the base box; any other value creates a TextBoxBuhOtch whose
            // flag is true only for "1".
            if (fake.Descr == "0") return base.getTextBox(fake);
            else {
                return new TextBoxBuhOtch(fake.Descr == "1");
            }
        }

        protected override string getMainNodeName() {
            return "Баланс";
        }

        /// <summary>
        /// Adds the four classifier tags to the base list of tags whose autocompletion state is
        /// cleared.
        /// </summary>
        protected override List<string> getListTagsToClearAC() {
            var lst = base.getListTagsToClearAC();
            lst.Add("ОКФС");
            lst.Add("ОКВЭД");
            lst.Add("ОКОПФ");
            lst.Add("ОКПО");
            return lst;
        }
    }

}
