/*
 * Adjusts a hierarchical form so that, for a legal entity without the representative flag, the
 * head's name typed into СвПред/ФИОПред is written under НПЮЛ as an extra СведРукОрг element, and
 * on load it is copied back from there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.fake.boxes;
using Microsoft.Win32;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.classes.nabivalka.abn;

namespace WpfFormsRes.forms.fns
{
    public class NoEdupr402h : proc2018_hierar
    {
        protected override void createResBefore0()
        {
            base.createResBefore0();
            PanelLight pl_sv_pred = lightMain.getPanelByXpath("Документ/СвПред");
            pl_sv_pred.Pass = abn.isUP;

            PanelLight pl_nploul = lightMain.getPanelByXpath("Документ/СвНП/НПЮЛ");
            if (pl_nploul != null && abn.isUl() && !abn.isUP)
            {
                PanelLight fiopred = lightMain.getPanelByXpath("Документ/СвПред/ФИОПред");
                // The callback reads ФИОПред when it runs, not when it is attached, so the written
                // names reflect the field values at the moment the XML is written.
                pl_nploul.WriteExtraData = new Action<XmlTextWriter>(w =>
                {
                    w.WriteStartElement("СведРукОрг");
                    string fam = fiopred.getAtribValueByTagname("Фамилия");
                    string im = fiopred.getAtribValueByTagname("Имя");
                    string ot = fiopred.getAtribValueByTagname("Отчество");
                    w.WriteAttributeString("Фамилия", fam);
                    w.WriteAttributeString("Имя", im);
                    // Фамилия and Имя are always written, as empty attributes when blank, while
                    // Отчество is left out when it is blank or whitespace.
                    if (!String.IsNullOrWhiteSpace(ot))
                        w.WriteAttributeString("Отчество", ot);
                    w.WriteEndElement();
                });
            }
        }

        /// <summary>The head of the organisation, written as НПЮЛ/СведРукОрг, goes back into СвПред/ФИОПред.</summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            XmlNode ruk = doc.DocumentElement.SelectSingleNode("Документ/СвНП/НПЮЛ/СведРукОрг");
            // A document without СведРукОрг leaves ФИОПред as the base load set it.
            if (ruk != null) lightMain.getPanelByXpath("Документ/СвПред/ФИОПред").loadFromNode(ruk, false);
        }
    }
}
