using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the pension fund's 2018 forms add: values written as child elements, prefixes the form
    /// writes under other names (UT2, VS2), namespaces of earlier formats, check methods of
    /// elements and the helpers of the forms' check methods.
    /// </summary>
    public abstract partial class proc2018_generic
    {
        /// <summary>The prefix written for the template's УТ2 (the fund's common types).</summary>
        protected virtual string UT2
        {
            get { return "УТ2"; }
        }

        /// <summary>The prefix written for the template's ВС2 (the fund's output types).</summary>
        protected virtual string VS2
        {
            get { return "ВС2"; }
        }

        /// <summary>The prefix written and read for a prefix of the template (УТ2 and ВС2 as UT2 and VS2 give them).</summary>
        public string getWrittenPrefix(string prefix)
        {
            if (prefix == "УТ2") return UT2;
            if (prefix == "ВС2") return VS2;
            return prefix;
        }

        /// <summary>A template's name ("УТ2:Фамилия") as it is written and read.</summary>
        public string getWrittenName(string tag)
        {
            int c = tag == null ? -1 : tag.IndexOf(':');
            return c <= 0 ? tag : getWrittenPrefix(tag.Substring(0, c)) + tag.Substring(c);
        }

        /// <summary>The template's form/@elements="1": each value is written as a child element (the pension fund's formats).</summary>
        public bool IsValuesAsElements
        {
            get { return doc1 != null && AttribFakeGeneric.readAttr(doc1.DocumentElement, "elements") == "1"; }
        }

        /// <summary>
        /// The pension fund's insurer where the first razdel has one (Страхователь or Работодатель):
        /// РегНомер, ИНН, КПП, Наименование, НаименованиеКраткое; the year of its ОтчетныйПериод;
        /// its head (Руководитель): the position (the only value of УТ2:Должность) and the name.
        /// </summary>
        void setAbonentInfoPfr()
        {
            PanelLight doc = getFirstPanel();
            foreach (PanelLight p in doc.getPanelsByXPathFull("Страхователь").Concat(doc.getPanelsByXPathFull("Работодатель")))
            {
                p.setAtrValueByTagIfAC("РегНомер", abn.PfrRegNom);
                p.setAtrValueByTagIfAC("ИНН", abn.Inn);
                p.setAtrValueByTagIfAC("КПП", abn.Kpp);
                p.setAtrValueByTagIfAC("Наименование", abn.NaimOrg);
                p.setAtrValueByTagIfAC("НаименованиеКраткое", abn.NaimOrgShort);
            }
            foreach (PanelLight p in doc.getPanelsByXPathFull("ОтчетныйПериод"))
                p.setAtrValueByTagIfAC("Год", FormInfo.PeriodOnForm.Year.ToString());
            PanelLight head = doc.getPanelByXpath("Руководитель");
            if (head == null) return;
            PODPISANT s = getPodpisantData();
            head.setAtrValueByTagIfAC("УТ2:Фамилия", s.f);
            head.setAtrValueByTagIfAC("УТ2:Имя", s.i);
            head.setAtrValueByTagIfAC("УТ2:Отчество", s.o);
            PanelLight pos = head.getPanelOwnByTagName("УТ2:Должность");
            if (pos != null && pos.listAtribs.Count == 1 && pos.listAtribs[0].AC) pos.listAtribs[0].Value = s.dolgnost ?? "";
        }

        /// <summary>The template's form/@encoding (the pension fund's files are utf-8, without a byte order mark), else the engine's.</summary>
        public override Encoding getEncoding()
        {
            string e = doc1 == null ? null : AttribFakeGeneric.readAttr(doc1.DocumentElement, "encoding");
            if (e == null) return base.getEncoding();
            return e.ToLower() == "utf-8" ? new UTF8Encoding(false) : Encoding.GetEncoding(e);
        }

        /// <summary>The prefixes of getNsm with MADPREFIX bound to another namespace (a saved document of an earlier format).</summary>
        public XmlNamespaceManager getNsm(string ns)
        {
            XmlNamespaceManager m = getNsm();
            m.PushScope();
            m.AddNamespace(MADPREFIX, ns);
            return m;
        }

        /// <summary>Puts the lines of a reference list of the form (a new one or in place of the old).</summary>
        public void addRefToMapOrUpdate(string name, string lines)
        {
            mapRefsLocal[name] = lines;
        }

        /// <summary>The value is one of the texts.</summary>
        public bool isAtribWithin(PanelAtrib a, string[] values)
        {
            return a != null && values.Contains(a.Value);
        }

        /// <summary>The value is one of the texts, given with commas between them.</summary>
        public bool isAtribWithin2(PanelAtrib a, string csv)
        {
            return isAtribWithin(a, csv.Split(',').Select(s => s.Trim()).ToArray());
        }

        /// <summary>A check's message (its comment /*==…==*/, else the check itself); isWarn: it starts with !WARN!.</summary>
        public string getDescr(string formula, out bool isWarn)
        {
            return CalcedUni2.getCheckDescr(formula, out isWarn) ?? "Не выполнено условие " + formula;
        }

        /// <summary>Adds a finding of the element with the text, a warning when isWarn; the finding.</summary>
        public PanelError addErrorHierarObjects(List<PanelError> res, PanelLight light, bool isWarn, string text)
        {
            PanelError e = addErrorHierarObjects(res, light, (object)text);
            e.setErrorTypeAsError(!isWarn);
            return e;
        }

        /// <summary>Adds the finding of a check method: it leads to the value or element checked, its text and level from the check's comment (getDescr).</summary>
        public PanelError addErrorHierarObjectsWithInnerDescr(List<PanelError> res, CheckInfo ci)
        {
            bool warn;
            string text = getDescr(ci.formula, out warn);
            PanelError e = addErrorHierarObjects(res, ci.pl, ci.atrib, text);
            e.setErrorTypeAsError(!warn);
            return e;
        }

        /// <summary>The element's check (template check= on a GridSplittered2): the form's check methods it names (getCheckMethods).</summary>
        void checkLightByMethod(PanelLight p, List<PanelError> res)
        {
            List<KeyValuePair<MethodInfo, string>> ms = getCheckMethods(p.Check);
            if (ms == null) res.Add(PanelError.createForTreeView(p, p, "нет метода проверки", p.Check));
            else runCheckMethods(ms, p, p, res);
        }

        /// <summary>
        /// The form's check methods a check names by name or [CodeInner] code, several split by ";",
        /// each with its own part (and comment) as its formula; null when a part names no method
        /// (the check is an expression).
        /// </summary>
        List<KeyValuePair<MethodInfo, string>> getCheckMethods(string check)
        {
            List<KeyValuePair<MethodInfo, string>> res = new List<KeyValuePair<MethodInfo, string>>();
            foreach (Match part in Regex.Matches(check, @"(?:/\*.*?\*/|[^;])+", RegexOptions.Singleline))
            {
                if (part.Value.Trim() == "") continue;
                MethodInfo m = getCheckMethod(part.Value);
                if (m == null) return null;
                res.Add(new KeyValuePair<MethodInfo, string>(m, part.Value.Trim()));
            }
            return res.Count == 0 ? null : res;
        }

        /// <summary>Runs the check methods on the value or element (checked) of the element p.</summary>
        void runCheckMethods(List<KeyValuePair<MethodInfo, string>> ms, object checkedObj, PanelLight p, List<PanelError> res)
        {
            foreach (KeyValuePair<MethodInfo, string> m in ms)
                m.Key.Invoke(this, new object[] { new CheckInfo { atrib = checkedObj, pl = getRazdelLight(p), formula = m.Value }, res });
        }

        /// <summary>The element of the razdel the element belongs to.</summary>
        static PanelLight getRazdelLight(PanelLight p)
        {
            return p.ParentHierar == null ? p : p.ParentHierar.Light;
        }

        /// <summary>A check as the name or code of a method: without its comments.</summary>
        static string getCheckName(string check)
        {
            return Regex.Replace(check, @"/\*.*?\*/", "", RegexOptions.Singleline).Trim();
        }
    }
}
