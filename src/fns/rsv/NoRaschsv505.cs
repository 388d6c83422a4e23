/*
 * Adds nothing to NoRaschsv504 and inherits its checks, calculations and employee handling
 * unchanged.
 */
using CommonLib.util;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.rsv {
    public class NoRaschsv505 : NoRaschsv504  {

    }
}
