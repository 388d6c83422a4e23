using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    public partial class PanelMul
    {
        /// <summary>
        /// What a path of TagNames leads to from this panel: the panels ("Подписант/ФИО", each step
        /// through the panels without a TagName; ".." a panel out), or, for a path ending in "@name",
        /// the first field of that TagName in them; the form's scripts set their fields.
        /// </summary>
        public object getElementByXpath(string path, FormProcGeneric proc)
        {
            List<PanelMul> cur = new List<PanelMul> { this };
            foreach (string s in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (s.StartsWith("@"))
                    return cur.SelectMany(p => p.getAllAtribs1()).FirstOrDefault(a => a.TagName == s.Substring(1));
                cur = s == ".." ? cur.Select(p => p.ParentPanel).Where(p => p != null).ToList()
                    : cur.SelectMany(p => p.getTaggedPanels()).Where(p => p.TagName == s).ToList();
            }
            return cur;
        }

        /// <summary>The nested panels with a TagName, those inside panels without one included.</summary>
        List<PanelMul> getTaggedPanels()
        {
            List<PanelMul> res = new List<PanelMul>();
            foreach (PanelMul p in getPanels())
                if (string.IsNullOrEmpty(p.TagName)) res.AddRange(p.getTaggedPanels());
                else res.Add(p);
            return res;
        }
    }
}
