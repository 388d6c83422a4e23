using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.validatesWork;
using WpfFormsLib.classes.nabivalka.xsdloadable;
using CommonLib.extensions;
using WpfFormsLib.classes;
using WpfFormsLib.forms.docview;
using WpfFormsRes.forms.fns.nds;
using WpfFormsLib.classes.nabivalka.panelext;
using CommonLib.delegates;
using WpfFormsLib.classes.nabivalka.panelext.xsdloadable;

namespace WpfFormsRes.forms.fns.nds
{
    /// <summary>
    /// Same checks as NoNds510; this class exists only so the 7.11 version has its own form type.
    /// </summary>
    public class NoNds511 : NoNds510
    {
}
}
