using System;
using System.Globalization;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>
    /// One value of a 2018 form's element: an attribute (or, named attr1, the element's text),
    /// made from a TextBox1 cell of the razdel's layout.
    /// </summary>
    public partial class PanelAtrib
    {
        protected readonly FormProcGeneric proc;

        public PanelAtrib(FormProcGeneric proc)
        {
            this.proc = proc;
            Value = "";
        }

        public string Id { get; set; }
        public string TagName { get; set; }
        public string Descr { get; set; }
        public string Value { get; set; }
        public string RefText { get; set; }
        /// <summary>The packed restriction of the value (AttribFakeGeneric.checkValue).</summary>
        public string restr { get; set; }
        /// <summary>The formula that calculates the value: an expression, or the name of the form's method (proc2018_hierar.calc).</summary>
        public string Formula { get; set; }
        /// <summary>The value's check: an expression that must hold, or the name (or CodeInner code) of the form's check method.</summary>
        public string Check { get; set; }
        public bool Required { get; set; }
        /// <summary>Why the value is required, told in the error.</summary>
        public string RequireReason { get; set; }
        /// <summary>The program fills the value until the user types into it.</summary>
        public bool AC { get; set; }
        public bool CanAC { get; set; }
        /// <summary>The value has been calculated in this calculation.</summary>
        public bool Calced { get; set; }
        /// <summary>The value is not written.</summary>
        public bool Pass { get; set; }
        /// <summary>The element the value belongs to.</summary>
        public PanelLight Parent { get; internal set; }
        /// <summary>The place of the value among its element's, to find its field on the screen.</summary>
        public int IndexToNavigate { get; set; }
        /// <summary>The layout cell the value was made from.</summary>
        public AttribFakeGeneric Fake { get; internal set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace(Value); }
        }

        public bool IsNotEmpty
        {
            get { return !IsEmpty; }
        }

        public bool IsDouble
        {
            get { return !double.IsNaN(CommonLib.util.CommonUtils.getDouble(Value, false)); }
        }

        /// <summary>The number in the value; 0 when it is none.</summary>
        public double getDouble()
        {
            return CommonLib.util.CommonUtils.getDouble(Value, true);
        }

        /// <summary>The restriction makes the value a number.</summary>
        public bool isDigitType1()
        {
            return restr != null && (restr.Contains("decimal") || restr.Contains("integer"));
        }

        /// <summary>The element the path of ".." steps leads to from the value's element ("..": the element itself's parent).</summary>
        public PanelLight getParentByPoints(string path)
        {
            PanelLight p = Parent;
            foreach (string s in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                if (s == ".." && p != null) p = p.getParentLight();
            return p;
        }

        /// <summary>The name of the value in errors: its label, else its TagName (for the element's text attr1, the element's).</summary>
        public string getName()
        {
            if (!string.IsNullOrEmpty(Descr) && Descr != "0") return Descr;
            return TagName == PanelLight.ATTR_TEXT && Parent != null ? Parent.TagName : TagName;
        }
    }

    /// <summary>A value a form adds to an element itself (PanelLight.addAtribExtra).</summary>
    public class PanelAtribText : PanelAtrib
    {
        public PanelAtribText(FormProcGeneric proc) : base(proc)
        {
        }
    }

    /// <summary>A date value, made from a DatePicker1 cell; its text is written in DateFormat.</summary>
    public class PanelAtribDate : PanelAtrib
    {
        public PanelAtribDate(FormProcGeneric proc) : base(proc)
        {
            DateFormat = DatePicker1.FORMAT;
        }

        /// <summary>The format of the written date (layout format=, dd.MM.yyyy by default).</summary>
        public string DateFormat { get; set; }

        /// <summary>The date; null when the value is empty or no date.</summary>
        public DateTime? getDateTime()
        {
            DateTime d;
            if (DateTime.TryParseExact(Value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return null;
        }
    }
}
