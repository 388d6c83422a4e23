/*
 * Adapts the employee reference plugin: for an author reference it hands the base the employee's
 * full name instead of the employee object, and it strips spaces and dashes from Snils values.
 */
using System;
using System.Linq;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;
using WpfFormsRes.forms.fns.ndfl2.ver505;



namespace WpfFormsRes.forms.fss
{
    public class RefPluginEmplo2NDFL_ext : RefPluginEmplo2NDFL
    {
        public override void afterAllExt2(RefButton refButton, FormProcGeneric proc, object o)
        {

            // Only reference texts containing "author" are rewrapped, and the object passed in
            // must then be an EmploItem.
            if (refButton.RefText != null && refButton.RefText.Contains("author"))
            {
                EmploItem emplo = o as EmploItem;
                string fio = emplo.getFio();
                j<string> res = new j<string>(fio);
                base.afterAllExt2(refButton, proc, res);
            }
            else
                base.afterAllExt2(refButton, proc, o);
        }


        protected override string processObjectValue(string propName, string val)
        {
            if (propName == "Snils")
            {
                // For example "111-222-333 44" becomes "11122233344".
                return val.Replace(" ", "").Replace("-", "");
            }
            else
                return base.processObjectValue(propName, val);
        }
    }
}
