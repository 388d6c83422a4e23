using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    public partial class PanelMul
    {
        /// <summary>The panels a path of TagNames ("Подписант/ФИО") leads to from this panel, each step through the panels without a TagName; the form's scripts set their fields.</summary>
        public List<PanelMul> getElementByXpath(string path, FormProcGeneric proc)
        {
            List<PanelMul> cur = new List<PanelMul> { this };
            foreach (string s in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                cur = cur.SelectMany(p => p.getTaggedPanels()).Where(p => p.TagName == s).ToList();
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
