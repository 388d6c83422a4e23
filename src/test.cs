/*
 * Declares test forms. One is an inactive form with root tag TEST that hands tag output to its
 * panel; two are forms on proc2018_hierar, one of which derives an attribute value; and Class1 is
 * empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using CommonWpfLib;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms
{
    class Class1
    {
    }

    public class test : FormProcGeneric
    {
        public override bool IsActive()
        {
            return false;
        }
        
        public string fixedValue(IEditableAtrib e)
        {
            return "64";
        }

        public override string getRootTagName()
        {
            return "TEST";
        }

        public override void processTags(System.Xml.XmlTextWriter w, UIElement ui)
        {
            // The element is used as a PanelMul, and procTags receives this form and sbResLog.
            var panel = ui as PanelMul;
            panel.procTags(w, this, sbResLog, "");
        }
    }

    public class test2 : proc2018_hierar
    {
        
    }

    public class test1 : proc2018_hierar
    {
        /// <summary>
        /// Derives p's value from attribute a1 of razdel Tag0. When a1 is calculated, p gets a1's
        /// value with "zzzz" appended and isAllCalced is set. Otherwise p is left unchanged and a1
        /// is listed as uncalculated.
        /// </summary>
        public ManualCalcInfo xxx(WpfFormsLib.classes.nabivalka.panelext.PanelAtrib p, string formula)
        {
            var res = new ManualCalcInfo();
            var tag0 = getRazdelByAbsoluteTag("Tag0");
            var a1 = tag0.getAtribByTagname("a1");
            if (a1.Calced)
            {
                p.Value = a1.Value + "zzzz";
                res.isAllCalced = true;
                return res;
            }
            else
            {
                res.lstUncalced = new List<string>();
                res.lstUncalced.Add("атрибут a1");
                return res;
            }
        }
    }
}
