using System.Collections.Generic;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fns.usn {
	public class NoUsn506: proc2018_hierar {
		protected override void controlManual(List<PanelError> res) {
			base.controlManual(res);

			PanelLight p1 = getRazdelByAbsoluteTag("СумНалПУ_НП");
			if(!p1.Excluded){
				PanelAtrib a1 = p1.getAtribByTagname("НалПУУменПер_100");
				PanelAtrib a2 = p1.getAtribByTagname("НалПУУменПер_110");
				// Reports the error only when both boxes are switched on (AC) and both are empty.
				// If either is off or filled, there is no error.
				if(a1.AC && a1.IsEmpty && a2.AC && a2.IsEmpty) {
					addErrorHierarObjects(res, p1, a1, "обязательно к заполнению (если не заполнена строка 110)");
				}
			}


		}
	}
}
