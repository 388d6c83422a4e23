/*
 * Adds one rule to the inherited manual checks: the current section's periodInfo/twoPrevYears
 * panel must contain at least two year panels. If it contains fewer, an error tied to twoPrevYears
 * is appended to the same list the base checks fill.
 */
using System.Collections.Generic;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using System.Windows.Controls;
using Microsoft.Win32;
using CommonLib.util;
using System.Windows;
using WpfFormsLib.forms;
using System.Windows.Documents;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fss
{
    class fssInsuredPersonSalary : proc2018_hierar
    {
        public fssInsuredPersonSalary()
            : base()
        {
        }

        protected override void controlManual(List<PanelError> res)
        {
            // Base checks run first, so this rule's error is appended after theirs.
            base.controlManual(res);

            checkCountRazdelTwoPrevYears(res);

        }

        private void checkCountRazdelTwoPrevYears(List<PanelError> a)
        {
            var current = getCurPanelLight();
            var periodInfo = current.getPanelOwnByTagName("periodInfo");
            var twoPrevYears = periodInfo.getPanelOwnByTagName("twoPrevYears");
            var cntYear = twoPrevYears.getPanelsOwnByTagNameFull("year").Count;

            // A count of 0 or 1 fails; two or more passes.
            if (cntYear < 2)
            {
                addErrorHierarObjects(a, current,
                    new object[]{twoPrevYears, "необходимо указать два предшествующих года" }
                    );
            }


        }


    }
}
