using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes
{
    /// <summary>
    /// A text field of a form, made from a TextBox1 cell of the layout.
    /// </summary>
    public partial class TextBox1 : TextBox, IEditableAtrib
    {
        public string Id { get; set; }
        public string TagName { get; set; }
        public string Descr { get; set; }
        public bool Pass { get; set; }
        public bool Required { get; set; }
        public string RefText { get; set; }
        public string restr { get; set; }
        public string CondiReq { get; set; }
        /// <summary>The field's name in error messages: the label beside it in the layout.</summary>
        public string RefErrDescr { get; set; }
        /// <summary>The form the field belongs to (its reference lists).</summary>
        public FormProcGeneric proc;
        /// <summary>The field is disabled, itself or in a switched-off panel.</summary>
        public bool Blocked
        {
            get
            {
                if (!IsEnabled) return true;
                for (DependencyObject d = LogicalTreeHelper.GetParent(this); d != null; d = LogicalTreeHelper.GetParent(d))
                    if (d is PanelMul p && p.Excluded) return true;
                return false;
            }
        }

        public bool IsDouble
        {
            get
            {
                double d;
                return double.TryParse(Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }
        }

        public bool IsInteger
        {
            get
            {
                long l;
                return long.TryParse(Text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l);
            }
        }

        /// <summary>The field's number, a comma taken for the point; NaN when it has none.</summary>
        public double getDouble()
        {
            double d;
            return double.TryParse(Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
        }

        /// <summary>Puts the first code of the field's reference list into it; with onlyIfEmpty only into an empty field.</summary>
        public void setFirstRefValue(bool onlyIfEmpty)
        {
            if (onlyIfEmpty && !IsEmpty) return;
            string[] lines = proc.getReferenceLines(RefText);
            if (lines.Length > 0) setText(FormProcGeneric.splitReferenceLine(lines[0])[0]);
        }

        /// <summary>The field takes any text.</summary>
        public void clearRestrictions()
        {
            restr = null;
        }

        /// <summary>The facets of the field's restriction: 0 length, 1 minLength, 3 maxLength, 4 pattern, 5 enumeration, 6 totalDigits, 7 fractionDigits.</summary>
        public List<XmlSchemaFacet> getListFacets()
        {
            List<XmlSchemaFacet> res = new List<XmlSchemaFacet>();
            if (string.IsNullOrEmpty(restr)) return res;
            foreach (string pair in restr.Split('☺'))
            {
                int pos = pair.IndexOf('☻');
                if (pos < 0) continue;
                XmlSchemaFacet f;
                switch (pair.Substring(0, pos))
                {
                    case "0": f = new XmlSchemaLengthFacet(); break;
                    case "1": f = new XmlSchemaMinLengthFacet(); break;
                    case "3": f = new XmlSchemaMaxLengthFacet(); break;
                    case "4": f = new XmlSchemaPatternFacet(); break;
                    case "5": f = new XmlSchemaEnumerationFacet(); break;
                    case "6": f = new XmlSchemaTotalDigitsFacet(); break;
                    case "7": f = new XmlSchemaFractionDigitsFacet(); break;
                    default: continue;
                }
                f.Value = pair.Substring(pos + 1);
                res.Add(f);
            }
            return res;
        }

        /// <summary>The field may be calculated or filled by the program.</summary>
        public bool CanAC { get; set; }
        /// <summary>The field is calculated or filled by the program; typing into it turns this off.</summary>
        public bool AC { get; set; }
        /// <summary>The layout's formula of the field (CalcedItemGeneric); null when it has none.</summary>
        public string Formula { get; set; }

        /// <summary>A formula of the layout calculates the field.</summary>
        public bool IsHasFormula
        {
            get { return !string.IsNullOrEmpty(Formula); }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace(Text); }
        }

        public bool IsNonEmpty
        {
            get { return !IsEmpty; }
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
            if (CanAC && IsKeyboardFocusWithin && (proc == null || proc.isUsualAcBehavior(this))) AC = false;
        }

                /// <summary>The message of the first rule the text breaks, or null.</summary>
        public string check()
        {
            return AttribFakeGeneric.checkValue(restr, Required || IsCondiReq, Text.Trim());
        }

        /// <summary>CondiReq gives "1": the field is required now.</summary>
        public bool IsCondiReq
        {
            get
            {
                return !string.IsNullOrEmpty(CondiReq) && proc != null
                    && new CalcedItemGeneric(this, proc.getMainElementOfTabItemFromElement(this), proc).calcExpr(CondiReq) == "1";
            }
        }

        /// <summary>The field's menu: whether the program calculates it (AC) or the user types it.</summary>
        public void createContextMenu()
        {
            MenuItem auto = new MenuItem { Header = "Рассчитывать автоматически", IsCheckable = true };
            auto.Click += (s, e) => AC = auto.IsChecked;
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(auto);
            ContextMenuOpening += (s, e) => auto.IsChecked = AC;
        }
    }
}
