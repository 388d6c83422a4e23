using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfControlsLibrary;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.forms.content;
using Microsoft.Win32;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.abn.claims;

namespace WpfFormsRes.forms.fns
{
    /// <summary>
    /// Relies fully on the base hierarchical form behaviour.
    /// </summary>
    public class OnDocNpNo501 : proc2018_hierar
    {
        
    }
}
