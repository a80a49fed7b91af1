using System;

namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
        /// <summary>
        /// The class is declared partial, so any other declaration of clsBookingSNX in this
        /// assembly can read and write these private fields directly, bypassing the properties
        /// below.
        /// </summary>
        private short Gend_Ind;
        private bool wsPkup;
        private bool wsDrop;
        private byte wsStat;
        private string wsResty;
        /// <summary>
        /// Each occupancy count is a byte, so each holds 0 to 255; a larger value cast into it
        /// wraps rather than failing.
        /// </summary>
        private byte wsAdl, wsCh1, wsCh2, wsCh3, wsCh4, wsInf;
        private byte wsTrcnt, wsEacnt, wsEccnt;
        private string strPmeNo;
        private Int64 SrcId;
        /// <summary>
        /// The field is a reference type and starts as null; nothing in this declaration creates
        /// the table.
        /// </summary>
        private System.Data.DataTable rDt;

        #region Reservation Properties

        /// <summary>
        /// Every property below is a plain get/set pair over its own backing field. No check,
        /// trimming or copying happens on assignment, so whatever a caller stores is what later
        /// readers see, including null.
        /// </summary>
        private Int64 pmEno;
        /// <summary>
        /// The field is a 64-bit integer, unlike the 32-bit crCrsNo and crPmsNo numbers, so it can
        /// carry values outside the int range.
        /// </summary>
        public Int64 wsPmEno
        {
            get { return pmEno; }
            set { pmEno = value; }
        }
        private string hotelCode;
        public string crHotelCode
        {
            get { return hotelCode; }
            set { hotelCode = value; }
        }  //Property Hotel Id Of This Reservation
        private string profType;
        public string crProfType
        {
            get { return profType; }
            set { profType = value; }
        }  //Property profType Need To Send   (A<--AgtDet | S<--SrcDet | B<--BookerDet | P<--PkpDet  | D<--DrpDet )
        private string rMode;
        public string crRMode
        {
            get { return rMode; }
            set { rMode = value; }
        } //Property Reservation Mode  [INS | MOD | CAN|  ]
        private string iHResId;
        public string criHResId
        {
            get { return iHResId; }
            set { iHResId = value; }
        }   //Property Inhouse Reservation Id For iPos
        private string result;
        public string crResult
        {
            get { return result; }
            set { result = value; }
        }   //Property Result Of Process Reservation  [0 | 1 ]
        private string conString;
        public string crConString
        {
            get { return conString; }
            set { conString = value; }
        }  //Property Connection String To Connect Database
        private string propertyID;
        public string crPropertyID
        {
            get { return propertyID; }
            set { propertyID = value; }
        } //Property Short Hotel Id Of This Reservation
        private int crsNo;
        public int crCrsNo
        {
            get { return crsNo; }
            set { crsNo = value; }
        }    //Property Crs Id Of This Reservation
        private int crsLineNo;
        public int crCrsLineNo
        {
            get { return crsLineNo; }
            set { crsLineNo = value; }
        } //Property Crs Line No Of This Reservation
        private int pmsNo;
        public int crPmsNo
        {
            get { return pmsNo; }
            set { pmsNo = value; }
        }    //Property Pms Id Of This Reservation
        private int pmsLineNo;
        public int crPmsLineNo
        {
            get { return pmsLineNo; }
            set { pmsLineNo = value; }
        } //Property Pms Line No Of This Reservation
        private string currency;
        public string crCurrency
        {
            get { return currency; }
            set { currency = value; }
        }  //Property Currency For This Reservation
        private string user;
        public string crUser
        {
            get { return user; }
            set { user = value; }
        } //Property User Id To Operate From CM Site
        private DateTime arrival;
        /// <summary>
        /// The field is a DateTime value type, so it reads as DateTime.MinValue until it is
        /// assigned, never as null. A test for "no arrival given" has to compare against that
        /// default.
        /// </summary>
        public DateTime crArrival
        {
            get { return arrival; }
            set { arrival = value; }
        } //Property Arrival Of This Reservation
        private DateTime departure;
        /// <summary>
        /// The field defaults to DateTime.MinValue like crArrival. Nothing here keeps it after
        /// crArrival or ties it to crNights, so callers must keep the three consistent themselves.
        /// </summary>
        public DateTime crDeparture
        {
            get { return departure; }
            set { departure = value; }
        } //Property Departure Of This Reservation
        private short nights;
        /// <summary>
        /// The field is a short and defaults to 0 until set. It is stored independently of the
        /// arrival and departure dates; for example, arrival on the 10th and departure on the 13th
        /// gives 3 nights only if a caller writes 3.
        /// </summary>
        public short crNights
        {
            get { return nights; }
            set { nights = value; }
        }   //Property Nights Of This Reservation
        private short rooms;
        /// <summary>
        /// The field is a short, so it tops out at 32767 rooms; it stays 0 until assigned.
        /// </summary>
        public short crRooms
        {
            get { return rooms; }
            set { rooms = value; }
        }   //Property No of Rooms Of This Reservation
        private byte adults;
        /// <summary>
        /// A byte, so the adult count ranges from 0 to 255 and starts at 0.
        /// </summary>
        public byte crAdults
        {
            get { return adults; }
            set { adults = value; }
        } //Property No of Adults Of This Reservation
        private byte child1;
        public byte crChild1
        {
            get { return child1; }
            set { child1 = value; }
        } //Property No of Child1 Of This Reservation
        private byte child2;
        public byte crChild2
        {
            get { return child2; }
            set { child2 = value; }
        } //Property No of Child2 Of This Reservation
        private byte child3;
        public byte crChild3
        {
            get { return child3; }
            set { child3 = value; }
        } //Property No of Child3 Of This Reservation
        private byte infant;
        public byte crInfant
        {
            get { return infant; }
            set { infant = value; }
        } //Property No of Infant Of This Reservation
        private string roomType;
        public string crRoomType
        {
            get { return roomType; }
            set { roomType = value; }
        } //Property Room Type Of This Reservation
        private string rateCode;
        public string crRateCode
        {
            get { return rateCode; }
            set { rateCode = value; }
        } //Property Rate Code Of This Reservation
        private string rateCodeIND;
        public string crRateCodeIND
        {
            get { return rateCodeIND; }
            set { rateCodeIND = value; }
        } //Property Rate Code Description Of This Reservation
        private string planCode;
        public string crPlanCode
        {
            get { return planCode; }
            set { planCode = value; }
        } //Property Plan Code Of This Reservation
        private int trvAgentInd;
        /// <summary>
        /// The field is a plain int, so any value can be stored, not just the 0 and 1 named in the
        /// comment; it reads 0 until set.
        /// </summary>
        public int TrvAgentInd
        {
            get { return trvAgentInd; }
            set { trvAgentInd = value; }
        } //Property Weather Booking is System = 0 Or Trad = 1 Of This Reservation
        private decimal tariffAmt;
        /// <summary>
        /// This single decimal amount and crTariffAmtArr are separate fields; setting one never
        /// updates the other.
        /// </summary>
        public decimal crTariffAmt
        {
            get { return tariffAmt; }
            set { tariffAmt = value; }
        } //Property Room Rate Of This Reservation
        private decimal[] tariffAmtArr;
        /// <summary>
        /// The getter returns the stored array itself, not a copy. Changing an element through the
        /// result changes this booking's data, and the field is null until an array is assigned.
        /// </summary>
        public decimal[] crTariffAmtArr
        {
            get { return tariffAmtArr; }
            set { tariffAmtArr = value; }
        } //Property Room Rate Of This Reservation
        private DateTime[] effectiveDateArr;
        /// <summary>
        /// The field is null until assigned. Nothing here keeps its length equal to crTariffAmtArr
        /// or crExpireDateArr, so code that indexes the arrays together must check the lengths
        /// first.
        /// </summary>
        public DateTime[] crEffectiveDateArr
        {
            get { return effectiveDateArr; }
            set { effectiveDateArr = value; }
        } //Property Effective Date Of This Reservation
        private DateTime[] expireDateArr;
        /// <summary>
        /// The field is null until assigned, and its length is not tied to crEffectiveDateArr by
        /// this class.
        /// </summary>
        public DateTime[] crExpireDateArr
        {
            get { return expireDateArr; }
            set { expireDateArr = value; }
        } //Property Expire Date Of This Reservation
        private decimal discPer;
        /// <summary>
        /// The percentage and the amount below are independent fields; nothing here derives one
        /// from the other or stops both from being set.
        /// </summary>
        public decimal crDiscPer
        {
            get { return discPer; }
            set { discPer = value; }
        }  //Property Discount Percentage Of This Reservation
        private decimal discAmt;
        public decimal crDiscAmt
        {
            get { return discAmt; }
            set { discAmt = value; }
        } //Property Discount Amount Of This Reservation
        private string discRes;
        public string crDiscRes
        {
            get { return discRes; }
            set { discRes = value; }
        }   //Property Discount Reason Of This Reservation
        private string discType;
        public string crDiscType
        {
            get { return discType; }
            set { discType = value; }
        }  //Property Discount Type Of This Reservation
        private string segment;
        public string crSegment
        {
            get { return segment; }
            set { segment = value; }
        } //Property Segment Of This Reservation
        private string busSource;
        public string crBusSource
        {
            get { return busSource; }
            set { busSource = value; }
        } //Property Business Source Code Of This Reservation
        private string channel;
        public string crChannel
        {
            get { return channel; }
            set { channel = value; }
        } //Property Market Code Of This Reservation
        private string gstType;
        public string crGstType
        {
            get { return gstType; }
            set { gstType = value; }
        } //Property Guest Type Of This Reservation
        private string gstStatus;
        public string crGstStatus
        {
            get { return gstStatus; }
            set { gstStatus = value; }
        } //Property Guest Status Of This Reservation
        private string billInst;
        public string crBillInst
        {
            get { return billInst; }
            set { billInst = value; }
        } //Property Bill Instruction Of This Reservation
        private string payMode;
        public string crPayMode
        {
            get { return payMode; }
            set { payMode = value; }
        } //Property Pay-Mode Of This Reservation
        private string resMode;
        public string crResMode
        {
            get { return resMode; }
            set { resMode = value; }
        } //Property Reservation Mode Of This Reservation
        private string salePers;
        public string crSalePers
        {
            get { return salePers; }
            set { salePers = value; }
        } //Property Sales Person Of This Reservation
        private string upgRmTy;
        public string crUpgRmTy
        {
            get { return upgRmTy; }
            set { upgRmTy = value; }
        } //Property Upgrade Room Type Of This Reservation
        private string upgType;
        public string crUpgType
        {
            get { return upgType; }
            set { upgType = value; }
        } //Property Upgrade Type Of This Reservation
        private string upgReason;
        public string crUpgReason
        {
            get { return upgReason; }
            set { upgReason = value; }
        } //Property Upgrade Reason Of This Reservation
        private bool sharer;
        /// <summary>
        /// The field defaults to false when never assigned.
        /// </summary>
        public bool crSharer
        {
            get { return sharer; }
            set { sharer = value; }
        } //Property Sharer Of This Reservation
        private bool rateFix;
        /// <summary>
        /// The field defaults to false, so an unset booking reads as not rate-fixed.
        /// </summary>
        public bool crRateFix
        {
            get { return rateFix; }
            set { rateFix = value; }
        } //Property Rate Fix Or Not Of This Reservation
        private string groupCode;
        public string crGroupCode
        {
            get { return groupCode; }
            set { groupCode = value; }
        } //Property Group Code Of This Reservation
        private string companyCode;
        public string crCompanyCode
        {
            get { return companyCode; }
            set { companyCode = value; }
        } //Property Company Code Of This Reservation
        private string trvAgentCode;
        public string crTrvAgentCode
        {
            get { return trvAgentCode; }
            set { trvAgentCode = value; }
        } //Property Travel Agent Code Of This Reservation
        private string sourceCode;
        public string crSourceCode
        {
            get { return sourceCode; }
            set { sourceCode = value; }
        } //Property SourceCode Code Of This Reservation
        private string vouchNo;
        public string crVouchNo
        {
            get { return vouchNo; }
            set { vouchNo = value; }
        } //Property Voucher No Of This Reservation
        private string refNo;
        public string crRefNo
        {
            get { return refNo; }
            set { refNo = value; }
        } //Property Reference No Of This Reservation
        private string resInst;
        public string crResInst
        {
            get { return resInst; }
            set { resInst = value; }
        } //Property Reservation Instruction Of This Reservation
        private string gstSpReq;
        public string crGstSpReq
        {
            get { return gstSpReq; }
            set { gstSpReq = value; }
        } //Property Guest Special Request Of This Reservation
        private byte status;
        public byte crStatus
        {
            get { return status; }
            set { status = value; }
        } //Property Status Of This Reservation
        private decimal totTrf;
        /// <summary>
        /// This total is stored as given and is not computed from crTariffAmt, crNights or
        /// crResTariff.
        /// </summary>
        public decimal crTotTrf
        {
            get { return totTrf; }
            set { totTrf = value; }
        } //Property Total Reservation Tariff Of This Reservation
        private double tax;
        /// <summary>
        /// The tax is a double while the tariff amounts are decimal, so combining them needs an
        /// explicit conversion in C#. Values such as 0.1 are held in binary, not as exact decimal
        /// fractions.
        /// </summary>
        public double crTax
        {
            get { return tax; }
            set { tax = value; }
        } //Property Total Tax Of This Reservation
        private string iHRateCode;
        public string crIHRateCode
        {
            get { return iHRateCode; }
            set { iHRateCode = value; }
        }   //Property Rate Code Of This Reservation After Infohotel Request
        private string iHRateNm;
        public string crIHRateNm
        {
            get { return iHRateNm; }
            set { iHRateNm = value; }
        } //Property Rate Name Of This Reservation After Infohotel Request
        private string arrTm;
        /// <summary>
        /// Arrival and departure times are kept as free strings, separate from the DateTime dates,
        /// so no time format is enforced here.
        /// </summary>
        public string ccArrTm
        {
            get { return arrTm; }
            set { arrTm = value; }
        } //Property Arrival Time Of This Reservation
        private string deptTm;
        public string ccDeptTm
        {
            get { return deptTm; }
            set { deptTm = value; }
        } //Property Departure Time Of This Reservation
        private string webRef2;
        public string crWebRef2
        {
            get { return webRef2; }
            set { webRef2 = value; }
        } //Property Extra booking reference 2
        private string webRef3;
        public string crWebRef3
        {
            get { return webRef3; }
            set { webRef3 = value; }
        } //Property Extra booking reference 3
        private string webRef4;
        public string crWebRef4
        {
            get { return webRef4; }
            set { webRef4 = value; }
        } //Property Extra booking reference 4
        private string webRef5;
        public string crWebRef5
        {
            get { return webRef5; }
            set { webRef5 = value; }
        } //Property Extra booking reference 5
        private string webRef1;
        /// <summary>
        /// Reference 1 is declared after references 2 to 5, but each reference has its own field,
        /// so the declaration order has no effect.
        /// </summary>
        public string crWebRef1
        {
            get { return webRef1; }
            set { webRef1 = value; }
        } //Property Extra booking Reference 1
        private string webRef6;
        public string crWebRef6
        {
            get { return webRef6; }
            set { webRef6 = value; }
        } //Property Extra booking reference 6
        private string webRef7;
        public string crWebRef7
        {
            get { return webRef7; }
            set { webRef7 = value; }
        } //Property Extra booking reference 7
        private string webRef8;
        public string crWebRef8
        {
            get { return webRef8; }
            set { webRef8 = value; }
        } //Property Extra booking reference 8
        private string webRef9;
        public string crWebRef9
        {
            get { return webRef9; }
            set { webRef9 = value; }
        } //Property Extra booking reference 9
        private string webRef10;
        public string crWebRef10
        {
            get { return webRef10; }
            set { webRef10 = value; }
        } //Property Extra booking reference 10
        private string webRef11;
        public string crWebRef11
        {
            get { return webRef11; }
            set { webRef11 = value; }
        } //Property Extra booking reference 11
        private string webRef12;
        public string crWebRef12
        {
            get { return webRef12; }
            set { webRef12 = value; }
        } //Property Extra booking reference 12
        private string webRef13;
        public string crWebRef13
        {
            get { return webRef13; }
            set { webRef13 = value; }
        } //Property Extra booking reference 13
        private string webRef14;
        public string crWebRef14
        {
            get { return webRef14; }
            set { webRef14 = value; }
        } //Property Extra booking reference 14
        private string webRef15;
        public string crWebRef15
        {
            get { return webRef15; }
            set { webRef15 = value; }
        } //Property Extra booking reference 15
        private string webRef16;
        public string crWebRef16
        {
            get { return webRef16; }
            set { webRef16 = value; }
        } //Property Extra booking reference 16
        private string webRef17;
        public string crWebRef17
        {
            get { return webRef17; }
            set { webRef17 = value; }
        } //Property Extra booking reference 17
        private string webRef18;
        public string crWebRef18
        {
            get { return webRef18; }
            set { webRef18 = value; }
        } //Property Extra booking reference 18
        private string webRef19;
        public string crWebRef19
        {
            get { return webRef19; }
            set { webRef19 = value; }
        } //Property Extra booking reference 19
        private string webRef20;
        public string crWebRef20
        {
            get { return webRef20; }
            set { webRef20 = value; }
        } //Property Extra booking reference 20
        private string webRef21;
        public string crWebRef21
        {
            get { return webRef21; }
            set { webRef21 = value; }
        } //Property Extra booking reference 21
        private string webRef22;
        public string crWebRef22
        {
            get { return webRef22; }
            set { webRef22 = value; }
        } //Property Extra booking reference 22
        private string webRef23;
        public string crWebRef23
        {
            get { return webRef23; }
            set { webRef23 = value; }
        } //Property Extra booking reference 23
        private string webRef24;
        public string crWebRef24
        {
            get { return webRef24; }
            set { webRef24 = value; }
        } //Property Extra booking reference 24
        private string webRef25;
        public string crWebRef25
        {
            get { return webRef25; }
            set { webRef25 = value; }
        } //Property Extra booking reference 25
        private string webRef26;
        public string crWebRef26
        {
            get { return webRef26; }
            set { webRef26 = value; }
        } //Property Extra booking reference 26
        private string webRef27;
        public string crWebRef27
        {
            get { return webRef27; }
            set { webRef27 = value; }
        } //Property Extra booking reference 27
        private string webRef28;
        public string crWebRef28
        {
            get { return webRef28; }
            set { webRef28 = value; }
        } //Property Extra booking reference 28
        private string webRef29;
        public string crWebRef29
        {
            get { return webRef29; }
            set { webRef29 = value; }
        } //Property Extra booking reference 29
        private string webRef30;
        public string crWebRef30
        {
            get { return webRef30; }
            set { webRef30 = value; }
        } //Property Extra booking reference 30
        private string uniqueId;
        public string crUniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        } //Property Unique Id Of This Reservation
        private int blockNo;
        public int crBlockNo
        {
            get { return blockNo; }
            set { blockNo = value; }
        } //Property For Block Reservation Block Number Of This Reservation
        private DateTime tntDate;
        /// <summary>
        /// The field defaults to DateTime.MinValue until set.
        /// </summary>
        public DateTime crTntDate
        {
            get { return tntDate; }
            set { tntDate = value; }
        } //Property Tentative Date Of This Reservation
        private DateTime depReqDt;
        /// <summary>
        /// The field defaults to DateTime.MinValue until set, and 0 for the amount below, so an
        /// unset deposit request shows as those defaults rather than as null.
        /// </summary>
        public DateTime crDepReqDt
        {
            get { return depReqDt; }
            set { depReqDt = value; }
        } //Property Deposit Request Date Of This Reservation
        private decimal depReqAmt;
        public decimal crDepReqAmt
        {
            get { return depReqAmt; }
            set { depReqAmt = value; }
        } //Property Deposit Request Amount Of This Reservation
        private string promotion;
        public string crPromotion
        {
            get { return promotion; }
            set { promotion = value; }
        } //Property Promotion Of This Reservation
        private crTariffSNX[] resTariff;
        /// <summary>
        /// The array is returned by reference and starts as null. An empty array and a null one are
        /// different states that callers may need to tell apart.
        /// </summary>
        public crTariffSNX[] crResTariff
        {
            get { return resTariff; }
            set { resTariff = value; }
        }  //Properties For Reservation Tariff Detail Like TariffDate,Amt,Taxable etc.
        private crGuestSNX[] resGuest;
        /// <summary>
        /// The guest array is null until assigned and is handed out by reference, so edits through
        /// the getter change this booking.
        /// </summary>
        public crGuestSNX[] crResGuest
        {
            get { return resGuest; }
            set { resGuest = value; }
        }     //Properties For Reservation Guest Detail Like Title,FName,LName,Gender,Address,Nationality etc.
        private crCompanySNX resCompany;
        /// <summary>
        /// The object is a reference and stays null until assigned. Readers of its members must
        /// check for null first.
        /// </summary>
        public crCompanySNX crResCompany
        {
            get { return resCompany; }
            set { resCompany = value; }
        }   //Properties For Reservation Company Detail Like CompanyCode,ShortName,Name,Title,FName,LName,Address,Phone,Fax,Email,Nationality,TaxNo,Type etc.
        private crTrvAgentSNX resTrvAgent;
        public crTrvAgentSNX crResTrvAgent
        {
            get { return resTrvAgent; }
            set { resTrvAgent = value; }
        }   //Properties For Reservation Travel Agent Detail Like TrvAgentCode,ShortName,Name,Title,FName,LName,Address,Phone,Fax,Email,Nationality,TaxNo,Type etc.
        private crGroupSNX resGroup;
        public crGroupSNX crResGroup
        {
            get { return resGroup; }
            set { resGroup = value; }
        } //Properties For Reservation Group Detail GroupCode,ShortName,Name,Title,FName,LName,Address,Phone,Fax,Email,Nationality,TaxNo,Type etc.
        private crBookerSNX resBooker;
        /// <summary>
        /// The field is null until assigned. It is a different field from the second crBookerSNX
        /// field further down, so setting this property leaves that one unchanged.
        /// </summary>
        public crBookerSNX crResBooker
        {
            get { return resBooker; }
            set { resBooker = value; }
        } //Properties For Reservation Booker Detail Like Booked By,Title,FName,LName,Phone,Email etc.

        #endregion Reservation Properties

        #region Other New Added Fields

        /// <summary>
        /// This second booker field has no property in this declaration and is separate from the
        /// crResBooker field.
        /// </summary>
        private crBookerSNX resBooker1;

        /// <summary>
        /// This array and the routing and charge arrays below start as null and are not exposed by
        /// a property here.
        /// </summary>
        private crPackage[] resPackage;

        private crRouting1[] resRoute1;

        private crRouting2[] resRoute2;

        private crAutoCharge[] resAutoCh;

        /// <summary>
        /// The field stays null until some code in the class assigns it.
        /// </summary>
        private crPickDropSNX resPickDrop;

        #endregion Other New Added Fields

        /// <summary>
        /// This string and the one below start as null and have no property in this declaration.
        /// </summary>
        private string webSource;

        private string webSourceCode;

        #region IDS Reservation Fields
        /// <summary>
        /// The string fields in this region start as null and are not exposed by a property in this
        /// declaration.
        /// </summary>
        private string webRefPMS;

        private string webRefCRS;

        private string webToken;

        private string timeSpan;

        private string portal;

        private string soapUserId;

        private string soapPsw;

        #endregion
    }
}
