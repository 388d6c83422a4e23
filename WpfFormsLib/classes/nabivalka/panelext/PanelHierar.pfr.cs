using WpfFormsLib.classes.fake;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class PanelHierar
    {
        /// <summary>Template elem WriteBefore: where values are elements, the razdel is written in its parent's element before the layout's cell of this tag (else after them all).</summary>
        public string WriteBefore
        {
            get { return nodeElem == null ? null : AttribFakeGeneric.readAttr(nodeElem, "WriteBefore"); }
        }

        /// <summary>Template elem Flat="1": the form's tree shows the razdels below this one beside it, after it.</summary>
        public bool IsFlat
        {
            get { return nodeElem != null && AttribFakeGeneric.readAttr(nodeElem, "Flat") == "1"; }
        }
    }
}
