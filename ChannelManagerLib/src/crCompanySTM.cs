/*
 * Matches crCompanyDEDGE, including cmShrtNm, but is a separate struct type. Moving data between
 * them means copying each string, and unset ones are null.
 */
namespace ChannelManagerLib
{
    public struct crCompanySTM
    {
        public string cmCode;
        public string cmName;
        public string cmShrtNm;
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
