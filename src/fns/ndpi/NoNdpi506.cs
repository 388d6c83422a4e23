/*
 * Builds reference lists and runs checks that tie the КБК/ОКТМО pairs entered in other sections to
 * the pairs entered in the СумПУ blocks under Документ\НДПИ\СумНалПУ, which the messages call
 * section 1. Before a КБК or ОКТМО reference opens in one of the other sections, beforeRefPressed
 * builds a list of allowed values from those blocks and points the box's RefText at it. For КБК
 * boxes, afterRefPressed and afterRefCancel then switch RefText back to the saved name. Inside
 * section 1, picking kbk1 or oktmo1 rejects a pair already used by a sibling block. controlManual
 * re-reads section 1 and reports any pair elsewhere that is absent from it or repeated.
 */
using CommonWpfLib.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using WpfFormsLib.uc;

namespace WpfFormsRes.forms.fns.ndpi
{
    /// <summary>
    /// Form-specific subclass of proc2018_hierar that overrides its reference, validation, deletion
    /// and import hooks.
    /// </summary>
    public class NoNdpi506 : proc2018_hierar
    {
        /// <summary>
        /// Ids of the КБК boxes in sections 2-5 and 7-8; the last character of each id is the
        /// section number used to pick the reference "КБК" + digit.
        /// </summary>
        private List<string> kbkList = new List<string>() { "kbk2", "kbk3", "kbk4", "kbk5", "kbk7", "kbk8" };
        /// <summary>
        /// Ids of the matching ОКТМО boxes; their last character selects the same per-section КБК
        /// filter.
        /// </summary>
        private List<string> oktmoList = new List<string>() { "oktmo2", "oktmo3", "oktmo4", "oktmo5", "oktmo7", "oktmo8" };
        /// <summary>
        /// RefText a КБК box had before beforeRefPressed swapped it to "kbk_dinamic"; it is
        /// restored after the reference closes.
        /// </summary>
        private string last_ref_kbk = "";

        public override void afterRefCancel(TextBox1 t)
        {
            // The "kbk_dinamic" name was only set for the one press, so it is swapped back here to
            // the saved name.
            if (t.RefText == "kbk_dinamic")
            {
                t.RefText = last_ref_kbk;
            }
            else
            {
                base.afterRefCancel(t);
            }
        }

        protected override void afterRefPressed(TextBox1 t, Button btn, string valNew, string valOld, string[] sarr)
        {
            // Same restore as on cancel, so the next press starts from the box's own reference
            // name again.
            if (t.RefText == "kbk_dinamic")
            {
                t.RefText = last_ref_kbk;
            }
            else if (t.Id == "kbk1" || t.Id == "oktmo1")
            {
                checkExistPairKbkOktmo(t, valOld);
            }
            else
            {
                base.afterRefPressed(t, btn, valNew, valOld, sarr);
            }
        }

        public override string getReasonToNotEditKbk()
        {
            return "Для этой формы добавление пользовательских КБК недоступно: разделы 2-5 и 7-8 должны содержать только строгие поднаборы КБК из раздела 1";
        }

        /// <summary>
        /// Rejects a КБК/ОКТМО pick in one block if another block of the same tag already holds the
        /// same pair, putting back valOld. Nothing is checked while either half of the pair is
        /// blank.
        /// </summary>
        private void checkExistPairKbkOktmo(TextBox1 t, string valOld)
        {
            // p1 and p2 are the first two PanelMul ancestors in the order getAncestors returns
            // them: p1 holds the edited box and p2 is searched for blocks that share p1's tag.
            List<DependencyObject> ancs = CommonHelper.getAncestors(t);
            PanelMul p1 = null;
            PanelMul p2 = null;
            int itemsFound = 0;
            foreach (DependencyObject anc in ancs)
            {
                if (anc is PanelMul)
                {
                    if (itemsFound == 0)
                    {
                        p1 = anc as PanelMul;
                        itemsFound++;
                    }
                    else if (itemsFound == 1)
                    {
                        p2 = anc as PanelMul;
                        break;
                    }
                }
            }

            string kbk;
            string oktmo;
            if (t.Id == "kbk1")
            {
                // The edited half comes from the box text and the other half from the same block,
                // so the pair reflects the value just chosen.
                kbk = t.Text;
                oktmo = p1.findTextBoxValueByIdTrimmed("oktmo1");
            }
            else
            {
                kbk = p1.findTextBoxValueByIdTrimmed("kbk1");
                oktmo = t.Text;
            }

            if (string.IsNullOrWhiteSpace(kbk) || string.IsNullOrWhiteSpace(oktmo)) return;

            List<PanelMul> pMulList = p2.findPanelsByTagName(p1.TagName);
            foreach (PanelMul p in pMulList)
            {
                // The edited block itself is skipped; otherwise it would always match its own
                // pair.
                if (p == p1) continue;


                string sKbk = p.findTextBoxValueByIdTrimmed("kbk1");
                string sOktmo = p.findTextBoxValueByIdTrimmed("oktmo1");
                // Sibling blocks with an incomplete pair cannot collide and are ignored.
                if (string.IsNullOrWhiteSpace(sKbk) || string.IsNullOrWhiteSpace(sOktmo)) continue;

                if (kbk == sKbk && oktmo == sOktmo)
                {
                    string s = string.Format("Такой ОКТМО в сочетании с таким же КБК уже выбран на странице!");
                    engineLib.tell(s);
                    // Restoring valOld undoes the pick, and the return stops at the first match so
                    // the message appears once.
                    t.Text = valOld;
                    return;
                }

            }
        }

