/*
 * Fills, numbers, validates and names one XML form built as a tree of panels. `init` creates a
 * per-instance GUID and placeholder entries in `mapCalced`. `calcBefore` and
 * `beforeAllInNabivalka` replace those entries with a file identifier built from title-panel
 * values and the abonent. `createRes1` copies that identifier into the document before the base
 * class writes it, and `getFilename` returns the matching name. `setAbonentInfo` fills the title
 * from `abn`, `controlManual` appends form-specific checks, and `getAbonent` reads an abonent back
 * from loaded XML, setting `hasNoInn`, which `compareAbonents` later consults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using System.IO;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows.Documents;
using CommonWpfLib;
using CommonLib;
using WpfFormsLib;

namespace WpfFormsRes.forms.fns.on.kontr.kontr503
{
    public class UtUvknrsd503: proc2018_hierar, IPodpisantFio, I_Nbo
    {
        /// <summary>
        /// Set once in init, so every identifier this instance produces ends in the same GUID; only
        /// the date part and the title values can change between recalculations.
        /// </summary>
        private string guid;
        /// <summary>
        /// Set by getAbonent when a loaded НПФЛ node has no ИННФЛ child; while true,
        /// compareAbonents accepts any pair without the base comparison.
        /// </summary>
        private bool hasNoInn = false;
        /// <summary>
        /// These tag names serve both as panel tag lookups in setAbonentInfo and as XML element
        /// names in getNodeNpUl and getAbonent.
        /// </summary>
        protected const string TAG_NPFL = "НПФЛ";
        protected const string TAG_NPUL = "НПЮЛ";

        public override void init(XmlDocument doc)
        {
            base.init(doc);
            guid = Guid.NewGuid().ToString();
            // Seeds both keys so createRes1 and getFilename can read them before the real
            // identifier exists; calcBefore and beforeAllInNabivalka overwrite them through the
            // indexer.
            mapCalced.Add("ИдФайл", "1");
            mapCalced.Add("ИмяФайла", "2");
            var formFirst = getFirstPanel();
            formFirst.setAtrValueByTag("ДатаДок", DateTime.Now.ToShortDateString());
        }

        protected override void calcBefore()
        {
            base.calcBefore();
            string idf = getIdFile2018();
            mapCalced["ИдФайл"] = idf;
            mapCalced["ИмяФайла"] = idf + ".xml";

            // Index 0 of tree1 is skipped; every later top-level item gets its own index as
            // НомПорСд, so the third item (index 2) receives "2".
            for (int i = 1; i < tree1.Items.Count; i++)
            {
                TreeViewItem item = tree1.Items[i] as TreeViewItem;
                PanelTreeViewItem hItem = item.Header as PanelTreeViewItem;
                hItem.Hierar.Light.setAtrValueByTagIfAC("НомПорСд", i.ToString());
            }
        }

        public override void beforeAllInNabivalka()
        {
            base.beforeAllInNabivalka();
            // Same computation as in calcBefore, so the identifier and file name reflect the
            // current title values when nabivalka runs.
            string idf = getIdFile2018();
            mapCalced["ИдФайл"] = idf;
            mapCalced["ИмяФайла"] = idf + ".xml";
        }

        public override void createRes1(System.IO.Stream targetStream, bool isPreview)
        {
            // If neither calcBefore nor beforeAllInNabivalka has run, this is still the
            // placeholder "1" seeded in init.
            string idFile = mapCalced["ИдФайл"];
            // The same identifier goes into all three attributes, and this must happen before
            // base.createRes1 so the written output contains them.
            hierarMain.Light.setAtrValueByTag("ИдФайлПерв", idFile);
            hierarMain.Light.setAtrValueByTag("ИдФайлИсх", idFile);
            hierarMain.Light.setAtrValueByTag("ИдФайл", idFile);
            base.createRes1(targetStream, isPreview);
        }

        protected override void setAbonentInfo()
        {
            // "2" marks a representative signer (abn.isUP), "1" otherwise; the same code selects
            // the PODPISANT record and is written into ПрПодп.
            var prPodp = abn.isUP ? "2" : "1";
            FormProcGeneric.PODPISANT podp = getPodpisantInfo(prPodp);
            var lfirst = getFirstPanel();
            lfirst.setAtrValueByTagIfAC("ОтчетГод", this.FormInfo.PeriodOnForm.Year.ToString());
            // КодНО takes Taxcode1 when the abonent has the same tax code, otherwise Taxcode2.
            var Код = abn.IsSameTaxcode ? abn.Taxcode1 : abn.Taxcode2;
            lfirst.setAtrValueByTagIfAC("КодНО", Код);

            var lPodpisant = lfirst.getPanelOwnByTagName("Подписант");
            lPodpisant.setAtrValueByTagIfAC("ПрПодп", prPodp);
            var lPodpFio = lPodpisant.getPanelOwnByTagName("ФИО");
            var lSvPred = lPodpisant.getPanelOwnByTagName("СвПред");
            // setPodpFio looks up the Подписант panels again by itself and already writes НаимДок
            // and НаимОрг, which the next two lines then set once more.
            setPodpFio(podp);
            lSvPred.setAtrValueByTagIfAC("НаимДок", podp.doc);
            lSvPred.setAtrValueByTagIfAC("НаимОрг", podp.org);

            var lSvNP = lfirst.getPanelOwnByTagName("СвНП");
            lSvNP.setAtrValueByTagIfAC("Тлф", abn.Phone);
            // For a legal entity, ИННЮЛ and КПП are set on the title panel itself and only НаимОрг
            // inside НПЮЛ; nothing is set when the НПЮЛ panel is absent.
            if (abn.isUl())
            {
                var lf = getFirstPanel();
                PanelLight lNPUL = lSvNP.getPanelOwnByTagName(TAG_NPUL);
                if (lNPUL != null)
                {
                    lf.setAtrValueByTagIfAC("ИННЮЛ", abn.Inn);
                    lf.setAtrValueByTagIfAC("КПП", abn.Kpp);
                    lNPUL.setAtrValueByTagIfAC("НаимОрг", abn.NaimOrg);
                }
            }
            else
            {
                var lNPFL = lSvNP.getPanelOwnByTagName(TAG_NPFL);
                if (lNPFL != null)
                {
                    var lf = getFirstPanel();
                    // The INN panel is found by path from the title, while the name fields come
                    // from the ФИО panel under НПФЛ.
                    var lInnFl = lf.getPanelByXpath("СвНП/НПФЛ/ИННФЛ");
                    if (lInnFl != null)
                    {
                        lInnFl.setAtrValueByTagIfAC("ИНН", abn.Inn);
                    }
                    PanelLight lFioFl = lNPFL.getPanelOwnByTagName("ФИО");
                    lFioFl.setAtrValueByTagIfAC("Фамилия", abn.Fam);
                    lFioFl.setAtrValueByTagIfAC("Имя", abn.Ima);
                    lFioFl.setAtrValueByTagIfAC("Отчество", abn.Otch);
                }
            }

            var lTitul = getFirstPanel();
            var corr = FormInfo.Corr.ToString();
            // The correction number comes from FormInfo, not from the abonent.
            lTitul.setAtrValueByTagIfAC("НомКорр", corr);
        }

        /// <summary>
        /// Fills the signer's name, document and organisation from a PODPISANT record into the
        /// panel lights of the title's Подписант block.
        /// </summary>
        private void setPodpFio(FormProcGeneric.PODPISANT p)
        {
            var l = getFirstPanel().getPanelOwnByTagName("Подписант");
            var lFio = l.getPanelOwnByTagName("ФИО");
            var lSvPred = l.getPanelOwnByTagName("СвПред");

            lFio.setAtrValueByTagIfAC("Фамилия", p.f);
            lFio.setAtrValueByTagIfAC("Имя", p.i);
            lFio.setAtrValueByTagIfAC("Отчество", p.o);
            lSvPred.setAtrValueByTagIfAC("НаимДок", p.doc);
            lSvPred.setAtrValueByTagIfAC("НаимОрг", p.org);
        }

        //для скриптов
        public void setPodpFio(string f, string i, string o, bool resetAC = false)
        {
            // Works on the current PanelMul and its text boxes rather than on panel lights, taking
            // the first match of Подписант/ФИО.
            PanelMul mul = getCurrentPanelMul();
            var lFio = mul.getElementByXpath("Подписант/ФИО", this);
            PanelMul mulFio = ((List<PanelMul>)lFio)[0];
            TextBox1 fam = mulFio.findTextBoxByTagName("Фамилия");
            TextBox1 name = mulFio.findTextBoxByTagName("Имя");
            TextBox1 otch = mulFio.findTextBoxByTagName("Отчество");
            fam.Text = f;
            name.Text = i;
            otch.Text = o;
            // AC is cleared on all three boxes after the text is set.
            fam.AC = name.AC = otch.AC = false;
        }

        public override string getFilename()
        {
            // Before any calculation this returns the placeholder "2" seeded in init.
            return mapCalced["ИмяФайла"];
        }

        public void setNaimOrg(string nm)
        {
            PanelMul mul = getCurrentPanelMul();
            // Takes the first НПЮЛ element of the current panel set; the box here is looked up by
            // Id, not by tag name as in setPodpFio.
            var la = mul.getElementByXpath("СвНП/НПЮЛ", this);
            PanelMul ul = ((List<PanelMul>)la)[0];
            TextBox1 tb = ul.findTextBoxById("НаимОрг");
            tb.AC = false;
            tb.Text = nm;
        }

        public void setTaxCode(string tax)
        {
            PanelMul mul = getCurrentPanelMul();
            TextBox1 tb = mul.findTextBoxById("КодНО");
            tb.AC = false;
            tb.Text = tax;
        }

        protected override void setRefButtEnability(TextBox1 tb1, Button b)
        {
            base.setRefButtEnability(tb1, b);
            // The Фамилия button is enabled only for a non-representative signer, the Имя and
            // Отчество buttons are always disabled, and every other box keeps the state the base
            // class set.
            if (tb1.Id == "Фамилия") { b.IsEnabled = !abn.isUP; }
            else if (tb1.Id == "Имя" || tb1.Id == "Отчество") { b.IsEnabled = false; }
        }

        protected override void controlManual(List<PanelError> a)
        {
            // Base checks run first; the two form-specific passes append to the same list
            // afterwards.
            base.controlManual(a);
            checkInnfl_SvedFl(a);
            checkVkladkas(a);
        }

        /// <summary>
        /// Enforces that exactly one of СвФЛ or ИННФЛ is filled for a participant: both filled
        /// gives the "может быть заполнен" error, both blank gives the "должны быть заполнены"
        /// error.
        /// </summary>
        private void checkInnfl_SvedFl_R3(PanelLight light, List<PanelError> res)
        {
            var lSvFl = light.getPanelByXpath("СвФЛ");
            string fio = lSvFl.getFullText();
            var innFl = light.getPanelByXpath("ИННФЛ");
            var innAtr = innFl.getAtribByTagname("ИНН");
            string inn = innFl.getFullText();

            //3.1
            if (!string.IsNullOrWhiteSpace(fio) && !string.IsNullOrWhiteSpace(inn))
            {
                PanelError err = PanelError.createForTreeView(light, "может быть заполнен", innAtr, "или", lSvFl);
                res.Add(err);
            }


            //3.2
            if (string.IsNullOrWhiteSpace(fio) && string.IsNullOrWhiteSpace(inn))
            {
                res.Add(PanelError.createForTreeView(light, innAtr, "или", lSvFl, "должны быть заполнены"));
            }
        }

        //2018-197
        protected virtual string getInfo131_140()
        {
            // Virtual so a derived form can change how the second block is named inside the
            // check122_131 message.
            return "любым полем с кодами 131 - 140 блока";
        }

        private void check122_131(PanelLight light, List<PanelError> res)
        {
            // RefErrDescr is reassigned on every run, giving the two blocks the references "3.2"
            // and "3.3".
            var lOsn105_14 = light.getPanelByXpath("ОснКонтрСд/Осн105.14");
            var lOsnRF = light.getPanelByXpath("ОснКонтрСд/ОснРФ105.14");
            lOsn105_14.RefErrDescr = "3.2";
            lOsnRF.RefErrDescr = "3.3";
            string s1 = lOsn105_14.getAtribValueByTagname("Осн122");
            string s2 = lOsn105_14.getAtribValueByTagname("Осн123");
            // Joining the two values lets one Contains("1") cover both fields, e.g. "0" and "1"
            // give "01", which matches.
            string sOsn = s1 + s2;
            string sOsnOtherCountry = lOsnRF.getFullText();
            //добавляем строки такие, чтобы можно было использовать Contains()
            if (sOsn.Contains("1") && sOsnOtherCountry.Contains("1"))
            { //2 error
                var er = PanelError.createForTreeView(light, "Одновременное заполнение цифрой «1» любого из полей с кодами 122 - 123 блока", lOsn105_14,
                        getInfo131_140(), lOsnRF, "не допускается");
                // Reported as a warning, not an error.
                er.ErrType = ErrorType.warning;
                res.Add(er);
            }
        }

        private void checkVkladkas(List<PanelError> res)
        {
            // procVkladkas hands each panel light to this callback, and checks are chosen by tag
            // name.
            procVkladkas((light) =>
            {
                // Excluded СвФЛУчаст panels are skipped, whereas СвКонтрСд panels are checked
                // whether excluded or not.
                if (light.TagName == "СвФЛУчаст" && !light.Excluded)
                {
                    checkInnfl_SvedFl_R3(light, res);
                }

                if (light.TagName == "СвКонтрСд")
                {
                    check122_131(light, res);
                    checkНомерДругогоУчастникаСделки(light, res);
                }
            });
        }

        /// <summary>
        /// Warns when a participant number in НомУчСд under СвПредмСдН matches no sibling
        /// СвОргУчаст or СвФЛУчаст. Excluded participants and blank numbers are left out of the
        /// known set, and blank references and excluded subjects are never checked.
        /// </summary>
        protected virtual void checkНомерДругогоУчастникаСделки(PanelLight light, List<PanelError> res)
        {
            // Numbers are compared as exact strings, so a reference "01" does not match a
            // participant numbered "1".
            List<string> nums = new List<string>();
            foreach (PanelHierar hchild in light.ParentHierar.listChildHierarhs)
            {
                if (hchild.TagName == "СвОргУчаст" || hchild.TagName == "СвФЛУчаст")
                {
                    if (hchild.Light.Excluded) continue;
                    string nom = hchild.Light.getAtribValueByTagname("НомПорСд");
                    if (string.IsNullOrWhiteSpace(nom) || nums.Contains(nom)) continue;
                    nums.Add(nom);
                }
            }
            // Second pass over the same siblings; only non-excluded СвПредмСдН blocks are checked,
            // one НомУчСд per child.
            foreach (PanelHierar hchild in light.ParentHierar.listChildHierarhs)
            {
                if (hchild.TagName == "СвПредмСдН" && !hchild.Light.Excluded)
                {
                    foreach (PanelHierar hgrand in hchild.listChildHierarhs)
                    {
                        PanelAtrib pa = hgrand.Light.getAtribByTagname("НомУчСд");
                        string nomus = pa.Value;
                        if (string.IsNullOrWhiteSpace(nomus)) continue;
                        if (!nums.Contains(nomus))
                        {
                            PanelError er = PanelError.createForTreeView(hgrand.Light,"Не найден раздел 2 или 3, в котором был бы указан порядковый номер участника сделки, равный полю", pa);
                            er.ErrType = ErrorType.warning;
                            res.Add(er);
                        }
                    }
                }
            }
        }

        private void checkInnfl_SvedFl(List<PanelError> res)
        {
            // Runs only when the taxpayer is not a legal entity and applies the same one-of rule
            // as checkInnfl_SvedFl_R3 to the title, plus the ПоМесту rule.
            if (!abn.isUl())
            {
                var lf = getFirstPanel();
                var lNPFL = lf.getPanelByXpath("СвНП/НПФЛ/СвФЛ");
                string fio = lNPFL.getFullText();
                var innFl = lf.getPanelByXpath("СвНП/НПФЛ/ИННФЛ");
                var innAtr = innFl.getAtribByTagname("ИНН");
                string inn = innFl.getFullText();

                //3.1
                if (!string.IsNullOrWhiteSpace(fio) && !string.IsNullOrWhiteSpace(inn))
                {
                    PanelError err = PanelError.createForTreeView(lf, "может быть заполнен", innAtr, "или", lNPFL);
                    res.Add(err);
                }

                var lpm = lf.getAtribByTagname("ПоМесту");
                // E.g. ПоМесту "125" with a blank ИНН raises this error, and if СвФЛ is blank too,
                // the 3.2 error below is added as well.
                if ((lpm.Value == "120" || lpm.Value == "125" || lpm.Value == "126") && string.IsNullOrWhiteSpace(inn))
                {
                    var era = PanelError.createForTreeView(lf, "при значениях 120,125,126 элемента", lpm, "элемент", innAtr, "обязателен, а", lNPFL, "должен быть пустым");
                    res.Add(era);
                }

                //3.2
                if (string.IsNullOrWhiteSpace(fio) && string.IsNullOrWhiteSpace(inn))
                {
                    res.Add(PanelError.createForTreeView(lf, innAtr, "или", lNPFL, "должны быть заполнены"));
                }
            }
        }

        private string getInnFromTitle()
        {
            // Returns ИННЮЛ from the title for a legal entity, otherwise ИНН from the
            // СвНП/НПФЛ/ИННФЛ panel.
            var lSvNP = getFirstPanel().getPanelOwnByTagName("СвНП");
            if (abn.isUl())
            {
                var f = getFirstPanel();
                return f.getAtribValueByTagname("ИННЮЛ");
            }
            else
            {
                var lFLtit = getFirstPanel();
                var l = lFLtit.getPanelByXpath("СвНП/НПФЛ/ИННФЛ");
                return l.getAtribValueByTagname("ИНН");
            }
        }

        private string getIdFile2018()
        {
            // Builds UT_UVKNRSD_{tax}_{titleTaxcode}_{INN}{KPP}_{yyyyMMdd}_{guid}; INN and KPP are
            // joined with no separator, so an empty KPP leaves just the INN there.
            string inn = getInn();
            string kpp = getKpp();
            string tax;
            string taxtitul = getTaxcodeFromTitul();
            // With the same tax code both tax segments come from the title's КодНО; otherwise the
            // first uses abn.Taxcode1.
            if (abn.IsSameTaxcode)
            {
                tax = taxtitul;
            }
            else tax = abn.Taxcode1;
            return String.Format("{0}_{1}_{2}_{3}{4}_{5}_{6}",
                "UT_UVKNRSD",
                tax,
                taxtitul,
                inn,
                kpp,
                DateTime.Now.ToString("yyyyMMdd"),
                guid
            );
        }

        public string getInn()
        {
            string inn = getInnFromTitle();
            // A representative's INN replaces the title INN.
            if (abn.isUP) { inn = abn.PredstInn; }
            return inn;
        }

        public string getKpp()
        {
            string ret;
            // A representative contributes PredstKpp only when it is itself a legal entity,
            // otherwise an empty KPP.
            if (abn.isUP)
            {
                ret = abn.PredstKpp;
                if (!abn.isPredstUL) ret = "";
            }
            else
            {
                // A non-legal-entity taxpayer has no KPP; a legal entity takes КПП from the title
                // unless isHeadInsteadObosobka, in which case abn.Kpp is used.
                if (!abn.isUl())
                {
                    return "";
                }
                ret = getKppFromForm();
                if (isHeadInsteadObosobka)
                {
                    if (abn.isUl()) ret = abn.Kpp;
                    else ret = "";
                }
            }
            return ret;
        }

        private string getKppFromForm()
        {
            var lnp = getFirstPanel().getPanelOwnByTagName("СвНП");
            var l = getFirstPanel();
            return l.getAtribValueByTagname("КПП");
        }

        private string getTaxcodeFromTitul()
        {
            var titul = getFirstPanel();
            return titul.getAtribValueByTagname("КодНО");
        }

        public override Abonent readAbonentDataFromXml2018(XmlDocument doc, XmlDocument docTempl)
        {
            // The template document is not used; the abonent comes from the loaded document only.
            return getAbonent(doc);
        }

        private XmlNode getNodeNpUl(XmlDocument doc)
        {
            // Looks under Документ/СвНП of the root, preferring НПЮЛ over НПФЛ, and returns null
            // when neither exists.
            XmlNode rootNode = doc.DocumentElement.SelectSingleNode("Документ");
            XmlNode node = rootNode.SelectSingleNode("СвНП");
            XmlNode np = node.SelectSingleNode(TAG_NPUL);
            if (np != null) { return np; }
            return node.SelectSingleNode(TAG_NPFL);
        }

        protected Abonent getAbonent(XmlDocument doc)
        {
            // Reset on every call so a flag from an earlier load does not carry over.
            hasNoInn = false;
            Abonent ab = new Abonent();
            XmlNode nodeNpUl = getNodeNpUl(doc);
            if (nodeNpUl == null) throw new Exception("Не найден подходящий узел для загрузки данных абонента");
            if (nodeNpUl.Name == TAG_NPUL)
            {
                // For a legal entity the INN, KPP and name are read as attributes of НПЮЛ.
                ab.Inn = XmlUtils.ReadAttr(nodeNpUl, "ИННЮЛ");
                ab.Kpp = XmlUtils.ReadAttr(nodeNpUl, "КПП");
                ab.NaimOrg = XmlUtils.ReadAttr(nodeNpUl, "НаимОрг");
            }
            else if (nodeNpUl.Name == TAG_NPFL)
            {
                // For an individual only the INN is read, as the text of the ИННФЛ element; a
                // missing element sets hasNoInn instead.
                XmlNode nodeInnfl = nodeNpUl.SelectSingleNode("ИННФЛ");
                if (nodeInnfl == null)
                {
                    hasNoInn = true;
                }
                else
                {
                    ab.Inn = nodeInnfl.InnerText;
                }
            }
            else throw new Exception("Неизвестный тег: " + nodeNpUl.Name);
            return ab;
        }

        public override bool compareAbonents(Abonent ab2, Abonent abCurr)
        {
            // A file loaded without ИННФЛ is accepted without comparing it to the current abonent.
            if (hasNoInn) return true;
            return base.compareAbonents(ab2, abCurr);
        }

        public override string getSaxonFilename()
        {
            return "1110025_5.03.xsl.saxon";
        }
    }
}
