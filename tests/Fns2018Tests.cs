/*
 * Runs the 2018 VAT, profit, mineral and foreign-income tax forms with no screen. Forms are opened
 * by type or name for a shared subscriber, by default for the second quarter of 2025 with
 * correction number 0. upload exports the way the user does, into a fresh temp folder, and load
 * reads any file back. The VAT tests depend on the sections Файл8 and the rest being written as
 * separate files beside the declaration and named in it. They also depend on the Nds subclass
 * setting importedFromWay before it loads, so those files are found again. The other tests fill a
 * few fields and assert the texts, targets and types of the errors control returns, and the values
 * calc writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using WpfFormsRes.forms.fns.nds;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>
    /// The 2018 tax forms NoNds506-511, NoPrib508-512, NoNdpi506 and NoDohinorg502/503 without their
    /// screen: their templates, the VAT sections written as files of their own, their checks and calculations.
    /// </summary>
    public class Fns2018Tests
    {
        /// <summary>
        /// Shared subscriber; its Oktmo 45000000 is the code the tests also put into ОКТМО fields
        /// so that pairs match.
        /// </summary>
        static readonly Abonent ul = new Abonent { Inn = "7701234567", Kpp = "770101001", NaimOrg = "Ромашка", Taxcode1 = "7701", Taxcode2 = "7702", Fam = "Иванов", Ima = "Иван", Oktmo = "45000000" };

        static proc2018_generic open(Type t, string period = "kvartal_2-2025", int corr = 0)
        {
            // The period string and correction number go into FormInfo. With kvartal_2-2025 the
            // declaration's Период comes out as 22, and with corr 0 the section files carry
            // НомКорр 0.
            proc2018_generic p = (proc2018_generic)FormStart.createForm(t, ul, new FormInfo { PeriodOnForm = PeriodInfo.parse(period), Corr = corr });
            p.initModel(FormStart.loadLayout(p, AppDomain.CurrentDomain.BaseDirectory));
            return p;
        }

        static proc2018_generic open(string name, string period = "kvartal_2-2025", int corr = 0)
        {
            return open(typeof(NoNds506).Assembly.GetTypes().Single(x => x.Name == name), period, corr);
        }

        static string newDir()
        {
            // A new folder per call, so directory listings in a test see only the files that test
            // wrote.
            string dir = Path.Combine(Path.GetTempPath(), "fns2018_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Exports the form as the user does: the file under its name, then afterUpload; the file's path.</summary>
        static string upload(proc2018_generic p, string dir)
        {
            string fn = Path.Combine(dir, p.getFilename());
            // The steps follow the host's export: beforeUpload, then the declaration written under
            // getFilename, then afterUpload with its path. After that the VAT section files also
            // sit in the folder.
            p.beforeUpload();
            using (FileStream fs = File.Create(fn)) p.createRes1(fs, false);
            p.afterUpload(fn);
            return fn;
        }

        static XmlDocument load(string fn)
        {
            XmlDocument d = new XmlDocument();
            d.Load(fn);
            return d;
        }

        /// <summary>NoNds506 as the host imports into it: from the file's folder.</summary>
        public class Nds : NoNds506
        {
            public override string getFormFilename()
            {
                return "NoNds506";
            }

            public void importFrom(string fn)
            {
                // The path must be set before loading: the section files named in the declaration
                // are looked for in its folder.
                importedFromWay = fn;
                xmlLoadFromDoc(load(fn));
            }
        }

        static PanelLight book8(proc2018_generic p)
        {
            // In the form, the purchase book sits inside the declaration's tree under Файл8. In
            // the export, Файл8 is missing from the declaration and the book is written to a file
            // of its own.
            return p.hierarMain.getChildRazdelByXpath("Документ/НДС/Файл8/Документ/КнигаПокуп").Light;
        }

        [Fact]
        public void VatSectionsAreFilesOfTheirOwnNamedInTheDeclarationAndLoadBack()
        {
            proc2018_generic p = open(typeof(Nds));
            PanelLight book = book8(p);
            book.Excluded = false;
            book.setAtrValueByTag("ПризнСвед8", "0");
            PanelLight row = book.getChildRazdelLights()[0];
            row.setAtrValueByTag("НомерПор", "1");
            row.setAtrValueByTag("attr1", "01");
            row.setAtrValueByTag("СумНДСВыч", "20.00");
            // calc runs before export. The flags then read 1 for section 8 and for the 8-12
            // summary, and 0 for sections 9 and 12.
            p.calc();
            string dir = newDir(), fn = upload(p, dir);
            XmlDocument main = load(fn);

            XmlElement root = main.DocumentElement;
            Assert.Equal("22", main.SelectSingleNode("Файл/Документ/@Период").Value);
            Assert.Equal(new[] { "1", "1", "0", "0" }, new[] { "ПризнНал8-12", "ПризнНал8", "ПризнНал9", "ПризнНал12" }.Select(root.GetAttribute));
            Assert.Null(main.SelectSingleNode("//Файл8"));
            Assert.Null(main.SelectSingleNode("//КнигаПрод"));
            // The declaration names the section 8 file in НаимКнПок. The name starts with NO_NDS.8
            // and the same tax codes, INN and KPP as the main file.
            string name8 = main.SelectSingleNode("Файл/Документ/НДС/КнигаПокуп/@НаимКнПок").Value;
            Assert.StartsWith("NO_NDS.8_7701_7702_7701234567770101001_", name8);
            // The export folder holds exactly two files: the declaration and the section 8 file.
            Assert.Equal(new[] { Path.GetFileName(fn), name8 }.OrderBy(x => x), Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(x => x));

            XmlDocument sec = load(Path.Combine(dir, name8));
            // The section file's ИдФайл is its own file name without the extension, and its
            // ВерсФорм matches the declaration's 5.06.
            Assert.Equal(Path.GetFileNameWithoutExtension(name8), sec.DocumentElement.GetAttribute("ИдФайл"));
            Assert.Equal("5.06", sec.DocumentElement.GetAttribute("ВерсФорм"));
            XmlElement doc8 = (XmlElement)sec.SelectSingleNode("Файл/Документ");
            Assert.Equal(new[] { "0000080", "0", "0" }, new[] { "Индекс", "НомКорр", "ПризнСвед8" }.Select(doc8.GetAttribute));
            // The row field attr1 is written as the КодВидОпер element of row 1.
            Assert.Equal("01", sec.SelectSingleNode("Файл/Документ/КнигаПокуп/КнПокСтр[@НомерПор='1']/КодВидОпер").InnerText);

            Nds q = (Nds)open(typeof(Nds));
            // Importing into a fresh form reads the book back from its file: the section is
            // included again and the row amount returns.
            q.importFrom(fn);
            PanelLight b = book8(q);
            Assert.False(b.Excluded);
            Assert.Equal("0", b.getAtribValueByTagname("ПризнСвед8"));
            Assert.Equal("20.00", b.getChildRazdelLights()[0].getAtribValueByTagname("СумНДСВыч"));
            // No sales book file was written, so that section stays excluded after import.
            Assert.True(q.hierarMain.getChildRazdelByXpath("Документ/НДС/Файл9/Документ/КнигаПрод").Light.Excluded);

            proc2018_generic v511 = open("NoNds511");
            // The later version writes 5.11 both in the file and in its ProcInfo.
            Assert.Equal("5.11", load(upload(v511, newDir())).DocumentElement.GetAttribute("ВерсФорм"));
            Assert.Equal("5.11", v511.FormInfo.ProcInfo.Version);
        }

        [Fact]
        public void AttachedVatSectionFileIsCopiedInsteadOfTheSectionAfterADatabaseRestore()
        {
            // The attached file has a section 8 name and content of its own, so the test can tell
            // a copy from a freshly written section.
            string src = newDir(), attached = Path.Combine(src, "NO_NDS.8_7701_7702_7701234567770101001_20250420_X.xml");
            File.WriteAllText(attached, "<Файл/>");
            proc2018_generic p = open(typeof(Nds));
            book8(p).Excluded = false;
            p.IsDatabaseSaveLoad = true;
            MemoryStream ms = new MemoryStream();
            // Writes the database form to memory with the purchase book included.
            p.createRes1(ms, false);
            XmlDocument db = new XmlDocument();
            // A new stream over the bytes starts at position 0, which the written stream no longer
            // does after writing.
            db.Load(new MemoryStream(ms.ToArray()));
            XmlElement pril = db.CreateElement("pril");
            pril.SetAttribute("name", "Файл8");
            pril.SetAttribute("value", attached);
            // Adds a prils/pril entry linking the name Файл8 to the attached file's path. The
            // restored form then takes this entry up.
            db.DocumentElement.AppendChild(db.CreateElement("prils")).AppendChild(pril);

            proc2018_generic q = open(typeof(Nds));
            q.IsDatabaseSaveLoad = true;
            q.xmlLoadFromDoc(db);
            // The database flag is cleared after loading so that upload writes the export form.
            q.IsDatabaseSaveLoad = false;
            q.calc();
            string dir = newDir();
            XmlDocument main = load(upload(q, dir));
            // The declaration names the attached file, and section 8 counts as present.
            Assert.Equal(Path.GetFileName(attached), main.SelectSingleNode("//КнигаПокуп/@НаимКнПок").Value);
            Assert.Equal("1", main.DocumentElement.GetAttribute("ПризнНал8"));
            // The attached file is copied unchanged, and no second section 8 file is written, so
            // the folder holds just two files.
            Assert.Equal("<Файл/>", File.ReadAllText(Path.Combine(dir, Path.GetFileName(attached))));
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void VatChecksTieTheSectionsToTheDeclaration()
        {
            proc2018_generic p = open("NoNds506");
            // An amount of 100 in need8 makes the purchase book required while it is still empty.
            p.getRazdelByAbsoluteTag("СумУпл164").getAtribByIdFromDeep("need8").Value = "100";
            p.hierarMain.getChildRazdelByXpath("Документ/НДС/Файл81/Документ/КнигаПокупДЛ").Light.Excluded = false;
            p.hierarMain.getChildRazdelByXpath("Документ/НДС/Файл12/Документ").Light.Excluded = false;
            // The sales journal is included but must draw no error under its name.
            p.hierarMain.getChildRazdelByXpath("Документ/НДС/Файл10/Документ/ЖУчВыстСчФ").Light.Excluded = false;
            // With ПоМесту 213, the subscriber's KPP 770101001, whose fifth and sixth characters
            // are 01, draws the error on ПоМесту.
            p.getFirstPanel().setAtrValueByTag("ПоМесту", "213");
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.RazdelName == "Книга покупок" && e.Text.StartsWith("Раздел обязателен к заполнению"));
            Assert.Contains(res, e => e.RazdelName == "Доп. листы книги покупок" && e.Text.Contains("первичного документа"));
            Assert.Contains(res, e => e.RazdelName == "Счета-фактуры по п. 5 ст. 173" && e.Text.Contains("строка 030"));
            Assert.Contains(res, e => e.Atrib != null && e.Atrib.TagName == "ПоМесту" && e.Text.Contains("5 и 6 знака КПП"));
            Assert.DoesNotContain(res, e => e.RazdelName == "Журнал выставленных счетов-фактур");
        }

        static PanelLight setNalPu(proc2018_generic p, string poMestu)
        {
            p.getFirstPanel().setAtrValueByTag("ПоМесту", poMestu);
            return p.getRazdelByAbsoluteTag("НалПУ");
        }

        [Fact]
        public void ProfitTaxSubsectionsOfSection1FollowThePlaceOfFiling()
        {
            proc2018_generic p = open("NoPrib508");
            PanelLight nalPu = setNalPu(p, "231");
            // With place 231 and an ОКТМО in НалПУАв, control demands that 1.1 be absent and 1.3
            // be present, and nothing is reported on ФедБдж.
            nalPu.getPanelOwnByTagName("НалПУАв").setAtrValueByTag("ОКТМО", "45000000");
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Text.StartsWith("подраздел 1.1 должен отсутствовать") && e.Light == nalPu);
            Assert.Contains(res, e => e.Text.StartsWith("подраздел 1.3 обязателен"));
            Assert.DoesNotContain(res, e => e.Light != null && e.Light.TagName == "ФедБдж");

            setNalPu(p, "214");
            // With place 214 and ОКТМО cleared, control demands that 1.1 be filled; nalPu is the
            // same section as before.
            nalPu.getPanelOwnByTagName("НалПУАв").setAtrValueByTag("ОКТМО", "");
            Assert.Contains(p.control(), e => e.Text.StartsWith("подраздел 1.1 обязателен"));

            proc2018_generic v512 = open("NoPrib512");
            setNalPu(v512, "238").getPanelOwnByTagName("НалПУМес").setAtrValueByTag("ОКТМО", "45000000");
            Assert.Contains(v512.control(), e => e.Text.StartsWith("подраздел 1.2 должен отсутствовать, если значение поля По месту равно 231 или 238"));
            proc2018_generic v508 = open("NoPrib508");
            setNalPu(v508, "238").getPanelOwnByTagName("НалПУМес").setAtrValueByTag("ОКТМО", "45000000");
            // The same 238 case gives no 1.2 message in NoPrib508, so the rule belongs to the
            // later version.
            Assert.DoesNotContain(v508.control(), e => e.Text.StartsWith("подраздел 1.2"));
        }

        [Fact]
        public void ProfitTaxAppendix2NeedsItsTotalsInEachIncludedCopy()
        {
            proc2018_generic p = open("NoPrib508");
            PanelHierar h = p.getAllHierars().Single(x => x.TagName == "СведДохФЛ");
            // A second appendix 2 copy is included and typed but left without totals, which draws
            // the totals block error.
            PanelLight second = p.createHierarhFromElemNode(h.getNodeElem(), h.Parent, h).Light;
            second.Excluded = false;
            second.setAtrValueByTag("Тип", "01");
            Assert.Contains(p.control(), e => e.Text.Contains("Блок [Общие суммы дохода и налога"));
        }

        [Fact]
        public void ProfitTaxMacrosAreTheFormsChecks()
        {
            proc2018_generic p = open("NoPrib509");
            PanelLight list2 = p.getRazdelByAbsoluteTag("РасчНал");
            PanelAtrib a320 = list2.getAtribByTagname("МесАвПлат1КвСлед");
            a320.Value = "5";
            PanelLight b1 = p.getRazdelByAbsoluteTag("ПрибКИК");
            b1.Excluded = false;
            b1.setAtrValueByTag("ПрибРуб", "20000000");
            b1.setAtrValueByTag("ПрибОсв", "1");
            // With a320 = 5 the form's macro marks a320 itself, and the error text ends with the
            // allowed months.
            Assert.Contains(p.control(), e => e.Atrib == a320 && e.Text.EndsWith("заполняется за 9 или 11 месяцев"));
            Assert.DoesNotContain(p.control(), e => e.Text.Contains("строки 100 не превышает"));
            b1.setAtrValueByTag("ПрибРуб", "100");
            Assert.Contains(p.control(), e => e.Text.Contains("строки 100 не превышает"));
            // A Check between # marks names a macro. An unknown name, here нет, gives an error
            // text naming it instead of an exception.
            a320.Check = "#нет#";
            Assert.Contains(p.control(), e => e.Text == "в коде не задана функция для макроса нет");
        }

        [Fact]
        public void ProfitTaxAgreementSectionMayStayEmptyOnlyForSubject00()
        {
            proc2018_generic p = open("NoPrib510");
            PanelLight sub = p.getRazdelByAbsoluteTag("РаспрНалСубРФ");
            sub.Excluded = false;
            PanelLight agreement = p.getRazdelByAbsoluteTag("ДохРасхСоглНалСуб");
            sub.setAtrValueByTag("КодСуб", "00");
            // With subject code 00 the agreement section may stay empty; with 77 it is reported as
            // not filled.
            Assert.DoesNotContain(p.control(), e => e.Light == agreement && e.Text.Contains("не заполнен"));
            sub.setAtrValueByTag("КодСуб", "77");
            Assert.Contains(p.control(), e => e.Light == agreement && e.Text.Contains("не заполнен"));
        }

        [Fact]
        public void ProfitTaxInvestmentDeductionIsCalculatedFromAppendix5()
        {
            proc2018_generic p = open("NoPrib510");
            PanelHierar list2 = p.getAllHierars().First(h => h.TagName == "РасчНал");
            foreach (string kpp in new[] { "770101001", "770101001", "770201001" })
            {
                PanelHierar h5 = list2.getChildsByTagName("РаспрНалСубРФ").Last();
                // The first pass reuses the empty template copy. Each later pass copies the last
                // copy after itself, leaving three copies with KPPs 770101001, 770101001 and
                // 770201001.
                if (h5.Light.getAtribValueByTagname("КППОП") != "") h5 = p.createHierarhFromElemNode(h5.getNodeElem(), list2, h5);
                h5.Light.Excluded = false;
                h5.Light.setAtrValueByTag("КППОП", kpp);
                h5.Light.setAtrValueByTag("НалБазаДоля", "100");
                h5.Light.setAtrValueByTag("СумНал", "20");
            }
            PanelLight ob = list2.getChildRazdelByXpath("ИнвНалВыч/ПредВелИнвОб").Light;
            ob.Excluded = false;
            ob.setAtrValueByTag("КППМест", "770101001");
            ob.setAtrValueByTag("ПредВелИнв", "7");
            PanelLight a = list2.getChildRazdelByXpath("ИнвНалВыч/РасчИнвВыч").Light;
            a.Excluded = false;
            a.setAtrValueByTag("ОбРасч", "1");
            a.setAtrValueByTag("КППМест", "770101001");
            Assert.Empty(p.calc());
            // calc sums only the copies whose KPP matches КППМест: 100 + 100 = 200 for the share
            // and 20 + 20 = 40 for the tax. The 770201001 copy is left out.
            Assert.Equal(new[] { "200", "40" }, new[] { "НалБазаДоля", "СумНалСуб" }.Select(ob.getAtribValueByTagname));
            Assert.Equal("7", a.getAtribValueByTagname("ПредИнвВыч"));
            // A second copy of list 2 with a limit of 3 for the same KPP leaves the first copy's
            // deduction at 7 after calc.
            PanelLight ob2 = p.createHierarhFromElemNode(list2.getNodeElem(), list2.Parent, list2).getChildRazdelByXpath("ИнвНалВыч/ПредВелИнвОб").Light;
            ob2.Excluded = false;
            ob2.setAtrValueByTag("КППМест", "770101001");
            ob2.setAtrValueByTag("ПредВелИнв", "3");
            p.calc();
            Assert.Equal("7", a.getAtribValueByTagname("ПредИнвВыч"));

            a.setAtrValueByTag("ОбРасч", "5");
            // With ОбРасч 5 the error points at ПредВелИнвНеОб and quotes the value.
            Assert.Contains(p.control(), e => e.Text.Contains("= 5") && e.Light.TagName == "ПредВелИнвНеОб");
        }

        [Fact]
        public void MineralTaxTakesFilesFromVersion504AndAsksForAnotherVersion()
        {
            proc2018_generic p = open("NoNdpi506", "month_3-2025");
            Func<string, XmlDocument> file = v =>
            {
                XmlDocument d = new XmlDocument();
                d.LoadXml("<Файл ИдФайл='NO_NDPI_x' ВерсФорм='" + v + "'><Документ/></Файл>");
                return d;
            };
            // A 5.03 file fails the format check and a 5.05 file passes it.
            Assert.NotEmpty(p.checkImportingFormat(file("5.03")));
            Assert.Empty(p.checkImportingFormat(file("5.05")));
            // A 5.05 file passes the format check but draws a message naming its version. A 5.06
            // file draws none.
            Assert.Contains("(5.05)", p.checkImportingVersFormat(file("5.05")));
            Assert.Null(p.checkImportingVersFormat(file("5.06")));
            // With period month_3 the declaration's Период is 03.
            Assert.Equal("03", p.getFirstPanel().getAtribValueByTagname("Период"));
        }

        [Fact]
        public void MineralTaxSectionsTakeTheirPairsFromSection1()
        {
            proc2018_generic p = open("NoNdpi506", "month_3-2025");
            PanelLight s1 = p.getRazdelByAbsoluteTag("СумНалПУ").getPanelOwnByTagName("СумПУ");
            s1.setAtrValueByTag("КБК", "18210701011011000110");
            s1.setAtrValueByTag("ОКТМО", "45000000");
            // A КБК/ОКТМО pair in section 1 with no section carrying it is reported.
            Assert.Contains(p.control(), e => e.Text.StartsWith("Если выбрана пара значений КБК/ОКТМО в разделе 1"));
            PanelLight oil = p.getRazdelByAbsoluteTag("ИсчНалНефт");
            oil.Excluded = false;
            oil.setAtrValueByTag("КБК", "18210701011011000110");
            PanelLight okt = oil.getChildRazdelLights()[0];
            okt.setAtrValueByTag("ОКТМО", "45000001");
            // An ОКТМО that section 1 lacks, 45000001, is reported with both codes. Switching to
            // 45000000 clears every КБК/ОКТМО message.
            Assert.Contains(p.control(), e => e.Text == "Такое сочетание КБК/ОКТМО отсутствует в разделе 1: 18210701011011000110 / 45000001");
            okt.setAtrValueByTag("ОКТМО", "45000000");
            Assert.DoesNotContain(p.control(), e => e.Text.Contains("КБК/ОКТМО"));
        }

        [Fact]
        public void IncomeOfForeignOrganisationsChecksSectionsAcrossRazdels()
        {
            foreach (string name in new[] { "NoDohinorg502", "NoDohinorg503" })
            {
                proc2018_generic p = open(name);
                PanelLight kod = p.getRazdelByAbsoluteTag("НалВыплДох").getPanelOwnByTagName("НалВыплДохКод");
                kod.setAtrValueByTag("КодДох", "01");
                kod.setAtrValueByTag("СумУплКв", "100");
                PanelLight r3 = p.getRazdelByAbsoluteTag("РасчВыплДох");
                r3.Excluded = false;
                PanelLight r32 = r3.getPanelsOwnByTagNameFull("ДохРасчНал")[0];
                r32.setAtrValueByTag("КодДох", "01");
                r32.setAtrValueByTag("СумНалогР", "90");
                PanelLight r33 = r32.getPanelsOwnByTagNameFull("СвЛицПравДох")[0];
                r33.Excluded = false;
                // КодПрЛиц 2 on an included section 3.3 demands the individual's block, and the
                // error targets r33.
                r33.setAtrValueByTag("КодПрЛиц", "2");
                List<PanelError> res = p.control();
                Assert.Contains(res, e => e.Text.Contains("'Сведения о физическом лице'") && e.Light == r33);
                // The same 100 against 90 amounts draw the 040 + 050 warning only in
                // NoDohinorg502.
                Assert.Equal(name == "NoDohinorg502", res.Any(e => e.Text.StartsWith("ст. 040 + ст. 050") && e.ErrType == ErrorType.WARNING));
            }
        }

        [Fact]
        public void IncomeOfForeignOrganisationsSection1TotalLeavesOutExcludedAndBadSection32Amounts()
        {
            proc2018_generic p = open("NoDohinorg502");
            p.getRazdelByAbsoluteTag("СумНалПУ").getPanelOwnByTagName("СумНалПУКод").setAtrValueByTag("НалПУ", "90");
            PanelLight r3 = p.getRazdelByAbsoluteTag("РасчВыплДох");
            r3.Excluded = false;
            PanelHierar h = r3.getPanelsOwnByTagNameFull("ДохРасчНал")[0].ParentHierar;
            h.Light.setAtrValueByTag("СумНалогР", "90");
            PanelLight excl = p.createHierarhFromElemNode(h.getNodeElem(), h.Parent, h).Light;
            excl.setAtrValueByTag("СумНалогР", "50");
            excl.Excluded = true;
            // The excluded copy's 50 is not added, so 90 in section 1 matches 90 in the included
            // copy.
            Assert.DoesNotContain(p.control(), e => e.Text.StartsWith("Сумма стр. 040 Раздела 1"));
            h.Light.setAtrValueByTag("СумНалогР", "90.5");
            // An amount of 90.5 draws an error on that СумНалогР attribute itself.
            Assert.Contains(p.control(), e => e.Atrib == h.Light.getAtribByTagname("СумНалогР"));
        }
    }
}
