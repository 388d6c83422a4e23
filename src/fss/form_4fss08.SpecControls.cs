using System.Collections.Generic;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsRes.forms.fss
{
    /// <summary>
    /// The other half of form_4fss08: the checks of the specification that check() runs in the
    /// developer's mode.
    /// </summary>
    public partial class form_4fss08
    {
        /// <summary>The insurer's tax type and its second code agree (shifr2).</summary>
        protected override void checkSpecControls(List<ErrorItem> a)
        {
            shifr2(a);
        }
    }
}
