/*
 * Extends the NoPrib509 form logic with a validation pass and a calculation pass for the ИнвНалВыч
 * block that sits beside each РасчНал sheet, plus two per-field calculators fed from the
 * РаспрНалСубРФ rows. The overridden controlManual and calcManual hooks run the base step first
 * and then their own, so errors from this class follow the base ones in the same list. All of the
 * code walks the panel tree through ParentHierar and Parent links and skips entries marked
 * Excluded. Attribute values are text, and any non-empty value that is summed must parse as a
 * long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows;
using System.Windows.Controls;

namespace WpfFormsRes.forms.fns.prib
{
    public class NoPrib510 : NoPrib509
    {
        /// <summary>
        /// Builds a new two-item list, 231 and 229, on each call by splitting one pipe-delimited
        /// string.
        /// </summary>
        protected override List<string> getPoMestuFor1_1()
        {
            return new List<string>("231|229".Split('|'));
        }

        /// <summary>
        /// Returned as a single display string, not as a list of separate codes.
        /// </summary>
        protected override string codesForList2orPril5
        {
            get {

                return "231 или 238";
            }
        } 

        protected override bool isPassRazdelCheckOfEmpty(PanelLight p)
        {
            // A ДохРасхСоглНалСуб section passes the empty-section check only when КодСуб on the
            // panel two levels up equals "00"; any other value, including an empty one, fails.
            // Every other tag falls through to the base rule.
            if (p.TagName == "ДохРасхСоглНалСуб")
            {
                PanelLight obosobParent = p.ParentHierar.Parent.Light;
                string s = obosobParent.getAtribValueByTagname("КодСуб");
                return s == "00";
            }

            return base.isPassRazdelCheckOfEmpty(p);
        }

        protected override void controlManual(List<PanelError> res)
        {
            // The base checks run first, so the errors added by this class follow theirs in res.
            base.controlManual(res);

            pril7a_kod(res);
        }

        void pril7a_kod(List<PanelError> res)
        {
            // Each РасчНал is checked against the ИнвНалВыч block found among the children of its
            // own parent.
            List<PanelLight> lfs = getRazdelsByAbsoluteTag("РасчНал");
            foreach (PanelLight el in lfs)
            {
                PanelHierar phInvNalVych = el.ParentHierar.getChildByTagName("ИнвНалВыч");
                List<PanelHierar> lstRosVych = phInvNalVych.getChildsByTagName("РасчИнвВыч");
                List<PanelHierar> onlyIncluded = lstRosVych.Where(x => !x.Light.Excluded).ToList();

                // Collects the distinct non-empty ОбРасч codes of the included rows; for example,
                // rows holding 5, 5 and blank give the single code 5.
                List<string> obRaschCodes = new List<string>();

                foreach (PanelHierar item in onlyIncluded)
                {
                    PanelAtrib oPa = item.Light.getAtribByTagname("ОбРасч");
                    if (oPa.IsEmpty)
                        continue;

                    if (!obRaschCodes.Contains(oPa.Value))
                        obRaschCodes.Add(oPa.Value);
                }

                // Example: the codes 5 and 2 raise this error and also pass into the 1..4 check
                // below, but not into the "only 5" check. The error goes on the first included
                // row, which exists because at least one code was collected.
                if (obRaschCodes.Contains("5") && obRaschCodes.Count > 1)
                {
                    addErrorHierarObjects(res, onlyIncluded[0].Light, "Если присутствует Приложение 7(А) к Листу 02 с 'Расчет составлен (код)'=5, то не может быть приложений с другими кодами (1..4)");
                }

                // When 5 is the only code, at least one included ПредВелИнвНеОб is required. The
                // error is attached to the first such entry, even if that entry is excluded.
                if (obRaschCodes.Contains("5") && obRaschCodes.Count == 1)
                {
                    List<PanelHierar> predVelInvNeOb = phInvNalVych.getChildsByTagName("ПредВелИнвНеОб");
                    List<PanelHierar> onlyIncludedNeObol = predVelInvNeOb.Where(x => !x.Light.Excluded).ToList();

                    if (onlyIncludedNeObol.Count == 0)
                    {
                        addErrorHierarObjects(res, predVelInvNeOb[0].Light, @"обязательно к заполнению  если значение поля Расчет составлен(код) (в прил. 7 к листу 02(А)) = 5");
                    }
                }

                // Any of the codes 1 to 4, alone or mixed with 5, requires at least one included
                // ПредВелИнвОб.
                if (obRaschCodes.Contains("1") || obRaschCodes.Contains("2") || obRaschCodes.Contains("3") || obRaschCodes.Contains("4"))
                {
                    List<PanelHierar> predVelInvOb = phInvNalVych.getChildsByTagName("ПредВелИнвОб");

                    List<PanelHierar> onlyIncludedOb = predVelInvOb.Where(x => !x.Light.Excluded).ToList();
                    if (onlyIncludedOb.Count == 0)
                    {
                        addErrorHierarObjects(res, predVelInvOb[0].Light, @"обязательно к заполнению  если значение поля Расчет составлен(код) (в прил. 7 к листу 02(А)) 1..4");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the children of invGroup that have tag v and are not marked Excluded.
        /// </summary>
        List<PanelHierar> getOnlyIncluded(PanelHierar invGroup, string v)
        {
            List<PanelHierar> all = invGroup.getChildsByTagName(v);
            return all.Where(x => !x.Light.Excluded).ToList();
        }

        protected override void calcBefore()
        {            
            base.calcBefore();
        }

        protected override void calcManual(List<PanelError> res)
        {
            // Runs the base calculations first and then fills ПредИнвВыч, so the fill reads source
            // values as they stand after the base pass.
            base.calcManual(res);

            calc_pril7a_030(res);
        }

        /// <summary>
        /// For each РасчНал, sums НалБазаДоля over the included РаспрНалСубРФ rows per КППОП. It
        /// then sets НалБазаДоля on each included ПредВелИнвОб with AC set to the sum for that
        /// entry's КППМест. Example: two rows with КППОП X holding 100 and 250 give 350 to an entry
        /// whose КППМест is X.
        /// </summary>
        void manual_calcFromPril5_to_7V_50()
        {
            List<PanelLight> lfs = getRazdelsByAbsoluteTag("РасчНал");
            foreach (PanelLight raschNal in lfs)
            {
                Dictionary<string, long> map1 = new Dictionary<string, long>();

                //пр5 строка 50
                List<PanelHierar> lstRasprNalSubRF = raschNal.ParentHierar.getChildRazdelsByXpath("РаспрНалСубРФ");
                lstRasprNalSubRF.ForEach(h5 =>
                {
                    if (h5.Light.Excluded) return;

                    string kppOp = h5.Light.getAtribValueByTagname("КППОП");
                    if (string.IsNullOrWhiteSpace(kppOp)) return;
                    string e1 = h5.Light.getAtribValueByTagname("НалБазаДоля");
                    if (!string.IsNullOrWhiteSpace(e1))
                    {
                        if (map1.ContainsKey(kppOp))
                        {
                            // Non-empty values go through long.Parse, which throws on text that is
                            // not an integer.
                            map1[kppOp] += long.Parse(e1);
                        }
                        else
                        {
                            map1.Add(kppOp, long.Parse(e1));
                        }
                    }
                });

                PanelHierar phInvNalVych = raschNal.ParentHierar.getChildRazdelByXpath("ИнвНалВыч");
                List<PanelHierar> lstPredVelInvOb = phInvNalVych.getChildRazdelsByXpath("ПредВелИнвОб");

                lstPredVelInvOb.ForEach(h7 =>
                {
                    PanelLight pls = h7.Light;
                    if (pls.Excluded) return;

                    PanelAtrib p7v030 = pls.getAtribByTagname("НалБазаДоля");
                    // The AC field is cleared before the КПП is checked, so an entry with a blank
                    // КППМест, or with a КПП missing from the map, ends up empty instead of
                    // keeping an old value.
                    if (p7v030.AC)
                        p7v030.Value = "";

                    string kppmest = pls.getAtribValueByTagname("КППМест");
                    if (string.IsNullOrWhiteSpace(kppmest)) return;
                    if (p7v030.AC)
                    {
                        if (map1.ContainsKey(kppmest))
                        {
                            p7v030.Value = map1[kppmest].ToString();                            
                        }
                    }
                 
                });
            }            
        }

        /// <summary>
        /// Fills the target with the НалБазаДоля sum of the РаспрНалСубРФ rows whose КППОП equals
        /// vkla's КППМест. The rows are read under the panel three levels above vkla. It always
        /// reports isAllCalced as true; when there is no КППМест or no matching row, the target
        /// stays empty.
        /// </summary>
        public ManualCalcInfo fromPril5_50_to_7V_10(PanelAtrib p7v010, WpfFormsLib.classes.nabivalka.panelext.PanelLight vkla)
        {         
            // Cleared first, so every return path that writes nothing leaves the target empty.
            p7v010.Value = ""; 

            ManualCalcInfo manualCalcInfo = new ManualCalcInfo();
            
            string kppMest = vkla.getAtribValueByTagname("КППМест");
            if (string.IsNullOrWhiteSpace(kppMest))
            {
                manualCalcInfo.isAllCalced = true;
                return manualCalcInfo;
            }
            
            
            PanelLight raschNal = vkla.ParentHierar.Parent.Parent.Light;

            Dictionary<string, long> map2 = new Dictionary<string, long>();

            //пр5 строка 50
            List<PanelHierar> lstRasprNalSubRF = raschNal.ParentHierar.getChildRazdelsByXpath("РаспрНалСубРФ");
            lstRasprNalSubRF.ForEach(h5 =>
            {
                if (h5.Light.Excluded) return;

                string kppOp = h5.Light.getAtribValueByTagname("КППОП");
                if (string.IsNullOrWhiteSpace(kppOp)) return;
                PanelAtrib oP5Pr_50 = h5.Light.getAtribByTagname("НалБазаДоля");
                // Rows with a blank КППОП and empty values are skipped, so a КПП whose rows are
                // all empty gets no map entry and leaves the target empty.
                if (oP5Pr_50.IsNotEmpty)
                {
                    if (map2.ContainsKey(kppOp))
                    {
                        map2[kppOp] += long.Parse(oP5Pr_50.Value);
                    }
                    else
                    {
                        map2.Add(kppOp, long.Parse(oP5Pr_50.Value));
                    }
                }
            });

            if (map2.ContainsKey(kppMest))
            {
                p7v010.Value = map2[kppMest].ToString();
            }

            manualCalcInfo.isAllCalced = true;
            return manualCalcInfo;
        }

        /// <summary>
        /// Performs the same lookup as fromPril5_50_to_7V_10 but sums СумНал instead. It also
        /// requires every included row with a КППОП to have Calced set. If any row does not, it
        /// returns with the target empty and without setting isAllCalced. In that case lstUncalced
        /// gets one note per such row, so the same text can appear several times.
        /// </summary>
        public ManualCalcInfo fromPril5_70_to_7V_30(PanelAtrib p7v030, WpfFormsLib.classes.nabivalka.panelext.PanelLight vkla)
        {
            p7v030.Value = "";
                        
            ManualCalcInfo manualCalcInfo = new ManualCalcInfo();

            bool allCalced = true;

            string kppMest = vkla.getAtribValueByTagname("КППМест");
            if (string.IsNullOrWhiteSpace(kppMest))
            {
                manualCalcInfo.isAllCalced = true;
                return manualCalcInfo;
            }


            PanelLight raschNal = vkla.ParentHierar.Parent.Parent.Light;

            Dictionary<string, long> map2 = new Dictionary<string, long>();

            //пр5 строка 70
            List<PanelHierar> lstRasprNalSubRF = raschNal.ParentHierar.getChildRazdelsByXpath("РаспрНалСубРФ");
            lstRasprNalSubRF.ForEach(h5 =>
            {
                if (h5.Light.Excluded) return;

                string kppOp = h5.Light.getAtribValueByTagname("КППОП");
                if (string.IsNullOrWhiteSpace(kppOp)) return;
                PanelAtrib sumNal5p070 = h5.Light.getAtribByTagname("СумНал"); //val70 
                if (!sumNal5p070.Calced)
                {
                    allCalced = false;
                    manualCalcInfo.lstUncalced.Add("строка 070 приложения 5 раздела 2");
                }

                // Rows that are not yet calculated are still summed here, but the map is thrown
                // away when allCalced is false.
                if (sumNal5p070.IsNotEmpty)
                {
                    if (map2.ContainsKey(kppOp))
                    {
                        map2[kppOp] += long.Parse(sumNal5p070.Value);
                    }
                    else
                    {
                        map2.Add(kppOp, long.Parse(sumNal5p070.Value));
                    }
                }
            });

            if (!allCalced)
            {                
                return manualCalcInfo;
            }

            if (map2.ContainsKey(kppMest))
            {
                p7v030.Value = map2[kppMest].ToString();
            }

            manualCalcInfo.isAllCalced = true;
            return manualCalcInfo;
        }

        /// <summary>
        /// Fills "ПредИнвВыч" for each "РасчИнвВыч" entry with AC set. With code 5, it sums
        /// "ПредВеличИнв" over the included "ПредВелИнвНеОб" entries of its sheet 02. With any
        /// other code, it sums "ПредВелИнв" over its sheet's "ПредВелИнвОб" entries whose КПП
        /// matches.
        /// </summary>
        void calc_pril7a_030(List<PanelError> a)
        {
            List<PanelLight> lfs2 = getRazdelsByAbsoluteTag("РасчИнвВыч");
            // These lists are document-wide; only the entries under the same "ИнвНалВыч" as el
            // count.
            List<PanelLight> lfsNeOb = getRazdelsByAbsoluteTag("ПредВелИнвНеОб");
            List<PanelLight> lfsOb = getRazdelsByAbsoluteTag("ПредВелИнвОб");
            foreach (PanelLight el in lfs2)
            {
                if (el.Excluded)
                    continue;

                string obRasch = el.getAtribValueByTagname("ОбРасч");
                if (string.IsNullOrWhiteSpace(obRasch))
                {
                    continue;
                }

                PanelAtrib a030 = el.getAtribByTagname("ПредИнвВыч");
                if (!a030.AC)
                {
                    continue;
                }

                // Cleared before summing, so an entry whose sources are all empty, or whose
                // КППМест is blank, does not keep a previous result.
                a030.Value = "";

                long sum = 0;
                // gotValue tells a real zero apart from no data: a single source holding "0"
                // writes "0", while having no non-empty source leaves the field empty.
                bool gotValue = false;

                if (obRasch == "5")
                {
                    // Example: two included ПредВелИнвНеОб entries in the same sheet holding 300
                    // and 200 give 500. For code 5, no КПП matching applies.
                    lfsNeOb.ForEach(p7b =>
                    {
                        if (p7b.Excluded || p7b.ParentHierar.Parent != el.ParentHierar.Parent) return;

                        string val = p7b.getAtribValueByTagname("ПредВеличИнв");
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            gotValue = true;
                            sum += long.Parse(val);
                        }
                    });
                }
                else
                {
                    string kpp = el.getAtribValueByTagname("КППМест");
                    if (string.IsNullOrWhiteSpace(kpp))
                    {
                        continue;
                    }

                    lfsOb.ForEach(p7v =>
                    {
                        if (p7v.Excluded || p7v.ParentHierar.Parent != el.ParentHierar.Parent) return;

                        string b = p7v.getAtribValueByTagname("КППМест");
                        if (string.IsNullOrWhiteSpace(b)) return;
                        // Only exact КПП string matches are summed, and entries with a blank
                        // КППМест never match.
                        if (kpp != b) return;
                        PanelAtrib c = p7v.getAtribByTagname("ПредВелИнв");
                        if (c.IsNotEmpty)
                        {
                            gotValue = true;
                            sum += long.Parse(c.Value);
                        }
                    });
                }

                if (gotValue)
                    a030.Value = sum.ToString();
                else
                    a030.Value = "";
            }
        }
    }
}
