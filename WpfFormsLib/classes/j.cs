namespace WpfFormsLib.classes
{
    /// <summary>
    /// One value a reference plugin hands on in place of a record (RefPluginGeneric.afterAllExt2):
    /// it goes into the field whose Id is Value.
    /// </summary>
    public class j<T>
    {
        public j(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
