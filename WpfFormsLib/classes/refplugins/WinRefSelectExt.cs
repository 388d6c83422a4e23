using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    /// <summary>The rows of a reference plugin under its headers, in the plugin's window width and title; a double-click chooses a row.</summary>
    public partial class WinRefSelectExt : Window
    {
        readonly List<string[]> rows;
        /// <summary>The objects of the rows (RefPluginGeneric.getListExt); null when the plugin has none.</summary>
        readonly List<object> objects;
        readonly ListView list = new ListView();
        /// <summary>Clears the field the list is shown for instead of choosing a row.</summary>
        readonly Button clear;

        public WinRefSelectExt(RefPluginGeneric plugin, FormProcGeneric proc)
        {
            rows = plugin.getList(proc);
            objects = plugin.getListExt(proc);
            GridView view = new GridView();
            string[] headers = plugin.getHeaders();
            int[] wides = plugin.getWides();
            for (int i = 0; i < headers.Length; i++)
                view.Columns.Add(new GridViewColumn
                {
                    Header = headers[i],
                    Width = wides != null && i < wides.Length ? wides[i] : double.NaN,
                    DisplayMemberBinding = new System.Windows.Data.Binding("[" + i + "]")
                });
            list.View = view;
            list.ItemsSource = rows;
            list.MouseDoubleClick += (s, e) =>
            {
                if (list.SelectedItem != null) DialogResult = true;
            };
            clear = new Button { Content = "Очистить", Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            clear.Click += (s, e) =>
            {
                Cleared = true;
                DialogResult = false;
            };
            DockPanel dp = new DockPanel();
            DockPanel.SetDock(clear, Dock.Bottom);
            dp.Children.Add(clear);
            dp.Children.Add(list);
            Content = dp;
            Title = plugin.getTitleForWindow();
            Width = plugin.getWidthForRefWindow();
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>The user asked to clear the field (Очистить) instead of choosing a row.</summary>
        public bool Cleared { get; private set; }

        /// <summary>The chosen row; null when none is chosen.</summary>
        public string[] getCurRow()
        {
            return list.SelectedItem as string[];
        }

        /// <summary>The chosen row's object; null when none is chosen or the plugin gives no objects.</summary>
        public object getCurObject()
        {
            int i = list.SelectedIndex;
            return objects == null || i < 0 || i >= objects.Count ? null : objects[i];
        }
    }
}