        /// <summary>
        /// Reads one СумПУ block's pair; it returns null when both values are blank, or when the
        /// КБК is not in the section's allowed list. A pair with only one value filled is still
        /// returned.
        /// </summary>
        private StructKbkOktmo getOnePair(PanelLight p, string razdNomer)
        {
            string kbk = p.getAtribValueByTagname("КБК");
            string oktmo = p.getAtribValueByTagname("ОКТМО");

            if (string.IsNullOrWhiteSpace(kbk) && string.IsNullOrWhiteSpace(oktmo)) return null;
            
            List<string> subList = getKbkSubListByRazdelNumber(razdNomer);

            // A null list means no filtering; getKbkSubListByRazdelNumber returns null only for
            // "-1".
            if (subList == null || subList.Contains(kbk))
            {
                return new StructKbkOktmo(kbk, oktmo);
            }
            else return null;
        }

        /// <summary>
        /// "-1" means all of section 1; any other value names a reference, e.g. "3" reads the keys
        /// of reference "КБК3" as the КБК codes allowed in section 3.
        /// </summary>
        private List<string> getKbkSubListByRazdelNumber(string razdNomer)
        {
            if ("-1".Equals(razdNomer)) return null;

            Dictionary<string, string> targetRef = PanelReference.getMapFromRefName("КБК" + razdNomer);
            return targetRef.Keys.ToList();
        }

        /// <summary>
        /// Collects the pairs of every СумПУ block under Документ\НДПИ\СумНалПУ, filtered by the
        /// section's КБК list; the order follows getPanelsOwnByTagName.
        /// </summary>
        private List<StructKbkOktmo> getKbkOktmoPairs(string razdNomer)
        {
            List<StructKbkOktmo> res = new List<StructKbkOktmo>();
            PanelHierar sumNal = this.hierarMain.getChildRazdelByXpath("Документ\\НДПИ\\СумНалПУ");
            List<PanelLight> sPuList = sumNal.Light.getPanelsOwnByTagName("СумПУ");


            foreach (PanelLight p in sPuList)
            {

                StructKbkOktmo tmpBean = getOnePair(p, razdNomer);
                if (tmpBean != null)
                {
                    res.Add(tmpBean);
                }
            }

            return res;
        }

        /// <summary>
        /// Builds the text of a dynamic reference: one "code-name" line per distinct value taken
        /// from section 1 by getVal, with names looked up in refNameForRightSide. Example: box
        /// "oktmo4" with section 1 blocks (A,X), (A,X), (B,Y), where only A is in "КБК4", gives the
        /// single line "X-&lt;name of X&gt;". It returns null when no value survives, which tells
        /// the caller to show an error.
        /// </summary>
        private string getKbkOrOktmoCommon(TextBox1 tbTarget, string refNameForRightSide, Func<StructKbkOktmo, string> getVal)
        {
            string kbkRaz = tbTarget.Id[tbTarget.Id.Length - 1].ToString();
            List<StructKbkOktmo> pairs = getKbkOktmoPairs(kbkRaz);
            Dictionary<string, string> refKbk = PanelReference.getMapFromRefName(refNameForRightSide);

            List<string> resList = new List<string>();
            foreach (StructKbkOktmo p in pairs)
            {
                string kbk = getVal(p);
                if (string.IsNullOrWhiteSpace(kbk)) continue;

                // Codes missing from the name reference are still listed, with a placeholder, so a
                // value from section 1 stays selectable.
                string tmpVal = "<не найдено>";
                if (refKbk != null && refKbk.ContainsKey(kbk)) tmpVal = refKbk[kbk];
                string val = kbk + "-" + tmpVal;
                // Equal lines are kept once, so several blocks sharing a code produce one entry.
                if (!resList.Contains(val)) resList.Add(val);
            }
            if (resList.Count == 0) return null;

            return string.Join("\r\n", resList.ToArray());
        }

