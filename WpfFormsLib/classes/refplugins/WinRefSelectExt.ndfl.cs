using System.Windows;

namespace WpfFormsLib.classes.refplugins
{
    public partial class WinRefSelectExt
    {
        /// <summary>For a list shown only to choose from (the forms' navigation): the button that clears a field (Очистить) is hidden.</summary>
        public void hideButtonEditElement()
        {
            clear.Visibility = Visibility.Collapsed;
        }
    }
}
