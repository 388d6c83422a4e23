using System.Windows;
using System.Windows.Controls;
using CommonWpfLib.components;

namespace WpfFormsLib.forms
{
    public partial class proc2018_hierar
    {
        /// <summary>A button of the left toolbar: the picture img\&lt;img&gt; (beside the engine, gray while disabled) over the text.</summary>
        public Button getButton(string img, string text)
        {
            StackPanel sp = new StackPanel();
            ImageGrayScale im = new ImageGrayScale { Width = 32, Height = 32 };
            im.Source = CommonWpfLib.utils.CommonHelper.getBitmapImage(@"img\" + img, typeof(FormProcGeneric));
            sp.Children.Add(im);
            sp.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center });
            return new Button { Content = sp };
        }
    }
}
