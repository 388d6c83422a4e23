using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using CommonDataProviderLib;
using WpfFormsLib.classes;
using WpfFormsLib.forms;

namespace WpfForms
{
    /// <summary>
    /// How the program finds and creates a form: the settings beside the program give the abonent
    /// and the period; a form class of WpfFormsRes is created, given them, and given its layout.
    /// </summary>
    public static class FormStart
    {
        public const string SETTINGS_FILE = "WpfForms.settings.xml";

        public static string getBaseDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Reads the abonent (each attribute of the element abonent is the Abonent property of that
        /// name; flags are true or false) and the form info (period, correction; the database and the file store
        /// when the settings have the element db) from a settings file.
        /// </summary>
        public static void readSettings(string path, out Abonent abn, out FormInfo info)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement a = (XmlElement)doc.DocumentElement.SelectSingleNode("abonent");
            if (a == null) throw new XmlException("В настройках нет элемента abonent");
            abn = new Abonent();
            foreach (XmlAttribute at in a.Attributes)
            {
                PropertyInfo pi = typeof(Abonent).GetProperty(at.Name);
                if (pi == null || !pi.CanWrite) throw new XmlException("Неизвестный реквизит абонента: " + at.Name);
                pi.SetValue(abn, Convert.ChangeType(at.Value, pi.PropertyType, CultureInfo.InvariantCulture));
            }
            XmlNode p = doc.DocumentElement.SelectSingleNode("period");
            PeriodInfo period = PeriodInfo.parse(p == null ? null : p.InnerText.Trim());
            if (period == null) throw new XmlException("В настройках неверный период (пример: kvartal_1-2026)");
            XmlNode c = doc.DocumentElement.SelectSingleNode("corr");
            info = new FormInfo { PeriodOnForm = period, Corr = c == null ? 0 : int.Parse(c.InnerText.Trim()) };
            XmlElement db = (XmlElement)doc.DocumentElement.SelectSingleNode("db");
            if (db != null)
            {
                info.setSql(new SqlProvider(db.GetAttribute("connection")));
                info.FilePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), db.GetAttribute("store"));
            }
        }

        /// <summary>
        /// The form classes of the assembly, internal ones too, that are active and meant for the abonent.
        /// </summary>
        public static List<Type> getFormTypes(Assembly asm, Abonent abn)
        {
            return asm.GetTypes()
                .Where(t => typeof(FormProcGeneric).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetConstructor(Type.EmptyTypes) != null)
                .Where(t =>
                {
                    FormProcGeneric f = (FormProcGeneric)Activator.CreateInstance(t);
                    return f.IsActive() && f.IsGoodAbonentType(abn);
                })
                .OrderBy(t => t.Name)
                .ToList();
        }

        /// <summary>Creates the form and gives it its context, as every form is created.</summary>
        public static FormProcGeneric createForm(Type t, Abonent abn, FormInfo info)
        {
            FormProcGeneric proc = (FormProcGeneric)Activator.CreateInstance(t);
            proc.setFormInfo(info);
            proc.setAbonent(abn);
            return proc;
        }

        /// <summary>The form's layout: forms\&lt;getFormFilename()&gt;.xml beside the program.</summary>
        public static XmlDocument loadLayout(FormProcGeneric proc, string baseDir)
        {
            string path = Path.Combine(baseDir, "forms", proc.getFormFilename() + ".xml");
            if (!File.Exists(path)) throw new FileNotFoundException("Не найден макет формы " + path, path);
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }
    }
}
