using System;
using System.Linq;

namespace WpfFormsLib.classes
{
    public partial class Abonent
    {
        /// <summary>The representative's INN and KPP (its organisation's).</summary>
        public string PredstInn { get; set; }
        public string PredstKpp { get; set; }

        /// <summary>The representative is an organisation (PredstIsUl).</summary>
        public bool isPredstUL
        {
            get { return PredstIsUl; }
        }

        /// <summary>The abonent has separate subdivisions (ObosobList).</summary>
        public bool IsHasObosobkas()
        {
            return getObosobKpps().Length > 0;
        }

        /// <summary>The KPPs of the separate subdivisions, the codes of ObosobList.</summary>
        public string[] getObosobKpps()
        {
            return (ObosobList ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => forms.FormProcGeneric.splitReferenceLine(s.Trim())[0]).ToArray();
        }
    }
}
