/*
 * Configures the generic section with prefix NO_NDS.10, index 0000100 and main-file attribute
 * НаимЖУчВыстСчФ. Its only first-page rule field is ПризнСвед10, which is what
 * getPrizSvedAtribName returns for this prefix.
 */
using System;
using WpfFormsLib;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.nds.nds505 {
    public class TabControlNds505p10 : TabControlNds505Generic {
        protected override string getPrefix() {
            return "NO_NDS.10";
        }
        protected override string getIndex() {
            return "0000100";
        }
        protected override string getAtribName() {
            return "НаимЖУчВыстСчФ";
        }
        protected override string[] IdsFirst {
            get {
                return "ПризнСвед10".Split(',');
            }
        }
    }
}
