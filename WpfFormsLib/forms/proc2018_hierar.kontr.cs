using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;

namespace WpfFormsLib.forms
{
    public partial class proc2018_hierar
    {
        /// <summary>A finding leads through navigateToError.</summary>
        protected override object getErrorTarget(PanelError e)
        {
            return e;
        }

        /// <summary>The clear button beside a RefButton of an employee plugin goes to the plugin's clearMultiFields.</summary>
        public override void clearMultyFields(Button b, PanelNabivalka nabi, TextBox1 t)
        {
            RefButton rb = b as RefButton;
            RefPluginEmplo plugin = rb == null ? null : RefPluginGeneric.create(rb.RefText, this) as RefPluginEmplo;
            if (plugin != null) plugin.clearMultiFields(this, b);
            else base.clearMultyFields(b, nabi, t);
        }

        /// <summary>Besides, a RefButton of an employee plugin (the plugin's clearMultiFields).</summary>
        public override bool isRefButtonClearable(string refText)
        {
            return RefPluginGeneric.create(refText, this) is RefPluginEmplo || base.isRefButtonClearable(refText);
        }
    }
}