        private string getKbkFromRazdel1(TextBox1 tbTarget)
        {
            // КБК values are named from reference "КБК"; the ОКТМО variant below uses "ОКТМОabn".
            Func<StructKbkOktmo, string> getVal = new Func<StructKbkOktmo, string>(st => st.kbk);
            return getKbkOrOktmoCommon(tbTarget, "КБК", getVal);
        }

        private string getOktmoFromRazdel1(TextBox1 tbTarget)
        {
            Func<StructKbkOktmo, string> getVal = new Func<StructKbkOktmo, string>(st => st.oktmo);
            return getKbkOrOktmoCommon(tbTarget, "ОКТМОabn", getVal);
        }

        //этот метод мутирует mapRefsLocal
        public override string beforeRefPressed(TextBox1 tbTarget)
        {
            // {0} is filled with "КБК" or "ОКТМО"; a non-null return carries this message instead
            // of opening the reference.
            string s = "Не выбрано ни одного {0} в разделе 1, либо там выбраны только КБК, не допустимые для ДАННОГО раздела, либо все допустимые пары КБК+ОКТМО уже использованы (в этом случае добавьте новый блок в разделе 1)!";

            if (kbkList.Contains(tbTarget.Id))
            {

                string kbk_list = getKbkFromRazdel1(tbTarget);
                if (string.IsNullOrWhiteSpace(kbk_list)) return string.Format(s, "КБК");
                // Saved before setOrUpdateByKey overwrites RefText, so the after-press hooks can
                // restore it.
                last_ref_kbk = tbTarget.RefText;
                setOrUpdateByKey(kbk_list, "kbk_dinamic", tbTarget);
                return null;
            }
            else if (oktmoList.Contains(tbTarget.Id))
            {
                string oktmo_list = getOktmoFromRazdel1(tbTarget);
                if (string.IsNullOrWhiteSpace(oktmo_list)) return string.Format(s, "ОКТМО");
                setOrUpdateByKey(oktmo_list, "oktmo_dinamic", tbTarget);
                return null;
            }
            else return base.beforeRefPressed(tbTarget);
        }

        /// <summary>
        /// Writes the list into mapRefsLocal under a fixed key and points the box's RefText at that
        /// key. The entry is replaced on every press, so the list follows the current state of
        /// section 1.
        /// </summary>
        private void setOrUpdateByKey(string kbk_list, string kbk_key, TextBox1 tbTarget)
        {
            if (mapRefsLocal.ContainsKey(kbk_key))
            {
                mapRefsLocal[kbk_key] = kbk_list;
            }
            else mapRefsLocal.Add(kbk_key, kbk_list);

            tbTarget.RefText = kbk_key;
        }

        private const string EXCLAIME_NOT_ON_R1 = "Такое сочетание КБК/ОКТМО отсутствует в разделе 1: ";
        private const string EXCLAIME_DUP = "Сочетание КБК/ОКТМО встретилось больше одного раза для этого раздела: ";

        /// <summary>
        /// Runs the base checks first, then, for the НДПИ tab, checks every section's КБК/ОКТМО
        /// pairs against section 1 and adds the problems it finds to res.
        /// </summary>
        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);

            // In developer mode, collects the reference names of the КБК attributes on each tab.
            if (engineLib.IsDevMode)
            {

                List<string> lst = new List<string>();
                procVkladkas(p => {
                    PanelAtrib a = p.getAtribByTagname("КБК");
                    if (a != null)
                    {
                        lst.Add("ref=" + a.RefText);
                    }
                    
                });
            }

