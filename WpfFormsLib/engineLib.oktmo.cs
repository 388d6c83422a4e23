using WpfFormsLib.forms;

namespace WpfFormsLib
{
    public static partial class engineLib
    {
        /// <summary>The host that shows the panel; null when it is not shown in one.</summary>
        public static PanelNabivalka getPanelNabivalka(PanelMul p)
        {
            return PanelNabivalka.getPanelAsParent(p);
        }

        /// <summary>The caption of the host's command that switches the picked panel off and on.</summary>
        public static string getVklOtklButtonName()
        {
            return "Вкл/Откл";
        }
    }
}
