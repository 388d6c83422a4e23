using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>
    /// A razdel of a 2018 form: a node of the form's tree with its own element (Light), made from
    /// an "elem" node of the template, and the razdels below it.
    /// </summary>
    public partial class PanelHierar
    {
        object treeItemObj;

        public PanelHierar(PanelLight light, XmlNode elem)
        {
            Light = light;
            nodeElem = elem;
            listChildHierarhs = new List<PanelHierar>();
            light.setHierar(this);
        }

        readonly XmlNode nodeElem;

        public PanelLight Light { get; private set; }
        public PanelHierar Parent { get; set; }
        public List<PanelHierar> listChildHierarhs { get; private set; }

        public string TagName
        {
            get { return Light.TagName; }
        }

        /// <summary>The razdel's name in the tree (template text), else its TagName.</summary>
        public string DisplayName { get; set; }
        /// <summary>The prefix of a razdel written to a file of its own.</summary>
        public string ExtraPrefix { get; set; }
        /// <summary>The razdel has an item in the form's tree (template Visible not "0").</summary>
        public bool IsShownInTree { get; set; } = true;
        /// <summary>The user may add, copy and delete razdels like this one (template IsClonable).</summary>
        public bool IsClonable { get; set; }

        /// <summary>The razdel's own item of the form's tree.</summary>
        public TreeViewItem ParentTreeViewItem
        {
            get { return (TreeViewItem)treeItemObj; }
            set { treeItemObj = value; }
        }

        /// <summary>The template's elem node the razdel was made from; its elem children are the razdels below.</summary>
        public XmlNode getNodeElem()
        {
            return nodeElem;
        }

        public void addChildHier(PanelHierar h)
        {
            h.Parent = this;
            listChildHierarhs.Add(h);
        }

        public PanelHierar getChildByTagName(string tag)
        {
            return listChildHierarhs.Find(h => h.TagName == tag);
        }

        public List<PanelHierar> getChildsByTagName(string tag)
        {
            return listChildHierarhs.Where(h => h.TagName == tag).ToList();
        }

        /// <summary>The razdels a path of tags leads to from the razdels below this one ("Документ/НДС").</summary>
        public List<PanelHierar> getChildRazdelsByXpath(string path)
        {
            List<PanelHierar> cur = new List<PanelHierar> { this };
            foreach (string s in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                cur = cur.SelectMany(h => h.getChildsByTagName(s)).ToList();
            return cur;
        }

        public PanelHierar getChildRazdelByXpath(string path)
        {
            return getChildRazdelsByXpath(path).FirstOrDefault();
        }

        /// <summary>This razdel and all below it, depth first.</summary>
        public List<PanelHierar> getAllHierars()
        {
            List<PanelHierar> res = new List<PanelHierar> { this };
            foreach (PanelHierar h in listChildHierarhs) res.AddRange(h.getAllHierars());
            return res;
        }
    }
}
