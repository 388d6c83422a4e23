/*
 * Supplies a reference list for choosing a tax period. getHeaders names three columns, and getList
 * returns eight rows of period code, description and quarter number. The cumulative periods have
 * an empty quarter number. The list is built anew on each call, and the proc argument is not used.
 */
using System.Collections.Generic;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns {
	public class PluginEdupr402h: RefPluginGeneric {

		public override string[] getHeaders() {
			return new string[] { "Налоговый период", "Значение","Номер квартала"};
		}

		public override List<string[]> getList(FormProcGeneric proc) {
			List<string[]> list = new List<string[]>();
			list.Add(new string[] { "21", "за I квартал","01"});
			list.Add(new string[] { "22", "за II квартал","02"});
			list.Add(new string[] { "23", "за III квартал","03"});
			list.Add(new string[] { "24", "за IV квартал","04"});
			list.Add(new string[] { "20", "за квартал (нарастающим итогом)",""});
			list.Add(new string[] { "31", "за полугодие (нарастающим итогом)",""});
			list.Add(new string[] { "33", "за 9 месяцев (нарастающим итогом)",""});
			list.Add(new string[] { "34", "за год (нарастающим итогом)",""});
			return list;
		}
	}
}
