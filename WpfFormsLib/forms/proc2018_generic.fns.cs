using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.uc;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the 2018 tax forms add to the engine: the version a form writes, razdels written as
    /// files of their own (sections), the form's own check macros, the elements' activity by
    /// their values, and the year of the title.
    /// </summary>
    public abstract partial class proc2018_generic
    {
        /// <summary>The template attribute that names the version of each form sharing it: "Class=5.07;…".</summary>
        public const string ATTR_VERSIONS = "versions";
        /// <summary>The elem attribute of a section: the razdel beside it whose first value takes the section file's name.</summary>
        public const string ATTR_FILE_NAME_TO = "FileNameTo";

        readonly Dictionary<PanelHierar, string> sectionIds = new Dictionary<PanelHierar, string>();

        #region version

        /// <summary>
        /// The version the form writes (the root's ВерсФорм): the catalogue entry's (FormInfo.ProcInfo),
        /// else this class's entry of the template's versions, else the template's; the form's
        /// ProcInfo gets it when it names none. The references of the abonent are the form's.
        /// </summary>
        void setVersion2018()
        {
            Dictionary<string, string> root = hierarMain.Light.Atribs;
            string list = doc1 == null ? null : AttribFakeGeneric.readAttr(doc1.DocumentElement, ATTR_VERSIONS);
            foreach (string pair in (list ?? "").Split(';'))
            {
                string[] kv = pair.Split('=');
                if (kv.Length == 2 && kv[0].Trim() == GetType().Name) root["ВерсФорм"] = kv[1].Trim();
            }
            PanelReference.setContext(abn, null);
            if (FormInfo == null) return;
            if (FormInfo.ProcInfo == null) FormInfo.ProcInfo = new ProcInfo();
            string v;
            if (!string.IsNullOrEmpty(FormInfo.ProcInfo.Version)) root["ВерсФорм"] = FormInfo.ProcInfo.Version;
            else if (root.TryGetValue("ВерсФорм", out v)) FormInfo.ProcInfo.Version = v;
        }

        /// <summary>A file whose ВерсФорм is not the version the form is opened as (FormInfo.ProcInfo) is loaded after the user agrees.</summary>
        public override string checkImportingVersFormat(XmlDocument doc)
        {
            string v = FormInfo == null || FormInfo.ProcInfo == null ? null : FormInfo.ProcInfo.Version;
            string f = doc.DocumentElement.GetAttribute("ВерсФорм");
            if (string.IsNullOrEmpty(v) || f == v) return null;
            return "Версия формата файла (" + f + ") отличается от версии формы (" + v + "). Загрузить файл?";
        }

        /// <summary>The year of the title (Документ's ОтчетГод), else of the form's period.</summary>
        public string YearFromTitle
        {
            get
            {
                string y = getFirstPanel().getAtribValueByTagname("ОтчетГод");
                return string.IsNullOrEmpty(y) ? FormInfo.PeriodOnForm.Year.ToString() : y;
            }
        }

        #endregion

        #region check

        /// <summary>Whether the form checks the values' macros (check="#name#") itself; the engine leaves them out then.</summary>
        public virtual bool IsCustomMacrosProcessing
        {
            get { return false; }
        }

        /// <summary>
        /// Whether an element none of whose values is given counts as absent: before the check each
        /// element is active only when it holds a value (its required values and elements are then in
        /// force, and an empty one is not written); runThruPanelsManual may make one active again.
        /// </summary>
        public virtual bool IsTotalEmptyMembers
        {
            get { return false; }
        }

        static bool isMacro(string check)
        {
            string c = check.Trim();
            return c.Length > 1 && c.StartsWith("#") && c.EndsWith("#");
        }

        static void setActivityByContent(List<PanelHierar> all)
        {
            foreach (PanelHierar h in all) setActivity(h.Light);
        }

        static void setActivity(PanelLight p)
        {
            p.AutoActive = p.hasContent();
            foreach (PanelLight s in p.listPanels) setActivity(s);
        }

        /// <summary>The element has values the user fills (not only calculated ones).</summary>
        static bool hasUserValues(PanelLight p)
        {
            return p.getAllAtribsDeep().Any(a => !a.CanAC);
        }

        #endregion

        #region sections

        /// <summary>The razdels written as files of their own (template ExtraPrefix, the file's prefix).</summary>
        public List<PanelHierar> getSectionHierars()
        {
            return getAllHierars().Where(h => !string.IsNullOrEmpty(h.ExtraPrefix)).ToList();
        }

        /// <summary>A section is written when a razdel in it that is on holds a value the user gave.</summary>
        static bool isSectionOn(PanelHierar w)
        {
            return w.getAllHierars().Skip(1).Any(h => isIncluded(h) && !h.Light.IsEmptyText);
        }

        /// <summary>The value that names a section's file: the first of the razdel beside it that FileNameTo names; null when there is none.</summary>
        public static PanelAtrib getSectionNameAtrib(PanelHierar w)
        {
            string to = AttribFakeGeneric.readAttr(w.getNodeElem(), ATTR_FILE_NAME_TO);
            PanelHierar r = w.Parent == null || to == null ? null : w.Parent.getChildByTagName(to);
            return r == null ? null : r.Light.getAtribByIndex(0);
        }

        /// <summary>
        /// Before a file is written: each section that is on gets its ИдФайл (its prefix, a GUID of
        /// its own) and its file's name goes into the value that names it (cleared when it is off);
        /// a section whose razdels the form passes (isNeedPassRazdel) keeps the name the form gave.
        /// </summary>
        void prepareSectionFiles()
        {
            sectionIds.Clear();
            foreach (PanelHierar w in getSectionHierars())
            {
                if (w.listChildHierarhs.Count > 0 && isNeedPassRazdel(w.listChildHierarhs[0].Light)) continue;
                string id = isSectionOn(w) ? getIdFile(w.ExtraPrefix, Guid.NewGuid().ToString().ToUpper()) : null;
                if (id != null) sectionIds[w] = id;
                PanelAtrib name = getSectionNameAtrib(w);
                if (name != null) name.Value = id == null ? "" : id + ".xml";
            }
        }

        /// <summary>Writes a section the form's own way into the folder (an attached file); false: the engine writes it.</summary>
        protected virtual bool writeRazdelOtherWay(PanelLight lt, string dir)
        {
            return false;
        }

        /// <summary>The files of the sections named by the last file written (prepareSectionFiles) into the folder, unless the form writes one its own way.</summary>
        void writeSectionFiles(string dir)
        {
            foreach (PanelHierar w in getSectionHierars())
            {
                string id;
                if (writeRazdelOtherWay(w.Light, dir) || !sectionIds.TryGetValue(w, out id)) continue;
                using (FileStream fs = File.Create(Path.Combine(dir, id + ".xml")))
                    writeSectionFile(w, id, fs);
            }
        }

        /// <summary>A section's file: the root, named as the form's with its fixed attributes, ИдФайл and ВерсПрог, holding the section's razdels that are written.</summary>
        void writeSectionFile(PanelHierar w, string id, Stream s)
        {
            XmlTextWriter x = new XmlTextWriter(s, getEncoding()) { Formatting = Formatting.Indented };
            x.WriteStartDocument();
            x.WriteStartElement(hierarMain.TagName);
            x.WriteAttributeString("ИдФайл", id);
            string prog = hierarMain.Light.getAtribValueByTagname("ВерсПрог");
            if (!string.IsNullOrEmpty(prog)) x.WriteAttributeString("ВерсПрог", prog);
            foreach (KeyValuePair<string, string> kv in hierarMain.Light.Atribs)
                if (!kv.Key.StartsWith("xmlns")) x.WriteAttributeString(kv.Key, kv.Value);
            foreach (PanelLight r in w.Light.getChildRazdelLights())
                if (r.isWritten(false) && !isNeedPassRazdel(r)) r.writeToStream(x, false);
            x.WriteEndElement();
            x.WriteEndDocument();
            x.Flush();
        }

        #endregion
    }
}
