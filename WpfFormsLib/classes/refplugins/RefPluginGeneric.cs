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

        /// <summary>The RefText names a plugin ("custom:&lt;class name&gt;").</summary>
        public static bool isPlugin(string refText)
        {
            return refText != null && refText.StartsWith(PREFIX);
        }

        /// <summary>
        /// The plugin a RefText names, by its short class name in the engine's or the form's assembly
        /// (the RefText's first word; the words after it are what the plugin reads of its button,
        /// e.g. "author"); null for another RefText.
        /// </summary>
        public static RefPluginGeneric create(string refText, FormProcGeneric proc)
        {
            if (refText == null || !refText.StartsWith(PREFIX)) return null;
            string name = refText.Substring(PREFIX.Length).Trim().Split(' ')[0];
            Type t = proc.findClass(name, typeof(RefPluginGeneric));
            if (t == null) throw new InvalidOperationException("Не найден справочник " + name);
            return (RefPluginGeneric)Activator.CreateInstance(t);
        }
    }

    /// <summary>The abonent's separate subdivisions (Abonent.ObosobList): KPP, then name, which goes into the field НаимОП of the field's panel.</summary>
    public class RefPluginObosobSimple : RefPluginGeneric
    {
        public const string TAG_NAME = "НаимОП";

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

        public override void afterAll(TextBox1 tbTarget)
        {
            PanelMul p = CommonWpfLib.utils.CommonHelper.getFirstParentByType(tbTarget, typeof(PanelMul)) as PanelMul;
            if (p != null && sarrProcessed.Length > 0) p.setValueToTextBoxByTagName(TAG_NAME, sarrProcessed[0]);
        }
    }
}
