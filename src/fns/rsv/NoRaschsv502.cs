/*
 * Handles employee fields on a repeated panel and adds manual checks to the form's error list.
 * Picking an employee fills the name subpanel and identity fields from an EmploItem, and clearing
 * blanks the same fields. Both start from the nearest enclosing PanelMul of the pressed button and
 * report any exception through engineLib.tell. Manual control runs the base checks, then requires
 * at least one of two sections to be included. When ТипПлат is "2" it also requires listed sums in
 * ОбязПлатСВ to equal "0", through virtual steps that subclasses can replace.
 */
using System;
using System.Collections.Generic;
using WpfFormsLib;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.rsv {
    public class NoRaschsv502 : proc2018_hierar {

        /// <summary>
        /// Blanks the same fields setEmplo fills, starting from the PanelMul that encloses the
        /// button; ДатаРожд is set through setValueToAnyAtribByTagName rather than as a text box.
        /// </summary>
        public void clearEmplo(System.Windows.Controls.Button b) {
            try {
                PanelMul parent = PanelMul.getFirstParentPanelMul(b);
                PanelMul pFio = parent.findPanelByTagName("ФИО");

                pFio.setValueToTextBoxByTagName("Фамилия", "");
                pFio.setValueToTextBoxByTagName("Имя", "");
                pFio.setValueToTextBoxByTagName("Отчество", "");

                parent.setValueToTextBoxByTagName("ИННФЛ", "");
                parent.setValueToTextBoxByTagName("СНИЛС", "");
                parent.setValueToTextBoxByTagName("СерНомДок", "");
                parent.setValueToTextBoxByTagName("Гражд", "");
                parent.setValueToTextBoxByTagName("ГодРожд", "");

                parent.setValueToAnyAtribByTagName("ДатаРожд", "");
                parent.setValueToTextBoxByTagName("КодВидДок", "");
            }
            catch (Exception ex) {
                engineLib.tell(ex.Message);
            }
        }

        internal void setEmplo(RefButton b, EmploItem e) {
            // Only a reference button whose Id is "id_emplo" fills fields; any other button, or
            // one with a null Id, leaves the panel unchanged.
            if ((b.Id == null) || (!b.Id.Equals("id_emplo")))
                return;
            try {
                PanelMul parent = PanelMul.getFirstParentPanelMul(b);
                PanelMul pFio = parent.findPanelByTagName("ФИО");

                pFio.setValueToTextBoxByTagName("Фамилия", e.Fam);
                pFio.setValueToTextBoxByTagName("Имя", e.Ima);
                pFio.setValueToTextBoxByTagName("Отчество", e.Otch);

                parent.setValueToTextBoxByTagName("ИННФЛ", e.Inn);
                parent.setValueToTextBoxByTagName("СНИЛС", e.Snils);
                parent.setValueToTextBoxByTagName("СерНомДок", e.SerNom);
                parent.setValueToTextBoxByTagName("Гражд", e.Grazhd);
                parent.setValueToTextBoxByTagName("КодВидДок", e.KodUdLich);
                // With no birth date, both the year and the date fields are cleared, so no earlier
                // employee's values stay behind.
                if (e.Date1 != null) {
                    DateTime d = e.Date1.Value;
                    // ГодРожд takes only the year part, while ДатаРожд takes the full date as a
                    // short date string in the current culture.
                    string year = d.Year.ToString();
                    parent.setValueToTextBoxByTagName("ГодРожд", year);

                    parent.setValueToAnyAtribByTagName("ДатаРожд", d.ToShortDateString());
                } else {
                    parent.setValueToTextBoxByTagName("ГодРожд", "");
                    parent.setValueToAnyAtribByTagName("ДатаРожд", "");
                }
            }
            catch (Exception ex) {
                engineLib.tell(ex.Message);
            }
        }

        protected virtual void checkRazdel1OrRazdel2(List<PanelError> res) {
            PanelLight p1 = getRazdelByAbsoluteTag("ОбязПлатСВ");
            PanelLight p2 = getRazdelByAbsoluteTag("ОбязПлатСВ_КФХ");
            // The error is raised only when both sections are excluded; one included section is
            // enough, and the error is attached to the first section.
            if ((p1.Excluded && p2.Excluded)) {
                addErrorHierar(res, "Раздел 1 или 2 должны быть включены", p1);
            }
        }

        protected override void controlManual(List<PanelError> res) {
            base.controlManual(res);
            checkRazdel1OrRazdel2(res);

            checkRazdel1_zero(res);
        }

        protected virtual void checkBlocks_70_90(PanelLight r1, List<PanelError> res) {
            panel_zero(r1, "УплПерОПСДоп", res);
            panel_zero(r1, "УплПерДСО", res);
        }

        private void checkRazdel1_zero(List<PanelError> res) {
            PanelLight r1 = getRazdelByAbsoluteTag("ОбязПлатСВ");
            string tipPlat = r1.getAtribValueByTagname("ТипПлат");
            // Zero checks apply only when ТипПлат is exactly "2"; any other value, including an
            // empty one, adds no errors here.
            if (tipPlat != "2") return;
            checkBlocks_70_90(r1, res);
            PanelLight block110_120 = r1.getPanelOwnByTagName("УплПревОСС");
            panel_zero_only_first120(block110_120, "ПревРасхОСС", res,r1);
        }

        protected virtual void panel_zero_only_first120(PanelLight block110_120, string tagBlock120
            , List<PanelError> res, PanelLight razd)
        {            
            // Each tagBlock120 panel that is active and has text is checked against ПревРасхСВПер
            // only when СумСВУплПер in УплПерОСС is blank; a filled СумСВУплПер skips them all.
            List<PanelLight> b120 = block110_120.getPanelsOwnByTagName(tagBlock120);
            PanelLight uplPerOss = block110_120.getPanelOwnByTagName("УплПерОСС");
            string str110 = uplPerOss.getAtribValueByTagname("СумСВУплПер");

            b120.ForEach(p => {
                if ((p.AutoActive) && (!p.IsEmptyText)) {
                    if (string.IsNullOrWhiteSpace(str110)) {
                        atrib_zero(p, "ПревРасхСВПер", res,razd);
                    }
                }
            });
        }

        private void panel_zero(PanelLight r1, string ss, List<PanelError> res) {
            List<PanelLight> b = r1.getPanelsOwnByTagName(ss);
            b.ForEach(p => {
                // Inactive panels are skipped; each active panel has all four sums checked, so one
                // panel can add up to four errors.
                if (p.AutoActive) {
                    atrib_zero(p, "СумСВУплПер", res,r1);
                    atrib_zero(p, "СумСВУпл1М", res, r1);
                    atrib_zero(p, "СумСВУпл2М", res, r1);
                    atrib_zero(p, "СумСВУпл3М", res, r1);
                }
            });
        }


        private void atrib_zero(PanelLight p,string tag,List<PanelError> res,PanelLight razd) {
            PanelAtrib a = p.getAtribByTagname(tag);
            // The comparison is on the exact string, so "0.00" or an empty value both count as not
            // zero and add an error.
            if (a.Value != "0") {
                addErrorHierarObjects(res, razd, a,"должно содержать 0, если Тип плательщика = 2");
            }
        }

    }
}
