using System.Text;

namespace WpfFormsLib.classes.nabivalka
{
    /// <summary>
    /// One finding of a check: its level, its text and the field it leads to (a control of the form).
    /// </summary>
    public partial class ErrorItem
    {
        public const int LVL_ERROR = 0;
        public const int LVL_WARN = 1;

        public int Level { get; set; }
        public string Text { get; set; }
        /// <summary>The control the error leads to; null when it concerns the whole form.</summary>
        public object Target { get; set; }

        /// <summary>
        /// Parts are joined with spaces; a field among them is named by its Id or TagName.
        /// </summary>
        public static ErrorItem create(object target, params object[] parts)
        {
            return new ErrorItem { Level = LVL_ERROR, Target = target, Text = join(parts) };
        }

        /// <summary>Adds an error leading to target to the list.</summary>
        public static void addError(System.Collections.Generic.List<ErrorItem> res, object target, params object[] parts)
        {
            res.Add(create(target, parts));
        }

        static string join(object[] parts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object o in parts)
            {
                if (sb.Length > 0) sb.Append(' ');
                IElement el = o as IElement;
                if (el != null)
                    sb.Append('"').Append(string.IsNullOrEmpty(el.Id) ? el.TagName : el.Id).Append('"');
                else
                    sb.Append(o);
            }
            return sb.ToString();
        }

        /// <summary>Makes the error lead to the element.</summary>
        public void setFirstElement(object element)
        {
            Target = element;
        }

        public override string ToString()
        {
            return (Level == LVL_WARN ? "Предупреждение: " : "Ошибка: ") + Text;
        }
    }

    /// <summary>A mismatch found in a file offered for import: what was checked and what was expected.</summary>
    public class ImportCheckItem
    {
        public string Name { get; set; }
        public string Expected { get; set; }

        public ImportCheckItem(string name, string expected)
        {
            Name = name;
            Expected = expected;
        }

        public override string ToString()
        {
            return Name + ": ожидается " + Expected;
        }
    }
}
