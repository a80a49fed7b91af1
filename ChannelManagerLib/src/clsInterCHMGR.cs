/*
 * Turns one channel-manager reservation message, supplied as XML text, into a new, amended or
 * cancelled PMS reservation. crProcessBooking loads the XML into a DataSet. crValidateBooking then
 * derives the mode (N, A or C) from the root table name and checks that the needed element tables
 * exist. crCreateBooking follows the generated *_Id parent keys through the nested tables to
 * gather the header, source, guest profiles, room stays, rates and totals. It then hands each room
 * rate to clsBookingCHMGR over one shared SqlCommand. Results come back through crData and
 * crError, and the connection, company, channel and language properties must be set before the
 * call, because validation stores crResMode on the instance for crCreateBooking to read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using CommonFunction;
using System.Xml;
using System.Net;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Threading;
using System.Linq;
using WinTariffPosting;

using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using LangTransLib;

namespace ChannelManagerLib
{
    /// <summary>
    /// Keeps the settings for a booking run in properties and private fields. Several fields
    /// (strMarkSeg, strBusiSrc, NetTrfCompInd, LinkRmApplInd and the cf backing fields) keep their
    /// values between calls. If one object handles several messages, a later message that sets
    /// nothing for such a field reuses the earlier value.
    /// </summary>
    public class clsInterCHMGR
    {
        /// <summary>
        /// Database helper. Its wsOpenConnection gives crCreateBooking the SqlCommand shared by the
        /// room loop of a reservation, and wsCloseConnection ends it. The success path passes
        /// (true, false) and the failure paths pass (false, true).
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Mail helper, used by SendMail when isTLS is anything other than "2".
        /// </summary>
        WinMail.ClsMail objMail = new WinMail.ClsMail();
        /// <summary>
        /// Market segment and source of business, read from the first RoomStay row in
        /// crCreateBooking and copied onto each booking object as crSegment and crBusSource.
        /// </summary>
        string strMarkSeg = "";
        string strBusiSrc = "";
        /// <summary>
        /// Indicators read from YYINTM0105 after the room loop. NetTrfCompInd = 1 turns on the
        /// audit block that reloads the reservation's rows and may send mail. LinkRmApplInd = 1
        /// lets a reservation number with several FO_RESERVE rows be marked as linked. Both start
        /// at 0 and change only when that query returns a row.
        /// </summary>
        Int32 NetTrfCompInd = 0;
        Int32 LinkRmApplInd = 0;

        /// <summary>
        /// Backing fields for the public properties below. Each property reads and writes its field
        /// directly, with no checks or conversions.
        /// </summary>
        string cfError;
        string cfData;
        string cfConString;
        string cfUId;
        string cfFdt;
        string cfTdt;
        string cfHotelCode;
        string cfCompanyID;
        string cfPropID;
        string cfGDSCde;
        string cfGdsCurrency;
        string cfLogDt;
        int cfGdsSNo;
        string cfPostURL;
        string cfResMode;
        int cfGdsDataSNo;
        string cfstrGdsCode;
        string cfsmResSts;
        string cfsmgstNm;
        string cfsmChnlCRSNo;
        string cfsmrmType;
        string cfsmrtType;
        string cfsmchkIn;
        string cfsmchkOut;
        string cfsmHotelNm;
        string isLangconv;
        string cfDetectLangKey;
        string cfRosettApiKey;
        string cfOthLang;
        string cfPropertyId;

        #region Properties

        /// <summary>
        /// Error text for the caller. Validation stores plain "Element Missing - ..." messages
        /// here, while booking and exception paths store the InnerXml of an OTA error document
        /// built by clsException.
        /// </summary>
        public string crError
        {
            get { return cfError; }
            set { cfError = value; }
        }
        /// <summary>
        /// Response text. After a booking or cancel call it holds clsBookingCHMGR.crResult. After a
        /// failed validation, crProcessBooking copies the validation message into it.
        /// </summary>
        public string crData
        {
            get { return cfData; }
            set { cfData = value; }
        }
        /// <summary>
        /// SQL Server connection string, used for the shared booking command, the audit connections
        /// and every log call. crProcessBooking stops at once when it is an empty string.
        /// </summary>
        public string crConString
        {
            get { return cfConString; }
            set { cfConString = value; }
        }
        /// <summary>
        /// Filled by crCreateBooking from crGetGDSUserRmRt and passed to UpdateGDSData and
        /// UpdateGDSDataTrans, so the caller does not need to set it.
        /// </summary>
        public string crUId
        {
            get { return cfUId; }
            set { cfUId = value; }
        }
        public string crFdt
        {
            get { return cfFdt; }
            set { cfFdt = value; }
        }
        public string crTdt
        {
            get { return cfTdt; }
            set { cfTdt = value; }
        }
        public string crHotelCode
        {
            get { return cfHotelCode; }
            set { cfHotelCode = value; }
        }
        public string crCompanyID
        {
            get { return cfCompanyID; }
            set { cfCompanyID = value; }
        }
        /// <summary>
        /// Overwritten with objBk.crPropertyID during crCreateBooking, both in the cancel branch
        /// and after each room's GDS user lookup.
        /// </summary>
        public string crPropID
        {
            get { return cfPropID; }
            set { cfPropID = value; }
        }
        public string crGDSCde
        {
            get { return cfGDSCde; }
            set { cfGDSCde = value; }
        }
        public string crGdsCurrency
        {
            get { return cfGdsCurrency; }
            set { cfGdsCurrency = value; }
        }
        /// <summary>
        /// Log date, passed unchanged to CreateGDSLog, CreateGDSLogTrans and the matching
        /// UpdateGDSData calls.
        /// </summary>
        public string crLogDt
        {
            get { return cfLogDt; }
            set { cfLogDt = value; }
        }
        /// <summary>
        /// Serial of the GDS log row returned by CreateGDSLog or CreateGDSLogTrans, then passed to
        /// the UpdateGDSData call that follows it.
        /// </summary>
        public int crGdsSNo
        {
            get { return cfGdsSNo; }
            set { cfGdsSNo = value; }
        }
        /// <summary>
        /// Post URL found for the RS message type through crSelectPostURL or crSelectPostURLTrans
        /// and written into the GDS log row.
        /// </summary>
        public string crPostURL
        {
            get { return cfPostURL; }
            set { cfPostURL = value; }
        }
        /// <summary>
        /// Mode letter, set by crValidateBooking: N for new, A for amend, C for cancel, or "" for
        /// an unknown root. crCreateBooking switches it from A to C when a DUN modification turns
        /// out to be a cancellation, and the caller sees that change afterwards.
        /// </summary>
        public string crResMode
        {
            get { return cfResMode; }
            set { cfResMode = value; }
        }
        /// <summary>
        /// Data serial supplied by the caller and passed to the UpdateGDSData calls; nothing in
        /// this class changes it.
        /// </summary>
        public int crGdsDataSNo
        {
            get { return cfGdsDataSNo; }
            set { cfGdsDataSNo = value; }
        }
        /// <summary>
        /// Channel code compared with "DUN" in three places: the cancel-as-modify check, the
        /// ReservationTimeSpan requirement and the tax-inclusive rule that leaves out
        /// ExtraGuestRate. It is also passed to the GDS user, tax, commission and OTA lookups.
        /// </summary>
        public string strGdsCode
        {
            get { return cfstrGdsCode; }
            set { cfstrGdsCode = value; }
        }
        /// <summary>
        /// Summary fields read only by fnBuildFailureMail. When smResSts is exactly empty, the mail
        /// adds a note that the booking will be processed later.
        /// </summary>
        public string smResSts
        {
            get { return cfsmResSts; }
            set { cfsmResSts = value; }
        }
        public string smgstNm
        {
            get { return cfsmgstNm; }
            set { cfsmgstNm = value; }
        }
        public string smChnlCRSNo
        {
            get { return cfsmChnlCRSNo; }
            set { cfsmChnlCRSNo = value; }
        }
        public string smrmType
        {
            get { return cfsmrmType; }
            set { cfsmrmType = value; }
        }
        public string smrtType
        {
            get { return cfsmrtType; }
            set { cfsmrtType = value; }
        }
        public string smchkIn
        {
            get { return cfsmchkIn; }
            set { cfsmchkIn = value; }
        }
        public string smchkOut
        {
            get { return cfsmchkOut; }
            set { cfsmchkOut = value; }
        }
        public string smHotelNm
        {
            get { return cfsmHotelNm; }
            set { cfsmHotelNm = value; }
        }

        /// <summary>
        /// Language settings used in crCreateBooking. When isLangconvert is "1", guest and booker
        /// names go through LangTrans.fnLangTrans with rosettApiKey, detectLangKey and othLang; the
        /// guest path also needs a non-empty othLang.
        /// </summary>
        public string isLangconvert
        {
            get { return isLangconv; }
            set { isLangconv = value; }
        }
        public string detectLangKey
        {
            get { return cfDetectLangKey; }
            set { cfDetectLangKey = value; }
        }
        public string rosettApiKey
        {
            get { return cfRosettApiKey; }
            set { cfRosettApiKey = value; }
        }
        public string othLang
        {
            get { return cfOthLang; }
            set { cfOthLang = value; }
        }
        /// <summary>
        /// Property id copied onto each booking object and passed to fnCallInterfaceCommon after
        /// cancels and bookings.
        /// </summary>
        public string PropertyIdInter
        {
            get { return cfPropertyId; }
            set { cfPropertyId = value; }
        }
        #endregion Properties

        #region Booking process methods

        /// <summary>
        /// Entry point for one message. It returns false when the connection string is empty, when
        /// crCreateBooking fails, or on an unexpected exception, with crError describing the
        /// problem. It returns true after a successful booking, and also after a failed validation,
        /// in which case crData carries the validation message.
        /// </summary>
        public bool crProcessBooking(string cData)
        {
            clsException objExcep;
            StringReader crStrRead;
            DataSet crDs;
            DataSet dsErrTrf;
            StringReader crStrReadTrf;
            String strHotelCde = null;
            Exception exErr;
            XmlDocument xDoc;
            ClsDataBaseLog objDBVlog;

            Exception exErr1;
            clsGDSInterCHMGR objGdsInt;

            #region ConnectionProperty

            try
            {
                objExcep = new clsException();
                #region ConnectionCheck

                // Only the empty string is treated as a missing connection here; the check runs
                // before the outputs are cleared.
                if (crConString == "")
                {
                    crError = "Connection property Missing";
                    return false;
                }
                #endregion ConnectionCheck
                // Clears both outputs so that a reused instance does not report the previous
                // message's result.
                crError = "";
                crData = "";
                crStrRead = new StringReader(cData);
                crDs = new DataSet();
                // ReadXml infers one table per nested element and adds <Parent>_Id columns that
                // tie child rows to their parent rows. The rest of the class navigates the message
                // only through these generated keys.
                crDs.ReadXml(crStrRead);
                // Validation must run first: it sets crResMode, which is the mode argument
                // crCreateBooking receives.
                if (crValidateBooking(crDs))
                {
                    #region processBooking
                    if (!crCreateBooking(crDs, crResMode))
                    {
                        return false;
                    }
                    return true;
                    #endregion processBooking
                }

                #region errorTransfer
                // Reached only when validation failed. It looks for a table named Error and reads
                // the ShortText of its first row. A failure inside this block replaces crError
                // with an ErrorM document from clsException and logs the exception message to the
                // database.
                try
                {
                    dsErrTrf = new DataSet();
                    crStrReadTrf = new StringReader(crData);
                    crDs.ReadXml(crStrRead);

                    foreach (DataTable dt in crDs.Tables)
                    {
                        if (dt.TableName.Trim() == "Error")
                        {
                            strHotelCde = dt.Rows[0]["ShortText"].ToString().Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // From here on, crError holds an XML string rather than the plain validation
                    // text.
                    xDoc = objExcep.crError("ErrorM", crError, "", "test");
                    crError = xDoc.InnerXml.ToString();
                    try
                    {
                        objDBVlog = new ClsDataBaseLog();
                        // Database logging uses crGDSCde both as the channel and as the last
                        // argument; a failure to log is kept in exErr and does not change the
                        // result.
                        objDBVlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde);
                    }
                    catch (Exception ex2)
                    {
                        exErr = ex2;
                    }
                }
                // The validation or error message becomes the response while the method still
                // reports true.
                crData = crError;
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                // Unexpected failures are handled here. Messages about a file being in use are
                // reduced to "Reservation Error", other exceptions keep their full text including
                // the stack trace, and the message is logged before the method returns false.
                exErr1 = ex;
                objGdsInt = new clsGDSInterCHMGR();
                objGdsInt.crConString = crConString;

                if (ex.ToString().Contains("The process cannot access the file"))
                    crError = "Reservation Error";
                else
                    crError = ex.ToString();

                // A logging failure is swallowed, so it cannot replace the original error in
                // crError.
                try
                {
                    objDBVlog = new ClsDataBaseLog();
                    objDBVlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde);
                }
                catch (Exception ex2)
                {
                    exErr = ex2;
                }
                return false;
            }
            #endregion ConnectionProperty
        }

        /// <summary>
        /// Sets crResMode from the first table's name, then checks by table name that the elements
        /// the booking code later reads are present. It stops at the first gap, with "Element
        /// Missing - &lt;name&gt;" in crError. Cancel messages need only their five tables, while
        /// amend and new messages continue into the shared room-stay and profile checks.
        /// </summary>
        private Boolean crValidateBooking(DataSet cDs)
        {
            // For a DataSet loaded by ReadXml, the first table is the root element, so its name
            // decides the mode. An unknown root gives "" and falls into the create branch, where
            // the missing OTA_HotelResNotifRQ table fails validation.
            crResMode = crFindMode(cDs.Tables[0].TableName.ToString());

            #region resModeValidation
            // A cancel returns true after these five checks, without the room-stay, rate and
            // profile checks below.
            if (crResMode == "C")
            {
                #region modeCancel
                // Each clsUtil.wsFindTable call is given the table name the booking code later
                // reads through cDs.Tables, so a gap is reported here with its name instead of as
                // a later null table.
                if (!clsUtil.wsFindTable(cDs, "OTA_CancelRQ"))
                {
                    crError = "Element Missing - OTA_CancelRQ";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "BookingChannel"))
                {
                    crError = "Element Missing - BookingChannel";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "UniqueID"))
                {
                    crError = "Element Missing - UniqueID";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "Verification"))
                {
                    crError = "Element Missing - Verification";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "PersonName"))
                {
                    crError = "Element Missing - PersonName";
                    return false;
                }
                #endregion
                return true;
            }
            else if (crResMode == "A")
            {
                #region modeAmend
                // An amend needs the modify header, the channel and the
                // HotelResModifies/HotelResModify pair, which take the place of HotelReservations
                // in the booking loop.
                if (!clsUtil.wsFindTable(cDs, "OTA_HotelResModifyNotifRQ"))
                {
                    crError = "Element Missing - OTA_HotelResModifyNotifRQ";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "BookingChannel"))
                {
                    crError = "Element Missing - BookingChannel";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "HotelResModifies"))
                {
                    crError = "Element Missing - HotelResModifies";
                    return false;
                }
                if (!clsUtil.wsFindTable(cDs, "HotelResModify"))
                {
                    crError = "Element Missing - HotelResModify";
                    return false;
                }
                #endregion
            }
            else
            {
                #region modeCreate
                // New bookings, and messages whose mode is "", must carry the reservation header
                // and at least one HotelReservation.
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
                #endregion
            }
            #endregion resModeValidation

            #region tableValidation

            // RoomStatus is read from the last RoomStay row, because each pass overwrites the
            // value. A missing table or column leaves it empty, and the exception is ignored so
            // the table checks below still report the gap.
            string resStatCheck = "";

            try
            {
                DataTable dtRoomStay = cDs.Tables["RoomStay"];
                foreach (DataRow dr in dtRoomStay.Rows)
                {
                    resStatCheck = dr["RoomStatus"].ToString();
                }
            }
            catch (Exception ex)
            {
            }

            // These checks follow the chain the room loop walks: stays, room types, rate plans,
            // rates with their Base amounts, guest counts, dates, totals, property, guests,
            // profiles and global info.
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
            if (!clsUtil.wsFindTable(cDs, "RatePlans"))
            {
                crError = "Element Missing - RatePlans";
                return false;
            }
            if (!clsUtil.wsFindTable(cDs, "RatePlan"))
            {
                crError = "Element Missing - RatePlan";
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
            if (!clsUtil.wsFindTable(cDs, "Base"))
            {
                crError = "Element Missing - Base";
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
            // For DUN messages whose RoomStatus is CANCEL, the stay dates come from
            // ReservationTimeSpan, so that table is required instead of TimeSpan. The error text
            // reads TimeSpan in both cases.
            if (strGdsCode == "DUN" && resStatCheck.ToUpper().Trim() == "CANCEL")
            {
                if (!clsUtil.wsFindTable(cDs, "ReservationTimeSpan"))
                {
                    crError = "Element Missing - TimeSpan";
                    return false;
                }
            }
            else
            {
                if (!clsUtil.wsFindTable(cDs, "TimeSpan"))
                {
                    crError = "Element Missing - TimeSpan";
                    return false;
                }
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
            if (!clsUtil.wsFindTable(cDs, "ResGuestRPHs"))
            {
                crError = "Element Missing - ResGuestRPHs";
                return false;
            }
            if (!clsUtil.wsFindTable(cDs, "ResGuestRPH"))
            {
                crError = "Element Missing - ResGuestRPH";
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

            #endregion tableValidation
            // All checks passed; crError still holds the empty string set by crProcessBooking.
            return true;
        }

        /// <summary>
        /// Maps the root element name to N (new), A (amend) or C (cancel). Any other name yields an
        /// empty string.
        /// </summary>
        string crFindMode(string crTblName)
        {
            string crRtn = string.Empty;
            switch (crTblName)
            {
                case "OTA_HotelResNotifRQ":
                    crRtn = "N";
                    break;

                case "OTA_HotelResModifyNotifRQ":
                    crRtn = "A";
                    break;

                case "OTA_CancelRQ":
                    crRtn = "C";
                    break;

                default:
                    crRtn = "";
                    break;
            }
            return crRtn;
        }

        /// <summary>
        /// Processes the validated DataSet in the given mode and returns true once the reservation
        /// is cancelled or all room rates of its reservation rows are booked. Missing elements make
        /// it return false, sometimes after setting crError or crData to an OTA error XML. A cancel
        /// returns from inside the header loop. New and amend messages book each RoomRate on a
        /// shared SqlCommand, then run the net-tariff, audit and interface steps.
        /// </summary>
        private Boolean crCreateBooking(DataSet cDs, string Mode)
        {
            XmlDocument xmlDoc = new XmlDocument();
            clsException objExc = new clsException();
            // Reservation number returned by the create or amend call for the latest room rate.
            // The link-room, audit and interface queries after the room loop use whatever value is
            // left here.
            Int64 lngResNo = 0;
            string strErr = "";
            clsCommonData objCom = new clsCommonData();
            clsCommission objComm = new clsCommission();
            // Header values: the echo token becomes the web token sent with every booking and log
            // call, and the timestamp is echoed in error responses.
            string crEchoToken = null;
            string crTimeStamp = null;
            string crResStatus = null;
            decimal crVersion = 0;
            string crSource1 = "";
            string crOtaShrtNm = null;
            string crIHResNo = null;
            DateTime timestamp;
            // Identifiers taken from UniqueID: crResId (Type 14) is the reservation id passed to
            // the booking and log calls, and crCrsNo (Type 10) is read alongside it.
            string crCrsNo = null;
            string crResId = null;
            string crId = null;
            string strRmType = null;
            string tRtCde = null;
            string tRtNm = null;
            // Total amount handed to the booking as crTotTrf. It comes from the global Total row's
            // AmountAfterTax and is replaced by an AmountPercent deposit amount when the
            // DepositPayments chain is present.
            decimal decTotAmtAfterTax = new decimal(0);
            double dblTax = 0;
            // Per-rate arrays for the current RoomRate. They hold effective dates, expiry dates,
            // rate strings, room counts and the amounts that build the tariff table, and they are
            // rebuilt for each RoomRate row.
            DateTime[] crEffDtArr = null;
            DateTime[] crExpDtArr = null;
            int noOfRooms = 0;
            string[] crRateArr = null;
            int[] crNoOfRooms = null;
            decimal[] TotalForChecking = null;
            string crCurr = null;
            decimal decCommission = new decimal(0);
            decimal decCGST = new decimal(0);
            decimal decSGST = new decimal(0);
            decimal decCancelChrges = new decimal(0);
            decimal decFairRefund = new decimal(0);
            decimal decCancelChrgesCgst = new decimal(0);
            decimal decCancelChrgesSgst = new decimal(0);
            decimal decCancelTariffCgst = new decimal(0);
            decimal decCancelTariffSgst = new decimal(0);
            decimal decBankChrgeInCancel = new decimal(0);
            // Age code and the three guest counts, reset for each room before its GuestCount rows
            // are read.
            string strAgeQualCde = null;
            byte bAdult = 0;
            byte bChild1 = 0;
            byte bInfant = 0;
            DateTime dtFrom = new DateTime();
            DateTime dtTo = new DateTime();

            // Arrival and departure times. They are taken from the part after 'T' in the stay
            // dates, or set to "12:00" when a date has no 'T'.
            string strTimeArrwithT = string.Empty;
            string strTimeDeptwithT = string.Empty;
            string strHotelCode = null;
            string spCde = null;
            string gstUM = null;
            string gstSpReq = null;
            // ID_Context of the reservation's first UniqueID row; it is sent as the voucher
            // number.
            string crResId_CXT = "";
            string crProfType = null;
            string telTyp = null;
            string strBillInst = string.Empty;

            // Five slots per profile kind: 0 guest (ProfileType 1), 1 company (3), 2 travel agent
            // (4), 3 booker (5), 4 group (6). Each slot later fills the guest, company, agent,
            // booker or group object passed to the booking.
            string[] arrCmpCd = new string[5];
            string[] eMailArr = new string[5];
            string[] mgGender = new string[5];
            string[] mgFName = new string[5];
            string[] mgLName = new string[5];
            string[] mgTitle = new string[5];
            string[] mgTel = new string[5];
            string[] mgFax = new string[5];
            string[] mgAdd1 = new string[5];
            string[] mgAdd = new string[5];
            string[] mgCity = new string[5];
            string[] mgZip = new string[5];
            string[] mgStProv = new string[5];
            string[] mgCountry = new string[5];
            string[] Lst_CardHolderName = new string[5];
            string[] Lst_CardType = new string[5];
            string[] gsCardCode = new string[5];
            string[] gsCardNumber = new string[5];
            string[] gsExpireDate = new string[5];

            // Original Arabic address line and city, kept before fnConvertArabicToEnglish replaces
            // them; they go to the guest's Arabic address fields.
            string bAdd = "";
            string bCity = "";
            // Requestor ID, read only in the cancel branch and appended to the room comments when
            // set.
            string strMessUnm = null;
            string crWebRefCRS = null;
            string wbRefPms = null;
            string irNoPms1 = null;
            // Hotel setting read per rate through fnGetMultiRowAmendInd. For RESAV, a non-zero
            // value switches amends to the multi-row calls.
            int multiRateInd = 0;

            // Stay dates as text for the GDS log. The cancel branch keeps the date and time joined
            // by a space; the room loop keeps only the date part.
            string strArrDate = "";
            string strDeptDate = "";

            // Lists the arrival, departure and room-type code of the room stays that have a
            // TimeSpan and a matching RoomType. It is filled once per call when a reservation has
            // more than one room stay, and it is used to count identical rooms.
            DataTable crTravelFrmTIVo = new DataTable();
            crTravelFrmTIVo.Columns.Add("ArrivalDt");
            crTravelFrmTIVo.Columns.Add("DepartDt");
            crTravelFrmTIVo.Columns.Add("RoomTyId");

            // Previous room's arrival, departure and type, compared with the current room to mark
            // the first room of each identical group through roomBookLoop.
            string prevArr = string.Empty;
            string prevDep = string.Empty;
            string prevRoomType = string.Empty;
            bool roomBookLoop = false;

            // chmgrMode is the room's roomstaystatus or roomstatus, and crDunResNo its
            // roomreservation_id; both are passed to the booking object.
            string chmgrMode = "";
            string crDunResNo = "";
            // roomreservation_id values collected for amend messages and handed to each booking
            // call as crLstChmgrIds.
            List<string> lstCrsNo = new List<string>();
            // Set when a DUN modification's first RoomStay has RoomStatus CANCEL; the mode then
            // switches to cancel.
            bool blnCancelCreate = false;
            // Result of the latest HasArabicCharacters check, reused for city, address and names.
            bool blnConvert = false;
            Exception exErr;

            #region headerLoop
            DataTable hRQDt;
            // The header table matches the mode. Its generated row id links to POS and, for
            // bookings, to HotelReservation or HotelResModify.
            if (Mode == "C")
            {
                hRQDt = cDs.Tables["OTA_CancelRQ"];
            }
            else if (Mode == "A")
                hRQDt = cDs.Tables["OTA_HotelResModifyNotifRQ"];
            else
                hRQDt = cDs.Tables["OTA_HotelResNotifRQ"];

            // Returns false without an error message when the header table is absent.
            if (hRQDt == null)
                return false;

            // One pass per header row. A cancel returns at the end of its first pass, and any
            // exception inside a pass becomes an error XML and a false result.
            foreach (DataRow hRow in hRQDt.Rows)
            {
                try
                {
                    #region IDFetch
                    // Generated row ids are read with Convert.ToInt16, so an id above 32767 throws
                    // OverflowException and ends in the catch at the bottom of the pass.
                    int HRQId = 0, HMRId = 0, HCRId = 0;
                    if (Mode == "C")
                    {
                        HCRId = Convert.ToInt16(hRow["OTA_CancelRQ_Id"]);
                        crResStatus = hRow["CancelType"].ToString();
                    }
                    else if (Mode == "A")
                    {
                        HMRId = Convert.ToInt16(hRow["OTA_HotelResModifyNotifRQ_Id"]);
                        crResStatus = hRow["ResStatus"].ToString();

                        // DUN sends some cancellations as amend messages with ResStatus MODIFY.
                        // The first RoomStay's RoomStatus decides, and its roomreservation_id is
                        // kept for crCancelBookingDUN.
                        if (strGdsCode == "DUN" && Mode == "A")
                        {
                            crResStatus = hRow["ResStatus"].ToString();
                            if (crResStatus.ToUpper() == "MODIFY")
                            {
                                //Cancellation may arrive as a modification
                                string roomStatus = "";
                                var dtHeaderType = new DataTable();
                                if (cDs.Tables["RoomStay"] != null)
                                {
                                    dtHeaderType = cDs.Tables["RoomStay"];
                                    // Reads from the first RoomStay row; a RoomStay table without
                                    // rows or without these columns throws into the catch at the
                                    // bottom of the pass.
                                    if (dtHeaderType.Rows[0]["RoomStatus"] != null)
                                        roomStatus = dtHeaderType.Rows[0]["RoomStatus"].ToString().Trim();

                                    if (dtHeaderType.Rows[0]["roomreservation_id"] != null)
                                        crDunResNo = dtHeaderType.Rows[0]["roomreservation_id"].ToString().Trim();

                                    if (roomStatus.ToUpper().Trim() == "CANCEL")
                                    {
                                        blnCancelCreate = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // New bookings take the header id from OTA_HotelResNotifRQ_Id and the
                        // status from ResStatus, which is later passed to the create call.
                        HRQId = Convert.ToInt16(hRow["OTA_HotelResNotifRQ_Id"]);
                        crResStatus = hRow["ResStatus"].ToString();
                    }
                    #endregion IDFetch

                    #region headerValidation
                    try
                    {
                        // Header attributes are read in order, and a missing or non-numeric one
                        // stops the remaining reads without failing. The echo token is passed
                        // through RemoveSQLInjectionChar before it becomes the web token.
                        crEchoToken = hRow["EchoToken"].ToString();
                        crEchoToken = objCom.RemoveSQLInjectionChar(crEchoToken, ref strErr);
                        crTimeStamp = hRow["TimeStamp"].ToString();
                        crVersion = Convert.ToDecimal(hRow["Version"]);
                    }
                    catch (Exception ex)
                    {
                        exErr = ex;
                    }

                    #region POSValidate
                    // POS must exist and have a row under this header; otherwise the method
                    // returns false without setting crError.
                    DataTable crPOSDt = cDs.Tables["POS"];
                    if (crPOSDt == null)
                        return false;
                    DataRow[] dPOSRow;
                    if (Mode == "C")
                    {
                        dPOSRow = crPOSDt.Select("OTA_CancelRQ_Id = " + HCRId);
                        if (dPOSRow.Length == 0)
                            return false;
                    }
                    else if (Mode == "A")
                    {
                        dPOSRow = crPOSDt.Select("OTA_HotelResModifyNotifRQ_Id = " + HMRId);
                        if (dPOSRow.Length == 0)
                            return false;

                        // The switch happens only after the POS row is found, so the cancel branch
                        // below takes over this DUN message. crResMode changes as well, and the
                        // caller sees that afterwards.
                        if (strGdsCode == "DUN" && Mode == "A" && blnCancelCreate)
                        {
                            Mode = "C";
                            crResMode = "C";
                        }
                    }
                    else
                    {
                        dPOSRow = crPOSDt.Select("OTA_HotelResNotifRQ_Id = " + HRQId);
                        if (dPOSRow.Length == 0)
                            return false;
                    }

                    // POS_Id links to Source, and Source_Id links to BookingChannel, the chain
                    // that names the sending channel.
                    int crSourcePKID = Convert.ToInt16(dPOSRow[0]["POS_Id"]);
                    #endregion POSValidate

                    #region SourceValidate
                    DataTable crSrcDt = cDs.Tables["Source"];
                    if (crSrcDt == null)
                        return false;
                    DataRow[] dSrcRow = crSrcDt.Select("POS_Id = " + crSourcePKID);
                    if (dSrcRow.Length == 0)
                        return false;
                    int crSourceId = Convert.ToInt16(dSrcRow[0]["Source_Id"]);
                    #endregion SourceValidate

                    #region BookChannelValidate
                    // BookingChannel is optional here. Without it, crSource1 stays "" and
                    // crOtaShrtNm stays null.
                    DataTable crBookChlDt = cDs.Tables["BookingChannel"];
                    if (crBookChlDt != null)
                    {
                        DataRow[] dBookChlRow;
                        dBookChlRow = crBookChlDt.Select("Source_Id = " + crSourceId);
                        if (dBookChlRow.Length == 0)
                            return false;

                        // Type is kept in crIHResNo, and CompanyName goes through
                        // RemoveSQLInjectionChar into crSource1. crSource1 is the source key for
                        // the GDS user and OTA lookups and becomes the booking's web source code.
                        crIHResNo = dBookChlRow[0]["Type"].ToString();
                        crSource1 = dBookChlRow[0]["CompanyName"].ToString();
                        crSource1 = objCom.RemoveSQLInjectionChar(crSource1, ref strErr);

                        //To fill OtaShrtNm for OTA commission calculation
                        crOtaShrtNm = crSource1;
                    }
                    #endregion BookChannelValidate
                    #endregion headerValidation

                    #region CancelResCheckLoop
                    // Cancellation path. It collects the booking id, requestor, guest name and
                    // stay dates, records a GDS log row, passes the cancel-time charges to
                    // clsBookingCHMGR, and returns true unless the cancel failed without result
                    // text.
                    if (Mode == "C")
                    {
                        #region chkModeCancel
                        DataTable crBookingID = cDs.Tables["UniqueID"];
                        if (crBookingID == null)
                            return false;

                        // The UniqueID row with Type 14 gives the reservation id to cancel. If
                        // several exist, the last one wins; if none exists, crResId stays null.
                        foreach (DataRow dr in crBookingID.Rows)
                        {
                            crId = dr["Type"].ToString();
                            if (crId == "14")
                            {
                                crResId = dr["ID"].ToString();
                                crResId = objCom.RemoveSQLInjectionChar(crResId, ref strErr);
                            }
                        }

                        // RequestorID is optional. The ID of its last row, with apostrophes
                        // removed and passed through RemoveSQLInjectionChar, goes to strMessUnm.
                        DataTable crReqIDDt = cDs.Tables["RequestorID"];

                        if (crReqIDDt != null)
                        {
                            foreach (DataRow dr in crReqIDDt.Rows)
                            {
                                strMessUnm = dr["ID"].ToString();
                                strMessUnm = strMessUnm.Replace("'", "");
                            }
                            if (strMessUnm != "")
                                strMessUnm = objCom.RemoveSQLInjectionChar(strMessUnm, ref strErr);
                        }

                        // The first PersonName row gives the guest name for the log. The given
                        // name is cut to 30 characters, so a 35-character name keeps its first 30.
                        DataTable crTimeSpanDt = cDs.Tables["PersonName"];
                        if (crTimeSpanDt != null)
                        {
                            mgFName[0] = crTimeSpanDt.Rows[0]["GivenName"].ToString();
                            mgFName[0] = objCom.RemoveSQLInjectionChar(mgFName[0], ref strErr);

                            if (mgFName[0].Length > 30) mgFName[0] = mgFName[0].Substring(0, 30);

                            try
                            {
                                // A missing SurName column or an empty surname leaves the last
                                // name as "".
                                if (!string.IsNullOrEmpty(crTimeSpanDt.Rows[0]["SurName"].ToString()))
                                {
                                    mgLName[0] = crTimeSpanDt.Rows[0]["SurName"].ToString();
                                    mgLName[0] = objCom.RemoveSQLInjectionChar(mgLName[0], ref strErr);
                                }
                                else
                                    mgLName[0] = "";
                            }
                            catch (Exception ex)
                            {
                                exErr = ex;
                                mgLName[0] = "";
                            }
                        }
                        try
                        {
                            // ReservationTimeSpan must exist, or the cancel returns false. Parsing
                            // errors inside are ignored and leave the dates at their defaults.
                            DataTable dtTimeSpan = cDs.Tables["ReservationTimeSpan"];

                            if (dtTimeSpan == null)
                                return false;
                            // A Start of the form <date>T14:00 splits on 'T': the date part
                            // becomes dtFrom, 14:00 the arrival time, and strArrDate joins both
                            // with a space. Without a 'T', the whole value is parsed and the time
                            // defaults to 12:00.
                            string[] strTSZArr = dtTimeSpan.Rows[0]["Start"].ToString().Trim().Split('T');
                            if (strTSZArr.Length > 1)
                            {
                                dtFrom = Convert.ToDateTime(strTSZArr[0]);
                                strTimeArrwithT = strTSZArr[1];
                                strArrDate = strTSZArr[0] + " " + strTSZArr[1];
                            }
                            else
                            {
                                dtFrom = Convert.ToDateTime(dtTimeSpan.Rows[0]["Start"]);
                                strArrDate = dtTimeSpan.Rows[0]["Start"].ToString().Trim();
                                strTimeArrwithT = "12:00";
                            }
                            // End is handled the same way and gives the departure date, time and
                            // strDeptDate.
                            string[] strTSZAEnd = dtTimeSpan.Rows[0]["End"].ToString().Trim().Split('T');
                            if (strTSZAEnd.Length > 1)
                            {
                                dtTo = Convert.ToDateTime(strTSZAEnd[0]);
                                strTimeDeptwithT = strTSZAEnd[1];
                                strDeptDate = strTSZAEnd[0] + " " + strTSZAEnd[1];
                            }
                            else
                            {
                                dtTo = Convert.ToDateTime(dtTimeSpan.Rows[0]["End"]);
                                strDeptDate = dtTimeSpan.Rows[0]["End"].ToString().Trim();
                                strTimeDeptwithT = "12:00";
                            }
                        }
                        catch { }

                        // Room type and rate codes are blanked, so the cancel's GDS user lookup
                        // runs without them.
                        strRmType = "";
                        tRtCde = "";
                        tRtNm = "";

                        // This booking object carries the cancel: status 9, the channel's company
                        // name as source, the echo token, the header timestamp as crTimeSpan, and
                        // the current mode.
                        clsBookingCHMGR objBk = new clsBookingCHMGR();
                        objBk.crCompanyID = crCompanyID;
                        objBk.criHResId = crResId;
                        objBk.crStatus = 9;
                        objBk.crWebSourceCode = crSource1;
                        objBk.crWebToken = crEchoToken;
                        objBk.crTimeSpan = crTimeStamp;
                        objBk.crRMode = crResMode;
                        objBk.crPropertyID = PropertyIdInter;

                        objBk.crConString = crConString;
                        objBk.crGdsCode = strGdsCode;
                        objBk.crCompanyID = crCompanyID;

                        try
                        {
                            // Hotel code comes from the first BasicPropertyInfo row. A missing
                            // table or column leaves strHotelCode null.
                            DataTable dtBasics = cDs.Tables["BasicPropertyInfo"];

                            strHotelCode = dtBasics.Rows[0]["HotelCode"].ToString().Trim();
                            strHotelCode = objCom.RemoveSQLInjectionChar(strHotelCode, ref strErr);
                        }
                        catch (Exception ex)
                        {
                            exErr = ex;
                        }

                        crUId = objBk.crGetGDSUserRmRt(crSource1, strHotelCode, strRmType, tRtCde, crResId, strGdsCode);
                        // Sets the static IsDBool from the current culture's short date pattern:
                        // true when it starts with D, false when it starts with M, unchanged
                        // otherwise. Being static, the value is shared by all instances.
                        string dtFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                        if (dtFormat.Substring(0, 1).ToString().ToUpper() == "M")
                            IsDBool = false;
                        else if (dtFormat.Substring(0, 1).ToString().ToUpper() == "D")
                            IsDBool = true;

                        // The property and GDS code are read back from objBk; a null property id
                        // becomes "" so that Trim below can run.
                        crPropID = objBk.crPropertyID;
                        crGDSCde = objBk.crGdsCode;

                        if ((objBk.crPropertyID == null))
                            objBk.crPropertyID = "";

                        // Looks up the RS post URL, creates the GDS log row with the guest name
                        // and dates, then updates it with the user id and crGdsSNo. Unlike the
                        // Trans variants used for bookings, these calls take no command object.
                        clsGDSInterCHMGR objGDSInt = new clsGDSInterCHMGR();
                        objGDSInt.crConString = crConString;
                        crPostURL = objGDSInt.crSelectPostURL(crCompanyID, objBk.crGdsCode, objBk.crPropertyID.Trim(), "RS");
                        crGdsSNo = objGDSInt.CreateGDSLog(crCompanyID.Trim(), objBk.crGdsCode, strHotelCode, crLogDt, "RS", crPostURL, objBk.crWebToken,
                                    objBk.crRoomType, objBk.crRateCode, crResId, mgFName[0], mgLName[0], strArrDate, strDeptDate);

                        objGDSInt.UpdateGDSData(crCompanyID.Trim(), objBk.crGdsCode, strHotelCode, crLogDt, crGdsDataSNo, 0, "", crUId,
                                    false, 0, crGdsSNo, crResId, 0);

                        // Reads charges from the first Total row in a fixed order. A missing or
                        // non-numeric column throws and skips the rest, including the assignments
                        // to objBk, so the cancel then carries none of these amounts.
                        try
                        {
                            DataTable dtTotal = new DataTable();
                            if (cDs.Tables["Total"] != null)
                            {
                                dtTotal = cDs.Tables["Total"];
                                if (dtTotal.Rows[0]["Commission"] != null) decCommission = Convert.ToDecimal(dtTotal.Rows[0]["Commission"].ToString().Trim());
                                if (dtTotal.Rows[0]["CommissionCGST"] != null) decCGST = Convert.ToDecimal(dtTotal.Rows[0]["CommissionCGST"].ToString().Trim());
                                if (dtTotal.Rows[0]["CommissionSGST"] != null) decSGST = Convert.ToDecimal(dtTotal.Rows[0]["CommissionSGST"].ToString().Trim());

                                if (dtTotal.Rows[0]["CancelChr"] != null) decCancelChrges = Convert.ToDecimal(dtTotal.Rows[0]["CancelChr"].ToString().Trim());
                                if (dtTotal.Rows[0]["FareRefund"] != null) decFairRefund = Convert.ToDecimal(dtTotal.Rows[0]["FareRefund"].ToString().Trim());

                                if (dtTotal.Rows[0]["Cancelchrcgst"] != null) decCancelChrgesCgst = Convert.ToDecimal(dtTotal.Rows[0]["Cancelchrcgst"].ToString().Trim());
                                if (dtTotal.Rows[0]["Cancelchrsgst"] != null) decCancelChrgesSgst = Convert.ToDecimal(dtTotal.Rows[0]["Cancelchrsgst"].ToString().Trim());
                                if (dtTotal.Rows[0]["Tariffcgst"] != null) decCancelTariffCgst = Convert.ToDecimal(dtTotal.Rows[0]["Tariffcgst"].ToString().Trim());
                                if (dtTotal.Rows[0]["Tariffsgst"] != null) decCancelTariffSgst = Convert.ToDecimal(dtTotal.Rows[0]["Tariffsgst"].ToString().Trim());
                                if (dtTotal.Rows[0]["BankingCharge"] != null) decBankChrgeInCancel = Convert.ToDecimal(dtTotal.Rows[0]["BankingCharge"].ToString().Trim());

                                // The amounts are handed over as strings in the current culture's
                                // decimal format.
                                objBk.crCommissionAmtV2 = decCommission.ToString();
                                objBk.crCgstAmt = decCGST.ToString();
                                objBk.crSgstAmt = decSGST.ToString();
                                objBk.crCancelChargeAmt = decCancelChrges.ToString();
                                objBk.crFairRefund = decFairRefund.ToString();
                                objBk.crCancelCharCgst = decCancelChrgesCgst.ToString();
                                objBk.crCancelCharSgst = decCancelChrgesSgst.ToString();
                                objBk.crCancelTarfCgst = decCancelTariffCgst.ToString();
                                objBk.crCancelTarfSgst = decCancelTariffSgst.ToString();
                                objBk.crCancelBankChrges = decBankChrgeInCancel.ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            exErr = ex;
                        }

                        // DUN cancels go through crCancelBookingDUN with the roomreservation_id
                        // from the header check; other channels cancel by web token and hotel
                        // code.
                        bool crstatus = false;
                        if (strGdsCode == "DUN")
                            crstatus = objBk.crCancelBookingDUN(objBk.crWebToken, strHotelCode, crDunResNo);
                        else
                            crstatus = objBk.crCancelBooking(objBk.crWebToken, strHotelCode);

                        crData = objBk.crResult;

                        // A failed cancel that still produced result text carries on and returns
                        // true, with that text in crData for the caller. Only an empty result
                        // returns false.
                        if (!crstatus)
                        {
                            if (crData == "")
                                return false;
                        }

                        // Notifies the interface with mode C and the reservation id; errors here
                        // do not change the result.
                        try
                        {
                            objCom = new clsCommonData();
                            objCom.fnCallInterfaceCommon(crCompanyID, crConString, "C", crResId, crGDSCde, PropertyIdInter);

                        }
                        catch (Exception ex)
                        {
                            exErr = ex;
                        }

                        // The cancel ends the whole method here, so further header rows are not
                        // processed.
                        return true;
                        #endregion chkModeCancel

                    }

                    #endregion CancelResCheckLoop

                    #region bookMethodInit
                    // Bookings read their reservation rows from HotelResModify for amends and from
                    // HotelReservation for new bookings.
                    DataTable crBookDt;

                    if (Mode == "A")
                    {
                        crBookDt = cDs.Tables["HotelResModify"];
                    }
                    else
                    {
                        crBookDt = cDs.Tables["HotelReservation"];
                    }
                    try
                    {
                        #region detailsFehupl
                        DataTable dtRoomStay = new DataTable();
                        dtRoomStay = cDs.Tables["RoomStay"];

                        // Market code and source of business are taken from the first RoomStay row
                        // only when that table has more than two columns. Empty values skip
                        // RemoveSQLInjectionChar. Missing columns or rows are ignored, and the
                        // fields then keep their previous values.
                        if (dtRoomStay.Columns.Count > 2)
                        {
                            if (dtRoomStay.Rows[0]["MarketCode"] != null) strMarkSeg = dtRoomStay.Rows[0]["MarketCode"].ToString().Trim();
                            if (dtRoomStay.Rows[0]["SourceOfBusiness"] != null) strBusiSrc = dtRoomStay.Rows[0]["SourceOfBusiness"].ToString().Trim();

                            if (strMarkSeg != "") strMarkSeg = objCom.RemoveSQLInjectionChar(strMarkSeg, ref strErr);

                            if (strBusiSrc != "") strBusiSrc = objCom.RemoveSQLInjectionChar(strBusiSrc, ref strErr);

                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        exErr = ex;
                    }
                    #endregion
                    #region bookingRow
                    // One pass per reservation row. Each pass opens its own shared command for the
                    // rooms and closes it after the net-tariff step.
                    foreach (DataRow crBookRow in crBookDt.Rows)
                    {
                        #region BookArrDetailsInit
                        // For amends, the row's HotelResModifies_Id is used as HrmsId, and the
                        // child tables are searched by HotelResModify_Id with that value. New
                        // bookings use HotelReservation_Id.
                        int HrmsId = 0, HrsId = 0;
                        if (Mode == "A") HrmsId = Convert.ToInt16(crBookRow["HotelResModifies_Id"]);
                        else HrsId = Convert.ToInt16(crBookRow["HotelReservation_Id"]);
                        // CreateDateTime is required on the reservation row; a missing or
                        // unparsable value throws and ends in the catch at the bottom of the pass.
                        timestamp = Convert.ToDateTime(crBookRow["CreateDateTime"]);
                        #endregion
                        #region BookingInfoFetch
                        #region UniqueIDHdrFetch
                        DataTable crBIDDt = cDs.Tables["UniqueID"];
                        if (crBIDDt == null)
                            return false;

                        // The reservation must have UniqueID rows; without them crError names the
                        // parent element and the method returns false.
                        DataRow[] crBIDRow;
                        if (Mode == "A")
                        {
                            crBIDRow = crBIDDt.Select("HotelResModify_Id = " + HrmsId);
                            if (crBIDRow.Length == 0)
                            {
                                crError = "Element Missing - HotelResModify/UniqueID";
                                return false;
                            }
                        }
                        else
                        {
                            crBIDRow = crBIDDt.Select("HotelReservation_Id = " + HrsId);
                            if (crBIDRow.Length == 0)
                            {
                                crError = "Element Missing - HotelReservation/UniqueID";
                                return false;
                            }
                        }
                        // UniqueID Type 10 gives the CRS number and Type 14 the reservation id,
                        // both passed through RemoveSQLInjectionChar. ID_Context is always read
                        // from the first matching row and becomes the voucher number.
                        for (int uId = 0; uId < crBIDRow.Length; uId++)
                        {
                            DataRow crUserValRow = crBIDRow[uId];
                            crId = crUserValRow["Type"].ToString();
                            if (crId == "10")
                            {
                                crCrsNo = crUserValRow["ID"].ToString();
                                crCrsNo = objCom.RemoveSQLInjectionChar(crCrsNo, ref strErr);
                            }
                            if (crId == "14")
                            {
                                crResId = crUserValRow["ID"].ToString();
                                crResId = objCom.RemoveSQLInjectionChar(crResId, ref strErr);
                            }
                            try
                            {
                                crResId_CXT = crBIDRow[0]["ID_Context"].ToString();
                                crResId_CXT = objCom.RemoveSQLInjectionChar(crResId_CXT, ref strErr);
                            }
                            catch (Exception ex)
                            {
                                exErr = ex;
                            }
                        }
                        #endregion UniqueIDHdrFetch
                        #region globalInfoHdrFetch
                        // ResGlobalInfo under the reservation is required, but a missing one
                        // returns false without an error text.
                        DataTable crGlobDt = cDs.Tables["ResGlobalInfo"];
                        if (crGlobDt == null)
                            return false;
                        DataRow[] crGlobRow;
                        if (Mode == "A")
                        {
                            crGlobRow = crGlobDt.Select("HotelResModify_Id = " + HrmsId);
                            if (crGlobRow.Length == 0)
                                return false;
                        }
                        else
                        {
                            crGlobRow = crGlobDt.Select("HotelReservation_Id = " + HrsId);
                            if (crGlobRow.Length == 0)
                                return false;
                        }

                        // ResGlobalInfo_Id later finds the global comments and the global Total
                        // row.
                        int gloID = Convert.ToInt16(crGlobRow[0]["ResGlobalInfo_Id"]);
                        #endregion globalInfoHdrFetch
                        #endregion BookingInfoFetch

                        #region bookingDetailsFetch
                        #region RoomstaysFetch
                        DataTable crRSDt = cDs.Tables["RoomStays"];
                        if (crRSDt == null)
                            return false;

                        DataRow[] crRSRow;
                        if (Mode == "A")
                        {
                            crRSRow = crRSDt.Select("HotelResModify_Id = " + HrmsId);
                        }
                        else
                        {
                            crRSRow = crRSDt.Select("HotelReservation_Id = " + HrsId);
                        }

                        // A reservation must have a RoomStays row; its id then selects the
                        // RoomStay rows that make up the room loop.
                        if (crRSRow.Length == 0)
                        {
                            crError = "Element Missing - RoomStays";
                            return false;
                        }

                        int rmStsId = Convert.ToInt16(crRSRow[0]["RoomStays_Id"]);
                        #endregion RoomstaysFetch

                        #region RoomStayFetch
                        DataTable crRoomDt = cDs.Tables["RoomStay"];
                        if (crRoomDt == null)
                            return false;

                        // crRSRow is reused: from here on it holds this reservation's RoomStay
                        // rows, one per room.
                        crRSRow = crRoomDt.Select("RoomStays_Id = " + rmStsId);
                        if (crRSRow.Length == 0)
                        {
                            crError = "Element Missing - RoomStay";
                            return false;
                        }

                        // For amends, roomreservation_id is collected from each row of the
                        // RoomStay table, not just this reservation's rows, and the list keeps
                        // growing across reservation rows.
                        if (Mode == "A")
                        {
                            try
                            {
                                for (int intRms = 0; intRms < crRoomDt.Rows.Count; intRms++)
                                {
                                    if (crRoomDt.Rows[intRms]["roomreservation_id"] != null)
                                        lstCrsNo.Add(crRoomDt.Rows[intRms]["roomreservation_id"].ToString().Trim());
                                }
                            }
                            catch (Exception ex)
                            {
                                exErr = ex;
                            }
                        }
                        #endregion RoomStayFetch
                        #region bLooprooms

                        // blBlockRes is false for the first room and true afterwards; it is passed
                        // to each create or amend call.
                        bool blBlockRes = false;
                        // Opens the command shared by the lookups and booking calls in the room
                        // loop and by the net-tariff queries after it.
                        SqlCommand odcmdCheck = objDb.wsOpenConnection(crConString, true);
                        // Stays true while the loop runs. An early return leaves it true, so the
                        // finally block closes the connection. Normal completion or an exception
                        // sets it false and leaves closing to later code.
                        bool blRmLoopRtn = true;
                        try
                        {
                        for (int rId = 0; rId < crRSRow.Length; rId++)
                        {
                            #region roomLoopFetchInit
                            clsCommission clsCom = new clsCommission();
                            // crRScnt is the number of room stays in the reservation. crRmCnt
                            // starts at the same value and is lowered to the size of this room's
                            // identical group.
                            int crRScnt = crRSRow.Length;

                            int crRmCnt = crRSRow.Length;
                            int rsId = Convert.ToInt16(crRSRow[rId]["RoomStay_Id"]);
                            DataRow[] crDtlRow;
                            DataRow[] crProfRow;
                            try
                            {
                                // roomstaystatus gives chmgrMode, and roomstatus overrides it when
                                // present. roomreservation_id becomes crDunResNo and goes through
                                // RemoveSQLInjectionChar when not empty. Each read may fail
                                // without stopping the room.
                                chmgrMode = "";
                                crDunResNo = "";

                                if (crRSRow[rId]["roomreservation_id"] != null) crDunResNo = crRSRow[rId]["roomreservation_id"].ToString().Trim();

                                try
                                {
                                    if (crRSRow[rId]["roomstaystatus"] != null) chmgrMode = crRSRow[rId]["roomstaystatus"].ToString().Trim();
                                }
                                catch (Exception ex)
                                {
                                    exErr = ex;
                                }

                                try
                                {
                                    if (crRSRow[rId]["roomstatus"] != null) chmgrMode = crRSRow[rId]["roomstatus"].ToString().Trim();
                                }
                                catch (Exception ex)
                                {
                                    exErr = ex;
                                }

                                if (crDunResNo != "") crDunResNo = objCom.RemoveSQLInjectionChar(crDunResNo, ref strErr);
                            }
                            catch (Exception ex)
                            {
                                exErr = ex;
                            }
                            #endregion roomLoopFetchInit
                            #region roomLoopGuestTypes
                            // GuestCounts under this room stay, then its GuestCount rows; both
                            // must exist, or crError names the missing one.
                            DataTable crRMGstCnt = cDs.Tables["GuestCounts"];
                            if (crRMGstCnt == null)
                                return false;
                            DataRow[] crRMGstCntRow = crRMGstCnt.Select("RoomStay_Id = " + rsId);
                            if (crRMGstCntRow.Length == 0)
                            {
                                crError = "Element Missing - GuestCounts";
                                return false;
                            }
                            int rmGstCntId = Convert.ToInt16(crRMGstCntRow[0]["GuestCounts_Id"]);
                            #endregion roomLoopGuestTypes

                            #region roomLoopGuestCount
                            crRMGstCnt = cDs.Tables["GuestCount"];
                            if (crRMGstCnt == null)
                                return false;
                            crRMGstCntRow = crRMGstCnt.Select("GuestCounts_Id = " + rmGstCntId);
                            if (crRMGstCntRow.Length == 0)
                            {
                                crError = "Element Missing - GuestCount";
                                return false;
                            }
                            // Counts are reset for each room. AgeQualifyingCode 10 fills adults, 8
                            // fills child1 and 7 fills infants, and other codes are ignored. A
                            // count above 255 or a non-numeric count is skipped by the catch and
                            // leaves that count at 0.
                            bAdult = 0; bChild1 = 0; bInfant = 0;
                            for (int gpcId = 0; gpcId < crRMGstCntRow.Length; gpcId++)
                            {
                                try
                                {
                                    strAgeQualCde = crRMGstCntRow[gpcId]["AgeQualifyingCode"].ToString();
                                    if (strAgeQualCde == "10") bAdult = Convert.ToByte(crRMGstCntRow[gpcId]["Count"]);
                                    if (strAgeQualCde == "8") bChild1 = Convert.ToByte(crRMGstCntRow[gpcId]["Count"]);
                                    if (strAgeQualCde == "7") bInfant = Convert.ToByte(crRMGstCntRow[gpcId]["Count"]);
                                }
                                catch (Exception ex)
                                {
                                    exErr = ex;
                                }
                            }

                            #endregion roomLoopGuestCount

                            #region roomLoopTimeSpan

                            // Room dates come from TimeSpan, not ReservationTimeSpan. Unlike the
                            // cancel branch, strArrDate and strDeptDate keep only the date part.
                            DataTable crTSpDt = cDs.Tables["TimeSpan"];
                            if (crTSpDt == null)
                                return false;

                            crDtlRow = crTSpDt.Select("RoomStay_Id = " + rsId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - TimeSpan";
                                return false;
                            }

                            // Example: <date>T14:00 gives dtFrom from the date part, arrival time
                            // 14:00 and strArrDate equal to the date part. A value without 'T' is
                            // parsed whole, with time 12:00.
                            string[] strTSArr = crDtlRow[0]["Start"].ToString().Trim().Split('T');
                            if (strTSArr.Length > 1)
                            {
                                dtFrom = Convert.ToDateTime(strTSArr[0]);
                                strTimeArrwithT = strTSArr[1];
                                strArrDate = strTSArr[0];
                            }
                            else
                            {
                                dtFrom = Convert.ToDateTime(crDtlRow[0]["Start"]);
                                strArrDate = crDtlRow[0]["Start"].ToString();
                                strTimeArrwithT = "12:00";
                            }
                            string[] strTSAEnd = crDtlRow[0]["End"].ToString().Trim().Split('T');
                            if (strTSAEnd.Length > 1)
                            {
                                dtTo = Convert.ToDateTime(strTSAEnd[0]);
                                strDeptDate = strTSAEnd[0];
                                strTimeDeptwithT = strTSAEnd[1];
                            }
                            else
                            {
                                dtTo = Convert.ToDateTime(crDtlRow[0]["End"]);
                                strDeptDate = crDtlRow[0]["End"].ToString();
                                strTimeDeptwithT = "12:00";
                            }
                            #endregion roomLoopTimeSpan

                            #region roomLoopBasicInfo

                            // Hotel code comes from this room's BasicPropertyInfo and is used for
                            // the lookups, logs and the booking's crHotelCode that follow.
                            DataTable crBPInfoDt = cDs.Tables["BasicPropertyInfo"];
                            if (crBPInfoDt == null)
                                return false;
                            crDtlRow = crBPInfoDt.Select("RoomStay_Id = " + rsId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - BasicPropertyInfo";
                                return false;
                            }
                            strHotelCode = crDtlRow[0]["HotelCode"].ToString();
                            #endregion roomLoopBasicInfo

                            #region roomLoopGuestCountResGuest

                            // ResGuests are matched at reservation level, so all rooms of a
                            // reservation search the same ResGuest list.
                            DataTable crResGuestDt = cDs.Tables["ResGuests"];
                            if (crResGuestDt == null)
                                return false;

                            if (Mode == "A")
                            {
                                crDtlRow = crResGuestDt.Select("HotelResModify_Id = " + HrmsId);
                            }
                            else
                            {
                                crDtlRow = crResGuestDt.Select("HotelReservation_Id = " + HrsId);
                            }

                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - ResGuests";
                                return false;
                            }
                            int rgsId = Convert.ToInt16(crDtlRow[0]["ResGuests_Id"]);

                            crResGuestDt = cDs.Tables["ResGuest"];
                            if (crResGuestDt == null)
                                return false;

                            crDtlRow = crResGuestDt.Select("ResGuests_ID = " + rgsId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - ResGuest";
                                return false;
                            }
                            int rgId = Convert.ToInt16(crDtlRow[rId < crDtlRow.Length ? rId : 0]["ResGuest_Id"]);   // the room's own guest of this reservation, else its first

                            #endregion roomLoopGuestCountResGuest

                            #region roomLoopBookerInfo

                            #region bkProfCheck

                            // Profiles under the chosen guest, then ProfileInfo under those
                            // Profiles; both must exist, or the method returns false with crError
                            // set.
                            DataTable crIntBookDt = cDs.Tables["Profiles"];
                            if (crIntBookDt == null)
                                return false;

                            crDtlRow = crIntBookDt.Select("ResGuest_Id = " + rgId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - Profiles";
                                return false;
                            }
                            int prfId = Convert.ToInt16(crDtlRow[0]["Profiles_Id"]);

                            DataTable crProfDt = cDs.Tables["ProfileInfo"];
                            // crProfInfoDt keeps the whole ProfileInfo table for the loop below,
                            // while crProfDt is reused for other tables.
                            DataTable crProfInfoDt = cDs.Tables["ProfileInfo"];
                            if (crProfDt == null)
                                return false;
                            crDtlRow = crProfDt.Select("Profiles_Id = " + prfId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - ProfileInfo";
                                return false;
                            }

                            #endregion bkProfCheck

                            #region profileInfoCheck
                            // The full UniqueID table is reloaded so that company, agent and group
                            // codes can be found by Type.
                            crBIDDt = cDs.Tables["UniqueID"];
                            foreach (string[] prfArr in new[] { arrCmpCd, eMailArr, mgGender, mgFName, mgLName, mgTitle, mgTel, mgFax, mgAdd1, mgAdd, mgCity, mgZip, mgStProv, mgCountry, Lst_CardHolderName, Lst_CardType, gsCardCode, gsCardNumber, gsExpireDate })
                                Array.Clear(prfArr, 0, prfArr.Length);      // each room keeps only what its own profile gives, not an earlier room's
                            // One pass per ProfileInfo row in the whole table. For AXR the pass
                            // number is used directly as ProfileInfo_Id. For other codes each pass
                            // takes the first ProfileInfo under this guest's Profiles, so later
                            // passes go over that profile again.
                            for (int rowcnt = 0; rowcnt < crProfInfoDt.Rows.Count; rowcnt++)
                            {
                                int prfInfId = 0;

                                if (crGDSCde == "AXR")
                                {
                                    prfInfId = rowcnt;
                                }
                                else
                                {
                                    prfInfId = Convert.ToInt16(crProfInfoDt.Select("Profiles_Id = " + prfId)[0]["ProfileInfo_Id"]);
                                }

                                crProfDt = cDs.Tables["Profile"];
                                if (crProfDt == null)
                                    return false;
                                // If no Profile has that ProfileInfo_Id, the lookup retries with
                                // id 0. If that also finds nothing, indexing the empty result
                                // throws and ends in the catch at the bottom of the pass.
                                crProfRow = crProfDt.Select("ProfileInfo_Id = " + prfInfId);
                                if (crProfRow.Length == 0)
                                {
                                    prfInfId = 0;
                                    crProfRow = crProfDt.Select("ProfileInfo_Id = " + prfInfId);
                                }
                                int crInfId = Convert.ToInt16(crProfRow[0]["Profile_Id"]);

                                // ProfileType picks the slot: 1 guest, 3 company, 4 travel agent,
                                // 5 booker, 6 group. Other types add nothing.
                                crProfType = crProfRow[0]["ProfileType"].ToString();
                                crProfType = objCom.RemoveSQLInjectionChar(crProfType, ref strErr);
                                if (crProfType == "1")
                                {
                                    #region customerProfile
                                    // Guest profile (slot 0). The Customer row under this Profile
                                    // supplies the keys for email, name, phone, address, country
                                    // and payment card.
                                    crProfDt = cDs.Tables["Customer"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Profile_Id = " + crInfId);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    int cust_Id = Convert.ToInt16(crProfRow[0]["Customer_Id"]);
                                    try
                                    {
                                        // Email is read from the first row of the Email table, not
                                        // filtered by customer. Without that table or column, the
                                        // Customer row's Email column is used instead.
                                        crProfDt = cDs.Tables["Email"];
                                        eMailArr[0] = crProfDt.Rows[0]["Email_Text"].ToString().Trim();
                                        eMailArr[0] = objCom.RemoveSQLInjectionChar(eMailArr[0], ref strErr);
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        try
                                        {
                                            crProfDt = cDs.Tables["Customer"];
                                            if (crProfDt == null)
                                                return false;
                                            crProfRow = crProfDt.Select("Profile_Id = " + crInfId);
                                            if (crProfRow.Length == 0)
                                                return false;
                                            eMailArr[0] = crProfRow[0]["Email"].ToString();
                                        }
                                        catch (Exception exe) { }
                                    }

                                    // PersonName under the customer is required. Apostrophes are
                                    // removed and the given name is cut to 30 characters.
                                    crProfDt = cDs.Tables["PersonName"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    mgFName[0] = crProfRow[0]["GivenName"].ToString();
                                    mgFName[0] = mgFName[0].Replace("'", "");
                                    if (mgFName[0].Length > 30) mgFName[0] = mgFName[0].Substring(0, 30);
                                    try
                                    {
                                        // Surname and title fall back to "" when the column is
                                        // missing or empty.
                                        if (!string.IsNullOrEmpty(crProfRow[0]["Surname"].ToString()))
                                        {
                                            mgLName[0] = crProfRow[0]["Surname"].ToString();
                                            mgLName[0] = mgLName[0].Replace("'", "");
                                        }
                                        else
                                            mgLName[0] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgLName[0] = "";
                                    }

                                    try
                                    {
                                        if (!string.IsNullOrEmpty(crProfRow[0]["NameTitle"].ToString()))
                                        {
                                            mgTitle[0] = crProfRow[0]["NameTitle"].ToString();
                                            mgTitle[0] = mgTitle[0].Replace("'", "");
                                        }
                                        else
                                            mgTitle[0] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgTitle[0] = "";
                                    }
                                    try
                                    {
                                        // PhoneTechType 1 is stored as the phone and 3 as the fax,
                                        // with later rows of a type replacing earlier ones.
                                        // Without a PhoneTechType column, the number is taken as
                                        // the phone.
                                        crProfDt = cDs.Tables["Telephone"];
                                        DataRow[] crCustRows;
                                        crCustRows = crProfDt.Select("Customer_Id = " + cust_Id);
                                        for (int ten = 0; ten < crCustRows.Length; ten++)
                                        {
                                            try
                                            {
                                                telTyp = crCustRows[ten]["PhoneTechType"].ToString();
                                                telTyp = telTyp.Replace("'", "");
                                            }
                                            catch (Exception ex)
                                            {
                                                exErr = ex;
                                                mgTel[0] = crCustRows[ten]["PhoneNumber"].ToString();
                                                mgTel[0] = objCom.RemoveSQLInjectionChar(mgTel[0], ref strErr);
                                            }
                                            try
                                            {
                                                if (telTyp == "1")
                                                {
                                                    mgTel[0] = crCustRows[ten]["PhoneNumber"].ToString();
                                                    mgTel[0] = objCom.RemoveSQLInjectionChar(mgTel[0], ref strErr);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                exErr = ex;
                                                mgTel[0] = "";
                                            }
                                            try
                                            {
                                                if (telTyp == "3")
                                                {
                                                    mgFax[0] = crCustRows[ten]["PhoneNumber"].ToString();
                                                    mgFax[0] = objCom.RemoveSQLInjectionChar(mgFax[0], ref strErr);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                exErr = ex;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        // A missing Telephone table blanks every phone slot, not
                                        // only the guest's.
                                        mgTel[0] = "";
                                        mgTel[1] = "";
                                        mgTel[2] = "";
                                        mgTel[3] = "";
                                        mgTel[4] = "";
                                    }
                                    try
                                    {
                                        // Address under the customer. Address_Id is kept in
                                        // mgAdd[0] only as the key for AddressLine and
                                        // CountryName. A city containing Arabic letters is kept in
                                        // bCity and replaced by the result of
                                        // fnConvertArabicToEnglish.
                                        crProfDt = cDs.Tables["Address"];
                                        crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);

                                        if (crProfDt.Columns.Contains("Address_Id"))
                                            mgAdd[0] = crProfRow[0]["Address_Id"].ToString();

                                        mgCity[0] = crProfRow[0]["CityName"].ToString();
                                        blnConvert = HasArabicCharacters(mgCity[0]);
                                        if (blnConvert)
                                        {
                                            bCity = mgCity[0];
                                            mgCity[0] = fnConvertArabicToEnglish(mgCity[0]);
                                            mgCity[0] = objCom.RemoveSQLInjectionChar(mgCity[0], ref strErr);
                                        }
                                        mgZip[0] = crProfRow[0]["PostalCode"].ToString();
                                        mgZip[0] = objCom.RemoveSQLInjectionChar(mgZip[0], ref strErr);
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    try
                                    {
                                        // Address text comes from an AddressLine column when
                                        // Address has one. Otherwise the AddressLine rows for the
                                        // Address_Id are joined with a space after each and values
                                        // equal to "0" are skipped, so values A and B give "A B ".
                                        // Arabic text is kept in bAdd and converted.
                                        if (crProfDt.Columns.Contains("AddressLine"))
                                        {
                                            mgAdd1[0] = crProfRow[0]["AddressLine"].ToString();
                                            blnConvert = HasArabicCharacters(mgAdd1[0]);
                                            if (blnConvert)
                                            {
                                                bAdd = mgAdd1[0];
                                                mgAdd1[0] = fnConvertArabicToEnglish(mgAdd1[0]);
                                                mgAdd1[0] = objCom.RemoveSQLInjectionChar(mgAdd1[0], ref strErr);
                                            }
                                            else
                                                mgAdd1[0] = objCom.RemoveSQLInjectionChar(mgAdd1[0], ref strErr);
                                        }
                                        else
                                        {
                                            crProfDt = cDs.Tables["AddressLine"];
                                            if (crProfDt != null)
                                            {
                                                mgAdd1[0] = "";
                                                // The filter uses the stored Address_Id text; when
                                                // mgAdd[0] is null the expression ends at '=' and
                                                // throws into the surrounding catch, leaving the
                                                // address line empty.
                                                DataRow[] crAddRow = crProfDt.Select("Address_Id=" + mgAdd[0]);
                                                for (int z = 0; z < crAddRow.Length; z++)
                                                {
                                                    if (crAddRow[z].ItemArray[0].ToString() != "0")
                                                        mgAdd1[0] = mgAdd1[0] + crAddRow[z].ItemArray[0].ToString().Trim() + " ";
                                                }

                                                if (mgAdd1[0] != null)
                                                {
                                                    blnConvert = HasArabicCharacters(mgAdd1[0]);
                                                    if (blnConvert)
                                                    {
                                                        bAdd = mgAdd1[0];
                                                        mgAdd1[0] = fnConvertArabicToEnglish(mgAdd1[0]);
                                                        mgAdd1[0] = objCom.RemoveSQLInjectionChar(mgAdd1[0], ref strErr);
                                                    }
                                                    else
                                                        mgAdd1[0] = objCom.RemoveSQLInjectionChar(mgAdd1[0], ref strErr);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    try
                                    {
                                        // Country is the first column of the CountryName row for
                                        // this address, or the second column when that read fails.
                                        crProfDt = cDs.Tables["CountryName"];
                                        crProfRow = crProfDt.Select("Address_Id = " + mgAdd[0]);

                                        try
                                        {
                                            mgCountry[0] = crProfRow[0][0].ToString();
                                            mgCountry[0] = objCom.RemoveSQLInjectionChar(mgCountry[0], ref strErr);
                                        }
                                        catch (Exception ex)
                                        {
                                            exErr = ex;
                                            mgCountry[0] = crProfRow[0][1].ToString();
                                            mgCountry[0] = objCom.RemoveSQLInjectionChar(mgCountry[0], ref strErr);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    try
                                    {
                                        // When no country was found above, CountryName_Text of the
                                        // matching CountryName row is tried.
                                        if (mgCountry[0] == null)
                                        {
                                            crProfDt = cDs.Tables["CountryName"];
                                            if (crProfDt != null)
                                            {
                                                crProfRow = crProfDt.Select("Address_Id=" + mgAdd[0]);
                                            }
                                            mgCountry[0] = crProfRow[0]["CountryName_Text"].ToString();
                                            mgCountry[0] = objCom.RemoveSQLInjectionChar(mgCountry[0], ref strErr);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;

                                    }
                                    #endregion customerProfile
                                    #region paymentInitialise
                                    try
                                    {
                                        // PaymentForm under the customer is optional, but once it
                                        // exists a PaymentCard row is required, or the method
                                        // returns false.
                                        crProfDt = cDs.Tables["PaymentForm"];
                                        if (crProfDt != null)
                                        {
                                            crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                            if (crProfRow.Length != 0)
                                            {
                                                int Payment_Id = Convert.ToInt16(crProfRow[0]["PaymentForm_Id"]);

                                                DataTable crPayFormDt = cDs.Tables["PaymentCard"];
                                                if (crPayFormDt == null)
                                                    return false;
                                                crProfRow = crPayFormDt.Select("PaymentForm_Id = " + Payment_Id);
                                                if (crProfRow.Length == 0)
                                                    return false;
                                                // Card holder, code, number and expiry go through
                                                // RemoveSQLInjectionChar; the card type is stored as
                                                // read, and the guest later gets CardCode as its
                                                // card type.
                                                Lst_CardHolderName[0] = crProfRow[0]["CardHolderName"].ToString();
                                                Lst_CardHolderName[0] = objCom.RemoveSQLInjectionChar(Lst_CardHolderName[0], ref strErr);
                                                Lst_CardType[0] = crProfRow[0]["CardType"].ToString();
                                                gsCardCode[0] = crProfRow[0]["CardCode"].ToString();
                                                gsCardCode[0] = objCom.RemoveSQLInjectionChar(gsCardCode[0], ref strErr);
                                                gsCardNumber[0] = crProfRow[0]["CardNumber"].ToString();
                                                gsCardNumber[0] = objCom.RemoveSQLInjectionChar(gsCardNumber[0], ref strErr);
                                                gsExpireDate[0] = crProfRow[0]["ExpireDate"].ToString();
                                                gsExpireDate[0] = objCom.RemoveSQLInjectionChar(gsExpireDate[0], ref strErr);

                                                // An expiry in MMYY form becomes MM/01/YY, and a
                                                // blank or N/A value becomes empty. A value shorter
                                                // than four characters throws, and the raw value is
                                                // left because the catch ends the block.
                                                if (gsExpireDate[0].Trim() != "" && gsExpireDate[0].Trim() != "N/A")
                                                {
                                                    gsExpireDate[0] = gsExpireDate[0].Substring(0, 2) + "/01/" + gsExpireDate[0].Substring(2, 2);
                                                }
                                                else
                                                {
                                                    gsExpireDate[0] = "";
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    #endregion paymentInitialise

                                }
                                else if (crProfType == "3")
                                {
                                    // Company (slot 1). The code is the ID of the first UniqueID
                                    // row with Type 4 in the whole table. After that come the same
                                    // customer fields as the guest, plus gender and state, without
                                    // Arabic handling or card data.
                                    DataRow[] dataRowExist;
                                    dataRowExist = crBIDDt.Select("Type = '4'");
                                    if (dataRowExist.Length > 0)
                                        arrCmpCd[1] = dataRowExist[0]["ID"].ToString();

                                    #region customerProfile
                                    crProfDt = cDs.Tables["Customer"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Profile_Id = " + crInfId);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    int cust_Id = Convert.ToInt16(crProfRow[0]["Customer_Id"]);
                                    try
                                    {
                                        // Email and gender come from the Customer row itself; a
                                        // missing column stops only this pair of reads.
                                        eMailArr[1] = crProfRow[0]["Email"].ToString();
                                        eMailArr[1] = eMailArr[1].Replace("'", "");
                                        mgGender[1] = crProfRow[0]["Gender"].ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    crProfDt = cDs.Tables["PersonName"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    mgFName[1] = crProfRow[0]["GivenName"].ToString();
                                    mgFName[1] = mgFName[1].Replace("'", "");
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(crProfRow[0]["SurName"].ToString()))
                                        {
                                            mgLName[1] = crProfRow[0]["SurName"].ToString();
                                            mgLName[1] = mgLName[1].Replace("'", "");
                                        }
                                        else
                                            mgLName[1] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgLName[1] = "";
                                    }
                                    // NameTitle is read without a guard, so a missing column
                                    // throws into the catch at the bottom of the pass.
                                    mgTitle[1] = crProfRow[0]["NameTitle"].ToString();
                                    try
                                    {
                                        crProfDt = cDs.Tables["Telephone"];
                                        DataRow[] crCustRows;
                                        crCustRows = crProfDt.Select("Customer_Id = " + cust_Id);
                                        for (int ten = 0; ten < crCustRows.Length; ten++)
                                        {
                                            telTyp = crCustRows[ten]["PhoneTechType"].ToString();
                                            if (telTyp == "1")
                                            {
                                                mgTel[1] = crCustRows[ten]["PhoneNumber"].ToString();
                                                mgTel[1] = mgTel[1].Replace("'", "");
                                            }
                                            if (telTyp == "3")
                                            {
                                                mgFax[1] = crCustRows[ten]["PhoneNumber"].ToString();
                                                mgFax[1] = mgFax[1].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgTel[1] = "";
                                    }
                                    try
                                    {
                                        crProfDt = cDs.Tables["Address"];
                                        crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                        if (crProfDt.Columns.Contains("Address_Id"))
                                            mgAdd[1] = crProfRow[0]["Address_Id"].ToString();

                                        mgCity[1] = crProfRow[0]["CityName"].ToString();
                                        mgCity[1] = mgCity[1].Replace("'", "");
                                        mgZip[1] = crProfRow[0]["PostalCode"].ToString();
                                        mgZip[1] = mgZip[1].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    try
                                    {
                                        // StateProv is read from the last row set selected above,
                                        // normally the customer's Address rows.
                                        mgStProv[1] = crProfRow[0]["StateProv"].ToString();
                                        mgStProv[1] = mgStProv[1].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    // Uses whatever table crProfDt holds at this point, normally
                                    // Address. Its AddressLine column wins; otherwise the
                                    // AddressLine rows for the address are joined.
                                    if (crProfDt.Columns.Contains("AddressLine"))
                                    {
                                        mgAdd1[1] = crProfRow[0]["AddressLine"].ToString();
                                        mgAdd1[1] = mgAdd1[1].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        crProfDt = cDs.Tables["AddressLine"];
                                        if (crProfDt != null)
                                        {
                                            DataRow[] crAddRow = crProfDt.Select("Address_Id=" + mgAdd[1]);
                                            if (crAddRow.Length != 0)
                                            {
                                                mgAdd1[1] = "";
                                                for (int z = 0; z < crAddRow.Length; z++)
                                                {
                                                    mgAdd1[1] = mgAdd1[1] + crAddRow[z].ItemArray[0].ToString().Trim() + " ";
                                                }
                                                mgAdd1[1] = mgAdd1[1].Replace("'", "");
                                            }
                                        }
                                    }
                                    try
                                    {
                                        crProfDt = cDs.Tables["CountryName"];
                                        if (crProfDt != null)
                                        {
                                            #region CountryCheck
                                            crProfRow = crProfDt.Select("Address_Id=" + mgAdd[1]);
                                            #endregion
                                        }
                                        // Country here is the CountryName_Text column; the travel
                                        // agent, booker and group branches read the second column
                                        // by position instead.
                                        mgCountry[1] = crProfRow[0]["CountryName_Text"].ToString();
                                        mgCountry[1] = mgCountry[1].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    #endregion customerProfile
                                }
                                else if (crProfType == "4")
                                {
                                    // Travel agent (slot 2). Its code also comes from the first
                                    // UniqueID row with Type 4, so a message with both company and
                                    // agent profiles gives both the same code.
                                    DataRow[] dataRowExist;
                                    dataRowExist = crBIDDt.Select("Type = '4'");
                                    if (dataRowExist.Length > 0)
                                        arrCmpCd[2] = dataRowExist[0]["ID"].ToString();

                                    #region customerProfile
                                    crProfDt = cDs.Tables["Customer"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Profile_Id = " + crInfId);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    int cust_Id = Convert.ToInt16(crProfRow[0]["Customer_Id"]);
                                    try
                                    {
                                        eMailArr[2] = crProfRow[0]["Email"].ToString();
                                        eMailArr[2] = eMailArr[2].Replace("'", "");
                                        mgGender[2] = crProfRow[0]["Gender"].ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    crProfDt = cDs.Tables["PersonName"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    mgFName[2] = crProfRow[0]["GivenName"].ToString();
                                    mgFName[2] = mgFName[2].Replace("'", "");
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(crProfRow[0]["SurName"].ToString()))
                                        {
                                            mgLName[2] = crProfRow[0]["SurName"].ToString();
                                            mgLName[2] = mgLName[2].Replace("'", "");
                                        }
                                        else
                                            mgLName[2] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgLName[2] = "";
                                    }
                                    // Title, email, gender, names, phones, address and state
                                    // follow the company branch but fill slot 2.
                                    mgTitle[2] = crProfRow[0]["NameTitle"].ToString();
                                    try
                                    {
                                        crProfDt = cDs.Tables["Telephone"];
                                        DataRow[] crCustRows;
                                        crCustRows = crProfDt.Select("Customer_Id = " + cust_Id);
                                        for (int ten = 0; ten < crCustRows.Length; ten++)
                                        {
                                            telTyp = crCustRows[ten]["PhoneTechType"].ToString();
                                            if (telTyp == "1")
                                            {
                                                mgTel[2] = crCustRows[ten]["PhoneNumber"].ToString();
                                                mgTel[2] = mgTel[2].Replace("'", "");
                                            }
                                            if (telTyp == "3")
                                            {
                                                mgFax[2] = crCustRows[ten]["PhoneNumber"].ToString();
                                                mgFax[2] = mgFax[2].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgTel[2] = "";
                                    }
                                    try
                                    {
                                        crProfDt = cDs.Tables["Address"];
                                        crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                        if (crProfDt.Columns.Contains("Address_Id"))
                                            mgAdd[2] = crProfRow[0]["Address_Id"].ToString();

                                        mgCity[2] = crProfRow[0]["CityName"].ToString();
                                        mgCity[2] = mgCity[2].Replace("'", "");
                                        mgZip[2] = crProfRow[0]["PostalCode"].ToString();
                                        mgZip[2] = mgZip[2].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    try
                                    {
                                        mgStProv[2] = crProfRow[0]["StateProv"].ToString();
                                        mgStProv[2] = mgStProv[2].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    if (crProfDt.Columns.Contains("AddressLine"))
                                    {
                                        mgAdd1[2] = crProfRow[0]["AddressLine"].ToString();
                                        mgAdd1[2] = mgAdd1[2].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        crProfDt = cDs.Tables["AddressLine"];
                                        if (crProfDt != null)
                                        {
                                            DataRow[] crAddRow = crProfDt.Select("Address_Id=" + mgAdd[2]);
                                            mgAdd1[2] = "";
                                            for (int z = 0; z < crAddRow.Length; z++)
                                            {
                                                mgAdd1[2] = mgAdd1[2] + crAddRow[z].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            // The joined address line drops apostrophes and the
                                            // &#39; entity before it reaches the travel agent
                                            // object.
                                            mgAdd1[2] = mgAdd1[2].Replace("'", "").Replace("&#39;", "");
                                        }
                                    }
                                    try
                                    {
                                        crProfDt = cDs.Tables["CountryName"];
                                        if (crProfDt != null)
                                        {
                                            #region CountryCheck
                                            crProfRow = crProfDt.Select("Address_Id=" + mgAdd[2]);
                                            #endregion
                                        }
                                        // The country is the second column of the first
                                        // CountryName row for this address.
                                        mgCountry[2] = crProfRow[0][1].ToString();
                                        mgCountry[2] = mgCountry[2].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    #endregion customerProfile
                                }
                                else if (crProfType == "5")
                                {
                                    #region customerProfile
                                    // Booker (slot 3). It has no code, only email, name, phone,
                                    // address and country.
                                    crProfDt = cDs.Tables["Customer"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Profile_Id = " + crInfId);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    int cust_Id = Convert.ToInt16(crProfRow[0]["Customer_Id"]);
                                    try
                                    {
                                        eMailArr[3] = crProfRow[0]["Email"].ToString();
                                        eMailArr[3] = eMailArr[3].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    crProfDt = cDs.Tables["PersonName"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    mgFName[3] = crProfRow[0]["GivenName"].ToString();
                                    mgFName[3] = mgFName[3].Replace("'", "");
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(crProfRow[0]["SurName"].ToString()))
                                        {
                                            mgLName[3] = crProfRow[0]["SurName"].ToString();
                                            mgLName[3] = mgLName[3].Replace("'", "");
                                        }
                                        else
                                            mgLName[3] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgLName[3] = "";
                                    }

                                    try
                                    {
                                        crProfDt = cDs.Tables["Telephone"];
                                        DataRow[] crCustRows;
                                        crCustRows = crProfDt.Select("Customer_Id = " + cust_Id);
                                        for (int ten = 0; ten < crCustRows.Length; ten++)
                                        {
                                            telTyp = crCustRows[ten]["PhoneTechType"].ToString();
                                            if (telTyp == "1")
                                            {
                                                mgTel[3] = crCustRows[ten]["PhoneNumber"].ToString();
                                                mgTel[3] = mgTel[3].Replace("'", "");
                                            }
                                            if (telTyp == "3")
                                            {
                                                mgFax[3] = crCustRows[ten]["PhoneNumber"].ToString();
                                                mgFax[3] = mgFax[3].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgTel[3] = "";
                                    }
                                    try
                                    {
                                        crProfDt = cDs.Tables["Address"];
                                        crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                        // Here the Address_Id also has apostrophes removed before
                                        // it serves as the AddressLine and CountryName key.
                                        if (crProfDt.Columns.Contains("Address_Id"))
                                        {
                                            mgAdd[3] = crProfRow[0]["Address_Id"].ToString();
                                            mgAdd[3] = mgAdd[3].Replace("'", "");
                                        }
                                        mgCity[3] = crProfRow[0]["CityName"].ToString();
                                        mgCity[3] = mgCity[3].Replace("'", "");
                                        mgZip[3] = crProfRow[0]["PostalCode"].ToString();
                                        mgZip[3] = mgZip[3].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    // The address line and country steps run only when crProfDt is
                                    // not null at this point.
                                    if (crProfDt != null)
                                    {
                                        if (crProfDt.Columns.Contains("AddressLine"))
                                        {
                                            mgAdd1[3] = crProfRow[0]["AddressLine"].ToString();
                                            mgAdd1[3] = mgAdd1[3].Replace("'", "");
                                        }
                                        else
                                        {
                                            crProfDt = cDs.Tables["AddressLine"];
                                            if (crProfDt != null)
                                            {
                                                mgAdd1[3] = "";
                                                DataRow[] crAddRow = crProfDt.Select("Address_Id=" + mgAdd[3]);
                                                for (int z = 0; z < crAddRow.Length; z++)
                                                {
                                                    // AddressLine values equal to "0" are skipped, as in
                                                    // the guest branch.
                                                    if (crAddRow[z].ItemArray[0].ToString() != "0")
                                                        mgAdd1[3] = mgAdd1[3] + crAddRow[z].ItemArray[0].ToString().Trim() + " ";
                                                }
                                                if (mgAdd1[3] != null) mgAdd1[3] = mgAdd1[3].Replace("'", "").Replace("&#39;", "");
                                            }
                                        }
                                        try
                                        {
                                            crProfDt = cDs.Tables["CountryName"];
                                            if (crProfDt != null)
                                            {
                                                #region CountryCheck
                                                crProfRow = crProfDt.Select("Address_Id=" + mgAdd[3]);
                                                #endregion
                                            }
                                            mgCountry[3] = crProfRow[0][1].ToString();
                                            mgCountry[3] = mgCountry[3].Replace("'", "");
                                        }
                                        catch (Exception ex)
                                        {
                                            exErr = ex;
                                        }
                                    }
                                    #endregion customerProfile
                                }
                                else if (crProfType == "6")
                                {
                                    // Group (slot 4). Its code comes from the first UniqueID row
                                    // with Type 9.
                                    DataRow[] dataRowExist;
                                    dataRowExist = crBIDDt.Select("Type = '9'");
                                    if (dataRowExist.Length > 0)
                                        arrCmpCd[4] = dataRowExist[0]["ID"].ToString();

                                    #region customerProfile
                                    crProfDt = cDs.Tables["Customer"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Profile_Id = " + crInfId);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    int cust_Id = Convert.ToInt16(crProfRow[0]["Customer_Id"]);
                                    try
                                    {
                                        eMailArr[4] = crProfRow[0]["Email"].ToString();
                                        eMailArr[4] = eMailArr[4].Replace("'", "");
                                        mgGender[4] = crProfRow[0]["Gender"].ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    crProfDt = cDs.Tables["PersonName"];
                                    if (crProfDt == null)
                                        return false;
                                    crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                    if (crProfRow.Length == 0)
                                        return false;
                                    mgFName[4] = crProfRow[0]["GivenName"].ToString();
                                    mgFName[4] = mgFName[4].Replace("'", "");
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(crProfRow[0]["SurName"].ToString()))
                                        {
                                            mgLName[4] = crProfRow[0]["SurName"].ToString();
                                            mgLName[4] = mgLName[4].Replace("'", "");
                                        }
                                        else
                                            mgLName[4] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgLName[4] = "";
                                    }

                                    mgTitle[4] = crProfRow[0]["NameTitle"].ToString();
                                    try
                                    {
                                        crProfDt = cDs.Tables["Telephone"];
                                        DataRow[] crCustRows;
                                        crCustRows = crProfDt.Select("Customer_Id = " + cust_Id);
                                        for (int ten = 0; ten < crCustRows.Length; ten++)
                                        {
                                            telTyp = crCustRows[ten]["PhoneTechType"].ToString();
                                            // The apostrophe removal runs on each pass for both
                                            // slots, including passes that set neither of them.
                                            if (telTyp == "1") mgTel[4] = crCustRows[ten]["PhoneNumber"].ToString();
                                            mgTel[4] = mgTel[4].Replace("'", "");
                                            if (telTyp == "3") mgFax[4] = crCustRows[ten]["PhoneNumber"].ToString();
                                            mgFax[4] = mgFax[4].Replace("'", "");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        mgTel[4] = "";
                                    }
                                    try
                                    {
                                        crProfDt = cDs.Tables["Address"];
                                        crProfRow = crProfDt.Select("Customer_Id = " + cust_Id);
                                        if (crProfDt.Columns.Contains("Address_Id"))
                                            mgAdd[4] = crProfRow[0]["Address_Id"].ToString();

                                        mgCity[4] = crProfRow[0]["CityName"].ToString();
                                        mgCity[4] = mgCity[4].Replace("'", "");
                                        mgZip[4] = crProfRow[0]["PostalCode"].ToString();
                                        mgZip[4] = mgZip[4].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    try
                                    {
                                        mgStProv[4] = crProfRow[0]["StateProv"].ToString();
                                        mgStProv[4] = mgStProv[4].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    if (crProfDt.Columns.Contains("AddressLine"))
                                    {
                                        mgAdd1[4] = crProfRow[0]["AddressLine"].ToString();
                                        mgAdd1[4] = mgAdd1[4].Replace("'", "");
                                    }
                                    else
                                    {
                                        crProfDt = cDs.Tables["AddressLine"];
                                        if (crProfDt != null)
                                        {
                                            DataRow[] crAddRow = crProfDt.Select("Address_Id=" + mgAdd[4]);
                                            mgAdd1[4] = "";
                                            for (int z = 0; z < crAddRow.Length; z++)
                                            {
                                                mgAdd1[4] = mgAdd1[4] + crAddRow[z].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            mgAdd1[4] = mgAdd1[4].Replace("'", "");
                                        }
                                    }
                                    try
                                    {
                                        crProfDt = cDs.Tables["CountryName"];
                                        if (crProfDt != null)
                                        {
                                            #region CountryCheck
                                            crProfRow = crProfDt.Select("Address_Id=" + mgAdd[4]);
                                            #endregion
                                        }
                                        mgCountry[4] = crProfRow[0][1].ToString();
                                        mgCountry[4] = mgCountry[4].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                    #endregion customerProfile
                                }
                            }
                            #endregion profileInfoCheck
                            #endregion roomLoopBookerInfo

                            #region reqFetch
                            // reqDtl and resCOMPID start at -1, meaning "not found". gstSpReq is
                            // rebuilt for each room from its special requests, then global
                            // comments and an OTA reference may be added.
                            int reqDtl = -1;
                            int resCmt = 0;
                            int resCOMPID = -1;
                            gstSpReq = "";
                            try
                            {
                                // This room's special request texts are joined: the first gets
                                // "Service :" and later ones ",-", so A and B give "Service
                                // :A,-B". The RequestCode of the first row goes to spCde.
                                crProfDt = cDs.Tables["SpecialRequests"];
                                if (crProfDt != null)
                                {
                                    crDtlRow = crProfDt.Select("RoomStay_Id = " + rsId);
                                    if (crDtlRow.Length != 0)
                                    {
                                        try
                                        {
                                            if (crDtlRow[0]["SpecialRequests_Id"] != null)
                                                reqDtl = Convert.ToInt16(crDtlRow[0]["SpecialRequests_Id"]);
                                        }
                                        catch (Exception ex)
                                        {
                                            exErr = ex;
                                        }
                                    }
                                    // When this room has no SpecialRequests row, reqDtl stays -1,
                                    // and the search matches no generated id.
                                    crProfDt = cDs.Tables["SpecialRequest"];
                                    if (crProfDt != null)
                                        crDtlRow = crProfDt.Select("SpecialRequests_Id = " + reqDtl);
                                    if (crDtlRow.Length != 0)
                                    {
                                        for (int cntSp = 0; cntSp < crDtlRow.Length; cntSp++)
                                        {
                                            if (cntSp == 0)
                                            {
                                                gstSpReq = "Service :" + crDtlRow[cntSp]["Text"].ToString();
                                                gstSpReq = gstSpReq.Replace("'", "");
                                            }
                                            else
                                            {
                                                gstSpReq = gstSpReq + ",-" + crDtlRow[cntSp]["Text"].ToString();
                                                gstSpReq = gstSpReq.Replace("'", "");
                                            }
                                        }

                                        if (gstSpReq != null && gstSpReq != "")
                                            gstSpReq = objCom.RemoveSQLInjectionChar(gstSpReq, ref strErr);
                                    }
                                    spCde = crDtlRow[0]["RequestCode"].ToString();
                                    spCde = spCde.Replace("'", "");
                                }
                            }
                            catch (Exception ex)
                            {
                                exErr = ex;
                            }
                            #endregion reqFetch

                            #region commentsInitialise
                            try
                            {
                                // Room comments under this stay are joined into gstUM, each with a
                                // leading space. A Comments row without Comment rows makes the
                                // method return false.
                                DataTable crReqDt = cDs.Tables["Comments"];
                                DataTable crCmtDt;
                                gstUM = "";
                                if (crReqDt != null)
                                {
                                    try
                                    {
                                        crDtlRow = crReqDt.Select("RoomStay_Id = " + rsId);
                                        if (crDtlRow.Length != 0)
                                        {
                                            resCmt = Convert.ToInt16(crDtlRow[0]["Comments_Id"]);

                                            crCmtDt = cDs.Tables["Comment"];
                                            if (crCmtDt == null)
                                                return false;
                                            crDtlRow = crCmtDt.Select("Comments_Id = " + resCmt);
                                            if (crDtlRow.Length == 0)
                                                return false;

                                            // With exactly three Comment columns, the text has
                                            // &#39; removed and goes through
                                            // RemoveSQLInjectionChar once at the end. Otherwise
                                            // the growing text is passed through it after each
                                            // append.
                                            if (crCmtDt.Columns.Count == 3)
                                            {
                                                for (int cntRc = 0; cntRc < crDtlRow.Length; cntRc++)
                                                {
                                                    gstUM = gstUM + " " + crDtlRow[cntRc]["Text"].ToString().Replace("&#39;", "");
                                                }
                                                gstUM = objCom.RemoveSQLInjectionChar(gstUM, ref strErr);
                                            }
                                            else
                                            {
                                                for (int cntRc = 0; cntRc < crDtlRow.Length; cntRc++)
                                                {
                                                    gstUM = gstUM + " " + crDtlRow[cntRc]["Text"].ToString();
                                                    gstUM = objCom.RemoveSQLInjectionChar(gstUM, ref strErr);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    // The requestor ID, when present, is appended after a
                                    // semicolon, so text X and ID Y give " X;Y". This happens only
                                    // when a Comments table exists.
                                    if (strMessUnm != "" && strMessUnm != null)
                                    {
                                        strMessUnm = strMessUnm.Replace("'", "");
                                        gstUM = gstUM + ";" + strMessUnm;
                                    }
                                    //comments at roomstay level
                                    try
                                    {
                                        // The CreateDateTime of the first row last selected
                                        // replaces the reservation timestamp when that column
                                        // exists.
                                        if (crDtlRow[0]["CreateDateTime"] != null)
                                            timestamp = Convert.ToDateTime(crDtlRow[0]["CreateDateTime"]);
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    // Global comments under ResGlobalInfo are appended to gstSpReq
                                    // with spaces, and the first Comment_Id is kept in resCOMPID
                                    // to find the Portal row.
                                    crDtlRow = crReqDt.Select("resglobalinfo_id = " + gloID);
                                    if (crDtlRow.Length != 0)
                                    {
                                        resCmt = Convert.ToInt16(crDtlRow[0]["Comments_Id"]);
                                        crCmtDt = cDs.Tables["Comment"];
                                        if (crCmtDt == null)
                                            return false;
                                        crDtlRow = crCmtDt.Select("Comments_Id = " + resCmt);
                                        if (crDtlRow.Length == 0)
                                            return false;
                                        for (int cntRc = 0; cntRc < crDtlRow.Length; cntRc++)
                                        {
                                            gstSpReq = gstSpReq + " " + crDtlRow[cntRc]["Text"].ToString().Replace("&#39;", "");
                                        }
                                        gstSpReq = objCom.RemoveSQLInjectionChar(gstSpReq, ref strErr);
                                        resCOMPID = Convert.ToInt16(crDtlRow[0]["Comment_Id"]);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                exErr = ex;
                            }
                            #endregion

                            #region roomTypesFetch
                            // RoomTypes under this room stay is required; its id selects the
                            // RoomType row below.
                            DataTable crRTyDt = cDs.Tables["RoomTypes"];
                            if (crRTyDt == null)
                                return false;
                            crDtlRow = crRTyDt.Select("RoomStay_Id = " + rsId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - RoomTypes";
                                return false;
                            }
                            int rtsId = Convert.ToInt16(crDtlRow[0]["RoomTypes_Id"]);

                            // Built once per call, for the first room of a multi-room reservation.
                            // Each RoomStay row is paired by position with a RoomTypes row, and
                            // its TimeSpan dates, as short date strings, are listed with the
                            // RoomTypeCode.
                            if (crRmCnt > 1 && crTravelFrmTIVo.Rows.Count == 0)
                            {
                                DataTable dtRoomStay1 = cDs.Tables["RoomStay"];

                                DataTable dtTimespan = cDs.Tables["TimeSpan"];

                                DataTable dtRoomType = cDs.Tables["RoomType"];

                                for (int gtr = 0; gtr < dtRoomStay1.Rows.Count; gtr++)
                                {
                                    DataRow[] drTimespan = dtTimespan.Select("RoomStay_Id=" + dtRoomStay1.Rows[gtr]["RoomStay_Id"].ToString().Trim());
                                    if (drTimespan.Length > 0)
                                    {
                                        DataRow[] drRoomType = dtRoomType.Select("RoomTypes_Id=" + crRTyDt.Rows[gtr]["RoomTypes_Id"].ToString().Trim());
                                        if (drRoomType.Length > 0)
                                        {
                                            DataRow drTravel = crTravelFrmTIVo.NewRow();
                                            // Both sides of the later comparison use
                                            // ToShortDateString in the current culture, so stored
                                            // and searched dates share one format.
                                            drTravel["ArrivalDt"] = Convert.ToDateTime(drTimespan[0]["Start"].ToString()).ToShortDateString();
                                            drTravel["DepartDt"] = Convert.ToDateTime(drTimespan[0]["End"].ToString()).ToShortDateString();
                                            drTravel["RoomTyId"] = drRoomType[0]["RoomTypeCode"].ToString();
                                            crTravelFrmTIVo.Rows.Add(drTravel);
                                        }
                                    }
                                }
                            }

                            DataTable crRmTypDt = cDs.Tables["RoomType"];
                            if (crRmTypDt == null)
                                return false;
                            crDtlRow = crRmTypDt.Select("RoomTypes_Id = " + rtsId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - RoomType";
                                return false;
                            }
                            // RoomTypeCode is the room type sent to the GDS user lookup.
                            // NumberOfUnits defaults to 1 when it is missing or not numeric.
                            strRmType = crDtlRow[0]["RoomTypeCode"].ToString();
                            try
                            {
                                noOfRooms = Convert.ToInt16(crDtlRow[0]["NumberOfUnits"]);
                            }
                            catch
                            {
                                noOfRooms = 1;
                            }

                            // Counts the rooms that have this room's dates and type, and when that
                            // count differs from the total, crRmCnt becomes it. roomBookLoop is
                            // true when this room starts a new group. With two DLX rooms on the
                            // same dates and one STD: room 0 gets 2 and true, room 1 gets 2 and
                            // false, room 2 gets 1 and true.
                            if (crTravelFrmTIVo.Rows.Count != 0)
                            {
                                DataRow[] drTmpRow = crTravelFrmTIVo.Select("ArrivalDt='" + dtFrom.ToShortDateString() + "' AND DepartDt='" + dtTo.ToShortDateString() +
                                   "' and RoomTyId='" + strRmType + "'");

                                if (!(drTmpRow.Length == crRScnt))
                                {
                                    crRmCnt = drTmpRow.Length;
                                }

                                if (prevArr != drTmpRow[0]["ArrivalDt"].ToString().Trim() ||
                                    prevDep != drTmpRow[0]["DepartDt"].ToString().Trim() ||
                                    prevRoomType != drTmpRow[0]["RoomTyId"].ToString().Trim())
                                {
                                    prevArr = drTmpRow[0]["ArrivalDt"].ToString().Trim();
                                    prevDep = drTmpRow[0]["DepartDt"].ToString().Trim();
                                    prevRoomType = drTmpRow[0]["RoomTyId"].ToString().Trim();
                                    roomBookLoop = true;
                                }
                                else
                                {
                                    roomBookLoop = false;
                                }
                            }
                            #endregion

                            #region RatePlansFetch
                            // RatePlanCode is optional. A room without one keeps the code from an
                            // earlier room, because tRtCde lives outside the loop.
                            DataTable crRPDt = cDs.Tables["RatePlans"];
                            if (crRPDt == null)
                                return false;
                            crDtlRow = crRPDt.Select("RoomStay_Id = " + rsId);
                            if (crDtlRow.Length != 0)
                            {
                                int crRPId = Convert.ToInt16(crDtlRow[0]["RatePlans_Id"]);

                                crRPDt = cDs.Tables["RatePlan"];
                                if (crRPDt == null) return false;
                                crDtlRow = crRPDt.Select("RatePlans_Id = " + crRPId);

                                if (crDtlRow.Length != 0)
                                {
                                    tRtCde = crDtlRow[0]["RatePlanCode"].ToString();
                                    tRtCde = objCom.RemoveSQLInjectionChar(tRtCde, ref strErr);
                                }
                            }
                            #endregion RatePlansFetch

                            #region ratesCheck
                            // RoomRates and at least one RoomRate are required; the booking below
                            // runs once for each RoomRate row.
                            DataTable crRRateDt = cDs.Tables["RoomRates"];
                            if (crRRateDt == null)
                                return false;
                            crDtlRow = crRRateDt.Select("RoomStay_Id = " + rsId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - RoomRates";
                                return false;
                            }
                            int rrId = Convert.ToInt16(crDtlRow[0]["RoomRates_Id"]);

                            crRRateDt = cDs.Tables["RoomRate"];
                            if (crRRateDt == null)
                                return false;
                            crDtlRow = crRRateDt.Select("RoomRates_Id = " + rrId);
                            if (crDtlRow.Length == 0)
                            {
                                crError = "Element Missing - RoomRate";
                                return false;
                            }
                            #endregion ratesCheck
                            #region bookingSaved
                            // A lookup-only booking object. It resolves the GDS user and the
                            // tax-inclusive flag through the shared command before the rates are
                            // read.
                            clsBookingCHMGR objBk = new clsBookingCHMGR();
                            objBk.crCompanyID = crCompanyID;
                            objBk.crConString = crConString;

                            crUId = objBk.crGetGDSUserRmRt(crSource1, strHotelCode, strRmType, tRtCde, strGdsCode, odcmdCheck);
                            string strTaxInc = objBk.crGetTaxInclId(strGdsCode, strHotelCode, odcmdCheck);

                            #region roomQuantityFetch
                            for (int rrLp = 0; rrLp < crDtlRow.Length; rrLp++)
                            {
                                int rrcId = Convert.ToInt16(crDtlRow[rrLp]["RoomRate_Id"]);

                                crRRateDt = cDs.Tables["Rates"];
                                if (crRRateDt == null)
                                    return false;
                                crProfRow = crRRateDt.Select("RoomRate_Id = " + rrcId);
                                if (crProfRow.Length == 0)
                                {
                                    crError = "Element Missing - Rates";
                                    return false;
                                }
                                int rsrId = Convert.ToInt16(crProfRow[0]["Rates_Id"]);

                                crRRateDt = cDs.Tables["Rate"];
                                if (crRRateDt == null)
                                    return false;
                                crProfRow = crRRateDt.Select("Rates_Id = " + rsrId);
                                if (crProfRow.Length == 0)
                                {
                                    crError = "Element Missing - Rate";
                                    return false;
                                }
                                // The arrays are sized to this RoomRate's Rate rows, and a later
                                // RoomRate replaces them.
                                crEffDtArr = new DateTime[crProfRow.Length];
                                crExpDtArr = new DateTime[crProfRow.Length];
                                crRateArr = new string[crProfRow.Length];
                                crNoOfRooms = new int[crProfRow.Length];
                                TotalForChecking = new decimal[crProfRow.Length];
                                for (int crRT = 0; crRT < crProfRow.Length; crRT++)
                                {
                                    int trfId = 0;
                                    try
                                    {
                                        // A Rate without Rate_Id keeps trfId at 0 and then looks
                                        // up the Base row whose Rate_Id is 0.
                                        trfId = Convert.ToInt16(crProfRow[crRT]["Rate_Id"]);
                                        crEffDtArr[crRT] = Convert.ToDateTime(crProfRow[crRT]["EffectiveDate"]);
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    crRRateDt = cDs.Tables["Base"];
                                    if (crRRateDt == null)
                                        return false;
                                    DataRow[] crBaseRow = crRRateDt.Select("Rate_Id = " + trfId);
                                    if (crBaseRow.Length == 0)
                                    {
                                        crError = "Element Missing - Rate/Base";
                                        return false;
                                    }
                                    // Tax-inclusive (flag "1"): the amount is AmountAfterTax plus
                                    // ExtraGuestRate, except for DUN, where the extra is not
                                    // added. If AmountAfterTax is missing, AmountBeforeTax is used
                                    // alone. So 100 after tax with 20 extra gives 120, or 100 for
                                    // DUN.
                                    if (strTaxInc == "1")
                                    {
                                        #region taxInclusive
                                        try
                                        {
                                            TotalForChecking[crRT] = Convert.ToDecimal(crBaseRow[0]["AmountAfterTax"]);
                                            if (strGdsCode != "DUN")
                                            {
                                                try
                                                {
                                                    TotalForChecking[crRT] = TotalForChecking[crRT]
                                                        + Convert.ToDecimal(crBaseRow[0]["ExtraGuestRate"]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    exErr = ex;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            TotalForChecking[crRT] = Convert.ToDecimal(crBaseRow[0]["AmountBeforeTax"]);
                                        }
                                        #endregion taxInclusive
                                    }
                                    else
                                    {
                                        #region taxExclusive
                                        // Tax-exclusive: the amount is AmountBeforeTax plus
                                        // ExtraGuestRate, falling back to AmountAfterTax alone. A
                                        // missing extra leaves the base amount unchanged.
                                        try
                                        {
                                            TotalForChecking[crRT] = Convert.ToDecimal(crBaseRow[0]["AmountBeforeTax"]);
                                            try
                                            {
                                                TotalForChecking[crRT] = TotalForChecking[crRT]
                                                    + Convert.ToDecimal(crBaseRow[0]["ExtraGuestRate"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                exErr = ex;
                                            }
                                        }
                                        catch
                                        {
                                            TotalForChecking[crRT] = Convert.ToDecimal(crBaseRow[0]["AmountAfterTax"]);
                                        }
                                        #endregion taxExclusive
                                    }

                                    // Commission and its CGST and SGST come from the Total row
                                    // under this room stay; missing values keep the previous ones.
                                    DataTable dtTotal = cDs.Tables["Total"];
                                    DataRow[] drGblTotExist;
                                    try
                                    {
                                        //Single Rate Commission
                                        drGblTotExist = dtTotal.Select("RoomStay_Id=" + rsId);
                                        DataTable dtTemp = new DataTable();
                                        dtTemp = drGblTotExist.CopyToDataTable();
                                        if (dtTemp.Rows[0]["Commission"] != null)
                                            decCommission = Convert.ToDecimal(dtTemp.Rows[0]["Commission"].ToString());
                                        if (dtTemp.Rows[0]["CommissionCGST"] != null)
                                            decCGST = Convert.ToDecimal(dtTemp.Rows[0]["CommissionCGST"].ToString());
                                        if (dtTemp.Rows[0]["CommissionSGST"] != null)
                                            decSGST = Convert.ToDecimal(dtTemp.Rows[0]["CommissionSGST"].ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    // Without a Portal table, the total is the AmountAfterTax of
                                    // the global Total row when that row has a Deposit column.
                                    // With one, the billing instruction becomes Portal, and the
                                    // first room adds "OTA:" and the portal RefName on a new line
                                    // to the request text.
                                    try
                                    {
                                        //PaymentForm and Deposit Amount
                                        DataTable dtPortal = cDs.Tables["Portal"];

                                        if (dtPortal == null)
                                        {
                                            strBillInst = "";
                                            DataRow[] drGblTotExist1 = drGblTotExist = dtTotal.Select("ResGlobalInfo_Id=" + gloID);
                                            if (drGblTotExist1.Length > 0)
                                            {
                                                if (drGblTotExist1[0]["Deposit"] != null)
                                                    decTotAmtAfterTax = Convert.ToDecimal(drGblTotExist1[0]["AmountAfterTax"]);
                                            }
                                        }
                                        else
                                        {
                                            strBillInst = "Portal";
                                            DataRow[] drPortalExist = dtPortal.Select("Comment_Id = " + resCOMPID);
                                            if (drPortalExist.Length > 0)
                                            {
                                                if (rId == 0) gstSpReq = gstSpReq + Environment.NewLine +
                                                    "OTA:" + drPortalExist[0]["RefName"].ToString();
                                            }

                                            if (gstSpReq != null && gstSpReq != "")
                                            {
                                                gstSpReq = objCom.RemoveSQLInjectionChar(gstSpReq, ref strErr);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    // Tax amount from the Tax row whose Taxes_Id is 0; without
                                    // such a row the previous amount stays.
                                    try
                                    {
                                        DataTable dtTax = cDs.Tables["Tax"];
                                        string strTaxId = "0";

                                        if (dtTax != null)
                                        {
                                            DataRow[] drTax = dtTax.Select("Taxes_Id=" + strTaxId);
                                            dblTax = Convert.ToDouble(drTax[0]["Amount"]);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    // When DepositPayments exists, the chain DepositPayments,
                                    // GuaranteePayment, AmountPercent for this room stay replaces
                                    // the total with the deposit Amount. A missing link throws and
                                    // leaves the earlier total.
                                    try
                                    {
                                        DataTable dtDepositPayments = cDs.Tables["DepositPayments"];
                                        if (dtDepositPayments != null)
                                        {
                                            DataRow[] drDepositPayments = dtDepositPayments.Select("RoomStay_Id=" + rsId);

                                            string strDepositPayments_Id = "";
                                            string strGuaranteePayment_Id = "";
                                            if (!string.IsNullOrEmpty(drDepositPayments[0]["DepositPayments_Id"].ToString()))
                                                strDepositPayments_Id = drDepositPayments[0]["DepositPayments_Id"].ToString();

                                            dtDepositPayments = cDs.Tables["GuaranteePayment"];
                                            DataRow[] drGuaranteePayment = dtDepositPayments.Select("DepositPayments_Id="
                                                + strDepositPayments_Id.Trim());
                                            if (!string.IsNullOrEmpty(drGuaranteePayment[0]["GuaranteePayment_Id"].ToString()))
                                                strGuaranteePayment_Id = drGuaranteePayment[0]["GuaranteePayment_Id"].ToString();

                                            DataTable dtTotal01 = cDs.Tables["AmountPercent"];
                                            DataRow[] drTotal01 = dtTotal01.Select("GuaranteePayment_Id="
                                                + strGuaranteePayment_Id.Trim());

                                            if (drTotal01.Length > 0)
                                            {
                                                if (drTotal01[0]["Amount"] != null)
                                                    decTotAmtAfterTax = Convert.ToDecimal(drTotal01[0]["Amount"]);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }
                                }
                                //OTA commission based on GDS
                                try
                                {
                                    // When the OTA commission indicator is 2, the Total row of
                                    // ResGlobalInfo 0 fills objComm's commission, base amount,
                                    // currency and taxes. Tax1 comes from the first Tax row, and
                                    // Tax5 and Tax6 come from TCSAmount and TDSAmount.
                                    int ota_comm_ind = objCom.fnGetOTACommissionInd(crCompanyID, strHotelCode, strGdsCode, odcmdCheck);
                                    if (ota_comm_ind == 2)
                                    {
                                        DataTable dtTotal = cDs.Tables["Total"];

                                        DataRow[] drGlobalExist;
                                        drGlobalExist = dtTotal.Select("ResGlobalInfo_Id=" + 0);

                                        if (drGlobalExist.Length > 0)
                                        {
                                            objComm.CommissionAmount = drGlobalExist[0]["CommissionAmount"].ToString().Trim();
                                            objComm.AmountBeforeTax = drGlobalExist[0]["AmountBeforeTax"].ToString().Trim();
                                            objComm.CurrencyCode = drGlobalExist[0]["CurrencyCode"].ToString().Trim();

                                            clsCommissionTaxes ctaxes = new clsCommissionTaxes();

                                            DataTable dtGlblTax = cDs.Tables["Tax"];
                                            if (dtGlblTax.Rows.Count > 0) ctaxes.Tax1 = dtGlblTax.Rows[0]["Amount"].ToString().Trim();
                                            ctaxes.Tax5 = drGlobalExist[0]["TCSAmount"].ToString().Trim();
                                            ctaxes.Tax6 = drGlobalExist[0]["TDSAmount"].ToString().Trim();

                                            objComm.CommissionTaxes = ctaxes;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    exErr = ex;
                                }

                                #region gstRate
                                // Tariff table with one row per rate, holding arrival, departure
                                // and amount, sorted by arrival date.
                                DataTable dtTariff = new DataTable();

                                dtTariff.Columns.Add("ArriveDt", typeof(System.DateTime));
                                dtTariff.Columns.Add("DepartDt");
                                dtTariff.Columns.Add("TarifAmt");

                                for (int i = 0; i < crEffDtArr.Length; i++)
                                {
                                    DataRow dr = dtTariff.NewRow();
                                    dr["ArriveDt"] = crEffDtArr[i];
                                    dr["DepartDt"] = crExpDtArr[i];
                                    dr["TarifAmt"] = TotalForChecking[i];

                                    dtTariff.Rows.Add(dr);
                                }

                                DataView dv = dtTariff.DefaultView;
                                dv.Sort = "ArriveDt ASC";
                                dtTariff = dv.ToTable();

                                // Counts the nights between dtFrom and dtTo, with a same-day stay
                                // counted as 1; totTrfarr holds one entry per night.
                                int chekCnt = 0;
                                DateTime sdt = dtFrom;
                                DateTime edt = dtTo;
                                TimeSpan t1 = edt.Subtract(sdt);
                                chekCnt = t1.Days;

                                if (chekCnt == 0)
                                {
                                    chekCnt = 1;
                                }

                                decimal[] totTrfarr = new decimal[chekCnt];

                                int k = 0;

                                decimal oTaxPer = new decimal(0);
                                decimal oTaxAmt = new decimal(0);

                                string taxper = "";

                                DateTime trSdt;
                                DateTime trEdt;
                                decimal trfAmt = new decimal(0);

                                // multiRateInd and the OTA flag come from hotel and channel
                                // settings on the shared command. For an OTA source, the OTA
                                // percentage is added on top of each rate.
                                multiRateInd = objBk.fnGetMultiRowAmendInd(strGdsCode, strHotelCode, odcmdCheck);

                                string OTAInd = objBk.fnGetIsOTA(crSource1, strHotelCode, strGdsCode, odcmdCheck);
                                if (Convert.ToInt32(OTAInd.Trim()) > 0)
                                {
                                    taxper = objBk.fnGetOTAPer(crSource1, strHotelCode, strGdsCode, odcmdCheck);
                                    if (taxper != "")
                                        oTaxPer = Convert.ToDecimal(taxper);
                                }
                                // Each sorted rate plus its OTA amount goes into totTrfarr, so 10
                                // percent on 2000 stores 2200. If there are more rates than
                                // nights, the extra rows throw and the catch skips them.
                                for (int j = 0; j < dv.Count; j++)
                                {
                                    try
                                    {
                                        trSdt = Convert.ToDateTime(dtTariff.Rows[j]["ArriveDt"]);
                                        trEdt = Convert.ToDateTime(dtTariff.Rows[j]["DepartDt"]);
                                        trfAmt = Convert.ToDecimal(dtTariff.Rows[j]["TarifAmt"]);

                                        if (Convert.ToInt32(OTAInd.Trim()) > 0)
                                            oTaxAmt = (oTaxPer * trfAmt) / 100;

                                        totTrfarr[j] = trfAmt + oTaxAmt;

                                        k++;
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                }

                                // The first sorted rate plus the OTA amount left by the last pass
                                // becomes the room's tariff amount. With rates 2000 then 2500 at
                                // 10 percent, that gives 2000 + 250 = 2250.
                                TotalForChecking[0] = Convert.ToDecimal(dtTariff.Rows[0]["TarifAmt"].ToString().Trim()) + oTaxAmt;
                                #endregion

                                #region guestDets
                                // Guest details come from slot 0. A missing or empty first or last
                                // name becomes ".".
                                crGuestCHMGR[] guestDetails = new crGuestCHMGR[1];

                                guestDetails[0].gsDob = System.DateTime.MinValue;
                                guestDetails[0].gsChild1Dob = System.DateTime.MinValue;
                                guestDetails[0].gsChild2Dob = System.DateTime.MinValue;
                                guestDetails[0].gsChild3Dob = System.DateTime.MinValue;
                                guestDetails[0].gsPassDoi = System.DateTime.MinValue;
                                guestDetails[0].gsPassDoe = System.DateTime.MinValue;
                                guestDetails[0].gsVisaDoi = System.DateTime.MinValue;
                                guestDetails[0].gsVisaDoe = System.DateTime.MinValue;

                                guestDetails[0].gsCode = 0;
                                guestDetails[0].gsTitle = mgTitle[0];
                                string tPref = "";
                                string mName = "";

                                if (mgFName[0] == null)
                                {
                                    tPref = ".";
                                }
                                else
                                {
                                    tPref = mgFName[0] == "" ? "." : mgFName[0];
                                }
                                if (mgLName[0] == null)
                                {
                                    mName = ".";
                                }
                                else
                                {
                                    mName = mgLName[0] == "" ? "." : mgLName[0];
                                }

                                #region laguageConvert
                                //Convert the guest name to english script
                                if (isLangconvert.Trim() == "1")
                                {
                                    // With language conversion on and othLang set, the whole name
                                    // goes through fnLangTrans. A multi-word result is split so
                                    // the last word becomes the last name and the rest, each
                                    // followed by a space, the first name: "A B C" gives "A B "
                                    // and "C". A failed call falls back to the original full name,
                                    // which is then split the same way.
                                    try
                                    {
                                        LangTrans langTrans = new LangTrans();

                                        string gstNm = tPref + " " + mName;

                                        string[] gstNmArr;

                                        string fNamePart = "";
                                        int wLength = 0;

                                        string othLangTemp = othLang;
                                        if (othLangTemp != "")
                                        {
                                            try
                                            {
                                                langTrans.DetectLangKey = detectLangKey;
                                                tPref = langTrans.fnLangTrans(rosettApiKey, gstNm, othLang);
                                            }
                                            catch (Exception ex)
                                            {
                                                tPref = gstNm;
                                                exErr = ex;
                                            }

                                            if (tPref != "")
                                            {
                                                if (tPref.Contains(" "))
                                                {
                                                    gstNmArr = tPref.Split(' ');

                                                    wLength = gstNmArr.Length - 1;

                                                    for (int cntW = 0; cntW < gstNmArr.Length; cntW++)
                                                    {
                                                        if (cntW == wLength)
                                                            mName = gstNmArr[cntW].ToString();
                                                        else
                                                            fNamePart = fNamePart + gstNmArr[cntW].ToString() + " ";
                                                    }
                                                    guestDetails[0].gsFirstName = fNamePart;
                                                    guestDetails[0].gsLastName = mName;

                                                }
                                            }
                                            else
                                            {
                                                guestDetails[0].gsFirstName = tPref;
                                                guestDetails[0].gsLastName = mName;
                                            }


                                        }
                                        else
                                        {
                                            guestDetails[0].gsFirstName = tPref;
                                            guestDetails[0].gsLastName = mName;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        guestDetails[0].gsFirstName = tPref;
                                        guestDetails[0].gsLastName = mName;
                                    }
                                }
                                else
                                {
                                    guestDetails[0].gsFirstName = tPref;
                                    guestDetails[0].gsLastName = mName;
                                }
                                #endregion

                                string arbicFnam = "";
                                string arbicLnam = "";
                                string bTemp = "";

                                // The Arabic checks run on tPref and mName after the language step
                                // and set the stored first and last names. Arabic originals are
                                // kept in gsArbicFnm and gsArbicLnm, and the converted text goes
                                // through RemoveSQLInjectionChar.
                                blnConvert = HasArabicCharacters(tPref);
                                if (blnConvert)
                                {
                                    arbicFnam = tPref;
                                    bTemp = fnConvertArabicToEnglish(tPref);
                                    bTemp = objCom.RemoveSQLInjectionChar(bTemp, ref strErr);
                                    guestDetails[0].gsFirstName = bTemp;
                                }
                                else
                                    guestDetails[0].gsFirstName = tPref;

                                blnConvert = HasArabicCharacters(mName);
                                if (blnConvert)
                                {
                                    arbicLnam = mName;
                                    bTemp = fnConvertArabicToEnglish(mName);
                                    bTemp = objCom.RemoveSQLInjectionChar(bTemp, ref strErr);
                                    guestDetails[0].gsLastName = bTemp;
                                }
                                else
                                    guestDetails[0].gsLastName = mName;

                                // The remaining guest fields come from slot 0; the card type field
                                // is filled from CardCode.
                                guestDetails[0].gsGender = mgGender[0];
                                guestDetails[0].gsAdd1Home = mgAdd1[0];
                                guestDetails[0].gsCityHome = mgCity[0];
                                guestDetails[0].gsZipHome = mgZip[0];
                                guestDetails[0].gsCountry = mgCountry[0];
                                guestDetails[0].gsTelRes = mgTel[0];
                                guestDetails[0].gsFax = mgFax[0];
                                guestDetails[0].gsEmail1 = eMailArr[0];
                                guestDetails[0].gsCardHolderName = Lst_CardHolderName[0];
                                guestDetails[0].gsCardType = gsCardCode[0];
                                guestDetails[0].gsCardNo = gsCardNumber[0];
                                guestDetails[0].gsCardExp = gsExpireDate[0];

                                // Pickup and drop flags are cleared, their modes and flights
                                // blanked and their times set to MinValue.
                                guestDetails[0].gsPickDrop.crPickReq = false;
                                guestDetails[0].gsPickDrop.crPickChr = false;
                                guestDetails[0].gsPickDrop.crPickDtTm = System.DateTime.MinValue;
                                guestDetails[0].gsPickDrop.crPickFl = "";
                                guestDetails[0].gsPickDrop.crPickMode = "";
                                guestDetails[0].gsPickDrop.crDropReq = false;
                                guestDetails[0].gsPickDrop.crDropChr = false;
                                guestDetails[0].gsPickDrop.crDropDtTm = System.DateTime.MinValue;
                                guestDetails[0].gsPickDrop.crDropFl = "";
                                guestDetails[0].gsPickDrop.crDropMode = "";

                                guestDetails[0].gsArbicFnm = arbicFnam;
                                guestDetails[0].gsArbicLnm = arbicLnam;
                                guestDetails[0].gsArabicAdd1Home = bAdd;
                                guestDetails[0].gsArabicCityHome = bCity;

                                #endregion guestDets
                                #region compInfo
                                // Company fields come from slot 1, but the name is the booking
                                // channel's company name rather than a profile field.
                                crCompany objRsCompany = new crCompany();
                                objRsCompany.cmCode = arrCmpCd[1];
                                objRsCompany.cmName = crOtaShrtNm;
                                objRsCompany.cmEmail1 = eMailArr[1];
                                objRsCompany.cmTel1 = mgTel[1];
                                objRsCompany.cmFax = mgFax[1];
                                objRsCompany.cmAdd1 = mgAdd1[1];
                                objRsCompany.cmCity = mgCity[1];
                                objRsCompany.cmZip = mgZip[1];
                                objRsCompany.cmCountry = mgCountry[1];
                                #endregion compInfo
                                #region traInfo
                                // Travel agent fields come from slot 2, with no name.
                                crTrvAgent objRsTrvAgent = new crTrvAgent();
                                objRsTrvAgent.trCode = arrCmpCd[2];
                                objRsTrvAgent.trName = null;
                                objRsTrvAgent.trEmail1 = eMailArr[2];
                                objRsTrvAgent.trTel1 = mgTel[2];
                                objRsTrvAgent.trFax = mgFax[2];
                                objRsTrvAgent.trAdd1 = mgAdd1[2];
                                objRsTrvAgent.trCity = mgCity[2];
                                objRsTrvAgent.trZip = mgZip[2];
                                objRsTrvAgent.trCountry = mgCountry[2];
                                #endregion traInfo
                                #region groupInfo
                                // Group fields come from slot 4, with no name.
                                crGroup objRsGroup = new crGroup();
                                objRsGroup.grCode = arrCmpCd[4];
                                objRsGroup.grName = null;
                                objRsGroup.grEmail1 = eMailArr[4];
                                objRsGroup.grTel1 = mgTel[4];
                                objRsGroup.grFax = mgFax[4];
                                objRsGroup.grAdd1 = mgAdd1[4];
                                objRsGroup.grCity = mgCity[4];
                                objRsGroup.grZip = mgZip[4];
                                objRsGroup.grCountry = mgCountry[4];
                                #endregion groupInfo
                                #region bookerInfo
                                // Booker fields come from slot 3, with the title from slot 0. With
                                // language conversion on, the name is run through fnLangTrans and
                                // split like the guest's. A single-word result gives the original
                                // first name and the last name ".", and an empty name skips the
                                // call.
                                crBooker objRsBooker = new crBooker();
                                objRsBooker.bkCode = 0;
                                objRsBooker.bkTitle = mgTitle[0];

                                #region laguageConvert
                                //Convert the booker name to english script
                                if (isLangconvert.Trim() == "1")
                                {
                                    try
                                    {
                                        LangTrans langTrans = new LangTrans();

                                        string fNamePart = "";
                                        string gstNm = mgFName[3] + " " + mgLName[3];

                                        string[] gstNmArr;
                                        int wLength = 0;

                                        string gstNmTxt = mgFName[3] + mgLName[3];

                                        string translation = "";

                                        try
                                        {
                                            langTrans.DetectLangKey = detectLangKey;

                                            if (gstNmTxt != "")
                                                translation = langTrans.fnLangTrans(rosettApiKey, gstNm, othLang);
                                            else
                                                translation = "";
                                        }
                                        catch (Exception ex)
                                        {
                                            exErr = ex;
                                            translation = gstNm;
                                        }

                                        if (translation != "")
                                        {
                                            if (translation.Contains(" "))
                                            {
                                                gstNmArr = translation.Split(' ');

                                                wLength = gstNmArr.Length - 1;

                                                for (int cntW = 0; cntW < gstNmArr.Length; cntW++)
                                                {
                                                    if (cntW == wLength)
                                                        mName = gstNmArr[cntW].ToString();
                                                    else
                                                        fNamePart = fNamePart + gstNmArr[cntW].ToString() + " ";
                                                }
                                                objRsBooker.bkFirstName = fNamePart;
                                                objRsBooker.bkLastName = mName;
                                            }
                                            else
                                            {
                                                objRsBooker.bkFirstName = mgFName[3];
                                                objRsBooker.bkLastName = ".";
                                            }

                                        }
                                        else
                                        {
                                            objRsBooker.bkFirstName = mgFName[3];
                                            objRsBooker.bkLastName = mgLName[3];
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        objRsBooker.bkFirstName = mgFName[3];
                                        objRsBooker.bkLastName = mgLName[3];
                                    }
                                }
                                else
                                {
                                    objRsBooker.bkFirstName = mgFName[3];
                                    objRsBooker.bkLastName = mgLName[3];
                                }
                                #endregion

                                // Arabic booker names are replaced by their
                                // fnConvertArabicToEnglish result, which overrides the language
                                // step.
                                blnConvert = HasArabicCharacters(mgFName[3]);
                                if (blnConvert)
                                {
                                    bTemp = fnConvertArabicToEnglish(mgFName[3]);
                                    bTemp = objCom.RemoveSQLInjectionChar(bTemp, ref strErr);
                                    objRsBooker.bkFirstName = bTemp;
                                }

                                blnConvert = HasArabicCharacters(mgLName[3]);
                                if (blnConvert)
                                {
                                    bTemp = fnConvertArabicToEnglish(mgLName[3]);
                                    bTemp = objCom.RemoveSQLInjectionChar(bTemp, ref strErr);
                                    objRsBooker.bkLastName = bTemp;
                                }

                                objRsBooker.bkAdd1 = mgAdd1[3];
                                objRsBooker.bkCity = mgCity[3];
                                objRsBooker.bkZip = mgZip[3];
                                objRsBooker.bkCountry = mgCountry[3];
                                objRsBooker.bkTelOff = mgTel[3];
                                objRsBooker.bkFax = mgFax[3];
                                objRsBooker.bkEmail1 = eMailArr[3];
                                #endregion bookerInfo

                                #region bfRmBooking
                                // A fresh booking object carries the reservation: nights from the
                                // date span, rooms from NumberOfUnits, guest counts, the first
                                // tariff amount, the per-night array and status 5. Many PMS fields
                                // are left blank here.
                                TimeSpan ts = dtTo - dtFrom;
                                objBk = new clsBookingCHMGR();
                                objBk.crCompanyID = crCompanyID;
                                objBk.crProfType = crProfType;
                                objBk.criHResId = crResId;

                                objBk.crPropertyID = PropertyIdInter;
                                objBk.crCrsNo = 0;
                                objBk.crCrsLineNo = 0;
                                objBk.crPmsNo = 0;
                                objBk.crPmsLineNo = 0;

                                objBk.crCurrency = crCurr;
                                objBk.crUser = "";
                                objBk.crArrival = dtFrom;
                                objBk.crDeparture = dtTo;
                                objBk.ccArrTm = strTimeArrwithT;
                                objBk.ccDeptTm = strTimeDeptwithT;

                                // ts.Days counts whole days between the two dates, so a same-day
                                // stay gives 0 nights here, even though totTrfarr was sized as 1.
                                objBk.crNights = Convert.ToInt16(ts.Days);
                                objBk.crRooms = Convert.ToInt16(noOfRooms);
                                objBk.crAdults = bAdult;
                                objBk.crChild1 = bChild1;
                                objBk.crChild2 = 0;
                                objBk.crChild3 = 0;
                                objBk.crInfant = bInfant;

                                objBk.crPlanCode = "";
                                objBk.crTariffAmt = TotalForChecking[0];
                                objBk.crTariffAmtArr = totTrfarr;
                                objBk.crDiscPer = 0;
                                objBk.crDiscAmt = 0;
                                objBk.crDiscRes = "";
                                objBk.crDiscType = "";

                                objBk.crSegment = "";
                                objBk.crBusSource = "";
                                objBk.crChannel = "";
                                objBk.crGstType = "";
                                objBk.crGstStatus = "";
                                objBk.crBillInst = "";
                                objBk.crPayMode = "";

                                objBk.crResMode = "";

                                objBk.crSalePers = "";
                                objBk.crUpgRmTy = "";
                                objBk.crUpgType = "";
                                objBk.crUpgReason = "";
                                objBk.crSharer = false;
                                objBk.crRateFix = false;

                                objBk.crGroupCode = "";
                                objBk.crCompanyCode = "";
                                objBk.crTrvAgentCode = "";
                                objBk.crSourceCode = "";

                                // The voucher number is the ID_Context of the reservation's first
                                // UniqueID row.
                                objBk.crVouchNo = crResId_CXT;
                                objBk.crRefNo = "";
                                // crResInst receives the special requests, global comments and OTA
                                // reference; crGstSpReq receives the room comments and requestor
                                // ID.
                                objBk.crResInst = gstSpReq;

                                objBk.crGstSpReq = gstUM;

                                objBk.crStatus = 5;

                                objBk.crTntDate = System.DateTime.MinValue;
                                objBk.crDepReqDt = System.DateTime.MinValue;
                                objBk.crDepReqAmt = 0;
                                objBk.crPromotion = "";

                                objBk.crWebRefPMS = wbRefPms;
                                objBk.crWebRefCRS = crWebRefCRS;
                                objBk.crWebSource = irNoPms1;

                                objBk.crWebSourceCode = crSource1;
                                objBk.crWebToken = crEchoToken;

                                objBk.crResGuest = guestDetails;

                                objBk.crResCompany = objRsCompany;
                                objBk.crResTrvAgent = objRsTrvAgent;
                                objBk.crResGroup = objRsGroup;
                                objBk.crResBooker = objRsBooker;
                                // The same booker object is set as both crResBooker and
                                // crResBooker1.
                                objBk.crResBooker1 = objRsBooker;

                                objBk.crRMode = crResMode;
                                // The total from the Total, deposit or AmountPercent rows and the
                                // tax from the Tax row go to the booking alongside the per-rate
                                // date arrays.
                                objBk.crTotTrf = decTotAmtAfterTax;
                                objBk.crTax = dblTax;

                                objBk.crEffectiveDateArr = crEffDtArr;
                                objBk.crExpireDateArr = crExpDtArr;

                                objBk.crPortal = strBillInst;

                                objBk.crOtaShrtNm = crOtaShrtNm;
                                objBk.crChmgrMode = chmgrMode;
                                // Passes the room's channel status, its roomreservation_id and the
                                // ids collected for amends to the booking object.
                                objBk.crChmgrResId = crDunResNo;
                                objBk.crLstChmgrIds = lstCrsNo;

                                objBk.crHotelCode = strHotelCode;

                                objBk.crCommissionAmtV2 = decCommission.ToString();
                                objBk.crCgstAmt = decCGST.ToString();
                                objBk.crSgstAmt = decSGST.ToString();

                                // objComm is shared by all rooms; it holds what the last OTA
                                // commission read put into it.
                                objBk.crOTACommission = objComm;
                                #endregion bfRmBooking
                                #region crtInvInt
                                objBk.crConString = crConString;

                                objBk.crIHRateCode = tRtCde;
                                objBk.crIHRateNm = tRtNm;

                                // Segment and source are set again from the instance fields,
                                // replacing the blanks set above.
                                objBk.crSegment = strMarkSeg;
                                objBk.crBusSource = strBusiSrc;

                                objBk.crCompanyID = crCompanyID;
                                // The GDS user lookup is repeated on this object with the shared
                                // command before its property and GDS code are read back into the
                                // instance.
                                crUId = objBk.crGetGDSUserRmRt(crSource1, strHotelCode, strRmType, tRtCde, strGdsCode, odcmdCheck);

                                clsGDSInterCHMGR objGDSInt = new clsGDSInterCHMGR();
                                objGDSInt.crConString = crConString;
                                crPropID = objBk.crPropertyID;
                                crGDSCde = objBk.crGdsCode;

                                // Logging uses the Trans variants on the shared command, so the
                                // log rows go through the same connection as the booking.
                                crPostURL = objGDSInt.crSelectPostURLTrans(crCompanyID, objBk.crGdsCode, strHotelCode.Trim(), "RS", odcmdCheck);
                                crGdsSNo = objGDSInt.CreateGDSLogTrans(crCompanyID.Trim(), objBk.crGdsCode, strHotelCode, crLogDt, "RS", crPostURL, objBk.crWebToken,
                                            objBk.crRoomType, objBk.crRateCode, crResId, mgFName[0], mgLName[0], strArrDate, strDeptDate, odcmdCheck);
                                objGDSInt.UpdateGDSDataTrans(crCompanyID.Trim(), objBk.crGdsCode, strHotelCode, crLogDt, crGdsDataSNo, 0, "", crUId,
                                            false, 0, crGdsSNo, crResId, 0, odcmdCheck);

                                bool blStsCrt = false;

                                // The booking goes ahead only when both objBk.crRateCode and
                                // objBk.crRoomType are non-empty. Otherwise an OTA error naming
                                // the missing mapping is returned.
                                if (objBk.crRateCode != "" && objBk.crRoomType != "")
                                {
                                    string chkAccDt = "";
                                    // An arrival before the account date stops the booking: an OTA
                                    // error XML goes into crData and crError, and the connection
                                    // is closed with (false, true).
                                    if (!objBk.crChkAccDt(dtFrom, ref chkAccDt, odcmdCheck))
                                    {
                                        chkAccDt = "Arrival Date should be greater than or equal to Account Date";
                                        if (Mode == "A")
                                            xmlDoc = objExc.crError("OTA_HotelResModifyNotifRS", chkAccDt, objBk.crWebToken, crTimeStamp);
                                        else
                                            xmlDoc = objExc.crError("OTA_HotelResNotifRS", chkAccDt, objBk.crWebToken, crTimeStamp);

                                        crData = xmlDoc.InnerXml.ToString();
                                        crError = crData;
                                        objDb.wsCloseConnection(false, true);

                                        return false;
                                    }

                                    try
                                    {
                                        // Reads the travel agent indicator from FO_CONTROL,
                                        // defaulting to 0; a failure only clears the parameters.
                                        string strSQLTrvAgInd = "SELECT ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID=@CompanyId";
                                        odcmdCheck.CommandText = strSQLTrvAgInd;
                                        odcmdCheck.Parameters.Clear();
                                        odcmdCheck.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                        objBk.TrvAgentInd = Convert.ToInt16(odcmdCheck.ExecuteScalar());
                                        odcmdCheck.Parameters.Clear();
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                        odcmdCheck.Parameters.Clear();
                                    }

                                    // Mode N creates the booking. Amends use crAmendBooking unless
                                    // the code is RESAV with multiRateInd set; in that case a
                                    // MODIFY room is amended and a NEW room is created as multiple
                                    // rows. Success for amends means a reservation number above 0.
                                    if (crResMode == "N")
                                        blStsCrt = objBk.crCreateBooking(objBk.crWebToken, odcmdCheck, blBlockRes, crRmCnt, crRScnt,
                                           roomBookLoop, rId, out lngResNo, dtTariff, crResStatus);
                                    else
                                    {
                                        if (crGDSCde != "RESAV" || multiRateInd == 0)
                                        {
                                            lngResNo = objBk.crAmendBooking(objBk.crWebToken,
                                                odcmdCheck, blBlockRes, crRmCnt, crRScnt, roomBookLoop, rId, dtTariff, crResStatus);

                                            if (lngResNo > 0)
                                                blStsCrt = true;
                                        }
                                        else
                                        {
                                            if (chmgrMode.ToUpper() == "MODIFY")
                                            {
                                                lngResNo = objBk.crAmendBookingMultiRow(objBk.crWebToken, odcmdCheck,
                                                    blBlockRes, crRmCnt, crRScnt, roomBookLoop, rId, dtTariff, "NONE", crResStatus);
                                            }

                                            if (chmgrMode.ToUpper() == "NEW")
                                            {
                                                blStsCrt = objBk.crCreateBooking_MultiRow(objBk.crWebToken,
                                                   odcmdCheck, blBlockRes, crRmCnt, crRScnt, roomBookLoop, rId, out lngResNo, dtTariff, "NONE", crResStatus);
                                            }
                                            if (lngResNo > 0)
                                                blStsCrt = true;
                                        }
                                    }
                                    try
                                    {
                                        // Per-night tariff computation runs on the shared command
                                        // for the reservation number just returned.
                                        if (crResMode != "C")
                                        {
                                            //Compute tax for each night
                                            objBk.fnResTrfCompute(odcmdCheck, lngResNo.ToString());
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exErr = ex;
                                    }

                                    // A failed booking closes the connection and returns false,
                                    // copying crResult into crError when it has text.
                                    crData = objBk.crResult;

                                    if (!blStsCrt)
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        if (crData == "")
                                            return false;
                                        crError = crData;
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Builds the message for a missing mapping: both codes, only
                                    // the rate code, or only the room type.
                                    tRtNm = "";

                                    if (objBk.crRateCode == "" && objBk.crRoomType == "")
                                    {
                                        tRtNm = "Invalid Room Type / Rate Code";
                                    }
                                    else if (objBk.crRateCode == "")
                                    {
                                        tRtNm = "Invalid Rate Code";
                                    }
                                    else if (objBk.crRoomType == "")
                                    {
                                        tRtNm = "Invalid Room Type";
                                    }

                                    // The error response root matches the mode, then the
                                    // connection is closed with (false, true) and the method
                                    // returns false.
                                    if (Mode == "C")
                                        xmlDoc = objExc.crError("OTA_CancelRS", tRtNm, objBk.crWebToken, crTimeStamp);
                                    else if (Mode == "A")
                                        xmlDoc = objExc.crError("OTA_HotelResModifyNotifRS", tRtNm, objBk.crWebToken, crTimeStamp);
                                    else
                                        xmlDoc = objExc.crError("OTA_HotelResNotifRS", tRtNm, objBk.crWebToken, crTimeStamp);

                                    crError = xmlDoc.InnerXml.ToString();
                                    crData = crError;

                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                                #endregion crtInvInt
                            }
                            #endregion roomQuantityFetch
                            // From the second room on, blBlockRes is true.
                            blBlockRes = true;
                            #endregion bookingSaved
                        }
                        // Reached when all rooms are booked; the connection stays open for the
                        // queries below.
                        blRmLoopRtn = false;
                        }
                        catch
                        {
                            blRmLoopRtn = false;
                            throw;
                        }
                        finally
                        {
                            if (blRmLoopRtn && odcmdCheck != null && odcmdCheck.Connection != null && odcmdCheck.Connection.State == ConnectionState.Open)
                                objDb.wsCloseConnection(false, true);
                        }
                        #endregion bLooprooms
                        #endregion bookingDetailsFetch

                        #region script netTariff & linkRoomComp
                        // Reads the hotel's net-tariff and link-room indicators with the shared
                        // command. When link rooms apply and the last reservation number has more
                        // than one FO_RESERVE row, LINK_RM_IND is set to 1. The count's @CompanyId
                        // parameter is still on the command when the UPDATE runs, because it is
                        // cleared afterwards.
                        try
                        {
                            SqlCommand cmdChkNetTrf = odcmdCheck;
                            cmdChkNetTrf.CommandText = "SELECT ISNULL(NET_TAR_COMP_IND,0) AS NET_TAR_COMP_IND,"
                                + "ISNULL(LINK_RM_APPL_IND,0) AS LINK_RM_APPL_IND"
                                + " FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CompanyId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId";
                            cmdChkNetTrf.Parameters.Clear();
                            cmdChkNetTrf.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                            cmdChkNetTrf.Parameters.AddWithValue("@HotelCode", strHotelCode ?? "");
                            cmdChkNetTrf.Parameters.AddWithValue("@CmId", crGDSCde ?? "");
                            SqlDataReader drTrfInd = cmdChkNetTrf.ExecuteReader();
                            DataTable dtTrfInd = new DataTable();
                            dtTrfInd.Load(drTrfInd);
                            cmdChkNetTrf.Parameters.Clear();

                            if (dtTrfInd.Rows.Count > 0)
                            {
                                NetTrfCompInd = Convert.ToInt16(dtTrfInd.Rows[0]["NET_TAR_COMP_IND"].ToString().Trim());
                                LinkRmApplInd = Convert.ToInt16(dtTrfInd.Rows[0]["LINK_RM_APPL_IND"].ToString().Trim());
                            }

                            if (LinkRmApplInd == 1 && crResMode != "C")
                            {
                                SqlCommand cmdSelLinkRm = odcmdCheck;
                                cmdSelLinkRm.CommandText = "SELECT COUNT(*) FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId"
                                    + " AND RESERVE_NO=" + lngResNo + "";
                                cmdSelLinkRm.Parameters.Clear();
                                cmdSelLinkRm.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                int resCnt = Convert.ToInt16(odcmdCheck.ExecuteScalar());

                                if (resCnt > 1)
                                {
                                    SqlCommand cmdUpdLinkRmInd = odcmdCheck;
                                    cmdUpdLinkRmInd.CommandText = "UPDATE FO_RESERVE SET LINK_RM_IND=1 WHERE COMPANY_ID=@CompanyId"
                                    + " AND RESERVE_NO=" + lngResNo + "";
                                    odcmdCheck.ExecuteNonQuery();
                                }
                                cmdSelLinkRm.Parameters.Clear();
                            }
                        }
                        catch (Exception ex)
                        {
                            exErr = ex;
                            odcmdCheck.Parameters.Clear();
                        }

                        // Closes the shared command with (true, false) after a reservation row has
                        // been booked.
                        objDb.wsCloseConnection(true, false);
                        #endregion
                    }
                    #endregion bookingRow

                    #region auditEntryInsert
                    // Audit block. It builds the front-desk time as a SELECT of the GMT expression
                    // from GreenwichMeanTime. When NetTrfCompInd is 1 and this is not a cancel, it
                    // reads the email flag and the R_NO of the last reservation, then runs
                    // prcLoadResExclSingleTE for each FO_RESERVE row sharing that R_NO.
                    string strRDTFront = "";
                    objCom = new clsCommonData();
                    try
                    {
                        strErr = "";
                        CommonFunction.GreenwichMeanTime objGmt = new CommonFunction.GreenwichMeanTime();
                        string strAudRtn = objGmt.fnGetGMTTime(crCompanyID, crConString, "1");
                        string strAudVal = objGmt.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.gmtFront, strAudRtn, ref strErr);

                        using (SqlConnection conFrontDeskAud = new SqlConnection(crConString))
                        {
                            using (SqlCommand cmdFrontAud1 = new SqlCommand())
                            {
                                conFrontDeskAud.Open();
                                cmdFrontAud1.Connection = conFrontDeskAud;

                                // The expression returned by fnGetGMT is executed as it stands to
                                // get the front-desk date and time used by the audit and mail
                                // calls.
                                string strSQLStrFront = "SELECT " + strAudVal + " ";
                                cmdFrontAud1.CommandText = strSQLStrFront;

                                strRDTFront = System.Convert.ToString(cmdFrontAud1.ExecuteScalar());

                                int alwTE = 0;

                                string strAudMsg = "";

                                if (NetTrfCompInd == 1)
                                {
                                    if (crResMode != "C")
                                    {
                                        strSQLStrFront = "SELECT ISNULL(WINCLOUD_EMAIL_APPL,0)AS WINCLOUD_EMAIL_APPL FROM YYINTM0101 (NOLOCK) WHERE COMPANY_ID=@CompanyId AND CM_ID=@CmId";
                                        DataTable dtAlwTE = fnGetAuditTable(conFrontDeskAud, strSQLStrFront);
                                        alwTE = dtAlwTE.Rows.Count > 0 ? Convert.ToInt16(dtAlwTE.Rows[0][0]) : 0;

                                        strSQLStrFront = "SELECT R_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId AND RESERVE_NO='" + lngResNo + "' ORDER BY RESERVE_NO ASC";
                                        DataTable dtAudMsg = fnGetAuditTable(conFrontDeskAud, strSQLStrFront);
                                        strAudMsg = dtAudMsg.Rows.Count > 0 ? System.Convert.ToString(dtAudMsg.Rows[0][0]) : "";

                                        // When no R_NO is found, the reservation number itself is
                                        // used.
                                        if (strAudMsg == "") strAudMsg = lngResNo.ToString();

                                        strSQLStrFront = "SELECT RESERVE_NO,CONVERT(varchar,ARRIVAL_DT,101) AS ARRIVAL_DT FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId AND R_NO=" + strAudMsg + " ORDER BY RESERVE_NO ASC";

                                        DataTable dtProExclSngTE = new DataTable();

                                        dtProExclSngTE = fnGetAuditTable(conFrontDeskAud, strSQLStrFront);

                                        if (dtProExclSngTE.Rows.Count > 0)
                                        {
                                            for (int intRow = 0; intRow < dtProExclSngTE.Rows.Count; intRow++)
                                            {
                                                // The rows are reloaded on each pass before the row
                                                // at the current index is handed to
                                                // prcLoadResExclSingleTE with the email flag.
                                                dtProExclSngTE = fnGetAuditTable(conFrontDeskAud, strSQLStrFront);
                                                objCom.prcLoadResExclSingleTE(cmdFrontAud1, dtProExclSngTE.Rows[intRow]["RESERVE_NO"].ToString().Trim(), crCompanyID,
                                                dtProExclSngTE.Rows[intRow]["ARRIVAL_DT"].ToString().Trim(), strRDTFront, crConString, "", alwTE);
                                            }
                                        }
                                    }
                                    // Mail goes out for new or cancelled reservations when alwTE
                                    // is 1. alwTE starts at 0 and is read from YYINTM0101 only in
                                    // the non-cancel branch.
                                    if (crResMode == "N" && alwTE == 1)
                                        objCom.fnSendMail(strAudMsg.ToString(), "N", crCompanyID, crGDSCde, strRDTFront, crConString, cmdFrontAud1, strHotelCode);

                                    if (crResMode == "C" && alwTE == 1)
                                        objCom.fnSendMail(strAudMsg.ToString(), "C", crCompanyID, crGDSCde, strRDTFront, crConString, cmdFrontAud1, strHotelCode);
                                }

                                conFrontDeskAud.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        exErr = ex;
                    }
                    #endregion

                    #region headTEHook
                    // Passes the R_NO of the last reservation and the mode to
                    // fnCallInterfaceCommon; errors here do not change the result.
                    try
                    {
                        string strAudMsg = "";
                        using (SqlConnection conFrontDeskAud = new SqlConnection(crConString))
                        {
                            using (SqlCommand cmdFrontAud1 = new SqlCommand())
                            {
                                conFrontDeskAud.Open();
                                cmdFrontAud1.Connection = conFrontDeskAud;
                                string strSQLStrFront = "SELECT R_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId AND RESERVE_NO=" + lngResNo + "";
                                cmdFrontAud1.CommandText = strSQLStrFront;
                                cmdFrontAud1.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                strAudMsg = System.Convert.ToString(cmdFrontAud1.ExecuteScalar());
                                conFrontDeskAud.Close();
                            }
                        }
                        objCom = new clsCommonData();
                        objCom.fnCallInterfaceCommon(crCompanyID, crConString, crResMode, strAudMsg.ToString(), crGDSCde, PropertyIdInter);
                    }
                    catch (Exception ex)
                    {
                        exErr = ex;
                    }

                    #endregion

                }
                catch (Exception ex)
                {
                    // Any exception in a header pass becomes an OTA error XML named for the
                    // current mode. The shared connection is closed with (false, true), the error
                    // is logged, and the method returns false. File-access errors are reduced to
                    // "Reservation Error".
                    exErr = ex;

                    if (exErr.ToString().Contains("The process cannot access the file"))
                        crError = "Reservation Error";
                    else
                        crError = exErr.ToString();


                    // Mode may already have been switched from A to C for a DUN cancellation,
                    // which then yields an OTA_CancelRS error.
                    if (Mode == "C")
                        xmlDoc = objExc.crError("OTA_CancelRS", crError, "", crTimeStamp);
                    else if (Mode == "A")
                        xmlDoc = objExc.crError("OTA_HotelResModifyNotifRS", crError, "", crTimeStamp);
                    else
                        xmlDoc = objExc.crError("OTA_HotelResNotifRS", crError, "", crTimeStamp);


                    crError = xmlDoc.InnerXml.ToString();

                    objDb.wsCloseConnection(false, true);

                    try
                    {
                        ClsDataBaseLog objDBVlog = new ClsDataBaseLog();
                        objDBVlog.fnCreateLogtoDB(exErr.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde);
                    }
                    catch (Exception)
                    {
                    }


                    return false;
                }
            }
            #endregion headerLoop

            // Reached after all header rows have been processed without an early return.
            return true;
        }

        private bool crGetBookingStatus(DataSet cDs)
        {
            return false;
        }

        private DataTable fnGetAuditTable(SqlConnection con, string strSQL)
        {
            using (SqlCommand cmd = new SqlCommand(strSQL, con))
            {
                cmd.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                cmd.Parameters.AddWithValue("@CmId", crGDSCde ?? "");
                DataTable dt = new DataTable();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    dt.Load(dr);
                }
                return dt;
            }
        }

        /// <summary>
        /// Builds the HTML body of a failure mail from the reason, the mode and the sm* properties.
        /// An exception is logged, and the partly built text is returned.
        /// </summary>
        public string fnBuildFailureMail(string failedRsn, string strMode)
        {
            System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
            string strMsg = "";

            try
            {
                // Two known messages are shortened: a missing CR_RES row becomes "Reservation
                // Error", and a block-room shortage becomes the travel-agent block message.
                if (failedRsn.Contains("Reservation Error:CR_RES table doesn't have a row in wsCrsBooking method at"))
                {
                    failedRsn = "Reservation Error";
                }
                else if (failedRsn.Contains("Block Rooms not available"))
                {
                    failedRsn = "Block Rooms not available in Travel Agent Block";
                }

                // Mode C reports a failed cancellation; any other mode reports a failed creation.
                if (strMode == "C")
                    strMsg = "Channel Manager Reservation failed to cancel in PMS";
                else
                    strMsg = "Channel Manager Reservation failed to create in PMS";

                strBuild.Append("<table style='width:600px;font-size:13px;'>"
                    + "<tr><td colspan='5' style='padding-bottom:20px'><table style='width:100%;font-size:13px;text-align:left;'>"
                    + "<tr><td style='font-weight:bold'>Message: </td><td>" + strMsg + "</td></tr>"
                    + "<tr><td style='font-weight:bold'>Failure reason: </td><td>" + failedRsn + ".</td></tr>");
                // Only an exactly empty smResSts adds the note that the booking will be processed
                // once the issue is resolved.
                if (smResSts == "")
                    strBuild.Append("<tr><td style='font-weight:bold'>Additional Info: </td><td>The system will process the booking in PMS when the issue is resolved</td></tr>");

                // The received time is the local server time as dd/MM/yyyy with a 12-hour clock
                // and no AM/PM marker.
                strBuild.Append("</table></td></tr>"
                + "<tr><td colspan='5' style='font-weight:bold;padding-bottom:20px;text-align:center;'>Reservation Details</td></tr>"
                + "<tr><td style='font-weight:bold'>Guest Name:</td><td colspan='4'>" + smgstNm + "</td></tr>"
                + "<tr><td style='font-weight:bold'>Channel Res. No.:</td><td>" + smChnlCRSNo + "</td><td style='width=30px;'></td>"
                + "<td style='font-weight:bold;padding-left:10px;'>OTA Booking No.:</td><td> </td></tr>"
                + "<tr><td style='font-weight:bold'>Room Type:</td><td>" + smrmType + "</td><td style='width=30px;'></td>"
                + "<td style='font-weight:bold;padding-left:10px;'>Rate Type: </td><td>" + smrtType + "</td></tr>"
                + "<tr><td style='font-weight:bold'>Check-in: </td><td>" + smchkIn + "</td><td style='width=30px;'></td>"
                + "<td style='font-weight:bold;padding-left:10px;'>Check-Out:</td><td>" + smchkOut + "</td></tr>"
                + "<tr><td style='font-weight:bold'>Hotel Code/Name:</td><td>" + smHotelNm + "</td><td style='width=30px;'></td>"
                + "<td style='font-weight:bold;padding-left:10px;'>Booking Recd. On:</td><td>" + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + "</td></tr>"
                + "<tr><td colspan='5' style='padding-top:40px'>Note: This is a system generated email </td></tr>"
                + " </table>");
            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog objDBVlog = new ClsDataBaseLog();
                    objDBVlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde);
                }
                catch (Exception ex1)
                {
                }
            }

            return strBuild.ToString();
        }

        /// <summary>
        /// Sends the failure mail, with a non-blank WPosting replacing ErrMsg. When isTLS is not
        /// "2", the mail goes through ClsMail.wMailVB with the CC, BCC and SSL flag. When it is
        /// "2", a System.Net.Mail message is built with SSL and credentials. Errors are logged and
        /// not thrown.
        /// </summary>
        public void SendMail(string ErrMsg, string WPosting, string SMTPIP, int SMTPPort, bool mailAuth, string AuthUserID, string AuthPwd,
            string FromEmailID, string ToEmailID, string CC1, string BCC, int SSLInd, string strMode, string isTLS)
        {
            string msgStng = "";
            try
            {
                if (WPosting.Trim().Length > 0)
                {
                    ErrMsg = WPosting;
                }

                if (strMode == "C")
                    msgStng = "Channel Manager Reservation failed to cancel in PMS";
                else
                    msgStng = "Channel Manager Reservation failed to create in PMS";

                if (isTLS != "2")
                {
                    objMail.wMailVB(SMTPIP.Trim(), SMTPPort, mailAuth, AuthUserID, AuthPwd, FromEmailID, ToEmailID, CC1.Trim(), BCC.Trim(),
                            msgStng,
                            fnBuildFailureMail(ErrMsg, strMode), SSLInd);
                }
                else if (isTLS == "2")
                {
                    string strMsgTls = "";

                    strMsgTls = fnBuildFailureMail(ErrMsg, strMode);

                    // Semicolon-separated recipients are turned into commas, the separator
                    // MailMessage accepts.
                    if (ToEmailID.Contains(";"))
                        ToEmailID = ToEmailID.Replace(";", ",");

                    MailMessage objMail1 = new MailMessage(FromEmailID, ToEmailID);
                    objMail1.Subject = msgStng;
                    objMail1.IsBodyHtml = true;

                    // The HTML body is sent as a text/html alternate view.
                    System.Net.Mail.AlternateView htmlView
                           = System.Net.Mail.AlternateView.CreateAlternateViewFromString(strMsgTls.ToString(), null, "text/html");

                    objMail1.AlternateViews.Add(htmlView);

                    System.Net.Mail.SmtpClient smtpMail = new System.Net.Mail.SmtpClient(SMTPIP.Trim(), Convert.ToInt32(SMTPPort));
                    smtpMail.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    smtpMail.Credentials = new System.Net.NetworkCredential(AuthUserID, AuthPwd);
                    smtpMail.EnableSsl = true;

                    #region TLS1.2Acc
                    // This setting is process-wide and stays in force for later connections made
                    // by the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    #endregion

                    smtpMail.Send(objMail1);
                }

            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog objDBVlog = new ClsDataBaseLog();
                    objDBVlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde);
                }
                catch (Exception ex1)
                {
                }
            }
        }

        /// <summary>
        /// Appends a message to LogFile/clsInterLogFile.txt under the application base directory,
        /// creating the folder and the file when needed. Failures are rethrown as a new Exception
        /// carrying the message and stack trace.
        /// </summary>
        public void LogFileErr_2(string Logerrors)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";

            string errPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/clsInterLogFile.txt";
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);


                // A new file starts with its write time and path. Later entries are prefixed with
                // "Date :" and the current time.
                if (!File.Exists(errPath))
                {
                    // Create a file to write to.
                    using (StreamWriter sw = File.CreateText(errPath))
                    {
                        sw.WriteLine(File.GetLastWriteTime(errPath) + Environment.NewLine + errPath + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    File.AppendAllText(errPath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }

            }

            catch (Exception Ex)
            {
                throw new Exception(Ex.Message + Ex.StackTrace);
            }

        }

        /// <summary>
        /// Returns true when the text contains a character from the Arabic or Arabic Supplement
        /// block or from part of the Arabic presentation-form blocks. Null text throws inside and
        /// yields false.
        /// </summary>
        internal bool HasArabicCharacters(string text)
        {
            try
            {
                // Return true if any of the Arabic characters is found in the text 
                Regex regex = new Regex("[\u0600-\u06FF]|[\u0750-\u077F]|[\uFB50-\uFC3F]|[\uFE70-\uFEFC]");
                return regex.IsMatch(text);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Requests a conversion of the word from the address in ClsInterSTH.TranslateUrl and reads
        /// the JSON array reply. It takes the string at [0][0][3] first, then the string at [2]. On
        /// an empty result or any failure, the original word is returned.
        /// </summary>
        internal string fnConvertArabicToEnglish(string word)
        {
            string result = "";

            string requestUri = ClsInterSTH.TranslateUrl + "?client=gtx&sl=ar&tl=en&dt=rm&q=" + word;

            try
            {
                WebClient wc = new WebClient();
                wc.Encoding = System.Text.Encoding.UTF8;

                string download = wc.DownloadString(requestUri);

                var parsed = JArray.Parse(download);
                if (parsed.Count > 0)
                {
                    JToken firstResult = parsed[0];
                    if (firstResult != null && firstResult.Type == JTokenType.Array)
                    {
                        JArray firstResultArray = (JArray)firstResult;
                        if (firstResultArray.Count > 0 && firstResultArray[0] != null && firstResultArray[0].Type == JTokenType.Array)
                        {
                            JArray accessedArrays = (JArray)firstResultArray[0];
                            if (accessedArrays.Count > 3 && accessedArrays[3] != null && accessedArrays[3].Type == JTokenType.String)
                            {
                                result = accessedArrays[3].ToString();
                            }
                        }
                    }
                }

                // The second position is tried only when the nested one gave nothing.
                if (string.IsNullOrEmpty(result))
                {
                    if (parsed.Count > 2 && parsed[2] != null && parsed[2].Type == JTokenType.String)
                    {
                        result = parsed[2].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
            }

            if (result == "") result = word;

            return result;
        }

        #endregion

        /// <summary>
        /// Default constructor; settings are supplied through the properties.
        /// </summary>
        public clsInterCHMGR()
        {
        }
        /// <summary>
        /// Static flag set from the culture's short date pattern during cancels, so its value is
        /// shared by all instances and threads.
        /// </summary>
        static bool IsDBool = false;
    }
}
