using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes;

namespace WpfFormsLib.forms
{
    public partial class FormProcGeneric
    {
        /// <summary>What the user is told when the field's reference list is empty or not found.</summary>
        public virtual string getStringNeZadanSpravochnik(TextBox1 tb)
        {
            return "Справочник \"" + tb.RefText + "\" пуст или не найден";
        }

        /// <summary>Runs after the user has cleared the field from its reference window (Очистить).</summary>
        public virtual void afterClearRef(TextBox1 tb, Button b)
        {
        }

        /// <summary>The reference window's list with the button Очистить under it, which empties the field, closes the window and runs afterClearRef.</summary>
        FrameworkElement addClearButton(ListBox list, Window win, TextBox1 tb, Button b)
        {
            DockPanel dp = new DockPanel();
            Button clear = new Button { Content = "Очистить", Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            clear.Click += (s, e) =>
            {
                tb.setText("");
                win.DialogResult = true;
                afterClearRef(tb, b);
            };
            DockPanel.SetDock(clear, Dock.Bottom);
            dp.Children.Add(clear);
            dp.Children.Add(list);
            return dp;
        }
    }
}
