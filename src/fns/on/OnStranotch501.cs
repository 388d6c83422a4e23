/*
 * Sets up and validates a form with a first tab (СвНП/Раздел1) and further Раздел2 tabs, built on
 * StranUchGeneric. init writes the form's correction number into НомКорРазд1 and НомКорРазд2, and
 * a newly added Раздел2 starts at "0". Before writing, each tab gets fresh GUID identifiers.
 * runThruPanelsManual switches field requirements on current values. controlManual adds errors for
 * four cases: sections changed since the previous correction without a changed correction number,
 * a bad ОГРН, a repeated residence country across Раздел2 tabs, and participant countries that
 * differ from their section's country.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes;
using System.Xml;
using System.Windows.Controls;
using System.IO;
using CommonLib.util;

namespace WpfFormsRes.forms.fns.on
{
    public class OnStranotch501 : StranUchGeneric

    {
        /// <summary>
        /// Runs the base initialisation first, so the panels exist. Then it writes FormInfo.Corr
        /// into НомКорРазд1 on the first panel and into НомКорРазд2 on the tab at index 1 only;
        /// Раздел2 tabs added later get "0" from razdelAddAfter.
        /// </summary>
        public override void init(XmlDocument doc)
        {
            base.init(doc);

            /* номер корр раздела 1 = FormInfo.Corr */
            PanelLight sv = getFirstPanel().getPanelByXpath("СвНП/Раздел1");
            sv.setAtrValueByTag("НомКорРазд1", FormInfo.Corr.ToString());

            /* номер корр раздела 2 = FormInfo.Corr */
            PanelLight pl = getPanelLightByIndex(1);
            pl.setAtrValueByTag("НомКорРазд2", FormInfo.Corr.ToString());

        }

        /// <summary>
        /// A Раздел2 tab added by the user starts with correction number "0", whatever
        /// FormInfo.Corr is.
        /// </summary>
        protected override void razdelAddAfter(PanelLight pnew)
        {

            base.razdelAddAfter(pnew);
            pnew.setAtrValueByTag("НомКорРазд2", "0");
        }

        /// <summary>
        /// An empty TagName marks the first tab, whose Раздел1 gets a new ИдРазд1. Every other tab
        /// gets a new ИдРазд2 and a new ИдПокДеятУчМГ on its own ПокДеятУчМГ child. The extra
        /// attributes are cleared before each new GUID is added, so every write produces new
        /// identifiers.
        /// </summary>
        protected override void processVkladkaBeforeWrite(PanelLight p)
        {

            base.processVkladkaBeforeWrite(p);

            if (string.IsNullOrWhiteSpace(p.TagName))
            {
                /* присвоить новый ИдРазд1 */
                PanelLight r = p.getPanelByXpath("СвНП/Раздел1");
                r.clearAtribsExtra();
                PanelAtribText pedr = new PanelAtribText(this);
                pedr.TagName = "ИдРазд1";
                pedr.Value = Guid.NewGuid().ToString();
                r.addAtribExtra(pedr);

            }
            else
            {
                /* присвоить новый ИдРазд2 */
                PanelLight rr = p;
                rr.clearAtribsExtra();
                PanelAtribText ped = new PanelAtribText(this);
                ped.TagName = "ИдРазд2";
                ped.Value = Guid.NewGuid().ToString();
                rr.addAtribExtra(ped);

                /*присвоить новый ИдПокДеятУчМГ */
                PanelLight r2 = rr.getPanelOwnByTagName("ПокДеятУчМГ");
                r2.clearAtribsExtra();
                r2.addAtribExtra(this, "ИдПокДеятУчМГ", Guid.NewGuid().ToString());
            }
        }

        public override string getSaxonFilename()
        {
            return "1150029_5.01.xsl.saxon";
        }

        protected override void createResBefore()
        {

            base.createResBefore();
        }

        protected override string getFilePrefix()
        {
            return "ON_STRANOTCH";
        }

        /// <summary>
        /// The fraction is the literal ".0", so a time with 7 seconds is written as "…:07.0Z".
        /// </summary>
        protected override void writeDocAtribs2018(XmlTextWriter w)
        {
            base.writeDocAtribs2018(w);

            // The time is written in UTC, as its ".0Z" suffix says.
            w.WriteAttributeString("ДатаВрФорм", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));

        }

        /// <summary>
        /// Only the first tab is touched: its Раздел1 gets DependParent "a" for a primary filing
        /// (Corr 0) and an empty DependParent for any correction.
        /// </summary>
        protected override void setDependParentManual(
              PanelLight pl, int i)
        {


            base.setDependParentManual(pl, i);

            if (string.IsNullOrWhiteSpace(pl.TagName))
            {
                /* это первый раздел */
                if (this.FormInfo.Corr == 0)
                {
                    PanelLight razd = pl.getPanelByXpath("СвНП/Раздел1");
                    razd.DependParent = "a";
                }
                else
                {
                    PanelLight razd = pl.getPanelByXpath("СвНП/Раздел1");
                    razd.DependParent = "";
                }


            }

        }

        /// <summary>
        /// This is recomputed on each pass, so the requirement flags follow the current values. On
        /// the first tab, both matrix-company numbers are first reset to not required. Then each
        /// becomes required when the other is empty and СтатУчМГ is filled and differs from CBC701.
        /// Example: status CBC702 with both numbers empty makes both required. Once НомИнМатК is
        /// filled, the next pass leaves only НомИнМатК required.
        /// </summary>
        protected override void runThruPanelsManual(PanelLight spravka, int vkladkaIndex)
        {

            base.runThruPanelsManual(spravka, vkladkaIndex);
            if (string.IsNullOrWhiteSpace(spravka.TagName))
            {
                /* раздел 1 */
                PanelLight razdel1 = spravka.getPanelByXpath("СвНП/Раздел1");
                PanelAtrib pNomRosMatK = spravka.getAtribByTagname("НомРосМатК");

                PanelAtrib pNomInMatK = spravka.getAtribByTagname("НомИнМатК");
                PanelAtrib pStatus = razdel1.getAtribByTagname("СтатУчМГ");
                pNomRosMatK.Required = false;
                pNomInMatK.Required = false;

                if (pNomInMatK.IsEmpty && pStatus.IsNotEmpty && pStatus.Value != "CBC701")
                {
                    pNomRosMatK.Required = true;
                }
                if (pNomRosMatK.IsEmpty && pStatus.IsNotEmpty && pStatus.Value != "CBC701")
                {
                    pNomInMatK.Required = true;
                }


            }
            else
            {
                // On Раздел2 tabs, each УчастникМГ has НомНП and ИННЮЛ requirements tied to
                // СтрНалРезид = "RU" through the base helper. ДопИнфУч becomes required when any
                // of the participant's ТипЭкДеят entries, trimmed, equals CBC513.
                List<PanelLight> uchastniki = spravka.getPanelsOwnByTagName("УчастникМГ");
                foreach (PanelLight pUchMg in uchastniki)
                {
                    setReqToAtribManual(pUchMg, "НомНП", "СтрНалРезид", "RU", true);
                    setReqToAtribManual(pUchMg, "ИННЮЛ", "СтрНалРезид", "RU", false);

                    PanelLight st = pUchMg.getPanelOwnByTagName("СвСтранТипДоп");
                    List<PanelLight> tipEkDeyat = st.getPanelsOwnByTagName("ТипЭкДеят");
                    List<string> tipEkDeyatCodes = tipEkDeyat.Select(t => t.getFullText().Trim()).ToList();
                    PanelAtrib dopUch = st.getAtribByTagname("ДопИнфУч");
                    dopUch.Required = tipEkDeyatCodes.Contains("CBC513");
                    dopUch.RequireReason = "ТипЭкДеят=CBC513";
                }
            }
        }

        protected override bool isNeedMainTag()
        {
            return false;
        }

        /// <summary>
        /// Runs only for corrections. It loads the filing with correction number Corr - 1 from the
        /// file store and builds panels for it from the current form's templates. When a section's
        /// full text differs but its correction number is unchanged, it adds an ERROR-level entry.
        /// If no previous correction is found, nothing is checked.
        /// </summary>
        private void checkChanges(List<PanelError> a)
        {

            /* только для корректировок */
            if (FormInfo.Corr == 0) return;

            /* найти предыдущую корректировку */
            FormHistoryInfo fi = this.getCorrByNumber(this.FormInfo.Corr - 1);
            if (fi != null)
            {
                /* прочитать атомарную форму из файловой базы */
                Stream ins = this.FormInfo.readFormByFilestoreCode(fi.FormCode);
                /* загрузить атомарную форму в xml документ */
                XmlDocument doc = new XmlDocument();
                // The previous filing is read whole into memory before comparison and the stream
                // is closed.
                using (ins) doc.Load(ins);

                /* найти в файле узел документ */
                XmlNode xd = doc.DocumentElement.SelectSingleNode("Документ");
                /*  загрузить шаблон формы */
                XmlNode xshabl = this.getFirstPanel().getCUnode();
                /* создать панель из файла */
                PanelLight pOld = new PanelLight(this);

                /* загрузить шаблон */
                pOld.loadStructureCuTemplate(xshabl);
                /* загрузить фоермы из файла передачи */
                pOld.loadFromNode(xd);


                /* раздел 1 из шаблона*/
                PanelLight p1_old = pOld.getPanelByXpath("СвНП/Раздел1");
                // Раздел1 is compared as a whole text. Example: old and new НомКорРазд1 both "1"
                // with any edited field gives an error. Changing the number to "2" lets the edit
                // pass.
                PanelLight p1_new = this.getFirstPanel().getPanelByXpath("СвНП/Раздел1");
                String corr1_old = p1_old.getAtribValueByTagname("НомКорРазд1");
                String corr1_new = p1_new.getAtribValueByTagname("НомКорРазд1");
                String text_old_1 = p1_old.getFullText();
                String text_new_1 = p1_new.getFullText();
                if (text_old_1 != text_new_1)
                {
                    if (corr1_old == corr1_new)
                    {
                        this.addError2018(a, 0, "Данные в разделе 1 отличаются от данных из предыдущей корректировки документа, при неизмененном номере корректировки раздела 1");
                        a.Last().ErrType = ErrorType.ERROR;
                    }
                }

                /* раздел 2 из шаблона */
                XmlNodeList all2 = doc.DocumentElement.SelectNodes("Документ/Раздел2");

                /* шаблон раздела 2 */
                PanelLight p2 = getPanelLightByIndex(1);
                XmlNode xshabl2 = p2.getCUnode();
                // Previous Раздел2 sections are keyed by СтрНалРезид. A section with a blank
                // country is skipped, and when two old sections share a country, only the first
                // one is kept.
                Dictionary<string, PanelLight> map = new Dictionary<string, PanelLight>();

                foreach (XmlNode xd2 in all2)
                {
                    PanelLight p2_old = new PanelLight(this);
                    p2_old.loadStructureCuTemplate(xshabl2);
                    p2_old.loadFromNode(xd2);
                    string strana = p2_old.getAtribValueByTagname("СтрНалРезид");
                    if (!string.IsNullOrWhiteSpace(strana) && !map.ContainsKey(strana))
                    {
                        map.Add(strana, p2_old);
                    }

                }

                // Tab index 0 is the first tab, so only indices above 0 are compared. The return
                // inside the lambda skips the current tab only. A section whose country has no
                // previous match, or whose old or new НомКорРазд2 is blank, is not compared.
                this.procVkladkas((p, r, i) =>
                {
                    if (i > 0)
                    {
                        /* только к разделам 2 */
                        string strana = p.getAtribValueByTagname("СтрНалРезид");
                        if (!string.IsNullOrWhiteSpace(strana) && map.ContainsKey(strana))
                        {

                            String corr2_old = map[strana].getAtribValueByTagname("НомКорРазд2");
                            String corr2_new = p.getAtribValueByTagname("НомКорРазд2");
                            if (string.IsNullOrWhiteSpace(corr2_old) || string.IsNullOrWhiteSpace(corr2_new))
                            {
                                return;
                            }

                            String text_old_2 = map[strana].getFullText();
                            String text_new_2 = p.getFullText();



                            if (text_old_2 != text_new_2)
                            {
                                if (corr2_old == corr2_new)
                                {
                                    this.addError2018(a, i, "Данные в разделе 2 отличаются от данных из предыдущей корректировки документа с таким же значением кода страны налогового резидентства, при неизмененном номере корректировки раздела 2");
                                    a.Last().ErrType = ErrorType.ERROR;
                                }
                            }
                        }
                    }

                });
            }

        }

        private String getLastCorrText()
        {
            return "******* расхождение с предыдущей корректировкой *********";
        }

        private void out1(String s)
        {
            Console.WriteLine(s);
        }

        /// <summary>
        /// Runs the base controls, then the correction comparison, then the ОГРН check on Раздел1
        /// with tab index 0. Last come the per-section and uniqueness checks over the Раздел2 tabs.
        /// </summary>
        protected override void controlManual(List<PanelError> a)
        {

            base.controlManual(a);

            checkChanges(a);

            PanelLight raz1 = this.getFirstPanel().getPanelByXpath("СвНП/Раздел1");
            checkOgrn(a, raz1, 0);


            /* страны в разделах 2 должны быть уникальным */
            List<string> listStra = new List<string>();
            // Holds the index of the first tab whose country repeats an earlier non-excluded
            // Раздел2. Example: countries DE, FR, DE on tabs 1, 2, 3 give bad = 3. Only that one
            // error is reported, and later repeats are not scanned.
            int bad = -1;
            this.procVkladkas((p, r, i) =>
            {
                if (p.TagName == "Раздел2")
                {
                    /* код страны рез should be unique */
                    checkRazdel2(p, a, i);

                    if (bad == -1 && !p.Excluded)
                    {

                        string strana = p.getAtribValueByTagname("СтрНалРезид");
                        if (!string.IsNullOrWhiteSpace(strana))
                        {
                            if (listStra.Contains(strana))
                            {
                                bad = i;
                            }
                            else
                                listStra.Add(strana);
                        }
                    }
                }

            });


            if (bad != -1)
            {
                this.addError2018(a, bad, "На всех разделах 2 должны быть уникальные значения страны налогового резидентсва");
            }

        }

        /* РегНом должен быть в формате ОГРН, если СтрРегНом = RU */
        private void checkOgrn(List<PanelError> a, PanelLight pl, int i)
        {
            // CommonUtils.checkOGRN returns null for a valid value and an error text otherwise.
            // The check applies only when СтрРегНом is exactly "RU". The error also carries the
            // РегНом attribute and an explanatory text.
            string strana = pl.getAtribValueByTagname("СтрРегНом");
            PanelAtrib pOgrn = pl.getAtribByTagname("РегНом");
            /* только если СтрРегНом = RU */
            if (strana == "RU")
            {
                string err = CommonUtils.checkOGRN(pOgrn.Value);
                if (err != null)
                {
                    this.addError2018(a, i, err,
                        new object[] { pOgrn, err, "значение должно быть в формате ОГРН, если значение поля СтрРегНом=RU" });
                }

            }
        }

        /* код страны рез в разделе должен равнчяться коду страны в участниках */
        private void checkRazdel2(PanelLight raz2, List<PanelError> a, int i)
        {

            // The section's country is compared with each participant's СтрНалРезид only when both
            // are non-blank. However many participants differ, one error is added per section.
            // Each participant's ОГРН is checked too, with its errors tied to the section's tab
            // index i.
            if (raz2.Excluded) return;
            string strana = raz2.getAtribValueByTagname("СтрНалРезид");
            Boolean sameCountry = true;
            List<PanelLight> uch = raz2.getPanelsOwnByTagName("УчастникМГ");
            foreach (PanelLight ppu in uch)
            {
                PanelAtrib pUch = ppu.getAtribByTagname("СтрНалРезид");
                if (!string.IsNullOrWhiteSpace(strana) &&
                    !string.IsNullOrWhiteSpace(pUch.Value) && strana != pUch.Value)
                {
                    sameCountry = false;

                }
                checkOgrn(a, ppu, i);
            }

            if (!sameCountry)
            {
                this.addError2018(a, i, "На всех блоках УчастникМГ должно быть такое же значение страны налогового резидентсва, как и на самом разделе");
            }
        }
    }



}
