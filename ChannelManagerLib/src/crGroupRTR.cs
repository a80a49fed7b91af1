/*
 * Repeats crGroup's code, name, address, contact, web and contact-name strings as a distinct
 * struct. Conversion is field by field, and unset fields are null.
 */
namespace ChannelManagerLib
{
    public struct crGroupRTR
    {
        public string grCode;
        public string grName;
        public string grAdd1;
        public string grAdd2;
        public string grAdd3;
        public string grCity;
        public string grZip;
        public string grState;
        public string grCountry;
        public string grTel1;
        public string grTel2;
        public string grFax;
        public string grMobile;
        public string grEmail1;
        public string grEmail2;
        public string grWeb;
        public string grContNm;
    }
}
