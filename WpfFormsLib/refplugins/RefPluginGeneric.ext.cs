using System.Collections.Generic;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    public abstract partial class RefPluginGeneric
    {
        /// <summary>An object for each row of getList (asked after it), the chosen one handed to afterAllExt2; null when the plugin has none.</summary>
        public virtual List<object> getListExt(FormProcGeneric proc)
        {
            return null;
        }

        /// <summary>The width of the window that shows the rows.</summary>
        public virtual double getWidthForRefWindow()
        {
            return 600;
        }

        /// <summary>The title of the window that shows the rows.</summary>
        public virtual string getTitleForWindow()
        {
            return "Выбор значения";
        }

        /// <summary>
        /// Runs after a RefButton's row has been chosen, with its object of getListExt: a 2018 form
        /// puts the object's properties into the values of its chosen razdel whose Id is the
        /// property's name (proc2018_hierar.setValuesFromObject).
        /// </summary>
        public virtual void afterAllExt2(RefButton refButton, FormProcGeneric proc, object o)
        {
            proc2018_hierar h = proc as proc2018_hierar;
            if (h != null) h.setValuesFromObject(o);
        }
    }
}
