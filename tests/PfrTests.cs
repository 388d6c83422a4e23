/*
 * Checks the pension-fund forms through the same start-up path the application uses: read the
 * settings file into an abonent and form info, build the catalogue from the forms assembly, then
 * create a form from one entry. The helpers share `baseDir`, so the settings, catalogue and layout
 * files are all resolved beside the test binaries. `stazh` must fill the period and the entry's
 * info before `createForm`, because both are read from the form info the form is created with. The
 * assertions cover the catalogue's entries, the layouts, period codes, import filters and checks,
 * the time stamp, the SNILS restriction and the employee plugin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using CommonWpfLib.XSD.facet_ui;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;
using WpfFormsRes.forms.pfr.szv;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>The pension fund's forms: the start's entries, their layouts, periods, import rules, the SNILS rule and the employees.</summary>
    public class PfrTests
    {
        static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Fills `abn` and `info` from the settings file and then lists the entries of the
        /// resources assembly, filtered for that abonent.
        /// </summary>
        static List<FormEntry> catalogue(out Abonent abn, out FormInfo info)
        {
            FormStart.readSettings(Path.Combine(baseDir, FormStart.SETTINGS_FILE), out abn, out info);
            return FormStart.getCatalogue(typeof(pfr_szv_m).Assembly, abn, Path.Combine(baseDir, FormStart.CATALOGUE_FILE));
        }

        /// <summary>
        /// Picks the single СЗВ-СТАЖ entry whose Params equal `pars` (null selects the entry
        /// without params), so a missing or duplicated entry makes `Single` throw.
        /// </summary>
        static pfr_szv_stazh stazh(string pars, string period = "year_1-2017")
        {
            FormEntry e = catalogue(out Abonent abn, out FormInfo info).Single(x => x.Type == typeof(pfr_szv_stazh) && x.Info.Params == pars);
            info.PeriodOnForm = PeriodInfo.parse(period);
            info.ProcInfo = e.Info;
            return (pfr_szv_stazh)FormStart.createForm(e.Type, abn, info);
        }

        static XmlDocument doc(string xml)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            return d;
        }

        [Fact]
        public void StartOffersStazhForEachFaceAndSzvmOnceButNotTheRsv()
        {
            List<FormEntry> forms = catalogue(out Abonent abn, out FormInfo info);
            // `OrderBy` puts the null Params first, so the expected order is the default entry,
            // then ish, korr and stazh.
            Assert.Equal(new[] { null, "ish", "korr", "stazh" },
                forms.Where(e => e.Type == typeof(pfr_szv_stazh)).Select(e => e.Info.Params).OrderBy(p => p));
            Assert.Single(forms, e => e.Name == "pfr_szv_m");
            Assert.DoesNotContain(forms, e => e.Type.Namespace == "WpfFormsRes.forms.pfr.rsv");
            Assert.All(forms, e => Assert.NotNull(e.Info));
        }

        [Fact]
        public void LayoutsHoldThePagesBlocksAndPanelClassesTheCodeNames()
        {
            pfr_szv_stazh proc = stazh(null);
            XmlDocument layout = FormStart.loadLayout(proc, baseDir);
            // The layout's root must name "elements" in its fields attribute.
            Assert.Equal("elements", layout.DocumentElement.GetAttribute("fields"));
            TabControlFake tabs = new TabControlFake();
            tabs.initFromXml(layout.DocumentElement.SelectSingleNode("tabs"));
            Assert.Equal(new[] { "ОДВ-1", "СЗВ-ИСХ", "СЗВ-КОРР", "СЗВ-СТАЖ" }, tabs.Pages.Cast<GridSplittered2>().Select(g => g.TagName));
            // Blocks "1" and "ish" must each hold a GridSplittered2 panel.
            foreach (string b in new[] { "1", "ish" })
                Assert.NotNull(layout.DocumentElement.SelectSingleNode("blocks/block[@name='" + b + "']/GridSplittered2"));
            List<string> classes = layout.SelectNodes("//GridSplittered2/@Class").Cast<XmlAttribute>().Select(a => a.Value).Distinct().ToList();
            Assert.Equal(new[] { "PanelMul_Stazh_Ish", "PanelMul_Stazh_Korr", "PanelMul_ZL" }, classes.OrderBy(c => c));
            // Each Class name must resolve through `findClass`, with PanelMul as the base, to a
            // subtype of PanelMulSzvBase.
            Assert.All(classes, c => Assert.True(typeof(PanelMulSzvBase).IsAssignableFrom(proc.findClass(c, typeof(PanelMul)))));
            FormProcGeneric szvm = FormStart.createForm(typeof(pfr_szv_m), new Abonent(), new FormInfo());
            // The path descends СЗВ-М, then СписокЗЛ, then ЗЛ; the ЗЛ panel must be clonable so
            // that several persons can be entered.
            XmlNode zl = FormStart.loadLayout(szvm, baseDir).SelectSingleNode("//GridSplittered2[@TagName='СЗВ-М']/GridSplittered2[@TagName='СписокЗЛ']/GridSplittered2[@TagName='ЗЛ']");
            Assert.Equal("1", zl.Attributes["IsClonable"].Value);
        }

        [Fact]
        public void ReportingPeriodCodesGoByYear()
        {
            Dictionary<string, string> map = generic_pfr.getMapFilterSzvStazh();
            Assert.Equal("0", map["year_1-2009"]);
            Assert.Equal("2", map["yearHalf_2-2010"]);
            Assert.Equal("3", map["kvartal_3-2012"]);
            Assert.Equal("6", map["kvartal_2-2015"]);
            Assert.Equal("0", map["kvartal_4-2016"]);
            // The map holds keys only up to 2016, so 2017 and 2026 are absent.
            Assert.False(map.ContainsKey("kvartal_1-2017"));
            Assert.False(map.ContainsKey("year_1-2026"));
            // With true, the current year is added and maps to "0".
            Assert.Equal("0", generic_pfr.getMapFilterSzvStazh(true)["year_1-" + DateTime.Now.Year]);
        }

        [Fact]
        public void CorrectedYearOffersItsPeriods()
        {
            // The method is non-public, so it is reached by reflection; the null second argument
            // fills its second parameter.
            MethodInfo m = typeof(pfr_szv_stazh).GetMethod("getPeriodsString", BindingFlags.NonPublic | BindingFlags.Instance);
            object[] args = { "2010", null };
            // Each line reads "code-label" and lines are joined with \r\n; a 2010 year gives
            // half-years, a 2014 year gives quarters, and both end with code 0.
            Assert.Equal("1-1 полугодие\r\n2-2 полугодие\r\n0-год", m.Invoke(stazh("korr"), args));
            args[0] = "2014";
            Assert.Equal("3-1 квартал\r\n6-2 квартал\r\n9-3 квартал\r\n0-4 квартал", m.Invoke(stazh("korr"), args));
        }

        [Fact]
        public void ImportTakesTheFilesOfTheFaceAndReadsTheirInsurer()
        {
            // The file-open filter depends on the face: the default entry looks for ОДВ-1 files
            // and korr looks for СЗВ-КОРР files.
            Assert.Equal("Файлы ПФР|ПФР_*ОДВ-1*.xml", stazh(null).getFilterForImportFile(null));
            Assert.Equal("Файлы ПФР|ПФР_*СЗВ-КОРР*.xml", stazh("korr").getFilterForImportFile(null));
            // The insurer's INN is read from ОДВ-1/Страхователь in the УТ namespace.
            Abonent a = stazh("ish").readAbonentDataFromXml(doc("<ЭДПФР xmlns='http://пф.рф/ВС/СЗВ-ИСХ/2017-01-01' xmlns:УТ='http://пф.рф/унифицированныеТипы/2014-01-01'>"
                + "<ОДВ-1><Страхователь><УТ:ИНН>7701234567</УТ:ИНН></Страхователь></ОДВ-1></ЭДПФР>"));
            Assert.Equal("7701234567", a.Inn);

            FormProcGeneric szvm = FormStart.createForm(typeof(pfr_szv_m), new Abonent(), new FormInfo());
            string ns = "xmlns='http://пф.рф/ВС/СЗВ-М/2017-01-01' xmlns:АФ2='http://пф.рф/АФ/2017-01-01'";
            XmlDocument good = doc("<ЭДПФР " + ns + "><СЗВ-М><Страхователь><РегНомер>087-101-000001</РегНомер><ИНН>7701234567</ИНН></Страхователь></СЗВ-М></ЭДПФР>");
            // An empty list of messages means the document was accepted; a root holding ОДВ-1
            // instead of СЗВ-М yields at least one message.
            Assert.Empty(szvm.checkImportingFormat(good));
            Assert.NotEmpty(szvm.checkImportingFormat(doc("<ЭДПФР " + ns + "><ОДВ-1/></ЭДПФР>")));
            Abonent fromFile = szvm.readAbonentDataFromXml(good);
            Assert.True(szvm.compareAbonents(fromFile, new Abonent { Inn = "7701234567", PfrRegNom = "087-101-000001" }));
            // The comparison takes the registration number into account as well as the INN, so a
            // different last digit makes it fail.
            Assert.False(szvm.compareAbonents(fromFile, new Abonent { Inn = "7701234567", PfrRegNom = "087-101-000002" }));
        }

        [Fact]
        public void MonthlyListStampsItsTimeWithTheLocalOffset()
        {
            FormProcGeneric szvm = FormStart.createForm(typeof(pfr_szv_m), new Abonent(), new FormInfo());
            StringWriter sw = new StringWriter();
            // The writer has namespace support turned off.
            XmlTextWriter w = new XmlTextWriter(sw) { Namespaces = false };
            w.WriteStartElement("x");
            szvm.endInfo(w);
            w.WriteEndElement();
            // `zzz` gives the local offset such as +03:00, and it is escaped because a '+' is a
            // regex quantifier; the offset must follow the seconds directly.
            Assert.Matches(@"ДатаВремя>\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d" + Regex.Escape(DateTime.Now.ToString("zzz")) + "<", sw.ToString());
        }

        [Fact]
        public void SnilsRestrictionChecksTheCheckSum()
        {
            PanelCreateRestrict pcr = new PanelCreateRestrict();
            // 14 characters is the length of the "NNN-NNN-NNN CC" form used below.
            pcr.setMaxLength("14");
            pcr.refreshRes(typeof(CommonLib.XSD.XmlSchemaFacetSnils).Name, "1");
            string restr = pcr.getRes();
            Assert.Null(AttribFakeGeneric.checkValue(restr, true, "112-233-445 95"));
            // The first two values must be accepted; the third differs from the first only in its
            // last digit and the fourth is cut short, and both must be rejected.
            Assert.Null(AttribFakeGeneric.checkValue(restr, true, "001-001-998 00"));
            Assert.NotNull(AttribFakeGeneric.checkValue(restr, true, "112-233-445 96"));
            Assert.NotNull(AttribFakeGeneric.checkValue(restr, true, "112-233-44"));
        }

        [Fact]
        public void EmployeesOfTheSettingsAreTheEmployeePluginsRows()
        {
            // Called only to fill `abn` and `info` from the settings.
            catalogue(out Abonent abn, out FormInfo info);
            FormProcGeneric proc = FormStart.createForm(typeof(pfr_szv_m), abn, info);
            RefPluginEmplo plugin = (RefPluginEmplo)RefPluginGeneric.create("custom:RefPluginEmploPfr", proc);
            List<string[]> rows = plugin.getList(proc);
            // The columns of the first row are surname, first name, patronymic, birth date, INN
            // and SNILS.
            Assert.Equal(new[] { "Петрова", "Анна", "Сергеевна", "14.03.1985", "770112345678", "112-233-445 95" }, rows[0]);
            // The extended list must hold one entry per row of `getList`.
            Assert.Equal(rows.Count, plugin.getListExt(proc).Count);
            Assert.Equal("087-101", abn.PfrCodeTO);
        }
    }
}
