/*
 * A public form type that inherits everything unchanged from generic_rosstat.
 */
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.rs
{
    public class un_p2_1 : generic_rosstat
    {
    }
}
