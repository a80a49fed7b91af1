/*
 * Holds the state of clsBookingRTR: public cr-prefixed properties that read and write stored
 * reservation pieces and settings, a large set of working fields, helper objects created for each
 * instance, and two constructors. The properties pass values straight through, with no checks or
 * conversion. Field initializers run before either constructor body, so each new instance starts
 * with empty strings, zeros and fresh helper objects. The three-argument constructor then records
 * the connection string, company id and property id; the parameterless one leaves those at their
 * declared defaults.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Each cr-prefixed property below is a plain pass-through over one stored field, with no
        /// null check or validation, so whatever a caller assigns, including null, is what later
        /// reads return.
        /// </summary>
        public crGroup crResGroup { get => resGroup; set => resGroup = value; }
        /// <summary>
        /// The mapping is offset by one: crResBooker reads and writes resBooker1, and crResBooker1
        /// reads and writes resBooker2, so a maintainer matching names by suffix will pick the
        /// wrong booker.
        /// </summary>
        public crBooker crResBooker { get => resBooker1; set => resBooker1 = value; }
        public crBooker crResBooker1 { get => resBooker2; set => resBooker2 = value; }
        /// <summary>
        /// Arrays are reference types, so the getter hands out the stored array itself and the
        /// setter keeps the caller's array. Changing an element through either path changes this
        /// object's state, and assigning null leaves the property null rather than an empty array.
        /// </summary>
        public crPackage[] crResPackage { get => resPackage; set => resPackage = value; }
        public crRouting1[] crResRoute1 { get => resRouting1; set => resRouting1 = value; }
        public crRouting2[] crResRoute2 { get => resRouting2; set => resRouting2 = value; }
        public crAutoCharge[] crResAutoCh { get => resAutoCharge; set => resAutoCharge = value; }
        public crPickDrop crResPickDrop { get => resPickDrop; set => resPickDrop = value; }
        /// <summary>
        /// These string settings are plain stored values with no trimming or format check, so an
        /// empty string and null are both possible and stay distinct.
        /// </summary>
        public string crWebSource { get => webSource; set => webSource = value; }
        public string crWebSourceCode { get => webSourceCode; set => webSourceCode = value; }
        public string crWebRefPMS { get => webRefPms; set => webRefPms = value; }
        public string crWebRefCRS { get => webRefCrs; set => webRefCrs = value; }
        public string crWebToken { get => webToken; set => webToken = value; }
        public string crTimeSpan { get => timeSpan; set => timeSpan = value; }
        public string crPortal { get => portal; set => portal = value; }
        public string crOtaShrtNm { get => otaShrtNm; set => otaShrtNm = value; }
        public string crChmgrMode { get => chmgrMode; set => chmgrMode = value; }
        public string crChmgrResId { get => chmgrResId; set => chmgrResId = value; }
        /// <summary>
        /// The list is shared by reference in both directions, just like the arrays above, so Add
        /// or Remove calls made by a caller after assignment are visible through this property.
        /// </summary>
        public List<string> crLstChmgrIds { get => chmgrIds; set => chmgrIds = value; }
        /// <summary>
        /// The three-argument constructor sets this property, which writes companyId. Assigning it
        /// later replaces that value for the rest of the instance's life.
        /// </summary>
        public string crCompanyID { get => companyId; set => companyId = value; }

        /// <summary>
        /// The flag starts true, so code that reads it before anything assigns it sees the enabled
        /// case, unlike the bool fields further down that start false.
        /// </summary>
        protected bool IsTrfYrAppl = true;
        /// <summary>
        /// The counter starts at 0 for each new instance; nothing here resets it, so it keeps
        /// counting for as long as the same object is reused.
        /// </summary>
        protected int cnt = 0;
        /// <summary>
        /// The text starts empty rather than null, so length or equality checks on it do not need a
        /// null guard until some code assigns null.
        /// </summary>
        protected string LogErr = string.Empty;
        /// <summary>
        /// Fields declared without an access modifier are private to clsBookingRTR. The protected
        /// ones around them can also be reached from derived classes, which matters if a field is
        /// renamed or its type is changed.
        /// </summary>
        string wsReqFrom = string.Empty;
        protected string wsGuestSta = string.Empty;
        protected string wschannel = string.Empty;
        protected string wsvoucherNo = string.Empty;
        protected string wsRefNo = string.Empty;
        protected string wsProm = string.Empty;
        /// <summary>
        /// A short holds values from -32768 to 32767; assigning a larger int result needs an
        /// explicit cast, and in an unchecked context that cast wraps, for example 40000 becomes
        /// -25536.
        /// </summary>
        protected short wsRtFix = 0;
        protected string wsResMode = string.Empty;
        string wsCrEno = string.Empty;
        protected string wsCurid = string.Empty;
        protected string CRSUserID = string.Empty;
        /// <summary>
        /// Unlike most string fields here, this one starts as the one-letter value E instead of
        /// empty, so code reading it before any assignment sees that value.
        /// </summary>
        protected string sLanguage = "E";
        /// <summary>
        /// A decimal default of 0 means any value divided by this field before it is set throws
        /// DivideByZeroException, whereas the double fields below would give Infinity or NaN
        /// instead.
        /// </summary>
        protected decimal wsConvr = 0;
        protected string wsCrLid = string.Empty;
        string wsCrLnm = string.Empty;
        string wsCrcdt = string.Empty;
        protected string wsCrcby = string.Empty;
        string wsCrudt = string.Empty;
        protected string wsPlnid = string.Empty;
        protected string wsRemr1 = string.Empty;
        protected string wsRemr2 = string.Empty;
        protected string wsRemr3 = string.Empty;
        protected string wsCheckin = string.Empty;
        protected string wsFoIns = string.Empty;
        protected string wsVstSts = string.Empty;
        protected string wsPaymd = string.Empty;
        protected string wsCcid = string.Empty;
        string wsCcnm = string.Empty;
        protected string wsCcno = string.Empty;
        protected string wsCcedt = string.Empty;
        protected string wsBsrc = string.Empty;
        protected string wsMksgt = string.Empty;
        protected string wsGTy = string.Empty;
        protected string wsBinst = string.Empty;
        protected string wsGrp = string.Empty;
        protected string wsSalp = string.Empty;
        string wsCid = string.Empty;
        protected string strComPmsId = string.Empty;
        protected string wsCnm = string.Empty;
        protected string wsCa1 = string.Empty;
        protected string wsCa2 = string.Empty;
        protected string wsCa3 = string.Empty;
        protected string wsCcity = string.Empty;
        protected string wsCzip = string.Empty;
        string wsCcntr = string.Empty;
        protected string wsCtel1 = string.Empty;
        string wsCtel2 = string.Empty;
        string wsCmob = string.Empty;
        string wsCfax = string.Empty;
        string wsCeml = string.Empty;
        protected string strTravCrsId = string.Empty;
        protected string strTravPmsId = string.Empty;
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
        protected string strBkPmsId = string.Empty;
        string strBkTitle = string.Empty;
        string wsBfnm = string.Empty;
        string wsBlnm = string.Empty;
        protected string wsBa1 = string.Empty;
        protected string wsBa2 = string.Empty;
        protected string wsBa3 = string.Empty;
        protected string wsBcity = string.Empty;
        protected string wsBzip = string.Empty;
        string wsBcntr = string.Empty;
        protected string wsBrtel = string.Empty;
        string wsBotel = string.Empty;
        string wsBmob = string.Empty;
        string wsBfax = string.Empty;
        protected string wsBeml = string.Empty;
        string wsBCmId = string.Empty;
        string wsBCId = string.Empty;
        string wsBTId = string.Empty;
        protected string Decim_Nm = string.Empty;
        /// <summary>
        /// This SQL text field and crSql further down both start empty; when statements are built
        /// by appending to a field, the text has to be reset between uses so an earlier statement
        /// is not carried into a later one.
        /// </summary>
        protected string SQL = string.Empty;
        /// <summary>
        /// Both numeric format settings start at 0 and the two currency strings start empty, so any
        /// formatting done before they are set works from those blank values.
        /// </summary>
        protected int DefaultDtFormat = 0;
        protected string CurrencyFormat = "";
        protected string CurrencyDeLimit = "";
        protected int CurrencyDecLength = 0;
        protected string BaseCurId = "";
        bool FornCurAppl = false;
        protected int DefaultNameInd = 0;
        protected bool MultiLingualInd = false;
        /// <summary>
        /// Each of these byte fields holds 0 to 255 and starts at 0, so an unset field reads the
        /// same as an explicit 0.
        /// </summary>
        protected byte JJ_IND = 0;
        protected byte K2_IND = 0;
        protected byte J2_IND = 0;
        protected byte W3_IND = 0;
        protected byte J1_IND = 0;
        string eStr = string.Empty;
        protected string wsPsNar = "";
        protected string wsVisitPurpose = "";
        string wsLoyalty = "";
        string wsGreenTax = "";
        protected string wsSharer = "";
        protected string wsGTax = "";
        protected string wsPBillNo = "";
        protected string wsUPLN = "";
        protected string wsAt1Dt = "";
        protected string wsED = "";
        protected string wsRTCLS = "";
        /// <summary>
        /// Both bool fields start false, so any branch guarded by them is skipped unless code sets
        /// them to true first.
        /// </summary>
        protected bool wsPkChrg = false;
        protected bool wsDpChrg = false;
        /// <summary>
        /// This field starts at 1 rather than 0, so a fresh instance already carries that value in
        /// any comparison made before assignment.
        /// </summary>
        protected short wsReqTy = 1;
        /// <summary>
        /// A long goes past int's limit of 2,147,483,647, so numbers above that limit fit here
        /// without overflow.
        /// </summary>
        long wsCrrno = 0;
        long wsCrdno = 0;
        /// <summary>
        /// This double amount sits next to the string field wsCrDR_D; the two are kept apart, so
        /// each has to be set on its own.
        /// </summary>
        protected double wsCrDR_A = 0.0;
        protected string wsCrDR_D = string.Empty;
        protected int wsDisFood = 0;
        int wsSts_Ind = 0;
        protected int wsRes_Ty = 0;
        protected string wsReInstB_Dt = string.Empty;
        protected string wsReInst_Rson = string.Empty;
        protected int wsRmChInd = 0;
        protected int wsK_Ind = 0;
        protected int wsGr_Ldr = 0;
        protected int wsRmBlk_Amd = 0;
        protected string wsFlxiRmTy = string.Empty;
        protected int wsOvrBlkBk = 0;
        protected int wsBlkAdj = 0;
        protected int wsC5Id = 0;
        protected string wsCmpl_Rem = string.Empty;
        protected long wsPmrno = 0;
        protected string wsAdt = string.Empty;
        protected string wsAtm = string.Empty;
        protected string wsAfl = string.Empty;
        protected string wsDdt = string.Empty;
        protected string wsDtm = string.Empty;
        protected string wsDfl = string.Empty;
        protected string wsRmty = string.Empty;
        protected string wsRms = string.Empty;
        protected string wsRtty = string.Empty;
        protected string wsUpRms = string.Empty;
        protected string wsUpResTy = string.Empty;
        protected string wsUpRes = string.Empty;
        /// <summary>
        /// wsTramt is a decimal while the amount fields after it are doubles. Mixing them needs an
        /// explicit cast, and the results differ: 0.1 + 0.2 is exactly 0.3 in decimal but
        /// 0.30000000000000004 in double.
        /// </summary>
        protected decimal wsTramt = 0;
        /// <summary>
        /// The _f amounts and their unsuffixed partners, such as wsEaamt_f and wsEaamt, are
        /// separate fields that both start at 0, so setting one never updates the other.
        /// </summary>
        protected double wsTramt_f = 0;
        protected double wsEaamt_f = 0;
        protected double wsEcam1_f = 0;
        protected double wsEcam2_f = 0;
        protected double wsEcam3_f = 0;
        protected double wsPlnAmt_f = 0;
        protected double wsPcam1_f = 0;
        protected double wsPcam2_f = 0;
        protected double wsPcam3_f = 0;
        protected double wsEaamt = 0;
        protected double wsEcam1 = 0;
        protected double wsEcam2 = 0;
        protected double wsEcam3 = 0;
        double wsEcam4 = 0;
        protected double wsPlnAmt = 0;
        protected double wsPcam1 = 0;
        protected double wsPcam2 = 0;
        protected double wsPcam3 = 0;
        /// <summary>
        /// These float fields keep only about seven significant digits, so a value such as
        /// 12345678.9 is stored as 12345679; they also need a cast when combined with the decimal
        /// and double fields.
        /// </summary>
        protected float wsTrdp = 0;
        protected float wsTrda = 0;
        protected float wsTrdaF = 0;
        protected string wsTrdn = string.Empty;
        protected string wsTrdty = string.Empty;
        protected string wsGgend = string.Empty;
        /// <summary>
        /// wsPGid and wsCGid are numeric, while wsStrPGid and wsStrCGid hold strings. The two forms
        /// are separate fields, so changing one leaves the other unchanged.
        /// </summary>
        protected long wsPGid = 0;
        protected long wsCGid = 0;
        string wsStrPGid = "";
        protected string wsStrCGid = "";
        protected string wsGtit = string.Empty;
        protected string wsGfnm = string.Empty;
        protected string wsGlnm = string.Empty;
        protected string wsGa1 = string.Empty;
        protected string wsGa2 = string.Empty;
        protected string wsGa3 = string.Empty;
        protected string wsGcity = string.Empty;
        protected string wsGzip = string.Empty;
        protected string wsGcntr = string.Empty;
        string wsGWa1 = string.Empty;
        string wsGWa2 = string.Empty;
        string wsGWa3 = string.Empty;
        string wsGWcity = string.Empty;
        string wsGWzip = string.Empty;
        string wsGWcntr = string.Empty;
        protected string wsGNat = string.Empty;
        protected string wsGrtel = string.Empty;
        string wsGotel = string.Empty;
        protected string wsGmob = string.Empty;
        string wsGfax = string.Empty;
        protected string wsGeml = string.Empty;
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
        float wsCrcno = 0;
        string wsCres = string.Empty;
        string wsCreq = string.Empty;
        string wsCdt = string.Empty;
        string wsCby = string.Empty;
        float wsPmcno = 0;
        protected string wsTDate = string.Empty;
        protected string wsTRtty = string.Empty;
        protected double wsCTTa1 = 0;
        protected double wsCTTa2 = 0;
        protected double wsCTTa3 = 0;
        protected double wsCTTa4 = 0;
        protected double wsCTEcAmt1 = 0;
        protected double wsCTEcAmt2 = 0;
        protected double wsCTEcAmt3 = 0;
        protected double wsCTEaAmt = 0;
        /// <summary>
        /// wsCTRtTyn, wsETECmpId and wsETETrvId start as null, not empty. Calling string members
        /// such as Length or Trim on them before assignment throws NullReferenceException, unlike
        /// the string fields around them.
        /// </summary>
        protected string wsCTRtTyn = null;
        protected double wsTrfDPER = 0.0;
        protected double wsTrfDAMT = 0.0;
        protected string wsETECmpId = null;
        protected string wsETETrvId = null;
        protected double wsETEaAmt = 0;
        protected double wsETEcAmt1 = 0;
        protected double wsETEcAmt2 = 0;
        protected double wsETEcAmt3 = 0;
        protected int wsRS_IND = 0;
        protected string wsTERmTy = "";
        protected string wsTrfDTY = string.Empty;
        protected string wsTrfDRES = string.Empty;
        string updres = string.Empty;
        /// <summary>
        /// These block numbers are Int64 while vUsrBlkPrv is Int32, so copying a block number into
        /// an Int32 needs an explicit cast and can lose the high part.
        /// </summary>
        protected Int64 VBLKNO = 0;
        protected Int32 vUsrBlkPrv = 0;
        Int64 vOldBlkNo = 0;
        protected string wsSourceID = string.Empty;
        Int64 BlockNo = 0;
        protected string OldBlockSno = "";
        /// <summary>
        /// This group and the Amd-suffixed group after it hold values in parallel, wsS_N with
        /// wsS_NAmd and wsC_A with wsC_AAmd. They have no link to each other, so each one has to be
        /// filled on its own.
        /// </summary>
        int wsS_N = 0;
        string wsR_I = string.Empty;
        string wsO_I = string.Empty;
        int wsS_IND = 0;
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
        /// The Amd group adds fields with no unsuffixed twin, wsSeqAmd and wsU_DTaAmd, so the two
        /// groups do not line up one to one.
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
        /// <summary>
        /// This group has its own Amd mirror that starts at wsSNOAmd; that mirror again adds fields
        /// with no twin here, wsSEQNOAmd and wsRNOAmd.
        /// </summary>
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
        string wsRVID = string.Empty;
        string wsHIND = string.Empty;
        int wsGIND = 0;
        string wsPNM = string.Empty;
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
        double wsRTAAmd = 0;
        double wsRTC1Amd = 0;
        double wsRTC2Amd = 0;
        double wsRTC3Amd = 0;
        double wsRTRMAmd = 0;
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
        /// <summary>
        /// The fields from here on start at 0 or empty. wsT_REG_NO is Int64 and wsG_ID is long; the
        /// two names mean the same 64-bit type.
        /// </summary>
        int wsBS = 0;
        string wsG_TY = string.Empty;
        int wsG_SNO = 0;
        int wsG_SEQNO = 0;
        string wsP_ID = string.Empty;
        string wsG_NM = string.Empty;
        string wsG_ADD1 = string.Empty;
        string wsG_ADD2 = string.Empty;
        string wsG_ADD3 = string.Empty;
        Int64 wsT_REG_NO = 0;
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
        protected string wgRm_Ex = string.Empty;
        protected int wsInf_Ind = 0;
        /// <summary>
        /// This is the one field here declared without an initializer. As an int field it still
        /// starts at the language default 0, so it reads the same as its initialized neighbours.
        /// </summary>
        int wsS_NO;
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
        string wsAS_S2 = "";
        string wsSP_TX = "";
        protected int wsP_IND = 0;
        protected int wsD_IND = 0;
        protected string wsA_DT = string.Empty;
        protected string wsD_DT = string.Empty;
        protected string wsA_FL = string.Empty;
        protected string wsD_FL = string.Empty;
        protected string wsPT_TY = string.Empty;
        protected string wsDT_TY = string.Empty;
        protected string wsP_DR = string.Empty;
        protected string wsD_DR = string.Empty;
        protected string wsA_Amt = string.Empty;
        protected string wsD_Amt = string.Empty;
        string wsG_Sal = string.Empty;
        /// <summary>
        /// This string starts as the digit 1, not empty; a comparison with "1" is therefore true on
        /// a fresh instance.
        /// </summary>
        string e4_ind = "1";
        /// <summary>
        /// The Old-prefixed fields start empty or 0, so before any value is loaded into them a
        /// comparison against current values finds a difference whenever the current value is set.
        /// </summary>
        protected string OldArrTime = "";
        protected string OldDeptTime = "";
        protected string OldRmTypeID = "";
        protected string OldGuestPartyName = "";
        protected int OldNoOfRooms = 0;
        string wsNewRoomNo = "";
        /// <summary>
        /// Starts false. Together with wsNewRoomNo it is only per-instance state, so reusing one
        /// object keeps whatever an earlier call left here.
        /// </summary>
        protected bool isRoomReAllocate = false;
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
        /// From here the fields start with "" instead of string.Empty. The two are the same value,
        /// so equality checks and IsNullOrEmpty treat them alike.
        /// </summary>
        string cmpnyid = "";
        string Locid = "";
        string gstID = "";
        string chkinDt = "";
        string RegNo = "";
        string chkoutDt = "";
        int noofNgts = 0;
        string RmNo = "";
        string mdStlId = "";
        /// <summary>
        /// The money fields here are doubles that start at 0.0; the int counts beside them,
        /// noofNgts and pax, hold whole numbers only.
        /// </summary>
        double TariffAmt = 0.0;
        int TarifOccFor = 0;
        double BillAmt = 0.0;
        int pax = 0;
        double RmRev = 0.00;
        double FdRev = 0.00;
        double BevgRev = 0.00;
        double LqrRev = 0.00;
        double SmkRev = 0.00;
        double OthrRev = 0.00;
        int U_ind = 0;
        string U_dt = "";
        int B_ind = 0;
        string LcSubNm = "";
        string PmsgstID = "";
        string Gs_No = "";
        protected string SECNAR = "";
        protected string SECDT = "";
        protected string TRNSNAR = "";
        protected string TRNSDT = "";
        protected string DSECNAR = "";
        protected string DSECDT = "";
        protected string DTRNSNAR = "";
        protected string DTRNSDT = "";
        protected string PTC = "";
        protected string DTC = "";
        protected string PCURID = "";
        protected string PTRANSID = "";
        protected string PADLIND = "";
        protected string DCURID = "";
        protected string DTRANSID = "";
        protected string DADLIND = "";
        protected string PTCCHD = "";
        protected string PDISCADL = "";
        protected string PDISCCHD = "";
        protected string PDISCNAR = "";
        protected string DTCCHD = "";
        protected string DDISCADL = "";
        protected string DDISCCHD = "";
        protected string DDISCNAR = "";
        protected string PTRANSNO = "";
        protected string DTRANSNO = "";
        string GRTX_IND = "";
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
        /// <summary>
        /// This holds the four-letter text NULL. It is neither a null reference nor an empty
        /// string, so String.IsNullOrEmpty returns false for it.
        /// </summary>
        string strNullVal = "NULL";
        string newPrtyId = "";
        string newPrtyNm = "";
        protected string crSql = "";
        /// <summary>
        /// Each instance creates its own clsDbUtil when the object is built, before either
        /// constructor body runs, so two clsBookingRTR objects never share this helper through this
        /// field.
        /// </summary>
        protected clsDbUtil objDb = new clsDbUtil();
        int crGstTitId = 0;
        /// <summary>
        /// crPMENo and notifRq are public fields rather than properties, so callers read and write
        /// them directly with no accessor in between.
        /// </summary>
        public long crPMENo = 0;
        public string notifRq = "";
        /// <summary>
        /// These amendment counters are ints that start at 0, so an unset counter reads the same as
        /// an explicit zero.
        /// </summary>
        int intAChrAmd = 0;
        int intPkgAmd = 0;
        string strTrvAgentId = string.Empty;
        string z4Ind = "";
        string y4Ind = string.Empty;
        string x4Ind = string.Empty;
        int bkrId = 0;
        /// <summary>
        /// A new clsInterRTR is created for each instance along with the object; replacing it means
        /// assigning this field, since it has no public property.
        /// </summary>
        clsInterRTR objIntr = new clsInterRTR();
        /// <summary>
        /// dsCont and dtTemplt start as empty DataTables with no columns, so reading rows or
        /// columns from them before they are filled finds nothing rather than throwing on null.
        /// </summary>
        DataTable dsCont = new DataTable();
        /// <summary>
        /// These StringBuilder buffers live as long as the object. Text appended during one use
        /// stays until Clear is called or the field is replaced, so reused instances can carry
        /// earlier content forward.
        /// </summary>
        StringBuilder wL1 = new StringBuilder();
        StringBuilder wL2 = new StringBuilder();
        StringBuilder wSub = new StringBuilder();
        string LSno = string.Empty;
        string LType = string.Empty;
        /// <summary>
        /// A new clsException is created for each instance here, so code in derived classes can use
        /// objErr without creating one first.
        /// </summary>
        protected clsException objErr = new clsException();
        DataTable dtTemplt = new DataTable();
        string _cmpNm = "";

        /// <summary>
        /// The parameterless constructor only runs the field initializers above. Connection string,
        /// company id and property id stay at their declared defaults until a caller sets them
        /// through their properties.
        /// </summary>
        public clsBookingRTR()
        {
        }

        /// <summary>
        /// crCon and crPID go into members declared outside this block, and crCompID goes through
        /// the crCompanyID setter into companyId. None of the three arguments is checked, so null
        /// or empty values are stored as given.
        /// </summary>
        public clsBookingRTR(string crCompID, string crCon, string crPID)
        {
            // The assignments run after all field initializers, so helper objects such as objDb
            // already exist when the connection string is set; nothing here passes the string on
            // to them.
            crConString = crCon;
            crCompanyID = crCompID;
            crPropertyID = crPID;
        }
    }


}
