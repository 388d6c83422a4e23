/*
 * Adds consistency checks to the base form's manual control. They compare the section 2
 * calculation blocks, tagged РасчСумНал, with the income blocks (СведДох) inside each included
 * spravka (СправДох). A rate plus KBK pair is used as the key throughout. The first check ensures
 * each pair appears only once in section 2. The later checks run only for some period codes: they
 * look for duplicates within one spravka, match pairs in both directions, and finally compare
 * summed amounts per pair. Excluded panels and blocks whose rate or KBK is blank are skipped by
 * every check.
 */
using System.Collections.Generic;
using System;
using CommonLib.util;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using CommonWpfLib.utils;
namespace WpfFormsRes.forms.fns.ndfl2_6
{
    public class NoNdfl_2_6_502 : NoNdfl_2_6_501
    {
        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);
            // The section 2 uniqueness check runs for every period and every correction number.
            PanelError err1 = checkUniqueRazdel2_stavka_kbk( );
            if (err1 != null)
                res.Add(err1);

            bool isPeriodGood = isPeriodGoodForSpravka();
            
            bool hasSprav = isHasIncludedSpravkas( );
            //условие: период нужный И (не корректировка ИЛИ есть строки-справки)
            //если период выходит за рамки - игнорируем справки и не допускаем вторых ошибок про ставки и кбк
            
