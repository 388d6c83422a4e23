using System.Collections.Generic;

namespace WpfFormsLib.classes.nabivalka.dirs
{
    /// <summary>
    /// The folder of a reporting direction (tax, social insurance): where its forms' files were last
    /// exported or imported from, so that the next dialog of a form of the direction starts there.
    /// Kept in the program's settings beside it (engineLib.settHelper).
    /// </summary>
    public partial class DirGeneric
    {
        static Dictionary<string, string> paths
        {
            get { return engineLib.settHelper.Dirs; }
        }

        /// <summary>The direction's folder; null before a file of it has been exported or imported.</summary>
        public string getPathToSave()
        {
            string p;
            return paths.TryGetValue(GetType().Name, out p) ? p : null;
        }

        public void setPathToSave(string path)
        {
            paths[GetType().Name] = path;
        }
    }

    /// <summary>The social insurance forms' folder.</summary>
    public class DirFss : DirGeneric
    {
    }
}
