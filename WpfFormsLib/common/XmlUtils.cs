using System.Xml;

namespace CommonLib
{
    /// <summary>Reading XML nodes.</summary>
    public static partial class XmlUtils
    {
        /// <summary>The attribute's value; null when the node or the attribute is missing.</summary>
        public static string ReadAttr(XmlNode node, string name)
        {
            XmlAttribute a = node == null || node.Attributes == null ? null : node.Attributes[name];
            return a == null ? null : a.Value;
        }
    }
}
