using System.Collections.Generic;
using System.Xml;

namespace WpfFormsLib.classes
{
    /// <summary>Checks a form gives a field in code, and fields set from a node or restricted to OKVED codes.</summary>
    public partial class TextBox1
    {
        /// <summary>The field's check formulas (addCheck), each run by a CalcedItemGeneric of CalcType.Formula.</summary>
        public readonly List<string> checkList = new List<string>();

        /// <summary>Adds a check formula: the field is wrong while it gives false; its comment /*==…==*/ is the message.</summary>
        public void addCheck(string formula)
        {
            checkList.Add(formula);
        }

        /// <summary>The field takes an OKVED code: 2 digits, then up to two groups of a point and 1 or 2 digits.</summary>
        public static void setSimpleRestrOkved(TextBox1 t)
        {
            t.restr = "-1☻string☺4☻\\d{2}(\\.\\d{1,2}){0,2}";
        }
    }
}
