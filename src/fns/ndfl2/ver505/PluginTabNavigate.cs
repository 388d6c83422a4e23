using System.Collections.Generic;
using System.Windows.Controls;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.ndfl2.ver505
{
    /// <summary>
    /// класс для перепрыгивания по вкладкам(воркбуку и физ. лицам)
    /// </summary>
    public class PluginTabNavigate : RefPluginGeneric
    {
        /// <summary>
        /// Each row holds the surname, first name and patronymic, in the same order as getHeaders.
        /// </summary>
        List<string[]> rows;
        /// <summary>
        /// Holds the radio buttons in the same order as rows, so a chosen row index maps to its
        /// button.
        /// </summary>
        List<object> radios = new List<object>();
        public PluginTabNavigate(Panel pan)
        {
            rows = new List<string[]>();
            for (int i = 0; i < pan.Children.Count; i++)
            {
                // Every child of the panel must be a RadioButton whose Tag is a Person; anything
                // else causes a null dereference.
                RadioButton r = pan.Children[i] as RadioButton;
                Person p = r.Tag as Person;
                rows.Add(new string[] { p.Fam, p.Ima, p.Otch });
                radios.Add(r);
            }
        }

        public override string[] getHeaders()
        {
            return new string[] { "Фамилия", "Имя", "Отчество" };
        }

        public override List<string[]> getList(FormProcGeneric proc)
        {
            return rows;
        }

        public override List<object> getListExt(FormProcGeneric proc1)
        {
            return radios;
        }
    }
}
