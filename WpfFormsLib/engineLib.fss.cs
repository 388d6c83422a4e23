using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib
{
    /// <summary>The program's version and conditions given as text.</summary>
    public static partial class engineLib
    {
        /// <summary>The program's version, as the files it writes name it.</summary>
        public static string VerProg
        {
            get { return typeof(engineLib).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>Whether a condition of numbers holds, e.g. "120 >= 45" (FormulaExpr, without fields).</summary>
        public static bool calcBool(string exp)
        {
            return FormulaExpr.isTrue(FormulaExpr.eval(exp, null, null, ""));
        }
    }
}
