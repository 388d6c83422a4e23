using System.IO;
using System.Xml;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class PanelLight
    {

        /// <summary>A value as its attribute (a file's name without its folder), in a database save with its calculated state.</summary>
        void writeAtrib(XmlTextWriter w, PanelAtrib a, bool db)
        {
            if (a.IsNotEmpty) writeAttr(w, a.TagName, a.RefText == proc2018_generic.REF_FILE && !db ? Path.GetFileName(a.Value.Trim()) : a.Value.Trim());
            if (db && a.CanAC) w.WriteAttributeString(a.TagName + TAG_AC, a.AC ? "1" : "0");
        }
    }

    public partial class PanelAtrib
    {
        /// <summary>The value of a razdel's element written as an attribute of the element of the razdel above (and read from there when its own element lacks it).</summary>
        public bool ToParent { get; set; }
    }
}
