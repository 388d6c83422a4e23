using System.Windows;
using FiasService;
using WpfFormsLib.classes.nabivalka.abn;

namespace WpfFormsLib.forms
{
    /// <summary>The address dialog with the address register's search (WinAddress over FiasClient).</summary>
    public static class WinFiasOnline
    {
        /// <summary>The address the user types or picks in the register, starting from initial; null when the user cancels.</summary>
        public static AddrItem getAdrViaFias(Window owner, AddrItem initial)
        {
            WinAddress w = new WinAddress(initial, new FiasClient()) { Owner = owner };
            return w.ShowDialog() == true ? w.getAddr() : null;
        }
    }
}
