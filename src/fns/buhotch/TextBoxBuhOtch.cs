using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WpfFormsLib.classes;

namespace WpfFormsRes.forms.fns.buhotch
{
    /// <summary>
    /// An amount of an accounting report, in the report's unit (ОКЕИ): a whole number of up to 15
    /// digits unless the layout restricts it otherwise, right-aligned in a cell of the amounts'
    /// width; an amount the paper form puts in brackets (one that is deducted, typed with a minus,
    /// so that the totals are plain sums) is shown in them.
    /// </summary>
    public class TextBoxBuhOtch : TextBox1
    {
        static ControlTemplate bracketsTemplate;

        public TextBoxBuhOtch(bool inBrackets)
        {
            restr = "-1☻integer☺6☻15";
            TextAlignment = TextAlignment.Right;
            MinWidth = 95;
            if (!inBrackets) return;
            Template = getBracketsTemplate();
            ToolTip = "На бланке в скобках: вычитаемая сумма указывается со знаком минус";
        }

        static ControlTemplate getBracketsTemplate()
        {
            if (bracketsTemplate == null)
                bracketsTemplate = (ControlTemplate)XamlReader.Parse(
                    "<ControlTemplate TargetType='TextBox' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'"
                    + " xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'><Border BorderBrush='{TemplateBinding BorderBrush}'"
                    + " BorderThickness='{TemplateBinding BorderThickness}' Background='{TemplateBinding Background}'><DockPanel>"
                    + "<TextBlock Text='(' DockPanel.Dock='Left'/><TextBlock Text=')' DockPanel.Dock='Right'/>"
                    + "<ScrollViewer x:Name='PART_ContentHost'/></DockPanel></Border></ControlTemplate>");
            return bracketsTemplate;
        }
    }
}
