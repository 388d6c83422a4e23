using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace CommonLib.util
{
    public static partial class CommonUtils
    {
        /// <summary>The text is not empty and holds digits only.</summary>
        public static bool isDigitString(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(char.IsDigit);
        }
    }

    /// <summary>
    /// Reads a dBase (DBF) table: the header's field descriptors, then the records that are not
    /// deleted, each a map of field name to its trimmed text (null when blank), the bytes read as
    /// code page 866.
    /// </summary>
    public class DbfReader
    {
        readonly string path;

        public DbfReader(string path)
        {
            this.path = path;
        }

        public List<Dictionary<string, object>> load()
        {
            Encoding enc = Encoding.GetEncoding(866);
            byte[] b = File.ReadAllBytes(path);
            int count = BitConverter.ToInt32(b, 4);
            int headerLen = BitConverter.ToInt16(b, 8);
            int recordLen = BitConverter.ToInt16(b, 10);
            List<KeyValuePair<string, int>> fields = new List<KeyValuePair<string, int>>();
            for (int pos = 32; pos + 32 <= headerLen && b[pos] != 0x0D; pos += 32)
                fields.Add(new KeyValuePair<string, int>(enc.GetString(b, pos, 11).TrimEnd('\0', ' '), b[pos + 16]));
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            for (int r = 0; r < count; r++)
            {
                int pos = headerLen + r * recordLen;
                if (b[pos] == (byte)'*') continue;
                pos++;
                Dictionary<string, object> row = new Dictionary<string, object>();
                foreach (KeyValuePair<string, int> f in fields)
                {
                    string s = enc.GetString(b, pos, f.Value).Trim();
                    row[f.Key] = s.Length == 0 ? null : s;
                    pos += f.Value;
                }
                res.Add(row);
            }
            return res;
        }
    }
}

namespace CommonLib
{
    public static partial class XmlUtils
    {
        /// <summary>The element written in the text, made a node of the document (not yet placed in it).</summary>
        public static XmlNode getNodeFromText(XmlDocument doc, string xml)
        {
            XmlDocumentFragment f = doc.CreateDocumentFragment();
            f.InnerXml = xml;
            return f.FirstChild;
        }
    }

    /// <summary>Checks of text.</summary>
    public static class TextUtils
    {
        /// <summary>The text holds digits only (CommonUtils.isDigitString).</summary>
        public static bool IsDigitString(string s)
        {
            return util.CommonUtils.isDigitString(s);
        }
    }
}

namespace CommonLib.XSD
{
    /// <summary>
    /// The SNILS facet of a field's restriction (code 8 of the packed restriction): the number's
    /// check sum. A SNILS is 11 digits ("123-456-789 01"): the first nine digits weighted 9 down to
    /// 1 and summed; under 100 the sum is the check number, 100 and 101 give 00, above that the
    /// remainder of division by 101 (100 giving 00). Numbers up to 001-001-998 are not checked.
    /// </summary>
    public class XmlSchemaFacetSnils
    {
        public const string CODE = "8";

        /// <summary>The message when the SNILS is not a valid one; null when it is.</summary>
        public static string check(string snils)
        {
            string d = new string(snils.Where(c => c != '-' && c != ' ').ToArray());
            if (d.Length != 11 || !d.All(char.IsDigit)) return "СНИЛС должен состоять из 11 цифр (123-456-789 01)";
            if (long.Parse(d.Substring(0, 9)) <= 1001998) return null;
            int sum = 0;
            for (int i = 0; i < 9; i++) sum += (d[i] - '0') * (9 - i);
            int control = sum < 100 ? sum : sum <= 101 ? 0 : sum % 101 % 100;
            return control == int.Parse(d.Substring(9)) ? null : "Неверная контрольная сумма СНИЛС";
        }
    }
}

namespace CommonWpfLib.XSD.facet_ui
{
    /// <summary>
    /// Builds a field's packed restriction (AttribFakeGeneric.checkValue) as the restriction editor
    /// does: a string base type, a maximum length, and facets by their class name.
    /// </summary>
    public class PanelCreateRestrict
    {
        string maxLength;
        readonly Dictionary<string, string> facets = new Dictionary<string, string>();

        public void setMaxLength(string n)
        {
            maxLength = n;
        }

        /// <summary>Sets the facet of the class name (XmlSchemaFacetSnils) to the value.</summary>
        public void refreshRes(string facetName, string value)
        {
            if (facetName != typeof(CommonLib.XSD.XmlSchemaFacetSnils).Name)
                throw new ArgumentException("Неизвестное ограничение " + facetName);
            facets[CommonLib.XSD.XmlSchemaFacetSnils.CODE] = value;
        }

        public string getRes()
        {
            List<string> pairs = new List<string> { "-1☻string" };
            if (maxLength != null) pairs.Add("3☻" + maxLength);
            pairs.AddRange(facets.Select(f => f.Key + "☻" + f.Value));
            return string.Join("☺", pairs);
        }
    }
}

namespace CommonWpfLib.utils
{
    public static partial class CommonHelper
    {
        /// <summary>The nearest ancestor of the type (getFirstParentByType).</summary>
        public static object getAncestor(Type t, DependencyObject d)
        {
            return getFirstParentByType(d, t);
        }

        /// <summary>The window that shows the element; the application's main window when it is in none.</summary>
        public static Window getParentalWindow(object o)
        {
            Window w = o is DependencyObject d ? Window.GetWindow(d) : null;
            return w ?? Application.Current?.MainWindow;
        }

        /// <summary>All the elements under d, depth first.</summary>
        public static IEnumerable getChildren3(DependencyObject d)
        {
            List<object> res = new List<object>();
            foreach (object c in LogicalTreeHelper.GetChildren(d))
            {
                res.Add(c);
                if (c is DependencyObject dc) res.AddRange(getChildren3(dc).Cast<object>());
            }
            return res;
        }
    }
}

namespace CommonWpfLib.components
{
    /// <summary>A small window that tells the user what is going on while a long step runs.</summary>
    public class WinProgress : Window
    {
        public WinProgress(string text)
        {
            Content = new TextBlock { Text = text, Margin = new Thickness(20) };
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }

    /// <summary>The OK and Отмена buttons of a dialog: OK runs OnOkClick (the dialog closes itself), Отмена closes it.</summary>
    public class PanelOkCancel : StackPanel
    {
        public event Action<object> OnOkClick;

        public PanelOkCancel()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
            Button ok = new Button { Content = "ОК", Width = 80, Margin = new Thickness(4), IsDefault = true };
            Button cancel = new Button { Content = "Отмена", Width = 80, Margin = new Thickness(4), IsCancel = true };
            ok.Click += (s, e) => OnOkClick?.Invoke(this);
            cancel.Click += (s, e) => Window.GetWindow(this).DialogResult = false;
            Children.Add(ok);
            Children.Add(cancel);
        }
    }
}
