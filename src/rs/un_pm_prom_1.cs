/*
 * A form type that inherits everything unchanged from generic_rosstat.
 */
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.rs
{
    class un_pm_prom_1 : generic_rosstat
    {
    }
}
