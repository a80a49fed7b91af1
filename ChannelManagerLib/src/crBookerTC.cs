/*
 * Holds a booker record with the crBooker fields plus four Int32 values and three ID strings. As a
 * struct, assignment copies every field at once.
 */
using System;

namespace ChannelManagerLib
{
    public struct crBookerTC
    {
        public Int32 bkCode;
        /// <summary>
        /// bkUsrType, bkAdult, bkChild and bkMaritSts are plain Int32 fields with no range check;
        /// like bkCode, they are 0 in a default instance.
        /// </summary>
        public Int32 bkUsrType;
        public Int32 bkAdult;
        public Int32 bkChild;
        public Int32 bkMaritSts;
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
        public string bkIdType;
        public string bkIdNo;
        /// <summary>
        /// Like bkDOB, stored as text, so this type neither parses nor checks any date.
        /// </summary>
        public string bkExpDate;
    }
}
