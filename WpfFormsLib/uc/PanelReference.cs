using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WpfFormsLib.classes;
using WpfFormsLib.forms;

namespace WpfFormsLib.uc
{
    /// <summary>
    /// The global named references: the "code-text" lines of refs\&lt;name&gt;.txt beside the
    /// program, and two that depend on the open form: "ОКТМОabn", the abonent's OKTMO codes, and
    /// "kbkrefauto", the budget codes of the file marked with the form's hashtag ("#tag" at the
    /// end of a line, cut off); all of them without a hashtag. A dash inside a code is written
    /// "#MINUS#".
    /// </summary>
    public static class PanelReference
    {
        public const string REF_KBK = "kbkrefauto";
        public const string REF_OKTMO_ABN = "ОКТМОabn";
        public const string MINUS = "#MINUS#";

        /// <summary>The folder of the reference files.</summary>
        public static string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "refs");
        static Abonent abn;
        static string kbkTag;

        /// <summary>The open form's abonent and the hashtag of its budget codes (null: all of them).</summary>
        public static void setContext(Abonent a, string hashtag)
        {
            abn = a;
            kbkTag = hashtag;
        }

        /// <summary>The reference's non-empty lines, trimmed; none when there is no such reference.</summary>
        public static string[] getLinesByRefName(string name)
        {
            if (name == REF_OKTMO_ABN)
                return abn == null || abn.Oktmo == null ? new string[0] : split(abn.Oktmo.Split(';'));
            string path = Path.Combine(Dir, name + ".txt");
            string[] lines = File.Exists(path) ? split(File.ReadAllLines(path)) : new string[0];
            return name == REF_KBK ? filterByHashtag(lines, kbkTag) : lines;
        }

        static string[] split(string[] lines)
        {
            return lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        /// <summary>The lines marked "#tag" (all when tag is null), without their hashtags.</summary>
        public static string[] filterByHashtag(string[] lines, string tag)
        {
            return lines.Where(l => tag == null || Regex.IsMatch(l, @"\s#" + Regex.Escape(tag) + "$"))
                .Select(l => Regex.Replace(l, @"\s+#\w+$", "")).ToArray();
        }

        /// <summary>Code to text, in the order of the lines; of a code given twice the first text.</summary>
        public static Dictionary<string, string> getMapFromRefArray(string[] lines)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                string val, desc;
                getValuesOfOneRefString(line, out val, out desc);
                if (!res.ContainsKey(val)) res.Add(val, desc);
            }
            return res;
        }

        public static Dictionary<string, string> getMapFromRefName(string name)
        {
            return getMapFromRefArray(getLinesByRefName(name));
        }

        /// <summary>A line as its code and text (FormProcGeneric.splitReferenceLine), "#MINUS#" in the code a dash.</summary>
        public static void getValuesOfOneRefString(string line, out string val, out string desc)
        {
            string[] parts = FormProcGeneric.splitReferenceLine(line);
            val = parts[0].Replace(MINUS, "-");
            desc = parts[1];
        }
    }
}
