using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.fake
{
    /// <summary>
    /// A set of pages inside a form, made from a TabControlFake of the layout.
    /// </summary>
    public partial class TabControl1 : TabControl
    {
        public FormProcGeneric proc;
        /// <summary>The layout part the set was made from; a copy of a form's set is made from it.</summary>
        public TabControlFake Fake { get; private set; }

        public void initFromFake(TabControlFake fake, FormProcGeneric proc)
        {
            this.proc = proc;
            Fake = fake;
            IsHasUnion = fake.Union;
            Union = fake.UnionTag;
            for (int i = 0; i < fake.Pages.Count; i++)
            {
                FrameworkElement page = proc.createElement(fake.Pages[i]);
                if (page is PanelMul p) p.OwnerTabs = this;
                Items.Add(addPage(fake.Titles[i], page));
            }
            if (IsUnionInFirst && PanelFirst != null && PanelFirst.Excluded) PanelFirst.Excluded = true;
            setOwnExcluded(getPanels().TrueForAll(p => p.Excluded));
            afterTabsLoad(proc);
        }

        public List<PanelMul> getPanels()
        {
            List<PanelMul> res = new List<PanelMul>();
            foreach (TabItem ti in Items)
            {
                PanelMul p = FormProcGeneric.getMainElementOfTabItem(ti) as PanelMul;
                if (p != null) res.Add(p);
            }
            return res;
        }
    }
}
