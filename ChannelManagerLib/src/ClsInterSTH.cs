/*
 * Turns an OTA hotel reservation XML message into bookings in the property system, or cancels
 * them. crProcessBooking loads the XML into a DataSet. crValidateBooking then picks the mode (N
 * new, A amend, C cancel) and checks that the required element tables exist. crCreateBooking walks
 * the related tables through the *_Id keys that ReadXml generates, gathers guest, company, agent,
 * group and booker data and nightly tariffs, and passes each room rate to clsBookingSTH over one
 * shared SqlCommand. Callers set the cr* properties (connection string, company, hotel, GDS code,
 * log identifiers) before calling crProcessBooking, then read crData and crError. After a
 * reservation succeeds it sets linked-room flags and runs the mail, interface, card and spa steps;
 * Arabic booker names are transliterated over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using CommonFunction;
using wsInit;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Net;
using Newtonsoft.Json.Linq;

namespace ChannelManagerLib
{
    public class ClsInterSTH
    {
        /// <summary>
        /// Error text of the last failed step. crProcessBooking clears it at the start and copies
        /// it into crData when processing fails. crCreateBooking often stores a complete XML error
        /// response here, built by clsException.crError, rather than a plain message. The catch in
        /// crProcessBooking stores the full exception text (ex.ToString()).
        /// </summary>
        public string crError { get { return _crError; } set { _crError = value; } }
        private string _crError;

        /// <summary>
        /// Text handed back to the caller. On success it holds the booking object's crResult. When
        /// a step fails it holds that step's error text (crError or crResult). It is cleared to
        /// empty at the start of every crProcessBooking call.
        /// </summary>
        public string crData { get { return _crData; } set { _crData = value; } }
        private string _crData;

        /// <summary>
        /// Connection string for every database call in this class, whether through objDb, a
        /// booking object, a GDS log object or a direct SqlConnection. crProcessBooking tests it
        /// against the empty string before doing anything else.
        /// </summary>
        public string crConString { get { return _crConString; } set { _crConString = value; } }
        private string _crConString;

        /// <summary>
        /// GDS user id. It is overwritten by every crGetGDSUserRmRt or crGetGDSUserRmRtTrans
        /// lookup, so after a multi-room request it holds the user found for the last room rate
        /// processed. It is passed to UpdateGDSData and set as crUser on the booking objects.
        /// </summary>
        public string crUId { get { return _crUId; } set { _crUId = value; } }
        private string _crUId;

        public string crFdt { get { return _crFdt; } set { _crFdt = value; } }
        private string _crFdt;

        public string crTdt { get { return _crTdt; } set { _crTdt = value; } }
        private string _crTdt;

        /// <summary>
        /// When non-empty, this hotel code wins over the HotelCode attribute of BasicPropertyInfo,
        /// both for cancellations and for every room stay. It is also the hotel passed to
        /// crGetTaxInclId when the tax-inclusive indicator is looked up.
        /// </summary>
        public string crHotelCode { get { return _crHotelCode; } set { _crHotelCode = value; } }
        private string _crHotelCode;

        /// <summary>
        /// Company key used in every query, log row and booking object. Several calls use Trim() on
        /// it, so it must be set (non-null) before crProcessBooking runs.
        /// </summary>
        public string crCompanyID { get { return _crCompanyID; } set { _crCompanyID = value; } }
        private string _crCompanyID;

        /// <summary>
        /// Set to the resolved hotel code just before each GDS log row is written.
        /// </summary>
        public string crPropID { get { return _crPropID; } set { _crPropID = value; } }
        private string _crPropID;

        /// <summary>
        /// Set from the booking object's crGdsCode before logging. Later used as CM_ID in the
        /// YYINTM0105 and YYINTM0101 lookups and passed to fnCallInterfaceCommon.
        /// </summary>
        public string crGDSCde { get { return _crGDSCde; } set { _crGDSCde = value; } }
        private string _crGDSCde;

        public string crGdsCurrency { get { return _crGdsCurrency; } set { _crGdsCurrency = value; } }
        private string _crGdsCurrency;

        /// <summary>
        /// Timestamp string taken from csDate.wFormatDate at the moment each GDS log row is
        /// created. It is rebuilt for every room rate.
        /// </summary>
        public string crLogDt { get { return _crLogDt; } set { _crLogDt = value; } }
        private string _crLogDt;

        /// <summary>
        /// Serial number returned by CreateGDSLog or CreateGDSLogTrans. It is fed straight into the
        /// matching UpdateGDSData call, so the log must be created first.
        /// </summary>
        public int crGdsSNo { get { return _crGdsSNo; } set { _crGdsSNo = value; } }
        private int _crGdsSNo;

        /// <summary>
        /// Post URL chosen by crSelectPostURL or crSelectPostURLTrans for the "RS" message, then
        /// stored in the GDS log row.
        /// </summary>
        public string crPostURL { get { return _crPostURL; } set { _crPostURL = value; } }
        private string _crPostURL;

        /// <summary>
        /// Mode letter set by crValidateBooking: "N", "A", "C" or empty. crCreateBooking reads both
        /// this property and its Mode parameter. The follow-up steps (linked rooms, mail, interface
        /// call, card info) branch on this property.
        /// </summary>
        public string crResMode { get { return _crResMode; } set { _crResMode = value; } }
        private string _crResMode;

        /// <summary>
        /// Supplied by the caller and passed unchanged, together with crGdsDataSNo, to every
        /// UpdateGDSData call.
        /// </summary>
        public string crGdsDataDt { get { return _crGdsDataDt; } set { _crGdsDataDt = value; } }
        private string _crGdsDataDt;

        public int crGdsDataSNo { get { return _crGdsDataSNo; } set { _crGdsDataSNo = value; } }
        private int _crGdsDataSNo;

        /// <summary>
        /// GDS code used in the room/rate user lookup, the tax and amend indicator lookups, and as
        /// crGdsCode on each booking. The value "WIN" also keeps the guest's NameTitle, which other
        /// codes leave empty.
        /// </summary>
        public string strGdsCode { get { return _strGdsCode; } set { _strGdsCode = value; } }
        private string _strGdsCode;


        public string detectLangKey { get { return _detectLangKey; } set { _detectLangKey = value; } }
        private string _detectLangKey;

        public string rosettApiKey { get { return _rosettApiKey; } set { _rosettApiKey = value; } }
        private string _rosettApiKey;

        public string othLang { get { return _othLang; } set { _othLang = value; } }
        private string _othLang;

        /// <summary>
        /// Copied onto each booking object as crBkLocOffline. crIntrXmlUtc is copied as crBkXmlUtc
        /// in the same way.
        /// </summary>
        public string crIntrLocOffline { get { return _crIntrLocOffline; } set { _crIntrLocOffline = value; } }
        private string _crIntrLocOffline;

        public string crIntrXmlUtc { get { return _crIntrXmlUtc; } set { _crIntrXmlUtc = value; } }
        private string _crIntrXmlUtc;

        /// <summary>
        /// Passed to the booking object as crReserveSts for new and amended bookings.
        /// </summary>
        public string crResStatus { get { return _crResStatus; } set { _crResStatus = value; } }
        private string _crResStatus;

        /// <summary>
        /// Property id set as crPropertyID on every booking object, passed to fnCallInterfaceCommon
        /// and used to build the booking object whose crGetReserveNo finds the reserve number.
        /// </summary>
        public string PropertyIdInter { get { return _PropertyIdInter; } set { _PropertyIdInter = value; } }
        private string _PropertyIdInter;

        /// <summary>
        /// Receives the Portal RefId found on the first room stay's first rate. It is an instance
        /// field, so it keeps its value between calls on the same object.
        /// </summary>
        private string intrOTAId = "";
        /// <summary>
        /// Shared database helper. crProcessBooking, crCreateBooking and the follow-up lookups open
        /// its connection, and the failure paths close it with wsCloseConnection.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// "STH" when the reservation Source is DRANOVIA and "STHMX" otherwise; it selects the
        /// nightly tariff rule. As an instance field it keeps the previous request's value if
        /// reading the source throws.
        /// </summary>
        private string strGDSType = "";
        /// <summary>
        /// Market segment and business source, read only for the DRANOVIA source. They are copied
        /// onto every booking object as crSegment and crBusSource and, as instance fields, carry
        /// over between calls.
        /// </summary>
        private string strMarkSeg = "";
        private string strBusiSrc = "";
        /// <summary>
        /// Becomes "Sucess" after any successful create, amend or cancel call and is not reset on
        /// this instance. The virtual-card and spa steps compare against this exact string.
        /// </summary>
        private string CreditInfoSTH = "";
        /// <summary>
        /// Static, so text log writes from every instance in the process are serialised through one
        /// lock.
        /// </summary>
        private static readonly object objLogLock = new object();
        /// <summary>The name-translation address; appSettings "TranslateUrl" or this field points it at another server.</summary>
        public static string TranslateUrl = System.Configuration.ConfigurationManager.AppSettings["TranslateUrl"] ?? "https://translate.googleapis.com/translate_a/single";

        public ClsInterSTH()
        {
        }

        /// <summary>
        /// Entry point. It parses cData into a DataSet, validates it and, when it is valid, runs
        /// crCreateBooking for the detected mode; it returns true only when that succeeds. When
        /// validation fails it puts crError into crData, reads the last UniqueID and the company's
        /// active CR_GDS row into a booking object, and returns false. Any exception puts
        /// ex.ToString() into crError, tries a database log entry, and returns false.
        /// </summary>
        public bool crProcessBooking(String cData)
        {
            StringReader objSR = default(StringReader);
            DataSet crDataSet = default(DataSet);

            try
            {
                // Only the empty string is caught here. The caller sees the reason in crError
                // together with a false result.
                if (crConString == "")
                {
                    crError = "Connection property Missing";
                    return false;
                }

                crError = "";
                crData = "";

                // ReadXml infers one DataTable per repeating element and adds <Parent>_Id columns
                // that link children to parents. The later lookups depend on those table and
                // column names, for example RoomStay.RoomStays_Id or GuestCount.GuestCounts_Id.
                objSR = new StringReader(cData);
                crDataSet = new DataSet();
                crDataSet.ReadXml(objSR);

                // The cancel path, and success or failure of new and amended bookings, are all
                // decided inside crCreateBooking. Only validation failures continue past this
                // block.
                if (crValidateBooking(crDataSet))
                {
                    if (!crCreateBooking(crDataSet, crResMode))
                    {
                        // Closes the shared connection with wsCloseConnection(false, true) if
                        // crCreateBooking left it open. When crError has text, that text becomes
                        // the response in crData.
                        if (objDb.wsCon.State == ConnectionState.Open) objDb.wsCloseConnection(false, true);
                        if (crError != "") crData = crError;
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                // Validation failed. crData already carries the "Element Missing" text from
                // crValidateBooking before the lookups below.
                string wsErrors = "";

                SQLInjection chkandModifyObj = new SQLInjection();
                crData = crError;
                // With no UniqueID table the method stops here, and crData holds the validation
                // error.
                DataTable dt = crDataSet.Tables["UniqueID"];
                if (dt == null) return false;
                string stuid = string.Empty;
                // When there are several UniqueID rows, each one overwrites stuid, so only the
                // last ID is kept after RemoveSQLInjectionChar.
                foreach (DataRow dr in dt.Rows)
                {
                    stuid = dr["ID"].ToString();
                    stuid = chkandModifyObj.RemoveSQLInjectionChar(stuid, ref wsErrors);
                }

                // Reads only active (A_IND=1) GDS rows for the company. The first row supplies the
                // user and GDS code for the booking object below.
                string qry = "SELECT G_CODE,L_UID,C_ID FROM CR_GDS WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND A_IND=1";
                objDb.wsOpenConnection(crConString);
                DataTable dtGds = objDb.wsGetRows(qry);
                if (dtGds.Rows.Count != 0)
                {
                    clsBookingSTH objbooking = new clsBookingSTH();
                    {
                        objbooking.criHResId = stuid;
                        objbooking.crCompanyID = crCompanyID;
                        objbooking.crUser = dtGds.Rows[0]["L_UID"].ToString().Trim();
                        objbooking.crGdsCode = dtGds.Rows[0]["G_CODE"].ToString().Trim();
                    }
                }

                // A failed validation ends here with false, whether or not the GDS lookup found a
                // row.
                return false;
            }
            catch (Exception ex)
            {
                // crError gets the full exception text, including the stack, not just the message.
                clsGDSInterSTH objSTHGDS = new clsGDSInterSTH();
                objSTHGDS.crConString = crConString;
                crError = ex.ToString();
                try
                {
                    ClsDataBaseLog objlog = new ClsDataBaseLog();
                    // Logging has its own try, so a failure to log leaves the original error in
                    // crError and still returns false.
                    objlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, "STH", crConString, "STH", "", null, null, null, null, null);
                }
                catch (Exception exLog)
                {
                }

                return false;
            }

        }

        /// <summary>
        /// validates the booking request
        /// </summary>
        /// <param name="cDs"></param>
        /// <returns></returns>
        private bool crValidateBooking(DataSet cDs)
        {
            // cDs.Tables[0] is taken as the root element. Its name is mapped by crFindMode and
            // stored in crResMode, which crCreateBooking reads later.
            crResMode = crFindMode(cDs.Tables[0].TableName.ToString());

            DataTable dt = new DataTable();
            string strResStatus = "";
            dt = cDs.Tables[0];
            // ResStatus on the root's first row overrides the name-based mode. "Cancel" (exact
            // case) gives C, "modify" in any case gives A, and any other value keeps the mode from
            // the element name. A missing ResStatus column throws, which crProcessBooking catches
            // and logs.
            strResStatus = dt.Rows[0]["ResStatus"].ToString().Trim();
            if (strResStatus == "Cancel")
            {
                crResMode = "C";
            }
            else if (strResStatus.ToUpper() == "MODIFY")
            {
                crResMode = "A";
            }
            // A cancellation needs only UniqueID and PersonName. The cancel path in
            // crCreateBooking also reads BasicPropertyInfo, TimeSpan, RoomType and Package, but
            // does not check them here.
            if (crResMode == "C")
            {
                if (!clsUtil.wsFindTable(cDs, "UniqueID"))
                {
                    crError = "Element Missing - UniqueID";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "PersonName"))
                {
                    crError = "Element Missing - PersonName";
                    return false;
                }
                return true;
            }
            else
            {
                // Amend and new (or empty) modes check the same three header tables. Both then go
                // through the full list of room, rate, guest and profile tables below.
                if (crResMode == "A")
                {
                    if (!clsUtil.wsFindTable(cDs, "OTA_HotelResNotifRQ"))
                    {
                        crError = "Element Missing - OTA_HotelResNotifRQ";
                        return false;
                    }
                    if (!clsUtil.wsFindTable(cDs, "HotelReservations"))
                    {
                        crError = "Element Missing - HotelReservations";
                        return false;
                    }
                    if (!clsUtil.wsFindTable(cDs, "HotelReservation"))
                    {
                        crError = "Element Missing - HotelReservation";
                        return false;
                    }
                }
                else
                {
                    if (!clsUtil.wsFindTable(cDs, "OTA_HotelResNotifRQ"))
                    {
                        crError = "Element Missing - OTA_HotelResNotifRQ";
                        return false;
                    }
                    if (!clsUtil.wsFindTable(cDs, "HotelReservations"))
                    {
                        crError = "Element Missing - HotelReservations";
                        return false;
                    }
                    if (!clsUtil.wsFindTable(cDs, "HotelReservation"))
                    {
                        crError = "Element Missing - HotelReservation";
                        return false;
                    }

                }


                // Each check only asks clsUtil.wsFindTable whether the table exists; row counts
                // are not checked. The first missing table returns false, so crError names only
                // that first gap.
                if (!clsUtil.wsFindTable(cDs, "UniqueID"))
                {
                    crError = "Element Missing - UniqueID";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "RoomStays"))
                {
                    crError = "Element Missing - RoomStays";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "RoomStay"))
                {
                    crError = "Element Missing - RoomStay";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Package"))
                {
                    crError = "Element Missing - Package";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "RoomTypes"))
                {
                    crError = "Element Missing - RoomTypes";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "RoomType"))
                {
                    crError = "Element Missing - RoomType";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "RoomRates"))
                {
                    crError = "Element Missing - RoomRates";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "RoomRate"))
                {
                    crError = "Element Missing - RoomRate";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Rates"))
                {
                    crError = "Element Missing - Rates";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Rate"))
                {
                    crError = "Element Missing - Rate";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "GuestCounts"))
                {
                    crError = "Element Missing - GuestCounts";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "GuestCount"))
                {
                    crError = "Element Missing - GuestCount";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "TimeSpan"))
                {
                    crError = "Element Missing - TimeSpan";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Total"))
                {
                    crError = "Element Missing - Total";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "BasicPropertyInfo"))
                {
                    crError = "Element Missing - BasicPropertyInfo";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "ResGuests"))
                {
                    crError = "Element Missing - ResGuests";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "ResGuest"))
                {
                    crError = "Element Missing - ResGuest";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Profiles"))
                {
                    crError = "Element Missing - Profiles";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "ProfileInfo"))
                {
                    crError = "Element Missing - ProfileInfo";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Profile"))
                {
                    crError = "Element Missing - Profile";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Customer"))
                {
                    crError = "Element Missing - Customer";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "PersonName"))
                {
                    crError = "Element Missing - PersonName";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "ResGlobalInfo"))
                {
                    crError = "Element Missing - ResGlobalInfo";
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        ///  Determines the res mode
        /// </summary>
        /// <param name="crTblName"></param>
        /// <returns></returns>
        private string crFindMode(string crTblName)
        {
            // Maps the root element name: OTA_HotelResNotifRQ gives "N", OTA_HotelResModifyNotifRQ
            // gives "A", OTA_CancelRQ gives "C". Any other name gives "", which crValidateBooking
            // checks like a new booking unless ResStatus changes it.
            string wsFuncRetMode = string.Empty;
            switch (crTblName)
            {
                case "OTA_HotelResNotifRQ":
                    wsFuncRetMode = "N";
                    break;
                case "OTA_HotelResModifyNotifRQ":
                    wsFuncRetMode = "A";
                    break;
                case "OTA_CancelRQ":
                    wsFuncRetMode = "C";
                    break;
                default:
                    wsFuncRetMode = "";
                    break;
            }

            return wsFuncRetMode;
        }


        /// <summary>
        /// Creates, amends or cancels the bookings found in the request data
        /// </summary>
        /// <param name="cDs"></param>
        /// <param name="Mode"></param>
        /// <returns></returns>
        private bool crCreateBooking(DataSet cDs, string Mode)
        {

            #region Variable declaration
            // Error XML responses are built with objException.crError, using OTA_HotelResNotifRS
            // or OTA_CancelRS as the response element name.
            XmlDocument objResult = new XmlDocument();
            clsException objException = new clsException();
            List<clsAddon> wsAddonItems = new List<clsAddon>();

            string wsErr = "";
            clsCommonData objComm = new clsCommonData();
            string crWebTokenTxt = null;
            string crUniqueId = null;
            string crHResTxt = null;
            string strResSrc = null;
            string criHResId = null;
            string arrarbfname = "";
            string arrarbilname = "";
            string wsInvBlockCode = null;
            string wsRtPkgCd = null;
            string wsRtPkg = null;
            decimal bookingDeposit = 0;
            double tAmt = 0.0;
            DateTime[] locArriveDateArr, locDepartDateArr;
            int locNoofRooms = 0;
            decimal[] AftAmtIncTaxArr;
            string wsCurrCode = null;
            string wsGuestType = null;
            byte wsAdults = 0;
            byte wsChild1 = 0;
            byte wsInfant = 0;
            DateTime AArrDate = DateTime.MinValue;
            DateTime ADeptDate = DateTime.MinValue;
            string AArrTime = string.Empty;
            string ADeptTime = string.Empty;
            string wsReConfirmDt = "";
            string AHotelCode = null;
            string wsRequestCode = null;
            string strCommTxt = null;
            string wsInstTxt = null;
            string arrPortal = null;
            string wsProfileInd = null;
            string strTelType = null;
            string wsPortal = string.Empty;
            int IMArrAmend = 0;
            // Profile data sits in parallel five-slot arrays indexed by role: 0 guest, 1 company,
            // 2 travel agent, 3 booker, 4 group. The profile branches below fill them, and they
            // are copied into the crGuest, crCompany, crTrvAgent, crGroup and crBooker values
            // before each booking call. They are declared outside every loop, so a slot keeps its
            // value into later room stays unless overwritten.
            string[] arrProfileIndArr = new string[5];
            string[] arrEmail = new string[5];
            string[] arrGender = new string[5];
            string[] arrGivenName = new string[5];
            string[] arrSurName = new string[5];
            string[] arrNameTitle = new string[5];
            string[] arrPhoneNumber = new string[5];
            string[] arrFax = new string[5];
            string[] arrAdd1 = new string[5];
            string[] arrAddId = new string[5];
            string[] arrCity = new string[5];
            string[] arrPostalCode = new string[5];
            string[] arrState = new string[5];
            string[] arrCountry = new string[5];
            string[] arrCHName = new string[5];
            string[] arrCardType = new string[5];
            string[] arrCardCode = new string[5];
            string[] arrCardNo = new string[5];
            string[] arrCardExp = new string[5];
            string wsEnhanceTxt = null;
            string wsServiceCode = null;
            string wsServicePrice = null;
            string wsServiceComment = null;
            int wsServiceQty = 0;
            string wsWebRefCRS = null;
            string wsWebRefPMS = null;
            string wsWebSource = null;
            long eNo = 0;
            DataTable dtHotelRes, dt, dtSub, dtUniqueID, dtComments;
            DataTable dtRes = new DataTable();
            DataRow[] drRes = null, dr1 = null, drProfileInfo = null, drUniqueID = null, drTotal = null;
            string wsRoomStayStatus = "";
            string wsRoomResId = "";
            crGuest[] objGuest;
            crCompany objCompany;
            crTrvAgent objTrvAgent;
            crGroup objGroup;
            crBooker objBooker;
            // dtInv holds one row per room stay (short arrival date, short departure date,
            // InvBlockCode). It is filled once, when a reservation has several room stays, and is
            // used to count identical rooms.
            DataTable dtInv = new DataTable();
            dtInv.Columns.Add("ArrivalDt");
            dtInv.Columns.Add("DepartDt");
            dtInv.Columns.Add("RoomTyId");
            // These keep the last arrival/departure/inventory combination seen, so rmStyCntChkFlag
            // can tell whether the current stay starts a new group of identical rooms.
            string chkArrmixer = string.Empty;
            string chkDepmixer = string.Empty;
            string chkInvmixer = string.Empty;
            bool rmStyCntChkFlag = false;
            #endregion

            // All three modes read the OTA_HotelResNotifRQ table.
            if (Mode == "C")
            {
                dtHotelRes = cDs.Tables["OTA_HotelResNotifRQ"];
            }
            else if (Mode == "A")
                dtHotelRes = cDs.Tables["OTA_HotelResNotifRQ"];
            else
                dtHotelRes = cDs.Tables["OTA_HotelResNotifRQ"];

            // Without that table the method returns false with crError untouched. This happens,
            // for example, with an OTA_CancelRQ root.
            if (dtHotelRes == null)
                return false;
            // Each root row is processed inside its own try. An exception builds an OTA error
            // response in crError, logs it and returns false, so one failing row ends the whole
            // request.
            foreach (DataRow dr in dtHotelRes.Rows)
            {
                try
                {
                    int OTAId = 0;
                    string strCheckInDate = "";
                    string strCheckOutDate = "";
                    int roomStayId = 0;
                    int roomTypesId = 0;
                    string[] vartimespan = null;
                    clsBookingSTH objbooking1;
                    DateTime wsSysDt;
                    clsGDSInterSTH objSTHgds;
                    bool chkTxt;
                    clsCommonData Objcomtrans;

                    if (Mode == "C")
                    {
                    }
                    else if (Mode == "A")
                    {
                        // Ids are read with Convert.ToInt16 here and throughout. Any id above
                        // 32767 throws OverflowException, which the row's catch turns into an
                        // error response.
                        OTAId = Convert.ToInt16(dr["OTA_HotelResNotifRQ_Id"]);
                        crHResTxt = "";
                    }
                    else
                    {
                        OTAId = Convert.ToInt16(dr["OTA_HotelResNotifRQ_Id"]);
                        crHResTxt = "";
                    }
                    // The root row must have a numeric Version attribute; otherwise
                    // Convert.ToDecimal throws into the row's catch.
                    decimal resVersion = Convert.ToDecimal(dr["Version"]);

                    #region CANCEL BOOKING
                    // Cancel handles only the first room stay: BasicPropertyInfo, RoomType and
                    // Package are selected with id 0, which ReadXml gives the first element of
                    // each kind. It builds a status-9 booking object, logs it, calls
                    // crCancelBooking and returns, without looking at further rows or
                    // reservations.
                    if (Mode == "C")
                    {
                        string isROH = "0";
                        dt = cDs.Tables["BasicPropertyInfo"];
                        if (dt == null)
                        {
                            crError = "Mandatory information missing in request XML";
                            return false;
                        }
                        dr1 = dt.Select("RoomStay_Id = " + isROH);
                        if (dr1.Length == 0)
                        {
                            crError = "Element Missing - BasicPropertyInfo";
                            return false;
                        }
                        try
                        {
                            // crHotelCode wins when it is non-empty. Otherwise the HotelCode
                            // attribute of the first BasicPropertyInfo row is used.
                            AHotelCode = "";
                            AHotelCode = crHotelCode;
                        }
                        catch (Exception Excancelhotelcode)
                        {
                        }
                        if (AHotelCode == "")
                        {
                            AHotelCode = dr1[0]["HotelCode"].ToString();
                        }
                        AHotelCode = objComm.RemoveSQLInjectionChar(AHotelCode, ref wsErr);

                        dtRes = cDs.Tables["UniqueID"];
                        // When there are several UniqueID rows, only the last ID survives as
                        // criHResId.
                        foreach (DataRow dr2 in dtRes.Rows)
                        {
                            criHResId = dr2["ID"].ToString();
                            criHResId = objComm.RemoveSQLInjectionChar(criHResId, ref wsErr);
                        }
                        dtRes = cDs.Tables["HotelReservation"];
                        if (dtRes != null)
                        {
                            try
                            {
                                // Source falls back to "STAAHMAX" only when reading it throws, for
                                // example when there are no rows or no Source column. An empty
                                // Source stays empty.
                                strResSrc = dtRes.Rows[0]["Source"].ToString().Trim();
                                strResSrc = objComm.RemoveSQLInjectionChar(strResSrc, ref wsErr);
                            }
                            catch (Exception ExReserv)
                            {
                                strResSrc = "STAAHMAX";
                            }
                        }
                        dtRes = cDs.Tables["PersonName"];
                        if (dtRes != null)
                        {
                            // Only the first PersonName row is read. The given name is cut to its
                            // first 30 characters after RemoveSQLInjectionChar; the surname is not
                            // shortened.
                            arrGivenName[0] = dtRes.Rows[0]["GivenName"].ToString();
                            arrGivenName[0] = objComm.RemoveSQLInjectionChar(arrGivenName[0], ref wsErr);
                            if (arrGivenName[0].Length > 30) arrGivenName[0] = arrGivenName[0].Substring(0, 30);

                            arrSurName[0] = dtRes.Rows[0]["SurName"].ToString();
                            arrSurName[0] = objComm.RemoveSQLInjectionChar(arrSurName[0], ref wsErr);
                        }
                        // Start and End values of the form "YYYY-MM-DDThh:mm" are split at the T.
                        // AArrDate and ADeptDate get only the date part; the check-in and
                        // check-out strings keep date and time joined by a space, for the GDS log.
                        // Values without a T are converted whole.
                        dtRes = cDs.Tables["TimeSpan"];
                        vartimespan = null;
                        if (dtRes.Rows[0]["Start"].ToString().Trim().Contains("T") == true)
                        {
                            vartimespan = dtRes.Rows[0]["Start"].ToString().Trim().Split('T');
                            if (vartimespan.Length > 1)
                            {
                                AArrDate = Convert.ToDateTime(vartimespan[0]);
                                AArrTime = vartimespan[1];
                                strCheckInDate = vartimespan[0] + " " + vartimespan[1];
                            }
                            else
                            {
                                AArrDate = Convert.ToDateTime(dtRes.Rows[0]["Start"]);
                                strCheckInDate = dtRes.Rows[0]["Start"].ToString();
                            }
                        }
                        else
                        {
                            AArrDate = Convert.ToDateTime(dtRes.Rows[0]["Start"]);
                            strCheckInDate = dtRes.Rows[0]["Start"].ToString();
                        }

                        if (dtRes.Rows[0]["End"].ToString().Trim().Contains("T") == true)
                        {
                            vartimespan = dtRes.Rows[0]["End"].ToString().Trim().Split('T');
                            if (vartimespan.Length > 1)
                            {
                                ADeptDate = Convert.ToDateTime(vartimespan[0]);
                                ADeptTime = vartimespan[1];
                                strCheckOutDate = vartimespan[0] + " " + vartimespan[1];
                            }
                            else
                            {
                                ADeptDate = Convert.ToDateTime(dtRes.Rows[0]["End"]);
                                strCheckOutDate = dtRes.Rows[0]["End"].ToString();
                            }
                        }
                        else
                        {
                            ADeptDate = Convert.ToDateTime(dtRes.Rows[0]["End"]);
                            strCheckOutDate = dtRes.Rows[0]["End"].ToString();
                        }

                        // RoomTypes_Id 0 and RoomStay_Id 0 select the first room type and package.
                        // Their inventory block code and package code drive the user lookup.
                        roomTypesId = 0;
                        dt = cDs.Tables["RoomType"];
                        if (dt == null) return false;
                        dr1 = dt.Select("RoomTypes_Id = " + roomTypesId);
                        if (dr1.Length == 0)
                        {
                            crError = "Element Missing - RoomType";
                            return false;
                        }
                        wsInvBlockCode = dr1[0]["InvBlockCode"].ToString();

                        roomStayId = 0;
                        dt = cDs.Tables["Package"];
                        if (dt == null) return false;
                        dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                        if (dr1.Length == 0)
                        {
                            crError = "Element Missing - Package";
                            return false;
                        }
                        wsRtPkgCd = dr1[0]["PackageCode"].ToString().Trim();
                        wsRtPkgCd = objComm.RemoveSQLInjectionChar(wsRtPkgCd, ref wsErr);
                        wsRtPkg = dr1[0]["PackageName"].ToString().Trim();
                        wsRtPkg = objComm.RemoveSQLInjectionChar(wsRtPkg, ref wsErr);

                        // Status 9, together with crRMode taken from crResMode, sets up this
                        // object for cancellation. crWebTokenTxt is still null here, so the web
                        // token passed on is null.
                        objbooking1 = new clsBookingSTH()
                        {
                            criHResId = criHResId,
                            crCompanyID = crCompanyID,
                            crStatus = 9,
                            crWebSourceCode = strResSrc,
                            crRMode = crResMode,
                            crPortal = wsPortal,
                            crHotelCode = AHotelCode,
                            crWebToken = crWebTokenTxt,
                            crPropertyID = PropertyIdInter
                        };
                        objbooking1.crConString = crConString;
                        objbooking1.crGdsCode = strGdsCode;
                        objbooking1.crBkLocOffline = crIntrLocOffline;
                        objbooking1.crBkXmlUtc = crIntrXmlUtc;
                        // The GDS user is found from source, hotel, inventory block code, package
                        // code and GDS code. It must be set as crUser before the log rows are
                        // written and the cancellation runs.
                        crUId = objbooking1.crGetGDSUserRmRt(strResSrc, AHotelCode, wsInvBlockCode, wsRtPkgCd, strGdsCode);
                        objbooking1.crUser = crUId;
                        wsSysDt = System.DateTime.Now;
                        crLogDt = wsInit.csDate.wFormatDate(wsSysDt, wsInit.csDate.wDateFormat.DateTime, false);
                        objSTHgds = new clsGDSInterSTH();
                        objSTHgds.crConString = crConString;
                        crPropID = AHotelCode;
                        crGDSCde = objbooking1.crGdsCode;
                        // The order matters: the post URL is chosen first, then CreateGDSLog
                        // returns the serial crGdsSNo, and UpdateGDSData needs that serial.
                        crPostURL = objSTHgds.crSelectPostURL(crCompanyID, objbooking1.crGdsCode, AHotelCode.Trim(), "RS");
                        crGdsSNo = objSTHgds.CreateGDSLog(crCompanyID.Trim(), objbooking1.crGdsCode, AHotelCode, crLogDt, "RS", crPostURL, objbooking1.crWebToken, objbooking1.crRoomType, objbooking1.crRateCode, criHResId, arrGivenName[0], arrSurName[0], strCheckInDate, strCheckOutDate);
                        objSTHgds.UpdateGDSData(crCompanyID.Trim(), objbooking1.crGdsCode, AHotelCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, criHResId, 0);
                        chkTxt = false;
                        // crData takes crResult whether or not the cancellation succeeds. On
                        // failure the method returns false with that text as the only detail.
                        chkTxt = objbooking1.crCancelBooking(objbooking1.crWebToken);
                        crData = objbooking1.crResult;
                        if (!chkTxt)
                        {
                            return false;
                        }
                        try
                        {
                            Objcomtrans = new clsCommonData();
                            // The interface notification for the cancelled reservation id runs in
                            // its own try, so a failure there still returns true.
                            Objcomtrans.fnCallInterfaceCommon(crCompanyID, crConString, "C", criHResId, crGDSCde, PropertyIdInter);
                        }
                        catch (Exception ExComm)
                        {
                        }
                        return true;
                    }
                    #endregion

                    #region Reservation source
                    // Source "DRANOVIA" sets the GDS type to "STH" and reads market and business
                    // source data. Any other non-empty Source, an empty Source or a null value
                    // gives "STHMX". An exception, for example no HotelReservation table, leaves
                    // strGDSType unchanged.
                    dtRes = cDs.Tables["HotelReservation"];
                    try
                    {
                        if (dtRes.Rows[0]["Source"] != null)
                        {
                            if (dtRes.Rows[0]["Source"].ToString() != "")
                            {
                                if (dtRes.Rows[0]["Source"].ToString() == "DRANOVIA")
                                {
                                    strGDSType = "STH";
                                    DataTable dtRoomStayInfo = new DataTable();
                                    dtRoomStayInfo = cDs.Tables["RoomStay"];
                                    // MarketCode and SourceOfBusiness are read only when RoomStay
                                    // has more than two columns. This column count is the only
                                    // test made before those columns are read.
                                    if (dtRoomStayInfo.Columns.Count > 2)
                                    {
                                        strMarkSeg = dtRoomStayInfo.Rows[0]["MarketCode"].ToString().Trim();
                                        strBusiSrc = dtRoomStayInfo.Rows[0]["SourceOfBusiness"].ToString().Trim();
                                        strMarkSeg = objComm.RemoveSQLInjectionChar(strMarkSeg, ref wsErr);
                                        strBusiSrc = objComm.RemoveSQLInjectionChar(strBusiSrc, ref wsErr);
                                    }
                                }
                                else
                                    strGDSType = "STHMX";
                            }
                            else
                                strGDSType = "STHMX";
                        }
                        else
                            strGDSType = "STHMX";
                    }
                    catch (Exception ExSource)
                    {
                    }
                    #endregion

                    // Every HotelReservation row is handled in turn. Each has its own UniqueID,
                    // ResGlobalInfo, services, room stays and guests, linked by
                    // HotelReservation_Id.
                    foreach (DataRow drHotelRes in dtRes.Rows)
                    {
                        int hotelResId = 0;
                        hotelResId = Convert.ToInt16(drHotelRes["HotelReservation_Id"]);
                        dt = cDs.Tables["UniqueID"];
                        if (dt == null) return false;
                        drRes = dt.Select("HotelReservation_Id = " + hotelResId);
                        if (drRes.Length == 0)
                        {
                            crError = "Element Missing - HotelReservation/UniqueID";
                            return false;
                        }
                        if (drRes.Length > 0)
                        {
                            // The first UniqueID of this reservation becomes criHResId, the
                            // channel's reservation id passed to every booking and log call.
                            criHResId = drRes[0]["ID"].ToString().Trim();
                            criHResId = objComm.RemoveSQLInjectionChar(criHResId, ref wsErr);
                        }
                        dt = cDs.Tables["ResGlobalInfo"];
                        drRes = dt.Select("HotelReservation_Id = " + hotelResId);
                        // Without a ResGlobalInfo row the method returns false and leaves crError
                        // empty. resGlobalInfoId later finds the reservation-level comments and
                        // the deposit/tax Total row.
                        if (drRes.Length == 0) return false;
                        int resGlobalInfoId = Convert.ToInt16(drRes[0]["ResGlobalInfo_Id"]);

                        #region "Reading Services (enhancements)"
                        // Builds wsEnhanceTxt from services whose quantity is not zero. The first
                        // adds " Enhancement:<comment> Price-<AmountBeforeTax>", and later ones
                        // add ",<comment> Price-<amount>". Two services with comments Spa and
                        // Dinner priced 50 and 30 give " Enhancement:Spa Price-50,Dinner
                        // Price-30". The text is later added to the guest comment.
                        dt = cDs.Tables["Services"];
                        if (dt != null)
                        {
                            drRes = dt.Select("HotelReservation_Id = " + hotelResId);
                            if (drRes.Length != 0)
                            {
                                int servicesId = Convert.ToInt16(drRes[0]["Services_Id"]);
                                dtSub = cDs.Tables["Service"];
                                if (dt != null)
                                {
                                    for (int i = 0; i < dtSub.Rows.Count; i++)
                                    {
                                        drRes = dtSub.Select("Services_Id = " + servicesId);
                                        int serviceId = Convert.ToInt16(drRes[i]["Service_Id"]);
                                        wsServiceCode = drRes[i]["ServiceInventoryCode"].ToString();
                                        // Single quotes are stripped from the service code before
                                        // use.
                                        wsServiceCode = wsServiceCode.Replace("'", "");
                                        wsServiceQty = Convert.ToInt16(drRes[i]["Quantity"]);
                                        if (wsServiceQty != 0)
                                        {
                                            dt = cDs.Tables["Price"];
                                            drRes = dt.Select("Service_Id = " + serviceId);
                                            int priceId = Convert.ToInt16(drRes[0]["Price_Id"]);
                                            dt = cDs.Tables["Total"];
                                            drRes = dt.Select("Price_Id = " + priceId);
                                            wsServicePrice = drRes[0]["AmountBeforeTax"].ToString();
                                            dt = cDs.Tables["ServiceDetails"];
                                            drRes = dt.Select("Service_Id = " + serviceId);
                                            int serviceDetailsId = Convert.ToInt16(drRes[0]["ServiceDetails_Id"]);
                                            dt = cDs.Tables["Comments"];
                                            if (dt != null)
                                            {
                                                drRes = dt.Select("ServiceDetails_Id = " + serviceDetailsId);
                                                int serviceCommentsId = Convert.ToInt16(drRes[0]["Comments_Id"]);
                                                dt = cDs.Tables["Comment"];
                                                drRes = dt.Select("Comments_Id = " + serviceCommentsId);
                                                wsServiceComment = drRes[0]["Text"].ToString();
                                            }
                                            if (i == 0)
                                            {
                                                // wsEnhanceTxt is declared outside the reservation
                                                // loop, so text built for an earlier reservation
                                                // stays at the front of the string.
                                                wsEnhanceTxt = wsEnhanceTxt + " Enhancement:" + wsServiceComment + " Price-" + wsServicePrice;
                                                wsEnhanceTxt = wsEnhanceTxt.Replace("'", "");
                                            }
                                            else
                                            {
                                                wsEnhanceTxt = wsEnhanceTxt + "," + wsServiceComment + " Price-" + wsServicePrice;
                                                wsEnhanceTxt = wsEnhanceTxt.Replace("'", "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        dt = cDs.Tables["RoomStays"];
                        if (dt == null) return false;
                        drRes = dt.Select("HotelReservation_Id = " + hotelResId);
                        if (drRes.Length == 0)
                        {
                            crError = "Element Missing - RoomStays";
                            return false;
                        }
                        // The first RoomStays element of this reservation is taken, and all
                        // RoomStay rows under it are processed below.
                        int roomStaysId = Convert.ToInt16(drRes[0]["RoomStays_Id"]);
                        dt = cDs.Tables["RoomStay"];
                        if (dt == null) return false;
                        drRes = dt.Select("RoomStays_Id = " + roomStaysId);
                        if (drRes.Length == 0)
                        {
                            crError = "Element Missing - RoomStay";
                            return false;
                        }
                        // segConfirmed is false for the first room stay of a reservation and true
                        // for every later one. Each booking call receives it, so only the first
                        // call sees false.
                        bool segConfirmed = false;
                        // Opens the command that every *Trans call for this reservation shares,
                        // with an 1800-second timeout. The success path closes it with
                        // wsCloseConnection(true, false) after all room stays; the error-response
                        // paths close it with wsCloseConnection(false, true).
                        SqlCommand cmdTrans = objDb.wsOpenConnection(crConString, true);
                        cmdTrans.CommandTimeout = 1800;

                        for (int roomStayIdx = 0; roomStayIdx < drRes.Length; roomStayIdx++)
                        {
                            // mixerCount stays equal to the number of room stays in this
                            // reservation. roomCount starts at the same value and may be reduced
                            // by the identical-room count further down.
                            int mixerCount = drRes.Length;
                            int roomCount = drRes.Length;
                            roomStayId = Convert.ToInt16(drRes[roomStayIdx]["RoomStay_Id"]);
                            string wsStayStart = "";
                            string wsStayEnd = "";
                            try
                            {
                                // roomreservation_id and roomstaystatus are optional attributes.
                                // Reading a missing column throws and is ignored, which leaves
                                // both values empty. With IMArrAmend set, the amend path branches
                                // on the status (MODIFY, NEW or CANCEL).
                                wsRoomStayStatus = "";
                                wsRoomResId = "";
                                if (drRes[roomStayIdx]["roomreservation_id"] != null) wsRoomResId = drRes[roomStayIdx]["roomreservation_id"].ToString().Trim();
                                if (drRes[roomStayIdx]["roomstaystatus"] != null) wsRoomStayStatus = drRes[roomStayIdx]["roomstaystatus"].ToString().Trim();
                            }
                            catch (Exception ExStayStatus)
                            {
                            }

                            #region "Reading guest counts"
                            dt = cDs.Tables["GuestCounts"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - GuestCounts";
                                return false;
                            }
                            int guestCountsId = Convert.ToInt16(dr1[0]["GuestCounts_Id"]);
                            dt = cDs.Tables["GuestCount"];
                            if (dt == null) return false;
                            dr1 = dt.Select("GuestCounts_Id = " + guestCountsId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - GuestCount";
                                return false;
                            }
                            // AgeQualifyingCode "10" sets adults, "8" sets the first child count
                            // and "7" sets infants; other codes are skipped. These counts live
                            // outside the loop, so a stay that lacks one of the codes keeps the
                            // previous stay's count.
                            for (int g = 0; g < dr1.Length; g++)
                            {
                                wsGuestType = dr1[g]["AgeQualifyingCode"].ToString();
                                if (wsGuestType == "10") wsAdults = Convert.ToByte(dr1[g]["Count"]);
                                if (wsGuestType == "8") wsChild1 = Convert.ToByte(dr1[g]["Count"]);
                                if (wsGuestType == "7") wsInfant = Convert.ToByte(dr1[g]["Count"]);
                            }
                            #endregion

                            #region "Reading stay dates"
                            dt = cDs.Tables["TimeSpan"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - TimeSpan";
                                return false;
                            }
                            // A value with a T splits into date and time, for example
                            // "YYYY-MM-DDT14:00" gives the time "14:00". A date-only value gets
                            // the time "12:00". wsStayStart and wsStayEnd keep the full text for
                            // the GDS log.
                            vartimespan = dr1[0]["Start"].ToString().Trim().Split('T');
                            if (vartimespan.Length > 1)
                            {
                                AArrDate = Convert.ToDateTime(vartimespan[0]);
                                AArrTime = vartimespan[1];
                                wsStayStart = vartimespan[0] + " " + vartimespan[1];
                            }
                            else
                            {
                                AArrDate = Convert.ToDateTime(dr1[0]["Start"]);
                                wsStayStart = dr1[0]["Start"].ToString();
                                AArrTime = "12:00";
                            }
                            vartimespan = dr1[0]["End"].ToString().Trim().Split('T');
                            if (vartimespan.Length > 1)
                            {
                                ADeptDate = Convert.ToDateTime(vartimespan[0]);
                                ADeptTime = vartimespan[1];
                                wsStayEnd = vartimespan[0] + " " + vartimespan[1];
                            }
                            else
                            {
                                ADeptDate = Convert.ToDateTime(dr1[0]["End"]);
                                wsStayEnd = dr1[0]["End"].ToString();
                                ADeptTime = "12:00";
                            }
                            #endregion

                            dt = cDs.Tables["BasicPropertyInfo"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - BasicPropertyInfo";
                                return false;
                            }
                            // As in the cancel path, a non-empty crHotelCode wins over this room
                            // stay's HotelCode attribute.
                            try
                            {
                                AHotelCode = "";
                                AHotelCode = crHotelCode;
                            }
                            catch (Exception ExHotelCode)
                            {
                            }
                            if (AHotelCode == "")
                            {
                                AHotelCode = dr1[0]["HotelCode"].ToString();
                            }
                            AHotelCode = objComm.RemoveSQLInjectionChar(AHotelCode, ref wsErr);

                            // The chain ResGuests → ResGuest → Profiles → ProfileInfo is looked up
                            // by HotelReservation_Id, not by room stay. Every room stay of a
                            // reservation therefore reads the same first ResGuest's profiles.
                            dt = cDs.Tables["ResGuests"];
                            if (dt == null) return false;
                            dr1 = dt.Select("HotelReservation_Id = " + hotelResId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - ResGuests";
                                return false;
                            }
                            int resGuestsId = Convert.ToInt16(dr1[0]["ResGuests_Id"]);
                            dt = cDs.Tables["ResGuest"];
                            if (dt == null) return false;
                            dr1 = dt.Select("ResGuests_ID = " + resGuestsId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - ResGuest";
                                return false;
                            }
                            int resGuestId = Convert.ToInt16(dr1[0]["ResGuest_Id"]);
                            dt = cDs.Tables["Profiles"];
                            if (dt == null) return false;
                            dr1 = dt.Select("ResGuest_Id = " + resGuestId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - Profiles";
                                return false;
                            }
                            int crTableIndex = Convert.ToInt16(dr1[0]["Profiles_Id"]);
                            dt = cDs.Tables["ProfileInfo"];
                            if (dt == null) return false;
                            dr1 = dt.Select("Profiles_Id = " + crTableIndex);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - ProfileInfo";
                                return false;
                            }
                            dtUniqueID = cDs.Tables["UniqueID"];

                            #region "Reading repetitive element Profiles"
                            // One pass for each ProfileInfo row under the chosen Profiles element.
                            // Each pass fills the slots of one role from its Profile and Customer
                            // rows.
                            for (int j = 0; j < dr1.Length; j++)
                            {
                                int crProfileInfoIndex = Convert.ToInt16(dr1[j]["ProfileInfo_Id"]);
                                dt = cDs.Tables["Profile"];
                                if (dt == null) return false;
                                drProfileInfo = dt.Select("ProfileInfo_Id = " + crProfileInfoIndex);
                                if (drProfileInfo.Length == 0) return false;
                                int crProfileIndex = Convert.ToInt16(drProfileInfo[0]["Profile_Id"]);
                                // The indicator is assigned "5" rather than read from the profile.
                                // Each ProfileInfo row is therefore handled by the booker branch,
                                // which fills slot 3.
                                wsProfileInd = "5";
                                wsProfileInd = objComm.RemoveSQLInjectionChar(wsProfileInd, ref wsErr);
                                #region "Indicator for Profile Information = 1 i.e. Profile of the Guest"
                                // Guest profile (slot 0): email, name, phones, city, postal code,
                                // country, address lines and payment card. Each optional read has
                                // its own try, so a missing column or row leaves that slot as it
                                // was.
                                if (wsProfileInd == "1")
                                {
                                    dt = cDs.Tables["Customer"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Profile_Id = " + crProfileIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    int crCustomerIndex = Convert.ToInt16(drProfileInfo[0]["Customer_Id"]);
                                    try
                                    {
                                        arrEmail[0] = drProfileInfo[0]["Email"].ToString();
                                        arrEmail[0] = objComm.RemoveSQLInjectionChar(arrEmail[0], ref wsErr);
                                    }
                                    catch (Exception ExNothing)
                                    {
                                    }
                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    arrGivenName[0] = drProfileInfo[0]["GivenName"].ToString();
                                    arrGivenName[0] = objComm.RemoveSQLInjectionChar(arrGivenName[0], ref wsErr);
                                    // The given name is cut to its first 30 characters after
                                    // cleaning; the surname is not shortened.
                                    if (arrGivenName[0].Length > 30) arrGivenName[0] = arrGivenName[0].Substring(0, 30);
                                    arrSurName[0] = drProfileInfo[0]["Surname"].ToString();
                                    arrSurName[0] = objComm.RemoveSQLInjectionChar(arrSurName[0], ref wsErr);
                                    try
                                    {
                                        dt = cDs.Tables["Telephone"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        // PhoneTechType "1" fills the phone slot and "3" the fax
                                        // slot; other types are ignored. When several telephones
                                        // share a type, the last one read wins.
                                        for (int k = 0; k < drProfileInfo.Length; k++)
                                        {
                                            try
                                            {
                                                strTelType = drProfileInfo[k]["PhoneTechType"].ToString();
                                                strTelType = strTelType.Replace("'", "");
                                            }
                                            catch (Exception ExTel)
                                            {
                                            }
                                            try
                                            {
                                                if (strTelType == "1")
                                                {
                                                    arrPhoneNumber[0] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                    arrPhoneNumber[0] = objComm.RemoveSQLInjectionChar(arrPhoneNumber[0], ref wsErr);
                                                }
                                            }
                                            catch (Exception exPhone)
                                            {
                                            }
                                            try
                                            {
                                                if (strTelType == "3")
                                                {
                                                    arrFax[0] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                    arrFax[0] = objComm.RemoveSQLInjectionChar(arrFax[0], ref wsErr);
                                                }
                                            }
                                            catch (Exception ExFax)
                                            {
                                            }
                                        }
                                    }
                                    catch (Exception ExTelephone)
                                    {
                                    }
                                    try
                                    {
                                        dt = cDs.Tables["Address"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        // Address_Id is kept only when that column exists. It is
                                        // the key into the separate AddressLine and CountryName
                                        // tables used below.
                                        if (dt.Columns.Contains("Address_Id")) arrAddId[0] = drProfileInfo[0]["Address_Id"].ToString();
                                        arrCity[0] = drProfileInfo[0]["CityName"].ToString();
                                        arrCity[0] = objComm.RemoveSQLInjectionChar(arrCity[0], ref wsErr);
                                        arrPostalCode[0] = drProfileInfo[0]["PostalCode"].ToString();
                                        arrPostalCode[0] = objComm.RemoveSQLInjectionChar(arrPostalCode[0], ref wsErr);
                                    }
                                    catch (Exception ExAdd)
                                    {
                                    }

                                    try
                                    {
                                        arrCountry[0] = drProfileInfo[0]["CountryName"].ToString();
                                        arrCountry[0] = objComm.RemoveSQLInjectionChar(arrCountry[0], ref wsErr);
                                    }
                                    catch (Exception ExCountryCD)
                                    {
                                    }
                                    try
                                    {
                                        // One AddressLine per address becomes a column of Address.
                                        // Repeated lines go into their own table keyed by
                                        // Address_Id; these are joined, each followed by a space,
                                        // and values equal to "0" are skipped. Lines "line A" and
                                        // "line B" become "line A line B ".
                                        if (dt.Columns.Contains("AddressLine"))
                                        {
                                            arrAdd1[0] = drProfileInfo[0]["AddressLine"].ToString();
                                            arrAdd1[0] = arrAdd1[0].Replace("'", "").Replace("&#39;", "");
                                            arrAdd1[0] = objComm.RemoveSQLInjectionChar(arrAdd1[0], ref wsErr);
                                        }
                                        else
                                        {
                                            dt = cDs.Tables["AddressLine"];
                                            if (dt != null)
                                            {
                                                DataRow[] drAddLine = dt.Select("Address_Id=" + arrAddId[0]);
                                                for (int intClsInt = 0; intClsInt < drAddLine.Length; intClsInt++)
                                                {
                                                    // ItemArray[0] is the first column of the
                                                    // AddressLine row, which is taken as the line's
                                                    // text.
                                                    if (drAddLine[intClsInt].ItemArray[0].ToString().Trim() != "0")
                                                    {
                                                        arrAdd1[0] = arrAdd1[0] + drAddLine[intClsInt].ItemArray[0].ToString().Trim() + " ";
                                                    }
                                                }
                                                if (arrAdd1[0] != null && arrAdd1[0] != "")
                                                {
                                                    arrAdd1[0] = arrAdd1[0].Replace("'", "").Replace("&#39;", "");
                                                    arrAdd1[0] = objComm.RemoveSQLInjectionChar(arrAdd1[0], ref wsErr);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ExAddtxt)
                                    {
                                    }
                                    try
                                    {
                                        // When the Address row has no CountryName attribute, the
                                        // CountryName element table is tried. ReadXml stores the
                                        // text of an element that also has attributes in a column
                                        // named <Element>_Text.
                                        if (arrCountry[0] == null)
                                        {
                                            dt = cDs.Tables["CountryName"];
                                            if (dt != null)
                                            {
                                                drProfileInfo = dt.Select("Address_Id=" + arrAddId[0]);
                                            }
                                            arrCountry[0] = drProfileInfo[0]["CountryName_Text"].ToString();
                                            arrCountry[0] = objComm.RemoveSQLInjectionChar(arrCountry[0], ref wsErr);
                                        }
                                    }
                                    catch (Exception ExLang)
                                    {
                                    }

                                    #region "GUEST Payment Information Repetitive Data Processing"
                                    // Card data comes from PaymentForm (matched by Customer_Id)
                                    // and then PaymentCard. If the PaymentForm table exists but
                                    // has no row for this customer, the whole method returns
                                    // false.
                                    dt = cDs.Tables["PaymentForm"];
                                    if (dt != null)
                                    {
                                        if (dt == null) return false;
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        if (drProfileInfo.Length == 0) return false;
                                        int crPymntTableIndex = Convert.ToInt16(drProfileInfo[0]["PaymentForm_Id"]);
                                        dt = cDs.Tables["PaymentCard"];
                                        if (dt == null) return false;
                                        drProfileInfo = dt.Select("PaymentForm_Id = " + crPymntTableIndex);
                                        if (drProfileInfo.Length == 0) return false;
                                        arrCHName[0] = drProfileInfo[0]["CardHolderName"].ToString();
                                        arrCHName[0] = objComm.RemoveSQLInjectionChar(arrCHName[0], ref wsErr);
                                        arrCardType[0] = drProfileInfo[0]["CardType"].ToString();
                                        arrCardCode[0] = drProfileInfo[0]["CardCode"].ToString();
                                        arrCardCode[0] = objComm.RemoveSQLInjectionChar(arrCardCode[0], ref wsErr);
                                        arrCardNo[0] = drProfileInfo[0]["CardNumber"].ToString();
                                        arrCardNo[0] = objComm.RemoveSQLInjectionChar(arrCardNo[0], ref wsErr);
                                        arrCardExp[0] = drProfileInfo[0]["ExpireDate"].ToString();
                                        arrCardExp[0] = objComm.RemoveSQLInjectionChar(arrCardExp[0], ref wsErr);
                                        // format Expire Date as MM/01/YY
                                        if (arrCardExp[0].Trim() != "")
                                        {
                                            // An expiry of "0927" becomes "09/01/27". A non-empty
                                            // value shorter than four characters makes Substring
                                            // throw, and the exception reaches the row's catch.
                                            arrCardExp[0] = arrCardExp[0].Substring(0, 2) + "/01/" + arrCardExp[0].Substring(2, 2);
                                        }
                                    }
                                    #endregion
                                }
                                #endregion
                                #region "Indicator for Profile Information = 3 i.e. Profile of the company"
                                else if (wsProfileInd == "3")
                                {
                                    // Company profile (slot 1). The company code is the ID of the
                                    // first UniqueID row with Type '4', when there is one.
                                    drUniqueID = dtUniqueID.Select("Type = '4'");
                                    if (drUniqueID.Length != 0)
                                        arrProfileIndArr[1] = drUniqueID[0]["ID"].ToString();

                                    dt = cDs.Tables["Customer"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Profile_Id = " + crProfileIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    int crCustomerIndex = Convert.ToInt16(drProfileInfo[0]["Customer_Id"]);
                                    try
                                    {
                                        arrEmail[1] = drProfileInfo[0]["Email"].ToString();
                                        arrEmail[1] = arrEmail[1].Replace("'", "");
                                        arrGender[1] = drProfileInfo[0]["Gender"].ToString();
                                    }
                                    catch (Exception ExNothing)
                                    {
                                    }
                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                    if (drProfileInfo.Length == 0) return false;

                                    arrGivenName[1] = drProfileInfo[0]["GivenName"].ToString();
                                    arrGivenName[1] = arrGivenName[1].Replace("'", "");
                                    arrSurName[1] = drProfileInfo[0]["SurName"].ToString();
                                    arrSurName[1] = arrSurName[1].Replace("'", "");
                                    arrNameTitle[1] = drProfileInfo[0]["NameTitle"].ToString();
                                    // In this branch only the name title passes through
                                    // RemoveSQLInjectionChar; the other fields just have single
                                    // quotes removed.
                                    arrNameTitle[1] = objComm.RemoveSQLInjectionChar(arrNameTitle[1], ref wsErr);

                                    try
                                    {
                                        dt = cDs.Tables["Telephone"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        for (int k = 0; k < drProfileInfo.Length; k++)
                                        {
                                            strTelType = drProfileInfo[k]["PhoneTechType"].ToString();
                                            if (strTelType == "1")
                                            {
                                                arrPhoneNumber[1] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrPhoneNumber[1] = arrPhoneNumber[1].Replace("'", "");
                                            }
                                            if (strTelType == "3")
                                            {
                                                arrFax[1] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrFax[1] = arrFax[1].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ExTelephone)
                                    {
                                    }
                                    try
                                    {
                                        dt = cDs.Tables["Address"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        if (dt.Columns.Contains("Address_Id")) arrAddId[1] = drProfileInfo[0]["Address_Id"].ToString();
                                        arrCity[1] = drProfileInfo[0]["CityName"].ToString();
                                        arrCity[1] = arrCity[1].Replace("'", "");
                                        arrPostalCode[1] = drProfileInfo[0]["PostalCode"].ToString();
                                        arrPostalCode[1] = arrPostalCode[1].Replace("'", "");
                                    }
                                    catch (Exception ExAdd)
                                    {
                                    }

                                    try
                                    {
                                        arrState[1] = drProfileInfo[0]["StateProv"].ToString();
                                        arrState[1] = arrState[1].Replace("'", "");
                                    }
                                    catch (Exception ExStaeProv)
                                    {
                                    }

                                    // dt here is the Address table from the try above. Without an
                                    // Address table this test throws outside any try, and the
                                    // exception reaches the row's catch.
                                    if (dt.Columns.Contains("AddressLine"))
                                    {
                                        arrAdd1[1] = drProfileInfo[0]["AddressLine"].ToString();
                                        arrAdd1[1] = arrAdd1[1].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        dt = cDs.Tables["AddressLine"];
                                        if (dt != null)
                                        {
                                            DataRow[] drAddLine = dt.Select("Address_Id=" + arrAddId[1]);

                                            if (drAddLine.Length != 0)
                                            {
                                                for (int intClsInt = 0; intClsInt < drAddLine.Length; intClsInt++)
                                                {
                                                    arrAdd1[1] = arrAdd1[1] + drAddLine[intClsInt].ItemArray[0].ToString().Trim() + " ";
                                                }
                                                arrAdd1[1] = arrAdd1[1].Replace("'", "").Replace("&#39;", "");
                                            }
                                        }
                                    }

                                    try
                                    {
                                        dt = cDs.Tables["CountryName"];
                                        if (dt != null)
                                        {
                                            drProfileInfo = dt.Select("Address_Id=" + arrAddId[1]);
                                        }
                                        // The country is taken from the CountryName element text
                                        // for the company's Address_Id. If the table is absent,
                                        // drProfileInfo still holds the Address row, and the read
                                        // throws into the surrounding empty catch.
                                        arrCountry[1] = drProfileInfo[0]["CountryName_Text"].ToString();
                                        arrCountry[1] = arrCountry[1].Replace("'", "");
                                    }
                                    catch (Exception ExLang)
                                    {
                                    }
                                }
                                #endregion
                                #region "Indicator for Profile Information = 4 i.e. Profile of the travel agent"
                                else if (wsProfileInd == "4")
                                {
                                    // Travel agent profile (slot 2). Its code is also the first
                                    // UniqueID with Type '4'; trName is later set to null, so this
                                    // slot's names are not passed on.
                                    drUniqueID = dtUniqueID.Select("Type = '4'");
                                    if (drUniqueID.Length != 0)
                                        arrProfileIndArr[2] = drUniqueID[0]["ID"].ToString();

                                    dt = cDs.Tables["Customer"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Profile_Id = " + crProfileIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    int crCustomerIndex = Convert.ToInt16(drProfileInfo[0]["Customer_Id"]);
                                    try
                                    {
                                        arrEmail[2] = drProfileInfo[0]["Email"].ToString();
                                        arrEmail[2] = arrEmail[2].Replace("'", "");
                                        arrGender[2] = drProfileInfo[0]["Gender"].ToString();
                                    }
                                    catch (Exception ExNothing)
                                    {
                                    }
                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    arrGivenName[2] = drProfileInfo[0]["GivenName"].ToString();
                                    arrGivenName[2] = arrGivenName[2].Replace("'", "");
                                    arrSurName[2] = drProfileInfo[0]["SurName"].ToString();
                                    arrSurName[2] = arrSurName[2].Replace("'", "");
                                    arrNameTitle[2] = drProfileInfo[0]["NameTitle"].ToString();

                                    try
                                    {
                                        dt = cDs.Tables["Telephone"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        for (int k = 0; k < drProfileInfo.Length; k++)
                                        {
                                            strTelType = drProfileInfo[k]["PhoneTechType"].ToString();
                                            if (strTelType == "1")
                                            {
                                                arrPhoneNumber[2] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrPhoneNumber[2] = arrPhoneNumber[2].Replace("'", "");
                                            }
                                            if (strTelType == "3")
                                            {
                                                arrFax[2] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrFax[2] = arrFax[2].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ExTelephone)
                                    {
                                    }
                                    try
                                    {
                                        dt = cDs.Tables["Address"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        if (dt.Columns.Contains("Address_Id")) arrAddId[2] = drProfileInfo[0]["Address_Id"].ToString();
                                        arrCity[2] = drProfileInfo[0]["CityName"].ToString();
                                        arrCity[2] = arrCity[2].Replace("'", "");
                                        arrPostalCode[2] = drProfileInfo[0]["PostalCode"].ToString();
                                        arrPostalCode[2] = arrPostalCode[2].Replace("'", "");
                                    }
                                    catch (Exception ExAdd)
                                    {
                                    }

                                    try
                                    {
                                        arrState[2] = drProfileInfo[0]["StateProv"].ToString();
                                        arrState[2] = arrState[2].Replace("'", "");
                                    }
                                    catch (Exception ExStaeProv)
                                    {
                                    }

                                    try
                                    {
                                        arrCountry[2] = drProfileInfo[0]["CountryName"].ToString();
                                        arrCountry[2] = arrCountry[2].Replace("'", "");
                                    }
                                    catch (Exception ExCountryCD)
                                    {
                                    }
                                    if (dt.Columns.Contains("AddressLine"))
                                    {
                                        arrAdd1[2] = drProfileInfo[0]["AddressLine"].ToString();
                                        arrAdd1[2] = arrAdd1[2].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        dt = cDs.Tables["AddressLine"];
                                        if (dt != null)
                                        {
                                            DataRow[] drAddLine = dt.Select("Address_Id=" + arrAddId[2]);

                                            for (int intClsInt = 0; intClsInt < drAddLine.Length; intClsInt++)
                                            {
                                                arrAdd1[2] = arrAdd1[2] + drAddLine[intClsInt].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            arrAdd1[2] = arrAdd1[2].Replace("'", "").Replace("&#39;", "");
                                        }
                                    }
                                }
                                #endregion
                                #region"Indicator for Profile Information = 5 i.e. Profile of the Booker "
                                else if (wsProfileInd == "5")
                                {
                                    // Booker profile (slot 3). It fills name, email, phones,
                                    // address, country and card, and its values are later copied
                                    // into the guest record as well.
                                    dt = cDs.Tables["Customer"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Profile_Id = " + crProfileIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    int crCustomerIndex = Convert.ToInt16(drProfileInfo[0]["Customer_Id"]);
                                    try
                                    {
                                        arrEmail[3] = drProfileInfo[0]["Email"].ToString();
                                        arrEmail[3] = arrEmail[3].Replace("'", "");
                                    }
                                    catch (Exception Ex)
                                    {
                                    }
                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    arrGivenName[3] = drProfileInfo[0]["GivenName"].ToString();
                                    arrGivenName[3] = arrGivenName[3].Replace("'", "");
                                    arrSurName[3] = drProfileInfo[0]["SurName"].ToString();
                                    arrSurName[3] = arrSurName[3].Replace("'", "");
                                    try
                                    {
                                        bool IsArabic;
                                        // When a name holds Arabic script, the original text is
                                        // kept in arrarbilname or arrarbfname and the name is
                                        // replaced by its transliteration. These originals persist
                                        // across stays and reach the guest record as gsArbicLnm
                                        // and gsArbicFnm.
                                        IsArabic = HasArabicCharacters(arrSurName[3]);
                                        if (IsArabic == true)
                                        {
                                            arrarbilname = arrSurName[3];
                                            arrSurName[3] = fnConvertArabicToEnglish(arrSurName[3]);
                                            arrSurName[3] = objComm.RemoveSQLInjectionChar(arrSurName[3], ref wsErr);
                                        }
                                        IsArabic = HasArabicCharacters(arrGivenName[3]);
                                        if (IsArabic == true)
                                        {
                                            arrarbfname = arrGivenName[3];
                                            arrGivenName[3] = fnConvertArabicToEnglish(arrGivenName[3]);
                                            arrGivenName[3] = objComm.RemoveSQLInjectionChar(arrGivenName[3], ref wsErr);
                                        }

                                        // The telephone reads share the try with the Arabic
                                        // conversion, so a missing Telephone table skips only the
                                        // phone numbers.
                                        dt = cDs.Tables["Telephone"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        for (int k = 0; k < drProfileInfo.Length; k++)
                                        {
                                            strTelType = drProfileInfo[k]["PhoneTechType"].ToString();
                                            if (strTelType == "1")
                                            {
                                                arrPhoneNumber[3] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrPhoneNumber[3] = arrPhoneNumber[3].Replace("'", "");
                                            }
                                            if (strTelType == "3")
                                            {
                                                arrFax[3] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrFax[3] = arrFax[3].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ExTelephone)
                                    {
                                    }

                                    try
                                    {
                                        dt = cDs.Tables["Address"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        // The booker's Address_Id also has quotes stripped before
                                        // it is put into the AddressLine filter.
                                        if (dt.Columns.Contains("Address_Id"))
                                        {
                                            arrAddId[3] = drProfileInfo[0]["Address_Id"].ToString();
                                            arrAddId[3] = arrAddId[3].Replace("'", "");
                                        }
                                        arrCity[3] = drProfileInfo[0]["CityName"].ToString();
                                        arrCity[3] = arrCity[3].Replace("'", "");
                                        arrPostalCode[3] = drProfileInfo[0]["PostalCode"].ToString();
                                        arrPostalCode[3] = arrPostalCode[3].Replace("'", "");
                                    }
                                    catch (Exception ExAddress)
                                    {
                                    }

                                    try
                                    {
                                        arrCountry[3] = drProfileInfo[0]["CountryName"].ToString();
                                        arrCountry[3] = arrCountry[3].Replace("'", "");
                                    }
                                    catch (Exception ExAdd)
                                    {
                                    }
                                    // dt still points at the Address table when one exists.
                                    // Without it the address line step is skipped rather than
                                    // throwing.
                                    if (dt != null)
                                    {
                                        if (dt.Columns.Contains("AddressLine"))
                                        {
                                            arrAdd1[3] = drProfileInfo[0]["AddressLine"].ToString();
                                            arrAdd1[3] = arrAdd1[3].Replace("'", "").Replace("&#39;", "");
                                            arrAdd1[3] = objComm.RemoveSQLInjectionChar(arrAdd1[3], ref wsErr);
                                        }
                                        else
                                        {
                                            dt = cDs.Tables["AddressLine"];
                                            if (dt != null)
                                            {
                                                // The booker's address is cleared before the lines
                                                // are appended, so lines from an earlier room stay
                                                // do not pile up in slot 3.
                                                arrAdd1[3] = "";
                                                DataRow[] drAddLine = dt.Select("Address_Id=" + arrAddId[3]);

                                                for (int intClsInt = 0; intClsInt < drAddLine.Length; intClsInt++)
                                                {
                                                    if (drAddLine[intClsInt].ItemArray[0].ToString().Trim() != "0")
                                                    {
                                                        arrAdd1[3] = arrAdd1[3] + drAddLine[intClsInt].ItemArray[0].ToString().Trim() + " ";
                                                    }
                                                }
                                                if (arrAdd1[3] != null && arrAdd1[3] != "")
                                                {
                                                    arrAdd1[3] = arrAdd1[3].Replace("'", "").Replace("&#39;", "");
                                                    arrAdd1[3] = objComm.RemoveSQLInjectionChar(arrAdd1[3], ref wsErr);
                                                }
                                            }
                                        }
                                    }
                                    #region "GUEST Payment Information Repetitive Data Processing"
                                    // For the booker, holder name, card type and number come from
                                    // the PaymentForm row itself; only the expiry comes from
                                    // PaymentCard. The card code is not read here, so
                                    // arrCardCode[3] stays unset.
                                    dt = cDs.Tables["PaymentForm"];
                                    if (dt != null)
                                    {
                                        if (dt == null) return false;
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        if (drProfileInfo.Length == 0) return false;
                                        int crPymntTableIndex = Convert.ToInt16(drProfileInfo[0]["PaymentForm_Id"]);
                                        arrCHName[3] = drProfileInfo[0]["CardHolderName"].ToString();
                                        arrCHName[3] = arrCHName[3].Replace("'", "");
                                        arrCardType[3] = drProfileInfo[0]["CardType"].ToString();
                                        arrCardNo[3] = drProfileInfo[0]["CardNumber"].ToString();
                                        dt = cDs.Tables["PaymentCard"];
                                        if (dt == null) return false;
                                        drProfileInfo = dt.Select("PaymentForm_Id = " + crPymntTableIndex);
                                        if (drProfileInfo.Length == 0) return false;
                                        arrCardExp[3] = drProfileInfo[0]["ExpireDate"].ToString();
                                        // format Expire Date as MM/01/YY
                                        if (arrCardExp[3].Trim() != "") arrCardExp[3] = arrCardExp[3].Substring(0, 2) + "/01/" + arrCardExp[3].Substring(2, 2);
                                    }
                                    #endregion
                                }
                                #endregion
                                #region "Indicator for Profile Information = 6 i.e. Profile of the Group delegate "
                                else if (wsProfileInd == "6")
                                {
                                    // Group profile (slot 4). Its code is the ID of the first
                                    // UniqueID row with Type '9'.
                                    drUniqueID = dtUniqueID.Select("Type = '9'");
                                    if (drUniqueID.Length != 0)
                                        arrProfileIndArr[4] = drUniqueID[0]["ID"].ToString();

                                    dt = cDs.Tables["Customer"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Profile_Id = " + crProfileIndex);
                                    if (drProfileInfo.Length == 0) return false;
                                    int crCustomerIndex = Convert.ToInt16(drProfileInfo[0]["Customer_Id"]);
                                    try
                                    {
                                        arrEmail[4] = drProfileInfo[0]["Email"].ToString();
                                        arrEmail[4] = arrEmail[4].Replace("'", "");
                                        arrGender[4] = drProfileInfo[0]["Gender"].ToString();
                                    }
                                    catch (Exception ExNothing)
                                    {
                                    }
                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null) return false;
                                    drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                    if (drProfileInfo.Length == 0) return false;

                                    arrGivenName[4] = drProfileInfo[0]["GivenName"].ToString();
                                    arrGivenName[4] = arrGivenName[4].Replace("'", "");
                                    arrSurName[4] = drProfileInfo[0]["SurName"].ToString();
                                    arrSurName[4] = arrSurName[4].Replace("'", "");
                                    arrNameTitle[4] = drProfileInfo[0]["NameTitle"].ToString();

                                    #region "Telephone details into Record"
                                    try
                                    {
                                        dt = cDs.Tables["Telephone"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        for (int k = 0; k < drProfileInfo.Length; k++)
                                        {
                                            strTelType = drProfileInfo[k]["PhoneTechType"].ToString();
                                            if (strTelType == "1")
                                            {
                                                arrPhoneNumber[4] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrPhoneNumber[4] = arrPhoneNumber[4].Replace("'", "");
                                            }
                                            if (strTelType == "3")
                                            {
                                                arrFax[4] = drProfileInfo[k]["PhoneNumber"].ToString();
                                                arrFax[4] = arrFax[4].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ExTelephone)
                                    {
                                    }
                                    try
                                    {
                                        dt = cDs.Tables["Address"];
                                        drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                        if (dt.Columns.Contains("Address_Id")) arrAddId[4] = drProfileInfo[0]["Address_Id"].ToString();
                                        arrCity[4] = drProfileInfo[0]["CityName"].ToString();
                                        arrCity[4] = arrCity[4].Replace("'", "");
                                        arrPostalCode[4] = drProfileInfo[0]["PostalCode"].ToString();
                                        arrPostalCode[4] = arrPostalCode[4].Replace("'", "");
                                    }
                                    catch (Exception ExAdd)
                                    {
                                    }

                                    try
                                    {
                                        arrState[4] = drProfileInfo[0]["StateProv"].ToString();
                                        arrState[4] = arrState[4].Replace("'", "");
                                    }
                                    catch (Exception ExStaeProv)
                                    {
                                    }

                                    try
                                    {
                                        arrCountry[4] = drProfileInfo[0]["CountryName"].ToString();
                                        arrCountry[4] = arrCountry[4].Replace("'", "");
                                    }
                                    catch (Exception ExCountryCD)
                                    {
                                    }

                                    if (dt.Columns.Contains("AddressLine"))
                                    {
                                        arrAdd1[4] = drProfileInfo[0]["AddressLine"].ToString();
                                        arrAdd1[4] = arrAdd1[4].Replace("'", "");
                                    }
                                    else
                                    {
                                        dt = cDs.Tables["AddressLine"];
                                        if (dt != null)
                                        {
                                            DataRow[] drAddLine = dt.Select("Address_Id=" + arrAddId[4]);

                                            for (int intClsInt = 0; intClsInt < drAddLine.Length; intClsInt++)
                                            {
                                                arrAdd1[4] = arrAdd1[4] + drAddLine[intClsInt].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            arrAdd1[4] = arrAdd1[4].Replace("'", "");
                                        }
                                    }
                                    #endregion
                                }
                                #endregion
                            }
                            #endregion

                            #region "Reading SpecialRequests to Record Set"
                            int crServIndex1 = 0;
                            int crCommentIndex1 = 0;
                            int crSpReqCommIndex = 0;
                            // wsInstTxt is reset for each room stay. It collects special requests
                            // first and then reservation-level comments, and becomes crResInst on
                            // the booking.
                            wsInstTxt = "";
                            try
                            {
                                // Joins this room stay's SpecialRequest texts: "Service :" before
                                // the first and ",-" between the rest, for example "Service
                                // :A,-B". RequestCode comes from the first row; with no rows that
                                // read throws and the whole block is skipped.
                                dt = cDs.Tables["SpecialRequests"];
                                if (dt != null)
                                {
                                    if (dt != null) dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                                    if (dr1.Length != 0)
                                    {
                                        try
                                        {
                                            if (dr1[0]["SpecialRequests_Id"] != null) crServIndex1 = Convert.ToInt16(dr1[0]["SpecialRequests_Id"]);
                                        }
                                        catch (Exception ExRequests)
                                        {
                                        }
                                    }

                                    dt = cDs.Tables["SpecialRequest"];
                                    if (dt != null) dr1 = dt.Select("SpecialRequests_Id = " + crServIndex1);
                                    if (dr1.Length != 0)
                                    {
                                        for (int j = 0; j < dr1.Length; j++)
                                        {
                                            if (j == 0)
                                            {
                                                wsInstTxt = "Service :" + dr1[j]["Text"].ToString();
                                                wsInstTxt = wsInstTxt.Replace("'", "");
                                            }
                                            else
                                            {
                                                wsInstTxt = wsInstTxt + ",-" + dr1[j]["Text"].ToString();
                                                wsInstTxt = wsInstTxt.Replace("'", "");
                                            }
                                        }

                                        if (wsInstTxt != null)
                                        {
                                            wsInstTxt = objComm.RemoveSQLInjectionChar(wsInstTxt, ref wsErr);
                                        }
                                    }
                                    wsRequestCode = dr1[0]["RequestCode"].ToString();
                                    wsRequestCode = wsRequestCode.Replace("'", "");
                                }
                            }
                            catch (Exception ExSpRequests)
                            {
                            }
                            #endregion SpecialRequests
                            #region "Reading comments to Record Set"
                            // The room-stay Comment text becomes strCommTxt (crGstSpReq), with the
                            // enhancement text added after ";". Reservation-level comments are
                            // then added to wsInstTxt, each preceded by ";" when text already
                            // exists. For example, "Service :A" plus comment "B" gives "Service
                            // :A;B".
                            try
                            {
                                dtComments = cDs.Tables["Comments"];

                                strCommTxt = "";

                                if (dtComments != null)
                                {
                                    try
                                    {
                                        if (dtComments != null) dr1 = dtComments.Select("RoomStay_Id = " + roomStayId);
                                        // When this stay has no Comments element, crCommentIndex1
                                        // keeps its value, which starts at 0 and so selects the
                                        // first Comments element's text.
                                        if (dr1.Length != 0) crCommentIndex1 = Convert.ToInt16(dr1[0]["Comments_Id"]);
                                        dt = cDs.Tables["Comment"];
                                        // A missing Comment table or matching row returns false
                                        // from the whole method.
                                        if (dt == null) return false;
                                        dr1 = dt.Select("Comments_Id = " + crCommentIndex1);
                                        if (dr1.Length == 0) return false;
                                        strCommTxt = dr1[0]["Text"].ToString();
                                        strCommTxt = objComm.RemoveSQLInjectionChar(strCommTxt, ref wsErr);
                                        if (wsEnhanceTxt != "" && wsEnhanceTxt != null)
                                        {
                                            wsEnhanceTxt = wsEnhanceTxt.Replace("'", "");
                                            strCommTxt = strCommTxt + ";" + wsEnhanceTxt;
                                        }
                                    }
                                    catch (Exception ExSpReqTxt)
                                    {
                                    }
                                    // Reservation-level comments are found through
                                    // resglobalinfo_id. crSpReqCommIndex keeps the first of their
                                    // Comment_Id values, and the Portal lookup uses it later.
                                    if (dtComments != null) dr1 = dtComments.Select("resglobalinfo_id = " + resGlobalInfoId);
                                    if (dr1.Length != 0)
                                    {
                                        crCommentIndex1 = Convert.ToInt16(dr1[0]["Comments_Id"]);
                                    }

                                    dt = cDs.Tables["Comment"];
                                    if (dt == null) return false;
                                    dr1 = dt.Select("Comments_Id = " + crCommentIndex1);
                                    if (dr1.Length == 0) return false;

                                    for (int j = 0; j < dr1.Length; j++)
                                    {
                                        // A separator goes in before every comment after the
                                        // first, and before the first too when special-request
                                        // text is already there.
                                        if (j > 0 || wsInstTxt != "") wsInstTxt = wsInstTxt + ";";
                                        wsInstTxt = wsInstTxt + dr1[j]["Text"].ToString().Replace("&#39;", "");
                                    }
                                    wsInstTxt = objComm.RemoveSQLInjectionChar(wsInstTxt, ref wsErr);
                                    crSpReqCommIndex = Convert.ToInt16(dr1[0]["Comment_Id"]);
                                }
                            }
                            catch (Exception ExSpRequest)
                            {
                            }
                            #endregion comments

                            #region "Reading Guest Information"
                            // Guest names come from a Customer row placed directly under this
                            // RoomStay. Any failure here is ignored, which leaves slot 0 names
                            // from the cancel or profile reads.
                            try
                            {
                                dt = cDs.Tables["Customer"];
                                if (dt == null) return false;
                                drProfileInfo = dt.Select("RoomStay_Id = " + roomStayId);
                                if (drProfileInfo.Length == 0) return false;
                                int crCustomerIndex = Convert.ToInt16(drProfileInfo[0]["Customer_Id"]);
                                dt = cDs.Tables["PersonName"];
                                if (dt == null) return false;
                                drProfileInfo = dt.Select("Customer_Id = " + crCustomerIndex);
                                if (drProfileInfo.Length == 0) return false;
                                // Only the WIN GDS code keeps the guest's NameTitle; every other
                                // code sends an empty title.
                                if (strGdsCode == "WIN")
                                    arrNameTitle[0] = drProfileInfo[0]["NameTitle"].ToString();
                                else
                                    arrNameTitle[0] = "";
                                arrGivenName[0] = drProfileInfo[0]["GivenName"].ToString();
                                arrGivenName[0] = arrGivenName[0].Replace("'", "");
                                arrSurName[0] = drProfileInfo[0]["Surname"].ToString();
                                arrSurName[0] = arrSurName[0].Replace("'", "");
                            }
                            catch (Exception ExGuestInfo)
                            {
                            }
                            #endregion
                            #region "Reading Package Element into Record Set"
                            dt = cDs.Tables["Package"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - Package";
                                return false;
                            }
                            // On this path the package code and name are used as read, without
                            // RemoveSQLInjectionChar, and become crIHRateCode and crIHRateNm.
                            wsRtPkgCd = dr1[0]["PackageCode"].ToString().Trim();
                            wsRtPkg = dr1[0]["PackageName"].ToString().Trim();
                            #endregion

                            dt = cDs.Tables["RoomTypes"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - RoomTypes";
                                return false;
                            }
                            roomTypesId = Convert.ToInt16(dr1[0]["RoomTypes_Id"]);

                            // Built on the first room stay of the first multi-room reservation.
                            // Row m pairs the m-th RoomStay's TimeSpan with the m-th RoomTypes row
                            // (dt is RoomTypes here) and its InvBlockCode. Dates are kept as short
                            // date strings in the current culture. dtInv is not cleared, so later
                            // reservations in the same request reuse these rows.
                            if (roomCount > 1 && dtInv.Rows.Count == 0)
                            {
                                DataTable dtRSG = cDs.Tables["RoomStay"];
                                DataTable dtRSL = cDs.Tables["TimeSpan"];
                                DataTable dtRTL = cDs.Tables["RoomType"];
                                for (int m = 0; m < dtRSG.Rows.Count; m++)
                                {
                                    DataRow[] drRSTSL = dtRSL.Select("RoomStay_Id=" + dtRSG.Rows[m]["RoomStay_Id"].ToString().Trim());
                                    if (drRSTSL.Length > 0)
                                    {
                                        DataRow[] drRTL = dtRTL.Select("RoomTypes_Id=" + dt.Rows[m]["RoomTypes_Id"].ToString().Trim());
                                        if (drRTL.Length > 0)
                                        {
                                            DataRow drU = dtInv.NewRow();
                                            drU["ArrivalDt"] = Convert.ToDateTime(drRSTSL[0]["Start"].ToString()).ToShortDateString();
                                            drU["DepartDt"] = Convert.ToDateTime(drRSTSL[0]["End"].ToString()).ToShortDateString();
                                            drU["RoomTyId"] = drRTL[0]["InvBlockCode"].ToString();
                                            dtInv.Rows.Add(drU);
                                        }
                                    }
                                }
                            }

                            dt = cDs.Tables["RoomType"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomTypes_Id = " + roomTypesId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - RoomType";
                                return false;
                            }
                            wsInvBlockCode = dr1[0]["InvBlockCode"].ToString();
                            try
                            {
                                // When NumberOfUnits is missing or not numeric, the stay counts as
                                // one room.
                                locNoofRooms = Convert.ToInt16(dr1[0]["NumberOfUnits"]);
                            }
                            catch
                            {
                                locNoofRooms = 1;
                            }

                            // Counts the stays that share this stay's arrival, departure and
                            // inventory code; when the count differs from the total, it becomes
                            // roomCount. With three stays of which two match, those two get
                            // roomCount 2 and the other gets 1. rmStyCntChkFlag is true when the
                            // combination differs from the previous stay's and false when it
                            // repeats it.
                            if (dtInv.Rows.Count != 0)
                            {
                                DataRow[] drinvCode = dtInv.Select("ArrivalDt='" + AArrDate.ToShortDateString() + "' AND DepartDt='" + ADeptDate.ToShortDateString() + "' and RoomTyId='" + wsInvBlockCode + "'");
                                if (drinvCode.Length != mixerCount)
                                {
                                    roomCount = drinvCode.Length;
                                }
                                if (chkArrmixer != drinvCode[0]["ArrivalDt"].ToString().Trim() || chkDepmixer != drinvCode[0]["DepartDt"].ToString().Trim() || chkInvmixer != drinvCode[0]["RoomTyId"].ToString().Trim())
                                {
                                    chkArrmixer = drinvCode[0]["ArrivalDt"].ToString().Trim();
                                    chkDepmixer = drinvCode[0]["DepartDt"].ToString().Trim();
                                    chkInvmixer = drinvCode[0]["RoomTyId"].ToString().Trim();
                                    rmStyCntChkFlag = true;
                                }
                                else
                                {
                                    rmStyCntChkFlag = false;
                                }
                            }

                            dt = cDs.Tables["RoomRates"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomStay_Id = " + roomStayId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - RoomRates";
                                return false;
                            }

                            // The first RoomRates element of the stay is taken. Each of its
                            // RoomRate rows produces a separate booking call in the loop below.
                            int roomRatesId = Convert.ToInt16(dr1[0]["RoomRates_Id"]);

                            dt = cDs.Tables["RoomRate"];
                            if (dt == null) return false;
                            dr1 = dt.Select("RoomRates_Id = " + roomRatesId);
                            if (dr1.Length == 0)
                            {
                                crError = "Element Missing - RoomRate";
                                return false;
                            }

                            clsBookingSTH objbookingTax = new clsBookingSTH();
                            {
                                objbookingTax.crConString = crConString;
                                objbookingTax.crCompanyID = crCompanyID;
                            }
                            // The tax-inclusive indicator for this GDS code and hotel is read over
                            // the shared command. The value "1" selects the after-tax amount in
                            // STH mode.
                            String strTaxIncRateInd = objbookingTax.crGetTaxInclId(strGdsCode, crHotelCode, cmdTrans);

                            #region "Repetitive for rooms and Children"
                            // One pass for each RoomRate. The nightly arrays are rebuilt, the
                            // booking object is created and the create/amend/cancel call is made
                            // inside this loop, so a stay with two RoomRates makes two booking
                            // calls.
                            for (int i = 0; i < dr1.Length; i++)
                            {
                                int roomRateId = Convert.ToInt16(dr1[i]["RoomRate_Id"]);
                                dt = cDs.Tables["Rates"];
                                if (dt == null) return false;
                                DataRow[] drRate = dt.Select("RoomRate_Id = " + roomRateId);
                                if (drRate.Length == 0)
                                {
                                    crError = "Element Missing - Rates";
                                    return false;
                                }
                                int ratesId = Convert.ToInt16(drRate[0]["Rates_Id"]);
                                dt = cDs.Tables["Rate"];
                                if (dt == null) return false;
                                drRate = dt.Select("Rates_Id = " + ratesId);
                                if (drRate.Length == 0)
                                {
                                    crError = "Element Missing - Rate";
                                    return false;
                                }
                                #region " Defining variable with dynamic length to store rates and arrival and departure dates"
                                // One slot per Rate row, meaning one per effective date. The
                                // departure array is allocated here but no values are assigned to
                                // it.
                                locArriveDateArr = new DateTime[drRate.Length];
                                locDepartDateArr = new DateTime[drRate.Length];
                                AftAmtIncTaxArr = new decimal[drRate.Length];
                                #endregion
                                #region "Reading daily rates"
                                for (int j = 0; j < drRate.Length; j++)
                                {
                                    int indexRateInfo = 0;
                                    try
                                    {
                                        // If Rate_Id or EffectiveDate cannot be read, the id stays
                                        // 0 and the date stays DateTime.MinValue. The Total lookup
                                        // below then matches the Total of the Rate whose id is 0.
                                        indexRateInfo = Convert.ToInt16(drRate[j]["Rate_Id"]);
                                        locArriveDateArr[j] = Convert.ToDateTime(drRate[j]["EffectiveDate"]);
                                    }
                                    catch (Exception ExEffDt1)
                                    {
                                    }

                                    dt = cDs.Tables["Total"];
                                    if (dt == null) return false;
                                    drTotal = dt.Select("Rate_Id = " + indexRateInfo);
                                    if (drTotal.Length == 0)
                                    {
                                        crError = "Element Missing - Rate";
                                        return false;
                                    }

                                    try
                                    {
                                        wsCurrCode = drTotal[0]["CurrencyCode"].ToString();
                                    }
                                    catch (Exception Excurr)
                                    {
                                    }
                                    // STHMX (or unset) uses AmountAfterTax and falls back to
                                    // AmountBeforeTax when that read throws, for example when the
                                    // column is missing or empty.
                                    if (strGDSType == "STHMX" || strGDSType == "")
                                    {
                                        try
                                        {
                                            AftAmtIncTaxArr[j] = Convert.ToDecimal(drTotal[0]["AmountAfterTax"]);
                                        }
                                        catch (Exception ExAftAmt)
                                        {
                                            AftAmtIncTaxArr[j] = Convert.ToDecimal(drTotal[0]["AmountBeforeTax"]);
                                        }
                                    }
                                    else if (strGDSType == "STH")
                                    {
                                        // STH with indicator "1" also prefers AmountAfterTax. When
                                        // that read fails it adds AmountBeforeTax, ExtraGuestRate
                                        // and Tax, and adds Tax to tAmt: 100 + 20 + 12 gives 132
                                        // for that night. Without the indicator it is
                                        // AmountBeforeTax plus ExtraGuestRate, with no tax.
                                        if (strTaxIncRateInd == "1")
                                        {
                                            try
                                            {
                                                AftAmtIncTaxArr[j] = Convert.ToDecimal(drTotal[0]["AmountAfterTax"]);
                                            }
                                            catch (Exception ExAftAmt)
                                            {
                                                AftAmtIncTaxArr[j] = Convert.ToDecimal(drTotal[0]["AmountBeforeTax"]);
                                                try
                                                {
                                                    AftAmtIncTaxArr[j] = AftAmtIncTaxArr[j] + Convert.ToDecimal(drTotal[0]["ExtraGuestRate"]);
                                                }
                                                catch (Exception Exextra)
                                                {
                                                }
                                                try
                                                {
                                                    AftAmtIncTaxArr[j] = AftAmtIncTaxArr[j] + Convert.ToDecimal(drTotal[0]["Tax"]);
                                                    tAmt += Convert.ToDouble(drTotal[0]["Tax"]);
                                                }
                                                catch (Exception Extx)
                                                {
                                                }
                                            }
                                        }
                                        else
                                        {
                                            AftAmtIncTaxArr[j] = Convert.ToDecimal(drTotal[0]["AmountBeforeTax"]);
                                            try
                                            {
                                                AftAmtIncTaxArr[j] = AftAmtIncTaxArr[j] + Convert.ToDecimal(drTotal[0]["ExtraGuestRate"]);
                                            }
                                            catch (Exception Exextra)
                                            {
                                            }
                                        }
                                    }

                                    // A Portal table marks an OTA portal booking. On the first
                                    // stay's first rate, the Portal row linked to crSpReqCommIndex
                                    // provides the company name slot (arrSurName[1]) and
                                    // intrOTAId. The first Portal row fills the name and arrPortal
                                    // (the voucher number) when they are still empty.
                                    dtSub = cDs.Tables["Portal"];
                                    if (dtSub != null)
                                    {
                                        wsPortal = "Portal";
                                        DataRow[] drPortal = dtSub.Select("Comment_Id = " + crSpReqCommIndex);
                                        if (drPortal.Length > 0)
                                        {
                                            if (roomStayIdx == 0 && i == 0)
                                            {
                                                arrSurName[1] = drPortal[0]["RefId"].ToString().Trim();
                                                intrOTAId = drPortal[0]["RefId"].ToString().Trim();
                                            }
                                        }
                                        try
                                        {
                                            if (string.IsNullOrEmpty(arrSurName[1])) arrSurName[1] = dtSub.Rows[0]["RefId"].ToString().Trim();
                                            if (string.IsNullOrEmpty(arrPortal)) arrPortal = dtSub.Rows[0]["PortalBookingId"].ToString().Trim();
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    #region " Reading Deposit Amount"
                                    // dt here is the Total table. Without a Portal table, the
                                    // Total row tied to ResGlobalInfo supplies tAmt and, when
                                    // positive, the deposit. With a Portal table, tAmt is read
                                    // there too, and a RefId of "WEBSITE" treats the booking as a
                                    // direct one that takes the deposit. tAmt is assigned rather
                                    // than added, so it replaces any per-night tax sum when the
                                    // row exists.
                                    try
                                    {
                                        decimal depositAmt;
                                        depositAmt = 0;
                                        dtSub = cDs.Tables["Portal"];
                                        if (dtSub == null)
                                        {
                                            wsPortal = "";
                                            DataRow[] drDeposit = dt.Select("ResGlobalInfo_Id=" + resGlobalInfoId);
                                            if (drDeposit.Length > 0)
                                            {
                                                tAmt = Convert.ToDouble(drDeposit[0]["Tax"]);
                                                if (drDeposit[0]["Deposit"] != null)
                                                {
                                                    depositAmt = Convert.ToDecimal(drDeposit[0]["Deposit"]);
                                                    if (depositAmt > 0) bookingDeposit = depositAmt;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            wsPortal = "Portal";
                                            DataRow[] drDeposit = dt.Select("ResGlobalInfo_Id=" + resGlobalInfoId);
                                            if (drDeposit.Length > 0)
                                            {
                                                tAmt = Convert.ToDouble(drDeposit[0]["Tax"]);
                                            }

                                            DataRow[] drPortal = dtSub.Select("Comment_Id = " + crSpReqCommIndex);
                                            if (drPortal.Length > 0)
                                            {
                                                if (roomStayIdx == 0 && i == 0)
                                                {
                                                    arrSurName[1] = drPortal[0]["RefId"].ToString().Trim();
                                                }
                                            }
                                            try
                                            {
                                                if (string.IsNullOrEmpty(arrSurName[1])) arrSurName[1] = dtSub.Rows[0]["RefId"].ToString().Trim();
                                                if (string.IsNullOrEmpty(arrPortal)) arrPortal = dtSub.Rows[0]["PortalBookingId"].ToString().Trim();
                                                if (arrSurName[1].ToString().ToUpper() == "WEBSITE")
                                                {
                                                    wsPortal = "";
                                                    DataRow[] drWebDeposit = dt.Select("ResGlobalInfo_Id=" + resGlobalInfoId);
                                                    if (drWebDeposit.Length > 0)
                                                    {
                                                        tAmt = Convert.ToDouble(drWebDeposit[0]["Tax"]);
                                                        if (drWebDeposit[0]["Deposit"] != null)
                                                        {
                                                            depositAmt = Convert.ToDecimal(drWebDeposit[0]["Deposit"]);
                                                            if (depositAmt > 0) bookingDeposit = depositAmt;
                                                        }
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    catch (Exception ExDeposit)
                                    {
                                    }
                                    // The Total table was already required above, so this block
                                    // runs on every rate row. It leaves wsPortal empty and sets
                                    // bookingDeposit to the ResGlobalInfo Total's Deposit when
                                    // that value is positive.
                                    try
                                    {
                                        decimal totalDeposit;
                                        totalDeposit = 0;
                                        dtSub = cDs.Tables["Total"];
                                        if (dtSub != null)
                                        {
                                            wsPortal = "";
                                            DataRow[] drDeposit = dtSub.Select("ResGlobalInfo_Id=" + resGlobalInfoId);
                                            if (drDeposit.Length > 0)
                                            {
                                                if (drDeposit[0]["Deposit"] != null)
                                                {
                                                    totalDeposit = Convert.ToDecimal(drDeposit[0]["Deposit"]);
                                                    if (totalDeposit > 0)
                                                        bookingDeposit = totalDeposit;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception Exdepsit)
                                    {
                                    }
                                    #endregion
                                }
                                #endregion

                                // The nightly dates and amounts are copied into a table and sorted
                                // by arrival date. Rates that arrive out of order are therefore
                                // lined up night by night before they are passed on as dtIDates
                                // and arrRateAmt.
                                DataTable dtIDates = new DataTable();
                                dtIDates.Columns.Add("ArriveDt", Type.GetType("System.DateTime"));
                                dtIDates.Columns.Add("DepartDt");
                                dtIDates.Columns.Add("TarifAmt");
                                for (int a = 0; a < locArriveDateArr.Length; a++)
                                {
                                    var dtRow = dtIDates.NewRow();
                                    dtRow["ArriveDt"] = locArriveDateArr[a];
                                    dtRow["DepartDt"] = locDepartDateArr[a];
                                    dtRow["TarifAmt"] = AftAmtIncTaxArr[a];
                                    dtIDates.Rows.Add(dtRow);
                                }
                                DataView dv = dtIDates.DefaultView;
                                dv.Sort = "ArriveDt ASC";
                                dtIDates = dv.ToTable();

                                // Nights are counted from departure minus arrival, and a same-day
                                // stay counts as one night: arrival on day 10 and departure on day
                                // 13 gives 3 slots.
                                int IDays = 0;
                                DateTime IArrivalDt = AArrDate;
                                DateTime IDepartureDt = ADeptDate;
                                TimeSpan ts = IDepartureDt.Subtract(IArrivalDt);
                                IDays = ts.Days;
                                if (IDays == 0) { IDays = 1; }
                                decimal[] arrRateAmt = new decimal[IDays];
                                decimal IOTA = 0;

                                // The multi-row amend indicator decides below whether an amendment
                                // goes through crAmendBooking (0) or through the per-room status
                                // methods.
                                IMArrAmend = objbookingTax.fnGetMultiRowAmendInd(strGdsCode, AHotelCode, cmdTrans);
                                // IOTA stays 0, so each slot holds the sorted nightly tariff. When
                                // there are more rate rows than nights, the out-of-range index
                                // throws and the catch drops those rows.
                                for (int m = 0; m < dv.Count; m++)
                                {
                                    try
                                    {
                                        decimal tarifAmt = Convert.ToDecimal(dtIDates.Rows[m]["TarifAmt"]);
                                        arrRateAmt[m] = tarifAmt + IOTA;
                                    }
                                    catch (Exception ExRateAmt)
                                    {
                                    }
                                }

                                // Each row of the addon table becomes a clsAddon with name, unit
                                // price and unit count as strings. The list is recreated before
                                // the loop, so it is empty when the table is absent and the loop
                                // throws.
                                try
                                {
                                    clsAddon objAdd;
                                    dt = cDs.Tables["addon"];
                                    wsAddonItems = new List<clsAddon>();
                                    for (int addonIdx = 0; addonIdx < dt.Rows.Count; addonIdx++)
                                    {
                                        objAdd = new clsAddon();
                                        objAdd.AddoNm = dt.Rows[addonIdx]["name"].ToString().Trim();
                                        objAdd.PriceperUnit = dt.Rows[addonIdx]["price_per_unit"].ToString().Trim();
                                        objAdd.NoOfunits = dt.Rows[addonIdx]["noofunits"].ToString().Trim();
                                        wsAddonItems.Add(objAdd);
                                    }
                                }
                                catch (Exception ExAddon)
                                {
                                }

                                #region "Initializing Parameters in Reservation Class for Booking"
                                string companyIDVal = crCompanyID;

                                clsBookingSTH objbookingUser = new clsBookingSTH();
                                {
                                    objbookingUser.crConString = crConString;
                                    objbookingUser.crCompanyID = crCompanyID;
                                    // The user lookup runs on the shared command, so it takes part
                                    // in this reservation's database work.
                                    crUId = objbookingUser.crGetGDSUserRmRtTrans(strResSrc, AHotelCode, wsInvBlockCode, wsRtPkgCd, strGdsCode, cmdTrans);
                                }

                                // The booker's data in slot 3 is copied over the guest slot 0
                                // fields (except name and title), so the booking's guest contact
                                // and card details are the booker's.
                                arrGender[0] = arrGender[3];
                                arrAdd1[0] = arrAdd1[3];
                                arrCity[0] = arrCity[3];
                                arrPostalCode[0] = arrPostalCode[3];
                                arrCountry[0] = arrCountry[3];
                                arrPhoneNumber[0] = arrPhoneNumber[3];
                                arrFax[0] = arrFax[3];
                                arrEmail[0] = arrEmail[3];
                                arrCardCode[0] = arrCardCode[3];
                                arrCardNo[0] = arrCardNo[3];
                                arrCardExp[0] = arrCardExp[3];
                                arrCardType[0] = arrCardType[3];

                                crCompanyID = companyIDVal;
                                // crGuest must be a value type for these field assignments on a
                                // freshly allocated array element to work.
                                objGuest = new crGuest[1];
                                objGuest[0].gsDob = DateTime.MinValue;
                                objGuest[0].gsChild1Dob = DateTime.MinValue;
                                objGuest[0].gsChild2Dob = DateTime.MinValue;
                                objGuest[0].gsChild3Dob = DateTime.MinValue;
                                objGuest[0].gsPassDoi = DateTime.MinValue;
                                objGuest[0].gsPassDoe = DateTime.MinValue;
                                objGuest[0].gsVisaDoi = DateTime.MinValue;
                                objGuest[0].gsVisaDoe = DateTime.MinValue;
                                objGuest[0].gsCode = 0;
                                objGuest[0].gsTitle = arrNameTitle[0];
                                string strFirstName = arrGivenName[0];
                                string strLastName = arrSurName[0];
                                objGuest[0].gsFirstName = strFirstName;
                                objGuest[0].gsLastName = strLastName;

                                if (strGdsCode == "WIN") objGuest[0].gsTitle = arrNameTitle[0].ToString();
                                objGuest[0].gsGender = arrGender[0];
                                objGuest[0].gsAdd1Home = arrAdd1[0];
                                objGuest[0].gsCityHome = arrCity[0];
                                objGuest[0].gsZipHome = arrPostalCode[0];
                                objGuest[0].gsCountry = arrCountry[0];
                                objGuest[0].gsTelRes = arrPhoneNumber[0];
                                objGuest[0].gsMobile = arrPhoneNumber[0];
                                objGuest[0].gsFax = arrFax[0];
                                objGuest[0].gsEmail1 = arrEmail[0];
                                objGuest[0].gsCardType = arrCardType[0];
                                objGuest[0].gsCardNo = arrCardNo[0];
                                objGuest[0].gsCardExp = arrCardExp[0];
                                objGuest[0].gsPickDrop.crPickReq = false;
                                objGuest[0].gsPickDrop.crPickChr = false;
                                objGuest[0].gsPickDrop.crPickDtTm = DateTime.MinValue;
                                objGuest[0].gsPickDrop.crPickFl = "";
                                objGuest[0].gsPickDrop.crPickMode = "";
                                objGuest[0].gsPickDrop.crDropReq = false;
                                objGuest[0].gsPickDrop.crDropChr = false;
                                objGuest[0].gsPickDrop.crDropDtTm = DateTime.MinValue;
                                objGuest[0].gsPickDrop.crDropFl = "";
                                objGuest[0].gsPickDrop.crDropMode = "";
                                objGuest[0].gsArbicFnm = arrarbfname;
                                objGuest[0].gsArbicLnm = arrarbilname;
                                // These lines replace the guest names set above with the booker's
                                // names from slot 3.
                                objGuest[0].gsLastName = arrSurName[3];
                                objGuest[0].gsFirstName = arrGivenName[3];

                                // Company code comes from the UniqueID with Type '4'. The name is
                                // slot 1's surname, which the Portal step may have set to the
                                // portal RefId.
                                objCompany = default(crCompany);
                                objCompany.cmCode = arrProfileIndArr[1];
                                objCompany.cmName = arrSurName[1];
                                objCompany.cmEmail1 = arrEmail[1];
                                objCompany.cmTel1 = arrPhoneNumber[1];
                                objCompany.cmFax = arrFax[1];
                                objCompany.cmAdd1 = arrAdd1[1];
                                objCompany.cmCity = arrCity[1];
                                objCompany.cmZip = arrPostalCode[1];
                                objCompany.cmCountry = arrCountry[1];

                                objTrvAgent = default(crTrvAgent);
                                objTrvAgent.trCode = arrProfileIndArr[2];
                                objTrvAgent.trName = null;
                                objTrvAgent.trEmail1 = arrEmail[2];
                                objTrvAgent.trTel1 = arrPhoneNumber[2];
                                objTrvAgent.trFax = arrFax[2];
                                objTrvAgent.trAdd1 = arrAdd1[2];
                                objTrvAgent.trCity = arrCity[2];
                                objTrvAgent.trZip = arrPostalCode[2];
                                objTrvAgent.trCountry = arrCountry[2];

                                objGroup = default(crGroup);
                                objGroup.grCode = arrProfileIndArr[4];
                                objGroup.grName = null;
                                objGroup.grEmail1 = arrEmail[4];
                                objGroup.grTel1 = arrPhoneNumber[4];
                                objGroup.grFax = arrFax[4];
                                objGroup.grAdd1 = arrAdd1[4];
                                objGroup.grCity = arrCity[4];
                                objGroup.grZip = arrPostalCode[4];
                                objGroup.grCountry = arrCountry[4];

                                // The booker record is filled from slot 3 and is passed as both
                                // crResBooker and crResBooker1.
                                objBooker = default(crBooker);
                                objBooker.bkCode = 0;
                                objBooker.bkTitle = arrNameTitle[3];
                                objBooker.bkFirstName = arrGivenName[3];
                                objBooker.bkLastName = arrSurName[3];
                                objBooker.bkAdd1 = arrAdd1[3];
                                objBooker.bkCity = arrCity[3];
                                objBooker.bkZip = arrPostalCode[3];
                                objBooker.bkCountry = arrCountry[3];
                                objBooker.bkTelOff = arrPhoneNumber[3];
                                objBooker.bkFax = arrFax[3];
                                objBooker.bkEmail1 = arrEmail[3];

                                // Every occurrence of the letters "amp" is removed from both
                                // texts, wherever they appear.
                                if (wsInstTxt != "") wsInstTxt = wsInstTxt.Replace("amp", "");
                                if (strCommTxt != "") strCommTxt = strCommTxt.Replace("amp", "");

                                // crNights uses this plain day difference, so a same-day stay
                                // gives 0 nights here, even though the rate array above has one
                                // slot.
                                TimeSpan vTimeSpan = ADeptDate - AArrDate;

                                // The new or amended booking has status 5. It carries the first
                                // night's amount as crTariffAmt and crTariffForn, the sorted
                                // nightly amounts as crTariffAmtArr, the deposit as crTotTrf and
                                // tAmt as crTax. Discount, channel and plan fields go in as empty
                                // or zero.
                                objbooking1 = new clsBookingSTH()
                                {
                                    crCompanyID = crCompanyID,
                                    crProfType = wsProfileInd,
                                    criHResId = criHResId,
                                    crPropertyID = PropertyIdInter,
                                    crCrsNo = 0,
                                    crCrsLineNo = 0,
                                    crPmsNo = 0,
                                    crPmsLineNo = 0,
                                    crCurrency = wsCurrCode,
                                    crUser = "",
                                    crArrival = AArrDate,
                                    crDeparture = ADeptDate,
                                    ccArrTm = AArrTime,
                                    ccDeptTm = ADeptTime,
                                    crNights = Convert.ToInt16(vTimeSpan.Days),
                                    crRooms = Convert.ToInt16(locNoofRooms),
                                    crAdults = wsAdults,
                                    crChild1 = wsChild1,
                                    crChild2 = 0,
                                    crChild3 = 0,
                                    crInfant = wsInfant,
                                    crPlanCode = "",
                                    crTariffAmt = AftAmtIncTaxArr[0],
                                    crTariffAmtArr = arrRateAmt,
                                    crDiscPer = 0,
                                    crDiscAmt = 0,
                                    crDiscRes = "",
                                    crDiscType = "",
                                    crSegment = "",
                                    crBusSource = "",
                                    crChannel = "",
                                    crGstType = "",
                                    crGstStatus = "",
                                    crBillInst = "",
                                    crPayMode = "",
                                    crResMode = "",
                                    crSalePers = "",
                                    crUpgRmTy = "",
                                    crUpgType = "",
                                    crUpgReason = "",
                                    crSharer = false,
                                    crRateFix = false,
                                    crGroupCode = "",
                                    crCompanyCode = "",
                                    crTrvAgentCode = "",
                                    crSourceCode = "",
                                    crVouchNo = arrPortal,
                                    crRefNo = "",
                                    crResInst = wsInstTxt.Trim(),
                                    crGstSpReq = strCommTxt.Trim(),
                                    crStatus = 5,
                                    crTntDate = DateTime.MinValue,
                                    crDepReqDt = DateTime.MinValue,
                                    crDepReqAmt = 0,
                                    crPromotion = "",
                                    crWebRefPMS = wsWebRefPMS,
                                    crWebRefCRS = wsWebRefCRS,
                                    crWebSource = wsWebSource,
                                    crWebSourceCode = strResSrc,
                                    crResGuest = objGuest,
                                    crResCompany = objCompany,
                                    crResTrvAgent = objTrvAgent,
                                    crResGroup = objGroup,
                                    crResBooker = objBooker,
                                    crResBooker1 = objBooker,
                                    crRMode = crResMode,
                                    crTotTrf = bookingDeposit,
                                    crTax = tAmt,
                                    crEffectiveDateArr = locArriveDateArr,
                                    crExpireDateArr = locDepartDateArr,
                                    crPortal = wsPortal,
                                    crReserveSts = crResStatus,
                                    crReConfirmDt = wsReConfirmDt,
                                    crChmgrMode = wsRoomStayStatus,
                                    crChmgrResId = wsRoomResId,
                                    crHotelCode = AHotelCode,
                                    crTariffForn = AftAmtIncTaxArr[0],
                                    crAddOnItems = wsAddonItems
                                };

                                objbooking1.crConString = crConString;
                                objbooking1.crIHRateCode = wsRtPkgCd;
                                objbooking1.crIHRateNm = wsRtPkg;
                                objbooking1.crSegment = strMarkSeg;
                                objbooking1.crBusSource = strBusiSrc;
                                objbooking1.crBkLocOffline = crIntrLocOffline;
                                objbooking1.crBkXmlUtc = crIntrXmlUtc;
                                objbooking1.crGdsCode = strGdsCode;
                                // The user is looked up again on the booking object itself, and
                                // the result becomes crUser before logging.
                                crUId = objbooking1.crGetGDSUserRmRtTrans(strResSrc, AHotelCode, wsInvBlockCode, wsRtPkgCd, strGdsCode, cmdTrans);
                                objbooking1.crUser = crUId;
                                wsSysDt = System.DateTime.Now;
                                crLogDt = wsInit.csDate.wFormatDate(wsSysDt, wsInit.csDate.wDateFormat.DateTime, false);
                                objSTHgds = new clsGDSInterSTH();
                                objSTHgds.crConString = crConString;
                                crPropID = AHotelCode;
                                crGDSCde = objbooking1.crGdsCode;
                                // The log sequence is the same as on the cancel path, but it runs
                                // on the shared command: post URL, then a log row returning
                                // crGdsSNo, then UpdateGDSDataTrans with that serial.
                                crPostURL = objSTHgds.crSelectPostURLTrans(crCompanyID, objbooking1.crGdsCode, AHotelCode.Trim(), "RS", cmdTrans);
                                crGdsSNo = objSTHgds.CreateGDSLogTrans(crCompanyID.Trim(), objbooking1.crGdsCode, AHotelCode, crLogDt, "RS", crPostURL, objbooking1.crWebToken, objbooking1.crRoomType, objbooking1.crRateCode, criHResId, arrGivenName[0], arrSurName[0], wsStayStart, wsStayEnd, cmdTrans);
                                objSTHgds.UpdateGDSDataTrans(crCompanyID.Trim(), objbooking1.crGdsCode, AHotelCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, criHResId, 0, cmdTrans);

                                chkTxt = false;

                                // A booking call is made only when the booking object's rate code
                                // and room type are both non-empty. Otherwise an invalid room/rate
                                // response ends the request.
                                if (objbooking1.crRateCode != "" && objbooking1.crRoomType != "")
                                {
                                    string checkacctdate = "";
                                    // An arrival before the account date builds an
                                    // OTA_HotelResNotifRS error, closes the connection with
                                    // wsCloseConnection(false, true) and returns false.
                                    if (!objbooking1.crChkAccDtTrans(AArrDate, crCompanyID, cmdTrans))
                                    {
                                        checkacctdate = "Arrival Date should be greater than or equal to Account Date";

                                        objResult = objException.crError("OTA_HotelResNotifRS", checkacctdate, objbooking1.crWebToken, crUniqueId);
                                        crData = objResult.InnerXml.ToString();
                                        crError = crData;
                                        objDb.wsCloseConnection(false, true);
                                        return false;
                                    }
                                    try
                                    {
                                        // FO_CONTROL's J_IND becomes the booking's TrvAgentInd,
                                        // with 0 when the value is null; read failures are
                                        // ignored.
                                        string strGrpEnbTxt = "SELECT ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyId";
                                        cmdTrans.CommandText = strGrpEnbTxt;
                                        cmdTrans.Parameters.Clear();
                                        cmdTrans.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                        objbooking1.TrvAgentInd = Convert.ToInt16(cmdTrans.ExecuteScalar());
                                    }
                                    catch (Exception ExArr)
                                    {
                                    }
                                    finally
                                    {
                                        cmdTrans.Parameters.Clear();
                                    }

                                    // The reservation number returned by the previous call is
                                    // handed to this one as wsPmEno, so the stays and rates after
                                    // the first attach to the reservation number that the first
                                    // call produced.
                                    objbooking1.wsPmEno = eNo;
                                    // Mode N creates and returns the reservation number through
                                    // eNo. Other modes amend: with IMArrAmend 0 a single
                                    // crAmendBooking call returns eNo, and a positive value counts
                                    // as success.
                                    if (crResMode == "N")
                                        chkTxt = objbooking1.crCreateBooking(objbooking1.crWebToken, cmdTrans, segConfirmed, roomCount, mixerCount, rmStyCntChkFlag, roomStayIdx, out eNo, dtIDates);
                                    else
                                    {
                                        if (IMArrAmend == 0)
                                        {
                                            eNo = objbooking1.crAmendBooking(objbooking1.crWebToken, cmdTrans, segConfirmed, roomCount, mixerCount, rmStyCntChkFlag, roomStayIdx, dtIDates);
                                            if (eNo > 0) chkTxt = true;
                                        }
                                        else
                                        {
                                            // With the multi-row indicator set, each room is
                                            // handled by its own status. MODIFY amends, NEW
                                            // creates a row for wsRoomResId, CANCEL cancels that
                                            // room, and any other status makes no call.
                                            if (wsRoomStayStatus.ToUpper() == "MODIFY")
                                            {
                                                try
                                                {
                                                    objbooking1.isAllowtoCreateNewFromModifyxml = false;
                                                    // A MODIFY room becomes a new booking (mode N,
                                                    // status "New") when fnCheckNewFromModifyXml allows
                                                    // it and fnCheckAvailRecord finds no records. If
                                                    // either check throws, the multi-row amend runs
                                                    // instead.
                                                    bool ifModifyXml = objbooking1.fnCheckNewFromModifyXml(objbooking1.crGdsCode, AHotelCode, cmdTrans);
                                                    int iavilRecords = objbooking1.fnCheckAvailRecord(cmdTrans);
                                                    if (ifModifyXml == true && iavilRecords == 0)
                                                    {
                                                        objbooking1.crRMode = "N";
                                                        objbooking1.isAllowtoCreateNewFromModifyxml = true;
                                                        objbooking1.crChmgrMode = "New";
                                                        chkTxt = objbooking1.crCreateBooking(objbooking1.crWebToken, cmdTrans, segConfirmed, roomCount, mixerCount, rmStyCntChkFlag, roomStayIdx, out eNo, dtIDates);
                                                    }
                                                    else
                                                        eNo = objbooking1.crAmendBooking_MultiRow(objbooking1.crWebToken, cmdTrans, segConfirmed, roomCount, mixerCount, rmStyCntChkFlag, roomStayIdx, dtIDates);
                                                }
                                                catch (Exception exr)
                                                {
                                                    eNo = objbooking1.crAmendBooking_MultiRow(objbooking1.crWebToken, cmdTrans, segConfirmed, roomCount, mixerCount, rmStyCntChkFlag, roomStayIdx, dtIDates);
                                                }
                                            }
                                            else if (wsRoomStayStatus.ToUpper() == "NEW")
                                                chkTxt = objbooking1.crCreateBooking_MultiRow(objbooking1.crWebToken, cmdTrans, segConfirmed, roomCount, mixerCount, rmStyCntChkFlag, roomStayIdx, out eNo, dtIDates, wsRoomResId);
                                            else if (wsRoomStayStatus.ToUpper() == "CANCEL")
                                                chkTxt = objbooking1.crCancelBooking_MultiRow(objbooking1.crWebToken, wsRoomResId, cmdTrans);
                                            // Any positive eNo counts as success, including after
                                            // a create or cancel call that returned false.
                                            if (eNo > 0) chkTxt = true;
                                        }
                                    }
                                    // On failure the connection is closed with
                                    // wsCloseConnection(false, true). When the booking returned no
                                    // text, the method returns false and crError is left as it
                                    // was.
                                    crData = objbooking1.crResult;
                                    if (chkTxt == false)
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        if (crData == "") return false;
                                        crError = crData;
                                        return false;
                                    }
                                    if (chkTxt == true)
                                    {
                                        CreditInfoSTH = "Sucess";
                                    }
                                }
                                else
                                {
                                    if (Mode == "C")
                                        objResult = objException.crError("OTA_CancelRS", "Room type / Rate type is invalid ", objbooking1.crWebToken, crUniqueId);
                                    else
                                        objResult = objException.crError("OTA_HotelResNotifRS", "Room type / Rate type is invalid ", objbooking1.crWebToken, crUniqueId);
                                    crError = objResult.InnerXml.ToString();
                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                                #endregion
                            }
                            #endregion
                            // From the second room stay on, segConfirmed is true.
                            segConfirmed = true;
                        }

                        // Per-reservation follow-up on the shared command. It reads the net tariff
                        // and linked-room flags for this company, hotel and channel from
                        // YYINTM0105, and both default to 0 when there is no row.
                        int taxheadIncind = 0;
                        int layerIndCount = 0;

                        try
                        {
                            cmdTrans.Parameters.Clear();
                            cmdTrans.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                            cmdTrans.Parameters.AddWithValue("@HotelId", AHotelCode ?? "");
                            cmdTrans.Parameters.AddWithValue("@CmId", crGDSCde ?? "");
                            cmdTrans.CommandText = "SELECT ISNULL(NET_TAR_COMP_IND,0) AS NET_TAR_COMP_IND,ISNULL(LINK_RM_APPL_IND,0) AS LINK_RM_APPL_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND INT_HOTEL_ID=@HotelId AND CM_ID=@CmId";
                            DataTable dtIntTax = new DataTable();
                            SqlDataReader drIntTax = cmdTrans.ExecuteReader();
                            dtIntTax.Load(drIntTax);
                            if (dtIntTax.Rows.Count > 0)
                            {
                                taxheadIncind = Convert.ToInt16(dtIntTax.Rows[0]["NET_TAR_COMP_IND"].ToString().Trim());
                                layerIndCount = Convert.ToInt16(dtIntTax.Rows[0]["LINK_RM_APPL_IND"].ToString().Trim());
                            }
                            // When linked rooms apply and the mode is not cancel, the FO_RESERVE
                            // rows under reservation number eNo are counted; more than one sets
                            // LINK_RM_IND=1 on all of them, so a two-room booking gets flagged and
                            // a single room does not.
                            if (layerIndCount == 1 && crResMode != "C")
                            {
                                cmdTrans.CommandText = "SELECT COUNT(*) FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND R_NO=" + eNo + "";
                                Int16 lyrCount = Convert.ToInt16(cmdTrans.ExecuteScalar());
                                if (lyrCount > 1)
                                {
                                    cmdTrans.CommandText = "UPDATE FO_RESERVE SET LINK_RM_IND=1 WHERE COMPANY_ID=@CompanyId AND R_NO=" + eNo + "";
                                    cmdTrans.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (Exception ExIntTax)
                        {
                        }
                        finally
                        {
                            cmdTrans.Parameters.Clear();
                        }

                        // The success path closes the shared connection with (true, false), the
                        // counterpart of the (false, true) used on failures.
                        objDb.wsCloseConnection(true, false);
                        string CMCommMsgKey = "";
                        Objcomtrans = new clsCommonData();

                        try
                        {
                            wsErr = "";
                            GreenwichMeanTime objGMTW = new GreenwichMeanTime();
                            // The company's GMT setting is turned into an SQL expression by
                            // fnGetGMT. That expression is then selected on a new connection, and
                            // the result is CMCommMsgKey, used by the reservation load and mail
                            // calls.
                            string strGMV = objGMTW.fnGetGMTTime(crCompanyID, crConString, "1");
                            string StrGMC = objGMTW.fnGetGMT(GreenwichMeanTime.wGMT.Date, strGMV, ref wsErr);
                            using (SqlConnection Inst2connectionString = new SqlConnection(crConString))
                            {
                                using (SqlCommand SqlComm = new SqlCommand())
                                {
                                    Inst2connectionString.Open();
                                    SqlComm.Connection = Inst2connectionString;
                                    StrGMC = "SELECT " + StrGMC + " ";
                                    SqlComm.CommandText = StrGMC;
                                    CMCommMsgKey = Convert.ToString(SqlComm.ExecuteScalar());
                                    Int32 chkMailInd = 0;
                                    // When the net-tariff flag is set and the mode is not cancel,
                                    // the mail flag is read and prcLoadResExclSingleTE runs for
                                    // every RESERVE_NO under eNo, in ascending order, with its
                                    // arrival date as MM/DD/YYYY.
                                    if (taxheadIncind == 1)
                                    {
                                        if (crResMode != "C")
                                        {
                                            string strmailsndgSth = "SELECT ISNULL(WINCLOUD_EMAIL_APPL,0)AS WINCLOUD_EMAIL_APPL FROM YYINTM0101 WHERE COMPANY_ID='" + crCompanyID + "' AND CM_ID='" + crGDSCde + "'";
                                            chkMailInd = Convert.ToInt16(Objcomtrans.fnGetIntegerValue(SqlComm, strmailsndgSth));
                                            string strsth = "SELECT RESERVE_NO,CONVERT(varchar,ARRIVAL_DT,101) AS ARRIVAL_DT FROM FO_RESERVE WHERE COMPANY_ID='" + crCompanyID + "' AND R_NO='" + eNo + "' ORDER BY RESERVE_NO ASC";
                                            DataTable dtEpt = new DataTable();
                                            dtEpt = Objcomtrans.fnGetDataTable(SqlComm, strsth);
                                            if (dtEpt.Rows.Count > 0)
                                            {
                                                for (int ii = 0; ii < dtEpt.Rows.Count; ii++)
                                                {
                                                    dtEpt = Objcomtrans.fnGetDataTable(SqlComm, strsth);
                                                    string dtRelInd = Objcomtrans.prcLoadResExclSingleTE(SqlComm, dtEpt.Rows[ii]["RESERVE_NO"].ToString().Trim(), crCompanyID, dtEpt.Rows[ii]["ARRIVAL_DT"].ToString().Trim(), CMCommMsgKey, crConString, "", chkMailInd);
                                                }
                                            }
                                        }
                                        // A confirmation mail goes out for new bookings only when
                                        // WINCLOUD_EMAIL_APPL is 1.
                                        if (crResMode == "N" && chkMailInd == 1)
                                            Objcomtrans.fnSendMail(eNo.ToString(), "N", crCompanyID, "STH", CMCommMsgKey, crConString, SqlComm, AHotelCode);

                                        if (crResMode == "C" && chkMailInd == 1)
                                            Objcomtrans.fnSendMail(eNo.ToString(), "C", crCompanyID, "STH", CMCommMsgKey, crConString, SqlComm, AHotelCode);
                                    }

                                    Inst2connectionString.Close();
                                }
                            }
                        }
                        catch (Exception ExGmt)
                        {
                        }
                        try
                        {
                            // The reservation number and mode are passed to the common interface
                            // call; a failure there does not affect the result.
                            Objcomtrans.fnCallInterfaceCommon(crCompanyID, crConString, crResMode, eNo.ToString(), crGDSCde, PropertyIdInter);
                        }
                        catch (Exception ExComm)
                        {
                        }

                        // Virtual credit card details
                        string VCCCreditInfoSTH = "";
                        // With VCC_APPL_IND "1", a new booking and a successful booking call, the
                        // card information is stored against the reserve number that
                        // crGetReserveNo finds for eNo.
                        string VCCCreditGcqInfoSTH = "SELECT VCC_APPL_IND FROM YYINTM0101 WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";
                        objDb.wsOpenConnection(crConString);
                        DataTable dtGdsVIntCredit = objDb.wsGetRows(VCCCreditGcqInfoSTH);
                        if (dtGdsVIntCredit.Rows.Count != 0)
                        {
                            VCCCreditInfoSTH = dtGdsVIntCredit.Rows[0]["VCC_APPL_IND"].ToString().Trim();
                        }
                        if (VCCCreditInfoSTH == "1")
                        {
                            if (crResMode == "N")
                            {
                                if (CreditInfoSTH == "Sucess")
                                {
                                    clsBookingSTHCreditCardInfo objClsCredit = new clsBookingSTHCreditCardInfo();
                                    string intRecords = objClsCredit.CreditCardInformation(crConString, crCompanyID, Convert.ToInt64(new clsBookingSTH(crCompanyID, crConString, PropertyIdInter).crGetReserveNo(crCompanyID, eNo.ToString())), criHResId, AHotelCode);
                                }
                            }
                        }

                        // Spa booking creation
                        string VCCCreditGcqInfoSpa = "SELECT SPA_BK_IND  FROM YYINTM0101 WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";
                        // With SPA_BK_IND "1" and a successful booking call, a spa reservation is
                        // created from eNo, the last inventory block code and the last package
                        // code.
                        objDb.wsOpenConnection(crConString);
                        string VCCCreditInfoSPA = "";
                        DataTable dtGdsVIntCreditSpa = objDb.wsGetRows(VCCCreditGcqInfoSpa);
                        if (dtGdsVIntCredit.Rows.Count != 0)
                        {
                            VCCCreditInfoSPA = dtGdsVIntCreditSpa.Rows[0]["SPA_BK_IND"].ToString().Trim();
                        }

                        if (VCCCreditInfoSPA == "1")
                        {
                            if (CreditInfoSTH == "Sucess")
                            {
                                clsResBookingSPA SPACloudValue = new clsResBookingSPA();
                                bool SPAFlag = SPACloudValue.fnSPA_ResCreation(crResMode, eNo, crConString, crCompanyID, CMCommMsgKey, wsInvBlockCode, wsRtPkgCd);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error response uses OTA_CancelRS in cancel mode and OTA_HotelResNotifRS
                    // otherwise, with the exception message. The connection is closed and the
                    // error is logged to the database before false is returned.
                    if (Mode == "C")
                        objResult = objException.crError("OTA_CancelRS", ex.Message.ToString(), "", crUniqueId);
                    else
                        objResult = objException.crError("OTA_HotelResNotifRS", ex.Message.ToString(), "", crUniqueId);
                    crError = objResult.InnerXml.ToString();
                    objDb.wsCloseConnection(false, true);

                    try
                    {
                        ClsDataBaseLog objlog = new ClsDataBaseLog();
                        objlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, "STH", crConString, "STH", "", null, null, null, null, null);
                    }
                    catch (Exception exLog)
                    {
                    }
                    return false;
                }

            }
            // Reached only when every root row and reservation finished without returning early.
            return true;
        }

        /// <summary>
        /// Appends a message to LogFile/clsInterLogFile.txt under the application base directory,
        /// creating the folder and file when needed. The first write adds the file's write time and
        /// path before the message, and later writes start with "Date :" and the current time.
        /// Errors are swallowed, so logging never throws to the caller.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string newDir = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string txtPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/clsInterLogFile.txt";
            StreamWriter sw;
            try
            {
                // The static lock serialises the exists-check, create and append steps across
                // threads and instances in this process.
                lock (objLogLock)
                {
                    if (!Directory.Exists(newDir))
                        Directory.CreateDirectory(newDir);
                    if (!File.Exists(txtPath))
                    {
                        using (sw = File.CreateText(txtPath))
                        {
                            sw.WriteLine(File.GetLastWriteTime(txtPath) + Environment.NewLine + txtPath + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        File.AppendAllText(txtPath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                    }
                }
            }
            catch (Exception Ex) { }

        }

        /// <summary>
        /// Returns true when the text contains any character from the Arabic and Arabic Supplement
        /// blocks or from the listed parts of the two Arabic presentation-form blocks. A null text
        /// makes IsMatch throw, and the catch returns false.
        /// </summary>
        internal bool HasArabicCharacters(string text)
        {
            try
            {
                Regex regex = new Regex(@"[\u0600-\u06FF]|[\u0750-\u077F]|[\uFB50-\uFC3F]|[\uFE70-\uFEFC]");
                return regex.IsMatch(text);
            }
            catch (Exception Ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Transliterates an Arabic word into Latin script through an HTTP GET to TranslateUrl. If
        /// the call or parsing fails, or the response does not have the expected shape, it returns
        /// the input word unchanged.
        /// </summary>
        internal string fnConvertArabicToEnglish(string word)
        {
            string LangTransConvertedWord = "";
            // The request asks for Arabic (sl=ar) to English (tl=en) with the dt=rm option, and
            // the word is appended as the q value.
            string url = TranslateUrl + "?client=gtx&sl=ar&tl=en&dt=rm&q=" + word;
            try
            {
                // The call is synchronous, so each Arabic name delays the booking by one network
                // round trip. The response is decoded as UTF-8 and parsed as a JSON array.
                WebClient client = new WebClient { Encoding = Encoding.UTF8 };
                string result = client.DownloadString(url);
                JArray jsonResult = JArray.Parse(result);

                // The transliteration is expected in the nested array
                if (jsonResult.Count > 0)
                {
                    // The transliteration is taken from position [0][0][3] when that element is a
                    // string. Each level is type-checked first, so an unexpected shape leaves the
                    // result empty instead of throwing.
                    JToken firstToken = jsonResult[0];
                    if (firstToken != null && firstToken.Type == JTokenType.Array)
                    {
                        JArray firstArray = (JArray)firstToken;
                        if (firstArray.Count > 0 && firstArray[0] != null && firstArray[0].Type == JTokenType.Array)
                        {
                            JArray innerArray = (JArray)firstArray[0];
                            if (innerArray.Count > 3 && innerArray[3] != null && innerArray[3].Type == JTokenType.String)
                            {
                                LangTransConvertedWord = innerArray[3].ToString();
                            }
                        }
                    }
                }

                // Fallback: transliteration in another position
                if (string.IsNullOrEmpty(LangTransConvertedWord) && jsonResult.Count > 2 && jsonResult[2] != null && jsonResult[2].Type == JTokenType.String)
                {
                    // The fallback reads the top-level element [2] when it is a string.
                    LangTransConvertedWord = jsonResult[2].ToString();
                }
            }
            catch (Exception ex)
            {

            }
            // An empty result returns the original word, so the caller still has a name to store.
            if (LangTransConvertedWord == "") LangTransConvertedWord = word;
            return LangTransConvertedWord;
        }

    }
}
