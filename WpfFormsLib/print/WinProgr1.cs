using System.Windows;
using System.Windows.Controls;

namespace RennefenLib.GUI
{
    /// <summary>A small window that shows the progress of a long job.</summary>
    public class WinProgr1 : Window
    {
        readonly ProgressBar bar = new ProgressBar { Minimum = 0, Maximum = 1, Height = 20, Margin = new Thickness(8) };

        public WinProgr1(string title)
        {
            Title = title;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = bar;
        }

        /// <summary>The part done, from 0 to 1.</summary>
        public void setProgr(double part)
        {
            bar.Value = part;
        }
    }
}
