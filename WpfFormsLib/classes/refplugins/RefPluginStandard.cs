using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.refplugins
{
    public abstract partial class RefPluginGeneric
    {
        /// <summary>The widths of the columns; null lets each column take its text's width.</summary>
        public virtual int[] getWides()
        {
            return null;
        }

        /// <summary>The objects the rows stand for, one for each row of getList; null when the rows are all there is.</summary>
        public virtual List<object> getListExt(FormProcGeneric proc)
        {
            return null;
        }

        /// <summary>Runs after the user has chosen the row through the RefButton.</summary>
        public virtual void afterAllExt(RefButton b, FormProcGeneric proc, string[] row)
        {
        }

        /// <summary>
        /// Runs after afterAllExt with the chosen row's object (getListExt): each of its public
        /// properties goes (processObjectValue) into the fields of that Id in the panel of the
        /// button; on a 2018 form into the values of its chosen razdel, at any depth, with that Id
        /// (proc2018_hierar.setValuesFromObject); a single value (j) into the field with the Id Value.
        /// </summary>
        public virtual void afterAllExt2(RefButton b, FormProcGeneric proc, object selected)
        {
            if (proc is proc2018_hierar h)
            {
                h.setValuesFromObject(selected, processObjectValue);
                return;
            }
            PanelMul p = PanelMul.getFirstParentPanelMul(b);
            if (p == null || selected == null) return;
            foreach (PropertyInfo pi in selected.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object v = pi.GetValue(selected);
                string s = v is DateTime d ? d.ToString(DatePicker1.FORMAT) : v == null ? "" : v.ToString();
                foreach (nabivalka.IEditableAtrib a in p.getAllAtribs1().Where(x => x.Id == pi.Name))
                    a.setText(processObjectValue(pi.Name, s));
            }
        }

        /// <summary>The value a property of the chosen object is put into its field with; the value itself by default.</summary>
        protected virtual string processObjectValue(string propName, string val)
        {
            return val;
        }
    }

    /// <summary>
    /// A reference list of "code-text" lines (the form's getStandardPlugin): code and text of each
    /// line (addElement), the code going into the field.
    /// </summary>
    public class RefPluginStandard : RefPluginGeneric
    {
        readonly string[] lines;
        /// <summary>The field the list is shown for; null when it is shown for none.</summary>
        protected readonly TextBox1 tbTarget;

        public RefPluginStandard(string[] lines) : this(lines, null)
        {
        }

        public RefPluginStandard(string[] lines, TextBox1 target)
        {
            this.lines = lines;
            tbTarget = target;
        }

        public override string[] getHeaders()
        {
            return new[] { "Код", "Значение" };
        }

        public override List<string[]> getList(FormProcGeneric proc)
        {
            List<string[]> res = new List<string[]>();
            foreach (string s in lines) addElement(s, res, proc);
            return res;
        }

        /// <summary>Adds the row of a line: its code and its text.</summary>
        protected virtual void addElement(string line, List<string[]> rows, FormProcGeneric proc)
        {
            string val, desc;
            proc.getValuesFromReference(line, out val, out desc);
            rows.Add(new[] { val, desc });
        }
    }

    /// <summary>
    /// The abonent's employees (Abonent.getEmploFullCollection): surname, name, patronymic, birth
    /// date, INN, SNILS; each row's object is its EmploItem.
    /// </summary>
    public partial class RefPluginEmplo : RefPluginGeneric
    {
        public override string[] getHeaders()
        {
            return new[] { "Фамилия", "Имя", "Отчество", "Дата рождения", "ИНН", "СНИЛС" };
        }

        public override List<string[]> getList(FormProcGeneric proc)
        {
            return getListExt(proc).Cast<EmploItem>().Select(e => new[]
            {
                e.Fam, e.Ima, e.Otch, e.Date1 == null ? "" : e.Date1.Value.ToString(DatePicker1.FORMAT), e.Inn, e.Snils
            }).ToList();
        }

        public override List<object> getListExt(FormProcGeneric proc)
        {
            return proc.getAbn().getEmploFullCollection();
        }
    }
}
