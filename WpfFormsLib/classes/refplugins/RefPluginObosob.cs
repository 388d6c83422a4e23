using System.Collections.Generic;
using WpfFormsLib.classes;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    /// <summary>
    /// The organisation itself (its KPP and name), then its separate subdivisions: the chosen KPP
    /// goes into the field; a subdivision's makes the head file in its place
    /// (proc2018_generic.isHeadInsteadObosobka).
    /// </summary>
    public class RefPluginObosob : RefPluginObosobSimple
    {
        public override List<string[]> getList(FormProcGeneric proc)
        {
            List<string[]> res = base.getList(proc);
            Abonent a = proc.getAbn();
            res.Insert(0, new[] { a.Kpp, a.NaimOrg });
            return res;
        }
    }
}
