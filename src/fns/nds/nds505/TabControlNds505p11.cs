/*
 * Configures the generic section with prefix NO_NDS.11, index 0000110 and main-file attribute
 * НаимЖУчПолучСчФ. Its only first-page rule field is ПризнСвед11, which is what
 * getPrizSvedAtribName returns for this prefix.
 */
using System;
using WpfFormsLib;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.nds.nds505 {
    public class TabControlNds505p11 : TabControlNds505Generic {
        protected override string getPrefix() {
            return "NO_NDS.11";
        }
        protected override string getIndex() {
            return "0000110";
        }
        protected override string getAtribName() {
            return "НаимЖУчПолучСчФ";
        }
        protected override string[] IdsFirst {
            get {
                return "ПризнСвед11".Split(',');
            }
        }
    }
}
