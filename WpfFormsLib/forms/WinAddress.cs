using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.abn;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// An address typed part by part for a panel of a form (a RefButton with RefText "address"):
    /// OK gives it (getAddr), Очистить asks to clear the panel's address (Cleared).
    /// </summary>
    public class WinAddress : Window
    {
        /// <summary>The AddrItem part of each box, with its caption.</summary>
        static readonly string[][] parts =
        {
            new[] { "Index", "Индекс" }, new[] { "KodReg", "Код региона" }, new[] { "District", "Район" },
            new[] { "City", "Город" }, new[] { "Street", "Улица" }, new[] { "Home", "Дом" },
            new[] { "Korpus", "Корпус" }, new[] { "Flat", "Квартира" }
        };

        readonly TextBox[] boxes = new TextBox[parts.Length];

        /// <summary>The user asked to clear the address.</summary>
        public bool Cleared { get; private set; }

        public WinAddress()
        {
            Title = "Адрес";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Grid g = new Grid { Margin = new Thickness(6) };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
            for (int i = 0; i <= parts.Length; i++) g.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < parts.Length; i++)
            {
                TextBlock label = new TextBlock { Text = parts[i][1], Margin = new Thickness(2) };
                boxes[i] = new TextBox { Margin = new Thickness(2) };
                Grid.SetRow(label, i);
                Grid.SetRow(boxes[i], i);
                Grid.SetColumn(boxes[i], 1);
                g.Children.Add(label);
                g.Children.Add(boxes[i]);
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(2) };
            Button clear = new Button { Content = "Очистить", Width = 80, Margin = new Thickness(2) };
            Button cancel = new Button { Content = "Отмена", IsCancel = true, Width = 80, Margin = new Thickness(2) };
            ok.Click += (s, e) => DialogResult = true;
            clear.Click += (s, e) =>
            {
                Cleared = true;
                DialogResult = true;
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(clear);
            buttons.Children.Add(cancel);
            Grid.SetRow(buttons, parts.Length);
            Grid.SetColumnSpan(buttons, 2);
            g.Children.Add(buttons);
            Content = g;
        }

        /// <summary>The address as typed, each part trimmed.</summary>
        public AddrItem getAddr()
        {
            AddrItem a = new AddrItem();
            for (int i = 0; i < parts.Length; i++)
                typeof(AddrItem).GetProperty(parts[i][0]).SetValue(a, boxes[i].Text.Trim());
            return a;
        }
    }
}
