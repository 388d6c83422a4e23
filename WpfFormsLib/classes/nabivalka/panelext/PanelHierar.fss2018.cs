using System;
using WpfFormsLib.classes.fake;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class PanelHierar
    {
        /// <summary>
        /// Template elem Into: a virtual razdel, without an element of its own in the document: its
        /// values and elements are those of the razdel the path from it leads to ("..": the razdel
        /// above; "../F4INFO": the one beside it of that tag); null for a razdel with its element.
        /// </summary>
        public string Into
        {
            get { return nodeElem == null ? null : AttribFakeGeneric.readAttr(nodeElem, "Into"); }
        }

        /// <summary>The razdel a virtual razdel's Into leads to; null when the path leads to none.</summary>
        public PanelHierar getIntoRazdel()
        {
            PanelHierar h = this;
            foreach (string s in Into.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                if (h != null) h = s == ".." ? h.Parent : h.getChildByTagName(s);
            return h;
        }
    }
}
