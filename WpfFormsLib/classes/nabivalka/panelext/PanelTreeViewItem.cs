using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>The header of a razdel's tree item: its switch (for a razdel that may be switched off) and its name.</summary>
    public partial class PanelTreeViewItem : StackPanel
    {
        readonly CheckBox cb = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
        readonly TextBlock text = new TextBlock();

        public PanelTreeViewItem(PanelHierar h, proc2018_hierar proc)
        {
            Hierar = h;
            Orientation = Orientation.Horizontal;
            cb.Click += (s, e) =>
            {
                h.ParentTreeViewItem.IsSelected = true;
                proc.razdelExclude(cb.IsChecked != true);
            };
            if (h.Light.IsExcludable) Children.Add(cb);
            Children.Add(text);
            setDisplay();
        }

        public PanelHierar Hierar { get; private set; }

        /// <summary>Shows the razdel's name and whether it is on.</summary>
        public void setDisplay()
        {
            text.Text = Hierar.DisplayName;
            turn(!Hierar.Light.Excluded);
        }

        /// <summary>Shows the razdel under another name (the form's, e.g. the person's), kept as its DisplayName.</summary>
        public void setDisplay(string name)
        {
            Hierar.DisplayName = name;
            setDisplay();
        }

        /// <summary>Shows the razdel on or off.</summary>
        public void turn(bool on)
        {
            cb.IsChecked = on;
            text.Opacity = on ? 1 : 0.5;
        }
    }

    /// <summary>
    /// The area of a 2018 form that shows the chosen razdel's panel under its name, below what the
    /// form adds to it; a form that lays the area out itself (NoNdfl2_505) places its panels in it.
    /// </summary>
    public partial class DockPanel2018 : DockPanel
    {
        readonly TextBlock head = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
        readonly ScrollViewer content = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };

        /// <summary>Shows the panel (its name and scroller made the first time); a panel the form has placed itself is scrolled to its top.</summary>
        public void setPanelMul(PanelMul p)
        {
            if (p != null && p.Parent != null && p.Parent != content)
            {
                p.BringIntoView();
                return;
            }
            if (content.Parent == null)
            {
                SetDock(head, Dock.Top);
                Children.Add(head);
                Children.Add(content);
            }
            content.Content = p;
        }

        public void setPanelMul(PanelMul p, string title)
        {
            head.Text = title;
            setPanelMul(p);
        }
    }
}
