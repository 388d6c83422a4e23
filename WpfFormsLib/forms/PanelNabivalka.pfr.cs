using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    public partial class PanelNabivalka
    {
        /// <summary>The commands of the form as a whole filing: save, export, import, print.</summary>
        readonly List<Button> fileButtons = new List<Button>();

        /// <summary>The host that shows the element (getPanelAsParent); null when it is not in one.</summary>
        public static PanelNabivalka getPanelNabivalka(DependencyObject d)
        {
            return getPanelAsParent(d);
        }

        /// <summary>A sub-form's host (simple): without the commands of a whole filing.</summary>
        public void setSimpleMode(bool simple)
        {
            foreach (Button b in fileButtons) b.Visibility = simple ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>The last check found errors (they are shown).</summary>
        public bool isErrorsVisible()
        {
            return listErrors.Visibility == Visibility.Visible;
        }

        /// <summary>All the errors the last check found are warnings.</summary>
        public bool isOnlyWarnings()
        {
            IEnumerable<ErrorItem> errs = listErrors.ItemsSource as IEnumerable<ErrorItem>;
            return errs != null && errs.All(e => e.Level == ErrorItem.LVL_WARN);
        }
    }
}
