using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib
{
    /// <summary>The fields of a panel by Id and TagName, their values and clearing them.</summary>
    public partial class PanelMul
    {
        /// <summary>Runs the action on each field with the Id in the panel and the nested ones.</summary>
        public void processAtribById(string id, Action<IEditableAtrib> act)
        {
            foreach (IEditableAtrib a in getAllAtribs1())
                if (a.Id == id) act(a);
        }

        /// <summary>The trimmed text of the text field with the Id; null when there is none.</summary>
        public string findTextBoxValueByIdTrimmed(string id)
        {
            return findTextBoxValueTrimmed(id);
        }

        /// <summary>The trimmed text of the text field with the TagName; "0" when it is empty or missing.</summary>
        public string findTextBoxValueByTagNameTrimmedOrZero(string tag)
        {
            string s = findTextBoxValueByTagNameTrimmed(tag);
            return string.IsNullOrEmpty(s) ? "0" : s;
        }

        /// <summary>The text fields of the panel and the nested ones that hold text.</summary>
        public List<TextBox1> getNonEmptyTextBoxes()
        {
            return getAllAtribs1().OfType<TextBox1>().Where(t => t.IsNonEmpty).ToList();
        }

        /// <summary>The fields of the panel and the nested ones by Id (the first of an Id).</summary>
        public Dictionary<string, IEditableAtrib> getAllInnerAtribsAsMap()
        {
            Dictionary<string, IEditableAtrib> res = new Dictionary<string, IEditableAtrib>();
            foreach (IEditableAtrib a in getAllAtribs1())
                if (a.Id != null && !res.ContainsKey(a.Id)) res[a.Id] = a;
            return res;
        }

        /// <summary>The texts of the fields with the TagName, in order.</summary>
        public List<string> findAtribValuesByTagName(string tag)
        {
            return getAllAtribsByTagName(tag).Select(a => a.getText()).ToList();
        }
    }
}
