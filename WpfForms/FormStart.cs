using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using CommonDataProviderLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.abn;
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
        /// <summary>
        /// The catalogue beside the program: the entries of forms with parameters or a version, a line
        /// each, "class;Params;Version" ("#" starts a comment).
        /// </summary>
        public const string CATALOGUE_FILE = "WpfForms.catalogue.txt";

        public static string getBaseDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Reads the abonent (each attribute of the element abonent is the Abonent property of that
        /// name; flags are true or false; each child element emplo an employee, its attributes
        /// EmploItem's properties) and the form info (period, correction; the database and the file store
        /// when the settings have the element db) from a settings file.
        /// </summary>
        public static void readSettings(string path, out Abonent abn, out FormInfo info)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement a = (XmlElement)doc.DocumentElement.SelectSingleNode("abonent");
            if (a == null) throw new XmlException("В настройках нет элемента abonent");
            abn = new Abonent();
            setProperties(abn, a);
            foreach (XmlElement e in a.SelectNodes("emplo"))
            {
                EmploItem emplo = new EmploItem();
                setProperties(emplo, e);
                abn.Emplo.Add(emplo);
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

        /// <summary>Each attribute of the element sets the object's property of that name.</summary>
        static void setProperties(object target, XmlElement e)
        {
            foreach (XmlAttribute at in e.Attributes)
            {
                PropertyInfo pi = target.GetType().GetProperty(at.Name);
                if (pi == null || !pi.CanWrite) throw new XmlException("Неизвестный реквизит " + e.Name + ": " + at.Name);
                Type t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                pi.SetValue(target, Convert.ChangeType(at.Value, t, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The form classes of the assembly, internal ones too, that are active and meant for the abonent;
        /// a form that cannot be created here (its constructor fails, logged) is not offered.
        /// </summary>
        public static List<Type> getFormTypes(Assembly asm, Abonent abn)
        {
            return asm.GetTypes()
                .Where(t => typeof(FormProcGeneric).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetConstructor(Type.EmptyTypes) != null)
                .Where(t =>
                {
                    FormProcGeneric f;
                    try
                    {
                        f = (FormProcGeneric)Activator.CreateInstance(t);
                    }
                    catch (Exception ex)
                    {
                        WpfFormsLib.engineLib.log("Форма " + t.Name + " не создается: " + ex.Message);
                        return false;
                    }
                    return f.IsActive() && f.IsGoodAbonentType(abn);
                })
                .OrderBy(t => t.Name)
                .ToList();
        }

        /// <summary>
        /// The entries the start offers: each form of getFormTypes without Params, and the catalogue's
        /// entries of those forms (a line without Params gives the form's own entry its Version).
        /// </summary>
        public static List<FormEntry> getCatalogue(Assembly asm, Abonent abn, string cataloguePath)
        {
            List<Type> types = getFormTypes(asm, abn);
            List<FormEntry> res = types.Select(t => new FormEntry(t, new ProcInfo())).ToList();
            if (File.Exists(cataloguePath))
                foreach (string line in File.ReadAllLines(cataloguePath))
                {
                    string[] parts = line.Trim().Split(';').Select(x => x.Trim()).ToArray();
                    if (parts[0].Length == 0 || parts[0].StartsWith("#")) continue;
                    string pars = parts.Length > 1 && parts[1].Length > 0 ? parts[1] : null;
                    string ver = parts.Length > 2 && parts[2].Length > 0 ? parts[2] : null;
                    FormEntry own = res.Find(x => x.Type.Name == parts[0] && x.Info.Params == null);
                    if (own == null) continue;
                    if (pars == null) own.Info.Version = ver;
                    else res.Add(new FormEntry(own.Type, new ProcInfo { Params = pars, Version = ver }));
                }
            return res.OrderBy(x => x.Name).ToList();
        }

        /// <summary>Creates the form and gives it its context, as every form is created.</summary>
        public static FormProcGeneric createForm(Type t, Abonent abn, FormInfo info)
        {
            FormProcGeneric proc = (FormProcGeneric)Activator.CreateInstance(t);
            proc.setFormInfo(info);
            proc.setAbonent(abn);
            return proc;
        }

        /// <summary>
        /// Creates the form of the entry: given its context with the entry (FormInfo.ProcInfo) and
        /// its layout.
        /// </summary>
        public static FormProcGeneric openForm(FormEntry e, Abonent abn, FormInfo info)
        {
            info.ProcInfo = e.Info;
            FormProcGeneric proc = createForm(e.Type, abn, info);
            proc.init(loadLayout(proc, getBaseDir()));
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

    /// <summary>A form as the start offers it: its class and the catalogue entry it is opened as.</summary>
    public class FormEntry
    {
        public Type Type { get; private set; }
        public ProcInfo Info { get; private set; }

        public FormEntry(Type t, ProcInfo info)
        {
            Type = t;
            Info = info;
        }

        /// <summary>The class name, with the entry's Params after a colon ("pfr_szv_stazh:ish").</summary>
        public string Name
        {
            get { return Type.Name + (Info.Params == null ? "" : ":" + Info.Params); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
