using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    /// <summary>
    /// A reference list made by code: a field whose layout RefText is "custom:&lt;class name&gt;"
    /// shows its rows (WinRefSelectExt); the chosen row's first column goes into the field, the
    /// others into sarrProcessed, then afterAll runs.
    /// </summary>
    public abstract partial class RefPluginGeneric
    {
        public const string PREFIX = "custom:";

        /// <summary>The chosen row's columns after the first.</summary>
        public string[] sarrProcessed;

        public abstract string[] getHeaders();

        public abstract List<string[]> getList(FormProcGeneric proc);

        /// <summary>Runs after the chosen row's first column has been put into the field.</summary>
        public virtual void afterAll(TextBox1 tbTarget)
        {
        }

        /// <summary>The plugin a RefText names, by its short class name in the engine's or the form's assembly; null for another RefText.</summary>
        public static RefPluginGeneric create(string refText, FormProcGeneric proc)
        {
            if (refText == null || !refText.StartsWith(PREFIX)) return null;
            string name = refText.Substring(PREFIX.Length).Trim();
            Type t = proc.findClass(name, typeof(RefPluginGeneric));
            if (t == null) throw new InvalidOperationException("Не найден справочник " + name);
            return (RefPluginGeneric)Activator.CreateInstance(t);
        }
    }

    /// <summary>The abonent's separate subdivisions (Abonent.ObosobList): KPP, then name.</summary>
    public class RefPluginObosobSimple : RefPluginGeneric
    {
        /// <summary>The tax form the list is shown for; null for another form.</summary>
        protected generic_nbo procNbo;

        public override string[] getHeaders()
        {
            return new[] { "КПП", "Наименование" };
        }

        public override List<string[]> getList(FormProcGeneric proc)
        {
            procNbo = proc as generic_nbo;
            string list = proc.getAbn().ObosobList ?? "";
            return list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => FormProcGeneric.splitReferenceLine(s.Trim())).ToList();
        }
    }
}
