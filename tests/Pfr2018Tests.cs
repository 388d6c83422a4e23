/*
 * Exercises the pension fund's 2018-engine forms with no screen. Each test opens a form by class
 * name and fills it through its hierarchies (PanelHierar) and panels (PanelLight). It then writes
 * the form with Forms2018.write, as a file or as a database record, and reads it back or runs
 * control, calc or a plugin on it. A database record loaded with IsDatabaseSaveLoad set must
 * reproduce the same file. A SqlProvider subclass answering from memory, together with a temporary
 * folder of saved records, supplies the earlier filings that the UUID plugins list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using CommonDataProviderLib;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using WpfFormsRes.forms.pfr.szvtd;
using Xunit;
using static WpfForms.Tests.Forms2018;

namespace WpfForms.Tests
{
    /// <summary>The pension fund's 2018 forms without their screen: values as elements, prefixes, corrections, stored events, checks.</summary>
    public class Pfr2018Tests
    {
        /// <summary>
        /// Insurer shared by all tests. РегНомер, ИНН and the head's Должность in the forms and
        /// files come from it.
        /// </summary>
        static readonly Abonent ul = new Abonent { Id = 5, Inn = "7701234567", Kpp = "770101001", NaimOrg = "Ромашка", PfrRegNom = "087-101-000001", Fam = "Иванов", Ima = "Иван", Dolgnost = "Директор" };

        /// <summary>
        /// The default period is year 2020. A passed info is changed in place, with its period
        /// overwritten. The model is built from the layout before returning, so hierarchies can be
        /// looked up at once.
        /// </summary>
        static proc2018_hierar open(string name, string period = "year_1-2020", FormInfo info = null)
        {
            Type t = typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly.GetTypes().Single(x => x.Name == name);
            // SzvKorr2019 adds its list of years to the engine's lists once per program run.
            engineLib.mapRefsLocal.Remove("korr");
            info = info ?? new FormInfo();
            info.PeriodOnForm = PeriodInfo.parse(period);
            proc2018_hierar p = (proc2018_hierar)FormStart.createForm(t, ul, info);
            p.initModel(FormStart.loadLayout(p, AppDomain.CurrentDomain.BaseDirectory));
            return p;
        }

        /// <summary>
        /// Names of element children only, skipping text, whitespace and comments, so the written
        /// order can be compared.
        /// </summary>
        static string[] childNames(XmlNode n)
        {
            return n.ChildNodes.OfType<XmlElement>().Select(e => e.Name).ToArray();
        }

        /// <summary>A person of a СЗВ-ТД form with one event of the kind on the date.</summary>
        static PanelLight addPerson(proc2018_generic p, string fam, string snils, string vid, string date)
        {
            PanelHierar first = p.getAllHierars().First(h => h.TagName == "ЗЛ");
            // The form's first ЗЛ is reused while it is still empty. Each later person is cloned
            // from its element node under the same parent.
            PanelHierar zl = first.Light.IsEmptyText ? first : p.createHierarhFromElemNode(first.getNodeElem(), first.Parent, null);
            zl.Light.findAtribByXpath("УТ2:ФИО/УТ2:Фамилия/@Фамилия").Value = fam;
            // The SNILS value sits in the #snils attribute of УТ2:СНИЛС.
            zl.Light.findAtribByXpath("УТ2:СНИЛС/@#snils").Value = snils;
            PanelLight mer = zl.getChildRazdelByXpath("ТрудоваяДеятельность/Мероприятие").Light;
            // Each event gets a fresh UUID, which the UUID plugins later show for it.
            mer.setAtrValueByTag("UUID", Guid.NewGuid().ToString());
            mer.setAtrValueByTag("Вид", vid);
            mer.findAtribByXpath("Дата/@Дата").Value = date;
            mer.setAtrValueByTag("ЯвляетсяСовместителем", "1");
            return zl.Light;
        }

        [Theory]
        [InlineData("SzvTd"), InlineData("SzvTd260d"), InlineData("PfrSzvMh"), InlineData("SzvKorr2019"), InlineData("SzvKorr2020")]
        [InlineData("SzvStazh2019"), InlineData("SzvStazh2020"), InlineData("efs1_272_3d"), InlineData("efs1_2024_01_01"), InlineData("sfr_efs1_2024_01_01")]
        public void FormOpensWithTheInsurerAndItsDatabaseSaveLoadsBack(string name)
        {
            proc2018_hierar p = open(name);
            PanelLight first = p.getFirstPanel();
            // The insurer's registration number and INN are filled from ul when the form opens.
            Assert.Equal("087-101-000001", first.getAtribValueByTagname("РегНомер"));
            Assert.Equal("7701234567", first.getAtribValueByTagname("ИНН"));
            // Every empty attribute not marked AC gets a value, a fixed date for dates and 1 for
            // the rest, so the save writes every field.
            foreach (PanelAtrib a in p.getAllHierars().SelectMany(h => h.Light.getAllAtribsDeep()).Where(a => !a.AC && a.Value == ""))
                a.Value = a is PanelAtribDate ? "2020-01-15" : "1";
            XmlDocument file = write(p, false);
            // The file's root is ЭДПФР, and readAbonentDataFromXml recovers the insurer's INN from
            // it.
            Assert.Equal("ЭДПФР", file.DocumentElement.Name);
            Assert.Equal(ul.Inn, p.readAbonentDataFromXml(file).Inn);
            XmlDocument db = write(p, true);
            // A fresh form loads the database record with IsDatabaseSaveLoad on, then switches it
            // off so that its write gives the file form. That file must match the first form's
            // file character for character.
            proc2018_hierar q = open(name);
            q.IsDatabaseSaveLoad = true;
            q.loadHierar(q.hierarMain, db.DocumentElement);
            q.IsDatabaseSaveLoad = false;
            Assert.Equal(file.OuterXml, write(q, false).OuterXml);
        }

        [Fact]
        public void ValuesAreElementsInTheLayoutsOrderWithRazdelsWhereTheyBelong()
        {
            proc2018_hierar p = open("SzvTd260d");
            addPerson(p, "Петров", "112-233-445 95", "1", "2020-03-01");
            // The given name is set through the attribute named Фамилия under УТ2:Имя.
            addPerson(p, "Сидоров", "112-233-445 96", "5", "2020-04-01").findAtribByXpath("УТ2:ФИО/УТ2:Имя/@Фамилия").Value = "Олег";
            p.getRazdelByAbsoluteTag("СЗВ-ТД").setAtrValueByTag("ДатаЗаполнения", "2020-05-01");
            XmlDocument file = write(p, false);
            XmlNamespaceManager nsm = p.getNsm();
            // The file is declared utf-8, and СЗВ-ТД is the root's only child while the service
            // information is unfilled.
            Assert.Equal("utf-8", ((XmlDeclaration)file.FirstChild).Encoding);
            Assert.Equal(new[] { "СЗВ-ТД" }, childNames(file.DocumentElement));
            // The written order follows the layout: employer, then the persons in order of adding,
            // then head and date.
            Assert.Equal(new[] { "Работодатель", "ЗЛ", "ЗЛ", "Руководитель", "ДатаЗаполнения" }, childNames(file.DocumentElement.FirstChild));
            // MADPREFIX is the prefix nsm gives the form's main namespace. Index 1 picks the
            // second person, whose event is of kind 5.
            XmlNode zl = file.SelectNodes("MADPREFIX:ЭДПФР/MADPREFIX:СЗВ-ТД/MADPREFIX:ЗЛ", nsm)[1];
            Assert.Equal(new[] { "УТ2:ФИО", "УТ2:СНИЛС", "ТрудоваяДеятельность" }, childNames(zl));
            Assert.Equal("Олег", zl.SelectSingleNode("УТ2:ФИО/УТ2:Имя", nsm).InnerText);
            Assert.Equal("http://пф.рф/УТ/2017-08-21", zl.FirstChild.NamespaceURI);
            XmlNode mer = zl.SelectSingleNode("MADPREFIX:ТрудоваяДеятельность/MADPREFIX:Мероприятие", nsm);
            // Within an event, Дата is written before Вид, which follows the layout's order, not
            // the order in which the values were set.
            Assert.Equal(new[] { "UUID", "Дата", "Вид", "ЯвляетсяСовместителем" }, childNames(mer));
            Assert.Equal("2020-04-01", mer.SelectSingleNode("MADPREFIX:Дата", nsm).InnerText);
            // The head's Должность is filled from the insurer's data.
            Assert.Equal("Директор", file.SelectSingleNode("//MADPREFIX:Руководитель/УТ2:Должность", nsm).InnerText);

            // Formulas fill the service information, which goes after the razdel that WriteBefore puts before it.
            new[] { "АФ5:GUID", "АФ5:ДатаВремя" }.ToList().ForEach(t => p.hierarMain.Light.findAtribByXpath("СлужебнаяИнформация/@" + t).Value = "x");
            Assert.Equal(new[] { "СЗВ-ТД", "СлужебнаяИнформация" }, childNames(write(p, false).DocumentElement));

            // The older SzvTd form rejects the file over its namespace. SzvTd260d accepts it and
            // loads back both persons and the second event's kind.
            Assert.Contains(open("SzvTd").checkImportingFormat(file), c => c.Name == "пространство имен");
            proc2018_hierar q = open("SzvTd260d");
            Assert.Empty(q.checkImportingFormat(file));
            q.loadHierar(q.hierarMain, file.DocumentElement);
            Assert.Equal(new[] { "Петров", "Сидоров" }, q.getRazdelsByAbsoluteTag("ЗЛ").Select(l => l.findAtribValueByXpath("УТ2:ФИО/УТ2:Фамилия/@Фамилия")));
            Assert.Equal("5", q.getRazdelsByAbsoluteTag("Мероприятие")[1].getAtribValueByTagname("Вид"));
        }

        [Fact]
        public void SfrWritesTheFundsPrefixesUnderItsOwnNamesAndReadsThemBack()
        {
            proc2018_hierar p = open("sfr_efs1_2024_01_01");
            PanelLight zl = p.getRazdelByAbsoluteTag("ЗЛ");
            zl.setAtrValueByTag("УТ2:СНИЛС", "112-233-445 95");
            zl.setAtrValueByTag("УТ2:Фамилия", "Петров");
            PanelLight lgot = p.getRazdelByAbsoluteTag("ЛьготныйСтаж");
            lgot.findAtribByXpath("ЕФС:ИС/ВС2:ВыработкаКалендарная/@ВС2:ВсеДни").Value = "12";
            p.getRazdelByAbsoluteTag("СЗВ-СТАЖ").Excluded = false;
            XmlDocument file = write(p, false);
            XmlNamespaceManager nsm = p.getNsm();
            // Looked up with the form's УТ2 prefix, СНИЛС is written as УТ7:СНИЛС, with УТ7
            // declared on the root for the same namespace. ВС2 is written as ВС7, and УТ2 is not
            // declared on the root.
            XmlNode snils = file.SelectSingleNode("//MADPREFIX:ЗЛ/УТ2:СНИЛС", nsm);
            Assert.Equal("УТ7:СНИЛС", snils.Name);
            Assert.Equal(snils.NamespaceURI, file.DocumentElement.GetNamespaceOfPrefix("УТ7"));
            Assert.Equal("ВС7:ВсеДни", file.SelectSingleNode("//ВС2:ВсеДни", nsm).Name);
            Assert.Equal("", file.DocumentElement.GetNamespaceOfPrefix("УТ2"));

            proc2018_hierar q = open("sfr_efs1_2024_01_01");
            // xmlLoadFromDoc maps the written prefixes back, so the values come back under УТ2 and
            // ВС2.
            q.xmlLoadFromDoc(file);
            Assert.Equal("Петров", q.getRazdelByAbsoluteTag("ЗЛ").getAtribValueByTagname("УТ2:Фамилия"));
            Assert.Equal("12", q.getRazdelByAbsoluteTag("ЛьготныйСтаж").findAtribValueByXpath("ЕФС:ИС/ВС2:ВыработкаКалендарная/@ВС2:ВсеДни"));
        }

        /// <summary>The history rows of each form (the parameter of getListHistory, or the form named in the plugin's own query).</summary>
        class HistoryProvider : SqlProvider
        {
            /// <summary>
            /// Rows per form name. Each row gives a stored filing's code, correction 0 and period.
            /// </summary>
            readonly Dictionary<string, List<Dictionary<string, object>>> rows = new Dictionary<string, List<Dictionary<string, object>>>();

            public HistoryProvider() : base("")
            {
            }

            public void add(string form, int code, string period)
            {
                if (!rows.ContainsKey(form)) rows[form] = new List<Dictionary<string, object>>();
                rows[form].Add(new Dictionary<string, object> { { "FH_FORM_CODE", code }, { "FH_CORR", 0 }, { "FH_PERIOD", period } });
            }

            public override List<Dictionary<string, object>> ExecuteQuery(string sql, params SqlParameter[] pars)
            {
                // The form name comes from the @name parameter when there is one, otherwise from
                // form_name='…' in the SQL text. An unknown form gets an empty list, and a known
                // form gets its stored list itself, not a copy.
                SqlParameter name = pars.FirstOrDefault(x => x.ParameterName == "@name");
                string form = name != null ? (string)name.Value : Regex.Match(sql, "form_name='(.*?)'").Groups[1].Value;
                return rows.ContainsKey(form) ? rows[form] : new List<Dictionary<string, object>>();
            }
        }

        [Fact]
        public void UuidPluginListsTheEventsOfEarlierFilingsAndFillsTheChosenOne()
        {
            // A fresh temporary folder holds each saved filing as its code followed by .xml.
            string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(store);
            HistoryProvider sql = new HistoryProvider();
            // save opens the form for the period and fills it. It then writes the database form to
            // the folder under the code and registers the row, so the plugin finds both the
            // history and the record.
            Action<string, int, string, Action<proc2018_hierar>> save = (form, code, period, fill) =>
            {
                proc2018_hierar f = open(form, period);
                fill(f);
                write(f, true).Save(Path.Combine(store, code + ".xml"));
                sql.add(form, code, period);
            };
            // Three earlier filings: in 2020 a kind 1 event for Петров. In 2021 a kind 2 event
            // with РКС for him and a kind 1 event for Сидоров. In 2022 a kind 5 event for him.
            save("SzvTd", 1, "year_1-2020", f => addPerson(f, "Петров", "112-233-445 95", "1", "2020-03-01"));
            save("SzvTd260d", 2, "year_1-2021", f =>
            {
                addPerson(f, "Петров", "112-233-445 95", "2", "2021-02-01").ParentHierar.getChildRazdelByXpath("ТрудоваяДеятельность/Мероприятие").Light.setAtrValueByTag("РаботаКС", "РКС");
                addPerson(f, "Сидоров", "112-233-445 96", "1", "2021-03-01");
            });
            save("SzvTd260d", 3, "year_1-2022", f => addPerson(f, "Петров", "112-233-445 95", "5", "2022-01-10"));

            // FilePath and the SQL provider are what let the form reach the earlier filings.
            FormInfo info = new FormInfo { FilePath = store };
            info.setSql(sql);
            proc2018_hierar p = open("SzvTd260d", "year_1-2022", info);
            PanelHierar zl = p.getAllHierars().First(h => h.TagName == "ЗЛ");
            // Only events of this SNILS are listed, so Сидоров's event is left out.
            zl.Light.findAtribByXpath("УТ2:СНИЛС/@#snils").Value = "112-233-445 95";
            PanelHierar otm = zl.getChildRazdelByXpath("ТрудоваяДеятельность/МероприятиеОтменяемое");
            p.selectRazdel(otm);
            PluginSzvtdUUID_260 plugin = new PluginSzvtdUUID_260();
            // A form opened without FilePath or a provider gets no rows.
            proc2018_hierar none = open("SzvTd260d", "year_1-2022");
            none.selectRazdel(none.getAllHierars().First(h => h.TagName == "МероприятиеОтменяемое"));
            Assert.Empty(plugin.getList(none));
            List<string[]> rows = plugin.getList(p);
            // Two rows, the 2021 kind 2 event first: surname, SNILS, date, "Перевод", "да" for
            // part-time and РКС. The 2020 one follows as "Прием". Index 8 holds the UUID and index
            // 9 the filing's period, and each row has as many cells as there are headers.
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "Петров", "", "", "112-233-445 95", "2021-02-01", "Перевод", "да", "РКС" }, rows[0].Take(8));
            Assert.Equal(new[] { "2020-03-01", "Прием", "" }, new[] { rows[1][4], rows[1][5], rows[1][7] });
            Assert.Equal(PeriodInfo.parse("year_1-2020").ToString(), rows[1][9]);
            Assert.Equal(plugin.getHeaders().Length, rows[1].Length);

            // afterAllExt2 fills the selected МероприятиеОтменяемое from the chosen entry: its
            // UUID, date, kind 1, part-time flag 1 and an empty РаботаКС.
            List<object> ext = plugin.getListExt(p);
            plugin.afterAllExt2(null, p, ext[1]);
            Assert.Equal(rows[1][8], otm.Light.getAtribValueByTagname("UUID"));
            Assert.Equal("2020-03-01", otm.Light.findAtribValueByXpath("Дата/@#date"));
            Assert.Equal(new[] { "1", "1", "" }, new[] { "Вид", "ЯвляетсяСовместителем", "РаботаКС" }.Select(otm.Light.getAtribValueByTagname));

            // The unified form's plugin: events under ЕФС-1/СЗВ/ЗЛ/СЗВ-ТД/ТД with the ЕФС prefix, those switched off left out.
            save("efs1_272_3d", 4, "year_1-2021", f =>
            {
                f.getRazdelByAbsoluteTag("ЗЛ").setAtrValueByTag("УТ2:СНИЛС", "112-233-445 95");
                PanelHierar m = f.getAllHierars().First(h => h.TagName == "Мероприятие");
                m.Light.setAtrValueByTag("ЕФС:UUID", "u-on");
                m.Light.setAtrValueByTag("ЕФС:Вид", "9");
                // A second event is cloned and Excluded; it is saved with the form but not listed.
                PanelHierar off = f.createHierarhFromElemNode(m.getNodeElem(), m.Parent, null);
                off.Light.setAtrValueByTag("ЕФС:UUID", "u-off");
                off.Light.Excluded = true;
            });
            proc2018_hierar e = open("efs1_272_3d", "year_1-2022", info);
            e.getRazdelByAbsoluteTag("ЗЛ").setAtrValueByTag("УТ2:СНИЛС", "112-233-445 95");
            e.selectRazdel(e.getAllHierars().First(h => h.TagName == "МероприятиеОтменяемое"));
            // Single returns the one row: kind 9 reads "Начало договора ГПХ", and only u-on
            // appears.
            string[] row = Assert.Single(new PluginSzvtdUUID_2723d().getList(e));
            Assert.Equal(new[] { "Начало договора ГПХ", "u-on" }, new[] { row[5], row[8] });
        }

        [Fact]
        public void CorrectionPeriodsOfEachYearGiveTheReferencesAndTheDatesOfTheChecks()
        {
            proc2018_hierar p = open("SzvKorr2019");
            // korr_per2014 lists the codes 3, 6, 9, 0 and 4 in that order, and the korr list that
            // SzvKorr2019 adds includes 2010.
            Assert.Equal(new[] { "3", "6", "9", "0", "4" }, p.getReferenceLines("korr_per2014").Select(l => FormProcGeneric.splitReferenceLine(l)[0]));
            Assert.Contains("3-с 01.01 по 30.09", p.getReferenceLines("korr_per1996"));
            Assert.Contains("2010", p.getReferenceLines("korr").Select(l => FormProcGeneric.splitReferenceLine(l)[0]));
            Assert.Contains("getPeriod2", p.getExtraFunctionsForEvaluator2018());

            PanelLight korr = p.getRazdelByAbsoluteTag("СЗВ-КОРР");
            // With year 2014 and code 6, a period ending 2014-07-01 ends too late and one ending
            // 2014-06-30 fits. The start 2014-04-01 passes until code 7 is chosen.
            korr.findAtribByXpath("КорректируемыйПериод/ОтчетныйПериод/@Год").Value = "2014";
            korr.findAtribByXpath("КорректируемыйПериод/ОтчетныйПериод/@Код").Value = "6";
            PanelLight stazh = p.getRazdelByAbsoluteTag("СтажевыйПериод");
            stazh.findAtribByXpath("Период/@УТ2:С").Value = "2014-04-01";
            stazh.findAtribByXpath("Период/@УТ2:По").Value = "2014-07-01";
            Func<string, bool> finds = text => p.control().Any(e => e.Text.Contains(text));
            Assert.False(finds("Начало периода"));
            Assert.True(finds("Конец периода позже"));
            stazh.findAtribByXpath("Период/@УТ2:По").Value = "2014-06-30";
            Assert.False(finds("Конец периода позже"));
            korr.findAtribByXpath("КорректируемыйПериод/ОтчетныйПериод/@Код").Value = "7";
            Assert.True(finds("Начало периода"));
        }

        [Fact]
        public void FormChecksRunByCodeSeveralPerFieldAndOnElements()
        {
            proc2018_hierar p = open("efs1_272_3d");
            PanelHierar zl = p.getAllHierars().First(h => h.TagName == "ЗЛ");
            PanelLight stazh = p.getRazdelByAbsoluteTag("СЗВ-СТАЖ");
            stazh.Excluded = false;
            PanelLight out1 = p.getRazdelByAbsoluteTag("ЛьготныйСтаж").getPanelOwnByTagName("ЕФС:ОУТ");
            // Code 27-1 requires a list position starting with 1 and 27-2 one starting with 2. The
            // message is attached to the ЕФС:Код attribute itself.
            out1.setAtrValueByTag("ЕФС:Код", "27-1");
            out1.setAtrValueByTag("ЕФС:ПозицияСписка", "2010100а");
            List<PanelError> res = p.control();
            Assert.Contains(res, e => e.Atrib == out1.getAtribByTagname("ЕФС:Код") && e.Text.Contains("должна начинаться с 1"));
            out1.setAtrValueByTag("ЕФС:Код", "27-2");
            out1.setAtrValueByTag("ЕФС:ПозицияСписка", "1010100а");
            Assert.Contains(p.control(), e => e.Text.Contains("должна начинаться с 2"));

            // A check of an element: one year, two kinds of filings.
            stazh.setAtrValueByTag("Тип", "1");
            stazh.setAtrValueByTag("ОтчетныйПериод", "2020");
            // A second СЗВ-СТАЖ for 2020 with another Тип is cloned under the same person. It
            // gives exactly one error about "только один тип", attached to the person's panel.
            PanelHierar second = p.createHierarhFromElemNode(stazh.ParentHierar.getNodeElem(), zl, null);
            second.Light.Excluded = false;
            second.Light.setAtrValueByTag("Тип", "2");
            second.Light.setAtrValueByTag("ОтчетныйПериод", "2020");
            PanelError e1 = p.control().Single(e => e.Text.Contains("только один тип"));
            Assert.Same(zl.Light, e1.Light);

            // An event's date: before the birth date (found four steps up), and a kind 7 before 21.09.2022 (a warning-free error).
            zl.Light.findAtribByXpath("УТ2:ДатаРождения/@ДатаРождения").Value = "1990-05-01";
            PanelLight otm = p.getRazdelByAbsoluteTag("МероприятиеОтменяемое");
            otm.Excluded = false;
            PanelAtrib date = otm.findAtribByXpath("ЕФС:Дата/@Дата");
            date.Value = "1989-01-01";
            Assert.Contains(p.control(), e => e.Atrib == date && e.Text.EndsWith("не может быть меньше даты рождения"));
            PanelLight mer = p.getRazdelByAbsoluteTag("Мероприятие");
            mer.setAtrValueByTag("ЕФС:Вид", "7");
            mer.setAtrValueByTag("ЕФС:Дата", "2022-09-20");
            // IsError shows that the kind 7 event dated 2022-09-20 is reported as an error,
            // attached to its ЕФС:Дата.
            Assert.Contains(p.control(), e => e.IsError && e.Atrib == mer.getAtribByTagname("ЕФС:Дата"));
        }

        [Fact]
        public void UnifiedFormSumsTheDsvInKopecksAndTellsPositionsApartByEachField()
        {
            proc2018_hierar p = open("efs1_272_3d");
            PanelLight dsv = p.getRazdelByAbsoluteTag("ДСВ");
            dsv.Excluded = false;
            // The total 0.3 must equal 0.1 + 0.2. In kopecks that is 10 + 20 = 30 and matches,
            // while binary doubles would add up to 0.30000000000000004.
            dsv.setAtrValueByTag("СуммаДСВРаботников", "0.3");
            PanelLight reestr = dsv.getPanelOwnByTagName("РеестрДСВ");
            reestr.addPanelLike(reestr.listPanels[0]);
            reestr.listPanels[0].findAtribByXpath("СуммаДСВРаботника/@СуммаДСВРаботника1").Value = "0.1";
            reestr.listPanels[1].findAtribByXpath("СуммаДСВРаботника/@СуммаДСВРаботника1").Value = "0.2";
            Assert.DoesNotContain(p.control(), e => e.Text.Contains("Итог не равен сумме ДСВ"));

            // Two positions whose code and kind of contract differ but join into the same text ("12" + "3", "1" + "23").
            PanelLight szp = p.getRazdelByAbsoluteTag("СЗПГос");
            szp.Excluded = false;
            PanelHierar pos = szp.ParentHierar.listChildHierarhs.First(h => h.TagName == "СведенияОДолжности");
            PanelHierar pos2 = p.createHierarhFromElemNode(pos.getNodeElem(), pos.Parent, null);
            pos.Light.setAtrValueByTag("ЕФС:КодДолжности", "12");
            pos.Light.findAtribByXpath("Договор/@Вид").Value = "3";
            pos2.Light.setAtrValueByTag("ЕФС:КодДолжности", "1");
            pos2.Light.findAtribByXpath("Договор/@Вид").Value = "23";
            Func<bool> repeated = () => p.control().Any(e => e.Text.Contains("Повторяются сведения о замещении"));
            // Code and contract kind are compared field by field, so 12 with 3 and 1 with 23
            // differ. Only equal values in both fields make a repeat.
            Assert.False(repeated());
            pos2.Light.setAtrValueByTag("ЕФС:КодДолжности", "12");
            pos2.Light.findAtribByXpath("Договор/@Вид").Value = "3";
            Assert.True(repeated());
        }

        [Fact]
        public void CopiedEventGetsANewUuid()
        {
            proc2018_hierar p = open("efs1_272_3d");
            PanelHierar mer = p.getAllHierars().First(h => h.TagName == "Мероприятие");
            mer.Light.setAtrValueByTag("ЕФС:UUID", "u1");
            mer.Light.setAtrValueByTag("ЕФС:Вид", "2");
            p.selectRazdel(mer);
            // razdelCopy copies the selected event with its kind but with an empty UUID. calc then
            // gives the copy a new UUID and leaves the original's unchanged.
            p.razdelCopy();
            List<PanelLight> mers = p.getRazdelsByAbsoluteTag("Мероприятие");
            Assert.Equal(new[] { "u1", "" }, mers.Select(l => l.getAtribValueByTagname("ЕФС:UUID")));
            Assert.Equal("2", mers[1].getAtribValueByTagname("ЕФС:Вид"));
            ((proc2018_generic)p).calc();
            Assert.NotEqual("", mers[1].getAtribValueByTagname("ЕФС:UUID"));
            Assert.Equal("u1", mers[0].getAtribValueByTagname("ЕФС:UUID"));
        }

        [Fact]
        public void MonthlyListCalculatesTheMonthTheTimeAndTheNumbers()
        {
            proc2018_hierar p = open("PfrSzvMh", "month_3-2020");
            PanelLight list = p.getRazdelByAbsoluteTag("СЗВ-М").getPanelOwnByTagName("СписокЗЛ");
            list.addPanelLike(list.listPanels[0]);
            list.addPanelLike(list.listPanels[0]);
            ((proc2018_generic)p).calc();
            Assert.Equal(new[] { "1", "2", "3" }, list.listPanels.Select(z => z.getAtribValueByTagname("НомерПП")));
            Assert.Equal("3", p.lightMain.findAtribValueByXpath("СЗВ-М/ОтчетныйПериод/Месяц/@Месяц"));
            // The pattern allows no fraction of seconds and requires the machine's own offset, as
            // DateTime.Now formats it with zzz.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d" + Regex.Escape(DateTime.Now.ToString("zzz")) + "$", p.lightMain.findAtribValueByXpath("СлужебнаяИнформация/@АФ:ДатаВремя"));
        }
    }
}
