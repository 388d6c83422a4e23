/*
 * After the base manual calculation, writes three computed parts of the СЗВ-М tree: the formation
 * time with its local UTC offset, the report month from the form's period, and sequence numbers
 * for the list entries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.pfr.szv_m_h
{
    public class PfrSzvMh : proc2018_hierar
    {
        protected override void calcManual(List<PanelError> res)
        {
            base.calcManual(res);
            var panel = hierarMain.Light;

            // найти атрибуты, которые нужно высчитывать вручную - дата и время формирования
            var atrDateTime = panel.findAtribByXpath("СлужебнаяИнформация/@АФ:ДатаВремя");
            var ts = TimeZone.CurrentTimeZone;
            // The offset is taken for the current moment, so a daylight-saving shift in the local
            // zone is reflected.
            var tsp = ts.GetUtcOffset(DateTime.Now);
            var sDt = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // The suffix is the offset's sign, two-digit hours and minutes, e.g. 3 hours gives
            // "+03:00".
            var sFinal = (tsp < TimeSpan.Zero ? "-" : "+") + tsp.ToString(@"hh\:mm");
            sDt += sFinal;
            atrDateTime.Value = sDt;

            // записать отчетный период, как следует
            var atrMonth = panel.findAtribByXpath("СЗВ-М/ОтчетныйПериод/Месяц/@Месяц");
            atrMonth.Value = FormInfo.PeriodOnForm.getSubPeriodNumber();

            // вычислять нумерацию
            var panels = panel.getPanelsByXPathFull(@"СЗВ-М/СписокЗЛ/ЗЛ");
            // НомерПП runs 1, 2, 3… in the order getPanelsByXPathFull returns the ЗЛ panels, so
            // deleting or moving an entry renumbers the rest on the next calculation.
            for (var ii = 0; ii < panels.Count; ii++)
            {
                var pi = panels[ii];
                pi.setAtrValueByTag("НомерПП", (ii + 1).ToString());
            }
            panels.ForEach(delegate (PanelLight p)
            {
            });
        }

        protected override void afterPanelClone(PanelMul panelOld, PanelMul panelNew)
        {
            base.afterPanelClone(panelOld, panelNew);
        }
    }
}
