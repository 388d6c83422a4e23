using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.classes
{
    /// <summary>
    /// The barcode of a page of the paper form, made from a Barcode1 cell of the layout: its code
    /// is the TagName, shown at the page's top; it is not a field and is not written into the file.
    /// </summary>
    public class Barcode1 : TextBlock, ITagableAttrib
    {
        string code;

        public Barcode1()
        {
            FontFamily = new FontFamily("Consolas");
            Foreground = Brushes.DimGray;
            HorizontalAlignment = HorizontalAlignment.Right;
        }

        public string Id { get; set; }
        public string Descr { get; set; }
        public bool Pass { get; set; }

        /// <summary>The page's code; forms of another version set their own.</summary>
        public string TagName
        {
            get { return code; }
            set
            {
                code = value;
                Text = "||| " + value + " |||";
            }
        }

        public string getText()
        {
            return code;
        }
    }
}