            procVkladkas (false, p =>
            {

                if (p.TagName == "НДПИ")
                {
                    

                    PanelHierar hNdpi = p.ParentHierar;

                    // Each check returns how many of its pairs were found in section 1; the sum is
                    // used only by the rule below.
                    int matchedPairs = 0;
                    matchedPairs += checkKbkOktmo_238(hNdpi, res, "ИсчНалНефт", "ПокРасчНал");
                    matchedPairs += checkKbkOktmo_238(hNdpi, res, "ИсчНалГаз", "ПокРасчНал");
                    matchedPairs += checkKbkOktmo_238(hNdpi, res, "ИсчНалНефтНДД", "РасчНалУч");
                    matchedPairs += checkKbkOktmo_47(hNdpi, res, "ИсчУплНалНов");
                    matchedPairs += checkKbkOktmo_47(hNdpi, res, "ИсчУплНалУг");
                    matchedPairs += checkKbkOktmo_5(hNdpi, res);
                    matchedPairs += checkKbkOktmo_711(hNdpi, res);

                    List<string> exist = getPairsFromRazdel1();
                    // Adds an error only when section 1 has complete pairs and none of the
                    // sections checked above reuses any of them.
                    if (exist.Count > 0 && matchedPairs == 0)
                    {
                        PanelHierar pr = this.hierarMain.getChildRazdelByXpath("Документ\\НДПИ\\СумНалПУ");
                        res.Add(new PanelError() { Text = "Если выбрана пара значений КБК/ОКТМО в разделе 1, то должен быть хотя бы один раздел 2-5 или 7-8 с такой же парой", RazdelName = pr.DisplayName, TreeViewItem = pr.ParentTreeViewItem });
                    }
                }
            });
        }



        /// <summary>
        /// Checks ИсчУплНалИскл blocks: the КБК sits on the block and each own КолПИУчНал panel
        /// supplies an ОКТМО, giving one pair per panel.
        /// </summary>
        private int checkKbkOktmo_5(PanelHierar hNdpi, List<PanelError> err)
        {
            List<string> exist = getPairsFromRazdel1();
                    
            List<PanelHierar> listRaz = hNdpi.getChildsByTagName("ИсчУплНалИскл");
                    
            // Pairs already seen in this call; the duplicate check is therefore scoped to this one
            // tag and does not span the other checks.
            List<string> duplicates = new List<string>();

            int resMatchCount = 0;
                    
            foreach (PanelHierar hchild in listRaz)
            {
                // Excluded blocks are not validated and do not count toward matches.
                if (hchild.Light.Excluded) continue;

                string kbk = hchild.Light.getAtribValueByTagname("КБК");
                if (string.IsNullOrWhiteSpace(kbk))
                {
                    continue;
                }

                List<PanelLight> RaspPu = hchild.Light.getPanelsOwnByTagName("КолПИУчНал");
                
                foreach (PanelLight raspPu in RaspPu)
                {
                    string oktmo = raspPu.getAtribValueByTagname("ОКТМО");
                    if (string.IsNullOrWhiteSpace(oktmo))
                    {
                        continue;
                    }

                    string joined = kbk + " / " + oktmo;
                    bool exists = exist.Contains(joined);
                    if (!exists)
                    {
                        err.Add(new PanelError() { Text = EXCLAIME_NOT_ON_R1 + joined, RazdelName = hchild.DisplayName, TreeViewItem = hchild.ParentTreeViewItem });
                    }
                    else resMatchCount++;

                    if (duplicates.Contains(joined))
                    {
                        err.Add(new PanelError() { Text = EXCLAIME_DUP + joined, RazdelName = hchild.DisplayName, TreeViewItem = hchild.ParentTreeViewItem });
                    }
                    else
                    {
                        duplicates.Add(joined);
                    }
                }
            }
            return resMatchCount;
        }

        /// <summary>
        /// Mirror of the previous check for ИсчУплНалУг blocks: here the ОКТМО sits on the block
        /// and each own РасчНалВидУгл panel supplies a КБК.
        /// </summary>
        private int checkKbkOktmo_711(PanelHierar hNdpi, List<PanelError> err)
        {
            List<string> exist = getPairsFromRazdel1();

            List<PanelHierar> listRaz = hNdpi.getChildsByTagName("ИсчУплНалУг");

            List<string> duplicates = new List<string>();

            int resMatchCount = 0;

            foreach (PanelHierar hchild in listRaz)
            {
                if (hchild.Light.Excluded) continue;

                string oktmo = hchild.Light.getAtribValueByTagname("ОКТМО");
                if (string.IsNullOrWhiteSpace(oktmo))
                {
                    continue;
                }

                List<PanelLight> RaspPu = hchild.Light.getPanelsOwnByTagName("РасчНалВидУгл");

                foreach (PanelLight raspPu in RaspPu)
                {
                    string kbkLight = raspPu.getAtribValueByTagname("КБК");


                    if (string.IsNullOrWhiteSpace(kbkLight))
                    {
                        continue;
                    }

                    string joined = kbkLight + " / " + oktmo;
                    bool exists = exist.Contains(joined);
                    if (!exists)
                    {
                        err.Add(new PanelError() { Text = EXCLAIME_NOT_ON_R1 + joined, RazdelName = hchild.DisplayName, TreeViewItem = hchild.ParentTreeViewItem });
                    }
                    else resMatchCount++;

                    if (duplicates.Contains(joined))
                    {
                        err.Add(new PanelError() { Text = EXCLAIME_DUP + joined, RazdelName = hchild.DisplayName, TreeViewItem = hchild.ParentTreeViewItem });
                    }
                    else
                    {
                        duplicates.Add(joined);
                    }

                }
            }
            return resMatchCount;
        }

        /// <summary>
        /// Checks blocks of tag raz that hold both КБК and ОКТМО themselves, so each block gives at
        /// most one pair; blocks missing either value are skipped.
        /// </summary>
        private int checkKbkOktmo_47(PanelHierar hNdpi, List<PanelError> err, string raz)
        {
            List<string> exist = getPairsFromRazdel1();

            List<PanelHierar> listRaz = hNdpi.getChildsByTagName(raz);

            List<string> duplicates = new List<string>();

            int resMatchCount = 0;

            foreach (PanelHierar hchild in listRaz)
            {
                if (hchild.Light.Excluded) continue;

                string kbk = hchild.Light.getAtribValueByTagname("КБК");
                if (string.IsNullOrWhiteSpace(kbk))
                {
                    continue;
                }

                string oktmo = hchild.Light.getAtribValueByTagname("ОКТМО");
                if (string.IsNullOrWhiteSpace(oktmo))
                {
                    continue;
                }

                string joined = kbk + " / " + oktmo;
                bool exists = exist.Contains(joined);
                if (!exists)
                {
                    err.Add(new PanelError() { Text = EXCLAIME_NOT_ON_R1 + joined, RazdelName = hchild.DisplayName, TreeViewItem = hchild.ParentTreeViewItem });
                }
                else resMatchCount++;

                if (duplicates.Contains(joined))
                {
                    err.Add(new PanelError() { Text = EXCLAIME_DUP + joined, RazdelName = hchild.DisplayName, TreeViewItem = hchild.ParentTreeViewItem });
                }
                else
                {
                    duplicates.Add(joined);
                }
            }

            return resMatchCount;
        }

        /// <summary>
        /// Complete, distinct section 1 pairs, formatted as "КБК / ОКТМО". The checks compare
        /// joined strings, so they must use this exact separator. Example: blocks (A,X), (A,X),
        /// (A,"") give ["A / X"].
        /// </summary>
        private List<string> getPairsFromRazdel1()
        {
            List<StructKbkOktmo> pairs = getKbkOktmoPairs("-1");
            return pairs.Where(a => !string.IsNullOrWhiteSpace(a.kbk) && !string.IsNullOrWhiteSpace(a.oktmo)).Select(a => a.kbk + " / " + a.oktmo).Distinct().ToList();
        }

        /// <summary>
        /// Checks blocks of tag raz that hold the КБК, each with child sections subraz that hold
        /// the ОКТМО. Exclusion is tested on both levels, and errors point at the child section.
        /// </summary>
        private int checkKbkOktmo_238(PanelHierar hNdpi, List<PanelError> err, string raz, string subraz)
        {
            List<string> exist = getPairsFromRazdel1();

            List<PanelHierar> listRaz = hNdpi.getChildsByTagName(raz);

            List<string> duplicates = new List<string>();

            int resMatchCount = 0;

            foreach (PanelHierar hchild in listRaz)
            {
                if (hchild.Light.Excluded) continue;
                string kbk = hchild.Light.getAtribValueByTagname("КБК");
                if (string.IsNullOrWhiteSpace(kbk))
                {
                    continue;
                }

                List<PanelHierar> childs = hchild.getChildsByTagName(subraz);

                foreach (PanelHierar hsubChild in childs)
                {
                    if (hsubChild.Light.Excluded) continue;

                    string oktmoLight = hsubChild.Light.getAtribValueByTagname("ОКТМО");
                    if (string.IsNullOrWhiteSpace(oktmoLight))
                    {
                        continue;
                    }

                    string joined = kbk + " / " + oktmoLight;
                    bool exists = exist.Contains(joined);
                    if (!exists)
                    {
                        err.Add(new PanelError() { Text = EXCLAIME_NOT_ON_R1 + joined, RazdelName = hsubChild.DisplayName, TreeViewItem = hsubChild.ParentTreeViewItem });
                    }
                    else resMatchCount++;

                    if (duplicates.Contains(joined))
                    {
                        err.Add(new PanelError() { Text = EXCLAIME_DUP + joined, RazdelName = hsubChild.DisplayName, TreeViewItem = hsubChild.ParentTreeViewItem });
                    }
                    else
                    {
                        duplicates.Add(joined);
                    }
                }
            }
            return resMatchCount;

        }


        public override string askBeforeDelPanel(List<PanelMul> list)
        {
            // Only the first panel's tag decides, so a deletion that starts with a СумПУ block
            // triggers the warning.
            if (list.Count > 0 && list[0].TagName == "СумПУ")
            {
                return "Внимание! Удаление блока может нарушить связь с дочерними разделами по паре КБК+ОКТМО (Тогда документ не пройдет проверку). Продолжить?";
            }
            return base.askBeforeDelPanel(list);
        }

        /// <summary>
        /// Reads the part after the dot in a four-character version like "5.06", giving 6. It
        /// returns -1 for a missing attribute, another length, no dot or a non-numeric tail.
        /// </summary>
        private int getLastDigit(XmlAttribute a)
        {
            if (a == null) return -1;
            if (a.Value.Length != 4) return -1;
            if (!a.Value.Contains(".")) return -1;
            string[] s = a.Value.Split(new []{'.'} );
            int i;
            if (!int.TryParse(s[1], out i))
                return -1;
            return i;
        }

        /// <summary>
        /// Compares the document's ВерсФорм text with the form's own version string, exactly. A
        /// non-null result is a question shown before import continues; null means the versions are
        /// equal.
        /// </summary>
        public override string checkImportingVersFormat(XmlDocument doc)
        {
            string docVers = this.FormInfo.ProcInfo.Version;
            XmlAttribute xa = doc.DocumentElement.Attributes["ВерсФорм"];
            string xmlVers = xa.Value;

            if (docVers != xmlVers)
            {
                return string.Format("Версия формата в импортируемом документе ({0}) отличается от текущей ({1}). Импорт всех данных не гарантируется. Хотите продолжить?", xmlVers, docVers);
            }
            return null;
        }

        public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc)
        {
            List<ImportCheckItem> list = base.checkImportingFormat(doc);

            XmlAttribute xa = doc.DocumentElement.Attributes["ВерсФорм"];

            int lastDigit = this.getLastDigit(xa);

            // Only the part after the dot is tested, so "5.03" adds the "5.04 or higher"
            // requirement and "5.06" does not.
            if (lastDigit == -1 || lastDigit < 4)
                list.Add(new ImportCheckItem("версия формата", "5.04 или выше"));
            return list;
        }

    }



    /// <summary>
    /// Holds one КБК/ОКТМО pair. The four-argument constructor also keeps the block and a text box,
    /// and finds the block's kbk1 box.
    /// </summary>
    public class StructKbkOktmo
    {
        private TextBox1 tbNalpu;

        public StructKbkOktmo(string k, string o)
        {
            this.kbk = k;
            this.oktmo = o;
        }

        public StructKbkOktmo(string k, string o, PanelMul p, TextBox1 t) : this(k, o)
        {
            this.panel = p;
            this.tbNalpu = t;

            // tbKbk is resolved once here from panel p; tbKbk is left unset by the two-argument
            // constructor.
            this.tbKbk = p.findTextBoxById("kbk1");
        }

        /// <summary>
        /// Key built as КБК + "_" + ОКТМО; this is a different separator from the " / " strings
        /// used by the checks, so the two are not interchangeable.
        /// </summary>
        public string Joined
        {
            get
            {
                return this.kbk + "_" + this.oktmo;
            }
        }

        public TextBox1 tbKbk { get; set; }

        public string kbk { get; set; }

        public string oktmo { get; set; }

        public PanelMul panel { get; set;}

        public TextBox1 NalPu
        {
            get
            {
                return tbNalpu;
            }
        }

        /// <summary>
        /// True when either value is blank or whitespace.
        /// </summary>
        public bool isNotFull
        {
            get
            {
                return (string.IsNullOrWhiteSpace(this.kbk) || string.IsNullOrWhiteSpace(this.oktmo));
            }
        }

    }


}
