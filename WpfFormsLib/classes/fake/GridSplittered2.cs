using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.fake
{
    /// <summary>
    /// A panel of a layout: "row" nodes of cells (TextBlock1, TextBox1, DatePicker1, Barcode1),
    /// nested GridSplittered2 panels and TabControlFake page sets, each nested one taking a whole row.
    /// </summary>
    public class GridSplittered2 : IFake, ITagablePanel
    {
        public string Id { get; set; }
        public string TagName { get; set; }
        public string Descr { get; set; }
        /// <summary>At least one field of the panel must be filled (layout Required="1").</summary>
        public bool Required { get; set; }
        /// <summary>Layout IsClonable="1": the user may add, copy and delete panels like this one.</summary>
        public bool IsClonable { get; set; }
        /// <summary>Layout IsExcludable="1": the user may switch the panel off; Excluded="1": it starts off.</summary>
        public bool IsExcludable { get; set; }
        public bool Excluded { get; set; }
        /// <summary>
        /// Layout NameRef: the panels whose Ref is this name are written inside this panel's
        /// content (breakdown rows kept on another page).
        /// </summary>
        public string NameRef { get; set; }
        /// <summary>
        /// Layout Ref: the panel is not written where it sits but inside the content of the panel
        /// whose NameRef is this name, or where the form's code writes it.
        /// </summary>
        public string Ref { get; set; }
        /// <summary>
        /// Layout PassHalf="1": the panel has no element of its own; its content goes into the
        /// enclosing element.
        /// </summary>
        public bool PassHalf { get; set; }
        /// <summary>Layout Pass="1": in a file the panel is written by the form's code only (PanelMul.IsWrittenByForm).</summary>
        public bool Pass { get; set; }
        /// <summary>Layout Barcode: the code of the page's barcode (FormProcGeneric.createBarcodes).</summary>
        public string Barcode { get; set; }
        /// <summary>Layout Class: the short name of the PanelMul class the panel is made as (forms or engine assembly).</summary>
        public string PanelClass { get; set; }
        /// <summary>Layout width: the width of a page made from it in pixels; NaN when the layout gives none.</summary>
        public double Width { get; set; }
        /// <summary>The layout node the panel was read from.</summary>
        public XmlNode Node { get; private set; }
        /// <summary>
        /// Fixed attributes of the panel's element, from the layout's Atribs="name=value;name=value".
        /// </summary>
        public Dictionary<string, string> Atribs { get; private set; }
        /// <summary>Each row: its cells, or a single nested panel or page set.</summary>
        public List<List<IFake>> Rows { get; private set; }

        public GridSplittered2()
        {
            Rows = new List<List<IFake>>();
            Atribs = new Dictionary<string, string>();
        }

        public void initFromXml(XmlNode node)
        {
            Id = AttribFakeGeneric.readAttr(node, "Id");
            TagName = AttribFakeGeneric.readAttr(node, "TagName");
            Descr = AttribFakeGeneric.readAttr(node, "Descr");
            Required = readFlag(node, "Required");
            IsClonable = readFlag(node, "IsClonable");
            IsExcludable = readFlag(node, "IsExcludable");
            Excluded = readFlag(node, "Excluded");
            NameRef = AttribFakeGeneric.readAttr(node, "NameRef");
            Ref = AttribFakeGeneric.readAttr(node, "Ref");
            PassHalf = readFlag(node, "PassHalf");
            Pass = readFlag(node, "Pass");
            Barcode = AttribFakeGeneric.readAttr(node, "Barcode");
            PanelClass = AttribFakeGeneric.readAttr(node, "Class");
            double w;
            Width = double.TryParse(AttribFakeGeneric.readAttr(node, "width"), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out w) ? w : double.NaN;
            Node = node;
            Atribs.Clear();
            string atribs = AttribFakeGeneric.readAttr(node, "Atribs");
            if (atribs != null)
                foreach (string pair in atribs.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int pos = pair.IndexOf('=');
                    if (pos <= 0) throw new XmlException("Неверный атрибут панели в макете: " + pair);
                    Atribs[pair.Substring(0, pos).Trim()] = pair.Substring(pos + 1).Trim();
                }
            Rows.Clear();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element) continue;
                List<IFake> row = new List<IFake>();
                if (child.Name == "row")
                {
                    foreach (XmlNode cell in child.ChildNodes)
                        if (cell.NodeType == XmlNodeType.Element)
                            row.Add(readOne(cell));
                }
                else
                    row.Add(readOne(child));
                Rows.Add(row);
            }
        }

        static bool readFlag(XmlNode node, string name)
        {
            string v = AttribFakeGeneric.readAttr(node, name);
            return v == "1" || v == "true";
        }

        static IFake readOne(XmlNode node)
        {
            switch (node.Name)
            {
                case "GridSplittered2":
                    GridSplittered2 g = new GridSplittered2();
                    g.initFromXml(node);
                    return g;
                case "TabControlFake":
                    TabControlFake t = new TabControlFake();
                    t.initFromXml(node);
                    return t;
                case AttribFakeGeneric.KIND_LABEL:
                case "TextBox1":
                case AttribFakeGeneric.KIND_DATE:
                case AttribFakeGeneric.KIND_BARCODE:
                case AttribFakeGeneric.KIND_BUTTON:
                    return new AttribFakeGeneric(node);
                default:
                    throw new XmlException("Неизвестный элемент макета: " + node.Name);
            }
        }

        /// <summary>The panel the form makes of this layout part.</summary>
        public FrameworkElement getElement(FormProcGeneric proc)
        {
            return proc.getElementFromIFake(this);
        }
    }
}
