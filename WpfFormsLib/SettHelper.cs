using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WpfFormsLib
{
    /// <summary>
    /// The program's own settings, kept beside it in WpfForms.user.xml: the folders of the
    /// reporting directions (DirGeneric), each an element dir[@name][@path]. Read when the program
    /// starts, written by save.
    /// </summary>
    public class SettHelper
    {
        public const string FILE = "WpfForms.user.xml";

        readonly string path;

        public SettHelper(string path)
        {
            this.path = path;
            Dirs = new Dictionary<string, string>();
            if (!File.Exists(path)) return;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("dir"))
                Dirs[e.GetAttribute("name")] = e.GetAttribute("path");
        }

        /// <summary>The directions' folders by the direction's name.</summary>
        public Dictionary<string, string> Dirs { get; private set; }

        public void save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("settings");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, string> kv in Dirs)
            {
                XmlElement e = doc.CreateElement("dir");
                e.SetAttribute("name", kv.Key);
                e.SetAttribute("path", kv.Value);
                root.AppendChild(e);
            }
            doc.Save(path);
        }
    }

    public static partial class engineLib
    {
        /// <summary>The program's own settings beside it.</summary>
        public static readonly SettHelper settHelper = new SettHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettHelper.FILE));

        /// <summary>The file opened for reading.</summary>
        public static Stream getStreamFromFile(string fn)
        {
            return File.OpenRead(fn);
        }
    }
}
