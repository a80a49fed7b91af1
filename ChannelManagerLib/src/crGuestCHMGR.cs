/*
 * Holds one guest profile in its own struct: names, home and office addresses, contacts, family,
 * card, passport, visa and ID data, a nested crPickDropCHMGR, and the gsArbic and gsArabic
 * strings. Unlike crGuest it adds gsCardHolderName. Assignment copies every field, including the
 * nested struct.
 */
using System;

namespace ChannelManagerLib
{
    public struct crGuestCHMGR
    {
        /// <summary>
        /// A default instance holds 0 here and null in each string field.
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
        /// Unset DateTime fields read DateTime.MinValue, while text dates such as gsSpouceDob and
        /// gsCardExp read null.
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
        /// Appears here but not in crGuest, so copying from crGuest leaves it null unless set
        /// separately.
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
        /// Uses crPickDropCHMGR rather than crPickDrop. As distinct struct types, one cannot be
        /// assigned to the other without copying each field.
        /// </summary>
        public ChannelManagerLib.crPickDropCHMGR gsPickDrop;
        /// <summary>
        /// The gsArbic and gsArabic strings are stored as given, with no conversion, and read null
        /// when unset.
        /// </summary>
        public string gsArbicFnm;
        public string gsArbicLnm;
        public string gsArabicAdd1Home;
        public string gsArabicAdd2Home;
        public string gsArabicAdd3Home;
        public string gsArabicCityHome;

    }
}
