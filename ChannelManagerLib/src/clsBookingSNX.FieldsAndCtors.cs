/*
 * Holds the per-instance state of clsBookingSNX: public properties that read and write their
 * backing fields directly, many private working fields that start as empty strings, zeros or
 * false, the helper objects and tables each instance owns, and two constructors. On every
 * construction the field initializers run first, so each instance gets its own clsDbUtil,
 * clsInterSNX, clsExceptionSNX, DataTables and StringBuilders before either constructor body runs.
 * The three-argument constructor then stores the connection string, company ID and property ID it
 * receives, and the parameterless one leaves the company ID at "WS". All of these fields are
 * mutable instance state, so values written during one call stay on the instance for later calls
 * until something overwrites them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Net.Http;
using WinMail;
using System.Text;
using Newtonsoft.Json;
using ChannelManagerLib;
using System.Net.Http.Headers;

namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
        /// <summary>
        /// The getter and setter pass straight through to the backing field, with no copy, null
        /// check or validation, so assigning null here stores null.
        /// </summary>
        public crBookerSNX crResBooker1 { get => resBooker1; set => resBooker1 = value; }
        /// <summary>
        /// Arrays are reference types and the setter keeps the caller's array itself. Later changes
        /// the caller makes to its elements are therefore visible through this instance, and the
        /// reverse holds too.
        /// </summary>
        public crPackage[] crResPackage { get => resPackage; set => resPackage = value; }
        public crRouting1[] crResRoute1 { get => resRoute1; set => resRoute1 = value; }
        public crRouting2[] crResRoute2 { get => resRoute2; set => resRoute2 = value; }
        public crAutoCharge[] crResAutoCh { get => resAutoCh; set => resAutoCh = value; }
        public crPickDropSNX crResPickDrop { get => resPickDrop; set => resPickDrop = value; }

        /// <summary>
        /// These string properties also pass through unchanged: there is no trimming, length check
        /// or null-to-empty conversion, so whatever the caller assigns is what later reads return.
        /// </summary>
        public string crWebSource { get => webSource; set => webSource = value; }
        public string crWebSourceCode { get => webSourceCode; set => webSourceCode = value; }
        public string crWebRefPMS { get => webRefPMS; set => webRefPMS = value; }
        public string crWebRefCRS { get => webRefCRS; set => webRefCRS = value; }
        public string crWebToken { get => webToken; set => webToken = value; }
        public string crTimeSpan { get => timeSpan; set => timeSpan = value; }
        public string crPortal { get => portal; set => portal = value; }
        public string crSoapUserId { get => soapUserId; set => soapUserId = value; }
        public string crSoapPsw { get => soapPsw; set => soapPsw = value; }

        /// <summary>
        /// This is the only bool in this file that starts as true; every other flag declared here
        /// starts as false until code sets it.
        /// </summary>
        private bool IsTrfYrAppl = true;
        private bool IsDBool = false;
        private int BlockType = 0;
        /// <summary>
        /// With no access modifier a class member is private, so cnt and the other unmarked fields
        /// below are as hidden as the ones marked private.
        /// </summary>
        int cnt = 0;
        /// <summary>
        /// Most string fields start as string.Empty rather than null, so they can be concatenated
        /// or compared before any assignment without a null check.
        /// </summary>
        private string LogErr = string.Empty; 
        private string wsReqFrom = string.Empty;
        private string wsGuestSta = string.Empty, wschannel = string.Empty, wsvoucherNo = string.Empty, wsRefNo = string.Empty, wsProm = string.Empty;
        private short wsRtFix = 0;
                
        private string wsResMode = string.Empty, wsCrEno = string.Empty, wsCurid = string.Empty, CRSUserID = string.Empty;
        private string sLanguage = "E";

        /// <summary>
        /// wsConvr is a decimal, while most amount fields further down are double or float, so
        /// arithmetic that mixes it with them needs an explicit cast in C#.
        /// </summary>
        private decimal wsConvr = 0;
        /// <summary>
        /// Every field in this multi-line declaration starts as string.Empty, so a field that no
        /// input fills stays empty rather than null.
        /// </summary>
        private string wsCrLid = string.Empty, wsCrLnm = string.Empty, wsCrcdt = string.Empty, wsCrcby = string.Empty, wsCrudt = string.Empty, wsPlnid = string.Empty, wsRemr1 = string.Empty, wsRemr2 = string.Empty, wsRemr3 = string.Empty,
        wsCheckin = string.Empty, wsFoIns = string.Empty, wsVstSts = string.Empty, wsPaymd = string.Empty, wsCcid = string.Empty, wsCcnm = string.Empty, wsCcno = string.Empty, wsCcedt = string.Empty, wsBsrc = string.Empty, wsMksgt = string.Empty,
        wsGTy = string.Empty, wsBinst = string.Empty, wsGrp = string.Empty, wsSalp = string.Empty, wsCid = string.Empty, strComPmsId = string.Empty, wsCnm = string.Empty, wsCa1 = string.Empty, wsCa2 = string.Empty, wsCa3 = string.Empty, wsCcity = string.Empty, wsCzip = string.Empty, wsCcntr = string.Empty,
        wsCtel1 = string.Empty, wsCtel2 = string.Empty, wsCmob = string.Empty, wsCfax = string.Empty, wsCeml = string.Empty, strTravCrsId = string.Empty, strTravPmsId = string.Empty, strTravIndId = string.Empty, strTravNm = string.Empty, strTravA1 = string.Empty, strTravA2 = string.Empty, strTravA3 = string.Empty, strTravCity = string.Empty, strTravZip = string.Empty, strTravCountry = string.Empty,
        strTravTel1 = string.Empty, strTravTel2 = string.Empty, strTravMobile = string.Empty, strTravFax = string.Empty, strTravEmail = string.Empty, strGroupId = string.Empty, strGroupNm = string.Empty, strGroupTyId = string.Empty, strGroupPartyId = string.Empty, strGroupPartyNm = string.Empty, strGroupA1 = string.Empty, strGroupA2 = string.Empty, strGroupA3 = string.Empty, strGroupCity = string.Empty, strGroupZip = string.Empty,
        strGroupPhone = string.Empty, strGroupMobile = string.Empty, strGroupEmail = string.Empty, strGroupCPerson = string.Empty, strGroupApp = string.Empty, strBkGend = string.Empty, strBkCrsId = string.Empty, strBkPmsId = string.Empty, strBkTitle = string.Empty, wsBfnm = string.Empty, wsBlnm = string.Empty, wsBa1 = string.Empty, wsBa2 = string.Empty,
        wsBa3 = string.Empty, wsBcity = string.Empty, wsBzip = string.Empty, wsBcntr = string.Empty, wsBrtel = string.Empty, wsBotel = string.Empty, wsBmob = string.Empty, wsBfax = string.Empty, wsBeml = string.Empty, wsBCmId = string.Empty, wsBCId = string.Empty, wsBTId = string.Empty;

        /// <summary>
        /// SQL is a plain instance string, so text built into it in one call remains until the next
        /// assignment replaces it.
        /// </summary>
        private string Decim_Nm = string.Empty, SQL = string.Empty;

        /// <summary>
        /// These formatting fields start at 0 or an empty string, so anything that reads them
        /// before they are loaded sees those neutral defaults.
        /// </summary>
        int DefaultDtFormat = 0;
        string CurrencyFormat = "";
        string CurrencyDeLimit = "";
        int CurrencyDecLength = 0;

        string BaseCurId = "";
        bool FornCurAppl = false;

        int DefaultNameInd = 0;
        bool MultiLingualInd = false;

        /// <summary>
        /// Each of these flags is a byte, limited to 0 through 255, and assigning an int expression
        /// to one needs an explicit cast.
        /// </summary>
        byte JJ_IND = 0, K2_IND = 0, J2_IND = 0, W3_IND = 0, J1_IND = 0;

        string eStr = string.Empty;

        /// <summary>
        /// Unlike most string fields in this class, these are initialized with "" rather than
        /// string.Empty; the two are equal, so comparisons behave the same either way.
        /// </summary>
        string wsPsNar = "", wsVisitPurpose = "", wsLoyalty = "", wsGreenTax = "", wsSharer = "", wsGTax = "", wsPBillNo = "", wsUPLN = "", wsAt1Dt = "", wsED = "", wsRTCLS = "";
        int TARFIXIND = 0;
        string vGstNm = "", OldBlockSno = "";

        private bool wsPkChrg = false, wsDpChrg = false;
        private short wsReqTy = 1;
        /// <summary>
        /// These are 64-bit integers, so values read from the database into them need a
        /// long-compatible conversion rather than an int one.
        /// </summary>
        private Int64 wsCrrno = 0, wsCrdno = 0;
        private double wsCrDR_A = 0;
        private string wsCrDR_D = string.Empty;
        private int wsDisFood = 0;
        int wsSts_Ind = 0;
        int wsRes_Ty = 0;
        private string wsReInstB_Dt = string.Empty;
        private string wsReInst_Rson = string.Empty;
        int wsRmChInd = 0;
        int wsK_Ind = 0, wsGr_Ldr = 0, wsRmBlk_Amd = 0;
        string wsFlxiRmTy = string.Empty;
        int wsOvrBlkBk = 0, wsBlkAdj = 0, wsC5Id = 0;
        private string wsCmpl_Rem = string.Empty;

        private Int64 wsPmrno = 0;

        /// <summary>
        /// All of these start empty, so an empty-string test can tell whether a value has been
        /// filled since the instance was created.
        /// </summary>
        private string wsAdt = string.Empty, wsAtm = string.Empty, wsAfl = string.Empty, wsDdt = string.Empty, wsDtm = string.Empty, wsDfl = string.Empty, wsRmty = string.Empty, wsRms = string.Empty, wsRtty = string.Empty;

        private string wsUpRms = string.Empty, wsUpResTy = string.Empty, wsUpRes = string.Empty;

        /// <summary>
        /// wsTramt is a decimal, while wsTramt_f on the next line is a double; moving a value
        /// between the two requires an explicit conversion, and that conversion can round.
        /// </summary>
        private decimal wsTramt = 0;
        private double wsTramt_f = 0, wsEaamt_f = 0, wsEcam1_f = 0, wsEcam2_f = 0, wsEcam3_f = 0, wsPlnAmt_f = 0, wsPcam1_f = 0, wsPcam2_f = 0, wsPcam3_f = 0, wsEaamt = 0, wsEcam1 = 0, wsEcam2 = 0, wsEcam3 = 0, wsEcam4 = 0, wsPlnAmt = 0, wsPcam1 = 0, wsPcam2 = 0, wsPcam3 = 0;

        /// <summary>
        /// wsTrdp and the two fields after it are float, a third numeric type beside decimal and
        /// double in this class, so combining them with those types also needs casts.
        /// </summary>
        private float wsTrdp = 0;
        private float wsTrda = 0, wsTrdaF = 0;
        private string wsTrdn = string.Empty, wsTrdty = string.Empty, wsGgend = string.Empty;
        private Int64 wsPGid = 0, wsCGid = 0;
        private string wsStrPGid = "", wsStrCGid = "";
        private string wsGtit = string.Empty, wsGfnm = string.Empty, wsGlnm = string.Empty, wsGa1 = string.Empty, wsGa2 = string.Empty, wsGa3 = string.Empty, wsGcity = string.Empty, wsGzip = string.Empty,
        wsGcntr = string.Empty, wsGWa1 = string.Empty, wsGWa2 = string.Empty, wsGWa3 = string.Empty, wsGWcity = string.Empty, wsGWzip = string.Empty, wsGWcntr = string.Empty, wsGNat = string.Empty,
        wsGrtel = string.Empty, wsGotel = string.Empty, wsGmob = string.Empty, wsGfax = string.Empty, wsGeml = string.Empty, wsGeml2 = string.Empty, wsDob = string.Empty, wsGstCmp = string.Empty,
        wsDocTy = string.Empty, wsDocNo = string.Empty, wsProf = string.Empty, wsPOBirth = string.Empty, wsWedAtHtl = string.Empty, wsDOAnniv = string.Empty, wsSpName = string.Empty, wsSpDOB = string.Empty, wsPob = string.Empty,
        wsGstUdt = string.Empty, wsGUpdt = string.Empty;

        private float wsCrcno = 0;
        private string wsCres = string.Empty, wsCreq = string.Empty, wsCdt = string.Empty, wsCby = string.Empty;
        float wsPmcno = 0;

        private string wsTDate = string.Empty, wsTRtty = string.Empty;
        private double wsCTTa1 = 0, wsCTTa2 = 0, wsCTTa3 = 0, wsCTTa4 = 0, wsCTEcAmt1 = 0, wsCTEcAmt2 = 0, wsCTEcAmt3 = 0, wsCTEaAmt = 0;
        /// <summary>
        /// These three strings start as null, unlike the empty-string defaults around them, so
        /// calling an instance method on one before it is assigned throws a NullReferenceException.
        /// </summary>
        private string wsCTRtTyn = null;
        private double wsTrfDPER = 0, wsTrfDAMT = 0;
        private string wsETECmpId = null, wsETETrvId = null;
        private double wsETEaAmt = 0, wsETEcAmt1 = 0, wsETEcAmt2 = 0, wsETEcAmt3 = 0;
        int wsRS_IND = 0;

        string wsTERmTy = "";
        string wsTrfDTY = string.Empty, wsTrfDRES = string.Empty;

        string updres = string.Empty;
        Int64 VBLKNO = 0;

        private int vUsrBlkPrv = 0;

        private Int64 vOldBlkNo = 0;

        private string wsSourceID = string.Empty;

        private int wsS_N = 0;
        private string wsR_I = string.Empty, wsO_I = string.Empty;
        private int wsS_IND = 0;
        private string wsS_DTa = string.Empty, wsE_DTa = string.Empty;
        private double wsC_A = 0;
        private string wsC_NRa = string.Empty, wsC_BYa = string.Empty, wsC_DTa = string.Empty, wsU_BYa = string.Empty, wsCUR_I = string.Empty;
        private int wsA_INDa = 0, wsB_INDa = 0, wsC_IND = 0, wsCHR_R = 0, wsQ_T = 0;
        private string wsC_ID = string.Empty, wsUnit = string.Empty;


        /// <summary>
        /// The Amd-suffixed fields mirror the unsuffixed set above, with matching names, types and
        /// defaults. This lets both sets of values be held on one instance at the same time.
        /// </summary>
        private int wsS_NAmd = 0;
        private string wsSeqAmd = string.Empty,  wsR_IAmd = string.Empty, wsO_IAmd = string.Empty;
        private int wsS_INDAmd = 0;
        private string wsS_DTaAmd = string.Empty, wsE_DTaAmd = string.Empty;
        private double wsC_AAmd = 0;
        private string wsC_NRaAmd = string.Empty, wsC_BYaAmd = string.Empty, wsC_DTaAmd = string.Empty,wsU_BYaAmd = string.Empty, wsU_DTaAmd = string.Empty, wsCUR_IAmd = string.Empty;
        private int wsA_INDaAmd = 0, wsB_INDaAmd = 0, wsC_INDAmd = 0, wsCHR_RAmd = 0, wsQ_TAmd = 0;
        private string wsC_IDAmd = string.Empty, wsUnitAmd = string.Empty;

        /// <summary>
        /// This group has its own Amd-suffixed mirror further down, again with the same names and
        /// types so the two can be held side by side.
        /// </summary>
        private string wsSNO = string.Empty;
        private string  wsPID = string.Empty;
        private int wsSRNO = 0;
        private string wsSDT = string.Empty, wsEDT = string.Empty;
        private int wsRIND= 0;
        private string wsRCD = string.Empty;
        private int wsPIND = 0;
        private string wsCUR = string.Empty;
        private int wsQTY = 0;
        private string wsITID = string.Empty,  wsITNM = string.Empty;
        private double wsRTA = 0,  wsRTC1 = 0, wsRTC2 = 0, wsRTC3 = 0, wsRTRM = 0;
        private int wsCHD = 0, wsBIND = 0, wsCIND = 0, wsDIND = 0, wsEIND = 0, wsFIND = 0;
        private string wsCHTY = string.Empty,  wsRVOT = string.Empty, wsRVID = string.Empty,  wsHIND = string.Empty;
        private int wsGIND = 0;
        private string wsPNM = string.Empty;

        /// <summary>
        /// wsSNOAmd and the fields after it are the Amd-suffixed counterparts of the group that
        /// starts at wsSNO, and they also start at empty or zero.
        /// </summary>
        private string wsSNOAmd= string.Empty;

        private string wsSEQNOAmd = string.Empty;
        private string wsPIDAmd = string.Empty;
        private int wsSRNOAmd = 0;
        private string wsSDTAmd = string.Empty, wsEDTAmd = string.Empty;
        private int wsRINDAmd = 0;
        private string wsRCDAmd = string.Empty;
        private int wsPINDAmd= 0;
        private string wsCURAmd = string.Empty;
        private int wsQTYAmd = 0;
        private string wsITIDAmd = string.Empty, wsITNMAmd = string.Empty;
        private double wsRTAAmd= 0, wsRTC1Amd = 0, wsRTC2Amd = 0, wsRTC3Amd = 0, wsRTRMAmd = 0;
        private int wsCHDAmd = 0, wsBINDAmd = 0, wsCINDAmd = 0, wsDINDAmd = 0, wsEINDAmd = 0, wsFINDAmd = 0;
        private string  wsCHTYAmd = string.Empty, wsRVOTAmd = string.Empty, wsRVIDAmd = string.Empty, wsHINDAmd = string.Empty;
        private int wsGINDAmd = 0;
        private string wsPNMAmd = string.Empty, wsRNOAmd = string.Empty;

        
        /// <summary>
        /// All numeric fields in this group start at 0 and all strings start empty, so a 0 here can
        /// mean either that nothing was assigned or that 0 was set on purpose.
        /// </summary>
        private int wsBS = 0;
        private string wsG_TY = string.Empty;
        private int  wsG_SNO = 0;
        private int wsG_SEQNO = 0;
        private string wsP_ID = string.Empty,  wsG_NM = string.Empty, wsG_ADD1 = string.Empty, wsG_ADD2 = string.Empty, wsG_ADD3 = string.Empty;
        private Int64 wsT_REG_NO = 0;
        private string wsT_ROOM_NO = string.Empty, wsSETL_ID = string.Empty, wsC_BY = string.Empty, wsC_DT = string.Empty, wsUPDATE_BY = string.Empty, wsUPDATE_DT = string.Empty;
        private Int64 wsG_ID = 0;
        private int wsH_IND = 0, wsI_IND = 0;
        private string wsJ_IND = string.Empty, wsK_NM = string.Empty, wsL_ID = string.Empty, wsM_ID = string.Empty;
        /// <summary>
        /// wsN_NO has no initializer, but as an int instance field it still starts at 0, the same
        /// as the fields that are zeroed explicitly.
        /// </summary>
        private int wsN_NO;
        private string wsRm_Ex = string.Empty, wsRm_No = string.Empty, wgRm_Ex = string.Empty;
        private int wsInf_Ind = 0, wsS_NO = 0;
        private string wsU_DT = string.Empty;
        private int wsE_ST = 0;
        private string wsS_DT = string.Empty, wsE_DT = string.Empty;
        private string wsR_ID = string.Empty, wsG_IDR = string.Empty, wsSP_ID = string.Empty;
        private int wsAS_S = 0;
        private string wsAS_R = string.Empty;
        private int wsAS_E1 = 0, wsAS_E2 = 0, wsAS_T = 0, wsP_R = 0;
        private string wsU_BY = string.Empty;
        private int wsA_IND = 0, wsB_IND = 0;
        private string wsC_NR = string.Empty;
        private int wsD_SN = 0;
        private string wsAS_S2 = "";
        private string wsSP_TX = "";
        private int wsP_IND = 0, wsD_IND = 0;
        private string wsA_DT = string.Empty,  wsD_DT = string.Empty, wsA_FL = string.Empty, wsD_FL = string.Empty, wsPT_TY = string.Empty, wsDT_TY = string.Empty;
        private string wsP_DR = string.Empty, wsD_DR = string.Empty, wsA_Amt = string.Empty, wsD_Amt = string.Empty, wsG_Sal = string.Empty;
        
        /// <summary>
        /// e4_ind, wsReqTy (1), sLanguage ("E") and strNullVal ("NULL") are among the few fields in
        /// this class whose starting value is neither empty nor zero.
        /// </summary>
        private string e4_ind = "1";

        /// <summary>
        /// These fields and the DateTime fields below are separate from the current-value fields,
        /// so an earlier value can be held alongside a newer one for comparison.
        /// </summary>
        private string OldArrTime = "", OldDeptTime = "", OldRmTypeID = "", OldGuestPartyName = "";
        int OldNoOfRooms = 0;

        private string wsNewRoomNo = "";

        bool isRoomReAllocate = false;

        private string wsPPNo = string.Empty, wsPPIPlace = string.Empty;
        private string wsPPISDt = string.Empty, wsPPEDt = string.Empty, wsCctype = string.Empty, wsCcnum = string.Empty, wsCcexp = string.Empty, wsCldNm1 = string.Empty, wsCldDob1 = string.Empty, wsCldNm2 = string.Empty, wsCldDob2 = string.Empty, wsVisaNo = string.Empty, wsVisaIPlace = string.Empty;
        private string wsVisaISDt = string.Empty, wsVisaEDt = string.Empty, wsTNT_DT = string.Empty;

        /// <summary>
        /// noofNgts, pax and the revenue doubles start at 0, so sums built from them before they
        /// are loaded come out as 0 rather than failing.
        /// </summary>
        private string cmpnyid = "", Locid = "", gstID = "", chkinDt = "", RegNo = "", chkoutDt = "";
        private int noofNgts = 0;
        private string RmNo = "", mdStlId = "";
        private double TariffAmt = 0, BillAmt = 0;
        private int pax = 0;
        private double RmRev = 0, FdRev = 0, BevgRev = 0, LqrRev = 0, SmkRev = 0, OthrRev = 0;
        private int U_ind = 0;
        private string U_dt = "";
        private int B_ind = 0;
        private string LcSubNm = "";
        int TarifOccFor = 0;
        private string PmsgstID = "";
        private string Gs_No = "", SECNAR = "", SECDT = "", TRNSNAR = "", TRNSDT = "", DSECNAR = "", DSECDT = "", DTRNSNAR = "", DTRNSDT = "", PTC = "", DTC = "";
        private string PCURID = "", PTRANSID = "", PADLIND = "";
        private string DCURID = "", DTRANSID = "", DADLIND = "";
        private string PTCCHD = "", PDISCADL = "", PDISCCHD = "", PDISCNAR = "";
        private string DTCCHD = "", DDISCADL = "", DDISCCHD = "", DDISCNAR = "";
        private string PTRANSNO = "", DTRANSNO = "", GRTX_IND = "";

        private string wsRsFdate = "", wsRsFTime = "", wsRsTDate = "", wsRsTTime = "", wsRsRmType = "", wsRsRtType = "", wsRsNar = "", wsRsCBy = "", wsRsCdt = "", wsRsUBy = "", wsRsPlan = "", wsRsUDt = "", wsRsCind = "", wsRsDiscPer = "", wsRsDiscRsn = "", wsRsDiscTypeId = "";
        /// <summary>
        /// strNullVal holds the four-character text NULL, not a null reference, so
        /// string.IsNullOrEmpty returns false for it.
        /// </summary>
        string strNullVal = "NULL";


        /// <summary>
        /// new DateTime() equals DateTime.MinValue, so comparing against DateTime.MinValue tells
        /// whether these dates have been assigned.
        /// </summary>
        private DateTime dtOldArrDt = new DateTime();
        private DateTime dtOldDeptDt = new DateTime();

        private string newPrtyId = "", newPrtyNm = "";

        private string crSql = "";
         /// <summary>
         /// The parameterless constructor keeps this "WS" default, and the three-argument
         /// constructor replaces it with its first argument.
         /// </summary>
         String crCompanyID = "WS";
        /// <summary>
        /// This field is created by its initializer before either constructor body runs, so it
        /// cannot receive the connection string that the three-argument constructor stores
        /// afterwards.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        int crGstTitId = 0;
        /// <summary>
        /// crGdsCode, crPMENo and notifRq are public fields rather than properties, so callers read
        /// and write them directly with no accessor in between.
        /// </summary>
        public string crGdsCode = string.Empty;
        public Int64 crPMENo = 0;
        public string notifRq = "";
        private int intAChrAmd = 0;
        private int intPkgAmd = 0;
        private string strTrvAgentId = string.Empty;
        private string z4Ind = "";
        private string y4Ind = string.Empty;
        private string x4Ind = string.Empty;

        private int bkrId = 0;


        /// <summary>
        /// Each booking instance owns its own clsInterSNX and DataTable, so two instances never
        /// share these objects through this code.
        /// </summary>
        clsInterSNX objIntr = new clsInterSNX();
        DataTable dsCont = new DataTable();

        /// <summary>
        /// The three StringBuilders live for the whole lifetime of the instance, so text appended
        /// in one call stays there unless a later call clears or replaces it.
        /// </summary>
        StringBuilder wL1 = new StringBuilder();
        StringBuilder wL2 = new StringBuilder();
        StringBuilder wSub = new StringBuilder();
        string LSno = string.Empty, LType = string.Empty;

        clsExceptionSNX objErr = new clsExceptionSNX();

        DataTable dtTemplt = new DataTable();
        string _cmpNm = "";
        /// <summary>
        /// Each of these three tables starts with no columns or rows, so lookups against them
        /// before they are filled find nothing.
        /// </summary>
        DataTable csRateTbl = new DataTable(), csCurTbl = new DataTable(), csRmtyTbl = new DataTable();

        /// <summary>
        /// Only the field initializers run for this constructor: the company ID stays "WS", and
        /// every other field keeps its declared default.
        /// </summary>
        public clsBookingSNX()
        {

        }
        /// <summary>
        /// The arguments are stored without any checks, so a null or empty argument is kept as it
        /// is. The field initializers have already run by the time this body executes.
        /// </summary>
        public clsBookingSNX(string crCompID, string crCon, string crPID)
        {
            crConString = crCon;
            crCompanyID = crCompID;            
            crPropertyID = crPID;
        }
    }
}
