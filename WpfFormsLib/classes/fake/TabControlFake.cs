using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.fake
{
    /// <summary>
    /// A set of pages: "tab" nodes, each with a "text" title and one GridSplittered2.
    /// The form's own tabs are read the same way from the layout's "tabs" node.
    /// </summary>
    public class TabControlFake : IFake
    {
        public List<string> Titles { get; private set; }
        public List<GridSplittered2> Pages { get; private set; }
        /// <summary>Layout Union="1": the pages after the first are the first's content (TabControl1.IsHasUnion).</summary>
        public bool Union { get; private set; }
        /// <summary>Layout Union="name" (not "1"): the pages are written inside an element of that name (TabControl1.Union).</summary>
        public string UnionTag { get; private set; }

        public TabControlFake()
        {
            Titles = new List<string>();
            Pages = new List<GridSplittered2>();
        }

        public void initFromXml(XmlNode node)
        {
            string u = AttribFakeGeneric.readAttr(node, "Union");
            UnionTag = string.IsNullOrEmpty(u) || u == "1" || u == "0" ? null : u;
            Union = u == "1" || UnionTag != null;
            foreach (XmlNode tab in node.SelectNodes("tab"))
            {
                XmlNode gridNode = tab.SelectSingleNode("GridSplittered2");
                if (gridNode == null)
                    throw new XmlException("В закладке \"" + AttribFakeGeneric.readAttr(tab, "text") + "\" нет GridSplittered2");
                GridSplittered2 g = new GridSplittered2();
                g.initFromXml(gridNode);
                Titles.Add(AttribFakeGeneric.readAttr(tab, "text"));
                Pages.Add(g);
            }
        }

        public GridSplittered2 getPanelFirst()
        {
            return Pages.Count > 0 ? Pages[0] : null;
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
