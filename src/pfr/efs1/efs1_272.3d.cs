/*
 * Validates a hierarchical reporting package of records made of nested panels (PanelLight) and
 * attributes (PanelAtrib), and clears the UUID text of Мероприятие nodes while a package is
 * loaded. The two overrides run the base class logic first and then add their own step. Each
 * public check takes a CheckInfo and appends PanelError entries to the shared res list; none
 * returns a result. A check reads the attribute or panel under test (pa1.atrib), its record panel
 * (pa1.pl) and, for many rules, an error text and error-or-warning flag derived from pa1.formula.
 * Checks move through the tree with Parent, ParentHierar and lookups by tag name or path, so they
 * depend on the fixed nesting of the package. The only shared state is the constant strings and
 * list1_19.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Xml;



namespace WpfFormsRes.forms.pfr.efs1
{
    public class efs1_272_3d : proc2018_hierar
    {
        /// <summary>
        /// Values of the ЕФС:Вид attribute of a Мероприятие. _dateEarly21092022 compares against 7
        /// and 8, and _emptyOsnUvolOnVid10 compares against 10.
        /// </summary>
        const string VID_приостановление_7 = "7";
        const string VID_возобновление_8 = "8";
        const string VID_конецГпх_10 = "10";
        /// <summary>
        /// Tag names of the calendar and hourly work-time panels and of the hour and minute
        /// attributes inside them.
        /// </summary>
        const string vyr_CAL = "ВС2:ВыработкаКалендарная";
        const string vyr_CHAS = "ВС2:ВыработкаВчасах";
        const string CHASY = "ВС2:Часы";
        const string MINUTY = "ВС2:Минуты";

        /// <summary>
        /// Values that _lstazh_1_19 checks with an exact, case-sensitive Contains. Splitting on
        /// commas gives six entries, and no entry keeps spaces around it.
        /// </summary>
        List<string> list1_19 = new List<string>(@"ДЕКРЕТ,ДЛОТПУСК,ВАХТА,МЕСЯЦ,МЕДНЕТРУД,ВРНЕТРУД".Split(','));

        public efs1_272_3d() : base() { }
        /// <summary>
        /// For a Мероприятие node, empties the text of its ЕФС:UUID child. For a ЗЛ node, empties
        /// the UUID of every Мероприятие found at СЗВ-ТД/ТД below it. The code assumes every
        /// matched node has a ЕФС:UUID child, because the result of SelectSingleNode is used
        /// without a null check.
        /// </summary>
        protected override void beforeLoadAtRazdelCoping(XmlNode n)     //перед нарезкой пакета. Используется для ручной обработки загрузки чистого пакета мероприятий
        {
            try
            {
                base.beforeLoadAtRazdelCoping(n);
                if (n.Name == "Мероприятие")
                {
                    //зануляем UUID ВС: 0-1676 3.9.5
                    var nsm = this.getNsm();
                    // The namespace manager from getNsm lets the ЕФС: prefix resolve. An XPath
                    // that uses a prefix throws without one.
                    var nUUID = n.SelectSingleNode("ЕФС:UUID", nsm);
                    nUUID.InnerText = "";
                }
                //ВС: 0-1693 3.11
                if(n.Name == "ЗЛ")
                {
                    var nsm = this.getNsm();
                    var xp = @"СЗВ-ТД/ТД/Мероприятие";
                    // The path is relative to the ЗЛ node. When nothing matches, SelectNodes
                    // returns an empty list and the loop does nothing.
                    var mens = n.SelectNodes(xp, nsm);
                    foreach(XmlNode nd in mens)
                    {
                        var nUUID = nd.SelectSingleNode("ЕФС:UUID", nsm);
                        nUUID.InnerText = "";
                    }
                }
            }
            catch (Exception)
            {
                // The exception is rethrown, so callers still see the
                // failure.
                throw;
            }
        }



        /// <summary>
        /// Runs the base checks first. It then joins every Мероприятие and МероприятиеОтменяемое
        /// razdel, included or not, into one list and runs both structural rules over it.
        /// </summary>
        protected override void controlManual(List<PanelError> res)     //ручной метод верификации. Используй для своих проверок сложных, рекурсивных алгоритмов и всего чего угодно
        {
            base.controlManual(res);
            //1. Ручной контроль XML по-разделам, согласно утв. 272 (3д) от 07.04.2021: 
            //2.1.1. обработать случай одновременного нахождения разделов "мероприятие" и "мероприятие отменяемое" согласно утв. 272 3д:
            var merosInclude = this.getRazdelsByAbsoluteTag("Мероприятие");
            var otmensInclude = this.getRazdelsByAbsoluteTag("МероприятиеОтменяемое");
            // A new list is built so that appending the cancelled events leaves merosInclude
            // unchanged.
            var merosAll = new List<PanelLight>(merosInclude);
            merosAll.AddRange(otmensInclude);
            szv_td_must_be_include(res, merosAll);
            only_mero_or_otm(res,merosAll);
        }
        //2.1.5. нельзя включать разделы одновременно "мероприятие" и "Мероприятие отменяемое" согласно утв. 272 3д

        private void only_mero_or_otm(List<PanelError> res, List<PanelLight> merosAll)
        {
            //Нельзя включать разделы одновременно "мероприятие" и "Мероприятие отменяемое" согласно утв. 272 3д

            var hash = new HashSet<PanelLight>();

            // Gathers the panel at p.ParentHierar.Parent for every event, excluded ones too. The
            // HashSet keeps each container once even when it holds many events. Example: three
            // events under one container give one entry.
            merosAll.ForEach(p =>
            {
                var pZl = p.ParentHierar.Parent.Light;
                hash.Add(pZl);
            });

            foreach (var pZl in hash)
            {
                // Both children lists are read from the container's own hierarchy node, so events
                // found under a different container do not count here.
                var mens = pZl.ParentHierar.getChildsByTagName("Мероприятие");
                var otms = pZl.ParentHierar.getChildsByTagName("МероприятиеОтменяемое");
                var mensInc = mens.Where(m => !m.Light.Excluded).ToList();
                var otmsInc = otms.Where(m => !m.Light.Excluded).ToList();
                // An error needs at least one included child of each kind. Example: one included
                // Мероприятие plus one excluded МероприятиеОтменяемое gives counts 1 and 0, so no
                // error.
                if (mensInc.Count > 0 && otmsInc.Count > 0)
                {
                    // The error is attached to the panel one level above the container, not to the
                    // container itself.
                    addErrorHierarObjects(res, pZl.ParentHierar.Parent.Light, "У зарегистрированного лица не могут быть одновременно включены разделы 'Мероприятие' и 'Мероприятие отменяемое'");
                }
            }
        }

        /// <summary>
        /// Every included event whose panel three levels up (p.ParentHierar.Parent.Parent) is
        /// excluded marks that ancestor. Excluded events are ignored.
        /// </summary>
        private void szv_td_must_be_include(List<PanelError> res, List<PanelLight> merosAll)
        {
            //2.1.2. обработать случай, когда разделы "мероприятие" и "Мероприятие отменяемое" были исключены из пакета;
            // СЗВ-ТД является обязательным для формирования и должен быть включен, т.е. должен быть отправлен хотя бы один бланк СЗВ-ТД. 
            //Раздел СЗВ-ТД должен быть включен, если в него вложен хотя бы один из разделов "Мероприятие","Мероприятие отменяемое", т.е. когда необходимо сообщить о назначении,
            //переводе, увольнении работника, присоединении, выделении, разделении, преобразовании организации.

            var hash = new HashSet<PanelLight>();

            merosAll.ForEach(p =>
            {
                if (!p.Excluded)
                {
                    var pZl = p.ParentHierar.Parent.Parent.Light;
                    if (pZl.Excluded) hash.Add(pZl);
                }
            });

            // Because of the set, an excluded ancestor gets exactly one error however many
            // included events lie below it.
            foreach (var pZl in hash)
            {
                addErrorHierarObjects(res, pZl, "раздел должен быть включен, если включено хотя бы одно дочернее Мероприятие или МероприятиеОтменяемое");
            }
        }

        /// <summary>
        /// m1 and m2 run the same birth-date check. The only difference is the relative path to the
        /// panel that holds the birth date; m2 climbs one level further.
        /// </summary>
        public void m1(CheckInfo pa1, List<PanelError> res)
        {
            m_common(pa1, res, @"..\..\..\..");
        }

        public void m2(CheckInfo pa1, List<PanelError> res)
        {
            m_common(pa1, res, @"..\..\..\..\..");
        }

        /// <summary>
        /// The attribute's date must not be earlier than the birth date of the panel reached
        /// through points. An empty attribute is skipped. So is an empty birth date: an empty
        /// ordinary date, or any empty part of the special date.
        /// </summary>
        public void m_common(CheckInfo pa1, List<PanelError> res, string points)
        {


            var a = pa1.atrib as PanelAtrib;
            if (a.IsEmpty) return;


            // The panel reached through points must own both birth-date panels, or the error at
            // 149 is raised instead of the comparison.
            var pl1 = a.getParentByPoints(points);
            var dr = pl1.getPanelOwnByTagName("УТ2:ДатаРождения");
            var drsp = pl1.getPanelOwnByTagName("УТ2:ДатаРожденияОсобая");

            if (dr == null || drsp == null)
            {
                addErrorHierarObjects(res, pa1.TreeViewItem, pa1.RazdelName, a, "в разделе ЗЛ не найдена ДатаРождения или Особая");
            }
            else
            {
                string strDr = "";
                // When the special date panel is excluded, the first attribute of the ordinary
                // ДатаРождения is the birth date.
                if (drsp.Excluded)
                {
                    strDr = dr.getAtribByIndex(0).Value;
                    if (string.IsNullOrWhiteSpace(strDr)) return;
                }
                else
                {
                    var den = drsp.getAtribValueByTagname("УТ2:День");
                    var mon = drsp.getAtribValueByTagname("УТ2:Месяц");
                    var yea = drsp.getAtribValueByTagname("УТ2:Год");
                    if (den.Trim() == "" || mon.Trim() == "" || yea.Trim() == "") return;

                    // The parts are joined into a day.month.year string. Example: День 5, Месяц 3,
                    // Год 1990 give "5.3.1990", which TryParse then reads using the thread's
                    // current culture.
                    strDr = $"{den}.{mon}.{yea}";
                }

                // DateTime.Parse throws on a value it cannot read, so the attribute must already
                // hold a valid date in the current culture's format.
                var d1 = DateTime.Parse(a.Value);
                DateTime d2;
                if (!DateTime.TryParse(strDr, out d2))
                {
                    // An unreadable birth date is reported on the special date panel, even when
                    // the ordinary date was the source.
                    addErrorHierarObjects(res, pl1, drsp, "неверная дата");
                }
                else
                {
                    // The comparison is strict, so a date equal to the birth date passes. Example:
                    // 14.03.1990 against a birth date of 15.03.1990 is an error.
                    if (d1 < d2)
                    {
                        addErrorHierarObjects(res, pa1.TreeViewItem, pa1.RazdelName, a, "не может быть меньше даты рождения");
                    }
                }
            }

        }

        /// <summary>
        /// Applies only when the parent's Вид is 7 or 8. The date is read with the attribute's own
        /// DateFormat and the invariant culture, so ParseExact throws if the value does not match
        /// that format.
        /// </summary>
        public void _dateEarly21092022(CheckInfo pa1, List<PanelError> res)
        {
            var aDt = pa1.atrib as PanelAtribDate;
            if (aDt.IsEmpty) return;
            var vidVal = aDt.Parent.getAtribValueByTagname("ЕФС:Вид");
            if (vidVal == VID_приостановление_7 || vidVal == VID_возобновление_8)
            {
                var d1 = DateTime.ParseExact(aDt.Value, aDt.DateFormat,
                       System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                var d2 = new DateTime(2022, 09, 21);

                // The comparison is strict, so 21.09.2022 itself passes and 20.09.2022 is
                // reported.
                if (d1 < d2)
                {
                    addErrorHierarObjects(res, pa1.TreeViewItem, pa1.RazdelName, aDt, "Если вид мероприятия принимает значение 7 (ПРИОСТАНОВЛЕНИЕ) или 8 (ВОЗОБНОВЛЕНИЕ), то значение элемента 'Дата' блока 'Мероприятие' не может быть раньше 21 сентября 2022 года");
                }
            }
        }

        /// <summary>
        /// The panel under test must be empty when its parent's Вид is 10. A filled panel raises an
        /// entry that is then downgraded to a warning.
        /// </summary>
        public void _emptyOsnUvolOnVid10(CheckInfo pa1, List<PanelError> res)
        {
            //конец ГПХ
            var pLg = pa1.atrib as PanelLight;
            var osnUvol = pLg.Parent;
            var vidVal = pLg.Parent.getAtribValueByTagname("ЕФС:Вид");
            if (vidVal == VID_конецГпх_10)
            {
                if (!pLg.IsEmptyText)
                {
                    var er = addErrorHierarObjects(res, pLg.Parent, pLg, "Если вид мероприятия принимает значение 10 (КОНЕЦ ДОГОВОРА ГПХ), то блок 'ОснованиеУвольнения' должен отсутствовать");
                    er.ErrType = ErrorType.Предупреждение;
                }
            }
        }

        /// <summary>
        /// Reports an empty attribute only when at least one СЗПГос razdel anywhere in the package
        /// is included. A filled attribute, or a package whose СЗПГос razdels are all excluded,
        /// passes.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-1.1.1_2_3")]
        public void _okfsReq(CheckInfo pa1, List<PanelError> res)
        {
            var atr = pa1.atrib as PanelAtrib;
            if (atr.IsNotEmpty) return;
            var plgs = this.getRazdelsByAbsoluteTag("СЗПГос");
            bool req = false;

            // The loop only ever sets req to true, so the order of the razdels does not change the
            // result.
            plgs.ForEach(pp =>
            {
                if (!pp.Excluded)
                {
                    req = true;
                }
            });

            if (req)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }


        public void _reqCommon(CheckInfo pa1, List<PanelError> res)
        {
        }

        /// <summary>
        /// Applies to an included work-time panel holding ВсеМесяцы and ВсеДни. Both equal to "0"
        /// is always an error. Otherwise an Основание of УИК104 on the parent ends the check, and a
        /// filled ТУ or ОУТ on the record makes any months or days acceptable.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.13")]
        public void _stazh_1_13(CheckInfo pa1, List<PanelError> res)
        {
            var plt = pa1.atrib as PanelLight;
            if (plt.Excluded) return;

            var descr = "ошибка по ВС.ЕФС-СЗВ-СТАЖ.1.13";
            var isWarn = false;
            // Replaces the preset text with the description and warning flag read from the
            // formula. setErrorTypeAsError then receives true only when the rule is not a warning.
            descr = CalcedItem2.getCheckDescr1(pa1.formula, out isWarn);

            var pZl = plt.Parent;
            var an = pZl.findAtribByXpath(@"ЕФС:Основание\@attr1");
            var am = plt.getAtribByTagname("ВС2:ВсеМесяцы");
            var ad = plt.getAtribByTagname("ВС2:ВсеДни");
            var ptu = pa1.pl.getPanelOwnByTagName("ЕФС:ТУ");
            var pout = pa1.pl.getPanelOwnByTagName("ЕФС:ОУТ");

            // This runs before the Основание check, so two zero values are reported even with
            // УИК104. Example: "0" and "0" give an error, while "0" and "" do not reach this
            // branch.
            if (am.Value == "0" && ad.Value == "0")
            {
                var err = addErrorHierarObjects(res, pa1.pl, plt, descr);
                err.setErrorTypeAsError(!isWarn);
                return;
            }

            if (an.Value == "УИК104")
            {
                return;
            }

            if (!pout.IsEmptyText || !ptu.IsEmptyText)
            {
            }
            else
            {
                // With ТУ and ОУТ both empty, any filled count is reported. Example: ВсеМесяцы "2"
                // with empty ТУ and ОУТ is an error, and a filled ОУТ makes the same value pass.
                if (ad.IsNotEmpty || am.IsNotEmpty)
                {
                    var err = addErrorHierarObjects(res, pa1.pl, plt, descr);
                    err.setErrorTypeAsError(!isWarn);
                }
            }

        }


        /// <summary>
        /// When the code is 27-1, the sibling ПозицияСписка must be filled and start with "1".
        /// Example: "1010100а" passes and "2010100а" is reported.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.30")]
        public void _stazh_1_30(CheckInfo pa1, List<PanelError> res)
        {
            var pal1 = pa1.atrib as PanelAtrib;
            if (pal1.Value != "27-1") return;
            var pal2 = pal1.Parent.getAtribByTagname("ЕФС:ПозицияСписка");
            if (pal2.IsEmpty || !pal2.Value.StartsWith("1"))
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }

        /// <summary>
        /// When the code is 27-2, the position must start with "2" or with one of three listed
        /// prefixes. The prefixes are compared on the upper-cased value, so their letter case does
        /// not matter.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.31")]
        public void _stazh_1_31(CheckInfo pa1, List<PanelError> res)
        {
            var pal1 = pa1.atrib as PanelAtrib;
            if (pal1.Value != "27-2") return;
            var pal2 = pal1.Parent.getAtribByTagname("ЕФС:ПозицияСписка");
            var val = false;
            if (!pal2.IsEmpty)
            {

                val = pal2.Value.StartsWith("2") ||
                        pal2.Value.ToUpper().StartsWith("1010300Б") ||
                        pal2.Value.ToUpper().StartsWith("1010100Г") ||
                        pal2.Value.ToUpper().StartsWith("1010100Д");
            }
            if (!val)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }


        /// <summary>
        /// Works on the included children of the panel's hierarchy node in three passes. The first
        /// pass stops unless at least one child has both a filled ТУ and an active calendar
        /// work-time panel. The second reports every child that has a ТУ but no such panel, and
        /// stops if any were found. The third compares the summed work time with the panel's
        /// Период.
        /// </summary>
        [CodeInnerAttribute("ВСЗЛ.СТАЖ.1.10")]
        public void _stazh_1_10(CheckInfo pa1, List<PanelError> res)
        {
            var pat = pa1.atrib as PanelLight;
            var slgs = pat.ParentHierar.listChildHierarhs.Where(h => h.Light.Excluded == false).Select(h => h.Light).ToList();
            var hasTuAndVyra = false;
            slgs.ForEach(lg =>
            {
                var huTu = isHasTu(lg);
                var huVyr = isHasActiveNotEmptyVyra(lg, out PanelLight vyra);
                if (huTu && huVyr) hasTuAndVyra = true;
            });
            if (!hasTuAndVyra) return;
            var hasErrors1 = false;
            slgs.ForEach(lg =>
            {
                var huTu = isHasTu(lg);
                if (huTu)
                {
                    var huVyr = isHasActiveNotEmptyVyra(lg, out PanelLight vyra);
                    if (!huVyr)
                    {
                        var descr = "";
                        var isError = false;
                        descr = CalcedItem2.getCheckDescr1(pa1.formula, out isError);
                        addErrorHierarObjects(res, lg, isError, descr);
                        hasErrors1 = true;
                    }
                }
            });

            if (hasErrors1) return;


            // Both dates come from the panel under test itself. A null date, or a period whose
            // length is zero or negative, ends the check.
            var dt1 = ((PanelAtribDate)pat.findAtribByXpath(@"Период/@УТ2:С")).getDateTime();
            var dt2 = ((PanelAtribDate)pat.findAtribByXpath(@"Период/@УТ2:По")).getDateTime();
            if (dt1 == null || dt2 == null) return;
            var d1 = (DateTime)dt1;
            var d2 = (DateTime)dt2;
            var ts = d2 - d1;
            // TotalDays of По minus С does not count the end day. Example: 01.01.2022 to
            // 31.03.2022 gives 89.
            var ss = ts.TotalDays;
            if (ss <= 0) return;
            var daysAll = 0;
            foreach (var lg in slgs)
            {
                var isTu = isHasTu(lg);
                var isVyr = isHasActiveNotEmptyVyra(lg, out PanelLight vyra);
                if (isTu && isVyr)
                {

                    var atrM = vyra.getAtribByTagname("ВС2:ВсеМесяцы");
                    var atrD = vyra.getAtribByTagname("ВС2:ВсеДни");
                    // Empty counts are taken as 0. int.Parse throws on any other non-numeric
                    // value.
                    var vM = atrM.IsEmpty?0:int.Parse(atrM.Value);
                    var vD = atrD.IsEmpty ? 0 : int.Parse(atrD.Value);
                    // Each month counts as a fixed 29 days. Example: 2 months 5 days give 63, and
                    // 1 month gives 29, so the total is 92. That is more than the 89 days above,
                    // so the check reports an error.
                    var vs = vM * 29 + vD;
                    daysAll = daysAll + vs;
                }
            }

            if (daysAll > ss)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }


        }

        /// <summary>
        /// True when the calendar work-time panel inside ЕФС:ИС is included and holds text. The
        /// panel is returned through vyra even when the result is false, so callers read it only
        /// after a true result.
        /// </summary>
        private bool isHasActiveNotEmptyVyra(PanelLight lg, out PanelLight vyra)
        {
            var plIs = lg.getPanelOwnByTagName("ЕФС:ИС");
            vyra = plIs.getPanelOwnByTagName("ВС2:ВыработкаКалендарная");
            return !vyra.Excluded && !vyra.IsEmptyText;
        }

        /// <summary>
        /// Only the text of ЕФС:ТУ is checked. Whether the panel is excluded is not considered.
        /// </summary>
        private bool isHasTu(PanelLight lg)
        {
            var pTu = lg.getPanelOwnByTagName("ЕФС:ТУ");
            return !pTu.IsEmptyText;
        }

        /// <summary>
        /// For the included СЗВ-СТАЖ and СЗПГос children, collects the distinct Тип values found
        /// for each reporting year. Children with an empty Тип or year are skipped.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-1.1.6")]
        public void _efs1_1_6(CheckInfo pa1, List<PanelError> res)
        {
            //ВС.ЕФС-1.1.6
            var pat = pa1.atrib as PanelLight;
            var lAts = new List<PanelAtrib>();
            var map = new Dictionary<string, HashSet<string>>();


            pat.ParentHierar.listChildHierarhs.ForEach(h =>
            {
                if (!h.Light.Excluded)
                {
                    if (h.Light.TagName == "СЗВ-СТАЖ"
                        || h.Light.TagName == "СЗПГос")
                    {

                        var p1 = h.Light.getAtribByTagname("Тип");
                        var p2 = getYear(h.Light);
                        if (p1.IsNotEmpty && p2.IsNotEmpty)
                        {
                            if (map.ContainsKey(p2.Value))
                            {
                                map[p2.Value].Add(p1.Value);
                            }
                            else
                            {
                                var hs = new HashSet<string>();
                                hs.Add(p1.Value);
                                map.Add(p2.Value, hs);
                            }
                        }
                    }
                }
                

            });

            // Each year with more than one distinct Тип adds its own error. Example: Тип 1 and Тип
            // 2 for the same year give one error, and Тип 1 twice gives none because the set keeps
            // a single entry.
            foreach (var lX in map.Keys)
            {
                if (map[lX].Count > 1)
                {
                    addErrorHierarObjectsWithInnerDescr(res, pa1);
                }
            }
        }

        /// <summary>
        /// The year sits in different places. For СЗПГос it is the Год attribute of ОтчетныйПериод.
        /// For the other tags it is the ОтчетныйПериод attribute itself.
        /// </summary>
        private PanelAtrib getYear(PanelLight light)
        {
            if (light.TagName == "СЗПГос")
            {
                return light.findAtribByXpath(@"ОтчетныйПериод/@Год");
            }
            else
            {
                return light.getAtribByTagname("ОтчетныйПериод");
            }
        }


        /// <summary>
        /// 1.2 and 1.3 share one rule. The total attribute must equal the sum of the named
        /// attribute over all ЗЛ in РеестрДСВ. The path gives the sub-panel name before the slash
        /// and the attribute name after it.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-ДСВ.1.2")]
        public void _dsv_1_2(CheckInfo pa1, List<PanelError> res)
        {
            _dsv_12_and_13(pa1.pl, res, @"СуммаДСВРаботника/СуммаДСВРаботника1", pa1);
        }

        [CodeInnerAttribute("ВС.ЕФС-ДСВ.1.3")]
        public void _dsv_1_3(CheckInfo pa1, List<PanelError> res)
        {
            _dsv_12_and_13(pa1.pl, res, @"СуммаВзносовРаботодателя/СуммаВзносовРаботодателя1", pa1);
        }

        /// <summary>
        /// The total and each amount go through getDoubleOrZero. If any ЗЛ has the sub-panel
        /// excluded, the whole comparison is skipped. An empty amount only leaves that ЗЛ out of
        /// the sum, because the return inside the lambda ends only the current item.
        /// </summary>
        private void _dsv_12_and_13(PanelLight razdelDsv, List<PanelError> res, string xp, CheckInfo pa1)
        {
            var atrdsv = pa1.atrib as PanelAtrib;
            double v1 = FormProcGeneric.getDoubleOrZero(atrdsv.Value);

            var zls = razdelDsv.getPanelOwnByTagName("РеестрДСВ").getPanelsOwnByTagName("ЗЛ");
            var sPanel = xp.Split('/').First();
            var sAtrib = xp.Split('/').Last();

            bool pass = false;
            // Example: 100.10 plus 200.20 sums to a double slightly above 300.3. Rounding both
            // sides to two places makes it equal to a total of 300.30.
            double sum = 0;
            zls.ForEach(pzl =>
            {
                var pChild = pzl.getPanelOwnByTagName(sPanel);
                if (pChild.Excluded)
                {
                    pass = true;
                }
                else
                {
                    var atr = pChild.getAtribByTagname(sAtrib);
                    if (atr.IsEmpty) return;
                    var dv = FormProcGeneric.getDoubleOrZero(atr.Value);
                    sum = sum + dv;
                }

            });

            if (pass) return;

            // Compared in kopecks: the double sum of amounts with kopecks is not exact.
            if (Math.Round(sum, 2) != Math.Round(v1, 2))
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }

        }


        /// <summary>
        /// 1 and 2 share incl_common and differ only in the sub-panel tag checked. Both run only
        /// while the panel under test is included.
        /// </summary>
        [CodeInnerAttribute("dsv_incl_1")]
        public void dsv_incl_1(CheckInfo pa1, List<PanelError> res)
        {
            var plt = pa1.atrib as PanelLight;
            if (plt.Excluded) return;
            incl_common(pa1, "СуммаВзносовРаботодателя", res);
        }

        [CodeInnerAttribute("dsv_incl_2")]
        public void dsv_incl_2(CheckInfo pa1, List<PanelError> res)
        {
            var plt = pa1.atrib as PanelLight;
            if (plt.Excluded) return;
            incl_common(pa1, "СуммаДСВРаботника", res);
        }

        /// <summary>
        /// Reports the first ЗЛ in РеестрДСВ whose named sub-panel is included and has text. The
        /// break keeps it to at most one error per call.
        /// </summary>
        private void incl_common(CheckInfo pa1, string tag, List<PanelError> res)
        {
            var zlSp = pa1.pl.getPanelOwnByTagName("РеестрДСВ").getPanelsOwnByTagName("ЗЛ");
            foreach (var zlp in zlSp)
            {
                var tg = zlp.getPanelOwnByTagName(tag);
                if (!tg.Excluded && !tg.IsEmptyText)
                {
                    addErrorHierarObjectsWithInnerDescr(res, pa1);
                    break;
                }
            }
        }

     

        /// <summary>
        /// Skipped when the panel's Основание attr1 is filled. Otherwise, if the calendar or hourly
        /// work-time child is included and filled, the record's ОУТ must hold text. The error is
        /// attached to the ОУТ panel.
        /// </summary>
        [CodeInnerAttribute("ВСЗЛ.ЛСТАЖ.1.8")]
        public void _lstazh_1_8(CheckInfo pa1, List<PanelError> res)
        {
            var plt = pa1.atrib as PanelLight;

            var pgd = pa1.pl;
            var atrb = plt.findAtribByXpath(@"ЕФС:Основание/@attr1");
            var hasatrb = atrb.IsNotEmpty;
            if (hasatrb) return;
            var isVyraCal = plt.isChildIncludeAndFilled("ВС2:ВыработкаКалендарная");
            var isVyraChas = plt.isChildIncludeAndFilled("ВС2:ВыработкаВчасах");
            if (isVyraCal || isVyraChas)
            {
                var out1 = pgd.getPanelOwnByTagName("ЕФС:ОУТ");
                if (out1.IsEmptyText)
                {
                    var descr = "";
                    var isWarn = false;
                    descr = CalcedItem2.getCheckDescr1(pa1.formula, out isWarn);
                    var err = addErrorHierarObjects(res, pgd, out1, descr);
                    err.setErrorTypeAsError(!isWarn);
                }
            }

        }


        /// <summary>
        /// Applies when the attribute value is in list1_19. None of the four work-time panels may
        /// be included and filled: the calendar and hourly ones under ИС, and the same two under
        /// ВЛ.
        /// </summary>
        [CodeInnerAttribute("ВСЗЛ.ЛСТАЖ.1.19")]
        public void _lstazh_1_19(CheckInfo pa1, List<PanelError> res)
        {
            var atrb = pa1.atrib as PanelAtrib;
            if (atrb.IsEmpty) return;
            var atrVal = atrb.Value;
            var atrVInL = list1_19.Contains(atrVal);
            if (!atrVInL) return;
            var pIs = pa1.pl.getPanelOwnByTagName("ЕФС:ИС");
            var pVl = pa1.pl.getPanelOwnByTagName("ЕФС:ВЛ");
            var isVyraCal = pIs.isChildIncludeAndFilled("ВС2:ВыработкаКалендарная");
            var isVyraChas = pIs.isChildIncludeAndFilled("ВС2:ВыработкаВчасах");
            var isVyraCal2 = pVl.isChildIncludeAndFilled("ВС2:ВыработкаКалендарная");
            var isVyraChas2 = pVl.isChildIncludeAndFilled("ВС2:ВыработкаВчасах");
            if (isVyraCal || isVyraChas || isVyraCal2 || isVyraChas2)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }

        }

        [CodeInnerAttribute("ВСЗЛ.ЛСТАЖ.1.20")]
        public void _lstazh_1_20(CheckInfo pa1, List<PanelError> res)
        {
        }

        /// <summary>
        /// Applies to an included panel whose parent Основание is one of four codes. Hours must be
        /// filled and not "0", and minutes must be exactly "0". Example: Часы "8" with Минуты "0"
        /// passes, while Минуты "30" or empty Минуты is reported.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.11")]
        public void _stazh_1_11(CheckInfo pa1, List<PanelError> res)
        {
            var plt = pa1.atrib as PanelLight;
            if (plt.Excluded) return;
            var patOsn = plt.Parent.findAtribByXpath(@"ЕФС:Основание/@attr1");
            if (patOsn.IsEmpty) return;
            var list = new List<string>(@"РЕАКТИВН,НОРМСП,27-ПД,27-ПДРК".Split(','));
            var tr = list.Contains(patOsn.Value);
            if (!tr) return;
            var patCh = plt.getAtribByTagname("ВС2:Часы");
            var patMn = plt.getAtribByTagname("ВС2:Минуты");
            var checkChMn = patCh.IsNotEmpty && patCh.Value != "0" && patMn.IsNotEmpty && patMn.Value == "0";
            if (!checkChMn)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }

        }



        /// <summary>
        /// For the listed values, the panel two levels up must have the calendar panel excluded, no
        /// ДоляСтавки, and an hourly panel with text. Any other state is an error.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.21")]
        public void _stazh_1_21(CheckInfo pa1, List<PanelError> res)
        {
            //основание не входит в "САМОЛЕТ,СПЕЦАВ,ИТСИСП,ЛЕТИСП,ИНСПЕКТ,ИТСМАВ"
            var patb = pa1.atrib as PanelAtrib;
            var within = base.isAtribWithin(patb, new[] { "САМОЛЕТ", "СПЕЦАВ", "ИТСИСП", "ЛЕТИСП", "ИНСПЕКТ", "ИТСМАВ" });
            if (within)
            {
                var pST = patb.Parent.Parent;
                var pCh = pST.getPanelOwnByTagName("ВС2:ВыработкаВчасах");
                var pCl = pST.getPanelOwnByTagName("ВС2:ВыработкаКалендарная");
                var atrDolia = pST.getAtribByTagname("ЕФС:ДоляСтавки");

                var noDolia = pCl.Excluded && atrDolia.IsEmpty && !pCh.IsEmptyText;
                if (!noDolia)
                {
                    addErrorHierarObjectsWithInnerDescr(res, pa1);
                }
            }
        }

        /// <summary>
        /// For the four codes, the panel two levels up must hold ДоляСтавки, and each work-time
        /// panel must be excluded or empty.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.17")]
        public void _stazh_1_17(CheckInfo pa1, List<PanelError> res)
        {
            var patb = pa1.atrib as PanelAtrib;
            var within = base.isAtribWithin(patb, new[] { "27-СМ", "27-ГД", "27-СМХР", "27-ГДХР" });
            if (!within) return;
            var pST = patb.Parent.Parent;
            var atrDolia = pST.getAtribByTagname("ЕФС:ДоляСтавки");
            var pCh = pST.getPanelOwnByTagName("ВС2:ВыработкаВчасах");
            var pCl = pST.getPanelOwnByTagName("ВС2:ВыработкаКалендарная");
            var noCX = atrDolia.IsNotEmpty && (pCh.Excluded || pCh.IsEmptyText) && (pCl.Excluded || pCl.IsEmptyText);
            if (!noCX)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }


        /// <summary>
        /// Applies to 27-ПД. The hourly and calendar panels are read two levels up, and ДоляСтавки
        /// is read from the ТУ of the panel three levels up. pCl and the calendar panel are read
        /// but not used in the decision.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.18")]
        public void _stazh_1_18(CheckInfo pa1, List<PanelError> res)
        {
            var patb = pa1.atrib as PanelAtrib;
            if (patb.IsEmpty) return;
            var pVal = patb.Value;
            if (pVal != "27-ПД") return;
            var pGot = patb.Parent.Parent;
            var pZl = patb.Parent.Parent.Parent;
            var pTU = pZl.getPanelOwnByTagName("ЕФС:ТУ");
            var pCh = pGot.getPanelOwnByTagName("ВС2:ВыработкаВчасах");
            var pCl = pGot.getPanelOwnByTagName("ВС2:ВыработкаКалендарная");
            var pDol = pTU.getAtribByTagname("ЕФС:ДоляСтавки");
            var atrCh = pCh.getAtribByTagname("ВС2:Часы");

            // && binds before ||, so the check stops when the hourly panel is included with empty
            // Часы, or when Часы is "0" whether the panel is included or not. Example: Часы "0"
            // ends the check.
            if (pCh.Excluded == false && atrCh.IsEmpty || atrCh.Value == "0")
            {
                return;
            }

            if (pCh.Excluded)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
            else
            {
                // An included hourly panel passes only with Минуты "0" and a filled ДоляСтавки.
                // Example: Часы "5", Минуты "0" and ДоляСтавки filled pass.
                var atrMin = pCh.getAtribByTagname("ВС2:Минуты");
                var minutesZeroAndShare = atrMin.Value == "0" && pDol.IsNotEmpty;
                if (!minutesZeroAndShare)
                    addErrorHierarObjectsWithInnerDescr(res, pa1);
            }

        }


        /// <summary>
        /// The value ДЛОТПУСК needs the record's ОУТ to hold text and the ВЛ Основание to be
        /// filled.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.6")]
        public void _stazh_1_6(CheckInfo pa1, List<PanelError> res)
        {
            var patb = pa1.atrib as PanelAtrib;
            if (patb.IsEmpty) return;
            if (patb.Value != "ДЛОТПУСК") return;
            var pOut = pa1.pl.getPanelOwnByTagName("ЕФС:ОУТ");
            var atrOsn = pa1.pl.findAtribByXpath(@"ЕФС:ВЛ/ЕФС:Основание/@attr1");
            var hasOutAndBasis = !pOut.IsEmptyText && atrOsn.IsNotEmpty;
            if (!hasOutAndBasis)
                addErrorHierarObjectsWithInnerDescr(res, pa1);
        }

        /// <summary>
        /// For the value "2", each СтажевыйПериод child with both dates must start in or after the
        /// reporting year and end no later than now. Excluded children are not filtered out, and
        /// each failing period adds its own error.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.3")]
        public void _stazh_1_3(CheckInfo pa1, List<PanelError> res)
        {
            var patb = pa1.atrib as PanelAtrib;
            if (patb.IsEmpty || patb.Value != "2") return;
            var atrYear = pa1.pl.getAtribByTagname("ОтчетныйПериод");
            if (atrYear.IsEmpty) return;
            // int.Parse throws when the reporting year is not a number.
            var year = int.Parse(atrYear.Value);
            var stps = pa1.pl.ParentHierar.getChildsByTagName("СтажевыйПериод");
            stps.ForEach(hStazhPer =>
            {
                var atrBegin = (PanelAtribDate)hStazhPer.Light.findAtribByXpath(@"Период/@УТ2:С");
                var atrEnd = (PanelAtribDate)hStazhPer.Light.findAtribByXpath(@"Период/@УТ2:По");
                if (atrBegin.IsNotEmpty && atrEnd.IsNotEmpty)
                {
                    var d1 = atrBegin.getDateTime();
                    var d2 = atrEnd.getDateTime();
                    if (d1 != null && d2 != null)
                    {
                        var dd1 = (DateTime)d1;
                        var dd2 = (DateTime)d2;
                        // Example: reporting year 2023 and period 15.12.2022 to 10.01.2023 give
                        // start year 2022, so the period is reported. DateTime.Now includes the
                        // time, so an end date of today passes.
                        var inYearToNow = dd1.Year >= year && dd2 <= DateTime.Now;
                        if (!inYearToNow)
                        {
                            addErrorHierarObjectsWithInnerDescr(res, pa1);
                        }
                    }
                }
            });
        }

        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.28")]
        public void _stazh_1_28(CheckInfo pa1, List<PanelError> res)
        {
            //"оплата невыходов ДЕТИ,НЕОПЛ,ОБЩЕСТ,СДКРОВ,ОТСТРАН,ПРОСТОЙ,УЧОТПУСК,ДЛДЕТИ,КВАЛИФОЦ,ДИСПР,ЧАЭС,ДОПВЫХ,ДЕТИПРЛ и пустое основание;
            var atr = pa1.atrib as PanelAtrib;

            // For the listed Основание values, none of ОУТ, ИС or ВЛ may be included and filled.
            var isw = base.isAtribWithin2(atr, "ДЕТИ,НЕОПЛ,ОБЩЕСТ,СДКРОВ,ОТСТРАН,ПРОСТОЙ,УЧОТПУСК,ДЛДЕТИ,КВАЛИФОЦ,ДИСПР,ЧАЭС,ДОПВЫХ,ДЕТИПРЛ");
            if (!isw) return;
            var pgd = pa1.pl;

            var hasOut = pgd.isChildIncludeAndFilled("ЕФС:ОУТ");
            var hasIs = pgd.isChildIncludeAndFilled("ЕФС:ИС");
            var hasVl = pgd.isChildIncludeAndFilled("ЕФС:ВЛ");

            var res1 = hasOut || hasIs || hasVl;
            if (res1)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }

        /// <summary>
        /// Runs only when both ОУТ and ВЛ have full text. The combination of the ОУТ Код, the ОУТ
        /// ПозицияСписка and the ВЛ Основание must then match at least one allowed case. The lists
        /// passed to isOneOf and startsFromOneOf are comma-separated, and the == comparisons are
        /// exact and case-sensitive.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.22")]
        public void _stazh_1_22(CheckInfo pa1, List<PanelError> res)
        {
            var plt = pa1.atrib as PanelLight;
            var potu = plt.getPanelOwnByTagName("ЕФС:ОУТ");
            var pvl = plt.getPanelOwnByTagName("ЕФС:ВЛ");
            var textVl = pvl.getFullText(true, false, true);
            if (potu.getFullText(true, false, true) == "" || textVl == "") return;
            var ok03 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-1" &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка") == "1010100а" &&
            (pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-11ВП" || pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-11ГР");

            var ok04 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-1" &&
            (potu.getAtribValueByTagname("ЕФС:ПозицияСписка") == "1010100б" ||
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка").startsFromOneOf("1010100г,1010100д,1010300а,1010300б,10104000,1010600а,1010600б")) &&
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-11ГР";

            // Example: Код 27-2, Позиция 2010100а and Основание 27-11ГР satisfy this case, so no
            // error is raised.
            var ok05 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-2" &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка") == "2010100а" &&
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-11ГР";

            var ok06 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-1" &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка") == "1010100е" &&
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1").isOneOf("27-ГД,27-СМ,27-СМХР,27-ГДХР");

            var ok07 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-1" &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка").startsFromOneOf("1200200а") &&
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-12";

            var ok08 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-2" &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка").startsFromOneOf("22417010,22417020,23003010") &&
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-12";

            var ok09 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-9" && // "Код дополнительных условий труда или характеристик работ 27-9",
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-12"; //"Код дополнительных условий труда и характеристик работ 27-12",

            var s1 = "2260000а,2260000в,2260000г,2260000д,2260000е,2260000ж,22600000-1754б,22600000-1754в,22600000-1754г,22600000-14467,23200000-1754б,2260000б,22600000-1754а";
            var s2 = "27-ГД,27-СМ,27-СМХР,27-ГДХР";
            var ok10 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-2"
            && potu.getAtribValueByTagname("ЕФС:ПозицияСписка").isOneOf(s1)
            && pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1").isOneOf(s2); //КОДОСНВЫПИК «27-ГД ,27-СМ»

            var ok11 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-ОС"
            && pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1").isOneOf("27-ГД,27-СМ,27-СМХР,27-ГДХР,27-ПД,27-ПДРК");

            var ok12 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-1" &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка").StartsWith("12300000") &&
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1").isOneOf("27-ГД,27-СМ,27-СМХР,27-ГДХР"); //КОДОСНВЫПИК

            var ok13 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-1" &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка") == "12003000-17541" &&
            pvl.findAtribValueByXpath(@"ЕФС:Основание\@attr1") == "27-14";

            // No matching case raises the error, which is shown with a custom font size of 10.
            var resOk = ok03 || ok04 || ok05 || ok06 || ok07 || ok08 || ok09 || ok10 || ok11 || ok12 || ok13;
            if (!resOk)
            {
                var rb = addErrorHierarObjectsWithInnerDescr(res, pa1);
                rb.FontSizeCustom = 10;
            }

        }


        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.23")]
        public void _stazh_1_23(CheckInfo pa1, List<PanelError> res)
        {
            var patb = pa1.atrib as PanelAtrib;
            // Only the value СЕЗОН is checked. It is accepted when ОУТ and ВЛ are both empty, or
            // when the ОУТ code and position match one of the listed cases.
            if (patb.IsEmpty || patb.Value != "СЕЗОН") return;


            var pgot = pa1.pl;
            var potu = pgot.getPanelOwnByTagName("ЕФС:ОУТ");
            var pvl = pgot.getPanelOwnByTagName("ЕФС:ВЛ");



            var ok01 = potu.getFullText(true, false, true) == "" && pvl.getFullText(true, false, true) == "";

            // Prefix 12100000 matches, but exactly 12100000-11465 is excluded. Example: Код 27-1
            // with Позиция 12100000-11465 fails this case.
            var ok02 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-1" &&
            (potu.getAtribValueByTagname("ЕФС:ПозицияСписка").startsFromOneOf("1200200а,12100000")) &&
            potu.getAtribValueByTagname("ЕФС:ПозицияСписка") != "12100000-11465"; //; "Код дополнительных условий труда и характеристик работ 27-1, код позиции списка 12100000 "

            var ok03 =
            potu.getAtribValueByTagname("ЕФС:Код") == "27-2" &&
            (potu.getAtribValueByTagname("ЕФС:ПозицияСписка").startsFromOneOf("230,2200,224,232")); //; "Код дополнительных условий труда и характеристик работ 27-2, коды позиций списка 230, 2200, 224, 232 "

            var ok05 = (potu.getAtribValueByTagname("ЕФС:Код")).isOneOf("27-9,27-6,27-7,27-9,27-ОС,27-8"); //Код дополнительных условий труда или характеристик работ 27-9, 27-6, 27-7, 27-9, 27-8, 27-ОС 

            var resOk = ok01 || ok02 || ok03 || ok05;
            if (!resOk)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);

            }


        }

        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.25")]
        public void _stazh_1_25(CheckInfo pa1, List<PanelError> res)
        {
            //Должна быть хотя бы одно проставлена проставлена выработка в часах к этой записи СТАЖ
            var plIsChas = pa1.pl.getPanelByXpath(@"ЕФС:ИС/ВС2:ВыработкаВчасах");
            // A present, included hourly panel under ИС ends the check before any code is read.
            if (plIsChas != null && plIsChas.Excluded == false) return;

            //УСЛОВИЯ ТРУДА И ОСНОВАНИЕ ОТПУСКА 
            var pout = pa1.pl.getPanelOwnByTagName("ЕФС:ОУТ");
            var pis = pa1.pl.getPanelOwnByTagName("ЕФС:ИС");
            //Условия и основание исполнения трудового договора или гражданско-правового договора в течение календарного года
            var osn = pis.findAtribValueByXpath(@"ЕФС:Основание/@attr1");
            //Код дополнительных условий труда или характеристик работ     
            var kod = pout.getAtribValueByTagname("ЕФС:Код");
            //Код позиции списка, в соответствии с которой работнику 		предоставляется льгота
            var pos = pout.getAtribValueByTagname("ЕФС:ПозицияСписка");
            //Сведения об условиях и основании исполнения ТД/ГПД в течение календарного года
            var dopis = pa1.pl.findAtribValueByXpath(@"ЕФС:ДопСведенияИС/@attr1");

            ///Если в разделе СТАЖ указаны следующие тэги: 
            ///	"SVEDPERIOD":	ЕФС:ИС	ИС	Сведения о льготном стаже работника	+		
            ///	"SVEDOUT":	ЕФС:ОУТ	ОУТ	СВЕДЕНИЯ ОБ УСЛОВИЯХ ТРУДА И ОСНОВАНИЕ ОТПУСКА	+	
            ///	а также если указаны следующие условия:
            ///	"WORKCONDITIONS": 	Код дополнительных условий труда или характеристик работ 	= 27-1
            ///	"POSITIONLIST": 	Код позиции списка, в соответствии с которой работнику                                                                                                    предоставляется льгота = 12100000-11465
            ///	"BASIS": 	Условия и основание исполнения трудового договора или гражданско-правового договора в течение календарного года	= ВОДОЛАЗ
            ///	"SVEDISOUTDOP": 	Сведения об условиях и основании исполнения ТД/ГПД в течение календарного года  <>
            ///тогда значение в этом тэге SVEDISOUTDOP должно содержать одно из следующих значений: ДЕКРЕТ; ДЛОТПУСК; ВРНЕТРУД; ВАХТА; МЕСЯЦ; МЕДНЕТРУД.

            var cond1 = kod == "27-1";
            var cond2 = pos == "12100000-11465";
            var cond3 = osn == "ВОДОЛАЗ";

            // The list requirement applies only when all three values match exactly. Example: Код
            // 27-1, Позиция 12100000-11465 and Основание ВОДОЛАЗ with ДопСведенияИС ЗГД raise an
            // error.
            var con = cond1 && cond2 && cond3;

            if (con)
            {
                if (!dopis.isOneOf("ДЕКРЕТ,ДЛОТПУСК,ВРНЕТРУД,ВАХТА,МЕСЯЦ,МЕДНЕТРУД"))
                {
                    addErrorHierarObjectsWithInnerDescr(res, pa1);
                }
            }
        }
        /// <summary>
        /// Returns the included ЛьготныйСтаж children of the panel's hierarchy node in list order.
        /// The rules below treat the first of them as the reference record.
        /// </summary>
        List<PanelLight> getChildsLgotStazhIncluded(PanelLight sp)
        {
            var hs = sp.ParentHierar.getChildsByTagName("ЛьготныйСтаж");
            return hs.Where(h => h.Light.Excluded == false).Select(h => h.Light).ToList();
        }
        /// <summary>
        /// Needs at least two included ЛьготныйСтаж records. The first decides whether the rule
        /// applies: its ОУТ Код must be one of five codes and its ИС Основание empty, without the
        /// listed 27-2 exemption. Each later record must then carry Код 27-1 or 27-2. Example: the
        /// first record is 27-9 and the second 27-6, so the second is reported.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.34")]
        public void _stazh_1_34(CheckInfo pa1, List<PanelError> res)
        {

            var stazhs = getChildsLgotStazhIncluded(pa1.pl);
            if (stazhs.Count <= 1) return;

            string kod = getOutKod(stazhs[0]); //ЕФС:ОУТ/ЕФС:Код = "27-1", "27-2", "27-9", "27-6", "27-4"

            var ruKod = stazhs[0].findAtribValueByXpath(@"ЕФС:ИС/ЕФС:Основание/@attr1");
            var terms = (kod == "27-1" || kod == "27-2" || kod == "27-9" || kod == "27-6" || kod == "27-4") && string.IsNullOrEmpty(ruKod);
            if (!terms) return; // контроль только по первой записи

            string posit = getOutPos(stazhs[0]);

            string osn = stazhs[0].findAtribValueByXpath(@"ЕФС:ТУ/@ЕФС:Основание");

            // The exemption needs Код 27-2, a ТУ Основание from the list and the exact position
            // 23307000-17541, all on the first record.
            var exempt = kod == "27-2" && osn.isOneOf("Ч31,Ч33,Ч34,Ч35,Ч36,СЕЛО") && posit == "23307000-17541";
            if (exempt)
                return;

            var descr = getDescr(pa1.formula, out bool isError);

            for (int i = 1; i < stazhs.Count; i++)
            {
                string k2 = getOutKod(stazhs[i]);
                if (!k2.isOneOf("27-1,27-2"))
                {
                    var r1 = addErrorHierarObjects(res, stazhs[i], descr);
                    r1.setErrorTypeAsError(!isError);
                }
            }
        }

        /// <summary>
        /// Both helpers read from the record's ЕФС:ОУТ panel. Later code compares their results as
        /// strings.
        /// </summary>
        string getOutPos(PanelLight plgot)
        {
            var pOut = plgot.getPanelOwnByTagName("ЕФС:ОУТ");
            return pOut.getAtribValueByTagname("ЕФС:ПозицияСписка");
        }
        string getOutKod(PanelLight plgot)
        {
            var pOut = plgot.getPanelOwnByTagName("ЕФС:ОУТ");
            return pOut.getAtribValueByTagname("ЕФС:Код");
        }

        /// <summary>
        /// 1.35 and 1.36 share one rule and differ only in the allowed list of ВЛ Основание values.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.35")]
        public void _stazh_1_35(CheckInfo pa1, List<PanelError> res)
        {
            stazh_35_36_common(pa1, res, "ЛЕТИСП,САМОЛЕТ,СПЕЦАВ,ИТСМАВ");
        }
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.36")]
        public void _stazh_1_36(CheckInfo pa1, List<PanelError> res)
        {
            stazh_35_36_common(pa1, res, "27-СМ,27-ГД,27-СМХР,27-ГДХР");
        }


        /// <summary>
        /// If the first included record's ВЛ Основание is in chain, every later record with a
        /// non-blank Основание must be in it too. Example with the 1.35 list: САМОЛЕТ, then blank,
        /// then 27-СМ reports only the third record.
        /// </summary>
        private void stazh_35_36_common(CheckInfo pa1, List<PanelError> res, string chain)
        {
            var stazhs = getChildsLgotStazhIncluded(pa1.pl);
            if (stazhs.Count <= 1) return;

            string vlOsn1 = getVlOsnFromLgotRazdel(stazhs[0]);
            if (!vlOsn1.isOneOf(chain)) return;

            var descr = getDescr(pa1.formula, out bool isError);

            for (int i = 1; i < stazhs.Count; i++)
            {
                string vlOs = getVlOsnFromLgotRazdel(stazhs[i]);
                if (string.IsNullOrWhiteSpace(vlOs))
                    continue;
                if (!vlOs.isOneOf(chain))
                {
                    var r1 = addErrorHierarObjects(res, stazhs[i], descr);
                    r1.setErrorTypeAsError(!isError);

                }
            }
        }

        private string getVlOsnFromLgotRazdel(PanelLight lgot)
        {
            var vl = lgot.getPanelOwnByTagName("ЕФС:ВЛ");
            return vl.findAtribValueByXpath(@"ЕФС:Основание\@attr1");
        }

        /// <summary>
        /// Compares each pair of neighbouring included children in list order. When neither record
        /// has a listed ДопСведенияИС, the later one must start strictly after the earlier one
        /// ends. Example: an earlier end of 31.03 and a later start of 31.03 are reported, and a
        /// start of 01.04 passes.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.37")]
        public void _stazh_1_37(CheckInfo pa1, List<PanelError> res)
        {
            var stazhs = pa1.pl.ParentHierar.listChildHierarhs.Where(h => h.Light.Excluded == false)
                .Select(h => h.Light).ToList();

            if (stazhs.Count <= 1) return;

            for (int i = 1; i < stazhs.Count; i++)
            {
                var plt1 = stazhs[i - 1];
                var plt2 = stazhs[i];
                var d1 = (PanelAtribDate)plt2.findAtribByXpath(@"Период/@УТ2:С");
                var d2 = (PanelAtribDate)plt1.findAtribByXpath(@"Период/@УТ2:По");

                // A pair with either date empty is skipped. The .Value calls below assume that a
                // filled date attribute always converts.
                if (d2.IsEmpty || d1.IsEmpty) continue;

                var noValues1 = isNoValues(plt1);
                var noValues2 = isNoValues(plt2);
                if (noValues1 && noValues2)
                {
                    var da1 = d1.getDateTime().Value;
                    var da2 = d2.getDateTime().Value;
                    var startsAfter = da1 > da2;
                    if (!startsAfter)
                    {
                        var descr = getDescr(pa1.formula, out bool isError);
                        addErrorHierarObjects(res, plt2, isError, descr);
                    }
                }

            }
        }

        /// <summary>
        /// True when none of the record's included ЛьготныйСтаж children has a ДопСведенияИС from
        /// the eight listed values. A record with no such children also gives true.
        /// </summary>
        private bool isNoValues(PanelLight stazh)
        {
            var stazhsInclude = getChildsLgotStazhIncluded(stazh);
            var noneListed = true;
            foreach (var si in stazhsInclude)
            {
                var dopis = Lgot.getDopSvedIs(si);
                //  ДОГОВОР,НЕОПЛДОГ,НЕОПЛАВТ,ЗГДС,ЗГД,ЗГГС,ЗМС,ЗМД
                if (dopis.isOneOf("ДОГОВОР,НЕОПЛДОГ,НЕОПЛАВТ,ЗГДС,ЗГД,ЗГГС,ЗМС,ЗМД"))
                {
                    noneListed = false;
                }
            }

            return noneListed;
        }

        /// <summary>
        /// Adds up the lengths, По minus С, of the qualifying records. It compares the total with
        /// the span from the first qualifying start to the last qualifying end, so a larger total
        /// shows overlap in list order.
        /// </summary>
        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.38")]
        public void _stazh_1_38(CheckInfo pa1, List<PanelError> res)
        {
            var stazhs = pa1.pl.ParentHierar.listChildHierarhs.Where(h => h.Light.Excluded == false)
                .Select(h => h.Light).ToList();
            if (stazhs.Count <= 1) return;

            var all2 = new List<PanelLight>();

            TimeSpan tm1 = new TimeSpan();
            foreach (var stazh in stazhs)
            {

                var noValues = isNoValues(stazh);
                if (noValues)
                {
                    var d1 = stazh.findAtribByXpath(@"Период/@УТ2:С");
                    var d2 = stazh.findAtribByXpath(@"Период/@УТ2:По");
                    if (d2.IsEmpty || d1.IsEmpty) continue;

                    var da1 = ((PanelAtribDate)d1).getDateTime().Value;
                    var da2 = ((PanelAtribDate)d2).getDateTime().Value;
                    var sp1 = da2 - da1;
                    tm1 = tm1 + sp1;
                    all2.Add(stazh);
                }

            }

            if (all2.Count <= 1) return;
            var dt1 = (PanelAtribDate)all2[0].findAtribByXpath(@"Период/@УТ2:С");
            var dt2 = (PanelAtribDate)all2.Last().findAtribByXpath(@"Период/@УТ2:По");
            // Example: 01.01 to 31.01 (30 days) and 15.01 to 28.02 (44 days) total 74. The span
            // 01.01 to 28.02 is 58, so an error is raised.
            var dt3 = dt2.getDateTime().Value - dt1.getDateTime().Value;
            if (tm1 > dt3)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }


        [CodeInnerAttribute("ВС.ЕФС-СЗВ-СТАЖ.1.40")]
        public void _stazh_1_40(CheckInfo pa1, List<PanelError> res)
        {
            //	Должно быть либо заполнено УУТ либо ИС, либо ВЛ. ___{Если тэг «ЛЬГОТУ» имеет следующие значения: 
            //ДОГОВОР
            //НЕОПЛДОГ
            //НЕОПЛАВТ

            var dopis = Lgot.getDopSvedIs(pa1.pl);
            // Only ДОГОВОР, НЕОПЛДОГ and НЕОПЛАВТ trigger the rule. СОУТ, ОУТ, ИС and ВЛ must then
            // all be empty.
            if (!dopis.isOneOf("ДОГОВОР,НЕОПЛДОГ,НЕОПЛАВТ")) return;

            var psout = Lgot.getSOUT(pa1.pl);
            var pout = Lgot.getOUT(pa1.pl);
            var pis = Lgot.getIS(pa1.pl);
            var pvl = Lgot.getVL(pa1.pl);

            var res1 = psout.IsEmptyText && pout.IsEmptyText && pis.getFullText(true, false, true) == "" && pvl.getFullText(true, false, true) == "";
            if (!res1)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }


        //ВС.ЕФС-СЗПГос.1.3
        [CodeInnerAttribute("ВС.ЕФС-СЗПГос.1.3")]
        public void _szpGos_1_3(CheckInfo pa1, List<PanelError> res)
        {
            // Each included child record's period must lie wholly inside the reporting month. Both
            // values go through int.Parse, and DaysInMonth throws for a month outside 1 to 12.
            var month = pa1.pl.findAtribValueByXpath("ОтчетныйПериод/@Месяц");
            var year = pa1.pl.findAtribValueByXpath("ОтчетныйПериод/@Год");
            if (string.IsNullOrWhiteSpace(month) || string.IsNullOrWhiteSpace(year)) return;
            var monv = int.Parse(month);
            var yearv = int.Parse(year);
            // Example: year 2024 and month 2 give 29 days, so the month runs 01.02 to 29.02. A
            // record from 25.01 to 10.02 is then reported on that record.
            var cday = DateTime.DaysInMonth(yearv, monv);

            var dbegin = new DateTime(yearv, monv, 1);
            var dend = new DateTime(yearv, monv, cday);

            var hs = pa1.pl.ParentHierar.listChildHierarhs.Where(h => h.Light.Excluded == false)
                .Select(h => h.Light).ToList();
            hs.ForEach(zp =>
            {
                var d1 = (PanelAtribDate)zp.findAtribByXpath(@"Период/@УТ2:С");
                var d2 = (PanelAtribDate)zp.findAtribByXpath(@"Период/@УТ2:По");
                if (d1.IsEmpty || d2.IsEmpty) return;
                var dt01 = d1.getDateTime().Value;
                var dt02 = d2.getDateTime().Value;

                var cnd = dt01 >= dbegin && dt01 <= dend && dt02 >= dbegin && dt02 <= dend;
                if (!cnd)
                {
                    var descr = getDescr(pa1.formula, out bool isError);
                    addErrorHierarObjects(res, zp, isError, descr);
                }
            });
        }


        //ВС.ЕФС-СЗПГос.1.8
        [CodeInnerAttribute("ВС.ЕФС-СЗПГос.1.8")]
        public void _szpGos_1_8(CheckInfo pa1, List<PanelError> res)
        {
            // Compares each included record's key with the keys seen before it. The first repeat
            // is reported on the later record, and the break stops the scan there.
            var zps = pa1.pl.ParentHierar.listChildHierarhs.Where(h => h.Light.Excluded == false)
                .Select(h => h.Light).ToList();

            List<string> hashZpData = new List<string>();
            var descr = getDescr(pa1.formula, out bool isError);
            foreach (var zp in zps)
            {
                var hash = getHashUzZp(zp);
                if (hashZpData.Contains(hash))
                {
                    addErrorHierarObjects(res, zp, isError, descr);
                    break;
                }
                hashZpData.Add(hash);
            }
        }

        /// <summary>
        /// Builds a key from the subdivision, position code, contract, qualification, the Код and
        /// Значение pairs of every СоУЗ panel, the РазмерФЧ values and the period. Two records with
        /// the same СоУЗ pairs in a different order give different keys.
        /// </summary>
        private string getHashUzZp(PanelLight p)
        {
            var t1 = p.findAtribValueByXpath(@"СтруктурноеПодразделение/@Наименование");
            var t2 = p.findAtribValueByXpath(@"СтруктурноеПодразделение/@OID");
            var t3 = p.getAtribValueByTagname("ЕФС:КодДолжности");
            var t4 = p.findAtribValueByXpath(@"Договор/@Вид");
            var t5 = p.findAtribValueByXpath(@"Договор/@Срок");
            var t6 = p.findAtribValueByXpath(@"Квалификация/@ЕФС:КодКУ");
            var t7 = p.findAtribValueByXpath(@"Квалификация/@Уровень");
            var t8 = p.findAtribValueByXpath(@"Квалификация/@ШтатЕд");

            string socuzText = "";
            var socuz = p.getPanelsOwnByTagName("СоУЗ");
            socuz.ForEach(pp =>
            {
                var pKod = pp.getAtribValueByTagname("Код");
                var pVal = pp.getAtribValueByTagname("Значение");
                socuzText = socuzText + pKod + "\u0002" + pVal + "\u0002";
            });

            var kq = p.getPanelOwnByTagName("Квалификация");
            string razmText = "";
            var razms = kq.getPanelsOwnByTagName("РазмерФЧ");
            razms.ForEach(pp =>
            {
                var f1 = pp.getAtribValueByTagname("РазмерФЧ1");
                razmText += f1 + "\u0002";
            });

            var tm1 = p.findAtribValueByXpath(@"Период/@УТ2:С");
            var tm2 = p.findAtribValueByXpath(@"Период/@УТ2:По");

            // The key joins the fields in a fixed order, parted by control characters that no value
            // holds (\u0001 between the fields, \u0002 after each list value), so different fields
            // never join into the same text. Reordering the parts changes which records match.
            return string.Join("\u0001", t1, t2, t3, t4, t5, t6, t7, t8, socuzText, razmText, tm1, tm2);
        }

        //ВС.ЕФС-СЗПГос.1.9
        [CodeInnerAttribute("ВС.ЕФС-СЗПГос.1.9")]
        public void _szpGos_1_9(CheckInfo pa1, List<PanelError> res)
        {
            // Takes the included records with Договор Вид exactly "1" and both dates filled. It
            // reports when any two of their periods overlap, or when their summed lengths exceed
            // the month.
            var month = pa1.pl.findAtribValueByXpath("ОтчетныйПериод/@Месяц");
            var year = pa1.pl.findAtribValueByXpath("ОтчетныйПериод/@Год");
            if (string.IsNullOrWhiteSpace(month) || string.IsNullOrWhiteSpace(year)) return;
            int monv = int.Parse(month);
            int yearv = int.Parse(year);
            int cday = DateTime.DaysInMonth(yearv, monv);

            DateTime dbegin = new DateTime(yearv, monv, 1);
            DateTime dend = new DateTime(yearv, monv, cday);
            // The month span is last day minus first day. Example: a 31-day month gives 30 days.
            TimeSpan totalSp = dend - dbegin;

            List<DatePair> dpairs = new List<DatePair>();
            TimeSpan spSum = new TimeSpan();

            foreach (var itm in pa1.pl.ParentHierar.listChildHierarhs)
            {
                if (itm.Light.Excluded) continue;
                var kd = itm.Light.findAtribValueByXpath(@"Договор/@Вид");
                if (kd != "1")
                {
                    continue;
                }
                var d3 = (PanelAtribDate)itm.Light.findAtribByXpath(@"Период/@УТ2:С");
                var d4 = (PanelAtribDate)itm.Light.findAtribByXpath(@"Период/@УТ2:По");

                if (d3.IsEmpty || d4.IsEmpty) continue;

                var dt03 = d3.getDateTime().Value;
                var dt04 = d4.getDateTime().Value;
                dpairs.Add(new DatePair() { dt1 = dt03, dt2 = dt04 });
                spSum = spSum + (dt04 - dt03);
            }


            // With one record or none, there is nothing to overlap. Its own length cannot exceed
            // the span, since both dates fall inside the month only if the 1.3 rule holds.
            if (dpairs.Count <= 1) return; //Если только один договов критерий пройдет всегда

            var isError = false;
            foreach (var ds1 in dpairs)
            {
                foreach (var ds2 in dpairs)
                {
                    // DatePair is a class, so == skips only the same object. Two records with
                    // identical dates are still compared and count as overlapping.
                    if (ds1 == ds2) continue;
                    // Both bounds are inclusive and every ordered pair is tested, so a period
                    // inside another is caught when roles swap. Example: 01.03 to 15.03 and 15.03
                    // to 31.03 share 15.03 and are reported.
                    var case1 = ds2.dt1 >= ds1.dt1 && ds2.dt1 <= ds1.dt2;
                    var case2 = ds2.dt2 >= ds1.dt1 && ds2.dt2 <= ds1.dt2;
                    var case3 = case1 || case2;
                    if (case3)
                    {
                        isError = true;
                    }
                }
            }
            if (isError || spSum > totalSp)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }


        /// <summary>
        /// Start and end of one contract period, used by the overlap test above.
        /// </summary>
        class DatePair
        {
            public DateTime dt1;
            public DateTime dt2;
        }



        //ВС.ЕФС-СЗПГос.1.11
        [CodeInnerAttribute("ВС.ЕФС-СЗПГос.1.11")]
        public void _szpGos_1_11(CheckInfo pa1, List<PanelError> res)
        {
            // An empty СистемаОплаты, or the value 4, skips the check. Systems 1, 2 and 3 limit
            // the КодВыплаты prefixes: ОВ-01 or ОВ-02, ОВ-04, and ОВ-03. Blank codes are ignored,
            // and any other system value never reports. Example: system 2 with a code starting
            // ОВ-01 is an error.
            var plt = pa1.atrib as PanelLight;
            var atrSys = plt.getAtribByTagname("СистемаОплаты");
            if (atrSys.IsEmpty || atrSys.Value == "4") return;
            var svOsZp = plt.getPanelsOwnByTagName("СведОЗаработПлате");
            var gut = true;
            svOsZp.ForEach(zp =>
            {
                var kv = zp.getAtribValueByTagname("ЕФС:КодВыплаты");
                if (!string.IsNullOrWhiteSpace(kv))
                {
                    if (atrSys.Value == "1" && !kv.StartsWith("ОВ-01") && !kv.StartsWith("ОВ-02"))
                    {
                        gut = false;
                    }
                    if (atrSys.Value == "2" && !kv.StartsWith("ОВ-04"))
                    {
                        gut = false;
                    }
                    if (atrSys.Value == "3" && !kv.StartsWith("ОВ-03"))
                    {
                        gut = false;
                    }
                }

            });

            if (!gut)
            {
                addErrorHierarObjectsWithInnerDescr(res, pa1);
            }
        }





        /// <summary>
        /// Static lookups of the ЛьготныйСтаж sub-panels and the ДопСведенияИС value, shared by the
        /// rules above.
        /// </summary>
        private static class Lgot
        {
            /// <summary>
            /// The attribute found by the path is used without a null check. Callers such as
            /// isNoValues then compare its Value through isOneOf.
            /// </summary>
            public static string getDopSvedIs(PanelLight lgot)
            {
                var r = lgot.findAtribByXpath(@"ЕФС:ДопСведенияИС/@attr1");
                return r.Value;
            }

            internal static PanelLight getSOUT(PanelLight pl)
            {
                return pl.getPanelOwnByTagName("ЕФС:СОУТ");
            }

            internal static PanelLight getOUT(PanelLight pl)
            {
                return pl.getPanelOwnByTagName("ЕФС:ОУТ");
            }

            internal static PanelLight getIS(PanelLight pl)
            {
                return pl.getPanelOwnByTagName("ЕФС:ИС");
            }

            internal static PanelLight getVL(PanelLight pl)
            {
                return pl.getPanelOwnByTagName("ЕФС:ВЛ");
            }
        }

    }
}
