using System;
using System.Windows;
using System.Windows.Controls;

namespace CommonWpfLib.forms
{
    /// <summary>A window that shows a page (a printed form) from a file.</summary>
    public static class FormShowHtml
    {
        public static void showHtml(string htmlPath, string title)
        {
            WebBrowser browser = new WebBrowser();
            Window w = new Window { Title = title, Content = browser, Width = 900, Height = 800 };
            if (Application.Current != null) w.Owner = Application.Current.MainWindow;
            browser.Navigate(new Uri(htmlPath));
            w.Show();
        }
    }
}
