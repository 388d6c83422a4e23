namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class DockPanel2018
    {
        /// <summary>Puts the razdel's panel last again, after the parts a form has added, so that it fills the rest.</summary>
        public void putContentLast()
        {
            Children.Remove(content);
            Children.Add(content);
        }
    }
}
