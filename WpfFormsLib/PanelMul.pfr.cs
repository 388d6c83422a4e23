using System;
using System.Linq;
using System.Windows;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    public partial class PanelMul
    {
        /// <summary>
        /// The field or panel a path leads to from this panel: tags of nested panels ("\" or "/"
        /// between them), ".." a step out, a last "@name" the field of that TagName (at any depth);
        /// null when there is none.
        /// </summary>
        public object getElementByXpath(string path, FormProcGeneric proc)
        {
            PanelMul p = this;
            foreach (string s in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (p == null) return null;
                if (s == "..") p = p.ParentPanel;
                else if (s.StartsWith("@")) return p.getAllAtribs1().FirstOrDefault(a => a.TagName == s.Substring(1));
                else p = p.getPanels().FirstOrDefault(x => x.TagName == s);
            }
            return p;
        }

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
