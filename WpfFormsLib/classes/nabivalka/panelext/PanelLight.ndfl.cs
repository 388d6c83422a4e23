using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using WpfFormsLib.classes.fake;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>An element checked and calculated on its own, for a form that keeps its data in elements without razdels (NoNdfl2_505).</summary>
    public partial class PanelLight
    {
        /// <summary>The element the path leads to from the element from (getPanelByXpath); null when there is none.</summary>
        public PanelLight getPanelByXpath(PanelLight from, string path)
        {
            return from.getPanelByXpath(path);
        }

        /// <summary>Loads the element from a file's node or a database save's (whose switches and calculated states it then takes).</summary>
        public void loadFromNode(XmlNode node)
        {
            loadFromNode(node, true);
        }

        /// <summary>The element written in code page 1251 (with db: as a database save keeps it), read back as a node.</summary>
        public XmlNode serializeToNode1251(bool db)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(serializeToString(Encoding.GetEncoding(1251), db));
            return d.DocumentElement;
        }

        /// <summary>Each element gets its layout's activity back: one the layout marks AutoActive="0" is inactive (its Required not in force) until the form's code activates it.</summary>
        public void runThruPanels()
        {
            AutoActive = Fake == null || AttribFakeGeneric.readAttr(Fake.Node, "AutoActive") != "0";
            foreach (PanelLight p in listPanels) p.runThruPanels();
        }

        /// <summary>The element is inactive while parent is (when parent is another element), and so are the elements nested in an inactive one.</summary>
        public void setDependActivity(PanelLight parent)
        {
            if (parent != this && !parent.AutoActive) AutoActive = false;
            foreach (PanelLight p in listPanels) p.setDependActivity(this);
        }

        /// <summary>Empties the values the program calculates by a formula (AC), for calc to fill them again.</summary>
        public void clearCalcedFields()
        {
            foreach (PanelAtrib a in getAllAtribsDeep())
                if (a.AC && !string.IsNullOrEmpty(a.Formula)) a.Value = "";
        }

        /// <summary>
        /// Calculates the values of the element and of those nested that the program fills (AC)
        /// by a formula, each once the values it reads are; what could not be calculated is told.
        /// </summary>
        public List<PanelError> calc()
        {
            CalcedUni2 ev = new CalcedUni2(proc as forms.proc2018_generic);
            List<PanelError> res = new List<PanelError>();
            List<PanelAtrib> all = getAllAtribsDeep();
            List<PanelAtrib> pending = all.Where(a => a.AC && !string.IsNullOrEmpty(a.Formula)).ToList();
            foreach (PanelAtrib a in all) a.Calced = !pending.Contains(a);
            while (pending.Count > 0)
            {
                List<PanelAtrib> ready = new List<PanelAtrib>();
                List<CalcedUni2.Prepared> prepared = new List<CalcedUni2.Prepared>();
                foreach (PanelAtrib a in pending)
                {
                    CalcedUni2.Prepared p = ev.prepare(a.Formula, a);
                    if (p.Missing != null) res.Add(PanelError.createForTreeView(a.Parent, "В формуле поля", a, "нет поля", p.Missing));
                    if (p.Missing != null || p.Waits.Count == 0)
                    {
                        ready.Add(a);
                        prepared.Add(p);
                    }
                }
                if (ready.Count == 0) break;
                object[] vals = ev.evaluate(prepared);
                for (int i = 0; i < ready.Count; i++)
                {
                    if (vals[i] is CalcedUni2.FormulaError fe) res.Add(PanelError.createForTreeView(ready[i].Parent, ready[i], fe.Message));
                    else if (prepared[i].Missing == null) ready[i].Value = CalcedUni2.toText(vals[i]);
                    ready[i].Calced = true;
                    pending.Remove(ready[i]);
                }
            }
            foreach (PanelAtrib a in pending) res.Add(PanelError.createForTreeView(a.Parent, "Не удалось рассчитать", a));
            return res;
        }

        /// <summary>
        /// Checks the element and those nested, but those switched off or hidden: with onlyCalc only
        /// the numbers a calculation reads (the given values whose restriction makes them numbers),
        /// else the required elements and values of the active ones and each value's restriction.
        /// A finding leads to its value by Path from this element and names it by the form's label
        /// of the field (FormProcGeneric.createMapWithTextBlockLabels).
        /// </summary>
        public List<PanelError> check(bool onlyCalc)
        {
            List<PanelError> res = new List<PanelError>();
            checkValues(res, onlyCalc, "", "");
            return res;
        }

        void checkValues(List<PanelError> res, bool onlyCalc, string path, string plain)
        {
            if (Excluded || !Visible) return;
            if (!onlyCalc && Required && AutoActive && getAllAtribsDeep().All(a => a.IsEmpty))
                res.Add(new PanelError("Не заполнен обязательный блок \"" + (Descr ?? TagName) + "\"", this) { Path = path.TrimEnd('/') });
            foreach (PanelAtrib a in listAtribs)
            {
                if (a.Pass || onlyCalc && (a.IsEmpty || !a.isDigitType1())) continue;
                string msg = AttribFakeGeneric.checkValue(a.restr, !onlyCalc && a.Required && AutoActive, a.Value);
                if (msg == null) continue;
                string label = proc.getFieldLabel(plain + "@" + a.TagName) ?? a.getName();
                res.Add(new PanelError(msg + ": " + label, this) { Atrib = a, Path = path + "@" + a.TagName });
            }
            foreach (PanelLight p in listPanels)
            {
                List<PanelLight> same = getPanelsOwnByTagName(p.TagName);
                string step = same.Count > 1 ? p.TagName + "[" + (same.IndexOf(p) + 1) + "]" : p.TagName;
                p.checkValues(res, onlyCalc, path + step + "/", plain + p.TagName + "/");
            }
        }
    }
}
