/*
 * Holds the data for one channel-manager reservation: guest, tariff, company, agent, group,
 * booker, package, routing and add-ons. Callers set this data through public properties, and a
 * large set of instance fields hold working values while the booking is processed. The helper
 * methods look up per-channel, per-hotel settings and existing reservations by building SQL text.
 * Every value they insert goes through fnSqlText first. Most helpers run on a SqlCommand the
 * caller passes in, so the caller owns its connection and any transaction, and each helper
 * overwrites that command's CommandText. crGetReserveNo and fnGetTaxBreakInd instead use the
 * shared objDb utility. An instance keeps state between calls because crSql and the working fields
 * are instance members.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EncryptDecypt;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        #region Variables Defenition
        /// <summary>
        /// Each public property here is a plain get/set over the underscore-prefixed field declared
        /// below the list, with no validation. Array and list values are held by reference, so a
        /// caller that changes an assigned crTariff[], crGuest[] or List&lt;clsAddon&gt; afterwards
        /// changes what this object sees.
        /// </summary>
        public string crPromotion { get { return _crPromotion; } set { _crPromotion = value; } }
        public crTariff[] crResTariff { get { return _crResTariff; } set { _crResTariff = value; } }
        public crGuest[] crResGuest { get { return _crResGuest; } set { _crResGuest = value; } }
        public crCompany crResCompany { get { return _crResCompany; } set { _crResCompany = value; } }
        public crTrvAgent crResTrvAgent { get { return _crResTrvAgent; } set { _crResTrvAgent = value; } }
        public crGroup crResGroup { get { return _crResGroup; } set { _crResGroup = value; } }
        public crBooker crResBooker { get { return _crResBooker; } set { _crResBooker = value; } }
        /// <summary>
        /// This is a second property of type crBooker, separate from crResBooker and backed by its
        /// own field _crResBooker1. Assigning one does not affect the other.
        /// </summary>
        public crBooker crResBooker1 { get { return _crResBooker1; } set { _crResBooker1 = value; } }
        public crPackage[] crResPackage { get { return _crResPackage; } set { _crResPackage = value; } }
        public crRouting1[] crResRoute1 { get { return _crResRoute1; } set { _crResRoute1 = value; } }
        public crRouting2[] crResRoute2 { get { return _crResRoute2; } set { _crResRoute2 = value; } }
        public crAutoCharge[] crResAutoCh { get { return _crResAutoCh; } set { _crResAutoCh = value; } }
        public crPickDrop crResPickDrop { get { return _crResPickDrop; } set { _crResPickDrop = value; } }
        public string crWebSource { get { return _crWebSource; } set { _crWebSource = value; } }
        public string crWebSourceCode { get { return _crWebSourceCode; } set { _crWebSourceCode = value; } }
        public string crWebRefPMS { get { return _crWebRefPMS; } set { _crWebRefPMS = value; } }
        public string crWebRefCRS { get { return _crWebRefCRS; } set { _crWebRefCRS = value; } }
        public string crWebToken { get { return _crWebToken; } set { _crWebToken = value; } }
        public string crTimeSpan { get { return _crTimeSpan; } set { _crTimeSpan = value; } }
        public string crPortal { get { return _crPortal; } set { _crPortal = value; } }
        public string crBkLocOffline { get { return _crBkLocOffline; } set { _crBkLocOffline = value; } }
        public string crBkXmlUtc { get { return _crBkXmlUtc; } set { _crBkXmlUtc = value; } }
        public string crHotelCode { get { return _crHotelCode; } set { _crHotelCode = value; } }
        /// <summary>
        /// This is a plain flag with a default of false. Nothing in these setters derives it from
        /// fnCheckNewFromModifyXml, so a caller must copy that result here if it is wanted.
        /// </summary>
        public bool isAllowtoCreateNewFromModifyxml { get { return _isAllowtoCreateNewFromModifyxml; } set { _isAllowtoCreateNewFromModifyxml = value; } }
        public List<clsAddon> crAddOnItems { get { return _crAddOnItems; } set { _crAddOnItems = value; } }
        public long wsPmEno { get { return _wsPmEno; } set { _wsPmEno = value; } }
        public string crChmgrMode { get { return _crChmgrMode; } set { _crChmgrMode = value; } }
        public string crChmgrResId { get { return _crChmgrResId; } set { _crChmgrResId = value; } }
        public string crCompanyID { get { return _crCompanyID; } set { _crCompanyID = value; } }
        private string _crPromotion;
        private crTariff[] _crResTariff;
        private crGuest[] _crResGuest;
        private crCompany _crResCompany;
        private crTrvAgent _crResTrvAgent;
        private crGroup _crResGroup;
        private crBooker _crResBooker;
        private crBooker _crResBooker1;
        private crPackage[] _crResPackage;
        private crRouting1[] _crResRoute1;
        private crRouting2[] _crResRoute2;
        private crAutoCharge[] _crResAutoCh;
        private crPickDrop _crResPickDrop;
        private string _crWebSource;
        private string _crWebSourceCode;
        private string _crWebRefPMS;
        private string _crWebRefCRS;
        private string _crWebToken;
        private string _crTimeSpan;
        private string _crPortal;
        private string _crBkLocOffline;
        private string _crBkXmlUtc;
        private string _crHotelCode;
        private bool _isAllowtoCreateNewFromModifyxml;
        private List<clsAddon> _crAddOnItems;
        private long _wsPmEno;
        private string _crChmgrMode;
        private string _crChmgrResId;
        private string _crCompanyID;
       
        /// <summary>
        /// BlockType starts at 0, IsTrfYrAppl at true and IsDBool at false. Code that reads them
        /// before any assignment sees these defaults.
        /// </summary>
        private int BlockType = 0;
        private bool IsTrfYrAppl = true;
        private bool IsDBool = false;
        string vGstNm = string.Empty;
        /// <summary>
        /// The Old* values start empty or zero, so comparisons against them before they are loaded
        /// see empty strings and a room count of 0.
        /// </summary>
        string OldBlockSno = "";
        string OldArrTime = "";
        string OldDeptTime = "";
        string OldRmTypeID = "";
        string OldGuestPartyName = "";
        int OldNoOfRooms = 0;
        bool isRoomReAllocate = false;
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, so these two dates stay at that minimum until
        /// they are assigned.
        /// </summary>
        DateTime dtOldArrDt = new DateTime();
        DateTime dtOldDeptDt = new DateTime();
        int cnt = 0;
        /// <summary>
        /// LogErr starts as an empty string rather than null, so it can be appended to or compared
        /// without a null check.
        /// </summary>
        private string LogErr = string.Empty;
        string wsReqFrom = string.Empty;
        string wsGuestSta = string.Empty; 
        string wschannel = string.Empty;     
        string wsvoucherNo = string.Empty;
        string wsRefNo = string.Empty;
        string wsProm = string.Empty;
        short wsRtFix = 0;
        string wsResMode = string.Empty;
        string wsCrEno = string.Empty;
        string wsCurid = string.Empty;
        string CRSUserID = string.Empty;
        /// <summary>
        /// sLanguage defaults to "E" until something overrides it.
        /// </summary>
        string sLanguage = "E";
        decimal wsConvr = 0;
        string wsCrLid = string.Empty;
        string wsCrLnm = string.Empty;
        string wsCrcdt = string.Empty;
        string wsCrcby = string.Empty;
        string wsCrudt = string.Empty;
        string wsPlnid = string.Empty;
        string wsRemr1 = string.Empty;
        string wsRemr2 = string.Empty;
        string wsRemr3 = string.Empty;
        string wsCheckin = string.Empty;
        string wsFoIns = string.Empty;
        string wsVstSts = string.Empty;
        string wsPaymd = string.Empty;
        string wsCcid = string.Empty;
        string wsCcnm = string.Empty;
        string wsCcno = string.Empty;
        string wsCcedt = string.Empty;
        string wsBsrc = string.Empty;
        string wsMksgt = string.Empty;
        string wsGTy = string.Empty;
        string wsBinst = string.Empty;
        string wsGrp = string.Empty;
        string wsSalp = string.Empty;
        string wsCid = string.Empty;
        string strComPmsId = string.Empty;
        string wsCnm = string.Empty;
        string wsCa1 = string.Empty;
        string wsCa2 = string.Empty;
        string wsCa3 = string.Empty;
        string wsCcity = string.Empty;
        string wsCzip = string.Empty;
        string wsCtel1 = string.Empty;
        string strTravCrsId = string.Empty;
        string strTravPmsId = string.Empty;
        string strTravIndId = string.Empty;
        string strTravNm = string.Empty;
        string strTravA1 = string.Empty;
        string strTravA2 = string.Empty;
        string strTravA3 = string.Empty;
        string strTravCity = string.Empty;
        string strTravZip = string.Empty;
        string strTravCountry = string.Empty;
        string strTravTel1 = string.Empty;
        string strTravTel2 = string.Empty;
        string strTravMobile = string.Empty;
        string strTravFax = string.Empty;
        string strTravEmail = string.Empty;
        string strGroupId = string.Empty;
        string strGroupNm = string.Empty;
        string strGroupTyId = string.Empty;
        string strGroupPartyId = string.Empty;
        string strGroupPartyNm = string.Empty;
        string strGroupA1 = string.Empty;
        string strGroupA2 = string.Empty;
        string strGroupA3 = string.Empty;
        string strGroupCity = string.Empty;
        string strGroupZip = string.Empty;
        string strGroupPhone = string.Empty;
        string strGroupMobile = string.Empty;
        string strGroupEmail = string.Empty;
        string strGroupCPerson = string.Empty;
        string strGroupApp = string.Empty;
        string strBkGend = string.Empty;
        string strBkCrsId = string.Empty;
        string strBkPmsId = string.Empty;
        string strBkTitle = string.Empty;
        string wsBfnm = string.Empty;
        string wsBlnm = string.Empty;
        string wsBa1 = string.Empty;
        string wsBa2 = string.Empty;
        string wsBa3 = string.Empty;
        string wsBcity = string.Empty;
        string wsBzip = string.Empty;
        string wsBcntr = string.Empty;
        string wsBrtel = string.Empty;
        string wsBotel = string.Empty;
        string wsBmob = string.Empty;
        string wsBfax = string.Empty;
        string wsBeml = string.Empty;
        string wsBCmId = string.Empty;
        string wsBCId = string.Empty;
        string wsBTId = string.Empty;
        string SQL = string.Empty;
        string BaseCurId = "";
        byte JJ_IND = 0;
        byte K2_IND = 0;
        byte J2_IND = 0;
        byte W3_IND = 0;
        byte J1_IND = 0;
        byte AutoChrgApplInd = 0;
        int AutoChrgIndIntfc = 0;
        string eStr = string.Empty;
        private string wsPsNar = "";
        private string wsVisitPurpose = "";
        private string wsLoyalty = "";
        private string wsGreenTax = "";
        private string wsSharer = "";
        private string wsGTax = "";
        private string wsPBillNo = "";
        private string wsUPLN = "";
        private string wsAt1Dt = "";
        private string wsED = "";
        private string wsRTCLS = "";
        private int TARFIXIND = 0;
        private int TrvAgentInsertInd = 0;
        private int TravelAgent = 0;
        private int DefaultNameInd = 0;
        private bool wsPkChrg = false;
        private bool wsDpChrg = false;
        /// <summary>
        /// wsReqTy starts at 1, unlike the neighbouring numeric fields, which start at 0.
        /// </summary>
        private short wsReqTy = 1;
        private decimal wsCrDR_A = 0;
        private string wsCrDR_D = string.Empty;
        private int wsDisFood = 0;
        private int wsRes_Ty = 0;
        private string wsReInstB_Dt = string.Empty;
        private string wsReInst_Rson = string.Empty;
        private int wsRmChInd = 0;
        private int wsK_Ind = 0;
        private int wsGr_Ldr = 0;
        private int wsRmBlk_Amd = 0;
        private string wsFlxiRmTy = string.Empty;
        private int wsOvrBlkBk = 0;
        private int wsBlkAdj = 0;
        private int wsC5Id = 0;
        private string wsCmpl_Rem = string.Empty;
        private long wsPmrno = 0;
        private string wsAdt = string.Empty;
        private string wsAtm = string.Empty;
        private string wsAfl = string.Empty;
        private string wsDdt = string.Empty;
        private string wsDtm = string.Empty;
        private string wsDfl = string.Empty;
        private string wsRmty = string.Empty;
        private string wsRms = string.Empty;
        private string wsRtty = string.Empty;
        private string wsUpRms = string.Empty;
        private string wsUpResTy = string.Empty;
        private string wsUpRes = string.Empty;
        private decimal wsTramt = 0;
        /// <summary>
        /// The _f-suffixed doubles and the unsuffixed doubles below are separate fields with the
        /// same stems, all starting at 0. Assigning one set does not update the other.
        /// </summary>
        private double wsTramt_f = 0;
        private double wsEaamt_f = 0;
        private double wsEcam1_f = 0;
        private double wsEcam2_f = 0;
        private double wsEcam3_f = 0;
        private double wsPlnAmt_f = 0;
        private double wsPcam1_f = 0;
        private double wsPcam2_f = 0;
        private double wsPcam3_f = 0;
        private double wsEaamt = 0;
        private double wsEcam1 = 0;
        private double wsEcam2 = 0;
        private double wsEcam3 = 0;
        private double wsPlnAmt = 0;
        private double wsPcam1 = 0;
        private double wsPcam2 = 0;
        private double wsPcam3 = 0;
        private float wsTrdp = 0;
        private float wsTrda = 0;
        private float wsTrdaF = 0;
        private string wsTrdn = string.Empty;
        private string wsTrdty = string.Empty;
        private string wsGgend = string.Empty;
        private long wsPGid = 0;
        private long wsCGid = 0;
        private string wsStrCGid = "";
        private string wsGtit = string.Empty;
        private string wsGfnm = string.Empty;
        private string wsGlnm = string.Empty;
        private string wsGa1 = string.Empty;
        private string wsGa2 = string.Empty;
        private string wsGa3 = string.Empty;
        private string wsGcity = string.Empty;
        private string wsGzip = string.Empty;
        private string wsGcntr = string.Empty;
        private string wsGWa1 = string.Empty;
        private string wsGWa2 = string.Empty;
        private string wsGWa3 = string.Empty;
        private string wsGWcity = string.Empty;
        private string wsGWzip = string.Empty;
        private string wsGWcntr = string.Empty;
        private string wsGNat = string.Empty;
        private string wsGrtel = "";
        private string wsGotel = string.Empty;
        private string wsGmob = "";
        private string wsGfax = string.Empty;
        private string wsGeml = string.Empty;
        private string wsGeml2 = string.Empty;
        private string wsDob = string.Empty;
        private string wsGstCmp = string.Empty;
        private string wsDocTy = string.Empty;
        private string wsDocNo = string.Empty;
        private string wsProf = string.Empty;
        private string wsPOBirth = string.Empty;
        private string wsWedAtHtl = string.Empty;
        private string wsDOAnniv = string.Empty;
        private string wsSpName = string.Empty;
        private string wsSpDOB = string.Empty;
        private string wsPob = string.Empty;
        private string wsGstUdt = string.Empty;
        private string wsGUpdt = string.Empty;
        private float wsCrcno = 0;
        private string wsCres = string.Empty;
        private string wsCreq = string.Empty;
        private string wsCdt = string.Empty;
        private string wsCby = string.Empty;
        private float wsPmcno = 0;
        private string wsTDate = string.Empty;
        private string wsTRtty = string.Empty;
        private double wsCTTa1 = 0;
        private double wsCTTa2 = 0;
        private double wsCTTa3 = 0;
        private double wsCTTa4 = 0;
        private double wsCTEcAmt1 = 0;
        private double wsCTEcAmt2 = 0;
        private double wsCTEcAmt3 = 0;
        private double wsCTEaAmt = 0;
        /// <summary>
        /// wsCTRtTyn, wsETECmpId and wsETETrvId start as null, not string.Empty. Code that calls
        /// string methods on them must assign them first.
        /// </summary>
        private string wsCTRtTyn = null;
        private double wsTrfDPER = 0;
        private double wsTrfDAMT = 0;
        private string wsETECmpId = null;
        private string wsETETrvId = null;
        private double wsETEaAmt = 0;
        private double wsETEcAmt1 = 0;
        private double wsETEcAmt2 = 0;
        private double wsETEcAmt3 = 0;
        private int wsRS_IND = 0;
        private string wsTERmTy = "";
        private string wsTrfDTY = string.Empty;
        private string wsTrfDRES = string.Empty;
        private string updres = string.Empty;
        private long VBLKNO = 0;
        private int vUsrBlkPrv = 0;
        string wsSourceID = string.Empty;
        string wsR_I = string.Empty;
        string wsO_I = string.Empty;
        string wsS_DTa = string.Empty;
        string wsE_DTa = string.Empty;
        double wsC_A = 0;
        string wsC_NRa = string.Empty;
        string wsC_BYa = string.Empty;
        string wsC_DTa = string.Empty;
        string wsU_BYa = string.Empty;
        string wsCUR_I = string.Empty;
        int wsA_INDa = 0;
        int wsB_INDa = 0;
        int wsC_IND = 0;
        int wsCHR_R = 0;
        int wsQ_T = 0;
        string wsC_ID = string.Empty;
        string wsUnit = string.Empty; 
        /// <summary>
        /// Each Amd-suffixed field mirrors an unsuffixed field above with the same stem. The two
        /// sets are independent storage.
        /// </summary>
        int wsS_NAmd = 0;
        string wsSeqAmd = string.Empty;
        string wsR_IAmd = string.Empty;
        string wsO_IAmd = string.Empty;
        int wsS_INDAmd = 0;
        string wsS_DTaAmd = string.Empty;
        string wsE_DTaAmd = string.Empty;
        double wsC_AAmd = 0;
        string wsC_NRaAmd = string.Empty;
        string wsC_BYaAmd = string.Empty;
        string wsC_DTaAmd = string.Empty;
        string wsU_BYaAmd = string.Empty;
        string wsU_DTaAmd = string.Empty;
        string wsCUR_IAmd = string.Empty;
        int wsA_INDaAmd = 0;
        int wsB_INDaAmd = 0;
        int wsC_INDAmd = 0;
        int wsCHR_RAmd = 0;
        int wsQ_TAmd = 0;
        string wsC_IDAmd = string.Empty;
        string wsUnitAmd = string.Empty;
        //
        //Selecting Rate Tables Foreign Currency & Amendment Foreign Currency
        //
        string wsSNO = string.Empty;
        string wsPID = string.Empty;
        int wsSRNO = 0;
        string wsSDT = string.Empty;
        string wsEDT = string.Empty;    
        int wsRIND = 0;
        string wsRCD = string.Empty;    
        int wsPIND = 0;
        string wsCUR = string.Empty;    
        int wsQTY = 0;  
        string wsITID = string.Empty;
        string wsITNM = string.Empty;    
        double wsRTA = 0;
        double wsRTC1 = 0;
        double wsRTC2 = 0;
        double wsRTC3 = 0;
        double wsRTRM = 0;
        int wsCHD = 0;
        int wsBIND = 0;
        int wsCIND = 0;
        int wsDIND = 0;
        int wsEIND = 0;
        int wsFIND = 0;
        string wsCHTY = string.Empty;
        string wsRVOT = string.Empty;
        string wsRVID= string.Empty;
        string wsHIND = string.Empty;          
        int wsGIND = 0;
        string wsPNM = string.Empty;
        /// <summary>
        /// Like the block above, each Amd-suffixed field mirrors an unsuffixed rate field with the
        /// same stem, and the two sets are kept separately.
        /// </summary>
        string wsSNOAmd = string.Empty;
        string wsSEQNOAmd = string.Empty;    
        string wsPIDAmd = string.Empty;
        int wsSRNOAmd = 0;
        string wsSDTAmd = string.Empty;
        string wsEDTAmd = string.Empty;  
        int wsRINDAmd = 0;
        string wsRCDAmd = string.Empty;    
        int wsPINDAmd= 0;
        string wsCURAmd = string.Empty;    
        int wsQTYAmd = 0;  
        string wsITIDAmd= string.Empty;
        string wsITNMAmd= string.Empty;    
        double wsRTAAmd= 0;
        double wsRTC1Amd= 0;
        double wsRTC2Amd= 0;
        double wsRTC3Amd= 0;
        double wsRTRMAmd= 0;
        int wsCHDAmd= 0;
        int wsBINDAmd= 0;
        int wsCINDAmd= 0;
        int wsDINDAmd= 0;
        int wsEINDAmd= 0;
        int wsFINDAmd= 0;
        string wsCHTYAmd= string.Empty;
        string wsRVOTAmd= string.Empty;
        string wsRVIDAmd= string.Empty;
        string wsHINDAmd= string.Empty;
        int wsGINDAmd= 0;
        string wsPNMAmd= string.Empty;
        string wsRNOAmd = string.Empty;
        /// <summary>
        /// strNullVal holds the four-letter literal text NULL, not a C# null, so it can be placed
        /// into built SQL text as a keyword.
        /// </summary>
        string strNullVal = "NULL";
        //
        //Selecting Guest Statistics
        //
        int wsBS = 0;
        string wsG_TY = string.Empty;
        int wsG_SNO = 0;
        int wsG_SEQNO = 0;
        string wsP_ID = string.Empty;
        string wsG_NM = string.Empty;
        string wsG_ADD1 = string.Empty;
        string wsG_ADD2 = string.Empty;
        string wsG_ADD3 = string.Empty;
        long wsT_REG_NO = 0;
        string wsT_ROOM_NO = string.Empty;
        string wsSETL_ID = string.Empty;
        string wsC_BY = string.Empty;
        string wsC_DT = string.Empty;
        string wsUPDATE_BY = string.Empty;
        string wsUPDATE_DT = string.Empty;
        long wsG_ID = 0;
        int wsH_IND = 0;
        int wsI_IND = 0;
        string wsJ_IND = string.Empty;
        string wsK_NM = string.Empty;
        string wsL_ID = string.Empty;
        string wsM_ID = string.Empty;
        int wsN_NO = 0;
        string wsRm_Ex = string.Empty;
        string wsRm_No = string.Empty;
        string wgRm_Ex = string.Empty;
        int wsInf_Ind = 0;
        int wsS_NO = 0;
        string wsU_DT = string.Empty;
        int wsE_ST = 0;
        string wsS_DT = string.Empty;
        string wsE_DT = string.Empty;
        string wsR_ID = string.Empty;
        string wsG_IDR = string.Empty;
        string wsSP_ID = string.Empty;
        int wsAS_S = 0;
        string wsAS_R = string.Empty;
        int wsAS_E1 = 0;
        int wsAS_E2 = 0;
        int wsAS_T = 0;
        int wsP_R = 0;
        string wsU_BY = string.Empty;
        int wsA_IND = 0;
        int wsB_IND = 0;
        string wsC_NR = string.Empty;
        int wsD_SN = 0;
        private string wsAS_S2 = ""; 
        private string wsSP_TX = ""; 
        int wsP_IND = 0;
        int wsD_IND = 0;
        string wsA_DT = string.Empty;
        string wsD_DT = string.Empty;
        string wsA_FL = string.Empty;
        string wsD_FL = string.Empty;
        string wsPT_TY = string.Empty;
        string wsDT_TY = string.Empty;
        string wsP_DR = string.Empty;
        string wsD_DR = string.Empty;
        string wsA_Amt = string.Empty;
        string wsD_Amt = string.Empty;
        string wsG_Sal = string.Empty;
        string e4_ind = string.Empty;
        string wsPPNo = string.Empty;
        string wsPPIPlace = string.Empty;
        string wsPPISDt = string.Empty;
        string wsPPEDt = string.Empty;
        string wsCctype = string.Empty;
        string wsCcnum = string.Empty;
        string wsCcexp = string.Empty;
        string wsCldNm1 = string.Empty;
        string wsCldDob1 = string.Empty;
        string wsCldNm2 = string.Empty;
        string wsCldDob2 = string.Empty;
        string wsVisaNo = string.Empty;
        string wsVisaIPlace = string.Empty;
        string wsVisaISDt = string.Empty;
        string wsVisaEDt = string.Empty;
        string wsTNT_DT=string.Empty;
        private int crGstTitId = 0;
        /// <summary>
        /// crGdsCode, crPMENo and notifRq are public fields, not properties, so callers assign them
        /// directly.
        /// </summary>
        public string crGdsCode = string.Empty;
        public long crPMENo = 0; 
        public string notifRq = "";
        //
        // for Posting
        //

        string cmpnyid = "";
        string Locid = "";
        string gstID = "";
        string chkinDt = "";
        string RegNo = "";
        string chkoutDt = "";
        int noofNgts = 0;
        string RmNo = "";
        string mdStlId = "";
        double TariffAmt = 0;
        int TarifOccFor = 0;
        double BillAmt = 0;
        int pax = 0;
        double RmRev = 0;
        double FdRev = 0;
        double BevgRev = 0;
        double LqrRev = 0;
        double SmkRev = 0;
        double OthrRev = 0;
        int U_ind = 0;
        string U_dt = "";
        int B_ind = 0;
        string LcSubNm ="";
        string PmsgstID = "";
        string Gs_No = "";
        string SECNAR = "";
        string SECDT = "";
        string TRNSNAR = "";
        string TRNSDT = "";
        string DSECNAR = "";
        string DSECDT = "";
        string DTRNSNAR = "";
        string DTRNSDT = "";
        string PTC = "";
        string DTC = "";
        string PCURID = "";
        string PTRANSID = "";
        string PADLIND = "";
        string DCURID = "";
        string DTRANSID = "";
        string DADLIND = "";
        string PTCCHD = "";
        string PDISCADL = "";
        string PDISCCHD = "";
        string PDISCNAR = "";
        string DTCCHD = "";
        string DDISCADL = "";
        string DDISCCHD = "";
        string DDISCNAR = "";
        string PTRANSNO = "";
        string DTRANSNO = "";
        string GRTX_IND = "";
        string crSql = "";
        /// <summary>
        /// One clsDbUtil instance is shared by the whole object. crGetReserveNo opens and closes
        /// its connection with crConString. fnGetTaxBreakInd calls wsGetVal on it without opening
        /// anything, so it depends on whatever connection state objDb already has.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();

        string wsRsFdate = "";
        string wsRsFTime = "";
        string wsRsTDate = "";
        string wsRsTTime = "";
        string wsRsRmType = "";
        string wsRsRtType = "";
        string wsRsNar = "";
        string wsRsCBy = "";
        string wsRsCdt = "";
        string wsRsUBy = "";
        string wsRsPlan = "";
        string wsRsUDt = "";
        string wsRsCind = "";
        string wsRsDiscPer = "";
        string wsRsDiscRsn = "";
        string wsRsDiscTypeId = "";
        string newPrtyId = "";
        string newPrtyNm = "";
        string strTrvAgentId = string.Empty;
        string z4Ind = "";
        string y4Ind = string.Empty;
        string x4Ind = string.Empty;
        string x5Ind = "";
        string y5Ind = "";
        int bkrId = 0;
        #endregion

        #region Class Methods
        
        /// <summary>
        /// The parameterless constructor leaves crConString, crCompanyID and crPropertyID
        /// unassigned. Set them before calling helpers that use them. For example,
        /// crCompanyID.Trim() in fnCheckAvailRecord and fnGetMultiRowAmendInd needs a non-null
        /// company id.
        /// </summary>
        public clsBookingSTH()
        {

        }

        /// <summary>
        /// Stores the company id, the connection string used by crGetReserveNo, and the property
        /// id. No database work happens here.
        /// </summary>
        public clsBookingSTH(string crCompID, string crCon, string crPID)
        {
            crConString = crCon;
            crCompanyID = crCompID;
            crPropertyID = crPID;
        }

        /// <summary>
        /// Prepares a value for placement inside a single-quoted SQL string literal by doubling
        /// each apostrophe, so "O'Neil" becomes "O''Neil". A null input becomes an empty string, so
        /// a null id yields a comparison with '' instead of an exception.
        /// </summary>
        private static string fnSqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads B_IND for the active (A_IND=1) YYINTM0105 row that matches the company, channel
        /// code and INT_HOTEL_ID. ISNULL turns a null column into 0. The method returns it as text.
        /// </summary>
        public string crGetTaxInclId(string strGdsCode, string HotelCode, SqlCommand sCmd)
        {
            string wsTranack="";
            crSql = "SELECT ISNULL(B_IND,0) AS B_IND FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "' AND CM_ID='" + fnSqlText(strGdsCode) + "' AND INT_HOTEL_ID='" + fnSqlText(HotelCode) + "' AND A_IND=1";
            sCmd.CommandText = crSql;
            // Convert.ToString on a null scalar (no matching row) returns an empty string, so
            // callers get "" rather than "0" when the configuration row is absent.
            wsTranack = Convert.ToString(sCmd.ExecuteScalar());
            return wsTranack;
        }

        /// <summary>
        /// Reports whether a FO_RESERVE row already exists for this company and the external
        /// reservation id in criHResId. It returns 1 when at least one row matches, 0 when none
        /// matches, and -9 when any exception occurs.
        /// </summary>
        public int fnCheckAvailRecord(SqlCommand sCmd)
        {
            int strVal = 0;
            try
            {
                // Both crCompanyID and criHResId are trimmed before matching. A null value for
                // either throws inside the try and produces the -9 result.
                crSql = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND O_NM='" + fnSqlText(criHResId.Trim()) + "' ";
                // The O_NM_LINE filter is added only when crChmgrResId is neither null nor empty.
                // For example, with crChmgrResId = "" any line under the same O_NM counts as a
                // match.
                if (crChmgrResId != null)
                {
                    if (crChmgrResId != "")
                    {
                        crSql = crSql + " AND O_NM_LINE='" + fnSqlText(crChmgrResId) + "'"; 
                    }
                }

                sCmd.CommandText = crSql;

                // Only the row count matters here. The rows are loaded into a DataTable solely so
                // that Rows.Count can be tested, and the RESERVE_NO values are discarded.
                SqlDataReader wsDR = sCmd.ExecuteReader();
                DataTable crDt = new DataTable();
                crDt.Load(wsDR);
                if (crDt.Rows.Count > 0) strVal = 1; else strVal = 0; 
            }
            catch (Exception)
            {
                // Callers must treat -9 as a lookup failure distinct from 0. Any exception,
                // including a null company id or a failed query on the shared command, lands here.
                strVal = -9;
            }
            return strVal;
        }

        /// <summary>
        /// Returns true only when the active YYINTM0101 row for this company, channel code and
        /// INT_HOTEL_ID has NEW_FROM_MODIFYXML_IND equal to 1.
        /// </summary>
        public bool fnCheckNewFromModifyXml(string strGdsCode, string HotelCode, SqlCommand sCmd)
        {
            bool flag = false;
            try
            {
                crSql = "SELECT ISNULL(NEW_FROM_MODIFYXML_IND,0) AS NEW_FROM_MODIFYXML_IND FROM YYINTM0101 WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "' AND CM_ID='" + fnSqlText(strGdsCode) + "' AND INT_HOTEL_ID='" + fnSqlText(HotelCode) + "' AND A_IND=1";
                sCmd.CommandText = crSql;
                // A missing row makes ExecuteScalar return null, and Convert.ToInt16(null) gives
                // 0, so an absent configuration reads as false. A value of 2 or more also yields
                // false because only 1 is tested.
                int wsTem = Convert.ToInt16(sCmd.ExecuteScalar());
                // Every exception is swallowed by the empty catch below, so a failed query returns
                // false, the same as an explicit 0.
                if (wsTem == 1)
                    flag = true;
            }
            catch (Exception)
            {

            }
            return flag;
        }

        /// <summary>
        /// The crCompanyID parameter hides the crCompanyID property, so the company id that is
        /// passed in is used, not the instance's. RNO is matched against R_NO, and the RESERVE_NO
        /// value comes back as text.
        /// </summary>
        public string crGetReserveNo(string crCompanyID, string RNO)
        {
            string rno ="";
            crSql = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "' AND R_NO='" + fnSqlText(RNO) + "' ";
            // This method opens and closes its own objDb connection from crConString, unlike the
            // SqlCommand-based helpers. Any transaction the caller holds on another connection
            // does not cover this read.
            objDb.wsOpenConnection(crConString);
            rno = objDb.wsGetVal(crSql);
            objDb.wsCloseConnection();
            return rno;
        }

        ClsInterSTH objIntr = new ClsInterSTH();

        DataTable dsCont = new DataTable();

        StringBuilder wL1 = new StringBuilder();
        StringBuilder wL2 = new StringBuilder();
        StringBuilder wSub = new StringBuilder();
        string LSno = string.Empty;
        string LType = string.Empty;
        DataTable dtTemplt = new DataTable();

        clsException objErr = new clsException();
        string _cmpNm = "";
        private int intAChrAmd = 0;
        private int intPkgAmd = 0;
        
        /// <summary>
        /// Reads V1_IND, aliased MULTI_ROW_AMEND_IND, from the active YYINTM0105 row. Here the
        /// hotel is matched on A_ID, not INT_HOTEL_ID. fnGetLocID uses the same A_ID key to
        /// translate a channel hotel code into INT_HOTEL_ID.
        /// </summary>
        public int fnGetMultiRowAmendInd(string gdsCode, string hotelCode, SqlCommand sCmd)
        {
            int strVal = 0;
            // gdsCode and crCompanyID are trimmed before they are used, so both must be non-null.
            // Exceptions are not caught in this method and propagate to the caller.
            crSql = "SELECT ISNULL(V1_IND,0) AS MULTI_ROW_AMEND_IND FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND CM_ID='" + fnSqlText(gdsCode.Trim()) + "' AND A_IND=1 AND A_ID='" + fnSqlText(hotelCode) + "'";
            sCmd.CommandText = crSql;
            // A missing row gives a null scalar, which converts to 0. A present row with a null
            // V1_IND gives 0 through ISNULL. Either way the caller sees 0.
            strVal = Convert.ToInt16(sCmd.ExecuteScalar());
            return strVal;
        }

        /// <summary>
        /// Translates a channel hotel code (A_ID) into the INT_HOTEL_ID value. The other lookups
        /// take that value as their hotel or location argument: crGetTaxInclId,
        /// fnCheckNewFromModifyXml and fnGetOTAPer.
        /// </summary>
        public string fnGetLocID(string gdsCode, string hotelCode, SqlCommand sCmd)
        {
            string locID = "";
            crSql = "SELECT INT_HOTEL_ID FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND CM_ID='" + fnSqlText(gdsCode.Trim()) + "' AND A_IND=1 AND A_ID='" + fnSqlText(hotelCode) + "'";
            sCmd.CommandText = crSql;
            // This call expects a matching active row. When none exists, ExecuteScalar returns
            // null and calling ToString on it raises a NullReferenceException, which is not caught
            // here.
            locID = Convert.ToString(sCmd.ExecuteScalar().ToString());
            return locID;


        }

        /// <summary>
        /// The local crSql hides the crSql field, so this query text is not left in the shared
        /// field the way the other helpers leave theirs.
        /// </summary>
        public string fnGetOTAPer(string OTAID, string gdsCode, string locId, SqlCommand sCmd)
        {
            string strVal = "";
            // Looks up OTA_PER for one OTA_ID under the company, the channel code and the
            // INT_HOTEL_ID passed as locId. locId must be the translated hotel id from fnGetLocID,
            // not the channel's A_ID.
            string crSql = "SELECT OTA_PER FROM YYINTM0104 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND CM_ID='" + fnSqlText(gdsCode.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(locId.Trim()) + "' AND OTA_ID='" + fnSqlText(OTAID) + "' AND A_IND=1";
            sCmd.CommandText = crSql;
            // Convert.ToString turns both a missing row and a DBNull column into an empty string,
            // so callers cannot tell "not configured" apart from "configured as null".
            strVal = Convert.ToString(sCmd.ExecuteScalar());
            return strVal;
        }

        /// <summary>
        /// Reads TAX_BREAK_IND from FO_CONT, with ISNULL turning a null column into 0, and returns
        /// it trimmed.
        /// </summary>
        public string fnGetTaxBreakInd(string locId)
        {
            string strVal = "";
            // The value passed as locId is matched against FO_CONT.COMPANY_ID. Callers must
            // therefore pass whatever key FO_CONT stores in that column, not crCompanyID.
            string crSql = "SELECT ISNULL(TAX_BREAK_IND,0) AS TAX_BREAK_IND FROM FO_CONT WHERE COMPANY_ID='" + fnSqlText(locId) + "'";
            // This runs through objDb without opening a connection first, unlike crGetReserveNo,
            // so the caller must ensure objDb has an open connection.
            strVal = objDb.wsGetVal(crSql).Trim();
            return strVal;
        }
        #endregion
    }
}
