using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes;

namespace WpfFormsLib.forms
{
    public partial class FormProcGeneric
    {
        /// <summary>Runs after the user has cleared the field from its reference window (Очистить).</summary>
        public virtual void afterClearRef(TextBox1 tb, Button b)
        {
        }
    }
}
