/*
 * Validates a participant-notification form, and sets its field requirements, on top of
 * StranUchGeneric. controlManual checks the ИННЮЛ prefix against ПрУчМГ and the order of the
 * reporting period dates. It then walks all non-excluded Раздел1 and Раздел2 tabs once, counting
 * them, collecting their status codes and INNs, and running per-section status checks, and it
 * raises cross-section errors afterwards. runThruPanelsManual recomputes the Required flags on
 * each pass from the current field values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.fns.on
{
    public class On_Uv_Uch_Mgr501 : StranUchGeneric
    {

        private const String RAZDEL_1 = "Раздел1";
        private const String RAZDEL_2 = "Раздел2";
        protected override String getFilePrefix()
        {
            return "ON_UVUCHMGR";
        }

        public override String getSaxonFilename()
        {
            return "1150036_5.01.xsl.saxon";
        }

        protected override bool isNeedMainTag()
        {
            return false;
        }

        /// <summary>
        /// Returns without a check when ПрУчМГ or ИННЮЛ is empty. ПрУчМГ "1" forbids an ИННЮЛ
        /// starting with 9909, and "2" or "3" requires that prefix. Example: ПрУчМГ = 2 with an
        /// ИННЮЛ starting 7707 adds an error; any other ПрУчМГ value is not checked.
        /// </summary>
        private void checkInnBegin(PanelLight svnp,List<PanelError> a)
        {
            PanelAtrib pru = svnp.getAtribByTagname("ПрУчМГ");
            if (pru.IsEmpty) return;

            PanelLight nplul = svnp.getPanelOwnByTagName("НПЮЛ");
            PanelAtrib innul = nplul.getAtribByTagname("ИННЮЛ");
            if (innul.IsEmpty) return;
            if (pru.Value == "1" && innul.Value.StartsWith("9909"))
            {
                this.addError2018(a, 0, "zz", new object[] { innul, "не должен начинаться с 9909, если", pru, "равен 1" });
            }
            else if ((pru.Value == "2" || pru.Value == "3") && !innul.Value.StartsWith("9909"))
            {
                this.addError2018(a, 0, "zz", new object[] { innul, "должен начинаться с 9909, если", pru, "равен 2 или 3" });
            }
        }

        /// <summary>
        /// Both dates must parse with DateTime.Parse. Equal dates pass, because only an end date
        /// strictly before the start date adds an ERROR-level entry.
        /// </summary>
        private void checkDates(List<PanelError> res)
        {
            PanelLight otchinf = this.getFirstPanel().getPanelOwnByTagName("ОтчПер");
            PanelAtrib pDateNach = otchinf.getAtribByTagname("ДатаНач");
            PanelAtrib pDateOkon = otchinf.getAtribByTagname("ДатаОконч");
            if (pDateNach.IsEmpty || pDateOkon.IsEmpty) return;
            DateTime dNach = DateTime.Parse(pDateNach.Value);
            DateTime dOkon = DateTime.Parse(pDateOkon.Value);
            if (dOkon < dNach)
            {
                this.addError2018(res, 0, "", new Object[] { pDateOkon, "должно быть больше или равно", pDateNach });
                res.Last().ErrType = ErrorType.ERROR;
            }

        }

        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);

            PanelLight fp = this.getFirstPanel();

            PanelLight svnp = fp.getPanelOwnByTagName("СвНП");
            String status = svnp.getAtribValueByTagname("СтатУчМГ");

            checkInnBegin(svnp, res);
            checkDates(res);


            // r1 and r2 count non-excluded Раздел1 and Раздел2 tabs. stats1 and stats2 hold the
            // distinct non-blank status codes of each kind. indOf1 is the first Раздел1 tab with
            // status "1". indBad2 is the first tab whose ИНН repeats an earlier Раздел2.
            int r1 = 0, r2 = 0;
            List<String> stats1 = new List<string>();
            List<String> stats2 = new List<string>();
            List<String> inns2 = new List<string>();
            int indOf1 = -1, indBad2 = -1;

            this.procVkladkas((light, r, i) =>
            {
                String statR1;
                String statR2;
                String inn;
                if (light.TagName == RAZDEL_1 && !light.Excluded)
                {
                    checkRazdel1(light, res, i);
                    r1++;

                    statR1 = light.getAtribValueByTagname("СтатУчМГР1");
                    if (!string.IsNullOrWhiteSpace(statR1) && !stats1.Contains(statR1))
                        stats1.Add(statR1);

                    if (indOf1 == -1 && statR1 == "1")
                        indOf1 = i;
                }

                if (light.TagName == RAZDEL_2 && !light.Excluded)
                {

                    checkRazdel2(light, res,i);
                    r2++;

                    statR2 = light.getAtribValueByTagname("СтатУчМГР2");
                    if (!string.IsNullOrWhiteSpace(statR2) && !stats2.Contains(statR2)) stats2.Add(statR2);

                    if (indBad2 == -1)
                    {
                        inn = light.getAtribValueByTagname("ИНН");
                        if (!string.IsNullOrWhiteSpace(inn))
                        {
                            if (inns2.Contains(inn))
                            {
                                indBad2 = i;
                            } else
                                inns2.Add(inn);
                        }
                    }


                        
                }

            });

            // Only the first repeated ИНН is reported. For example, INNs A, B, A, B on tabs 2 to 5
            // give one error on tab 4.
            if (indBad2 != -1)
            {
                this.addError2018(res, indBad2, "ИНН в разделе 2 встретился второй раз", null);
                PanelError e = res.Last();
                e.ErrType = ErrorType.ERROR;
            }


            // Status "1" may appear in Раздел1 or in Раздел2 sections but not in both. The error
            // points to the first Раздел1 tab carrying it.
            if (stats1.Contains("1") && stats2.Contains("1"))
            {
                if (indOf1 == -1) indOf1 = 1;

                this.addError2018(res, indOf1, "Статус участника в международной группе, равный 1, не может быть указан одновременно в разделах 1 и 2");
            }

            // When СтатУчМГ is filled and is not "1", at least one non-excluded Раздел1 or Раздел2
            // must exist. An empty status skips this rule.
            if (!string.IsNullOrWhiteSpace(status) && status != "1")
            {
                if (r1 == 0 && r2 == 0)
                {
                    this.addError2018(res, 0, "Если СтатУчМГ != 1, то должен быть включен Раздел1 или Раздел2");

                }
            }
        }

        private void checkRazdel1(PanelLight p, List<PanelError> a, int i)
        {
            checkStatusInn_1(p, a, i);
        }

        /* если статУч = 1 - номНП=ИнНом */
        private void checkStatusInn_1(PanelLight r1, List<PanelError> a, int i)
        {
            PanelAtrib str = r1.getAtribByTagname("СтатУчМГР1");
            if (str.IsEmpty) return;
            if (str.Value != "1") return;


            PanelAtrib pNP_1 = r1.getAtribByTagname("НомНП");
            if (pNP_1.IsEmpty) return;

            PanelAtrib pNP_2 = this.getFirstPanel().getAtribByTagname("НомИнМатК");
            pNP_2.IndexToNavigate = 0;

            if (pNP_2.Value != pNP_1.Value)
            {

                this.addError2018(a, i, "", new Object[] { "если", str, "равен 1, то", pNP_1, "должен быть равен", pNP_2 });


            }

        }

        /* если статУч = 1 - ИНН=НомРосМатК */
        private void checkStatusInn_2(PanelLight r1, List<PanelError> a, int i)
        {
            PanelAtrib str = r1.getAtribByTagname("СтатУчМГР2");
            if (str.IsEmpty) return;
            if (str.Value != "1") return;


            PanelAtrib pNP_1 = r1.getAtribByTagname("ИНН");
            if (pNP_1.IsEmpty) return;

            PanelAtrib pNP_2 = this.getFirstPanel().getAtribByTagname("НомРосМатК");
            pNP_2.IndexToNavigate = 0;

            if (pNP_2.Value != pNP_1.Value)
            {

                this.addError2018(a, i, "", new Object[] { "если", str, "равен 1, то", pNP_1, "должен быть равен", pNP_2 });


            }

        }


        private void checkRazdel2(PanelLight p, List<PanelError> a, int i)
        {
            checkStatusInn_2(p, a, i);
        }

        /// <summary>
        /// On the first tab, НомРосМатК becomes required only when НомИнМатК is empty and СтатУчМГ
        /// is filled and not "1"; here the reverse requirement is not set. On Раздел1,
        /// ОсновПредстСтран is required when СтатУчМГР1 is "2". ДопИнфУч is required when ОргФорм
        /// is "2" and СтрНалРезид is "Х5".
        /// </summary>
        protected override void runThruPanelsManual(PanelLight razdel, int vkladkaIndex)
        {

            base.runThruPanelsManual(razdel, vkladkaIndex);
            if (string.IsNullOrWhiteSpace(razdel.TagName))
            {
                /* раздел 1 */
                PanelLight svNp = razdel.getPanelOwnByTagName("СвНП");
                PanelAtrib pNomRosMatK = razdel.getAtribByTagname("НомРосМатК");

                PanelAtrib pNomInMatK = razdel.getAtribByTagname("НомИнМатК");
                PanelAtrib pStatus = svNp.getAtribByTagname("СтатУчМГ");
                pNomRosMatK.Required = false;
                pNomInMatK.Required = false;

                if (pNomInMatK.IsEmpty && pStatus.IsNotEmpty && pStatus.Value != "1")
                {
                    pNomRosMatK.Required = true;
                }
            }

            if (razdel.TagName == RAZDEL_1)
            {
                PanelAtrib post = razdel.getAtribByTagname("ОсновПредстСтран");
                String statusR1 = razdel.getAtribValueByTagname("СтатУчМГР1");
                post.Required = statusR1 == "2";

                PanelAtrib dopOch = razdel.getAtribByTagname("ДопИнфУч");
                String orgForma = razdel.getAtribValueByTagname("ОргФорм");
                String strana = razdel.getAtribValueByTagname("СтрНалРезид");

                dopOch.Required = orgForma == "2" && strana == "Х5";
            }

            if (razdel.TagName == RAZDEL_2)
            {
                // The base helper ties each field's requirement to another field's value. ФОИВ,
                // ПрСогл and ИнфСогл depend on ПрСтрПред = "1", with an extra flag passed.
                base.setReqToAtribManual(razdel, "ОсновПредстСтран", "СтатУчМГР2", "2");
                base.setReqToAtribManual(razdel, "ОГРН", "ПрУчМГ", "1");

                base.setReqToAtribManual(razdel, "ФОИВ", "ПрСтрПред", "1", true);
                base.setReqToAtribManual(razdel, "ПрСогл", "ПрСтрПред", "1", true);
                base.setReqToAtribManual(razdel, "ИнфСогл", "ПрСтрПред", "1", true);

                // ОсновПредстУвед on every Раздел2 depends on ПолнУчМГ in the first panel's СвНП,
                // so it is required when that value is "3".
                String polnReas = this.getFirstPanel().getPanelOwnByTagName("СвНП").getAtribValueByTagname("ПолнУчМГ");

                razdel.getAtribByTagname("ОсновПредстУвед").Required = polnReas == "3";

            }
        }

    }
}
