/*
 * Holds the data of one booking for clsBookingSTH as plain state: a handful of private working
 * fields and a long run of public properties, each backed by its own private field. Every accessor
 * only reads or writes its backing field. Nothing here validates, converts, trims or copies a
 * value, and no property depends on another or on the order of calls. A property that is never set
 * keeps its C# default: null for strings, arrays, lists and object references, zero for numbers,
 * false for bools and DateTime.MinValue for dates. Any rule about which values must agree lives in
 * the code that fills and reads these properties.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Private working fields of the class. Because clsBookingSTH is partial, every part of the
        /// class can see them, and none of the properties in this region reads or writes them.
        /// Until they are assigned, the numeric fields hold 0, the bools hold false, and wsResty
        /// and rDt hold null.
        /// </summary>
        private short Gend_Ind;
        private bool wsPkup;
        private bool wsDrop;
        private byte wsStat;
        private string wsResty;
        /// <summary>
        /// wsAdl through wsTrcnt are bytes, so each holds 0 to 255. Storing an int in one needs an
        /// explicit cast. In an unchecked context, (byte)300 stores 44 and does not throw.
        /// </summary>
        private byte wsAdl;
        private byte wsCh1;
        private byte wsCh2;
        private byte wsCh3;
        private byte wsCh4;
        private byte wsInf;
        private byte wsTrcnt;
        /// <summary>
        /// SrcId is a long with a default of 0, so an id that was never assigned cannot be told
        /// apart from a real id of 0.
        /// </summary>
        private long SrcId;
        /// <summary>
        /// rDt is a DataTable reference that stays null until something assigns it. Code must check
        /// it before touching Rows or Columns, or it gets a NullReferenceException.
        /// </summary>
        private DataTable rDt;

        #region Object Properties
        /// <summary>
        /// Like every property in this region, crProfType is a plain pass-through. The setter
        /// stores the value exactly as given, including null or an empty string, and the getter
        /// returns it unchanged.
        /// </summary>
        private string _crProfType;
        public string crProfType
        {
            get { return _crProfType; }
            set { _crProfType = value; }
        }

        private string _crRMode;
        public string crRMode
        {
            get { return _crRMode; }
            set { _crRMode = value; }
        }

        private string _criHResId;
        public string criHResId
        {
            get { return _criHResId; }
            set { _criHResId = value; }
        }

        private string _crResult;
        public string crResult
        {
            get { return _crResult; }
            set { _crResult = value; }
        }

        /// <summary>
        /// crConString is an ordinary string with a public getter and setter. Whatever is stored
        /// here can be read back by any code that holds the object, and nothing checks its format
        /// when it is set.
        /// </summary>
        private string _crConString;
        public string crConString
        {
            get { return _crConString; }
            set { _crConString = value; }
        }

        private string _crPropertyID;
        public string crPropertyID
        {
            get { return _crPropertyID; }
            set { _crPropertyID = value; }
        }


        /// <summary>
        /// crCrsNo and crCrsLineNo are ints with a default of 0. Nothing here ties a line number to
        /// its parent number or rejects negative values.
        /// </summary>
        private int _crCrsNo;
        public int crCrsNo
        {
            get { return _crCrsNo; }
            set { _crCrsNo = value; }
        }
        /// <summary>
        /// PMSNO and crPmsNo have separate backing fields of different widths, long and int.
        /// Setting one leaves the other unchanged. Copying PMSNO into crPmsNo needs an explicit
        /// cast, and in an unchecked context that cast silently truncates any value above
        /// int.MaxValue.
        /// </summary>
        private long _pmsNo;
        public long PMSNO
        {
            get { return _pmsNo; }
            set { _pmsNo = value; }
        }
        private int _crCrsLineNo;
        public int crCrsLineNo
        {
            get { return _crCrsLineNo; }
            set { _crCrsLineNo = value; }
        }

        private int _crPmsNo;
        public int crPmsNo
        {
            get { return _crPmsNo; }
            set { _crPmsNo = value; }
        }

        private int _crPmsLineNo;
        public int crPmsLineNo
        {
            get { return _crPmsLineNo; }
            set { _crPmsLineNo = value; }
        }

        private string _crCurrency;
        public string crCurrency
        {
            get { return _crCurrency; }
            set { _crCurrency = value; }
        }


        private string _crUser;
        public string crUser
        {
            get { return _crUser; }
            set { _crUser = value; }
        }

        /// <summary>
        /// crArrival and crDeparture are DateTime values that default to DateTime.MinValue. Nothing
        /// here checks that the departure comes after the arrival, or that crNights matches the gap
        /// between them. For example, an arrival and a departure three days apart with crNights
        /// left at 0 are stored without complaint.
        /// </summary>
        private DateTime _crArrival;
        public DateTime crArrival
        {
            get { return _crArrival; }
            set { _crArrival = value; }
        }


        private DateTime _crDeparture;
        public DateTime crDeparture
        {
            get { return _crDeparture; }
            set { _crDeparture = value; }
        }

        /// <summary>
        /// crReConfirmDt is a string, unlike the DateTime properties around it. No parsing happens
        /// here, so any text, including null or a value that is not a date, is stored as it is.
        /// </summary>
        private string _crReConfirmDt;
        public string crReConfirmDt
        {
            get { return _crReConfirmDt; }
            set { _crReConfirmDt = value; }
        }


        /// <summary>
        /// crNights and crRooms are shorts, with a range of -32768 to 32767. Negative values are
        /// accepted because the setter has no checks.
        /// </summary>
        private short _crNights;
        public short crNights
        {
            get { return _crNights; }
            set { _crNights = value; }
        }

        private short _crRooms;
        public short crRooms
        {
            get { return _crRooms; }
            set { _crRooms = value; }
        }

        /// <summary>
        /// crAdults, the child counts and crInfant are bytes, each 0 to 255. In an unchecked
        /// context, (byte)256 stores 0, so an overflowing count turns into zero without an error.
        /// </summary>
        private byte _crAdults;
        public byte crAdults
        {
            get { return _crAdults; }
            set { _crAdults = value; }
        }

        private byte _crChild1;
        public byte crChild1
        {
            get { return _crChild1; }
            set { _crChild1 = value; }
        }

        private byte _crChild2;
        public byte crChild2
        {
            get { return _crChild2; }
            set { _crChild2 = value; }
        }

        private byte _crChild3;
        public byte crChild3
        {
            get { return _crChild3; }
            set { _crChild3 = value; }
        }

        private byte _crInfant;
        public byte crInfant
        {
            get { return _crInfant; }
            set { _crInfant = value; }
        }

        private string _crRoomType;
        public string crRoomType
        {
            get { return _crRoomType; }
            set { _crRoomType = value; }
        }

        private string _crRateCode;
        public string crRateCode
        {
            get { return _crRateCode; }
            set { _crRateCode = value; }
        }

        private string _crRateCodeIND;
        public string crRateCodeIND
        {
            get { return _crRateCodeIND; }
            set { _crRateCodeIND = value; }
        }

        private string _crPlanCode;
        public string crPlanCode
        {
            get { return _crPlanCode; }
            set { _crPlanCode = value; }
        }

        /// <summary>
        /// crTariffAmt is a single decimal kept apart from crTariffAmtArr. Setting one does not
        /// update the other.
        /// </summary>
        private decimal _crTariffAmt;
        public decimal crTariffAmt
        {
            get { return _crTariffAmt; }
            set { _crTariffAmt = value; }
        }


        /// <summary>
        /// The getter returns the same array instance that was set, so changing an element through
        /// the property changes the stored data. Nothing keeps crTariffAmtArr, crEffectiveDateArr
        /// and crExpireDateArr the same length. Code that indexes them together must check each
        /// Length. For example, with three amounts but only two dates, reading index 2 of the date
        /// array throws IndexOutOfRangeException.
        /// </summary>
        private decimal[] _crTariffAmtArr;
        public decimal[] crTariffAmtArr
        {
            get { return _crTariffAmtArr; }
            set { _crTariffAmtArr = value; }
        }

        private DateTime[] _crEffectiveDateArr;
        public DateTime[] crEffectiveDateArr
        {
            get { return _crEffectiveDateArr; }
            set { _crEffectiveDateArr = value; }
        }

        private DateTime[] _crExpireDateArr;
        public DateTime[] crExpireDateArr
        {
            get { return _crExpireDateArr; }
            set { _crExpireDateArr = value; }
        }

        /// <summary>
        /// crDiscPer and crDiscAmt are stored independently. Neither one is derived from the other
        /// or from crTariffAmt, so a caller that sets only one leaves the other at 0.
        /// </summary>
        private decimal _crDiscPer;
        public decimal crDiscPer
        {
            get { return _crDiscPer; }
            set { _crDiscPer = value; }
        }

        private decimal _crDiscAmt;
        public decimal crDiscAmt
        {
            get { return _crDiscAmt; }
            set { _crDiscAmt = value; }
        }

        private string _crDiscRes;
        public string crDiscRes
        {
            get { return _crDiscRes; }
            set { _crDiscRes = value; }
        }

        private string _crDiscType;
        public string crDiscType
        {
            get { return _crDiscType; }
            set { _crDiscType = value; }
        }

        private string _crSegment;
        public string crSegment
        {
            get { return _crSegment; }
            set { _crSegment = value; }
        }

        private string _crBusSource;
        public string crBusSource
        {
            get { return _crBusSource; }
            set { _crBusSource = value; }
        }

        private string _crChannel;
        public string crChannel
        {
            get { return _crChannel; }
            set { _crChannel = value; }
        }

        private string _crGstType;
        public string crGstType
        {
            get { return _crGstType; }
            set { _crGstType = value; }
        }

        private string _crGstStatus;
        public string crGstStatus
        {
            get { return _crGstStatus; }
            set { _crGstStatus = value; }
        }

        private string _crBillInst;
        public string crBillInst
        {
            get { return _crBillInst; }
            set { _crBillInst = value; }
        }

        private string _crPayMode;
        public string crPayMode
        {
            get { return _crPayMode; }
            set { _crPayMode = value; }
        }

        private string _crResMode;
        public string crResMode
        {
            get { return _crResMode; }
            set { _crResMode = value; }
        }

        private string _crSalePers;
        public string crSalePers
        {
            get { return _crSalePers; }
            set { _crSalePers = value; }
        }

        private string _crUpgRmTy;
        public string crUpgRmTy
        {
            get { return _crUpgRmTy; }
            set { _crUpgRmTy = value; }
        }

        private string _crUpgType;
        public string crUpgType
        {
            get { return _crUpgType; }
            set { _crUpgType = value; }
        }

        private string _crUpgReason;
        public string crUpgReason
        {
            get { return _crUpgReason; }
            set { _crUpgReason = value; }
        }

        /// <summary>
        /// crSharer and crRateFix default to false. A value that was never set cannot be told apart
        /// from one that was explicitly set to false.
        /// </summary>
        private bool _crSharer;
        public bool crSharer
        {
            get { return _crSharer; }
            set { _crSharer = value; }
        }

        private bool _crRateFix;
        public bool crRateFix
        {
            get { return _crRateFix; }
            set { _crRateFix = value; }
        }

        private string _crGroupCode;
        public string crGroupCode
        {
            get { return _crGroupCode; }
            set { _crGroupCode = value; }
        }

        private string _crCompanyCode;
        public string crCompanyCode
        {
            get { return _crCompanyCode; }
            set { _crCompanyCode = value; }
        }

        private string _crTrvAgentCode;
        public string crTrvAgentCode
        {
            get { return _crTrvAgentCode; }
            set { _crTrvAgentCode = value; }
        }

        private string _crSourceCode;
        public string crSourceCode
        {
            get { return _crSourceCode; }
            set { _crSourceCode = value; }
        }

        private string _crVouchNo;
        public string crVouchNo
        {
            get { return _crVouchNo; }
            set { _crVouchNo = value; }
        }

        private string _crRefNo;
        public string crRefNo
        {
            get { return _crRefNo; }
            set { _crRefNo = value; }
        }

        private string _crResInst;
        public string crResInst
        {
            get { return _crResInst; }
            set { _crResInst = value; }
        }

        private string _crGstSpReq;
        public string crGstSpReq
        {
            get { return _crGstSpReq; }
            set { _crGstSpReq = value; }
        }

        /// <summary>
        /// crStatus is a byte (0 to 255) and is not linked to wsStat or to the string crReserveSts.
        /// Each of the three holds only what was last assigned to it.
        /// </summary>
        private byte _crStatus;
        public byte crStatus
        {
            get { return _crStatus; }
            set { _crStatus = value; }
        }

        /// <summary>
        /// crTotTrf is not computed from crTariffAmt, the tariff arrays or Tariff. It holds only
        /// whatever value was last assigned to it.
        /// </summary>
        private decimal _crTotTrf;
        public decimal crTotTrf
        {
            get { return _crTotTrf; }
            set { _crTotTrf = value; }
        }

        /// <summary>
        /// crTax is a double while the other amounts are decimal. C# has no implicit conversion
        /// between the two, so combining crTax with crTotTrf needs an explicit cast. A double also
        /// cannot hold some decimal fractions exactly, for example 0.1.
        /// </summary>
        private double _crTax;
        public double crTax
        {
            get { return _crTax; }
            set { _crTax = value; }
        }

        private string _crIHRateCode;
        public string crIHRateCode
        {
            get { return _crIHRateCode; }
            set { _crIHRateCode = value; }
        }

        private string _crIHRateNm;
        public string crIHRateNm
        {
            get { return _crIHRateNm; }
            set { _crIHRateNm = value; }
        }

        /// <summary>
        /// ccArrTm and ccDeptTm are free strings. No time format is enforced, and neither is
        /// combined with crArrival or crDeparture here.
        /// </summary>
        private string _ccArrTm;
        public string ccArrTm
        {
            get { return _ccArrTm; }
            set { _ccArrTm = value; }
        }


        private string _ccDeptTm;
        public string ccDeptTm
        {
            get { return _ccDeptTm; }
            set { _ccDeptTm = value; }
        }

        /// <summary>
        /// crWebRef1 through crWebRef30 are thirty independent string slots, each null until set.
        /// They are declared out of numeric order (crWebRef1 comes after crWebRef5), which has no
        /// effect on how they are accessed.
        /// </summary>
        private string _crWebRef2;
        public string crWebRef2
        {
            get { return _crWebRef2; }
            set { _crWebRef2 = value; }
        }

        private string _crWebRef3;
        public string crWebRef3
        {
            get { return _crWebRef3; }
            set { _crWebRef3 = value; }
        }

        private string _crWebRef4;
        public string crWebRef4
        {
            get { return _crWebRef4; }
            set { _crWebRef4 = value; }
        }

        private string _crWebRef5;
        public string crWebRef5
        {
            get { return _crWebRef5; }
            set { _crWebRef5 = value; }
        }

        private string _crWebRef1;
        public string crWebRef1
        {
            get { return _crWebRef1; }
            set { _crWebRef1 = value; }
        }

        private string _crWebRef6;
        public string crWebRef6
        {
            get { return _crWebRef6; }
            set { _crWebRef6 = value; }
        }

        private string _crWebRef7;
        public string crWebRef7
        {
            get { return _crWebRef7; }
            set { _crWebRef7 = value; }
        }

        private string _crWebRef8;
        public string crWebRef8
        {
            get { return _crWebRef8; }
            set { _crWebRef8 = value; }
        }

        private string _crWebRef9;
        public string crWebRef9
        {
            get { return _crWebRef9; }
            set { _crWebRef9 = value; }
        }

        private string _crWebRef10;
        public string crWebRef10
        {
            get { return _crWebRef10; }
            set { _crWebRef10 = value; }
        }

        private string _crWebRef11;
        public string crWebRef11
        {
            get { return _crWebRef11; }
            set { _crWebRef11 = value; }
        }

        private string _crWebRef12;
        public string crWebRef12
        {
            get { return _crWebRef12; }
            set { _crWebRef12 = value; }
        }

        private string _crWebRef13;
        public string crWebRef13
        {
            get { return _crWebRef13; }
            set { _crWebRef13 = value; }
        }

        private string _crWebRef14;
        public string crWebRef14
        {
            get { return _crWebRef14; }
            set { _crWebRef14 = value; }
        }

        private string _crWebRef15;
        public string crWebRef15
        {
            get { return _crWebRef15; }
            set { _crWebRef15 = value; }
        }

        private string _crWebRef16;
        public string crWebRef16
        {
            get { return _crWebRef16; }
            set { _crWebRef16 = value; }
        }

        private string _crWebRef17;
        public string crWebRef17
        {
            get { return _crWebRef17; }
            set { _crWebRef17 = value; }
        }

        private string _crWebRef18;
        public string crWebRef18
        {
            get { return _crWebRef18; }
            set { _crWebRef18 = value; }
        }

        private string _crWebRef19;
        public string crWebRef19
        {
            get { return _crWebRef19; }
            set { _crWebRef19 = value; }
        }

        private string _crWebRef20;
        public string crWebRef20
        {
            get { return _crWebRef20; }
            set { _crWebRef20 = value; }
        }

        private string _crWebRef21;
        public string crWebRef21
        {
            get { return _crWebRef21; }
            set { _crWebRef21 = value; }
        }

        private string _crWebRef22;
        public string crWebRef22
        {
            get { return _crWebRef22; }
            set { _crWebRef22 = value; }
        }

        private string _crWebRef23;
        public string crWebRef23
        {
            get { return _crWebRef23; }
            set { _crWebRef23 = value; }
        }

        private string _crWebRef24;
        public string crWebRef24
        {
            get { return _crWebRef24; }
            set { _crWebRef24 = value; }
        }

        private string _crWebRef25;
        public string crWebRef25
        {
            get { return _crWebRef25; }
            set { _crWebRef25 = value; }
        }

        private string _crWebRef26;
        public string crWebRef26
        {
            get { return _crWebRef26; }
            set { _crWebRef26 = value; }
        }

        private string _crWebRef27;
        public string crWebRef27
        {
            get { return _crWebRef27; }
            set { _crWebRef27 = value; }
        }

        private string _crWebRef28;
        public string crWebRef28
        {
            get { return _crWebRef28; }
            set { _crWebRef28 = value; }
        }

        private string _crWebRef29;
        public string crWebRef29
        {
            get { return _crWebRef29; }
            set { _crWebRef29 = value; }
        }


        private string _crWebRef30;
        public string crWebRef30
        {
            get { return _crWebRef30; }
            set { _crWebRef30 = value; }
        }

        private string _crReserveSts;
        public string crReserveSts
        {
            get { return _crReserveSts; }
            set { _crReserveSts = value; }
        }

        /// <summary>
        /// crTariffForn is a decimal separate from crTariffAmt. No conversion between the two is
        /// done here, and crCurrency and crCurrencyConverted are never consulted.
        /// </summary>
        private decimal _crTariffForn;
        public decimal crTariffForn
        {
            get { return _crTariffForn; }
            set { _crTariffForn = value; }
        }

        private string _crRoomNo;
        public string crRoomNo
        {
            get { return _crRoomNo; }
            set { _crRoomNo = value; }
        }

        /// <summary>
        /// The this. qualifier in this setter changes nothing. TrvAgentInd is an int that defaults
        /// to 0 and is kept apart from crTrvAgentCode and the TrvAgent object.
        /// </summary>
        private int _trvAgentInd;
        public int TrvAgentInd
        {
            get { return _trvAgentInd; }
            set { this._trvAgentInd = value; }
        }

        private string _crUniqueId;
        public string crUniqueId
        {
            get { return _crUniqueId; }
            set { _crUniqueId = value; }
        }


        private int _crBlockNo;
        public int crBlockNo
        {
            get { return _crBlockNo; }
            set { _crBlockNo = value; }
        }


        /// <summary>
        /// crTntDate and crDepReqDt default to DateTime.MinValue. Code reading them needs that
        /// value, or its own sentinel, to detect a date that was never set.
        /// </summary>
        private DateTime _crTntDate;
        public DateTime crTntDate
        {
            get { return _crTntDate; }
            set { _crTntDate = value; }
        }

        private DateTime _crDepReqDt;
        public DateTime crDepReqDt
        {
            get { return _crDepReqDt; }
            set { _crDepReqDt = value; }
        }

        /// <summary>
        /// crDepReqAmt is a decimal that is not checked against crDepReqDt. An amount with no date,
        /// or a date with a zero amount, is stored as it is.
        /// </summary>
        private decimal _crDepReqAmt;
        public decimal crDepReqAmt
        {
            get { return _crDepReqAmt; }
            set { _crDepReqAmt = value; }

        }

        private string _crRatePackage;
        public string crRatePackage
        {
            get { return _crRatePackage; }
            set { _crRatePackage = value; }
        }

        /// <summary>
        /// The explicit null initializer matches the default for an array field. Callers must
        /// null-check Tariff before reading Length or looping over it, because foreach over a null
        /// array throws NullReferenceException.
        /// </summary>
        private crTariff[] _tariff = null;
        public crTariff[] Tariff
        {
            get { return _tariff; }
            set { _tariff = value; }
        }

        /// <summary>
        /// Guests follows the same rules as Tariff. It is null until assigned, the getter hands out
        /// the stored array itself, and nothing limits its length or checks it against crAdults and
        /// the other guest counts.
        /// </summary>
        private crGuest[] _guests = null;
        public crGuest[] Guests
        {
            get { return _guests; }
            set { _guests = value; }
        }

        /// <summary>
        /// Company, TrvAgent and Group each store whatever instance is assigned, and they are not
        /// linked to crCompanyCode, crTrvAgentCode or crGroupCode.
        /// </summary>
        private crCompany _company;
        public crCompany Company
        {
            get { return _company; }
            set { _company = value; }
        }

        private crTrvAgent _trvAgent;
        public crTrvAgent TrvAgent
        {
            get { return _trvAgent; }
            set { _trvAgent = value; }
        }

        private crGroup _group;
        public crGroup Group
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// Member and Booker share the type crBooker but have separate backing fields. Setting one
        /// does not set the other.
        /// </summary>
        private crBooker _member;
        public crBooker Member
        {
            get { return _member; }
            set { _member = value; }
        }

        private crBooker _booker;
        public crBooker Booker
        {
            get { return _booker; }
            set { _booker = value; }
        }

        private crPackage[] _package = null;
        public crPackage[] Package
        {
            get { return _package; }
            set { _package = value; }
        }

        /// <summary>
        /// The property name routings is lower case, and C# names are case sensitive, so callers
        /// must use it exactly as written. It holds crRouting1 items, while TrvDtl holds crRouting2
        /// items.
        /// </summary>
        private crRouting1[] _routings = null;
        public crRouting1[] routings
        {
            get { return _routings; }
            set { _routings = value; }
        }

        private crRouting2[] _trvDtl = null;
        public crRouting2[] TrvDtl
        {
            get { return _trvDtl; }
            set { _trvDtl = value; }
        }

        /// <summary>
        /// Charge, like the other array properties, is null until assigned and is returned by
        /// reference. Changes made through the returned array change the stored data.
        /// </summary>
        private crAutoCharge[] _charge = null;
        public crAutoCharge[] Charge
        {
            get { return _charge; }
            set { _charge = value; }
        }

        /// <summary>
        /// PkupDrop is a single object reference that is not linked to the wsPkup or wsDrop flags.
        /// Setting either flag does not create or clear it.
        /// </summary>
        private crPickDrop _pkupDrop;
        public crPickDrop PkupDrop
        {
            get { return _pkupDrop; }
            set { _pkupDrop = value; }
        }

        private string _crRatePersonType;
        public string crRatePersonType
        {
            get { return _crRatePersonType; }
            set { _crRatePersonType = value; }
        }

        private string _crRcvBy;
        public string crRcvBy
        {
            get { return _crRcvBy; }
            set { _crRcvBy = value; }
        }

        private string _crReConfirmBy;
        public string crReConfirmBy
        {
            get { return _crReConfirmBy; }
            set { _crReConfirmBy = value; }
        }

        /// <summary>
        /// crNation and crNation2 are separate strings. Neither falls back to the other when it is
        /// null.
        /// </summary>
        private string _crNation;
        public string crNation
        {
            get { return _crNation; }
            set { _crNation = value; }
        }

        private string _crExcInstruct;
        public string crExcInstruct
        {
            get { return _crExcInstruct; }
            set { _crExcInstruct = value; }
        }

        private string _crNation2;
        public string crNation2
        {
            get { return _crNation2; }
            set { _crNation2 = value; }
        }

        private string _crRemark;
        public string crRemark
        {
            get { return _crRemark; }
            set { _crRemark = value; }
        }

        /// <summary>
        /// crTariffFooter1, crTariffFooter2 and crRateRemark are free text, stored without any
        /// length or content checks.
        /// </summary>
        private string _crTariffFooter1;
        public string crTariffFooter1
        {
            get { return _crTariffFooter1; }
            set { _crTariffFooter1 = value; }

        }
        private string _crTariffFooter2;
        public string crTariffFooter2
        {
            get { return _crTariffFooter2; }
            set { _crTariffFooter2 = value; }

        }
        private string _crRateRemark;
        public string crRateRemark
        {
            get { return _crRateRemark; }
            set { _crRateRemark = value; }
        }
        /// <summary>
        /// crUpColl is a bool that defaults to false when it is never assigned.
        /// </summary>
        private bool _crUpColl;
        public bool crUpColl
        {
            get { return _crUpColl; }
            set { _crUpColl = value; }
        }
        /// <summary>
        /// Addon stays null until a list is assigned, so calling Addon.Add on an object that was
        /// never given a list throws NullReferenceException. The getter returns the stored list
        /// itself, so items added through the property change the stored list.
        /// </summary>
        private List<clsAddon> _addon;
        public List<clsAddon> Addon
        {
            get { return _addon; }
            set { _addon = value; }
        }
        /// <summary>
        /// crConfirmNo is a long that defaults to 0 and is independent of crCrsNo, PMSNO and
        /// crUniqueId.
        /// </summary>
        private long _crConfirmNo;
        public long crConfirmNo
        {
            get { return _crConfirmNo; }
            set { _crConfirmNo = value; }
        }
        private string _crPaymentType;
        public string crPaymentType
        {
            get { return _crPaymentType; }
            set { _crPaymentType = value; }
        }

        /// <summary>
        /// crCurrencyConverted is a string with no link to crCurrency. No conversion is done when
        /// either one is set.
        /// </summary>
        private string _crCurrencyConverted;
        public string crCurrencyConverted
        {
            get { return _crCurrencyConverted; }
            set { _crCurrencyConverted = value; }
        }

        private string _crLocal;
        /// <summary>
        /// The expression-bodied accessors of crLocal behave exactly like the block-bodied ones
        /// above: they store and return the string as given.
        /// </summary>
        public string crLocal { get => _crLocal; set => _crLocal = value; }

        #endregion Object Properties
    }
}