            if (isPeriodGood && (FormInfo.Corr == 0 || hasSprav))
            {
                PanelError err2 = checkUniqueOneSpravka_stavka_kbk();
                if (err2 != null)
                    res.Add(err2);

                List<PanelError> lres = checkCorrespond();
                if (lres.Count > 0)
                    res.AddRange(lres);
                // The sum comparison runs only when no duplicate or matching error was found,
                // because duplicate or unmatched keys would make the per-key totals misleading.
                if (err1 == null && err2 == null && lres.Count == 0)
                {
                    checkSums110_140andMore(res);
                }
            }
        }

        private bool isHasIncludedSpravkas()
        {
            List<PanelLight> listSpr = getRazdelsByAbsoluteTag("СправДох");
            bool has = false;
            foreach (PanelLight spr in listSpr)
            {
                // The result is true as soon as any spravka is not excluded; with no spravkas at
                // all it stays false.
                if (!spr.Excluded)
                {
                    has = true;
                }
            }
            return has;
        }

        private bool isPeriodGoodForSpravka()
        {
            // The accepted period codes are compared as exact strings, so a code with extra spaces
            // does not match.
            List<string> goodsPeriods = new List<string>( "34|51|52|53|83|84|85|86|90".Split('|'));

            PanelLight razD = getRazdelByAbsoluteTag("Документ");
            string per = razD.getAtribValueByTagname("Период");

            return goodsPeriods.Contains(per);
        }

        /// <summary>
        /// Holds the running totals for one rate plus KBK key. Each field sums the values of one
        /// line code, and sum110 is a double because the income amount may carry decimals. In the
        /// section 2 totals, razdel, stavka and kbk come from the first block seen for the key. In
        /// the spravka totals they stay unset.
        /// </summary>
        class Sums110_140
        {
            public double sum110;
            public long sum140;
            public long sum150;
            public long sum160;
            public long sum155;
            public long sum180;
            public long sum170;

            public PanelLight razdel;
            public string stavka;
            public string kbk;
        }

        /// <summary>
        /// The check builds two lists of rate plus KBK pairs, one from section 2 and one from the
        /// СведДох blocks of included spravkas, and looks each pair up in the other list. A section
        /// 2 pair with no spravka match becomes a warning. A spravka pair with no section 2 match
        /// is added without the warning type, so it keeps PanelError's default type.
        /// </summary>
        private List<PanelError> checkCorrespond()
        {
            List<PanelError> res = new List<PanelError>();
            
            List<Sums110_140> sumsParMustBe = new List<Sums110_140>();
            List<Sums110_140> sumsParSprav = new List<Sums110_140>();
            
            //парсим раздел 2
            List<PanelLight> listRas = getRazdelsByAbsoluteTag("РасчСумНал");
            foreach (PanelLight ras in listRas)
            {
                if (ras.Excluded) continue;
                PanelAtrib pa_stavka = ras.getAtribByTagname("Ставка");
                PanelAtrib pa_kbk = ras.getAtribByTagname("КБК");
                // Section 2 blocks whose rate or KBK attribute is empty take no part in matching.
                if (pa_stavka.IsEmpty || pa_kbk.IsEmpty) continue;

                Sums110_140 sum = new Sums110_140();
                sum.razdel = ras;
                sum.stavka = pa_stavka.Value;
                sum.kbk = pa_kbk.Value;

                sumsParMustBe.Add(sum);
            }
            
            //ищем ожидаемые значения сумм в справках
            List<PanelLight> listSprav = getRazdelsByAbsoluteTag("СправДох");
            foreach (PanelLight spr in listSprav)
            {
                if (spr.Excluded) continue;
                List<PanelLight> listDoh = spr.getPanelsOwnByTagName("СведДох");
                foreach (PanelLight doh in listDoh)
                {
                    string stavka = doh.getAtribValueByTagname("Ставка");
                    string kbk = doh.getAtribValueByTagname("КБК");
                    if (string.IsNullOrWhiteSpace(stavka) || string.IsNullOrWhiteSpace(kbk)) continue;

                    Sums110_140 sum = new Sums110_140();
                    sum.razdel = spr;
                    sum.stavka = stavka;
                    sum.kbk = kbk;

                    sumsParSprav.Add(sum);
                }
            }

            //сверяем
            foreach (Sums110_140 mustBe in sumsParMustBe)
            {
                bool isFound = false;
                foreach (Sums110_140 kaStavka in sumsParSprav)
                {
                    // A match needs both rate and KBK to be equal as exact strings.
                    if (mustBe.kbk == kaStavka.kbk && mustBe.stavka == kaStavka.stavka)
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    PanelError err = new PanelError("Для раздела 2 с комбинацией ставки + кбк (" + mustBe.stavka + ", " + mustBe.kbk + ") не найдено соответствующего блока среди справок", mustBe.razdel);
                    err.ErrType = ErrorType.WARNING;
                    res.Add(err);
                }
            }
            foreach (Sums110_140 kaStavka in sumsParSprav)
            {
                bool isFound = false;
                foreach (Sums110_140 mustBe in sumsParMustBe)
                {
                    if (kaStavka.kbk == mustBe.kbk && kaStavka.stavka == mustBe.stavka)
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    PanelError err = new PanelError("Для блока справки с комбинацией ставки + кбк (" + kaStavka.stavka + ", " + kaStavka.kbk + ") не найдено соответствующего раздела 2", kaStavka.razdel);
                    res.Add(err);
                }
            }

            return res;
        }

        /// <summary>
        /// в одной справке комбинация ставка+кбк неповторяющаяся
        /// </summary>
        /// <returns></returns>
        private PanelError checkUniqueOneSpravka_stavka_kbk()
        {
            List<PanelLight> listSprav = getRazdelsByAbsoluteTag("СправДох");
            foreach(PanelLight spr in listSprav)
            {
                if (spr.Excluded) continue;
                List<PanelLight> listDoh = spr.getPanelsOwnByTagName("СведДох");
                // A spravka with exactly one income block cannot hold a duplicate and is skipped;
                // with zero blocks the inner loop simply does nothing.
                if (listDoh.Count == 1) continue;//проверяем только справки с 2мя ставками            
           
                List<string> keysDoh = new List<string>();
                foreach (PanelLight doh in listDoh)
                {
                    string stavka = doh.getAtribValueByTagname("Ставка");
                    string kbk = doh.getAtribValueByTagname("КБК");
                    if (string.IsNullOrWhiteSpace(stavka) || string.IsNullOrWhiteSpace(kbk)) continue;
                    
                    // Keys join rate and KBK with an underscore, for example rate "13" and KBK
                    // "K1" give "13_K1". The first repeated key in any spravka ends the whole
                    // check with a single error pointing at that spravka.
                    string keyDohLoc = stavka + "_" + kbk;
                    if (keysDoh.Contains(keyDohLoc))
                    {
                        return new PanelError("Комбинация ставки + кбк (" + stavka + ", " + kbk + ") в одной справке присутствует больше одного раза", spr);
                    }
                    keysDoh.Add(keyDohLoc);
                }
            }
            return null;
        }

        /// <summary>
        /// в разделе 2 комбинация ставка+кбк неповторяющаяся
        /// </summary>
        /// <returns></returns>
        private PanelError checkUniqueRazdel2_stavka_kbk()
        {
            List<PanelLight> listRas = getRazdelsByAbsoluteTag("РасчСумНал");
            List<string> keys = new List<string>();
            foreach (PanelLight ras in listRas)
            {
                if (ras.Excluded) continue;
                PanelAtrib pa_stavka = ras.getAtribByTagname("Ставка");
                PanelAtrib pa_kbk = ras.getAtribByTagname("КБК");
                // Blocks with an empty rate or KBK are not counted, so two such blocks never
                // clash.
                if (pa_stavka.IsEmpty || pa_kbk.IsEmpty) continue;
                string keyLoc = pa_stavka.Value + "_" + pa_kbk.Value;
                if (keys.Contains(keyLoc))
                {
                    // Only the first repeat is reported, pointing at the second block that carries
                    // the pair.
                    return new PanelError("Комбинация ставки + кбк (" + pa_stavka.Value + ", " + pa_kbk.Value + ") встретилась второй раз", ras);
                }
                keys.Add(keyLoc);
            }

            return null;
        }

        private void checkSums110_140andMore(List<PanelError> res)
        {
            List<PanelLight> listRas = getRazdelsByAbsoluteTag("РасчСумНал");
            Dictionary<string, Sums110_140> hash1 = new Dictionary<string, Sums110_140>();
            foreach (PanelLight ras in listRas)
            {
                if (ras.Excluded) continue;
                string stavka = ras.getAtribValueByTagname("Ставка");
                string kbk = ras.getAtribValueByTagname("КБК");

                if (string.IsNullOrWhiteSpace(stavka) || string.IsNullOrWhiteSpace(kbk)) continue;

                // Both dictionaries build keys the same way (rate, hyphen, KBK), so a key from
                // section 2 can be looked up among the spravka totals. Several section 2 blocks
                // with the same key add into one entry.
                string key = stavka + "-" + kbk;

                Sums110_140 mi1 = null;
                if (hash1.ContainsKey(key))
                {
                    mi1 = hash1[key];
                }
                else
                {
                    mi1 = new Sums110_140();
                    mi1.razdel = ras;
                    mi1.stavka = stavka;
                    mi1.kbk = kbk;

                    hash1.Add(key, mi1);
                }
                //110
                string sumStr = ras.getAtribValueByTagname("СумНачислНач");
                if (!string.IsNullOrWhiteSpace(sumStr))
                {
                    double val = CommonUtils.getDoubleFromAnyCulture(sumStr);
                    mi1.sum110 += val;
                }
                // A non-empty value that is not an integer makes Int64.Parse throw, and the
                // exception leaves this method.
                setLongByTagname(ras, "СумНалИсч", ref mi1.sum140);
                setLongByTagname(ras, "СумФикс", ref mi1.sum150);
                setLongByTagname(ras, "СумНалПриб", ref mi1.sum155);
                setLongByTagname(ras, "СумНалУдерж", ref mi1.sum160);
                setLongByTagname(ras, "СумНалНеУдерж", ref mi1.sum170);
                setLongByTagname(ras, "СумНалИзлУдерж", ref mi1.sum180);
            }

            //2.110 = сумма.СумДохОбщ (раздел 2)
            //140 = Сумма.НалИсчисл
            //150 = Сумма.АвансПлатФикс
            //155 = Сумма.СумНалПрибЗач
            //160 = Сумма.НалУдерж
            //170 = Сумма.СумНеУдНал
            //180 = Сумма.НалУдержЛиш

            Dictionary<string, Sums110_140> hash2 = new Dictionary<string, Sums110_140>();
            List<PanelLight> listSp = getRazdelsByAbsoluteTag("СправДох");
            foreach (PanelLight sp in listSp)
            {
                if (sp.Excluded) continue;
                List<PanelLight> listDoh = sp.getPanelsOwnByTagName("СведДох");
                
                foreach (PanelLight doh in listDoh)
                {
                    string stavka = doh.getAtribValueByTagname("Ставка");
                    string kbk = doh.getAtribValueByTagname("КБК");

                    if (string.IsNullOrWhiteSpace(stavka) || string.IsNullOrWhiteSpace(kbk)) continue;

                    string key = stavka + "-" + kbk;
                    Sums110_140 mi2 = null;
                    if (hash2.ContainsKey(key))
                    {
                        mi2 = hash2[key];
                    }
                    else
                    {
                        mi2 = new Sums110_140();
                        hash2.Add(key, mi2);
                    }
                    // Paths name a child element, then a backslash, then the attribute after "@".
                    // Values from every included spravka's income blocks with the same key are
                    // added together.
                    PanelAtrib sumDoh = doh.findAtribByXpath("СумИтНалПер\\@СумДохОбщ");
                    if (sumDoh.IsNotEmpty)
                    {
                        double val = CommonUtils.getDoubleFromAnyCulture(sumDoh.Value);
                        mi2.sum110 += val;
                    }
                    setPlus(doh, "СумИтНалПер\\@НалИсчисл", ref mi2.sum140);
                    setPlus(doh, "СумИтНалПер\\@АвансПлатФикс", ref mi2.sum150);
                    setPlus(doh, "СумИтНалПер\\@СумНалПрибЗач", ref mi2.sum155);
                    setPlus(doh, "СумИтНалПер\\@НалУдерж", ref mi2.sum160);
                    setPlus(doh, "СумДохНеУд\\@СумНеУдНал", ref mi2.sum170);
                    setPlus(doh, "СумИтНалПер\\@НалУдержЛиш", ref mi2.sum180);
                }
            }

            // Only keys present in both dictionaries are compared; keys found on one side only
            // were already reported by checkCorrespond, which must find nothing for this method to
            // run.
            foreach (string key in hash1.Keys)
            {
                if (hash2.ContainsKey(key))
                {
                    Sums110_140 s1 = hash1[key];
                    Sums110_140 s2 = hash2[key];

                    // Income totals are rounded to two decimals before comparing, so tiny floating
                    // point leftovers do not raise warnings. Example: 100.004 + 200.003 sums to
                    // about 300.007 and rounds to 300.01 on both sides if the spravkas add up the
                    // same.
                    double dr1 = Math.Round(s1.sum110, 2);
                    double dr2 = Math.Round(s2.sum110, 2);
                    if (dr1 != dr2)
                    {
                        addErrorHierar(res,
                            "Сумма дохода раздела 2 по ставке " + s1.stavka + "% и КБК " + s1.kbk + " не равна общей сумме доходов из раздела 2 всех справок",
                            s1.razdel, ErrorType.WARNING);
                    }
                    compareLongs(res, s1.sum140, s2.sum140, "140", s1, 2);
                    compareLongs(res, s1.sum150, s2.sum150, "150", s1, 2);
                    compareLongs(res, s1.sum155, s2.sum155, "155", s1, 2);
                    compareLongs(res, s1.sum160, s2.sum160, "160", s1, 2);
                    compareLongs(res, s1.sum170, s2.sum170, "170", s1, 4);
                    compareLongs(res, s1.sum180, s2.sum180, "180", s1, 2);
                }
            }
        }

        /// <summary>
        /// Adds a warning at the section 2 block of the key when the two totals differ. The line
        /// code and the spravka section number are only used to build the message text.
        /// </summary>
        private void compareLongs(List<PanelError> res, long x1, long x2, string kod, Sums110_140 mi1, int razd)
        {
            if (x1 != x2)
            {
                addErrorHierar(res,
                    "Сумма налога исчисленная по стр." + kod + " раздела 2 по ставке " + mi1.stavka + "% и КБК " + mi1.kbk + " не равна " + 
                    string.Format("общей сумме налогов из раздела {0} всех справок", razd),
                    mi1.razdel
                    , ErrorType.WARNING);
            }
        }

        private void setPlus(PanelLight r2, string v, ref long target)
        {
            PanelAtrib pa = r2.findAtribByXpath(v);
            if (pa.IsNotEmpty)
            {
                // The attribute must hold an integer string; anything else makes Int64.Parse throw
                // a FormatException.
                long val = Int64.Parse(pa.Value);
                target += val;
            }
        }

        private void setLongByTagname(PanelLight r2, string atribName, ref long field)
        {
            string val = r2.getAtribValueByTagname(atribName);
            if (!string.IsNullOrWhiteSpace(val))
            {
                long lVal = Int64.Parse(val);
                field += lVal;
            }
        }
    }
}
