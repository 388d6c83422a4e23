/*
 * Replaces PREV(path) and PREVCUR(path) references in a formula with attribute values read from
 * two XML documents before the formula is used. getFormula1 takes the inherited formula and runs
 * getReplacedFormula twice: first against doc for PREV(, then against docCur for PREVCUR(.
 * getReplacedFormula collects the tagged fragments through CommonUtils.getSpecialTags and swaps
 * each one for the text returned by getValue. A missing document, a missing node, a node that is
 * not an attribute, or a non-numeric value all yield "0".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using WpfFormsRes;
using CommonLib.util;

namespace WpfFormsRes.forms.fss
{
    public class CalcedItemFss92 : CalcedItem2
    {
        XmlNamespaceManager nsm;
        /// <summary>
        /// Source for PREV( references; docCur below is the source for PREVCUR(. Either may be
        /// null, in which case every matching reference becomes "0".
        /// </summary>
        System.Xml.XmlDocument doc = null;
        System.Xml.XmlDocument docCur = null;

        public CalcedItemFss92(IEditableAtrib t1, FrameworkElement feRoot1, FormProcGeneric proc1, TabControl tabMain1, System.Xml.XmlDocument doc1, 
            System.Xml.XmlDocument docCur1, XmlNamespaceManager nsm1)
            : base(t1, feRoot1, proc1, tabMain1)
        {
            doc = doc1;
            docCur = docCur1;
            nsm = nsm1;
        }

        protected override string getFormula1()
        {
            string res = base.getFormula1();
            res = getReplacedFormula(res, "PREV(", ")", doc);
            res = getReplacedFormula(res, "PREVCUR(", ")", docCur);
            
            return res;
        }

        /// <param name="tag1">PREV(, PREVCUR(</param>
        private string getReplacedFormula(string s, string tag1, string tag2, XmlDocument docTmp)
        {
            List<string> a = CommonUtils.getSpecialTags(ref s, tag1, tag2);

            // With no tags found, s is returned as getSpecialTags left it.
            if (a.Count == 0) return s;

            StringBuilder strB = new StringBuilder(s);

            foreach (string s1 in a)
            {
                string s2 = getValue(s1, docTmp, tag1);
                // StringBuilder.Replace swaps every occurrence of the fragment, so a duplicate in
                // the list finds nothing left to replace.
                strB.Replace(s1, s2);
            }

            return strB.ToString();
        }

        private string getValue(string s1, XmlDocument docTemp, string tag1)
        {
            if (docTemp == null) return "0";

            // Strips the tag and the trailing closing character, e.g. "PREV(a/@b)" with tag length
            // 5 becomes "a/@b)" and then "a/@b".
            s1 = s1.Remove(0, tag1.Length);
            s1 = s1.Substring(0, s1.Length - 1);
            // Only attribute paths are accepted; a path without @ aborts formula building with an
            // exception.
            if (!s1.Contains("@")) throw new Exception("Путь к атрибуту должен содержать символ @: " + s1);

            // The XPath is evaluated relative to the root element, not to the document node.
            XmlNode node = docTemp.DocumentElement.SelectSingleNode(s1);
            if (node == null) return "0";

            XmlAttribute xa = node as XmlAttribute;
            if (xa == null) return "0";

            if (CommonUtils.getDoubleOrNull(xa.Value) == null)
            {
                return "0";
            }
            else
            {
                // Sets the inherited isNotEmpty flag only when a numeric value other than "0" was
                // found.
                if (xa.Value != "0") isNotEmpty = true;
                return xa.Value;
            }
        }

    }
}
