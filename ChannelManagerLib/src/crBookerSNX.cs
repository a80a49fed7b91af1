/*
 * Stores one booker's identity, address, phone, email, login and birth-date values as public
 * fields of a value type with the same layout as crBooker.
 */
using System;

namespace ChannelManagerLib
{
    public struct crBookerSNX
    {
        /// <summary>
        /// Defaults to 0, with each string left null, until a caller fills the struct.
        /// </summary>
        public Int32 bkCode;
        public string bkTitle;
        public string bkSalut;
        public string bkFirstName;
        public string bkMidName;
        public string bkLastName;
        public string bkGender;
        public string bkAdd1;
        public string bkAdd2;
        public string bkAdd3;
        public string bkCity;
        public string bkZip;
        public string bkCountry;
        public string bkTelRes;
        public string bkTelOff;
        public string bkMobile;
        public string bkFax;
        public string bkEmail1;
        public string bkEmail2;
        public string bkUserName;
        public string bkPassword;
        public string bkDOB;
    }
}
