/*
 * Staff-period panel of type Korr, which switches the namespace and preprocess1's lists and
 * accepts an empty block.
 */
namespace WpfFormsRes.forms.pfr.szv
{
    public class PanelMul_Stazh_Korr : PanelMul_Stazh_Ish
    {
        protected override pfr_szv_stazh.SzvTypes getTypeOfPage()
        {
            return pfr_szv_stazh.SzvTypes.Korr;
        }

        protected override void checkRequire(System.Collections.Generic.List<WpfFormsLib.classes.nabivalka.ErrorItem> res, WpfFormsLib.forms.FormProcGeneric proc)
        {
        }

    }
}
