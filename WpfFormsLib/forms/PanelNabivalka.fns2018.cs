using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace WpfFormsLib.forms
{
    /// <summary>A button's picture.</summary>
    public partial class PanelNabivalka
    {
        /// <summary>
        /// Puts the picture img\&lt;name&gt; beside the program before the button's text (type names
        /// the part of the program whose picture it is; the pictures of all parts lie in img\).
        /// Without the file the button keeps its text only.
        /// </summary>
        public static void setPic2(Button b, string name, Type type)
        {
            Image img = getImagePng(Path.GetFileNameWithoutExtension(name));
            if (img.Source == null) return;
            img.Width = img.Height = 16;
            img.Margin = new Thickness(0, 0, 4, 0);
            StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal };
            sp.Children.Add(img);
            sp.Children.Add(new TextBlock { Text = b.Content as string });
            b.Content = sp;
        }
    }
}
