/*
 * Turns reference entries into four-column rows of code, value, start date and end date. The two
 * dates are split out of the description text after a "#DATE#" marker, and the results are shown
 * with matching headers and column widths.
 */
using System;
using System.Collections.Generic;
using WpfFormsLib.classes;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;
using WpfFormsLib.uc;

namespace WpfFormsRes.forms.pfr.szv {
    public class RefPluginStandardDates : RefPluginStandard {

        public RefPluginStandardDates(string[] sarr1) : base(sarr1) {
        }

        public RefPluginStandardDates(string[] sarr1, TextBox1 tb1) : base(sarr1, tb1) {
        }

        public override string[] getHeaders() {
            return new string[] { "Код", "Значение", "С", "По" };
        }

        protected override void addElement(string sourceString, List<string[]> listAddTo, FormProcGeneric proc) {
            string val;
            string desc;
            // Without a form processor the reference string is parsed by the static helper;
            // otherwise the processor resolves it.
            if (proc == null) {
                PanelReference.getValuesOfOneRefString(sourceString, out val, out desc);
            } else
                proc.getValuesFromReference(sourceString, out val, out desc);
            // An entry is dropped only when both its code and its description are blank.
            if (!string.IsNullOrWhiteSpace(val) || !string.IsNullOrWhiteSpace(desc)) {
                string[] arr1;
                string da1 = "";
                string da2 = "";
                string dateSplitter = "#DATE#";
                // For example, the description "Text#DATE#01.01.2020|31.12.2020" becomes "Text",
                // with "01.01.2020" in the С column and "31.12.2020" in the По column. Without the
                // marker, both date columns stay empty.
                if (desc.Contains(dateSplitter)) {
                    int po = desc.IndexOf(dateSplitter);
                    string tail = desc.Substring(po+dateSplitter.Length);
                    desc = desc.Remove(po);
                    var ar1 = tail.Split(new char[] { '|' });
                    da1 = ar1[0];
                    da2 = ar1[1];
                }
                arr1 = new string[] { val, desc, da1, da2 };
                listAddTo.Add(arr1);
            }
        }

        /// <summary>
        /// There are four widths, one per header returned by getHeaders.
        /// </summary>
        public override int[] getWides() {
            return new int[] { 100, 400, 80, 80 };
        }
    }
}
