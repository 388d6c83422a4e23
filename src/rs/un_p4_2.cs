/*
 * A form type that inherits everything unchanged from generic_rosstat.
 */
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.rs
{
    class un_p4_2 : generic_rosstat
    {
    }
}
