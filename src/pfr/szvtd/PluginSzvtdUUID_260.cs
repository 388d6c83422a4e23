/*
 * Builds the rows for a reference window that lists Мероприятие entries saved in earlier stored
 * forms. getList reads the form history and loads each stored document whose period differs from
 * the current one. It selects the ЗЛ elements, optionally keeps only those whose СНИЛС matches the
 * one entered on the current panel, and turns every Мероприятие into a ten-column string row that
 * matches getHeaders. For each row a MyClazz1 with the raw codes is appended to listObjects, which
 * getListExt returns, so getList must run before getListExt. PluginSzvtdUUID_260 also reads a
 * second form's history through SQL when a connection exists, while PluginSzvtdUUID_2723d reads a
 * different document layout with its own paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows.Controls;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using System.IO;
using WpfFormsLib.classes.refplugins;
using System.Windows;


namespace WpfFormsRes.forms.pfr.szvtd
    {
    /// <summary>
    /// The virtual path helpers let a subclass change the ЗЛ path, the Мероприятие path, the
    /// element prefix, the СНИЛС attribute and the panel walk without touching the extraction
    /// loops.
    /// </summary>
    public class PluginSzvtdUUID_260 : RefPluginGeneric
        {
        /// <summary>
        /// Maps the numeric Вид code to its display text; verboseVid shows codes outside 1–6
        /// unchanged, so "7" stays "7".
        /// </summary>
        private Dictionary<string, string> mapVid = new System.Collections.Generic.Dictionary<string, string>()
                        {
                { "1","Прием" }, { "2","Перевод" },  { "3","Переименование" },  { "4","Установление (Присвоение)" },
                {"5","Увольнение"},  {"6","Запрет занимать должность (вид деятельности)"},
                        };

        /// <summary>
        /// Collects one MyClazz1 per extracted row; nothing here clears it, so each getList call on
        /// the same instance appends to what earlier calls added.
        /// </summary>
        List<object> listObjects = new List<object>();

        /// <summary>
        /// Rows from the form's own history come first, through getList260. When FormInfo.Sql is
        /// null the method stops there. Otherwise it loads the undeleted history records of the
        /// form named by getFrmName for the same subscriber id and appends their rows through
        /// getList244.
        /// </summary>
        public override List<string[]> getList(FormProcGeneric proc)
            {
            List<FormHistoryInfo> listFull = proc.FormInfo.getListHistory();
            List<string[]> listValues = new List<string[]>();
            getList260(proc, listFull, listValues);
            if (proc.FormInfo.Sql == null) return listValues;

            string frmname = getFrmName();
            // The form id comes from a top (1) subquery, so if several form rows share the name
            // only one of them is used; records with fh_date_delete set are left out.
            string sql = string.Format("select * from history where fh_abn_id={0} "
    + " and fh_form_id in( select top (1) form_id from form where form_name='{1}') and fh_date_delete is null", proc.getAbn().Id, frmname);
            List<Dictionary<string, object>> data = proc.FormInfo.Sql.ExecuteQuery(sql);
            // Turns the raw column dictionaries into history entries whose Period and FormCode
            // drive the loop in getList244.
            List<FormHistoryInfo> listFhi = FormHistoryInfo.getList(data);
            getList244(proc, listFhi, listValues);

            return listValues;
            }

        /// <summary>
        /// имя формы которая поддерживаетя (шаблона, пример - 244)
        /// </summary>
        /// <returns></returns>
        protected virtual string getFrmName()
            {
            return "SzvTd";
            }

        /// <summary>
        /// отчеты для формы 244
        /// </summary>
        /// <param name="proc"></param>
        /// <param name="listFull"></param>
        /// <param name="listValues"></param>
        public void getList244(FormProcGeneric proc, List<FormHistoryInfo> listFull, List<string[]> listValues)
            {
            // The cast to proc2018_hierar throws InvalidCastException for any other proc type.
            // Unlike getList260, this method uses the namespace manager from getNsmForSzvTd and
            // does not read РаботаКС, so column 7 of its rows stays empty.
            proc2018_hierar procH = (proc2018_hierar)proc;
            XmlNamespaceManager nsm = getNsmForSzvTd(procH);
            // pr is only the prefix text put into the XPath strings; it must be defined in the
            // namespace manager for SelectNodes to resolve the paths.
            string pr = "MADPREFIX";
            // History entries whose period text equals this value exactly are skipped, so only
            // other periods are listed.
            string period = proc.FormInfo.PeriodOnForm.getFull();
            PanelLight cur_light = procH.getCurPanelLight();
            // The ЗЛ panel is reached by walking up from the current panel; its СНИЛС attribute
            // becomes the filter used in the loop below.
            PanelLight light_zl = getZlFromLightOtme(cur_light);
            PanelAtrib atrib_snils = getAtribSnils(light_zl);
            foreach (FormHistoryInfo item in listFull)
                {
                if (item.Period == period)
                    continue;
                //данные за прошлые годы
                XmlDocument doc = new XmlDocument();
                // Each history entry is loaded in full from the file store by its FormCode, and
                // the stream is disposed once loading ends; an XmlException from a malformed
                // document is not caught here.
                using (Stream stream = proc.FormInfo.readFormByFilestoreCode(item.FormCode))
                    doc.Load(stream);

                string xp1 = getXpForZLpages(pr);
                XmlNodeList mers_zl_nodes = doc.DocumentElement.SelectNodes(xp1, nsm);
                foreach (XmlNode mers_zl in mers_zl_nodes)
                    {
                    // Any of these nodes may be missing; getVal turns a missing node into an empty
                    // string in the row.
                    XmlNode node_name0 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Фамилия", nsm);
                    XmlNode node_name1 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Имя", nsm);
                    XmlNode node_name2 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Отчество", nsm);
                    XmlNode node_snils = mers_zl.SelectSingleNode("УТ2:СНИЛС", nsm);
                    // A ЗЛ is skipped only when the panel has a СНИЛС, the ЗЛ has a non-empty one,
                    // and the two differ as exact, untrimmed text. Example: with panel 111, a ЗЛ
                    // with 222 is skipped, while a ЗЛ with no СНИЛС is still listed.
                    if (atrib_snils.IsNotEmpty)
                        {
                        //данные от получателя снилса
                        if (node_snils != null && !string.IsNullOrEmpty(node_snils.InnerText))
                            {
                            //данные от получателя снилса, снилс не пустой, данные по указанному снилсу
                            if (atrib_snils.Value != node_snils.InnerText)
                                {
                                continue;
                                }
                            }
                        }
                    // The Мероприятие path and prefix are resolved for each ЗЛ and evaluated
                    // relative to that ЗЛ node.
                    string xp_mers = getMersFromZl(pr);
                    XmlNodeList list_mers = mers_zl.SelectNodes(xp_mers, nsm);
                    string prefix = getPrefix(pr);
                    foreach (XmlNode mer_curr in list_mers)
                        {
                        // The child element names are built from getPrefix, so a subclass can read
                        // Мероприятие children under a different prefix than the one the ЗЛ path
                        // uses.
                        XmlNode node_uuid = mer_curr.SelectSingleNode(prefix + ":UUID", nsm);

                        XmlNode node_vid = mer_curr.SelectSingleNode(prefix + ":Вид", nsm);
                        XmlNode node_date = mer_curr.SelectSingleNode(prefix + ":Дата", nsm);
                        XmlNode node_sov = mer_curr.SelectSingleNode(prefix + ":ЯвляетсяСовместителем", nsm);
                        // Вид is trimmed; an empty value becomes "-" and a known code becomes its
                        // text, for example "5" becomes Увольнение.
                        string sv = getVal(node_vid);
                        sv = verboseVid(sv);
                        string sv_sov = getVal(node_sov);
                        // A missing, blank or "0" ЯвляетсяСовместителем value shows as нет and "1"
                        // shows as да; any other value is shown as written.
                        if (string.IsNullOrWhiteSpace(sv_sov))
                            {
                            sv_sov = "нет";
                            }
                        else if (sv_sov == "0")
                            {
                            sv_sov = "нет";
                            }
                        else if (sv_sov == "1")
                            {
                            sv_sov = "да";
                            }
                        // The period column is the history entry's period text, parsed by
                        // PeriodInfo and formatted again.
                        PeriodInfo prd = PeriodInfo.parse(item.Period);
                        // The column order must match getHeaders, and index 7 (Работа в условиях
                        // КС) is always empty for rows from this method.
                        string[] arr = { getVal(node_name0), getVal(node_name1), getVal(node_name2), getVal(node_snils), getVal(node_date), sv, sv_sov, "", getVal(node_uuid), prd.ToString() };
                        listValues.Add(arr);
                        // The object keeps the raw trimmed codes, for example Вид "5" rather than
                        // its text, and is added in the same order as the row.
                        listObjects.Add(new MyClazz1() { uuid = getVal(node_uuid), sovm = getVal(node_sov), vid = getVal(node_vid), date = getVal(node_date), sever = "", });
                        }
                    }
                }
            }
        /// <summary>
        /// Namespace manager used only by getList244; it passes a fixed namespace URI to getNsm,
        /// and subclasses may override it.
        /// </summary>
        protected virtual XmlNamespaceManager getNsmForSzvTd(proc2018_hierar ph)
            {
            return ph.getNsm("http://пф.рф/СЗВ-ТД/2019-12-20");
            }
        /// <summary>
        /// Runs the same extraction as getList244, but with the processor's default namespace
        /// manager and an extra РаботаКС element that fills column 7 and MyClazz1.sever.
        /// </summary>
        public void getList260(FormProcGeneric proc, List<FormHistoryInfo> listFull, List<string[]> listValues)
            {
            proc2018_hierar procH = (proc2018_hierar)proc;
            XmlNamespaceManager nsm_sz = procH.getNsm();
            string pr = "MADPREFIX";
            string period = proc.FormInfo.PeriodOnForm.getFull();
            PanelLight cur_light = procH.getCurPanelLight();
            PanelLight light_zl = getZlFromLightOtme(cur_light);
            PanelAtrib atrib_snils = getAtribSnils(light_zl);
            foreach (FormHistoryInfo item in listFull)
                {
                if (item.Period == period)
                    continue;
                //данные за прошлые годы
                XmlDocument doc = new XmlDocument();
                using (Stream stream = proc.FormInfo.readFormByFilestoreCode(item.FormCode))
                    doc.Load(stream);

                string xp1 = getXpForZLpages(pr);
                XmlNodeList mers_zl_nodes = doc.DocumentElement.SelectNodes(xp1, nsm_sz);
                foreach (XmlNode mers_zl in mers_zl_nodes)
                    {
                    XmlNode node_name0 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Фамилия", nsm_sz);
                    XmlNode node_name1 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Имя", nsm_sz);
                    XmlNode node_name2 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Отчество", nsm_sz);
                    XmlNode node_snils = mers_zl.SelectSingleNode("УТ2:СНИЛС", nsm_sz);
                    if (atrib_snils.IsNotEmpty)
                        {
                        //данные от получателя снилса
                        if (node_snils != null && !string.IsNullOrEmpty(node_snils.InnerText))
                            {
                            //данные от получателя снилса, снилс не пустой, данные по указанному снилсу
                            if (atrib_snils.Value != node_snils.InnerText)
                                {
                                continue;
                                }
                            }
                        }
                    string xp_mers = getMersFromZl(pr);
                    XmlNodeList list_mers = mers_zl.SelectNodes(xp_mers, nsm_sz);
                    string prefix = getPrefix(pr);

                    foreach (XmlNode mer_curr in list_mers)
                        {
                        XmlNode node_uuid = mer_curr.SelectSingleNode(prefix + ":UUID", nsm_sz);

                        XmlNode node_vid = mer_curr.SelectSingleNode(prefix + ":Вид", nsm_sz);
                        XmlNode node_date = mer_curr.SelectSingleNode(prefix + ":Дата", nsm_sz);
                        // РаботаКС is the only element read here that getList244 does not read.
                        XmlNode node_rabotaks = mer_curr.SelectSingleNode(prefix + ":РаботаКС", nsm_sz);
                        XmlNode node_sov = mer_curr.SelectSingleNode(prefix + ":ЯвляетсяСовместителем", nsm_sz);
                        string sv = getVal(node_vid);
                        sv = verboseVid(sv);
                        string sv_sov = getVal(node_sov);
                        if (string.IsNullOrWhiteSpace(sv_sov))
                            {
                            sv_sov = "нет";
                            }
                        else if (sv_sov == "0")
                            {
                            sv_sov = "нет";
                            }
                        else if (sv_sov == "1")
                            {
                            sv_sov = "да";
                            }
                        PeriodInfo prd = PeriodInfo.parse(item.Period);
                        string[] arr = { getVal(node_name0), getVal(node_name1), getVal(node_name2), getVal(node_snils), getVal(node_date), sv, sv_sov, getVal(node_rabotaks), getVal(node_uuid), prd.ToString() };
                        listValues.Add(arr);
                        listObjects.Add(new MyClazz1() { uuid = getVal(node_uuid), sovm = getVal(node_sov), vid = getVal(node_vid), date = getVal(node_date), sever = getVal(node_rabotaks), });
                        }
                    }
                }
            }

        /// <summary>
        /// префикс используемый именно на данной форме - у форм разных вариантов отличается префикс в пределах одной группы
        /// </summary>
        /// <param name="pr"></param>
        /// <returns></returns>
        protected virtual string getPrefix(string pr)
            {
            // Returns the prefix unchanged by default, so element names and paths share one
            // prefix.
            return pr;
            }
        /// <summary>
        /// получить xpath до узла Мероприятие из ЗЛ
        /// </summary>
        /// <param name="pr"></param>
        /// <returns></returns>
        protected virtual string getMersFromZl(string pr)
            {
            // Example with "MADPREFIX": MADPREFIX:ТрудоваяДеятельность/MADPREFIX:Мероприятие,
            // evaluated relative to each ЗЛ.
            return pr + ":ТрудоваяДеятельность/" + pr + ":Мероприятие";
            }
        protected virtual PanelAtrib getAtribSnils(PanelLight light_zl)
            {
            // Callers use the result directly, so the ЗЛ panel must contain an attribute at this
            // path.
            return light_zl.findAtribByXpath("УТ2:СНИЛС/@#snils");
            }
        protected virtual PanelLight getZlFromLightOtme(PanelLight lightOtme)
            {
            // Walks up through ParentHierar and then two Parent steps to reach the ЗЛ panel;
            // PluginSzvtdUUID_2723d takes one more step.
            return lightOtme.ParentHierar.Parent.Parent.Light;
            }
        protected virtual string getXpForZLpages(string pr)
            {
            // Evaluated relative to DocumentElement, so it finds only ЗЛ nodes under СЗВ-ТД
            // children of the root, for example MADPREFIX:СЗВ-ТД/MADPREFIX:ЗЛ.
            return pr + ":СЗВ-ТД/" + pr + ":ЗЛ";
            }


        public override double getWidthForRefWindow()
            {
            // Width of the reference window in WPF device-independent units.
            return 980;
            }
        public override string getTitleForWindow()
            {
            return "Сохраненные мероприятия";
            }
        private string verboseVid(string v)
            {
            // v comes from getVal, which never returns null.
            v = v.Trim();
            if (string.IsNullOrWhiteSpace(v)) return "-";
            if (mapVid.ContainsKey(v)) return mapVid[v];
            return v;
            }

        /// <summary>
        /// Shared by both plugins; it returns the trimmed inner text, or an empty string when the
        /// node is missing, so callers never get null.
        /// </summary>
        public static string getVal(XmlNode n)
            {
            if (n == null) return "";
            if (n.InnerText == null) return "";
            return n.InnerText.Trim();
            }

        public override string[] getHeaders()
            {
            // Ten headers; every row array built in the extraction methods must use the same
            // order.
            return new string[] { "Фамилия", "Имя", "Отчество", "СНИЛС", "Дата мероприятия", "Вид мероприятия", "Является совместителем", "Работа в условиях КС", "Идентификатор", "Период" };
            }

        public override List<object> getListExt(FormProcGeneric proc1)
            {
            // The list is filled as a side effect of getList, so it is empty until getList has run
            // on this instance.
            return listObjects;
            }



        }
    /// <summary>
    /// Raw values kept for each Мероприятие next to its display row: uuid, the
    /// ЯвляетсяСовместителем code, date, the Вид code, and the РаботаКС text in sever (empty for
    /// rows from getList244).
    /// </summary>
    public class MyClazz1
        {
        public string uuid { get; set; }
        public string sovm { get; set; }
        public string date { get; set; }
        public string vid { get; set; }
        public string sever { get; set; }
        }

    /// <summary>
    /// Variant for documents where ЗЛ sits under ЕФС-1/СЗВ and Мероприятие sits under СЗВ-ТД/ТД. It
    /// reads only the form's own history, knows Вид codes 7–10, and skips Мероприятие entries
    /// flagged as excluded.
    /// </summary>
    public class PluginSzvtdUUID_2723d : RefPluginGeneric
        {
        /// <summary>
        /// Extends the Вид texts to ten codes; unknown codes still pass through as written.
        /// </summary>
        private Dictionary<string, string> mapVid = new System.Collections.Generic.Dictionary<string, string>()
                        {
                {"1","Прием" },
               {"2","Перевод" },
                                {"3","Переименование" },
                                {"4","Установление (Присвоение)" },
                {"5","Увольнение"},
                {"6","Запрет занимать должность (вид деятельности)"},
                {"7","Приостановление"},
				{"8","Возобновление"},
				{"9","Начало договора ГПХ"},
				{"10","Окончание договора ГПХ"},
                        };

        /// <summary>
        /// As in PluginSzvtdUUID_260, nothing clears this list, so repeated getList calls keep
        /// appending to it.
        /// </summary>
        List<object> listObjects = new List<object>();

        public override List<string[]> getList(FormProcGeneric proc)
            {
            List<FormHistoryInfo> listFull = proc.FormInfo.getListHistory();
            List<string[]> listValues = new List<string[]>();
            // Unlike PluginSzvtdUUID_260, there is no SQL lookup of a second form here.
            getList273d(proc, listFull, listValues);
            return listValues;
            }



        /// <summary>
        /// Follows the same flow as PluginSzvtdUUID_260.getList260, but uses this class's private
        /// path helpers, a fixed ЕФС element prefix and the __EXCL__ check.
        /// </summary>
        public void getList273d(FormProcGeneric proc, List<FormHistoryInfo> listFull, List<string[]> listValues)
            {
            proc2018_hierar procH = (proc2018_hierar)proc;
            XmlNamespaceManager nsm = procH.getNsm();
            string pr = "MADPREFIX";
            string period = proc.FormInfo.PeriodOnForm.getFull();
            PanelLight cur_light = procH.getCurPanelLight();
            PanelLight light_zl = getZlFromLightOtme(cur_light);
            PanelAtrib atrib_snils = getAtribSnils(light_zl);
            foreach (FormHistoryInfo item in listFull)
                {
                if (item.Period == period)
                    continue;
                //данные за прошлые годы
                XmlDocument doc = new XmlDocument();
                using (Stream stream = proc.FormInfo.readFormByFilestoreCode(item.FormCode))
                    doc.Load(stream);

                string xp1 = getXpForZLpages(pr);
                XmlNodeList mers_zl_nodes = doc.DocumentElement.SelectNodes(xp1, nsm);
                foreach (XmlNode mers_zl in mers_zl_nodes)
                    {
                    XmlNode node_name0 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Фамилия", nsm);
                    XmlNode node_name1 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Имя", nsm);
                    XmlNode node_name2 = mers_zl.SelectSingleNode("УТ2:ФИО/УТ2:Отчество", nsm);
                    XmlNode node_snils = mers_zl.SelectSingleNode("УТ2:СНИЛС", nsm);
                    if (atrib_snils.IsNotEmpty)
                        {
                        //данные от получателя снилса
                        if (node_snils != null && !string.IsNullOrEmpty(node_snils.InnerText))
                            {
                            //данные от получателя снилса, снилс не пустой, данные по указанному снилсу
                            if (atrib_snils.Value != node_snils.InnerText)
                                {
                                continue;
                                }
                            }
                        }
                    string xp_mers = getMersFromZl(pr);
                    XmlNodeList list_mers = mers_zl.SelectNodes(xp_mers, nsm);
                    // Element names under each Мероприятие use the fixed ЕФС prefix while the
                    // paths above use pr, so both prefixes must be defined in nsm.
                    string prefix = "ЕФС";

                    foreach (XmlNode mer_curr in list_mers)
                        {
                        // A Мероприятие whose __EXCL__ attribute equals "true" in any letter case
                        // is left out of both lists; any other value, or no attribute at all,
                        // keeps it.
                        XmlAttribute a_excl = mer_curr.Attributes["__EXCL__"];
                        if (a_excl != null && a_excl.Value.ToLower()=="true")
                            {
                            continue;
                            }
                        XmlNode node_uuid = mer_curr.SelectSingleNode(prefix + ":UUID", nsm);
                        XmlNode node_vid = mer_curr.SelectSingleNode(prefix + ":Вид", nsm);
                        XmlNode node_date = mer_curr.SelectSingleNode(prefix + ":Дата", nsm);
                        XmlNode node_rabotaks = mer_curr.SelectSingleNode(prefix + ":РаботаКС", nsm);
                        XmlNode node_sov = mer_curr.SelectSingleNode(prefix + ":ЯвляетсяСовместителем", nsm);
                        string sv = getVal(node_vid);
                        sv = verboseVid(sv);
                        string sv_sov = getVal(node_sov);
                        if (string.IsNullOrWhiteSpace(sv_sov))
                            {
                            sv_sov = "нет";
                            }
                        else if (sv_sov == "0")
                            {
                            sv_sov = "нет";
                            }
                        else if (sv_sov == "1")
                            {
                            sv_sov = "да";
                            }
                        PeriodInfo prd = PeriodInfo.parse(item.Period);
                        string[] arr = { getVal(node_name0), getVal(node_name1), getVal(node_name2), getVal(node_snils), getVal(node_date), sv, sv_sov, getVal(node_rabotaks), getVal(node_uuid),
                            prd.ToString() };
                        listValues.Add(arr);
                        listObjects.Add(new MyClazz1() { uuid = getVal(node_uuid), sovm = getVal(node_sov), vid = getVal(node_vid), date = getVal(node_date), sever = getVal(node_rabotaks), });
                        }
                    }
                }
            }

        /// <summary>
        /// Delegates to the static helper so both plugins treat missing nodes and surrounding
        /// whitespace the same way.
        /// </summary>
        private string getVal(XmlNode n)
            {
            return PluginSzvtdUUID_260.getVal(n);
            }
        private string verboseVid(string v)
            {
            v = v.Trim();
            if (string.IsNullOrWhiteSpace(v)) return "-";
            if (mapVid.ContainsKey(v)) return mapVid[v];
            return v;
            }

        public override string[] getHeaders()
            {
            return new string[] { "Фамилия", "Имя", "Отчество", "СНИЛС", "Дата мероприятия", "Вид мероприятия",
                "Является совместителем", "Работа в условиях КС", "Идентификатор","Период" };
            }

        public override List<object> getListExt(FormProcGeneric proc1)
            {
            return listObjects;
            }



        /// <summary>
        /// Three-level path evaluated relative to DocumentElement; ЗЛ nodes nested in any other way
        /// are not found.
        /// </summary>
        private string getXpForZLpages(string pr)
            {
            //xpath до ЕФС-1/СЗВ/ЗЛ
            return pr + ":ЕФС-1/" + pr + ":СЗВ/" + pr + ":ЗЛ";
            }
        private PanelLight getZlFromLightOtme(PanelLight lightOtme)
            {
            // Takes one Parent step more than the walk in PluginSzvtdUUID_260.
            return lightOtme.ParentHierar.Parent.Parent.Parent.Light;
            }
        private PanelAtrib getAtribSnils(PanelLight light_zl)
            {
            // Here СНИЛС is read as an attribute of the ЗЛ panel itself rather than through a
            // child element.
            return light_zl.findAtribByXpath("@УТ2:СНИЛС");
            }
        /// <summary>
        /// получить xpath до узла Мероприятие из ЗЛ
        /// </summary>
        /// <param name="pr"></param>
        /// <returns></returns>
        private string getMersFromZl(string pr)
            {
            // Relative to ЗЛ, this path is one level deeper than the
            // ТрудоваяДеятельность/Мероприятие path of the 260 variant.
            return pr + ":СЗВ-ТД/" + pr + ":ТД/" + pr + ":Мероприятие";
            }


        }
    }
