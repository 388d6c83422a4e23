/*
 * After the base afterAllExt2 runs, a NoNdfl2_505 form receives the chosen object through setEmplo
 * as an EmploItem.
 */
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.ndfl2.ver505
{
    public class RefPluginEmplo2NDFL : RefPluginEmplo
    {
        public override void afterAllExt2(RefButton refButton, FormProcGeneric proc, object o)
        {
            base.afterAllExt2(refButton, proc,o);
            NoNdfl2_505 f = proc as NoNdfl2_505;
            if (f != null)
            {
                // The as-cast hands setEmplo null when o is not an EmploItem.
                EmploItem emp = o as EmploItem;
                f.setEmplo(refButton,emp);
            }
        }
    }
}
