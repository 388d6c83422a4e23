using System;
using System.Windows.Input;

namespace WpfFormsLib.classes
{
    public partial class TextBox1
    {
        /// <summary>The whole number the arrow keys step through (when UpDownMax is above UpDownMin), written at least UpDownPadTotal long, padded with UpDownPadChar on the left.</summary>
        public int UpDownMin { get; set; }
        public int UpDownMax { get; set; }
        public int UpDownPadTotal { get; set; }
        public string UpDownPadChar { get; set; }

        /// <summary>Up and Down add one to the number or take one from it, within UpDownMin..UpDownMax.</summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || UpDownMax <= UpDownMin || e.Key != Key.Up && e.Key != Key.Down) return;
            int v;
            if (!int.TryParse(Text.Trim(), out v)) v = UpDownMin;
            else v = Math.Max(UpDownMin, Math.Min(UpDownMax, v + (e.Key == Key.Up ? 1 : -1)));
            char pad = string.IsNullOrEmpty(UpDownPadChar) ? ' ' : UpDownPadChar[0];
            setText(v.ToString().PadLeft(UpDownPadTotal, pad));
            e.Handled = true;
        }

        /// <summary>Takes away the field's mark of a broken rule (its pink, checkAndRed).</summary>
        public void clearRed()
        {
            ClearValue(BackgroundProperty);
        }

        /// <summary>The field's own background again: without the mark of a broken rule or of the error it was led to.</summary>
        public void clearRedWithBackground()
        {
            clearRed();
        }
    }
}
