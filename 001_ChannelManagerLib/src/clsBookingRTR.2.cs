using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Each property reads and writes a field of this same partial class and adds no checks, so
        /// null is stored as given. Arrays and the list are reference types: the caller and this
        /// object share one instance, and later changes by either side are seen by both.
        /// </summary>
        public crGroup crResGroup { get => pm; set => pm = value; }
        public crBooker crResBooker { get => pn; set => pn = value; }
        /// <summary>
        /// This is a second, separate booker slot of the same type. Setting one of the two booker
        /// properties never changes the other.
        /// </summary>
        public crBooker crResBooker1 { get => po; set => po = value; }
        /// <summary>
        /// The package, routing and auto-charge arrays may be null or empty. Code that walks them
        /// has to allow for both cases.
        /// </summary>
        public crPackage[] crResPackage { get => pp; set => pp = value; }
        public crRouting1[] crResRoute1 { get => pq; set => pq = value; }
        public crRouting2[] crResRoute2 { get => pr; set => pr = value; }
        public crAutoCharge[] crResAutoCh { get => ps; set => ps = value; }
        public crPickDrop crResPickDrop { get => pt; set => pt = value; }
        public string crWebSource { get => pu; set => pu = value; }
        public string crWebSourceCode { get => pv; set => pv = value; }
        public string crWebRefPMS { get => pw; set => pw = value; }
        public string crWebRefCRS { get => px; set => px = value; }
        public string crWebToken { get => py; set => py = value; }
        public string crTimeSpan { get => pz; set => pz = value; }
        public string crPortal { get => qa; set => qa = value; }
        public string crOtaShrtNm { get => qb; set => qb = value; }
        public string crChmgrMode { get => qc; set => qc = value; }
        public string crChmgrResId { get => qd; set => qd = value; }
        /// <summary>
        /// The list is held by reference and is not copied. Adding to or clearing it through either
        /// this property or the caller's reference changes the same list.
        /// </summary>
        public List<string> crLstChmgrIds { get => qe; set => qe = value; }
        public string crCompanyID { get => qf; set => qf = value; }

        /// <summary>
        /// Working state for one booking starts here. These fields belong to the instance, and the
        /// constructors below do not reset them. An instance used for a second booking therefore
        /// starts with whatever the first one left behind, so use one instance per booking.
        /// </summary>
        bool IsTrfYrAppl = true;
        int cnt = 0;
        string LogErr = string.Empty;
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
        /// The language code starts as "E" rather than empty, so it has a value even if nothing
        /// sets it.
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
        /// <summary>
        /// The SQL text is built up in one shared field. Any method that runs while another is
        /// still using it overwrites the text.
        /// </summary>
        string SQL = string.Empty;
        int DefaultDtFormat = 0;
        string CurrencyFormat = "";
        string CurrencyDeLimit = "";
        int CurrencyDecLength = 0;
        string BaseCurId = "";
        bool FornCurAppl = false;
        int DefaultNameInd = 0;
        bool MultiLingualInd = false;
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
        bool wsPkChrg = false;
        bool wsDpChrg = false;
        /// <summary>
        /// This request-type value starts at 1, not 0. Anything that checks for the unset state
        /// must compare against 1.
        /// </summary>
        short wsReqTy = 1;
        long wsCrrno = 0;
        long wsCrdno = 0;
        double wsCrDR_A = 0.0;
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
        long wsPmrno = 0;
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
        /// This one total is decimal, while the amounts around it are double and float. Moving a
        /// value between them needs an explicit cast in C#, and a double to decimal cast throws
        /// OverflowException for values outside decimal's range.
        /// </summary>
        decimal wsTramt = 0;
        double wsTramt_f = 0;
        double wsEaamt_f = 0;
        double wsEcam1_f = 0;
        double wsEcam2_f = 0;
        double wsEcam3_f = 0;
        double wsPlnAmt_f = 0;
        double wsPcam1_f = 0;
        double wsPcam2_f = 0;
        double wsPcam3_f = 0;
        double wsEaamt = 0;
        double wsEcam1 = 0;
        double wsEcam2 = 0;
        double wsEcam3 = 0;
        double wsEcam4 = 0;
        double wsPlnAmt = 0;
        double wsPcam1 = 0;
        double wsPcam2 = 0;
        double wsPcam3 = 0;
        /// <summary>
        /// These three amounts are float and keep only about seven significant digits. Copying a
        /// double amount into them can drop cents on large values.
        /// </summary>
        float wsTrdp = 0;
        float wsTrda = 0;
        float wsTrdaF = 0;
        string wsTrdn = string.Empty;
        string wsTrdty = string.Empty;
        string wsGgend = string.Empty;
        long wsPGid = 0;
        long wsCGid = 0;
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
        float wsCrcno = 0;
        string wsCres = string.Empty;
        string wsCreq = string.Empty;
        string wsCdt = string.Empty;
        string wsCby = string.Empty;
        float wsPmcno = 0;
        string wsTDate = string.Empty;
        string wsTRtty = string.Empty;
        double wsCTTa1 = 0;
        double wsCTTa2 = 0;
        double wsCTTa3 = 0;
        double wsCTTa4 = 0;
        double wsCTEcAmt1 = 0;
        double wsCTEcAmt2 = 0;
        double wsCTEcAmt3 = 0;
        double wsCTEaAmt = 0;
        /// <summary>
        /// Unlike most string fields, this one and the two identifiers after it start as null, not
        /// empty. String methods called on them throw NullReferenceException until they are
        /// assigned.
        /// </summary>
        string wsCTRtTyn = null;
        double wsTrfDPER = 0.0;
        double wsTrfDAMT = 0.0;
        string wsETECmpId = null;
        string wsETETrvId = null;
        double wsETEaAmt = 0;
        double wsETEcAmt1 = 0;
        double wsETEcAmt2 = 0;
        double wsETEcAmt3 = 0;
        int wsRS_IND = 0;
        string wsTERmTy = "";
        string wsTrfDTY = string.Empty;
        string wsTrfDRES = string.Empty;
        string updres = string.Empty;
        Int64 VBLKNO = 0;
        Int32 vUsrBlkPrv = 0;
        Int64 vOldBlkNo = 0;
        string wsSourceID = string.Empty;
        Int64 BlockNo = 0;
        string OldBlockSno = "";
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
        /// The fields ending in "Amd" repeat the names above them and are stored separately.
        /// Filling one set never updates the other, so each value has to be written to the set that
        /// is later read.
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
        /// <summary>
        /// This is a second block of "Amd" fields that mirrors the field names just above it, under
        /// the same rule: the two sets are independent.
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
        string wgRm_Ex = string.Empty;
        int wsInf_Ind = 0;
        /// <summary>
        /// This field has no initializer. As a class field it still starts at 0.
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
        /// <summary>
        /// This flag starts as the text "1", not as empty.
        /// </summary>
        string e4_ind = "1";
        string OldArrTime = "";
        string OldDeptTime = "";
        string OldRmTypeID = "";
        string OldGuestPartyName = "";
        int OldNoOfRooms = 0;
        string wsNewRoomNo = "";
        bool isRoomReAllocate = false;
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

        string cmpnyid = "";
        string Locid = "";
        string gstID = "";
        string chkinDt = "";
        string RegNo = "";
        string chkoutDt = "";
        int noofNgts = 0;
        string RmNo = "";
        string mdStlId = "";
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
        /// This is the literal four-character text NULL, not a null reference. Placed unquoted in
        /// SQL text it becomes a SQL NULL, but passed as a parameter value it would be stored as
        /// the word itself.
        /// </summary>
        string strNullVal = "NULL";
        string newPrtyId = "";
        string newPrtyNm = "";
        string crSql = "";
        /// <summary>
        /// Each instance creates its own helper objects and tables when it is constructed,
        /// including through the parameterless constructor. They are not shared between bookings.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        int crGstTitId = 0;
        /// <summary>
        /// The two public fields are plain fields, not properties, so any caller can read or
        /// overwrite them directly.
        /// </summary>
        public long crPMENo = 0;
        public string notifRq = "";
        int intAChrAmd = 0;
        int intPkgAmd = 0;
        string strTrvAgentId = string.Empty;
        string z4Ind = "";
        string y4Ind = string.Empty;
        string x4Ind = string.Empty;
        int bkrId = 0;
        clsInterRTR objIntr = new clsInterRTR();
        /// <summary>
        /// These tables and builders keep their rows and text across calls on the same instance
        /// unless they are cleared first.
        /// </summary>
        DataTable dsCont = new DataTable();
        StringBuilder wL1 = new StringBuilder();
        StringBuilder wL2 = new StringBuilder();
        StringBuilder wSub = new StringBuilder();
        string LSno = string.Empty;
        string LType = string.Empty;
        clsException objErr = new clsException();
        DataTable dtTemplt = new DataTable();
        string _cmpNm = "";

        /// <summary>
        /// This constructor sets no company, property or connection value. Those must be assigned
        /// before any step that reads them.
        /// </summary>
        public clsBookingRTR()
        {
        }

        /// <summary>
        /// All three parameters are strings in the order company, connection, property. Swapping
        /// two of them still compiles, so check the argument order at each call.
        /// </summary>
        public clsBookingRTR(string crCompID, string crCon, string crPID)
        {
            crConString = crCon;
            // The company is stored through its public property, the same path a caller would use
            // to set it later.
            crCompanyID = crCompID;
            crPropertyID = crPID;
        }
    }


}
