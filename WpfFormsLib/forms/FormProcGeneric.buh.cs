using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the accounting report forms use: the pages as sections, sums of fields by Id, loading a
    /// panel's nested panels through the form's own step, reference lists from the abonent's
    /// classifiers, and the writer's hooks that name a panel's element and follow its writing.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        #region write hooks

        /// <summary>The name of the element a panel is written as; its TagName by default.</summary>
        protected internal virtual string processTagNameOfNode(ITagablePanel pan)
        {
            return pan.TagName;
        }

        /// <summary>Runs after a panel has been written.</summary>
        protected internal virtual void afterPanelWriting(XmlTextWriter w, PanelMul pan)
        {
        }

        #endregion

        #region sections

        /// <summary>Runs the action on each page panel of the form (a section).</summary>
        public void processRazdels(Action<PanelMul> act)
        {
            getPages().ForEach(act);
        }

        /// <summary>Runs the action on each page's element with its page and index, the pages made in code too.</summary>
        public void processRazdelsAllWithTab(Action<FrameworkElement, TabItem, int> act)
        {
            for (int i = 0; i < tab1.Items.Count; i++)
            {
                TabItem ti = (TabItem)tab1.Items[i];
                act(getMainElementOfTabItem(ti), ti, i);
            }
        }

        public List<PanelMul> findRazdelByIdStart(string start)
        {
            return getPages().Where(p => p.Id != null && p.Id.StartsWith(start)).ToList();
        }

        public List<PanelMul> findRazdelsByTagNameStart(string start)
        {
            return getPages().Where(p => p.TagName != null && p.TagName.StartsWith(start)).ToList();
        }

        #endregion

        #region sums

        /// <summary>The sum of the numbers in the fields with the Ids under p; NaN when none holds a number.</summary>
        public double sumElemsInArrayFree(PanelMul p, string[] ids)
        {
            double sum = double.NaN;
            foreach (IEditableAtrib a in p.getAllAtribs1())
                if (ids.Contains(a.Id) && a is TextBox1 tb && tb.IsDouble)
                    sum = (double.IsNaN(sum) ? 0 : sum) + tb.getDouble();
            return sum;
        }

        /// <summary>The sum of the numbers in the fields; a field without a number counts as 0.</summary>
        public double getSum(List<ITagableAttrib> list)
        {
            return sumElemsInArray(list.Cast<IElement>().ToArray());
        }

        /// <summary>
        /// Puts the sum of the fields whose Ids are given split by spaces or commas into each calculated
        /// field with the target Id, under root; nothing when none holds a number.
        /// </summary>
        public void sumElemsAndAddToIdOneString(FrameworkElement root, string target, string ids)
        {
            string[] arr = ids.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<IEditableAtrib> all = getAtribsUnder(root);
            double sum = double.NaN;
            foreach (TextBox1 tb in all.OfType<TextBox1>())
                if (arr.Contains(tb.Id) && tb.IsDouble) sum = (double.IsNaN(sum) ? 0 : sum) + tb.getDouble();
            foreach (TextBox1 tb in all.OfType<TextBox1>())
                if (tb.Id == target) tb.setTextIfAC(getStringFromDouble(sum));
        }

        public void sumElemsAndAddToIdOneString(string target, string ids)
        {
            sumElemsAndAddToIdOneString(tab1, target, ids);
        }

        #endregion

        #region load

        /// <summary>
        /// Runs the step for each panel nested in p with the child element of node its tag names
        /// (the k-th panel of a tag with the k-th element), then for the panels nested in that one.
        /// An inline panel is gone through with node itself; a Ref'd one is left to the form.
        /// </summary>
        public void xmlLoadPanelWithSubPanels(PanelMul p, XmlNode node, Action<XmlNode, PanelMul> act)
        {
            if (p == null || node == null) return;
            Dictionary<string, int> used = new Dictionary<string, int>();
            foreach (PanelMul sub in p.getPanels())
            {
                if (!string.IsNullOrEmpty(sub.Ref)) continue;
                if (sub.IsInline)
                {
                    xmlLoadPanelWithSubPanels(sub, node, act);
                    continue;
                }
                int i;
                used.TryGetValue(sub.TagName, out i);
                used[sub.TagName] = i + 1;
                XmlNodeList nodes = node.SelectNodes(sub.TagName);
                if (i >= nodes.Count) continue;
                act(nodes[i], sub);
                xmlLoadPanelWithSubPanels(sub, nodes[i], act);
            }
        }

        #endregion

        #region references

        /// <summary>Keeps the content as the reference list of the name and gives the list to the field.</summary>
        public void addRefToMapAndsetToElem(TextBox1 tb, string name, string content)
        {
            mapRefsLocal[name] = content;
            tb.RefText = name;
        }

        /// <summary>
        /// The abonent's classifier entries (";" between "code-text" entries) as the reference list
        /// refName of the field with the Id under root; the first code goes into the field while the
        /// program fills it. col names the field in messages when the layout gives it no label.
        /// </summary>
        public void addRefFromClassifById(FrameworkElement root, string id, string list, string refName, string col)
        {
            TextBox1 tb = findTextBoxByIdFree(root, id);
            if (tb == null || string.IsNullOrWhiteSpace(list)) return;
            addRefToMapAndsetToElem(tb, refName, list.Replace(";", "\r\n"));
            if (string.IsNullOrEmpty(tb.RefErrDescr)) tb.RefErrDescr = col;
            string[] lines = getReferenceLines(refName);
            if (lines.Length > 0) tb.setTextIfAC(splitReferenceLine(lines[0])[0]);
        }

        /// <summary>The reference lines whose code is one of the codes.</summary>
        public string[] filterByRequisit(string[] lines, params string[] codes)
        {
            return lines.Where(l => codes.Contains(splitReferenceLine(l)[0])).ToArray();
        }

        /// <summary>The codes of the subjects of the Russian Federation, "code-text" line by line.</summary>
        public string getRegionsRefContent()
        {
            return @"01-Республика Адыгея (Адыгея)
02-Республика Башкортостан
03-Республика Бурятия
04-Республика Алтай
05-Республика Дагестан
06-Республика Ингушетия
07-Кабардино-Балкарская Республика
08-Республика Калмыкия
09-Карачаево-Черкесская Республика
10-Республика Карелия
11-Республика Коми
12-Республика Марий Эл
13-Республика Мордовия
14-Республика Саха (Якутия)
15-Республика Северная Осетия - Алания
16-Республика Татарстан (Татарстан)
17-Республика Тыва
18-Удмуртская Республика
19-Республика Хакасия
20-Чеченская Республика
21-Чувашская Республика - Чувашия
22-Алтайский край
23-Краснодарский край
24-Красноярский край
25-Приморский край
26-Ставропольский край
27-Хабаровский край
28-Амурская область
29-Архангельская область
30-Астраханская область
31-Белгородская область
32-Брянская область
33-Владимирская область
34-Волгоградская область
35-Вологодская область
36-Воронежская область
37-Ивановская область
38-Иркутская область
39-Калининградская область
40-Калужская область
41-Камчатский край
42-Кемеровская область - Кузбасс
43-Кировская область
44-Костромская область
45-Курганская область
46-Курская область
47-Ленинградская область
48-Липецкая область
49-Магаданская область
50-Московская область
51-Мурманская область
52-Нижегородская область
53-Новгородская область
54-Новосибирская область
55-Омская область
56-Оренбургская область
57-Орловская область
58-Пензенская область
59-Пермский край
60-Псковская область
61-Ростовская область
62-Рязанская область
63-Самарская область
64-Саратовская область
65-Сахалинская область
66-Свердловская область
67-Смоленская область
68-Тамбовская область
69-Тверская область
70-Томская область
71-Тульская область
72-Тюменская область
73-Ульяновская область
74-Челябинская область
75-Забайкальский край
76-Ярославская область
77-Москва
78-Санкт-Петербург
79-Еврейская автономная область
83-Ненецкий автономный округ
86-Ханты-Мансийский автономный округ - Югра
87-Чукотский автономный округ
89-Ямало-Ненецкий автономный округ
90-Запорожская область
91-Республика Крым
92-Севастополь
93-Донецкая Народная Республика
94-Луганская Народная Республика
95-Херсонская область
99-Иные территории, включая город и космодром Байконур";
        }

        #endregion
    }
}
