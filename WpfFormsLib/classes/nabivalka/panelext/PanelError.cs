using System;
using System.Collections.Generic;
using System.Text;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>The level of a finding of a 2018 form's check.</summary>
    public enum ErrorType
    {
        ERROR,
        WARNING,
        warning,
        Предупреждение
    }

    /// <summary>
    /// One finding of a 2018 form's check: its text, level and the razdel (and value) it leads to.
    /// </summary>
    public partial class PanelError
    {
        public PanelError()
        {
            ErrType = ErrorType.ERROR;
        }

        public PanelError(string text, PanelLight razdel) : this()
        {
            Text = text;
            Light = razdel;
        }

        public string Text { get; set; }
        public ErrorType ErrType { get; set; }
        /// <summary>The element the finding leads to.</summary>
        public PanelLight Light { get; set; }
        /// <summary>The value the finding leads to; null for a whole element.</summary>
        public PanelAtrib Atrib { get; set; }

        string razdelName;

        /// <summary>The name of the razdel the finding leads to (unless the form names it).</summary>
        public string RazdelName
        {
            get
            {
                PanelHierar h = Light == null ? null : Light.ParentHierar;
                return razdelName ?? (h == null ? null : h.DisplayName ?? h.TagName);
            }
            set { razdelName = value; }
        }

        public bool IsError
        {
            get { return ErrType == ErrorType.ERROR; }
        }

        /// <summary>Adds an object's name (a value or an element, which the finding then leads to) and a text to the finding's text.</summary>
        public void addObjects(object obj, string text)
        {
            StringBuilder sb = new StringBuilder(Text ?? "");
            append(sb, obj);
            append(sb, text);
            Text = sb.ToString();
        }

        void append(StringBuilder sb, object o)
        {
            if (o == null) return;
            if (sb.Length > 0) sb.Append(' ');
            if (o is PanelAtrib a)
            {
                if (Atrib == null) Atrib = a;
                if (Light == null) Light = a.Parent;
                sb.Append('"').Append(a.getName()).Append('"');
            }
            else if (o is PanelLight p)
            {
                if (Light == null || Atrib == null) Light = p;
                sb.Append('"').Append(string.IsNullOrEmpty(p.Descr) ? p.TagName : p.Descr).Append('"');
            }
            else
                sb.Append(o);
        }

        public void setErrorTypeAsError(bool isError)
        {
            ErrType = isError ? ErrorType.ERROR : ErrorType.WARNING;
        }

        /// <summary>A finding of the razdel from parts: texts, and values and elements named in it (the first value is the one it leads to).</summary>
        public static PanelError createForTreeView(PanelLight razdel, params object[] parts)
        {
            PanelError e = new PanelError { Light = razdel };
            foreach (object o in parts) e.addObjects(o, null);
            return e;
        }

        public override string ToString()
        {
            string r = RazdelName;
            return (IsError ? "Ошибка: " : "Предупреждение: ") + (string.IsNullOrEmpty(r) ? "" : "[" + r + "] ") + Text;
        }
    }

    /// <summary>Names a check method of a form by the code of the rule it checks (a template's check="code").</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CodeInnerAttribute : Attribute
    {
        public CodeInnerAttribute(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }
}
