using System.Collections.Generic;
using System.IO;

namespace WpfFormsLib.classes.nabivalka.dirs
{
    /// <summary>
    /// The folders of one reporting direction (tax, pension fund): the one files were last exported
    /// to and the one they were last imported from, kept while the program runs; the export dialog
    /// and the import dialog start there.
    /// </summary>
    public class DirGeneric
    {
        static readonly Dictionary<string, string> folders = new Dictionary<string, string>();

        /// <summary>The direction's name; the tax service's by default.</summary>
        protected virtual string getName()
        {
            return "fns";
        }

        string get(string kind)
        {
            string s;
            return folders.TryGetValue(getName() + kind, out s) ? s : "";
        }

        public string getPathToSave()
        {
            return get(".save");
        }

        /// <summary>Keeps the folder of the file just exported.</summary>
        public void setPathToSave(string file)
        {
            folders[getName() + ".save"] = Path.GetDirectoryName(file);
        }

        public string getInitialDirToLoad()
        {
            return get(".load");
        }

        /// <summary>Keeps the folder of the file just imported.</summary>
        public void setPathForImport(string file)
        {
            folders[getName() + ".load"] = Path.GetDirectoryName(file);
        }
    }

    /// <summary>The pension fund's direction.</summary>
    public class DirPfr : DirGeneric
    {
        protected override string getName()
        {
            return "pfr";
        }
    }

    /// <summary>The social insurance forms' direction.</summary>
    public class DirFss : DirGeneric
    {
        protected override string getName()
        {
            return "fss";
        }
    }
}
