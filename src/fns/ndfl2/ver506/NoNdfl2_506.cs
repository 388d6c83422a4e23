/*
 * Builds a hierarchical editor form that holds one spravka panel per person, all under the first
 * child of hierarMain, and extends the base form with two toolbar buttons. One button adds several
 * people at once: the person list from abn is shown in a multi-select dialog, people already
 * present are flagged, and a new spravka panel is built for each chosen person and filled in. The
 * other button opens a navigation dialog over the tree. After adding, copying, calculating or
 * loading, the tree captions are rebuilt from each spravka's surname and initials.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Collections.Generic;
using WpfFormsLib.classes.refplugins;
using CommonWpfLib.utils;

namespace WpfFormsRes.forms.fns.ndfl2.ver506
{
    public class NoNdfl2_506 : WpfFormsLib.forms.proc2018_hierar
    {
        /// <summary>
        /// Добавление нескольких сотрудников
        /// </summary>
        private void addAllPersons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The spravka being edited is saved first, so the duplicate check below sees its
                // current name fields.
                saveCurrentSpravka();
                List<object> abnList = abn.getEmploFullCollection();
                // Keys of people already in the form; they use the same format as getHashOfEmplo,
                // so Contains can compare them.
                List<string> hashList = getAllPersonsHashes();
                List<EmploItem> availableListItems = new List<EmploItem>();
                for (int i = 0; i < abnList.Count; i++)
                {
                    EmploItem item = abnList[i] as EmploItem;
                    availableListItems.Add(item);
                    // Each person starts flagged as new and is unflagged when their uppercased
                    // name key is already in the form, so the dialog can mark existing people.
                    item.NotInNdfl = true;
                    string hash = getHashOfEmplo(item);
                    if (hashList.Contains(hash)) item.NotInNdfl = false;
                }
                WinSelectManyEmplo win = new WinSelectManyEmplo(availableListItems);
                engineLib.setIconAndBackground(win);
                win.Owner = CommonHelper.getParentalWindow(nabi);
                // Cancelling or closing the dialog returns without changing the form; only the
                // people ticked in the dialog go on to be added.
                if (win.ShowDialog() == true)
                {
                    availableListItems = win.getSelected();
                }
                else return;

                PanelHierar rootRazdel = hierarMain.listChildHierarhs[0];
                // The first spravka under the root section serves as the template, so the form
                // must hold at least one spravka; with none, indexing throws and the catch below
                // reports it.
                PanelHierar pattSpravHier = hierarMain.listChildHierarhs[0].listChildHierarhs[0];
                XmlNode pattSpravLoc = pattSpravHier.getNodeElem();
                foreach (EmploItem person in availableListItems)
                {
                    // Each person gets a new hierarchy built from the template's XML node; it is
                    // attached to the root section's child list and to the tree, keeping both
                    // views in step.
                    PanelHierar newHier = createHierarhFromElemNode(pattSpravLoc);
                    newHier.Parent = rootRazdel;
                    rootRazdel.listChildHierarhs.Add(newHier);
                    TreeViewItem newItem = getTreeViewItemFromHierar(newHier);
                    tree1.Items.Add(newItem);
                    
                    PanelLight razdPolu = newHier.Light;
                    PanelLight panDox = razdPolu.getPanelOwnByTagName("ПолучДох");
                    PanelLight panUdLich = panDox.getPanelOwnByTagName("УдЛичнФЛ");
                    PanelLight panFio = panDox.getPanelOwnByTagName("ФИО");

                    panDox.setAtrValueByTag("ИННФЛ", person.Inn);
                    panDox.setAtrValueByTag("ИННИно", person.InnInostr);
                    panDox.setAtrValueByTag("Гражд", person.Grazhd);
                    panDox.setAtrValueByTag("Статус", person.Status);
                    // The birth date is written only when it is set, using the current culture's
                    // short date format.
                    if (person.Date1.HasValue)
                        panDox.setAtrValueByTag("ДатаРожд", person.Date1.Value.ToShortDateString());

                    panUdLich.setAtrValueByTag("СерНомДок", person.SerNom);
                    panUdLich.setAtrValueByTag("КодУдЛичн", person.KodUdLich);
                    panFio.setAtrValueByTag("Фамилия", person.Fam);
                    panFio.setAtrValueByTag("Имя", person.Ima);
                    panFio.setAtrValueByTag("Отчество", person.Otch);
                }
                // The last tree item, which is the last person added, is selected and scrolled
                // into view.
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
                // Any exception is shown as a message, but people added before the failure stay in
                // the tree and hierarchy.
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

        /// <summary>
        /// The loop starts at index 1, so the first tree item keeps its own caption; every later
        /// item is renamed from its spravka's name fields, or gets a placeholder when all of them
        /// are blank.
        /// </summary>
        private void refreshNamesOnVkladkas()
        {
            for(int i=1; i<tree1.Items.Count;i++)
            {
                TreeViewItem tvi = tree1.Items[i] as TreeViewItem;
                PanelTreeViewItem ptvi = tvi.Header as PanelTreeViewItem;
                PanelLight spr = ptvi.Hierar.Light;
                SpravkaInfo spInfo = getSpravkaInfo(spr);

                bool has;
                string name = getFioForTitul(spInfo.Fam, spInfo.Ima, spInfo.Otch, out has);
                if (!has)
                {
                    name = "[неизвестный]";
                }
                ptvi.setDisplay(name);
            }
        }

        public override System.Collections.Generic.List<WpfFormsLib.classes.nabivalka.panelext.PanelError> calc()
        {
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
        /// Example: Fam "Smirnov", Ima "Anna", Otch empty gives "Smirnov A.". With null Fam and Ima
        /// "Anna", the string is " A.", which is not blank, so the result is "A." and has stays
        /// true. Only when all three parts are blank does the result become "[]" with has false.
        /// </summary>
        private string getFioForTitul(string Fam, string Ima, string Otch, out bool has)
        {
            has = true;
            string fio = Fam;
            if (!string.IsNullOrWhiteSpace(Ima))
            {
                fio += " " + Ima.Substring(0, 1) + ".";
            }
            if (!string.IsNullOrWhiteSpace(Otch))
            {
                fio += " " + Otch.Substring(0, 1) + ".";
            }
           
            if (string.IsNullOrWhiteSpace(fio))
            {
                 fio = "[]";
                 Fam = fio;
                 has = false;
            }
            
            return fio.Trim();
        }

        public override void setNabivalka(WpfFormsLib.forms.PanelNabivalka n)
        {
            base.setNabivalka(n);
            nabi.setBlockRazdelName("Сотрудники");
            ToolBar toolb = nabi.getToolbarLeft();
            // Кнопка: добавить несколько сотрудников

            Button btnAddAll = getButton("edit_add_mul.png", "добавить\r\nнескольких");
            btnAddAll.Click += new RoutedEventHandler(addAllPersons_Click);
            btnAddAll.IsTabStop = false;
            // The buttons are inserted at positions 8 and 9 of the left toolbar, so the base setup
            // must already have put at least 8 items there, or Insert throws.
            toolb.Items.Insert(8, btnAddAll);

            Button btnNav = getButton("filter.png", "навигация");
            btnNav.IsTabStop = false;
            toolb.Items.Insert(9, btnNav);
            btnNav.Click += new RoutedEventHandler(navigateMenu_Click);
        }

        private void navigateMenu_Click(object sender, RoutedEventArgs e)
        {
            // The current spravka is saved before the dialog reads spravka data through
            // getSpravkaInfo.
            saveCurrentSpravka();
            PluginTabNavigate506 plu = new PluginTabNavigate506(tree1, getSpravkaInfo);
            WinRefSelectExt win = new WinRefSelectExt(plu, this);
            win.Title = "Навигация по сотрудникам";
            win.hideButtonEditElement();

            win.Owner = System.Windows.Application.Current.MainWindow;
            if (win.ShowDialog() == true)
            {
                object obj = win.getCurObject();
                TreeViewItem item = obj as TreeViewItem;
                // The chosen object is treated as a tree item and selected, which switches the
                // editor to that person.
                item.IsSelected = true;
                item.BringIntoView();
            }
        }

        private SpravkaInfo getSpravkaInfo(PanelLight spr)
        {
            return SpravkaInfo.getSpravkaInfo(spr);
        }

        private string getHashOfSpravka(PanelLight spr)
        {
            SpravkaInfo spInfo = getSpravkaInfo(spr);

            // The key is the plain uppercased concatenation of surname, first name and patronymic
            // with no separator, matching getHashOfEmplo.
            string sum = spInfo.Fam + spInfo.Ima + spInfo.Otch;
            return sum.ToUpper();
        }

        private void procSpravkas(Action<PanelLight> act)
        {
            // Only the direct children of the first child of hierarMain are visited, which are the
            // spravka panels.
            List<PanelHierar> listSprs = hierarMain.listChildHierarhs[0].listChildHierarhs;
            foreach (PanelHierar hier in listSprs)
            {
                PanelLight spr = hier.Light;
                act(spr);
            }
        }

        private string getHashOfEmplo(EmploItem s)
        {
            string sum = s.Fam + s.Ima + s.Otch;
            return sum.ToUpper();
        }

        private List<string> getAllPersonsHashes()
        {
            List<string> res = new List<string>();
            procSpravkas((PanelLight p) =>
            {
                string hash = getHashOfSpravka(p);
                // Duplicate keys are skipped, so each name key appears once.
                if (!res.Contains(hash)) res.Add(hash);
            });
            return res;
        }
    }
}
