/*
 * Holds one reservation as a flat set of public auto-properties and private fields, with no logic
 * in this declaration, so other code must assign and read every value. Plain values such as codes,
 * dates, counts and amounts sit beside arrays of crTariffDEDGE and crGuestDEDGE records and single
 * crCompanyDEDGE and crTrvAgentDEDGE records. Every property is a bare get/set, so nothing here
 * checks that related values agree, and unset members keep their language defaults.
 */
namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        public string crProfType { get; set; }
        public string crRMode { get; set; }
        public string criHResId { get; set; }
        public string criHRMsgId { get; set; }
        public string crResult { get; set; }
        public string crConString { get; set; }
        public string crPropertyID { get; set; }

        /// <summary>
        /// The line numbers use different widths: crCrsLineNo is long while crPmsLineNo is int, so
        /// copying the CRS value into an int needs an explicit cast.
        /// </summary>
        public int crCrsNo { get; set; }
        public long crCrsLineNo { get; set; }
        public int crPmsNo { get; set; }
        public int crPmsLineNo { get; set; }

        public string crCurrency { get; set; }
        public string crUser { get; set; }

        /// <summary>
        /// Unset dates stay at DateTime.MinValue. crNights is stored on its own and is not derived
        /// from these two dates, so callers must keep all three consistent.
        /// </summary>
        public System.DateTime crArrival { get; set; }
        public System.DateTime crDeparture { get; set; }
        /// <summary>
        /// As short values, nights and rooms can hold at most 32767.
        /// </summary>
        public short crNights { get; set; }
        public short crRooms { get; set; }

        /// <summary>
        /// Occupancy counts are bytes, limited to 0–255. Assigning an int needs a cast, and in an
        /// unchecked context (byte)256 wraps to 0.
        /// </summary>
        public byte crAdults { get; set; }
        public byte crChild1 { get; set; }
        public byte crChild2 { get; set; }
        public byte crChild3 { get; set; }
        public byte crInfant { get; set; }

        public string crRoomType { get; set; }
        public string crRateCode { get; set; }
        public string crRateCodeIND { get; set; }
        public string crPlanCode { get; set; }
        public string crAdditionalDet { get; set; }

        public decimal crTariffAmt { get; set; }
        /// <summary>
        /// These three arrays are null until assigned. Nothing here ties their lengths together, so
        /// code that walks them by one shared index must check each length first.
        /// </summary>
        public decimal[] crTariffAmtArr { get; set; }
        public System.DateTime[] crEffectiveDateArr { get; set; }
        public System.DateTime[] crExpireDateArr { get; set; }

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

        public bool crSharer { get; set; }
        public bool crRateFix { get; set; }

        public string crGroupCode { get; set; }
        public string crCompanyCode { get; set; }
        public string crTrvAgentCode { get; set; }
        public string crSourceCode { get; set; }

        public string crVouchNo { get; set; }
        public string crRefNo { get; set; }
        public string crResInst { get; set; }
        public string crGstSpReq { get; set; }
        public byte crStatus { get; set; }


        /// <summary>
        /// The total is decimal but crTax is double, so combining them needs an explicit conversion
        /// and can lose precision.
        /// </summary>
        public decimal crTotTrf { get; set; }
        public double crTax { get; set; }
        
        public string crIHRateCode { get; set; }
        public string crIHRateNm { get; set; }
        

        /// <summary>
        /// Private, so it can be read and set only from inside clsBookingDEDGE.
        /// </summary>
        private short Gend_Ind;
        
        public string ccArrTm { get; set; }
        public string ccDeptTm { get; set; }

        /// <summary>
        /// The thirty crWebRef properties are separate members rather than an array, so they cannot
        /// be looped over by index. Their declaration order starts at crWebRef2 and has no effect
        /// on access.
        /// </summary>
        public string crWebRef2 { get; set; }
        public string crWebRef3 { get; set; }
        public string crWebRef4 { get; set; }
        public string crWebRef5 { get; set; }
        public string crWebRef1 { get; set; }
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

        public string crUniqueId { get; set; }
        public int crBlockNo { get; set; }
        /// <summary>
        /// Like the stay dates, crTntDate and crDepReqDt default to DateTime.MinValue when not set.
        /// </summary>
        public System.DateTime crTntDate { get; set; }
        public System.DateTime crDepReqDt { get; set; }
        public decimal crDepReqAmt { get; set; }

        public string crPromotion { get; set; }


        /// <summary>
        /// These private working fields are not exposed. Until assigned, the bools are false, the
        /// bytes are 0 and the strings are null.
        /// </summary>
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

        private long SrcId;
        /// <summary>
        /// rDt is null until a DataTable is assigned.
        /// </summary>
        private System.Data.DataTable rDt;
       
        /// <summary>
        /// Both nested arrays are null until set, so code that reads them must check for null
        /// before indexing.
        /// </summary>
        public crTariffDEDGE[] crResTariff { get; set; }
        public crGuestDEDGE[] crResGuest { get; set; }
        public crCompanyDEDGE crResCompany { get; set; }
        public crTrvAgentDEDGE crResTrvAgent { get; set; }
        /// <summary>
        /// These nested records are private with no accessors, so only code inside the class can
        /// set or read them.
        /// </summary>
        private crGroupDEDGE crGroup;
        private crBookerDEDGE crBooker;
        private crRouting1DEDGE[] crResRouting1;
        private crRouting2DEDGE[] crResRouting2;
        private crAutoChargeDEDGE[] crAutoCharge;
        private crPickDropDEDGE crTransport;
    }
}
