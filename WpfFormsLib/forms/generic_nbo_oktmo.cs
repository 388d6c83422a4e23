using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.uc;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A tax form with a block per OKTMO: the repeatable blocks "parentOktmoMul" (the OKTMO in the
    /// field "tbOktmo1") and their child pages, written inside the block's element. The layout
    /// links them: the block's NameRef is the child pages' Ref; the form gives each block a name of
    /// its own and its child pages that Ref. Choosing a block's OKTMO makes its child pages (the
    /// layout's first ones, copies for further blocks), puts the OKTMO into their field "lblOktmo"
    /// and their tab headers; deleting a block deletes them, the last page of a kind is cleared
    /// and switched off instead.
    /// </summary>
    public abstract class generic_nbo_oktmo : generic_nbo_reorg
    {
        public const string ID_PARENT = "parentOktmoMul";
        public const string ID_TB_OKTMO = "tbOktmo1";
        public const string ID_LBL_OKTMO = "lblOktmo";
        /// <summary>The tips of the fields, labels and panels by Id (setHints).</summary>
        Dictionary<string, string> hints;

        #region references and tips

        /// <summary>Besides the form's lists, the global references get the form's abonent and KBK hashtag (PanelReference).</summary>
        public override void loadReferencesPure()
        {
            base.loadReferencesPure();
            PanelReference.setContext(abn, getHashtagForKbk());
        }

        /// <summary>Each block gets a name of its own; the layout's child pages are the first block's.</summary>
        protected override void loadReferences()
        {
            base.loadReferences();
            foreach (PanelMul parent in getParents())
            {
                string layoutName = parent.Fake.NameRef;
                if (string.IsNullOrEmpty(layoutName)) continue;
                parent.NameRef = Guid.NewGuid().ToString("N");
                foreach (PanelMul c in getPages())
                    if (c.Ref == layoutName) c.Ref = parent.NameRef;
            }
        }

        /// <summary>The tips (text with [b]bold[/b] parts) of the elements by Id; none by default.</summary>
        protected virtual void setHints(Dictionary<string, string> map)
        {
        }

        /// <summary>The elements with an Id of setHints under uiTarget (the pages, a panel added later) get their tips.</summary>
        public override void setHandlers(UIElement uiTarget)
        {
            base.setHandlers(uiTarget);
            if (hints == null)
            {
                hints = new Dictionary<string, string>();
                setHints(hints);
            }
            if (hints.Count == 0) return;
            processElements(uiTarget, e =>
            {
                string h;
                IElement el = e as IElement;
                if (el != null && el.Id != null && hints.TryGetValue(el.Id, out h)) ((FrameworkElement)e).ToolTip = getHintElement(h);
            });
        }

        static TextBlock getHintElement(string text)
        {
            TextBlock tb = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 600 };
            string[] parts = Regex.Split(text, @"\[b\](.*?)\[/b\]", RegexOptions.Singleline);
            for (int i = 0; i < parts.Length; i++)
                tb.Inlines.Add(i % 2 == 1 ? (Inline)new Bold(new Run(parts[i])) : new Run(parts[i]));
            return tb;
        }

        #endregion

        #region blocks and their child pages

        /// <summary>The blocks of the form.</summary>
        protected List<PanelMul> getParents()
        {
            return findPanelMulById(tab1, ID_PARENT).ToList();
        }

        /// <summary>A page of a kind the layout links to a block (its Ref is a block's NameRef in the layout).</summary>
        protected bool isChildPage(PanelMul p)
        {
            return p.IsPage && p.Fake != null && !string.IsNullOrEmpty(p.Fake.Ref)
                && getParents().Any(x => x.Fake.NameRef == p.Fake.Ref);
        }

        /// <summary>The child pages of the block.</summary>
        protected List<PanelMul> getChildren(PanelMul parent)
        {
            return string.IsNullOrEmpty(parent.NameRef) ? new List<PanelMul>() : getPages().Where(p => p.Ref == parent.NameRef).ToList();
        }

        /// <summary>The block the field is in; null for a field of no block.</summary>
        protected PanelMul getParentOfField(TextBox1 tb)
        {
            PanelMul p = CommonWpfLib.utils.CommonHelper.getFirstParentByType(tb, typeof(PanelMul)) as PanelMul;
            while (p != null && p.Id != ID_PARENT) p = p.ParentPanel;
            return p;
        }

        /// <summary>The field of a block whose choice changes its child pages.</summary>
        protected virtual bool isFieldOfPair(TextBox1 tb)
        {
            return tb.Id == ID_TB_OKTMO;
        }

        /// <summary>
        /// Gives the block's child pages (made when it has none: a page of each kind that no block
        /// has, else a copy) its OKTMO (setParentValuesToChild); a page that had none yet starts
        /// (setInitialDataToChild). Nothing before the OKTMO is chosen.
        /// </summary>
        protected void updateChildrenOfParent(PanelMul parent)
        {
            if (string.IsNullOrEmpty(parent.findTextBoxValueTrimmed(ID_TB_OKTMO))) return;
            List<PanelMul> children = getChildren(parent);
            if (children.Count == 0 && !string.IsNullOrEmpty(parent.NameRef))
            {
                List<string> names = getParents().Select(x => x.NameRef).ToList();
                foreach (PanelMul t in getPages().Where(p => p.Fake != null && p.Fake.Ref == parent.Fake.NameRef)
                    .GroupBy(p => p.Id).Select(g => g.First()).ToList())
                {
                    PanelMul free = getPages().Find(p => p.Id == t.Id && !names.Contains(p.Ref));
                    children.Add(free ?? getMainElementOfTabItemAsPanel(clonePageByTabItem(getTabItemByElement(t), false, true)));
                }
            }
            if (children.Count == 0)
            {
                if (isCryWhenChildNotFound()) engineLib.tell("Не найдены дочерние разделы блока \"" + (parent.Descr ?? parent.TagName) + "\"");
                return;
            }
            foreach (PanelMul c in children)
            {
                bool fresh = string.IsNullOrEmpty(c.findTextBoxValueTrimmed(ID_LBL_OKTMO));
                setParentValuesToChild(parent, c);
                if (fresh) setInitialDataToChild(c, parent.NameRef);
            }
        }

        /// <summary>Whether the user is told that a block whose OKTMO is chosen has no child pages; yes by default.</summary>
        protected virtual bool isCryWhenChildNotFound()
        {
            return true;
        }

        /// <summary>The block's OKTMO into the child page's field lblOktmo and its tab header.</summary>
        protected virtual void setParentValuesToChild(PanelMul parent, PanelMul c)
        {
            string oktmo = parent.findTextBoxValueTrimmed(ID_TB_OKTMO);
            c.setValueToTextBoxById(ID_LBL_OKTMO, oktmo);
            updateHeaderWithOktmo(c, oktmo);
        }

        /// <summary>A page becomes the child page of the block nameRef: written inside it, on, and may be switched off (setInitialExtra).</summary>
        protected virtual void setInitialDataToChild(PanelMul c, string nameRef)
        {
            c.Ref = nameRef;
            c.Excluded = false;
            c.IsExcludable = true;
            setInitialExtra(c);
        }

        /// <summary>The form's own start of a new child page; nothing by default.</summary>
        protected virtual void setInitialExtra(PanelMul pm)
        {
        }

        /// <summary>The page's tab header: its layout title, the brackets (getCounteredInBrackets) and the OKTMO.</summary>
        public void updateHeaderWithOktmo(PanelMul p, string oktmo, string brackets = null)
        {
            TabItem ti = getTabItemByElement(p);
            if (ti == null) return;
            string title = AttribFakeGeneric.readAttr(p.getGridNode().ParentNode, "text");
            ti.Header = string.Join(" ", new[] { title, brackets, oktmo }.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>The number of a page among those of its kind, for its header: "(2)".</summary>
        public string getCounteredInBrackets(int i)
        {
            return "(" + i + ")";
        }

        /// <summary>A block's choice of its OKTMO (and KBK) updates its child pages.</summary>
        protected override void afterRefPressed(TextBox1 tb, Button btn, string valNew, string valOld, string[] sarr)
        {
            base.afterRefPressed(tb, btn, valNew, valOld, sarr);
            PanelMul parent = isFieldOfPair(tb) ? getParentOfField(tb) : null;
            if (parent != null) updateChildrenOfParent(parent);
        }

        /// <summary>A new block gets a name of its own; a new child page is its source's block's.</summary>
        protected internal override void afterPanelClone(PanelMul panelOld, PanelMul panelNew)
        {
            base.afterPanelClone(panelOld, panelNew);
            if (panelNew.Id == ID_PARENT && !string.IsNullOrEmpty(panelNew.NameRef))
                panelNew.NameRef = Guid.NewGuid().ToString("N");
            PanelMul parent = isChildPage(panelOld) ? getParents().Find(x => x.NameRef == panelOld.Ref) : null;
            if (parent == null) return;
            setParentValuesToChild(parent, panelNew);
            setInitialDataToChild(panelNew, parent.NameRef);
        }

        /// <summary>Clears the child page and switches it off for good until its block's OKTMO is chosen again.</summary>
        protected void resetChild(PanelMul c)
        {
            c.clearTextBoxes();
            c.Excluded = true;
            c.IsExcludable = false;
            updateHeaderWithOktmo(c, "");
        }

        /// <summary>Takes the child page away; the last one of its kind stays, cleared, off and of no block.</summary>
        void deleteChildPage(PanelMul c)
        {
            if (getRazdelsById(c.Id).Length > 1)
            {
                TabItem ti = getTabItemByElement(c);
                c.removeFromOwner();
                afterDeleteTab(ti);
                return;
            }
            resetChild(c);
            c.Ref = c.Fake.Ref;
        }

        #endregion

        #region deleting

        /// <summary>A child page may be deleted (deleteRazdel clears the last one of its kind).</summary>
        protected internal override bool isPageDeletable(PanelMul p)
        {
            return isChildPage(p) || base.isPageDeletable(p);
        }

        protected internal override string isRazdelCanBeDeleted(PanelMul pm, PanelMul[] razdels)
        {
            return isChildPage(pm) ? null : base.isRazdelCanBeDeleted(pm, razdels);
        }

        protected override bool deleteRazdel(PanelMul pm, TabItem ti)
        {
            if (!isChildPage(pm)) return base.deleteRazdel(pm, ti);
            deleteChildPage(pm);
            return true;
        }

        /// <summary>The only block is not deleted: the user may clear it (clearPanelSingle) instead.</summary>
        public override string isPanelCanBeDeleted(PanelMul pm)
        {
            if (pm.Id != ID_PARENT || getParents().Count > 1) return base.isPanelCanBeDeleted(pm);
            if (!engineLib.ask("Единственный блок не удаляется. Очистить его и отключить его дочерние разделы?"))
                return "Блок не удален";
            clearPanelSingle(pm);
            return "";
        }

        /// <summary>What the user agrees to before a block is deleted.</summary>
        protected virtual string getWaringOfChildRazdels()
        {
            return "Вместе с блоком будут удалены его дочерние разделы.";
        }

        protected internal override string getExtraStringToAskDeleteRazdel(PanelMul p)
        {
            return p.Id == ID_PARENT ? getWaringOfChildRazdels() : base.getExtraStringToAskDeleteRazdel(p);
        }

        /// <summary>A deleted block's child pages go with it.</summary>
        protected override void afterDeletePanel(Panel par, PanelMul pm)
        {
            base.afterDeletePanel(par, pm);
            if (pm.Id == ID_PARENT) getChildren(pm).ForEach(deleteChildPage);
        }

        /// <summary>The only block's child pages: one of each kind stays, cleared and off.</summary>
        protected override void beforeClearPanelSingle(PanelMul p)
        {
            base.beforeClearPanelSingle(p);
            if (p.Id != ID_PARENT) return;
            foreach (IGrouping<string, PanelMul> g in getChildren(p).GroupBy(c => c.Id))
            {
                foreach (PanelMul c in g.Skip(1)) deleteChildPage(c);
                resetChild(g.First());
            }
        }

        #endregion

        #region helpers

        /// <summary>Runs the action on each panel with the Id under root.</summary>
        public void processPanelsById(FrameworkElement root, string id, Action<PanelMul> act)
        {
            foreach (PanelMul p in findPanelMulById(root, id)) act(p);
        }

        /// <summary>Puts the value into the fields with the Id under p that the program calculates.</summary>
        public void setCustomIfAC(PanelMul p, string id, string val)
        {
            p.setValueToTextBoxByIdIfAC(id, val);
        }

        /// <summary>The number in the field with the Id under p; 0 when it holds none.</summary>
        public double findAtribValueById_dbl(PanelMul p, string id)
        {
            return getDoubleOrZero(findAtribValueById(p, id));
        }

        #endregion

        #region signer

        /// <summary>Whether the signer's surname and name are required; yes by default.</summary>
        protected virtual bool isRequirePodpisantFio()
        {
            return true;
        }

        protected override void checkPodpisant(List<ErrorItem> a)
        {
            if (isRequirePodpisantFio()) base.checkPodpisant(a);
        }

        #endregion
    }
}
