using System.Linq;
using System.Windows.Controls;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.fake
{
    /// <summary>The first page, the pages a form adds and takes away, and the set switched off.</summary>
    public partial class TabControl1
    {
        /// <summary>Layout Union="1": the pages after the first are written inside the first page's element.</summary>
        public bool IsHasUnion { get; set; }

        public PanelMul PanelFirst
        {
            get { return getPanels().FirstOrDefault(); }
        }

        /// <summary>
        /// The set is switched off: its first page with Union="1", the set's own switch for a set
        /// written apart (IsSeparate), else all its pages.
        /// </summary>
        public bool Excluded
        {
            get { return IsUnionInFirst ? PanelFirst.Excluded : IsSeparate ? excludedOwn : getPanels().All(p => p.Excluded); }
            set { setExcluded(value); }
        }

        TabItem getTabItem(PanelMul page)
        {
            return Items.Cast<TabItem>().First(ti => FormProcGeneric.getMainElementOfTabItem(ti) == page);
        }

        /// <summary>Puts the page after the page after, under its title.</summary>
        public void insertPageAfter(PanelMul after, PanelMul page)
        {
            TabItem ti = getTabItem(after);
            Items.Insert(Items.IndexOf(ti) + 1, addPage((string)ti.Header, page));
            page.OwnerTabs = this;
        }

        public void removePage(PanelMul page)
        {
            Items.Remove(getTabItem(page));
        }

        /// <summary>The set is a tab of the form (a section), not a part of a page.</summary>
        public bool IsRazdel { get; private set; }

        /// <summary>Makes the set a tab of the form; a repeatable one (layout IsClonable) gets the commands of the whole set.</summary>
        internal void setRazdel()
        {
            IsRazdel = true;
            if (!Fake.IsClonable) return;
            addToolButton("Добавить раздел", () => proc.cloneRazdel(this, false));
            addToolButton("Копировать раздел", () => proc.cloneRazdel(this, true));
            addToolButton("Удалить раздел", () => proc.deleteRazdelByUser(this));
        }

        /// <summary>The page of the set with the TagName, or a panel of its pages with it; null when there is none.</summary>
        public PanelMul getPanelByTagName(string tag)
        {
            return getPanelsByTagName(tag).FirstOrDefault();
        }
    }
}
