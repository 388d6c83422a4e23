using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    public partial class proc2018_hierar
    {
        /// <summary>The razdel chosen without the screen (selectRazdel).</summary>
        PanelHierar curHierarNoScreen;

        /// <summary>The tree item of the razdel and, after it, those of a Flat razdel's razdels below.</summary>
        void addTreeItems(ItemCollection items, PanelHierar h)
        {
            items.Add(getTreeViewItemFromHierar(h));
            if (h.IsFlat)
                foreach (PanelHierar c in h.listChildHierarhs)
                    if (c.IsShownInTree && !isTreeTop(c)) addTreeItems(items, c);
        }

        /// <summary>Chooses the razdel: selects its tree item, or, without the screen, makes it the chosen one.</summary>
        public void selectRazdel(PanelHierar h)
        {
            if (h.ParentTreeViewItem != null) h.ParentTreeViewItem.IsSelected = true;
            else curHierarNoScreen = h;
        }

        /// <summary>
        /// Puts each property of the object (a plugin's row, RefPluginGeneric.afterAllExt2) into the
        /// value of the chosen razdel, at any depth, whose Id is the property's name, and into its
        /// shown field: the panel stays, so what the plugin then writes into the panel of its button
        /// is kept; process (the plugin's processObjectValue) may change each value first.
        /// </summary>
        public void setValuesFromObject(object o, Func<string, string, string> process = null)
        {
            PanelLight light = getCurPanelLight();
            if (light == null || o == null) return;
            saveCurrentPage1();
            foreach (PropertyInfo pi in o.GetType().GetProperties())
            {
                PanelAtrib a = light.getAtribByIdFromDeep(pi.Name);
                string v = Convert.ToString(pi.GetValue(o, null)) ?? "";
                if (a != null) a.Value = process == null ? v : process(pi.Name, v);
                if (a != null && shownFields.TryGetValue(a, out classes.nabivalka.IEditableAtrib f)) f.setText(a.Value);
            }
            if (nabi != null) nabi.setMody(true);
        }

        /// <summary>Adds a finding of a check method that has the razdel's tree item and name (CheckInfo): it leads to the value or element among the parts.</summary>
        public PanelError addErrorHierarObjects(List<PanelError> res, TreeViewItem tvi, string razdelName, params object[] parts)
        {
            PanelHierar h = tvi == null ? null : tvi.Tag as PanelHierar;
            PanelError e = PanelError.createForTreeView(h == null ? null : h.Light, parts);
            res.Add(e);
            return e;
        }
    }

    public partial class CheckInfo
    {
        /// <summary>The tree item of the razdel the check belongs to; null without the screen.</summary>
        public TreeViewItem TreeViewItem
        {
            get { return pl == null || pl.ParentHierar == null ? null : pl.ParentHierar.ParentTreeViewItem; }
        }
    }
}
