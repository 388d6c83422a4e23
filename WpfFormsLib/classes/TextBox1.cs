using System.Windows.Controls;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.classes
{
    /// <summary>
    /// A text field of a form, made from a TextBox1 cell of the layout.
    /// </summary>
    public class TextBox1 : TextBox, IEditableAtrib
    {
        public string Id { get; set; }
        public string TagName { get; set; }
        public string Descr { get; set; }
        public bool Pass { get; set; }
        public bool Required { get; set; }
        public string RefText { get; set; }
        public string restr { get; set; }
        /// <summary>The field's name in error messages: the label beside it in the layout.</summary>
        public string RefErrDescr { get; set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace(Text); }
        }

        public string getText()
        {
            return Text;
        }

        public void setText(string s)
        {
            Text = s ?? "";
        }

        /// <summary>The message of the first rule the text breaks, or null.</summary>
        public string check()
        {
            return AttribFakeGeneric.checkValue(restr, Required, Text.Trim());
        }
    }
}
