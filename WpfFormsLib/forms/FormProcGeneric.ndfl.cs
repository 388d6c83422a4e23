using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.dirs;

namespace WpfFormsLib.forms
{
    public abstract partial class FormProcGeneric
    {
        object resDicObj;
        /// <summary>The label of each field of the layout's pages by its path (createMapWithTextBlockLabels).</summary>
        readonly Dictionary<string, string> mapLabels = new Dictionary<string, string>();

        /// <summary>The form's resources: the layout's styles (readStyles).</summary>
        protected ResourceDictionary resDic
        {
            get { return (ResourceDictionary)resDicObj; }
            set { resDicObj = value; }
        }

        /// <summary>The form holds something to save (the host's Сохранить saves nothing else).</summary>
        public virtual bool isHasDataToSave()
        {
            return true;
        }

        /// <summary>The export writes several files itself (uploadSeveralFiles) instead of one.</summary>
        public virtual bool isSeveralOutputFiles()
        {
            return false;
        }

        /// <summary>Writes the form's files (onlyGetNames: only names them); their paths, null when none is written.</summary>
        public virtual List<string> uploadSeveralFiles(bool onlyGetNames)
        {
            return null;
        }

        public string getVersProg()
        {
            return engineLib.getProgName();
        }

        /// <summary>The layout's styles (form/styles: the XAML of a ResourceDictionary) become tab1's resources, for the controls of its pages.</summary>
        protected void readStyles(XmlDocument doc)
        {
            XmlNode n = doc.DocumentElement.SelectSingleNode("styles/*");
            if (n != null) tab1.Resources = (ResourceDictionary)XamlReader.Parse(n.OuterXml);
        }

        /// <summary>The layout's reference lists (lists/list[@name], "code-text" lines) into mapRefsLocal.</summary>
        protected void loadListNameLocal()
        {
            if (doc1 == null) return;
            foreach (XmlNode n in doc1.DocumentElement.SelectNodes("lists/list"))
                mapRefsLocal[AttribFakeGeneric.readAttr(n, "name")] = n.InnerText;
        }

        /// <summary>
        /// The label of each field of the layout's pages, the text of the first TextBlock1 of its
        /// row, by the field's path of TagNames from its page ("ПолучДох/ФИО/@Фамилия"); the values
        /// of elements made from the layout are named by it in errors (PanelLight.check).
        /// </summary>
        protected void createMapWithTextBlockLabels()
        {
            mapLabels.Clear();
            if (doc1 == null) return;
            foreach (XmlNode n in doc1.DocumentElement.SelectNodes("tabs/tab/GridSplittered2"))
            {
                GridSplittered2 g = new GridSplittered2();
                g.initFromXml(n);
                addLabels(g, "");
            }
        }

        void addLabels(GridSplittered2 g, string path)
        {
            foreach (List<IFake> row in g.Rows)
            {
                string label = null;
                foreach (IFake f in row)
                {
                    AttribFakeGeneric a = f as AttribFakeGeneric;
                    GridSplittered2 sub = f as GridSplittered2;
                    if (a != null && a.Kind == AttribFakeGeneric.KIND_LABEL) label = label ?? a.Text;
                    else if (a != null && a.TagName != null && label != null && !mapLabels.ContainsKey(path + "@" + a.TagName))
                        mapLabels[path + "@" + a.TagName] = label;
                    else if (sub != null)
                        addLabels(sub, classes.nabivalka.panelext.PanelLight.isInline(sub) ? path : path + sub.TagName + "/");
                }
            }
        }

        /// <summary>The label of the field of the path (createMapWithTextBlockLabels); null when it has none.</summary>
        internal string getFieldLabel(string path)
        {
            string s;
            return mapLabels.TryGetValue(path, out s) ? s : null;
        }

        /// <summary>Sets up a text field: each time the user leaves it, it shows whether it breaks a rule (checkAndRed).</summary>
        protected virtual void setHandlersTextBox(TextBox1 tb)
        {
            tb.LostFocus += (s, e) => tb.checkAndRed();
        }

        /// <summary>Tab goes through the fields under the grid in the order of its rows and cells.</summary>
        protected void setTabIndicesToGrid(Grid g)
        {
            int i = 0;
            processElements(g, ui => { if (ui is IEditableAtrib && ui is Control c) c.TabIndex = i++; });
        }

        /// <summary>The panels under root are passed or not as their conditions say (isPassPanelByConditions).</summary>
        public void runThruPanelsLocal(FrameworkElement root)
        {
            foreach (PanelMul p in getPanelsUnder(root)) p.Pass = isPassPanelByConditions(p);
        }

        /// <summary>Checks the panel, its fields and the panels in it, as check() checks a page.</summary>
        public List<ErrorItem> check(PanelMul p)
        {
            List<ErrorItem> res = new List<ErrorItem>();
            checkPanel(p, res);
            return res;
        }
    }
}
