using System.Windows.Controls;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    public partial class proc2018_hierar
    {
        /// <summary>The root razdel has its own item, first in the tree: its elem has Visible="1", or no razdels are below it.</summary>
        public bool IsRootShown
        {
            get { return hierarMain.listChildHierarhs.Count == 0 || AttribFakeGeneric.readAttr(hierarMain.getNodeElem(), "Visible") == "1"; }
        }

        /// <summary>The root's element when the root is shown in the tree (IsRootShown), else the first razdel's below it.</summary>
        public override PanelLight getFirstPanel()
        {
            return IsRootShown ? hierarMain.Light : base.getFirstPanel();
        }

        /// <summary>
        /// After a load (a file, the database) by the form's loader or its own (form_4fss094h): the
        /// tree again as the razdels are, the chosen razdel shown from the loaded data (what the
        /// screen showed before is not written back).
        /// </summary>
        public void showLoaded()
        {
            refreshTree(null);
        }

        /// <summary>A button for the left toolbar of the host (getButton).</summary>
        public Button getButtonForNabivalka(string img, string text)
        {
            return getButton(img, text);
        }
    }
}
