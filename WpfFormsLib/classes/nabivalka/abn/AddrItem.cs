using FiasService;

namespace WpfFormsLib.classes.nabivalka.abn
{
    /// <summary>An address part by part, as the address dialog gives it (FormProcGeneric.setAddressToFields, WinFiasOnline).</summary>
    public class AddrItem
    {
        public string Index { get; set; }
        /// <summary>The code of the subject of the Russian Federation.</summary>
        public string KodReg { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        /// <summary>The settlement (a village, a township) outside a city.</summary>
        public string NaselPunkt { get; set; }
        /// <summary>The planning structure (a microdistrict, a garden partnership).</summary>
        public string PlaniStru { get; set; }
        public string Street { get; set; }
        public string Home { get; set; }
        public string Korpus { get; set; }
        public string Flat { get; set; }

        /// <summary>The house's identifier in the address register, when the address was picked there.</summary>
        internal string Guid;

        /// <summary>The house's identifier in the address register (FIAS GUID); null when the address was typed.</summary>
        public string getGuid()
        {
            return Guid;
        }

        /// <summary>The parts of a house found in the address register, with its identifier (the flat is the user's).</summary>
        public static AddrItem fromFias(FiasAddress a)
        {
            return new AddrItem
            {
                Index = a.Index, KodReg = a.RegionCode, District = a.District, City = a.City, NaselPunkt = a.Settlement,
                PlaniStru = a.PlanStructure, Street = a.Street, Home = a.House, Korpus = a.Building, Guid = a.Guid
            };
        }
    }
}
