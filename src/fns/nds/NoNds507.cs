/*
 * Declares a form type that keeps every behaviour of NoNds506 unchanged; its empty constructor
 * runs only the base constructor chain.
 */
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.forms;
using System.Windows;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka.panelext;
using Microsoft.Win32;
using RennefenLib.GUI;
using CommonLib.forms;
using WpfFormsLib.classes;
using CommonWpfLib.forms;
using CommonWpfLib.utils;
using CommonLib;

namespace WpfFormsRes.forms.fns.nds {
	public class NoNds507 : NoNds506 {
		public NoNds507() {
		}
	}
}
