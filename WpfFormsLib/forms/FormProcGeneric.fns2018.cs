using System.Collections.Generic;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.dirs;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the 2018 tax forms use of every form: hooks around the export (before it, the printed
    /// page), a reference list closed without a choice, the budget codes the user may not type, a
    /// question before panels are deleted or a file of another format version is loaded, and the
    /// folders of the form's direction.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        /// <summary>The folders of the form's reporting direction (getDirection).</summary>
        public DirGeneric Dir
        {
            get { return getDirection(); }
        }

        /// <summary>Runs before the form is written to a file by the user.</summary>
        public virtual void beforeUpload()
        {
        }

        /// <summary>Runs on the printed page (the HTML file made by the print sheet) before it is shown.</summary>
        public virtual void afterVisualize(string fn)
        {
        }

        /// <summary>Runs when the field's reference list has been closed without a choice.</summary>
        public virtual void afterRefCancel(TextBox1 t)
        {
        }

        /// <summary>
        /// Why the user may not type a budget code: the fields of the lists named "КБК…" then take
        /// their code from the list only, and tell this as their tip. Null (typed freely) by default.
        /// </summary>
        public virtual string getReasonToNotEditKbk()
        {
            return null;
        }

        void setKbkEditing(TextBox1 tb)
        {
            string why = tb.RefText != null && tb.RefText.StartsWith("КБК") ? getReasonToNotEditKbk() : null;
            if (why == null) return;
            tb.IsReadOnly = true;
            tb.ToolTip = why;
        }

        /// <summary>The question asked before the picked panels are deleted; null: deleted without asking.</summary>
        public virtual string askBeforeDelPanel(List<PanelMul> list)
        {
            return null;
        }

        /// <summary>The question asked before a file of another format version is loaded; null: loaded without asking.</summary>
        public virtual string checkImportingVersFormat(XmlDocument doc)
        {
            return null;
        }
    }
}
