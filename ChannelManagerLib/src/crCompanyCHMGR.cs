/*
 * Mirrors crCompany field for field as a distinct struct, so data passes between the two only by
 * copying each string. Unset fields stay null.
 */
namespace ChannelManagerLib
{
    public struct crCompanyCHMGR
    {
        public string cmCode;
        public string cmName;
        public string cmAdd1;
        public string cmAdd2;
        public string cmAdd3;
        public string cmCity;
        public string cmZip;
        public string cmState;
        public string cmCountry;
        public string cmTel1;
        public string cmTel2;
        public string cmFax;
        public string cmMobile;
        public string cmEmail1;
        public string cmEmail2;
        public string cmWeb;
        public string cmContNm;
    }
}
