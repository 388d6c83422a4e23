using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.uc;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A generic_nbo_oktmo form whose blocks are per KBK and OKTMO: a block's KBK is in the field
    /// "tbKbk" (chosen from the list "kbk", getKbkListOneLine), its child pages show it in
    /// "lbl_kbk". No two blocks have the same pair; a block is copied once its pair is complete.
    /// </summary>
    public abstract class generic_nbo_oktmo_kbk : generic_nbo_oktmo
    {
        public const string ID_TB_KBK = "tbKbk";
        public const string ID_LBL_KBK = "lbl_kbk";
        /// <summary>The reference list of the blocks' KBK.</summary>
        public const string REF_KBK = "kbk";

        /// <summary>A block's KBK and OKTMO (of its fields, or given).</summary>
        public class StructKbkOktmo
        {
            public string kbk;
            public string oktmo;
            /// <summary>The block; null for a pair given by its values.</summary>
            public PanelMul Panel;
            /// <summary>The block's field of its tax amount.</summary>
            public TextBox1 NalPu;
            public TextBox1 tbKbk;

            public StructKbkOktmo(string kbk, string oktmo)
            {
                this.kbk = kbk ?? "";
                this.oktmo = oktmo ?? "";
            }

            public StructKbkOktmo(string kbk, string oktmo, PanelMul p, TextBox1 nalPu) : this(kbk, oktmo)
            {
                Panel = p;
                NalPu = nalPu;
                tbKbk = p == null ? null : p.findTextBoxById(ID_TB_KBK);
            }

            /// <summary>The KBK or the OKTMO is missing.</summary>
            public bool isNotFull
            {
                get { return string.IsNullOrWhiteSpace(kbk) || string.IsNullOrWhiteSpace(oktmo); }
            }

            /// <summary>The pair as one text (getJoined).</summary>
            public string Joined
            {
                get { return getJoined(oktmo, kbk); }
            }
        }

        /// <summary>The pair as one text: "OKTMO/KBK", the OKTMO alone without a KBK.</summary>
        public static string getJoined(string oktmo, string kbk)
        {
            return string.IsNullOrWhiteSpace(kbk) ? oktmo ?? "" : (oktmo ?? "") + "/" + kbk;
        }

        /// <summary>The pair is complete and another of the pairs is the same.</summary>
        public static bool isPairRepeated(IEnumerable<StructKbkOktmo> others, StructKbkOktmo pair)
        {
            return !pair.isNotFull && others.Any(o => o.Joined == pair.Joined);
        }

        /// <summary>The block's pair.</summary>
        protected StructKbkOktmo getPairOfParent(PanelMul p)
        {
            return new StructKbkOktmo(p.findTextBoxValueTrimmed(ID_TB_KBK), p.findTextBoxValueTrimmed(ID_TB_OKTMO), p, null);
        }

        #region references

        /// <summary>The form's hashtag in "kbkrefauto": its file prefix without "NO_", in lower case ("NO_NDPI": "ndpi").</summary>
        protected override string getHashtagForKbk()
        {
            string prefix = getFilePrefix();
            return prefix.StartsWith("NO_") ? prefix.Substring(3).ToLower() : null;
        }

        /// <summary>The form's budget codes, "code-text" line by line: the global "kbkrefauto" of its hashtag.</summary>
        protected virtual string getKbkListOneLine()
        {
            return string.Join("\r\n", PanelReference.getLinesByRefName(PanelReference.REF_KBK));
        }

        /// <summary>The list "kbk" of the blocks' KBK.</summary>
        protected override void loadReferences()
        {
            base.loadReferences();
            mapRefsLocal[REF_KBK] = getKbkListOneLine();
        }

        /// <summary>The lines of the codes (isExcept: of the other codes).</summary>
        public string[] filterByRequisit1(string[] lines, bool isExcept, params string[] codes)
        {
            return lines.Where(l => codes.Contains(splitReferenceLine(l)[0]) != isExcept).ToArray();
        }

        #endregion

        #region fields

        /// <summary>Whether the user may type a block's KBK; else it is chosen from the list only. Yes by default.</summary>
        public virtual bool isCanEditKbk()
        {
            return true;
        }

        /// <summary>Makes the fields with the Id required.</summary>
        protected virtual void req(string id)
        {
            foreach (TextBox1 tb in findElementsById<TextBox1>(tab1, id)) tb.Required = true;
        }

        /// <summary>A block's KBK and OKTMO are required (req); its KBK is typed only when isCanEditKbk.</summary>
        public override void setHandlers(UIElement uiTarget)
        {
            base.setHandlers(uiTarget);
            req(ID_TB_KBK);
            req(ID_TB_OKTMO);
            foreach (TextBox1 tb in findElementsById<TextBox1>(tab1, ID_TB_KBK)) tb.IsReadOnly = !isCanEditKbk();
        }

        /// <summary>The page panel (of the form) that holds the field.</summary>
        public PanelMul getParentalRootPanelMul(TextBox1 tb)
        {
            PanelMul p = CommonWpfLib.utils.CommonHelper.getFirstParentByType(tb, typeof(PanelMul)) as PanelMul;
            for (PanelMul up = p; up != null; up = PanelMul.getFirstParentPanelMul(up)) p = up;
            return p;
        }

        #endregion

        #region blocks

        protected override bool isFieldOfPair(TextBox1 tb)
        {
            return tb.Id == ID_TB_KBK || base.isFieldOfPair(tb);
        }

        /// <summary>The block's KBK and OKTMO into the child page's fields and its tab header.</summary>
        protected override void setParentValuesToChild(PanelMul parent, PanelMul c)
        {
            base.setParentValuesToChild(parent, c);
            StructKbkOktmo pair = getPairOfParent(parent);
            c.setValueToTextBoxById(ID_LBL_KBK, pair.kbk);
            updateHeaderWithOktmo(c, pair.Joined);
        }

        /// <summary>A block's KBK or OKTMO that makes a pair of another block is not taken.</summary>
        protected override void afterRefPressed(TextBox1 tb, Button btn, string valNew, string valOld, string[] sarr)
        {
            PanelMul parent = isFieldOfPair(tb) ? getParentOfField(tb) : null;
            if (parent != null && isPairRepeated(getParents().Where(p => p != parent).Select(getPairOfParent), getPairOfParent(parent)))
            {
                tb.setText(valOld);
                engineLib.tell("Такая пара КБК и ОКТМО уже есть в другом блоке");
                return;
            }
            base.afterRefPressed(tb, btn, valNew, valOld, sarr);
        }

        /// <summary>Why a block may not be copied yet: its pair is not complete.</summary>
        public string getDenyReaseonText()
        {
            return "Сначала выберите КБК и ОКТМО этого блока, затем добавляйте следующий";
        }

        protected internal override string isPanelCanBeCloned(PanelMul p)
        {
            if (p.Id == ID_PARENT && getPairOfParent(p).isNotFull) return getDenyReaseonText();
            return base.isPanelCanBeCloned(p);
        }

        /// <summary>The i-th panel from the i-th node, with its nested panels.</summary>
        public void xmlLoadDataToEachPanel(List<PanelMul> panels, XmlNodeList nodes)
        {
            for (int i = 0; i < Math.Min(panels.Count, nodes.Count); i++) setValuesToPanelWithStatesFull(panels[i], nodes[i]);
        }

        #endregion
    }
}
