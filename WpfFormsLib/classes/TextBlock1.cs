using System.Windows.Controls;

namespace WpfFormsLib.classes
{
    /// <summary>
    /// A label of a form, made from a TextBlock1 cell of the layout.
    /// </summary>
    public class TextBlock1 : TextBlock, IElement
    {
        public string Id { get; set; }
        public string TagName { get; set; }
    }
}
