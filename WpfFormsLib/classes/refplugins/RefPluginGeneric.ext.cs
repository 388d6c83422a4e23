using System.Collections.Generic;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    public abstract partial class RefPluginGeneric
    {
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
    }
}
