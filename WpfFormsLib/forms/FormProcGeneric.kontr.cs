using System.Windows.Controls;
using WpfFormsLib.classes;

namespace WpfFormsLib.forms
{
    public abstract partial class FormProcGeneric
    {
        /// <summary>Runs before each command of the host (calculate, check, save, export, import, print and the others).</summary>
        public virtual void beforeAllInNabivalka()
        {
        }

        /// <summary>Sets whether the reference button b of the field tb may be pressed (it may by default); runs when the field is shown.</summary>
        protected virtual void setRefButtEnability(TextBox1 tb, Button b)
        {
        }
    }

    /// <summary>A form whose signer's name may be set from outside (its setPodpFio); nothing in the program asks it through this type.</summary>
    public interface IPodpisantFio
    {
    }

    /// <summary>A tax form named with the taxpayer's INN and KPP (its getInn, getKpp); nothing in the program asks it through this type.</summary>
    public interface I_Nbo
    {
    }
}
