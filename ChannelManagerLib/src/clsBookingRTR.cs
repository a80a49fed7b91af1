/*
 * Holds the data of one booking as plain fields: stay dates and counts, room and rate data, tariff
 * amounts and periods, discounts, source and billing codes, thirty web reference strings, linked
 * guest, company, agent, group and package records, and the channel's commission and cancellation
 * figures. Callers fill it through the cr-prefixed properties, each of which reads or writes one
 * field directly with no checks, conversion or side effects. The object therefore holds whatever a
 * caller last assigned, and nothing here works out one value from another. A few fields are
 * protected so that derived classes can use them, and the rest are private to the class.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using CommonFunction;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using LangTransLib;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        #region -- Variable & Properties --
        long pmEno;
        /// <summary>
        /// All these strings start as null, not as empty strings, until something sets them, so
        /// code that joins, trims or compares them must allow for null.
        /// </summary>
        string profType, rMode, iHResId, result, conString, propertyId;
        int crsNo, crsLineNo, pmsNo, pmsLineNo;
        string currency, user;
        /// <summary>
        /// Both start as DateTime.MinValue. Nothing links them to nights, so setting crArrival or
        /// crDeparture leaves crNights unchanged, and a caller that changes the stay has to set all
        /// three itself.
        /// </summary>
        DateTime arrival, departure;
        /// <summary>
        /// The short type caps nights and rooms at 32767. An unchecked cast from a larger int wraps
        /// around without raising an error.
        /// </summary>
        short nights, rooms;
        string roomNo;
        /// <summary>
        /// Guest counts are bytes, so they range from 0 to 255. Assigning an int needs an explicit
        /// cast, and an unchecked cast wraps: (byte)300 gives 44, which is 300 - 256.
        /// </summary>
        byte adults, child1, child2, child3, infant;
        string roomType, rateCode, rateCodeInd, planCode;
        /// <summary>
        /// This single amount sits beside the arrays below, and no setter sums, copies or checks
        /// anything between them.
        /// </summary>
        decimal tariffAmt;
        /// <summary>
        /// The setter stores the caller's array reference, not a copy, so later writes into that
        /// array by the caller also change what this object holds.
        /// </summary>
        decimal[] tariffAmtArr;
        /// <summary>
        /// The date arrays and the amount array are set separately, and nothing checks that their
        /// lengths match. Code that indexes them together must compare their lengths first.
        /// </summary>
        DateTime[] effectiveDateArr, expireDateArr;
        /// <summary>
        /// discPer and discAmt are both stored as given, and neither is worked out from the other
        /// or from tariffAmt.
        /// </summary>
        decimal discPer, discAmt;
        string discRes, discType, segment, busSource, channel, gstType, gstStatus, billInst, payMode, resMode, salePers;
        string upgRmTy, upgType, upgReason;
        /// <summary>
        /// Both flags start as false until a caller sets them.
        /// </summary>
        bool sharer, rateFix;
        string groupCode, companyCode, trvAgentCode, sourceCode, vouchNo, refNo, resInst, gstSpReq;
        /// <summary>
        /// status starts at 0, so an object that never had crStatus set reads as 0, not as an
        /// unknown value.
        /// </summary>
        byte status;
        decimal totTrf;
        /// <summary>
        /// tax is a double while the money fields are decimal, so combining them needs an explicit
        /// conversion such as (decimal)tax. A double also cannot hold every decimal fraction
        /// exactly, for example 0.1.
        /// </summary>
        double tax;
        string gdsCode, hotelCode, iHRateCode, iHRateNm;
        string arrTm, deptTm;
        /// <summary>
        /// The web reference strings are separate fields with one property each, so code that
        /// handles all thirty has to name each one.
        /// </summary>
        string webRef2, webRef3, webRef4, webRef5;
        string webRef1, webRef6, webRef7, webRef8, webRef9, webRef10;
        string webRef11, webRef12, webRef13, webRef14, webRef15, webRef16;
        string webRef17, webRef18, webRef19, webRef20, webRef21, webRef22;
        string webRef23, webRef24, webRef25, webRef26, webRef27, webRef28;
        string webRef29, webRef30;
        string uniqueId;
        int blockNo;
        DateTime tntDate, depReqDt;
        decimal depReqAmt;
        string promotion;
        /// <summary>
        /// These record arrays and objects start as null. Code that loops over crResTariff or
        /// crResGuest must check for null before it reads Length.
        /// </summary>
        crTariff[] resTariff;
        crGuestCHMGR[] resGuest;
        crCompany resCompany;
        crTrvAgent resTrvAgent;
        crGroup resGroup;
        crBooker resBooker1;
        crBooker resBooker2;
        crPackage[] resPackage;
        crRouting1[] resRouting1;
        crRouting2[] resRouting2;
        crAutoCharge[] resAutoCharge;
        crPickDrop resPickDrop;
        string webSource, webSourceCode, webRefPms, webRefCrs, webToken, timeSpan;
        string portal, otaShrtNm, chmgrMode, chmgrResId;
        /// <summary>
        /// chmgrIds starts as null, so it must be given a new List&lt;string&gt; before anything is
        /// added to it.
        /// </summary>
        List<string> chmgrIds;
        string companyId;
        /// <summary>
        /// Unlike the other fields, these are protected, so classes derived from clsBookingRTR can
        /// read and set them directly without any property.
        /// </summary>
        protected short Gend_Ind;
        protected bool wsPkup, wsDrop;
        protected byte wsStat;
        protected string wsResty;
        protected byte wsAdl, wsCh1, wsCh2, wsCh3, wsCh4, wsInf;
        protected byte wsTrcnt, wsEacnt, wsEccnt;
        string strPmeNo;
        long SrcId;
        /// <summary>
        /// rDt is null until it is assigned a DataTable.
        /// </summary>
        DataTable rDt;

        /// <summary>
        /// Each of these properties reads or writes its field directly, with no checks or trimming.
        /// A setter accepts null, empty or out-of-range values, and the getter returns them
        /// unchanged.
        /// </summary>
        public long wsPmEno { get => pmEno; set => pmEno = value; }
        public string crProfType { get => profType; set => profType = value; }
        public string crRMode { get => rMode; set => rMode = value; }
        public string criHResId { get => iHResId; set => iHResId = value; }
        public string crResult { get => result; set => result = value; }
        public string crConString { get => conString; set => conString = value; }
        public string crPropertyID { get => propertyId; set => propertyId = value; }
        public int crCrsNo { get => crsNo; set => crsNo = value; }
        public int crCrsLineNo { get => crsLineNo; set => crsLineNo = value; }
        public int crPmsNo { get => pmsNo; set => pmsNo = value; }
        public int crPmsLineNo { get => pmsLineNo; set => pmsLineNo = value; }
        public string crCurrency { get => currency; set => currency = value; }
        public string crUser { get => user; set => user = value; }
        public DateTime crArrival { get => arrival; set => arrival = value; }
        public DateTime crDeparture { get => departure; set => departure = value; }
        public short crNights { get => nights; set => nights = value; }
        public short crRooms { get => rooms; set => rooms = value; }
        public string crRoomNo { get => roomNo; set => roomNo = value; }
        public byte crAdults { get => adults; set => adults = value; }
        public byte crChild1 { get => child1; set => child1 = value; }
        public byte crChild2 { get => child2; set => child2 = value; }
        public byte crChild3 { get => child3; set => child3 = value; }
        public byte crInfant { get => infant; set => infant = value; }
        public string crRoomType { get => roomType; set => roomType = value; }
        public string crRateCode { get => rateCode; set => rateCode = value; }
        public string crRateCodeIND { get => rateCodeInd; set => rateCodeInd = value; }
        public string crPlanCode { get => planCode; set => planCode = value; }
        public decimal crTariffAmt { get => tariffAmt; set => tariffAmt = value; }
        /// <summary>
        /// The getter returns the stored array itself, so a caller that changes an element changes
        /// this booking's tariff amounts too.
        /// </summary>
        public decimal[] crTariffAmtArr { get => tariffAmtArr; set => tariffAmtArr = value; }
        public DateTime[] crEffectiveDateArr { get => effectiveDateArr; set => effectiveDateArr = value; }
        public DateTime[] crExpireDateArr { get => expireDateArr; set => expireDateArr = value; }
        public decimal crDiscPer { get => discPer; set => discPer = value; }
        public decimal crDiscAmt { get => discAmt; set => discAmt = value; }
        public string crDiscRes { get => discRes; set => discRes = value; }
        public string crDiscType { get => discType; set => discType = value; }
        public string crSegment { get => segment; set => segment = value; }
        public string crBusSource { get => busSource; set => busSource = value; }
        public string crChannel { get => channel; set => channel = value; }
        public string crGstType { get => gstType; set => gstType = value; }
        public string crGstStatus { get => gstStatus; set => gstStatus = value; }
        public string crBillInst { get => billInst; set => billInst = value; }
        public string crPayMode { get => payMode; set => payMode = value; }
        public string crResMode { get => resMode; set => resMode = value; }
        public string crSalePers { get => salePers; set => salePers = value; }
        public string crUpgRmTy { get => upgRmTy; set => upgRmTy = value; }
        public string crUpgType { get => upgType; set => upgType = value; }
        public string crUpgReason { get => upgReason; set => upgReason = value; }
        public bool crSharer { get => sharer; set => sharer = value; }
        public bool crRateFix { get => rateFix; set => rateFix = value; }
        public string crGroupCode { get => groupCode; set => groupCode = value; }
        public string crCompanyCode { get => companyCode; set => companyCode = value; }
        public string crTrvAgentCode { get => trvAgentCode; set => trvAgentCode = value; }
        public string crSourceCode { get => sourceCode; set => sourceCode = value; }
        public string crVouchNo { get => vouchNo; set => vouchNo = value; }
        public string crRefNo { get => refNo; set => refNo = value; }
        public string crResInst { get => resInst; set => resInst = value; }
        public string crGstSpReq { get => gstSpReq; set => gstSpReq = value; }
        public byte crStatus { get => status; set => status = value; }
        public decimal crTotTrf { get => totTrf; set => totTrf = value; }
        public double crTax { get => tax; set => tax = value; }
        public string crGdsCode { get => gdsCode; set => gdsCode = value; }
        public string crHotelCode { get => hotelCode; set => hotelCode = value; }
        public string crIHRateCode { get => iHRateCode; set => iHRateCode = value; }
        public string crIHRateNm { get => iHRateNm; set => iHRateNm = value; }
        public string ccArrTm { get => arrTm; set => arrTm = value; }
        public string ccDeptTm { get => deptTm; set => deptTm = value; }
        public string crWebRef2 { get => webRef2; set => webRef2 = value; }
        public string crWebRef3 { get => webRef3; set => webRef3 = value; }
        public string crWebRef4 { get => webRef4; set => webRef4 = value; }
        public string crWebRef5 { get => webRef5; set => webRef5 = value; }
        public string crWebRef1 { get => webRef1; set => webRef1 = value; }
        public string crWebRef6 { get => webRef6; set => webRef6 = value; }
        public string crWebRef7 { get => webRef7; set => webRef7 = value; }
        public string crWebRef8 { get => webRef8; set => webRef8 = value; }
        public string crWebRef9 { get => webRef9; set => webRef9 = value; }
        public string crWebRef10 { get => webRef10; set => webRef10 = value; }
        public string crWebRef11 { get => webRef11; set => webRef11 = value; }
        public string crWebRef12 { get => webRef12; set => webRef12 = value; }
        public string crWebRef13 { get => webRef13; set => webRef13 = value; }
        public string crWebRef14 { get => webRef14; set => webRef14 = value; }
        public string crWebRef15 { get => webRef15; set => webRef15 = value; }
        public string crWebRef16 { get => webRef16; set => webRef16 = value; }
        public string crWebRef17 { get => webRef17; set => webRef17 = value; }
        public string crWebRef18 { get => webRef18; set => webRef18 = value; }
        public string crWebRef19 { get => webRef19; set => webRef19 = value; }
        public string crWebRef20 { get => webRef20; set => webRef20 = value; }
        public string crWebRef21 { get => webRef21; set => webRef21 = value; }
        public string crWebRef22 { get => webRef22; set => webRef22 = value; }
        public string crWebRef23 { get => webRef23; set => webRef23 = value; }
        public string crWebRef24 { get => webRef24; set => webRef24 = value; }
        public string crWebRef25 { get => webRef25; set => webRef25 = value; }
        public string crWebRef26 { get => webRef26; set => webRef26 = value; }
        public string crWebRef27 { get => webRef27; set => webRef27 = value; }
        public string crWebRef28 { get => webRef28; set => webRef28 = value; }
        public string crWebRef29 { get => webRef29; set => webRef29 = value; }
        public string crWebRef30 { get => webRef30; set => webRef30 = value; }
        public string crUniqueId { get => uniqueId; set => uniqueId = value; }
        public int crBlockNo { get => blockNo; set => blockNo = value; }
        public DateTime crTntDate { get => tntDate; set => tntDate = value; }
        public DateTime crDepReqDt { get => depReqDt; set => depReqDt = value; }
        public decimal crDepReqAmt { get => depReqAmt; set => depReqAmt = value; }
        public string crPromotion { get => promotion; set => promotion = value; }
        /// <summary>
        /// These getters hand back the stored arrays and objects by reference. Changing a returned
        /// crTariff or crGuestCHMGR element changes this booking's data with no setter call.
        /// </summary>
        public crTariff[] crResTariff { get => resTariff; set => resTariff = value; }
        public crGuestCHMGR[] crResGuest { get => resGuest; set => resGuest = value; }
        public crCompany crResCompany { get => resCompany; set => resCompany = value; }
        public crTrvAgent crResTrvAgent { get => resTrvAgent; set => resTrvAgent = value; }
        /// <summary>
        /// The channel's commission, its taxes and the cancellation charges and refund, as the
        /// channel's totals give them (amounts as text, read with Convert.ToDecimal, so unset is 0).
        /// </summary>
        public string crCommissionAmtV2 { get; set; }
        /// <summary>
        /// These string auto-properties start as null. Convert.ToDecimal reads text using the
        /// current culture, so a value such as "1,5" can parse differently on different machines.
        /// Text that is not a number throws FormatException.
        /// </summary>
        public string crCgstAmt { get; set; }
        public string crSgstAmt { get; set; }
        public string crCancelChargeAmt { get; set; }
        public string crFairRefund { get; set; }
        public string crCancelCharCgst { get; set; }
        public string crCancelCharSgst { get; set; }
        public string crCancelTarfCgst { get; set; }
        public string crCancelTarfSgst { get; set; }
        public string crCancelBankChrges { get; set; }
        /// <summary>
        /// Holds a clsCommission object by reference and is null until a caller sets it.
        /// </summary>
        public clsCommission crOTACommission { get; set; }
        #endregion
    }
}
