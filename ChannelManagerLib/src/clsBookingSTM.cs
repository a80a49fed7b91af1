/*
 * Holds the data for one booking as a set of public auto-properties, with no logic of its own in
 * this declaration. A caller assigns the scalar values, the rate arrays and the nested tariff,
 * guest, profile, package, routing, charge and pickup objects, and other code then reads them
 * back. No validation or linking happens when a value is assigned, so keeping related values
 * consistent is the caller's job. Reference-type members stay null, and value-type members keep
 * their defaults, until they are set.
 */
using System;
using System.Data;
using ADODB;

namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {
        #region Private Properties
        /// <summary>
        /// Private working fields. The byte fields hold 0 to 255 and start at zero, and wsPkup and
        /// wsDrop start false.
        /// </summary>
        private short Gend_Ind;
        private bool wsPkup;
        private bool wsDrop;
        private byte wsStat;
        private string wsResty;
        private byte wsAdl;
        private byte wsCh1;
        private byte wsCh2;
        private byte wsCh3;
        private byte wsCh4;
        private byte wsInf;
        private byte wsTrcnt;
        private byte wsEacnt;
        private byte wsEccnt;
        private string strPmeNo;
        /// <summary>
        /// Int64 is the same type as long, the type used for crLnkResNo.
        /// </summary>
        private Int64 SrcId;
        /// <summary>
        /// Created when the object is constructed, so each instance starts with its own empty table
        /// and the field is never null for a new object.
        /// </summary>
        private DataTable rDt = new DataTable();
        #endregion

        public string crProfType { get; set; }
        /// <summary>
        /// Click A = Add, BA = Block Add, E = Edit, D = Delete
        /// </summary>
        public string crRMode { get; set; }
        public string criHResId { get; set; }
        public string criHRMsgId { get; set; }
        public string crResult { get; set; }
        /// <summary>
        /// Database Connection String
        /// </summary>
        public string crConString { get; set; }
        public string crPropertyID { get; set; }
        /// <summary>
        /// crCrsNo is an int, while its line number crCrsLineNo is a 64-bit value.
        /// </summary>
        public int crCrsNo { get; set; }
        public Int64 crCrsLineNo { get; set; }
        public int crPmsNo { get; set; }
        public int crPmsLineNo { get; set; }

        public string crCurrency { get; set; }
        public string crUser { get; set; }

        /// <summary>
        /// An unset DateTime keeps default(DateTime), which is DateTime.MinValue, so an unassigned
        /// arrival or departure reads as that value rather than null.
        /// </summary>
        public DateTime crArrival { get; set; }
        public DateTime crDeparture { get; set; }

        /// <summary>
        /// A short holds at most 32767. Nothing here derives it from crArrival and crDeparture, so
        /// arriving on the 1st and leaving on the 4th gives 3 nights only if the caller sets 3.
        /// </summary>
        public short crNights { get; set; }

        public short crRooms { get; set; }
        /// <summary>
        /// The occupant counts are bytes with a range of 0 to 255. In the default unchecked
        /// context, an explicit cast of a larger int wraps, so (byte)256 becomes 0.
        /// </summary>
        public byte crAdults { get; set; }
        public byte crChild1 { get; set; } // Children with Bed Charges
        public byte crChild2 { get; set; } // Children without Bed Charge
        public byte crChild3 { get; set; } // Child 3
        public byte crInfant { get; set; } // Infant

        public string crRoomType { get; set; }
        public string crRateCode { get; set; }
        public string crRateCodeIND { get; set; }
        public string crPlanCode { get; set; }
        public string crAdditionalDet { get; set; }

        /// <summary>
        /// Total Amount for One Night
        /// </summary>
        public decimal crTariffAmt { get; set; }

        /// <summary>
        /// Multiple Tariff Amount when using rate codes
        /// </summary>
        public decimal[] crTariffAmtArr { get; set; }

        /// <summary>
        /// Effective Date Array - used by Rate Codes
        /// </summary>
        public DateTime[] crEffectiveDateArr { get; set; }

        
        /// <summary>
        /// Nothing ties this array's length to crTariffAmtArr or crEffectiveDateArr. All three are
        /// null until assigned, so check both null and length before indexing them together.
        /// </summary>
        public DateTime[] crExpireDateArr { get; set; }

        /// <summary>
        /// The percentage and the amount are independent values. Nothing here chooses which one
        /// applies or keeps them in step.
        /// </summary>
        public decimal crDiscPer { get; set; }
        public decimal crDiscAmt { get; set; }

        
        public string crDiscRes { get; set; }
        public string crDiscType { get; set; }

        public string crSegment { get; set; }
        public string crBusSource { get; set; }
        public string crChannel { get; set; }

        public string crGstType { get; set; }
        public string crGstStatus { get; set; }

        public string crBillInst { get; set; }
        public string crPayMode { get; set; }
        public string crResMode { get; set; }
        public string crSalePers { get; set; }

        public string crUpgRmTy { get; set; }
        public string crUpgType { get; set; }
        public string crUpgReason { get; set; }

        /// <summary>
        /// Sharing Room (Only singular bookings) - always do not charge to room charge
        /// </summary>
        public bool crSharer { get; set; }

        /// <summary>
        /// Discount Fixed - used by Block Bookings
        /// </summary>
        public bool crRateFix { get; set; }

        public string crGroupCode { get; set; }
        public string crCompanyCode { get; set; }
        public string crTrvAgentCode { get; set; }
        public string crSourceCode { get; set; }

        public string crVouchNo { get; set; }
        public string crRefNo { get; set; }
        public string crResInst { get; set; }
        public string crGstSpReq { get; set; }

        /// <summary>
        /// A byte status that reads 0 until assigned.
        /// </summary>
        public byte crStatus { get; set; }

        /// <summary>
        /// Service Charge Total Applicapable - used by Block Bookings
        /// </summary>
        public decimal crTotTrf { get; set; }

        /// <summary>
        /// Total Applicapable - used by Block Bookings
        /// </summary>
        public double crTax { get; set; }

        public string crIHRateCode { get; set; }
        public string crIHRateNm { get; set; }
        public string ccArrTm { get; set; }
        public string ccDeptTm { get; set; }

        // Web Reference Fields
        public string crWebRef2 { get; set; }
        public string crWebRef3 { get; set; }
        public string crWebRef4 { get; set; }
        /// <summary>
        /// Package Code
        /// </summary>
        public string crWebRef5 { get; set; }
        /// <summary>
        /// Reference of the TripAdvisor Reservation
        /// </summary>
        public string crWebRef1 { get; set; }
        /// <summary>
        /// Like the other web reference fields, these are plain strings with no length or format
        /// check, and each is null until set.
        /// </summary>
        public string crWebRef6 { get; set; }
        public string crWebRef7 { get; set; }
        public string crWebRef8 { get; set; }
        public string crWebRef9 { get; set; }
        public string crWebRef10 { get; set; }
        public string crWebRef11 { get; set; }
        public string crWebRef12 { get; set; }
        public string crWebRef13 { get; set; }
        public string crWebRef14 { get; set; }
        public string crWebRef15 { get; set; }
        public string crWebRef16 { get; set; }
        public string crWebRef17 { get; set; }
        public string crWebRef18 { get; set; }
        public string crWebRef19 { get; set; }
        public string crWebRef20 { get; set; }
        public string crWebRef21 { get; set; }
        public string crWebRef22 { get; set; }
        public string crWebRef23 { get; set; }
        public string crWebRef24 { get; set; }
        public string crWebRef25 { get; set; }
        public string crWebRef26 { get; set; }
        public string crWebRef27 { get; set; }
        public string crWebRef28 { get; set; }
        public string crWebRef29 { get; set; }
        public string crWebRef30 { get; set; }

        public string crHotelCode { get; set; }
        /// <summary>
        /// A decimal amount. Unlike crTax, which is a double, it can be combined with the other
        /// decimal amounts without a conversion.
        /// </summary>
        public decimal crTariffForn { get; set; }

        /// <summary>
        /// RES_NO + RES_LINE
        /// </summary>
        public string crUniqueId { get; set; }

        /// <summary>
        /// Unique Block No of Block Bookings
        /// </summary>
        public int crBlockNo { get; set; }

        /// <summary>
        /// Tentative Date
        /// </summary>
        public DateTime crTntDate { get; set; }

        /// <summary>
        /// An unset deposit date reads as DateTime.MinValue and an unset amount reads as 0, so a
        /// zero amount and a missing deposit look the same.
        /// </summary>
        public DateTime crDepReqDt { get; set; }
        public decimal crDepReqAmt { get; set; }
        public string crPromotion { get; set; }

        /// <summary>
        /// Every array and object from here to crPickDrop is null until assigned. The array members
        /// hold many entries, such as tariff rows, guests, packages, routes and charges. Company,
        /// agent, group, guest, booker and pickup each hold a single object. crPrfGuest and
        /// crPrfBooker share one type but are separate properties that can refer to different
        /// objects.
        /// </summary>
        public crTariffSTM[] crResTariff { get; set; }
        public crGuestSTM[] crResGuest { get; set; }
        public crCompanySTM crPrfCompany { get; set; }
        public crTrvAgentSTM crPrfTrvAgent { get; set; }
        public crGroupSTM crPrfGroup { get; set; }
        public crBookerSTM crPrfGuest { get; set; }
        public crBookerSTM crPrfBooker { get; set; }
        public crPackageSTM[] crPkgMast { get; set; }
        public crRouting1STM[] crArrivalRoute { get; set; }
        public crRouting2STM[] crDepartRoute { get; set; }
        public crAutoChargeSTM[] crAutoCharge { get; set; }
        public crPickDropSTM crPickDrop { get; set; }

        public string crHLinkInitCode { get; set; }
        public string crPpCode { get; set; }
        public string crTourCode { get; set; }
        public string crAgCompRef { get; set; }
        public string crResRefer { get; set; }
        public string crChargeSet { get; set; }
        public string crMktCode { get; set; }
        public string crMktSubCode { get; set; }
        public string crCxlRe { get; set; }
        public string crCShNumR { get; set; }
        public int crBlock { get; set; }
        public int crBlockLine { get; set; }
        /// <summary>
        /// A 64-bit value that defaults to 0 when no linked reservation number is set.
        /// </summary>
        public long crLnkResNo { get; set; }
        public string crUniqueId2 { get; set; }
    }
}
