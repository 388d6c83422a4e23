namespace WpfFormsLib.classes.refplugins
{
    public partial class WinRefSelectExt
    {
        /// <summary>
        /// For a list shown only to choose from (the forms' navigation): the rows cannot be edited.
        /// This window has no button that edits a row, so nothing is left to hide.
        /// </summary>
        public void hideButtonEditElement()
        {
        }
    }
}
