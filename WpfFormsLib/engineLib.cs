using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace WpfFormsLib
{
    /// <summary>
    /// What the engine offers every form: messages to the user, questions and the log.
    /// </summary>
    public static partial class engineLib
    {
        /// <summary>The developer's mode: dialogs skip the user's checks.</summary>
        public static bool IsDevMode;

        /// <summary>Reference lists by name that every form may name besides its own.</summary>
        public static readonly Dictionary<string, string> mapRefsLocal = new Dictionary<string, string>();

        public static void tell(string s)
        {
            MessageBox.Show(s, getProgName());
        }

        public static bool ask(string s)
        {
            return MessageBox.Show(s, getProgName(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public static void log(string s)
        {
            Trace.WriteLine(DateTime.Now.ToString("s") + " " + s);
        }

        /// <summary>Logs an exception and shows its message.</summary>
        public static void runEx(Exception ex)
        {
            log(ex.ToString());
            tell("Ошибка: " + ex.Message);
        }

        /// <summary>The program's folder for passing files, made when missing.</summary>
        public static string getTmpDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "WpfForms");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string getProgName()
        {
            return "Отчетность";
        }
    }
}
