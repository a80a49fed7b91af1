/*
 * Turns a hotel reservation message, given as XML text whose element names follow the OTA hotel
 * reservation layout, into booking, cancel or amendment calls on clsBookingDEDGE. crProcessBooking
 * loads the text into a DataSet, and crValidateBooking checks the element tables and sets
 * crResMode from ResStatus. crCreateBooking then walks each reservation and dispatches: a cancel
 * to fnCallCancelBook, a new booking to fnCallBook_Modify, and an amendment to a cancel followed
 * by a new booking. Tables are joined through the <Parent>_Id columns that DataSet.ReadXml
 * generates for nested elements, numbered from 0 in document order. State flows between the steps
 * through instance fields (crResMode, actualMode, iHotelCode, iIDHotelMsgID, ExCrsNo, ExPmsNo), so
 * the caller sets the connection, company, hotel, GDS and SOAP properties first and reads crData
 * and crError afterwards.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Newtonsoft.Json;
using ChannelManagerLib;
using System.Net.Mail;
using CommonFunction;
using wsInit;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Data.SqlClient;
using LangTransLib;
using System.Security.Cryptography.X509Certificates;

namespace ChannelManagerLib
{
    /// <summary>
    /// Each instance carries request state in fields that the booking methods set and read in a
    /// fixed sequence, so calls on the same instance share and overwrite that state. The properties
    /// are plain get/set wrappers over their backing fields.
    /// </summary>
    public class clsInterDEDGE
    {
        /// <summary>
        /// Static, so every instance of the class shares this one lock object. LogFileErr_1 locks
        /// on it, which keeps writers from different instances in one process from interleaving
        /// their writes to the same log file.
        /// </summary>
        private static readonly object logFileLock = new object();

        #region Variables

        /// <summary>
        /// One database helper per instance. crProcessBooking queries through it, crCreateBooking's
        /// catch closes it, and fnCallBook_Modify opens it once per room stay and closes it before
        /// the next room opens it again.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Market code read from the first RoomStay row by fnCallBook_Modify and copied onto every
        /// booking as crSegment. It keeps the last value read, including values from an earlier
        /// call on the same instance.
        /// </summary>
        private string strMarkSeg = "";
        /// <summary>
        /// Source of business read together with strMarkSeg and copied onto every booking as
        /// crBusSource. It also keeps its last value between calls.
        /// </summary>
        private string strBusiSrc = "";
        /// <summary>
        /// Mode the sender asked for ("C" or "A"), recorded while crResMode is switched to "C" and
        /// then "N" for the cancel and rebook steps. It is handed to clsBookingDEDGE as
        /// crActualMode, and crCreateBooking's catch copies it back into crResMode so the error
        /// reply names the requested mode.
        /// </summary>
        private string actualMode = "";
        /// <summary>
        /// Hotel code used for the lookups and log rows. crCreateBooking first copies crHotelCode
        /// into it and then, for anything other than a cancel, replaces it with
        /// BasicPropertyInfo/HotelCode. fnCallCancelBook calls Trim on it, so it must hold a value
        /// before a cancel runs.
        /// </summary>
        private string iHotelCode = null;
        /// <summary>
        /// Filled by fnCallCancelBook from the cancelled booking's crCrsNo and then passed to the
        /// next create call as crExCrsNo. An amendment's rebook step therefore receives the number
        /// of the booking cancelled just before it.
        /// </summary>
        int ExCrsNo = 0;
        /// <summary>
        /// Companion of ExCrsNo. It takes crExPmsRNo from the cancelled booking and is passed to
        /// the rebook as crExPmsRNo.
        /// </summary>
        int ExPmsNo = 0;
        /// <summary>
        /// Added to the deposit total that fnCallBook_Modify computes for the first room stay of a
        /// reservation.
        /// </summary>
        decimal PreviousDepositAmt = 0;

        private string _crError;
        /// <summary>
        /// Holds the latest failure text. This is either a plain "Element Missing - &lt;name&gt;"
        /// message from validation and lookups, or the InnerXml of an error document built by
        /// clsExceptionDEDGE.crError. crProcessBooking clears it at the start.
        /// </summary>
        public string crError
        {
            get { return _crError; }
            set { _crError = value; }
        }
        private string _crData;
        /// <summary>
        /// Reply text for the caller. It can be the booking or cancel result (cObjBook.crResult),
        /// an error document's XML, or the validation message copied from crError when validation
        /// fails.
        /// </summary>
        public string crData
        {
            get { return _crData; }
            set { _crData = value; }
        }

        private string _crConString;
        /// <summary>
        /// Connection string passed to every helper object. crProcessBooking stops with an error
        /// when it is the empty string.
        /// </summary>
        public string crConString
        {
            get { return _crConString; }
            set { _crConString = value; }
        }

        private string _crUId;
        /// <summary>
        /// Overwritten with the value returned by crGetGDSUserRmRt or crGetGDSUserRmRtTran. The
        /// last value is passed on to UpdateGDSData or UpdateGDSDataTrans.
        /// </summary>
        public string crUId
        {
            get { return _crUId; }
            set { _crUId = value; }
        }

        private string _crFdt;
        public string crFdt
        {
            get { return _crFdt; }
            set { _crFdt = value; }
        }

        private string _crTdt;
        public string crTdt
        {
            get { return _crTdt; }
            set { _crTdt = value; }
        }

        private string _crHotelCode;
        /// <summary>
        /// Copied into iHotelCode at the start of each reservation in crCreateBooking and trimmed
        /// there, so a null value makes that call throw into its catch.
        /// </summary>
        public string crHotelCode
        {
            get { return _crHotelCode; }
            set { _crHotelCode = value; }
        }

        private string _crCompanyID;
        /// <summary>
        /// Company key used in every lookup, GDS log row and the CR_GDS query. crProcessBooking's
        /// validation-failure branch calls Trim on it, so it needs a value even when validation
        /// fails.
        /// </summary>
        public string crCompanyID
        {
            get { return _crCompanyID; }
            set { _crCompanyID = value; }
        }

        private string _crPropID;
        /// <summary>
        /// Set to the trimmed location id by xmlFetch_DEDGEDR and to cObjBook.crPropertyID after
        /// each booking or cancel. Amendment checks pass it to fnChkRoomsAvailability.
        /// </summary>
        public string crPropID
        {
            get { return _crPropID; }
            set { _crPropID = value; }
        }

        private string _crGDSCde;
        /// <summary>
        /// GDS code written into the database error log. It is set from strGdsCode, or from
        /// cObjBook.crGdsCode once a booking object has looked it up.
        /// </summary>
        public string crGDSCde
        {
            get { return _crGDSCde; }
            set { _crGDSCde = value; }
        }

        private string _crGdsCurrency;
        public string crGdsCurrency
        {
            get { return _crGdsCurrency; }
            set { _crGdsCurrency = value; }
        }

        private string _crLogDt;
        /// <summary>
        /// Current date in the csDate YYYYMMDD format. It is refreshed just before each GDS log row
        /// is created and written into that row.
        /// </summary>
        public string crLogDt
        {
            get { return _crLogDt; }
            set { _crLogDt = value; }
        }

        private int _crGdsSNo;
        /// <summary>
        /// Serial returned by CreateGDSLog or CreateGDSLogTran. It is passed straight into the
        /// following UpdateGDSData or UpdateGDSDataTrans call.
        /// </summary>
        public int crGdsSNo
        {
            get { return _crGdsSNo; }
            set { _crGdsSNo = value; }
        }

        private string _crPostURL;
        /// <summary>
        /// Post URL looked up for the company, GDS code, hotel and type "RS". It is passed into the
        /// GDS log row.
        /// </summary>
        public string crPostURL
        {
            get { return _crPostURL; }
            set { _crPostURL = value; }
        }

        private string _crResMode;
        /// <summary>
        /// Mode letter that steers fnCallBook_Modify: "N" creates, "C" cancels, "A" amends.
        /// crValidateBooking sets it from ResStatus, and crCreateBooking switches it to "C" and
        /// then "N" during an amendment. crCreateBooking's catch clears it to an empty string.
        /// </summary>
        public string crResMode
        {
            get { return _crResMode; }
            set { _crResMode = value; }
        }

        private string _crGdsDataDt;
        /// <summary>
        /// Passed unchanged, with crGdsDataSNo, to UpdateGDSData and UpdateGDSDataTrans. Both
        /// values come from the caller.
        /// </summary>
        public string crGdsDataDt
        {
            get { return _crGdsDataDt; }
            set { _crGdsDataDt = value; }
        }

        private int _crGdsDataSNo;
        public int crGdsDataSNo
        {
            get { return _crGdsDataSNo; }
            set { _crGdsDataSNo = value; }
        }
        private string _strGdsCode;
        /// <summary>
        /// GDS code supplied by the caller. It is the lookup key for room types, post URLs, tax
        /// settings and the fetch request, and it is copied into crGDSCde for logging.
        /// </summary>
        public string strGdsCode
        {
            get { return _strGdsCode; }
            set { _strGdsCode = value; }
        }

        private string _isLangconvert;
        /// <summary>
        /// Guest and booker names go through LangTrans only when this trims to "1". It is trimmed
        /// without a null check, so it must be set before a booking is built.
        /// </summary>
        public string isLangconvert
        {
            get { return _isLangconvert; }
            set { _isLangconvert = value; }
        }

        private string _msdnClintSecKey;
        public string msdnClintSecKey
        {
            get { return _msdnClintSecKey; }
            set { _msdnClintSecKey = value; }
        }

        private string _othLanglst;
        public string othLanglst
        {
            get { return _othLanglst; }
            set { _othLanglst = value; }
        }
        private string _crSoapUserIdInter;

        /// <summary>
        /// SOAP user id copied onto every clsBookingDEDGE and passed into every error document
        /// built by clsExceptionDEDGE.crError. The password property below is handled the same way.
        /// </summary>
        public string crSoapUserIdInter
        {
            get { return _crSoapUserIdInter; }
            set { _crSoapUserIdInter = value; }
        }

        private string _crSoapPswInter;

        public string crSoapPswInter
        {
            get { return _crSoapPswInter; }
            set { _crSoapPswInter = value; }
        }


        private string _iIDHotelMsgID;

        /// <summary>
        /// Message id taken from the UniqueID row of Type 16 while a message is parsed. It stays on
        /// the instance and is copied into every booking, cancel and error document that follows.
        /// </summary>
        public string iIDHotelMsgID
        {
            get { return _iIDHotelMsgID; }
            set { _iIDHotelMsgID = value; }
        }

        private string _crEchoTknInter;

        /// <summary>
        /// Copied into cObjBook.crWebToken for new and amended bookings. That token is then written
        /// into the GDS log row and passed into error documents.
        /// </summary>
        public string crEchoTknInter
        {
            get { return _crEchoTknInter; }
            set { _crEchoTknInter = value; }
        }

        private string _crRptGstNm;
        /// <summary>
        /// Guest first name used by the GDS log row of a cancel. crCreateBooking's cancel branch
        /// fills it; the last-name property below is filled the same way.
        /// </summary>
        public string crRptGstNm
        {
            get { return _crRptGstNm; }
            set { _crRptGstNm = value; }
        }
        private string _crRptGstLastNm;
        public string crRptGstLastNm
        {
            get { return _crRptGstLastNm; }
            set { _crRptGstLastNm = value; }
        }
        private string _crRptArrDt;
        /// <summary>
        /// Arrival date text for the GDS log row. It holds the date part before "T" when the value
        /// has one, and the whole value otherwise; each room stay in fnCallBook_Modify overwrites
        /// it.
        /// </summary>
        public string crRptArrDt
        {
            get { return _crRptArrDt; }
            set { _crRptArrDt = value; }
        }
        private string _crRptDeptDt;
        /// <summary>
        /// Departure date text for the GDS log row, filled by the same split as crRptArrDt.
        /// </summary>
        public string crRptDeptDt
        {
            get { return _crRptDeptDt; }
            set { _crRptDeptDt = value; }
        }
        private string _crRmNotAvailType;
        public string crRmNotAvailType
        {
            get { return _crRmNotAvailType; }
            set { _crRmNotAvailType = value; }
        }

        private string _detectLangKey;
        /// <summary>
        /// Handed to LangTrans.DetectLangKey before each name translation. rosettApiKey, below, is
        /// passed as the first argument of fnLangTrans.
        /// </summary>
        public string detectLangKey
        {
            get { return _detectLangKey; }
            set { _detectLangKey = value; }
        }
        private string _rosettApiKey;
        public string rosettApiKey
        {
            get { return _rosettApiKey; }
            set { _rosettApiKey = value; }
        }
        private string _othLang;
        /// <summary>
        /// Target language for name translation. For the guest name an empty string skips
        /// translation, and the given name and surname are used as they are.
        /// </summary>
        public string othLang
        {
            get { return _othLang; }
            set { _othLang = value; }
        }
        private string _PropertyIdInter;

        /// <summary>
        /// Copied onto each new booking as crPropertyID, and crPropID is then read back from that
        /// booking.
        /// </summary>
        public string PropertyIdInter
        {
            get { return _PropertyIdInter; }
            set { _PropertyIdInter = value; }
        }
        #endregion

        #region Fetch Booking Details

        /// <summary>
        /// Builds a fetch request by delegating to clsBookingDEDGE.xmlBuildFetch_DEDGEDR with the
        /// instance's strGdsCode, and returns its text. Any exception is written to the database
        /// log and the method then returns an empty string; a failure of the logging itself is
        /// ignored.
        /// </summary>
        public string xmlFetch_DEDGEDR(string fUsr, string fPwd, string fLocId, string fAid, string FetXmlType, string crEchoTkn)
        {
            string cRetStatus = "";
            try
            {
                clsBookingDEDGE objBook = new clsBookingDEDGE();
                objBook.crConString = crConString;
                // Set before the call, so crPropID holds the location id even when building the
                // request throws.
                crPropID = fLocId.Trim();
                cRetStatus = objBook.xmlBuildFetch_DEDGEDR(fUsr, fPwd, fLocId, fAid, strGdsCode, FetXmlType, crEchoTkn);
            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, strGdsCode, crConString, strGdsCode, "", null, null, null, null, null);
                }
                catch (Exception EX)
                {
                }
            }
            return cRetStatus;
        }

        #endregion

        #region Create Booking
        /// <summary>
        /// Entry point for a booking message. It loads cData into a DataSet, validates it, and on
        /// success runs crCreateBooking in the mode validation chose. It returns false with crError
        /// set when the connection string is empty, the XML fails to load or the booking fails. A
        /// failed validation takes the else branch, which returns true with the validation message
        /// left in crData.
        /// </summary>
        public bool crProcessBooking(string cData)
        {
            try
            {
                // Only the empty string is stopped here; a null connection string passes this
                // check.
                if (crConString == "")
                {
                    crError = "Connection property Missing";
                    return false;
                }
                crError = "";
                crData = "";
                StringReader stream = new StringReader(cData);
                DataSet dS = new DataSet();
                // ReadXml infers one table per complex or repeating element and adds <Parent>_Id
                // columns, numbered from 0, that link child rows to their parent. Every later
                // Select in this class joins through those generated columns.
                dS.ReadXml(stream);
                if (crValidateBooking(dS))
                {
                    if (!crCreateBooking(dS, crResMode))
                    {
                        // crCreateBooking may already have put an error document into crData. The
                        // plain crError text is used only when crData is still empty.
                        if (crData == "") crData = crError;
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Validation failed: crData receives the validation message. The branch then
                    // reads the request id and the company's CR_GDS row, and returns true when
                    // UniqueID exists.
                    string myTime = "";
                    clsCommonData req = new clsCommonData();
                    crData = crError;
                    DataTable dTbl = dS.Tables["UniqueID"];
                    if (dTbl == null) return false;

                    var ReqId = string.Empty;
                    // With several UniqueID rows the ID of the last row is kept, after passing
                    // through RemoveSQLInjectionChar.
                    foreach (DataRow dRow in dTbl.Rows)
                    {
                        ReqId = dRow["ID"].ToString();
                        ReqId = req.RemoveSQLInjectionChar(ReqId, ref myTime);
                    }
                    // Single quotes in the company id are doubled before it is placed inside the
                    // SQL literal, and only rows with A_IND=1 are returned.
                    string cSql = "SELECT G_CODE,L_UID,C_ID FROM CR_GDS WHERE COMPANY_ID='" + crCompanyID.Trim().Replace("'", "''") + "' AND A_IND=1";
                    objDb.wsOpenConnection(crConString);
                    DataTable objTbl = objDb.wsGetRows(cSql);
                    if (objTbl.Rows.Count != 0)
                    {
                        clsBookingDEDGE objBook = new clsBookingDEDGE();
                        objBook.criHResId = ReqId;
                        // The first returned row supplies L_UID and G_CODE; an empty result skips
                        // this block and still returns true.
                        objBook.crUser = objTbl.Rows[0]["L_UID"].ToString().Trim();
                        objBook.crGdsCode = objTbl.Rows[0]["G_CODE"].ToString().Trim();
                    }
                    return true;
                }

            }
            catch (Exception ex)
            {
                clsGDSInterDEDGE objGDS = new clsGDSInterDEDGE();
                objGDS.crConString = crConString;
                // Any exception ends here, including malformed XML thrown by ReadXml. crError
                // receives the full exception text including the stack trace, and the short
                // message goes to the database log.
                crError = ex.ToString();
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception EX)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Checks that the element tables a booking needs exist, stopping at the first missing one
        /// with "Element Missing - &lt;name&gt;" in crError. As a side effect it sets crResMode
        /// from the first HotelReservation row's ResStatus: Book gives "N", Cancel gives "C" and
        /// Modify gives "A". Any other status leaves crResMode as it was. The order of the checks
        /// decides which missing element is reported when several are absent.
        /// </summary>
        private bool crValidateBooking(DataSet cDs)
        {
            DataTable dTbl = new DataTable();
            string ResMode = "";
            dTbl = cDs.Tables["HotelReservation"];
            if (dTbl.Rows.Count > 0)
            {
                ResMode = dTbl.Rows[0]["ResStatus"].ToString().Trim();
                if (ResMode == "Book") crResMode = "N";
                else if (ResMode == "Cancel") crResMode = "C";
                else if (ResMode == "Modify") crResMode = "A";
            }
            if (!clsUtil.wsFindTable(cDs, "HotelReservation"))
            {
                crError = "Element Missing - HotelReservation";
                return false;
            }
            if (!clsUtil.wsFindTable(cDs, "BookingChannel"))
            {
                crError = "Element Missing - BookingChannel";
                return false;
            }
            if (!clsUtil.wsFindTable(cDs, "ResGlobalInfo"))
            {
                crError = "Element Missing - ResGlobalInfo";
                return false;
            }
            if (!clsUtil.wsFindTable(cDs, "UniqueID"))
            {
                crError = "Element Missing - UniqueID";
                return false;
            }
            // Only a cancel skips the room, rate, guest count, property and profile checks below;
            // the four top-level tables above are required in every mode.
            if (crResMode != "C")
            {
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
            }
            return true;
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted DataTable.Select literal; for
        /// example AB'C becomes AB''C. A null value is returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Maps a root element name to a mode letter: OTA_HotelResNotifRQ gives "N",
        /// OTA_HotelResModifyNotifRQ gives "A" and OTA_CancelRQ gives "C". Any other name gives an
        /// empty string.
        /// </summary>
        private string crFindMode(string crTblName)
        {
            string crMode = string.Empty;
            switch (crTblName)
            {
                case "OTA_HotelResNotifRQ": crMode = "N"; break;
                case "OTA_HotelResModifyNotifRQ": crMode = "A"; break;
                case "OTA_CancelRQ": crMode = "C"; break;
                default: crMode = ""; break;
            }
            return crMode;
        }

        /// <summary>
        /// Walks each HotelReservation row, reading its ids and checking its room stays, and then
        /// dispatches on Mode. "C" calls fnCallCancelBook and "N" calls fnCallBook_Modify. "A"
        /// first checks every room stay's room type and availability, so a failed check returns
        /// before anything is cancelled, then cancels and books again. Missing structure returns
        /// false, mostly with crError set; an exception becomes an error document in crError and a
        /// database log entry.
        /// </summary>
        private bool crCreateBooking(DataSet cDs, string Mode)
        {
            XmlDocument doc = new XmlDocument();
            clsExceptionDEDGE objExcept = new clsExceptionDEDGE();
            string myTime = "";
            clsCommonData req = new clsCommonData();
            string cwebToken = null;
            string cwebSourceCode = null;
            string ctranId = "";
            DateTime dtmCreateTime;
            string id = null;
            int noroom = 0;
            string noAdult = null;
            byte CH1 = 0;
            byte ch2 = 0;
            byte ch3 = 0;
            DateTime ctrfDtArr, ctrfDtDept;
            string strArrTime = string.Empty;
            string strDeptTime = string.Empty;
            string _webReflNo = string.Empty;
            string[] csGuestEmail = new string[5];
            string[] csGuestGender = new string[5];
            string[] csGuestGiven = new string[5];
            string[] csGuestNamePrefix = new string[5];
            string[] csGuestSurname = new string[5];
            string[] csGuestPhone = new string[5];
            string[] csGuestFax = new string[5];
            string[] csGuestLine1 = new string[5];
            string[] csGuestCity = new string[5];
            string[] csGuestZip = new string[5];
            string[] csGuestState = new string[5];
            string[] csGuestCountry = new string[5];
            string[] csCardName = new string[5];
            string[] csCardType = new string[5];
            string[] csCardCode = new string[5];
            string[] csCardNo = new string[5];
            string[] csCardExpiry = new string[5];
            string[] strAddressID = new string[5];
            DataTable dTbl, dt5, dta, dtb, dtd;
            DataRow[] dRows, drs, drsd, dr, dr1;
            int ctr, ctr2, ctr3;
            string[] dtParts;

            clsBookingDEDGE cObjBook = new clsBookingDEDGE();
            DataTable dtDateRoomTy = new DataTable();
            dtDateRoomTy.Columns.Add("ArrivalDt");
            dtDateRoomTy.Columns.Add("DepartDt");
            dtDateRoomTy.Columns.Add("RoomTyId");
            string curr_ArrivalDt = string.Empty;
            string curr_DepartDt = string.Empty;
            string curr_RoomTyId = string.Empty;
            bool bolSuccess = false;
            int cntRoom = 0;


            try
            {
                // The first CompanyName row gives the source code (element text) and the Code
                // attribute. When the table is absent both keep their initial values.
                dTbl = cDs.Tables["CompanyName"];
                if (dTbl != null)
                {
                    cwebSourceCode = dTbl.Rows[0]["CompanyName_Text"].ToString().Trim();
                    cwebSourceCode = req.RemoveSQLInjectionChar(cwebSourceCode, ref myTime);
                    ctranId = dTbl.Rows[0]["Code"].ToString().Trim();
                    ctranId = req.RemoveSQLInjectionChar(ctranId, ref myTime);
                }

                dTbl = cDs.Tables["HotelReservation"];
                // Each HotelReservation row is handled in turn. id, iHotelCode, RmStyId and
                // cntRoom are overwritten per row, so the dispatch after the loop uses the values
                // of the last reservation.
                foreach (DataRow dtRow in dTbl.Rows)
                {
                    int resId = 0;

                    // Convert.ToInt16 throws OverflowException for ids above 32767. That exception
                    // lands in the outer catch, as it does for every other *_Id conversion in this
                    // class.
                    resId = Convert.ToInt16(dtRow["HotelReservation_Id"]);
                    // Only new bookings read CreateDateTime; a value that does not convert throws
                    // into the outer catch.
                    if (Mode == "N") //For create booking
                       dtmCreateTime = Convert.ToDateTime(dtRow["CreateDateTime"]);
                    dt5 = cDs.Tables["UniqueID"];
                    if (dt5 == null) return false;
                    // The Type 14 row supplies the reservation id that becomes criHResId; a
                    // reservation without one is rejected with a message.
                    dRows = dt5.Select("HotelReservation_Id = " + resId + " and Type=14");
                    if (dRows.Length == 0)
                    {
                        crError = "Element Missing - HotelReservation/UniqueID";
                        return false;
                    }
                    if (dRows.Length > 0)
                    {
                        id = dRows[0]["ID"].ToString().Trim();
                        id = req.RemoveSQLInjectionChar(id, ref myTime);
                    }
                    // to manage iHotel Message Id
                    try
                    {
                        // A reservation without a Type 16 row keeps the iIDHotelMsgID already on
                        // the instance. Errors in this lookup are swallowed, so they never stop
                        // the booking.
                        dRows = dt5.Select("HotelReservation_Id = " + resId + " and Type=16");
                        if (dRows.Length > 0)
                        {
                            iIDHotelMsgID = dRows[0]["ID"].ToString().Trim();
                            iIDHotelMsgID = req.RemoveSQLInjectionChar(iIDHotelMsgID, ref myTime);
                        }
                    }
                    catch (Exception exv)
                    {

                    }
                    //ResGlobalInfo
                    dt5 = cDs.Tables["ResGlobalInfo"];
                    if (dt5 == null) return false;
                    dRows = dt5.Select("HotelReservation_Id = " + resId);
                    // A reservation without a ResGlobalInfo row returns false without setting
                    // crError.
                    if (dRows.Length == 0) return false;
                    int resInfoId = Convert.ToInt16(dRows[0]["ResGlobalInfo_Id"]);


                    //RoomStays
                    dt5 = cDs.Tables["RoomStays"];
                    // Cancels may omit RoomStays. For any other mode a missing table returns false
                    // without a message.
                    if (dt5 == null)
                    {
                        if (Mode != "C")
                            return false;
                    }
                    int RmStyId = 0;
                    if (dt5 != null)
                    {
                        dRows = dt5.Select("HotelReservation_Id = " + resId);
                        if (dRows.Length == 0)
                        {
                            crError = "Element Missing - RoomStays";
                            return false;
                        }
                        // RmStyId links the RoomStay rows below to this reservation's RoomStays
                        // element; it stays 0 when RoomStays is absent.
                        RmStyId = Convert.ToInt16(dRows[0]["RoomStays_Id"]);
                    }
                    try
                    {
                        // For a cancel, the guest name and stay dates are read only to fill the
                        // crRpt* fields that fnCallCancelBook writes into the GDS log row.
                        // Customer_Id 0 and RoomStay_Id 0 select the first customer and first room
                        // stay that ReadXml numbered. Exceptions here are swallowed, but a missing
                        // PersonName table or row still returns false.
                        if (Mode == "C")
                        {
                            int Customerid = 0;

                            dt5 = cDs.Tables["PersonName"]; if (dt5 == null) return false;
                            dRows = dt5.Select("Customer_Id = " + Customerid); if (dRows.Length == 0) return false;
                            csGuestGiven[0] = dRows[0]["GivenName"].ToString();
                            csGuestGiven[0] = req.RemoveSQLInjectionChar(csGuestGiven[0], ref myTime);
                            // Given names longer than 30 characters are cut to their first 30; the
                            // surname is not cut.
                            if (csGuestGiven[0].Length > 30)
                                csGuestGiven[0] = csGuestGiven[0].Substring(0, 30);
                            csGuestSurname[0] = dRows[0]["Surname"].ToString();
                            csGuestSurname[0] = req.RemoveSQLInjectionChar(csGuestSurname[0], ref myTime);

                            crRptGstNm = csGuestGiven[0];
                            crRptGstLastNm = csGuestSurname[0];

                            dt5 = cDs.Tables["TimeSpan"];
                            if (dt5 != null)
                            {
                                drs = dt5.Select("RoomStay_Id = " + Customerid);
                                if (drs.Length == 0)
                                {
                                    crError = "Element Missing - TimeSpan";
                                    return false;
                                }

                                string smDTsArr1 = drs[0]["Start"].ToString().Trim();
                                // A Start value containing "T" is split there. The date part is
                                // converted and also kept as text for the log, and the part after
                                // "T" is kept as the arrival time. Without a "T" the whole value
                                // is converted and stored.
                                dtParts = smDTsArr1.Split('T');
                                if (dtParts.Length > 1)
                                {
                                    ctrfDtArr = Convert.ToDateTime(dtParts[0]);
                                    strArrTime = dtParts[1];
                                    crRptArrDt = dtParts[0];
                                }
                                else
                                {
                                    ctrfDtArr = Convert.ToDateTime(drs[0]["Start"]);
                                    crRptArrDt = drs[0]["Start"].ToString();
                                }


                                // Departure is split the same way as arrival, filling ctrfDtDept,
                                // strDeptTime and crRptDeptDt.
                                string smDTsDown1 = drs[0]["End"].ToString().Trim();
                                dtParts = smDTsDown1.Split('T');
                                if (dtParts.Length > 1)
                                {
                                    ctrfDtDept = Convert.ToDateTime(dtParts[0]);
                                    strDeptTime = dtParts[1];
                                    crRptDeptDt = dtParts[0];
                                }
                                else
                                {
                                    ctrfDtDept = Convert.ToDateTime(drs[0]["End"]);
                                    crRptDeptDt = drs[0]["End"].ToString();
                                }
                            }

                        }
                    }
                    catch (Exception exc9)
                    {
                    }


                    //RoomStay
                    dt5 = cDs.Tables["RoomStay"];
                    if (dt5 == null)
                    {
                        if (Mode != "C")
                            return false;
                    }
                    if (dt5 != null)
                    {
                        // RoomStay rows of this reservation's RoomStays. A cancel tolerates none,
                        // but other modes return with a message.
                        dRows = dt5.Select("RoomStays_Id = " + RmStyId);
                        if (dRows.Length == 0)
                        {
                            if (Mode != "C")
                            {
                                crError = "Element Missing - RoomStay";
                                return false;
                            }
                        }
                        // cntRoom keeps the number of room stays; for amendments it picks between
                        // the two cancel-then-book branches after the loop.
                        cntRoom = dRows.Length;//Save Count of Bookings
                    }
                    else
                    {
                        dRows = null;
                    }
                    cObjBook = new clsBookingDEDGE();
                    clsGDSInterDEDGE cObjGDS = new clsGDSInterDEDGE();
                    cObjGDS.crConString = crConString;
                    cObjBook.crConString = crConString;

                    // Local time with milliseconds and UTC offset. It is passed as the timestamp
                    // of the error documents that the amendment checks below may build.
                    cObjBook.crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    cObjBook.crSoapUserId = this.crSoapUserIdInter;
                    cObjBook.crSoapPsw = this.crSoapPswInter;
                    cObjBook.criHResId = id;
                    cObjBook.criHRMsgId = iIDHotelMsgID;
                    cObjBook.crRMode = Mode;
                    crGDSCde = strGdsCode;
                    // crLogDt and crPostURL are refreshed per reservation for the GDS log written
                    // later by the cancel path.
                    crLogDt = csDate.wFormatDate(DateTime.Now, csDate.wDateFormat.YYYYMMDD, false);
                    // iHotelCode starts as the caller's crHotelCode so the post URL lookup has a
                    // hotel. Its Trim throws when crHotelCode is null; for non-cancels it is
                    // replaced from BasicPropertyInfo at the end of this loop body.
                    iHotelCode = crHotelCode;
                    crPostURL = cObjGDS.crSelectPostURL(crCompanyID, strGdsCode, iHotelCode.Trim(), "RS");

                    if (dRows != null)
                    {
                        // For each room stay this reads guest counts, dates, room type and units.
                        // Only amendments act on them here, to check that the room type maps to a
                        // PMS id and that rooms are available; new bookings read everything again
                        // in fnCallBook_Modify.
                        for (ctr = 0; ctr < dRows.Length; ctr++)
                        {
                            #region RoomStays By Date amendment

                            // Both counters are set to the number of room stays for this
                            // reservation.
                            ctr3 = dRows.Length;
                            ctr2 = dRows.Length;

                            #endregion

                            int iRoomStay_Id = Convert.ToInt16(dRows[ctr]["RoomStay_Id"]);
                            // GuestCounts may be absent here; when present it must have a row for
                            // this room stay.
                            dt5 = cDs.Tables["GuestCounts"];
                            if (dt5 != null)
                            {
                                drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id);
                                if (drs.Length == 0)
                                {
                                    crError = "Element Missing - GuestCounts";
                                    return false;
                                }
                                int GuestCounts_Id = Convert.ToInt16(drs[0]["GuestCounts_Id"]);
                                dt5 = cDs.Tables["GuestCount"];
                                if (dt5 == null) return false;
                                drs = dt5.Select("GuestCounts_Id = " + GuestCounts_Id);
                                if (drs.Length == 0)
                                {
                                    crError = "Element Missing - GuestCount";
                                    return false;
                                }
                                // AgeQualifyingCode "10", "8" and "7" each fill their own counter;
                                // other codes are ignored. When a code repeats, the last Count
                                // wins, and Convert.ToByte throws for counts above 255.
                                for (ctr2 = 0; ctr2 < drs.Length; ctr2++)
                                {
                                    noAdult = drs[ctr2]["AgeQualifyingCode"].ToString();
                                    if (noAdult == "10")
                                        CH1 = Convert.ToByte(drs[ctr2]["Count"]);
                                    if (noAdult == "8")
                                        ch2 = Convert.ToByte(drs[ctr2]["Count"]);
                                    if (noAdult == "7")
                                        ch3 = Convert.ToByte(drs[ctr2]["Count"]);
                                }
                            }

                            // TimeSpan is required for every room stay, with the same "T" split as
                            // the cancel branch.
                            dt5 = cDs.Tables["TimeSpan"];
                            if (dt5 == null) return false;
                            drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id);
                            if (drs.Length == 0)
                            {
                                crError = "Element Missing - TimeSpan";
                                return false;
                            }
                            string smDTsArr = drs[0]["Start"].ToString().Trim();
                            dtParts = smDTsArr.Split('T');
                            if (dtParts.Length > 1)
                            {
                                ctrfDtArr = Convert.ToDateTime(dtParts[0]);
                                strArrTime = dtParts[1];
                            }
                            else
                            {
                                ctrfDtArr = Convert.ToDateTime(drs[0]["Start"]);
                            }


                            string smDTsDown = drs[0]["End"].ToString().Trim();
                            dtParts = smDTsDown.Split('T');
                            if (dtParts.Length > 1)
                            {
                                ctrfDtDept = Convert.ToDateTime(dtParts[0]);
                                strDeptTime = dtParts[1];
                            }
                            else
                            {
                                ctrfDtDept = Convert.ToDateTime(drs[0]["End"]);
                            }

                            // Room type code of this room stay, reached through RoomTypes and then
                            // RoomType; both are required.
                            dt5 = cDs.Tables["RoomTypes"]; if (dt5 == null) return false;
                            drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id);

                            if (drs.Length == 0)
                            {
                                crError = "Element Missing - RoomTypes";
                                return false;
                            }
                            int io_Id = Convert.ToInt16(drs[0]["RoomTypes_Id"]);
                            dt5 = cDs.Tables["RoomType"]; if (dt5 == null) return false;
                            drs = dt5.Select("RoomTypes_Id = " + io_Id);

                            if (drs.Length == 0)
                            {
                                crError = "Element Missing - RoomType";
                                return false;
                            }
                            string roomType = drs[0]["RoomTypeCode"].ToString();

                            // RoomRates and RoomRate for this room stay are required. dt5 is left
                            // holding the whole RoomRate table, which the amendment check below
                            // searches.
                            dt5 = cDs.Tables["RoomRates"];
                            if (dt5 == null)
                                return false;
                            drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id);
                            if (drs.Length == 0)
                            {
                                crError = "Element Missing - RoomRates";
                                return false;
                            }
                            int ri_Id = Convert.ToInt16(drs[0]["RoomRates_Id"]);
                            dt5 = cDs.Tables["RoomRate"];
                            if (dt5 == null) return false;
                            drs = dt5.Select("RoomRates_Id = " + ri_Id);
                            if (drs.Length == 0)
                            {
                                crError = "Element Missing - RoomRate";
                                return false;
                            }
                            // A missing or non-numeric NumberOfUnits counts as one room.
                            try
                            {
                                noroom = Convert.ToInt16(drs[0]["NumberOfUnits"]);
                            }
                            catch
                            {
                                noroom = 1;
                            }

                            #region Check the Rate Availability
                            ///Check Room Type is Valid or Not
                            if (Mode == "A")
                            {
                                ///Check Room Count in Single Reservation
                                try
                                {
                                    var holdTbl = new DataTable();
                                    // Searches the whole RoomRate table, across all room stays,
                                    // for rows with this room type. With more than one match their
                                    // units are summed; for example rows with 2 and 1 units give
                                    // noroom 3. Errors, such as a missing RoomTypeCode column,
                                    // leave noroom unchanged.
                                    var adr = dt5.Select("RoomTypeCode='" + EscapeFilterValue(roomType) + "'");
                                    if (adr.Length > 1)
                                    {
                                        noroom = 0;
                                        for (int ii = 0; ii < adr.Length; ii++)
                                        {
                                            noroom = noroom + Convert.ToInt16(adr[ii]["NumberOfUnits"].ToString());
                                        }
                                    }
                                }
                                catch (Exception exc2)
                                {
                                }
                                // An empty room type id aborts the amendment, with the same error
                                // document in crData and crError, before anything is cancelled.
                                var roomTypeId = cObjBook.fnGetRoomTypeID(crConString, crCompanyID, iHotelCode, strGdsCode, roomType);
                                if (roomTypeId == "")
                                {

                                    doc = objExcept.crError("Room Type ID Not Available in PMS ", "", cObjBook.crTimeSpan, crSoapUserIdInter, cObjBook.crSoapPsw, iIDHotelMsgID, Mode);
                                    crData = doc.InnerXml.ToString();
                                    crError = crData;
                                    return false;
                                }

                                string chkMode = "";
                                cObjBook.crCompanyID = crCompanyID;
                                // chkMode comes back from the check. A non-empty value selects the
                                // PMS message and an empty one the allocation block message.
                                if (!cObjBook.fnChkRoomsAvailability(ctrfDtArr, ctrfDtDept, roomTypeId, noroom, crPropID, crConString, ref chkMode))
                                {
                                    string chkMsg = "";
                                    if(chkMode != "")
                                        chkMsg = "Rooms Not Available in PMS";
                                    else
                                        chkMsg = "Rooms not available in Allocation Block";
                                    doc = objExcept.crError(chkMsg + " ", "", cObjBook.crTimeSpan, crSoapUserIdInter, cObjBook.crSoapPsw, iIDHotelMsgID, Mode);
                                    crData = doc.InnerXml.ToString();
                                    crError = crData;
                                    return false;
                                }
                            }
                            #endregion
                        }
                    }

                    #region Booking Hotel Reservation

                    // For non-cancels the hotel code comes from the BasicPropertyInfo row whose
                    // RoomStay_Id equals RmStyId, and it replaces the value copied from
                    // crHotelCode.
                    dt5 = cDs.Tables["BasicPropertyInfo"];
                    if (dt5 == null)
                    {
                        if (Mode != "C")
                            return false;
                    }
                    if (Mode != "C")
                    {
                        drs = dt5.Select("RoomStay_Id = " + RmStyId);
                        if (drs.Length == 0) { crError = "Element Missing - BasicPropertyInfo"; return false; }
                        iHotelCode = drs[0]["HotelCode"].ToString();
                        iHotelCode = req.RemoveSQLInjectionChar(iHotelCode, ref myTime);
                    }
                    #endregion

                }
                try
                {
                    if (Mode == "A")
                    {
                        cObjBook = new clsBookingDEDGE();
                        cObjBook.crConString = crConString;
                        cObjBook.criHResId = id;
                        cObjBook.crRMode = Mode;
                    }
                }
                catch (Exception exca)
                {
                }
                if (Mode == "C")
                {
                    actualMode = "C";
                    // A cancel records actualMode "C", and fnCallCancelBook's result becomes the
                    // result of this method. The empty _webReflNo is passed as the portal value.
                    bolSuccess = fnCallCancelBook(cDs, Mode, _webReflNo, actualMode);
                    return bolSuccess;//there should not be Guest Info nodes when Mode is Cancel
                }

                // New bookings go straight to fnCallBook_Modify. An amendment first cancels with
                // crResMode set to "C" and stops if the cancel fails. It then sets crResMode to
                // "N", so fnCallBook_Modify takes its create path, carrying actualMode "A" and the
                // cancelled booking's numbers in ExCrsNo and ExPmsNo.
                if ((cntRoom == 1 && Mode == "A") || Mode == "N")
                {
                    if (Mode == "N")
                    {
                        bolSuccess = fnCallBook_Modify(cDs);
                    }
                    else if (Mode == "A")
                    {
                        actualMode = "A";
                        crResMode = "C";
                        bolSuccess = fnCallCancelBook(cDs, "C", _webReflNo, actualMode);
                        if (!bolSuccess) return bolSuccess;

                        crResMode = "N";
                        bolSuccess = fnCallBook_Modify(cDs);
                    }
                    return bolSuccess;
                }
                // An amendment with more than one room stay runs the same cancel-then-book
                // sequence.
                if (cntRoom > 1 && Mode == "A")
                {
                    actualMode = "A";
                    crResMode = "C";
                    bolSuccess = fnCallCancelBook(cDs, "C", _webReflNo, actualMode);
                    if (!bolSuccess) return bolSuccess;
                    crResMode = "N";
                    bolSuccess = fnCallBook_Modify(cDs);
                    return bolSuccess;
                }

            }
            catch (Exception exc5)
            {
                // On an exception the reply uses the mode the sender asked for: actualMode, when
                // set, replaces the temporary "C" or "N". The error document goes to crError, and
                // the shared connection is closed with (false, true).
                if (actualMode != "")
                    crResMode = actualMode;
                doc = objExcept.crError(exc5.Message.ToString(), "", cwebToken, crSoapUserIdInter, crSoapPswInter, iIDHotelMsgID, crResMode);
                crError = doc.InnerXml.ToString();
                objDb.wsCloseConnection(false, true);
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(exc5.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception EX)
                {
                }
                // Cleared so a later call on this instance does not start with a leftover mode.
                crResMode = "";
                return false;
            }
            // Reached when Mode is none of "C", "N" or "A": the reservations were only read and
            // nothing was sent.
            return true;
        }

        private bool crGetBookingStatus(DataSet cDs)
        {
            return false;
        }

        /// <summary>
        /// Creates one booking per RoomStay row of each HotelReservation, or amends it when
        /// crResMode is "A". For each room stay it opens a connection and reads guest counts,
        /// dates, the primary guest and company and travel-agent profiles, the booker and deposit
        /// (first room only), comments, rate plan and nightly tariffs. It then calls
        /// clsBookingDEDGE with the SqlCommand returned by the open. A room that succeeds closes
        /// the connection with (true, false); failures close it with (false, true), directly or
        /// through finally.
        /// </summary>
        private bool fnCallBook_Modify(DataSet cDs)
        {

            XmlDocument doc = new XmlDocument();
            clsExceptionDEDGE objExcept = new clsExceptionDEDGE();
            string myTime = "";
            clsCommonData req = new clsCommonData();
            string cwebToken = null;
            string cwebSourceCode = null;
            string ctranId = "";
            DateTime dtmCreateTime;
            string id = null;
            string iCurrency = null;
            int noroom = 0;
            string io_Id = null;
            string trfId = null;
            string[] othid = new string[5];
            string noAdult = null;
            byte ch1 = 0;
            byte ch2 = 0;
            byte ch3 = 0;
            string remarks = "";
            string resInst = "";
            decimal totAmt = 0;
            double totTrf = 0;
            DateTime[] ctrfDtArr1, ctrfDtDept1;
            string[] rateType = null;
            string[] roomTypeAry = null;
            int[] totalUnitsAry = null; //total rooms based on room type and rate code
            decimal[] totTrfAry = null; //total Tariff based on room type and rate code and no of rooms
            string web_BookRefno = null;
            string _webReflNo = null;
            string _webSource = null;
            double _totTrf = 0;
            string xarr = "";
            DateTime ctrfDtArr, ctrfDtDept;

            string strArrTime = string.Empty;
            string strDeptTime = string.Empty;
            string vouchNo = null;
            string promotionCode = string.Empty;
            string[] csGuestEmail = new string[5];
            string[] csGuestGender = new string[5];
            string[] csGuestGiven = new string[5];
            string[] csGuestNamePrefix = new string[5];
            string[] csGuestSurname = new string[5];
            string[] csGuestPhone = new string[5];
            string[] csGuestFax = new string[5];
            string[] csGuestLine1 = new string[5];
            string[] strAddressID = new string[5];
            string[] csGuestCity = new string[5];
            string[] csGuestZip = new string[5];
            string[] csGuestState = new string[5];
            string[] csGuestCountry = new string[5];
            string[] csCardHolder = new string[5];
            string[] csCardName = new string[5];
            string[] csCardCode = new string[5];
            string[] csCardNum = new string[5];
            string[] csCardExpiry = new string[5];
            string csPltPhone = null;
            string log_clspos_module = "";
            string strPortal = "";
            DataTable dTbl, dt5, dta, dtb;
            DataRow[] dRows, drs, drsd, dr, dr1, dr2;

            int ctr;
            int ctrRms;
            int ctrRms2;
            int ctrRms3;
            int ctrGstCnt;
            int ctrGstCnt2;
            int ctrGstCnt3;

            // One guest entry, rebuilt for every room stay before its booking object is created.
            crGuestDEDGE[] cRGuest = new crGuestDEDGE[1];
            crCompanyDEDGE crComp = new crCompanyDEDGE();
            crTrvAgentDEDGE crTrv = new crTrvAgentDEDGE();
            crGroupDEDGE crGrp = new crGroupDEDGE();
            crBookerDEDGE crBook = new crBookerDEDGE();

            clsBookingDEDGE cObjBook = new clsBookingDEDGE();
            DataTable dtDateRoomTy = new DataTable();
            dtDateRoomTy.Columns.Add("ArrivalDt");
            dtDateRoomTy.Columns.Add("DepartDt");
            dtDateRoomTy.Columns.Add("RoomTyId");
            string curr_ArrivalDt = string.Empty;
            string curr_DepartDt = string.Empty;
            string curr_RoomTyId = string.Empty;
            bool isGrpOutput = false;
            long iCrsNo = 0;
            // True while a room's connection is open. finally closes such a connection with
            // (false, true), which covers every early return and exception inside the room loop.
            bool tranOpen = false;

            try
            {
                // Source code (element text) and Code attribute of the first CompanyName row. They
                // become the company name and short name and are the key for the room and rate
                // mapping lookups.
                dTbl = cDs.Tables["CompanyName"];
                if (dTbl != null)
                {
                    cwebSourceCode = dTbl.Rows[0]["CompanyName_Text"].ToString().Trim();
                    cwebSourceCode = req.RemoveSQLInjectionChar(cwebSourceCode, ref myTime);
                    ctranId = dTbl.Rows[0]["Code"].ToString().Trim();
                    ctranId = req.RemoveSQLInjectionChar(ctranId, ref myTime);
                }

                #region Market Segment-Business Source

                // ReadXml gives RoomStay its own RoomStay_Id and the RoomStays_Id link, so a third
                // column means the row carries attributes. The first row's MarketCode and
                // SourceOfBusiness are read; a missing table or column is swallowed and the
                // previous values stay.
                try
                {
                    var adt = new DataTable();
                    adt = cDs.Tables["RoomStay"];
                    if (adt.Columns.Count > 2)
                    {
                        strMarkSeg = adt.Rows[0]["MarketCode"].ToString().Trim();
                        strBusiSrc = adt.Rows[0]["SourceOfBusiness"].ToString().Trim();
                        strMarkSeg = req.RemoveSQLInjectionChar(strMarkSeg, ref myTime);
                        strBusiSrc = req.RemoveSQLInjectionChar(strBusiSrc, ref myTime);
                    }
                }
                catch (Exception exc1)
                {
                }

                #endregion

                dTbl = cDs.Tables["HotelReservation"];
                foreach (DataRow dtRow in dTbl.Rows)
                {
                    int resId = 0;
                    resId = Convert.ToInt16(dtRow["HotelReservation_Id"]);

                    dt5 = cDs.Tables["UniqueID"]; if (dt5 == null) return false;
                    // Same reservation-level lookups as crCreateBooking. Here RoomStays and
                    // RoomStay are required, because this method runs only for new bookings and
                    // rebooks.
                    dRows = dt5.Select("HotelReservation_Id = " + resId + " and Type=14"); if (dRows.Length == 0)
                    {
                        crError = "Element Missing - HotelReservation/UniqueID"; return false;
                    }
                    if (dRows.Length > 0)
                    {
                        id = dRows[0]["ID"].ToString().Trim();
                        id = req.RemoveSQLInjectionChar(id, ref myTime);
                    }

                    // to manage iHotel Message Id
                    try
                    {
                        dRows = dt5.Select("HotelReservation_Id = " + resId + " and Type=16");
                        if (dRows.Length > 0)
                        {
                            iIDHotelMsgID = dRows[0]["ID"].ToString().Trim();
                            iIDHotelMsgID = req.RemoveSQLInjectionChar(iIDHotelMsgID, ref myTime);
                        }
                    }
                    catch (Exception exv)
                    {

                    }
                    dt5 = cDs.Tables["ResGlobalInfo"]; if (dt5 == null) return false;
                    dRows = dt5.Select("HotelReservation_Id = " + resId); if (dRows.Length == 0) return false;
                    int resInfoId = Convert.ToInt16(dRows[0]["ResGlobalInfo_Id"]);
                    dt5 = cDs.Tables["RoomStays"]; if (dt5 == null) return false;
                    dRows = dt5.Select("HotelReservation_Id = " + resId); if (dRows.Length == 0) { crError = "Element Missing - RoomStays"; return false; }
                    int RmStyId = Convert.ToInt16(dRows[0]["RoomStays_Id"]);
                    dt5 = cDs.Tables["RoomStay"]; if (dt5 == null) return false;
                    dRows = dt5.Select("RoomStays_Id = " + RmStyId); if (dRows.Length == 0) { crError = "Element Missing - RoomStay"; return false; }

                    // isLastRow is false for the first room stay and true for every later one,
                    // because it is set after each successful room. It is passed to
                    // crCreateBooking and crAmendBooking.
                    bool isLastRow = false;
                    int myCntr = 0;
                    for (ctrRms = 0; ctrRms < dRows.Length; ctrRms++)
                    {
                        // Each room stay gets its own connection, and the SqlCommand returned here
                        // goes to every *Tran call for this room. The next iteration opens again
                        // only after the end of this body has closed it.
                        SqlCommand myConn = objDb.wsOpenConnection(crConString, true);
                        tranOpen = true;

                        #region RoomStays By Date amendment
                        // ctrRms3 keeps the total number of room stays. ctrRms2 starts at the same
                        // value and may be narrowed by the group region below to the number of
                        // rooms sharing this room's dates and type.
                        ctrRms3 = dRows.Length;
                        ctrRms2 = dRows.Length;
                        #endregion
                        int iRoomStay_Id = Convert.ToInt16(dRows[ctrRms]["RoomStay_Id"]);
                        dt5 = cDs.Tables["GuestCounts"]; if (dt5 == null) return false;
                        drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id); if (drs.Length == 0) { crError = "Element Missing - GuestCounts"; return false; }
                        int GuestCounts_Id = Convert.ToInt16(drs[0]["GuestCounts_Id"]);
                        dt5 = cDs.Tables["GuestCount"]; if (dt5 == null) return false;
                        drs = dt5.Select("GuestCounts_Id = " + GuestCounts_Id); if (drs.Length == 0) { crError = "Element Missing - GuestCount"; return false; }
                        // Counters are reset for each room, so a code absent from this room's
                        // GuestCount rows reads as 0 instead of the previous room's value. Code 10
                        // becomes crAdults, 8 becomes crChild1, and 7 becomes crInfant and crTax
                        // on the booking.
                        ch1 = 0; ch2 = 0; ch3 = 0;
                        for (ctrGstCnt = 0; ctrGstCnt < drs.Length; ctrGstCnt++)
                        {

                            noAdult = drs[ctrGstCnt]["AgeQualifyingCode"].ToString();
                            if (noAdult == "10")
                                ch1 = Convert.ToByte(drs[ctrGstCnt]["Count"]);
                            if (noAdult == "8")
                                ch2 = Convert.ToByte(drs[ctrGstCnt]["Count"]);
                            if (noAdult == "7")
                                ch3 = Convert.ToByte(drs[ctrGstCnt]["Count"]);
                        }
                        dt5 = cDs.Tables["TimeSpan"]; if (dt5 == null) return false;
                        drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id); if (drs.Length == 0) { crError = "Element Missing - TimeSpan"; return false; }
                        // Same "T" split as in crCreateBooking. crRptArrDt and crRptDeptDt end up
                        // holding this room's dates for its GDS log row.
                        string smDTsArr = drs[0]["Start"].ToString().Trim();
                        string[] dtParts = smDTsArr.Split('T');
                        if (dtParts.Length > 1)
                        {
                            ctrfDtArr = Convert.ToDateTime(dtParts[0]);
                            strArrTime = dtParts[1];
                            crRptArrDt = dtParts[0];
                        }
                        else
                        {
                            ctrfDtArr = Convert.ToDateTime(drs[0]["Start"]);
                            crRptArrDt = drs[0]["Start"].ToString();
                        }


                        string smDTsDown = drs[0]["End"].ToString().Trim();
                        dtParts = smDTsDown.Split('T');
                        if (dtParts.Length > 1)
                        {
                            ctrfDtDept = Convert.ToDateTime(dtParts[0]);
                            strDeptTime = dtParts[1];
                            crRptDeptDt = dtParts[0];
                        }
                        else
                        {
                            ctrfDtDept = Convert.ToDateTime(drs[0]["End"]);
                            crRptDeptDt = drs[0]["End"].ToString();
                        }

                        // The hotel code is read again for every room stay, from that room's own
                        // BasicPropertyInfo row.
                        dt5 = cDs.Tables["BasicPropertyInfo"]; if (dt5 == null) return false;
                        drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id);
                        if (drs.Length == 0) { crError = "Element Missing - BasicPropertyInfo"; return false; }
                        iHotelCode = drs[0]["HotelCode"].ToString();
                        iHotelCode = req.RemoveSQLInjectionChar(iHotelCode, ref myTime);
                        // ResGuests of this reservation, whose id is the fallback link to ResGuest
                        // below.
                        dt5 = cDs.Tables["ResGuests"]; if (dt5 == null) return false;
                        drs = dt5.Select("HotelReservation_Id = " + resId); if (drs.Length == 0) { crError = "Element Missing - ResGuests"; return false; }
                        int resGuestId = Convert.ToInt16(drs[0]["ResGuests_Id"]);
                        int resGuestCnt = 0;
                        // The primary guest is the ResGuest row with PrimaryIndicator "true". When
                        // that column is absent Select throws, and the catch uses the ResGuest
                        // rows under this reservation's ResGuests instead. With no matching row in
                        // either path the method returns false, and finally closes the connection.
                        try
                        {
                            //ResGuest Having Filter
                            string primaryInd = "true";
                            dt5 = cDs.Tables["ResGuest"];
                            if (dt5 == null) return false;
                            drs = dt5.Select("PrimaryIndicator = '" + primaryInd + "'");
                            if (drs.Length == 0) { crError = "Element Missing - ResGuest"; return false; }
                            resGuestCnt = Convert.ToInt16(drs[0]["ResGuest_Id"]);
                        }
                        catch (Exception exc7)
                        {
                            dt5 = cDs.Tables["ResGuest"];
                            if (dt5 == null) return false;
                            drs = dt5.Select("ResGuests_ID = " + resGuestId);
                            if (drs.Length == 0) { crError = "Element Missing - ResGuest"; return false; }
                            resGuestCnt = Convert.ToInt16(drs[0]["ResGuest_Id"]);
                        }

                        // Profiles of the primary guest, then every ProfileInfo under them. The
                        // loop below reads each ProfileInfo's Profile and branches on its
                        // ProfileType.
                        dt5 = cDs.Tables["Profiles"]; if (dt5 == null) return false;
                        drs = dt5.Select("ResGuest_Id = " + resGuestCnt); if (drs.Length == 0) { crError = "Element Missing - Profiles"; return false; }
                        int PID_Id = Convert.ToInt16(drs[0]["Profiles_Id"]);

                        drsd = null;
                        dt5 = cDs.Tables["ProfileInfo"]; if (dt5 == null) return false;
                        drsd = dt5.Select("Profiles_Id = " + PID_Id);
                        if (drsd.Length == 0) { crError = "Element Missing - ProfileInfo"; return false; }
                        dtb = cDs.Tables["UniqueID"];
                        int myprofile_id = 0;
                        //Guest
                        for (ctrGstCnt2 = 0; ctrGstCnt2 < drsd.Length; ctrGstCnt2++)
                        {
                            // A missing or unreadable ProfileInfo_Id leaves 0.
                            int iProfileInfo_Id = 0;
                            try
                            {
                                iProfileInfo_Id = Convert.ToInt16(drsd[ctrGstCnt2]["ProfileInfo_Id"]);
                            }
                            catch (Exception exc7)
                            {
                            }
                            #region
                            ///to manage Guest with multiple profileInfo with differnt profile invalid profileInfo_Id
                            /// 
                            dt5 = cDs.Tables["ResGuestRPH"];
                            try
                            {
                                // For rooms after the first, the ProfileInfo id to read is the
                                // number of ResGuestRPH rows in the groups of all earlier rooms.
                                // With one RPH per room, room index 2 counts 1 + 1 and reads
                                // ProfileInfo 2. Without a ResGuestRPH table the exception is
                                // swallowed and the id from the row stays.
                                if (ctrRms != 0)
                                {
                                    int rCnt = 0;
                                    for (int m = 0; m < ctrRms; m++)
                                    {
                                        drs = dt5.Select("ResGuestRPHs_Id =" + (m).ToString());
                                        rCnt = rCnt + drs.Length;
                                    }
                                    iProfileInfo_Id = rCnt;
                                }
                            }

                            catch (Exception exa)
                            {
                            }
                            #endregion
                            // The Profile for this ProfileInfo is required; its absence returns
                            // false without a message.
                            dt5 = cDs.Tables["Profile"]; if (dt5 == null) return false;
                            dr = dt5.Select("ProfileInfo_Id = " + iProfileInfo_Id); if (dr.Length == 0) return false;
                            int xxPrf_Id = Convert.ToInt16(dr[0]["Profile_Id"]);
                            // Index 4 of csGuestNamePrefix holds the current profile's
                            // ProfileType, not a title; after the loop it holds the last profile's
                            // type, which becomes crProfType. Type "1" fills index 0 (guest), "3"
                            // fills index 1 (company) and "4" fills index 2 (travel agent); any
                            // other type reads nothing more.
                            csGuestNamePrefix[4] = dr[0]["ProfileType"].ToString().Trim();
                            csGuestNamePrefix[4] = req.RemoveSQLInjectionChar(csGuestNamePrefix[4], ref myTime);
                            if (csGuestNamePrefix[4] == "1")
                            {

                                // The guest for this room is reached through ResGuestRPH. The RPH
                                // in group ctrRms picks the ResGuest with that ResGuestRPH, and
                                // Profiles, ProfileInfo, Profile and Customer are then followed
                                // down to the customer id. Without a ResGuestRPH table the RPH
                                // defaults to 1; a missing row in an existing table returns false.
                                dt5 = cDs.Tables["ResGuestRPH"];
                                Int16 resguestrphid = 1;
                                if (dt5 != null)
                                {
                                    dr = dt5.Select("ResGuestRPHs_Id = " + ctrRms + "");
                                    if (dr.Length == 0) { return false; }
                                    resguestrphid = Convert.ToInt16(dr[0]["RPH"]);
                                }

                                int resGuestCnt1 = 0;
                                try
                                {
                                    dt5 = cDs.Tables["ResGuest"];
                                    if (dt5 == null) return false;
                                    // With no ResGuest for the RPH, or no ResGuestRPH column,
                                    // resGuestCnt1 stays 0, which links to the first ResGuest that
                                    // ReadXml numbered.
                                    dr = dt5.Select("ResGuestRPH = " + resguestrphid);
                                    if (dr.Length == 0)
                                    {
                                        resGuestCnt1 = 0;
                                    }
                                    else
                                        resGuestCnt1 = Convert.ToInt16(dr[0]["ResGuest_Id"]);
                                }
                                catch (Exception exc7)
                                {
                                }

                                dt5 = cDs.Tables["Profiles"]; if (dt5 == null) return false;
                                dr = dt5.Select("ResGuest_Id = " + resGuestCnt1); if (dr.Length == 0) return false;
                                int PIId = Convert.ToInt16(dr[0]["Profiles_Id"]);
                                dt5 = cDs.Tables["ProfileInfo"]; if (dt5 == null) return false;
                                dr = dt5.Select("Profiles_Id = " + PIId); if (dr.Length == 0) return false;
                                int PID_Id2 = Convert.ToInt16(dr[0]["ProfileInfo_Id"]);

                                dt5 = cDs.Tables["Profile"]; if (dt5 == null) return false;
                                dr = dt5.Select("ProfileInfo_Id = " + PID_Id2); if (dr.Length == 0) return false;
                                int prf_Id = Convert.ToInt16(dr[0]["Profile_Id"]);

                                dt5 = cDs.Tables["Customer"]; if (dt5 == null) return false;
                                dr = dt5.Select("Profile_Id = " + prf_Id); if (dr.Length == 0) return false;
                                int cst_Id = Convert.ToInt16(dr[0]["Customer_Id"]);

                                try
                                {
                                    csGuestEmail[0] = dr[0]["Email"].ToString();
                                    csGuestEmail[0] = req.RemoveSQLInjectionChar(csGuestEmail[0], ref myTime);

                                    // An empty e-mail falls back to the Customer row with the
                                    // highest Profile_Id, taken from a sorted copy of the table's
                                    // DefaultView. A failure in that fallback leaves the e-mail
                                    // empty.
                                    if (csGuestEmail[0].ToString() == "")
                                    {
                                        try
                                        {
                                            dt5 = cDs.Tables["Customer"]; if (dt5 == null) return false;
                                            DataView tempview1 = dt5.DefaultView;
                                            // Setting Sort on DefaultView persists on the Customer
                                            // table's view; Select calls on the table itself
                                            // ignore it.
                                            tempview1.Sort = "Profile_Id DESC";
                                            dt5 = tempview1.ToTable();
                                            int emailPrf_Id = Convert.ToInt16(dt5.Rows[0]["Profile_Id"].ToString());
                                            dr = dt5.Select("Profile_Id = " + emailPrf_Id);
                                            if (dr.Length == 0) { return false; }
                                            csGuestEmail[0] = dr[0]["Email"].ToString();
                                        }
                                        catch (Exception exc)
                                        {

                                        }

                                    }


                                }
                                catch (Exception exc10) { }
                                dt5 = cDs.Tables["PersonName"]; if (dt5 == null) return false;
                                dr = dt5.Select("Customer_Id = " + cst_Id); if (dr.Length == 0) return false;
                                csGuestGiven[0] = dr[0]["GivenName"].ToString();
                                csGuestGiven[0] = req.RemoveSQLInjectionChar(csGuestGiven[0], ref myTime);
                                // A non-empty MiddleName is appended after a space. The combined
                                // given name is cut to 30 characters both before and after it
                                // passes through RemoveSQLInjectionChar.
                                try { log_clspos_module = dr[0]["MiddleName"].ToString(); }
                                catch (Exception exc12) { }
                                if (log_clspos_module != "")

                                {
                                    csGuestGiven[0] = csGuestGiven[0] + " " + log_clspos_module;
                                    if (csGuestGiven[0].Length > 30)
                                        csGuestGiven[0] = csGuestGiven[0].Substring(0, 30);
                                    csGuestGiven[0] = req.RemoveSQLInjectionChar(csGuestGiven[0], ref myTime);
                                    log_clspos_module = "";
                                }
                                else
                                {
                                    csGuestGiven[0] = req.RemoveSQLInjectionChar(csGuestGiven[0], ref myTime);
                                }
                                if (csGuestGiven[0].Length > 30)
                                    csGuestGiven[0] = csGuestGiven[0].Substring(0, 30);
                                csGuestSurname[0] = dr[0]["Surname"].ToString();
                                csGuestSurname[0] = req.RemoveSQLInjectionChar(csGuestSurname[0], ref myTime);
                                try
                                {
                                    csGuestNamePrefix[0] = dr[0]["NamePrefix"].ToString();
                                }
                                catch (Exception exc13) { }

                                // PhoneTechType "1" or "5" fills the phone and "3" the fax, and
                                // later rows overwrite earlier ones of the same kind. A row whose
                                // PhoneTechType cannot be read is treated as "1". When this
                                // customer has no Telephone rows, the first row of the highest
                                // Customer_Id supplies the phone.
                                dt5 = cDs.Tables["Telephone"];
                                if (dt5 != null)
                                {
                                    drs = dt5.Select("Customer_Id = " + cst_Id);
                                    if (drs.Length > 0)
                                    {
                                        for (ctrGstCnt3 = 0; ctrGstCnt3 < drs.Length; ctrGstCnt3++)
                                        {
                                            try
                                            {
                                                csPltPhone = drs[ctrGstCnt3]["PhoneTechType"].ToString();
                                                csPltPhone = csPltPhone.Replace("'", "");

                                            }
                                            catch (Exception exx2)
                                            {
                                                csPltPhone = "1";
                                            }
                                            try
                                            {
                                                if (csPltPhone == "1" || csPltPhone == "5")
                                                {
                                                    csGuestPhone[0] = drs[ctrGstCnt3]["PhoneNumber"].ToString();
                                                    csGuestPhone[0] = req.RemoveSQLInjectionChar(csGuestPhone[0], ref myTime);
                                                }
                                            }
                                            catch (Exception exc14) { }

                                            try
                                            {
                                                if (csPltPhone == "3")
                                                {
                                                    csGuestFax[0] = drs[ctrGstCnt3]["PhoneNumber"].ToString();
                                                    csGuestFax[0] = req.RemoveSQLInjectionChar(csGuestFax[0], ref myTime);
                                                }
                                            }
                                            catch (Exception exc15) { }
                                        }


                                    }
                                    else
                                    {
                                        try
                                        {
                                            DataView tempview1 = dt5.DefaultView;
                                            tempview1.Sort = "Customer_Id DESC";
                                            dt5 = tempview1.ToTable();
                                            int phoneCst_Id = Convert.ToInt16(dt5.Rows[0]["Customer_Id"].ToString());
                                            drs = dt5.Select("Customer_Id = " + phoneCst_Id);
                                            csGuestPhone[0] = drs[0]["PhoneNumber"].ToString();
                                            csGuestPhone[0] = req.RemoveSQLInjectionChar(csGuestPhone[0], ref myTime);


                                        }
                                        catch (Exception exc18)
                                        {

                                        }
                                    }
                                }


                                try
                                {

                                    // Address lookup for this customer. When the table is absent
                                    // or has no row for it, the exception is caught and the lookup
                                    // is retried with Customer_Id 1. strAddressID[0] is set only
                                    // when an Address_Id column exists, because it links
                                    // AddressLine and CountryName below.
                                    dt5 = cDs.Tables["Address"];
                                    drs = dt5.Select("Customer_Id = " + cst_Id);
                                    if (dt5.Columns.Contains("Address_Id"))
                                        strAddressID[0] = drs[0]["Address_Id"].ToString();

                                    csGuestCity[0] = drs[0]["CityName"].ToString();
                                    csGuestCity[0] = req.RemoveSQLInjectionChar(csGuestCity[0], ref myTime);
                                    csGuestZip[0] = drs[0]["PostalCode"].ToString();
                                    csGuestZip[0] = req.RemoveSQLInjectionChar(csGuestZip[0], ref myTime);
                                }
                                catch (Exception exc19)
                                {
                                    try
                                    {
                                        cst_Id = 1;
                                        dt5 = cDs.Tables["Address"];
                                        drs = dt5.Select("Customer_Id = " + cst_Id);
                                        if (dt5.Columns.Contains("Address_Id"))
                                            strAddressID[0] = drs[0]["Address_Id"].ToString();

                                        csGuestCity[0] = drs[0]["CityName"].ToString();
                                        csGuestCity[0] = req.RemoveSQLInjectionChar(csGuestCity[0], ref myTime);
                                        csGuestZip[0] = drs[0]["PostalCode"].ToString();
                                        csGuestZip[0] = req.RemoveSQLInjectionChar(csGuestZip[0], ref myTime);
                                    }
                                    catch (Exception exc20)
                                    {

                                    }
                                }

                                try
                                {
                                    // CountryName as an attribute of the Address row. When it
                                    // cannot be read, the CountryName element table is tried
                                    // further down.
                                    csGuestCountry[0] = drs[0]["CountryName"].ToString();
                                    csGuestCountry[0] = req.RemoveSQLInjectionChar(csGuestCountry[0], ref myTime);
                                }
                                catch (Exception exc21)
                                { }

                                try
                                {
                                    dt5 = cDs.Tables["AddressLine"];
                                    if (dt5 != null)
                                    {
                                        // The second column (ItemArray[1]) of each AddressLine row
                                        // for the address is joined with a trailing space,
                                        // skipping values equal to "0". Single quotes and the
                                        // &#39; entity are then removed.
                                        dr2 = dt5.Select("Address_Id=" + strAddressID[0]);
                                        csGuestLine1[0] = "";
                                        for (ctr = 0; ctr < dr2.Length; ctr++)
                                        {
                                            if (dr2[ctr].ItemArray[1].ToString().Trim() != "0")
                                            {
                                                csGuestLine1[0] += dr2[ctr].ItemArray[1].ToString().Trim() + " ";
                                            }
                                        }

                                        if (csGuestLine1[0] != null)
                                        {
                                            csGuestLine1[0] = csGuestLine1[0].Replace("'", "").Replace("&#39;", "");
                                            csGuestLine1[0] = req.RemoveSQLInjectionChar(csGuestLine1[0], ref myTime);
                                        }
                                    }

                                }
                                catch (Exception exc22)
                                { }

                                try
                                {
                                    // Runs only when no country attribute was read; the
                                    // CountryName element text for the address becomes the
                                    // country.
                                    if (csGuestCountry[0] == null)
                                    {
                                        dt5 = cDs.Tables["CountryName"];
                                        if (dt5 != null)
                                        {
                                            drs = dt5.Select("Address_Id=" + strAddressID[0]);
                                        }
                                        csGuestCountry[0] = drs[0]["CountryName_Text"].ToString();
                                        csGuestCountry[0] = req.RemoveSQLInjectionChar(csGuestCountry[0], ref myTime);
                                    }
                                }
                                catch (Exception exc24)
                                { }

                                try
                                {

                                    //To Get First Reservation Guest Info
                                    if (ctrRms == 0)
                                    {
                                        // Card details come from the PaymentCard row with
                                        // GuaranteeAccepted_Id 0, the first that ReadXml numbered,
                                        // and only for the first room. Later rooms send empty card
                                        // fields.
                                        dt5 = cDs.Tables["PaymentCard"];
                                        int countD = 0;
                                        drs = dt5.Select("GuaranteeAccepted_Id = " + countD);

                                        csCardHolder[0] = drs[0]["CardHolderName"].ToString();
                                        csCardHolder[0] = req.RemoveSQLInjectionChar(csCardHolder[0], ref myTime);

                                        csCardName[0] = drs[0]["CardType"].ToString();
                                        csCardCode[0] = drs[0]["CardCode"].ToString();
                                        csCardCode[0] = req.RemoveSQLInjectionChar(csCardCode[0], ref myTime);
                                        csCardNum[0] = drs[0]["CardNumber"].ToString();
                                        csCardNum[0] = req.RemoveSQLInjectionChar(csCardNum[0], ref myTime);
                                        csCardExpiry[0] = drs[0]["ExpireDate"].ToString();
                                        csCardExpiry[0] = req.RemoveSQLInjectionChar(csCardExpiry[0], ref myTime);
                                        // A four-character ExpireDate "abcd" becomes "ab/01/cd":
                                        // the first two characters, a fixed "/01/", then
                                        // characters three and four. A shorter value throws in
                                        // Substring, and the raw value already stored is kept.
                                        if (csCardExpiry[0].Trim() != "")
                                        {
                                            string Strpayexp = "";
                                            Strpayexp = csCardExpiry[0].Substring(2, 2);
                                            csCardExpiry[0] = csCardExpiry[0].Substring(0, 2) + "/01/" + Strpayexp;
                                        }
                                    }
                                    else
                                    {
                                        csCardHolder[0] = "";
                                        csCardName[0] = "";
                                        csCardCode[0] = "";
                                        csCardNum[0] = "";
                                        csCardExpiry[0] = "";
                                    }
                                }
                                catch (Exception exc25)
                                { }
                            }
                            else if (csGuestNamePrefix[4] == "3")
                            {
                                // Company profile. othid[1] takes the ID of the first UniqueID row
                                // with Type "4", and the contact details fill index 1 of the
                                // arrays, which later go into crComp. Quotes are stripped with
                                // Replace, while the name prefix goes through
                                // RemoveSQLInjectionChar.
                                dr1 = dtb.Select("Type = '4'");
                                if (dr1.Length != 0) othid[1] = dr1[0]["ID"].ToString();
                                dt5 = cDs.Tables["Customer"]; if (dt5 == null) return false;
                                drs = dt5.Select("Profile_Id = " + xxPrf_Id); if (drs.Length == 0) return false;
                                int cst_Id1 = Convert.ToInt16(drs[0]["Customer_Id"]);
                                try
                                {
                                    csGuestEmail[1] = drs[0]["Email"].ToString();
                                    csGuestEmail[1] = csGuestEmail[1].Replace("'", "");
                                    csGuestGender[1] = drs[0]["Gender"].ToString();
                                }
                                catch (Exception exc10) { }
                                dt5 = cDs.Tables["PersonName"]; if (dt5 == null) return false;
                                drs = dt5.Select("Customer_Id = " + cst_Id1); if (drs.Length == 0) return false;
                                csGuestGiven[1] = drs[0]["GivenName"].ToString();
                                csGuestGiven[1] = csGuestGiven[1].Replace("'", "");
                                csGuestSurname[1] = drs[0]["SurName"].ToString();
                                csGuestSurname[1] = csGuestSurname[1].Replace("'", "");

                                csGuestNamePrefix[1] = drs[0]["NamePrefix"].ToString();
                                csGuestNamePrefix[1] = req.RemoveSQLInjectionChar(csGuestNamePrefix[1], ref myTime);

                                try
                                {
                                    dt5 = cDs.Tables["Telephone"];
                                    // Only PhoneTechType "1" (phone) and "3" (fax) are taken here;
                                    // a missing Telephone table is swallowed.
                                    drs = dt5.Select("Customer_Id = " + cst_Id1);
                                    for (ctr = 0; ctr < drs.Length; ctr++)
                                    {
                                        csPltPhone = drs[ctr]["PhoneTechType"].ToString();
                                        if (csPltPhone == "1")
                                        {
                                            csGuestPhone[1] = drs[ctr]["PhoneNumber"].ToString();
                                            csGuestPhone[1] = csGuestPhone[1].Replace("'", "");
                                        }
                                        if (csPltPhone == "3")
                                        {
                                            csGuestFax[1] = drs[ctr]["PhoneNumber"].ToString();
                                            csGuestFax[1] = csGuestFax[1].Replace("'", "");
                                        }

                                    }
                                }
                                catch (Exception exc11) { }

                                try
                                {
                                    dt5 = cDs.Tables["Address"];
                                    drs = dt5.Select("Customer_Id = " + cst_Id1);
                                    // City and postal code of the company's first Address row. The
                                    // Address_Id, when present, links AddressLine and CountryName.
                                    if (dt5.Columns.Contains("Address_Id"))
                                        strAddressID[1] = drs[0]["Address_Id"].ToString();

                                    csGuestCity[1] = drs[0]["CityName"].ToString();
                                    csGuestCity[1] = csGuestCity[1].Replace("'", "");
                                    csGuestZip[1] = drs[0]["PostalCode"].ToString();
                                    csGuestZip[1] = csGuestZip[1].Replace("'", "");
                                }
                                catch (Exception exc12) { }
                                try
                                {
                                    csGuestState[1] = drs[0]["StateProv"].ToString();
                                    csGuestState[1] = csGuestState[1].Replace("'", "");
                                }
                                catch (Exception exc13) { }
                                try
                                {
                                    // An AddressLine attribute on the Address row is used
                                    // directly. Otherwise the AddressLine element rows for the
                                    // address are joined from their first column.
                                    if (dt5.Columns.Contains("AddressLine"))
                                    {
                                        csGuestLine1[1] = drs[0]["AddressLine"].ToString();
                                        csGuestLine1[1] = csGuestLine1[1].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        dt5 = cDs.Tables["AddressLine"];
                                        if (dt5 != null)
                                        {
                                            dr2 = dt5.Select("Address_Id=" + strAddressID[1]);
                                            if (dr2.Length != 0)
                                            {
                                                csGuestLine1[1] = "";
                                                for (ctr = 0; ctr < dr2.Length; ctr++)
                                                {
                                                    csGuestLine1[1] += dr2[ctr].ItemArray[0].ToString().Trim() + " ";
                                                }
                                                csGuestLine1[1] = csGuestLine1[1].Replace("'", "").Replace("&#39;", "");
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc14) { }
                                try
                                {
                                    // Country text of the company address from the CountryName
                                    // element table.
                                    dt5 = cDs.Tables["CountryName"];
                                    if (dt5 != null)
                                    {
                                        drs = dt5.Select("Address_Id=" + strAddressID[1]);
                                    }
                                    csGuestCountry[1] = drs[0]["CountryName_Text"].ToString();
                                    csGuestCountry[1] = csGuestCountry[1].Replace("'", "");
                                }
                                catch (Exception exc15) { }
                            }
                            else if (csGuestNamePrefix[4] == "4")
                            {
                                // Travel agent profile. It makes the same reads as the company
                                // branch into index 2, with othid[2] also taken from the first
                                // UniqueID row of Type "4"; the values later go into crTrv.
                                dr1 = dtb.Select("Type = '4'");
                                if (dr1.Length != 0) othid[2] = dr1[0]["ID"].ToString();
                                dt5 = cDs.Tables["Customer"]; if (dt5 == null) return false;
                                drs = dt5.Select("Profile_Id = " + xxPrf_Id); if (drs.Length == 0) return false;
                                int cst_Id1 = Convert.ToInt16(drs[0]["Customer_Id"]);
                                try
                                {
                                    csGuestEmail[2] = drs[0]["Email"].ToString();
                                    csGuestEmail[2] = csGuestEmail[2].Replace("'", "");
                                    csGuestGender[2] = drs[0]["Gender"].ToString();
                                }
                                catch (Exception exc12) { }
                                dt5 = cDs.Tables["PersonName"]; if (dt5 == null) return false;
                                drs = dt5.Select("Customer_Id = " + cst_Id1); if (drs.Length == 0) return false;
                                csGuestGiven[2] = drs[0]["GivenName"].ToString();
                                csGuestGiven[2] = csGuestGiven[2].Replace("'", "");
                                csGuestSurname[2] = drs[0]["SurName"].ToString();
                                csGuestSurname[2] = csGuestSurname[2].Replace("'", "");
                                // The travel agent's name prefix is stored without passing through
                                // RemoveSQLInjectionChar.
                                csGuestNamePrefix[2] = drs[0]["NamePrefix"].ToString();
                                try
                                {
                                    dt5 = cDs.Tables["Telephone"];
                                    drs = dt5.Select("Customer_Id = " + cst_Id1);
                                    for (ctr = 0; ctr < drs.Length; ctr++)
                                    {
                                        csPltPhone = drs[ctr]["PhoneTechType"].ToString();
                                        if (csPltPhone == "1")
                                        {
                                            csGuestPhone[2] = drs[ctr]["PhoneNumber"].ToString();
                                            csGuestPhone[2] = csGuestPhone[2].Replace("'", "");
                                        }
                                        if (csPltPhone == "3")
                                        {
                                            csGuestFax[2] = drs[ctr]["PhoneNumber"].ToString();
                                            csGuestFax[2] = csGuestFax[2].Replace("'", "");
                                        }
                                    }
                                }
                                catch (Exception exc13) { }
                                try
                                {
                                    dt5 = cDs.Tables["Address"];
                                    drs = dt5.Select("Customer_Id = " + cst_Id1);
                                    if (dt5.Columns.Contains("Address_Id"))
                                        strAddressID[2] = drs[0]["Address_Id"].ToString();

                                    csGuestCity[2] = drs[0]["CityName"].ToString();
                                    csGuestCity[2] = csGuestCity[2].Replace("'", "");
                                    csGuestZip[2] = drs[0]["PostalCode"].ToString();
                                    csGuestZip[2] = csGuestZip[2].Replace("'", "");
                                }
                                catch (Exception exc14) { }
                                try
                                {
                                    csGuestState[2] = drs[0]["StateProv"].ToString();
                                    csGuestState[2] = csGuestState[2].Replace("'", "");
                                }
                                catch (Exception exc15) { }
                                try
                                {
                                    csGuestCountry[2] = drs[0]["CountryName"].ToString();
                                    csGuestCountry[2] = csGuestCountry[2].Replace("'", "");
                                }
                                catch (Exception exc16) { }
                                try
                                {
                                    if (dt5.Columns.Contains("AddressLine"))
                                    {
                                        csGuestLine1[2] = drs[0]["AddressLine"].ToString();
                                        csGuestLine1[2] = csGuestLine1[2].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        dt5 = cDs.Tables["AddressLine"];
                                        if (dt5 != null)
                                        {
                                            dr2 = dt5.Select("Address_Id=" + strAddressID[2]);
                                            csGuestLine1[2] = "";
                                            for (ctr = 0; ctr < dr2.Length; ctr++)
                                            {
                                                csGuestLine1[2] += dr2[ctr].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            csGuestLine1[2] = csGuestLine1[2].Replace("'", "").Replace("&#39;", "");
                                        }
                                    }
                                }
                                catch (Exception exc17) { }
                            }

                        }//Guest
                        //Reservation Guest Info
                        if (ctrRms == 0)
                        {
                            // For the first room only, the booker is read from the Profiles under
                            // ResGlobalInfo. Profiles_Id is used as the ProfileInfo_Id to reach
                            // Profile and Customer, which lines up when each Profiles holds one
                            // ProfileInfo. Any missing table or row ends the name block through
                            // its catch, and the index 3 values stay as they were.
                            int CustId = 0;
                            dt5 = cDs.Tables["ResGlobalInfo"]; if (dt5 == null) return false;
                            drs = dt5.Select("HotelReservation_Id = " + resId);
                            if (drs.Length == 0) { return false; }
                            int ResInfo_Id = Convert.ToInt16(drs[0]["ResGlobalInfo_Id"]);

                            try
                            {
                                int ProId = 0;
                                int ProIdkey = 0;
                                dt5 = cDs.Tables["Profiles"];
                                drs = dt5.Select("ResGlobalInfo_Id = " + ResInfo_Id);
                                ProId = Convert.ToInt16(drs[0]["Profiles_Id"]);

                                dt5 = cDs.Tables["Profile"];
                                drs = dt5.Select("ProfileInfo_Id = " + ProId);
                                ProIdkey = Convert.ToInt16(drs[0]["Profile_Id"]);

                                dt5 = cDs.Tables["Customer"];
                                drs = dt5.Select("Profile_Id = " + ProIdkey);
                                CustId = Convert.ToInt16(drs[0]["Customer_Id"]);

                                dt5 = cDs.Tables["Customer"];
                                drs = dt5.Select("Customer_Id = " + CustId);

                                try
                                {
                                    csGuestEmail[3] = drs[0]["Email"].ToString();
                                    csGuestEmail[3] = csGuestEmail[3].Replace("'", "");
                                }
                                catch (Exception exc12) { }

                                dt5 = cDs.Tables["PersonName"];
                                drs = dt5.Select("Customer_Id = " + CustId);
                                csGuestGiven[3] = drs[0]["GivenName"].ToString();

                                // MiddleName handling matches the guest: a non-empty value is
                                // appended and the result cut to 30 characters.
                                try { log_clspos_module = drs[0]["MiddleName"].ToString(); }
                                catch (Exception exc12) { }
                                if (log_clspos_module != "")

                                {
                                    csGuestGiven[3] = csGuestGiven[3] + " " + log_clspos_module;
                                    if (csGuestGiven[3].Length > 30)
                                        csGuestGiven[3] = csGuestGiven[3].Substring(0, 30);
                                    csGuestGiven[3] = csGuestGiven[3].Replace("'", "");
                                    log_clspos_module = "";
                                }
                                else
                                    csGuestGiven[3] = csGuestGiven[3].Replace("'", "");
                                csGuestGiven[3] = csGuestGiven[3].Replace("'", "");
                                csGuestSurname[3] = drs[0]["SurName"].ToString();
                                csGuestSurname[3] = csGuestSurname[3].Replace("'", "");
                                try
                                {
                                    csGuestNamePrefix[3] = drs[0]["NamePrefix"].ToString();
                                }
                                catch (Exception exc13) { }

                            }
                            catch (Exception exc16)
                            {
                            }
                            // Phone or fax for the booker is chosen by csPltPhone as left by the
                            // last Telephone row read for the guest, and the booker's first
                            // Telephone row supplies the number.
                            try
                            {
                                dt5 = cDs.Tables["Telephone"];
                                drs = dt5.Select("Customer_Id = " + CustId);
                                if (csPltPhone == "1" || csPltPhone == "5")
                                {
                                    csGuestPhone[3] = drs[0]["PhoneNumber"].ToString();
                                    csGuestPhone[3] = csGuestPhone[3].Replace("'", "");
                                }
                                if (csPltPhone == "3")
                                {
                                    csGuestFax[3] = drs[0]["PhoneNumber"].ToString();
                                    csGuestFax[3] = csGuestFax[3].Replace("'", "");
                                }
                            }
                            catch (Exception exc17)
                            { }

                            try
                            {
                                dt5 = cDs.Tables["Address"];
                                // Booker address fields come from the first Address row whose
                                // Customer_Id equals the booker's customer id.
                                drs = dt5.Select("Customer_Id = " + CustId);

                                if (dt5.Columns.Contains("Address_Id"))
                                {
                                    strAddressID[3] = drs[0]["Address_Id"].ToString();
                                    strAddressID[3] = strAddressID[3].Replace("'", "");
                                }

                                csGuestCity[3] = drs[0]["CityName"].ToString();
                                csGuestCity[3] = csGuestCity[3].Replace("'", "");
                                csGuestZip[3] = drs[0]["PostalCode"].ToString();
                                csGuestZip[3] = csGuestZip[3].Replace("'", "");
                            }
                            catch (Exception exc19)
                            { }
                            try
                            {
                                csGuestCountry[3] = drs[0]["CountryName"].ToString();
                                csGuestCountry[3] = csGuestCountry[3].Replace("'", "");
                            }
                            catch (Exception exc18)
                            { }
                            try
                            {
                                // As for the company, an AddressLine attribute is used when
                                // present; otherwise AddressLine element rows are joined from
                                // their second column, skipping "0".
                                if (dt5.Columns.Contains("AddressLine"))
                                {
                                    csGuestLine1[3] = drs[0]["AddressLine"].ToString();
                                    csGuestLine1[3] = csGuestLine1[3].Replace("'", "").Replace("&#39;", "");
                                }
                                else
                                {
                                    dt5 = cDs.Tables["AddressLine"];
                                    if (dt5 != null)
                                    {
                                        csGuestLine1[3] = "";
                                        dr2 = dt5.Select("Address_Id=" + CustId);
                                        for (ctr = 0; ctr < dr2.Length; ctr++)
                                        {
                                            if (dr2[ctr].ItemArray[1].ToString().Trim() != "0")
                                            {
                                                csGuestLine1[3] += dr2[ctr].ItemArray[1].ToString().Trim() + " ";
                                            }
                                        }
                                        if (csGuestLine1[3] != null)
                                            csGuestLine1[3] = csGuestLine1[3].Replace("'", "").Replace("&#39;", "");
                                    }
                                }
                            }
                            catch (Exception exc20)
                            { }
                        }//Reservation Guest Info

                        int iCommentsId = 0;
                        int iCommentId = 0;
                        try
                        {
                            // Two texts are built for each room. remarks is the first Comment text
                            // of the Comments linked to this RoomStay and goes to crGstSpReq.
                            // resInst joins every Comment under the ResGlobalInfo's Comments with
                            // ";" and goes to crResInst. A missing Comment table or row under a
                            // matched Comments returns false.
                            dta = cDs.Tables["Comments"];
                            remarks = "";
                            resInst = "";
                            if (dta != null)
                            {
                                try
                                {
                                    if (dta != null)
                                        drs = dta.Select("RoomStay_Id = " + iRoomStay_Id);
                                    if (drs.Length != 0)
                                    {
                                        iCommentsId = Convert.ToInt16(drs[0]["Comments_Id"]);
                                        dt5 = cDs.Tables["Comment"]; if (dt5 == null) return false;
                                        drs = dt5.Select("Comments_Id = " + iCommentsId); if (drs.Length == 0) return false;
                                        // RemoveSQLInjectionCharAll is used for comment text,
                                        // while the other fields use RemoveSQLInjectionChar.
                                        remarks = drs[0]["Text"].ToString();
                                        remarks = req.RemoveSQLInjectionCharAll(remarks, ref myTime);

                                        if (_webReflNo != "" && _webReflNo != null)
                                        {
                                            _webReflNo = _webReflNo.Replace("'", "");
                                            remarks = remarks + ";" + _webReflNo;
                                        }
                                        try
                                        {
                                            if (drs[0]["CreateDateTime"] != null)
                                                dtmCreateTime = Convert.ToDateTime(drs[0]["CreateDateTime"]);
                                        }
                                        catch (Exception exc9) { }
                                    }
                                }
                                catch (Exception exc14) { }
                                #region this is non master filter
                                ///to filter the with latest comment 

                                if (dta != null)
                                    drs = dta.Select("resglobalinfo_id = " + resInfoId);
                                // resInst is rebuilt for every room from the same
                                // reservation-level comments, so each room's booking carries the
                                // same instructions.
                                if (drs.Length != 0)
                                {
                                    iCommentsId = Convert.ToInt16(drs[0]["Comments_Id"]);
                                    dt5 = cDs.Tables["Comment"]; if (dt5 == null) return false;
                                    drs = dt5.Select("Comments_Id = " + iCommentsId); if (drs.Length == 0) return false;
                                    for (ctr = 0; ctr < drs.Length; ctr++)
                                    {
                                        if (ctr > 0) resInst += ";";
                                        resInst += drs[ctr]["Text"].ToString().Replace("&#39;", "");
                                    }
                                    if (resInst != null)
                                        resInst = req.RemoveSQLInjectionCharAll(resInst, ref myTime);
                                    iCommentId = Convert.ToInt16(drs[0]["Comment_Id"]);
                                }
                                #endregion
                            }

                        }
                        catch (Exception exc)
                        { }
                        //RatePlan
                        dt5 = cDs.Tables["RatePlan"];
                        // RatePlan rows are selected with RatePlans_Id equal to the RoomStay id,
                        // which lines up when each RoomStay holds one RatePlans element. The
                        // RatePlanCode becomes the rate code sent as crIHRateCode.
                        if (dt5 == null) return false;
                        drs = dt5.Select("RatePlans_Id = " + iRoomStay_Id);
                        if (drs.Length == 0) { crError = "Element Missing - RatePlan"; return false; }
                        trfId = drs[0]["RatePlanCode"].ToString().Trim();
                        trfId = req.RemoveSQLInjectionChar(trfId, ref myTime);

                        try
                        {
                            // Additional detail text for this room, cut to its first 300
                            // characters. A missing table or row is ignored, and xarr keeps its
                            // value from the previous room.
                            dt5 = cDs.Tables["DetailDescription"];
                            if (dt5 != null)
                            {
                                drs = dt5.Select("AdditionalDetail_Id = " + iRoomStay_Id);
                                xarr = drs[0]["Text"].ToString().Trim();
                                if (xarr.Length > 300)
                                {
                                    xarr = xarr.Substring(0, 300);
                                }
                            }
                        }
                        catch (Exception exc15) { }

                        dt5 = cDs.Tables["RoomTypes"]; if (dt5 == null) return false;
                        drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id); if (drs.Length == 0) { crError = "Element Missing - RoomTypes"; return false; }
                        int otIn_Id = Convert.ToInt16(drs[0]["RoomTypes_Id"]);
                        #region to handles Group Output
                        // Runs once per reservation with more than one room stay, while the lookup
                        // table is still empty. It records arrival, departure and room type code
                        // for each room, pairing the rm-th RoomStay with the rm-th RoomTypes row
                        // and that RoomStay's TimeSpan.
                        if (ctrRms2 > 1 && dtDateRoomTy.Rows.Count == 0)
                        {
                            DataTable RoomStayStayTbl = cDs.Tables["RoomStay"];
                            DataTable TimeSpanTbl = cDs.Tables["TimeSpan"];
                            DataTable RoomTypesTbl = cDs.Tables["RoomType"];

                            for (int rm = 0; rm < RoomStayStayTbl.Rows.Count; rm++)
                            {
                                var rd = TimeSpanTbl.Select("RoomStay_Id=" + RoomStayStayTbl.Rows[rm]["RoomStay_Id"].ToString().Trim());
                                if (rd.Length > 0)
                                {
                                    var rt = RoomTypesTbl.Select("RoomTypes_Id=" + dt5.Rows[rm]["RoomTypes_Id"].ToString().Trim());
                                    if (rt.Length > 0)
                                    {
                                        var drr = dtDateRoomTy.NewRow();
                                        // ToShortDateString drops the time and uses the current
                                        // culture's format. The match below formats this room's
                                        // dates the same way, so both sides compare as date-only
                                        // strings.
                                        drr["ArrivalDt"] = Convert.ToDateTime(rd[0]["Start"].ToString()).ToShortDateString();
                                        drr["DepartDt"] = Convert.ToDateTime(rd[0]["End"].ToString()).ToShortDateString();
                                        drr["RoomTyId"] = rt[0]["RoomTypeCode"].ToString();
                                        dtDateRoomTy.Rows.Add(drr);
                                    }
                                }
                            }
                        }
                        #endregion

                        dt5 = cDs.Tables["RoomType"]; if (dt5 == null) return false;
                        drs = dt5.Select("RoomTypes_Id = " + otIn_Id); if (drs.Length == 0) { crError = "Element Missing - RoomType"; return false; }
                        io_Id = drs[0]["RoomTypeCode"].ToString();

                        #region To update Amd_Ind if room Count is Change in HotelReservation Amendment
                        if (dtDateRoomTy.Rows.Count != 0)
                        {
                            // Counts the rooms sharing this room's dates and type. For example,
                            // with three rooms of types X, X and Y on the same dates: room 0 gets
                            // ctrRms2 2 and isGrpOutput true, room 1 gets 2 and false, room 2 gets
                            // 1 and true. When all three rooms match, ctrRms2 stays at the total.
                            dr1 = dtDateRoomTy.Select("ArrivalDt='" + ctrfDtArr.ToShortDateString()
                               + "' AND DepartDt='" + ctrfDtDept.ToShortDateString() + "' and RoomTyId='" + EscapeFilterValue(io_Id) + "'");
                            if (dr1.Length != ctrRms3)
                            {
                                ctrRms2 = dr1.Length;
                            }
                            // dr1[0] needs at least one matching row; with none, the indexer
                            // throws into the outer catch and the method returns false.
                            if (curr_ArrivalDt != dr1[0]["ArrivalDt"].ToString().Trim() ||
                                curr_DepartDt != dr1[0]["DepartDt"].ToString().Trim() ||
                                curr_RoomTyId != dr1[0]["RoomTyId"].ToString().Trim())
                            {
                                curr_ArrivalDt = dr1[0]["ArrivalDt"].ToString().Trim();
                                curr_DepartDt = dr1[0]["DepartDt"].ToString().Trim();
                                curr_RoomTyId = dr1[0]["RoomTyId"].ToString().Trim();
                                // isGrpOutput is true only when this room's date and type
                                // combination differs from the previous room's, and the
                                // combination is then remembered.
                                isGrpOutput = true;
                            }
                            else
                            {
                                isGrpOutput = false;
                            }
                        }
                        #endregion

                        dt5 = cDs.Tables["RoomRates"]; if (dt5 == null) return false;
                        drs = dt5.Select("RoomStay_Id = " + iRoomStay_Id); if (drs.Length == 0) { crError = "Element Missing - RoomRates"; return false; }
                        int roomRelId = Convert.ToInt16(drs[0]["RoomRates_Id"]);
                        dt5 = cDs.Tables["RoomRate"]; if (dt5 == null) return false;
                        drs = dt5.Select("RoomRates_Id = " + roomRelId); if (drs.Length == 0) { crError = "Element Missing - RoomRate"; return false; }
                        // A missing or non-numeric NumberOfUnits counts as one room.
                        try
                        {
                            noroom = Convert.ToInt16(drs[0]["NumberOfUnits"]);
                        }
                        catch
                        {
                            noroom = 1;
                        }
                        cObjBook = new clsBookingDEDGE();
                        cObjBook.crConString = crConString;
                        cObjBook.crCompanyID = crCompanyID;
                        // taxInclInd "1" makes the nightly and deposit amounts prefer
                        // AmountAfterTax; any other value prefers AmountBeforeTax.
                        string taxInclInd = cObjBook.crGetTaxInclId(strGdsCode, iHotelCode, myConn);
                        // crUId is overwritten several times in this body. The value from the last
                        // call before UpdateGDSDataTrans is the one passed there.
                        crUId = cObjBook.crGetGDSUserRmRtTran(cwebSourceCode, iHotelCode, io_Id, trfId, strGdsCode, myConn);

                        DateTime myDtStartTime = DateTime.Now;
                        // The body runs once, for the first RoomRate row of this room stay. It
                        // checks that this row has Rates and Rate rows, and then expands every
                        // RoomRate under the room's RoomRates into nights.
                        for (ctr = 0; ctr < 1; ctr++)
                        {

                            int roomRelId_Id = Convert.ToInt16(drs[ctr]["RoomRate_Id"]);
                            dt5 = cDs.Tables["Rates"]; if (dt5 == null) return false;
                            dr = dt5.Select("RoomRate_Id = " + roomRelId_Id); if (dr.Length == 0)
                            {
                                crError = "Element Missing - Rates";
                                return false;
                            }
                            int xxRts_Id = Convert.ToInt16(dr[0]["Rates_Id"]);
                            dt5 = cDs.Tables["Rate"]; if (dt5 == null) return false;
                            dr = dt5.Select("Rates_Id = " + xxRts_Id); if (dr.Length == 0)
                            {
                                crError = "Element Missing - Rate";
                                return false;
                            }
                            // These arrays are first sized from the Rate rows of the first
                            // RoomRate and are reallocated below to the number of expanded nights.
                            ctrfDtArr1 = new DateTime[dr.Length];
                            ctrfDtDept1 = new DateTime[dr.Length];
                            rateType = new string[dr.Length];
                            totalUnitsAry = new int[dr.Length];
                            totTrfAry = new decimal[dr.Length];
                            int ctrlp;
                            int ctr1 = 1;
                            string ctrpg = "";
                            DateTime dtmEffDate = new DateTime();
                            DateTime dtmExpDate = new DateTime();
                            DataTable dt_temp = new DataTable();
                            dt_temp.Columns.Add("ArriveDt", System.Type.GetType("System.DateTime"));
                            dt_temp.Columns.Add("DepartDt", System.Type.GetType("System.DateTime"));
                            dt_temp.Columns.Add("NoUnits");
                            dt_temp.Columns.Add("BeforeTrfAmt");
                            dt_temp.Columns.Add("AfterTrfAmt");
                            dt_temp.Columns.Add("RoomTyId");
                            dt_temp.Columns.Add("RateTyId");
                            dt5 = cDs.Tables["RoomRate"];
                            // The filter stays set on the RoomRate table's DefaultView after this.
                            // DataTable.Select calls elsewhere are not affected by it.
                            DataView temp_view1 = dt5.DefaultView;
                            // This view holds all RoomRate rows under the RoomRates of the current
                            // room stay.
                            temp_view1.RowFilter = "RoomRates_Id = " + roomRelId;
                            dt5 = temp_view1.ToTable();
                            // Each RoomRate's Rate rows are found with Rates_Id equal to its
                            // RoomRate_Id, which lines up when each RoomRate holds one Rates
                            // element. A Rate from day d to day d+3 adds rows for d, d+1 and d+2,
                            // each departing the next day, all with that Rate's first Total
                            // amounts. Equal Effective and Expire dates add nothing.
                            for (ctrlp = 0; ctrlp < dt5.Rows.Count; ctrlp++)
                            {
                                string ctrlp1 = dt5.Rows[ctrlp]["RoomRate_Id"].ToString().Trim();
                                int ctrlp2 = Convert.ToInt32(ctrlp1);

                                DataTable dt_temp2 = cDs.Tables["Rate"];
                                DataView temp_view2 = dt_temp2.DefaultView;
                                temp_view2.RowFilter = "Rates_Id = " + ctrlp1;
                                dt_temp2 = temp_view2.ToTable();
                                for (int ctrlp3 = 0; ctrlp3 < dt_temp2.Rows.Count; ctrlp3++)
                                {
                                    string ctrlp4 = dt_temp2.Rows[ctrlp3]["Rate_Id"].ToString();
                                    int ctrlp5 = Convert.ToInt32(ctrlp4);
                                    DateTime dtmEffDate2 = new DateTime();
                                    DateTime dtmExpDate2 = new DateTime();

                                    dtmEffDate2 = Convert.ToDateTime(dt_temp2.Rows[ctrlp3]["EffectiveDate"].ToString().Trim());
                                    dtmExpDate2 = Convert.ToDateTime(dt_temp2.Rows[ctrlp3]["ExpireDate"].ToString().Trim());
                                    System.TimeSpan diffResult = (dtmExpDate2.Subtract(dtmEffDate2));

                                    //Get Base Rate from Total Node
                                    DataTable dt_TariffRate = new DataTable();
                                    // Totals linked to this Rate. Only the first row's amounts are
                                    // used for all of its nights.
                                    DataTable dtr = cDs.Tables["Total"];
                                    DataView tempview = dtr.DefaultView;
                                    tempview.RowFilter = "Rate_Id=" + ctrlp4;
                                    dtr = tempview.ToTable();

                                    for (int i2 = 0; i2 < diffResult.Days; i2++)
                                    {
                                        var dr11 = dt_temp.NewRow();
                                        dr11["ArriveDt"] = dtmEffDate2;
                                        dr11["DepartDt"] = dtmEffDate2.AddDays(1);
                                        dr11["NoUnits"] = dt5.Rows[ctrlp]["NumberOfUnits"].ToString().Trim();
                                        try
                                        {
                                            // When there is no Total row or no amount column, "0"
                                            // is stored for that amount.
                                            dr11["BeforeTrfAmt"] = dtr.Rows[0]["AmountBeforeTax"].ToString().Trim();
                                        }
                                        catch (Exception exc)
                                        {
                                            dr11["BeforeTrfAmt"] = "0";
                                        }
                                        try
                                        {
                                            dr11["AfterTrfAmt"] = dtr.Rows[0]["AmountAfterTax"].ToString().Trim();
                                        }
                                        catch (Exception exc)
                                        {
                                            dr11["AfterTrfAmt"] = "0";
                                        }
                                        // Each night keeps the room type and rate plan codes of
                                        // the RoomRate it came from, so one room stay can mix
                                        // codes across nights.
                                        dr11["RoomTyId"] = dt5.Rows[ctrlp]["RoomTypeCode"].ToString().Trim();
                                        dr11["RateTyId"] = dt5.Rows[ctrlp]["RatePlanCode"].ToString().Trim();


                                        dt_temp.Rows.Add(dr11);
                                        dtmEffDate2 = dtmEffDate2.AddDays(1);
                                    }

                                }
                            }
                            // ctr1 now counts every expanded night across the room's RoomRate
                            // rows, and the per-night arrays are rebuilt to that length.
                            ctr1 = dt_temp.Rows.Count;

                            ctrfDtArr1 = new DateTime[ctr1];
                            ctrfDtDept1 = new DateTime[ctr1];
                            totTrfAry = new decimal[ctr1];
                            rateType = new string[ctr1];
                            roomTypeAry = new string[ctr1];

                            DataTable dt_temp3 = new DataTable();
                            dt_temp3 = cDs.Tables["RoomRate"];

                            DataRow[] xarr1 = dt_temp3.Select("RoomRates_Id = " + ctrRms);

                            // Chooses each night's amount. With taxInclInd "1" it takes
                            // AmountAfterTax unless it is zero, else AmountBeforeTax; otherwise
                            // AmountBeforeTax unless it is zero, else AmountAfterTax. Before 100
                            // and after 112 give 112 with tax included and 100 without. A value
                            // that does not parse falls back to the other amount, and when both
                            // fail the night stays 0.
                            for (int ctrlp3 = 0; ctrlp3 < dt_temp.Rows.Count; ctrlp3++)
                            {
                                ctrfDtArr1[ctrlp3] = Convert.ToDateTime(dt_temp.Rows[ctrlp3]["ArriveDt"].ToString());
                                myDtStartTime = Convert.ToDateTime(dt_temp.Rows[ctrlp3]["DepartDt"].ToString());
                                if (taxInclInd == "1")
                                {
                                    try
                                    {
                                        if (Convert.ToDecimal(dt_temp.Rows[ctrlp3]["AfterTrfAmt"].ToString()) == 0)
                                        {
                                            totTrfAry[ctrlp3] = Convert.ToDecimal(dt_temp.Rows[ctrlp3]["BeforeTrfAmt"].ToString());
                                        }
                                        else
                                        {
                                            totTrfAry[ctrlp3] = Convert.ToDecimal(dt_temp.Rows[ctrlp3]["AfterTrfAmt"].ToString());
                                        }
                                    }
                                    catch (Exception exc17)
                                    {
                                        try
                                        {
                                            totTrfAry[ctrlp3] = Convert.ToDecimal(dt_temp.Rows[ctrlp3]["BeforeTrfAmt"].ToString());
                                        }
                                        catch (Exception exc18)
                                        {

                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (Convert.ToDecimal(dt_temp.Rows[ctrlp3]["BeforeTrfAmt"].ToString()) == 0)
                                        {
                                            totTrfAry[ctrlp3] = Convert.ToDecimal(dt_temp.Rows[ctrlp3]["AfterTrfAmt"].ToString());
                                        }
                                        else
                                        {
                                            totTrfAry[ctrlp3] = Convert.ToDecimal(dt_temp.Rows[ctrlp3]["BeforeTrfAmt"].ToString());
                                        }
                                    }
                                    catch (Exception exc20)
                                    {
                                        try
                                        {
                                            totTrfAry[ctrlp3] = Convert.ToDecimal(dt_temp.Rows[ctrlp3]["AfterTrfAmt"].ToString());
                                        }
                                        catch (Exception exc21)
                                        {

                                        }
                                    }
                                }
                                rateType[ctrlp3] = dt_temp.Rows[ctrlp3]["RateTyId"].ToString();
                                roomTypeAry[ctrlp3] = dt_temp.Rows[ctrlp3]["RoomTyId"].ToString();

                                myCntr = myCntr + 1;
                            }

                            ctr1 = 0;
                            ctrpg = "";
                            // The deposit is computed on the first room only. It is the first
                            // AmountPercent row's Amount when that can be read; an empty Amount
                            // leaves 0. Otherwise Percent is applied to the summed room totals:
                            // Percent 10 with totals 100 and 200 gives 300 × 10 / 100 = 30.
                            // PreviousDepositAmt is then added.
                            if (ctrRms == 0)
                            {
                                try
                                {

                                    string uShrpcrkey = "";
                                    decimal uShrate = 0;
                                    decimal txtAmt = 0;
                                    DataTable resGuestTbl = new DataTable();
                                    dt5 = cDs.Tables["AmountPercent"];
                                    if (dt5 != null)
                                    {
                                        try
                                        {
                                            uShrpcrkey = dt5.Rows[0]["Amount"].ToString().Trim();
                                            if (uShrpcrkey != "")
                                            {
                                                totAmt = Convert.ToDecimal(uShrpcrkey);
                                            }
                                        }
                                        catch (Exception exc13)
                                        {
                                            try
                                            {
                                                uShrate = Convert.ToDecimal(dt5.Rows[0]["Percent"].ToString().Trim());
                                                if (uShrate > 0)
                                                {
                                                    dt5 = cDs.Tables["RoomStay"];
                                                    resGuestTbl = cDs.Tables["Total"];
                                                    // Totals are taken by RoomStay_Id 0 up to the room
                                                    // count, using AmountAfterTax first when taxInclInd
                                                    // is "1", and AmountBeforeTax only when reading the
                                                    // first choice throws. A room without a Total row
                                                    // throws into the empty catch, and the deposit stays
                                                    // at its earlier value.
                                                    for (int ctr3 = 0; ctr3 < dt5.Rows.Count; ctr3++)
                                                    {
                                                        drs = resGuestTbl.Select("RoomStay_Id=" + ctr3);
                                                        if (taxInclInd == "1")
                                                        {
                                                            try
                                                            {
                                                                txtAmt = txtAmt + Convert.ToDecimal(drs[0]["AmountAfterTax"].ToString());
                                                            }
                                                            catch (Exception exc22)
                                                            {
                                                                txtAmt = txtAmt + Convert.ToDecimal(drs[0]["AmountBeforeTax"].ToString());
                                                            }
                                                        }
                                                        else
                                                        {
                                                            try
                                                            {
                                                                txtAmt = txtAmt + Convert.ToDecimal(drs[0]["AmountBeforeTax"].ToString());
                                                            }
                                                            catch (Exception exc23)
                                                            {
                                                                txtAmt = txtAmt + Convert.ToDecimal(drs[0]["AmountAfterTax"].ToString());
                                                            }
                                                        }
                                                    }
                                                    totAmt = (txtAmt * (uShrate / 100 ));
                                                }
                                            }
                                            catch (Exception exc24) { }
                                        }
                                    }
                                    totAmt = totAmt +PreviousDepositAmt;
                                }
                                catch (Exception exc37)
                                {

                                }
                            }
                            totTrf = 0;
                            _totTrf = 0;
                            DataTable dtTrfrec;
                            dtTrfrec = new DataTable();



                            dtTrfrec.Columns.Add("ArriveDt", System.Type.GetType("System.DateTime"));
                            dtTrfrec.Columns.Add("DepartDt");
                            dtTrfrec.Columns.Add("TrfAmt");
                            dtTrfrec.Columns.Add("RoomTyId");
                            dtTrfrec.Columns.Add("RateTyId");

                            // Adds one row per expanded night to dtTrfrec, which is passed to
                            // crCreateBooking or crAmendBooking. Each row holds the arrival, the
                            // value from ctrfDtDept1, the chosen amount, and the room type and
                            // rate code found on cObjBook after crGetGDSUserRmRtTran maps that
                            // night's codes.
                            for (int ctrp = 0; ctrp < ctrfDtArr1.Length; ctrp++)
                            {
                                var drTrf = dtTrfrec.NewRow();
                                drTrf["ArriveDt"] = ctrfDtArr1[ctrp];
                                drTrf["DepartDt"] = ctrfDtDept1[ctrp];
                                totTrf = Convert.ToDouble(totTrfAry[ctrp]);
                                decimal[] xx = new decimal[1];
                                xx[0] = Convert.ToDecimal(totTrf);

                                // handles the tax variance
                                DataTable dtGetTaxType = cObjBook.FnGetOTABasedTaxType(crCompanyID, iHotelCode, strGdsCode, ctranId, myConn);
                                bool bUpliftInclRoSTax = false;
                                bool bUpliftInclFdSTax = false;
                                if (dtGetTaxType.Rows.Count > 0)
                                {
                                    if (dtGetTaxType.Rows[0]["C_IND"].ToString().Trim() == "1")
                                        bUpliftInclRoSTax = true;
                                    if (dtGetTaxType.Rows[0]["D_IND"].ToString().Trim() == "1")
                                        bUpliftInclFdSTax = true;
                                }

                                string _dStay = noroom.ToString();
                                Int16 nAdult = Convert.ToInt16(ch1);
                                Int16 nChild = Convert.ToInt16(ch2);
                                Int16 nAdult10 = Convert.ToInt16(ch1);
                                Int16 nChild10 = Convert.ToInt16(ch2);

                                totTrf = 0;
                                _totTrf = 0;
                                // Reorders the formatted arrival into a compact string: the
                                // single-character first and second parts get a leading zero.
                                // Parts "3", "12", "ABCD" give "CD" + "12" + "03" = "CD1203". When
                                // the text holds neither "/" nor "-", dtArr stays null and the
                                // next line throws into the outer catch.
                                string arrDate = csDate.wFormatDate(ctrfDtArr1[ctrp], csDate.wDateFormat.YYMMDD, false);
                                string[] dtArr;
                                string monthYear = "";
                                string _arrDate = "";
                                dtArr = null;

                                if (arrDate.Contains("/"))
                                {
                                    dtArr = arrDate.Split('/');
                                }
                                else if (arrDate.Contains("-"))
                                {
                                    dtArr = arrDate.Split('-');
                                }

                                monthYear = dtArr[0];
                                _arrDate = dtArr[1];
                                if (dtArr[0].Length == 1)
                                    monthYear = "0" + dtArr[0];
                                if (dtArr[1].Length == 1)
                                    _arrDate = "0" + dtArr[1];

                                arrDate = dtArr[2].Substring(2, 2) + _arrDate + monthYear;

                                if (_totTrf > 0)
                                    totTrfAry[ctrp] = totTrfAry[ctrp] + Convert.ToDecimal(_totTrf);
                                drTrf["TrfAmt"] = totTrfAry[ctrp];

                                // The mapped room type and rate code are read from cObjBook right
                                // after this call, so the call must come before the two
                                // assignments that follow.
                                crUId = cObjBook.crGetGDSUserRmRtTran(cwebSourceCode, iHotelCode, roomTypeAry[ctrp], rateType[ctrp], strGdsCode,myConn);
                                drTrf["RoomTyId"] = cObjBook.crRoomType;
                                drTrf["RateTyId"] = cObjBook.crRateCode;
                                dtTrfrec.Rows.Add(drTrf);

                            }

                            DataView temp_view = dtTrfrec.DefaultView;
                            int tariffCounter = 0;
                            DateTime myArrDate = ctrfDtArr;
                            DateTime myDeptDate = ctrfDtDept;
                            // The nightly array has one slot per night of this room's stay, and at
                            // least one, so a same-day stay still gets a slot. dtTrfrec rows fill
                            // the slots in order. A row past the last slot throws inside the try
                            // and is skipped, and a slot without a row stays 0.
                            TimeSpan ts = myDeptDate.Subtract(myArrDate);
                            tariffCounter = ts.Days;
                            if (tariffCounter == 0)
                            {
                                tariffCounter = 1;
                            }
                            decimal[] tariffArr = new decimal[tariffCounter];
                            int tarNight = 0;
                            decimal TrfInclTax = 0;
                            decimal totCharges = 0;
                            decimal total = 0;
                            string trType = "";
                            string trfAmt = "";
                            string arrd = "";
                            string depfr = "";
                            string strGuestFirstName = "";
                            int lastIndex = 0;
                            for (int l = 0; l < temp_view.Count; l++)
                            {
                                try
                                {
                                    DateTime tariffArrDt = Convert.ToDateTime(dtTrfrec.Rows[l]["ArriveDt"]);
                                    DateTime tariffDeptDt = Convert.ToDateTime(dtTrfrec.Rows[l]["DepartDt"]);
                                    TrfInclTax = Convert.ToDecimal(dtTrfrec.Rows[l]["TrfAmt"].ToString().Trim());
                                    if (trType.Trim() == "1")
                                    {
                                        totCharges = total * TrfInclTax / 100;
                                    }
                                    tariffArr[l] = TrfInclTax + totCharges + Convert.ToDecimal(_totTrf);
                                    tarNight++;
                                }
                                catch (Exception exc26)
                                {
                                }
                            }

                            // A new one-element guest array for each room. All date fields start
                            // at DateTime.MinValue, and pickup and drop-off are turned off.
                            cRGuest = new crGuestDEDGE[1];
                            cRGuest[0].gsDob = DateTime.MinValue;
                            cRGuest[0].gsChild1Dob = DateTime.MinValue;
                            cRGuest[0].gsChild2Dob = DateTime.MinValue;
                            cRGuest[0].gsChild3Dob = DateTime.MinValue;
                            cRGuest[0].gsPassDoi = DateTime.MinValue;
                            cRGuest[0].gsPassDoe = DateTime.MinValue;
                            cRGuest[0].gsVisaDoi = DateTime.MinValue;
                            cRGuest[0].gsVisaDoe = DateTime.MinValue;
                            cRGuest[0].gsCode = 0;
                            cRGuest[0].gsTitle = csGuestNamePrefix[0];

                            // An empty surname is sent as ".".
                            if (csGuestSurname[0].ToString() == "")
                                csGuestSurname[0] = ".";


                            trfAmt = csGuestGiven[0];
                            arrd = csGuestSurname[0];
                            // When translation is on and a target language is set, "given surname"
                            // is translated as one string. The last word becomes the surname and
                            // the rest the first name. For example, a 3-word result "A B C" gives
                            // first name "A B " and surname "C". A translation without a space
                            // becomes the first name, with the surname as given.
                            if (isLangconvert.Trim() == "1")
                            {
                                try
                                {
                                    LangTrans myObject = new LangTrans();
                                    depfr = trfAmt + " " + arrd;
                                    if (othLang != "")
                                    {
                                        try
                                        {
                                            myObject.DetectLangKey = detectLangKey;
                                            if (depfr.Trim() != "")
                                            {
                                                trfAmt = myObject.fnLangTrans(rosettApiKey, depfr, othLang);
                                            }
                                        }
                                        catch (Exception exc17)
                                        {
                                            // When the translation call throws, the untranslated
                                            // "given surname" text goes through the same split. An
                                            // empty translation result leaves the first name empty
                                            // and keeps the given surname.
                                            trfAmt = depfr;
                                        }
                                        if (trfAmt != "")
                                        {
                                            if (trfAmt.Contains(" "))
                                            {
                                                string[] arrd1 = trfAmt.Split(' ');
                                                lastIndex = arrd1.Length - 1;
                                                for (ctrlp = 0; ctrlp < arrd1.Length; ctrlp++)
                                                {
                                                    if (ctrlp == lastIndex)
                                                        arrd = arrd1[ctrlp].ToString();
                                                    else
                                                        strGuestFirstName = strGuestFirstName + arrd1[ctrlp].ToString() + " ";
                                                }
                                                cRGuest[0].gsFirstName = strGuestFirstName;
                                                cRGuest[0].gsLastName = arrd;
                                            }
                                            else
                                            {
                                                cRGuest[0].gsFirstName = trfAmt;
                                                cRGuest[0].gsLastName = arrd;
                                            }
                                        }
                                        else
                                        {
                                            cRGuest[0].gsFirstName = trfAmt;
                                            cRGuest[0].gsLastName = arrd;

                                        }
                                    }
                                    else
                                    {
                                        cRGuest[0].gsFirstName = trfAmt;
                                        cRGuest[0].gsLastName = arrd;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    cRGuest[0].gsFirstName = trfAmt;
                                    cRGuest[0].gsLastName = arrd;
                                }
                            }
                            else
                            {
                                cRGuest[0].gsFirstName = trfAmt;
                                cRGuest[0].gsLastName = arrd;
                            }

                            // The contact fields at index 0 come from the guest profile of this
                            // room; the card fields are empty for every room after the first.
                            cRGuest[0].gsGender = csGuestGender[0];
                            cRGuest[0].gsAdd1Home = csGuestLine1[0];
                            cRGuest[0].gsCityHome = csGuestCity[0];
                            cRGuest[0].gsZipHome = csGuestZip[0];
                            cRGuest[0].gsCountry = csGuestCountry[0];
                            cRGuest[0].gsTelRes = csGuestPhone[0];
                            cRGuest[0].gsFax = csGuestFax[0];
                            cRGuest[0].gsEmail1 = csGuestEmail[0];
                            cRGuest[0].gsCardHolderName = csCardHolder[0];
                            cRGuest[0].gsCardType = csCardName[0];
                            cRGuest[0].gsCardNo = csCardNum[0];
                            cRGuest[0].gsCardExp = csCardExpiry[0];
                            cRGuest[0].gsPickDrop.crPickReq = false;
                            cRGuest[0].gsPickDrop.crPickChr = false;
                            cRGuest[0].gsPickDrop.crPickDtTm = DateTime.MinValue;
                            cRGuest[0].gsPickDrop.crPickFl = "";
                            cRGuest[0].gsPickDrop.crPickMode = "";
                            cRGuest[0].gsPickDrop.crDropReq = false;
                            cRGuest[0].gsPickDrop.crDropChr = false;
                            cRGuest[0].gsPickDrop.crDropDtTm = DateTime.MinValue;
                            cRGuest[0].gsPickDrop.crDropFl = "";
                            cRGuest[0].gsPickDrop.crDropMode = "";
                            // Company and travel agent take index 1 and 2 of the contact arrays.
                            // Those arrays live for the whole method, so values read for an
                            // earlier room stay until a later profile overwrites them.
                            crComp = new crCompanyDEDGE();
                            crComp.cmCode = othid[1];
                            crComp.cmName = cwebSourceCode;
                            crComp.cmShrtNm = ctranId;
                            crComp.cmEmail1 = csGuestEmail[1];
                            crComp.cmTel1 = csGuestPhone[1];
                            crComp.cmFax = csGuestFax[1];
                            crComp.cmAdd1 = csGuestLine1[1];
                            crComp.cmCity = csGuestCity[1];
                            crComp.cmZip = csGuestZip[1];
                            crComp.cmCountry = csGuestCountry[1];
                            crTrv = new crTrvAgentDEDGE();
                            crTrv.trCode = othid[2];
                            crTrv.trEmail1 = csGuestEmail[2];
                            crTrv.trTel1 = csGuestPhone[2];
                            crTrv.trFax = csGuestFax[2];
                            crTrv.trAdd1 = csGuestLine1[2];
                            crTrv.trCity = csGuestCity[2];
                            crTrv.trZip = csGuestZip[2];
                            crTrv.trCountry = csGuestCountry[2];
                            crGrp = new crGroupDEDGE();
                            crGrp.grCode = othid[4];
                            crGrp.grEmail1 = csGuestEmail[4];
                            crGrp.grTel1 = csGuestPhone[4];
                            crGrp.grFax = csGuestFax[4];
                            crGrp.grAdd1 = csGuestLine1[4];
                            crGrp.grCity = csGuestCity[4];
                            crGrp.grZip = csGuestZip[4];
                            crGrp.grCountry = csGuestCountry[4];
                            crBook = new crBookerDEDGE();
                            crBook.bkCode = 0;
                            crBook.bkTitle = csGuestNamePrefix[3];

                            // The booker name is translated like the guest's when isLangconvert is
                            // "1", but othLang is not checked here. A translation without a space
                            // gives the untranslated given name with "." as the surname.
                            if (isLangconvert.Trim() == "1")
                            {
                                try
                                {
                                    LangTrans myObject = new LangTrans();
                                    strGuestFirstName = "";
                                    depfr = csGuestGiven[3] + " " + csGuestSurname[3];
                                    string bookerName = "";
                                    try
                                    {
                                        myObject.DetectLangKey = detectLangKey;
                                        if (depfr.Trim() != "")
                                        {
                                            bookerName = myObject.fnLangTrans(rosettApiKey, depfr, othLang);
                                        }
                                    }
                                    catch (Exception exc17)
                                    {
                                        bookerName = depfr;
                                    }
                                    if (bookerName != "")
                                    {
                                        if (bookerName.Contains(" "))
                                        {
                                            string[] arrd1 = bookerName.Split(' ');
                                            lastIndex = arrd1.Length - 1;
                                            for (ctrlp = 0; ctrlp < arrd1.Length; ctrlp++)
                                            {
                                                if (ctrlp == lastIndex)
                                                    arrd = arrd1[ctrlp].ToString();
                                                else
                                                    strGuestFirstName = strGuestFirstName + arrd1[ctrlp].ToString() + " ";
                                            }

                                            crBook.bkFirstName = strGuestFirstName;
                                            crBook.bkLastName = arrd;
                                        }
                                        else
                                        {
                                            crBook.bkFirstName = csGuestGiven[3];
                                            crBook.bkLastName = ".";
                                        }
                                    }
                                    else
                                    {
                                        crBook.bkFirstName = csGuestGiven[3];
                                        crBook.bkLastName = csGuestSurname[3];
                                    }

                                }
                                catch (Exception ex)
                                {
                                    crBook.bkFirstName = csGuestGiven[3];
                                    crBook.bkLastName = csGuestSurname[3];
                                }
                            }
                            else
                            {
                                crBook.bkFirstName = csGuestGiven[3];
                                crBook.bkLastName = csGuestSurname[3];
                            }
                            crBook.bkAdd1 = csGuestLine1[3];
                            crBook.bkCity = csGuestCity[3];
                            crBook.bkZip = csGuestZip[3];

                            // An empty or null booker country falls back to the guest's country.
                            if (csGuestCountry[3] == "" || csGuestCountry[3] == null)
                                crBook.bkCountry = csGuestCountry[0];
                            else
                                crBook.bkCountry = csGuestCountry[3];

                            crBook.bkTelOff = csGuestPhone[3];
                            crBook.bkFax = csGuestFax[3];
                            crBook.bkEmail1 = csGuestEmail[3];


                            // Nights are the whole days between this room's departure and arrival,
                            // which hold only the date part of the TimeSpan values.
                            TimeSpan stayspan;
                            stayspan = ctrfDtDept - ctrfDtArr;
                            // Assembles the booking for this room. crTariffAmt is the first
                            // night's amount, crTariffAmtArr the per-night array, crTotTrf the
                            // deposit (0 after the first room) and crRMode the current crResMode.
                            // crResBooker1 is the same booker object as crResBooker.
                            cObjBook = new clsBookingDEDGE()
                            {
                                crProfType = csGuestNamePrefix[4],
                                criHResId = id,
                                criHRMsgId = iIDHotelMsgID,
                                crPropertyID = PropertyIdInter,
                                crCrsNo = 0,
                                crCrsLineNo = 0,
                                crPmsNo = 0,
                                crPmsLineNo = 0,
                                crCurrency = iCurrency,
                                crUser = "",
                                crArrival = ctrfDtArr,
                                crDeparture = ctrfDtDept,
                                ccArrTm = strArrTime,
                                ccDeptTm = strDeptTime,
                                crNights = Convert.ToInt16(stayspan.Days),
                                crRooms = Convert.ToInt16(noroom),
                                crAdults = ch1,
                                crChild1 = ch2,
                                crChild2 = 0,
                                crChild3 = 0,
                                crInfant = ch3,
                                crPlanCode = "",
                                crTariffAmt = totTrfAry[0],
                                crTariffAmtArr = tariffArr,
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
                                crVouchNo = vouchNo,
                                crRefNo = "",
                                crResInst = resInst,
                                crGstSpReq = remarks,
                                crStatus = 5,
                                crTntDate = System.DateTime.MinValue,
                                crDepReqDt = System.DateTime.MinValue,
                                crDepReqAmt = 0,
                                crPromotion = promotionCode,
                                crWebRefPMS = web_BookRefno,
                                crWebRefCRS = _webReflNo,
                                crWebSource = _webSource,
                                crWebSourceCode = cwebSourceCode,
                                crResGuest = cRGuest,
                                crResCompany = crComp,
                                crResTrvAgent = crTrv,
                                crResGroup = crGrp,
                                crResBooker = crBook,
                                crResBooker1 = crBook,
                                crRMode = crResMode,
                                crTotTrf = totAmt,
                                crTax = ch3,
                                crEffectiveDateArr = ctrfDtArr1,
                                crExpireDateArr = ctrfDtDept1,
                                crPortal = strPortal,
                                crAdditionalDet = xarr
                            };
                            // Set after the initializer: the rate code, segment and source from
                            // the first RoomStay, and the echo token as the web token used for the
                            // log row and error replies.
                            cObjBook.crConString = crConString;
                            cObjBook.crIHRateCode = trfId;
                            cObjBook.crIHRateNm = null;
                            cObjBook.crSegment = strMarkSeg;
                            cObjBook.crBusSource = strBusiSrc;
                            cObjBook.crSoapUserId = crSoapUserIdInter;
                            cObjBook.crSoapPsw = crSoapPswInter;
                            cObjBook.criHRMsgId = iIDHotelMsgID;
                            cObjBook.crWebToken = crEchoTknInter;
                            cObjBook.crCompanyID = crCompanyID;
                            cObjBook.crHotelCode = iHotelCode;

                            // The log row and the check below read crRoomType, crRateCode and
                            // crGdsCode from this new object, so this call must come first.
                            crUId = cObjBook.crGetGDSUserRmRtTran(cwebSourceCode, iHotelCode, io_Id, trfId, strGdsCode,myConn);

                            DateTime myDtTmNow = DateTime.Now;
                            crLogDt = csDate.wFormatDate(myDtTmNow, csDate.wDateFormat.YYYYMMDD, false);
                            clsGDSInterDEDGE cObjGds = new clsGDSInterDEDGE();
                            cObjGds.crConString = crConString;
                            crPropID = cObjBook.crPropertyID;
                            crGDSCde = cObjBook.crGdsCode;
                            crPostURL = cObjGds.crSelectPostURLTran(crCompanyID, cObjBook.crGdsCode, iHotelCode.Trim(), "RS", myConn);
                            // Creates this room's GDS log row on the room's connection and passes
                            // its serial to UpdateGDSDataTrans. The name values logged are trfAmt
                            // and arrd as left by the guest and booker name handling above.
                            crGdsSNo = cObjGds.CreateGDSLogTran(crCompanyID.Trim(), cObjBook.crGdsCode, iHotelCode, crLogDt, "RS", crPostURL, cObjBook.crWebToken, cObjBook.crRoomType, cObjBook.crRateCode, id, trfAmt, arrd, crRptArrDt, crRptDeptDt,myConn);
                            cObjGds.UpdateGDSDataTrans(crCompanyID.Trim(), cObjBook.crGdsCode, iHotelCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, id, 0,myConn);

                            bool crStatus = false;
                            // Both mapped codes must be non-empty. Otherwise the else branch
                            // returns an error naming the empty one, or both, and closes the
                            // connection with (false, true).
                            if (cObjBook.crRateCode != "" && cObjBook.crRoomType != "")
                            {

                                string cMsg = "";
                                // The arrival must pass crChkAccDtTrans. On failure the fixed
                                // account-date message replaces whatever cMsg returned, and the
                                // error document goes to crData.
                                if (!cObjBook.crChkAccDtTrans(ctrfDtArr, ref cMsg,myConn))
                                {
                                    cMsg = "Arrival Date should be greater than or equal to Account Date";
                                    doc = objExcept.crError(cMsg, cObjBook.crWebToken, cwebToken, crSoapUserIdInter, crSoapPswInter, iIDHotelMsgID, crResMode);
                                    crData = doc.InnerXml.ToString();
                                    tranOpen = false; objDb.wsCloseConnection(false, true);
                                    return false;
                                }

                                // crResMode picks the call. "N" also passes actualMode and the
                                // cancelled booking's numbers, so during an amendment the rebook
                                // receives ExCrsNo and ExPmsNo.
                                if (crResMode == "N")
                                {
                                    cObjBook.crActualMode = actualMode;
                                    cObjBook.crExCrsNo = ExCrsNo;
                                    cObjBook.crExPmsRNo = ExPmsNo;
                                    crStatus = cObjBook.crCreateBooking(cObjBook.crWebToken, myConn, isLastRow, ctrRms2, ctrRms3, isGrpOutput, ctrRms, out iCrsNo, dtTrfrec);

                                }
                                else if (crResMode == "C")
                                {
                                    crStatus = cObjBook.crCancelBooking(cObjBook.crWebToken);
                                }
                                else if (crResMode == "A")
                                {
                                    ///to call amend booking method 
                                    decimal priTariffAmt = cObjBook.crTariffAmt;
                                    // An amendment counts as successful only when crAmendBooking
                                    // returns a positive booking number.
                                    iCrsNo = cObjBook.crAmendBooking(cObjBook.crWebToken, myConn, isLastRow, ctrRms2, ctrRms3, isGrpOutput, ctrRms, dtTrfrec);
                                    if (iCrsNo > 0)
                                        crStatus = true;
                                }

                                //To Update Tax IN GDS Log
                                try
                                {
                                    // Tariff computation runs for every non-cancel on the same
                                    // connection, using the booking number from the call above.
                                    // Its result and any exception are ignored.
                                    if (crResMode != "C")
                                    {
                                        string Status1 = cObjBook.fnResTrfCompute(myConn, iCrsNo.ToString());
                                        if (Status1 == "Failed")
                                        {
                                        }
                                    }
                                }
                                catch (Exception exa)
                                {
                                }

                                // crData takes the booking result whether the call succeeded or
                                // not. On failure it is also copied to crError when non-empty.
                                crData = cObjBook.crResult;
                                if (!crStatus)
                                {
                                    tranOpen = false; objDb.wsCloseConnection(false, true);
                                    if (crData == "")
                                        return false;
                                    crError = crData;
                                    return false;
                                }
                            }
                            else
                            {
                                string chkMsg = "";
                                if (cObjBook.crRateCode == "" && cObjBook.crRoomType == "")
                                    chkMsg = "Invalid Room Type / Rate Code";
                                else if (cObjBook.crRateCode == "")
                                    chkMsg = "Invalid Rate Code";
                                else if (cObjBook.crRoomType == "")
                                    chkMsg = "Invalid Room Type";
                                doc = objExcept.crError(chkMsg, cObjBook.crWebToken, cwebToken, crSoapUserIdInter, crSoapPswInter, iIDHotelMsgID, crResMode);
                                crError = doc.InnerXml.ToString();
                                tranOpen = false; objDb.wsCloseConnection(false, true);
                                return false;
                            }
                        }
                        // After a room succeeds, later rooms are flagged with isLastRow and the
                        // deposit is cleared. The connection is closed with (true, false) before
                        // the next room opens its own.
                        isLastRow = true; totAmt = 0;
                        tranOpen = false; objDb.wsCloseConnection(true, false);
                    }
                    myCntr = 0;
                }
                return true;

            }
            catch (Exception ex)
            {
                try
                {
                    // Exceptions are logged to the database and the method returns false; a
                    // failure of the logging itself is ignored.
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception EX)
                {
                }
                return false;
            }
            finally
            {
                // Closes a room connection left open by an early return or exception, with the
                // same arguments as the explicit failure paths.
                if (tranOpen) objDb.wsCloseConnection(false, true);
            }
        }

        /// <summary>
        /// Cancels the booking named by the message. The UniqueID row with Type 14 gives the
        /// reservation id and the row with Type 16 gives the message id. A failure
        /// reading them is ignored and leaves the id null. The PMS numbers of the cancelled booking
        /// are kept in ExCrsNo and ExPmsNo for a following rebooking.
        /// </summary>
        private bool fnCallCancelBook(DataSet cDs, string crResMode, string iPortal, string actMode)
        {
            DataTable dTbl, dt5;
            XmlDocument doc = new XmlDocument();
            clsException objExcept = new clsException();
            string myTime = "";
            clsCommonData req = new clsCommonData();
            // Web token made of yyyyMMdd followed by hour, minute, second and millisecond without
            // padding; for example hour 9, minute 5, second 7 and millisecond 42 append "95742".
            string cwebToken = System.DateTime.Now.ToString("yyyyMMdd") + System.DateTime.Now.Hour.ToString() + System.DateTime.Now.Minute.ToString() + System.DateTime.Now.Second.ToString() + System.DateTime.Now.Millisecond.ToString();
            string cwebSourceCode = null;
            string id = null;
            try
            {
                dt5 = cDs.Tables["UniqueID"];
                if (dt5 == null) return false;
                // Takes the first Type 14 and Type 16 rows of the whole UniqueID table, not only
                // those of one reservation. A missing table returns false.
                id = dt5.Select("Type=14")[0]["ID"].ToString().Trim();
                id = req.RemoveSQLInjectionChar(id, ref myTime);
                iIDHotelMsgID = dt5.Select("Type=16")[0]["ID"].ToString().Trim();
                iIDHotelMsgID = req.RemoveSQLInjectionChar(iIDHotelMsgID, ref myTime);
            }
            catch (Exception exx) { }
            dTbl = cDs.Tables["CompanyName"];
            if (dTbl != null)
            {
                cwebSourceCode = dTbl.Rows[0]["CompanyName_Text"].ToString().Trim();
                cwebSourceCode = req.RemoveSQLInjectionChar(cwebSourceCode, ref myTime);
            }

            // The cancel request carries status 9, the mode passed in, the portal value and the
            // token built above. The crResMode parameter hides the property of the same name
            // inside this method.
            clsBookingDEDGE cObjBook = new clsBookingDEDGE()
            {
                criHResId = id,
                criHRMsgId = iIDHotelMsgID,
                crStatus = 9,
                crWebSourceCode = cwebSourceCode,
                crRMode = crResMode,
                crPortal = iPortal,
                crWebToken = cwebToken
            };
            cObjBook.crConString = crConString;
            // crGdsCode is set from strGdsCode here, because the cancel has no room or rate
            // mapping call to supply it.
            cObjBook.crGdsCode = strGdsCode;
            crGDSCde = strGdsCode;
            cObjBook.crCompanyID = crCompanyID;
            DateTime myDtTmNow = DateTime.Now;
            crLogDt = csDate.wFormatDate(myDtTmNow, csDate.wDateFormat.YYYYMMDD, false);
            clsGDSInterDEDGE cObjGds = new clsGDSInterDEDGE();
            cObjGds.crConString = crConString;
            // iHotelCode must already hold a value. This method has no catch around these calls,
            // so an exception here reaches crCreateBooking's catch.
            crPostURL = cObjGds.crSelectPostURL(crCompanyID, strGdsCode, iHotelCode.Trim(), "RS");
            // Called with empty room type and rate codes; only the returned value is kept, as
            // crUId.
            crUId = cObjBook.crGetGDSUserRmRt(cwebSourceCode, iHotelCode, "", "", strGdsCode);
            cObjBook.crSoapUserId = crSoapUserIdInter;
            cObjBook.crSoapPsw = crSoapPswInter;
            cObjGds.crConString = crConString;
            crPropID = cObjBook.crPropertyID;
            crGDSCde = cObjBook.crGdsCode;
            // The GDS log row uses the crRpt* guest name and dates currently on the instance.
            // crCreateBooking's cancel branch fills them for a plain cancel.
            crGdsSNo = cObjGds.CreateGDSLog(crCompanyID.Trim(), cObjBook.crGdsCode, iHotelCode, crLogDt, "RS", crPostURL, cObjBook.crWebToken, cObjBook.crRoomType, cObjBook.crRateCode, id, crRptGstNm, crRptGstLastNm, crRptArrDt, crRptDeptDt);
            cObjGds.UpdateGDSData(crCompanyID.Trim(), cObjBook.crGdsCode, iHotelCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, id, 0);
            bool crStatus = false;
            cObjBook.crActualMode = actMode;
            crStatus = cObjBook.crCancelBooking(cObjBook.crWebToken);
            // ExCrsNo and ExPmsNo are copied whether or not the cancel succeeded. crData takes the
            // cancel result in both cases.
            ExCrsNo = cObjBook.crCrsNo;
            ExPmsNo = cObjBook.crExPmsRNo;
            crData = cObjBook.crResult;
            if (!crStatus)
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Appends an error text to LogFile/clsInterLogFile.txt under the application folder,
        /// creating the folder and file when they do not exist. A new file starts with its own
        /// timestamp and path. Later entries are prefixed with "Date :" and the current time.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string exLogpath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string exLog = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/clsInterLogFile.txt";
            try
            {
                // All instances share this lock, so checking, creating and appending are done as
                // one step within the process.
                lock (logFileLock)
                {
                    if (!Directory.Exists(exLogpath))
                    {
                        Directory.CreateDirectory(exLogpath);
                    }
                    if (!File.Exists(exLog))
                    {
                        // The first entry of a new file is preceded by the file's own last-write
                        // time and its full path, each on its own line.
                        using (StreamWriter Log = File.CreateText(exLog))
                            Log.WriteLine(File.GetLastWriteTime(exLog) + System.Environment.NewLine + exLog + System.Environment.NewLine + Logerrors);
                    }
                    else
                    {
                        File.AppendAllText(exLog, ("Date :" + DateTime.Now + System.Environment.NewLine + Logerrors));
                    }
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception keeps only the original's message and stack trace as
                // text, not its type or inner exception.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }
    }
}
