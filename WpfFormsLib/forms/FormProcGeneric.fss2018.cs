using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using WpfFormsLib.classes.fake.boxes;

namespace WpfFormsLib.forms
{
    public abstract partial class FormProcGeneric
    {
        /// <summary>The RefText of a RefButton that runs the form's methods: "method:&lt;name&gt; [&lt;name of the clear method&gt;]".</summary>
        public const string REF_METHOD = "method:";

        /// <summary>
        /// A RefButton whose RefText names the form's methods (REF_METHOD): runs the form's public
        /// method of the first name on a click, of the second on the button's clear button (clear),
        /// with the button when the method takes one. False for another button.
        /// </summary>
        protected bool callButtonMethod(Button b, bool clear)
        {
            RefButton rb = b as RefButton;
            if (rb == null || rb.RefText == null || !rb.RefText.StartsWith(REF_METHOD)) return false;
            string[] names = rb.RefText.Substring(REF_METHOD.Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int i = clear ? 1 : 0;
            if (i >= names.Length) return true;
            MethodInfo m = GetType().GetMethods().FirstOrDefault(x => x.Name == names[i] && (x.GetParameters().Length == 0
                || x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(b)));
            if (m == null) throw new InvalidOperationException("У формы нет метода " + names[i] + " кнопки " + rb.Id);
            try
            {
                m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { b });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            return true;
        }

        /// <summary>
        /// A RefButton with this RefText has a clear button where something clears what it filled:
        /// the clear method a method button names (callButtonMethod), else the form's own
        /// clearMultyFields.
        /// </summary>
        public virtual bool isRefButtonClearable(string refText)
        {
            if (refText != null && refText.StartsWith(REF_METHOD)) return refText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length > 1;
            return GetType().GetMethod(nameof(clearMultyFields)).DeclaringType.Assembly != typeof(FormProcGeneric).Assembly;
        }
    }
}
