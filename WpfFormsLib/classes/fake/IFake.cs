namespace WpfFormsLib.classes.fake
{
    /// <summary>
    /// An element of a form layout read from its XML, before the form makes a control of it.
    /// </summary>
    public interface IFake
    {
    }
}
