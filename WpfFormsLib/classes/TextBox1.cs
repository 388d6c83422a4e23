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
        /// <summary>The field may be calculated or filled by the program.</summary>
        public bool CanAC { get; set; }
        /// <summary>The field is calculated or filled by the program; typing into it turns this off.</summary>
        public bool AC { get; set; }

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

        /// <summary>Sets the text while the field is still calculated.</summary>
        public void setTextIfAC(string s)
        {
            if (AC) setText(s);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (CanAC && IsKeyboardFocusWithin) AC = false;
        }

                /// <summary>The message of the first rule the text breaks, or null.</summary>
        public string check()
        {
            return AttribFakeGeneric.checkValue(restr, Required, Text.Trim());
        }
    }
}
