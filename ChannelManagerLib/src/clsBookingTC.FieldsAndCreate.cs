/*
 * Creates a hotel reservation from an incoming booking request and answers with an
 * OTA_HotelResNotifRS XML document. The many fields hold guest, booker, company, travel agent,
 * routing and pricing values that the class's other methods share. crCreateBooking opens one
 * SqlCommand through objDb and reuses it for the duplicate check, the base currency lookup, the
 * availability check and the reservation insert. Each of its return paths calls wsCloseConnection.
 * The outcome is the boolean return value plus the reply XML left in crResult. The connection
 * string, company and property must be set, through the three-argument constructor or the
 * properties, before crCreateBooking runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using CommonFunction;
using WinTariffPosting;
using System.Threading;

namespace ChannelManagerLib
{
    public partial class clsBookingTC
    {
        private bool IsTrfYrAppl = true;
        /// <summary>
        /// Set by crCreateBooking from the current culture's short date pattern: true when the
        /// pattern starts with a day, false when it starts with a month.
        /// </summary>
        private bool IsDBool = false;
        /// <summary>
        /// Sub-records of the reservation (group, two bookers, packages, two kinds of routing,
        /// automatic charges, pick-up and drop). They are read and written only through the cr*
        /// properties below.
        /// </summary>
        private crGroup resGroup;
        private crBooker resBooker, resBooker1;
        private crPackage[] resPackage;
        private crRouting1[] resRoute1;
        private crRouting2[] resRoute2;
        private crAutoCharge[] resAutoCh;
        private crPickDrop resPickDrop;
        /// <summary>
        /// Backing fields for the public string properties further down. companyID is filled by the
        /// three-argument constructor through crCompanyID.
        /// </summary>
        private string webSource, webSourceCode, webRefPMS, webRefCRS, webToken, timeSpan, reserveSts, reConfirmDt, arrTm, deptTm, companyID;
        private long pmEno;

        /// <summary>
        /// The earlier values of a reservation start as empty strings and zero, so any comparison
        /// made before they are loaded sees blanks rather than null.
        /// </summary>
        private string OldBlockSno = "";
        private string OldArrTime = "";
        private string OldDeptTime = "";
        private string OldRmTypeID = "";
        private string OldGuestPartyName = "";
        private int OldNoOfRooms = 0;

        /// <summary>
        /// The properties in this block are plain pass-throughs with no validation. An array
        /// assigned to one of them is stored by reference, so later changes to the caller's array
        /// show through the getter.
        /// </summary>
        public crGroup crResGroup
        {
            get { return resGroup; }
            set { resGroup = value; }
        }
        public crBooker crResBooker
        {
            get { return resBooker; }
            set { resBooker = value; }
        }
        public crBooker crResBooker1
        {
            get { return resBooker1; }
            set { resBooker1 = value; }
        }
        public crPackage[] crResPackage
        {
            get { return resPackage; }
            set { resPackage = value; }
        }
        public crRouting1[] crResRoute1
        {
            get { return resRoute1; }
            set { resRoute1 = value; }
        }
        public crRouting2[] crResRoute2
        {
            get { return resRoute2; }
            set { resRoute2 = value; }
        }
        public crAutoCharge[] crResAutoCh
        {
            get { return resAutoCh; }
            set { resAutoCh = value; }
        }
        public crPickDrop crResPickDrop
        {
            get { return resPickDrop; }
            set { resPickDrop = value; }
        }
        public string crWebSource
        {
            get { return webSource; }
            set { webSource = value; }
        }
        public string crWebSourceCode
        {
            get { return webSourceCode; }
            set { webSourceCode = value; }
        }
        public string crWebRefPMS
        {
            get { return webRefPMS; }
            set { webRefPMS = value; }
        }
        public string crWebRefCRS
        {
            get { return webRefCRS; }
            set { webRefCRS = value; }
        }
        public string crWebToken
        {
            get { return webToken; }
            set { webToken = value; }
        }
        public string crTimeSpan
        {
            get { return timeSpan; }
            set { timeSpan = value; }
        }
        public string crReserveSts
        {
            get { return reserveSts; }
            set { reserveSts = value; }
        }
        public string crReConfirmDt
        {
            get { return reConfirmDt; }
            set { reConfirmDt = value; }
        }
        public string ccArrTm
        {
            get { return arrTm; }
            set { arrTm = value; }
        }
        public string ccDeptTm
        {
            get { return deptTm; }
            set { deptTm = value; }
        }
        public long wsPmEno
        {
            get { return pmEno; }
            set { pmEno = value; }
        }
        /// <summary>
        /// Working values for one booking. Most string fields start as empty strings and most
        /// numbers start at zero, so code that reads them before they are filled gets blanks
        /// instead of null.
        /// </summary>
        private string vGstNm = "";
        private int BlockType = 0;
        private bool isRoomReAllocate = false;
        private int intRoomBlockNo = 0;
        /// <summary>
        /// new DateTime() is DateTime.MinValue, which marks the old arrival and departure dates as
        /// not yet loaded.
        /// </summary>
        private DateTime dtOldArrDt = new DateTime();
        private DateTime dtOldDeptDt = new DateTime();
        private int bkrId = 0;
        private string CRSUserID = string.Empty;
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
        private string wsCurid = string.Empty;
        private string wsGgend = string.Empty;
        /// <summary>
        /// The language code starts as "E" and stays that way until something assigns another
        /// value.
        /// </summary>
        private string sLanguage = "E";
        private string wsPob = string.Empty;
        private string wsMksgt = string.Empty;
        private string wsGTy = string.Empty;
        private string wsBinst = string.Empty;
        private string wsGstUdt = string.Empty;
        private string wsGUpdt = string.Empty;
        private string wsGtit = string.Empty;
        private string wsGfnm = string.Empty;
        private string wsGlnm = string.Empty;
        private string wsGa1 = string.Empty;
        private string wsGa2 = string.Empty;
        private string wsGa3 = string.Empty;
        private string wsGcity = string.Empty;
        private string wsGzip = string.Empty;
        private string wsGcntr = string.Empty;
        private string wsG_Sal = string.Empty;
        private string wsBsrc = string.Empty;
        private string wsCctype = string.Empty;
        private string wsCcnum = string.Empty;
        private string wsCcexp = string.Empty;
        private string wsGWa1 = string.Empty;
        private string wsGWa2 = string.Empty;
        private string wsGWa3 = string.Empty;
        private string wsGWcity = string.Empty;
        private string wsGWzip = string.Empty;
        private string wsGWcntr = string.Empty;
        /// <summary>
        /// Name and language settings and single-byte indicator flags. The flags default to 0 and
        /// the bools to false.
        /// </summary>
        private int DefaultNameInd = 0;
        private bool MultiLingualInd = false;
        private int crGstTitId = 0;
        private byte JJ_IND = 0;
        private byte K2_IND = 0;
        private byte J2_IND = 0;
        private byte W3_IND = 0;
        private byte J1_IND = 0;
        private string BaseCurId = "";

        /// <summary>
        /// Public fields, not properties, so callers can read or write them directly.
        /// crCreateBooking overwrites notifRq on every call.
        /// </summary>
        public string crGdsCode = string.Empty;
        public long crPMENo = 0;
        public string notifRq = "";
        private int intAChrAmd = 0;
        private int intPkgAmd = 0;
        private string strTrvAgentId = string.Empty;
        private string z4Ind = "";
        private string y4Ind = string.Empty;
        private string x4Ind = string.Empty;
        private string wsAdt = string.Empty;
        private long wsPmrno = 0;
        private string wsRmty = string.Empty;
        private int wsP_IND = 0;
        private int wsD_IND = 0;
        private string wsA_DT = string.Empty;
        private string wsD_DT = string.Empty;
        private string wsA_FL = string.Empty;
        private string wsD_FL = string.Empty;
        private string wsPT_TY = string.Empty;
        private string wsDT_TY = string.Empty;
        private string wsP_DR = string.Empty;
        private string wsD_DR = string.Empty;
        private string wsA_Amt = string.Empty;
        private string wsD_Amt = string.Empty;
        private float wsCrcno = 0;
        private string wsCmpl_Rem = string.Empty;
        private string wsCres = string.Empty;
        private string wsCreq = string.Empty;
        private string wsCdt = string.Empty;
        private string wsCby = string.Empty;
        private float wsPmcno = 0;
        private string wsTDate = string.Empty;
        private string wsTRtty = string.Empty;
        private string e4_ind = string.Empty;
        private int cnt = 0;
        private string LogErr = string.Empty;
        private string wsReqFrom = string.Empty;
        private string wsGuestSta = string.Empty;
        private string wschannel = string.Empty;
        private string wsvoucherNo = string.Empty;
        private string wsRefNo = string.Empty;
        private string wsProm = string.Empty;
        private short wsRtFix = 0;
        private string wsResMode = string.Empty;
        private string wsRm_Ex = string.Empty;
        private string wsRm_No = string.Empty;
        private string wgRm_Ex = string.Empty;
        private int wsInf_Ind = 0;
        private int wsC5Id = 0;
        private int wsK_Ind = 0;
        private int wsGr_Ldr = 0;
        private int wsBlkAdj = 0;
        /// <summary>
        /// Formatting settings for dates and currency amounts. They start at zero and empty and are
        /// not filled in this part of the class.
        /// </summary>
        private int DefaultDtFormat = 0;
        private string CurrencyFormat = "";
        private string CurrencyDeLimit = "";
        private int CurrencyDecLength = 0;
        private bool FornCurAppl = false;
        private long wsPGid = 0;
        private long wsCGid = 0;
        private int wsRmBlk_Amd = 0;
        private int wsRmChInd = 0;
        private long VBLKNO = 0;
        private string wsLoyalty = "";
        private string wsGreenTax = "";
        private string wsStrPGid = "";
        private string wsStrCGid = "";
        private string wsPsNar = "";
        private string wsVisitPurpose = "";
        private string wsSharer = "";
        private string wsGTax = "";
        private string wsPBillNo = "";
        private string wsUPLN = "";
        private string wsAt1Dt = "";
        private string wsED = "";
        private string wsRTCLS = "";
        private string wsFlxiRmTy = string.Empty;

        private string wsTNT_DT = string.Empty;
        private int vUsrBlkPrv = 0;
        private long vOldBlkNo = 0;
        private string wsSourceID = string.Empty;
        private int wsOvrBlkBk = 0;
        private string SECNAR = "";
        private string SECDT = "";
        private string TRNSNAR = "";
        private string TRNSDT = "";
        private string DSECNAR = "";
        private string DSECDT = "";
        private string DTRNSNAR = "";
        private string DTRNSDT = "";
        private string wsAtm = string.Empty;
        private string wsAfl = string.Empty;
        private string wsDdt = string.Empty;
        private string wsDtm = string.Empty;
        private string wsDfl = string.Empty;
        private string wsRms = string.Empty;
        private string wsRtty = string.Empty;
        private string wsUpRms = string.Empty;
        private string wsUpResTy = string.Empty;
        private string wsUpRes = string.Empty;
        private decimal wsTramt = 0;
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
        private double wsEcam4 = 0;
        private double wsPlnAmt = 0;
        private double wsPcam1 = 0;
        private double wsPcam2 = 0;
        private double wsPcam3 = 0;
        private float wsTrdp = 0;
        private float wsTrda = 0;
        private float wsTrdaF = 0;
        private string wsTrdn = string.Empty;
        private string wsTrdty = string.Empty;
        private bool wsPkChrg = false;
        private bool wsDpChrg = false;
        /// <summary>
        /// The request type defaults to 1 instead of 0, unlike the other numeric fields.
        /// </summary>
        private short wsReqTy = 1;
        private long wsCrrno = 0;
        private long wsCrdno = 0;
        private decimal wsCrDR_A = 0;
        private string wsCrDR_D = string.Empty;
        private int wsDisFood = 0;
        private int wsSts_Ind = 0;
        private int wsRes_Ty = 0;
        private string wsReInstB_Dt = string.Empty;
        private string wsReInst_Rson = string.Empty;
        private int pax = 0;
        private string wsCrEno = string.Empty;
        private decimal wsConvr = 0;
        private string wsCrLid = string.Empty;
        private string wsCrLnm = string.Empty;
        private string wsCrcdt = string.Empty;
        private string wsCrcby = string.Empty;
        private string wsCrudt = string.Empty;
        private string wsPlnid = string.Empty;
        private string wsRemr1 = string.Empty;
        private string wsRemr2 = string.Empty;
        private string wsRemr3 = string.Empty;
        private string wsCheckin = string.Empty;
        private string wsFoIns = string.Empty;
        private string wsVstSts = string.Empty;
        private string wsPaymd = string.Empty;
        private string wsCcid = string.Empty;
        private string wsCcnm = string.Empty;
        private string wsCcno = string.Empty;
        private string wsCcedt = string.Empty;
        private string wsGrp = string.Empty;
        private string wsSalp = string.Empty;
        private string wsCid = string.Empty;
        private string strComPmsId = string.Empty;
        private string wsCnm = string.Empty;
        private string wsCa1 = string.Empty;
        private string wsCa2 = string.Empty;
        private string wsCa3 = string.Empty;
        private string wsCcity = string.Empty;
        private string wsCzip = string.Empty;
        private string wsCcntr = string.Empty;
        private string wsCtel1 = string.Empty;
        private string wsCtel2 = string.Empty;
        private string wsCmob = string.Empty;
        private string wsCfax = string.Empty;
        private string wsCeml = string.Empty;

        private string strTravCrsId = string.Empty;
        private string strTravPmsId = string.Empty;
        private string strTravIndId = string.Empty;
        private string strTravNm = string.Empty;
        private string strTravA1 = string.Empty;
        private string strTravA2 = string.Empty;
        private string strTravA3 = string.Empty;
        private string strTravCity = string.Empty;
        private string strTravZip = string.Empty;
        private string strTravCountry = string.Empty;
        private string strTravTel1 = string.Empty;
        private string strTravTel2 = string.Empty;
        private string strTravMobile = string.Empty;
        private string strTravFax = string.Empty;
        private string strTravEmail = string.Empty;
        private string strGroupId = string.Empty;
        private string strGroupNm = string.Empty;
        private string strGroupTyId = string.Empty;
        private string strGroupPartyId = string.Empty;
        private string strGroupPartyNm = string.Empty;
        private string strGroupA1 = string.Empty;
        private string strGroupA2 = string.Empty;
        private string strGroupA3 = string.Empty;
        private string strGroupCity = string.Empty;
        private string strGroupZip = string.Empty;
        private string strGroupPhone = string.Empty;
        private string strGroupMobile = string.Empty;
        private string strGroupEmail = string.Empty;
        private string strGroupCPerson = string.Empty;
        private string strGroupApp = string.Empty;
        private string strBkGend = string.Empty;
        private string strBkCrsId = string.Empty;
        private string strBkPmsId = string.Empty;
        private string strBkTitle = string.Empty;
        private string wsBfnm = string.Empty;
        private string wsBlnm = string.Empty;
        private string wsBa1 = string.Empty;
        private string wsBa2 = string.Empty;
        private string wsBa3 = string.Empty;
        private string wsBcity = string.Empty;
        private string wsBzip = string.Empty;
        private string wsBcntr = string.Empty;
        private string wsBrtel = string.Empty;
        private string wsBotel = string.Empty;
        private string wsBmob = string.Empty;
        private string wsBfax = string.Empty;
        private string wsBeml = string.Empty;
        private string wsBCmId = string.Empty;
        private string wsBCId = string.Empty;
        private string wsBTId = string.Empty;
        private string Decim_Nm = string.Empty;
        /// <summary>
        /// Scratch text buffers for SQL statements and error strings. Any method may overwrite
        /// them.
        /// </summary>
        private string SQL = string.Empty;
        private string eStr = string.Empty;
        private string PTC = "";
        private string DTC = "";
        private string PCURID = "";
        private string PTRANSID = "";
        private string PADLIND = "";
        private string DCURID = "";
        private string DTRANSID = "";
        private string DADLIND = "";
        private string PTCCHD = "";
        private string PDISCADL = "";
        private string PDISCCHD = "";
        private string PDISCNAR = "";
        private string DTCCHD = "";
        private string DDISCADL = "";
        private string DDISCCHD = "";
        private string DDISCNAR = "";
        private string PTRANSNO = "";
        private string DTRANSNO = "";
        private string GRTX_IND = "";

        private string newPrtyId = "";
        private string newPrtyNm = "";

        /// <summary>
        /// Holds the text of the most recent SQL statement before it is assigned to the shared
        /// command. crCreateBooking uses it for the base currency query.
        /// </summary>
        private string crSql = "";
        /// <summary>
        /// One database helper per instance. wsOpenConnection returns the SqlCommand that every
        /// query in crCreateBooking runs on, and wsCloseConnection ends it, called with (true,
        /// false) on success and (false, true) on every failure path.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        public string crCompanyID
        {
            get { return companyID; }
            set { companyID = value; }
        }

        double wsCTTa1 = 0;
        double wsCTTa2 = 0;
        double wsCTTa3 = 0;
        double wsCTTa4 = 0;
        double wsCTEcAmt1 = 0;
        double wsCTEcAmt2 = 0;
        double wsCTEcAmt3 = 0;
        double wsCTEaAmt = 0;
        /// <summary>
        /// Unlike most string fields here these start as null, so code that reads them must allow
        /// for null.
        /// </summary>
        string wsCTRtTyn = null;
        double wsTrfDPER = 0;
        double wsTrfDAMT = 0;
        string wsETECmpId = null;
        string wsETETrvId = null;
        double wsETEaAmt = 0;
        double wsETEcAmt1 = 0;
        double wsETEcAmt2 = 0;
        double wsETEcAmt3 = 0;
        string wsRS_IND = "";
        string wsTERmTy = "";
        string wsTrfDTY = string.Empty;
        string wsTrfDRES = string.Empty;
        /// <summary>
        /// Leaves the connection string, company and property unset. They must be assigned before
        /// crCreateBooking, which calls Trim on crCompanyID inside its try block, so a missing
        /// company ends in the general error reply.
        /// </summary>
        public clsBookingTC()
        {
        }
        /// <summary>
        /// Copies the three identifiers into their properties. No database access happens until
        /// crCreateBooking runs.
        /// </summary>
        public clsBookingTC(string crCompID, string crCon, string crPID)
        {
            crConString = crCon;
            crCompanyID = crCompID;
            crPropertyID = crPID;
        }
        string updres = string.Empty;
        /// <summary>
        /// Starts as an empty table for each instance. Nothing in this part of the class fills it.
        /// </summary>
        DataTable csRateTbl = new DataTable();

        /// <summary>
        /// Returns true when no reservation with this unique ID exists for the company, and false
        /// when one is found. It runs on the caller's open command and leaves that command's
        /// parameter list as it found it. Any exception during the query also yields false, so
        /// crCreateBooking handles a failed check the same way as a found duplicate.
        /// </summary>
        internal static Boolean wsChkDuplicateRec(string strCmpID, string strUniqId, SqlCommand sCmd)
        {
            try
            {
                string strSql = "";
                // The unique ID is matched against O_NM, and rows whose RESERVE_STATUS is 9 are
                // not counted.
                strSql = " SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId" + 
                    " AND O_NM=@UniqueId AND RESERVE_STATUS != 9";
                sCmd.CommandText = strSql;
                // A null company or ID is sent as an empty string, because AddWithValue with a
                // null value would leave the parameter without a value.
                SqlParameter pCompany = sCmd.Parameters.AddWithValue("@CompanyId", strCmpID ?? "");
                SqlParameter pUniqId = sCmd.Parameters.AddWithValue("@UniqueId", strUniqId ?? "");
                string stNo;
                try
                {
                    // Convert.ToString turns both a null result (no row) and DBNull into "", so an
                    // empty stNo means nothing matched. With one or more matches it holds the
                    // first RESERVE_NO returned.
                    stNo = Convert.ToString(sCmd.ExecuteScalar());
                }
                finally
                {
                    // The parameters are removed even if the query throws. The same SqlCommand is
                    // reused later with a parameter that has the same name, @CompanyId, and a
                    // leftover one would make SQL Server reject the batch for declaring the
                    // variable twice.
                    sCmd.Parameters.Remove(pCompany);
                    sCmd.Parameters.Remove(pUniqId);
                }
                // For example, stNo "1043" means a live reservation already uses this ID, so the
                // method returns false. stNo "" returns true.
                if (stNo != "") return false;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks that the booking is new and that rooms are available, creates it through
        /// CREATECRRES, and then writes an OTA_HotelResNotifRS reply to crResult. It returns true
        /// only after a non-zero block number comes back. updtResr, roomStyCnt, totRoomStyCnt, dVal
        /// and dtTariffTable are passed on to CREATECRRES unchanged. Every failure closes the
        /// connection through wsCloseConnection(false, true), and most failures also put an error
        /// XML built by clsException.crError into crResult.
        /// </summary>
        public Boolean crCreateBooking(string crTknNo, Boolean updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, DataTable dtTariffTable)
        {
            clsGDSInterTC objInter = new clsGDSInterTC();
            objInter.crConString = crConString;
            // The message name is stored in notifRq so that every error reply from this call names
            // the same OTA message.
            notifRq = "OTA_HotelResNotifRS";
            // Builds the error replies. HotelCodeEr is set just before each crError call so that
            // the reply carries the hotel code.
            clsException objEr = new clsException();
            XmlDocument xd = new XmlDocument();
            // Provisional timestamp built from the local clock, for example "T09:05:03". It is
            // replaced below once the connection is open. An exception thrown before that
            // point uses this form in the error reply.
            crTimeSpan = crTimeSpan + "T" + System.DateTime.Now.Hour.ToString("00") + ":" + System.DateTime.Now.Minute.ToString("00") + ":" + System.DateTime.Now.Second.ToString("00");

            try
            {
                // Only the first character of the pattern counts. "M/d/yyyy" gives false and
                // "dd/MM/yyyy" gives true. A pattern that starts with "y" leaves IsDBool as it
                // was.
                string tmpShortDatePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (tmpShortDatePattern.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (tmpShortDatePattern.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                // Stays 0 unless CREATECRRES returns a block number. That number is echoed in the
                // success reply.
                long blockNo = 0;
                // This one command carries every query of the call. The earlier catch blocks can
                // run before it exists, and they still call wsCloseConnection.
                SqlCommand sCmd = objDb.wsOpenConnection(crConString, true);
                clsCommonData objCm = new clsCommonData();
                // The timestamp is replaced with the company's time as returned by fnGetGlobalTime
                // on the open command.
                crTimeSpan = objCm.fnGetGlobalTime(sCmd, crCompanyID);
                // Assumes the global time string contains a space between date and time. Without
                // one, dtArr[1] throws, and the general catch turns that into an error reply. sDate
                // and sTime are not used further here.
                string[] dtArr = crTimeSpan.Split(' ');
                string sDate = dtArr[0];
                string sTime = dtArr[1];
                sDate = sDate.Replace("/", "-");
                // Convert.ToDateTime parses using the current culture, so the global time string
                // must match that culture's format. The result looks like
                // yyyy-MM-ddTHH:mm:ss.fffZ. "Z" is appended as text; the time is not converted to
                // UTC.
                crTimeSpan = Convert.ToDateTime(crTimeSpan).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff") + "Z";
                Boolean isDupResr = true;
                string strKeyEvntId = string.Empty;
                // Both arguments are trimmed, so a null crCompanyID or criHResId throws here and
                // ends in the general error reply.
                isDupResr = wsChkDuplicateRec(crCompanyID.Trim(), criHResId.Trim(), sCmd);
                if (!isDupResr)
                {
                    // This text becomes the message inside the error XML that then replaces
                    // crResult.
                    crResult = "Cannot create Duplicate Booking";
                    objDb.wsCloseConnection(false, true);
                    objEr.HotelCodeEr = crHotelCode;
                    xd = objEr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = xd.InnerXml.ToString();
                    return false;                    
                }

                // The currency is always reloaded from the company's BASE_CURRENCY_ID. If the
                // company has no row, Convert.ToString yields "".
                crCurrency = null;
                if (crCurrency == null)
                {
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";
                    sCmd.CommandText = crSql;
                    // The parameter is removed in the finally block for the same reason as in
                    // wsChkDuplicateRec: later queries on this command add their own @CompanyId.
                    SqlParameter pCompany = sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    try
                    {
                        crCurrency = Convert.ToString(sCmd.ExecuteScalar());
                    }
                    finally
                    {
                        sCmd.Parameters.Remove(pCompany);
                    }
                }


                string inlineEvntId = "";
                int polCnt = 0;
                Boolean polIsAvail = true;
                Boolean bAvail;
                if (polIsAvail)
                {
                    polCnt = 1;
                    if (polCnt != 0)
                    {
                        try
                        {
                            // Stores the trimmed travel agent code for later use by this instance.
                            // A null code throws here and is caught by the general handler.
                            strTrvAgentId = crTrvAgentCode.Trim();    
                            int isOnBook = 1;
                            // Availability is checked for the requested dates, room type, room
                            // count and property before anything is written. "N" and isOnBook = 1
                            // are passed as fixed values.
                            bAvail = GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", isOnBook, sCmd);
                            if (bAvail == true)
                            {
                                // Creates the reservation on the same command, so the insert runs
                                // on the connection that the availability check used.
                                blockNo = CREATECRRES(crRMode, 1, sCmd, polCnt, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                // A block number of 0 means creation failed. This path closes the
                                // connection and returns without building an error reply of its
                                // own.
                                if (blockNo == 0)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                            }
                            else
                            {
                                // Unavailable rooms produce the fixed message "Rooms Not
                                // Available" in the error XML.
                                objDb.wsCloseConnection(false, true);
                                objEr.HotelCodeEr = crHotelCode;
                                xd = objEr.crError(notifRq, "Rooms Not Available", crTknNo, crTimeSpan);
                                crResult = xd.InnerXml.ToString();
                                return false;    
                            }

                            // The connection is closed with the success flags before the reply is
                            // built, so the reply XML is assembled without database access.
                            objDb.wsCloseConnection(true,false);

                            // ChildNodes[0] is null on the still-empty document, so InsertBefore
                            // appends the declaration and it becomes the first node. crResult's
                            // text therefore starts with the XML declaration.
                            xd.InsertBefore(xd.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xd.ChildNodes[0]);
                            // The root carries the same EchoToken as the request and the
                            // reformatted crTimeSpan. ResResponseType is set to "Committed".
                            XmlElement xeRoot = xd.CreateElement("OTA_HotelResNotifRS");
                            xeRoot.SetAttribute("Version", "2.001");
                            xeRoot.SetAttribute("Target", "Production");
                            xeRoot.SetAttribute("HotelCode", crHotelCode);
                            xeRoot.SetAttribute("EchoToken", crTknNo);
                            xeRoot.SetAttribute("TimeStamp", crTimeSpan);
                            xeRoot.SetAttribute("ResResponseType", "Committed");

                            xd.AppendChild(xeRoot);
                            XmlElement xeS = xd.CreateElement("Success");
                            xeRoot.AppendChild(xeS);

                            // The reply nests HotelReservations, then one HotelReservation, then
                            // UniqueID and ResGlobalInfo/HotelReservationIDs.
                            XmlElement xeHRSs = xd.CreateElement("HotelReservations");
                            xeRoot.AppendChild(xeHRSs);
                            XmlElement xeHRS = xd.CreateElement("HotelReservation");

                            xeHRSs.AppendChild(xeHRS);

                            // Echoes the caller's reservation ID, the same value that the
                            // duplicate check looked up.
                            XmlElement uniqR2 = xd.CreateElement("UniqueID");
                            uniqR2.SetAttribute("Type", "14");
                            uniqR2.SetAttribute("ID", criHResId);
                            xeHRS.AppendChild(uniqR2);

                            XmlElement xeRGI = xd.CreateElement("ResGlobalInfo");
                            xeHRS.AppendChild(xeRGI);
                            XmlElement xeHRSIds = xd.CreateElement("HotelReservationIDs");
                            xeRGI.AppendChild(xeHRSIds);

                            // The first HotelReservationID repeats the caller's ID.
                            XmlElement xeHRSId2 = xd.CreateElement("HotelReservationID");
                            xeHRSId2.SetAttribute("ResID_Type", "8");
                            xeHRSId2.SetAttribute("ResID_Value", criHResId);
                            xeHRSIds.AppendChild(xeHRSId2);

                            // The second HotelReservationID carries the new block number. For
                            // example, blockNo 1205 gives ResID_Value "1205".
                            XmlElement xeHRSId3 = xd.CreateElement("HotelReservationID");
                            xeHRSId3.SetAttribute("ResID_Type", "3");
                            xeHRSId3.SetAttribute("ResID_Value", blockNo.ToString());
                            xeHRSIds.AppendChild(xeHRSId3);
                            // InnerXml turns the whole document, declaration included, into the
                            // reply string that the caller reads from crResult.
                            crResult = xd.InnerXml.ToString();
                            return true; 

                        }
                        catch (TimeoutException tEx)
                        {
                            // A TimeoutException from the availability check or the booking
                            // creation gets the fixed text "Timeout Expired" instead of the
                            // exception message.
                            objDb.wsCloseConnection(false, true);
                            objEr.HotelCodeEr = crHotelCode;
                            xd = objEr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                            crResult = xd.InnerXml.ToString();
                            return false;
                        }
                    }
                    else
                    {
                        crResult = "Rooms Not Available";
                        objDb.wsCloseConnection(false, true);
                        objEr.HotelCodeEr = crHotelCode;
                        xd = objEr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = xd.InnerXml.ToString();
                        return false;    
                    }
                }
                else
                {
                    crResult = "Rooms Not Available";
                    objDb.wsCloseConnection(false, true);
                    objEr.HotelCodeEr = crHotelCode;
                    xd = objEr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = xd.InnerXml.ToString();
                    return false;    

                }
            }
            catch (TimeoutException tEx)
            {
                // A TimeoutException thrown before the availability check, such as one during the
                // duplicate check or the currency lookup, is handled the same way as the inner
                // one.
                objDb.wsCloseConnection(false, true);
                objEr.HotelCodeEr = crHotelCode;
                xd = objEr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                crResult = xd.InnerXml.ToString();
                return false;
            }
            catch (Exception e)
            {
                // Any other exception puts its message text in the error reply. crTimeSpan may
                // still be the provisional local-clock form if the failure came before the global
                // time was read.
                objDb.wsCloseConnection(false, true);
                objEr.HotelCodeEr = crHotelCode;
                xd = objEr.crError(notifRq, e.Message.ToString(), crTknNo, crTimeSpan);
                crResult = xd.InnerXml.ToString();
                return false;
            }
        }     
    }
}
