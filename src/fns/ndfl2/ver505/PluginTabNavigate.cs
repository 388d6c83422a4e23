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
        List<string[]> list1;
        /// <summary>
        /// Holds the radio buttons in the same order as list1, so a chosen row index maps to its
        /// button.
        /// </summary>
        List<object> list2 = new List<object>();
        public PluginTabNavigate(Panel pan)
        {
            list1 = new List<string[]>();
            for (int i = 0; i < pan.Children.Count; i++)
            {
                // Every child of the panel must be a RadioButton whose Tag is a Person; anything
                // else causes a null dereference.
                RadioButton r = pan.Children[i] as RadioButton;
                Person p = r.Tag as Person;
                list1.Add(new string[] { p.Fam, p.Ima, p.Otch });
                list2.Add(r);
            }
        }

        public override string[] getHeaders()
        {
            return new string[] { "Фамилия", "Имя", "Отчество" };
        }

        public override List<string[]> getList(FormProcGeneric proc)
        {
            return list1;
        }

        public override List<object> getListExt(FormProcGeneric proc1)
        {
            return list2;
        }
    }
}
