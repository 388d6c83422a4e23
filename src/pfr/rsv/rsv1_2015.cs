/*
 * Writes this form's XML through the generic_pfr base, wrapping the panels from Раздел21 up to
 * Раздел31 in one extra element. The isOpenTag flag records whether that element is still open, so
 * endInfo can close it when no Раздел31 panel ended it.
 */
namespace WpfFormsRes.forms.pfr.rsv
{
    using System.Xml;
    using WpfFormsLib;

    public class rsv1_2015 : WpfFormsLib.forms.generic_pfr
    {
        protected override string getMainTagName()
        {
            string s = "РАСЧЕТ_ПО_СТРАХОВЫМ_ВЗНОСАМ_НА_ОПС_И_ОМС_ПЛАТЕЛЬЩИКАМИ_ПРОИЗВОДЯЩИМИ_ВЫПЛАТЫ_ФЛ_2015";
            s = "РАСЧЕТ_2015";
            return s;
        }

        public override bool IsActive()
        {
            return false;
        }

        private const string ID_RAZDEL_21 = "Раздел21";
        private const string ID_RAZDEL_31 = "Раздел31";

        /// <summary>
        /// Called before each panel is written, so the element opened ahead of Раздел21 encloses
        /// every panel written until Раздел31.
        /// </summary>
        protected override void beforePanelWriting(XmlTextWriter w, PanelMul pan1, string pan_id)
        {
            if (pan_id == ID_RAZDEL_21)
            {
                start(w, "Раздел2РасчетПоТарифуИдопТарифу");
                isOpenTag = true;
            }
            if (pan_id == ID_RAZDEL_31)
            {
                end(w);
                isOpenTag = false;
            }

        }

        private bool isOpenTag = false;

        public override void endInfo(XmlTextWriter w)
        {
            // Closes the wrapper only while it is still open, so end is not called a second time
            // after Раздел31 already closed it.
            if (isOpenTag)
            {
                end(w);
                isOpenTag = false;
            }
            base.endInfo(w);
        }

    }
}
