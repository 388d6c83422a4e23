using System;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>The sort command of the razdel commands: shown for the razdels the form sorts the razdels of.</summary>
    public partial class proc2018_hierar
    {
        object btnSortObj;

        Button btnSort
        {
            get { return (Button)btnSortObj; }
        }

        /// <summary>Adds the sort button (hidden until a razdel the form sorts is shown) to the razdel commands.</summary>
        public override void setNabivalka(PanelNabivalka n)
        {
            base.setNabivalka(n);
            ToolBar tb = n.getToolbarLeft();
            if (tb == null) return;
            Button b = new Button { Content = "Сортировать", ToolTip = getTooltipForSortButton(), Visibility = Visibility.Collapsed, Margin = new Thickness(2) };
            b.Click += (s, e) =>
            {
                try
                {
                    sortSubRazdels();
                }
                catch (Exception ex)
                {
                    engineLib.runEx(ex);
                }
            };
            tb.Items.Add(b);
            btnSortObj = b;
        }

        void showSortButton(PanelLight light)
        {
            if (btnSort != null) btnSort.Visibility = isSortButtVisible(light) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Whether the razdels below the shown razdel may be sorted; no by default.</summary>
        protected virtual bool isSortButtVisible(PanelLight lt)
        {
            return false;
        }

        protected virtual string getTooltipForSortButton()
        {
            return "Сортирует дочерние разделы";
        }

        /// <summary>Sorts the razdels below the chosen one (the form's order); the engine first writes the shown panel back.</summary>
        public virtual void sortSubRazdels()
        {
            saveCurrentPage1();
        }
    }
}
