using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    public abstract partial class proc2018_generic
    {
        /// <summary>The head organisation files in place of a separate subdivision: the form's KPP (getKppFromForm) is one of the abonent's subdivisions'.</summary>
        public bool isHeadInsteadObosobka
        {
            get
            {
                string kpp = getKppFromForm();
                return !string.IsNullOrEmpty(kpp) && kpp != abn.Kpp && abn.getObosobKpps().Contains(kpp);
            }
        }

    }
}
