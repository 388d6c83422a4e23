/*
 * Specializes generic_nbo_reorg1 by returning its own file prefix, main node name and hashtag; all
 * other behavior is inherited.
 */
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.Kntmsz
{
    public class NoKntmsz503 : generic_nbo_reorg1
    {
        protected override string  getFilePrefix()
        {
 	        return "NO_KNTMSZ";
        }
        protected override string getMainNodeName()
        {
 	        return "КНТМСЗ";
        }
        protected override string getHashtagForKbk()
        {
 	        return "kosv503";
        }
    }
}
