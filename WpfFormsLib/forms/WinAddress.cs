using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FiasService;
using WpfFormsLib.classes.nabivalka.abn;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// An address typed part by part for a panel of a form (a RefButton with RefText "address"):
    /// OK gives it (getAddr), Очистить asks to clear the panel's address (Cleared). With the
    /// address register (WinFiasOnline) it has the settlement and planning structure too, and a
    /// search: the house picked among those found fills the parts and gives its identifier.
    /// </summary>
    public class WinAddress : Window
    {
        /// <summary>The AddrItem part of each box, with its caption.</summary>
        static readonly string[][] partsTyped =
        {
            new[] { "Index", "Индекс" }, new[] { "KodReg", "Код региона" }, new[] { "District", "Район" },
            new[] { "City", "Город" }, new[] { "Street", "Улица" }, new[] { "Home", "Дом" },
            new[] { "Korpus", "Корпус" }, new[] { "Flat", "Квартира" }
        };

        static readonly string[][] partsFias = partsTyped.Take(4).Concat(new[] { new[] { "NaselPunkt", "Населенный пункт" },
            new[] { "PlaniStru", "Планировочная структура" } }).Concat(partsTyped.Skip(4)).ToArray();

        readonly string[][] parts;
        readonly TextBox[] boxes;
        /// <summary>The identifier of the house picked in the register; null while none is.</summary>
        string guid;

        /// <summary>The user asked to clear the address.</summary>
        public bool Cleared { get; private set; }

        public WinAddress() : this(null, null)
        {
        }

        /// <summary>The dialog with the address initial in its boxes; with fias, the register's search above them.</summary>
        public WinAddress(AddrItem initial, FiasClient fias)
        {
            parts = fias == null ? partsTyped : partsFias;
            boxes = new TextBox[parts.Length];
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
            Button clear = new Button { Content = "Очистить", Width = 80, Margin = new Thickness(2), Visibility = fias == null ? Visibility.Visible : Visibility.Collapsed };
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
            if (initial != null) setAddr(initial);
            Content = fias == null ? (UIElement)g : withSearch(g, fias);
        }

        /// <summary>The search row and the houses found above the boxes: a picked house fills them.</summary>
        UIElement withSearch(Grid g, FiasClient fias)
        {
            DockPanel d = new DockPanel();
            DockPanel row = new DockPanel { Margin = new Thickness(6, 6, 6, 0) };
            Button find = new Button { Content = "Найти", Width = 80, Margin = new Thickness(2) };
            TextBox query = new TextBox { Margin = new Thickness(2) };
            ListBox found = new ListBox { Height = 120, Margin = new Thickness(8, 2, 8, 0) };
            DockPanel.SetDock(find, Dock.Right);
            row.Children.Add(find);
            row.Children.Add(query);
            find.Click += (s, e) =>
            {
                List<FiasAddress> list = fias.search(query.Text, 50);
                found.ItemsSource = list;
                if (list.Count == 0) engineLib.tell("Адрес не найден: уточните запрос или введите адрес по частям");
            };
            found.SelectionChanged += (s, e) =>
            {
                FiasAddress a = found.SelectedItem as FiasAddress;
                if (a == null) return;
                string flat = getAddr().Flat;
                AddrItem picked = AddrItem.fromFias(a);
                picked.Flat = flat;
                setAddr(picked);
            };
            DockPanel.SetDock(row, Dock.Top);
            DockPanel.SetDock(found, Dock.Top);
            d.Children.Add(row);
            d.Children.Add(found);
            d.Children.Add(g);
            return d;
        }

        /// <summary>Puts the address into the boxes (and keeps its identifier).</summary>
        void setAddr(AddrItem a)
        {
            for (int i = 0; i < parts.Length; i++)
                boxes[i].Text = (string)typeof(AddrItem).GetProperty(parts[i][0]).GetValue(a) ?? "";
            guid = a.getGuid();
        }

        /// <summary>The address as typed, each part trimmed, with the identifier of the house picked in the register.</summary>
        public AddrItem getAddr()
        {
            AddrItem a = new AddrItem();
            for (int i = 0; i < parts.Length; i++)
                typeof(AddrItem).GetProperty(parts[i][0]).SetValue(a, boxes[i].Text.Trim());
            a.Guid = guid;
            return a;
        }
    }
}
