/*
 * Tests the older 4-ФСС form processors, five versions, without a screen. FormulaExpr is evaluated
 * directly with a field lookup, a sum callback and the checked VALUE. Calc items made through the
 * private getCalcItem evaluate PREV and PREVCUR carry-over formulas against a store of saved
 * filings, chosen through a fake history provider. Each version's file is written by hand,
 * checked, imported and printed through its XSL, and each layout is parsed with fake controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using CommonDataProviderLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using WpfFormsRes.forms.fss;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>
    /// The social insurance forms 4-ФСС: the formula language of their layouts and checks, the
    /// earlier filings 0.92 and 0.93 carry over, the file's root, import and print, their layouts.
    /// </summary>
    public class FssTests
    {
        static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The order matters: the file test pairs each entry with a schema and a version number by
        /// index, and the layout test treats the three shorter names as old layouts.
        /// </summary>
        static readonly string[] versions = { "form_4fss", "form_4fss08", "form_4fss09", "form_4fss092", "form_4fss093" };

        static FormProcGeneric open(string name, FormInfo info)
        {
            // GetType returns null when no type in that namespace has the name.
            Type t = typeof(form_4fss).Assembly.GetType("WpfFormsRes.forms.fss." + name);
            return FormStart.createForm(t, new Abonent { Id = 5, Inn = "7701234567", Kpp = "770101001" }, info);
        }

        [Fact]
        public void FormulasReadPathsValueAndConditions()
        {
            Dictionary<string, string> fields = new Dictionary<string, string> { { "titul\\T1R4C2", "" }, { "T1R3C2", "1000" } };
            // The lookup throws on any path not in the dictionary, so formulas may only reference
            // these two fields.
            Func<string, string> field = p => fields[p];
            // If T1R4C2 is 0 or empty, VALUE must be 0 or empty; otherwise the check holds. The
            // trailing comment does not change the result.
            string zeroIfNone = "([titul\\T1R4C2]==0 || [titul\\T1R4C2]=='') ? (VALUE==0 || VALUE=='') : true /*==!WARN!x==*/";
            Assert.False(FormulaExpr.isTrue(FormulaExpr.eval(zeroIfNone, null, field, "5")));
            Assert.True(FormulaExpr.isTrue(FormulaExpr.eval(zeroIfNone, null, field, "")));
            fields["titul\\T1R4C2"] = "2";
            Assert.True(FormulaExpr.isTrue(FormulaExpr.eval(zeroIfNone, null, field, "5")));
            // A comma decimal is accepted: 999,5 ≤ 1000 holds, while 1000.01 does not.
            Assert.True(FormulaExpr.isTrue(FormulaExpr.eval("VALUE<=[T1R3C2]", null, field, "999,5")));
            Assert.False(FormulaExpr.isTrue(FormulaExpr.eval("VALUE<=[T1R3C2]", null, field, "1000.01")));
            // The sum callback returns 10 for any path: 10*2 − 1000/400 = 20 − 2.5 = 17.5.
            Assert.Equal("17.5", FormulaExpr.toText(FormulaExpr.eval("sum(\\РасчНал\\120)*2-[T1R3C2]/400", p => 10, field, "")));
            // -(2+1)*-1 gives 3, so 3 == 3 && !false is true, printed as 1.
            Assert.Equal("1", FormulaExpr.toText(FormulaExpr.eval("-(2+1)*-1 == 3 && !false", null, null, "")));
            Assert.Throws<FormatException>(() => FormulaExpr.eval("1 +", null, null, ""));
            // A syntax error and a field reference with no lookup both raise FormatException.
            Assert.Throws<FormatException>(() => FormulaExpr.eval("[T1R3C2] > 0", null, null, ""));
        }

        [Fact]
        public void CheckFormulaGivesItsCommentAtItsLevel()
        {
            CalcedItemGeneric c = new CalcedItem2(null, null, null, null) { Formula = "VALUE==1 /*==!WARN!стр.4 ≤ стр.3==*/" };
            ErrorItem e = c.getCheckError();
            Assert.Equal(ErrorItem.LVL_WARN, e.Level);
            Assert.Equal("стр.4 ≤ стр.3", e.Text);
            c.Formula = "VALUE=='' /*==должно быть пусто==*/";
            // The item's value is empty, so VALUE=='' holds and there is no error; VALUE>0 fails,
            // and with no comment the level is error.
            Assert.Null(c.getCheckError());
            c.Formula = "VALUE>0";
            Assert.Equal(ErrorItem.LVL_ERROR, c.getCheckError().Level);
        }

        /// <summary>Gives the table of form ids to the query of form_id, the history rows to any other.</summary>
        class HistoryProvider : SqlProvider
        {
            readonly DataTable history;

            public HistoryProvider(DataTable history) : base("")
            {
                this.history = history;
            }

            public override List<Dictionary<string, object>> ExecuteQuery(string sql, params SqlParameter[] pars)
            {
                // Any query containing "form_id from form" gets the single id 4; every other query
                // gets the whole history table, whatever its parameters.
                if (!sql.Contains("form_id from form")) return readRows(history.CreateDataReader());
                DataTable forms = new DataTable();
                forms.Columns.Add("form_id", typeof(int));
                forms.Rows.Add(4);
                return readRows(forms.CreateDataReader());
            }
        }

        /// <summary>A saved filing as the form writes it: the processing instruction, F4REPORT in the form's namespace.</summary>
        static void saveFiling(string store, int code, string f4info)
        {
            // The declared encoding and the actual bytes are both windows-1251, and the file is
            // named by its form code, matching fh_form_code in the history.
            File.WriteAllText(Path.Combine(store, code + ".xml"), "<?xml version=\"1.0\" encoding=\"windows-1251\"?><?F4FORM version=\"0.92\" ?>"
                + "<F4REPORT xmlns=\"http://fz122.fss.ru\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://fz122.fss.ru/doc/f4form_2016.xsd\">"
                + "<TITLE INN=\"7701234567\"/><F4INFO " + f4info + "/></F4REPORT>", Encoding.GetEncoding(1251));
        }

        /// <summary>The form's calc item for a field of the period with the formula, as its calculation makes it.</summary>
        static string calcCarryOver(string name, string period, string store, DataTable history, string formula)
        {
            FormInfo info = new FormInfo { PeriodOnForm = PeriodInfo.parse(period), FilePath = store };
            info.setSql(new HistoryProvider(history));
            FormProcGeneric proc = open(name, info);
            // getCalcItem is private, so it is invoked by reflection with two nulls and the
            // processor; the item then works with the form's period, store and provider.
            MethodInfo m = typeof(FormProcGeneric).GetMethod("getCalcItem", BindingFlags.NonPublic | BindingFlags.Instance);
            CalcedItemGeneric c = (CalcedItemGeneric)m.Invoke(proc, new object[] { null, null, proc });
            c.Formula = formula;
            // The returned string is the calculated value, or empty when nothing was carried over.
            return c.calc();
        }

        [Fact]
        public void CarryOverReadsThePreviousQuartersLatestFiling()
        {
            string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(store);
            saveFiling(store, 1, "T7R34C1=\"100\"");
            saveFiling(store, 2, "T7R34C1=\"150.5\" T7R3C1=\"10\" T7R5C1=\"1\" T7R6C1=\"2\" T7R7C1=\"3\"");
            saveFiling(store, 3, "T7R34C1=\"70\" T7R3C1=\"8\"");
            DataTable history = new DataTable();
            history.Columns.Add("fh_form_code", typeof(int));
            history.Columns.Add("fh_corr", typeof(int));
            history.Columns.Add("fh_period", typeof(string));
            history.Rows.Add(1, 0, "kvartal_2-2017");
            // The second quarter holds code 1 (correction 0) and code 2 (correction 1).
            history.Rows.Add(2, 1, "kvartal_2-2017");
            const string startDebt = "PREV(F4INFO/@T7R34C1)";
            const string yearSoFar = "PREVCUR(F4INFO/@T7R3C1)+PREVCUR(F4INFO/@T7R5C1)+PREVCUR(F4INFO/@T7R6C1)+PREVCUR(F4INFO/@T7R7C1)";

            // For the third quarter, PREV reads 2.xml and gives 150.5; the year-to-date sum there
            // is 10+1+2+3 = 16.
            Assert.Equal("150.5", calcCarryOver("form_4fss092", "kvartal_3-2017", store, history, startDebt));
            Assert.Equal("16", calcCarryOver("form_4fss092", "kvartal_3-2017", store, history, yearSoFar));
            // The 093 form reads the same filings as 092.
            Assert.Equal("150.5", calcCarryOver("form_4fss093", "kvartal_3-2017", store, history, startDebt));
            // For the fourth quarter the quarter before has no row, so the result is empty.
            Assert.Equal("", calcCarryOver("form_4fss092", "kvartal_4-2017", store, history, startDebt));

            history.Rows.Clear();
            history.Rows.Add(3, 0, "kvartal_4-2016");
            // The first quarter looks back to the previous year's fourth quarter, so code 3 gives
            // 70.
            Assert.Equal("70", calcCarryOver("form_4fss092", "kvartal_1-2017", store, history, startDebt));
            // In the year's first quarter PREVCUR yields empty, even though 3.xml has T7R3C1.
            Assert.Equal("", calcCarryOver("form_4fss092", "kvartal_1-2017", store, history, yearSoFar));
            // The first quarter of the next year finds no row for its quarter before.
            Assert.Equal("", calcCarryOver("form_4fss092", "kvartal_1-2018", store, history, startDebt));
        }

        [Fact]
        public void FileIsF4ReportOfItsVersionImportedByItsInnAndPrintedThroughItsSheet()
        {
            // Both arrays are paired with versions by index.
            string[] schemas = { "f4form_2015.xsd", "f4form_2016.xsd", "f4form_2016.xsd", "f4form_2016.xsd", "f4form_2016.xsd" };
            string[] numbers = { "0.7", "0.8", "0.9", "0.92", "0.93" };
            for (int i = 0; i < versions.Length; i++)
            {
                FormProcGeneric proc = open(versions[i], new FormInfo { PeriodOnForm = PeriodInfo.parse("kvartal_1-2017") });
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
                using (FileStream fs = File.Create(file))
                {
                    // A minimal file is written by hand: the declaration, the private
                    // writeProcInstru, the root with its attributes, and a TITLE carrying only an
                    // INN. WriteEndDocument closes the open elements.
                    XmlTextWriter w = new XmlTextWriter(fs, proc.getEncoding());
                    w.WriteStartDocument();
                    typeof(FormProcGeneric).GetMethod("writeProcInstru", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(proc, new object[] { w });
                    w.WriteStartElement(proc.getRootTagName());
                    proc.writeRootAttribs(w);
                    w.WriteStartElement("TITLE");
                    w.WriteAttributeString("INN", "7707654321");
                    w.WriteEndDocument();
                    w.Flush();
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                // FirstChild is the XML declaration, so the node after it must be the F4FORM
                // instruction.
                Assert.Equal("F4FORM", doc.FirstChild.NextSibling.Name);
                Assert.StartsWith("version=\"" + numbers[i] + "\"", doc.FirstChild.NextSibling.Value);
                Assert.Equal("http://fz122.fss.ru", doc.DocumentElement.NamespaceURI);
                Assert.EndsWith(schemas[i], doc.DocumentElement.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
                Assert.Empty(proc.checkImportingFormat(doc));
                Assert.Equal("7707654321", proc.readAbonentDataFromXml(doc).Inn);
                // The file's INN differs from the form's abonent, so compareAbonents gives false.
                Assert.False(proc.compareAbonents(proc.readAbonentDataFromXml(doc), proc.getAbn()));

                // The file is transformed with the version's XSL from the forms folder, and the
                // returned path is read as windows-1251 text.
                string html = PanelNabivalka.Visualize(file, Path.Combine(baseDir, "forms", proc.getSaxonFilename()));
                Assert.Equal("F4Report_" + numbers[i] + ".xsl", proc.getSaxonFilename());
                Assert.Contains("7707654321", File.ReadAllText(html, Encoding.GetEncoding(1251)));
            }
            XmlDocument other = new XmlDocument();
            other.LoadXml("<Файл/>");
            // A root of another kind gives exactly one import error.
            Assert.Single(open("form_4fss", new FormInfo()).checkImportingFormat(other));
        }

        /// <summary>The element a page's fields are written into: its own, or that of the page its Ref names.</summary>
        static string elementOf(GridSplittered2 page)
        {
            // Pages marked PassHalf or lacking a TagName write into the element their Ref names;
            // the others write into their own.
            return page.PassHalf || page.TagName == null ? page.Ref : page.TagName;
        }

        [Fact]
        public void LayoutsHoldThePagesTheCodeIndexesAndLoadAttributesById()
        {
            foreach (string name in versions)
            {
                XmlDocument layout = FormStart.loadLayout(open(name, new FormInfo()), baseDir);
                TabControlFake tabs = new TabControlFake();
                tabs.initFromXml(layout.DocumentElement.SelectSingleNode("tabs"));
                List<GridSplittered2> pages = tabs.Pages.Cast<GridSplittered2>().ToList();
                Assert.Equal("TITLE", pages[0].TagName);
                Assert.Equal("tag_another", pages.Last().Id);
                Assert.Equal("F4INFO", pages.Single(p => p.Id == "tab6").TagName);
                // tabl7 writes into F4INFO through Ref, in both old and new layouts.
                Assert.Equal("F4INFO", pages.Single(p => p.Id == "tabl7").Ref);
                // Only the three shorter names in versions count as old layouts here.
                bool old = name.Length < "form_4fss092".Length;
                if (old)
                {
                    Assert.Equal("F4INF1", pages.Single(p => p.Id == "tabl1").TagName);
                    Assert.Equal("F4INOST", ((GridSplittered2)pages[4].Rows[0][0]).Id);
                    Assert.Equal("F4PAT", ((GridSplittered2)pages[8].Rows[0][0]).Id);
                }
                else
                {
                    Assert.Equal("tab2", pages.Single(p => p.Id == "tabl7").TagName);
                    // In the newer layouts the tab5 page is PassHalf, so its fields go to the
                    // element its Ref names.
                    Assert.True(pages.Single(p => p.TagName == "tab5").PassHalf);
                }
                // The form loads TITLE, F4INF1 and F4INFO by the field whose Id is the attribute's name.
                List<AttribFakeGeneric> fields = pages.Where(p => new[] { "TITLE", "F4INF1", "F4INFO" }.Contains(elementOf(p)))
                    .SelectMany(p => p.Rows.SelectMany(r => r)).OfType<AttribFakeGeneric>()
                    .Where(a => a.TagName != null && a.TagName != "OKVED").ToList();
                // More than 50 fields per version are required, so an empty selection cannot pass
                // the check below; OKVED is left out of the Id rule.
                Assert.True(fields.Count > 50, name);
                Assert.All(fields, a => Assert.Equal(a.TagName, a.Id));
            }
        }
    }
}
