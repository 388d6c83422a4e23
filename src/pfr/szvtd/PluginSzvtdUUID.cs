/*
 * Lists employment events from previously saved forms as reference rows. getList loads every
 * history form except the current period's and walks its ЗЛ elements. When the current person's
 * СНИЛС is known, it keeps only records with a matching or missing СНИЛС. It then emits one row
 * per Мероприятие in the column order of getHeaders. Each row is also added as a MyClazz to
 * listObjects, which getListExt returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using WpfFormsLib.forms;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.classes;

namespace WpfFormsRes.forms.pfr.szvtd
{
    public class PluginSzvtdUUID : RefPluginGeneric
    {
        public override List<object> getListExt(FormProcGeneric proc1)
        {
            return listObjects;
        }

        /// <summary>
        /// Maps Вид codes to display text; verboseVid passes unknown codes through unchanged.
        /// </summary>
        Dictionary<string, string> mapVid = new Dictionary<string, string>()
        {
            {"1", "Прием"},
            {"2","Перевод"},
            {"3","Переименование"},
            {"4","Установление (Присвоение)"},
            {"5","Увольнение"},
            {"6","Запрет занимать должность (вид деятельности)"}
        };

        List<object> listObjects = new List<object>();

        /// <summary>
        /// Holds raw values: sovm stays as stored rather than "да"/"нет", and vid keeps the code
        /// rather than its text.
        /// </summary>
        public class MyClazz
        {
            public string uuid { get; set; }
            public string sovm { get; set; }
            public string date { get; set; }
            public string vid { get; set; }
        }

        public override List<string[]> getList(FormProcGeneric proc)
        {

            List<FormHistoryInfo> listHistory = proc.FormInfo.getListHistory();
            proc2018_hierar proc2 = (proc2018_hierar)proc;
            XmlNamespaceManager nsm = proc2.getNsm();

            // Prefix used in the XPath expressions below, resolved through nsm.
            string ns = "MADPREFIX";
            
            string curPer = proc.FormInfo.PeriodOnForm.getFull();
            WpfFormsLib.classes.nabivalka.panelext.PanelLight panelLight = proc2.getCurPanelLight();

            // current ЗЛ
            WpfFormsLib.classes.nabivalka.panelext.PanelLight plUs = panelLight.ParentHierar.Parent.Parent.Light;
            
            // The СНИЛС of the person being edited, found three levels up from the current panel;
            // it drives the filter below.
            WpfFormsLib.classes.nabivalka.panelext.PanelAtrib pa = plUs.findAtribByXpath("УТ2:СНИЛС/@#snils");

            List<string[]> rows = new List<string[]>();
            foreach (FormHistoryInfo fhi in listHistory)
            {
                // Forms saved for the current period are skipped.
                if (fhi.Period == curPer)
                    continue;

                XmlDocument xd = new XmlDocument();
                // With a null resolver, Load does not fetch external DTDs or entities.
                xd.XmlResolver = null;
                using (System.IO.Stream stream = proc.FormInfo.readFormByFilestoreCode(fhi.FormCode))
                    xd.Load(stream);

                string xpath = ns + ":СЗВ-ТД/" + ns + ":ЗЛ";
                XmlNodeList xnl = xd.DocumentElement.SelectNodes(xpath, nsm);
                foreach (XmlNode xn in xnl)
                {
                    XmlNode xn_fam = xn.SelectSingleNode("УТ2:ФИО/УТ2:Фамилия", nsm);
                    XmlNode xn_im = xn.SelectSingleNode("УТ2:ФИО/УТ2:Имя", nsm);
                    XmlNode xn_otch = xn.SelectSingleNode("УТ2:ФИО/УТ2:Отчество", nsm);
                    XmlNode xn_snils = xn.SelectSingleNode(@"УТ2:СНИЛС", nsm);

                    if (pa.IsNotEmpty)
                    {
                        // A record is dropped only when both СНИЛС values are present and differ;
                        // a record without СНИЛС is always kept.
                        if (xn_snils != null && !String.IsNullOrEmpty(xn_snils.InnerText) &&
                            pa.Value != xn_snils.InnerText)
                        {
                            continue;
                        }
                    }
                    
                    XmlNodeList xnl2 = xn.SelectNodes(ns + ":ТрудоваяДеятельность/" + ns + ":Мероприятие", nsm);

                    foreach (XmlNode xn2 in xnl2)
                    {
                        XmlNode xn_id = xn2.SelectSingleNode(ns + ":UUID", nsm);
                        XmlNode xn_vid = xn2.SelectSingleNode(ns + ":Вид", nsm);
                        
                        
                        
                        XmlNode xn_date =
                            xn2.SelectSingleNode(ns + ":Дата", nsm);
                            
                        XmlNode xn_sovm =
                            xn2.SelectSingleNode(ns + ":ЯвляетсяСовместителем", nsm);

                        string t_vid = getVal(xn_vid);
                        t_vid = verboseVid(t_vid);

                        string t_sovm = getVal(xn_sovm);
                        // Blank and "0" become "нет", "1" becomes "да", and any other text is
                        // shown as is.
                        if (String.IsNullOrWhiteSpace(t_sovm))
                        {
                            t_sovm = "нет";
                        }
                        else
                        if (t_sovm == "0")
                        {
                            t_sovm = "нет";
                        }
                        else
                        if (t_sovm == "1")
                        {
                            t_sovm = "да";
                        }

                        PeriodInfo pi = PeriodInfo.parse(fhi.Period);
                        
                        // The column order must match getHeaders; the last column is the form's
                        // period as text.
                        string[] strs = new string[]
                                {
                                   getVal(xn_fam), getVal(xn_im), getVal(xn_otch), 
                                   getVal(xn_snils), 
                                   getVal(xn_date),
                                   
                                   t_vid,
                                   t_sovm, 
                                   getVal(xn_id),
                                   pi.ToString()
                                };

                        rows.Add(strs);

                        listObjects.Add(new MyClazz()
                        {
                            uuid = getVal(xn_id),
                            sovm = getVal(xn_sovm),
                            vid = getVal(xn_vid),
                            date = getVal(xn_date)
                        });
                    }
                }

            }


            return rows;
        }

        public override double getWidthForRefWindow()
        {
            return 980;
        }

        public override string getTitleForWindow()
        {
            return "Сохраненные мероприятия";
        }

        /// <summary>
        /// Trims the code, shows "-" for blank input, otherwise looks up the display text.
        /// </summary>
        string verboseVid(string v)
        {
            v = v.Trim();
            if (String.IsNullOrWhiteSpace(v))
                return "-";
            if (mapVid.ContainsKey(v))
                return mapVid[v];
            return v;
        }

        /// <summary>
        /// Absent nodes become an empty string, so missing elements give empty cells.
        /// </summary>
        string getVal(XmlNode n)
        {
            if (n == null)
                return "";
            if (n.InnerText == null)
                return "";
            return n.InnerText.Trim();
        }

        public override string[] getHeaders()
        {
            return new string[]
            {
                "Фамилия", "Имя", "Отчество", 
                "СНИЛС",
                "Дата мероприятия", "Вид мероприятия", 
                "Является совместителем",

                "Идентификатор",
                "Период"
            };
        }


    }
}
