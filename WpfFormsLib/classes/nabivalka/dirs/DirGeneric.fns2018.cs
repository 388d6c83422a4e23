namespace WpfFormsLib.classes.nabivalka.dirs
{
    /// <summary>The folder files of the direction were last loaded from, besides the one they were written to.</summary>
    public partial class DirGeneric
    {
        const string LOAD = ".load";

        /// <summary>The folder the last file of the direction was loaded from; null before one has been.</summary>
        public string getInitialDirToLoad()
        {
            string p;
            return paths.TryGetValue(GetType().Name + LOAD, out p) ? p : null;
        }

        public void setPathForImport(string path)
        {
            paths[GetType().Name + LOAD] = path;
        }
    }
}
