using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using CommonDataProviderLib;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes
{
    /// <summary>
    /// The catalogue entry a form is opened as: its parameters (a form class may serve several
    /// entries) and the format version it writes.
    /// </summary>
    public class ProcInfo
    {
        public string Params { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// What a form is opened for: the reporting period, the correction number and the catalogue
    /// entry; and where its
    /// filings are kept: the database (tables form and history) and the file store, a folder of
    /// files &lt;FH_FORM_CODE&gt;.xml.
    /// </summary>
    public partial class FormInfo
    {
        public PeriodInfo PeriodOnForm { get; set; }
        /// <summary>0 for the primary filing.</summary>
        public int Corr { get; set; }
        /// <summary>The folder of the file store.</summary>
        public string FilePath { get; set; }
        public SqlProvider Sql { get; private set; }
        /// <summary>The catalogue entry the form is opened as; null for a form opened by code (a sub-form).</summary>
        public ProcInfo ProcInfo { get; set; }
        /// <summary>The form this context was given to (FormProcGeneric.setFormInfo).</summary>
        public FormProcGeneric Proc { get; internal set; }

        public void setSql(SqlProvider sql)
        {
            Sql = sql;
        }

        /// <summary>The form's name in the database: its class name, with the entry's Params after a colon.</summary>
        string getFormName()
        {
            string p = ProcInfo == null ? null : ProcInfo.Params;
            return Proc.GetType().Name + (string.IsNullOrEmpty(p) ? "" : ":" + p);
        }

        /// <summary>
        /// The saved filings of this form for the abonent, not deleted, of every period; none
        /// without a database.
        /// </summary>
        public List<FormHistoryInfo> getListHistory()
        {
            if (Sql == null) return new List<FormHistoryInfo>();
            return FormHistoryInfo.getList(Sql.ExecuteQuery(
                "select h.* from history h join form f on h.fh_form_id = f.form_id"
                + " where h.fh_abn_id = @abn and f.form_name = @name and h.fh_date_delete is null",
                new SqlParameter("@abn", Proc.getAbn().Id), new SqlParameter("@name", getFormName())));
        }

        public Stream readFormByFilestoreCode(int code)
        {
            return File.OpenRead(Path.Combine(FilePath, code + ".xml"));
        }

        /// <summary>
        /// The filing of this form for the period key and, when corr is given, that correction: the
        /// highest correction, of equal ones the last saved; null when there is none.
        /// </summary>
        Stream readLatest(string period, int? corr)
        {
            FormHistoryInfo h = getListHistory()
                .Where(x => x.Period == period && (corr == null || x.Corr == corr))
                .OrderByDescending(x => x.Corr).ThenByDescending(x => x.FormCode)
                .FirstOrDefault();
            return h == null ? null : readFormByFilestoreCode(h.FormCode);
        }

        /// <summary>The latest correction of this form for the period; null when none is saved.</summary>
        public Stream readByPeriod(PerCat cat, int num, int year)
        {
            PeriodInfo p = new PeriodInfo { Period = new PeriodItem { Cat = cat, Num = num }, Year = year };
            return readLatest(p.getFull(), null);
        }

        /// <summary>
        /// The latest filing of the previous period of the same year; null for the first period of
        /// a year or when none is saved.
        /// </summary>
        public XmlDocument getPreviosDocHard()
        {
            PeriodItem p = PeriodOnForm.Period;
            if (p.Num <= 1) return null;
            Stream st = readByPeriod(p.Cat, p.Num - 1, PeriodOnForm.Year);
            if (st == null) return null;
            XmlDocument doc = new XmlDocument();
            using (st) doc.Load(st);
            return doc;
        }

        /// <summary>The last saved filing of this period and correction; null when none is saved.</summary>
        public Stream readLastSaved()
        {
            return readLatest(PeriodOnForm.getFull(), Corr);
        }

        /// <summary>
        /// Adds a history row for the abonent, this form (its form row is added when missing),
        /// period and correction, puts the data into the file store under the row's code and
        /// marks the earlier rows of that period and correction deleted, so the latest save is the
        /// one live filing.
        /// </summary>
        public int save(byte[] data)
        {
            List<Dictionary<string, object>> rows = Sql.ExecuteQuery(
                "if not exists (select 1 from form where form_name = @name) insert into form (form_name) values (@name);"
                + " insert into history (fh_abn_id, fh_form_id, fh_period, fh_corr) output inserted.fh_form_code"
                + " select @abn, form_id, @period, @corr from form where form_name = @name",
                new SqlParameter("@name", getFormName()), new SqlParameter("@abn", Proc.getAbn().Id),
                new SqlParameter("@period", PeriodOnForm.getFull()), new SqlParameter("@corr", Corr));
            int code = (int)rows[0]["FH_FORM_CODE"];
            Directory.CreateDirectory(FilePath);
            File.WriteAllBytes(Path.Combine(FilePath, code + ".xml"), data);
            Sql.ExecuteQuery(
                "update history set fh_date_delete = getdate() where fh_abn_id = @abn and fh_period = @period"
                + " and fh_corr = @corr and fh_form_code <> @code and fh_date_delete is null"
                + " and fh_form_id in (select form_id from form where form_name = @name)",
                new SqlParameter("@name", getFormName()), new SqlParameter("@abn", Proc.getAbn().Id),
                new SqlParameter("@period", PeriodOnForm.getFull()), new SqlParameter("@corr", Corr),
                new SqlParameter("@code", code));
            return code;
        }
    }
}
