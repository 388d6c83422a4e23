/*
 * Extends the 0.8 form as version 0.9 with a section whose id is tab61. loadReferences stores that
 * section in razdel61, so it must run before endInfo or xmlLoadFromDoc, which both use it. Loading
 * rebuilds the section from F4DOGOV nodes, and saving writes it before the base end info. The
 * address helpers map an address onto the ids a1 to a9 and clear them again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fss
{
    /**
     * форма заполнения 4фсс для 2016
     */
    public class form_4fss09 : form_4fss08
    {

        PanelMul razdel61;

        protected override void loadReferences()
        {
            base.loadReferences();
            PanelMul[] razdels = getRazdelsById("tab61");
            // Only the first section returned for tab61 is kept.
            razdel61 = razdels[0];
        }


        public override void endInfo(XmlTextWriter w)
        {
            // An excluded section writes no tags.
            if (!razdel61.Excluded)
            {
                processTags(w, razdel61.Child as FrameworkElement);
            }
            base.endInfo(w);

        }

        public override void processTags(XmlTextWriter w, UIElement ui)
        {
            base.processTags(w, ui);
        }

        public override void init(XmlDocument doc)
        {
            base.init(doc);
        }

        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            // Base loading runs first, then the section's template panel is emptied and rebuilt
            // from the document.
            base.xmlLoadFromDoc(doc);
            string nodeName = "F4DOGOV";
            var plm = razdel61.findPanelByTagName(nodeName);
            plm.clearTextBoxes();
            string xpath = "a:" + nodeName;
            // Selects F4DOGOV children of the root element using the "a" prefix from nsm.
            var nl = doc.DocumentElement.SelectNodes(xpath, nsm);
            if (nl.Count > 0)
            {
                var l1 = xmlClonePanelsFromNodesList(plm, nl);
                // Cloned panels pair with nodes by index, so panel i gets the values of node i.
                for (int i = 0; i < l1.Count; i++)
                {
                    setValuesToPanelWithStates(l1[i], nl[i]);
                }
                // The section is included only when at least one node exists. Otherwise its
                // Excluded state is left as it was.
                razdel61.Excluded = false;
            }
        }

        protected override string getVersion()
        {
           return "0.9";
        }

        public override void setAddressToFields(AddrItem a, PanelMul panPar)
        {
            
            // Each address part reaches its id only through setIfExist, keyed by the panel's inner
            // attributes.
            var q = panPar.getAllInnerAtribsAsMap();
            setIfExist(q, "a3", a.City);
            setIfExist(q, "a5",  a.District);
            setIfExist(q, "a1", a.Index);
            setIfExist(q, "a6", a.Street);
            setIfExist(q, "a7", a.Home);
            setIfExist(q, "a8", a.Korpus);
            setIfExist(q, "a9", a.Flat);
            setIfExist(q, "a2", a.KodReg);

        }



        public override void clearMultyFields(System.Windows.Controls.Button b, PanelNabivalka nabi, TextBox1 t)
        {
            // Only a RefButton clears the address ids on the first page.
            if(b is WpfFormsLib.classes.fake.boxes.RefButton)
            {
                setCustomValuesToForm(this.pageFirst, "a3", "");
                setCustomValuesToForm(this.pageFirst, "a5", "");
                setCustomValuesToForm(this.pageFirst, "a1", "");
                setCustomValuesToForm(this.pageFirst, "a6", "");
                setCustomValuesToForm(this.pageFirst, "a7", "");
                setCustomValuesToForm(this.pageFirst, "a8", "");
                setCustomValuesToForm(this.pageFirst, "a9", "");
                setCustomValuesToForm(this.pageFirst, "a2", "");
            }
          
        }

       
    }
}
