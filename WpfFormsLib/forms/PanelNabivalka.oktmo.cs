using System.Windows;
using System.Windows.Controls;

namespace WpfFormsLib.forms
{
    /// <summary>The help of the open page, and the panel commands enabled as the picked panel allows.</summary>
    public partial class PanelNabivalka
    {
        readonly ContentControl help = new ContentControl { Margin = new Thickness(4), Visibility = Visibility.Collapsed };
        Button btnAdd, btnCopy, btnDelete, btnExclude;

        /// <summary>Shows above the pages the form's help of the page that is opened (getHelpForTab).</summary>
        void addHelp()
        {
            SetDock(help, Dock.Top);
            Children.Add(help);
            if (proc.tab1 == null) return;
            proc.tab1.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource != proc.tab1) return;
                TabItem ti = proc.tab1.SelectedItem as TabItem;
                object h = ti == null ? null : proc.getHelpForTab(proc.tab1.SelectedIndex, ti);
                help.Content = h;
                help.Visibility = h == null ? Visibility.Collapsed : Visibility.Visible;
            };
        }

        /// <summary>Enables Добавить, Копировать, Удалить and the switch as the panel (or one around it) allows.</summary>
        public void setEnabToButtonsByPageProps(PanelMul p)
        {
            bool clonable = false, excludable = false;
            for (PanelMul x = p; x != null; x = x.ParentPanel)
            {
                clonable |= x.IsClonable;
                excludable |= x.IsExcludable;
            }
            btnAdd.IsEnabled = btnCopy.IsEnabled = clonable;
            btnDelete.IsEnabled = clonable || p.IsPage && proc.isPageDeletable(p);
            btnExclude.IsEnabled = excludable;
        }
    }
}
