using System;
using System.Windows;

namespace CommonWpfLib.utils
{
    public static partial class CommonHelper
    {
        /// <summary>The nearest ancestor of d of the type t (getFirstParentByType); null when there is none.</summary>
        public static object getAncestorByType(Type t, DependencyObject d)
        {
            return getFirstParentByType(d, t);
        }
    }
}
