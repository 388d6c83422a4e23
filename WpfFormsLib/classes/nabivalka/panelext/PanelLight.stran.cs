using System.Xml;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class PanelAtrib
    {
        /// <summary>The value is its element's text: TagName attr1, or layout IsText="1".</summary>
        public bool IsText
        {
            get { return TagName == PanelLight.ATTR_TEXT || Fake != null && Fake.IsText; }
        }
    }
}
