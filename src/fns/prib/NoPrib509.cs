/*
 * Reuses the NoPrib508 form and adds only one private helper that takes a panel error list, an
 * attribute and a panel.
 */
#region

using System.Collections.Generic;
using WpfFormsLib.classes.nabivalka.panelext;

#endregion

namespace WpfFormsRes.forms.fns.prib {
    public class NoPrib509 : prib508.NoPrib508 {
        #region f

        private void f_f(List<PanelError> res, PanelAtrib a, PanelLight p) {
            
        }

        #endregion
    }
}
