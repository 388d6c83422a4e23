/*
 * Runs the base employee-reference handling and then fills person fields on the tab that holds the
 * clicked button. Values 0–2 of resArr go to the "УТ:Фамилия", "УТ:Имя" and "УТ:Отчество" text
 * boxes of the first "ФИО" panel, and value 5 goes to the first attribute of the first "СНИЛС"
 * panel.
 */
using CommonWpfLib.utils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;
using WpfFormsLib.uc;

namespace WpfFormsRes.forms.pfr.szv {
    public class RefPluginEmploPfr : RefPluginEmplo {

        public override void afterAllExt(RefButton b, FormProcGeneric proc, string[] resArr) {
            base.afterAllExt(b, proc, resArr);
            // Both searches are limited to this tab, so panels on other tabs are left unchanged.
            TabItem currentTab = CommonHelper.getAncestor(typeof(TabItem), b) as TabItem;
            PanelMul[] fios = proc.findPanelMulByTagname1(currentTab, "ФИО");

            PanelMul[] SNILSs = proc.findPanelMulByTagname1(currentTab, "СНИЛС");

            if (fios.Length != 0) {
                PanelMul fio = fios[0];
                fio.setValueToTextBoxByTagName("УТ:Фамилия", resArr[0]);
                fio.setValueToTextBoxByTagName("УТ:Имя", resArr[1]);
                fio.setValueToTextBoxByTagName("УТ:Отчество", resArr[2]);
            }
            if (SNILSs.Length != 0) {
                PanelMul SNILS = SNILSs[0];
                List<IEditableAtrib> atr1 = SNILS.getAllAtribs1();
                // The СНИЛС panel is filled through its first editable attribute rather than by
                // tag name, and a panel with no attributes is skipped.
                if (atr1.Count > 0) atr1[0].setText(resArr[5]);
            }
        }
    }
}
