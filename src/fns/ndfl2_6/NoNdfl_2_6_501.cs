/*
 * Runs a hierarchical form whose tree holds one СправДох certificate per person under a single
 * root section. Two extra toolbar buttons let the user bulk-add employees from the subscriber's
 * list and jump to a certificate. After every add, copy, visualize, calc or load, the tree
 * captions are rebuilt as "Справка: " followed by the surname and initials. A person is treated as
 * already present when the uppercase concatenation of surname, name and patronymic matches. The
 * empty classes at the end inherit everything through the chain 505, 504, 503 to NoNdfl_2_6_502.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using System.Xml;
using CommonLib;
using CommonWpfLib.utils;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Xml.Schema;
using WpfFormsLib.classes.refplugins;
using CommonLib.forms;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsRes.forms.fns.ndfl2.ver506;

namespace WpfFormsRes.forms.fns.ndfl2_6
{
    public class NoNdfl_2_6_501 : proc2018_hierar
    {
        /// <summary>
        /// Saves the current certificate and marks each employee NotInNdfl unless their name hash
        /// already exists, then opens the selection dialog. For each chosen person, it clones a
        /// certificate node, attaches it to the root section and the tree, and fills in the
        /// ПолучДох, УдЛичнФЛ and ФИО attributes. Any exception is reported through engineLib.tell.
        /// </summary>
        private void addAllPersons_Click(object sender, RoutedEventArgs e) {
            try {
                saveCurrentSpravka();
                List<object> emploObjRaw = abn.getEmploFullCollection();



                List<string> hashesYetSelected = getAllPersonsHashes();

                List<EmploItem> srcEmplos = new List<EmploItem>();
                // The foreach casts each object to EmploItem, so an item of another type throws
                // and ends in the catch below.
                foreach (EmploItem em in emploObjRaw) {
                    srcEmplos.Add(em);
                    em.NotInNdfl = true;
                    string hash = getHashOfEmplo(em);
                    // Matching uses names only, so two people with the same full name count as
                    // one.
                    if (hashesYetSelected.Contains(hash)) em.NotInNdfl = false;
                }

                WinSelectManyEmplo win = new WinSelectManyEmplo(srcEmplos);
                engineLib.setIconAndBackground(win);
                win.Owner = CommonHelper.getParentalWindow(nabi);
                bool? res = win.ShowDialog();
                // A cancelled dialog returns before any certificate is created.
                if (res == true) {
                    srcEmplos = win.getSelected();
                }
                else return;

                // выполнение

                // корневой раздел
                PanelHierar rootRazdel = hierarMain.listChildHierarhs[0].listChildHierarhs[0];
                // The node of the existing СправДох child is the template cloned for every new
                // certificate.
                PanelHierar sprHierar = rootRazdel.getChildByTagName("СправДох");
                XmlNode elemCopy = sprHierar.getNodeElem();

                foreach (EmploItem person in srcEmplos) {
                    PanelHierar newSpravka = createHierarhFromElemNode(elemCopy);

                    newSpravka.Parent = rootRazdel;
                    rootRazdel.listChildHierarhs.Add(newSpravka);

                    TreeViewItem tviNewSpravka = getTreeViewItemFromHierar(newSpravka);
                    tree1.Items.Add(tviNewSpravka);

                    PanelLight curSpr = newSpravka.Light;

                    PanelLight polDox = curSpr.getPanelOwnByTagName("ПолучДох");
                    PanelLight UdLich = polDox.getPanelOwnByTagName("УдЛичнФЛ");
                    PanelLight fio = polDox.getPanelOwnByTagName("ФИО");

                    polDox.setAtrValueByTag("ИННФЛ", person.Inn);
                    polDox.setAtrValueByTag("ИННИно", person.InnInostr);
                    polDox.setAtrValueByTag("Гражд", person.Grazhd);
                    polDox.setAtrValueByTag("Статус", person.Status);
                    // The birth date is formatted with the current culture's short date pattern.
                    if (person.Date1.HasValue) polDox.setAtrValueByTag("ДатаРожд", person.Date1.Value.ToShortDateString());
                    UdLich.setAtrValueByTag("СерНомДок", person.SerNom);
                    UdLich.setAtrValueByTag("КодУдЛичн", person.KodUdLich);
                    fio.setAtrValueByTag("Фамилия", person.Fam);
                    fio.setAtrValueByTag("Имя", person.Ima);
                    fio.setAtrValueByTag("Отчество", person.Otch);
                }

                // Selects and scrolls to the last tree item, which is the newest certificate when
                // any were added.
                if (tree1.Items.Count > 0)
                {
                    (tree1.Items[tree1.Items.Count - 1] as TreeViewItem).IsSelected = true;
                    (tree1.Items[tree1.Items.Count - 1] as TreeViewItem).BringIntoView();
                }

                refreshNamesOnVkladkas();
                nabi.setMody(true);
            }
            catch (Exception ex)
            {
                engineLib.tell(ex.Message);
            }
        }

        public override void razdelAdd()
        {
            base.razdelAdd();

            refreshNamesOnVkladkas();
        }

        public override void razdelCopy()
        {
            base.razdelCopy();
            refreshNamesOnVkladkas();
        }

        protected override void afterVisualize(PanelLight current)
        {
            base.afterVisualize(current);
            refreshNamesOnVkladkas();
        }

        /// <summary>
        /// Starts at index 1, so the first tree item is never relabelled. Only СправДох items get a
        /// caption, and "[неизвестный]" stands in when no name parts are present.
        /// </summary>
        private void refreshNamesOnVkladkas()
        {
            for (int idx = 1; idx < tree1.Items.Count; ++idx) {
                TreeViewItem tvi = tree1.Items[idx] as TreeViewItem;
                PanelTreeViewItem ptvi = tvi.Header as PanelTreeViewItem;

                PanelLight curSpr = ptvi.Hierar.Light;

                if (curSpr.TagName == "СправДох") {
                    SpravkaInfo s = getSpravkaInfo(curSpr);

                    bool has;
                    string fio = getFioForTitul(s.Fam, s.Ima, s.Otch, out has);
                    if (!has) {
                        fio = "[неизвестный]";
                    }
                    fio = "Справка: " + fio;
                    ptvi.setDisplay(fio);
                }
            }
        }

        public override List<PanelError> calc() {
            List<PanelError> res = base.calc();

            refreshNamesOnVkladkas();
            return res;
        }

        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            refreshNamesOnVkladkas();
        }


        /// <summary>
        /// Builds the surname plus initials. For example, Fam "Ab", Ima "Cd" and Otch "Ef" give "Ab
        /// C. E.". If every part is blank, it returns "[]" and sets has to false. A blank surname
        /// with a name still sets has to true, and after trimming the result is just the initials.
        /// </summary>
        private string getFioForTitul(string Fam, string Ima, string Otch, out bool has)
        {
            has = true;
            string t = Fam;
            if (!String.IsNullOrWhiteSpace(Ima))
            {
                t+= " "+Ima.Substring(0, 1) + ".";
            }
            if (!String.IsNullOrWhiteSpace(Otch))
            {
                t+= " "+Otch.Substring(0, 1) + ".";
            }
            if (String.IsNullOrWhiteSpace(t))
            {
                t= "[]";
                Fam = t;
                has = false;
            }
            return t.Trim();
        }

        /// <summary>
        /// Inserts the two buttons at indexes 8 and 9. ItemCollection.Insert throws when the index
        /// exceeds the current count, so the base toolbar must already hold at least 8 items.
        /// </summary>
        public override void setNabivalka(PanelNabivalka n) {
            base.setNabivalka(n);
            nabi.setBlockRazdelName("Сотрудники");
            ToolBar tb1 = nabi.getToolbarLeft();

            Button btn = getButton("edit_add_mul.png", "добавить\r\nнескольких");
            btn.Click += new RoutedEventHandler(addAllPersons_Click);
            btn.IsTabStop = false;
            tb1.Items.Insert(8, btn);

            Button btnNavigation = getButton("filter.png", "навигация");
            btnNavigation.IsTabStop = false;
            tb1.Items.Insert(9, btnNavigation);
            btnNavigation.Click += new RoutedEventHandler(navigateMenu_Click);
        }
        /// <summary>
        /// Saves the current certificate, then offers the tree items for selection through
        /// PluginTabNavigate506. On OK, it selects the chosen item and scrolls it into view.
        /// </summary>
        private void navigateMenu_Click(object sender, RoutedEventArgs e)
        {
            saveCurrentSpravka();

            PluginTabNavigate506 navigate = new PluginTabNavigate506(tree1,
                new Func<PanelLight, SpravkaInfo>(getSpravkaInfo));
            WinRefSelectExt win = new WinRefSelectExt(navigate, this);
            win.Title = "Навигация по сотрудникам";
            win.hideButtonEditElement();
            win.Owner = System.Windows.Application.Current.MainWindow;
            bool? y = win.ShowDialog();
            if (y == true)
            {
                object o = win.getCurObject();
                TreeViewItem tvi = o as TreeViewItem;
                tvi.IsSelected = true;
                tvi.BringIntoView();
            }
        }

        private SpravkaInfo getSpravkaInfo(PanelLight spr) {
            return SpravkaInfo.getSpravkaInfo(spr);
        }

        #region переделанные под реальность

        /// <summary>
        /// Uses the same uppercase concatenation as getHashOfEmplo so the two can be compared; for
        /// example, "Ab", "Cd" and "" give "ABCD".
        /// </summary>
        private string getHashOfSpravka(PanelLight spr)
        {
            SpravkaInfo info = getSpravkaInfo(spr);
            string s = info.Fam + info.Ima + info.Otch;
            return s.ToUpper();
        }
        /// <summary>
        /// Visits only the СправДох children of the same root section that addAllPersons_Click
        /// appends to.
        /// </summary>
        private void procSpravkas(Action<PanelLight> act)
        {
            foreach (PanelHierar s in hierarMain.listChildHierarhs[0].listChildHierarhs[0].listChildHierarhs)
            {
                if (s.Light.TagName == "СправДох") act.Invoke(s.Light);
            }
        }

        private string getHashOfEmplo(EmploItem s) {
            string name = s.Fam + s.Ima + s.Otch;
            return name.ToUpper();
        }

        /// <summary>
        /// Collects each distinct certificate name hash once.
        /// </summary>
        private List<string> getAllPersonsHashes()
        {
            List<string> res = new List<string>();
            procSpravkas(p =>
            {
                string hash = getHashOfSpravka(p);
                if (!res.Contains(hash)) res.Add(hash);
            });
            return res;
        }
        #endregion
    }

    public class NoNdfl_2_6_505 : NoNdfl_2_6_504
    {
    }
    public class NoNdfl_2_6_504 : NoNdfl_2_6_503
    {}
    public class NoNdfl_2_6_503 : NoNdfl_2_6_502 {
    }
}
