using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.fake
{
    /// <summary>
    /// A set of pages: "tab" nodes, each with a "text" title and one GridSplittered2.
    /// The form's own tabs are read the same way from the layout's "tabs" node; a tab of the form
    /// may hold a TabControlFake instead, a page set that is a section of the form.
    /// </summary>
    public class TabControlFake : IFake
    {
        public List<string> Titles { get; private set; }
        /// <summary>The pages: GridSplittered2, or TabControlFake for a page set on a form's tab.</summary>
        public List<IFake> Pages { get; private set; }
        /// <summary>Layout Union="1": the pages after the first are the first's content (TabControl1.IsHasUnion).</summary>
        public bool Union { get; private set; }
        /// <summary>Layout Union="name" (not "1"): the pages are written inside an element of that name (TabControl1.Union).</summary>
        public string UnionTag { get; private set; }
        /// <summary>Layout IsClonable="1" on a page set that is a form's tab: the user adds, copies and deletes the whole set.</summary>
        public bool IsClonable { get; private set; }

        public TabControlFake()
        {
            Titles = new List<string>();
            Pages = new List<IFake>();
        }

        public void initFromXml(XmlNode node)
        {
            string u = AttribFakeGeneric.readAttr(node, "Union");
            UnionTag = string.IsNullOrEmpty(u) || u == "1" || u == "0" ? null : u;
            Union = u == "1" || UnionTag != null;
            IsClonable = AttribFakeGeneric.readAttr(node, "IsClonable") == "1";
            foreach (XmlNode tab in node.SelectNodes("tab"))
            {
                XmlNode gridNode = tab.SelectSingleNode("GridSplittered2");
                XmlNode setNode = gridNode == null ? tab.SelectSingleNode("TabControlFake") : null;
                if (gridNode == null && setNode == null)
                    throw new XmlException("В закладке \"" + AttribFakeGeneric.readAttr(tab, "text") + "\" нет GridSplittered2");
                IFake page;
                if (gridNode != null)
                {
                    GridSplittered2 g = new GridSplittered2();
                    g.initFromXml(gridNode);
                    page = g;
                }
                else
                {
                    TabControlFake t = new TabControlFake();
                    t.initFromXml(setNode);
                    page = t;
                }
                Titles.Add(AttribFakeGeneric.readAttr(tab, "text"));
                Pages.Add(page);
            }
        }

        public GridSplittered2 getPanelFirst()
        {
            return Pages.Count > 0 ? Pages[0] as GridSplittered2 : null;
        }

        /// <summary>The look of a page set's tab: its header in a frame, white while it is shown.</summary>
        public static ControlTemplate getTemplateForTabItem()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border), "bd");
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(6, 2, 6, 2));
            border.SetValue(Border.MarginProperty, new Thickness(0, 0, 2, 0));
            border.SetValue(Border.BackgroundProperty, Brushes.Gainsboro);
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            border.AppendChild(header);
            ControlTemplate t = new ControlTemplate(typeof(TabItem)) { VisualTree = border };
            Trigger shown = new Trigger { Property = TabItem.IsSelectedProperty, Value = true };
            shown.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.White, "bd"));
            t.Triggers.Add(shown);
            return t;
        }

        /// <summary>
        /// A page's content for an element a form makes in code: it sits at the page's top left and
        /// gets the form's handlers as the layout's pages do.
        /// </summary>
        public static FrameworkElement getGridForPage(FrameworkElement e, FormProcGeneric proc)
        {
            Grid g = new Grid { Margin = new Thickness(4) };
            e.HorizontalAlignment = HorizontalAlignment.Left;
            e.VerticalAlignment = VerticalAlignment.Top;
            g.Children.Add(e);
            proc.setHandlers(g);
            return g;
        }
    }
}
