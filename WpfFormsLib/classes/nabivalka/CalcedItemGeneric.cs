using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka
{
    /// <summary>
    /// The layout formula of a calculated field (TextBox1 formula="…"): numbers, + - * / ( ),
    /// comparisons and sum(path), the sum of the fields the path names. A path is segments split
    /// by "\": panels (TagName or Id, at any depth), then the field (Id or TagName), under root.
    /// </summary>
    public class CalcedItemGeneric
    {
        protected readonly IEditableAtrib target;
        protected readonly FrameworkElement root;
        protected readonly FormProcGeneric proc;

        public CalcedItemGeneric(IEditableAtrib target, FrameworkElement root, FormProcGeneric proc)
        {
            this.target = target;
            this.root = root;
            this.proc = proc;
        }

        /// <summary>The formula's value as the field's text; a comparison gives "1" or "0".</summary>
        public string calc()
        {
            return calcExpr(((TextBox1)target).Formula);
        }

        /// <summary>The value of a formula of this kind; comments /*…*/ are left out.</summary>
        public string calcExpr(string formula)
        {
            string expr = Regex.Replace(Regex.Replace(formula, @"/\*.*?\*/", ""), @"sum\(([^)]*)\)",
                m => "(" + sum(m.Groups[1].Value.Trim()).ToString(CultureInfo.InvariantCulture) + ")");
            object v = new DataTable().Compute(expr.Replace("==", "=").Replace("!=", "<>"), "");
            if (v is bool b) return b ? "1" : "0";
            return FormProcGeneric.getStringFromDouble(Convert.ToDouble(v, CultureInfo.InvariantCulture));
        }

        /// <summary>The root a path starts from; root itself by default.</summary>
        protected virtual FrameworkElement getRootOfPath(string path)
        {
            return root;
        }

        double sum(string path)
        {
            string[] segs = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            List<PanelMul> panels = proc.getPanelsUnder(getRootOfPath(path));
            for (int i = 0; i < segs.Length - 1; i++)
                panels = panels.Where(p => p.TagName == segs[i] || p.Id == segs[i])
                    .SelectMany(p => new[] { p }.Concat(p.getAllPanels())).ToList();
            string last = segs.Length == 0 ? "" : segs[segs.Length - 1];
            return panels.SelectMany(p => p.getOwnAtribs()).Distinct().OfType<TextBox1>()
                .Where(t => (t.Id == last || t.TagName == last) && t.IsDouble && !(t.Blocked))
                .Sum(t => t.getDouble());
        }
    }

    /// <summary>A formula whose path starting with "\" is read from the whole form (its pages), the others from root.</summary>
    public class CalcedItem3 : CalcedItemGeneric
    {
        readonly TabControl tab;

        public CalcedItem3(IEditableAtrib target, FrameworkElement root, FormProcGeneric proc, TabControl tab)
            : base(target, root, proc)
        {
            this.tab = tab;
        }

        protected override FrameworkElement getRootOfPath(string path)
        {
            return path.StartsWith("\\") ? tab : base.getRootOfPath(path);
        }
    }
}
