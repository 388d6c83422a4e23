/*
 * Declares a form type that inherits NoNds509 and overrides checkInnUlRazdel2 with an empty body,
 * so that check adds nothing to the error list.
 */
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.forms;
using System.Windows;
using System.Collections.Generic;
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
	public class NoNds510 : NoNds509 {
		protected override void checkInnUlRazdel2(List<PanelError> res) {}
		public NoNds510() {
		}
	}
}
