/*
 * Drives the 2018 form engine with no screen. The two open helpers build a form for the shared
 * legal-entity subscriber with a yearly 2025 period, then load its layout from the test's base
 * directory. Each test opens fresh forms, walks the section tree by tag and path, fills values,
 * and asserts what export, import, control and calc produce. The write(p, false) call yields the
 * export file. The write(p, true) call yields the form that a form with IsDatabaseSaveLoad set
 * reads back, excluded flags and AC included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using Xunit;
using static WpfForms.Tests.Forms2018;

namespace WpfForms.Tests
{
    /// <summary>The 2018 engine without its screen: templates, paths, writing and reading, checks, formulas.</summary>
    public class Engine2018Tests
    {
        /// <summary>
        /// Subscriber used when a test passes none. Its tax codes, INN and KPP make up the start of
        /// the file id: 7701, 7702 and then 7701234567770101001, as the written ИдФайл shows.
        /// </summary>
        static readonly Abonent ul = new Abonent { Inn = "7701234567", Kpp = "770101001", NaimOrg = "Ромашка", Taxcode1 = "7701", Taxcode2 = "7702", Fam = "Иванов", Ima = "Иван" };

        static proc2018_generic open(string name, Abonent abn = null)
        {
            // Finds the form class by simple name in the assembly that holds un_p2_1; Single
            // throws if no type or more than one type has that name.
            Type t = typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly.GetTypes().Single(x => x.Name == name);
            return open(t, abn);
        }

        static proc2018_generic open(Type t, Abonent abn = null)
        {
            // The period string year_1-2025 is parsed into the form's period, and a null
            // subscriber falls back to ul. initModel then takes the layout read for this form, and
            // only after that do the tests query sections.
            proc2018_generic p = (proc2018_generic)FormStart.createForm(t, abn ?? ul, new FormInfo { PeriodOnForm = PeriodInfo.parse("year_1-2025") });
            p.initModel(FormStart.loadLayout(p, AppDomain.CurrentDomain.BaseDirectory));
            return p;
        }

        [Fact]
        public void TemplateBuildsTheRazdelsThatPathsLeadThrough()
        {
            proc2018_generic p = open("OnOttreboed501");
            Assert.Equal("Файл", p.hierarMain.TagName);
            Assert.Equal("Документ", p.getFirstPanel().TagName);
            PanelLight tks = p.getRazdelByAbsoluteTag("ДокТКС");
            // ДокТКС hangs under ИстребДок: its hierarchy's parent is that section.
            Assert.Equal("ИстребДок", tks.ParentHierar.Parent.TagName);
            // The tag lookup inside the section and the path lookup from the root must return the
            // very same panel object.
            Assert.Same(tks.getPanelOwnByTagName("ИнфДок"), p.lightMain.getPanelByXpath("Документ/ИстребДок/ДокТКС/ИнфДок"));
            PanelAtrib num = tks.findAtribByXpath("ИнфДок/@НомДокОсн");
            Assert.Same(p.getFirstPanel().findAtribByXpath("СвНП/НПФЛ/@ИННФЛ"), p.getFirstPanel().getAtribByTagname("ИННФЛ"));
            // From the attribute НомДокОсн, two steps up pass ИнфДок and ДокТКС and end at
            // ИстребДок, so the steps count from the attribute's own panel.
            Assert.Equal("ИстребДок", num.getParentByPoints("..\\..").TagName);
            // From ИнфДок the same two steps reach ИстребДок, whose attribute ПризнДок the path
            // then names.
            Assert.Equal("ПризнДок", num.Parent.findAtribByXpath("..\\..\\@ПризнДок").TagName);
        }

        [Fact]
        public void FilledFormIsWrittenAndReadBack()
        {
            proc2018_generic p = open("OnOttreboed501");
            PanelHierar tks = p.getAllHierars().Single(h => h.TagName == "ДокТКС");
            // Adds a second ДокТКС copy from the template node under the same parent. After
            // reading back, the order comes out as 02 then 04, so the copy follows the original.
            PanelHierar second = p.createHierarhFromElemNode(tks.getNodeElem(), tks.Parent, tks);
            tks.Light.setAtrValueByTag("ВидДокТКС", "02");
            second.Light.setAtrValueByTag("ВидДокТКС", "04");
            second.Light.getPanelOwnByTagName("ИнфДок").setAtrValueByTag("НомДокОсн", "17");
            p.getRazdelByAbsoluteTag("ИстребДок").setAtrValueByTag("ПризнДок", "01");
            // An excluded section is left out of the export file, and КодНО loses its AC flag;
            // both are checked again after each reload.
            p.getRazdelByAbsoluteTag("ДокУстПО").Excluded = true;
            p.getFirstPanel().getAtribByTagname("КодНО").AC = false;
            XmlDocument file = write(p, false);
            Assert.StartsWith("ON_OTTREBOED_7701_7702_7701234567770101001_", file.DocumentElement.GetAttribute("ИдФайл"));
            Assert.Equal("5.01", file.DocumentElement.GetAttribute("ВерсФорм"));
            Assert.Equal("Ромашка", file.SelectSingleNode("Файл/Документ/СвНП/НПЮЛ/@НаимОрг").Value);
            // The subscriber is a legal entity, so only НПЮЛ is written and НПФЛ does not appear.
            Assert.Null(file.SelectSingleNode("//НПФЛ"));
            Assert.Null(file.SelectSingleNode("//ДокУстПО"));
            Assert.Equal(2, file.SelectNodes("//ДокТКС").Count);

            proc2018_generic q = open("OnOttreboed501");
            Assert.Empty(q.checkImportingFormat(file));
            // The same file checked against another form's format is rejected on ИдФайл.
            Assert.Contains(open("OnOttrebko501").checkImportingFormat(file), c => c.Name == "ИдФайл");
            q.xmlLoadFromDoc(file);
            List<PanelLight> tkss = q.getRazdelsByAbsoluteTag("ДокТКС");
            Assert.Equal(new[] { "02", "04" }, tkss.Select(l => l.getAtribValueByTagname("ВидДокТКС")));
            Assert.Equal("17", tkss[1].findAtribValueByXpath("ИнфДок/@НомДокОсн"));
            Assert.True(q.getRazdelByAbsoluteTag("ДокУстПО").Excluded);
            // The export file does not carry AC, so after import the flag is back to true.
            Assert.True(q.getFirstPanel().getAtribByTagname("КодНО").AC);

            XmlDocument db = write(p, true);
            // The database form keeps the exclusion as the ATTR_EXCL attribute with the text True.
            Assert.Equal("True", db.SelectSingleNode("//ДокУстПО/@" + PanelLight.ATTR_EXCL).Value);
            proc2018_generic r = open("OnOttreboed501");
            // The flag must be set before loading so that the database form, with its exclusions
            // and AC, is read.
            r.IsDatabaseSaveLoad = true;
            r.xmlLoadFromDoc(db);
            Assert.True(r.getRazdelByAbsoluteTag("ДокУстПО").Excluded);
            Assert.False(r.getFirstPanel().getAtribByTagname("КодНО").AC);
        }

        [Fact]
        public void ChecksFindRequiredEmptyFormulaAndFormRules()
        {
            proc2018_generic p = open("test1");
            // A negative a4 must draw the template's sign error on that very attribute.
            p.getRazdelByAbsoluteTag("Tag0").setAtrValueByTag("a4", "-1");
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Text.Contains("Число не может быть отрицательным") && e.Atrib.TagName == "a4");

            proc2018_generic t2 = open("test2");
            Assert.Contains(t2.control(), e => e.Text.Contains("Раздел включен, но не заполнен"));
            // Excluding the included but empty section removes the only remaining error, so
            // control comes back empty.
            t2.getRazdelByAbsoluteTag("Tag0").Excluded = true;
            Assert.Empty(t2.control());

            proc2018_generic usn = open("NoUsn506");
            Assert.Contains(usn.control(), e => e.Text.Contains("если не заполнена строка 110"));
            usn.getRazdelByAbsoluteTag("СумНалПУ_НП").getAtribByTagname("НалПУУменПер_110").AC = false;
            Assert.DoesNotContain(usn.control(), e => e.Text.Contains("если не заполнена строка 110"));

            // A 12-digit INN with only a name makes an individual, so no error points at НПЮЛ
            // while ПризнДок is still reported.
            proc2018_generic ip = open("OnOttreboed501", new Abonent { Inn = "770123456789", Fam = "Петров", Ima = "Петр" });
            Assert.DoesNotContain(ip.control(), e => e.Light.TagName == "НПЮЛ");
            Assert.Contains(ip.control(), e => e.Atrib != null && e.Atrib.TagName == "ПризнДок");
        }

        /// <summary>A form whose template names its check method by the rule's code.</summary>
        public class FormWithCheckMethod : WpfFormsRes.forms.test2
        {
            /// <summary>
            /// The code 1.1 ties this method to any attribute whose Check is 1.1; control calls it
            /// with the attribute and its panel, and the method adds an error when the value is x.
            /// </summary>
            [CodeInner("1.1")]
            public void noX(CheckInfo ci, List<PanelError> res)
            {
                if (((PanelAtrib)ci.atrib).Value == "x") addErrorHierarObjects(res, ci.pl, ci.atrib, "не может быть x");
            }

            public override string getFormFilename()
            {
                return "test2";
            }
        }

        [Fact]
        public void CheckMethodIsFoundByItsCode()
        {
            proc2018_generic p = open(typeof(FormWithCheckMethod));
            PanelAtrib a1 = p.getRazdelByAbsoluteTag("Tag0").getAtribByTagname("a1");
            a1.Check = "1.1";
            a1.Value = "x";
            // The error text only ends with the method's message, so something is put before it.
            Assert.Contains(p.control(), e => e.Atrib == a1 && e.Text.EndsWith("не может быть x"));
        }

        [Fact]
        public void CalcRunsFormulasAndRetriesManualCalc()
        {
            proc2018_generic p = open("test1");
            PanelLight tag0 = p.getRazdelByAbsoluteTag("Tag0");
            // With a4 = 5 the template's formulas give a1 = 6 and a2 = 6zzzz, and calc reports no
            // errors.
            tag0.setAtrValueByTag("a4", "5");
            Assert.Empty(p.calc());
            Assert.Equal("6", tag0.getAtribValueByTagname("a1"));
            Assert.Equal("6zzzz", tag0.getAtribValueByTagname("a2"));
            // A formula naming a field that does not exist makes calc return an error instead of
            // throwing.
            tag0.getAtribByTagname("a1").Formula = "[@нет]+1";
            Assert.Contains(p.calc(), e => e.Text.Contains("нет поля"));
        }

        [Fact]
        public void AttachedPictureIsCopiedBesideTheFileAndLoadsBackFromThere()
        {
            // Source and export folders are unique per run, so the copied picture is the only one
            // found in the export folder.
            string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), dst = src + "_out";
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(dst);
            string pic = Path.Combine(src, "scan1.png");
            File.WriteAllBytes(pic, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            proc2018_generic p = open("NpGalb502_1110121");
            // ИмяФайла holds the picture's full path in the source folder.
            p.getRazdelByAbsoluteTag("Прил").setAtrValueByTag("ИмяФайла", pic);
            string fn = Path.Combine(dst, p.getFilename());
            using (FileStream fs = File.Create(fn)) p.createRes1(fs, false);
            // afterUpload is handed the written file's path; the picture later turns up beside it
            // in the export folder.
            p.afterUpload(fn);

            proc2018_generic q = open("NpGalb502_1110121");
            // Sets the private importedFromWay to the imported file's path, as the host does. The
            // picture name is then read back against the export folder.
            typeof(FormProcGeneric).GetField("importedFromWay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(q, fn);
            XmlDocument d = new XmlDocument();
            d.Load(fn);
            q.xmlLoadFromDoc(d);
            Assert.Equal(Path.Combine(dst, "scan1.png"), q.getRazdelByAbsoluteTag("Прил").getAtribValueByTagname("ИмяФайла"));
            // The loaded path must point at an existing file, or control would report it as not
            // found.
            Assert.DoesNotContain(q.control(), e => e.Text.Contains("Не найден файл"));
        }

        [Fact]
        public void HeadOfOrganisationWrittenAsSvedRukOrgLoadsBack()
        {
            proc2018_generic p = open("NoEdupr402h");
            PanelLight fio = p.lightMain.getPanelByXpath("Документ/СвПред/ФИОПред");
            fio.setAtrValueByTag("Фамилия", "Сидоров");
            fio.setAtrValueByTag("Имя", "Петр");
            XmlDocument file = write(p, false);
            // The representative's name is also written as СведРукОрг under НПЮЛ, beside its own
            // place under СвПред.
            Assert.Equal("Сидоров", file.SelectSingleNode("//НПЮЛ/СведРукОрг/@Фамилия").Value);
            Assert.Equal("Сидоров", file.SelectSingleNode("Файл/Документ/СвПред/ФИОПред/@Фамилия").Value);
            proc2018_generic q = open("NoEdupr402h");
            q.xmlLoadFromDoc(file);
            // After a round trip the form still writes СведРукОрг from the loaded values.
            Assert.Equal("Петр", write(q, false).SelectSingleNode("//НПЮЛ/СведРукОрг/@Имя").Value);
        }
    }
}
