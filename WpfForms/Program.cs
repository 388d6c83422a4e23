/*
 * Starts the form application: it reads the settings (the second argument, or the default file in
 * the base folder), gets the catalogue of forms for the abonent, and takes a form named by the
 * first argument or picked from a dialog list. It then opens the form, restores its saved values
 * when the settings give Sql, and shows it in a window. Closing that window ends the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.forms;

namespace WpfForms
{
    /// <summary>
    /// The start: WpfForms.exe [FormClass] [settings file]. Without a form class the user picks one
    /// from the forms that are active and meant for the abonent of the settings.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // The form list is a dialog of its own: closing it must not end the application.
            Application app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            try
            {
                // With a single argument (the form name only), the default settings file is read.
                string settings = args.Length > 1 ? args[1] : Path.Combine(FormStart.getBaseDir(), FormStart.SETTINGS_FILE);
                Abonent abn;
                FormInfo info;
                FormStart.readSettings(settings, out abn, out info);
                List<FormEntry> forms = FormStart.getCatalogue(typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly, abn,
                    Path.Combine(FormStart.getBaseDir(), FormStart.CATALOGUE_FILE));
                FormEntry e;
                if (args.Length > 0)
                {
                    e = forms.FirstOrDefault(x => x.Name == args[0]);
                    // A name not in the catalogue ends in runEx and exit code 1.
                    if (e == null) throw new ArgumentException("Нет доступной формы " + args[0]);
                }
                else
                {
                    e = pickForm(forms);
                    // Cancelling the picker is no error, so it exits with code 0.
                    if (e == null) return 0;
                }
                FormProcGeneric proc = FormStart.openForm(e, abn, info);
                PanelNabivalka nab = new PanelNabivalka(proc, proc.getAbn());
                // afterRestore runs when there is no Sql or restore returns false; after a restore
                // that succeeds it is not called here.
                if (info.Sql == null || !nab.restore()) proc.afterRestore();
                Window w = new Window
                {
                    Title = proc.getAlias() + (e.Info.Params == null ? "" : " (" + e.Info.Params + ")") + " - " + abn.NaimOrg + ", " + info.PeriodOnForm,
                    Content = nab,
                    Width = 1100,
                    Height = 800
                };
                app.MainWindow = w;
                // Only from here does closing the main window end the application, and app.Run's
                // result becomes the exit code.
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;
                return app.Run(w);
            }
            catch (Exception ex)
            {
                // Any failure, reading the settings included, is handed to runEx.
                engineLib.runEx(ex);
                return 1;
            }
        }

        /// <summary>A list of the forms; a double click or OK takes one.</summary>
        static FormEntry pickForm(List<FormEntry> forms)
        {
            ListBox list = new ListBox { ItemsSource = forms, DisplayMemberPath = "Name" };
            Button ok = new Button { Content = "Открыть", Margin = new Thickness(4), IsDefault = true };
            DockPanel dock = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            dock.Children.Add(ok);
            dock.Children.Add(list);
            Window win = new Window { Title = "Выбор формы", Content = dock, Width = 400, Height = 500 };
            // With nothing selected, OK leaves the dialog open; setting DialogResult closes it.
            ok.Click += (s, e) => { if (list.SelectedItem != null) win.DialogResult = true; };
            list.MouseDoubleClick += (s, e) => { if (list.SelectedItem != null) win.DialogResult = true; };
            // Closing the dialog any other way gives null.
            return win.ShowDialog() == true ? (FormEntry)list.SelectedItem : null;
        }
    }
}
