/*
 * Same form as NoBoUpr501, except it reports form version 5.02.
 */
namespace WpfFormsRes.forms.fns.boupr
{
    public class NoBoUpr502: NoBoUpr501
    {
        protected override string getVersForm()
        {
            return "5.02";
        }
    }
}
