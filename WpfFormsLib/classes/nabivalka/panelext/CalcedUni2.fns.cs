using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class CalcedUni2
    {
        /// <summary>The value a path of the formula language ("[@#id]", "[..\@name]") leads to from the value a (else from the element p); null, with err, when there is none.</summary>
        public static PanelAtrib getAtrib(string path, PanelAtrib a, proc2018_hierar proc, PanelLight p, out PanelError err)
        {
            string s = path.Trim();
            if (s.StartsWith("[") && s.EndsWith("]")) s = s.Substring(1, s.Length - 2);
            PanelLight from = a != null && a.Parent != null ? a.Parent : p;
            PanelAtrib res = new CalcedUni2(proc).getAtrib(from, s);
            err = res == null ? PanelError.createForTreeView(from, "Нет поля", s) : null;
            return res;
        }
    }
}
