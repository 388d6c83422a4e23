using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using CommonDataProviderLib;
using WpfFormsLib.forms;

namespace WpfForms.Tests
{
    /// <summary>What the tests of the 2018 forms share: the filings' history of a database, the form written.</summary>
    static class Forms2018
    {
        /// <summary>The history rows (fh_form_code, fh_corr, fh_period) every query gets; the queries asked.</summary>
        public class Rows : SqlProvider
        {
            readonly DataTable table = new DataTable();
            public List<string> Sqls = new List<string>();

            public Rows(params object[][] rows) : base("")
            {
                table.Columns.Add("fh_form_code", typeof(int));
                table.Columns.Add("fh_corr", typeof(int));
                table.Columns.Add("fh_period", typeof(string));
                foreach (object[] r in rows) table.Rows.Add(r);
            }

            public string LastSql
            {
                get { return Sqls.LastOrDefault(); }
            }

            public int Calls
            {
                get { return Sqls.Count; }
            }

            public override List<Dictionary<string, object>> ExecuteQuery(string sql, params SqlParameter[] pars)
            {
                Sqls.Add(sql);
                return readRows(table.CreateDataReader());
            }
        }

        /// <summary>The form as it writes itself: a file, a database save (db) or the file for printing (print).</summary>
        public static XmlDocument write(proc2018_generic p, bool db, bool print = false)
        {
            MemoryStream ms = new MemoryStream();
            p.IsDatabaseSaveLoad = db;
            p.IsPrint = print;
            p.createRes1(ms, print);
            p.IsDatabaseSaveLoad = false;
            p.IsPrint = false;
            XmlDocument d = new XmlDocument();
            d.Load(new MemoryStream(ms.ToArray()));
            return d;
        }
    }
}
