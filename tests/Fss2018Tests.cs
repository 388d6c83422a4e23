/*
 * Tests the hierarchical social-insurance form processors of the 2018 family without a screen.
 * Each test builds a form by class name with one fixed legal-entity abonent and a period, loads
 * its layout into the model, edits panels and attributes, then writes through Forms2018.write and
 * inspects or reloads the XML. One processor is written in file, database and print modes, relying
 * on write resetting those flags afterwards. Private members are reached by reflection to set
 * state or run internal steps. The address search runs through FiasClient, and the register's
 * rules are read straight from its layout file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using CommonDataProviderLib;
using FiasService;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using WpfFormsRes.forms.fss;
using Xunit;
using static WpfForms.Tests.Forms2018;

namespace WpfForms.Tests
{
    /// <summary>The social insurance 2018 forms without their screen: the insurer, files and their loading, 4-ФСС 0.94, checks, the address search, the register's import rules.</summary>
    public class Fss2018Tests
    {
        /// <summary>
        /// Every test uses this abonent; its FssRegNom reappears as the registration number on
        /// forms and at the start of file names.
        /// </summary>
        static Abonent ul()
        {
            return new Abonent { Id = 7, Inn = "7701234567", Kpp = "770101001", NaimOrg = "Ромашка", FssRegNom = "7701000001", Ogrn = "1027700000001", Phone = "4951234567" };
        }

        static proc2018_hierar open(string name, string period = "kvartal_2-2022", Rows sql = null, string store = null)
        {
            // Searches all types of the resources assembly by simple name, not only those offered
            // to the abonent; Single throws on zero or several matches.
            Type t = typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly.GetTypes().Single(x => x.Name == name);
            FormInfo info = new FormInfo { PeriodOnForm = PeriodInfo.parse(period), FilePath = store };
            // The provider is attached only when given, so a form opened without one has no filing
            // history to consult.
            if (sql != null) info.setSql(sql);
            proc2018_hierar p = (proc2018_hierar)FormStart.createForm(t, ul(), info);
            // The model is built from the layout here, before any test touches panels; without it
            // there would be no panels to find.
            p.initModel(FormStart.loadLayout(p, AppDomain.CurrentDomain.BaseDirectory));
            return p;
        }

        static void fillAll(proc2018_generic p)
        {
            // Every editable empty field gets a value: 2 for digit fields, x otherwise. Fields
            // that are auto-calculated, pass or already filled are left as they are. This puts a
            // value in each field a user could type, so round trips compare real content.
            foreach (PanelAtrib a in p.getAllHierars().SelectMany(h => h.Light.getAllAtribsDeep()).Where(a => !a.AC && !a.Pass && a.Value == ""))
                a.Value = a.isDigitType1() ? "2" : "x";
        }

        [Theory]
        [InlineData("FssDover"), InlineData("fssEventLife"), InlineData("fss_313"), InlineData("fss_314")]
        [InlineData("fssInsuredPersonSalary"), InlineData("fssNoticeTerminationRequest")]
        public void FormOpensWithTheInsurerAndItsFileLoadsBack(string name)
        {
            proc2018_hierar p = open(name);
            // The tag suffix matches both RegNum and regNum spellings; the first such field must
            // already hold the abonent's registration number.
            Assert.Equal("7701000001", p.getFirstPanel().getAllAtribsDeep().First(a => a.TagName.EndsWith("egNum")).Value);
            fillAll(p);
            XmlDocument file = write(p, false);
            Assert.Equal(p.hierarMain.TagName, file.DocumentElement.LocalName);
            Assert.Equal(p.getNsUri(proc2018_generic.MADPREFIX), file.DocumentElement.NamespaceURI);
            // The fss_31 letters carry no insurer INN, so reading the abonent gives null; the
            // other forms give the abonent's INN.
            Assert.Equal(name.StartsWith("fss_31") ? null : "7701234567", p.readAbonentDataFromXml(file)?.Inn);
            proc2018_hierar q = open(name);
            // The file must pass the fresh form's own import check before it is loaded.
            Assert.Empty(q.checkImportingFormat(file));
            q.loadHierar(q.hierarMain, file.DocumentElement);
            // Loading into a fresh form and writing again must give byte-identical XML, so every
            // written field must also be read.
            Assert.Equal(file.OuterXml, write(q, false).OuterXml);
            // The database flavour is a different XML. It loads correctly only while
            // IsDatabaseSaveLoad is set, and afterwards it must still write the same file as the
            // original form.
            XmlDocument db = write(p, true);
            q = open(name);
            q.IsDatabaseSaveLoad = true;
            q.loadHierar(q.hierarMain, db.DocumentElement);
            q.IsDatabaseSaveLoad = false;
            Assert.Equal(file.OuterXml, write(q, false).OuterXml);
        }

        [Fact]
        public void Report094WritesTheVirtualRazdelsIntoTheElementsTheyBelongTo()
        {
            // For the second quarter QUART_NUM is 06; the file name joins the registration number,
            // the year and that value.
            proc2018_hierar p = open("form_4fss094h");
            Assert.Equal("06", p.getRazdelByAbsoluteTag("TITLE").getAtribValueByTagname("QUART_NUM"));
            Assert.Equal("7701000001_2022_06.xml", p.getFilename());
            // The import filter offers files starting with the registration number; the same
            // pattern fills both halves of the filter string.
            Assert.Equal("7701000001_*.xml|7701000001_*.xml", p.getFilterForImportFile(ul()));
            PanelLight f4 = p.getRazdelByAbsoluteTag("F4INFO");
            f4.setAtrValueByTag("T1R3C2", "1000");
            f4.getPanelOwnByTagName("PAYM_ORDER").setAtrValueByTag("NUM", "15");
            // After this copy there are two PAYM_ORDER rows, yet the file holds a single one, as
            // asserted below.
            f4.addPanelLike(f4.getPanelOwnByTagName("PAYM_ORDER"));
            // table4 is a virtual razdel: its M1 is written on the F4INFO element, as asserted
            // below.
            p.getRazdelByAbsoluteTag("table4").setAtrValueByTag("M1", "3");
            PanelLight t11 = p.getRazdelByAbsoluteTag("table11");
            t11.getPanelOwnByTagName("F4CALC").setAtrValueByTag("REG_NUM", "7702000002");
            p.getRazdelByAbsoluteTag("table2").getPanelOwnByTagName("F4DOGOV").setAtrValueByTag("NUM", "d1");
            // table3 is excluded before its value is set, so T6R3C2 is absent from F4INFO in the
            // file.
            p.getRazdelByAbsoluteTag("table3").Excluded = true;
            p.getRazdelByAbsoluteTag("table3").setAtrValueByTag("T6R3C2", "5");

            XmlDocument file = write(p, false);
            XmlNamespaceManager nsm = p.getNsm();
            // The processing instruction names the form version ahead of the root.
            Assert.Equal("version=\"0.94\"", file.SelectSingleNode("/processing-instruction('F4FORM')").Value);
            Assert.Equal("7701234567", p.readAbonentDataFromXml(file).Inn);
            // As opened, table11 and table2 are excluded, so only TITLE and F4INFO are written;
            // including both later adds F4CALC and F4DOGOV in that order.
            Assert.Equal(new[] { "TITLE", "F4INFO" }, file.DocumentElement.ChildNodes.OfType<XmlElement>().Select(e => e.Name));
            XmlElement info = (XmlElement)file.SelectSingleNode("MADPREFIX:F4REPORT/MADPREFIX:F4INFO", nsm);
            Assert.Equal("3", info.GetAttribute("M1"));
            Assert.False(info.HasAttribute("T6R3C2"));
            Assert.Single(info.SelectNodes("MADPREFIX:PAYM_ORDER", nsm));
            // An empty T1R1C2 stays empty in the file but is written as 0 in print mode.
            Assert.Equal("", file.DocumentElement.FirstChild.Attributes["T1R1C2"].Value);
            // Exclusion flags appear on the root only in database mode: True for table3 and False
            // for table11 there.
            Assert.False(file.DocumentElement.HasAttribute("table11"));

            // In lightMain the virtual razdels' values and rows are those of the elements they belong to.
            Assert.Equal("3", p.lightMain.getPanelByXpath("F4INFO").findAtribValueByXpath("@M1"));
            // F4CALC is found straight under lightMain although its field was set through table11.
            Assert.Equal("7702000002", p.lightMain.findAtribValueByXpath("F4CALC/@REG_NUM"));
            Assert.Same(f4, p.getRazdelByAbsoluteTag("table3").JoinedTo);

            t11.Excluded = false;
            p.getRazdelByAbsoluteTag("table2").Excluded = false;
            file = write(p, false);
            Assert.Equal(new[] { "TITLE", "F4INFO", "F4CALC", "F4DOGOV" }, file.DocumentElement.ChildNodes.OfType<XmlElement>().Select(e => e.Name));
            Assert.Equal("0", write(p, false, true).DocumentElement.FirstChild.Attributes["T1R1C2"].Value);

            // Typing a value and clearing AC marks the field as entered by hand; the database file
            // keeps each AC flag as a NAME_AC_ attribute.
            f4.getAtribByTagname("T7R1C1").Value = "5";
            f4.getAtribByTagname("T7R1C1").AC = false;
            XmlDocument db = write(p, true);
            Assert.Equal("True", db.DocumentElement.GetAttribute("table3"));
            Assert.Equal("False", db.DocumentElement.GetAttribute("table11"));
            Assert.Equal("True", db.DocumentElement.FirstChild.Attributes["REG_NUM_AC_"].Value);
            PanelLight q = open("form_4fss094h").getRazdelByAbsoluteTag("F4INFO");
            // Loading in database mode restores the AC flags: the field edited by hand comes back
            // false, and the untouched T7R34C1 comes back true.
            q.loadFromNode(db.SelectSingleNode("//MADPREFIX:F4INFO", nsm), true, nsm, proc2018_generic.MADPREFIX);
            Assert.Equal(new[] { false, true }, new[] { "T7R1C1", "T7R34C1" }.Select(t => q.getAtribByTagname(t).AC));
            Assert.Equal("1000", q.getAtribValueByTagname("T1R3C2"));
            // Loading a node with T1R3C2 of 5 leaves the field empty: the earlier 1000 does not
            // survive, and this node's 5 is not taken either.
            q.loadFromNode(new XmlDocument { InnerXml = "<F4INFO T1R3C2=\"5\"/>" }.DocumentElement, true, nsm, proc2018_generic.MADPREFIX);
            Assert.Equal("", q.getAtribValueByTagname("T1R3C2"));

            // The calculated rate (Pass="1", no TagName) is not written: the file stays XML.
            p.calc();
            // After calc, writing must not throw.
            write(p, false);
        }

        static string newStore(params string[] f4infos)
        {
            // A new directory per call keeps stores from different tests apart.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            for (int i = 0; i < f4infos.Length; i++)
                File.WriteAllText(Path.Combine(dir, (i + 1) + ".xml"), "<?xml version=\"1.0\"?><F4REPORT xmlns=\"http://fz122.fss.ru\"><F4INFO " + f4infos[i] + "/></F4REPORT>");
            return dir;
        }

        [Fact]
        public void PreviousQuarterOf2022Q2IsTheLatestForm093FilingElseThisFormsOwn()
        {
            string store = newStore("T7R34C1=\"100\"", "T7R34C1=\"150.5\" T7R3C1=\"10\" T7R5C1=\"1\"", "T7R34C1=\"70\"");
            // Every query gets all three rows whatever it asks. Two are for the quarter before,
            // code 1 with correction 0 and code 2 with correction 1, and the third is for this
            // quarter.
            Rows rows = new Rows(new object[] { 1, 0, "kvartal_1-2022" }, new object[] { 2, 1, "kvartal_1-2022" }, new object[] { 3, 0, "kvartal_2-2022" });
            proc2018_hierar p = open("form_4fss094h", "kvartal_2-2022", rows, store);
            Assert.Equal("", string.Join("|", p.calc()));
            PanelLight f4 = p.getRazdelByAbsoluteTag("F4INFO");
            // The later correction wins, so T7R1C1 takes 150.5 from 2.xml, and T7R3C1 is 11, which
            // matches 10+1 from that same file.
            Assert.Equal("150.5", f4.getAtribValueByTagname("T7R1C1"));
            Assert.Equal("11", f4.getAtribValueByTagname("T7R3C1"));
            // The first query asks for the 093 form's filings of the quarter before, shown by the
            // form name and period in its text.
            Assert.Contains("form_name='form_4fss093'", rows.Sqls[0]);
            Assert.Contains("fh_period ='kvartal_1-2022'", rows.Sqls[0]);

            // Passing the same rows again keeps appending to Sqls, so only Sqls[0] was checked
            // above.
            p = open("form_4fss094h", "kvartal_3-2022", rows, store);
            p.calc();
            // For the third quarter, the second quarter's row (code 3) is taken, so T7R1C1 is 70
            // from 3.xml.
            Assert.Equal("70", p.getRazdelByAbsoluteTag("F4INFO").getAtribValueByTagname("T7R1C1"));
            Rows none = new Rows();
            p = open("form_4fss094h", "kvartal_2-2022", none, store);
            // With no history, DocPrevLoad gives null and remembers it: the second call makes no
            // second query.
            Assert.Null(p.DocPrevLoad());
            Assert.Null(p.DocPrevLoad());
            Assert.Single(none.Sqls);
            p = open("form_4fss094h", "kvartal_2-2022");
            p.calc();
            // Without any provider, the carry-over still calculates and gives 0.
            Assert.Equal("0", p.getRazdelByAbsoluteTag("F4INFO").getAtribValueByTagname("T7R1C1"));
        }

        [Fact]
        public void PowerOfAttorneyWritesEntrustmentAsBooleanAndReadsItBack()
        {
            proc2018_hierar p = open("FssDover");
            PanelLight auth = p.hierarMain.Light.getPanelByXpath("authorities/authority");
            auth.findAtribByXpath("mnemonic/@entrustment").Value = "1";
            // The copy of the authority panel gets 0 while the original keeps 1, so the file has
            // two authorities in order.
            p.hierarMain.Light.getPanelByXpath("authorities").addPanelLike(auth).findAtribByXpath("mnemonic/@entrustment").Value = "0";
            XmlDocument file = write(p, false);
            XmlNamespaceManager nsm = p.getNsm();
            // Each step of the path is qualified with the form's prefix so that SelectNodes can
            // resolve it through nsm.
            string path = p.getPathWithPrefix("authorities/authority/mnemonic") + "/@entrustment";
            // On writing, 1 becomes true and 0 becomes false, but the panel itself still holds 1.
            Assert.Equal(new[] { "true", "false" }, file.DocumentElement.SelectNodes(path, nsm).Cast<XmlNode>().Select(n => n.Value));
            Assert.Equal("1", auth.findAtribValueByXpath("mnemonic/@entrustment"));
            proc2018_hierar q = open("FssDover");
            q.xmlLoadFromDoc(file);
            // Reading back maps true and false to 1 and 0 in the same order.
            Assert.Equal(new[] { "1", "0" }, q.hierarMain.Light.getPanelsByXPathFull("authorities/authority/mnemonic").Select(m => m.getAtribValueByTagname("entrustment")));
        }

        [Fact]
        public void LetterRepeatsNoAttachmentNameAndTakesTheImportedFilesFolder()
        {
            proc2018_hierar p = open("fss_313");
            PanelLight docs = p.hierarMain.Light.getPanelOwnByTagName("v011:provideDocs");
            docs.findAtribByXpath("v011:attachment/@v011:name").Value = "A.pdf";
            docs.findAtribByXpath("v011:attachment/@v011:nameFull").Value = "c:\\in\\A.pdf";
            // nameFull is kept in the model but left out of the written file.
            Assert.DoesNotContain("nameFull", write(p, false).OuterXml);
            p.hierarMain.Light.addPanelLike(docs).findAtribByXpath("v011:attachment/@v011:name").Value = "a.PDF";
            // Attachment names are compared ignoring case: A.pdf and a.PDF give exactly one error,
            // which names the second.
            Assert.Single(p.control(), e => e.Text.Contains("повторяющееся имя вложения: [a.PDF]"));

            Assert.Null(p.readAbonentDataFromXml(write(p, false)));
            // With no abonent read from the letter, compareAbonents still returns true against
            // this abonent.
            Assert.True(p.compareAbonents(null, ul()));
            proc2018_hierar q = open("fss_313");
            // Sets the private importedFromWay field directly to a relative path in the folder
            // "in".
            typeof(FormProcGeneric).GetField("importedFromWay", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(q, Path.Combine("in", "reply.xml"));
            q.xmlLoadFromDoc(write(p, false));
            // Runs the private beforeVisualize on the main panel; after it, the second
            // attachment's nameFull is the imported file's folder joined with its name.
            typeof(proc2018_hierar).GetMethod("beforeVisualize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(q, new object[] { q.hierarMain.Light });
            Assert.Equal("in\\a.PDF", q.hierarMain.Light.getPanelsOwnByTagName("v011:provideDocs")[1].findAtribValueByXpath("v011:attachment/@v011:nameFull"));
        }

        [Fact]
        public void EventIsOneOfFourAndSalaryNeedsTwoYears()
        {
            proc2018_hierar p = open("fssEventLife");
            List<PanelHierar> kinds = p.getAllHierars().Single(h => h.TagName == "event").listChildHierarhs;
            // As opened, exactly one of the four kinds is included, so no message mentions the
            // four razdels.
            Assert.DoesNotContain(p.control(), e => e.Text.Contains("четырех"));
            kinds[2].Light.Excluded = false;
            // Including kinds[2] on top of the included one gives the "only one" message;
            // excluding all four gives the "must be" message.
            Assert.Single(p.control(), e => e.Text == "Может быть включен только один из четырех разделов");
            kinds.ForEach(h => h.Light.Excluded = true);
            Assert.Single(p.control(), e => e.Text == "Должен быть включен один из четырех разделов");

            p = open("fssInsuredPersonSalary");
            p.selectRazdel(p.hierarMain);
            // A single year panel draws the two-preceding-years message; adding a second year
            // clears it.
            Assert.Single(p.control(), e => e.Text.Contains("два предшествующих года"));
            PanelLight years = p.hierarMain.Light.getPanelByXpath("periodInfo/twoPrevYears");
            years.addPanelLike(years.getPanelOwnByTagName("year"));
            Assert.DoesNotContain(p.control(), e => e.Text.Contains("два предшествующих года"));
        }

        [Fact]
        public void AddressSearchFindsHousesByEveryWordAndGivesTheirParts()
        {
            FiasClient c = new FiasClient();
            // Every word of the query must match, whatever its case; two houses on that street
            // match, returned in order.
            Assert.Equal(new[] { "7", "9" }, c.search("москва тверская", 10).Select(a => a.House));
            // Commas are ignored and the number narrows the match to a single house.
            Assert.Single(c.search("Москва, Тверская 9", 10));
            // A blank query gives no results, and the limit caps the count even when more houses
            // match.
            Assert.Empty(c.search("  ", 10));
            Assert.Single(c.search("москва", 1));
            AddrItem a = AddrItem.fromFias(c.search("нахабино чкалова", 10).Single());
            // fromFias spreads the found house into address parts; here the city is empty because
            // a settlement is given instead.
            Assert.Equal(new[] { "143405", "50", "г.о. Красногорск", "", "п. Нахабино", "ул. Чкалова", "5", "1" },
                new[] { a.Index, a.KodReg, a.District, a.City, a.NaselPunkt, a.Street, a.Home, a.Korpus });
            Assert.Equal("5f1c2a40-0001-4a6e-9b1e-000000000008", a.getGuid());
            // A planning-structure element found by the search lands in PlaniStru.
            Assert.Equal("мкр. Купелинка", AddrItem.fromFias(c.search("сапроново", 10).Single()).PlaniStru);
        }

        /// <summary>The register's template (its class makes brushes, so it is not created here).</summary>
        [Fact]
        public void RegisterImportRulesNameTheRowsValuesAndReadTheSickLeaveFile()
        {
            XmlDocument t = new XmlDocument();
            t.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forms", "fss_reestr_ln_2020.xml"));
            // The TextBox1 tags under the ROW element are the register's columns, which every rule
            // must name.
            XmlNode row = t.SelectSingleNode("//elem[@TagName='ROW']");
            HashSet<string> tags = new HashSet<string>(row.SelectNodes(".//TextBox1/@TagName").Cast<XmlNode>().Select(n => n.Value));
            // Gives the lines of a named list in the template, trimmed, for later rule parsing.
            Func<string, string[]> list = n => t.SelectSingleNode("form/lists/list[@name='" + n + "']").InnerText.Split('\n').Select(s => s.Trim()).ToArray();
            XmlDocument ln = new XmlDocument();
            ln.LoadXml("<Envelope><responseRow xmlns=\"http://www.fss.ru/integration/types/eln/ins/v01\" xmlns:n=\"http://www.fss.ru/integration/types/eln/v01\">"
                + "<lnCode>910000000001</lnCode><snils>11223344595</snils><surname>Петров</surname><bozFlag>true</bozFlag>"
                + "<treatPeriods><treatFullPeriod><treatPeriod><n:treatDt1>2020-03-01</n:treatDt1></treatPeriod></treatFullPeriod></treatPeriods></responseRow></Envelope>");
            XmlNamespaceManager nsm = new XmlNamespaceManager(ln.NameTable);
            nsm.AddNamespace("a", "http://www.fss.ru/integration/types/eln/ins/v01");
            nsm.AddNamespace("ns2", "http://www.fss.ru/integration/types/eln/v01");
            Dictionary<string, string> got = new Dictionary<string, string>();
            foreach (string[] rule in list("import").Select(s => s.Split('-')))
            {
                // Each rule reads "xpath - FIELD;options", and only the part before ';' must be a
                // column.
                string field = rule[1].Trim().Split(';')[0];
                Assert.Contains(field, tags);
                // XPaths are relative to responseRow and use the prefixes a and ns2 bound above; a
                // rule whose node is absent is skipped.
                XmlNode n = ln.DocumentElement.FirstChild.SelectSingleNode(rule[0].Trim(), nsm);
                if (n != null) got[field] = n.InnerText;
            }
            // Five fields are found in rule order; DATE1 comes from the nested treatDt1 under the
            // second namespace.
            Assert.Equal(new[] { "LN_CODE", "SNILS", "SURNAME", "BOZ_FLAG", "DATE1" }, got.Keys);
            Assert.Equal("2020-03-01", got["DATE1"]);
            for (int i = 1; i <= 5; i++)
                Assert.All(list("doc_type" + i), f => Assert.Contains(f.Replace("|u", ""), tags));
            // Only two columns end in _A1.
            Assert.Equal(new[] { "ADDR_A1", "ADDR2_A1" }, tags.Where(s => s.EndsWith("_A1")));
        }

        [Fact]
        public void RegisterPassportNumberIsTwoSpacedPairsAndSixDigits()
        {
            // Created without running any constructor, so its fields keep default values and only
            // the invoked check runs.
            fss_reestr_ln_2020 p = (fss_reestr_ln_2020)FormatterServices.GetUninitializedObject(typeof(fss_reestr_ln_2020));
            MethodInfo check = typeof(fss_reestr_ln_2020).GetMethod("check_ser_nom", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<string, int> errors = no =>
            {
                PanelLight row = new PanelLight(p);
                // Each call builds a one-row panel with ID_TYPE 21 and the tested ID_NO, and
                // counts the errors check_ser_nom appends.
                row.addAtribExtra(p, "ID_TYPE", "21");
                row.addAtribExtra(p, "ID_NO", no);
                List<PanelError> res = new List<PanelError>();
                check.Invoke(p, new object[] { row, res });
                return res.Count;
            };
            Assert.Equal(0, errors("45 06 123456"));
            // Two spaced pairs followed by six digits pass; a space inside the six digits gives
            // one error.
            Assert.Equal(1, errors("45 06 12 456"));
        }
    }
}
