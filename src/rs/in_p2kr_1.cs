/*
 * A form type that inherits everything unchanged from generic_rosstat.
 */
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.rs
{
    class in_p2kr_1 : generic_rosstat
    {
    }
}
