using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace WpfFormsLib.classes.fake
{
    /// <summary>
    /// A cell of a layout row: a label (TextBlock1), a page's barcode (Barcode1) or a field
    /// (TextBox1, DatePicker1) with the attributes the field is made and checked with.
    /// </summary>
    public class AttribFakeGeneric : IFake
    {
        public const string KIND_LABEL = "TextBlock1";
        public const string KIND_DATE = "DatePicker1";
        /// <summary>A page's barcode: its code is the TagName.</summary>
        public const string KIND_BARCODE = "Barcode1";
        /// <summary>A button that shows a reference plugin's rows (RefButton): its caption is the text.</summary>
        public const string KIND_BUTTON = "RefButton";

        /// <summary>The layout element name: one of the KIND_ constants.</summary>
        public string Kind { get; private set; }
        public string Id { get; private set; }
        public string TagName { get; private set; }
        public string Descr { get; private set; }
        /// <summary>The label's text.</summary>
        public string Text { get; private set; }
        public bool Required { get; private set; }
        /// <summary>The field is calculated or filled by the program until the user types into it (layout AC="1").</summary>
        public bool AC { get; private set; }
        public string RefText { get; private set; }
        /// <summary>Layout Pass="1": the field is not written where its panel writes its fields (the form's code writes it).</summary>
        public bool Pass { get; private set; }
        public string restr { get; private set; }
        /// <summary>The formula that calculates the field (CalcedItemGeneric).</summary>
        public string Formula { get; private set; }
        /// <summary>The check of a 2018 form's value (layout check=): an expression, or the name or code of the form's check method.</summary>
        public string Check { get; private set; }
        /// <summary>The written format of a 2018 form's date (layout format=).</summary>
        public string DateFormat { get; private set; }
        /// <summary>Width in pixels; 0 when the layout gives none.</summary>
        public double Width { get; private set; }
        /// <summary>The tag of the cell's look (FormProcGeneric.setBorderSpecialProps); null when the layout gives none.</summary>
        public string Border { get; private set; }
        /// <summary>A 2018 razdel's value written as an attribute of the element of the razdel above (layout ToParent="1").</summary>
        public bool ToParent { get; private set; }
        /// <summary>Layout IsText="1": a 2018 form's value that is its element's text, found under its own TagName.</summary>
        public bool IsText { get; private set; }

        public AttribFakeGeneric(XmlNode node)
        {
            Kind = node.Name;
            Id = readAttr(node, "Id");
            TagName = readAttr(node, "TagName");
            Descr = readAttr(node, "Descr");
            Text = readAttr(node, "text");
            string req = readAttr(node, "Required");
            Required = req == "1" || req == "true";
            string ac = readAttr(node, "AC");
            AC = ac == "1" || ac == "true";
            RefText = readAttr(node, "RefText");
            string pass = readAttr(node, "Pass");
            Pass = pass == "1" || pass == "true";
            restr = readAttr(node, "restr");
            Formula = readAttr(node, "formula");
            Check = readAttr(node, "check");
            DateFormat = readAttr(node, "format");
            Border = readAttr(node, "Border");
            ToParent = readAttr(node, "ToParent") == "1";
            IsText = readAttr(node, "IsText") == "1";
            double w;
            if (double.TryParse(readAttr(node, "width"), NumberStyles.Float, CultureInfo.InvariantCulture, out w))
                Width = w;
        }

        /// <summary>The attribute's value, or null when the node has none.</summary>
        public static string readAttr(XmlNode node, string name)
        {
            XmlAttribute a = node.Attributes[name];
            return a == null ? null : a.Value;
        }

        /// <summary>
        /// Checks a field's text against Required and its packed restriction: pairs split by ☺,
        /// code and value split by ☻. Codes: -1 base type (string, normalizedString, decimal,
        /// integer, date), 0 length, 1 minLength, 3 maxLength, 4 pattern (whole value),
        /// 5 enumeration (one pair per allowed value), 6 totalDigits, 7 fractionDigits, 8 the SNILS
        /// check sum (XmlSchemaFacetSnils, value 1).
        /// Returns the message, or null when the text is good. An empty optional field is good.
        /// </summary>
        public static string checkValue(string restr, bool required, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return required ? "Не заполнено обязательное поле" : null;
            if (string.IsNullOrEmpty(restr)) return null;
            List<string> enums = new List<string>();
            foreach (string pair in restr.Split('☺'))
            {
                int pos = pair.IndexOf('☻');
                if (pos < 0) continue;
                string code = pair.Substring(0, pos);
                string val = pair.Substring(pos + 1);
                int n;
                int.TryParse(val, out n);
                switch (code)
                {
                    case "-1":
                        string msg = checkType(val, text);
                        if (msg != null) return msg;
                        break;
                    case "0":
                        if (text.Length != n) return "Длина значения должна быть " + n;
                        break;
                    case "1":
                        if (text.Length < n) return "Длина значения должна быть не менее " + n;
                        break;
                    case "3":
                        if (text.Length > n) return "Длина значения должна быть не более " + n;
                        break;
                    case "4":
                        if (!Regex.IsMatch(text, "^(?:" + val + ")$")) return "Значение не соответствует формату";
                        break;
                    case "5":
                        enums.Add(val);
                        break;
                    case "6":
                        if (countDigits(text, false) > n) return "Значение должно содержать не более " + n + " цифр";
                        break;
                    case "7":
                        if (countDigits(text, true) > n) return "Дробная часть должна содержать не более " + n + " цифр";
                        break;
                    case CommonLib.XSD.XmlSchemaFacetSnils.CODE:
                        string snils = val == "1" ? CommonLib.XSD.XmlSchemaFacetSnils.check(text) : null;
                        if (snils != null) return snils;
                        break;
                }
            }
            if (enums.Count > 0 && !enums.Contains(text))
                return "Значение должно быть одним из: " + string.Join(", ", enums);
            return null;
        }

        static string checkType(string type, string text)
        {
            switch (type)
            {
                case "integer":
                    long l;
                    if (!long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                        return "Значение должно быть целым числом";
                    break;
                case "decimal":
                    decimal d;
                    if (!decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture, out d))
                        return "Значение должно быть числом (дробная часть через точку)";
                    break;
                case "date":
                    DateTime dt;
                    if (!DateTime.TryParseExact(text, DatePicker1.FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                        return "Значение должно быть датой ДД.ММ.ГГГГ";
                    break;
            }
            return null;
        }

        static int countDigits(string text, bool fractionOnly)
        {
            int dot = text.IndexOf('.');
            int count = 0;
            for (int i = fractionOnly && dot >= 0 ? dot : 0; i < text.Length; i++)
                if (char.IsDigit(text[i])) count++;
            if (fractionOnly && dot < 0) return 0;
            return count;
        }
    }
}
