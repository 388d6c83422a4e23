/*
 * Adds a manual check to a hierarchical form. In each included СведТов section, every
 * НомСредИдентТов group under ДопСведТов may have filled КИЗ entries or filled НомУпак entries,
 * but not both.
 */
using System.Collections.Generic;
using CommonDataProviderLib;
using System.Windows.Controls;
using System.Windows;
using WpfFormsLib.forms;
using WpfFormsLib;
using WpfFormsLib.classes;
using CommonLib;
using RennefenLib;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fns.sf
{
    public class ON_NSCHFDOPPR_501 : proc2018_hierar
    {
        public ON_NSCHFDOPPR_501()
            : base()
        {
        }

        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);

            List<PanelLight> lstSt = getRazdelsByAbsoluteTagIncluded("СведТов");
            lstSt.ForEach((PanelLight st) =>
            {
                PanelLight pDopSvedTov = st.getPanelOwnByTagName("ДопСведТов");
                List<PanelLight> lstNom = pDopSvedTov.getPanelsOwnByTagName("НомСредИдентТов");
                lstNom.ForEach((PanelLight nom) =>
                {
                    // Each flag becomes true once any entry of its kind has text. Example: one
                    // filled КИЗ plus one filled НомУпак adds an error, while two filled КИЗ alone
                    // do not.
                    List<PanelLight> lstKiz = nom.getPanelsOwnByTagName("КИЗ");
                    List<PanelLight> lstNomUpak = nom.getPanelsOwnByTagName("НомУпак");
                    bool full_kiz = false;
                    bool full_numupak = false;
                    lstKiz.ForEach((PanelLight kiz) =>
                        {
                            if (!kiz.IsEmptyText) full_kiz = true;
                        });
                    lstNomUpak.ForEach((PanelLight upak) =>
                        {
                            if (!upak.IsEmptyText) full_numupak = true;
                        });
                    if (full_kiz && full_numupak)
                    {
                        addErrorHierarObjects(res, st, nom, "может быть заполнена только одна группа полей (КИЗ или НомУпак)");
                    }
                });
            });
        }
    }
}
