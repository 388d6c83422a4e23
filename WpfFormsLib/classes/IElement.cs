namespace WpfFormsLib.classes
{
    /// <summary>
    /// A field or panel of a form: Id is the form-local key, TagName the name in the output XML.
    /// </summary>
    public interface IElement
    {
        string Id { get; set; }
        string TagName { get; set; }
    }
}
