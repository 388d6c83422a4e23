using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// The 2018 forms engine without its screen: the form's data is a tree of razdels
    /// (PanelHierar) built from the template's nested "elem" nodes, each with its element
    /// (PanelLight) made from the elem's GridSplittered2. It calculates (formulas compiled as C#,
    /// the form's manual-calc methods), checks (restrictions, required values and elements, empty
    /// razdels, check expressions and the form's check methods), writes and reads the document
    /// (files, database saves) and names the file.
    /// </summary>
    public abstract partial class proc2018_generic : FormProcGeneric
    {
        /// <summary>The prefix the template's target namespace is bound to in getNsm.</summary>
        public const string MADPREFIX = "MADPREFIX";

        /// <summary>The razdel of the root element.</summary>
        public PanelHierar hierarMain;
        /// <summary>The whole document as one element tree (updateLightMain), set before the form is written.</summary>
        public PanelLight lightMain { get; set; }
        /// <summary>Values the engine works out for the written file (ИдФайл).</summary>
        public Dictionary<string, string> mapCalced = new Dictionary<string, string>();
        /// <summary>The previous period's saved document (DocPrevLoad); null when there is none.</summary>
        public XmlDocument DocPrev { get; set; }
        protected string guid = Guid.NewGuid().ToString().ToUpper();
        readonly CalcedUni2 evaluator;

        protected proc2018_generic()
        {
            evaluator = new CalcedUni2(this);
        }

        /// <summary>What a manual-calc method of the form tells: all it needs was calculated, else what it waits for.</summary>
        public class ManualCalcInfo
        {
            public bool isAllCalced;
            public List<string> lstUncalced = new List<string>();
        }

        #region template

        /// <summary>The form's data from the template: the razdels (initLegacy), the references, the abonent's values.</summary>
        public void initModel(XmlDocument doc)
        {
            initLegacy(doc);
            setVersion2018();
            loadReferencesPure();
            loadReferences();
            setAbonentInfo();
        }

        /// <summary>Builds the razdels from the template's root elem node (the root's ВерсФорм that of the form's catalogue entry when it gives one), then afterCreateHierar.</summary>
        protected virtual void initLegacy(XmlDocument doc)
        {
            doc1 = doc;
            XmlNode root = doc.DocumentElement.SelectSingleNode("elem");
            if (root == null) throw new XmlException("В шаблоне формы нет корневого раздела elem");
            hierarMain = createHierarhFromElemNode(root);
            setVersFormOfEntry();
            lightMain = hierarMain.Light;
            afterCreateHierar();
        }

        /// <summary>Runs once the razdels are built.</summary>
        protected virtual void afterCreateHierar()
        {
        }

        public PanelHierar createHierarhFromElemNode(XmlNode elem)
        {
            return createHierarhFromElemNode(elem, null, null);
        }

        /// <summary>
        /// A razdel (and the razdels below it) from an elem node: TagName, text (its name in the
        /// tree), IsClonable, IsExcludable, Excluded, Visible ("0": not in the tree), ExtraPrefix,
        /// and the GridSplittered2 of its
        /// element. With a parent it goes after "after" (else after the last razdel of its tag).
        /// </summary>
        public PanelHierar createHierarhFromElemNode(XmlNode elem, PanelHierar parent, PanelHierar after)
        {
            string tag = AttribFakeGeneric.readAttr(elem, "TagName");
            PanelLight light = new PanelLight(this);
            XmlNode g = elem.SelectSingleNode("GridSplittered2");
            if (g != null)
            {
                GridSplittered2 fake = new GridSplittered2();
                fake.initFromXml(g);
                light.fromFake(fake, tag);
            }
            else
                light.TagName = tag;
            if (AttribFakeGeneric.readAttr(elem, "IsExcludable") == "1") light.IsExcludable = true;
            if (AttribFakeGeneric.readAttr(elem, "Excluded") == "1") light.Excluded = true;
            PanelHierar h = new PanelHierar(light, elem)
            {
                DisplayName = AttribFakeGeneric.readAttr(elem, "text") ?? tag,
                ExtraPrefix = AttribFakeGeneric.readAttr(elem, "ExtraPrefix"),
                IsClonable = AttribFakeGeneric.readAttr(elem, "IsClonable") == "1",
                IsShownInTree = AttribFakeGeneric.readAttr(elem, "Visible") != "0"
            };
            foreach (XmlNode child in elem.SelectNodes("elem")) h.addChildHier(createHierarhFromElemNode(child, null, null));
            if (parent != null)
            {
                int i = after != null ? parent.listChildHierarhs.IndexOf(after)
                    : parent.listChildHierarhs.FindLastIndex(x => x.TagName == tag);
                h.Parent = parent;
                parent.listChildHierarhs.Insert(i + 1, h);
            }
            return h;
        }

        public override string getRootTagName()
        {
            return hierarMain.TagName;
        }

        #endregion

        #region lookup

        /// <summary>The razdels of the whole form, depth first.</summary>
        public List<PanelHierar> getAllHierars()
        {
            return hierarMain.getAllHierars();
        }

        /// <summary>The elements of the razdels with the tag, anywhere in the form.</summary>
        public List<PanelLight> getRazdelsByAbsoluteTag(string tag)
        {
            return getAllHierars().Where(h => h.TagName == tag).Select(h => h.Light).ToList();
        }

        public PanelLight getRazdelByAbsoluteTag(string tag)
        {
            return getRazdelsByAbsoluteTag(tag).FirstOrDefault();
        }

        /// <summary>The elements of the razdels with the tag that are on (with all razdels above them).</summary>
        public List<PanelLight> getRazdelsByAbsoluteTagIncluded(string tag)
        {
            return getAllHierars().Where(h => h.TagName == tag && isIncluded(h)).Select(h => h.Light).ToList();
        }

        /// <summary>The razdel and all razdels above it are on.</summary>
        public static bool isIncluded(PanelHierar h)
        {
            for (; h != null; h = h.Parent)
                if (h.Light.Excluded) return false;
            return true;
        }

        public PanelAtrib getAtribFromAbsoluteRazdelAndId(string tag, string id)
        {
            PanelLight p = getRazdelByAbsoluteTag(tag);
            return p == null ? null : p.getAtribByIdFromDeep(id);
        }

        /// <summary>Runs the action on the element of each razdel below the root.</summary>
        public void procVkladkas(Action<PanelLight> act)
        {
            procVkladkas(false, act);
        }

        /// <summary>Runs the action on the element of each razdel below the root; onlyIncluded: those that are on.</summary>
        public void procVkladkas(bool onlyIncluded, Action<PanelLight> act)
        {
            foreach (PanelHierar h in getAllHierars().Skip(1))
                if (!onlyIncluded || isIncluded(h)) act(h.Light);
        }

        /// <summary>
        /// The document as one tree (the root razdel's element), each virtual razdel's element (Into)
        /// joined to the element it belongs to, where lookups find its values and elements; the
        /// elements of all razdels go into list.
        /// </summary>
        public PanelLight updateLightMain(PanelHierar h, List<PanelLight> list)
        {
            joinVirtualRazdels(h);
            if (list != null) list.AddRange(h.getAllHierars().Select(x => x.Light));
            return h.Light;
        }

        /// <summary>The namespace of a prefix the root element declares (Atribs "xmlns:p=…"); the default one for MADPREFIX.</summary>
        public string getNsUri(string prefix)
        {
            string uri;
            Dictionary<string, string> a = hierarMain.Light.Atribs;
            if (prefix == MADPREFIX) return a.TryGetValue("xmlns", out uri) ? uri : "";
            return a.TryGetValue("xmlns:" + prefix, out uri) ? uri : "";
        }

        /// <summary>The prefixes the root element declares (also as written, getWrittenPrefix), the target namespace as MADPREFIX.</summary>
        public XmlNamespaceManager getNsm()
        {
            XmlNamespaceManager m = new XmlNamespaceManager(new NameTable());
            foreach (KeyValuePair<string, string> kv in hierarMain.Light.Atribs)
                if (kv.Key == "xmlns") m.AddNamespace(MADPREFIX, kv.Value);
                else if (kv.Key.StartsWith("xmlns:"))
                {
                    m.AddNamespace(kv.Key.Substring(6), kv.Value);
                    m.AddNamespace(getWrittenPrefix(kv.Key.Substring(6)), kv.Value);
                }
            return m;
        }

        #endregion

        #region abonent

        /// <summary>
        /// The values the program fills (AC) from the abonent and the form's period: of Документ
        /// КодНО, НомКорр, ОтчетГод, Период; of НПЮЛ (in СвНП or Лицо) НаимОрг, ИННЮЛ, КПП; of
        /// НПФЛ (or НПИП) ИННФЛ and the name; Тлф; the signer (Подписант: ПрПодп, ФИО, СвПред).
        /// The taxpayer's element of the other kind (НПЮЛ or НПФЛ) is not written.
        /// </summary>
        protected override void setAbonentInfo()
        {
            PanelLight doc = getFirstPanel();
            doc.setAtrValueByTagIfAC("КодНО", abn.Taxcode2Anyway);
            foreach (PanelLight d in getRazdelsByAbsoluteTag("Документ")) d.setAtrValueByTagIfAC("НомКорр", FormInfo.Corr.ToString());
            doc.setAtrValueByTagIfAC("ОтчетГод", FormInfo.PeriodOnForm.Year.ToString());
            doc.setAtrValueByTagIfAC("Период", getPeriodCode2018());
            doc.setAtrValueByTagIfAC("Тлф", abn.Phone);
            PanelLight np = doc.getPanelOwnByTagName("СвНП") ?? doc.getPanelOwnByTagName("Лицо");
            PanelLight ul = np == null ? null : np.getPanelOwnByTagName("НПЮЛ");
            PanelLight fl = np == null ? null : np.getPanelOwnByTagName("НПФЛ") ?? np.getPanelOwnByTagName("НПИП");
            if (ul != null)
            {
                ul.Pass = !abn.isUl();
                ul.setAtrValueByTagIfAC("НаимОрг", abn.NaimOrg);
                ul.setAtrValueByTagIfAC("ИННЮЛ", abn.Inn);
                ul.setAtrValueByTagIfAC("КПП", abn.Kpp);
            }
            if (fl != null)
            {
                fl.Pass = abn.isUl();
                fl.setAtrValueByTagIfAC("ИННФЛ", abn.Inn);
                fl.setAtrValueByTagIfAC("Фамилия", abn.Fam);
                fl.setAtrValueByTagIfAC("Имя", abn.Ima);
                fl.setAtrValueByTagIfAC("Отчество", abn.Otch);
            }
            PanelLight podp = doc.getPanelByXpath("Подписант");
            if (podp != null)
            {
                PODPISANT s = getPodpisantData();
                podp.setAtrValueByTagIfAC("ПрПодп", abn.isUP ? "2" : "1");
                PanelLight fio = podp.getPanelOwnByTagName("ФИО");
                if (fio != null)
                {
                    fio.setAtrValueByTagIfAC("Фамилия", s.f);
                    fio.setAtrValueByTagIfAC("Имя", s.i);
                    fio.setAtrValueByTagIfAC("Отчество", s.o);
                }
                PanelLight pred = podp.getPanelOwnByTagName("СвПред");
                if (pred != null)
                {
                    pred.Pass = !abn.isUP;
                    pred.setAtrValueByTagIfAC("НаимДок", s.doc);
                    pred.setAtrValueByTagIfAC("НаимОрг", s.org);
                }
            }
            setAbonentInfoPfr();
            setAbonentInfoFss();
        }

        /// <summary>
        /// The FNS code of the form's period: a month's number; else the code of the quarter (the
        /// year's: the fourth) in the template's list "periods" when it begins with the four
        /// quarters' codes, else from the year's start (21, 31, 33, 34).
        /// </summary>
        public string getPeriodCode2018()
        {
            PeriodItem p = FormInfo.PeriodOnForm.Period;
            if (p.Cat == PerCat.Month) return p.Num.ToString("00");
            string[] lines = getReferenceLines("periods");
            int i = PeriodItem.getIndexOfPeriod(p);
            return lines.Length >= 4 ? splitReferenceLine(lines[i])[0] : new[] { "21", "31", "33", "34" }[i];
        }

        #endregion

        #region calc

        /// <summary>
        /// Calculates: calcBefore, then each value the program fills that has a formula, until
        /// all are calculated or none more can be (a formula waits for the values it reads; a
        /// manual-calc method tells what it waits for), then calcManual. Returns what could not
        /// be calculated.
        /// </summary>
        public virtual List<PanelError> calc()
        {
            saveCurrentPage1();
            calcBefore();
            List<PanelError> res = new List<PanelError>();
            List<PanelAtrib> all = new List<PanelAtrib>();
            foreach (PanelHierar h in getAllHierars())
                if (isIncluded(h)) all.AddRange(h.Light.getAllAtribsDeep());
            List<PanelAtrib> pending = all.Where(a => a.AC && !string.IsNullOrEmpty(a.Formula)).ToList();
            HashSet<PanelAtrib> toCalc = new HashSet<PanelAtrib>(pending);
            foreach (PanelAtrib a in all) a.Calced = !toCalc.Contains(a);
            Dictionary<PanelAtrib, List<string>> waits = new Dictionary<PanelAtrib, List<string>>();
            bool progress = true;
            while (progress && pending.Count > 0)
            {
                progress = false;
                List<KeyValuePair<PanelAtrib, CalcedUni2.Prepared>> batch = new List<KeyValuePair<PanelAtrib, CalcedUni2.Prepared>>();
                foreach (PanelAtrib a in pending.ToList())
                {
                    MethodInfo m = getManualCalcMethod(a.Formula);
                    if (m != null)
                    {
                        object arg2 = m.GetParameters()[1].ParameterType == typeof(string) ? (object)a.Formula : a.Parent;
                        ManualCalcInfo info = (ManualCalcInfo)m.Invoke(this, new object[] { a, arg2 });
                        if (info.isAllCalced) done(a, pending, ref progress);
                        else waits[a] = info.lstUncalced;
                        continue;
                    }
                    CalcedUni2.Prepared p = evaluator.prepare(a.Formula, a);
                    if (p.Missing != null)
                    {
                        res.Add(PanelError.createForTreeView(a.Parent, "В формуле поля", a, "нет поля", p.Missing));
                        done(a, pending, ref progress);
                    }
                    else if (p.Waits.Count > 0)
                        waits[a] = p.Waits.Select(x => x.getName()).ToList();
                    else
                        batch.Add(new KeyValuePair<PanelAtrib, CalcedUni2.Prepared>(a, p));
                }
                object[] vals = evaluator.evaluate(batch.Select(x => x.Value).ToList());
                for (int i = 0; i < batch.Count; i++)
                {
                    if (vals[i] is CalcedUni2.FormulaError fe) res.Add(PanelError.createForTreeView(batch[i].Key.Parent, batch[i].Key, fe.Message));
                    else batch[i].Key.Value = CalcedUni2.toText(vals[i]);
                    done(batch[i].Key, pending, ref progress);
                }
            }
            foreach (PanelAtrib a in pending)
                res.Add(PanelError.createForTreeView(a.Parent, "Не удалось рассчитать", a, waits.ContainsKey(a)
                    ? ": не рассчитаны " + string.Join(", ", waits[a]) : ""));
            calcManual(res);
            afterCalc2018();
            return res;
        }

        static void done(PanelAtrib a, List<PanelAtrib> pending, ref bool progress)
        {
            a.Calced = true;
            pending.Remove(a);
            progress = true;
        }

        /// <summary>The form's public method of the name, (PanelAtrib, string formula) or (PanelAtrib, PanelLight its element) to ManualCalcInfo; null when it has none.</summary>
        MethodInfo getManualCalcMethod(string name)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(name.Trim(), @"^[\p{L}_][\p{L}\p{N}_]*$")) return null;
            return GetType().GetMethods().FirstOrDefault(m => m.Name == name.Trim() && m.ReturnType == typeof(ManualCalcInfo)
                && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType == typeof(PanelAtrib)
                && (m.GetParameters()[1].ParameterType == typeof(string) || m.GetParameters()[1].ParameterType == typeof(PanelLight)));
        }

        /// <summary>Runs before the calculation.</summary>
        protected virtual void calcBefore()
        {
        }

        /// <summary>Runs after the formulas, with what could not be calculated.</summary>
        protected virtual void calcManual(List<PanelError> res)
        {
        }

        /// <summary>C# source of functions the formulas may call (methods of the class the formulas are compiled in).</summary>
        public virtual string getExtraFunctionsForEvaluator2018()
        {
            return "";
        }

        /// <summary>The legacy host's Рассчитать: the calculation, telling what could not be calculated.</summary>
        public override void calc(bool isManual)
        {
            List<PanelError> res = calc();
            if (isManual && res.Count > 0) engineLib.tell(string.Join("\n", res));
        }

        #endregion

        #region check

        /// <summary>
        /// Checks each razdel that is on: runThruPanels, the elements' activity (IsTotalEmptyMembers)
        /// and runThruPanelsManual, then its values (restrictions, required values and elements),
        /// that it is not empty when it has values the user fills (isPassRazdelCheckOfEmpty excepts
        /// one), the values' check expressions (but the form's macros, IsCustomMacrosProcessing) and
        /// the form's check methods; last controlManual.
        /// </summary>
        public virtual List<PanelError> control()
        {
            saveCurrentPage1();
            runThruPanels();
            List<PanelError> res = new List<PanelError>();
            List<KeyValuePair<PanelAtrib, CalcedUni2.Prepared>> checks = new List<KeyValuePair<PanelAtrib, CalcedUni2.Prepared>>();
            List<PanelHierar> all = getAllHierars();
            if (IsTotalEmptyMembers) setActivityByContent(all);
            for (int i = 0; i < all.Count; i++)
            {
                PanelHierar h = all[i];
                if (!isIncluded(h)) continue;
                runThruPanelsManual(h.Light, i);
                checkLight(h.Light, res, checks);
                if (h != hierarMain && !h.Light.hasContent() && h.Light.IsEmptyText && hasUserValues(h.Light) && !isPassRazdelCheckOfEmpty(h.Light))
                    res.Add(new PanelError("Раздел включен, но не заполнен: заполните или отключите его", h.Light));
            }
            object[] vals = evaluator.evaluate(checks.Select(x => x.Value).ToList());
            for (int i = 0; i < checks.Count; i++)
            {
                if (vals[i] is bool b && b) continue;
                bool warn;
                string descr = vals[i] is CalcedUni2.FormulaError fe ? fe.Message : CalcedUni2.getCheckDescr(checks[i].Key.Check, out warn);
                CalcedUni2.getCheckDescr(checks[i].Key.Check, out warn);
                PanelError e = PanelError.createForTreeView(checks[i].Key.Parent, checks[i].Key, descr ?? "не выполнено условие " + checks[i].Key.Check);
                e.setErrorTypeAsError(!warn);
                res.Add(e);
            }
            controlManual(res);
            return res;
        }

        void checkLight(PanelLight p, List<PanelError> res, List<KeyValuePair<PanelAtrib, CalcedUni2.Prepared>> checks)
        {
            if (p.Excluded || p.Pass) return;
            if (!string.IsNullOrEmpty(p.Check)) checkLightByMethod(p, res);
            if (p.Required && p.AutoActive && p.getAllAtribsDeep().All(a => a.IsEmpty))
                res.Add(PanelError.createForTreeView(p, "Не заполнен обязательный блок", p));
            foreach (PanelAtrib a in p.listAtribs)
            {
                if (a.Pass) continue;
                string msg = AttribFakeGeneric.checkValue(a.restr, a.Required && p.AutoActive, a.Value);
                if (msg != null) res.Add(PanelError.createForTreeView(p, a, msg + (a.RequireReason == null ? "" : " (" + a.RequireReason + ")")));
                if (a.RefText == REF_FILE && a.IsNotEmpty)
                {
                    string bad = getCheckFile(a.Value);
                    if (bad != null) res.Add(PanelError.createForTreeView(p, a, bad));
                }
                if (string.IsNullOrEmpty(a.Check) || IsCustomMacrosProcessing && isMacro(a.Check)) continue;
                List<KeyValuePair<MethodInfo, string>> ms = getCheckMethods(a.Check);
                if (ms != null)
                    runCheckMethods(ms, a, p, res);
                else
                {
                    CalcedUni2.Prepared pr = evaluator.prepare(a.Check, a);
                    if (pr.Missing != null) res.Add(PanelError.createForTreeView(p, "В проверке поля", a, "нет поля", pr.Missing));
                    else checks.Add(new KeyValuePair<PanelAtrib, CalcedUni2.Prepared>(a, pr));
                }
            }
            foreach (PanelLight s in p.listPanels) checkLight(s, res, checks);
        }

        /// <summary>The form's public check method (CheckInfo, List&lt;PanelError&gt;) of the name or with the [CodeInner] code; null when it has none.</summary>
        MethodInfo getCheckMethod(string check)
        {
            string c = getCheckName(check);
            return GetType().GetMethods().FirstOrDefault(m => m.ReturnType == typeof(void) && m.GetParameters().Length == 2
                && m.GetParameters()[0].ParameterType == typeof(CheckInfo) && m.GetParameters()[1].ParameterType == typeof(List<PanelError>)
                && (m.Name == c || m.GetCustomAttributes(typeof(CodeInnerAttribute), true).Cast<CodeInnerAttribute>().Any(x => x.Code == c)));
        }

        /// <summary>Runs before a razdel is checked (index: its place in the form), to settle what is required.</summary>
        protected virtual void runThruPanelsManual(PanelLight light, int index)
        {
        }

        /// <summary>Whether a razdel that is on may be empty.</summary>
        protected virtual bool isPassRazdelCheckOfEmpty(PanelLight light)
        {
            return false;
        }

        /// <summary>The form's own checks, after the engine's.</summary>
        protected virtual void controlManual(List<PanelError> res)
        {
        }

        /// <summary>Why the attached file may not be sent; null when it may.</summary>
        public virtual string getCheckFile(string fn)
        {
            return File.Exists(fn) ? null : "Не найден файл " + fn;
        }

        /// <summary>The RefText of a value that names an attached file.</summary>
        public const string REF_FILE = "file";

        /// <summary>The legacy host's check: the findings of control, each leading to its razdel and value.</summary>
        public override List<ErrorItem> check()
        {
            return PanelError.toErrorItems(control(), getErrorTarget);
        }

        #endregion

        #region errors

        public void addErrorHierar(List<PanelError> res, string text, PanelLight light)
        {
            addErrorHierar(res, text, light, ErrorType.ERROR);
        }

        public void addErrorHierar(List<PanelError> res, string text, PanelLight light, ErrorType type)
        {
            res.Add(new PanelError(text, light) { ErrType = type });
        }

        /// <summary>Adds a finding of the razdel from texts, values and elements (PanelError.createForTreeView); the finding.</summary>
        public PanelError addErrorHierarObjects(List<PanelError> res, PanelLight light, params object[] parts)
        {
            PanelError e = PanelError.createForTreeView(light, parts);
            res.Add(e);
            return e;
        }

        #endregion

        #region write

        /// <summary>The form's file prefix (template form/@prefix); none for a form that names its files otherwise.</summary>
        protected virtual string getFilePrefix()
        {
            return doc1 == null ? null : AttribFakeGeneric.readAttr(doc1.DocumentElement, "prefix");
        }

        /// <summary>The KPP of the file name: of Документ's НПЮЛ, else the abonent's.</summary>
        protected virtual string getKppFromForm()
        {
            PanelLight ul = getFirstPanel().getPanelByXpath("СвНП/НПЮЛ");
            string kpp = ul == null ? null : ul.getAtribValueByTagname("КПП");
            return string.IsNullOrEmpty(kpp) ? abn.Kpp : kpp;
        }

        protected virtual string getInnKppForFilenameAtrib()
        {
            return abn.isUl() ? abn.Inn + getKppFromForm() : abn.Inn;
        }

        protected virtual string getSecondTaxcodeForFilenameAtrib()
        {
            return abn.Taxcode2Anyway;
        }

        protected virtual string getGuidForFilenameAtrib(string guidBase)
        {
            return guidBase;
        }

        /// <summary>ИдФайл: prefix, tax office codes, INN and KPP, date, GUID; without a prefix the form's name and the date.</summary>
        protected string getIdFile()
        {
            return getIdFile(getFilePrefix(), getGuidForFilenameAtrib(guid));
        }

        /// <summary>ИдФайл of a file of the prefix with the GUID.</summary>
        protected string getIdFile(string prefix, string guidFile)
        {
            string date = generic_nbo.getDateTimeSimple();
            if (string.IsNullOrEmpty(prefix)) return getFormFilename() + "_" + date;
            return prefix + "_" + abn.Taxcode1 + "_" + getSecondTaxcodeForFilenameAtrib() + "_" + getInnKppForFilenameAtrib()
                + "_" + date + "_" + guidFile;
        }

        /// <summary>The file's name: ИдФайл (kept in mapCalced for the file written next) and ".xml".</summary>
        public override string getFilename()
        {
            mapCalced["ИдФайл"] = getIdFile();
            return mapCalced["ИдФайл"] + ".xml";
        }

        /// <summary>Runs first when the form is written, lightMain set.</summary>
        protected virtual void createResBefore0()
        {
        }

        /// <summary>Whether a razdel is left out of the file.</summary>
        protected internal virtual bool isNeedPassRazdel(PanelLight light)
        {
            return false;
        }

        /// <summary>Whether an element is written even when it holds no value.</summary>
        protected internal virtual bool isUploadEmptyAlways(PanelLight light)
        {
            return false;
        }


        /// <summary>What a database save adds to the root element, after its values; nothing by default.</summary>
        protected virtual Action<XmlTextWriter> getWriteExtraDataMethod()
        {
            return null;
        }

        /// <summary>
        /// Writes the form: lightMain, the root's ИдФайл and ВерсПрог (when the template has them),
        /// in a file the names of the sections written apart (prepareSectionFiles), createResBefore0,
        /// createResBefore, then writeOneLight of the root. The values the two hooks change are for
        /// the file only: they are put back once it is written.
        /// </summary>
        public override void createRes1(Stream targetStream, bool isPreview)
        {
            saveCurrentPage1();
            lightMain = updateLightMain(hierarMain, null);
            if (!mapCalced.ContainsKey("ИдФайл")) mapCalced["ИдФайл"] = getIdFile();
            PanelAtrib id = hierarMain.Light.listAtribs.Find(a => a.TagName == "ИдФайл");
            if (id != null) id.Value = mapCalced["ИдФайл"];
            PanelAtrib prog = hierarMain.Light.listAtribs.Find(a => a.TagName == "ВерсПрог");
            if (prog != null) prog.Value = engineLib.getProgName();
            if (!IsDatabaseSaveLoad) prepareSectionFiles();
            Dictionary<PanelAtrib, string> values = saveValues();
            try
            {
                createResBefore0();
                createResBefore();
                writeOneLight(hierarMain.Light, targetStream);
            }
            finally
            {
                foreach (KeyValuePair<PanelAtrib, string> kv in values) kv.Key.Value = kv.Value;
            }
            mapCalced.Remove("ИдФайл");
        }

        /// <summary>Writes the element as the whole document (a database save: with what getWriteExtraDataMethod adds).</summary>
        protected virtual void writeOneLight(PanelLight light1, Stream targetStream)
        {
            XmlTextWriter w = new XmlTextWriter(targetStream, getEncoding()) { Formatting = Formatting.Indented };
            w.WriteStartDocument();
            Action<XmlTextWriter> extra = IsDatabaseSaveLoad ? getWriteExtraDataMethod() : null;
            light1.writeToStream(w, x =>
            {
                if (light1.WriteExtraData != null) light1.WriteExtraData(x);
                if (extra != null) extra(x);
            }, IsDatabaseSaveLoad);
            w.WriteEndDocument();
            w.Flush();
        }

        /// <summary>The sections written as files of their own (writeSectionFiles) and the attached files (values with RefText "file") go beside the written file.</summary>
        public override void afterUpload(string full)
        {
            base.afterUpload(full);
            string dir = Path.GetDirectoryName(full);
            writeSectionFiles(dir);
            foreach (PanelHierar h in getAllHierars())
                foreach (PanelAtrib a in h.Light.getAllAtribsDeep())
                    if (a.RefText == REF_FILE && File.Exists(a.Value) && Path.GetDirectoryName(Path.GetFullPath(a.Value)) != dir)
                        File.Copy(a.Value, Path.Combine(dir, Path.GetFileName(a.Value)), true);
        }

        #endregion

        #region read

        /// <summary>Besides the root, the root's namespace must be the template's, and ИдФайл must start with the form's file prefix.</summary>
        public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc)
        {
            List<ImportCheckItem> res = base.checkImportingFormat(doc);
            string ns, prefix = getFilePrefix();
            if (res.Count == 0 && hierarMain.Light.Atribs.TryGetValue("xmlns", out ns) && doc.DocumentElement.NamespaceURI != ns)
                res.Add(new ImportCheckItem("пространство имен", ns));
            if (res.Count == 0 && !string.IsNullOrEmpty(prefix) && !doc.DocumentElement.GetAttribute("ИдФайл").StartsWith(prefix + "_"))
                res.Add(new ImportCheckItem("ИдФайл", prefix + "_..."));
            return res;
        }

        public override Abonent readAbonentDataFromXml(XmlDocument doc)
        {
            return readAbonentDataFromXml2018(doc, doc1);
        }

        /// <summary>
        /// The taxpayer of the file: the first ИННЮЛ (with КПП and НаимОрг of its element) or ИННФЛ,
        /// else INN (the social insurance forms'); in a file of values written as elements, the first
        /// element ИНН or INN (with its sibling КПП).
        /// </summary>
        public virtual Abonent readAbonentDataFromXml2018(XmlDocument doc, XmlDocument docTempl)
        {
            Abonent a = new Abonent();
            XmlAttribute inn = doc.SelectSingleNode("//@ИННЮЛ") as XmlAttribute ?? doc.SelectSingleNode("//@ИННФЛ") as XmlAttribute
                ?? doc.SelectSingleNode("//@INN|//@inn") as XmlAttribute;
            if (inn == null)
            {
                XmlNode e = IsValuesAsElements ? doc.SelectSingleNode("//*[local-name()='ИНН' or local-name()='INN' or local-name()='inn']") : null;
                if (e == null) return a;
                a.Inn = e.InnerText.Trim();
                XmlNode kpp = e.ParentNode.SelectSingleNode("*[local-name()='КПП']");
                a.Kpp = kpp == null ? null : kpp.InnerText.Trim();
                return a;
            }
            a.Inn = inn.Value;
            a.Kpp = inn.OwnerElement.GetAttribute("КПП");
            a.NaimOrg = inn.OwnerElement.GetAttribute("НаимОрг");
            return a;
        }

        /// <summary>
        /// Loads the document into the razdels: each razdel's element from its node, a repeated
        /// razdel made (from its template) as many times as the file has its element; a razdel the
        /// file lacks is switched off (or cleared).
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            loadHierar(hierarMain, doc.DocumentElement);
            afterLoad2018();
        }

        /// <summary>The razdel and those below it from the node (null: cleared); a razdel without a TagName from the node itself.</summary>
        public void loadHierar(PanelHierar h, XmlNode node)
        {
            h.Light.loadFromNode(node, IsDatabaseSaveLoad);
            foreach (string tag in h.listChildHierarhs.Select(x => x.TagName).Distinct().ToList())
            {
                List<XmlNode> nodes = node == null ? new List<XmlNode>() : string.IsNullOrEmpty(tag) ? new List<XmlNode> { node } : PanelLight.childElements(node, getWrittenName(tag));
                List<PanelHierar> own = h.getChildsByTagName(tag);
                if (own[0].IsClonable)
                {
                    while (own.Count < nodes.Count) own.Add(createHierarhFromElemNode(own[0].getNodeElem(), h, own[own.Count - 1]));
                    while (own.Count > Math.Max(1, nodes.Count))
                    {
                        h.listChildHierarhs.Remove(own[own.Count - 1]);
                        own.RemoveAt(own.Count - 1);
                    }
                }
                for (int i = 0; i < own.Count; i++) loadHierar(own[i], i < nodes.Count ? nodes[i] : null);
            }
        }

        /// <summary>A database save keeps the switches in its elements (__EXCL__): nothing more to load.</summary>
        public override void loadExcludedPagesInfo(XmlDocument doc)
        {
        }

        /// <summary>The previous period's saved document of this form (FormInfo.getPreviosDocHard), kept in DocPrev.</summary>
        public virtual XmlDocument DocPrevLoad()
        {
            DocPrev = FormInfo.getPreviosDocHard();
            return DocPrev;
        }

        #endregion
    }

    /// <summary>What a form's check method (a template's check naming it) gets: the value or element and its formula.</summary>
    public partial class CheckInfo
    {
        /// <summary>The value (PanelAtrib) or element (PanelLight) checked.</summary>
        public object atrib;
        /// <summary>The element of the razdel the checked value or element belongs to.</summary>
        public PanelLight pl;
        public string formula;

        public string RazdelName
        {
            get { return pl == null || pl.ParentHierar == null ? null : pl.ParentHierar.DisplayName; }
        }
    }
}
