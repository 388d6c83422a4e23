using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>
    /// The data of one element of a 2018 form, without controls: its values (listAtribs), its
    /// nested elements (listPanels) and, for a razdel's own element, the razdels below it
    /// (ParentHierar). Made from a GridSplittered2 of the template; read from and written to XML.
    /// </summary>
    public partial class PanelLight
    {
        /// <summary>Marks, in a database save, an element that is switched off.</summary>
        public const string ATTR_EXCL = "__EXCL__";
        /// <summary>Ends the name of the attribute that keeps a value's calculated state in a database save.</summary>
        public const string TAG_AC = "_AC_";
        /// <summary>The value that is the element's text (an element with simple content).</summary>
        public const string ATTR_TEXT = "attr1";

        protected readonly FormProcGeneric proc;

        public PanelLight(FormProcGeneric proc)
        {
            this.proc = proc;
            listAtribs = new List<PanelAtrib>();
            listPanels = new List<PanelLight>();
            Atribs = new Dictionary<string, string>();
            AutoActive = true;
            Visible = true;
        }

        public string TagName { get; set; }
        public string Id { get; set; }
        public string Descr { get; set; }
        /// <summary>Switched off: not checked, written only for the database.</summary>
        public bool Excluded { get; set; }
        /// <summary>The user may switch the element off and on.</summary>
        public bool IsExcludable { get; set; }
        /// <summary>The element repeats (its copies are made from Fake).</summary>
        public bool IsClonable { get; set; }
        /// <summary>The element is active: its Required is in force.</summary>
        public bool AutoActive { get; set; }
        /// <summary>The element is not written to a file.</summary>
        public bool Pass { get; set; }
        public bool Visible { get; set; }
        /// <summary>At least one value of the element must be given.</summary>
        public bool Required { get; set; }
        public string DependParent { get; set; }
        public string RefErrDescr { get; set; }
        /// <summary>Fixed attributes of the element, from the layout's Atribs.</summary>
        public Dictionary<string, string> Atribs { get; private set; }
        /// <summary>Writes what the form adds to the element, after its values (writeToStream).</summary>
        public Action<XmlTextWriter> WriteExtraData { get; set; }
        /// <summary>The element this one is nested in; null for a razdel's own element.</summary>
        public PanelLight Parent { get; internal set; }
        /// <summary>The razdel the element belongs to (for a razdel's element, its own).</summary>
        public PanelHierar ParentHierar { get; internal set; }
        public List<PanelAtrib> listAtribs { get; private set; }
        public List<PanelLight> listPanels { get; private set; }
        /// <summary>The layout the element was made from.</summary>
        public GridSplittered2 Fake { get; private set; }

        public XmlNode getCUnode()
        {
            return Fake == null ? null : Fake.Node;
        }

        /// <summary>The element is the own element of its razdel.</summary>
        public bool IsRazdel
        {
            get { return ParentHierar != null && ParentHierar.Light == this; }
        }

        /// <summary>The enclosing element: the parent element, or the parent razdel's.</summary>
        public PanelLight getParentLight()
        {
            if (Parent != null) return Parent;
            return IsRazdel && ParentHierar.Parent != null ? ParentHierar.Parent.Light : null;
        }

        /// <summary>The elements of the razdels just below this razdel's element.</summary>
        public List<PanelLight> getChildRazdelLights()
        {
            return IsRazdel ? ParentHierar.listChildHierarhs.Select(h => h.Light).ToList() : new List<PanelLight>();
        }

        #region structure

        /// <summary>Makes the element's values and nested elements from a GridSplittered2 node of the template.</summary>
        public void loadStructureCuTemplate(XmlNode gridNode)
        {
            GridSplittered2 g = new GridSplittered2();
            g.initFromXml(gridNode);
            fromFake(g, TagName);
        }

        /// <summary>
        /// The element from the layout: its fields, then the nested elements (panels with a
        /// TagName), then, in order, what the untagged panels hold, as the element's own.
        /// </summary>
        internal void fromFake(GridSplittered2 g, string tag)
        {
            Fake = g;
            TagName = tag ?? g.TagName;
            Id = g.Id;
            Descr = g.Descr;
            Required = g.Required;
            IsClonable = g.IsClonable;
            IsExcludable = g.IsExcludable;
            Excluded = g.Excluded;
            Pass = g.Pass;
            Atribs = new Dictionary<string, string>(g.Atribs);
            listAtribs.Clear();
            listPanels.Clear();
            addFrom(g);
        }

        void addFrom(GridSplittered2 g)
        {
            List<IFake> cells = g.Rows.SelectMany(r => r).ToList();
            foreach (AttribFakeGeneric a in cells.OfType<AttribFakeGeneric>())
            {
                PanelAtrib at;
                if (a.Kind == AttribFakeGeneric.KIND_DATE) at = new PanelAtribDate(proc) { DateFormat = a.DateFormat ?? DatePicker1.FORMAT };
                else if (a.Kind == "TextBox1") at = new PanelAtrib(proc);
                else continue;
                at.Id = a.Id;
                at.TagName = a.TagName;
                at.Descr = a.Descr;
                at.RefText = a.RefText;
                at.restr = a.restr;
                at.Formula = a.Formula;
                at.Check = a.Check;
                at.Required = a.Required;
                at.CanAC = a.AC;
                at.AC = a.AC;
                at.ToParent = a.ToParent;
                at.Pass = a.Pass;
                at.Fake = a;
                addAtrib(at);
            }
            if (cells.OfType<TabControlFake>().Any())
                throw new XmlException("Набор страниц (TabControlFake) не может быть частью элемента " + TagName);
            foreach (GridSplittered2 sub in cells.OfType<GridSplittered2>().Where(x => !isInline(x)))
            {
                PanelLight p = new PanelLight(proc);
                p.fromFake(sub, null);
                addPanel(p);
            }
            foreach (GridSplittered2 sub in cells.OfType<GridSplittered2>().Where(isInline))
                addFrom(sub);
        }

        internal static bool isInline(GridSplittered2 g)
        {
            return g.PassHalf || string.IsNullOrEmpty(g.TagName);
        }

        void addAtrib(PanelAtrib a)
        {
            a.Parent = this;
            a.IndexToNavigate = listAtribs.Count;
            listAtribs.Add(a);
        }

        void addPanel(PanelLight p)
        {
            p.Parent = this;
            p.setHierar(ParentHierar);
            listPanels.Add(p);
        }

        internal void setHierar(PanelHierar h)
        {
            ParentHierar = h;
            foreach (PanelLight p in listPanels) p.setHierar(h);
        }

        /// <summary>An empty element like this one (its layout's), not yet anywhere.</summary>
        public PanelLight cloneEmpty()
        {
            PanelLight p = new PanelLight(proc);
            p.fromFake(Fake, TagName);
            p.setHierar(ParentHierar);
            return p;
        }

        /// <summary>Puts a copy of the nested element p (empty) after the last nested element of its tag; the copy.</summary>
        public PanelLight addPanelLike(PanelLight p)
        {
            PanelLight c = p.cloneEmpty();
            int last = listPanels.FindLastIndex(x => x.TagName == p.TagName);
            c.Parent = this;
            listPanels.Insert(last + 1, c);
            return c;
        }

        /// <summary>Takes the nested element away.</summary>
        public void removePanel(PanelLight p)
        {
            listPanels.Remove(p);
        }

        #endregion

        #region lookup

        /// <summary>The value with the TagName: the element's own, else of the nested elements (depth first); null when there is none.</summary>
        public PanelAtrib getAtribByTagname(string tag)
        {
            return getAllAtribsDeep().Find(a => a.TagName == tag);
        }

        /// <summary>The text of the value with the TagName (getAtribByTagname); null when there is none.</summary>
        public string getAtribValueByTagname(string tag)
        {
            PanelAtrib a = getAtribByTagname(tag);
            return a == null ? null : a.Value;
        }

        public PanelAtrib getAtribByTagnameStart(string start)
        {
            return getAllAtribsDeep().Find(a => a.TagName != null && a.TagName.StartsWith(start));
        }

        public PanelAtrib getAtribByIndex(int i)
        {
            return i >= 0 && i < listAtribs.Count ? listAtribs[i] : null;
        }

        public PanelAtrib getAtribByIdFromDeep(string id)
        {
            return getAllAtribsDeep().Find(a => a.Id == id);
        }

        /// <summary>The element's values, then those of the nested elements, depth first (not of the razdels below).</summary>
        public List<PanelAtrib> getAllAtribsDeep()
        {
            List<PanelAtrib> res = new List<PanelAtrib>(listAtribs);
            foreach (PanelLight p in listPanels) res.AddRange(p.getAllAtribsDeep());
            return res;
        }

        public PanelLight getPanelOwnByTagName(string tag)
        {
            return listPanels.Find(p => p.TagName == tag);
        }

        public List<PanelLight> getPanelsOwnByTagName(string tag)
        {
            return listPanels.Where(p => p.TagName == tag).ToList();
        }

        /// <summary>The nested elements (also of the virtual razdels joined to it) and the elements of the razdels just below with the TagName.</summary>
        public List<PanelLight> getPanelsOwnByTagNameFull(string tag)
        {
            return getPanelsWithJoined().Where(p => p.TagName == tag).ToList();
        }

        static string[] steps(string path)
        {
            return path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The elements a path of tags leads to ("СвНП/НПЮЛ", ".." a step out), through nested elements and razdels.</summary>
        public List<PanelLight> getPanelsByXPathFull(string path)
        {
            List<PanelLight> cur = new List<PanelLight> { this };
            foreach (string s in steps(path))
                cur = s == ".." ? cur.Select(p => p.getParentLight()).Where(p => p != null).ToList()
                    : cur.SelectMany(p => p.getPanelsOwnByTagNameFull(s)).ToList();
            return cur;
        }

        /// <summary>The first element the path leads to; null when there is none.</summary>
        public PanelLight getPanelByXpath(string path)
        {
            return getPanelsByXPathFull(path).FirstOrDefault();
        }

        /// <summary>
        /// The value a path leads to: elements as in getPanelsByXPathFull, then "@name" (the
        /// element's value of that TagName, else a nested one's or a joined one's) or "@#id" (by Id, at any depth).
        /// </summary>
        public PanelAtrib findAtribByXpath(string path)
        {
            int at = path.LastIndexOf('@');
            if (at < 0) return null;
            string name = path.Substring(at + 1);
            List<PanelLight> panels = at == 0 ? new List<PanelLight> { this } : getPanelsByXPathFull(path.Substring(0, at));
            foreach (PanelLight p in panels)
            {
                PanelAtrib a = name.StartsWith("#") ? p.getAtribByIdFromDeep(name.Substring(1))
                    : p.listAtribs.Find(x => x.TagName == name) ?? p.getAtribByTagname(name) ?? p.getJoinedAtrib(name);
                if (a != null) return a;
            }
            return null;
        }

        public string findAtribValueByXpath(string path)
        {
            PanelAtrib a = findAtribByXpath(path);
            return a == null ? null : a.Value;
        }

        /// <summary>No value the user gave in the element and its nested elements (calculated values do not count).</summary>
        public bool IsEmptyText
        {
            get { return getAllAtribsDeep().All(a => a.AC || a.IsEmpty); }
        }

        /// <summary>All the values of the element and its nested elements, one after another (not those the form added, PanelAtribText).</summary>
        public string getFullText()
        {
            return string.Join("", getAllAtribsDeep().Where(a => !(a is PanelAtribText)).Select(a => a.Value));
        }

        /// <summary>Some value is given here, in the nested elements or in the razdels below that are on.</summary>
        public bool hasContent()
        {
            return getAllAtribsDeep().Any(a => a.IsNotEmpty)
                || getChildRazdelLights().Any(p => !p.Excluded && p.hasContent());
        }

        #endregion

        #region values

        public void setAtrValueByTag(string tag, string val)
        {
            PanelAtrib a = getAtribByTagname(tag);
            if (a != null) a.Value = val ?? "";
        }

        public void setAtrValueByTagIfAC(string tag, string val)
        {
            PanelAtrib a = getAtribByTagname(tag);
            if (a != null && a.AC) a.Value = val ?? "";
        }

        public void addAtribExtra(PanelAtribText a)
        {
            addAtrib(a);
        }

        public void addAtribExtra(FormProcGeneric proc, string tag, string val)
        {
            addAtrib(new PanelAtribText(proc) { TagName = tag, Value = val ?? "" });
        }

        /// <summary>Takes away the values the form added.</summary>
        public void clearAtribsExtra()
        {
            listAtribs.RemoveAll(a => a is PanelAtribText);
        }

        #endregion

        #region read and write

        /// <summary>The element's values, nested elements and switch from node (a file's element, or a database save's); a missing node clears them (but the values the program fills keep theirs).</summary>
        public void loadFromNode(XmlNode node, bool db)
        {
            if (IsValuesAsElements) loadValuesFromElements(node, db);
            else foreach (PanelAtrib a in listAtribs)
            {
                if (node == null && a.AC) continue;
                if (a.IsText)
                    a.Value = node == null ? "" : string.Concat(node.ChildNodes.OfType<XmlText>().Select(t => t.Value));
                else
                {
                    XmlAttribute at = node == null ? null : node.Attributes[getWrittenName(a.TagName)] ?? (a.ToParent && node.ParentNode is XmlElement up ? up.Attributes[getWrittenName(a.TagName)] : null);
                    a.Value = at == null ? "" : at.Value;
                }
                // An attached file was written by its name and copied beside the file imported.
                if (!db && a.RefText == proc2018_generic.REF_FILE && a.Value != "" && proc.importedFromWay != null)
                    a.Value = Path.Combine(Path.GetDirectoryName(proc.importedFromWay), a.Value);
                XmlAttribute ac = node == null || !db ? null : node.Attributes[a.TagName + TAG_AC];
                if (ac != null) a.AC = isAcOn(ac.Value);
            }
            if (IsExcludable)
                Excluded = node == null || db && node.Attributes[ATTR_EXCL] != null && node.Attributes[ATTR_EXCL].Value == "True";
            foreach (string tag in listPanels.Select(p => p.TagName).Distinct().ToList())
            {
                List<XmlNode> nodes = node == null ? new List<XmlNode>() : childElements(node, getWrittenName(tag));
                List<PanelLight> own = getPanelsOwnByTagName(tag);
                if (own[0].IsClonable)
                {
                    while (own.Count < nodes.Count) own.Add(addPanelLike(own[0]));
                    while (own.Count > Math.Max(1, nodes.Count))
                    {
                        removePanel(own[own.Count - 1]);
                        own.RemoveAt(own.Count - 1);
                    }
                }
                for (int i = 0; i < own.Count; i++) own[i].loadFromNode(i < nodes.Count ? nodes[i] : null, db);
            }
        }

        internal static List<XmlNode> childElements(XmlNode node, string tag)
        {
            return node.ChildNodes.OfType<XmlElement>().Where(e => e.Name == tag).Cast<XmlNode>().ToList();
        }

        /// <summary>The element is written: not passed (a database save writes it anyway), on, shown, and, in a file, holding some value unless required or the form wants it always.</summary>
        internal bool isWritten(bool db)
        {
            if (db) return true;
            if (Pass || Excluded || !Visible) return false;
            proc2018_generic p = proc as proc2018_generic;
            return hasContent() || Required && AutoActive || p != null && p.isUploadEmptyAlways(this);
        }

        public void writeToStream(XmlTextWriter w, bool db)
        {
            writeToStream(w, WriteExtraData, db);
        }

        /// <summary>
        /// Writes the element, when it is written (isWritten): fixed attributes, values (those of the
        /// razdels below marked ToParent too, and of those without a TagName, whose content is this
        /// element's), in a database save the switch and the calculated states; then what extra
        /// writes (attributes or elements), the text value, the nested elements, the content of the
        /// razdels below without a TagName and the razdels below that are written (in a file not those
        /// the form passes, isNeedPassRazdel, nor those written as files of their own, ExtraPrefix).
        /// </summary>
        public void writeToStream(XmlTextWriter w, Action<XmlTextWriter> extra, bool db)
        {
            if (!isWritten(db)) return;
            proc2018_generic p2018 = proc as proc2018_generic;
            writeStart(w, TagName);
            if (db && Excluded) w.WriteAttributeString(ATTR_EXCL, "True");
            if (IsValuesAsElements)
            {
                foreach (KeyValuePair<string, string> kv in Atribs)
                    if (!kv.Key.StartsWith("xmlns")) writeAttr(w, kv.Key, kv.Value);
                writeContentAsElements(w, extra, db);
                w.WriteEndElement();
                return;
            }
            PanelAtrib text = writeAtribs(w, db);
            foreach (PanelLight r in getChildRazdelLights())
                if (string.IsNullOrEmpty(r.TagName)) text = r.writeAtribs(w, db) ?? text;
                else if (r.isWritten(db))
                    foreach (PanelAtrib a in r.listAtribs.Where(x => x.ToParent)) writeAtrib(w, a, db);
            if (extra != null) extra(w);
            if (text != null && (db || !text.Pass)) w.WriteString(text.Value.Trim());
            if (p2018 != null) p2018.beforeLightSubPanelsWrite(this, w, db);
            writeInner(w, null, db);
            w.WriteEndElement();
        }

        /// <summary>The fixed attributes and the values as attributes; the text value, written by the caller.</summary>
        PanelAtrib writeAtribs(XmlTextWriter w, bool db)
        {
            foreach (KeyValuePair<string, string> kv in Atribs)
                if (!kv.Key.StartsWith("xmlns")) writeAttr(w, kv.Key, kv.Value);
            PanelAtrib text = null;
            foreach (PanelAtrib a in listAtribs)
            {
                if (a.IsText)
                {
                    text = a;
                    continue;
                }
                if (string.IsNullOrEmpty(a.TagName) || a.Pass && !db || a.ToParent) continue;
                writeAtrib(w, a, db);
            }
            return text;
        }

        /// <summary>What extra writes, the nested elements, and the razdels below (one without a TagName as its content only).</summary>
        void writeInner(XmlTextWriter w, Action<XmlTextWriter> extra, bool db)
        {
            proc2018_generic p2018 = proc as proc2018_generic;
            if (extra != null) extra(w);
            foreach (PanelLight p in listPanels)
                if (p.isWritten(db)) p.writeToStream(w, db);
            foreach (PanelLight r in getChildRazdelLights())
                if (string.IsNullOrEmpty(r.TagName)) r.writeInner(w, r.WriteExtraData, db);
                else if (r.isWritten(db) && (db || p2018 == null || !p2018.isNeedPassRazdel(r) && r.ParentHierar.ExtraPrefix == null)) r.writeToStream(w, db);
        }

        void writeStart(XmlTextWriter w, string tag)
        {
            proc2018_generic p = proc as proc2018_generic;
            int c = tag.IndexOf(':');
            if (c > 0 && p != null) w.WriteStartElement(p.getWrittenPrefix(tag.Substring(0, c)), tag.Substring(c + 1), p.getNsUri(tag.Substring(0, c)));
            else if (Parent == null && getParentLight() == null && Atribs.ContainsKey("xmlns")) w.WriteStartElement(tag, Atribs["xmlns"]);
            else w.WriteStartElement(tag);
            if (Parent != null || getParentLight() != null) return;
            foreach (KeyValuePair<string, string> kv in Atribs)
                if (kv.Key.StartsWith("xmlns:")) w.WriteAttributeString("xmlns", getWrittenPrefix(kv.Key.Substring(6)), null, kv.Value);
        }

        void writeAttr(XmlTextWriter w, string name, string val)
        {
            proc2018_generic p = proc as proc2018_generic;
            int c = name.IndexOf(':');
            if (c > 0 && p != null) w.WriteAttributeString(p.getWrittenPrefix(name.Substring(0, c)), name.Substring(c + 1), p.getNsUri(name.Substring(0, c)), val);
            else w.WriteAttributeString(name, val);
        }

        /// <summary>The element as XML text in the encoding (with db: as a database save keeps it).</summary>
        public string serializeToString(Encoding enc, bool db)
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, enc);
            writeToStream(w, db);
            w.Flush();
            return enc.GetString(ms.ToArray());
        }

        #endregion
    }
}
