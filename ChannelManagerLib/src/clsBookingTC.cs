/*
 * Holds the data for one booking: public auto-properties carry its header, stay dates, occupancy,
 * rates, discounts, codes, detail records and thirty web reference slots, while private fields
 * hold working counters, flags, codes and a reference number. Nothing here computes or validates
 * anything, so every member keeps its C# default until something assigns it: null for
 * uninitialised strings, arrays and class-typed members, zero for numbers, false for bools, and
 * DateTime.MinValue for dates. The class is partial, so other declarations of it can add members
 * that read and set these fields.
 */
using System;
using static CommonFunction.clsCommon;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data;
using static System.Configuration.ConfigurationManager;

namespace ChannelManagerLib
{
	public partial class clsBookingTC
	{
		
		/// <summary>
		/// Private working values: the byte counters hold only 0 to 255, and assigning a larger int
		/// needs an explicit cast that, unchecked, wraps around (256 becomes 0).
		/// </summary>
		short Gend_Ind;
		byte wsStat;
		byte wsAdl;
		byte wsCh1;
		byte wsCh2;
		byte wsCh3;
		byte wsCh4;
		byte wsInf;
		byte wsTrcnt;
		byte wsEacnt;
		byte wsEccnt;
		bool wsPkup;
		bool wsDrop;
		string wsResty;
		/// <summary>
		/// The initializer runs on every construction, so rDt starts as an empty, non-null table
		/// with no columns or rows.
		/// </summary>
		DataTable rDt = new DataTable();
		string strPmeNo;
		
		/// <summary>
		/// Plain auto-properties with no checks, so any value, including null or an empty string,
		/// is stored exactly as given.
		/// </summary>
		public string crProfType { get; set; }
		public string crRMode { get; set; }
		public string criHResId { get; set; }
		public string crResult { get; set; }
		public string crConString { get; set; }
		public string crPropertyID { get; set; }
		public int crCrsNo { get; set; }
		public int crCrsLineNo { get; set; }
		public int crPmsNo { get; set; }
		public int crPmsLineNo { get; set; }
		public string crCurrency { get; set; }
		public string crUser { get; set; }
		/// <summary>
		/// crNights is stored separately rather than derived, and nothing here keeps it in line
		/// with the dates; arrival on the 1st with departure on the 4th still leaves crNights at 0
		/// until it is set.
		/// </summary>
		public System.DateTime crArrival { get; set; }
		public System.DateTime crDeparture { get; set; }
		public short crNights { get; set; }
		public short crRooms { get; set; }
		/// <summary>
		/// The guest counts are bytes, so each stays between 0 and 255.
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
		public string crRmBlkNo { get; set; }
		/// <summary>
		/// These amended values are strings, not DateTime, so any date parsing or format checks are
		/// left to whoever reads them.
		/// </summary>
		public string crAmdArrDt { get; set; }
		public string crAmdDepDt { get; set; }
		public string crAmdRmTy { get; set; }
		public decimal crTariffAmt { get; set; }
		public decimal crTaxAmt { get; set; }
		/// <summary>
		/// Three separate arrays with no default, so each is null until assigned, and nothing here
		/// ties their lengths together or ties index i of one to index i of another.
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
		public decimal crTotTrf { get; set; }
		public decimal crCommsAmt { get; set; }
		public string crHotelCode { get; set; }
		public int TrvAgentInd { get; set; }
		public string crWebRef2 { get; set; }
		public string crWebRef3 { get; set; }
		public string crWebRef4 { get; set; }
		public string crWebRef5 { get; set; }
		/// <summary>
		/// crWebRef1 is listed after crWebRef2 to crWebRef5, but the order of declaration has no
		/// effect on how the properties are stored or read.
		/// </summary>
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
		public string crUniqueId { get; set; }
		public int crBlockNo { get; set; }
		public System.DateTime crTntDate { get; set; }
		public System.DateTime crDepReqDt { get; set; }
		public decimal crDepReqAmt { get; set; }
		public string crPromotion { get; set; }
		
		/// <summary>
		/// The booking's child arrays start as null rather than empty arrays, so any code that
		/// reads them must check for null before indexing or looping.
		/// </summary>
		public crTariff[] crResTariff { get; set; } = null;
		public crGuest[] crResGuest { get; set; } = null;
		public crCompany crResCompany { get; set; }
		public crTrvAgent crResTrvAgent { get; set; }
		/// <summary>
		/// These private detail arrays are also null until filled (the single records are structs),
		/// and stay null for a booking that lacks that detail.
		/// </summary>
		crGroup ctlBooker;
		crBooker ctlBookerRefDet;
		crBooker ctlBookerComsDet;
		crPackage[] ctlResPac = null;
		crRouting1[] ctlResRout1 = null;
		crRouting2[] ctlResRout2 = null;
		crAutoCharge[] ctlResAddCharges = null;
		crPickDrop ctlPickDrop; //================COACH TRANSFER
		
		/// <summary>
		/// These start as empty strings instead of null, so string methods and comparisons on them
		/// work before they are assigned.
		/// </summary>
		string ctlSource = "";
		string ctlChannel = "";
		string ctlSegment = "";
		string ctlBillInst = "";
		string ctlResMode = "";
		string ctlPayMode = "";
		string ctlSalePers = "";
		string ctlBooking = "";
		string ctlBookingType = "";
		string ctlGstProf = "";
		
		/// <summary>
		/// intCRefNo starts at zero and strWebServiceUrl starts null until one of them is assigned.
		/// </summary>
		long intCRefNo;
		string strWebServiceUrl;
	}
}
