/*
 * Keeps the tree labels in step with the data by rewriting each section's display text as a short
 * name. This runs after calc, after loading XML, and after adding or copying a section. For each
 * tree item from index 1 on, the surname, name and patronimic attributes of its panel are read
 * into SpravkaInfo. getFioForTitul then turns them into "Surname N. P.", or the item shows a
 * placeholder when all of them are blank.
 */
using System;
using System.Collections.Generic;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using System.Windows.Controls;
using System.Xml;
using CommonLib.util;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fss
{
    class fssNoticeTerminationRequest : proc2018_hierar
    {
        public fssNoticeTerminationRequest()
        {

        }

        private void refreshNamesOnVkladkas()
        {
            // The loop starts at 1, so the first tree item keeps its label. Every later item is
            // cast to a TreeViewItem whose header is a PanelTreeViewItem.
            for (int i = 1; i < tree1.Items.Count; i++)
            {
                TreeViewItem tvi1 = tree1.Items[i] as TreeViewItem;
                PanelTreeViewItem pt1 = tvi1.Header as PanelTreeViewItem;
                PanelLight light = pt1.Hierar.Light;
                var spr1 = getSpravkaInfo(light);
                
                bool has;
                string newFIO = getFioForTitul(spr1.Fam, spr1.Ima,
                    spr1.Otch, out has);

                // When surname, name and patronimic are all blank, the item is labelled with a
                // placeholder instead of "[]".
                if (!has)
                {
                    newFIO = "[неизвестный]";
                }

                pt1.setDisplay(newFIO);
            }
        }

        private SpravkaInfo getSpravkaInfo(PanelLight light)
        {
            var res = new SpravkaInfo();

            res.Fam = light.getAtribValueByTagname("surname");
            res.Ima = light.getAtribValueByTagname("name");
            res.Otch = light.getAtribValueByTagname("patronimic");


            return res;
        }

        /// <summary>
        /// Only the first letter of name and patronimic is kept, e.g. "X", "Yy", "Zz" gives "X Y.
        /// Z.". A blank part is skipped.
        /// </summary>
        private string getFioForTitul(string Fam, string Ima, string Otch, out bool has)
        {
            has = true;
            string t1 = Fam;
            if (!string.IsNullOrWhiteSpace(Ima))
            {
                t1 = t1 + " " + Ima.Substring(0, 1) + ".";
            }
            if (!string.IsNullOrWhiteSpace(Otch))
            {
                t1 = t1 + " " + Otch.Substring(0, 1) + ".";
            }
            // Reached only when the surname is blank and both initials were skipped. In that case
            // has is false.
            if (string.IsNullOrWhiteSpace(t1))
            {
                t1 = "[]";
                Fam = t1;
                has = false;
            }
            // Trim drops the leading space left by a blank surname, e.g. "", "Yy", null gives "
            // Y." and then "Y.".
            return t1.Trim();
        }

        public override List<PanelError> calc()
        {
            List<PanelError> a = base.calc();

            // Labels are refreshed after the base calculation so they reflect the values it
            // produced.
            refreshNamesOnVkladkas();

            return a;
        }

        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            refreshNamesOnVkladkas();
        }

        public override void razdelAdd()
        {
            base.razdelAdd();
            refreshNamesOnVkladkas();
        }

        public override void razdelCopy()
        {
            base.razdelCopy();
            refreshNamesOnVkladkas();
        }

        struct SpravkaInfo
        {
            public string Fam;
            public string Ima;
            public string Otch;
        }
    } // end of class
} // end of namespace
