using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the social insurance 2018 forms add to the engine: the import filter with the template,
    /// reference lines, paths in the form's namespace, the insurer's values, the previous period's
    /// values in formulas (PREV), virtual razdels joined to the elements they belong to, and values
    /// the form's hooks change for the written file only.
    /// </summary>
    public abstract partial class proc2018_generic
    {
        /// <summary>The import dialog's filter: the form's (getFilterForImportFile2018, with its template).</summary>
        public override string getFilterForImportFile(Abonent a)
        {
            return getFilterForImportFile2018(a, doc1);
        }

        /// <summary>The import dialog's filter for the abonent; the form's template given; all XML files by default.</summary>
        public virtual string getFilterForImportFile2018(Abonent a, XmlDocument docTempl)
        {
            return base.getFilterForImportFile(a);
        }

        /// <summary>The lines of a reference list (getReferenceLines); none when there is no such list.</summary>
        public string[] getRefLines(string name)
        {
            return getReferenceLines(name);
        }

        /// <summary>A path of tags with each element in the form's namespace (MADPREFIX, getNsm): "a/b" gives "MADPREFIX:a/MADPREFIX:b"; prefixed steps, "..", "." and "@…" stay.</summary>
        public string getPathWithPrefix(string path)
        {
            return string.Join("/", path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Contains(":") || s.StartsWith("@") || s.StartsWith(".") ? getWrittenName(s) : MADPREFIX + ":" + s));
        }

        #region insurer

        /// <summary>
        /// The social insurance insurer's values the program fills (AC) in the first razdel's element,
        /// by TagName (its prefix aside): REG_NUM/regNum, KPS_NUM, INN/inn, KPP/kpp (an organisation's),
        /// OGRN/ogrn, NAME (of the element itself), PHONE/phone, the signer Upoln (2: a representative),
        /// and of the period YEAR_NUM, QUART_NUM
        /// (the quarter's last month, "03"…"12"), NumCorr, CRE_DATE (today, yyyy-MM-dd).
        /// </summary>
        void setAbonentInfoFss()
        {
            PanelLight first = getFirstPanel();
            if (first == null) return;
            foreach (PanelAtrib a in first.getAllAtribsDeep().Where(x => x.AC && x.TagName != null))
            {
                string v = getFssValue(a.TagName.Substring(a.TagName.IndexOf(':') + 1), a.Parent == first);
                if (v != null) a.Value = v;
            }
        }

        string getFssValue(string tag, bool own)
        {
            switch (tag)
            {
                case "REG_NUM": case "regNum": return abn.FssRegNom;
                case "KPS_NUM": return abn.FssKodPodchi;
                case "INN": case "inn": return abn.Inn;
                case "KPP": case "kpp": return abn.getKppIfUl();
                case "OGRN": case "ogrn": return abn.Ogrn;
                case "NAME": return own ? abn.NaimOrgOrFio : null;
                case "PHONE": case "phone": return abn.Phone;
                case "Upoln": return abn.isUP ? "2" : "1";
                case "YEAR_NUM": return FormInfo.PeriodOnForm.Year.ToString();
                case "QUART_NUM": return (FormInfo.PeriodOnForm.Period.Num * 3).ToString("00");
                case "NumCorr": return FormInfo.Corr.ToString();
                case "CRE_DATE": return DateTime.Now.ToString("yyyy-MM-dd");
            }
            return null;
        }

        #endregion

        #region previous period

        bool prevLoaded;

        /// <summary>
        /// The number at the path (tags in the form's namespace, getPathWithPrefix, from the root
        /// element; "…/@name" an attribute) in the previous period's saved document (DocPrevLoad, once,
        /// with the database); 0 when there is none. Formulas read it as PREV(path).
        /// </summary>
        public double getPrevValue(string path)
        {
            if (!prevLoaded && FormInfo != null && FormInfo.Sql != null)
            {
                prevLoaded = true;
                if (DocPrev == null) DocPrev = DocPrevLoad();
            }
            XmlNode n = DocPrev == null ? null : DocPrev.DocumentElement.SelectSingleNode(getPathWithPrefix(path.Trim()), getNsm());
            return n == null ? 0 : CommonLib.util.CommonUtils.getDouble(n.Value ?? n.InnerText, true);
        }

        #endregion

        #region writing

        /// <summary>Joins the element of each virtual razdel below h (template Into) to the element of the razdel it belongs to.</summary>
        void joinVirtualRazdels(PanelHierar h)
        {
            List<PanelHierar> all = h.getAllHierars();
            all.ForEach(x => x.Light.clearJoined());
            foreach (PanelHierar x in all.Where(x => x.Into != null))
            {
                PanelHierar to = x.getIntoRazdel();
                if (to == null) throw new XmlException("Раздел " + x.TagName + ": нет раздела " + x.Into);
                to.Light.join(x.Light);
            }
        }

        /// <summary>The values of all razdels as they are now (to be put back once the file is written).</summary>
        Dictionary<PanelAtrib, string> saveValues()
        {
            return getAllHierars().SelectMany(h => h.Light.getAllAtribsDeep()).ToDictionary(a => a, a => a.Value);
        }

        #endregion
    }
}
