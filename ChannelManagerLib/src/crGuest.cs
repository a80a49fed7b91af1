/*
 * Gathers one guest profile as public fields of a struct: names, home and office addresses,
 * contacts, birth and family details, card, passport, visa and ID data, a nested crPickDrop
 * record, and the gsArbic and gsArabic strings. Assigning a crGuest copies every field, including
 * the nested pick-drop values.
 */
using System;

namespace ChannelManagerLib
{
    public struct crGuest
    {
        /// <summary>
        /// gsCode is 0, and each string is null, in a default instance.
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
        /// DateTime fields such as this one read DateTime.MinValue when unset, while gsDoa,
        /// gsSpouceDob and gsCardExp are strings that read null. Callers therefore test the two
        /// kinds of date differently.
        /// </summary>
        public DateTime gsDob;
        public string gsPob;
        public string gsProfession;
        public string gsLanguage;
        public string gsCompany;
        public string gsDoa;
        /// <summary>
        /// A Boolean, so a default instance holds false, which cannot be told apart from an
        /// explicit false.
        /// </summary>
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
        /// Nested by value: copying the guest copies these fields too, and they can be set in place
        /// only when the guest is itself a variable, not a list element or method result.
        /// </summary>
        public crPickDrop gsPickDrop;
        /// <summary>
        /// gsArbicFnm through gsArabicCityHome are plain strings with no encoding or validation
        /// here, and they default to null.
        /// </summary>
        public string gsArbicFnm;
        public string gsArbicLnm;
        public string gsArabicAdd1Home;
        public string gsArabicAdd2Home;
        public string gsArabicAdd3Home;
        public string gsArabicCityHome;
    }
}
