using System;
using System.Linq;
using System.Windows;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    public partial class PanelMul
    {
        /// <summary>What a path leads to from a field (getElementByXpath of the panel that holds it: "..\@Код" a field of the enclosing panel).</summary>
        public static object getObjectViaPointsPath(FrameworkElement from, string path, FormProcGeneric proc)
        {
            PanelMul p = CommonWpfLib.utils.CommonHelper.getFirstParentByType(from, typeof(PanelMul)) as PanelMul;
            return p == null ? null : p.getElementByXpath(path, proc);
        }

        /// <summary>The field a path leads to from a field (getObjectViaPointsPath); null when it leads to none.</summary>
        public static IEditableAtrib getObjectViaPointsPathAsAtrib(FrameworkElement from, string path, FormProcGeneric proc)
        {
            return getObjectViaPointsPath(from, path, proc) as IEditableAtrib;
        }
    }
}
