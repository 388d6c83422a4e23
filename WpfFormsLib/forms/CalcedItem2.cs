using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A formula or check of the social insurance forms: a path the field's page does not hold is
    /// read from the whole form (so [titul\T1R4C2] reaches the title page), and a calculated field
    /// whose sources are all empty or 0 stays empty.
    /// </summary>
    public class CalcedItem2 : CalcedItem3
    {
        readonly TabControl tabMain;
        /// <summary>A source the formula read (a field, a sum, an earlier filing's value) holds a value other than empty or 0.</summary>
        protected bool isNotEmpty;

        public CalcedItem2(IEditableAtrib t1, FrameworkElement feRoot1, FormProcGeneric proc1, TabControl tabMain1)
            : base(t1, feRoot1, proc1, tabMain1)
        {
            tabMain = tabMain1;
        }

        /// <summary>The formula's value, or "" when none of its sources holds a value.</summary>
        public override string calc()
        {
            isNotEmpty = false;
            string res = base.calc();
            return isNotEmpty ? res : "";
        }

        protected override List<TextBox1> getFieldsOfPath(string path)
        {
            List<TextBox1> res = base.getFieldsOfPath(path);
            return res.Count > 0 ? res : getFieldsOfPath(tabMain, path);
        }

        protected override double sum(string path)
        {
            double res = base.sum(path);
            if (res != 0) isNotEmpty = true;
            return res;
        }

        /// <summary>A check's message, its comment /*==…==*/ (CalcedUni2.getCheckDescr); isWarn: it starts with !WARN!.</summary>
        public static string getCheckDescr1(string formula, out bool isWarn)
        {
            return CalcedUni2.getCheckDescr(formula, out isWarn);
        }

        protected override string textOfPath(string path)
        {
            string res = base.textOfPath(path);
            if (res.Trim() != "" && res.Trim() != "0") isNotEmpty = true;
            return res;
        }
    }
}
