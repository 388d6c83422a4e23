/*
 * Declares a form type that inherits NoNds510 unchanged and adds no members of its own.
 */
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsRes.forms.fns.nds;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fns.nds
{
    public class NoNds511 : NoNds510
    {
}
}
