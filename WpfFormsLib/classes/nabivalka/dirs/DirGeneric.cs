using System.Collections.Generic;
using System.IO;

namespace WpfFormsLib.classes.nabivalka.dirs
{
    /// <summary>
    /// The folders of one reporting direction (tax, pension fund, social insurance): the one files
    /// were last exported to and the one they were last imported from, kept in the program's settings
    /// beside it (engineLib.settHelper); the export dialog and the import dialog start there.
    /// </summary>
    public partial class DirGeneric
    {
        static Dictionary<string, string> folders
        {
            get { return engineLib.settHelper.Dirs; }
        }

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

        /// <summary>Keeps the folder (or the folder of the file) under the kind and saves the settings.</summary>
        void set(string kind, string path)
        {
            folders[getName() + kind] = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            engineLib.settHelper.save();
        }

        public string getPathToSave()
        {
            return get(".save");
        }

        /// <summary>Keeps the folder of the file just exported.</summary>
        public void setPathToSave(string file)
        {
            set(".save", file);
        }

        public string getInitialDirToLoad()
        {
            return get(".load");
        }

        /// <summary>Keeps the folder of the file just imported (or the folder itself).</summary>
        public void setPathForImport(string file)
        {
            set(".load", file);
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
