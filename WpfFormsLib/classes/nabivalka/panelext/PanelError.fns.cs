using System.Windows.Controls;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class PanelError
    {
        object treeItemObj;

        /// <summary>The tree item of the razdel a finding without an element leads to.</summary>
        public TreeViewItem TreeViewItem
        {
            get { return (TreeViewItem)treeItemObj; }
            set { treeItemObj = value; }
        }
    }
}
