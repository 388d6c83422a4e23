using System;
using System.Collections.Generic;
using System.Linq;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    public partial class PanelError
    {
        /// <summary>For a form that numbers its parts itself (NoNdfl2_505): the part (person) and the element (certificate) in it the finding leads to.</summary>
        public int Index { get; set; }
        public int Tag1 { get; set; }
        /// <summary>The path of TagNames to the value from the element checked ("СведДох[2]/СумИтНалПер/@НалИсчисл"; PanelMul.findElementByLink).</summary>
        public string Path { get; set; }

        /// <summary>The findings as the host's errors, each leading back to its finding; none for null.</summary>
        public static List<ErrorItem> toErrorItems(List<PanelError> list)
        {
            return toErrorItems(list, e => e);
        }

        /// <summary>The findings as the host's errors, each leading to what target gives for it.</summary>
        public static List<ErrorItem> toErrorItems(List<PanelError> list, Func<PanelError, object> target)
        {
            return (list ?? new List<PanelError>()).Select(e => new ErrorItem
            {
                Level = e.IsError ? ErrorItem.LVL_ERROR : ErrorItem.LVL_WARN,
                Text = (e.RazdelName == null ? "" : "[" + e.RazdelName + "] ") + e.Text,
                Target = target(e)
            }).ToList();
        }
    }
}
