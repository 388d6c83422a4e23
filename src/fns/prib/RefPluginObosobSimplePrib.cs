/*
 * After a reference pick, writes the first processed value into the НаимОП box of the main panel
 * that holds tbTarget, and does nothing when procNbo is null.
 */
using WpfFormsLib;
using WpfFormsLib.classes;
using System.Windows.Controls;
using System.Windows;

namespace WpfFormsRes.forms.fns.prib
{
    public class RefPluginObosobSimplePrib : WpfFormsLib.classes.refplugins.RefPluginObosobSimple
    {
        public override void afterAll(TextBox1 tbTarget)
        {
            if (procNbo != null)
            {
                PanelMul tsMain = procNbo.getMainElementOfTabItemFromElement(tbTarget) as PanelMul;
                tsMain.setValueToTextBoxByTagName("НаимОП", sarrProcessed[0]);
            }
        }
    }
}
