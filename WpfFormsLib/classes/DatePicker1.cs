using System;
using System.Globalization;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.classes
{
    /// <summary>
    /// A date field of a form, made from a DatePicker1 cell of the layout; its text is dd.MM.yyyy.
    /// </summary>
    public class DatePicker1 : DatePicker, IEditableAtrib
    {
        public const string FORMAT = "dd.MM.yyyy";

        public string Id { get; set; }
        public string TagName { get; set; }
        public string Descr { get; set; }
        public bool Pass { get; set; }
        public bool Required { get; set; }
        public string RefText { get; set; }
        public string restr { get; set; }
        public string CondiReq { get; set; }
        public bool CanAC { get; set; }
        public bool AC { get; set; }
        public string RefErrDescr { get; set; }
        /// <summary>What an empty field is written as; nothing by default.</summary>
        public string ValueInsteadEmpty { get; set; }
        /// <summary>
        /// The date field this one may not be earlier than: "[..\Id]", the field's Id or TagName in
        /// the panel of this one, each further ".." a panel out.
        /// </summary>
        public string RestrictorMin { get; set; }
        /// <summary>The format the date is written in; null: the form's (FormProcGeneric.getDateFormat).</summary>
        public string WriteFormat { get; set; }

        public bool IsEmpty
        {
            get { return SelectedDate == null; }
        }

        public string getText()
        {
            return SelectedDate == null ? ValueInsteadEmpty ?? "" : SelectedDate.Value.ToString(FORMAT, CultureInfo.InvariantCulture);
        }

        public void setText(string s)
        {
            DateTime d;
            if (DateTime.TryParseExact(s, new[] { FORMAT, "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
                SelectedDate = d;
            else
                SelectedDate = null;
        }
    }
}
