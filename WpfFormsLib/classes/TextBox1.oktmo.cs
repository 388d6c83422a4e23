using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using CommonLib;

namespace WpfFormsLib.classes
{
    /// <summary>A field's value set by the form's code and from a node, and fitted to its restriction.</summary>
    public partial class TextBox1
    {
        /// <summary>Sets the text the form's code gives, whether the program calculates the field or not.</summary>
        public void setCustomValue(string s)
        {
            setText(s);
        }

        /// <summary>The text from the node's attribute attrName (the field's TagName by default); nothing when the node has none.</summary>
        public void parseNode(XmlNode node, string attrName = null)
        {
            string v = XmlUtils.ReadAttr(node, attrName ?? TagName);
            if (v != null) setText(v);
        }

        /// <summary>
        /// A number as the field's restriction lets it be: rounded (half away from zero) to a whole
        /// number for an integer field, to its fraction digits when it has them; other text as it is.
        /// </summary>
        public string getRestrictedValue(string s)
        {
            double d;
            if (string.IsNullOrEmpty(restr) || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return s;
            Match m = Regex.Match(restr, "(?:^|☺)7☻(\\d+)");
            int digits = restr.Contains("-1☻integer") ? 0 : m.Success ? int.Parse(m.Groups[1].Value) : -1;
            if (digits < 0) return s;
            return Math.Round(d, digits, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }
    }
}
