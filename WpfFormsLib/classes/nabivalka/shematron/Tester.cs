using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.shematron
{
    /// <summary>
    /// A control rule of the format on a panel as it is written: the condition is XPath 1.0 whose
    /// bracketed parts ("[@ИННФЛ]", "[../../../@Период]") are paths from the panel's element; the
    /// page that holds the panel is written to find them.
    /// </summary>
    public class Tester
    {
        /// <summary>Marks the panel's element while its page is written for a rule.</summary>
        internal const string ATTR_CONTEXT = "X_TEST_";

        /// <summary>
        /// Null when the condition holds on the panel's element (or the panel is not written);
        /// else the error of the message parts, leading to the first field among them.
        /// </summary>
        public ErrorItem run(string condition, object[] messageParts, PanelMul context, FormProcGeneric proc)
        {
            PanelMul page = context;
            while (page.ParentPanel != null && !page.ParentPanel.IsInline) page = page.ParentPanel;
            StringWriter sw = new StringWriter();
            XmlTextWriter w = new XmlTextWriter(sw);
            proc.MarkedPanel = context;
            try
            {
                w.WriteStartElement("root");
                page.procTags(w, proc, new StringBuilder(), "");
                w.WriteEndElement();
                w.Flush();
            }
            finally
            {
                proc.MarkedPanel = null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sw.ToString());
            XmlElement node = doc.SelectSingleNode("//*[@" + ATTR_CONTEXT + "]") as XmlElement;
            if (node == null) return null;
            node.RemoveAttribute(ATTR_CONTEXT);
            if (isTrue(condition, node)) return null;
            return ErrorItem.create(messageParts.FirstOrDefault(o => o is IElement) ?? context, messageParts);
        }

        /// <summary>Whether the condition holds on the element: each bracketed part is an XPath from it.</summary>
        public static bool isTrue(string condition, XmlNode node)
        {
            string xpath = Regex.Replace(condition, @"\[([^\[\]]*)\]", "($1)");
            return (bool)node.CreateNavigator().Evaluate("boolean(" + xpath + ")");
        }
    }
}
