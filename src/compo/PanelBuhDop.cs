using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Microsoft.Win32;

namespace WpfFormsRes.compo
{
    /// <summary>
    /// A file attached to an accounting report (explanations, the auditor's report, the statement
    /// of the agricultural producers' audit union): the user picks it here; the export names it by
    /// the format (setNewName), writes the element Tag1 with the name into the document and copies
    /// the file beside the report.
    /// </summary>
    public class PanelBuhDop : DockPanel
    {
        readonly string prefix;
        readonly string attrName;
        readonly TextBox tbPath = new TextBox { IsReadOnly = true, MinWidth = 400 };
        string nameNew;

        /// <summary>The ОКУД of the attached document, written with it when given.</summary>
        public string okud;

        /// <summary>The element the file is named in.</summary>
        public string Tag1 { get; private set; }
        /// <summary>What the file is, for the user.</summary>
        public string Title { get; set; }

        public PanelBuhDop(string tag, string prefix, string attrName)
        {
            Tag1 = tag;
            this.prefix = prefix;
            this.attrName = attrName;
            Title = tag == "АудитЗакл" ? "Аудиторское заключение"
                : tag == "ЗаявСХПр" ? "Заявление ревизионного союза сельскохозяйственных производителей" : tag;
            TextBlock label = new TextBlock { Text = Title, Width = 260, TextWrapping = TextWrapping.Wrap };
            Button pick = new Button { Content = "Выбрать...", Margin = new Thickness(3, 0, 0, 0) };
            pick.Click += (s, e) =>
            {
                OpenFileDialog dlg = new OpenFileDialog { Title = Title };
                if (dlg.ShowDialog() == true) Filename = dlg.FileName;
            };
            Button clear = new Button { Content = "Очистить", Margin = new Thickness(3, 0, 0, 0) };
            clear.Click += (s, e) => Filename = "";
            SetDock(label, Dock.Left);
            SetDock(clear, Dock.Right);
            SetDock(pick, Dock.Right);
            Children.Add(label);
            Children.Add(clear);
            Children.Add(pick);
            Children.Add(tbPath);
        }

        /// <summary>The full path of the picked file; a new file needs a new name at the next export.</summary>
        public string Filename
        {
            get { return tbPath.Text; }
            set
            {
                tbPath.Text = value ?? "";
                nameNew = null;
            }
        }

        public bool FileNotEmptyAndExist
        {
            get { return !string.IsNullOrWhiteSpace(Filename) && File.Exists(Filename); }
        }

        public string getTag()
        {
            return Tag1;
        }

        /// <summary>The start of the file's name by the format.</summary>
        public string getPrefix()
        {
            return prefix;
        }

        public void setNewName(string name)
        {
            nameNew = name;
        }

        /// <summary>The name the last export gave the file; null when it gave none or the file is gone.</summary>
        public string getNameNew()
        {
            return FileNotEmptyAndExist ? nameNew : null;
        }

        /// <summary>The field an error about the file leads to.</summary>
        public UIElement getTextBox()
        {
            return tbPath;
        }

        /// <summary>The element Tag1 with the file's new name (and the ОКУД when given).</summary>
        public void write(XmlTextWriter w)
        {
            w.WriteStartElement(Tag1);
            if (!string.IsNullOrEmpty(okud)) w.WriteAttributeString("ОКУД", okud);
            w.WriteAttributeString(attrName, nameNew);
            w.WriteEndElement();
        }
    }
}
