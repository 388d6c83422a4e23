/*
 * Overrides the check of deal participant numbers for a contract-information panel. It first scans
 * the sibling child sections of the panel's parent and collects the distinct, non-blank
 * participant numbers from participant sections and from subsequent-sale participant sections,
 * skipping excluded ones. A second pass over the same siblings adds a warning to the result list
 * for each subject entry or subsequent-sale deal whose referenced number is absent from the
 * matching collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Dynamic;

namespace WpfFormsRes.forms.fns.on.kontr
{
    public class UtUvknrsd505 : UtUvknrsd504
    {

        protected override void checkНомерДругогоУчастникаСделки(PanelLight ltСвКонтрСд,
    List<PanelError> res)
        {
            var nomDrUchs = new List<string>();
            var nomUchPoslReals = new List<string>();

            // Numbers are collected before any checking, so a reference may point to a section
            // that appears later among the siblings.
            foreach (var hr1 in ltСвКонтрСд.ParentHierar.listChildHierarhs)
            {
                if ((hr1.TagName == "СвОргУчаст" || hr1.TagName == "СвФЛУчаст") && !hr1.Light.Excluded)
                {
                    var nomN = hr1.Light.getAtribValueByTagname("НомПорСд");
                    // Blank and repeated numbers are skipped, so each number is held once; two
                    // sections both numbered 1 give a single entry.
                    if (string.IsNullOrWhiteSpace(nomN) || nomDrUchs.Contains(nomN))
                        continue;
                    nomDrUchs.Add(nomN);
                }

                if (hr1.TagName == "СвУчПослРеал" && !hr1.Light.Excluded)
                {
                    var nomUchS = hr1.Light.getAtribValueByTagname("НомУчСдЛиста");
                    if (string.IsNullOrWhiteSpace(nomUchS) || nomUchPoslReals.Contains(nomUchS))
                        continue;
                    nomUchPoslReals.Add(nomUchS);
                }
            }

            foreach (var hr2 in ltСвКонтрСд.ParentHierar.listChildHierarhs)
            {
                if (hr2.TagName == "СвПредмСдН" && !hr2.Light.Excluded)
                {
                    foreach (var hr3 in hr2.listChildHierarhs)
                    {
                        // Each child of a subject section is checked on its own: the number is
                        // read from its ПерПредСд panel, but the warning is attached to the child
                        // panel itself.
                        var lt3 = hr3.Light.getPanelOwnByTagName("ПерПредСд");
                        var lt4 = hr3.Light;
                        var ta = lt3.getAtribByTagname("НомУчСд");
                        var val = ta.Value;
                        if (string.IsNullOrWhiteSpace(val))
                            continue;
                        if (!nomDrUchs.Contains(val))
                        {
                            var er = PanelError.createForTreeView(lt4,
                                "Не найден раздел 2 или 3, в котором был бы указан порядковый номер участника сделки, равный полю",
                                ta);
                            er.ErrType = ErrorType.WARNING;
                            res.Add(er);
                        }
                    }
                }

                // Subsequent-sale deals are matched only against numbers from СвУчПослРеал
                // sections, not against the participant sections collected above.
                if (hr2.TagName == "СвСдПослРеал" && !hr2.Light.Excluded)
                {
                    var ta = hr2.Light.findAtribByXpath("СвСделка/@НомДрУчСд");
                    var val = ta.Value;
                    if (string.IsNullOrWhiteSpace(val))
                        continue;
                    if (!nomUchPoslReals.Contains(val))
                    {
                        var er = PanelError.createForTreeView(hr2.Light,
                            "Не найден раздел 4, в котором был бы указан порядковый номер участника сделки, равный полю",
                            ta);
                        er.ErrType = ErrorType.WARNING;
                        res.Add(er);
                    }
                }
            }
        }

    }
}
