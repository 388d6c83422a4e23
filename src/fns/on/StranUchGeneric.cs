/*
 * Serves as a shared base for the participant forms. It accepts only abonents for which isUl() is
 * true. Before the result is created, it sets the ДатаНач and ДатаОконч fields under ОтчПер to the
 * yyyy-MM-dd date format.
 */
using System;
using WpfFormsLib.forms;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fns.on
{
    public abstract class StranUchGeneric : proc2018_generic

    {
        public override void init(XmlDocument doc)
        {
            base.init(doc);

        }


        public override bool IsGoodAbonentType(Abonent a)
        {
            return a.isUl();
        }

        protected override void createResBefore()
        {

            base.createResBefore();
            String dateFormat = "yyyy-MM-dd";
            PanelLight fp = getFirstPanel().getPanelOwnByTagName("ОтчПер");
            PanelAtribDate patr = fp.getAtribByTagname("ДатаОконч") as PanelAtribDate;
            patr.DateFormat = dateFormat;
            patr = fp.getAtribByTagname("ДатаНач") as PanelAtribDate;
            patr.DateFormat = dateFormat;
        }

    }







}
