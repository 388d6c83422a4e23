using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka
{
    /// <summary>What a calc item evaluates: the field's formula (its value) or a check of it (addCheck; an error when false).</summary>
    public enum CalcType
    {
        Value,
        Formula
    }

    /// <summary>
    /// The layout formula of a calculated field (TextBox1 formula="…") or one of its checks, in the
    /// language of FormulaExpr. A path is segments split by "\": panels (TagName or Id, at any
    /// depth), then the field (Id or TagName), under root.
    /// </summary>
    public class CalcedItemGeneric
    {
        /// <summary>Starts the comment of a check whose error is a warning: /*==!WARN!text==*/.</summary>
        const string WARN = "!WARN!";

        protected readonly IEditableAtrib target;
        protected readonly FrameworkElement root;
        protected readonly FormProcGeneric proc;

        public CalcedItemGeneric(IEditableAtrib target, FrameworkElement root, FormProcGeneric proc)
        {
            this.target = target;
            this.root = root;
            this.proc = proc;
            TextBox1 tb = target as TextBox1;
            if (tb != null) Formula = tb.Formula;
        }

        /// <summary>The formula the item evaluates: the field's, or after init(CalcType.Formula, i) its i-th check.</summary>
        public string Formula { get; set; }

        /// <summary>Makes the item evaluate the field's formula (Value) or its index-th check (Formula).</summary>
        public void init(CalcType type, int index)
        {
            TextBox1 tb = (TextBox1)target;
            Formula = type == CalcType.Formula ? tb.checkList[index] : tb.Formula;
        }

        /// <summary>The formula as it is evaluated; Formula by default.</summary>
        protected virtual string getFormula1()
        {
            return Formula;
        }

        /// <summary>The formula's value as the field's text; a comparison gives "1" or "0".</summary>
        public virtual string calc()
        {
            return calcExpr(getFormula1());
        }

        /// <summary>Puts the formula's value into the field while it is calculated (AC).</summary>
        public void putValue()
        {
            ((TextBox1)target).setTextIfAC(calc());
        }

        /// <summary>The value of a formula of this kind as a field's text.</summary>
        public string calcExpr(string formula)
        {
            return FormulaExpr.toText(eval(formula));
        }

        object eval(string formula)
        {
            return FormulaExpr.eval(formula, sum, textOfPath, target == null ? "" : target.getText());
        }

        /// <summary>
        /// The error, leading to the field, when the check formula gives false: the formula's comment
        /// /*==text==*/, a warning when the text starts with !WARN!; null when the check holds.
        /// </summary>
        public ErrorItem getCheckError()
        {
            string f = getFormula1();
            if (FormulaExpr.isTrue(eval(f))) return null;
            Match m = Regex.Match(f, @"/\*==(.*?)==\*/", RegexOptions.Singleline);
            string text = m.Success ? m.Groups[1].Value.Trim() : "Не выполнено условие " + f;
            bool warn = text.StartsWith(WARN);
            ErrorItem e = ErrorItem.create(target, warn ? text.Substring(WARN.Length) : text);
            e.Level = warn ? ErrorItem.LVL_WARN : ErrorItem.LVL_ERROR;
            return e;
        }

        /// <summary>The root a path starts from; root itself by default.</summary>
        protected virtual FrameworkElement getRootOfPath(string path)
        {
            return root;
        }

        /// <summary>The text fields the path names under the element.</summary>
        protected List<TextBox1> getFieldsOfPath(FrameworkElement from, string path)
        {
            string[] segs = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            List<PanelMul> panels = proc.getPanelsUnder(from);
            for (int i = 0; i < segs.Length - 1; i++)
                panels = panels.Where(p => p.TagName == segs[i] || p.Id == segs[i])
                    .SelectMany(p => new[] { p }.Concat(p.getAllPanels())).ToList();
            string last = segs.Length == 0 ? "" : segs[segs.Length - 1];
            return panels.SelectMany(p => p.getOwnAtribs()).Distinct().OfType<TextBox1>()
                .Where(t => t.Id == last || t.TagName == last).ToList();
        }

        /// <summary>The text fields the path names, from getRootOfPath.</summary>
        protected virtual List<TextBox1> getFieldsOfPath(string path)
        {
            return getFieldsOfPath(getRootOfPath(path), path);
        }

        /// <summary>sum(path): the sum of the numbers in the fields the path names; a disabled field does not count.</summary>
        protected virtual double sum(string path)
        {
            return getFieldsOfPath(path).Where(t => t.IsDouble && !t.Blocked).Sum(t => t.getDouble());
        }

        /// <summary>[path]: the text of the first field the path names; "" when there is none.</summary>
        protected virtual string textOfPath(string path)
        {
            TextBox1 tb = getFieldsOfPath(path).FirstOrDefault();
            return tb == null ? "" : tb.getText();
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
