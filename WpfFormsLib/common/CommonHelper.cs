using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace CommonWpfLib.utils
{
    /// <summary>Walking the controls of a window.</summary>
    public static partial class CommonHelper
    {
        /// <summary>The nearest ancestor of the type; null when there is none.</summary>
        public static object getFirstParentByType(DependencyObject d, Type t)
        {
            for (d = getParent(d); d != null; d = getParent(d))
                if (t.IsInstanceOfType(d)) return d;
            return null;
        }

        /// <summary>The ancestors of d, the nearest first.</summary>
        public static List<DependencyObject> getAncestors(DependencyObject d)
        {
            List<DependencyObject> res = new List<DependencyObject>();
            for (d = getParent(d); d != null; d = getParent(d)) res.Add(d);
            return res;
        }

        /// <summary>Makes the window of the element the owner of win.</summary>
        public static void setOwnerWin(Window win, DependencyObject d)
        {
            win.Owner = Window.GetWindow(d);
        }

        static DependencyObject getParent(DependencyObject d)
        {
            DependencyObject p = LogicalTreeHelper.GetParent(d);
            return p ?? (d is Visual ? VisualTreeHelper.GetParent(d) : null);
        }

        /// <summary>The grid's cells by row, each row's in column order.</summary>
        public static Dictionary<int, List<UIElement>> getMapOfRowsSorted(Grid g)
        {
            return g.Children.Cast<UIElement>()
                .GroupBy(Grid.GetRow)
                .ToDictionary(x => x.Key, x => x.OrderBy(Grid.GetColumn).ToList());
        }

        /// <summary>The element as XAML, for the log.</summary>
        public static string getXamlFromElement(UIElement e)
        {
            return XamlWriter.Save(e);
        }
    }
}
