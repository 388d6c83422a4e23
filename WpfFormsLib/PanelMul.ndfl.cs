using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    public partial class PanelMul
    {
        /// <summary>The panel shows the element: its values, as many copies of its repeated nested panels as it has, its switches.</summary>
        public void initFromPanelLight(PanelLight light, FormProcGeneric proc)
        {
            proc2018_hierar.fillPanelMul(proc, this, light, null);
        }

        /// <summary>A new element made from the panel's layout, holding what the panel shows.</summary>
        public PanelLight getPanelLight(FormProcGeneric proc)
        {
            PanelLight light = new PanelLight(proc);
            light.loadStructureCuTemplate(Fake.Node);
            proc2018_hierar.readPanelMul(this, light);
            return light;
        }

        /// <summary>
        /// The field a link of TagNames ending in "@name" names: each step the panels of its tag
        /// under those of the step before ("tag[n]": the n-th of them, from 1), then the field of
        /// that TagName in the first one's element; null when there is none.
        /// </summary>
        object findFieldByLink(string[] segs)
        {
            List<PanelMul> cur = new List<PanelMul> { this };
            for (int i = 0; i < segs.Length - 1; i++)
            {
                string tag = segs[i];
                int n = 0, b = tag.IndexOf('[');
                if (b > 0 && int.TryParse(tag.Substring(b + 1).TrimEnd(']'), out n)) tag = tag.Substring(0, b);
                cur = cur.SelectMany(p => p.findPanelsByTagName(tag)).ToList();
                if (n > 0) cur = cur.Skip(n - 1).Take(1).ToList();
            }
            string name = segs[segs.Length - 1].Substring(1);
            return cur.SelectMany(p => p.getElementAtribs()).FirstOrDefault(a => a.TagName == name);
        }
    }
}
