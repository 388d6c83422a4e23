using System.Windows.Controls;

namespace WpfFormsLib.classes.fake.boxes
{
    /// <summary>
    /// A button of a panel (layout RefButton Id, RefText="custom:&lt;plugin&gt;", Text) that shows
    /// the plugin's rows; the chosen row goes to the form's afterRefSelected.
    /// </summary>
    public class RefButton : Button
    {
        public string Id { get; set; }
        public string RefText { get; set; }
    }
}
