/*
 * Checks how saved filings are looked up: readRows shapes database rows, history rows decide which
 * saved file a read returns, and save records a row and writes the file under the returned code.
 * Two providers stand in for the server: TableProvider answers every statement with one fixed
 * table and remembers the last call, while HistoryDb applies inserts and deletion marks to its own
 * table. Forms come from openForm, which gives each a new temporary store path that the tests fill
 * with files named by history code.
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
using WpfFormsLib.forms;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>Saved filings: the rows the database gives, and which filing each read takes.</summary>
    public class HistoryTests
    {
        /// <summary>Gives the rows of a table for any statement, as the server would, and keeps the last call.</summary>
        class TableProvider : SqlProvider
        {
            /// <summary>
            /// Rows returned for every statement; a new reader is made from the same table on each
            /// call.
            /// </summary>
            readonly DataTable table;
            /// <summary>
            /// Only the latest call is kept, so a check of parameters must follow the call it is
            /// about.
            /// </summary>
            public string LastSql;
            public SqlParameter[] LastPars;

            public TableProvider(DataTable table) : base("")
            {
                this.table = table;
            }

            public override List<Dictionary<string, object>> ExecuteQuery(string sql, params SqlParameter[] pars)
            {
                LastSql = sql;
                LastPars = pars;
                return readRows(table.CreateDataReader());
            }
        }

        /// <summary>
        /// Keeps the history rows as the server would: a save adds a row and its update marks rows
        /// deleted; every other statement gives the rows not deleted.
        /// </summary>
        class HistoryDb : SqlProvider
        {
            /// <summary>
            /// Starts empty, and a new row's code is the row count plus one, so the first save gets
            /// 1 and the second 2.
            /// </summary>
            readonly DataTable table = historyTable();

            public HistoryDb() : base("") { }

            public override List<Dictionary<string, object>> ExecuteQuery(string sql, params SqlParameter[] pars)
            {
                Dictionary<string, object> p = pars.ToDictionary(x => x.ParameterName, x => x.Value);
                // A row with a deletion date counts as gone for every statement.
                string filter = "fh_date_delete is null";
                // An insert adds a row with the next code and the given correction and period,
                // then narrows the filter to that code so the reply is the single new row; an
                // update marks every live row of the same period and correction except the given
                // code.
                if (sql.Contains("insert into history"))
                    filter = "fh_form_code = " + table.Rows.Add(table.Rows.Count + 1, p["@corr"], p["@period"])[0];
                else if (sql.StartsWith("update history"))
                    foreach (DataRow r in table.Select(string.Format("{0} and fh_period = '{1}' and fh_corr = {2} and fh_form_code <> {3}",
                        filter, p["@period"], p["@corr"], p["@code"])))
                        r["fh_date_delete"] = DateTime.Now;
                // The view is copied to a table so the reply holds only the filtered rows, which
                // means all live rows for anything but an insert.
                return readRows(new DataView(table, filter, null, DataViewRowState.CurrentRows).ToTable().CreateDataReader());
            }
        }

        /// <summary>
        /// Each row array gives code, correction and period in that order; the deletion date always
        /// starts empty.
        /// </summary>
        static DataTable historyTable(params object[][] rows)
        {
            DataTable t = new DataTable();
            t.Columns.Add("fh_form_code", typeof(long));
            t.Columns.Add("fh_corr", typeof(short));
            t.Columns.Add("fh_period", typeof(string));
            t.Columns.Add("fh_date_delete", typeof(DateTime));
            foreach (object[] r in rows) t.Rows.Add(r[0], r[1], r[2], DBNull.Value);
            return t;
        }

        /// <summary>A form (q_zp_zdrav by default) of abonent 5 for the period, its file store a new folder.</summary>
        static FormInfo openForm(SqlProvider sql, string period, int corr, string form = "q_zp_zdrav")
        {
            // Id 5 is what the tests later expect in the abonent parameter.
            Abonent abn = new Abonent { Id = 5, Inn = "7701234567" };
            FormInfo info = new FormInfo
            {
                PeriodOnForm = PeriodInfo.parse(period),
                Corr = corr,
                FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())
            };
            info.setSql(sql);
            // Single throws if the assembly offers no form, or more than one, of that name for
            // this abonent.
            Type t = WpfForms.FormStart.getFormTypes(typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly, abn)
                .Single(x => x.Name == form);
            WpfForms.FormStart.createForm(t, abn, info);
            return info;
        }

        /// <summary>
        /// Takes the stream and closes it; the n attribute of the root tells which saved file was
        /// read.
        /// </summary>
        static string readN(Stream st)
        {
            XmlDocument d = new XmlDocument();
            using (st) d.Load(st);
            return d.DocumentElement.GetAttribute("n");
        }

        [Fact]
        public void RowsComeWithUpperCaseKeysInt32AndNull()
        {
            // The test expects readRows to upper-case column names, turn long and short values
            // into int and DBNull into null, and getList to split the period string into year and
            // number.
            List<Dictionary<string, object>> rows = SqlProvider.readRows(
                historyTable(new object[] { 7L, (short)1, "kvartal_3-2020" }).CreateDataReader());
            Assert.IsType<int>(rows[0]["FH_FORM_CODE"]);
            Assert.IsType<int>(rows[0]["FH_CORR"]);
            Assert.Null(rows[0]["FH_DATE_DELETE"]);
            FormHistoryInfo h = FormHistoryInfo.getList(rows).Single();
            Assert.Equal(7, h.FormCode);
            Assert.Equal(1, h.Corr);
            Assert.Equal(2020, h.PeriodYear);
            Assert.Equal(3, h.PeriodNum);
        }

        [Fact]
        public void ReadsTakeTheLatestCorrectionOfTheirPeriod()
        {
            // Codes 1 to 3 are the first quarter at corrections 0, 1, 1; code 4 is the second
            // quarter and code 5 the fourth quarter of the year before.
            DataTable rows = historyTable(
                new object[] { 1L, (short)0, "kvartal_1-2026" },
                new object[] { 2L, (short)1, "kvartal_1-2026" },
                new object[] { 3L, (short)1, "kvartal_1-2026" },
                new object[] { 4L, (short)0, "kvartal_2-2026" },
                new object[] { 5L, (short)0, "kvartal_4-2025" });
            TableProvider sql = new TableProvider(rows);
            FormInfo q2 = openForm(sql, "kvartal_2-2026", 0);
            // openForm only names the folder, so it is created here before the code.xml files are
            // written.
            Directory.CreateDirectory(q2.FilePath);
            for (int i = 1; i <= 5; i++)
                File.WriteAllText(Path.Combine(q2.FilePath, i + ".xml"), "<r n='" + i + "'/>");

            // For the second quarter the previous period is the first; its latest correction 1 has
            // codes 2 and 3, and the higher code 3 is read. The query is expected to carry just
            // abonent 5 and the form name.
            Assert.Equal("3", q2.getPreviosDocHard().DocumentElement.GetAttribute("n"));
            Assert.Equal(new object[] { 5, "q_zp_zdrav" }, sql.LastPars.Select(p => p.Value));
            // The form's own period has only code 4.
            Assert.Equal("4", readN(q2.readLastSaved()));
            // With no row for the third quarter the read gives null rather than throwing.
            Assert.Null(q2.readByPeriod(PerCat.Kvart, 3, 2026));

            FormInfo q1 = openForm(sql, "kvartal_1-2026", 0);
            // Shares the store, so only the history rows decide what is read.
            q1.FilePath = q2.FilePath;
            // The fourth-quarter row of the year before, code 5, is not taken as the first
            // quarter's previous filing.
            Assert.Null(q1.getPreviosDocHard());
            Assert.Equal("1", readN(q1.readLastSaved()));
        }

        [Fact]
        public void WithoutDatabaseThereAreNoFilings()
        {
            // No setSql call, so the form has no provider at all.
            FormInfo info = new FormInfo { PeriodOnForm = PeriodInfo.parse("kvartal_2-2026") };
            Assert.Empty(info.getListHistory());
            Assert.Null(info.getPreviosDocHard());
        }

        [Fact]
        public void SavingAddsARowForThePeriodAndStoresTheFileUnderItsCode()
        {
            DataTable code = new DataTable();
            code.Columns.Add("fh_form_code", typeof(int));
            code.Rows.Add(9);
            TableProvider sql = new TableProvider(code);
            FormInfo info = openForm(sql, "yearHalf_2-2025", 1);
            byte[] data = { 60, 114, 47, 62 };

            // The provider's single row gives code 9, which save returns and uses as the file
            // name; the last call's parameters are the insert's.
            Assert.Equal(9, info.save(data));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(info.FilePath, "9.xml")));
            Dictionary<string, object> pars = sql.LastPars.ToDictionary(p => p.ParameterName, p => p.Value);
            Assert.Equal("yearHalf_2-2025", pars["@period"]);
            Assert.Equal(1, pars["@corr"]);
            Assert.Equal(5, pars["@abn"]);
            Assert.Equal("q_zp_zdrav", pars["@name"]);
        }

        [Fact]
        public void SavingAgainLeavesTheLatestSaveToTheCarryOverOfNdfl6()
        {
            HistoryDb db = new HistoryDb();
            FormInfo q1 = openForm(db, "kvartal_1-2026", 0, "ndfl_6");
            // Two saves of one period and correction: the second save's update marks the first row
            // deleted, so only code 2 stays live.
            foreach (string sum in new[] { "100", "250" })
                q1.save(Encoding.UTF8.GetBytes("<Файл><Документ><НДФЛ6><ОбобщПоказ УдержНалИт='" + sum + "'/></НДФЛ6></Документ></Файл>"));
            FormInfo q2 = openForm(db, "kvartal_2-2026", 0, "ndfl_6");
            q2.FilePath = q1.FilePath;
            // getPrevious070 is non-public, so it is called by reflection on the form's processor;
            // the second sum must come back as the long 250.
            Assert.Equal(250L, typeof(WpfFormsRes.forms.fns.ndfl.ndfl_6).GetMethod("getPrevious070", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(q2.Proc, null));
        }
    }
}
