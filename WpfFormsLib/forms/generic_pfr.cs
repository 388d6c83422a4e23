using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// The base of the pension fund's forms: the document ЭДПФР in UTF-8, the form's main element
    /// inside it (getMainTagName) around the pages, and a hook before each panel is written.
    /// </summary>
    public abstract class generic_pfr : FormProcGeneric
    {
        public override string getRootTagName()
        {
            return "ЭДПФР";
        }

        public override Encoding getEncoding()
        {
            return Encoding.UTF8;
        }

        /// <summary>The element inside ЭДПФР that holds the pages; none (the pages are the root's) by default.</summary>
        protected virtual string getMainTagName()
        {
            return null;
        }

        public override void beginInfo(XmlTextWriter w)
        {
            if (getMainTagName() != null) start(w, getMainTagName());
        }

        public override void endInfo(XmlTextWriter w)
        {
            if (getMainTagName() != null) end(w);
        }

        /// <summary>Runs before the panel (panelId: its Id) is written: the form may open or close elements around panels.</summary>
        protected virtual void beforePanelWriting(XmlTextWriter w, PanelMul pan, string panelId)
        {
        }

        protected internal override void beforeOpenTagWriting(XmlTextWriter w, ITagablePanel pan)
        {
            base.beforeOpenTagWriting(w, pan);
            if (pan is PanelMul p) beforePanelWriting(w, p, p.Id);
        }

        /// <summary>
        /// The reporting periods of the 2017 ОДВ-1, СЗВ-ИСХ and СЗВ-КОРР ("kvartal_2-2015", the key of
        /// PeriodInfo.getFull) with their codes: 1996–2009 the year 0; 2010 the half years 1, 2 and
        /// the year 0; 2011–2013 the quarters 1–4 and the year 0; 2014–2016 the quarters from the
        /// year's start 3, 6, 9, 0; 2017 and 2018 the year 0. withLaterYears (ОДВ-1 on its own, which
        /// goes with each year's СЗВ-СТАЖ): also each later year up to the present one, 0.
        /// </summary>
        public static Dictionary<string, string> getMapFilterSzvStazh(bool withLaterYears = false)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            int last = withLaterYears ? Math.Max(2018, DateTime.Now.Year) : 2018;
            for (int y = 1996; y <= last; y++)
            {
                if (y == 2010)
                {
                    res["yearHalf_1-" + y] = "1";
                    res["yearHalf_2-" + y] = "2";
                }
                else if (y >= 2011 && y <= 2013)
                    for (int q = 1; q <= 4; q++) res["kvartal_" + q + "-" + y] = q.ToString();
                else if (y >= 2014 && y <= 2016)
                    for (int q = 1; q <= 4; q++) res["kvartal_" + q + "-" + y] = (q * 3 % 12).ToString();
                if (y < 2014 || y > 2016) res["year_1-" + y] = "0";
            }
            return res;
        }
    }

    /// <summary>A requisite of the abonent a form needs: its name, its value, and its level (1: the form cannot go without it, 0: it should be there).</summary>
    public class LinkSetting
    {
        public string Caption { get; private set; }
        public string Value { get; private set; }
        public int Level { get; private set; }

        public LinkSetting(string caption, string value, int level)
        {
            Caption = caption;
            Value = value;
            Level = level;
        }
    }

    /// <summary>
    /// The pension fund's forms of lists of people (СЗВ-М): the abonent's requisites they need,
    /// the date the document is filled in, and list panels made from a document.
    /// </summary>
    public abstract class generic_pfr_tabler : generic_pfr
    {
        /// <summary>What the form calculates itself: matrDatePost, the Ids of its date fields tagged ДатаЗаполнения.</summary>
        public class CalculatedForm
        {
            public string[] matrDatePost = new string[0];
        }

        protected CalculatedForm calculatedForm = new CalculatedForm();

        protected override void loadReferences()
        {
            base.loadReferences();
            calculatedForm.matrDatePost = getPanelsUnder(tab1).SelectMany(p => p.getOwnAtribs())
                .OfType<DatePicker1>().Where(d => d.TagName == "ДатаЗаполнения").Select(d => d.Id).Distinct().ToArray();
        }

        /// <summary>The abonent's requisites the form needs (check: an empty one is an error, or a warning at level 0).</summary>
        protected virtual List<LinkSetting> getRequiredRequisites()
        {
            return new List<LinkSetting>();
        }

        public string getPfrRegnomText()
        {
            return "Регистрационный номер в ПФР";
        }

        public string getPfrKodUchastka()
        {
            return "Код территориального органа ПФР";
        }

        /// <summary>Puts the value into the form's fields with the Id, calculated or not.</summary>
        public void setCustomValuesToFormAnyWay(string id, string val)
        {
            setCustomValuesToForm(id, val, true);
        }

        /// <summary>Adds an error leading to the form's field with the Id when it is empty.</summary>
        public void setRequiredById(List<ErrorItem> res, string id)
        {
            IEditableAtrib a = findAtribById(tab1, id) as IEditableAtrib;
            if (a != null && a.IsEmpty) addError(res, (System.Windows.UIElement)a, "Не заполнено обязательное поле", a);
        }

        public override List<ErrorItem> check()
        {
            List<ErrorItem> res = base.check();
            foreach (LinkSetting l in getRequiredRequisites())
                if (string.IsNullOrWhiteSpace(l.Value))
                    addError(res, null, l.Level == 1 ? ErrorItem.LVL_ERROR : ErrorItem.LVL_WARN,
                        "В настройках абонента не заполнен реквизит \"" + l.Caption + "\"");
            return res;
        }
    }
}
