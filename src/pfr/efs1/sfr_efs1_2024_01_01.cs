/*
 * Reuses the efs1_2024_01_01 form and replaces only the two codes returned by UT2 and VS2.
 */
using CommonLib.files;
using System.IO.Compression;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsRes.forms.pfr.efs1 {
    public class sfr_efs1_2024_01_01 : efs1_2024_01_01 {
        protected override string UT2 { get => "УТ7"; }
        protected override string VS2 { get => "ВС7"; }
    }
}
