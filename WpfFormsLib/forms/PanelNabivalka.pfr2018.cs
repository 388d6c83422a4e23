using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WpfFormsLib.forms
{
    public partial class PanelNabivalka
    {
        /// <summary>The look of a finding in the list: the font size a 2018 finding asks for (PanelError.FontSizeCustom), else the list's own.</summary>
        static Style getErrorItemStyle()
        {
            Style s = new Style(typeof(ListBoxItem));
            s.Setters.Add(new Setter(Control.FontSizeProperty, new Binding("Target.FontSizeCustom")
            {
                TargetNullValue = SystemFonts.MessageFontSize,
                FallbackValue = SystemFonts.MessageFontSize
            }));
            return s;
        }
    }
}
