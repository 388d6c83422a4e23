/*
 * Defines a generic_pfr form type that always reports itself as inactive and supplies a fixed main
 * tag name.
 */
using System.Windows.Controls;
using WpfFormsLib.forms;
using WpfFormsLib.classes;

namespace WpfFormsRes.forms.pfr.rsv
    {
    public class rsv1_2014: generic_pfr
        {
        public override bool IsActive()
            {
            return false;
            }

        protected override string getMainTagName()
            {
            return "112233";
            }
        }
    }
