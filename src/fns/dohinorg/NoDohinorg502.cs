/*
 * Adds form-specific checks and input handling to the inherited form. Manual control runs the base
 * checks and then four cross-checks, each appending entries to the same result list. They compare
 * section 2 income-code blocks with the previous document and with the 3.2 blocks, section 1 tax
 * totals with the 3.2 totals, and each 3.3 successor code with whether the legal- or
 * natural-person section is present. The НомерУник field is left-padded with zeros when it loses
 * focus, and again before saving, calculation and control, so the value is padded even if focus
 * never left the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.dohinorg
{
    public class NoDohinorg502  : proc2018_hierar
    {

        /// <summary>
        /// Tag names used to find panels and attributes; checkRazdel3_3 tests whether the
        /// ID_SVED_UL and ID_SVED_FL sections are excluded.
        /// </summary>
        private const string ID_SVED_UL = "СведЮЛ";
        private const string ID_SVED_FL = "СведФЛ";
        private const string RAZDEL_32_ДохРасчНал = "ДохРасчНал";
        private const string RAZDEL_33_СвЛицПравДох = "СвЛицПравДох";
        private const string RAZDEL_3 = "РасчВыплДох";
        private const string NAL_VYPL_DOH_KOD_BLOCK = "НалВыплДохКод";
        public NoDohinorg502()
            : base()
        {


        }

        /// <summary>
        /// The inherited checks run first, then the form-specific ones; all of them write into the
        /// same res list.
        /// </summary>
        protected override void controlManual(List<WpfFormsLib.classes.nabivalka.panelext.PanelError> res)
        {

            base.controlManual(res);
        checkErr4(res);
        check40_50_140(res);
        check30_20(res);
        //Если в стр. 020 проставлен любой из кодов 1, 3 и 5, то должен быть отражен раздел «Сведения о юридическом лице» утверждённой формы
        //Если в стр. 020 проставлены коды 2 и 4, то должен быть отражен раздел «Сведения о физическом лице» утверждённой формы
        checkRazdel3_3(res);
    }

    /// <summary>
    /// For each section 2 block with a non-blank КодДох, finds the first НалВыплДохКод node with
    /// the same code in the previous document and warns when its СумНачПер differs from this
    /// block's СумУплПред. A block is skipped if it has no match, or if the previous amount is
    /// missing or does not parse.
    /// </summary>
    private void check30_20(List<WpfFormsLib.classes.nabivalka.panelext.PanelError> res)
    {
        //Совпадение ст. 030 (с кодом дохода по ст. 010 от 01 до 28) с ст. 020 Р. 2 НРА поп (с соответствующим КД по ст. 010 от 01 до 28)
        if (this.DocPrev == null) DocPrev = DocPrevLoad();
        // The previous document is loaded once and cached in DocPrev; if none can be loaded,
        // nothing is compared.
        var docPrev = DocPrev;
        if (docPrev == null) return;
        var NalVyplDohKodS = getNalVyplDohKod();
        foreach (var NalVyplDohKod in NalVyplDohKodS)
        {
            var kd = NalVyplDohKod.getAtribValueByTagname("КодДох");
            if (string.IsNullOrWhiteSpace(kd))
            {
                continue;
            }
            var tbSumUplPred= NalVyplDohKod.getAtribByTagname("СумУплПред");
            var SumUplPred = getDoubleOrZero(tbSumUplPred.Value);
            string xpath = "Документ/ДохИнОрг/НалВыплДох/НалВыплДохКод";
            XmlNode NalVyplDohKodPrevNode = null;
            foreach (XmlNode node in docPrev.DocumentElement.SelectNodes(xpath))
            {
                var attKd = node.Attributes["КодДох"];
                if (attKd != null && attKd.Value == kd)
                {
                    NalVyplDohKodPrevNode = node;
                    break;
                }
            }
            if (NalVyplDohKodPrevNode == null) continue;
            var attSumNachPer = NalVyplDohKodPrevNode.Attributes["СумНачПер"];
            if (attSumNachPer == null) continue;
            var tmp = CommonLib.util.CommonUtils.getDoubleOrNull(attSumNachPer.Value);
            if (!tmp.HasValue) continue;
            var SumNachPer=(double)tmp;
            // For example, СумНачПер "1500" against СумУплПред 1500 passes, while 1500 against
            // 1400 adds a warning that quotes the previous value.
            if (SumNachPer != SumUplPred)
            {
                addErrorHierarObjects(res, NalVyplDohKod.Parent, tbSumUplPred, $"ст. 030 (с кодом дохода по ст. 010 от 01 до 28) = ст. 020 Р. 2 НРА поп (с соответствующим КД по ст. 010 от 01 до 28). Значение ст. 020: {attSumNachPer.Value}");
                // The entry just added is taken as the last item in res and downgraded to a
                // warning.
                var err= res.Last();
                err.ErrType = WpfFormsLib.classes.nabivalka.panelext.ErrorType.WARNING;                
            }
        }
    }


    private void error2_4(List<WpfFormsLib.classes.nabivalka.panelext.PanelError> res, WpfFormsLib.classes.nabivalka.panelext.PanelLight panel, WpfFormsLib.classes.nabivalka.panelext.PanelAtrib tb1, string err)
    {
        if( !tb1.IsEmpty )
        {
          addErrorHierarObjects(res, panel, tb1, err);
        }
    }


    /// <summary>
    /// Reads НомКорр from the Документ section; check40_50_140 runs only when it is "0".
    /// </summary>
    private string getNomCorr()
    {
        var s = getRazdelByAbsoluteTag("Документ");
        return s.getAtribValueByTagname("НомКорр");
    }
    private List<WpfFormsLib.classes.nabivalka.panelext.PanelLight> getNalVyplDohKod()
    {
        var RazdelNalVyplДох = getRazdelByAbsoluteTag("НалВыплДох");
        return RazdelNalVyplДох.getPanelsOwnByTagName(NAL_VYPL_DOH_KOD_BLOCK);
    }
    /// <summary>
    /// Runs only when НомКорр is "0" and at least one 3.2 block is included. For each section 2
    /// block with a КодДох, it sums СумНалогР over the included 3.2 blocks that have the same code
    /// and compares the total with СумУплКв + СумУплНеПер. For example, 3.2 amounts 100 and 50
    /// match 120 + 30. NoDohinorg503 overrides this method with an empty body.
    /// </summary>
    protected virtual void check40_50_140(List<WpfFormsLib.classes.nabivalka.panelext.PanelError> res)
    {
        if( getNomCorr()!="0") return;


        var NalVyplDohKods=getNalVyplDohKod();
        var RazdelsDohRashNal = getRazdelsByAbsoluteTag(RAZDEL_32_ДохРасчНал);
        var RazdelsDohRashNalNotExcluded = RazdelsDohRashNal.Where(razdel => razdel.Excluded == false).ToList();
        if (RazdelsDohRashNalNotExcluded.Count == 0) return;
        foreach (var NalVyplDohKod in NalVyplDohKods)
        {
            var kd = NalVyplDohKod.getAtribValueByTagname("КодДох");
            if (string.IsNullOrWhiteSpace(kd))
            {
                continue;
            }
            var SumUplKv = getDoubleOrZero(NalVyplDohKod.getAtribValueByTagname("СумУплКв"));
            var SumUplNePer = getDoubleOrZero(NalVyplDohKod.getAtribValueByTagname("СумУплНеПер"));

            // lst0 gathers the codes of every included 3.2 block, while lst gathers only the tax
            // amounts of blocks whose code equals kd.
            List<string> lst0 = new List<string>();
            List<string> lst = new List<string>();
            foreach (var DohRashNal in RazdelsDohRashNal)
            {
                if( DohRashNal.Excluded )
                {
                  continue;
                }
                var kd1 = DohRashNal.getAtribValueByTagname("КодДох");
                lst0.Add(kd1);
                if( kd == kd1 )
                {
                  var sum2 = DohRashNal.getAtribValueByTagname("СумНалогР");
                  lst.Add(sum2);
                }
            }

            var sumDohRashNal = sumLongs(lst);

            if (sumDohRashNal != SumUplKv + SumUplNePer)
            {
                addErrorHierar(res, "ст. 040 + ст. 050 (с одним из КД по ст. 010 от 01 до 28) должна быть равна сумме ст. 140 пр. 3.2 Р. 3 (с соответствующим КД по ст. 020) ", NalVyplDohKod.Parent, WpfFormsLib.classes.nabivalka.panelext.ErrorType.WARNING);
            }

            var cmp = lst0.ToArray();
            // Adds a second warning when no included 3.2 block carries this section 2 code.
            if (!cmp.Contains(kd) && cmp.Length!=0)
            {
              addErrorHierar(res, "По указанному в разделе 2 Коду дохода отсутствует подраздел 3.2", NalVyplDohKod.Parent, WpfFormsLib.classes.nabivalka.panelext.ErrorType.WARNING);
            }

        }
    }
    /// <summary>
    /// Adds only the strings that parse as long and skips the rest, so ["10", "", "x5"] gives 10
    /// and an empty list gives 0.
    /// </summary>
    private long sumLongs(List<string> lst)
    {
        long sum = 0;
        foreach (var item in lst)
        {
            long val;
            if (long.TryParse(item, out val))
                sum += val;
        }

        return sum;
    }

    /// <summary>
    /// Cross-checks the section 1 tax total against the sum of tax amounts over the included 3.2
    /// blocks; a mismatch is only a warning.
    /// </summary>
    private void checkErr4(List<WpfFormsLib.classes.nabivalka.panelext.PanelError> res)
    {
        var RazdelSumNalPu = getRazdelByAbsoluteTag("СумНалПУ");
        var NalPuS = RazdelSumNalPu.getPanelsOwnByTagName("СумНалПУКод");
        long SumNalPu=0;
        bool has1 = false;
        bool bad1 = false;
        NalPuS.ForEach(p => {
           var s= p.getAtribValueByTagname("НалПУ");
           if (string.IsNullOrWhiteSpace(s)) return;
           has1 = true;
           long val;
           if( long.TryParse(s,out val))
           {
             SumNalPu += val;
           }
           else
           {
               bad1 = true;
           }
        });
        // The check is skipped when no НалПУ is filled or when any filled value fails to parse.
        if (bad1 || !has1) return;
        var DohRashNals = getRazdelsByAbsoluteTag(RAZDEL_32_ДохРасчНал);
        bool has2 = false;
        bool bad2 = false;
        long SumDohRashNal = 0;
        DohRashNals.ForEach(p => {
            var s = p.getAtribValueByTagname("СумНалогР");
            if (p.Excluded || string.IsNullOrWhiteSpace(s)) return;
            has2 = true;
            // As for section 1, an unparsable value skips the check; excluded 3.2 blocks are
            // not counted.
            long val;
            if (long.TryParse(s, out val)) SumDohRashNal += val; else bad2 = true;
        });
        if (!has2 || bad2) return;

        // For example, НалПУ 300 and 200 give 500; included 3.2 amounts of 450 and 50 match, while
        // 450 alone adds the warning.
        if (SumNalPu != SumDohRashNal)
        {
          addErrorHierar(res, "Сумма стр. 040 Раздела 1 не равна сумме стр. 140 подраздела 3.2", RazdelSumNalPu, WpfFormsLib.classes.nabivalka.panelext.ErrorType.WARNING);
        }
    }

    /// <summary>
    /// When the RAZDEL_3 panel is shown, attaches the padding handler to the НомерУник text box of
    /// the current multi-panel.
    /// </summary>
    protected override void afterVisualize(WpfFormsLib.classes.nabivalka.panelext.PanelLight current)
    {
        base.afterVisualize(current);

        if (current.TagName == RAZDEL_3)
        {
            var T001 = getCurrentPanelMul().findTextBoxByTagName("НомерУник");
            T001.LostFocus += T001_LostFocus;
        }

    }

    /// <summary>
    /// Left-pads a non-blank value to 12 characters with '0', so "123" becomes "000000000123".
    /// Values already 12 or more characters long, and blank values, are left as they are.
    /// </summary>
    private void T001_LostFocus(object sender, RoutedEventArgs e)
    {
        var s1 = sender as WpfFormsLib.classes.TextBox1;
        if (s1.Text.Trim().Length > 0)
        {
            s1.Text = $"{s1.Text.PadLeft(12, '0')}";
        }
    }

    /// <summary>
    /// The padding is applied here, and in calc and control, because the LostFocus handler runs
    /// only when focus actually leaves the field.
    /// </summary>
    public override void saveCurrentPage1()
    {
        setZeroesManually();
        base.saveCurrentPage1();
    }

    public override List<WpfFormsLib.classes.nabivalka.panelext.PanelError> calc()
    {
        setZeroesManually();
        return base.calc();
    }
    public override List<WpfFormsLib.classes.nabivalka.panelext.PanelError> control()
    {
        setZeroesManually();
        return base.control();
    }

    /// <summary>
    /// Pads НомерУник only when the current multi-panel is RAZDEL_3 or ВыплДохОпер, and does
    /// nothing when there is no current panel. The handler is called directly with a null event
    /// argument, which it never reads.
    /// </summary>
    private void setZeroesManually()
    {
        var pm1 = this.getCurrentPanelMul();
        if (pm1 == null)
            return;
        if (pm1.TagName == RAZDEL_3 || pm1.TagName == "ВыплДохОпер")
        {
            var T001 = this.getCurrentPanelMul().findTextBoxByTagName("НомерУник");
            T001_LostFocus(T001, null);
        }
    }
    /// <summary>
    /// Walks every RAZDEL_3 panel, its included 3.2 blocks and their included 3.3 blocks. Excluded
    /// blocks at either level are not checked, and neither is any 3.3 block whose СобщНалНО is
    /// filled.
    /// </summary>
    private void checkRazdel3_3(List<WpfFormsLib.classes.nabivalka.panelext.PanelError> res)
    {
        List<WpfFormsLib.classes.nabivalka.panelext.PanelLight> razdels_3= base.getRazdelsByAbsoluteTag(RAZDEL_3);
        foreach (var razdel_3  in razdels_3)
        {
            var DohRashNals=razdel_3.getPanelsOwnByTagNameFull(RAZDEL_32_ДохРасчНал);
            foreach (var razdel_32 in DohRashNals)
            {
                if (razdel_32.Excluded) continue;
                var razdels_33 = razdel_32.getPanelsOwnByTagNameFull(RAZDEL_33_СвЛицПравДох);
                foreach (var razdel_33 in razdels_33)
                {
                    if (razdel_33.Excluded) continue;
                    //Если в разделе 3 подразделе 3.3 заполнено поле «СобщНалНО», то дёргать контроль не нужно.
                    var p2 = razdel_33.getPanelOwnByTagName("СобщНалНО");
                    if (!p2.IsEmptyText) continue;

                    //Если в подразделе 3.3 «Сведения о лице, правопреемником которого является налоговый агент, и доходе, выплаченном в порядке правопреемства» заполнен «КодПрЛиц», то должен быть отражен раздел:
                    //•	«Сведения о юридическом лице» - при КодПрЛиц 1, 3, 5;
                    //•	«Сведения о физическом лице» - при КодПрЛиц 2 или 4.
                    var tb3_20 = razdel_33.getAtribByTagname("КодПрЛиц");
                    var razdel_UL= razdel_33.getPanelOwnByTagName(ID_SVED_UL);
                    var razdel_FL = razdel_33.getPanelOwnByTagName(ID_SVED_FL);
                    if (!tb3_20.IsEmpty)
                    {
                        // For example, КодПрЛиц "4" with СведФЛ excluded is reported, while "4"
                        // with СведФЛ present and СведЮЛ excluded is not, because the else branch
                        // tests only codes 1, 3 and 5.
                        if ((tb3_20.Value == "2" || tb3_20.Value == "4")
                             && razdel_FL.Excluded)
                        {
                            addErrorHierarObjects(res, razdel_33, tb3_20, "при проставлении кодов 2 или 4 по строке 020 должен быть отражен раздел 'Сведения о физическом лице'");
                        }
                        else if((tb3_20.Value == "1" || tb3_20.Value == "3" || tb3_20.Value== "5")
                            && razdel_UL.Excluded )
                        {
                            addErrorHierarObjects(res, razdel_33, tb3_20, "при проставлении кодов 1, 3 или 5 по строке 020 должен быть отражен раздел 'Сведения о юридическом лице'");
                        }
                    }

                }

            }
        }
    }


}
}
