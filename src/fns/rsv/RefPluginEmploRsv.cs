/*
 * Passes an employee chosen in the reference lookup to the form that owns the button, and clears
 * employee fields on request. After the base handling, the object is cast to EmploItem and
 * setEmplo is called on a NoRaschsv501n or a NoRaschsv502, and the NoRaschsv502 test also matches
 * its subclasses.
 */
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.rsv {
    public class RefPluginEmploRsv: RefPluginEmplo {
        public override void afterAllExt(RefButton b, FormProcGeneric proc, string[] resArr) {
            base.afterAllExt(b, proc, resArr);
        }

        public override void afterAllExt2(RefButton refButton, FormProcGeneric proc, object o) {
            base.afterAllExt2(refButton, proc, o);
            EmploItem e = o as EmploItem;
            // NoRaschsv501n is tested first; a form of neither type gets no fields filled.
            if (proc is NoRaschsv501n) {
                NoRaschsv501n p = proc as NoRaschsv501n;
                p.setEmplo(refButton, e);
            }
            else if (proc is NoRaschsv502) {
                NoRaschsv502 p = proc as NoRaschsv502;
                p.setEmplo(refButton, e);
            }
        }

        public override void clearMultiFields(proc2018_hierar p, System.Windows.Controls.Button b) {
            NoRaschsv502 p1 = p as NoRaschsv502;
            p1.clearEmplo(b);
        }

    }
}
