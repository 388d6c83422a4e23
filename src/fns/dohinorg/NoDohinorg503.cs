/*
 * Reuses all of NoDohinorg502 but turns off its comparison of section 2 tax sums with the 3.2
 * totals.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.dohinorg
{
  public class NoDohinorg503  : NoDohinorg502
  {
    protected override void check40_50_140(List<WpfFormsLib.classes.nabivalka.panelext.PanelError> res)
    {
    }
  }
}
