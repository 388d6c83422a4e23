using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes.fake;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>What the social insurance forms add to an element: razdels joined to it (virtual razdels) and loading in a namespace.</summary>
    public partial class PanelLight
    {
        readonly List<PanelLight> listJoined = new List<PanelLight>();

        /// <summary>The element a virtual razdel's element is joined to (updateLightMain); null for another element.</summary>
        public PanelLight JoinedTo { get; private set; }

        /// <summary>The elements of the virtual razdels joined to this one: their values and elements are this element's in the document.</summary>
        public List<PanelLight> getJoined()
        {
            return listJoined;
        }

        /// <summary>Joins the element of a virtual razdel to this one.</summary>
        public void join(PanelLight virt)
        {
            virt.JoinedTo = this;
            listJoined.Add(virt);
        }

        /// <summary>Leaves the joins of this element, for them to be made again.</summary>
        public void clearJoined()
        {
            listJoined.ForEach(j => j.JoinedTo = null);
            listJoined.Clear();
        }

        /// <summary>The nested elements, those of the joined elements and the elements of the razdels just below that are not joined elsewhere.</summary>
        IEnumerable<PanelLight> getPanelsWithJoined()
        {
            return listPanels.Concat(listJoined.SelectMany(j => j.getPanelsWithJoined()))
                .Concat(getChildRazdelLights().Where(r => r.JoinedTo == null));
        }

        /// <summary>The value with the TagName among the values of the joined elements; null when there is none.</summary>
        PanelAtrib getJoinedAtrib(string tag)
        {
            return listJoined.Select(j => j.getAtribByTagname(tag) ?? j.getJoinedAtrib(tag)).FirstOrDefault(a => a != null);
        }

        /// <summary>
        /// Loads the element as loadFromNode(node, db) does when the node is in the namespace that
        /// nsm binds the prefix to (MADPREFIX: the form's); a node of another namespace counts as absent.
        /// </summary>
        public void loadFromNode(XmlNode node, bool db, XmlNamespaceManager nsm, string prefix)
        {
            string ns = nsm.LookupNamespace(prefix);
            loadFromNode(node != null && (ns == null || node.NamespaceURI == ns) ? node : null, db);
        }

        /// <summary>A calculated state as a database save keeps it: "1" or "True" (a form's own writer) is calculated.</summary>
        static bool isAcOn(string s)
        {
            return s == "1" || s == "True";
        }
    }
}
