using WpfFormsLib.classes;

namespace WpfFormsLib.classes.nabivalka
{
    /// <summary>A panel written as an XML element.</summary>
    public interface ITagablePanel : IElement
    {
    }

    /// <summary>A field written into the output XML.</summary>
    public interface ITagableAttrib : IElement
    {
        /// <summary>A free flag from the layout (for table cells, the column code).</summary>
        string Descr { get; set; }
        /// <summary>The field is not written.</summary>
        bool Pass { get; set; }
        string getText();
    }

    /// <summary>What a field is checked against.</summary>
    public interface ICheckAttrib
    {
        string RefText { get; set; }
        string restr { get; set; }
        /// <summary>A formula (CalcedItemGeneric); the field is required while it gives "1".</summary>
        string CondiReq { get; set; }
    }

    /// <summary>A field the user fills in.</summary>
    public interface IEditableAtrib : ITagableAttrib, ICheckAttrib
    {
        bool Required { get; set; }
        bool IsEmpty { get; }
        /// <summary>The field may be calculated or filled by the program.</summary>
        bool CanAC { get; set; }
        /// <summary>The field is calculated or filled by the program.</summary>
        bool AC { get; set; }
        void setText(string s);
    }
}
