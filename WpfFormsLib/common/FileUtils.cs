namespace RennefenLib.util
{
    /// <summary>What the forms ask of a file they attach.</summary>
    public static class FileUtils
    {
        /// <summary>The MIME type of the file by its extension (the framework's table); application/octet-stream for an unknown one.</summary>
        public static string getMimeType(string path)
        {
            return System.Web.MimeMapping.GetMimeMapping(path);
        }
    }
}
