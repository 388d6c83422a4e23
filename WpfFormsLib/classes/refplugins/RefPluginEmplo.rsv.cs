using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    public partial class RefPluginEmplo
    {
        /// <summary>The clear button beside the RefButton b of a 2018 form: empties the fields afterAllExt2 fills (those whose Id is an EmploItem property, or Value, a single value's) in b's panel.</summary>
        public virtual void clearMultiFields(proc2018_hierar p, Button b)
        {
            PanelMul pm = PanelMul.getFirstParentPanelMul(b);
            if (pm == null) return;
            foreach (string id in typeof(EmploItem).GetProperties().Select(pi => pi.Name).Concat(new[] { "Value" }))
                foreach (nabivalka.IEditableAtrib a in pm.getAllAtribs1().Where(x => x.Id == id))
                    a.setText("");
        }
    }
}
