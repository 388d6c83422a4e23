using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonWpfLib.components;

namespace WpfFormsLib.classes.nabivalka.abn
{
    /// <summary>
    /// A list of employees to tick: an employee not yet in the form's certificates (NotInNdfl)
    /// starts ticked, the others are marked "уже в справках"; ОК gives the ticked ones (getSelected).
    /// </summary>
    public class WinSelectManyEmplo : Window
    {
        readonly TextBlock describ = new TextBlock { Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        readonly ListBox list = new ListBox();

        public WinSelectManyEmplo(List<EmploItem> items) : this(items, false)
        {
        }

        /// <summary>ofForm: the employees are the form's own people, none of them marked as already there.</summary>
        public WinSelectManyEmplo(List<EmploItem> items, bool ofForm)
        {
            foreach (EmploItem e in items)
            {
                string text = string.Join(" ", new[] { e.Fam, e.Ima, e.Otch }.Where(s => !string.IsNullOrWhiteSpace(s)));
                if (!string.IsNullOrWhiteSpace(e.Inn)) text += ", ИНН " + e.Inn;
                if (!ofForm && !e.NotInNdfl) text += " (уже в справках)";
                list.Items.Add(new CheckBox { Content = text, Tag = e, IsChecked = e.NotInNdfl });
            }
            PanelOkCancel ok = new PanelOkCancel();
            ok.OnOkClick += s => DialogResult = true;
            DockPanel dock = new DockPanel();
            DockPanel.SetDock(describ, Dock.Top);
            DockPanel.SetDock(ok, Dock.Bottom);
            dock.Children.Add(describ);
            dock.Children.Add(ok);
            dock.Children.Add(list);
            Content = dock;
            Title = "Выбор сотрудников";
            Width = 500;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>The text above the list.</summary>
        public void setDescrib(string text)
        {
            describ.Text = text;
            describ.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>The ticked employees, in the list's order.</summary>
        public List<EmploItem> getSelected()
        {
            return list.Items.Cast<CheckBox>().Where(c => c.IsChecked == true).Select(c => (EmploItem)c.Tag).ToList();
        }
    }
}
