using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CommonWpfLib.utils
{
    public static partial class CommonHelper
    {
        /// <summary>The picture at the path relative to the folder of the type's assembly; null when the file is missing.</summary>
        public static BitmapImage getBitmapImage(string relPath, Type t)
        {
            string path = Path.Combine(Path.GetDirectoryName(t.Assembly.Location), relPath);
            return File.Exists(path) ? new BitmapImage(new Uri(path)) : null;
        }
    }
}

namespace CommonWpfLib.components
{
    /// <summary>A picture shown in gray while it is disabled (on a disabled button).</summary>
    public class ImageGrayScale : Image
    {
        BitmapSource colored;

        public ImageGrayScale()
        {
            IsEnabledChanged += (s, e) =>
            {
                BitmapSource src = Source as BitmapSource;
                if (!IsEnabled && src != null && colored == null)
                {
                    colored = src;
                    Source = new FormatConvertedBitmap(src, PixelFormats.Gray8, null, 0);
                }
                else if (IsEnabled && colored != null)
                {
                    Source = colored;
                    colored = null;
                }
                Opacity = IsEnabled ? 1 : 0.5;
            };
        }
    }
}
