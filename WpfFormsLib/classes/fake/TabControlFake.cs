using System.Collections.Generic;
using System.Xml;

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

        public TabControlFake()
        {
            Titles = new List<string>();
            Pages = new List<GridSplittered2>();
        }

        public void initFromXml(XmlNode node)
        {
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
    }
}
