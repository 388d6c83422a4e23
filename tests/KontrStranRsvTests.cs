/*
 * Builds forms from the resource assembly by class name, fills their panels the way a user would,
 * then checks the messages of control(), the names and XML produced by write, and the values
 * restored by xmlLoadFromDoc. Each form is made by open, which runs createForm and then initModel
 * with the layout from the base directory; forms that need earlier filings also get a Rows
 * provider and a folder of saved files named by history code. Abonent fields feed the file name,
 * the tax authority code and the payer sections, so several tests call beforeAllInNabivalka after
 * changing them and before reading the name again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using CommonDataProviderLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;
using Xunit;
using static WpfForms.Tests.Forms2018;

namespace WpfForms.Tests
{
    /// <summary>
    /// Controlled deals UtUvknrsd503-505, OnOttrebko501, the forms on pages StranUchGeneric
    /// (OnStranotch501, On_Uv_Uch_Mgr501) and insurance contributions NoRaschsv502-505, without their screens.
    /// </summary>
    public class KontrStranRsvTests
    {
        /// <summary>
        /// A legal entity with a KPP, two different tax codes and one separate division in
        /// ObosobList; a new instance per call because tests change its fields.
        /// </summary>
        static Abonent ul()
        {
            return new Abonent { Id = 5, Inn = "7701234567", Kpp = "770101001", NaimOrg = "Ромашка", Taxcode1 = "7701", Taxcode2 = "7702", Fam = "Иванов", Ima = "Иван", ObosobList = "770201001-Филиал" };
        }

        /// <summary>
        /// An individual with a twelve-digit INN and only the first tax code, one instance shared
        /// by the tests that use it.
        /// </summary>
        static readonly Abonent ip = new Abonent { Inn = "770123456789", Taxcode1 = "7701", Fam = "Петров", Ima = "Петр" };

        /// <summary>
        /// Single throws unless exactly one type has the name. initModel must run before any panel
        /// is read; with sql null no provider is set, and store null leaves the form without a file
        /// folder.
        /// </summary>
        static proc2018_generic open(string name, Abonent abn, string period = "year_1-2024", int corr = 0, Rows sql = null, string store = null)
        {
            Type t = typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly.GetTypes().Single(x => x.Name == name);
            FormInfo info = new FormInfo { PeriodOnForm = PeriodInfo.parse(period), Corr = corr, FilePath = store };
            if (sql != null) info.setSql(sql);
            proc2018_generic p = (proc2018_generic)FormStart.createForm(t, abn, info);
            p.initModel(FormStart.loadLayout(p, AppDomain.CurrentDomain.BaseDirectory));
            return p;
        }

        /// <summary>
        /// The folder exists on return, so saved files can be written into it at once.
        /// </summary>
        static string newStore()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ControlledDealsFileIdNamesTheSenderAndIsWrittenThreeTimes()
        {
            Abonent abn = ul();
            proc2018_generic p = open("UtUvknrsd503", abn);
            p.beforeAllInNabivalka();
            // Expected prefix: form prefix, both tax codes, INN then KPP, today as yyyyMMdd and an
            // underscore; only the prefix is compared because the rest of the name differs per
            // call.
            string id = "UT_UVKNRSD_7701_7702_7701234567770101001_" + DateTime.Now.ToString("yyyyMMdd") + "_";
            Assert.StartsWith(id, p.getFilename());
            XmlDocument f = write(p, false);
            // The file id plus .xml must equal the file name, and a correction-0 filing repeats
            // that id in ИдФайлИсх and ИдФайлПерв.
            Assert.Equal(p.getFilename(), f.DocumentElement.GetAttribute("ИдФайл") + ".xml");
            Assert.Equal(f.DocumentElement.GetAttribute("ИдФайл"), f.DocumentElement.GetAttribute("ИдФайлИсх"));
            Assert.Equal(f.DocumentElement.GetAttribute("ИдФайл"), f.DocumentElement.GetAttribute("ИдФайлПерв"));
            // КодНО is expected to come from the second tax code, 7702, not the first.
            Assert.Equal("7702", f.SelectSingleNode("Файл/Документ/@КодНО").Value);

            // The plugin lists the head KPP first, then the division's.
            Assert.Equal(new[] { "770101001", "770201001" }, new RefPluginObosob().getList(p).Select(r => r[0]));
            // Picking the division's KPP sets isHeadInsteadObosobka, keeps the head KPP in the
            // file-name prefix and puts the chosen KPP into the written payer.
            p.getFirstPanel().getAtribByIdFromDeep("кпп_id").Value = "770201001";
            Assert.True(p.isHeadInsteadObosobka);
            p.beforeAllInNabivalka();
            Assert.StartsWith(id, p.getFilename());
            Assert.Equal("770201001", write(p, false).SelectSingleNode("//НПЮЛ/@КПП").Value);

            // With a legal-entity representative the name carries its INN and KPP; once the
            // representative is an individual, only its INN.
            abn.isUP = true;
            abn.PredstInn = "7709876543";
            abn.PredstKpp = "770901001";
            abn.PredstIsUl = true;
            p.beforeAllInNabivalka();
            Assert.Contains("_7709876543770901001_", p.getFilename());
            abn.PredstIsUl = false;
            p.beforeAllInNabivalka();
            Assert.Contains("_7709876543_", p.getFilename());
        }

        [Fact]
        public void IndividualsInnIsTheTextOfИННФЛAndOnlyItOrСвФЛIsGiven()
        {
            proc2018_generic p = open("UtUvknrsd503", ip);
            p.beforeAllInNabivalka();
            // With no second tax code set, the expected prefix repeats the first one.
            Assert.StartsWith("UT_UVKNRSD_7701_7701_770123456789_", p.getFilename());
            XmlDocument f = write(p, false);
            // For an individual the INN is the text of ИННФЛ, not an attribute, and
            // readAbonentDataFromXml reads it back from there.
            Assert.Equal("770123456789", f.SelectSingleNode("Файл/Документ/СвНП/НПФЛ/ИННФЛ").InnerText);
            Assert.Equal("Петров", f.SelectSingleNode("Файл/Документ/СвНП/НПФЛ/ФИО/@Фамилия").Value);
            Assert.Equal("770123456789", p.readAbonentDataFromXml(f).Inn);

            // The separate test form keeps the same INN as attribute ИНН of ИННФЛ after loading
            // the file.
            proc2018_generic q = open("UtUvknrsd503_test", ip);
            q.xmlLoadFromDoc(f);
            Assert.Equal("770123456789", q.getFirstPanel().findAtribValueByXpath("СвНП/НПФЛ/ИННФЛ/@ИНН"));
            // An INN alone draws no either-or message; adding a birth date in СвФЛ beside it does.
            Assert.DoesNotContain(p.control(), e => e.Text.Contains("может быть заполнен"));
            p.getFirstPanel().findAtribByXpath("СвНП/НПФЛ/СвФЛ/@ДатаРожд").Value = "01.02.1980";
            Assert.Contains(p.control(), e => e.Text.Contains("может быть заполнен"));
        }

        [Fact]
        public void DealNumbersMustNameParticipantsOfTheDeal()
        {
            proc2018_generic p = open("UtUvknrsd505", ul());
            // Section 1 lists participant 1 only; the subject section then refers to 2, drawing a
            // warning, and the later-sale section refers to 3, drawing a message on that panel.
            p.getRazdelByAbsoluteTag("СвОргУчаст").setAtrValueByTag("НомПорСд", "1");
            PanelAtrib num = p.getRazdelByAbsoluteTag("ПредмСд").findAtribByXpath("ПерПредСд/@НомУчСд");
            num.Value = "2";
            PanelLight later = p.getRazdelByAbsoluteTag("СвСдПослРеал");
            later.Excluded = false;
            later.findAtribByXpath("СвСделка/@НомДрУчСд").Value = "3";
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Atrib == num && e.ErrType == ErrorType.WARNING && e.Text.Contains("раздел 2 или 3"));
            Assert.Contains(res, e => e.Light == later && e.Text.Contains("раздел 4"));
            // Referring to a listed participant clears the warning; with the sections holding the
            // references excluded, neither message appears even for number 2.
            num.Value = "1";
            Assert.DoesNotContain(p.control(), e => e.Atrib == num);
            num.Value = "2";
            p.getRazdelByAbsoluteTag("СвПредмСдН").Excluded = true;
            later.Excluded = true;
            Assert.DoesNotContain(p.control(), e => e.Atrib == num || e.Light == later);
        }

        [Fact]
        public void DocumentRequestTakesThePayersSectionAndTheChosenDocument()
        {
            proc2018_generic p = open("OnOttrebko501", ip);
            PanelLight docUl = p.getRazdelByAbsoluteTag("ДокЮЛ");
            PanelLight docFl = p.getRazdelByAbsoluteTag("ДокФЛ");
            // For an individual abonent the legal-entity document section starts excluded and the
            // payer's INN is filled in from the abonent.
            Assert.True(docUl.Excluded);
            Assert.False(docFl.Excluded);
            Assert.Equal("770123456789", p.getFirstPanel().findAtribValueByXpath("Лицо/НПФЛ/@ИННФЛ"));
            // Document kind 03 requires the ИИС section but draws nothing for ДокСчетФЛ.
            docFl.setAtrValueByTag("ПризнДок", "03");
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Light.TagName == "ИИС" && e.Text.StartsWith("Раздел включен"));
            Assert.DoesNotContain(res, e => e.Light.TagName == "ДокСчетФЛ");
            // Including the legal-entity section makes its ПризнДок an error for an individual
            // payer.
            docUl.Excluded = false;
            Assert.Contains(p.control(), e => e.Light == docUl && e.Atrib.TagName == "ПризнДок" && e.Text.EndsWith("только юл"));

            proc2018_generic q = open("OnOttrebko501", ul());
            // The file-name prefix follows the KPP typed into the payer, read here without a
            // beforeAllInNabivalka call.
            q.getFirstPanel().findAtribByXpath("Лицо/НПЮЛ/@КПП").Value = "770201001";
            Assert.StartsWith("ON_OTTREBKO_7701_7702_7701234567770201001_", q.getFilename());
        }

        [Fact]
        public void PagesAreDocumentsContentAndItsSectionsEachWithItsRules()
        {
            proc2018_generic p = open("OnStranotch501", ul());
            PanelLight first = p.getFirstPanel();
            // The first page is the document content and has no tag; Раздел2 is the only section
            // page at start.
            Assert.Null(first.TagName);
            Assert.Equal(new[] { null, "Раздел2" }, p.getVkladkas().Select(h => h.TagName));
            first.findAtribByXpath("ОтчПер/@ДатаНач").Value = "2024-01-01";
            first.findAtribByXpath("СвНП/Раздел1/@НомКорРазд1").Value = "0";
            // With section 1 at correction number 0, a missing СтатУчМГ is an error; the
            // correction-1 form at the end draws none.
            Assert.Contains(p.control(), e => e.Atrib != null && e.Atrib.TagName == "СтатУчМГ");
            first.findAtribByXpath("СвНП/Раздел1/@СтатУчМГ").Value = "CBC701";

            PanelHierar h1 = p.getVkladkas()[1];
            PanelLight r2 = h1.Light;
            r2.setAtrValueByTag("СтрНалРезид", "DE");
            PanelLight member = r2.getPanelOwnByTagName("УчастникМГ");
            // A member resident in RU draws a missing ИННЮЛ but no НомНП message; code CBC513
            // draws a ДопИнфУч message, and the registration number draws a control-number
            // message.
            member.setAtrValueByTag("СтрНалРезид", "RU");
            member.setAtrValueByTag("СтрРегНом", "RU");
            member.setAtrValueByTag("РегНом", "1027700132194");
            member.findAtribByXpath("СвСтранТипДоп/ТипЭкДеят/@attr1").Value = "CBC513";
            // createHierarhFromElemNode adds a second Раздел2 page from the same node; two pages
            // both at DE draw a uniqueness message on the copy, and FR clears it before writing.
            PanelLight r2b = p.createHierarhFromElemNode(h1.getNodeElem(), h1.Parent, null).Light;
            r2b.setAtrValueByTag("СтрНалРезид", "DE");
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Atrib != null && e.Atrib.TagName == "ИННЮЛ" && e.Atrib.Parent == member);
            Assert.DoesNotContain(res, e => e.Atrib != null && e.Atrib.TagName == "НомНП" && e.Atrib.Parent == member);
            Assert.Contains(res, e => e.Atrib != null && e.Atrib.TagName == "ДопИнфУч" && e.Text.Contains("CBC513"));
            Assert.Contains(res, e => e.Atrib != null && e.Atrib.TagName == "РегНом" && e.Text.Contains("контрольное число"));
            Assert.Contains(res, e => e.Light == r2b && e.Text.Contains("уникальные значения страны"));
            r2b.setAtrValueByTag("СтрНалРезид", "FR");

            // The written file is expected to have the id prefix, the form's КНД, КодНО from the
            // second tax code, a formation time, the typed start date, section ids, and two
            // Раздел2 pages each with its own id and an activity id.
            XmlDocument f = write(p, false);
            XmlElement doc = (XmlElement)f.SelectSingleNode("Файл/Документ");
            Assert.StartsWith("ON_STRANOTCH_7701_7702_7701234567770101001_", f.DocumentElement.GetAttribute("ИдФайл"));
            Assert.Equal("1150029", doc.GetAttribute("КНД"));
            Assert.Equal("7702", doc.GetAttribute("КодНО"));
            Assert.NotEmpty(doc.GetAttribute("ДатаВрФорм"));
            Assert.Equal("2024-01-01", doc.SelectSingleNode("ОтчПер/@ДатаНач").Value);
            Assert.NotNull(doc.SelectSingleNode("СвНП/Раздел1/@ИдРазд1"));
            Assert.Equal(new[] { "DE", "FR" }, doc.SelectNodes("Раздел2/@СтрНалРезид").Cast<XmlNode>().Select(n => n.Value));
            Assert.Equal(2, doc.SelectNodes("Раздел2[@ИдРазд2]/ПокДеятУчМГ/@ИдПокДеятУчМГ").Count);

            // Loading the file back into a new form gives three pages, with the section pages in
            // written order and every typed value restored.
            proc2018_generic q = open("OnStranotch501", ul());
            q.xmlLoadFromDoc(f);
            Assert.Equal(3, q.getVkladkas().Count);
            Assert.Equal("FR", q.getPanelLightByIndex(2).getAtribValueByTagname("СтрНалРезид"));
            Assert.Equal("CBC701", q.getFirstPanel().findAtribValueByXpath("СвНП/Раздел1/@СтатУчМГ"));
            Assert.Equal("CBC513", q.getPanelLightByIndex(1).findAtribValueByXpath("УчастникМГ/СвСтранТипДоп/ТипЭкДеят/@attr1"));

            proc2018_generic corr = open("OnStranotch501", ul(), corr: 1);
            Assert.DoesNotContain(corr.control(), e => e.Atrib != null && e.Atrib.TagName == "СтатУчМГ");
        }

        [Fact]
        public void FormationTimeIsWrittenInUtcOnAMachineOfAnotherZone()
        {
            // TZ is switched and the zone cache cleared so the process's local zone changes; the
            // finally block restores both even when an assert fails.
            string tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Moscow");
            TimeZoneInfo.ClearCachedData();
            try
            {
                string stamp = write(open("OnStranotch501", ul()), false).SelectSingleNode("Файл/Документ/@ДатаВрФорм").Value;
                // Read as UTC, the stamp must fall within the last minute, so a local time written
                // without conversion would miss by the zone's offset.
                DateTime utc = XmlConvert.ToDateTime(stamp, XmlDateTimeSerializationMode.Utc);
                Assert.InRange(utc, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void CorrectionMustRenumberTheSectionsItChanges()
        {
            // The first filing is saved as 7.xml to match history code 7 of the same period; code
            // 8 belongs to another year.
            string store = newStore();
            proc2018_generic first = open("OnStranotch501", ul());
            first.getFirstPanel().findAtribByXpath("СвНП/Раздел1/@НомКорРазд1").Value = "0";
            first.getFirstPanel().findAtribByXpath("СвНП/Раздел1/@СтатУчМГ").Value = "CBC701";
            first.getPanelLightByIndex(1).setAtrValueByTag("СтрНалРезид", "DE");
            first.getPanelLightByIndex(1).setAtrValueByTag("НомКорРазд2", "0");
            write(first, true).Save(Path.Combine(store, "7.xml"));

            proc2018_generic p = open("OnStranotch501", ul(), corr: 1, sql: new Rows(new object[] { 7, 0, "year_1-2024" }, new object[] { 8, 0, "year_1-2023" }), store: store);
            // The flag is set only around the load and cleared before any checks.
            p.IsDatabaseSaveLoad = true;
            p.xmlLoadFromDoc(write(first, true));
            p.IsDatabaseSaveLoad = false;
            // Correction 0 resolves to history code 7, and correction 1 has no row.
            Assert.Equal(7, p.getCorrByNumber(0).FormCode);
            Assert.Null(p.getCorrByNumber(1));
            // Sections loaded unchanged draw no renumbering message.
            Assert.DoesNotContain(p.control(), e => e.Text.StartsWith("Данные в разделе"));

            // Changing data in sections 1 and 2 without raising their correction numbers draws a
            // message on each page; raising НомКорРазд1 to 1 clears section 1's message only.
            p.getFirstPanel().findAtribByXpath("СвНП/Раздел1/@СтатУчМГ").Value = "CBC702";
            p.getPanelLightByIndex(1).getPanelOwnByTagName("ПокДеятУчМГ").setAtrValueByTag("Выруч", "10");
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Light == p.getFirstPanel() && e.Text.StartsWith("Данные в разделе 1"));
            Assert.Contains(res, e => e.Light == p.getPanelLightByIndex(1) && e.Text.StartsWith("Данные в разделе 2"));
            p.getFirstPanel().findAtribByXpath("СвНП/Раздел1/@НомКорРазд1").Value = "1";
            Assert.DoesNotContain(p.control(), e => e.Text.StartsWith("Данные в разделе 1"));
        }

        [Fact]
        public void GroupNoticeSectionsAreSwitchedOnPagesWithTheirRules()
        {
            proc2018_generic p = open("On_Uv_Uch_Mgr501", ul());
            // Pages are the content, Раздел1 and Раздел2.
            Assert.Equal(new[] { null, "Раздел1", "Раздел2" }, p.getVkladkas().Select(h => h.TagName));
            PanelLight first = p.getFirstPanel();
            // An end date before the start draws a message on ДатаОконч, and status 2 draws the
            // status rule while section 2 is off.
            first.findAtribByXpath("ОтчПер/@ДатаНач").Value = "2024-12-31";
            first.findAtribByXpath("ОтчПер/@ДатаОконч").Value = "2024-01-01";
            first.findAtribByXpath("СвНП/@СтатУчМГ").Value = "2";
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Atrib != null && e.Atrib.TagName == "ДатаОконч" && e.Text.Contains("больше или равно"));
            Assert.Contains(res, e => e.Text.StartsWith("Если СтатУчМГ != 1"));

            PanelHierar h2 = p.getVkladkas()[2];
            // Including section 2 clears the status message; ПрСтрПред 2 needs ФОИВ on that page,
            // and a copy with the same INN draws a repeat message on the copy.
            h2.Light.Excluded = false;
            h2.Light.setAtrValueByTag("ИНН", "7701234567");
            h2.Light.setAtrValueByTag("ПрСтрПред", "2");
            PanelLight copy = p.createHierarhFromElemNode(h2.getNodeElem(), h2.Parent, null).Light;
            copy.Excluded = false;
            copy.setAtrValueByTag("ИНН", "7701234567");
            res = p.control();
            Assert.DoesNotContain(res, e => e.Text.StartsWith("Если СтатУчМГ != 1"));
            Assert.Contains(res, e => e.Atrib != null && e.Atrib.TagName == "ФОИВ" && e.Atrib.Parent == h2.Light);
            Assert.Contains(res, e => e.Light == copy && e.Text.StartsWith("ИНН в разделе 2 встретился второй раз"));
        }

        [Fact]
        public void ContributionsTakeTheirPreviousFiling()
        {
            string store = newStore();
            // Files are named by history code, and each root's n tells which one was read.
            File.WriteAllText(Path.Combine(store, "1.xml"), "<Файл n='1'/>");
            File.WriteAllText(Path.Combine(store, "2.xml"), "<Файл n='2'/>");
            File.WriteAllText(Path.Combine(store, "3.xml"), "<Файл n='3'/>");
            // The third quarter has code 1 at correction 1 and code 2 at correction 0; code 3 is
            // the next year's first quarter.
            Rows rows = new Rows(new object[] { 1, 1, "kvartal_3-2020" }, new object[] { 2, 0, "kvartal_3-2020" }, new object[] { 3, 0, "kvartal_1-2021" });
            proc2018_generic q4 = open("NoRaschsv503", ul(), "kvartal_4-2020", 0, rows, store);
            // For the fourth quarter the previous filing is the third quarter's, looked up under
            // form NoRaschsv502, and the higher correction, code 1, wins over code 2.
            Assert.Equal("1", q4.DocPrevLoad().DocumentElement.GetAttribute("n"));
            Assert.Contains("form_name='NoRaschsv502'", rows.LastSql);
            Assert.Contains("fh_period ='kvartal_3-2020'", rows.LastSql);

            // With no rows the empty result is kept, so the second DocPrevLoad makes no new query
            // and Calls stays 1.
            Rows none = new Rows();
            proc2018_generic empty = open("NoRaschsv503", ul(), "kvartal_4-2020", 0, none, store);
            Assert.Null(empty.DocPrevLoad());
            Assert.Null(empty.DocPrevLoad());
            Assert.Equal(1, none.Calls);

            // For the second quarter the previous filing is code 3, and DocPrevLoad also stores it
            // in DocPrev.
            proc2018_generic q2 = open("NoRaschsv503", ul(), "kvartal_2-2021", 0, rows, store);
            Assert.Equal("3", q2.DocPrevLoad().DocumentElement.GetAttribute("n"));
            Assert.Equal("3", q2.DocPrev.DocumentElement.GetAttribute("n"));
        }

        [Fact]
        public void ContributionsAddTheQuarterToThePreviousTotals()
        {
            proc2018_generic p = open("NoRaschsv504", ul(), "kvartal_2-2021");
            XmlDocument prev = new XmlDocument();
            // The previous total 1000,50 uses a comma as decimal separator.
            prev.LoadXml("<Файл><Документ><РасчетСВ><ОбязПлатСВ><РасчСВ_ОСС.ВНМ><РасчСВ_ОСС.ВНМКод ТарифПлат='01'>"
                + "<ВыплНачислФЛ СумВсегоПер='1000,50'/><НачислСВ СумВсегоПер='7'/></РасчСВ_ОСС.ВНМКод></РасчСВ_ОСС.ВНМ></ОбязПлатСВ></РасчетСВ></Документ></Файл>");
            p.DocPrev = prev;
            PanelLight code = p.getRazdelByAbsoluteTag("РасчСВ_ОСС.ВНМ").getPanelOwnByTagName("РасчСВ_ОСС.ВНМКод");
            code.setAtrValueByTag("ТарифПлат", "01");
            PanelLight pay = code.getPanelOwnByTagName("ВыплНачислФЛ");
            pay.setAtrValueByTag("Сум1Посл3М", "200");
            pay.setAtrValueByTag("Сум2Посл3М", "300,25");
            PanelAtrib own = code.getPanelOwnByTagName("НачислСВ").getAtribByTagname("СумВсегоПер");
            // With AC off, the typed 5 survives calc unchanged.
            own.AC = false;
            own.Value = "5";
            // calc adds the quarter's months to the previous total: 1000,50 + 200 + 300,25 =
            // 1500.75, written with a point; the untouched НеОбложенСВ total becomes 0.
            p.calc();
            Assert.Equal("1500.75", pay.getAtribValueByTagname("СумВсегоПер"));
            Assert.Equal("0", code.getPanelOwnByTagName("НеОбложенСВ").getAtribValueByTagname("СумВсегоПер"));
            Assert.Equal("5", own.Value);
        }

        [Fact]
        public void ContributionsTypeTwoWantsZerosAndHeadcountItsRule()
        {
            proc2018_generic p502 = open("NoRaschsv502", ul(), "kvartal_3-2020");
            PanelLight r1 = p502.getRazdelByAbsoluteTag("ОбязПлатСВ");
            // Payer type 2 requires zeros in the УплПерДСО fields.
            r1.setAtrValueByTag("ТипПлат", "2");
            Assert.Contains(p502.control(), e => e.Atrib != null && e.Atrib.Parent.TagName == "УплПерДСО" && e.Text.Contains("должно содержать 0"));
            // Excluding section 1 draws the rule that section 1 or 2 must be included.
            r1.Excluded = true;
            Assert.Contains(p502.control(), e => e.Text == "Раздел 1 или 2 должны быть включены");

            proc2018_generic p504 = open("NoRaschsv504", ul(), "kvartal_1-2021");
            // In NoRaschsv504 payer type 2 makes СрЧисл required; ПоМесту 222 on the first page
            // lifts that, and no zero message appears there.
            p504.getRazdelByAbsoluteTag("ОбязПлатСВ").setAtrValueByTag("ТипПлат", "2");
            Assert.Contains(p504.control(), e => e.Atrib != null && e.Atrib.TagName == "СрЧисл" && e.Text.Contains("обязательно"));
            p504.getFirstPanel().setAtrValueByTag("ПоМесту", "222");
            Assert.DoesNotContain(p504.control(), e => e.Atrib != null && e.Atrib.TagName == "СрЧисл");
            Assert.DoesNotContain(p504.control(), e => e.Text.Contains("должно содержать 0"));
        }
    }
}
