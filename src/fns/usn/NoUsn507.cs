/*
 * Reuses the NoUsn506 checks unchanged as a separate form class.
 */
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fns.usn {
	public class NoUsn507: NoUsn506 { }
}
