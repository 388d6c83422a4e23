/*
 * Adjusts validation rules inherited from NoPrib511. It turns off check3_6, narrows the По месту
 * codes used for subsection 1.1, and redefines how the По месту code is checked against the period
 * value and, for legal entities, against KPP digits. It also sets when subsections 1.2 and 1.3
 * must be absent or filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Dynamic;
using WpfFormsRes.forms.fns.prib.prib508;

namespace WpfFormsRes.forms.fns.prib
{
    public class NoPrib512 : NoPrib511
    {
        /// <summary>
        /// The empty body turns off the inherited check.
        /// </summary>
        protected override void check3_6(List<PanelError> a)
        {
            return;
        }

        /// <summary>
        /// Returns a fresh list of three codes: 231, 229 and 238.
        /// </summary>
        protected override List<string> getPoMestuFor1_1()
        {
            return new List<string>("231|229|238".Split('|'));
        }

        protected override void poMestu2(List<PanelError> res, PanelAtrib tbPoMestu, PanelLight doc, PanelAtrib tbPerr)
        {
            if (abn.isUl())
            {
                var kpp566 = getKpp566();
                if (kpp566 != null)
                {
                    // This check runs only when the KPP digits are available; for example, code
                    // 213 with digits 43 gives an error, while digits 50 give none.
                    if (tbPoMestu.Value == "213" && kpp566 != "50") // укз 627
                    {
                        addErrorHierarObjects(res, doc, tbPoMestu, "может принимать значение 213 только если " +
                                "5 и 6 знак в КПП равны 50"); ;
                    }
                }
            }

            // 2.1.2 
            if (tbPoMestu.Value == "229" || 
                tbPoMestu.Value == "234" ||
                tbPoMestu.Value == "238"  // добавлено 5.12, по аналогии с 2 разделом
                )
            {
                // For example, code 234 with period 21 fails this test and adds an error.
                var isMatch = tbPerr.Value == "34" || tbPerr.Value == "50";
                if (!isMatch)
                {
                    addErrorHierarObjects(res, doc, tbPoMestu, "может принимать значение 229 или 234 или 238 только если", 
                        tbPerr, "равен 34 или 50");
                }
            }
        }

        protected override void checkNalPu_1_2(List<PanelError> res, string pomestu, string period, NoPrib508.PanelsHolder holderMes, PanelLight pNalPu)
        {
            var zns = new List<string>() { "34", "46", "50" };
            // Either condition is enough, so period 46 forbids filled entries whatever the code.
            if (pomestu == "231" || pomestu == "238" || zns.Contains(period))
            {
                if (holderMes.CountFull > 0)
                    addErrorHierar(res, "подраздел 1.2 должен отсутствовать, если значение поля По месту равно 231 или 238 или значение поля Период содержит одно из значений: " +
                        string.Join(" | ", zns), pNalPu);
            }
        }

        protected override void checkNalPu_1_3(List<PanelError> res, string pomestu, NoPrib508.PanelsHolder holderProc, PanelLight pNalPu)
        {
            if (pomestu == "231" || pomestu == "238")
            {
                // Here empty entries cause the error, unlike the 1.2 check, which counts full
                // ones.
                if (holderProc.CountEmpty > 0)
                {
                    addErrorHierar(res, "подраздел 1.3 обязателен к заполнению, если значение поля По месту равно 231 или 238", pNalPu);
                }
            }
        }
    }
}
