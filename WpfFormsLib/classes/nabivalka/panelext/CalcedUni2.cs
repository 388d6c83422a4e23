using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>
    /// The formulas and check expressions of a 2018 form: C# expressions in which "[path]" is a
    /// value of the form (a path of PanelLight.findAtribByXpath from the value's element, "\" or
    /// "/" separated, ".." a step out, "@name" or "@#id"; from the root element when it starts with
    /// "/"), PREV(path) a number of the previous period's document (proc2018_generic.getPrevValue)
    /// and VALUE the value itself. A value whose restriction makes it a number is a double
    /// (empty: 0), any other a string. The expressions of one pass are compiled together with the
    /// framework's C# compiler; comments /*…*/ are left out.
    /// </summary>
    public partial class CalcedUni2
    {
        readonly proc2018_generic proc;
        static readonly Dictionary<string, MethodInfo[]> compiled = new Dictionary<string, MethodInfo[]>();

        /// <summary>The formulas of the form; with none (a form that is not a 2018 one), of its elements alone, "/" leading from an element's top element.</summary>
        public CalcedUni2(proc2018_generic proc)
        {
            this.proc = proc;
        }

        /// <summary>An expression ready to be evaluated: its C# text over d[] and s[], and their values.</summary>
        public class Prepared
        {
            public string Expr;
            public List<double> D = new List<double>();
            public List<string> S = new List<string>();
            /// <summary>The values it reads that are not calculated yet.</summary>
            public List<PanelAtrib> Waits = new List<PanelAtrib>();
            /// <summary>The path that leads to no value; null when all are found.</summary>
            public string Missing;
        }

        /// <summary>Why an expression gave no value (it does not compile, or it failed).</summary>
        public class FormulaError
        {
            public string Message;

            public override string ToString()
            {
                return Message;
            }
        }

        /// <summary>The value a path leads to from the element.</summary>
        public PanelAtrib getAtrib(PanelLight from, string path)
        {
            string p = path.Trim();
            if (p.StartsWith("/") || p.StartsWith("\\"))
            {
                if (proc != null) from = proc.hierarMain.Light;
                else while (from.getParentLight() != null) from = from.getParentLight();
                p = p.Substring(1);
                int first = p.IndexOfAny(new[] { '/', '\\' });
                string head = first < 0 ? p : p.Substring(0, first);
                if (head == from.TagName) p = first < 0 ? "" : p.Substring(first + 1);
            }
            return from.findAtribByXpath(p);
        }

        /// <summary>The formula with its values in place for the value target.</summary>
        public Prepared prepare(string formula, PanelAtrib target)
        {
            Prepared res = new Prepared();
            string expr = Regex.Replace(formula, @"/\*.*?\*/", "", RegexOptions.Singleline);
            expr = Regex.Replace(expr, @"\[([^\[\]]+)\]", m =>
            {
                PanelAtrib a = getAtrib(target.Parent, m.Groups[1].Value);
                if (a == null)
                {
                    if (res.Missing == null) res.Missing = m.Groups[1].Value;
                    return "0";
                }
                if (!a.Calced && a != target) res.Waits.Add(a);
                return put(res, a);
            });
            expr = replacePrev(expr, res);
            expr = Regex.Replace(expr, @"\bVALUE\b", m => put(res, target));
            res.Expr = expr;
            return res;
        }

        static string put(Prepared res, PanelAtrib a)
        {
            if (a.isDigitType1())
            {
                res.D.Add(a.getDouble());
                return "d[" + (res.D.Count - 1) + "]";
            }
            res.S.Add(a.Value ?? "");
            return "s[" + (res.S.Count - 1) + "]";
        }

        /// <summary>The values of the expressions (double, bool, string, or FormulaError), compiled in one go.</summary>
        public object[] evaluate(List<Prepared> list)
        {
            object[] res = new object[list.Count];
            if (list.Count == 0) return res;
            List<string> exprs = list.Select(p => p.Expr).ToList();
            MethodInfo[] methods = compile(exprs, res);
            for (int i = 0; i < list.Count; i++)
            {
                if (res[i] != null) continue;
                try
                {
                    res[i] = methods[i].Invoke(Activator.CreateInstance(methods[i].DeclaringType), new object[] { list[i].D.ToArray(), list[i].S.ToArray() });
                }
                catch (TargetInvocationException ex)
                {
                    res[i] = new FormulaError { Message = "Ошибка при вычислении " + list[i].Expr + ": " + ex.InnerException.Message };
                }
            }
            return res;
        }

        /// <summary>
        /// A method for each expression, compiled in a class that also holds the form's functions
        /// (getExtraFunctionsForEvaluator2018, instance or static methods); one that does not
        /// compile gets its FormulaError in errors instead.
        /// </summary>
        MethodInfo[] compile(List<string> exprs, object[] errors)
        {
            string extra = proc == null ? "" : proc.getExtraFunctionsForEvaluator2018() ?? "";
            StringBuilder src = new StringBuilder();
            src.Append("using System;\nusing System.Linq;\npublic class Formulas2018 {\n").Append(extra.Replace("\r", " ").Replace("\n", " ")).Append('\n');
            const int header = 5;
            for (int i = 0; i < exprs.Count; i++)
                src.Append("public object E").Append(i).Append("(double[] d, string[] s) { return (object)(")
                    .Append(errors[i] == null ? exprs[i].Replace("\r", " ").Replace("\n", " ") : "null").Append("); }\n");
            src.Append("}\n");
            string key = src.ToString();
            MethodInfo[] res;
            lock (compiled)
                if (compiled.TryGetValue(key, out res)) return res;
            CompilerParameters cp = new CompilerParameters { GenerateInMemory = true };
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Core.dll");
            CompilerResults r;
            using (CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp"))
                r = provider.CompileAssemblyFromSource(cp, key);
            List<CompilerError> errs = r.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
            if (errs.Count > 0)
            {
                bool found = false;
                foreach (CompilerError e in errs)
                {
                    int i = e.Line - header;
                    if (i < 0 || i >= exprs.Count) continue;
                    errors[i] = new FormulaError { Message = "Ошибка в формуле " + exprs[i] + ": " + e.ErrorText };
                    found = true;
                }
                if (!found) throw new InvalidOperationException("Не компилируются функции формул: " + errs[0].ErrorText);
                return compile(exprs, errors);
            }
            Type t = r.CompiledAssembly.GetType("Formulas2018");
            res = Enumerable.Range(0, exprs.Count).Select(i => t.GetMethod("E" + i)).ToArray();
            lock (compiled) compiled[key] = res;
            return res;
        }

        /// <summary>A formula's value as a value's text: a number with a point, a condition 1 or 0.</summary>
        public static string toText(object v)
        {
            if (v == null || v is FormulaError) return "";
            if (v is bool b) return b ? "1" : "0";
            if (v is double || v is int || v is long || v is decimal)
                return FormProcGeneric.getStringFromDouble(Convert.ToDouble(v, CultureInfo.InvariantCulture));
            return v.ToString();
        }

        /// <summary>The text a check names in its comment /*==…==*/; "!WARN!" at its start makes it a warning. Null when there is none.</summary>
        public static string getCheckDescr(string formula, out bool isWarn)
        {
            isWarn = false;
            Match m = Regex.Match(formula ?? "", @"/\*==(.*?)==\*/", RegexOptions.Singleline);
            if (!m.Success) return null;
            string s = m.Groups[1].Value.Trim();
            if (s.StartsWith("!WARN!"))
            {
                isWarn = true;
                s = s.Substring(6).Trim();
            }
            return s;
        }
    }
}
