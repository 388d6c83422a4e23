/*
 * A generic_rosstat form whose only override supplies the form file name.
 */
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.rs
{
    class a1t_pr_1 : generic_rosstat
    {
        public override string getFormFilename()
        {
            return "1t_pr_1";
        }

    }
}
