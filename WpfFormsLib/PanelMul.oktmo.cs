using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommonLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib
{
    /// <summary>The panel's nested panels by Id, clearing it, setting its fields from a node.</summary>
    public partial class PanelMul
    {
        /// <summary>The TagName of the element the panel's fields are written into: its own, an inline panel's enclosing one's; null when none.</summary>
        public string ElementTagName
        {
            get { return !IsInline ? TagName : ParentPanel == null ? null : ParentPanel.ElementTagName; }
        }

        /// <summary>The nested panels by Id (the first of each Id), as updatePanelsMapId made it.</summary>
        public Dictionary<string, PanelMul> mapPanelsId { get; private set; }

        /// <summary>Makes mapPanelsId anew from the nested panels.</summary>
        public void updatePanelsMapId()
        {
            mapPanelsId = new Dictionary<string, PanelMul>();
            foreach (PanelMul p in getAllPanels())
                if (p.Id != null && !mapPanelsId.ContainsKey(p.Id)) mapPanelsId.Add(p.Id, p);
        }

        /// <summary>The nested panel with the Id from mapPanelsId (made when missing); null when there is none.</summary>
        public PanelMul getPanelFromIdMap(string id)
        {
            if (mapPanelsId == null) updatePanelsMapId();
            PanelMul p;
            return mapPanelsId.TryGetValue(id, out p) ? p : null;
        }

        public List<PanelMul> findPanelsById(string id)
        {
            return getAllPanels().Where(p => p.Id == id).ToList();
        }

        /// <summary>Empties every field of the panel and of the nested ones.</summary>
        public virtual void clearTextBoxes()
        {
            processAllAtribs(a => a.setText(""));
        }

        /// <summary>The text field with the TagName from the node's attribute of that name; nothing when the node has none.</summary>
        public void setValueToTextBoxByTagNameFromAtr(string tag, XmlNode node)
        {
            string v = XmlUtils.ReadAttr(node, tag);
            if (v != null) setValueToTextBoxByTagName(tag, v);
        }

        /// <summary>Each field of the panel's element (getElementAtribs) that has a TagName from the node through the step.</summary>
        public void setValsWithStates(XmlNode node, Action<ITagableAttrib, XmlNode> act)
        {
            if (node == null) return;
            foreach (IEditableAtrib a in getElementAtribs())
                if (!string.IsNullOrEmpty(a.TagName)) act(a, node);
        }
    }
}
