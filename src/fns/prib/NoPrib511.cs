/*
 * Declares a form class that adds no behaviour of its own to NoPrib510.
 */
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows;
using System.Windows.Controls;

namespace WpfFormsRes.forms.fns.prib
{
    public class NoPrib511 : NoPrib510
    {
    }
}
