using System;
using System.Collections.Generic;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.ndfl2.ver506
{
    /// <summary>
    /// The certificates of the form's tree (the items after the first whose razdel has a
    /// recipient, ПолучДох) by the recipient's name; each row's object is the certificate's tree item.
    /// </summary>
    public class PluginTabNavigate506 : RefPluginGeneric
    {
        readonly List<string[]> rows = new List<string[]>();
        readonly List<object> items = new List<object>();

        public PluginTabNavigate506(TreeView tree, Func<PanelLight, SpravkaInfo> getInfo)
        {
            for (int i = 1; i < tree.Items.Count; i++)
            {
                TreeViewItem tvi = tree.Items[i] as TreeViewItem;
                PanelTreeViewItem head = tvi == null ? null : tvi.Header as PanelTreeViewItem;
                if (head == null || head.Hierar.Light.getPanelOwnByTagName("ПолучДох") == null) continue;
                SpravkaInfo si = getInfo(head.Hierar.Light);
                rows.Add(new[] { si.Fam, si.Ima, si.Otch });
                items.Add(tvi);
            }
        }

        public override string[] getHeaders()
        {
            return new[] { "Фамилия", "Имя", "Отчество" };
        }

        public override List<string[]> getList(FormProcGeneric proc)
        {
            return rows;
        }

        public override List<object> getListExt(FormProcGeneric proc)
        {
            return items;
        }
    }
}
