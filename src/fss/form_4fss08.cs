/*
 * Fills and checks the version 0.8 form on top of form_4fss. calc1 runs the base calculation, then
 * writes differences of paired fields (first value minus second, rounded to two places) into
 * target boxes and copies two table-5 attribute values into custom fields. setAbonentInfo adds the
 * signer's name and document. check sets the checkBudjet flag before base.check so checkOneElem
 * can skip "bud_" elements, then appends required-table errors, an address length limit and, in
 * dev mode only, the special controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fss
{
    /**
     * форма заполнения 4фсс для 2016
     */
    public partial class form_4fss08 : form_4fss
    {

        /// <summary>
        /// The s1_* ids pair up for table 1 differences (s1_9 minus s1_11, s1_12 minus s1_14), and
        /// the s7_* ids do the same for table 7.
        /// </summary>
        const string s1_9 = "FssDebt";
        const string s1_11 = "S2R18";

        const string s1_12 = "S2R19";
        const string s1_14 = "S2R20";

        const string s7_9 = "T7R18C1";
        const string s7_11 = "T7R39C1";

        const string s7_12 = "T7R19C1";
        const string s7_14 = "T7R40C1";

        protected override string getVersion()
        {
            return "0.8";
        }

        protected override void calc6small()
        {
            // Each call passes a space-separated id list, and sumElemsAndAddToIdOneString combines
            // those values into the first id.
            sumElemsAndAddToIdOneString("sum63", "NC1 C1");
            sumElemsAndAddToIdOneString("sum64", "NC2 C2");
            sumElemsAndAddToIdOneString("sum65", "NC3 C3");
            sumElemsAndAddToIdOneString("sum6new", "NC T1R3C2");
        }

        protected override void setAbonentInfo()
        {
            // Base info is set first, so setFioPodpisanta writes the signer fields over it.
            base.setAbonentInfo();
            setFioPodpisanta();
        }

        private const string EMPLO_SRED = "T1R1C2";
        private const string EMPLO_JEN = "T1R2C2";

        protected virtual void diferTab1()
        {
            difer("sum10", s1_9 + " " + s1_11);
            difer("sum13", s1_12 + " " + s1_14);
        }

        protected override void calc1()
        {
            // Differences run after base.calc1, so they read values the base calculation has
            // already written.
            base.calc1();
            diferTab1();
            calc7_10();
            difer("sum7_13", s7_12 + " " + s7_14);
            calcTab5form08();
        }

        protected virtual void calc7_10()
        {
            difer("sum7_10", s7_9 + " " + s7_11);
        }

        protected virtual void calcTab5form08()
        {
            // Both values go into the tab5 panel: T5R1C8 into sum5_12_9 and T5R1C7 into sum5_14_9.
            PanelMul t5 = findFirstPanelMulById("tab5");
            var t51 = findAtribValueById("T5R1C8");
            setCustomValuesToForm(t5, "sum5_12_9", t51);
            t51 = findAtribValueById("T5R1C7");
            setCustomValuesToForm(t5, "sum5_14_9", t51);
        }

        /// <summary>
        /// Writes the first value minus the second into target, and ids beyond the second are
        /// looked up but ignored. If fewer than two numbers come back, target is left unchanged.
        /// </summary>
        private void difer(string target, string ids)
        {
            var aids = ids.Split(' ');
            var le = new List<IElement>();
            foreach (var id in aids)
            {
                IElement e = findFirstElementById(id);
                le.Add(e);
            }
            IElement[] els = le.ToArray();
            double[] narr = getArrDouble(els);
            if (narr == null || narr.Length < 2) return;
            TextBox1 targ = findTextBoxById(target);
            var e1 = narr[0];
            var e2 = narr[1];
            var e3 = e1 - e2;
            // Ties round away from zero, so 10.125 becomes 10.13 and -10.125 becomes -10.13.
            e3 = Math.Round(e3, 2, MidpointRounding.AwayFromZero);
            // Replacing the comma keeps a dot as separator even under cultures that print a comma,
            // so 109,5 becomes 109.5.
            targ.Text = e3.ToString().Replace(",", ".");
        }
        protected override string ID_NAIM_DOC
        {
            get
            {
                return "UpolnDoc";
            }
        }
        protected override string ID_PR_PODP
        {
            get
            {
                return "Upoln";
            }
        }
        protected override void setFioPodpisanta()
        {

            FormProcGeneric.PODPISANT podpisant = getPodpisantData();
            // Example: an empty surname, name and patronymic give ",,", which is blank once the
            // commas are removed, so CEO is not written.
            string fio = string.Format("{0},{1},{2}", podpisant.f, podpisant.i, podpisant.o);
            bool emp = string.IsNullOrWhiteSpace(fio.Replace(",", ""));
            
            if (!emp) setCustomValuesToForm("CEO", fio);
            // The document field is written even when the name is blank.
            setCustomValuesToForm(ID_NAIM_DOC, podpisant.doc);

        }




        /// <summary>
        /// Adds a warning tying both elements only when both texts parse as numbers and getCompare
        /// returns non-blank text. Blank or unparsable input produces nothing.
        /// </summary>
        void compareAndWarn(string id1, string id2, List<ErrorItem> listErr, Func<double, double, string> getCompare)
        {
            ITagableAttrib e1 = findFirstElementById<ITagableAttrib>(id1);
            ITagableAttrib e2 = findFirstElementById<ITagableAttrib>(id2);
            string t1 = e1.getText();
            string t2 = e2.getText();
            if (string.IsNullOrWhiteSpace(t1) || string.IsNullOrWhiteSpace(t2)) return;
            double? v1 = CommonLib.util.CommonUtils.getDoubleOrNull(t1);
            double? v2 = CommonLib.util.CommonUtils.getDoubleOrNull(t2);
            if (v1 == null || v2 == null) return;
            string s1 = getCompare((double)v1, (double)v2);
            if (string.IsNullOrWhiteSpace(s1)) return;
            ErrorItem ei = ErrorItem.create(e1 as System.Windows.UIElement, s1, e2 as System.Windows.UIElement);
            ei.setLevel(ErrorItem.LVL_WARN);
            listErr.Add(ei);

        }

        void lesserOrEqual(string s1, string s2, List<ErrorItem> listErr)
        {
            // Returning null means the pair passes: 5 and 3 yield the message, while 3 and 5 yield
            // none.
            compareAndWarn(s1, s2, listErr, (double d1, double d2) =>
            {
                bool good = d1 <= d2;
                if (good) return null;
                return "должно быть меньше или равно";
            });
        }

        /// <summary>
        /// Checks the pair of tax type codes, skipping when either is empty, and adds at most one
        /// warning. Example: 141 with 01 gives the second warning, 121 with 01 gives none, and 131
        /// gives none with any second code.
        /// </summary>
        void shifr2(List<ErrorItem> listErr)
        {
            var t1 = findTextBoxById(TAX_TYPE);
            var t2 = findTextBoxById(TAX_TYPE2);
            var s1 = t1.getText();
            var s2 = t2.getText();
            if (s1 == "" || s2 == "") return;
            List<string> li = new List<string> { "121","151","161" };
            if (li.Contains(s1) && s2 != "01")
            {
                ErrorItem ei = ErrorItem.createWarn(null, "Если показатель", t1, "равен 121,151,161, то", t2, "должен быть 01");
                listErr.Add(ei);
                return;
            }
            if(s1=="141" && s2!= "02")
            {
                ErrorItem ei = ErrorItem.createWarn(null, "Если показатель", t1, "равен 141, то", t2, "должен быть 02");
                listErr.Add(ei);
                return;
            }
        }

        /// <summary>
        /// Reads attributes s1 and s2 from node n and evaluates the text "v1 sgn v2" with calcBool,
        /// so 5, "&lt;=", 3 forms "5 &lt;= 3", which fails. On failure the error is attached to the
        /// first two elements found with those ids in tab x. If either attribute is blank, the
        /// check is skipped.
        /// </summary>
        void checkSpecOne(List<ErrorItem> a,XmlNode n,string s1,string sgn, string s2,int x)
        {
            var v1 = CommonLib.XmlUtils.ReadAttr(n, s1);
            var v2 = CommonLib.XmlUtils.ReadAttr(n, s2);
            if (string.IsNullOrWhiteSpace(v1) || string.IsNullOrWhiteSpace(v2)) return;
            string exp = v1 + " " + sgn + " " + v2;
            bool ok = WpfFormsLib.engineLib.calcBool(exp);
            if(!ok)
            {
                FrameworkElement parent = getMainElementOfTabItemByIndex(x);
                var found = findElementsById(parent, s1,s2);
                var atribs = found.Select(c => c as IEditableAtrib).ToList();
                var t1 = atribs[0];
                var t2 = atribs[1];
                addError(a, t1 as FrameworkElement, "должно быть", sgn, t2);
            }
        }

        protected virtual bool isElemNeedFree(ITagableAttrib a)
        {
            return a.Id == "bud_";
        }

        /// <summary>
        /// Set in check before base.check runs, so checkOneElem sees the current budget value.
        /// </summary>
        bool checkBudjet=false;

        protected override void checkOneElem(System.Windows.UIElement ui, List<WpfFormsLib.classes.nabivalka.ErrorItem> res, PanelMul p)
        {

            if (ui is ITagableAttrib)
            {
                ITagableAttrib t = ui as ITagableAttrib;
                // Elements picked by isElemNeedFree are skipped entirely unless the budget value
                // turned checking on.
                if (isElemNeedFree(t) && !checkBudjet) return;
                base.checkOneElem(ui, res, p);
                return;
            }
            base.checkOneElem(ui, res, p);
        }

        /// <summary>
        /// panel3 counts as filled only if some TextBox1 with AC false has non-blank text. Boxes
        /// with AC set do not count.
        /// </summary>
        protected virtual void reqTable3(List<ErrorItem> a)
        {
            PanelMul p3 = findFirstPanelMulById("panel3");
            bool emp = true;
            processElements(p3, u =>
            {
                if (u is TextBox1)
                {
                    var t1 = u as TextBox1;
                    if (!t1.AC && !string.IsNullOrWhiteSpace(t1.Text)) emp = false;
                }

            });
            if (emp)
            {
                ErrorItem ei = ErrorItem.create(p3, "Обязательна к заполнению");
                a.Add(ei);
            }
        }

        protected void reqTableCommon(List<ErrorItem> a, string id)
        {
            // Only the first panel returned for the id is checked.
            PanelMul pp0 = findPanelMulFromRazdels(id)[0];
            List<TextBox1> ls = pp0.getNonEmptyTextBoxes();
            if (ls.Count == 0) addError(a, pp0, "Обязательна к заполнению");
        }

        protected virtual void reqTableCommon1(List<ErrorItem> a)
        {
            reqTableCommon(a, "tabl1");
            reqTableCommon(a, "tabl7");
            reqTableCommon(a, "p1113");
        }

        protected virtual bool getCheckBudjet(string buVal)
        {
            return buVal == "1";
        }

        public override List<ErrorItem> check()
        {
            var bu = getBudjetValue();
            // Set before base.check so any checkOneElem calls made during it read the value for
            // this run.
            checkBudjet = getCheckBudjet(bu);
            List<ErrorItem> res = base.check();
            reqTableCommon1(res);
            reqTable3(res);
            //Проверка на длину атрибута адреса
            var addr = getCadrFromForm();
            // The limit is 128 characters including the separating commas, and the error is
            // attached to the main element of the first tab.
            if (addr.Length > 128)
            {
                FrameworkElement elem = getMainElementOfTabItem(tab1.Items[0] as System.Windows.Controls.TabItem);
                addError(res, elem, string.Format("Значение атрибута адреса (с учетом запятых) превышает максимально допустимый размер в {0} знаков и имеет длину {1}. Введите более короткие значения в одно или несколько полей, из которых формируется адрес!", 128, addr.Length));
            }
            // Special controls run only in dev mode.
            if (engineLib.IsDevMode) checkSpecControls(res);
            return res;
        }

        protected override string getSchemaNamespace()
        {
            return "http://fz122.fss.ru/doc/f4form_2016.xsd";
        }

        public override void init(XmlDocument doc)
        {
            base.init(doc);
        }
    }
}
