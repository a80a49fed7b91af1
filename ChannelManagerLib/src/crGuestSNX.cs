/*
 * Holds one guest's names, addresses, contacts, family, card, passport, visa and ID data as public
 * struct fields, with a nested crPickDrop. It adds gsCardHolderName and leaves out the gsArbic and
 * gsArabic strings of crGuest.
 */
using System;

namespace ChannelManagerLib
{
    public struct crGuestSNX
    {
        /// <summary>
        /// Defaults to 0, and each string to null, until the struct is filled.
        /// </summary>
        public Int32 gsCode;
        public string gsTitle;
        public string gsSalut;
        public string gsFirstName;
        public string gsMidName;
        public string gsLastName;
        public string gsGender;
        public string gsAdd1Home;
        public string gsAdd2Home;
        public string gsAdd3Home;
        public string gsCityHome;
        public string gsZipHome;
        public string gsCountry;
        public string gsAdd1Off;
        public string gsAdd2Off;
        public string gsAdd3Off;
        public string gsCityOff;
        public string gsZipOff;
        public string gsNation;
        public string gsTelRes;
        public string gsTelOff;
        public string gsMobile;
        public string gsFax;
        public string gsEmail1;
        public string gsEmail2;
        /// <summary>
        /// DateTime fields read DateTime.MinValue when unset, whereas gsDoa, gsSpouceDob and
        /// gsCardExp are strings and read null.
        /// </summary>
        public DateTime gsDob;
        public string gsPob;
        public string gsProfession;
        public string gsLanguage;
        public string gsCompany;
        public string gsDoa;
        public Boolean gsHotelWed;
        public string gsSpouceName;
        public string gsSpouceDob;
        public string gsChild1Name;
        public DateTime gsChild1Dob;
        public string gsChild2Name;
        public DateTime gsChild2Dob;
        public string gsChild3Name;
        public DateTime gsChild3Dob;
        public string gsCardType;
        public string gsCardNo;
        public string gsCardExp;
        public string gsPanNo;
        public string gsPassNo;
        public string gsPassPoi;
        /// <summary>
        /// Absent from crGuest, so it has to be set on its own when copying from one.
        /// </summary>
        public string gsCardHolderName;
        public DateTime gsPassDoi;
        public DateTime gsPassDoe;
        public string gsVisaNo;
        public string gsVisaPoi;
        public DateTime gsVisaDoi;
        public DateTime gsVisaDoe;
        public string gsIdType;
        public string gsIdNo;
        public string gsProf;
        /// <summary>
        /// Nests crPickDrop by value; it copies along with the guest and can be changed in place
        /// only through a guest variable.
        /// </summary>
        public ChannelManagerLib.crPickDrop gsPickDrop;
    }
}
