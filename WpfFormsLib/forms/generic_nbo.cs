using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A tax (FNS) form. It writes Файл[@ИдФайл,@ВерсПрог,@ВерсФорм]/Документ with the document
    /// attributes, СвНП with НПЮЛ or the individual's element, Подписант, then the pages after the
    /// first inside the main node getMainNodeName(). The first page holds the requisites: the panel
    /// "атрибы дока" (attributes of Документ), the panels tagged НПЮЛ and TAG_NPFL, the panel
    /// "Подписант". The file is named by ИдФайл: prefix_Taxcode1_Taxcode2_INNKPP_date_guid.
    /// </summary>
    public abstract class generic_nbo : FormProcGeneric
    {
        protected const string ID_DOC_ATRIBS = "атрибы дока";
        protected const string ID_PODPISANT = "Подписант";
        protected const string TAG_NPUL = "НПЮЛ";

        /// <summary>Makes ИдФайл and the names of the files beside it unique.</summary>
        protected string guid = Guid.NewGuid().ToString().ToUpper();

        /// <summary>The document's form code, from the layout's root.</summary>
        public virtual string Knd
        {
            get { return doc1.DocumentElement.GetAttribute("knd"); }
        }

        protected abstract string getVersForm();

        protected abstract string getFilePrefix();

        /// <summary>The element of an individual taxpayer.</summary>
        protected virtual string TAG_NPFL
        {
            get { return "НПФЛ"; }
        }

        protected virtual string getInnFlAtribName()
        {
            return "ИННФЛ";
        }

        /// <summary>The panel of the individual taxpayer's name in the TAG_NPFL panel; ФИО by default.</summary>
        protected virtual string getFioTag()
        {
            return "ФИО";
        }

        /// <summary>The element of the individual taxpayer's name in the file's TAG_NPFL element; ФИО by default.</summary>
        protected virtual string getFioTagName_In_INNFL_TAG()
        {
            return "ФИО";
        }

        /// <summary>The element the pages after the first are written into; none by default.</summary>
        protected virtual string getMainNodeName()
        {
            return null;
        }

        protected virtual bool isNeedsMainTag()
        {
            return getMainNodeName() != null;
        }

        public string getInn()
        {
            return abn.Inn;
        }

        public string getKpp()
        {
            return abn.getKppIfUl();
        }

        protected string getTaxCode1()
        {
            return abn.Taxcode1;
        }

        protected string getTaxCode2()
        {
            return abn.Taxcode2Anyway;
        }

        public string getVersForm1()
        {
            return getVersForm();
        }

        public static string getDateTimeSimple()
        {
            return DateTime.Now.ToString("yyyyMMdd");
        }

        protected virtual string getIdFile()
        {
            return getFilePrefix() + "_" + getTaxCode1() + "_" + getTaxCode2() + "_" + getInn() + getKpp()
                + "_" + getDateTimeSimple() + "_" + guid;
        }

        public override string getFilename()
        {
            return getIdFile() + ".xml";
        }

        #region references

        /// <summary>The reference lists of the document's codes: "periods" (Период) and "po_mestu" (ПоМесту).</summary>
        protected override void loadReferences()
        {
            base.loadReferences();
            mapRefsLocal["periods"] = getRefContentPeriods();
            mapRefsLocal["po_mestu"] = getRefContentPoMestu();
        }

        /// <summary>The codes of Период: the quarters' and those at a reorganisation.</summary>
        protected virtual string getRefContentPeriods()
        {
            return getPerContKvart() + "\r\n" + getRefContentPeriodsReorg();
        }

        /// <summary>The period codes of the quarters, by the number of the quarter; the last one is the year's.</summary>
        protected virtual string getPerContKvart()
        {
            return "21-первый квартал\r\n31-полугодие\r\n33-девять месяцев\r\n34-календарный год";
        }

        protected virtual string getRefContentPeriodsReorg()
        {
            return "51-первый квартал при реорганизации (ликвидации) организации\r\n"
                + "52-полугодие при реорганизации (ликвидации) организации\r\n"
                + "53-девять месяцев при реорганизации (ликвидации) организации\r\n"
                + "90-последний налоговый период при реорганизации (ликвидации) организации";
        }

        /// <summary>The codes of ПоМесту, where the document is filed.</summary>
        protected virtual string getRefContentPoMestu()
        {
            return "213-по месту учета в качестве крупнейшего налогоплательщика\r\n"
                + "214-по месту нахождения российской организации\r\n"
                + "120-по месту жительства индивидуального предпринимателя";
        }

        /// <summary>The code of Период for the form's period: the quarter's, or the last one for a year.</summary>
        public string getPeriodCode()
        {
            string[] lines = getRefStringFromFreeStrings(getPerContKvart()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            PeriodItem p = FormInfo.PeriodOnForm.Period;
            int i = p.Cat == PerCat.Kvart ? p.Num - 1 : p.Cat == PerCat.Year ? lines.Length - 1 : -1;
            return i < 0 || i >= lines.Length ? "" : splitReferenceLine(lines[i])[0];
        }

        #endregion

        #region abonent

        /// <summary>The taxpayer's panel: НПЮЛ for an organisation, TAG_NPFL for an individual.</summary>
        protected string getNpTag()
        {
            return abn.isUl() ? TAG_NPUL : TAG_NPFL;
        }

        protected override void setAbonentInfo()
        {
            PanelMul np = findFirstPanelMulByTagname(pageFirst, getNpTag());
            PanelMul other = findFirstPanelMulByTagname(pageFirst, abn.isUl() ? TAG_NPFL : TAG_NPUL);
            if (other != null)
            {
                other.Pass = true;
                other.Visibility = Visibility.Collapsed;
            }
            if (np != null)
            {
                if (abn.isUl())
                {
                    np.setValueToTextBoxByTagName("НаимОрг", abn.NaimOrg);
                    np.setValueToTextBoxByTagName("ИННЮЛ", abn.Inn);
                    np.setValueToTextBoxByTagName("КПП", abn.Kpp);
                }
                else
                {
                    np.setValueToTextBoxByTagName(getInnFlAtribName(), abn.Inn);
                    PanelMul fio = np.findPanelByTagName(getFioTag()) ?? np;
                    fio.setValueToTextBoxByTagName("Фамилия", abn.Fam);
                    fio.setValueToTextBoxByTagName("Имя", abn.Ima);
                    fio.setValueToTextBoxByTagName("Отчество", abn.Otch);
                }
            }
            setCustomValueFree(pageFirst, "КодНО", abn.Taxcode2Anyway);
            setCustomValueFree(pageFirst, "Тлф", abn.Phone);
            setCustomValueFree(pageFirst, "НомКорр", FormInfo.Corr.ToString());
            setActualPeriod();
            setFioPodpisanta();
        }

        /// <summary>The reporting year into the field ОтчетГод, the period's code into Период.</summary>
        public virtual void setActualPeriod()
        {
            setCustomValueFree(pageFirst, "ОтчетГод", FormInfo.PeriodOnForm.Year.ToString());
            setCustomValueFree(pageFirst, "Период", getPeriodCode());
        }

        /// <summary>The form's note on the signer's patronymic ("* отчество при наличии"), the tip of its field; none by default.</summary>
        protected virtual string getOtchestvo()
        {
            return null;
        }

        /// <summary>Fills the panel Подписант: ПрПодп, ФИО and СвПред, which is written only for a representative.</summary>
        protected override void setFioPodpisanta()
        {
            PanelMul p = findFirstPanelMulById(pageFirst, ID_PODPISANT);
            if (p == null) return;
            PODPISANT s = getPodpisantData();
            p.setValueToTextBoxByTagName("ПрПодп", abn.isUP ? "2" : "1");
            PanelMul fio = p.findPanelByTagName("ФИО");
            if (fio != null)
            {
                fio.setValueToTextBoxByTagName("Фамилия", s.f);
                fio.setValueToTextBoxByTagName("Имя", s.i);
                fio.setValueToTextBoxByTagName("Отчество", s.o);
                TextBox1 otch = fio.findTextBoxByTagName("Отчество");
                if (otch != null && !string.IsNullOrEmpty(getOtchestvo())) otch.ToolTip = getOtchestvo();
            }
            PanelMul pred = p.findPanelByTagName("СвПред");
            if (pred != null)
            {
                pred.Pass = !abn.isUP;
                pred.setValueToTextBoxByTagName("НаимДок", s.doc);
                pred.setValueToTextBoxByTagName("НаимОрг", s.org);
            }
        }

        #endregion

        #region write

        public override void writeRootAttribs(XmlTextWriter w)
        {
            attr(w, "ИдФайл", getIdFile());
            attr(w, "ВерсПрог", getVersProg());
            attr(w, "ВерсФорм", getVersForm());
        }

        protected override bool isPageFirstWrittenByInfo()
        {
            return true;
        }

        /// <summary>Документ with its attributes, СвНП, Подписант, then the main node is opened.</summary>
        public override void beginInfo(XmlTextWriter w)
        {
            start(w, "Документ");
            writeAttrFoundedById(w, "ДатаДок1");
            processAtribsOnlyFirstPanelById(ID_DOC_ATRIBS, w);
            writeExtraDocAtribs(w);
            writeSvNp(w);
            PanelMul p = findFirstPanelMulById(pageFirst, ID_PODPISANT);
            if (p != null) p.procTags(w, this, sbResLog);
            if (isNeedsMainTag()) start(w, getMainNodeName());
        }

        public override void endInfo(XmlTextWriter w)
        {
            if (isNeedsMainTag()) end(w);
            end(w);
        }

        /// <summary>The attribute КНД of Документ.</summary>
        protected virtual void writeExtraDocAtribs(XmlTextWriter w)
        {
            attr(w, "КНД", Knd);
        }

        /// <summary>СвНП: its own attributes, then the taxpayer's panel.</summary>
        protected void writeSvNp(XmlTextWriter w)
        {
            start(w, "СвНП");
            writeExtraAtribsForSvNp(w);
            writePhone(w);
            writePanelByTagName(pageFirst, getNpTag(), w);
            end(w);
        }

        protected virtual void writeExtraAtribsForSvNp(XmlTextWriter w)
        {
        }

        /// <summary>The attribute Тлф of СвНП, from the field with that Id.</summary>
        protected virtual void writePhone(XmlTextWriter w)
        {
            writeAttrFoundedById(pageFirst, w, "Тлф");
        }

        #endregion

        #region check

        public override List<ErrorItem> check()
        {
            List<ErrorItem> res = base.check();
            checkPodpisant(res);
            return res;
        }

        /// <summary>The signer's surname and name are given.</summary>
        protected virtual void checkPodpisant(List<ErrorItem> a)
        {
            PanelMul p = findFirstPanelMulById(pageFirst, ID_PODPISANT);
            PanelMul fio = p == null ? null : p.findPanelByTagName("ФИО");
            if (fio == null || fio.Pass) return;
            foreach (string tag in new[] { "Фамилия", "Имя" })
            {
                TextBox1 tb = fio.findTextBoxByTagName(tag);
                if (tb != null && tb.IsEmpty) addError(a, tb, "Не указано у подписанта:", tag);
            }
        }

        #endregion

        #region read

        /// <summary>Besides the root, ИдФайл must start with the form's prefix and ВерсФорм be the form's version.</summary>
        public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc)
        {
            List<ImportCheckItem> res = base.checkImportingFormat(doc);
            if (res.Count > 0) return res;
            if (!doc.DocumentElement.GetAttribute("ИдФайл").StartsWith(getFilePrefix() + "_"))
                res.Add(new ImportCheckItem("ИдФайл", getFilePrefix() + "_..."));
            if (doc.DocumentElement.GetAttribute("ВерсФорм") != getVersForm())
                res.Add(new ImportCheckItem("ВерсФорм", getVersForm()));
            return res;
        }

        /// <summary>The taxpayer of Документ/СвНП.</summary>
        public override Abonent readAbonentDataFromXml(XmlDocument doc)
        {
            Abonent a = new Abonent();
            XmlElement ul = doc.DocumentElement.SelectSingleNode("Документ/СвНП/" + TAG_NPUL) as XmlElement;
            XmlElement fl = doc.DocumentElement.SelectSingleNode("Документ/СвНП/" + TAG_NPFL) as XmlElement;
            if (ul != null)
            {
                a.Inn = ul.GetAttribute("ИННЮЛ");
                a.Kpp = ul.GetAttribute("КПП");
                a.NaimOrg = ul.GetAttribute("НаимОрг");
            }
            else if (fl != null)
            {
                a.Inn = fl.GetAttribute(getInnFlAtribName());
                XmlElement fio = fl.SelectSingleNode(getFioTagName_In_INNFL_TAG()) as XmlElement;
                if (fio != null)
                {
                    a.Fam = fio.GetAttribute("Фамилия");
                    a.Ima = fio.GetAttribute("Имя");
                    a.Otch = fio.GetAttribute("Отчество");
                    a.NaimOrg = (a.Fam + " " + a.Ima + " " + a.Otch).Trim();
                }
            }
            return a;
        }

        /// <summary>
        /// The first page from Документ (its attributes, СвНП, Подписант), the other pages from
        /// the main node.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            XmlNode docNode = doc.DocumentElement.SelectSingleNode("Документ");
            if (docNode == null) return;
            setValuesToPanelWithStates(findFirstPanelMulById(pageFirst, ID_DOC_ATRIBS), docNode);
            xmlSetVal(pageFirst, docNode, "ДатаДок", "ДатаДок1", true);
            XmlNode svNp = docNode.SelectSingleNode("СвНП");
            if (svNp != null)
            {
                setValuesToPanelWithStatesFull(findFirstPanelMulByTagname(pageFirst, getNpTag()), svNp.SelectSingleNode(getNpTag()));
                xmlSetVal(pageFirst, svNp, "Тлф", "Тлф", false);
            }
            loadPodpisant(docNode);
            XmlNode main = isNeedsMainTag() ? docNode.SelectSingleNode(getMainNodeName()) : docNode;
            List<PanelMul> pages = getPages();
            pages.Remove(pageFirst as PanelMul);
            loadPanels(pages, main);
            if (!IsDatabaseSaveLoad)
            {
                List<string> tags = getListTagsToClearAC();
                foreach (PanelMul p in getPanelsUnder(tab1))
                    foreach (IEditableAtrib a in p.getOwnAtribs())
                        if (a is TextBox1 tb && tags.Contains(a.TagName)) tb.AC = false;
            }
        }

        /// <summary>Prepares a filing that is to be loaded as the start of a new one.</summary>
        public virtual void correctBeforeCloneIfNeeded(XmlDocument doc)
        {
        }

        /// <summary>
        /// The tags of the fields the program fills that keep a loaded file's value: the
        /// taxpayer's requisites.
        /// </summary>
        protected virtual List<string> getListTagsToClearAC()
        {
            return new List<string> { "НаимОрг", "ИННЮЛ", "КПП", getInnFlAtribName(), "Тлф" };
        }

        protected virtual void loadPodpisant(XmlNode docNode)
        {
            setValuesToPanelWithStatesFull(findFirstPanelMulById(pageFirst, ID_PODPISANT), docNode.SelectSingleNode("Подписант"));
        }

        #endregion
    }
}
