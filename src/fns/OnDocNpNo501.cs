/*
 * Declares a form class that adds nothing of its own, so every behaviour comes from
 * proc2018_hierar unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.fake.boxes;
using Microsoft.Win32;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.classes.nabivalka.abn;

namespace WpfFormsRes.forms.fns
{
    public class OnDocNpNo501 : proc2018_hierar
    {
        
    }
}
