/*
 * Groups one booker's name, gender, address, phone, fax, email, login and birth-date values as
 * public fields of a struct, so assigning it copies every field.
 */
using System;

namespace ChannelManagerLib
{
    public struct crBooker
    {
        /// <summary>
        /// In a default instance bkCode is 0 and each string field is null.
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
        /// <summary>
        /// Kept as text, so no date format is parsed or checked here.
        /// </summary>
        public string bkDOB;
    }
}
