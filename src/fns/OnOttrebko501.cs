/*
 * Configures a request form whose ИстребДок part has one ДокЮЛ and one ДокФЛ section, chosen by
 * whether the payer is a legal entity. Each child kind under those sections gets a two-digit code
 * from its list position, and the empty-section check only looks at the child whose code matches
 * the ПризнДок attribute. The ul and fl checks flag sections filled for the wrong payer type, and
 * controlManual demands that at least one of the two sections stays included.
 */
using System;
using System.Collections.Generic;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;
using System.Xml;


namespace WpfFormsRes.forms.fns
{
    public class OnOttrebko501 : proc2018_hierar
    {
        const string TAG_DOC_UL = "ДокЮЛ";
        const string TAG_DOC_FL = "ДокФЛ";
        Dictionary<string, string> mapul = new Dictionary<string, string>();
        Dictionary<string, string> mapfl = new Dictionary<string, string>();
        /// <summary>
        /// Codes follow list order, zero-padded: Аккредитив is "01" and ИнДокКлнт "16"; БанкКарт
        /// sits in both lists and so is "13" under ДокЮЛ but "02" under ДокФЛ.
        /// </summary>
        public OnOttrebko501()
            : base()
        {
            string[] uls = "Аккредитив,БанкГарант,ВалютОпер,Вексл,ХозДеятБанк,Депозит,Инкасс,ПлатДок,БанкКлиент,ПровКоопер,КредитДог,ДокСчетЮЛ,БанкКарт,Эквайринг,Бенефиц,ИнДокКлнт".Split(',');
            string[] fls = "ДокСчетФЛ,БанкКарт,ИИС,КредДосье,ИнДокФЛ,ИнфМобБанк,ДокИнфБенеф".Split(',');
            for (int i = 0; i < uls.Length; i++)
            {
                mapul.Add(uls[i], (i + 1).ToString().PadLeft(2, '0'));
            }
            for (int i = 0; i < fls.Length; i++)
            {
                mapfl.Add(fls[i], (i + 1).ToString().PadLeft(2, '0'));
            }
        }
        protected override void afterCreateHierar()
        {
            base.afterCreateHierar();
            PanelHierar dokUl = hierarMain.getChildRazdelByXpath("Документ/ИстребДок/ДокЮЛ");
            PanelHierar dokFl = hierarMain.getChildRazdelByXpath("Документ/ИстребДок/ДокФЛ");
            // For an individual the legal-entity section is excluded; for a legal entity the flags
            // are left as the base set them.
            if (!abn.isUl())
            {
                dokUl.Light.Excluded = true;
                dokFl.Light.Excluded = false;
            }
        }
        protected override void initLegacy(XmlDocument doc)
        {
            base.initLegacy(doc);
        }
        protected override string getKppFromForm()
        {
            PanelHierar ph = hierarMain.getChildRazdelByXpath("Документ");
            PanelAtrib pa = ph.Light.findAtribByXpath("Лицо/НПЮЛ/@КПП");
            // Returns null when the form has no Лицо/НПЮЛ/@КПП attribute.
            if (pa != null)
                return pa.Value;
            else
                return null;
        }
        protected override bool isPassRazdelCheckOfEmpty(PanelLight pl)
        {
            // A child whose parent hierarchy is ДокЮЛ or ДокФЛ passes the empty check unless
            // ПризнДок holds its code: with ПризнДок "08" under ДокЮЛ only ПлатДок is checked.
            // Every such child's tag must be in the map, since the indexer throws for an unknown
            // key.
            if (pl.ParentHierar != null && pl.ParentHierar.Parent != null && (pl.ParentHierar.Parent.TagName == TAG_DOC_UL || pl.ParentHierar.Parent.TagName == TAG_DOC_FL))
            {
                bool res = true;
                PanelAtrib priznDok = pl.ParentHierar.Parent.Light.getAtribByTagname("ПризнДок");
                if (priznDok.IsNotEmpty)
                {
                    Dictionary<string, string> map = pl.ParentHierar.Parent.TagName == TAG_DOC_UL ? mapul : mapfl;
                    string kod = map[pl.TagName];
                    if (kod == priznDok.Value)
                    {
                        res = false;
                    }
                }
                return res;
            }
            // The section meant for the other payer type always passes the empty check.
            if (pl.TagName == TAG_DOC_UL && !abn.isUl())
            {
                return true;
            }
            if (pl.TagName == TAG_DOC_FL && abn.isUl())
            {
                return true;
            }
            return base.isPassRazdelCheckOfEmpty(pl);
        }

        [CodeInner("только юл")]
        public void ul(CheckInfo pa1, List<PanelError> res)
        {
            if (!abn.isUl())
                addErrorHierarObjectsWithInnerDescr(res, pa1);
        }
        [CodeInner("только фл")]
        public void fl(CheckInfo pa1, List<PanelError> res)
        {
            if (abn.isUl())
                addErrorHierarObjectsWithInnerDescr(res, pa1);
        }
        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);
            List<PanelLight> ul = getRazdelsByAbsoluteTag(TAG_DOC_UL);
            List<PanelLight> fl = getRazdelsByAbsoluteTag(TAG_DOC_FL);
            // When neither list has an included section, the error is placed on the first section
            // of the payer's own type, so that list must then hold at least one entry.
            int cnt = 0;
            ul.ForEach(u => { if (!u.Excluded) { cnt++; } });
            fl.ForEach(u => { if (!u.Excluded) { cnt++; } });
            if (cnt == 0)
            {
                PanelLight u;
                if (abn.isUl())
                {
                    u = ul[0];
                }
                else
                {
                    u = fl[0];
                }
                addErrorHierarObjects(res, u, "Раздел обязателен к заполнению");
            }
        }
    }
}
