/*
 * Holds the working state of one booking exchange with a channel, and the SQL look-ups that map
 * channel codes onto the property's own codes. Most of the state is private fields that start as
 * empty strings or zero, plus plain get/set properties over the cr-prefixed booking parts; all of
 * it lives on the instance, so calls on one object share it. xmlBuildFetch_STMDR builds a SOAP OTA
 * read request, with a WS-Security username token, asking the channel for undelivered
 * reservations. Some look-ups take the caller's SqlCommand and clear its parameters before use and
 * again after a successful query, so one command can carry several queries. Others open their own
 * connection and work on a new command. crGetGDSUserRmRtTran reports through fields (crUser,
 * crGdsCode, crRoomType, crRateCode, crRateCodeIND) as well as its return value, so callers read
 * those fields after it runs.
 */
using System;
using System.Text;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {
        string _cmpNm = "";

        /// <summary>
        /// The fields from here to _crCompanyID back the public properties below one-for-one. None
        /// is set by a constructor except _crCompanyID, so the rest stay null or zero until a
        /// caller assigns them.
        /// </summary>
        string strTrvAgentId = string.Empty;
        private crCompanySTM _crResCompany;
        private crTrvAgentSTM _crResTrvAgent;
        private crGroupSTM _crResGroup;
        private crBookerSTM _crResBooker;
        private crBookerSTM _crResBooker1;
        /// <summary>
        /// The array-typed parts (packages, two routing kinds, auto charges) hold several entries
        /// per booking. The other parts are single objects.
        /// </summary>
        private crPackageSTM[] _crResPackage;
        private crRouting1STM[] _crResRoute1;
        private crRouting2STM[] _crResRoute2;
        private crAutoChargeSTM[] _crResAutoCh;
        private crPickDropSTM _crResPickDrop;
        private string _crWebSource;
        private string _crWebSourceCode;
        private string _crWebRefPMS;
        private string _crWebRefCRS;
        private string _crWebToken;
        private string _crTimeSpan;
        private string _crPortal;
        private string _crSoapUserId;
        private string _crSoapPsw;
        private string _crActualMode;
        private Int32 _crExCrsNo;
        private Int32 _crExPmsRNo;
        /// <summary>
        /// Declared as long, unlike the Int32 counters above it, so values past Int32.MaxValue are
        /// kept whole.
        /// </summary>
        private long _wsPmEno;
        /// <summary>
        /// Backs crCompanyID. The SQL look-ups below that filter by company read this field through
        /// the property, not their name arguments.
        /// </summary>
        private string _crCompanyID;

        /// <summary>
        /// Each property below only reads or writes its backing field, with no validation. Array
        /// properties hand out the stored array reference, so changes a caller makes to its
        /// elements are seen by this instance.
        /// </summary>
        public crCompanySTM crResCompany
        {
            get
            {
                return _crResCompany;
            }
            set
            {
                _crResCompany = value;
            }
        }

        public crTrvAgentSTM crResTrvAgent
        {
            get
            {
                return _crResTrvAgent;
            }
            set
            {
                _crResTrvAgent = value;
            }
        }

        public crGroupSTM crResGroup
        {
            get
            {
                return _crResGroup;
            }
            set
            {
                _crResGroup = value;
            }
        }

        public crBookerSTM crResBooker
        {
            get
            {
                return _crResBooker;
            }
            set
            {
                _crResBooker = value;
            }
        }

        /// <summary>
        /// A second booker slot of the same type as crResBooker, kept separately so both can be
        /// carried at once.
        /// </summary>
        public crBookerSTM crResBooker1
        {
            get
            {
                return _crResBooker1;
            }
            set
            {
                _crResBooker1 = value;
            }
        }

        public crPackageSTM[] crResPackage
        {
            get
            {
                return _crResPackage;
            }
            set
            {
                _crResPackage = value;
            }
        }

        public crRouting1STM[] crResRoute1
        {
            get
            {
                return _crResRoute1;
            }
            set
            {
                _crResRoute1 = value;
            }
        }

        public crRouting2STM[] crResRoute2
        {
            get
            {
                return _crResRoute2;
            }
            set
            {
                _crResRoute2 = value;
            }
        }

        public crAutoChargeSTM[] crResAutoCh
        {
            get
            {
                return _crResAutoCh;
            }
            set
            {
                _crResAutoCh = value;
            }
        }

        public crPickDropSTM crResPickDrop
        {
            get
            {
                return _crResPickDrop;
            }
            set
            {
                _crResPickDrop = value;
            }
        }

        /// <summary>
        /// The web and SOAP string properties default to null, not "", because their backing fields
        /// have no initialiser. Code that concatenates or compares them must allow for null.
        /// </summary>
        public string crWebSource
        {
            get
            {
                return _crWebSource;
            }
            set
            {
                _crWebSource = value;
            }
        }
        public string crWebSourceCode
        {
            get
            {
                return _crWebSourceCode;
            }
            set
            {
                _crWebSourceCode = value;
            }
        }

        public string crWebRefPMS
        {
            get
            {
                return _crWebRefPMS;
            }
            set
            {
                _crWebRefPMS = value;
            }
        }

        public string crWebRefCRS
        {
            get
            {
                return _crWebRefCRS;
            }
            set
            {
                _crWebRefCRS = value;
            }
        }

        public string crWebToken
        {
            get
            {
                return _crWebToken;
            }
            set
            {
                _crWebToken = value;
            }
        }

        public string crTimeSpan
        {
            get
            {
                return _crTimeSpan;
            }
            set
            {
                _crTimeSpan = value;
            }
        }

        public string crPortal
        {
            get
            {
                return _crPortal;
            }
            set
            {
                _crPortal = value;
            }
        }

        public string crSoapUserId
        {
            get
            {
                return _crSoapUserId;
            }
            set
            {
                _crSoapUserId = value;
            }
        }

        /// <summary>
        /// Stored and returned as a plain string. Nothing in this class transforms it.
        /// </summary>
        public string crSoapPsw
        {
            get
            {
                return _crSoapPsw;
            }
            set
            {
                _crSoapPsw = value;
            }
        }

        public string crActualMode
        {
            get
            {
                return _crActualMode;
            }
            set
            {
                _crActualMode = value;
            }
        }

        /// <summary>
        /// The Int32 and long properties default to 0 until assigned, so 0 cannot be told apart
        /// from "never set".
        /// </summary>
        public Int32 crExCrsNo
        {
            get
            {
                return _crExCrsNo;
            }
            set
            {
                _crExCrsNo = value;
            }
        }

        public Int32 crExPmsRNo
        {
            get
            {
                return _crExPmsRNo;
            }
            set
            {
                _crExPmsRNo = value;
            }
        }

        public long wsPmEno
        {
            get
            {
                return _wsPmEno;
            }
            set
            {
                _wsPmEno = value;
            }
        }

        /// <summary>
        /// Set by the three-argument constructor. Each look-up that uses it sends "" when it is
        /// null, so the query still runs and simply matches no company.
        /// </summary>
        public string crCompanyID
        {
            get
            {
                return _crCompanyID;
            }
            set
            {
                _crCompanyID = value;
            }
        }

        /// <summary>
        /// The private fields from here down are per-instance scratch state, all starting at "", 0
        /// or false. Two concurrent calls on the same object would read and overwrite the same
        /// values.
        /// </summary>
        string vGstNm = string.Empty;

        int cnt = 0;

        string LogErr = string.Empty;

        string wsReqFrom = string.Empty;
        string wsGuestSta = string.Empty;
        string wschannel = string.Empty;

        string wsvoucherNo = string.Empty, wsRefNo = string.Empty, wsProm = string.Empty;
        short wsRtFix = 0;
        string wsResMode = string.Empty;
        string wsCrEno = string.Empty;
        string wsCurid = string.Empty;
        string CRSUserID = string.Empty;
        /// <summary>
        /// The only language field with a non-empty default.
        /// </summary>
        string sLanguage = "E";
        /// <summary>
        /// Decimal, while most amounts further down are double or float. Mixing them in arithmetic
        /// needs explicit conversion.
        /// </summary>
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
        string wsCcntr = string.Empty;
        string wsCtel1 = string.Empty;
        string wsCtel2 = string.Empty;
        string wsCmob = string.Empty;
        string wsCfax = string.Empty;
        string wsCeml = string.Empty;

        /// <summary>
        /// The strTrav fields hold a travel agent's ids and address and contact values.
        /// </summary>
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

        /// <summary>
        /// The strGroup fields hold group and group-party values.
        /// </summary>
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

        /// <summary>
        /// The strBk and wsB fields hold booker identity and contact values.
        /// </summary>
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

        int bkrId = 0;

        string Decim_Nm = string.Empty;
        String SQL = string.Empty;

        /// <summary>
        /// Display and currency settings. The numeric ones start at 0 and the flags at false.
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
        /// Five byte flags declared together, all starting at 0.
        /// </summary>
        byte JJ_IND = 0, K2_IND = 0, J2_IND = 0, W3_IND = 0, J1_IND = 0;

        string eStr = string.Empty;

        string wsPsNar = "", wsVisitPurpose = "", wsLoyalty = "", wsGreenTax = "";

        string wsSharer = "", wsGTax = "", wsPBillNo = "", wsUPLN = "", wsAt1Dt = "", wsED = "";

        string wsRTCLS = "";

        int TARFIXIND = 0;

        /// <summary>
        /// Created with each booking object, so every instance has its own clsInterSTM.
        /// </summary>
        clsInterSTM objIntr = new clsInterSTM();

        bool wsPkChrg = false, wsDpChrg = false;

        /// <summary>
        /// Starts at 1, unlike the surrounding counters that start at 0.
        /// </summary>
        short wsReqTy = 1;
        long wsCrrno = 0, wsCrdno = 0;
        decimal wsCrDR_A = 0;
        string wsCrDR_D = string.Empty;

        /// <summary>
        /// An empty DataTable created per instance. Rows loaded into it stay until it is cleared or
        /// replaced.
        /// </summary>
        System.Data.DataTable dsCont = new System.Data.DataTable();

        /// <summary>
        /// wL1, wL2 and wSub are reused StringBuilders. Text appended in one call is still there in
        /// the next unless a caller clears it.
        /// </summary>
        System.Text.StringBuilder wL1 = new System.Text.StringBuilder();

        System.Text.StringBuilder wL2 = new System.Text.StringBuilder();

        System.Text.StringBuilder wSub = new System.Text.StringBuilder();

        string LSno = string.Empty;

        string LType = string.Empty;

        private int crGstTitId = 0;

        /// <summary>
        /// xmlBuildFetch_STMDR declares a local named objErr of a different type, which hides this
        /// field inside that method.
        /// </summary>
        clsExceptionSTM objErr = new clsExceptionSTM();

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
        long wsPmrno = 0, wsPGid = 0, wsCGid = 0;
        /// <summary>
        /// Each of these string fields starts at "", so a value not filled from a booking stays
        /// empty rather than null.
        /// </summary>
        string wsAdt = string.Empty, wsAtm = string.Empty, wsAfl = string.Empty, wsDdt = string.Empty, wsDtm = string.Empty, wsDfl = string.Empty,
             wsRmty = string.Empty, wsRms = string.Empty, wsRtty = string.Empty, wsUpRms = string.Empty, wsUpResTy = string.Empty, wsUpRes = string.Empty;
        /// <summary>
        /// wsTramt is decimal while the parallel _f amounts are double, so values copied between
        /// them change type.
        /// </summary>
        decimal wsTramt = 0;
        double wsTramt_f = 0, wsEaamt_f = 0, wsEcam1_f = 0, wsEcam2_f = 0, wsEcam3_f = 0, wsPlnAmt_f = 0, wsPcam1_f = 0, wsPcam2_f = 0, wsPcam3_f = 0,
            wsEaamt = 0, wsEcam1 = 0, wsEcam2 = 0, wsEcam3 = 0, wsEcam4 = 0, wsPlnAmt = 0, wsPcam1 = 0, wsPcam2 = 0, wsPcam3 = 0;
        /// <summary>
        /// The three wsTrd amounts are float, which keeps fewer significant digits than the double
        /// amounts above.
        /// </summary>
        float wsTrdp = 0, wsTrda = 0, wsTrdaF = 0; string wsTrdn = string.Empty, wsTrdty = string.Empty, wsGgend = string.Empty;
        string wsStrPGid = "", wsStrCGid = "", wsGtit = string.Empty, wsGfnm = string.Empty, wsGlnm = string.Empty, wsGa1 = string.Empty,
            wsGa2 = string.Empty, wsGa3 = string.Empty, wsGcity = string.Empty, wsGzip = string.Empty, wsGcntr = string.Empty,
            wsGWa1 = string.Empty, wsGWa2 = string.Empty, wsGWa3 = string.Empty, wsGWcity = string.Empty, wsGWzip = string.Empty, wsGWcntr = string.Empty,
            wsGNat = string.Empty, wsGrtel = string.Empty, wsGotel = string.Empty, wsGmob = string.Empty, wsGfax = string.Empty,
            wsGeml = string.Empty, wsGeml2 = string.Empty, wsDob = string.Empty, wsGstCmp = string.Empty, wsDocTy = string.Empty, wsDocNo = string.Empty,
            wsProf = string.Empty, wsPOBirth = string.Empty, wsWedAtHtl = string.Empty,
        wsDOAnniv = string.Empty, wsSpName = string.Empty, wsSpDOB = string.Empty, wsPob = string.Empty, wsGstUdt = string.Empty, wsGUpdt = string.Empty;
        float wsCrcno = 0;
        string wsCres = string.Empty, wsCreq = string.Empty, wsCdt = string.Empty, wsCby = string.Empty;
        float wsPmcno = 0; string wsTDate = string.Empty, wsTRtty = string.Empty;
        double wsCTTa1 = 0, wsCTTa2 = 0, wsCTTa3 = 0, wsCTTa4 = 0, wsCTEcAmt1 = 0, wsCTEcAmt2 = 0, wsCTEcAmt3 = 0, wsCTEaAmt = 0;
        /// <summary>
        /// Starts at null rather than "". Code reading it must test for null before calling string
        /// members.
        /// </summary>
        string wsCTRtTyn = null;
        double wsTrfDPER = 0, wsTrfDAMT = 0;
        /// <summary>
        /// Both start at null, unlike the empty-string defaults around them.
        /// </summary>
        string wsETECmpId = null, wsETETrvId = null;
        double wsETEaAmt = 0, wsETEcAmt1 = 0, wsETEcAmt2 = 0, wsETEcAmt3 = 0;
        int wsRS_IND = 0;
        string wsTERmTy = "", wsTrfDTY = string.Empty, wsTrfDRES = string.Empty, updres = String.Empty;
        long VBLKNO = 0; int vUsrBlkPrv = 0; long vOldBlkNo = 0;
        string wsSourceID = string.Empty;
        int wsS_N = 0;
        string wsR_I = string.Empty, wsO_I = string.Empty;
        int wsS_IND = 0;
        string wsS_DTa = string.Empty, wsE_DTa = string.Empty;
        double wsC_A = 0;
        string wsC_NRa = string.Empty, wsC_BYa = string.Empty, wsC_DTa = string.Empty, wsU_BYa = string.Empty;
        string wsCUR_I = string.Empty;
        int wsA_INDa = 0, wsB_INDa = 0, wsC_IND = 0, wsCHR_R = 0, wsQ_T = 0;
        string wsC_ID = string.Empty, wsUnit = string.Empty;
        /// <summary>
        /// The Amd-suffixed fields mirror the unsuffixed set before them one-for-one, so an amended
        /// set and a current set can be held side by side.
        /// </summary>
        int wsS_NAmd = 0;
        string wsSeqAmd = string.Empty, wsR_IAmd = string.Empty, wsO_IAmd = string.Empty;
        int wsS_INDAmd = 0;
        string wsS_DTaAmd = string.Empty, wsE_DTaAmd = string.Empty; double wsC_AAmd = 0;
        string wsC_NRaAmd = string.Empty, wsC_BYaAmd = string.Empty, wsC_DTaAmd = string.Empty, wsU_BYaAmd = string.Empty, wsU_DTaAmd = string.Empty;
        string wsCUR_IAmd = string.Empty;
        int wsA_INDaAmd = 0, wsB_INDaAmd = 0, wsC_INDAmd = 0, wsCHR_RAmd = 0, wsQ_TAmd = 0;
        string wsC_IDAmd = string.Empty, wsUnitAmd = string.Empty;

        string wsSNO = string.Empty, wsPID = string.Empty;
        int wsSRNO = 0;
        string wsSDT = string.Empty, wsEDT = string.Empty;
        int wsRIND = 0;
        string wsRCD = string.Empty;
        int wsPIND = 0;
        string wsCUR = string.Empty;
        int wsQTY = 0;
        string wsITID = string.Empty, wsITNM = string.Empty;
        double wsRTA = 0, wsRTC1 = 0, wsRTC2 = 0, wsRTC3 = 0, wsRTRM = 0;
        int wsCHD = 0, wsBIND = 0, wsCIND = 0, wsDIND = 0, wsEIND = 0, wsFIND = 0;
        string wsCHTY = string.Empty, wsRVOT = string.Empty, wsRVID = string.Empty, wsHIND = string.Empty;
        int wsGIND = 0;
        string wsPNM = string.Empty;

        /// <summary>
        /// A second mirrored set: each Amd field matches one from the block above, plus wsSEQNOAmd
        /// and wsRNOAmd, which have no unsuffixed twin there.
        /// </summary>
        string wsSNOAmd = string.Empty, wsSEQNOAmd = string.Empty, wsPIDAmd = string.Empty;
        int wsSRNOAmd = 0;
        string wsSDTAmd = string.Empty, wsEDTAmd = string.Empty;
        int wsRINDAmd = 0;
        string wsRCDAmd = string.Empty;
        int wsPINDAmd = 0;
        string wsCURAmd = string.Empty;
        int wsQTYAmd = 0;
        string wsITIDAmd = string.Empty, wsITNMAmd = string.Empty;
        double wsRTAAmd = 0, wsRTC1Amd = 0, wsRTC2Amd = 0, wsRTC3Amd = 0, wsRTRMAmd = 0;
        int wsCHDAmd = 0, wsBINDAmd = 0, wsCINDAmd = 0, wsDINDAmd = 0, wsEINDAmd = 0, wsFINDAmd = 0;
        string wsCHTYAmd = string.Empty, wsRVOTAmd = string.Empty, wsRVIDAmd = string.Empty, wsHINDAmd = string.Empty;
        int wsGINDAmd = 0;
        string wsPNMAmd = string.Empty, wsRNOAmd = string.Empty;

        int wsBS = 0;
        string wsG_TY = string.Empty;
        int wsG_SNO = 0, wsG_SEQNO = 0;
        string wsP_ID = string.Empty;
        string wsG_NM = string.Empty, wsG_ADD1 = string.Empty, wsG_ADD2 = string.Empty, wsG_ADD3 = string.Empty;
        long wsT_REG_NO = 0;
        string wsT_ROOM_NO = string.Empty, wsSETL_ID = string.Empty, wsC_BY = string.Empty, wsC_DT = string.Empty, wsUPDATE_BY = string.Empty, wsUPDATE_DT = string.Empty;
        long wsG_ID = 0;
        int wsH_IND = 0, wsI_IND = 0;
        string wsJ_IND = string.Empty, wsK_NM = string.Empty, wsL_ID = string.Empty, wsM_ID = string.Empty;
        int wsN_NO = 0;
        string wsRm_Ex = string.Empty, wsRm_No = string.Empty, wgRm_Ex = string.Empty;

        int wsInf_Ind = 0, wsS_NO = 0;
        string wsU_DT = string.Empty, wsG_IDR = string.Empty;

        string wsE_DT = string.Empty, wsR_ID = string.Empty, wsSP_ID = string.Empty;
        int wsAS_S = 0;
        string wsAS_R = string.Empty;
        int wsAS_E1 = 0, wsAS_E2 = 0, wsAS_T = 0, wsP_R = 0;
        string wsU_BY = string.Empty;
        int wsA_IND = 0, wsB_IND = 0;
        string wsC_NR = string.Empty;
        int wsD_SN = 0;

        int wsE_ST = 0;

        string wsS_DT = string.Empty;
        string wsAS_S2 = "", wsSP_TX = "";
        int wsP_IND = 0, wsD_IND = 0;
        /// <summary>
        /// All of these start as "" in one declaration. Any of them not filled for a booking stays
        /// empty.
        /// </summary>
        string wsA_DT = string.Empty, wsD_DT = string.Empty, wsA_FL = string.Empty, wsD_FL = string.Empty,
            wsPT_TY = string.Empty, wsDT_TY = string.Empty, wsP_DR = string.Empty, wsD_DR = string.Empty,
            wsA_Amt = string.Empty, wsD_Amt = string.Empty, wsG_Sal = string.Empty, e4_ind = string.Empty,
            wsPPNo = string.Empty, wsPPIPlace = string.Empty, wsPPISDt = string.Empty, wsPPEDt = string.Empty,
            wsCctype = string.Empty, wsCcnum = string.Empty, wsCcexp = string.Empty, wsCldNm1 = string.Empty, wsCldDob1 = string.Empty,
            wsCldNm2 = string.Empty, wsCldDob2 = string.Empty, wsVisaNo = string.Empty, wsVisaIPlace = string.Empty, wsVisaISDt = string.Empty,
            wsVisaEDt = string.Empty, wsCcName = string.Empty, wsCcenc = string.Empty;

        string wsTNT_DT = string.Empty;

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
        /// <summary>
        /// The revenue totals start at 0 as doubles.
        /// </summary>
        double RmRev = 0, FdRev = 0, BevgRev = 0, LqrRev = 0, SmkRev = 0, OthrRev = 0;
        int U_ind = 0;
        string U_dt = "";
        int B_ind = 0;
        string LcSubNm = "", PmsgstID = "";

        string Gs_No = "", SECNAR = "", SECDT = "", TRNSNAR = "", TRNSDT = "", DSECNAR = "", DSECDT = "", DTRNSNAR = "",
                        DTRNSDT = "";

        string PTC = "", DTC = "";

        string PCURID = "", PTRANSID = "", PADLIND = "";
        string DCURID = "", DTRANSID = "", DADLIND = "";
        string PTCCHD = "", PDISCADL = "", PDISCCHD = "",
            PDISCNAR = "";
        string DTCCHD = "", DDISCADL = "", DDISCCHD = "",
                        DDISCNAR = "";
        string PTRANSNO = "", DTRANSNO = "", GRTX_IND = "";

        string wsRsFdate = "",
                wsRsFTime = "",
                wsRsTDate = "",
                wsRsTTime = "",
                wsRsRmType = "",
                wsRsRtType = "",
                wsRsNar = "",
                wsRsCBy = "",
                wsRsCdt = "",
                wsRsUBy = "",
                wsRsPlan = "",
                wsRsUDt = "",
                wsRsCind = "",
                wsRsDiscPer = "",
                wsRsDiscRsn = "",
                wsRsDiscTypeId = "";

        /// <summary>
        /// The literal text NULL, not DBNull.Value. It only becomes a SQL null when spliced
        /// unquoted into statement text.
        /// </summary>
        string strNullVal = "NULL";
        string newPrtyId = "", newPrtyNm = "";

        string crSql = "";
        /// <summary>
        /// Created per instance along with the booking object.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();

        /// <summary>
        /// Public fields, not properties. crGdsCode is written by crGetGDSUserRmRtTran and passed
        /// twice to the error logger in xmlBuildFetch_STMDR, so its value at the time of a failure
        /// is what gets logged.
        /// </summary>
        public string crGdsCode = string.Empty; public long crPMENo = 0; public string notifRq = ""; int intAChrAmd = 0, intPkgAmd = 0;

        /// <summary>
        /// Five indicator strings, all starting empty.
        /// </summary>
        string z4Ind = "", y4Ind = string.Empty, x4Ind = string.Empty, x5Ind = "", y5Ind = "" ;

        System.Data.DataTable dtTemplt = new System.Data.DataTable();

        #region Constructor
        /// <summary>
        /// Leaves crConString and crCompanyID null. The look-ups then filter by "", and
        /// crGetGDSUserRmRt would open a connection with a null connection string.
        /// </summary>
        public clsBookingSTM() { }

        /// <summary>
        /// Stores the company id, connection string and property id that the look-ups and error
        /// logging read later.
        /// </summary>
        public clsBookingSTM(string crCompID, string crCon, string crPID)
        {
            crConString = crCon;
            crCompanyID = crCompID;
            crPropertyID = crPID;
        }
        #endregion

        /// <summary>
        /// Returns the request envelope as a string. It does not send it: the caller posts it and
        /// reads the reply. The unused XmlDocument and the other arguments change nothing here
        /// except as noted below.
        /// </summary>
        public string xmlBuildFetch_STMDR(string fUsr, string fPwd, string fLocId, string fAid, string strGdsCode, string FetXmlType, string crEchoTkn)
        {
            System.Xml.XmlDocument xmlout = new System.Xml.XmlDocument();

            System.Text.StringBuilder obuilder = new System.Text.StringBuilder();

            string srt_date = string.Empty;

            // The passed-in token is replaced by one built from the clock, so only that value
            // reaches the XML. Hour, minute, second and millisecond are appended without padding:
            // at 09:05:07.042 the part after the date is "95742". Different times can therefore
            // give the same token, and its length varies.
            crEchoTkn = System.DateTime.Now.ToString("yyyyMMdd") + System.DateTime.Now.Hour.ToString()
                                        + System.DateTime.Now.Minute.ToString() + System.DateTime.Now.Second.ToString()
                                        + System.DateTime.Now.Millisecond.ToString();
            // The request timestamp uses two digits per field, three for the fraction, and the
            // local UTC offset, for example T09:05:07.042+05:30.
            srt_date = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
            try
            {

                obuilder.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                obuilder.Append("<soap:Header>");
                // mustUnderstand="1" requires the receiving endpoint to process this security
                // header or fault the request.
                obuilder.Append("<wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
                obuilder.Append("<wsse:UsernameToken>");
                // The username and password are XML-escaped before being placed in element text,
                // so characters such as '<' or '&' are kept as part of the value.
                obuilder.Append("<wsse:Username>" + System.Security.SecurityElement.Escape(fUsr) + "</wsse:Username>");
                // The password is sent as PasswordText, which in the username token profile means
                // the value itself travels inside the header.
                obuilder.Append("<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + System.Security.SecurityElement.Escape(fPwd) + "</wsse:Password>");
                obuilder.Append("</wsse:UsernameToken>");
                obuilder.Append("</wsse:Security>");
                obuilder.Append("</soap:Header>");
                obuilder.Append("<soap:Body>");
                // The timestamp and echo token are inserted without escaping. Both are built above
                // from digits and punctuation only.
                obuilder.Append("<OTA_ReadRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" Version=\"1.0\" TimeStamp=\"" + srt_date + "\" EchoToken=\"" + crEchoTkn + "\">");
                obuilder.Append("<POS>");
                obuilder.Append("<Source>");
                obuilder.Append("<RequestorID Type=\"22\" ID=\"WINHMS\"/>");
                obuilder.Append("</Source>");
                obuilder.Append("</POS>");

                obuilder.Append("<ReadRequests>");
                // The hotel code from fAid goes in as the HotelCode attribute, which selects whose
                // reservations are returned.
                obuilder.Append("<HotelReadRequest HotelCode=\"" + fAid + "\">");
                // "" asks for new bookings, "1" for cancellations, "2" for modifications, and "3"
                // for undelivered items of any status. Any other value adds no SelectionCriteria
                // element. A null FetXmlType throws here, and the catch then returns the unclosed
                // envelope built so far.
                if (FetXmlType.ToString() == "") obuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Book\" />");
                else if (FetXmlType.ToString() == "1") obuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Cancel\" />");
                else if (FetXmlType.ToString() == "2") obuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Modify\" />");
                else if (FetXmlType.ToString() == "3") obuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\"/>");

                obuilder.Append("</HotelReadRequest>");
                obuilder.Append("</ReadRequests>");
                obuilder.Append("</OTA_ReadRQ>");
                obuilder.Append("</soap:Body>");
                obuilder.Append("</soap:Envelope>");
            }

            catch (Exception ex)
            {
                // A failure inside the logging call is swallowed, so logging can never replace the
                // original exception. Either way the method still returns whatever text had been
                // built.
                try
                {
                    CommonFunction.ClsDataBaseLog objErr = new CommonFunction.ClsDataBaseLog();
                    // Logs the full exception text against crCompanyID and crGdsCode, using
                    // crConString for the log database.
                    objErr.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {

                }
            }


            // On success this is the full envelope. After an exception it is the text appended
            // before the failure, with no error marker.
            return obuilder.ToString();
        }

        /// <summary>
        /// Maps the channel's hotel, room type and rate code to this property's on the caller's
        /// command: sets crUser (YYINTM0101.L_UID), crGdsCode, crRoomType (YYINTM0107) and
        /// crRateCode (YYINTM0106); when the hotel does not keep individual rate codes (M1_IND 0)
        /// an unmapped rate becomes "R". With no active channel row nothing is set. Returns crUser.
        /// </summary>
        public string crGetGDSUserRmRtTran(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode, SqlCommand sCmd)
        {
            // Clearing first keeps parameters from an earlier query on the same shared command out
            // of this one, where a repeated parameter name would make the batch fail.
            sCmd.Parameters.Clear();
            // The company filter comes from the crCompanyID field, not from crCompanyName. Nulls
            // become "" so every parameter is always supplied.
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@RmTy", crGdsRmTy ?? "");
            sCmd.Parameters.AddWithValue("@RtTy", crGdsRtTy ?? "");
            // Only active (A_IND=1) channel rows count. If several match, ExecuteScalar takes the
            // first row's L_UID.
            sCmd.CommandText = "SELECT L_UID FROM YYINTM0101 WHERE COMPANY_ID=@CompanyID AND A_IND=1 AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID";
            object userId = sCmd.ExecuteScalar();
            // ExecuteScalar gives null when no row matches and DBNull when L_UID is NULL. In
            // either case nothing is assigned, and the crUser returned is whatever the field held
            // before.
            if (userId != null && userId != DBNull.Value)
            {
                // The user id is trimmed, while the room type and rate code below are stored
                // untrimmed.
                crUser = userId.ToString().Trim();
                crGdsCode = strGdsCode;
                sCmd.CommandText = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RmTy AND A_IND=1";
                // Convert.ToString turns both null and DBNull into "", so an unmapped room type
                // leaves crRoomType as "".
                crRoomType = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RtTy AND A_IND=1";
                crRateCode = Convert.ToString(sCmd.ExecuteScalar());
                // Convert.ToInt32 of a null result is 0, so a hotel with no active YYINTM0105 row
                // is treated the same as M1_IND 0.
                sCmd.CommandText = "SELECT ISNULL(M1_IND,0) AS M1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
                // When M1_IND is non-zero, crRateCodeIND is not touched and crRateCode keeps the
                // mapped value, possibly "".
                if (Convert.ToInt32(sCmd.ExecuteScalar()) == 0)
                {
                    // Example: with M1_IND 0, a mapped rate "BAR1" gives crRateCode "BAR1" and
                    // crRateCodeIND "BAR1". An unmapped rate gives crRateCode "R" and
                    // crRateCodeIND "".
                    if (crRateCode == "")
                    {
                        crRateCodeIND = "";
                        crRateCode = "R";
                    }
                    else crRateCodeIND = crRateCode;
                }
            }
            // Leaves the shared command without parameters for the next look-up. An exception in a
            // query skips this, leaving them attached.
            sCmd.Parameters.Clear();
            return crUser;
        }

        /// <summary>
        /// The same look-up on a connection of its own.
        /// </summary>
        public string crGetGDSUserRmRt(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode)
        {
            // The connection is closed when the using block exits, after the look-up has written
            // its result fields. Callers read crRoomType, crRateCode and the rest afterwards.
            using (SqlConnection sCon = new SqlConnection(crConString))
            {
                sCon.Open();
                return crGetGDSUserRmRtTran(crCompanyName, crHotelCode, crGdsRmTy, crGdsRtTy, strGdsCode, sCon.CreateCommand());
            }
        }

        /// <summary>
        /// True when the arrival falls on or after the account date (FO_CONTROL.CUR_DT); a failed
        /// look-up returns false with its message in ErrMsg.
        /// </summary>
        public bool crChkAccDtTrans(DateTime ArrDt, ref string ErrMsg, SqlCommand sCmd)
        {
            // Any exception, including a connection or SQL error, is turned into a false result
            // with the message in ErrMsg. A false result alone does not say which case occurred.
            try
            {
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                // Only the date part of ArrDt is sent, so an arrival time of day never affects the
                // comparison.
                sCmd.Parameters.Add("@ArrDt", SqlDbType.DateTime).Value = ArrDt.Date;
                // DATEDIFF with DAY counts midnight boundaries from CUR_DT to the arrival. With
                // CUR_DT on day D, an arrival on D gives 0, on D+2 gives 2, and on D-1 gives -1.
                sCmd.CommandText = "SELECT DATEDIFF(DAY,CUR_DT,@ArrDt) FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                // With no FO_CONTROL row for the company, ExecuteScalar returns null,
                // Convert.ToInt32 turns it into 0, and the check passes.
                int days = Convert.ToInt32(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                // ErrMsg is left unchanged on this path, so callers should set it before calling
                // if they test it afterwards.
                return days >= 0;
            }
            catch (Exception ex)
            {
                // Parameters are cleared on the error path too, so the shared command stays
                // reusable after a failure.
                sCmd.Parameters.Clear();
                ErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The B_IND (rates include tax) flag of the hotel's active YYINTM0105 row for this
        /// channel; "" when there is no such row.
        /// </summary>
        public string crGetTaxInclId(string strGdsCode, string HotelCode, SqlCommand sCmd)
        {
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            // ISNULL makes a row with a NULL B_IND read as 0 rather than "". Only a missing row
            // yields "".
            sCmd.CommandText = "SELECT ISNULL(B_IND,0) AS B_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND CM_ID=@CmID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
            // The result is the text form of the value as SQL returns it, so callers compare
            // against strings.
            string taxIncl = Convert.ToString(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();
            return taxIncl;
        }

        /// <summary>
        /// The tax flags (C_IND, D_IND) of the booking's OTA in the hotel's active OTA mapping
        /// (YYINTM0104) for this channel; no rows when the OTA is not mapped.
        /// </summary>
        public DataTable FnGetOTABasedTaxType(string strCompanyID, string HotelCode, string strGdsCode, string OtaID, SqlCommand sCmd)
        {
            sCmd.Parameters.Clear();
            // Unlike the other command-based look-ups, the company comes from the strCompanyID
            // argument, not the crCompanyID field.
            sCmd.Parameters.AddWithValue("@CompanyID", strCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@OtaID", OtaID ?? "");
            // ISNULL gives 0 for unset flags. Several active mapping rows for the same OTA would
            // all come back as rows.
            sCmd.CommandText = "SELECT ISNULL(C_IND,0) AS C_IND, ISNULL(D_IND,0) AS D_IND FROM YYINTM0104 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND OTA_ID=@OtaID AND A_IND=1";
            DataTable dtTax = new DataTable();
            // DataTable.Load reads every row from the reader into dtTax before the parameters are
            // cleared.
            dtTax.Load(sCmd.ExecuteReader());
            sCmd.Parameters.Clear();
            return dtTax;
        }

        /// <summary>
        /// The property's room type mapped to the channel's room type (YYINTM0107); "" when none.
        /// </summary>
        public string fnGetRoomTypeID(string strConString, string strCompanyID, string HotelCode, string strGdsCode, string strRmType)
        {
            // Needs no object state: everything comes from the arguments, so it works on an
            // instance built with the no-argument constructor.
            using (SqlConnection sCon = new SqlConnection(strConString))
            {
                sCon.Open();
                SqlCommand sCmd = sCon.CreateCommand();
                sCmd.Parameters.AddWithValue("@CompanyID", strCompanyID ?? "");
                sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
                sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
                sCmd.Parameters.AddWithValue("@RmTy", strRmType ?? "");
                sCmd.CommandText = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RmTy AND A_IND=1";
                // Convert.ToString turns a missing row into "", and Trim then strips padding.
                // Unlike crGetGDSUserRmRtTran, this result is trimmed.
                return Convert.ToString(sCmd.ExecuteScalar()).Trim();
            }
        }

        /// <summary>
        /// GETPOSITION on a connection of its own: false, with ErrMsg set, when some night lacks
        /// the rooms in the PMS.
        /// </summary>
        public bool fnChkRoomsAvailability(DateTime ADT, DateTime DDT, string RTY, int RMS, string LocId, string strConString, ref string ErrMsg)
        {
            // Opens a connection only for this check. It is closed on both the true and the false
            // return.
            using (SqlConnection sCon = new SqlConnection(strConString))
            {
                sCon.Open();
                // Passes the arrival, departure, room type, room count and location through
                // unchanged, with "N" and 1 as fixed final arguments.
                if (GETPOSITION(ADT, DDT, RTY, RMS, LocId, "N", 1, sCon.CreateCommand()))
                    return true;
                // ErrMsg is written only when GETPOSITION reports false. On true it keeps the
                // caller's value.
                ErrMsg = "Rooms Not Available in PMS";
                return false;
            }
        }

    }
}
