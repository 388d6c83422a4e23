using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CommonWpfLib.utils
{
    public static partial class CommonHelper
    {
        /// <summary>The ancestors of the element, nearest first; through the visual tree too when withVisual.</summary>
        public static List<DependencyObject> getParentalsChain(DependencyObject d, bool withVisual)
        {
            List<DependencyObject> res = new List<DependencyObject>();
            for (d = withVisual ? getParent(d) : LogicalTreeHelper.GetParent(d); d != null;
                d = withVisual ? getParent(d) : LogicalTreeHelper.GetParent(d))
                res.Add(d);
            return res;
        }

        /// <summary>The nearest ancestor of the type in chain (getParentalsChain of d); null when there is none.</summary>
        public static object getFirstParentByType(DependencyObject d, Type t, List<DependencyObject> chain)
        {
            return (chain ?? getParentalsChain(d, true)).FirstOrDefault(t.IsInstanceOfType);
        }

        /// <summary>The grid's cells by row, each row's in the order the grid holds them.</summary>
        public static Dictionary<int, List<UIElement>> getMapOfRows(Grid g)
        {
            return g.Children.Cast<UIElement>().GroupBy(Grid.GetRow).ToDictionary(x => x.Key, x => x.ToList());
        }
    }
}
