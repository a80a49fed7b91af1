/*
 * Holds the state of a booking and builds the SOAP request used to read reservations. Public
 * properties expose the booking's object parts (group, bookers, packages, routings, auto-charges,
 * pick/drop) and its source, reference and credential strings. A long set of private fields, each
 * starting at the initializer shown, carries working values per instance. The three-argument
 * constructor records company ID, connection string and property ID, and the catch block of
 * xmlBuildFetch_DEDGEDR uses the company ID and connection string when it logs.
 * xmlBuildFetch_DEDGEDR only assembles text: it returns an OTA_ReadRQ envelope asking for
 * undelivered reservations, optionally narrowed by status, and never sends it.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Runtime;

using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using EncryptDecypt;

using Newtonsoft.Json;

using System.Net.Http.Headers; 
using System.Net.Http;

namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        #region "Properties"
        /// <summary>
        /// Getters and setters pass values straight through to the backing fields below with no
        /// checks, so a null assignment is accepted and read back as stored.
        /// </summary>
        public crGroupDEDGE crResGroup { get { return _crResGroup; } set { _crResGroup = value; } }
        /// <summary>
        /// crResBooker and crResBooker1 are two independent slots of the same type with separate
        /// backing fields; setting one leaves the other untouched.
        /// </summary>
        public crBookerDEDGE crResBooker { get { return _crResBooker; } set { _crResBooker = value; } }
        public crBookerDEDGE crResBooker1 { get { return _crResBooker1; } set { _crResBooker1 = value; } }
        /// <summary>
        /// Array properties store the caller's array itself, not a copy, so replacing an element in
        /// that array later is visible through this instance. An array that was never set reads as
        /// null rather than empty, because its field has no initializer.
        /// </summary>
        public crPackageDEDGE[] crResPackage { get { return _crResPackage; } set { _crResPackage = value; } }
        public crRouting1DEDGE[] crResRoute1 { get { return _crResRoute1; } set { _crResRoute1 = value; } }
        public crRouting2DEDGE[] crResRoute2 { get { return _crResRoute2; } set { _crResRoute2 = value; } }
        public crAutoChargeDEDGE[] crResAutoCh { get { return _crResAutoCh; } set { _crResAutoCh = value; } }
        public crPickDropDEDGE crResPickDrop { get { return _crResPickDrop; } set { _crResPickDrop = value; } }
        /// <summary>
        /// 
        /// Source of reservation ,
        /// "DESKTOP" for desktop reservation
        /// "IBE" for IBE/online  reservation
        /// "BACK_END" for back office reservation
        /// "CRS" for CRS reservation
        /// "GDS" for GDS reservation
        /// </summary>
        public string crWebSource { get { return _crWebSource; } set { _crWebSource = value; } }
        /// <summary>
        /// Web Source code should be get from CRM/CRS/GDS depending upon crWebSource
        /// </summary>
        public string crWebSourceCode { get { return _crWebSourceCode; } set { _crWebSourceCode = value; } }
        /// <summary>
        /// Plain pass-through to _crWebRefPMS; like the other string properties here it reads as
        /// null until assigned.
        /// </summary>
        public string crWebRefPMS { get { return _crWebRefPMS; } set { _crWebRefPMS = value; } }
        /// <summary>
        /// Booking Source  ID should be fetched from CRM if booking from CRM
        /// Booking Source  ID should be fetched from CRS if booking from CRS
        /// Booking Source  ID should be fetched from GDS if booking from GDS
        /// </summary>
        public string crWebRefCRS { get { return _crWebRefCRS; } set { _crWebRefCRS = value; } }
        /// <summary>
        /// Web token-id
        /// </summary>
        public string crWebToken { get { return _crWebToken; } set { _crWebToken = value; } }
        /// <summary>
        /// Web Time span
        /// </summary>
        public string crTimeSpan { get { return _crTimeSpan; } set { _crTimeSpan = value; } }
        /// <summary>
        /// Web portalkey
        /// </summary>
        public string crPortal { get { return _crPortal; } set { _crPortal = value; } }
        /// <summary>
        /// ETA Soap web service user id
        /// </summary>
        public string crSoapUserId { get { return _crSoapUserId; } set { _crSoapUserId = value; } }
        /// <summary>
        /// ETA Soap web service password
        /// </summary>
        public string crSoapPsw { get { return _crSoapPsw; } set { _crSoapPsw = value; } }
        /// <summary>
        /// booking mode of ETA web service
        /// </summary>
        public string crActualMode { get { return _crActualMode; } set { _crActualMode = value; } }
        /// <summary>
        /// External Reservation Number comes function will return crs reservation number
        /// </summary>
        public Int32 crExCrsNo { get { return _crExCrsNo; } set { _crExCrsNo = value; } }
        /// <summary>
        /// External Reservation Number comes function will return pms reservation number
        /// </summary>
        public Int32 crExPmsRNo { get { return _crExPmsRNo; } set { _crExPmsRNo = value; } }

        /// <summary>
        /// pms primary key of Guest profile table is required for internet booking
        /// </summary>
        public Int64 wsPmEno { get { return _wsPmEno; } set { _wsPmEno = value; } }
        /// <summary>
        /// company code should be provided
        /// </summary>
        public string crCompanyID { get { return _crCompanyID; } set { _crCompanyID = value; } }
        /// <summary>
        /// GDS code
        /// </summary>
        public string crGdsCode = string.Empty;
        /// <summary>
        /// Web Source code should be get from PMS for manual reservation
        /// </summary>
        public Int64 crPMENo = 0;
        /// <summary>
        /// Notification System
        /// </summary> 
        public string notifRq = "";
        #endregion

        #region "Variables"

        /// <summary>
        /// Backing fields for the public properties above. None has an initializer, so object and
        /// array fields start null and must be set before any code dereferences them.
        /// </summary>
        private crGroupDEDGE _crResGroup;
        private crBookerDEDGE _crResBooker, _crResBooker1;
        private crPackageDEDGE[] _crResPackage;
        private crRouting1DEDGE[] _crResRoute1;
        private crRouting2DEDGE[] _crResRoute2;
        private crAutoChargeDEDGE[] _crResAutoCh;
        private crPickDropDEDGE _crResPickDrop;
        /// <summary>
        /// These string backing fields start null, unlike most private strings further down, which
        /// start as string.Empty or "". Code testing the matching properties for emptiness must
        /// therefore handle null as well.
        /// </summary>
        private string _crWebSource, _crWebSourceCode, _crWebRefPMS, _crWebRefCRS, _crWebToken, _crTimeSpan, _crPortal, _crSoapUserId, _crSoapPsw, _crActualMode, _crCompanyID;
        /// <summary>
        /// Int32 and Int64 backing fields start at 0, so crExCrsNo, crExPmsRNo and wsPmEno read 0
        /// until a value is stored.
        /// </summary>
        private Int32 _crExCrsNo, _crExPmsRNo;
        private Int64 _wsPmEno;

        /// <summary>
        /// Working fields from here on belong to the instance and keep their values between calls
        /// on the same object. Neither constructor resets them; they hold their initializer values
        /// until code assigns them again.
        /// </summary>
        string _cmpNm = "";
        private string vGstNm = string.Empty;
        int cnt = 0;
        private string LogErr = string.Empty;
        private string wsReqFrom = string.Empty;
        string wsGuestSta = string.Empty;
        string wschannel = string.Empty;
        string wsvoucherNo = string.Empty;
        string wsRefNo = string.Empty;
        string wsProm = string.Empty;
        /// <summary>
        /// wsRtFix is a short, so it holds -32768 to 32767, while the comparable TARFIXIND further
        /// down is an int.
        /// </summary>
        short wsRtFix = 0;
        string wsResMode = string.Empty;
        string wsCrEno = string.Empty;
        string wsCurid = string.Empty;
        string CRSUserID = string.Empty;
        /// <summary>
        /// sLanguage is the only language default set here and starts as "E"; the other strings in
        /// this block start empty.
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
        int intAChrAmd = 0;
        int intPkgAmd = 0;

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
        string wsCcntr = string.Empty;
        string wsCtel1 = string.Empty;
        string wsCtel2 = string.Empty;
        string wsCmob = string.Empty;
        string wsCfax = string.Empty;
        string wsCeml = string.Empty;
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
        string strTrvAgentId = string.Empty;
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

        string Decim_Nm = string.Empty;
        string SQL = string.Empty;

        /// <summary>
        /// Format and currency settings start at 0, "" or false and keep those defaults until
        /// assigned, so code using CurrencyDecLength before then sees zero decimal places.
        /// </summary>
        int DefaultDtFormat = 0;
        string CurrencyFormat = "";
        string CurrencyDeLimit = "";
        int CurrencyDecLength = 0;
        string BaseCurId = "";
        bool FornCurAppl = false;
        int DefaultNameInd = 0;
        /// <summary>
        /// Boolean is the same type as bool; MultiLingualInd and FornCurAppl both start false.
        /// </summary>
        Boolean MultiLingualInd = false;

        /// <summary>
        /// Five byte indicators all start at 0 and hold 0 to 255. Putting an int into one needs a
        /// cast, and in an unchecked context 256 cast to byte becomes 0.
        /// </summary>
        byte JJ_IND = 0;
        byte K2_IND = 0;
        byte J2_IND = 0;
        byte W3_IND = 0;
        byte J1_IND = 0;

        string eStr = string.Empty;
        string wsPsNar = "";
        string wsVisitPurpose = "";
        string wsLoyalty = "";
        string wsGreenTax = "";
        string wsSharer = "";
        string wsGTax = "";
        string wsPBillNo = "";
        string wsUPLN = "";
        string wsAt1Dt = "";
        string wsED = "";
        string wsRTCLS = "";
        int TARFIXIND = 0;
        bool wsPkChrg = false;
        bool wsDpChrg = false;

        /// <summary>
        /// wsReqTy starts at 1, unlike the neighbouring numeric fields, which start at 0.
        /// </summary>
        short wsReqTy = 1;
        long wsCrrno = 0;
        long wsCrdno = 0;

        /// <summary>
        /// wsCrDR_A is decimal, so amounts stored here keep exact base-10 fractions. The double
        /// amounts below can carry binary rounding, for example 0.1 + 0.2 gives 0.30000000000000004
        /// as a double.
        /// </summary>
        decimal wsCrDR_A = 0.0M;
        string wsCrDR_D = string.Empty;
        int wsDisFood = 0;
        int wsSts_Ind = 0;
        int wsRes_Ty = 0;
        string wsReInstB_Dt = string.Empty;
        string wsReInst_Rson = string.Empty;
        int wsRmChInd = 0;
        int wsK_Ind = 0;
        int wsGr_Ldr = 0;
        int wsRmBlk_Amd = 0;
        string wsFlxiRmTy = string.Empty;
        int wsOvrBlkBk = 0;
        int wsBlkAdj = 0;
        int wsC5Id = 0;
        string wsCmpl_Rem = string.Empty;

        Int64 wsPmrno = 0L;
        string wsAdt = string.Empty;
        string wsAtm = string.Empty;
        string wsAfl = string.Empty;
        string wsDdt = string.Empty;
        string wsDtm = string.Empty;
        string wsDfl = string.Empty;
        string wsRmty = string.Empty;
        string wsRms = string.Empty;
        string wsRtty = string.Empty;
        string wsUpRms = string.Empty;
        string wsUpResTy = string.Empty;
        string wsUpRes = string.Empty;
        /// <summary>
        /// wsTramt and wsTramt_f share a stem but differ in type, decimal and double. Copying a
        /// value between them needs an explicit cast either way, and a decimal keeps more
        /// significant digits than the roughly 15 to 17 a double carries.
        /// </summary>
        decimal wsTramt = 0.0M;
        double wsTramt_f = 0.0;

        /// <summary>
        /// The _f amount fields sit beside unsuffixed fields with the same stems. Both sets are
        /// double and start at 0.0, and wsEcam4 exists only in the unsuffixed set.
        /// </summary>
        double wsEaamt_f = 0.0;
        double wsEcam1_f = 0.0;
        double wsEcam2_f = 0.0;
        double wsEcam3_f = 0.0;

        double wsPlnAmt_f = 0.0;
        double wsPcam1_f = 0.0;
        double wsPcam2_f = 0.0;
        double wsPcam3_f = 0.0;

        double wsEaamt = 0.0;
        double wsEcam1 = 0.0;
        double wsEcam2 = 0.0;
        double wsEcam3 = 0.0;
        double wsEcam4 = 0.0;

        double wsPlnAmt = 0.0;
        double wsPcam1 = 0.0;
        double wsPcam2 = 0.0;
        double wsPcam3 = 0.0;

        /// <summary>
        /// float fields keep about 7 significant digits, so an amount such as 12345.67 stored in
        /// wsTrda reads back as 12345.669921875.
        /// </summary>
        float wsTrdp = 0.0f;
        float wsTrda = 0.0f;
        float wsTrdaF = 0.0f;

        string wsTrdn = string.Empty;
        string wsTrdty = string.Empty;
        string wsGgend = string.Empty;

        /// <summary>
        /// wsPGid and wsCGid are Int64 and have string counterparts wsStrPGid and wsStrCGid. The
        /// two forms are independent fields, so updating one does not update the other.
        /// </summary>
        Int64 wsPGid = 0L;
        Int64 wsCGid = 0L;

        string wsStrPGid = "";
        string wsStrCGid = "";

        string wsGtit = string.Empty;
        string wsGfnm = string.Empty;
        string wsGlnm = string.Empty;
        string wsGa1 = string.Empty;
        string wsGa2 = string.Empty;
        string wsGa3 = string.Empty;
        string wsGcity = string.Empty;
        string wsGzip = string.Empty;
        string wsGcntr = string.Empty;
        string wsGWa1 = string.Empty;
        string wsGWa2 = string.Empty;
        string wsGWa3 = string.Empty;
        string wsGWcity = string.Empty;
        string wsGWzip = string.Empty;
        string wsGWcntr = string.Empty;
        string wsGNat = string.Empty;
        string wsGrtel = string.Empty;
        string wsGotel = string.Empty;
        string wsGmob = string.Empty;
        string wsGfax = string.Empty;
        string wsGeml = string.Empty;
        string wsGeml2 = string.Empty;
        string wsDob = string.Empty;
        string wsGstCmp = string.Empty;
        string wsDocTy = string.Empty;
        string wsDocNo = string.Empty;
        string wsProf = string.Empty;
        string wsPOBirth = string.Empty;
        string wsWedAtHtl = string.Empty;
        string wsDOAnniv = string.Empty;
        string wsSpName = string.Empty;
        string wsSpDOB = string.Empty;
        string wsPob = string.Empty;
        string wsGstUdt = string.Empty;
        string wsGUpdt = string.Empty;

        /// <summary>
        /// wsCrcno, like wsPmcno below, is a float. Whole numbers above 16,777,216 (2^24) no longer
        /// fit exactly, so 16,777,217 stored as a float reads back as 16,777,216.
        /// </summary>
        float wsCrcno = 0;
        string wsCres = string.Empty;
        string wsCreq = string.Empty;
        string wsCdt = string.Empty;
        string wsCby = string.Empty;

        float wsPmcno = 0;
        string wsTDate = string.Empty;
        string wsTRtty = string.Empty;

        double wsCTTa1 = 0.0;
        double wsCTTa2 = 0.0;
        double wsCTTa3 = 0.0;
        double wsCTTa4 = 0.0;
        double wsCTEcAmt1 = 0.0;
        double wsCTEcAmt2 = 0.0;
        double wsCTEcAmt3 = 0.0;
        double wsCTEaAmt = 0.0;
        /// <summary>
        /// wsCTRtTyn, and wsETECmpId and wsETETrvId below, start as null rather than empty. Calling
        /// a string method on them before assignment throws NullReferenceException.
        /// </summary>
        string wsCTRtTyn = null;

        double wsTrfDPER = 0.0;
        double wsTrfDAMT = 0.0;

        string wsETECmpId = null;
        string wsETETrvId = null;
        double wsETEaAmt = 0.0;
        double wsETEcAmt1 = 0.0;
        double wsETEcAmt2 = 0.0;
        double wsETEcAmt3 = 0.0;

        int wsRS_IND = 0;
        string wsTERmTy = "";
        string wsTrfDTY = string.Empty;
        string wsTrfDRES = string.Empty;
        string updres = string.Empty;

        long VBLKNO = 0;

        int vUsrBlkPrv = 0;
        long vOldBlkNo = 0;
        string wsSourceID = string.Empty;
        int wsS_N = 0;
        string wsR_I = string.Empty;
        string wsO_I = string.Empty;
        int wsS_IND = 0;
        string wsS_DTa = string.Empty;
        string wsE_DTa = string.Empty;
        double wsC_A = 0.0;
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
        /// The Amd-suffixed fields repeat the stems of the set just above with the same types and
        /// defaults. They add wsSeqAmd and wsU_DTaAmd, which have no unsuffixed counterpart in that
        /// set.
        /// </summary>
        int wsS_NAmd = 0;
        string wsSeqAmd = string.Empty;
        string wsR_IAmd = string.Empty;
        string wsO_IAmd = string.Empty;
        int wsS_INDAmd = 0;
        string wsS_DTaAmd = string.Empty;
        string wsE_DTaAmd = string.Empty;
        double wsC_AAmd = 0.0;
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
        double wsRTA = 0.0;
        double wsRTC1 = 0.0;
        double wsRTC2 = 0.0;
        double wsRTC3 = 0.0;
        double wsRTRM = 0.0;
        int wsCHD = 0;
        int wsBIND = 0;
        int wsCIND = 0;
        int wsDIND = 0;
        int wsEIND = 0;
        int wsFIND = 0;
        string wsCHTY = string.Empty;
        string wsRVOT = string.Empty;
        string wsRVID = string.Empty;
        string wsHIND = string.Empty;
        int wsGIND = 0;
        string wsPNM = string.Empty;

        /// <summary>
        /// Same pattern for the second group: each Amd field mirrors a field in the block above,
        /// with wsSEQNOAmd added.
        /// </summary>
        string wsSNOAmd = string.Empty;
        string wsSEQNOAmd = string.Empty;
        string wsPIDAmd = string.Empty;
        int wsSRNOAmd = 0;
        string wsSDTAmd = string.Empty;
        string wsEDTAmd = string.Empty;
        int wsRINDAmd = 0;
        string wsRCDAmd = string.Empty;
        int wsPINDAmd = 0;
        string wsCURAmd = string.Empty;
        int wsQTYAmd = 0;
        string wsITIDAmd = string.Empty;
        string wsITNMAmd = string.Empty;
        double wsRTAAmd = 0.0;
        double wsRTC1Amd = 0.0;
        double wsRTC2Amd = 0.0;
        double wsRTC3Amd = 0.0;
        double wsRTRMAmd = 0.0;
        int wsCHDAmd = 0;
        int wsBINDAmd = 0;
        int wsCINDAmd = 0;
        int wsDINDAmd = 0;
        int wsEINDAmd = 0;
        int wsFINDAmd = 0;
        string wsCHTYAmd = string.Empty;
        string wsRVOTAmd = string.Empty;
        string wsRVIDAmd = string.Empty;
        string wsHINDAmd = string.Empty;
        int wsGINDAmd = 0;
        string wsPNMAmd = string.Empty;

        string wsRNOAmd = string.Empty;
        int wsBS = 0;
        string wsG_TY = string.Empty;
        int wsG_SNO = 0;
        int wsG_SEQNO = 0;
        string wsP_ID = string.Empty;
        string wsG_NM = string.Empty;
        string wsG_ADD1 = string.Empty;
        string wsG_ADD2 = string.Empty;
        string wsG_ADD3 = string.Empty;
        /// <summary>
        /// wsT_REG_NO and wsG_ID are long while most neighbouring identifiers are strings, so these
        /// compare and sort as numbers, not as text.
        /// </summary>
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
        /// <summary>
        /// wsAS_S2 and wsSP_TX start as "" while the fields around them use string.Empty; both give
        /// the same empty string value.
        /// </summary>
        string wsAS_S2 = "";
        string wsSP_TX = "";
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
        string wsTNT_DT = string.Empty;

        /// <summary>
        /// internal variable
        /// </summary>
        string cmpnyid = "";
        /// <summary>
        /// internal variable
        /// </summary>
        string Locid = "";
        /// <summary>
        /// internal variable
        /// </summary>
        string gstID = "";
        /// <summary>
        /// internal variable
        /// </summary>
        string chkinDt = "";
        /// <summary>
        /// internal variable
        /// </summary>
        string RegNo = "";
        /// <summary>
        /// internal variable
        /// </summary>
        string chkoutDt = "";
        /// <summary>
        /// internal variable
        /// </summary>
        int noofNgts = 0;
        /// <summary>
        /// internal variable
        /// </summary>
        string RmNo = "";
        /// <summary>
        /// internal variable
        /// </summary>
        string mdStlId = "";
        /// <summary>
        /// internal variable
        /// </summary>
        double TariffAmt = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        int TarifOccFor = 0;
        /// <summary>
        /// internal variable
        /// </summary>
        double BillAmt = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        int pax = 0;
        /// <summary>
        /// internal variable
        /// </summary>
        double RmRev = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        double FdRev = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        double BevgRev = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        double LqrRev = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        double SmkRev = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        double OthrRev = 0.0;
        /// <summary>
        /// internal variable
        /// </summary>
        int U_ind = 0;
        /// <summary>
        /// internal variable
        /// </summary>
        string U_dt = "";
        /// <summary>
        /// internal variable
        /// </summary>
        int B_ind = 0;

        /// <summary>
        /// From here the fields mostly come in pairs whose second member carries a D prefix on the
        /// same stem (SECNAR/DSECNAR, PTC/DTC, PCURID/DCURID, PTRANSNO/DTRANSNO and so on). Each
        /// side is a separate string starting empty.
        /// </summary>
        string LcSubNm = "";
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
        //Rate Shopper Columns
        string wsRsFdate = "";
        /// <summary>
        /// Rate shopper fields are all strings, including the date, time and wsRsDiscPer fields, so
        /// nothing in these declarations parses or validates them.
        /// </summary>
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

        //NullVal
        string strNullVal = "NULL";

        //new variable for Party Creation 
        string newPrtyId = "";
        string newPrtyNm = "";
        string crSql = "";

        /// <summary>
        /// objDb and the other object fields are created by field initializers, which run before
        /// the body of either constructor. Every instance therefore owns its own clsDbUtil,
        /// clsInterDEDGE, DataTable and StringBuilder objects.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        int crGstTitId = 0;

        /// <summary>
        /// bkrId starts at 0 and the indicator strings that follow start empty.
        /// </summary>
        int bkrId = 0;
        string z4Ind = "";
        string y4Ind = string.Empty;
        string x4Ind = string.Empty;
        string x5Ind = "";
        string y5Ind = "";
        #endregion

        #region "Constructor"
        /// <summary>
        /// The parameterless constructor leaves crCompanyID null, so the logging in
        /// xmlBuildFetch_DEDGEDR passes null as the company unless the property is set first.
        /// </summary>
        public clsBookingDEDGE()
        {

        }

        /// <summary>
        /// Arguments arrive as company ID, connection string and property ID. They are assigned in
        /// a different order, but the assignments are independent, so the order has no effect.
        /// Nothing here checks them for null or empty.
        /// </summary>
        public clsBookingDEDGE(string crCompID, string crCon, string crPID)
        {

            crConString = crCon;
            crCompanyID = crCompID;
            crPropertyID = crPID;
        }

        #endregion

        #region " Intermediate Variables "
        /// <summary>
        /// These intermediate objects are allocated once per instance. The StringBuilders wL1, wL2
        /// and wSub keep their contents between calls unless code clears them.
        /// </summary>
        clsInterDEDGE objIntr = new clsInterDEDGE();
        System.Data.DataTable dsCont = new System.Data.DataTable();
        System.Text.StringBuilder wL1 = new System.Text.StringBuilder();
        System.Text.StringBuilder wL2 = new System.Text.StringBuilder();
        System.Text.StringBuilder wSub = new System.Text.StringBuilder();

        #endregion

        #region "ErrorLog Checker"
        /// <summary>
        /// LSno and LType start empty; objErr and dtTemplt are created per instance, like the
        /// intermediates above.
        /// </summary>
        string LSno = string.Empty;
        string LType = string.Empty;
        clsExceptionDEDGE objErr = new clsExceptionDEDGE();
        System.Data.DataTable dtTemplt = new System.Data.DataTable();
        #endregion

        #region " XML Fetch "
        /// <summary>
        /// Builds and returns, without sending, a SOAP 1.1 envelope holding an OTA_ReadRQ. The
        /// header is a WS-Security UsernameToken carrying fUsr and fPwd, and the body is a
        /// HotelReadRequest for fAid with a selection chosen by FetXmlType. crEchoTkn is
        /// overwritten at the start, so the caller's value never reaches the request. Because the
        /// string parameter is passed by value, the generated token is not visible to the caller.
        /// </summary>
        public string xmlBuildFetch_DEDGEDR(string fUsr, string fPwd, string fLocId, string fAid, string strGdsCode, string FetXmlType, string crEchoTkn)
        {
            XmlDocument Xdoc = new XmlDocument();
            System.Text.StringBuilder Strbfetch = new System.Text.StringBuilder();
            string Reply = string.Empty;
            // The echo token is today's yyyyMMdd followed by the hour, minute, second and
            // millisecond without zero padding, so its length varies. At 9:05:03.007 the suffix is
            // "9537"; at 14:35:23.456 it is "143523456".
            crEchoTkn = System.DateTime.Now.ToString("yyyyMMdd") + System.DateTime.Now.Hour.ToString() + System.DateTime.Now.Minute.ToString()+ System.DateTime.Now.Second.ToString()+ System.DateTime.Now.Millisecond.ToString();
            // TimeStamp is local time in ISO 8601 form with milliseconds and the UTC offset; for
            // example, 14:03:09.123 at offset +05:30 renders as "T14:03:09.123+05:30" after the
            // date. The separators are quoted literals, so culture settings cannot change them.
            string strTStamp = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
            try
            {
                // The envelope is assembled as raw text in a fixed order. Each element opened here
                // is closed further down, so removing or reordering an Append breaks
                // well-formedness.
                Strbfetch.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                Strbfetch.Append("<soap:Header>");
                // mustUnderstand="1" tells the receiving SOAP node that it must process the
                // Security header or fault the message.
                Strbfetch.Append("<wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
                Strbfetch.Append("<wsse:UsernameToken>");
                // fUsr and fPwd are XML-escaped before being concatenated, so characters such
                // as '&' or '<' in a credential keep the envelope well formed.
                Strbfetch.Append("<wsse:Username>" + System.Security.SecurityElement.Escape(fUsr) + "</wsse:Username>");
                // The PasswordText type in the UsernameToken profile marks the password as sent as
                // given rather than as a digest, so the escaped fPwd appears in the envelope in
                // readable form.
                Strbfetch.Append("<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + System.Security.SecurityElement.Escape(fPwd) + "</wsse:Password>");
                Strbfetch.Append("</wsse:UsernameToken>");
                Strbfetch.Append("</wsse:Security>");
                Strbfetch.Append("</soap:Header>");
                Strbfetch.Append("<soap:Body>");
                // The Version, TimeStamp and EchoToken attributes take the fixed "1.0" and the two
                // values computed before the try block.
                Strbfetch.Append("<OTA_ReadRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" Version=\"1.0\" TimeStamp=\"" + strTStamp + "\" EchoToken=\"" + crEchoTkn + "\">");
                Strbfetch.Append("<POS>");
                Strbfetch.Append("<Source>");
                // The RequestorID attributes are fixed literals written identically on every call;
                // no parameter affects them.
                Strbfetch.Append("<RequestorID Type=\"22\" ID=\"VALDETO\"/>");
                Strbfetch.Append("</Source>");
                Strbfetch.Append("</POS>");
                Strbfetch.Append("<ReadRequests>");
                // fAid is placed in the HotelCode attribute unchanged.
                Strbfetch.Append("<HotelReadRequest HotelCode=\"" + fAid + "\">");
                // FetXmlType picks the filter. "" asks for undelivered reservations with ResStatus
                // Book, "1" for Cancel, "2" for Modify, and "3" for undelivered reservations of
                // any status. Any other value, such as "4", adds no SelectionCriteria element at
                // all. A null FetXmlType throws on ToString and the catch below runs, leaving the
                // envelope cut off after the HotelReadRequest opening tag.
                if (FetXmlType.ToString() == "")
                    Strbfetch.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Book\" />");
                else if (FetXmlType.ToString() == "1")
                    Strbfetch.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Cancel\" />");
                else if (FetXmlType.ToString() == "2")
                    Strbfetch.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Modify\" />");
                else if (FetXmlType.ToString() == "3")
                    Strbfetch.Append("<SelectionCriteria SelectionType=\"Undelivered\"/>");
                // Closing tags run in reverse order of the openings, so the elements nest
                // correctly.
                Strbfetch.Append("</HotelReadRequest>");
                Strbfetch.Append("</ReadRequests>");
                Strbfetch.Append("</OTA_ReadRQ>");
                Strbfetch.Append("</soap:Body>");
                Strbfetch.Append("</soap:Envelope>");
            }
            catch (Exception ex)
            {
                // The inner try swallows any failure of the database logging itself, so an error
                // while logging never escapes and the method still reaches its return.
                try
                {
                    CommonFunction.ClsDataBaseLog obj = new CommonFunction.ClsDataBaseLog();
                    // Passes the exception text, crCompanyID, crGdsCode in two argument positions
                    // and the connection string, then an empty string and nulls for the remaining
                    // arguments.
                    obj.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, string.Empty, null, null, null, null, null);
                }
                catch (Exception exx) { }
            }
            // The return sits after the try/catch, so it runs on both paths. After an exception it
            // returns the partial text appended up to the failure, not null or an empty string.
            return Strbfetch.ToString();
        }
        #endregion
    }
}
