namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class PanelTreeViewItem
    {
        /// <summary>Names the razdel (its DisplayName: in the tree, its panel's head and its errors) and shows it.</summary>
        public void setDisplay(string name)
        {
            Hierar.DisplayName = name;
            setDisplay();
        }
    }
}
