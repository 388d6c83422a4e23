using System.Text.RegularExpressions;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class CalcedUni2
    {
        /// <summary>Each PREV(path) of the expression as the number of the previous period's document (getPrevValue; 0 without the form).</summary>
        string replacePrev(string expr, Prepared res)
        {
            return Regex.Replace(expr, @"\bPREV\(([^()]*)\)", m =>
            {
                res.D.Add(proc == null ? 0 : proc.getPrevValue(m.Groups[1].Value));
                return "d[" + (res.D.Count - 1) + "]";
            });
        }
    }
}
