namespace WpfFormsLib.classes.nabivalka.abn
{
    /// <summary>An address part by part, as the address dialog gives it (FormProcGeneric.setAddressToFields).</summary>
    public class AddrItem
    {
        public string Index { get; set; }
        /// <summary>The code of the subject of the Russian Federation.</summary>
        public string KodReg { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string Home { get; set; }
        public string Korpus { get; set; }
        public string Flat { get; set; }
    }
}
