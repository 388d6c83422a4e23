/*
 * Form handlers built on proc2018_hierar that move data between a tree of panel sections and the
 * XML documents of several FSS report and message forms. form_4fss094h writes an F4REPORT document
 * from its sections and reads one back. In database save/load mode it also stores which switchable
 * sections are excluded. For one specific quarter it takes the previous-period document from the
 * history table. FssDover converts the entrustment flag between "0"/"1" in panels and
 * "false"/"true" in XML, while fssEventLife checks that exactly one sibling event section is
 * enabled. fss_313 and its subclass fss_314 check attachment names, rebuild attachment paths after
 * import, load picked files as base64 and copy a message id from a reply file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RennefenLib.util;
using CommonWpfLib.utils;
using Microsoft.Win32;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fss
{
    /// <summary>
    /// Turns the panel tree into an F4REPORT XML document and back; the switchable sections
    /// table11, table2, table3 and table4 can be excluded, and exclusion decides whether their data
    /// is written.
    /// </summary>
    public class form_4fss094h : proc2018_hierar
    {
        /// <summary>
        /// Set to true once the history query finds no rows, so later DocPrevLoad calls on this
        /// instance return null without querying again; nothing here resets it.
        /// </summary>
        bool emptyPrev = false;

        /// <summary>
        /// Only when the form's period is year 2022, quarter 2, the previous document comes from
        /// history: the newest correction of the first form named form_4fss093, period
        /// kvartal_1-2022, for this abn. Every other period goes to the base loader.
        /// </summary>
        public override XmlDocument DocPrevLoad()
        {
            int year = FormInfo.PeriodOnForm.Year;
            int quart = FormInfo.PeriodOnForm.Period.Num;
            if (year == 2022 && quart == 2)
            {
                if (emptyPrev)
                    return null;

                string sql = string.Format("select * from history where fh_abn_id={0}  and fh_form_id in( select top (1) form_id from form where form_name='{1}') and fh_period ='kvartal_1-2022' and fh_date_delete is null",
                    abn.Id, "form_4fss093");
                List<Dictionary<string, object>> hist = FormInfo.Sql.ExecuteQuery(sql);
                // No history rows: the negative result is cached in emptyPrev and no previous
                // document is offered.
                if (hist.Count == 0)
                {
                    emptyPrev = true;
                    return null;
                }

                List<FormHistoryInfo> hhs = FormHistoryInfo.getList(hist);
                // Sorts by Corr descending so hhs[0] is the highest correction; Corr values 0, 2,
                // 1 put the entry with 2 first.
                hhs.Sort((FormHistoryInfo h1, FormHistoryInfo h2) => {
                    return h2.Corr.CompareTo(h1.Corr);
                });
                // The stored form is read by its filestore code and parsed whole before the stream
                // is disposed.
                using (Stream stream = FormInfo.readFormByFilestoreCode(hhs[0].FormCode))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    return doc;
                }
            }
            else
                return base.DocPrevLoad();
        }

        /// <summary>
        /// Builds the name REG_NUM_YEAR_NUM_MM.xml from TITLE attributes, where MM is the last
        /// month of the quarter: 1 gives 03, 2 gives 06, 3 gives 09, any other number gives 12. For
        /// example REG_NUM "R" in quarter 2 gives "R_&lt;YEAR_NUM&gt;_06.xml".
        /// </summary>
        public override string getFilename()
        {
            string mm = "12";
            int quart = FormInfo.PeriodOnForm.Period.Num;
            if (quart == 1)
                mm = "3";
            if (quart == 2)
                mm = "6";
            if (quart == 3)
                mm = "9";
            // Only the one-digit months are padded, so "3" becomes "03" and "12" is left
            // unchanged.
            if (mm.Length == 1)
                mm = "0" + mm;

            PanelLight tit = getRazdelByAbsoluteTag("TITLE");
            string reg_num = tit.getAtribValueByTagname("REG_NUM");
            string year_num = tit.getAtribValueByTagname("YEAR_NUM");

            return reg_num + "_" + year_num + "_" + mm + ".xml";
        }


        /// <summary>
        /// Dialog filter in description|pattern form, both halves the same; FssRegNom "R" gives
        /// "R_*.xml|R_*.xml".
        /// </summary>
        public override string getFilterForImportFile2018(Abonent abn1, XmlDocument doc)
        {
            return abn1.FssRegNom + "_*.xml" + "|" + abn1.FssRegNom + "_*.xml";
        }




        /// <summary>
        /// Refreshes lightMain from hierarMain, then writes the processing instruction and the
        /// F4REPORT root. After them come TITLE, F4INFO with its PAYM_ORDER rows, then the F4CALC
        /// rows from table11 and F4DOGOV rows from table2, all directly under the root.
        /// </summary>
        public override void createRes1(System.IO.Stream targetStream, bool isPreview)
        {
            List<PanelLight> listerr = new List<PanelLight>();

            lightMain = updateLightMain(hierarMain, listerr);


            using (XmlTextWriter w =
                new XmlTextWriter(targetStream, getEncoding()))
            {
                w.Formatting = Formatting.Indented;
                w.Indentation = 5;
                w.IndentChar = ' ';
                w.WriteStartDocument();

                w.WriteProcessingInstruction("F4FORM", "version=\"0.94\"");
                w.WriteStartElement("F4REPORT");
                // The default namespace is written as a plain attribute; xmlLoadFromDoc reads
                // elements through the MADPREFIX prefix from getNsm.
                w.WriteAttributeString("xmlns", "http://fz122.fss.ru");

                // Exclusion flags must go onto the root before its first child element, because
                // attributes cannot be written after child content; setRazdelExcluding reads them
                // from the same root element.
                if (IsDatabaseSaveLoad)
                {
                    foreach (string tag in switchableRazdels)
                        saveRazdelExcluding(w, tag);
                }

                w.WriteStartElement("TITLE");
                writeAtribsTitle(w);
                w.WriteEndElement();
                w.WriteStartElement("F4INFO");
                // table3 and table4 have no element of their own: their attributes are merged onto
                // F4INFO, and an excluded section adds nothing.
                writeAtribsFromRazdel(w, "F4INFO");
                writeAtribsFromRazdel(w, "table3");
                writeAtribsFromRazdel(w, "table4");

                PanelLight f4 = getRazdelByAbsoluteTag("F4INFO");
                // Each non-empty sub-panel of F4INFO becomes one PAYM_ORDER element inside F4INFO;
                // empty rows are skipped.
                f4.listPanels.ForEach((PanelLight p) =>
                {
                    if (p.IsEmptyText)
                        return;
                    w.WriteStartElement("PAYM_ORDER");
                    runAtribs(w, p);
                    w.WriteEndElement();
                });
                w.WriteEndElement();

                PanelLight pChilds = getRazdelByAbsoluteTag("table11");
                // Rows of an excluded table are left out entirely; the same check follows for
                // table2.
                if (!pChilds.Excluded)
                {
                    pChilds.listPanels.ForEach((PanelLight p) =>
                    {
                        if (p.IsEmptyText)
                            return;
                        w.WriteStartElement("F4CALC");
                        runAtribs(w, p);
                        w.WriteEndElement();
                    });
                }

                PanelLight pDogs = getRazdelByAbsoluteTag("table2");
                if (!pDogs.Excluded)
                {
                    pDogs.listPanels.ForEach((PanelLight p) =>
                    {
                        if (p.IsEmptyText)
                            return;
                        w.WriteStartElement("F4DOGOV");
                        runAtribs(w, p);
                        w.WriteEndElement();
                    });
                }


                w.WriteEndElement();

                w.WriteEndDocument();
                w.Flush();
                w.Close();
            }
        }


        /// <summary>
        /// Fixed order of switchable sections, shared by the writer (saveRazdelExcluding) and the
        /// loader (setRazdelExcluding).
        /// </summary>
        string[] switchableRazdels = "table11,table2,table3,table4".Split(',');

        /// <summary>
        /// Writes an attribute named after the section tag with bool.ToString, giving "True" or
        /// "False"; bool.Parse accepts these on load.
        /// </summary>
        private void saveRazdelExcluding(XmlTextWriter w, string tag)
        {
            PanelLight r = getRazdelByAbsoluteTag(tag);
            w.WriteAttributeString(tag, r.Excluded.ToString());
        }

        /// <summary>
        /// Switches the tree item that shows this section on or off; the header of the parent
        /// hierarchy's tree view item is taken as a PanelTreeViewItem.
        /// </summary>
        private void setVisualOn(PanelLight razd, bool on)
        {
            PanelTreeViewItem pt = razd.ParentHierar.ParentTreeViewItem.Header as PanelTreeViewItem;
            pt.turn(on);
        }

        /// <summary>
        /// Reads the root attribute named after the tag. A missing attribute makes at null, and
        /// text other than true or false makes bool.Parse throw. The tree item is turned on when
        /// the section is not excluded.
        /// </summary>
        private void setRazdelExcluding(XmlDocument doc, string tag)
        {
            PanelLight r = getRazdelByAbsoluteTag(tag);
            XmlAttribute at = doc.DocumentElement.Attributes[tag];
            bool b = bool.Parse(at.Value);
            r.Excluded = b;
            setVisualOn(r, !b);
        }

        /// <summary>
        /// Skips attributes that are empty and optional, and those marked Pass. In print mode, an
        /// empty required numeric attribute is written as "0". In database mode, attributes with
        /// CanAC also get a TAG_AC_ companion holding AC, which loadRazdel reads back.
        /// </summary>
        private void runAtribs(XmlTextWriter w, PanelLight panel)
        {
            panel.listAtribs.ForEach((PanelAtrib atrLight) => {
                if (atrLight.IsEmpty && !atrLight.Required)
                    return;
                if (atrLight.Pass)
                    return;
                string val = atrLight.Value;
                if (IsPrint && atrLight.IsEmpty && atrLight.Required && atrLight.isDigitType1())
                {
                    val = "0";
                }
                w.WriteAttributeString(atrLight.TagName, val);

                if (IsDatabaseSaveLoad)
                {
                    if (atrLight.CanAC)
                    {
                        w.WriteAttributeString(atrLight.TagName + "_AC_", atrLight.AC.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Excluded sections contribute no attributes.
        /// </summary>
        private void writeAtribsFromRazdel(XmlTextWriter w, string tag)
        {
            PanelLight r = getRazdelByAbsoluteTag(tag);
            if (r.Excluded)
                return;
            runAtribs(w, r);
        }

        private void writeAtribsTitle(XmlTextWriter w)
        {
            PanelLight t = getRazdelByAbsoluteTag("TITLE");
            runAtribs(w, t);
        }

        /// <summary>
        /// The order matters: exclusion flags first (database mode only), then TITLE and F4INFO
        /// with its rows. table3 and table4 are read from F4INFO's attributes, then the table11 and
        /// table2 rows.
        /// </summary>
        public override void xmlLoadFromDoc(System.Xml.XmlDocument doc)
        {
            XmlNamespaceManager nsm = getNsm();
            if (IsDatabaseSaveLoad)
            {
                foreach (string tag in switchableRazdels)
                {
                    setRazdelExcluding(doc, tag);
                }
            }


            PanelLight titLight = hierarMain.getChildByTagName("TITLE").Light;
            XmlNode nTit = doc.DocumentElement.SelectSingleNode("MADPREFIX:TITLE", nsm);
            loadRazdel(nTit, titLight);

            PanelLight f4InfoLight = hierarMain.getChildByTagName("F4INFO").Light;
            XmlNode f4Info = doc.DocumentElement.SelectSingleNode("MADPREFIX:F4INFO", nsm);
            f4InfoLight.loadFromNode(f4Info, true, nsm, "MADPREFIX");

            PanelLight table3Light = hierarMain.getChildByTagName("table3").Light;
            // table3 and table4 are read from the F4INFO node because the writer merged their
            // attributes there.
            loadRazdel(f4Info, table3Light);
            PanelLight table4Light = hierarMain.getChildByTagName("table4").Light;
            loadRazdel(f4Info, table4Light);


            XmlNodeList calcNodes = doc.DocumentElement.SelectNodes("MADPREFIX:F4CALC", nsm);
            // The node list is used only to see whether any F4CALC rows exist; the table itself
            // loads from the root element, and when rows exist the section is switched on.
            if (calcNodes.Count > 0) {
                PanelLight table11Light = hierarMain.getChildByTagName("table11").Light;
                table11Light.loadFromNode(doc.DocumentElement, true, nsm, "MADPREFIX");
                setVisualOn(table11Light,true);
            }
            XmlNodeList dogovNodes = doc.DocumentElement.SelectNodes("MADPREFIX:F4DOGOV", nsm);
            if (dogovNodes.Count > 0)
            {
                PanelLight table2Light = hierarMain.getChildByTagName("table2").Light;
                table2Light.loadFromNode(doc.DocumentElement, true, nsm, "MADPREFIX");
                setVisualOn(table2Light, true);
            }
        }

        /// <summary>
        /// A null node changes nothing. Each panel attribute present in the node is copied, with
        /// its optional TAG_AC_ flag. Outside database mode the file carries no exclusion flags, so
        /// a section with at least one value is included and shown.
        /// </summary>
        private void loadRazdel(XmlNode nRazdel, PanelLight pRazdel)
        {
            if (nRazdel != null)
            {
                bool hasVal = false;
                pRazdel.listAtribs.ForEach((PanelAtrib a) =>
                {
                    XmlAttribute xa = nRazdel.Attributes[a.TagName];
                    if (xa != null)
                    {
                        hasVal = true;
                        a.Value = xa.Value;

                        string ac_name = a.TagName + "_AC_";
                        XmlAttribute ac_at = nRazdel.Attributes[ac_name];
                        if (ac_at != null)
                        {
                            a.AC = bool.Parse(ac_at.Value);
                        }
                    }
                });
                if (!IsDatabaseSaveLoad & hasVal)
                {
                    pRazdel.Excluded = false;
                    setVisualOn(pRazdel, true);
                }
            }
        }
    }
    /// <summary>
    /// Panels keep the entrustment flag as "0"/"1", while the XML uses "false"/"true"; both
    /// directions are converted here.
    /// </summary>
    public class FssDover : proc2018_hierar
    {
        public FssDover()
        {
        }

        public override List<ErrorItem> runThruPanels()
        {
            return (base.runThruPanels());
        }


        /// <summary>
        /// After the base preparation, the first child panel of each authorities\authority entry
        /// has its entrustment value rewritten. "0" becomes "false" and any other non-empty value
        /// becomes "true", so "1" and "2" both give "true"; empty values stay empty.
        /// </summary>
        protected override void createResBefore()
        {
            base.createResBefore();

            List<PanelLight> lightAuths = lightMain.getPanelsByXPathFull("authorities\\authority");

            foreach (PanelLight lightAuth in lightAuths)
            {
                PanelLight lightMnemonic = lightAuth.listPanels[0];
                PanelAtrib aEntr = lightMnemonic.getAtribByTagname("entrustment");
                if (aEntr.IsNotEmpty)
                {
                    if (aEntr.Value == "0")
                        aEntr.Value = "false";
                    else
                        aEntr.Value = "true";
                }
            }

        }

        /// <summary>
        /// Converts entrustment attributes in the document itself before the base loader reads it;
        /// values other than "true" and "false" are left as they are.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            XmlNamespaceManager nsm = getNsm();

            string path = "authorities/authority/mnemonic";
            string xpath2 = this.getPathWithPrefix(path) + "/@entrustment";
            XmlNodeList nodes = doc.DocumentElement.SelectNodes(xpath2, nsm);
            for (int i = 0; i < nodes.Count; i++) {
                XmlAttribute x = nodes[i] as XmlAttribute;
                if (x.Value == "true")
                    x.Value = "1";
                if (x.Value == "false")
                    x.Value = "0";
            }

            base.xmlLoadFromDoc(doc);
        }
    }





    public class fssEventLife : proc2018_hierar
    {
        public fssEventLife()
        {
        }


        /// <summary>
        /// Counts non-excluded siblings of the event section, i.e. children of its parent
        /// hierarchy. The error goes on the second enabled one and the loop stops there. With none
        /// enabled, the error is attached to the first child. Example: A off, B on, C on reports C.
        /// </summary>
        protected override void controlManual(List<PanelError> res) {
            base.controlManual(res);
            PanelLight ev = getRazdelByAbsoluteTag("event");
            int count = 0;
            foreach (PanelHierar h in ev.ParentHierar.listChildHierarhs) {
                if (!h.Light.Excluded)
                    ++count;
                if (count > 1) {
                    addErrorHierarObjects(res, h.Light, new object[]{
                       "Может быть включен только один из четырех разделов"
                   });
                    break;
                }
            }
            if (count == 0) {
                addErrorHierarObjects(res, ev.ParentHierar.listChildHierarhs[0].Light, new object[]{
                       "Должен быть включен один из четырех разделов"
                   });
            }
        }


    }

    public class fss_313 : proc2018_hierar
    {
        /// <summary>
        /// Set only when the document was imported from a file, not from the database; a non-null
        /// value makes beforeVisualize rebuild full paths.
        /// </summary>
        string importDir = null;

        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);



            // Attachment names are compared lower-cased, so the first occurrence is accepted and
            // each later repeat is reported with its panel; "Scan.pdf" followed by "scan.PDF"
            // reports the second.
            List<PanelLight> lstProvideDocs = hierarMain.Light.getPanelsOwnByTagName("v011:provideDocs");

            List<string> lst = new List<string>();

            lstProvideDocs.ForEach((PanelLight p) =>
            {
                PanelAtrib aNameFull = p.findAtribByXpath("v011:attachment/@v011:name");
                if (aNameFull.IsNotEmpty) {
                    if (lst.Contains(aNameFull.Value.ToLower())) {
                        addErrorHierarObjects(res, hierarMain.Light, new object[] {
                            p,
                            "недопустимо повторяющееся имя вложения: [" +aNameFull.Value +"]"
                        });
                    } else {
                        lst.Add(aNameFull.Value.ToLower());
                    }
                }
            });
        }
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);                  
            if(!IsDatabaseSaveLoad)
            {
                // The folder of the imported file, used to resolve attachment names that are
                // stored without a path.
                importDir = Path.GetDirectoryName(importedFromWay);
            }
        }

        protected override void afterVisualize(PanelLight current)
        {
            base.afterVisualize(current);
        }

        /// <summary>
        /// After an import, nameFull of the letter and of each provideDocs attachment is rebuilt as
        /// importDir + "\" + name; importDir "dir" with name "a.pdf" gives "dir\a.pdf".
        /// </summary>
        protected override void beforeVisualize(PanelLight current)
        {
            base.beforeVisualize(current);
            if (null != importDir)
            {
                PanelLight letter = current.getPanelOwnByTagName("v011:letter");

                PanelAtrib aName = letter.getAtribByTagname("v011:name");
                PanelAtrib aNameFull = letter.getAtribByTagname("v011:nameFull");
                aNameFull.Value = importDir + "\\" + aName.Value;


                List<PanelLight> lstProvideDocs = current.getPanelsOwnByTagName("v011:provideDocs");

                lstProvideDocs.ForEach((PanelLight p) =>
                {
                    PanelLight attachment = p.getPanelOwnByTagName("v011:attachment");

                    aName = attachment.getAtribByTagname("v011:name");
                    aNameFull = attachment.getAtribByTagname("v011:nameFull");
                    aNameFull.Value = importDir + "\\" + aName.Value;

                });
            }
        }


        /// <summary>
        /// Clears only the full path in the PanelMul that contains the button; name, content and
        /// the other fields stay.
        /// </summary>
        public void clear_file(RefButton rb)
        {
            PanelMul filePanel = (PanelMul)CommonHelper.getAncestorByType(typeof(PanelMul), rb);
            filePanel.setValueToTextBoxByTagName("v011:nameFull", "");
        }

        /// <summary>
        /// Picks a file and fills its PanelMul with name, full path, base64 content, size,
        /// extension and MIME type. Any exception is shown to the user through engineLib.tell.
        /// </summary>
        public void select_file(RefButton rb)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                if (true == ofd.ShowDialog())
                {
                    System.IO.FileInfo fInfo = new System.IO.FileInfo(ofd.FileName);
                    // 5242880 is 5 × 1024 × 1024 bytes; a larger file is rejected before anything
                    // is read or changed.
                    if (fInfo.Length > 5242880) {
                        engineLib.tell("Размер файла не может превышать 5Мб");
                        return;
                    }

                    string fName = System.IO.Path.GetFileName(ofd.FileName);

                    // Substring(1) drops the leading dot of the extension. For a file with no
                    // extension, GetExtension returns an empty string, Substring throws, and the
                    // catch below shows that message to the user before any field is changed.
                    string ext = System.IO.Path.GetExtension(ofd.FileName).Substring(1);
                    PanelMul filePanel = (PanelMul)CommonHelper.getAncestorByType(typeof(PanelMul), rb);
                    filePanel.setValueToTextBoxByTagName("v011:name", fName);
                    filePanel.setValueToTextBoxByTagName("v011:nameFull", ofd.FileName);
                    // The whole file is read into memory, and its base64 text is about 4/3 of the
                    // byte size.
                    string base64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(ofd.FileName));
                    filePanel.setValueToTextBoxByTagName("v011:content", base64);

                    filePanel.setValueToTextBoxByTagName("v011:size", fInfo.Length.ToString());

                    filePanel.setValueToTextBoxByTagName("v011:ext", ext);
                    filePanel.setValueToTextBoxByTagName("v011:mimeType", FileUtils.getMimeType(ofd.FileName));


                }
            }
            catch (Exception e1) {
                engineLib.tell(e1.Message);
            }
        }

        /// <summary>
        /// Empties the message id in the current PanelMul, leaving responseOn as it is.
        /// </summary>
        public void clear_guid()
        { 
            PanelMul pm = getCurrentPanelMul();
            pm.setValueToTextBoxByTagName("v011:idMessage","");


        }
        /// <summary>
        /// Returns null, so no abonent data is taken from these documents.
        /// </summary>
        public override Abonent readAbonentDataFromXml2018(XmlDocument doc, XmlDocument docTempl)
        {
            return null;
        }
        /// <summary>
        /// Namespace registered as v01 in get_guid; fss_314 overrides it.
        /// </summary>
        protected virtual string getNsv01()
        {
            return "http://www.fss.ru/integration/kp/KpDocumentsAsv/v01";
        }

        /// <summary>
        /// Message code used in get_guid's file filter; fss_314 overrides it.
        /// </summary>
        protected virtual string getCode()
        {
            return "303";
        }


        /// <summary>
        /// Opens a reply file matching FSSEDO_*_code_*.xml and looks for a v011:idMessage child of
        /// the root. When found, its text goes into both idMessage and responseOn; otherwise
        /// nothing changes. Load errors are shown through engineLib.tell.
        /// </summary>
        public void get_guid()
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Title = "Выберите файл сообщения, на которое отправляется ответ";
                string code = getCode();
                ofd.Filter = "FSSEDO_*_" + code + "_*.xml" + "|FSSEDO_*_" + code + "_*.xml";

                if (true == ofd.ShowDialog())
                {
                    XmlDocument doc = new XmlDocument();

                    doc.Load(ofd.FileName);
                    XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                    ns.AddNamespace("v012", "http://www.fss.ru/integration/types/fssDepartment/v01");
                    ns.AddNamespace("v011", "http://www.fss.ru/integration/types/DocumentType/v01");
                    string nsv01 = getNsv01();
                    ns.AddNamespace("v01", nsv01);
                    XmlNode id = doc.DocumentElement.SelectSingleNode("v011:idMessage", ns);

                    if (id != null)
                    {
                        PanelMul panelMulCommon = getCurrentPanelMul();
                        panelMulCommon.setValueToTextBoxByTagName("v011:idMessage", id.InnerText);
                        panelMulCommon.setValueToTextBoxByTagName("v011:responseOn", id.InnerText);
                    }

                }
            }
            catch (Exception e1) {
                engineLib.tell(e1.Message);
            }
        }
    }
    /// <summary>
    /// Inherits all of fss_313; only the v01 namespace and the code 308 differ, which changes
    /// get_guid's file filter.
    /// </summary>
    public class fss_314 : fss_313
    {
        protected override string getNsv01()
        {
            return "http://www.fss.ru/integration/rvz/RvzDocumentsAsv/v01";
        }
        protected override string getCode()
        {
            return "308";
        }


    }
}
