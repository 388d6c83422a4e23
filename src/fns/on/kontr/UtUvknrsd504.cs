/*
 * Reuses the 5.03 notice unchanged except for the 5.04 stylesheet name and the field-range text
 * for codes 131–138.
 */
using System;

namespace WpfFormsRes.forms.fns.on.kontr
{
    public class UtUvknrsd504 : kontr503.UtUvknrsd503
    {
        protected override String getInfo131_140()
        {
            return "любым полем с кодами 131 - 138 блока";
        }
        public override String getSaxonFilename()
        {
            return "1110025_5.04.xsl.saxon";
        }
    }
}
