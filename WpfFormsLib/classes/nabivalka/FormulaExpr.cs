using System;
using System.Globalization;
using System.Text.RegularExpressions;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka
{
    /// <summary>
    /// The language of the layout's formulas and checks: numbers, texts in quotes, true and false,
    /// VALUE (the field's own text), [path] (the text of the field the path names), sum(path) (the
    /// sum of the numbers of the fields it names), + - * / ( ), comparisons == != &lt; &lt;= &gt; &gt;=,
    /// ! &amp;&amp; || and cond ? a : b; comments /*…*/ are left out. A field's text that is a
    /// number is that number; an empty text counts as 0 where a number is wanted, so '' == 0 holds.
    /// Without fields (null sum and field) paths and sums are errors.
    /// </summary>
    public class FormulaExpr
    {
        readonly string s;
        int pos;
        readonly Func<string, double> sum;
        readonly Func<string, string> field;
        readonly string value;

        FormulaExpr(string s, Func<string, double> sum, Func<string, string> field, string value)
        {
            this.s = s;
            this.sum = sum;
            this.field = field;
            this.value = value;
        }

        /// <summary>
        /// The formula's value: a number (double), a text or a bool. sum gives sum(path), field the
        /// text of [path], value is VALUE.
        /// </summary>
        public static object eval(string formula, Func<string, double> sum, Func<string, string> field, string value)
        {
            FormulaExpr e = new FormulaExpr(Regex.Replace(formula ?? "", @"/\*.*?\*/", "", RegexOptions.Singleline), sum, field, value);
            object v = e.ternary();
            e.skipSpaces();
            if (e.pos < e.s.Length) throw e.error();
            return v;
        }

        /// <summary>A value as a field's text: a bool as "1" or "0", no number as "".</summary>
        public static string toText(object v)
        {
            if (v is bool b) return b ? "1" : "0";
            if (v is double d) return double.IsNaN(d) || double.IsInfinity(d) ? "" : FormProcGeneric.getStringFromDouble(d);
            return (string)v;
        }

        /// <summary>A bool itself, a number other than 0, a text other than "".</summary>
        public static bool isTrue(object v)
        {
            if (v is bool b) return b;
            if (v is double d) return d != 0 && !double.IsNaN(d);
            return !string.IsNullOrEmpty((string)v);
        }

        /// <summary>A field's text as a value: its number when it holds one, else the trimmed text.</summary>
        public static object ofText(string text)
        {
            text = (text ?? "").Trim();
            double d;
            if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            return text;
        }

        static double toNumber(object v)
        {
            if (v is bool b) return b ? 1 : 0;
            if (v is double d) return d;
            if ((string)v == "") return 0;
            object n = ofText((string)v);
            return n is double x ? x : double.NaN;
        }

        static bool compare(object l, object r, string op)
        {
            int c;
            if (l is string ls && r is string rs) c = string.CompareOrdinal(ls, rs);
            else
            {
                double a = toNumber(l), b = toNumber(r);
                if (double.IsNaN(a) || double.IsNaN(b)) return op == "!=";
                c = a.CompareTo(b);
            }
            switch (op)
            {
                case "==": return c == 0;
                case "!=": return c != 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                default: return c >= 0;
            }
        }

        FormatException error()
        {
            return new FormatException("Ошибка в формуле в позиции " + (pos + 1) + ": " + s);
        }

        void skipSpaces()
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        /// <summary>Takes the token when the text goes on with it.</summary>
        bool eat(string token)
        {
            skipSpaces();
            if (string.CompareOrdinal(s, pos, token, 0, token.Length) != 0) return false;
            pos += token.Length;
            return true;
        }

        /// <summary>The first of the tokens the text goes on with, taken; null when none.</summary>
        string eatAny(params string[] tokens)
        {
            foreach (string t in tokens)
                if (eat(t)) return t;
            return null;
        }

        /// <summary>The text up to the closing character, taken with it.</summary>
        string readUntil(char close)
        {
            int end = s.IndexOf(close, pos);
            if (end < 0) throw error();
            string res = s.Substring(pos, end - pos);
            pos = end + 1;
            return res;
        }

        object ternary()
        {
            object c = or();
            if (!eat("?")) return c;
            object a = ternary();
            if (!eat(":")) throw error();
            object b = ternary();
            return isTrue(c) ? a : b;
        }

        object or()
        {
            object l = and();
            while (eat("||"))
            {
                object r = and();
                l = isTrue(l) || isTrue(r);
            }
            return l;
        }

        object and()
        {
            object l = comparison();
            while (eat("&&"))
            {
                object r = comparison();
                l = isTrue(l) && isTrue(r);
            }
            return l;
        }

        object comparison()
        {
            object l = additive();
            string op = eatAny("==", "!=", "<=", ">=", "<", ">");
            return op == null ? l : compare(l, additive(), op);
        }

        object additive()
        {
            object l = multiplicative();
            for (string op = eatAny("+", "-"); op != null; op = eatAny("+", "-"))
            {
                double r = toNumber(multiplicative());
                l = op == "+" ? toNumber(l) + r : toNumber(l) - r;
            }
            return l;
        }

        object multiplicative()
        {
            object l = unary();
            for (string op = eatAny("*", "/"); op != null; op = eatAny("*", "/"))
            {
                double r = toNumber(unary());
                l = op == "*" ? toNumber(l) * r : toNumber(l) / r;
            }
            return l;
        }

        object unary()
        {
            if (eat("!")) return !isTrue(unary());
            if (eat("-")) return -toNumber(unary());
            return primary();
        }

        object primary()
        {
            skipSpaces();
            if (pos >= s.Length) throw error();
            char c = s[pos];
            if (eat("("))
            {
                object v = ternary();
                if (!eat(")")) throw error();
                return v;
            }
            if (c == '\'' || c == '"')
            {
                pos++;
                return readUntil(c);
            }
            if (field != null && eat("[")) return ofText(field(readUntil(']').Trim()));
            if (char.IsDigit(c) || c == '.')
            {
                int start = pos;
                while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.')) pos++;
                return double.Parse(s.Substring(start, pos - start), CultureInfo.InvariantCulture);
            }
            if (eat("VALUE")) return ofText(value);
            if (eat("true")) return true;
            if (eat("false")) return false;
            if (sum != null && eat("sum(")) return sum(readUntil(')').Trim());
            throw error();
        }
    }
}
