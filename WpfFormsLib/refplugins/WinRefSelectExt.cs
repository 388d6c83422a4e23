using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    /// <summary>The rows of a reference plugin under its headers, in the plugin's window width and title; a double-click chooses a row.</summary>
    public class WinRefSelectExt : Window
    {
        readonly List<string[]> rows;
        readonly ListView list = new ListView();

        public WinRefSelectExt(RefPluginGeneric plugin, FormProcGeneric proc)
        {
            rows = plugin.getList(proc);
            GridView view = new GridView();
            string[] headers = plugin.getHeaders();
            for (int i = 0; i < headers.Length; i++)
                view.Columns.Add(new GridViewColumn
                {
                    Header = headers[i],
                    DisplayMemberBinding = new System.Windows.Data.Binding("[" + i + "]")
                });
            list.View = view;
            list.ItemsSource = rows;
            list.MouseDoubleClick += (s, e) =>
            {
                if (list.SelectedItem != null) DialogResult = true;
            };
            Content = list;
            Title = plugin.getTitleForWindow();
            Width = plugin.getWidthForRefWindow();
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>The chosen row; null when none is chosen.</summary>
        public string[] getCurRow()
        {
            return list.SelectedItem as string[];
        }

        /// <summary>The place of the chosen row among the plugin's rows; -1 when none is chosen.</summary>
        public int getCurIndex()
        {
            return list.SelectedIndex;
        }
    }
}
