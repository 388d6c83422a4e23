/*
 * Drives an electronic form whose pages are panels grouped into sections, and ties each page with
 * Id "pril1" to the pages with Ids starting "pod1" through a shared tariff code field. The shared
 * code drives editing, cloning, deleting and linking: changing, cloning or deleting a "pril1" page
 * carries over to its "pod1" pages. When an XML document is loaded, each ТарифПлат attribute
 * claims the first still-empty page slot of each tag, and extra repeated nodes get cloned pages.
 * Before upload, every "pril1" panel gets a fresh GUID in NameRef, and its "pod1" pages get the
 * same GUID in Ref. Validation adds a rule on ПоМесту.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDataProviderLib;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using System.Windows;
using WpfFormsLib.forms;
using WpfFormsLib;
using WpfFormsLib.classes;
using CommonLib;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsRes.forms.fns.rsv
{
    [Obsolete]
    public class NoRaschsv501 : generic_nbo_reorg
    {
        protected override string getFilePrefix()
        {
            return "NO_RASCHSV";
        }
        protected override string getVersForm()
        {
            return "5.01";
        }
        protected override string getMainNodeName()
        {
            return "РасчетСВ";
        }
        /// <summary>
        /// Multi-page panels write their own tags and report into sbResLog; any other element goes
        /// through the base writer.
        /// </summary>
        public override void processTags(XmlTextWriter w, UIElement ui)
        {
            if (ui is PanelMul)
            {
                PanelMul p = ui as PanelMul;
                p.procTags(w,this, sbResLog);
            }
            else
                base.processTags(w,ui);
        }
        /// <summary>
        /// Serves both as the text box Id inside panels and as the attribute name read from each
        /// РасчСВ_ОПС_ОМС node during load.
        /// </summary>
        private const string ID_TARIF_PLAT = "ТарифПлат";
        /// <summary>
        /// After the base handling of a reference pick on the tariff code box, the new code is
        /// carried to every "pod1…" page that still shows the old code. Example: changing 01 to 02
        /// updates pages holding 01 and leaves a page holding 03 alone.
        /// </summary>
        protected override void afterRefPressed(TextBox1 textBox1,Button btn,string valNew, string valOld, string[] sarr)
        {
            base.afterRefPressed(textBox1, btn, valNew, valOld, sarr);
            if (textBox1.Id == ID_TARIF_PLAT)
            {
                processRazdels((PanelMul p) =>
                {
                    if (p.Id != null && p.Id.StartsWith("pod1"))
                    {
                        TextBox1 tb = p.findTextBoxById(ID_TARIF_PLAT);
                        if (tb.Text == valOld) tb.Text = valNew;
                    }
                });
            }                  
        }
        /// <summary>
        /// Panel Id of the "pril1" page, distinct from TAG_PRIL_1, which is matched against
        /// TagName.
        /// </summary>
        private const string PRIL_1 = "pril1";
        /// <summary>
        /// A non-null return is the message shown to block cloning; null allows it. A "pril1" page
        /// can't be cloned until its tariff code is filled.
        /// </summary>
        protected override string isPanelCanBeCloned(PanelMul p)
        {
            if (p.Id == PRIL_1)
            {
                TextBox1 tb = p.findTextBoxById(ID_TARIF_PLAT);
                if (tb.IsEmpty) return "Нужно выбрать код тарифа плательщика";
                else return null;
            }
            else
                return base.isPanelCanBeCloned(p);
        }
        /// <summary>
        /// Adds one new copy each of the "pod12", "pod13" and "pod14" pages; called when a "pril1"
        /// page is cloned.
        /// </summary>
        private void copyPodrazdels()
        {
            copyPageById("pod12");
            copyPageById("pod13");
            copyPageById("pod14");
        }
        private string getKodTarifa(PanelMul p)
        {
            return p.findTextBoxValueTrimmed(ID_TARIF_PLAT);          
        }
        /// <summary>
        /// Cloning "pril1" also adds a new set of "pod1" pages. Cloning "pod14" copies the tariff
        /// code into the copy, so the copy stays tied to the same "pril1" page.
        /// </summary>
        protected override void afterPanelClone(PanelMul panelOld, PanelMul panelNew)
        {
            if (panelOld.Id == PRIL_1)
            {
                copyPodrazdels();
            }
            else if (panelOld.Id == "pod14")
            {
                string kod = getKodTarifa(panelOld);
                TextBox1 tb = panelNew.findTextBoxById(ID_TARIF_PLAT);
                tb.setText(kod);
            }

            base.afterPanelClone(panelOld, panelNew);
        }
        /// <summary>
        /// Copies the first page whose Id starts with the given id; at least one such page must
        /// exist. The new TabItem is built from that panel's grid node, wired to the form's
        /// handlers, and placed right after the source tab. Example: source at index 2 of 5 tabs
        /// lands at index 3; a source in the last tab is appended.
        /// </summary>
        private void copyPageById(string id)
        {
            List<PanelMul> lst = findRazdelByIdStart(id);
            PanelMul pm=lst[0];
            XmlNode node = pm.getGridNode();
            TabItem ti = getTabItemFromRootNode(node);
            setHandlers(ti);
            TabItem tiFrom=FormProcGeneric.getTabItemByElement(pm);
            int index = tab1.Items.IndexOf(tiFrom);
            if (index < tab1.Items.Count - 1)
                tab1.Items.Insert(index + 1, ti);           
            else
                tab1.Items.Add(ti);

            // Barcodes are created only once the new panel is in the tab control.
            PanelMul newp = getMainElementOfTabItemAsPanel(ti);
            createBarcodes(newp);
        }

        /// <summary>
        /// Links pages for upload: each "pril1" panel gets a new GUID as NameRef, and every "pod1…"
        /// page with the same tariff code gets it as Ref. Pages with a code no "pril1" page has
        /// keep their Ref.
        /// </summary>
        protected override void beforeUploadActions()
        {
            base.beforeUploadActions();
            List<Pril1Info> lst = getPrils1();
            foreach (Pril1Info info in lst)
            {
                string nameref = Guid.NewGuid().ToString();
                info.Panel.NameRef = nameref;

                var lstPodraz = getPodrazdelsByKodTarifa(info.KodTarifa);
                foreach (PanelMul p in lstPodraz)
                    p.Ref = nameref;
            }
        }

        /// <summary>
        /// Codes are compared as returned by findTextBoxValueTrimmed, so an empty code matches
        /// every "pod1…" page whose code is also empty.
        /// </summary>
        private List<PanelMul> getPodrazdelsByKodTarifa(string kod)
        {
            List<PanelMul> lst=new List<PanelMul>();
            processRazdels((PanelMul p) =>
                {
                    if (p.Id != null && p.Id.StartsWith("pod1"))
                    {
                        string tkod = p.findTextBoxValueTrimmed(ID_TARIF_PLAT);
                        if(tkod==kod)
                        {
                            lst.Add(p);
                        }
                    }
                });
            return lst;
        }

        /// <summary>
        /// Pairs a "pril1" panel with the tariff code it held when collected.
        /// </summary>
        class Pril1Info
        {
            public PanelMul Panel
            {
                get;
                set;
            }
            public string KodTarifa
            {
                get;
                set;
            }
        }
        private List<Pril1Info> getPrils1()
        {
            List<Pril1Info> lst = new List<Pril1Info>();
            processRazdels((p) =>
                {
                    if (p.Id == PRIL_1)
                    {
                        string kod = p.findTextBoxValueTrimmed(ID_TARIF_PLAT);
                        lst.Add(new Pril1Info() { Panel = p, KodTarifa = kod});
                    }
                });
            return lst;
        }
        protected override List<TabItem> getTabItems()
        {
            return base.getTabItems();
        }
        /// <summary>
        /// Adds the empty-section check and the ПоМесту rule to the base errors.
        /// </summary>
        public override List<ErrorItem> check()
        {            
            List<ErrorItem> errs = base.check();
            checkEmptyRazdels(errs);
            checkPomestu(errs);
            PanelMul pRaz1=findRazdelByTagNameStart(TAG_RAZDEL_1);
            if (!pRaz1.Excluded)
            {
   
            }
            return errs;
        }
        /// <summary>
        /// Collects every section visited by processRazdels except those tagged as section 2 or
        /// section 3.
        /// </summary>
        private List<PanelMul> getPagesOfRazdel1()
        {
            List<PanelMul> lst = new List<PanelMul>();
            processRazdels((PanelMul p) =>
            {
                if (p.TagName != TAG_RAZDEL_2 && p.TagName != TAG_RAZDEL_3)
                {
                    lst.Add(p);
                }
            });
            return lst;
        }
        /// <summary>
        /// Excluding or including section 1 applies the same Excluded state to all pages from
        /// getPagesOfRazdel1. The two training-certificate tags go to excludeAnotherAtSameParent
        /// together with their parent tag "СведОбуч".
        /// </summary>
        public override void OnPanelExcluding(PanelMul p)
        {
            if (p.TagName == TAG_RAZDEL_1)
            {
                List<PanelMul> lst = getPagesOfRazdel1();
                this.setExcludingToList(p.Excluded, lst);
            }
            else if (p.TagName == "СправСтудОтряд" || p.TagName=="СправФормОбуч")
            {
                excludeAnotherAtSameParent(p, "СправСтудОтряд", "СправФормОбуч", "СведОбуч");
            }
            else
                base.OnPanelExcluding(p);
        }
        /// <summary>
        /// Only runs when ПоМесту on the first page is filled. With 124, section 2 must be
        /// included. With any other value, section 2 must be excluded and section 1 included.
        /// </summary>
        private void checkPomestu(List<ErrorItem> errs)
        {
            TextBox1 tb=findTextBoxById(pageFirst,"ПоМесту");
            if (tb.IsNonEmpty)
            {
                PanelMul pRaz1 = findRazdelByTagNameStart(TAG_RAZDEL_1);
                PanelMul pRaz2 = findRazdelByTagNameStart(TAG_RAZDEL_2);

                if (tb.Text == "124")
                {
                    if (pRaz2.Excluded) addError(errs, pRaz2, "при значении поля", tb, "равном 124, раздел 2 обязателен");
                }
                else
                {
                    if (!pRaz2.Excluded) addError(errs, pRaz2, "при значении поля", tb, "не равном 124, раздел 2 не может выгружаться");
                    if (pRaz1.Excluded) addError(errs, pRaz1, "при значении поля", tb, "не равном 124, раздел 1 обязателен");
                }
            }
        }
        private const string TAG_PRIL_1 = "РасчСВ_ОПС_ОМС";
        private const string TAG_RAZDEL_3 = "ПерсСвСтрахЛиц";
        private const string TAG_RAZDEL_2 = "ОбязПлатСВ_КФХ";
        private const string TAG_RAZDEL_1 = "ОбязПлатСВ";

   

        /// <summary>
        /// Page index 1 is skipped by the base loader; every other index is loaded.
        /// </summary>
        protected override bool isLoadPage(int i, XmlAttribute aId, XmlAttribute aTag)
        {
            if (i == 1) return false;
            return true;
        }
        /// <summary>
        /// Runs after the base load and does nothing more if Документ/РасчетСВ is missing under the
        /// root element. Sections load in a fixed order: section 1, its "pril1" blocks, its other
        /// subsections, then section 2, then every section 3 node.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            XmlNode docrsv = doc.DocumentElement.SelectSingleNode("Документ/РасчетСВ");
            if (docrsv == null) return;

            base.xmlLoadRazdel(docrsv, TAG_RAZDEL_1);
            XmlNode razdel1 = docrsv.SelectSingleNode(TAG_RAZDEL_1);
            if (razdel1 != null)
            {
                // The first block fills the existing page. Each further block first clones a
                // "pril1" page, so findPodrazdelEmpty finds a new empty slot. Example: three
                // blocks give the existing page plus two clones.
                XmlNodeList prils = razdel1.SelectNodes(TAG_PRIL_1);
                if (prils.Count > 0)
                {
                    loadPril1(prils[0]);
                    for (int i = 1; i < prils.Count; i++)
                    {
                        PanelMul pm = findRazdelByTagNameStart(TAG_PRIL_1);
                        TabItem ti=clonePageByElement(pm);
                        loadPril1(prils[i]);
                    }
                }
                base.xmlLoadRazdel(razdel1, "РасчСВ_ОСС.ВНМ");

                base.xmlLoadRazdel(razdel1, "РасхОССЗак");
                base.xmlLoadRazdel(razdel1, "ВыплФинФБ");

                base.xmlLoadRazdel(razdel1, "ПравТариф3.1.427");
                base.xmlLoadRazdel(razdel1, "ПравТариф5.1.427");
                base.xmlLoadRazdel(razdel1, "ПравТариф7.1.427");
                base.xmlLoadRazdel(razdel1, "СвПримТариф9.1.427");

                base.xmlLoadRazdel(razdel1, "СвПримТариф2.2.425");
                base.xmlLoadRazdel(razdel1, "СвПримТариф1.3.422");
                // If the student-team panel is empty but the training-form panel has text, the
                // student-team panel is excluded.
                PanelMul pRaz1 = findRazdelByTagNameStart("СвПримТариф1.3.422");
                PanelMul pAdd1 = pRaz1.findPanelByTagName("СправСтудОтряд");
                PanelMul pAdd2 = pRaz1.findPanelByTagName("СправФормОбуч");
                if (pAdd1.IsEmptyText && !pAdd2.IsEmptyText) pAdd1.Excluded = true;
            }
            base.xmlLoadRazdel(docrsv, TAG_RAZDEL_2);
            XmlNodeList razdel3Nodes = docrsv.SelectNodes(TAG_RAZDEL_3);
            base.xmlLoadRazdel(tab1,razdel3Nodes, TAG_RAZDEL_3);
        }

        private string getAtr(XmlNode n, string v)
        {
            return XmlUtils.ReadAttr(n, v);
        }
        /// <summary>
        /// Returns the first page with the tag whose tariff code box is empty, or null. It writes
        /// the code into that box before returning, so the slot is taken even when no XML data
        /// follows.
        /// </summary>
        private PanelMul findPodrazdelEmpty(string tag,string kod)
        {
            PanelMul res = null;
            processRazdels((PanelMul p) =>
                {
                    if (p.TagName == tag && res == null)
                    {
                        TextBox1 tb = p.findTextBoxById(ID_TARIF_PLAT);
                        if (tb.IsEmpty)
                        {
                            tb.setText(kod);
                            res = p;
                        }
                    }
                });
            return res;
        }
        /// <summary>
        /// Each of the four slot kinds is claimed for the block's tariff code, whether or not the
        /// matching node is present. The ОПС data goes into the РасчСВ_ОПС panel nested in the
        /// "pril1" page.
        /// </summary>
        private void loadPril1(XmlNode nOmsTotal)
        {
            XmlNode nOms = nOmsTotal.SelectSingleNode("РасчСВ_ОМС");
            XmlNode nOps = nOmsTotal.SelectSingleNode("РасчСВ_ОПС");
            XmlNode nOps428 = nOmsTotal.SelectSingleNode("РасчСВ_ОПС428");
            XmlNodeList nDso = nOmsTotal.SelectNodes("РасчСВ_ДСО");

            string kod = getAtr(nOmsTotal, ID_TARIF_PLAT);
            
            PanelMul pOps = findPodrazdelEmpty(TAG_PRIL_1, kod);
            if (pOps != null && nOps != null)
            {
                PanelMul pRasch = pOps.findPanelByTagName("РасчСВ_ОПС");
                setValuesToPanelWithStatesFull(pRasch, nOps);
            }

            PanelMul pOms = findPodrazdelEmpty("РасчСВ_ОМС", kod);
            if (pOms != null && nOms != null)
            {
                setValuesToPanelWithStatesFull(pOms, nOms);
            }
            PanelMul pOps428 = findPodrazdelEmpty("РасчСВ_ОПС428", kod);
            if (pOps428 != null && nOps428 != null)
            {
                setValuesToPanelWithStatesFull(pOps428, nOps428);
            }
            PanelMul pDso = findPodrazdelEmpty("РасчСВ_ДСО", kod);
            // The first ДСО node fills the claimed page. Each further node gets a clone of that
            // page, filled at once.
            if (pDso != null && nDso.Count > 0)
            {
                setValuesToPanelWithStatesFull(pDso, nDso[0]);
                for (int i = 1; i < nDso.Count;i++ )
                    {
                        TabItem ti = clonePageByElement(pDso);
                        PanelMul pDso1 = getMainElementOfTabItemAsPanel(ti);
                        setValuesToPanelWithStatesFull(pDso1, nDso[i]);
                    }
            }
        }
        public override void init(XmlDocument doc)
        {
            base.init(doc);

        }

        protected override string getRefContentPeriodsReorg()
        {
            return getRefContentReorgDefaultKvartal();
        }
        protected override string getRefContentPeriods()
        {
            return getPerContKvartNarastItog();
        }
        /// <summary>
        /// "pril1" pages are never copied while a section is being added.
        /// </summary>
        public override bool isRazdelCanBeCopyWhileAdded(PanelMul pMul)
        {
            if (pMul.TagName == TAG_PRIL_1)
            {
                return false;
            }
            return base.isRazdelCanBeCopyWhileAdded(pMul);
        }
        protected override string getExtraStringToAskDeleteRazdel(PanelMul p)
        {
            if (p.TagName == TAG_PRIL_1)
            {
                return "Будут удалены также подразделы 1.2 - 1.4";
            }
            return base.getExtraStringToAskDeleteRazdel(p);
        }     
        /// <summary>
        /// Deleting a "pril1" tab also deletes every "pod1…" page sharing its tariff code.
        /// </summary>
        protected override void afterDeleteTab(TabItem ti)
        {
            PanelMul p = getMainElementOfTabItemAsPanel(ti);
            if (p.TagName == TAG_PRIL_1)
            {
                string kodTarifa = p.findTextBoxValueTrimmed(ID_TARIF_PLAT);
                var lstPod = getPodrazdelsByKodTarifa(kodTarifa);
                for (int i = 0; i < lstPod.Count; i++)
                {
                    this.deleteTabByElement(lstPod[i]);
                }
            }
            else
                base.afterDeleteTab(ti);
        }
        /// <summary>
        /// Blocks deleting a "pod14" page when it is the only "pod14" left with its tariff code.
        /// </summary>
        protected override string isRazdelCanBeDeleted(PanelMul pm,PanelMul[] razdels)
        {
            if (pm.Id == "pod14")
            {
                string kodTarifa = getKodTarifa(pm);
                List<PanelMul> lstPod = getPodrazdelsByKodTarifa(kodTarifa);
                List<PanelMul> lstPod14 = new List<PanelMul>(lstPod.Where((PanelMul a)=>a.Id=="pod14"));
                if (lstPod14.Count == 1) return "Нельзя удалить последний множественный раздел с таким кодом тарифа плательщика";
                else return null;
            }
            return base.isRazdelCanBeDeleted(pm,razdels);
        }
        protected override string getOtchestvo()
        {
            return "* наименование обособленного подразделения указывается при наличии\r\n** отчество указывается при наличии (относится ко всем листам документа)";
        }

        protected override string TAG_NPFL
        {
            get { return "НПИП"; }
        }
        protected override string getHashtagForKbk() { return "rsv"; } 
    }
}
