/*
 * Turns one inbound XML reservation message into calls on the booking layer. crProcessBooking
 * loads the text into a DataSet, and crValidateBooking picks a mode from the first table's name
 * through crFindMode and checks the elements that mode needs. crCreateBooking then walks the
 * tables ReadXml inferred, joined through their generated <Parent>_Id columns. Cancel messages go
 * to crCancelBooking; new and amend messages are flattened per RoomStay into guest, company,
 * agent, group and booker records plus nightly tariffs, and sent over one SqlCommand per
 * reservation. Results and errors return through crData and crError, and crResMode carries the
 * mode from validation into creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using wsInit;
using System.Threading;
using CommonFunction;

namespace ChannelManagerLib
{
    /// <summary>
    /// Holds the request context as public properties, most of which this class only reads
    /// (connection string, GDS credentials and code, child age bands, translation settings,
    /// property id), and reports the outcome through crError and crData. An instance keeps state
    /// between calls in objDb, iNumberOfUnits and TrvAgentNm, while the static IsDBool is shared by
    /// every instance and thread.
    /// </summary>
    public class clsInterSNX
    {
        /// <summary>
        /// Backing store for crError: a plain text such as 'Element Missing - RoomStays', the full
        /// text of an exception caught in crProcessBooking, or the string returned by ex.crError on
        /// the creation paths.
        /// </summary>
        private string m_crError;
        /// <summary>
        /// Backing store for crData, the text handed back to the caller: the booking object's
        /// crResult after a create, amend or cancel, an ex.crError response when the account date
        /// or room/rate check fails, or a copy of crError when validation fails.
        /// </summary>
        private string m_crData;
        private string m_crConString;
        private string m_crUId;
        private string m_crFdt;
        private string m_crTdt;
        private string m_crHotelCode;
        private string m_crCompanyID;
        private string m_crPropID;
        private string m_crGDSCde;
        private string m_crGdsCurrency;
        private string m_crLogDt;
        private int m_crGdsSNo;
        private string m_crPostURL;
        /// <summary>
        /// Mode letter written by crValidateBooking (N new, A amend, C cancel, or empty for any
        /// other root name) and read again by crCreateBooking, which passes it to the booking
        /// objects and uses it to choose between create and amend.
        /// </summary>
        private string m_crResMode;
        /// <summary>
        /// Together with m_crGdsDataSNo this pair is supplied by the caller and passed unchanged to
        /// UpdateGDSData or UpdateGDSDataTrans, next to the log serial number created just before
        /// that call.
        /// </summary>
        private string m_crGdsDataDt;
        private int m_crGdsDataSNo;
        private string m_strGdsUsrId;
        private string m_strGdsPwd;
        private string m_strGdsCode;
        /// <summary>
        /// Child age band strings; each non-empty value must be two integers joined by a hyphen,
        /// minimum first, because crCreateBooking splits on '-' and parses both halves, so '3-11'
        /// gives 3 and 11. A value without a hyphen or with non-numeric parts throws during
        /// creation and ends the header row in its catch.
        /// </summary>
        private string m_crGdsCh1AgLmt;
        private string m_crGdsCh2AgLmt;
        private string m_crGdsCh3AgLmt;
        /// <summary>
        /// Name translation switch: only the trimmed text '1' turns it on, and only then are
        /// detectLangKey, rosettApiKey and othLang handed to the translation object used for guest
        /// and booker names.
        /// </summary>
        private string m_isLangconvert;
        private string m_detectLangKey;
        private string m_rosettApiKey;
        private string m_othLang;
        /// <summary>
        /// Passed as the property id to every clsBookingSNX built in this class and also assigned
        /// to its crPropertyID; crPropID later takes back whatever the booking object reports as
        /// its property id.
        /// </summary>
        private string m_PropertyIdInter;

        /// <summary>
        /// Owns the database connection. crCreateBooking opens it once per reservation element to
        /// obtain the shared SqlCommand and closes it on every exit, with (true, false) after a
        /// fully processed reservation and (false, true) on each failure; crProcessBooking closes
        /// it again when creation fails and the connection is still open.
        /// </summary>
        private clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Instance field rather than a local: the booking path stores each room's unit count here,
        /// and the cancel path hands its current value to crRooms, so a cancel sees 0 on a fresh
        /// instance or the last count parsed by an earlier call on the same instance.
        /// </summary>
        private int iNumberOfUnits = 0;
        /// <summary>
        /// Static, so the date-order choice made on the cancel path is shared by all instances and
        /// threads; a culture whose short date pattern starts with neither M nor D leaves it at
        /// whatever value was set last.
        /// </summary>
        private static bool IsDBool = false;

        /// <summary>
        /// Error text for the caller; crProcessBooking clears it at the start of each run that
        /// passes the connection check, so text from an earlier call does not stay behind after a
        /// successful one.
        /// </summary>
        public string crError
        {
            get { return m_crError; }
            set { m_crError = value; }
        }
        /// <summary>
        /// Response text for the caller, cleared together with crError at the start of
        /// crProcessBooking and filled by the cancel, create or amend result, or by the validation
        /// message.
        /// </summary>
        public string crData
        {
            get { return m_crData; }
            set { m_crData = value; }
        }
        /// <summary>
        /// Connection string; crProcessBooking refuses to run when it is an empty string, and the
        /// same value is copied into every booking, GDS and logging helper created in this class.
        /// </summary>
        public string crConString
        {
            get { return m_crConString; }
            set { m_crConString = value; }
        }
        /// <summary>
        /// Overwritten during creation by the GDS room/rate lookups and then passed to
        /// UpdateGDSData or UpdateGDSDataTrans as the user value.
        /// </summary>
        public string crUId
        {
            get { return m_crUId; }
            set { m_crUId = value; }
        }
        public string crFdt
        {
            get { return m_crFdt; }
            set { m_crFdt = value; }
        }
        public string crTdt
        {
            get { return m_crTdt; }
            set { m_crTdt = value; }
        }
        public string crHotelCode
        {
            get { return m_crHotelCode; }
            set { m_crHotelCode = value; }
        }
        public string crCompanyID
        {
            get { return m_crCompanyID; }
            set { m_crCompanyID = value; }
        }
        public string crPropID
        {
            get { return m_crPropID; }
            set { m_crPropID = value; }
        }
        public string crGDSCde
        {
            get { return m_crGDSCde; }
            set { m_crGDSCde = value; }
        }
        public string crGdsCurrency
        {
            get { return m_crGdsCurrency; }
            set { m_crGdsCurrency = value; }
        }
        /// <summary>
        /// Log date text built from the current time just before the GDS log row is written; it
        /// uses the D_M_Y form on the booking path and depends on the thread culture on the cancel
        /// path.
        /// </summary>
        public string crLogDt
        {
            get { return m_crLogDt; }
            set { m_crLogDt = value; }
        }
        /// <summary>
        /// Serial number returned by CreateGDSLog or CreateGDSLogTrans, passed straight on to the
        /// matching UpdateGDSData call so the update refers to the log row just created.
        /// </summary>
        public int crGdsSNo
        {
            get { return m_crGdsSNo; }
            set { m_crGdsSNo = value; }
        }
        /// <summary>
        /// Looked up for the company, GDS code and trimmed hotel code with the "RS" argument, and
        /// written into the GDS log row.
        /// </summary>
        public string crPostURL
        {
            get { return m_crPostURL; }
            set { m_crPostURL = value; }
        }
        /// <summary>
        /// Settable from outside, but crProcessBooking overwrites it through validation before
        /// creation reads it, so a value set by the caller has no effect there.
        /// </summary>
        public string crResMode
        {
            get { return m_crResMode; }
            set { m_crResMode = value; }
        }
        public string crGdsDataDt
        {
            get { return m_crGdsDataDt; }
            set { m_crGdsDataDt = value; }
        }
        public int crGdsDataSNo
        {
            get { return m_crGdsDataSNo; }
            set { m_crGdsDataSNo = value; }
        }
        public string strGdsUsrId
        {
            get { return m_strGdsUsrId; }
            set { m_strGdsUsrId = value; }
        }
        public string strGdsPwd
        {
            get { return m_strGdsPwd; }
            set { m_strGdsPwd = value; }
        }
        /// <summary>
        /// GDS code used for the room/rate and OTA lookups; when it is null, both the cancel path
        /// and every room of the booking path stop with an Invalid Hotel response.
        /// </summary>
        public string strGdsCode
        {
            get { return m_strGdsCode; }
            set { m_strGdsCode = value; }
        }
        /// <summary>
        /// Band 1 of the child age limits; band 2 and band 3 follow the same 'min-max' format.
        /// </summary>
        public string crGdsCh1AgLmt
        {
            get { return m_crGdsCh1AgLmt; }
            set { m_crGdsCh1AgLmt = value; }
        }
        public string crGdsCh2AgLmt
        {
            get { return m_crGdsCh2AgLmt; }
            set { m_crGdsCh2AgLmt = value; }
        }
        public string crGdsCh3AgLmt
        {
            get { return m_crGdsCh3AgLmt; }
            set { m_crGdsCh3AgLmt = value; }
        }
        /// <summary>
        /// Read with Trim() on the booking path, so a null value throws while building the guest
        /// and ends the header row in its catch.
        /// </summary>
        public string isLangconvert
        {
            get { return m_isLangconvert; }
            set { m_isLangconvert = value; }
        }
        public string detectLangKey
        {
            get { return m_detectLangKey; }
            set { m_detectLangKey = value; }
        }
        public string rosettApiKey
        {
            get { return m_rosettApiKey; }
            set { m_rosettApiKey = value; }
        }
        public string othLang
        {
            get { return m_othLang; }
            set { m_othLang = value; }
        }
        /// <summary>
        /// Property id passed to each booking object's constructor and initializer.
        /// </summary>
        public string PropertyIdInter
        {
            get { return m_PropertyIdInter; }
            set { m_PropertyIdInter = value; }
        }
        /// <summary>
        /// Public field filled from a CompanyName row when the CompanyInfo profile has type 4, then
        /// put in front of the remarks; crProcessBooking does not clear it, so a name from an
        /// earlier message on the same instance is reused when a later message has no such profile.
        /// </summary>
        public string TrvAgentNm = "";
        /// <summary>
        /// Entry point: returns false when the connection string is empty, when creation fails, or
        /// when an exception escapes parsing or validation, with the reason in crError. A message
        /// that fails validation still returns true, and its validation text is copied into crData
        /// instead. Example: a new-booking message without RoomStays returns true with crData set
        /// to 'Element Missing - RoomStays'.
        /// </summary>
        public bool crProcessBooking(string cData)
        {
            clsExceptionSNX ex = new clsExceptionSNX();
            //----- CONVERT DATA STRING TO DATASET TABLES -------------
            try
            {
                // Only the empty string is rejected here; crError carries the reason, and crData
                // keeps whatever it held before.
                if (crConString == "")
                {
                    crError = "Connection property Missing";
                    return false;
                }
                // Both outputs are reset so that results of an earlier call on this instance are
                // not mistaken for this run's.
                crError = "";
                crData = "";

                StringReader sr1 = new StringReader(cData);
                DataSet ds1 = new DataSet();
                // ReadXml infers one DataTable per repeated or complex element and links nested
                // elements to their parent through generated <Parent>_Id columns numbered from 0;
                // every Select in crCreateBooking depends on those columns. Malformed XML throws
                // here and is handled by the outer catch.
                ds1.ReadXml(sr1);

                // Validation stores the mode in crResMode, which is then passed as the Mode
                // argument, so validation has to run before creation.
                if (crValidateBooking(ds1))
                {
                    if (!crCreateBooking(ds1, crResMode))
                    {
                        // Closes the connection only when it is still open, because
                        // crCreateBooking normally closes it itself on its failure paths.
                        if (objDb.wsCon.State == ConnectionState.Open) objDb.wsCloseConnection(false, true);
                        return false;
                    }

                    return true;
                }
                else
                {
                    try
                    {
                        ds1.ReadXml(sr1);

                        foreach (DataTable dt2 in ds1.Tables)
                        {
                            if (dt2.TableName.Trim() == "Error")
                            {
                                string strMessage = dt2.Rows[0]["ShortText"].ToString().Trim();
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        crError = ex.crError("ErrorM", crError, "", "test", strGdsUsrId, strGdsPwd, "", "");
                    }
                    crData = crError;
                    return true;
                }

            }
            catch (Exception e)
            {
                clsGDSInterSNX gds = new clsGDSInterSNX();
                gds.crConString = crConString;
                // The caller receives the full exception text, stack trace included, in crError.
                crError = e.ToString();
                //---FOR INSERTING EXCEPTIONS IN DATABASE----------
                try
                {
                    ClsDataBaseLog logtoDB = new ClsDataBaseLog();
                    // Writes the exception message to the database log with the company and GDS
                    // code currently held by the instance; a failure of the logger itself is
                    // swallowed so the method still returns false.
                    logtoDB.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception ex1)
                {
                }
                //---------------------------------------------------
                return false;
            }
            //---------------------------------------------------------
        }
        //-----------------------------------------------------------------------------
        private bool crValidateBooking(DataSet cDs)
        {
            //-----INITIALISE VALUES AT STARTING OF VALIDATION-------
            crResMode = crFindMode(cDs.Tables[0].TableName.ToString());
            // The mode comes from the name of the first table in the set, mapped by crFindMode to
            // N, A, C or empty; an empty mode falls through to the new-booking checks below. Each
            // branch reports only the first missing element in the order listed, by setting
            // crError and returning false.
            if (crResMode == "C")
            {
                // A cancel needs only the request header, the UniqueID rows carrying the
                // confirmation numbers, a Verification element and a PersonName, from whose first
                // row crCreateBooking later reads the guest name.
                if (!clsUtil.wsFindTable(cDs, "OTA_CancelRQ"))
                {
                    crError = "Element Missing - OTA_CancelRQ";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "UniqueID"))
                {
                    crError = "Element Missing - UniqueID";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Verification"))
                {
                    crError = "Element Missing - Verification";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "PersonName"))
                {
                    crError = "Element Missing - PersonName";
                    return false;
                }
                return true;
            }
            else
            {
                // Amend and new messages differ only in the three outer elements checked in this
                // if/else; the room, rate, guest and profile chain checked after it is shared by
                // both.
                if (crResMode == "A")
                {
                    if (!clsUtil.wsFindTable(cDs, "OTA_HotelResModifyNotifRQ"))
                    {
                        crError = "Element Missing - OTA_HotelResModifyNotifRQ";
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
                // Presence is checked per table, not per reservation: a table found anywhere in
                // the message satisfies the test, so a reservation lacking its own rows is caught
                // later by the Select calls in crCreateBooking, which set their own 'Element
                // Missing' texts.
                if (!clsUtil.wsFindTable(cDs, "UniqueID"))
                {
                    crError = "Element Missing - UniqueID";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RoomStays"))
                {
                    crError = "Element Missing - RoomStays";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RoomStay"))
                {
                    crError = "Element Missing - RoomStay";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RoomTypes"))
                {
                    crError = "Element Missing - RoomTypes";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RoomType"))
                {
                    crError = "Element Missing - RoomType";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RatePlans"))
                {
                    crError = "Element Missing - RatePlans";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RatePlan"))
                {
                    crError = "Element Missing - RatePlan";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RoomRates"))
                {
                    crError = "Element Missing - RoomRates";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "RoomRate"))
                {
                    crError = "Element Missing - RoomRate";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Rates"))
                {
                    crError = "Element Missing - Rates";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Rate"))
                {
                    crError = "Element Missing - Rate";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Base"))
                {
                    crError = "Element Missing - Base";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "GuestCounts"))
                {
                    crError = "Element Missing - GuestCounts";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "GuestCount"))
                {
                    crError = "Element Missing - GuestCount";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "TimeSpan"))
                {
                    crError = "Element Missing - TimeSpan";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Total"))
                {
                    crError = "Element Missing - Total";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "BasicPropertyInfo"))
                {
                    crError = "Element Missing - BasicPropertyInfo";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Comments"))
                {
                    crError = "Element Missing - Comments";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "ResGuests"))
                {
                    crError = "Element Missing - ResGuests";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "ResGuest"))
                {
                    crError = "Element Missing - ResGuest";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Profiles"))
                {
                    crError = "Element Missing - Profiles";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "ProfileInfo"))
                {
                    crError = "Element Missing - ProfileInfo";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "Profile"))
                {
                    crError = "Element Missing - Profile";
                    return false;
                }

                else if (!clsUtil.wsFindTable(cDs, "Customer"))
                {
                    crError = "Element Missing - Customer";
                    return false;
                }

                else if (!clsUtil.wsFindTable(cDs, "PersonName"))
                {
                    crError = "Element Missing - PersonName";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "ResGlobalInfo"))
                {
                    crError = "Element Missing - ResGlobalInfo";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "ResGlobalInfo"))
                {
                    crError = "Element Missing - ResGlobalInfo";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "HotelReservationIDs"))
                {
                    crError = "Element Missing - HotelReservationIDs";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "HotelReservationID"))
                {
                    crError = "Element Missing - HotelReservationID";
                    return false;
                }
                else
                    return true;
            }
        }
        /// <summary>
        /// Maps the root table name to the single-letter mode; the switch compares
        /// case-sensitively, so any other name, including a different casing of these three, gives
        /// an empty string.
        /// </summary>
        private string crFindMode(string crTblName)
        {
            //N Is Create Booking   //A is Amend Booking   //C is cancel Booking
            string strModes = string.Empty;
            switch (crTblName)
            {
                case "OTA_HotelResNotifRQ":
                    {
                        strModes = "N";
                    }
                    break;
                case "OTA_HotelResModifyNotifRQ":
                    {
                        strModes = "A";
                    }
                    break;
                case "OTA_CancelRQ":
                    {
                        strModes = "C";
                    }
                    break;
                default:
                    strModes = "";
                    break;
            }
            return strModes;
        }
        /// <summary>
        /// Walks every header row of the mode's root table. Cancel reads the confirmation ids,
        /// guest name and hotel code, writes the GDS log and calls crCancelBooking, returning after
        /// the first header row. New and amend open one shared SqlCommand per reservation element
        /// and, for each RoomStay, gather guest counts, dates, hotel, profiles, remarks, room type,
        /// rate plan and nightly tariffs into a clsBookingSNX that creates or amends the booking.
        /// Failures return false with crError or crData set.
        /// </summary>
        private bool crCreateBooking(DataSet cDs, string Mode)
        {
            clsExceptionSNX ex = new clsExceptionSNX();
            string vLog = "";
            clsCommonData objCmnData = new clsCommonData();
            string crWebToken = null, crTimeStamp = null, strResStatus = null, crNotifType = null, crWebSource = null, CmpnyName = null;
            decimal Version = 0;
            string HotelCode = null, IHRateName = null, VoucherNo = null;
            DateTime CreateDt;
            string CrsConfNo = null, CrsConfNo1 = null;

            // Stay dates start at DateTime.MinValue and are overwritten from TimeSpan for each
            // RoomStay; strFromDt and strToDt keep the raw date text for the GDS log.
            DateTime crArrDt = DateTime.MinValue; DateTime crDeptDt = DateTime.MinValue;
            string crArrTime = string.Empty, crDepTime = string.Empty;
            string strFromDt = "", strToDt = "";

            // Guest counts are bytes, so any count above 255 makes Convert.ToByte throw and ends
            // the header row in its catch; children are first summed as ints per age band before
            // the conversion.
            byte AdultQnty = 0, ChildQnty1 = 0, ChildQnty2 = 0, ChildQnty3 = 0, InfantQnty = 0;
            int iChildCnt1 = 0, iChildCnt2 = 0, iChildCnt3 = 0;
            string strAgeCode = null;
            //-----------------------------------------------------------
            string RoomType = null, RateType = null, RatePlan = null;
            //-----------------------------------------------------------
            decimal crDepAmt = 0; double crTaxAmt = 0; string crCurrCode = null;
            // Return value of crAmendBooking; only a positive number counts as success.
            long CrsNo = 0;
            // Filled per Rate row of the first RoomRate with start date, end date and
            // AmountBeforeTax in message order; crTariffAmt takes element 0 and a sorted copy
            // feeds TarifArr.
            DateTime[] arrEffDt, arrExpDt;
            decimal[] arrTrfAmt;
            //-----------------------------------------------------------
            string HdCustType = null, strPhoneType = null, strPortal = string.Empty;

            // Five parallel slots per field, one per party: 0 guest (profile type 1), 1 company
            // (type 3), 2 travel agent (type 4), 3 booker (travel arranger, type 21), 4 group
            // (type 6). The arrays are created once per call, so a value set for one RoomStay
            // stays for the next unless that profile overwrites it.
            string[] haConfNo = new string[5], Email1 = new string[5], crGGender = new string[5], GF_Name = new string[5], GL_Name = new string[5],
                GTitle = new string[5], TelRes = new string[5], Fax = new string[5], Add1 = new string[5], HaShijiBango = new string[5],
                City = new string[5], Zip = new string[5], haadd3 = new string[5], Country = new string[5], CardHolderName = new string[5],
                CardType = new string[5], CardCode = new string[5], CardNum = new string[5], CardExp = new string[5];
            // Index 0 holds the first TransportInfo row and is mapped to the pickup fields, index
            // 1 the second row mapped to the drop fields; a third row overflows the arrays, and
            // that exception is swallowed with the first two kept.
            string[] modes = new string[2], modenoScd1 = new string[2];
            DateTime[] arrDepDt = new DateTime[2];
            string PmsCardCode = null, BookingcodeValueArray = null, ConfTypeCodeValueArray = null, conftypeArray = null,
                conftypeCodeArr = null, chktype = null, chktypeCode = null, MktSegmentCode = null;
            // GstAdd1..3 hold up to three guest address lines and bkAdd1..3 the travel arranger's;
            // both are filled from the separate AddressLine table.
            string GstAdd1 = "", GstAdd2 = "", GstAdd3 = "";
            string bkAdd1 = "", bkAdd2 = "", bkAdd3 = "";
            string Remarks = "";
            string SpRequests = "";
            DataTable dt11, dt, dt2;
            DataRow[] dr;
            // One row per RoomStay of the message with arrival, departure and room type code as
            // strings, built once when a reservation has more than one RoomStay; used to count how
            // many rooms share the same dates and room type.
            DataTable TablerdCltCode = new DataTable();
            TablerdCltCode.Columns.Add("ArrivalDt");
            TablerdCltCode.Columns.Add("DepartDt");
            TablerdCltCode.Columns.Add("RoomTyId");
            // Nightly tariff rows (night date, departure, room type, rate code, amount) rebuilt
            // for every RoomStay from all of its RoomRate rows and handed to the booking call; the
            // two date columns are typed DateTime so the later sort is chronological.
            DataTable TableValueArray = new DataTable();
            DataColumn ClmnArrDt = new DataColumn("ClmnArrDt");
            ClmnArrDt.DataType = System.Type.GetType("System.DateTime");
            TableValueArray.Columns.Add(ClmnArrDt);
            DataColumn ClmnDeptDt = new DataColumn("ClmnDeptDt");
            ClmnDeptDt.DataType = System.Type.GetType("System.DateTime");
            TableValueArray.Columns.Add(ClmnDeptDt);
            TableValueArray.Columns.Add("RoomTyId");
            TableValueArray.Columns.Add("RateTyId");
            TableValueArray.Columns.Add("TrfAmt");
            // Last arrival, departure and room type combination seen; when the current RoomStay's
            // combination differs, IsDiffArrDateCfmLetOrder is set true for that room.
            string dateCheck = string.Empty;
            string datecheck1 = string.Empty;
            string datecheck2 = string.Empty;
            bool IsDiffArrDateCfmLetOrder = false;
            // Picks the root table for the mode; an empty mode uses the new-booking table, and a
            // missing table ends the call with false and no error text.
            if (Mode == "C")
            {
                dt11 = cDs.Tables["OTA_CancelRQ"];
            }
            else
                if (Mode == "A")
                    dt11 = cDs.Tables["OTA_HotelResModifyNotifRQ"];
                else
                    dt11 = cDs.Tables["OTA_HotelResNotifRQ"];
            if (dt11 == null)
                return false;
            // Each header row is processed inside its own try, so an exception anywhere below
            // becomes an error response for the mode and returns false instead of moving on to the
            // next row.
            foreach (DataRow drHdRes11 in dt11.Rows)
            {
                try
                {
                    int iCRSNo = 0, iPmsNo = 0, iCancelId = 0;
                    string conftype = null, pmsconf = null;
                    if (Mode == "C")
                    {
                        // The *_Id values are the keys ReadXml generated for the header element;
                        // Convert.ToInt16 throws for values above 32767, which lands in this row's
                        // catch.
                        iCancelId = Convert.ToInt16(drHdRes11["OTA_CancelRQ_Id"]);
                        strResStatus = drHdRes11["CancelType"].ToString();
                    }
                    else
                        if (Mode == "A")
                        {
                            iCRSNo = Convert.ToInt16(drHdRes11["OTA_HotelResModifyNotifRQ_Id"]);
                            strResStatus = drHdRes11["ResStatus"].ToString();
                        }
                        else
                        {
                            iPmsNo = Convert.ToInt16(drHdRes11["OTA_HotelResNotifRQ_Id"]);
                            strResStatus = "";
                        }
                    // EchoToken, TimeStamp and Version are expected as columns of the header; a
                    // missing column, or a Version that is not a number, throws into this row's
                    // catch.
                    crWebToken = drHdRes11["EchoToken"].ToString();
                    crTimeStamp = drHdRes11["TimeStamp"].ToString();
                    Version = Convert.ToDecimal(drHdRes11["Version"]);

                    // Re-selects the header row by its generated id and returns false when it is
                    // not found; after this block dt is the root table for the mode.
                    dt = cDs.Tables["OTA_HotelResNotifRQ"];
                    if (Mode == "C")
                    {
                        dt = cDs.Tables["OTA_CancelRQ"];
                        dr = dt.Select("OTA_CancelRQ_Id = " + iCancelId);
                        if (dr.Length == 0)
                            return false;
                    }
                    else
                        if (Mode == "A")
                        {
                            dt = cDs.Tables["OTA_HotelResModifyNotifRQ"];
                            dr = dt.Select("OTA_HotelResModifyNotifRQ_Id = " + iCRSNo);
                            if (dr.Length == 0)
                                return false;
                        }
                        else
                        {
                            dr = dt.Select("OTA_HotelResNotifRQ_Id = " + iPmsNo);
                            if (dr.Length == 0)
                                return false;
                        }
                    // A fixed literal is the default web source; in cancel mode it is replaced by
                    // the ID of the last RequestorID row, and on the booking path the literal is
                    // what the lookups and the booking receive.
                    crWebSource = "TravelClick";
                    if (Mode == "C")
                    {
                        // The UniqueID row whose ID_Context is the CRS context gives CrsConfNo;
                        // when no row has that context, dr[0] throws and the row's catch answers
                        // with an error. When the table has more than one row, the PMS context row
                        // gives CrsConfNo1.
                        dt = cDs.Tables["UniqueID"];
                        if (dt == null)
                        {
                            return false;
                        }
                        conftype = "CrsConfirmNumber";
                        pmsconf = "PmsConfirmNumber";
                        dr = dt.Select("ID_Context = " + "'" + conftype + "'");
                        CrsConfNo = dr[0]["ID"].ToString();
                        CrsConfNo = objCmnData.RemoveSQLInjectionChar(CrsConfNo, ref vLog);
                        if (dt.Rows.Count > 1)
                        {
                            dr = dt.Select("ID_Context = " + "'" + pmsconf + "'");
                            CrsConfNo1 = dr[0]["ID"].ToString();
                            CrsConfNo1 = objCmnData.RemoveSQLInjectionChar(CrsConfNo1, ref vLog);
                        }

                        dt = cDs.Tables["RequestorID"];
                        if (dt != null)
                        {
                            // Every RequestorID row overwrites crWebSource, so the last row wins;
                            // single quotes are stripped before the shared cleaning call.
                            foreach (DataRow dr1 in dt.Rows)
                            {
                                crWebSource = dr1["ID"].ToString();
                                crWebSource = crWebSource.Replace("'", "");
                            }
                            if (crWebSource != null)
                                crWebSource = objCmnData.RemoveSQLInjectionChar(crWebSource, ref vLog);
                        }
                        // The guest name comes from the first PersonName row; a missing SurName
                        // column is caught and leaves GL_Name[0] empty, while a present but empty
                        // surname leaves it null.
                        dt = cDs.Tables["PersonName"];
                        if (dt != null)
                        {
                            GF_Name[0] = dt.Rows[0]["GivenName"].ToString();
                            GF_Name[0] = objCmnData.RemoveSQLInjectionChar(GF_Name[0], ref vLog);
                            try
                            {
                                if (!string.IsNullOrEmpty(dt.Rows[0]["SurName"].ToString()))
                                {
                                    GL_Name[0] = dt.Rows[0]["SurName"].ToString();
                                    GL_Name[0] = objCmnData.RemoveSQLInjectionChar(GL_Name[0], ref vLog);
                                }
                            }
                            catch (Exception ex3)
                            {
                                GL_Name[0] = "";
                            }

                        }
                        // Cancellation request object with status 9, the CRS confirmation number
                        // as reservation id, the request's token and timestamp, and the room count
                        // currently held in iNumberOfUnits.
                        clsBookingSNX objBook = new clsBookingSNX(crCompanyID, crConString, PropertyIdInter)
                        {
                            criHResId = CrsConfNo,
                            crStatus = 9,
                            crWebSourceCode = crWebSource,
                            crWebToken = crWebToken,
                            crTimeSpan = crTimeStamp,
                            crRMode = crResMode,
                            crSoapUserId = strGdsUsrId,
                            crSoapPsw = strGdsPwd,
                            crRooms = Convert.ToInt16(iNumberOfUnits),
                            crPropertyID = PropertyIdInter
                        };

                        objBook.crConString = crConString;
                        if (Mode == "C")
                        {
                            // The hotel code is read from the BasicPropertyInfo row whose
                            // TPA_Extensions_Id is 0, which ReadXml gives to rows nested under the
                            // first TPA_Extensions element.
                            dt = cDs.Tables["BasicPropertyInfo"];
                            if (dt == null)
                                return false;
                            dr = dt.Select("TPA_Extensions_Id = " + 0);
                            if (dr.Length == 0)
                            {
                                crError = "Element Missing - BasicPropertyInfo";
                                return false;
                            }
                            HotelCode = dr[0]["HotelCode"].ToString();
                            HotelCode = objCmnData.RemoveSQLInjectionChar(HotelCode, ref vLog);
                        }

                        // A null strGdsCode is answered with an Invalid Hotel response from
                        // ex.crError for the mode's response element name, after which the
                        // connection is closed with the failure flags and false is returned.
                        if (strGdsCode == null)
                        {
                            if (Mode == "C")
                                crError = ex.crError("OTA_CancelRS", "Invalid Hotel", objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, CrsConfNo1);
                            else
                                if (Mode == "A")
                                    crError = ex.crError("OTA_HotelResModifyNotifRS", "Invalid Hotel", objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, CrsConfNo1);
                                else
                                    crError = ex.crError("OTA_HotelResNotifRS", "Invalid Hotel", objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, CrsConfNo1);

                            objDb.wsCloseConnection(false, true);
                            return false;
                        }

                        objBook.crHotelCode = HotelCode;
                        // RoomType and RatePlan are still null here, because only the booking path
                        // fills them, so they are passed to the lookup as null.
                        crUId = objBook.crGetGDSUserRmRt(crWebSource, HotelCode, RoomType, RatePlan, strGdsCode);

                        DateTime sendTime = DateTime.Now;

                        // The cancel log date follows the thread culture: a short date pattern
                        // starting with M, such as MM/dd/yyyy, uses ToShortDateString, while one
                        // starting with D, such as dd/MM/yyyy, uses csDate.wFormatDate with D_M_Y.
                        string strshdpt = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                        if (strshdpt.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                        else if (strshdpt.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;
                        if (IsDBool)
                            crLogDt = csDate.wFormatDate(sendTime, csDate.wDateFormat.D_M_Y, false);
                        else
                            crLogDt = sendTime.ToShortDateString();

                        // No SqlCommand is open on the cancel path, so the non-Trans variants are
                        // used: post URL lookup, a new log row whose serial number is stored in
                        // crGdsSNo, then the data update that refers to that serial.
                        clsGDSInterSNX objGDS = new clsGDSInterSNX();
                        objGDS.crConString = crConString;
                        crPropID = objBook.crPropertyID;
                        crGDSCde = objBook.crGdsCode;
                        crPostURL = objGDS.crSelectPostURL(crCompanyID, objBook.crGdsCode, HotelCode.Trim(), "RS");
                        crGdsSNo = objGDS.CreateGDSLog
                                (crCompanyID.Trim(), objBook.crGdsCode, HotelCode, crLogDt, "RS", crPostURL,
                                objBook.crWebToken, objBook.crRoomType, objBook.crRateCode, CrsConfNo, GF_Name[0], GL_Name[0],
                                strFromDt, strToDt);
                        objGDS.UpdateGDSData(crCompanyID.Trim(), objBook.crGdsCode, HotelCode, crGdsDataDt,
                            crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, CrsConfNo, 0);

                        bool IsPass = false;

                        // The booking object's crResult becomes crData whatever the outcome; false
                        // is returned only when the cancel fails and that result is empty, so a
                        // failed cancel that produced a response still returns true. Both outcomes
                        // return here, so only the first cancel header row is handled.
                        IsPass = objBook.crCancelBooking(objBook.crWebToken);
                        crData = objBook.crResult;
                        if (!IsPass)
                        {
                            if (crData == "")
                            {
                                return false;
                            }
                        }
                        return true;
                    }

                    // From here each reservation element (HotelResModify for amend,
                    // HotelReservation otherwise) is processed in turn; its generated id links
                    // UniqueID, ResGlobalInfo, RoomStays and ResGuests to it.
                    if (Mode == "A")
                    {
                        dt2 = cDs.Tables["HotelResModify"];
                    }
                    else
                    {
                        dt2 = cDs.Tables["HotelReservation"];
                    }
                    foreach (DataRow drHdRes1 in dt2.Rows)
                    {
                        int iSeqRes = 0, iSeqCrs = 0;
                        if (Mode == "A")
                            iSeqCrs = Convert.ToInt16(drHdRes1["HotelResModify_Id"]);
                        else
                            iSeqRes = Convert.ToInt16(drHdRes1["HotelReservation_Id"]);

                        // CreateDateTime is expected on the reservation element; a missing or
                        // unparsable value throws into the header row's catch.
                        CreateDt = Convert.ToDateTime(drHdRes1["CreateDateTime"]);

                        //----- Find Tag "UniqueID" -------
                        dt = cDs.Tables["UniqueID"];
                        if (dt == null)
                            return false;
                        if (Mode == "A")
                        {
                            // Each reservation needs its own UniqueID rows; the message text names
                            // the parent element so the caller can tell which link is missing.
                            dr = dt.Select("HotelResModify_Id = " + iSeqCrs);
                            if (dr.Length == 0)
                            {
                                crError = "Element Missing - HotelResModify/UniqueID";
                                return false;
                            }
                        }
                        else
                        {
                            dr = dt.Select("HotelReservation_Id = " + iSeqRes);
                            if (dr.Length == 0)
                            {
                                crError = "Element Missing - HotelReservation/UniqueID";
                                return false;
                            }
                        }
                        // UniqueID rows of this reservation set the confirmation numbers by Type:
                        // '14' gives CrsConfNo and '10' gives CrsConfNo1; when several rows share
                        // a type the last one wins, and other types are ignored.
                        for (int i = 0; i < dr.Length; i++)
                        {
                            crNotifType = dr[i]["Type"].ToString();
                            if (crNotifType == "10")
                                CrsConfNo1 = dr[i]["ID"].ToString();
                            if (crNotifType == "14")
                                CrsConfNo = dr[i]["ID"].ToString();
                        }
                        // Only the first ResGlobalInfo row of the reservation is used; its id
                        // later links the Comments and the Total row used for tax.
                        dt = cDs.Tables["ResGlobalInfo"];
                        if (dt == null)
                            return false;
                        if (Mode == "A")
                        {
                            dr = dt.Select("HotelResModify_Id = " + iSeqCrs);
                            if (dr.Length == 0)
                                return false;
                        }
                        else
                        {
                            dr = dt.Select("HotelReservation_Id = " + iSeqRes);
                            if (dr.Length == 0)
                                return false;
                        }
                        int iGlobalId = Convert.ToInt16(dr[0]["ResGlobalInfo_Id"]);

                        //--- Travel Arranger (profile type 21 details are stored as booker)
                        try
                        {
                            // The booker (slot 3) is read only when a TravelArranger table exists
                            // and the second Profile row of the whole message has type 21; the
                            // rows used sit at fixed positions (TravelArranger 0, PersonName 1,
                            // Telephone 1) with Address_Id 1, not links from that profile. An
                            // exception keeps the booker fields filled so far and continues.
                            if (cDs.Tables["TravelArranger"] != null)
                            {

                                //----------- Find Tag "Profile" -------
                                dt = cDs.Tables["Profile"];

                                HdCustType = dt.Rows[1]["ProfileType"].ToString().Trim();
                                HdCustType = objCmnData.RemoveSQLInjectionChar(HdCustType, ref vLog);
                                //-----------------
                                if (HdCustType == "21")
                                {
                                    dt = cDs.Tables["TravelArranger"];
                                    Email1[3] = dt.Rows[0]["Email"].ToString();
                                    Email1[3] = Email1[3].Replace("'", "");

                                    dt = cDs.Tables["PersonName"];
                                    GF_Name[3] = dt.Rows[1]["GivenName"].ToString();
                                    GF_Name[3] = GF_Name[3].Replace("'", "");
                                    if (!string.IsNullOrEmpty(dt.Rows[1]["Surname"].ToString()))
                                    {
                                        GL_Name[3] = dt.Rows[1]["Surname"].ToString();
                                        GL_Name[3] = GL_Name[3].Replace("'", "");
                                    }

                                    dt = cDs.Tables["Telephone"];
                                    strPhoneType = dt.Rows[1]["PhoneTechType"].ToString();
                                    // Only PhoneTechType 1, stored as the booker's telephone, and
                                    // 3, stored as fax, are used; any other type leaves both
                                    // unset.
                                    if (strPhoneType == "1")
                                    {
                                        TelRes[3] = dt.Rows[1]["PhoneNumber"].ToString();
                                        TelRes[3] = TelRes[3].Replace("'", "");
                                    }
                                    if (strPhoneType == "3")
                                    {
                                        Fax[3] = dt.Rows[1]["PhoneNumber"].ToString();
                                        Fax[3] = Fax[3].Replace("'", "");
                                    }

                                    //-----------------
                                    int ihaShiijiTypeCd = 1;
                                    dt = cDs.Tables["Address"];
                                    dr = dt.Select("Address_Id = " + ihaShiijiTypeCd);
                                    if (dt.Columns.Contains("Address_Id"))
                                    {
                                        HaShijiBango[3] = dr[0]["Address_Id"].ToString();
                                        HaShijiBango[3] = HaShijiBango[3].Replace("'", "");
                                    }
                                    City[3] = dr[0]["CityName"].ToString();
                                    City[3] = City[3].Replace("'", "");
                                    Zip[3] = dr[0]["PostalCode"].ToString();
                                    Zip[3] = Zip[3].Replace("'", "");
                                    haadd3[3] = dr[0]["StateProv"].ToString();
                                    haadd3[3] = haadd3[3].Replace("'", "");
                                    Country[3] = dr[0]["CountryName"].ToString();
                                    //--------------
                                    dt = cDs.Tables["AddressLine"];
                                    if (dt != null)
                                    {
                                        Add1[3] = "";
                                        DataRow[] foundRows3;
                                        foundRows3 = dt.Select("Address_Id=" + ihaShiijiTypeCd);
                                        // The first three AddressLine rows for Address_Id 1 become
                                        // bkAdd1, bkAdd2 and bkAdd3 in order, each taken from the
                                        // row's first column; further lines are ignored.
                                        for (int i = 0; i < foundRows3.Length; i++)
                                        {
                                            if (i == 0)
                                                bkAdd1 = foundRows3[i].ItemArray[0].ToString().Trim();
                                            if (i == 1)
                                                bkAdd2 = foundRows3[i].ItemArray[0].ToString().Trim();
                                            if (i == 2)
                                                bkAdd3 = foundRows3[i].ItemArray[0].ToString().Trim();
                                        }
                                        bkAdd1 = objCmnData.RemoveSQLInjectionChar(bkAdd1, ref vLog);
                                        bkAdd2 = objCmnData.RemoveSQLInjectionChar(bkAdd2, ref vLog);
                                        bkAdd3 = objCmnData.RemoveSQLInjectionChar(bkAdd3, ref vLog);
                                    }

                                }
                            }
                        }
                        catch (Exception ex31)
                        {

                        }
                        // --------- Find Tag "CompanyInfo" -------
                        try
                        {
                            // Travel agent name: the first CompanyInfo row's Profile_Id finds its
                            // Profile, and when that profile has type 4, the CompanyName row under
                            // the first CompanyInfo supplies CompanyShortName for TrvAgentNm.
                            // Missing tables, columns or rows throw and are swallowed, leaving
                            // TrvAgentNm as it was.
                            int iProfileId = 0, iComanyId = 0;
                            if (cDs.Tables["CompanyInfo"] != null)
                            {
                                dt = cDs.Tables["CompanyInfo"];
                                if (dt.Rows.Count > 0)
                                {
                                    iComanyId = Convert.ToInt32(dt.Rows[0]["Profile_Id"].ToString());

                                    dt = cDs.Tables["Profile"];
                                    if (dt.Rows.Count > 0)
                                    {
                                        dr = dt.Select("Profile_Id=" + iComanyId);
                                        HdCustType = dr[0]["ProfileType"].ToString().Trim();
                                        HdCustType = objCmnData.RemoveSQLInjectionChar(HdCustType, ref vLog);
                                        if (HdCustType.Trim() == "4")
                                        {

                                            dt = cDs.Tables["CompanyInfo"];
                                            if (dt.Rows.Count != 0)
                                            {
                                                iProfileId = Convert.ToInt32(dt.Rows[0]["CompanyInfo_Id"].ToString().Trim());

                                                dt = cDs.Tables["CompanyName"];
                                                dr = dt.Select("CompanyInfo_Id=" + iProfileId);
                                                TrvAgentNm = dr[0]["CompanyShortName"].ToString().Trim();
                                                TrvAgentNm = TrvAgentNm.Replace("'", "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex37)
                        {
                        }
                        //------------------

                        dt = cDs.Tables["RoomStays"];
                        // Only the first RoomStays row of the reservation is used; its RoomStay
                        // children are the rooms handled by the loop below, and a reservation
                        // without them fails with an Element Missing message.
                        if (dt == null)
                            return false;
                        if (Mode == "A")
                        {
                            dr = dt.Select("HotelResModify_Id = " + iSeqCrs);

                        }
                        else
                        {
                            dr = dt.Select("HotelReservation_Id = " + iSeqRes);

                        }
                        if (dr.Length == 0)
                        {
                            crError = "Element Missing - RoomStays";
                            return false;
                        }
                        int iRoomStay = Convert.ToInt16(dr[0]["RoomStays_Id"]);
                        dt = cDs.Tables["RoomStay"];
                        if (dt == null)
                            return false;
                        dr = dt.Select("RoomStays_Id = " + iRoomStay);
                        if (dr.Length == 0)
                        {
                            crError = "Element Missing - RoomStay";
                            return false;
                        }

                        // ------- Loop for "RoomStay" element---
                        bool IsTrn = false;

                        // One connection and SqlCommand are opened per reservation and shared by
                        // every *Trans call for all of its rooms. IsTrn tells each booking call
                        // whether an earlier RoomStay of this reservation has already gone
                        // through: false for the first room, set true after each successful one.
                        SqlCommand oCommand = objDb.wsOpenConnection(crConString, true);

                        for (int i = 0; i < dr.Length; i++)
                        {
                            // RoomCount is the number of RoomStay rows in the reservation;
                            // NewRoomCount starts equal and is narrowed below to the rooms sharing
                            // this room's dates and type.
                            int RoomCount = dr.Length;
                            int NewRoomCount = dr.Length;

                            // iChild is this RoomStay's generated id and links GuestCounts,
                            // TimeSpan, BasicPropertyInfo, SpecialRequests, RoomTypes, RatePlans,
                            // RoomRates, Total and DepositPayments to the room.
                            int iChild = Convert.ToInt16(dr[i]["RoomStay_Id"]);
                            dt = cDs.Tables["GuestCounts"];
                            if (dt == null)
                                return false;
                            DataRow[] foundRows30;
                            foundRows30 = dt.Select("RoomStay_Id = " + iChild);
                            if (foundRows30.Length == 0)
                            {
                                crError = "Element Missing - GuestCounts";
                                return false;
                            }
                            // GuestCounts is a wrapper; its generated id leads to the individual
                            // GuestCount rows with age code, age and count.
                            int iTypes9 = Convert.ToInt16(foundRows30[0]["GuestCounts_Id"]);

                            dt = cDs.Tables["GuestCount"];
                            if (dt == null)
                                return false;
                            foundRows30 = dt.Select("GuestCounts_Id = " + iTypes9);
                            if (foundRows30.Length == 0)
                            {
                                crError = "Element Missing - GuestCount";
                                return false;
                            }

                            // Child band totals and the infant count start from zero for each room
                            // before being recomputed.
                            iChildCnt1 = 0; iChildCnt2 = 0; iChildCnt3 = 0; InfantQnty = 0;
                            // Age code '10' sets the adult count and '7' the infant count; a later
                            // row with the same code replaces the earlier value rather than adding
                            // to it.
                            for (int i20 = 0; i20 < foundRows30.Length; i20++)
                            {
                                strAgeCode = foundRows30[i20]["AgeQualifyingCode"].ToString();
                                if (strAgeCode == "10")
                                    AdultQnty = Convert.ToByte(foundRows30[i20]["Count"]);
                                if (strAgeCode == "7")
                                    InfantQnty = Convert.ToByte(foundRows30[i20]["Count"]);
                            }

                            string[] ch1AgeArr = null, ch2AgeArr = null, ch3AgeArr = null;
                            int iMinCh1 = 0, iMaxCh1 = 0, iMinCh2 = 0, iMaxCh2 = 0, iMinCh3 = 0, iMaxCh3 = 0;
                            // Each band's limits come from the caller's strings; an empty or null
                            // band keeps both limits at 0.
                            if (crGdsCh1AgLmt != "" && crGdsCh1AgLmt != null)
                            {
                                ch1AgeArr = crGdsCh1AgLmt.Split('-');
                                iMinCh1 = Convert.ToInt32(ch1AgeArr[0]); iMaxCh1 = Convert.ToInt32(ch1AgeArr[1]);
                            }
                            if (crGdsCh2AgLmt != "" && crGdsCh2AgLmt != null)
                            {
                                ch2AgeArr = crGdsCh2AgLmt.Split('-');
                                iMinCh2 = Convert.ToInt32(ch2AgeArr[0]); iMaxCh2 = Convert.ToInt32(ch2AgeArr[1]);
                            }
                            if (crGdsCh3AgLmt != "" && crGdsCh3AgLmt != null)
                            {
                                ch3AgeArr = crGdsCh3AgLmt.Split('-');
                                iMinCh3 = Convert.ToInt32(ch3AgeArr[0]); iMaxCh3 = Convert.ToInt32(ch3AgeArr[1]);
                            }

                            // Every code-8 (child) row adds its Count to each band whose inclusive
                            // range holds its Age, so with overlapping ranges one row adds to
                            // several bands. Example: bands '0-2', '3-11' and '12-17' with a row
                            // Age 7, Count 2 add 2 to the second band only.
                            for (int i15 = 0; i15 < foundRows30.Length; i15++)
                            {
                                if (Convert.ToInt32(foundRows30[i15]["AgeQualifyingCode"].ToString()) == 8)
                                {
                                    try
                                    {
                                        if (Convert.ToInt32(foundRows30[i15]["Age"].ToString()) >= iMinCh1 && Convert.ToInt32(foundRows30[i15]["Age"].ToString()) <= iMaxCh1)
                                            iChildCnt1 += Convert.ToInt32(foundRows30[i15]["Count"]);
                                        if (Convert.ToInt32(foundRows30[i15]["Age"].ToString()) >= iMinCh2 && Convert.ToInt32(foundRows30[i15]["Age"].ToString()) <= iMaxCh2)
                                            iChildCnt2 += Convert.ToInt32(foundRows30[i15]["Count"]);
                                        if (Convert.ToInt32(foundRows30[i15]["Age"].ToString()) >= iMinCh3 && Convert.ToInt32(foundRows30[i15]["Age"].ToString()) <= iMaxCh3)
                                            iChildCnt3 += Convert.ToInt32(foundRows30[i15]["Count"]);
                                    }
                                    catch (Exception ex50)
                                    {
                                        // When Age is missing or not a number, band 1 is
                                        // recomputed as the total of every code-8 Count in the
                                        // room, so all such children land in the first band; bands
                                        // 2 and 3 keep what they had reached.
                                        iChildCnt1 = 0;
                                        for (int j11 = 0; j11 < foundRows30.Length; j11++)
                                        {
                                            if (Convert.ToInt32(foundRows30[j11]["AgeQualifyingCode"].ToString()) == 8)
                                            {
                                                iChildCnt1 = iChildCnt1 + Convert.ToInt32(foundRows30[j11]["Count"]);
                                            }
                                        }
                                    }
                                }
                            }

                            // Convert.ToByte throws for band totals above 255, ending the header
                            // row in its catch.
                            ChildQnty1 = Convert.ToByte(iChildCnt1);
                            ChildQnty2 = Convert.ToByte(iChildCnt2);
                            ChildQnty3 = Convert.ToByte(iChildCnt3);

                            //--------------
                            dt = cDs.Tables["TimeSpan"];
                            if (dt == null)
                                return false;
                            DataRow[] dr16 = dt.Select("RoomStay_Id = " + iChild);
                            if (dr16.Length == 0)
                            {
                                crError = "Element Missing - TimeSpan";
                                return false;
                            }
                            // Start and End may carry a time after 'T': the part before it is
                            // parsed as the date and kept as text for the log, the part after it
                            // is kept as the arrival or departure time. Without a 'T' the whole
                            // value is parsed, and the time text keeps its previous value.
                            string crArrDtAndT = dr16[0]["Start"].ToString().Trim();
                            string[] arrsetarrivalarray = crArrDtAndT.Split('T');
                            if (arrsetarrivalarray.Length > 1)
                            {
                                crArrDt = Convert.ToDateTime(arrsetarrivalarray[0]);
                                crArrTime = arrsetarrivalarray[1];
                                strFromDt = arrsetarrivalarray[0];
                            }
                            else
                            {
                                crArrDt = Convert.ToDateTime(dr16[0]["Start"]);
                                strFromDt = dr16[0]["Start"].ToString();

                            }
                            string crDepDtAndT = dr16[0]["End"].ToString().Trim();
                            string[] arrdepdeparray = crDepDtAndT.Split('T');
                            if (arrdepdeparray.Length > 1)
                            {
                                crDeptDt = Convert.ToDateTime(arrdepdeparray[0]);
                                crDepTime = arrdepdeparray[1];
                                strToDt = arrdepdeparray[0];
                            }
                            else
                            {
                                crDeptDt = Convert.ToDateTime(dr16[0]["End"]);
                                strToDt = dr16[0]["End"].ToString();

                            }

                            dt = cDs.Tables["BasicPropertyInfo"];
                            if (dt == null)
                                return false;
                            DataRow[] dr25 = dt.Select("RoomStay_Id = " + iChild);
                            if (dr25.Length == 0)
                            {
                                crError = "Element Missing - BasicPropertyInfo";
                                return false;
                            }
                            // The hotel code for this room comes from the BasicPropertyInfo row
                            // nested in its RoomStay and is used for every lookup, log and booking
                            // of the room.
                            HotelCode = dr25[0]["HotelCode"].ToString();
                            HotelCode = objCmnData.RemoveSQLInjectionChar(HotelCode, ref vLog);

                            dt = cDs.Tables["ResGuests"];
                            if (dt == null)
                                return false;
                            if (Mode == "A")
                            {
                                dr25 = dt.Select("HotelResModify_Id = " + iSeqCrs);
                            }
                            else
                            {
                                dr25 = dt.Select("HotelReservation_Id = " + iSeqRes);
                            }
                            if (dr25.Length == 0)
                            {
                                crError = "Element Missing - ResGuests";
                                return false;
                            }
                            // ResGuests is tied to the reservation, not to the room, so every room
                            // of the reservation reads the same ResGuest list.
                            int iResGst = Convert.ToInt16(dr25[0]["ResGuests_Id"]);
                            dt = cDs.Tables["ResGuest"];
                            if (dt == null)
                                return false;
                            dr25 = dt.Select("ResGuests_ID = " + iResGst);
                            if (dr25.Length == 0)
                            {
                                crError = "Element Missing - ResGuest";
                                return false;
                            }
                            // Guests are matched to rooms by position: room i uses the i-th
                            // ResGuest row, falling back to the first when there are fewer guests
                            // than rooms. Example: three rooms and two ResGuest rows use guests 0,
                            // 1 and 0.
                            int iRes = Convert.ToInt16(dr25[i < dr25.Length ? i : 0]["ResGuest_Id"]);

                            //---Profiles
                            dt = cDs.Tables["Profiles"];
                            if (dt == null)
                                return false;
                            dr25 = dt.Select("ResGuest_Id = " + iRes);
                            if (dr25.Length == 0)
                            {
                                crError = "Element Missing - Profiles";
                                return false;
                            }
                            // Profiles and ProfileInfo follow the chain ResGuest, Profiles,
                            // ProfileInfo, Profile; a break anywhere in it ends the call with an
                            // Element Missing message or a bare false.
                            int iProfiles = Convert.ToInt16(dr25[0]["Profiles_Id"]);
                            //---ProfileInfo
                            dt = cDs.Tables["ProfileInfo"];
                            if (dt == null)
                                return false;
                            dr25 = dt.Select("Profiles_Id = " + iProfiles);
                            if (dr25.Length == 0)
                            {
                                crError = "Element Missing - ProfileInfo";
                                return false;
                            }
                            DataTable dtUniqueId = cDs.Tables["UniqueID"];
                            // Each ProfileInfo of the guest is dispatched on its Profile's type: 1
                            // fills slot 0 (guest), 3 slot 1 (company), 4 slot 2 (travel agent), 6
                            // slot 4 (group); type 21 is skipped because the booker was read
                            // earlier from TravelArranger, and any other type is ignored.
                            for (int ip = 0; ip < dr25.Length; ip++)
                            {
                                int iProfInfId = Convert.ToInt16(dr25[ip]["ProfileInfo_Id"]);
                                //----ProfileType----
                                dt = cDs.Tables["Profile"];
                                if (dt == null)
                                    return false;
                                DataRow[] foundRows36;
                                foundRows36 = dt.Select("ProfileInfo_Id = " + iProfInfId);
                                if (foundRows36.Length == 0)
                                    return false;
                                // iHdCust is the Profile's generated id; Customer rows link to it,
                                // and PersonName, Telephone and Address rows link to the
                                // Customer's own id.
                                int iHdCust = Convert.ToInt16(foundRows36[0]["Profile_Id"]);

                                HdCustType = foundRows36[0]["ProfileType"].ToString();
                                HdCustType = objCmnData.RemoveSQLInjectionChar(HdCustType, ref vLog);
                                //------Guest profile--------------------
                                if (HdCustType == "1")
                                {
                                    // For the guest a missing Customer or PersonName row ends the
                                    // whole call with false, while email, surname, title, phones,
                                    // address, country and card are optional and swallow their own
                                    // exceptions.
                                    dt = cDs.Tables["Customer"];
                                    if (dt == null)
                                        return false;
                                    foundRows36 = dt.Select("Profile_Id = " + iHdCust);
                                    if (foundRows36.Length == 0)
                                        return false;
                                    int ihaShiijiTypeCd = Convert.ToInt16(foundRows36[0]["Customer_Id"]);

                                    try
                                    {
                                        Email1[0] = foundRows36[0]["Email"].ToString();
                                        Email1[0] = objCmnData.RemoveSQLInjectionChar(Email1[0], ref vLog);
                                    }
                                    catch (Exception ex59)
                                    {

                                    }

                                    //----------
                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null)
                                        return false;
                                    foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                    if (foundRows36.Length == 0)
                                        return false;
                                    GF_Name[0] = foundRows36[0]["GivenName"].ToString();
                                    GF_Name[0] = objCmnData.RemoveSQLInjectionChar(GF_Name[0], ref vLog);
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(foundRows36[0]["Surname"].ToString()))
                                        {
                                            GL_Name[0] = foundRows36[0]["Surname"].ToString();
                                            GL_Name[0] = objCmnData.RemoveSQLInjectionChar(GL_Name[0], ref vLog);
                                        }
                                    }
                                    catch (Exception ex60)
                                    {
                                        GL_Name[0] = "";
                                    }

                                    try
                                    {
                                        // A missing NamePrefix column is caught and the title
                                        // falls back to '1'.
                                        GTitle[0] = foundRows36[0]["NamePrefix"].ToString();
                                        GTitle[0] = objCmnData.RemoveSQLInjectionChar(GTitle[0], ref vLog);
                                    }
                                    catch (Exception ex61)
                                    {
                                        GTitle[0] = "1";
                                    }
                                    //------------
                                    try
                                    {
                                        dt = cDs.Tables["Telephone"];
                                        foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                        // For each telephone row the tech type decides the slot, 1
                                        // filling TelRes and 3 filling Fax; when reading the type
                                        // fails, the type of the previous row is reused.
                                        for (int i18 = 0; i18 < foundRows36.Length; i18++)
                                        {
                                            try
                                            {
                                                strPhoneType = foundRows36[i18]["PhoneTechType"].ToString();
                                                strPhoneType = strPhoneType.Replace("'", "");
                                            }
                                            catch (Exception ex66)
                                            {
                                            }
                                            try
                                            {
                                                if (strPhoneType == "1")
                                                {
                                                    TelRes[0] = foundRows36[i18]["PhoneNumber"].ToString();
                                                    TelRes[0] = objCmnData.RemoveSQLInjectionChar(TelRes[0], ref vLog);
                                                }
                                            }
                                            catch (Exception ex62)
                                            {
                                            }
                                            try
                                            {
                                                if (strPhoneType == "3")
                                                {
                                                    Fax[0] = foundRows36[i18]["PhoneNumber"].ToString();
                                                    Fax[0] = objCmnData.RemoveSQLInjectionChar(Fax[0], ref vLog);
                                                }
                                            }
                                            catch (Exception ex63)
                                            {
                                            }
                                        }
                                    }
                                    catch (Exception ex67)
                                    {
                                    }
                                    //-----------------  
                                    try
                                    {
                                        // Only the first Address of the customer is used; its
                                        // Address_Id is kept in HaShijiBango[0] to find the
                                        // matching AddressLine and CountryName rows.
                                        dt = cDs.Tables["Address"];
                                        foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                        if (dt.Columns.Contains("Address_Id"))
                                            HaShijiBango[0] = foundRows36[0]["Address_Id"].ToString();
                                        City[0] = foundRows36[0]["CityName"].ToString();
                                        City[0] = objCmnData.RemoveSQLInjectionChar(City[0], ref vLog);
                                        Zip[0] = foundRows36[0]["PostalCode"].ToString();
                                        Zip[0] = objCmnData.RemoveSQLInjectionChar(Zip[0], ref vLog);
                                        Country[0] = foundRows36[0]["CountryName"].ToString();
                                        Country[0] = objCmnData.RemoveSQLInjectionChar(Country[0], ref vLog);
                                    }
                                    catch (Exception ex3)
                                    {
                                    }

                                    try
                                    {
                                        // When ReadXml kept AddressLine as a column of Address,
                                        // Add1[0] takes it; otherwise the separate AddressLine
                                        // table supplies up to three lines into GstAdd1..3 in
                                        // order. dt here is still the Address table from the block
                                        // above.
                                        if (dt.Columns.Contains("AddressLine"))
                                        {
                                            Add1[0] = foundRows36[0]["AddressLine"].ToString();
                                            Add1[0] = Add1[0].Replace("'", "").Replace("&#39;", "");

                                            Add1[0] = objCmnData.RemoveSQLInjectionChar(Add1[0], ref vLog);
                                        }
                                        else
                                        {
                                            dt = cDs.Tables["AddressLine"];
                                            if (dt != null)
                                            {
                                                DataRow[] foundRowsLine = dt.Select("Address_Id=" + HaShijiBango[0]);
                                                for (int i18 = 0; i18 < foundRowsLine.Length; i18++)
                                                {
                                                    if (i18 == 0)
                                                        GstAdd1 = foundRowsLine[i18].ItemArray[0].ToString().Trim();
                                                    if (i18 == 1)
                                                        GstAdd2 = foundRowsLine[i18].ItemArray[0].ToString().Trim();
                                                    if (i18 == 2)
                                                        GstAdd3 = foundRowsLine[i18].ItemArray[0].ToString().Trim();
                                                }
                                                Add1[0] = Add1[0].Replace("'", "").Replace("&#39;", "");

                                                Add1[0] = objCmnData.RemoveSQLInjectionChar(Add1[0], ref vLog);
                                            }

                                        }
                                    }
                                    catch (Exception ex3)
                                    {

                                    }
                                    try
                                    {
                                        // The CountryName table exists when that element carries
                                        // attributes as well as text; the value in its second
                                        // column, by position, replaces the country read from the
                                        // Address row.
                                        dt = cDs.Tables["CountryName"];
                                        foundRows36 = dt.Select("Address_Id = " + HaShijiBango[0]);
                                        Country[0] = foundRows36[0][1].ToString();
                                        Country[0] = Country[0].Replace("'", "");
                                    }
                                    catch (Exception ex49)
                                    {
                                    }
                                    try
                                    {
                                        // When the country is still null, the CountryName_Text
                                        // column, which is how ReadXml names the element's text,
                                        // is used instead.
                                        if (Country[0] == null)
                                        {
                                            dt = cDs.Tables["CountryName"];
                                            if (dt != null)
                                            {
                                                foundRows36 = dt.Select("Address_Id=" + HaShijiBango[0]);
                                            }
                                            Country[0] = foundRows36[0]["CountryName_Text"].ToString();
                                            Country[0] = Country[0].Replace("'", "");
                                        }
                                    }
                                    catch (Exception ex49)
                                    {
                                    }
                                    try
                                    {
                                        // The card comes from the PaymentCard row whose
                                        // GuaranteeAccepted_Id is 0, that is under the first
                                        // GuaranteeAccepted element; a PaymentCard table without
                                        // such a row makes the whole call return false.
                                        int payCd = 0;
                                        dt = cDs.Tables["PaymentCard"];
                                        if (dt != null)
                                        {
                                            payCd = 0;
                                            foundRows36 = dt.Select("GuaranteeAccepted_Id = " + payCd);
                                            if (foundRows36.Length == 0)
                                                return false;
                                            CardHolderName[0] = foundRows36[0]["CardHolderName"].ToString();
                                            CardHolderName[0] = objCmnData.RemoveSQLInjectionChar(CardHolderName[0], ref vLog);
                                            CardType[0] = foundRows36[0]["CardType"].ToString();
                                            CardCode[0] = foundRows36[0]["CardCode"].ToString();
                                            CardCode[0] = objCmnData.RemoveSQLInjectionChar(CardCode[0], ref vLog);
                                            CardNum[0] = foundRows36[0]["CardNumber"].ToString();
                                            CardNum[0] = objCmnData.RemoveSQLInjectionChar(CardNum[0], ref vLog);
                                            CardExp[0] = foundRows36[0]["ExpireDate"].ToString();
                                            CardExp[0] = objCmnData.RemoveSQLInjectionChar(CardExp[0], ref vLog);

                                            // A four-character expiry of the form MMYY is
                                            // rewritten as MM/01/YY; a shorter non-empty value
                                            // throws in Substring, and the card fields already
                                            // read are kept.
                                            if (CardExp[0].Trim() != "")
                                            {
                                                CardExp[0] = CardExp[0].Substring(0, 2) + "/01/" + CardExp[0].Substring(2, 2);
                                            }
                                        }
                                    }
                                    catch (Exception exPay)
                                    {

                                    }
                                    //------- Type 3 ----
                                }
                                else if (HdCustType == "3")
                                {
                                    // The company code is the ID of the first UniqueID row in the
                                    // whole message with Type '4', not only among this
                                    // reservation's rows.
                                    DataRow[] drConf = dtUniqueId.Select("Type = '4'");
                                    if (drConf.Length != 0)
                                        haConfNo[1] = drConf[0]["ID"].ToString();

                                    dt = cDs.Tables["Customer"];
                                    if (dt == null)
                                        return false;
                                    // A company profile without a Customer row is skipped rather
                                    // than failing the call; a missing PersonName table or row
                                    // still returns false.
                                    foundRows36 = dt.Select("Profile_Id = " + iHdCust);
                                    if (foundRows36.Length != 0)
                                    {
                                        int ihaShiijiTypeCd = Convert.ToInt16(foundRows36[0]["Customer_Id"]);
                                        try
                                        {
                                            Email1[1] = foundRows36[0]["Email"].ToString();
                                            Email1[1] = Email1[1].Replace("'", "");
                                            crGGender[1] = foundRows36[0]["Gender"].ToString();
                                        }
                                        catch (Exception ex59)
                                        {
                                        }

                                        dt = cDs.Tables["PersonName"];
                                        if (dt == null)
                                            return false;
                                        foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                        if (foundRows36.Length == 0)
                                            return false;
                                        GF_Name[1] = foundRows36[0]["GivenName"].ToString();
                                        GF_Name[1] = GF_Name[1].Replace("'", "");
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(foundRows36[0]["SurName"].ToString()))
                                            {
                                                GL_Name[1] = foundRows36[0]["SurName"].ToString();
                                                GL_Name[1] = GL_Name[1].Replace("'", "");
                                            }
                                        }
                                        catch (Exception ex60)
                                        {
                                            GL_Name[1] = "";
                                        }
                                        try
                                        {
                                            GTitle[1] = foundRows36[0]["NamePrefix"].ToString();
                                            GTitle[1] = GTitle[1].Replace("'", "");
                                        }
                                        catch (Exception ex61)
                                        {
                                            GTitle[1] = "1";
                                        }
                                        try
                                        {
                                            dt = cDs.Tables["Telephone"];
                                            // Telephone rows of the company customer fill
                                            // TelRes[1] for type 1 and Fax[1] for type 3; the last
                                            // matching row of each type wins.
                                            foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                            for (int k = 0; k < foundRows36.Length; k++)
                                            {
                                                strPhoneType = foundRows36[k]["PhoneTechType"].ToString();
                                                if (strPhoneType == "1")
                                                {
                                                    TelRes[1] = foundRows36[k]["PhoneNumber"].ToString();
                                                    TelRes[1] = TelRes[1].Replace("'", "");
                                                }
                                                if (strPhoneType == "3")
                                                {
                                                    Fax[1] = foundRows36[k]["PhoneNumber"].ToString();
                                                    Fax[1] = Fax[1].Replace("'", "");
                                                }
                                            }
                                        }
                                        catch (Exception ex67)
                                        {
                                        }

                                        try
                                        {
                                            // Only the first Address row of the company customer
                                            // is used, and its Address_Id in HaShijiBango[1] links
                                            // the address lines and country below.
                                            dt = cDs.Tables["Address"];
                                            foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                            if (dt.Columns.Contains("Address_Id"))
                                                HaShijiBango[1] = foundRows36[0]["Address_Id"].ToString();
                                            City[1] = foundRows36[0]["CityName"].ToString();
                                            City[1] = City[1].Replace("'", "");
                                            Zip[1] = foundRows36[0]["PostalCode"].ToString();
                                            Zip[1] = Zip[1].Replace("'", "");
                                        }
                                        catch (Exception ex3)
                                        {
                                        }

                                        try
                                        {
                                            haadd3[1] = foundRows36[0]["StateProv"].ToString();
                                            haadd3[1] = haadd3[1].Replace("'", "");
                                        }
                                        catch (Exception ex6)
                                        {
                                        }
                                        //------------------  

                                        if (dt.Columns.Contains("AddressLine"))
                                        {
                                            Add1[1] = foundRows36[0]["AddressLine"].ToString();
                                            Add1[1] = Add1[1].Replace("'", "").Replace("&#39;", "");
                                        }
                                        else
                                        {
                                            dt = cDs.Tables["AddressLine"];
                                            if (dt != null)
                                            {
                                                // Without an AddressLine column, every AddressLine
                                                // row of the address is appended with a trailing
                                                // space, so two lines L1 and L2 give 'L1 L2 '.
                                                DataRow[] foundRowsLine = dt.Select("Address_Id=" + HaShijiBango[1]);
                                                if (foundRowsLine.Length > 0)
                                                {
                                                    for (int i18 = 0; i18 < foundRowsLine.Length; i18++)
                                                        Add1[1] += foundRowsLine[i18].ItemArray[0].ToString().Trim() + " ";

                                                    Add1[1] = Add1[1].Replace("'", "");
                                                }
                                            }
                                        }
                                        try
                                        {

                                            // The company country is taken from the
                                            // CountryName_Text column of the CountryName row for
                                            // this address.
                                            dt = cDs.Tables["CountryName"];
                                            if (dt != null)
                                            {
                                                foundRows36 = dt.Select("Address_Id=" + HaShijiBango[1]);
                                            }
                                            Country[1] = foundRows36[0]["CountryName_Text"].ToString();
                                            Country[1] = Country[1].Replace("'", "");
                                        }
                                        catch (Exception ex55)
                                        {
                                        }
                                    }
                                }
                                //-----Travel Agent--------------------
                                else if (HdCustType == "4")
                                {
                                    // The travel agent code also comes from the first UniqueID row
                                    // in the message with Type '4'.
                                    DataRow[] drConf = dtUniqueId.Select("Type = '4'");
                                    if (drConf.Length != 0)
                                        haConfNo[2] = drConf[0]["ID"].ToString();

                                    dt = cDs.Tables["Customer"];
                                    if (dt == null)
                                        return false;
                                    foundRows36 = dt.Select("Profile_Id = " + iHdCust);
                                    if (foundRows36.Length == 0)
                                        return false;
                                    // A travel agent profile without a Customer or PersonName row
                                    // ends the call with false.
                                    int ihaShiijiTypeCd = Convert.ToInt16(foundRows36[0]["Customer_Id"]);
                                    try
                                    {
                                        Email1[2] = foundRows36[0]["Email"].ToString();
                                        Email1[2] = Email1[2].Replace("'", "");
                                        crGGender[2] = foundRows36[0]["Gender"].ToString();
                                    }
                                    catch (Exception ex59)
                                    {
                                    }

                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null)
                                        return false;
                                    foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                    if (foundRows36.Length == 0)
                                        return false;
                                    GF_Name[2] = foundRows36[0]["GivenName"].ToString();
                                    GF_Name[2] = GF_Name[2].Replace("'", "");

                                    //----------
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(foundRows36[0]["SurName"].ToString()))
                                        {
                                            GL_Name[2] = foundRows36[0]["SurName"].ToString();
                                            GL_Name[2] = GL_Name[2].Replace("'", "");
                                        }
                                    }
                                    catch (Exception ex61)
                                    {
                                        GL_Name[2] = "";
                                    }

                                    // NameTitle is read outside any try, so a PersonName table
                                    // without that column ends the header row in its catch.
                                    GTitle[2] = foundRows36[0]["NameTitle"].ToString();

                                    //-------
                                    try
                                    {
                                        dt = cDs.Tables["Telephone"];
                                        foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                        for (int k = 0; k < foundRows36.Length; k++)
                                        {
                                            strPhoneType = foundRows36[k]["PhoneTechType"].ToString();
                                            if (strPhoneType == "1")
                                            {
                                                TelRes[2] = foundRows36[k]["PhoneNumber"].ToString();
                                                TelRes[2] = TelRes[2].Replace("'", "");
                                            }
                                            if (strPhoneType == "3")
                                            {
                                                Fax[2] = foundRows36[k]["PhoneNumber"].ToString();
                                                Fax[2] = Fax[2].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception ex67)
                                    {
                                    }
                                    //---------
                                    try
                                    {
                                        // Only the first Address row of the agent's customer is
                                        // used, and its Address_Id in HaShijiBango[2] links the
                                        // address lines and country.
                                        dt = cDs.Tables["Address"];
                                        foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                        if (dt.Columns.Contains("Address_Id"))
                                            HaShijiBango[2] = foundRows36[0]["Address_Id"].ToString();
                                        City[2] = foundRows36[0]["CityName"].ToString();
                                        City[2] = City[2].Replace("'", "");
                                        Zip[2] = foundRows36[0]["PostalCode"].ToString();
                                        Zip[2] = Zip[2].Replace("'", "");
                                    }
                                    catch (Exception ex3)
                                    {
                                    }
                                    //--------------------
                                    try
                                    {
                                        haadd3[2] = foundRows36[0]["StateProv"].ToString();
                                        haadd3[2] = haadd3[2].Replace("'", "");
                                    }
                                    catch (Exception ex62)
                                    {
                                    }
                                    if (dt.Columns.Contains("AddressLine"))
                                    {
                                        Add1[2] = foundRows36[0]["AddressLine"].ToString();
                                        Add1[2] = Add1[2].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        dt = cDs.Tables["AddressLine"];
                                        if (dt != null)
                                        {
                                            DataRow[] foundRowsLine = dt.Select("Address_Id=" + HaShijiBango[2]);
                                            // All address lines of the agent are joined with
                                            // trailing spaces, then single quotes and the HTML
                                            // apostrophe entity are removed.
                                            for (int i18 = 0; i18 < foundRowsLine.Length; i18++)
                                                Add1[2] += foundRowsLine[i18].ItemArray[0].ToString().Trim() + " ";

                                            Add1[2] = Add1[2].Replace("'", "").Replace("&#39;", "");
                                        }
                                    }
                                    try
                                    {

                                        dt = cDs.Tables["CountryName"];
                                        if (dt != null)
                                        {
                                            foundRows36 = dt.Select("Address_Id=" + HaShijiBango[2]);
                                        }
                                        Country[2] = foundRows36[0][1].ToString();
                                        Country[2] = Country[2].Replace("'", "");
                                    }
                                    catch (Exception ex55)
                                    {
                                    }
                                }
                                else if (HdCustType == "6")
                                {
                                    // The group code is the ID of the first UniqueID row in the
                                    // message with Type '9'.
                                    DataRow[] drConf = dtUniqueId.Select("Type = '9'");
                                    if (drConf.Length != 0)
                                        haConfNo[4] = drConf[0]["ID"].ToString();

                                    dt = cDs.Tables["Customer"];
                                    if (dt == null)
                                        return false;
                                    foundRows36 = dt.Select("Profile_Id = " + iHdCust);
                                    if (foundRows36.Length == 0)
                                        return false;
                                    int ihaShiijiTypeCd = Convert.ToInt16(foundRows36[0]["Customer_Id"]);
                                    try
                                    {
                                        Email1[4] = foundRows36[0]["Email"].ToString();
                                        Email1[4] = Email1[4].Replace("'", "");
                                        crGGender[4] = foundRows36[0]["Gender"].ToString();
                                    }
                                    catch (Exception ex59)
                                    {
                                    }
                                    dt = cDs.Tables["PersonName"];
                                    if (dt == null)
                                        return false;
                                    foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                    if (foundRows36.Length == 0)
                                        return false;
                                    GF_Name[4] = foundRows36[0]["GivenName"].ToString();
                                    GF_Name[4] = GF_Name[4].Replace("'", "");

                                    //----------
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(foundRows36[0]["SurName"].ToString()))
                                        {
                                            GL_Name[4] = foundRows36[0]["SurName"].ToString();
                                            GL_Name[4] = GL_Name[4].Replace("'", "");
                                        }
                                    }
                                    catch (Exception ex61)
                                    {
                                        GL_Name[4] = "";
                                    }

                                    // As for the agent, NameTitle is read without a try, so its
                                    // absence ends the header row in its catch.
                                    GTitle[4] = foundRows36[0]["NameTitle"].ToString();
                                    //-------
                                    try
                                    {
                                        dt = cDs.Tables["Telephone"];
                                        foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                        for (int k = 0; k < foundRows36.Length; k++)
                                        {
                                            strPhoneType = foundRows36[k]["PhoneTechType"].ToString();
                                            if (strPhoneType == "1")
                                                TelRes[4] = foundRows36[k]["PhoneNumber"].ToString();
                                            TelRes[4] = TelRes[4].Replace("'", "");
                                            if (strPhoneType == "3")
                                                Fax[4] = foundRows36[k]["PhoneNumber"].ToString();
                                            Fax[4] = Fax[4].Replace("'", "");
                                        }
                                    }
                                    catch (Exception ex64)
                                    {
                                    }
                                    //--------------
                                    try
                                    {
                                        // Only the first Address row of the group's customer is
                                        // used, and its Address_Id in HaShijiBango[4] links the
                                        // address lines and country.
                                        dt = cDs.Tables["Address"];
                                        foundRows36 = dt.Select("Customer_Id = " + ihaShiijiTypeCd);
                                        if (dt.Columns.Contains("Address_Id"))
                                            HaShijiBango[4] = foundRows36[0]["Address_Id"].ToString();

                                        City[4] = foundRows36[0]["CityName"].ToString();
                                        City[4] = City[4].Replace("'", "");
                                        Zip[4] = foundRows36[0]["PostalCode"].ToString();
                                        Zip[4] = Zip[4].Replace("'", "");
                                    }
                                    catch (Exception ex3)
                                    {
                                    }
                                    try
                                    {
                                        haadd3[4] = foundRows36[0]["StateProv"].ToString();
                                        haadd3[4] = haadd3[4].Replace("'", "");
                                    }
                                    catch (Exception ex62)
                                    {
                                    }
                                    if (dt.Columns.Contains("AddressLine"))
                                    {
                                        Add1[4] = foundRows36[0]["AddressLine"].ToString();
                                        Add1[4] = Add1[4].Replace("'", "");
                                    }
                                    else
                                    {
                                        dt = cDs.Tables["AddressLine"];
                                        if (dt != null)
                                        {
                                            DataRow[] foundRowsLine = dt.Select("Address_Id=" + HaShijiBango[4]);
                                            for (int i18 = 0; i18 < foundRowsLine.Length; i18++)
                                                Add1[4] += foundRowsLine[i18].ItemArray[0].ToString().Trim() + " ";

                                            Add1[4] = Add1[4].Replace("'", "");
                                        }
                                    }

                                    try
                                    {
                                        dt = cDs.Tables["CountryName"];
                                        if (dt != null)
                                        {
                                            foundRows36 = dt.Select("Address_Id=" + HaShijiBango[4]);
                                        }
                                        Country[4] = foundRows36[0][1].ToString();
                                        Country[4] = Country[4].Replace("'", "");
                                    }
                                    catch (Exception ex55)
                                    {
                                    }
                                }
                                else if (HdCustType == "21")
                                {
                                    continue;
                                }
                            }//profile loop
                            try
                            {
                                // Pickup and drop dates are reset to DateTime.MinValue for each
                                // room before the TransportInfo rows fill type and ID per index.
                                arrDepDt[0] = DateTime.MinValue;
                                arrDepDt[1] = DateTime.MinValue;
                                if (cDs.Tables["TransportInfo"] != null)
                                {
                                    dt = cDs.Tables["TransportInfo"];
                                    //Pickup
                                    if (dt.Rows.Count > 0)
                                    {
                                        for (int i12 = 0; i12 < dt.Rows.Count; i12++)
                                        {

                                            modes[i12] = dt.Rows[i12]["Type"].ToString().Trim();
                                            modenoScd1[i12] = dt.Rows[i12]["ID"].ToString().Trim();
                                            if (dt.Rows[i12]["Time"].ToString().Trim() != "")
                                            {
                                                string reservationdatetime11 = dt.Rows[i12]["Time"].ToString().Trim();
                                                if (reservationdatetime11.Contains("T"))
                                                    reservationdatetime11 = reservationdatetime11.Replace("T", " ");
                                                arrDepDt[i12] = Convert.ToDateTime("01/01/0001");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex33)
                            {

                            }
                            //-------------------
                            int kaSpReqCd = -1;
                            int kaCmntCd1 = 0;
                            int Limiting = 0;
                            // Remarks and special requests are rebuilt for every room, so one
                            // room's text does not carry into the next.
                            Remarks = ""; SpRequests = "";

                            try
                            {
                                // Special requests of this room are joined as 'Service :' followed
                                // by the names separated by ', ', so names A and B give 'Service
                                // :A, B'. A missing SpecialRequests_Id keeps the id at -1, which
                                // matches no row.
                                dt = cDs.Tables["SpecialRequests"];
                                if (dt != null)
                                {
                                    if (dt != null)
                                        dr25 = dt.Select("RoomStay_Id = " + iChild);

                                    if (dr25.Length != 0)
                                    {
                                        try
                                        {
                                            if (dr25[0]["SpecialRequests_Id"] != null)
                                                kaSpReqCd = Convert.ToInt16(dr25[0]["SpecialRequests_Id"]);
                                        }
                                        catch (Exception ex10)
                                        {
                                        }
                                    }


                                    dt = cDs.Tables["SpecialRequest"];
                                    if (dt != null)
                                        dr25 = dt.Select("SpecialRequests_Id = " + kaSpReqCd);
                                    if (dr25.Length != 0)
                                    {
                                        for (int i11 = 0; i11 < dr25.Length; i11++)
                                        {
                                            if (i11 == 0)
                                            {
                                                SpRequests = "Service :" + dr25[i11]["Name"].ToString();
                                                SpRequests = objCmnData.RemoveSQLInjectionChar(SpRequests, ref vLog);
                                            }
                                            else
                                            {
                                                SpRequests = SpRequests + ", " + dr25[i11]["Name"].ToString();
                                                SpRequests = objCmnData.RemoveSQLInjectionChar(SpRequests, ref vLog);
                                            }
                                        }
                                    }
                                    RateType = dr25[0]["RequestCode"].ToString();
                                    RateType = RateType.Replace("'", "");
                                }
                            }
                            catch (Exception ex11)
                            {
                            }
                            //-------------------

                            try
                            {
                                // Comment texts under the reservation's ResGlobalInfo are joined
                                // with ', '; when TrvAgentNm is set, 'Travel Agent: ' plus that
                                // name and a new line is put in front. A Comments row with no
                                // Comment children ends the call with false.
                                dt = cDs.Tables["Comments"];
                                if (dt != null)
                                {
                                    try
                                    {
                                        if (dr25[0]["CreateDateTime"] != null)
                                            CreateDt = Convert.ToDateTime(dr25[0]["CreateDateTime"]);
                                    }
                                    catch (Exception ex66)
                                    {
                                    }
                                    if (dt != null)
                                    {
                                        dr25 = dt.Select("resglobalinfo_id = " + iGlobalId);
                                    }
                                    if (dr25.Length != 0)
                                    {

                                        kaCmntCd1 = Convert.ToInt16(dr25[0]["Comments_Id"]);

                                        dt = cDs.Tables["Comment"];
                                        if (dt == null)
                                            return false;
                                        dr25 = dt.Select("Comments_Id = " + kaCmntCd1);
                                        if (dr25.Length == 0)
                                            return false;
                                        for (int i11 = 0; i11 < dr25.Length; i11++)
                                        {
                                            if (i11 == 0)
                                                Remarks = dr25[i11]["Text"].ToString();
                                            else
                                            {
                                                Remarks = Remarks + ", " + dr25[i11]["Text"].ToString();
                                            }
                                        }
                                    }
                                    if (TrvAgentNm != "")
                                        Remarks = "Travel Agent: " + TrvAgentNm + Environment.NewLine + Remarks;
                                    if (Remarks != null)
                                        Remarks = objCmnData.RemoveSQLInjectionChar(Remarks, ref vLog);
                                }
                            }
                            catch (Exception ex12)
                            {
                            }
                            //------------
                            dt = cDs.Tables["RoomTypes"];
                            if (dt == null)
                                return false;
                            dr25 = dt.Select("RoomStay_Id = " + iChild);
                            if (dr25.Length == 0)
                            {
                                crError = "Element Missing - RoomTypes";
                                return false;
                            }
                            // iRoomTypes links the RoomType row of this room.
                            int iRoomTypes = Convert.ToInt16(dr25[0]["RoomTypes_Id"]);

                            //---find the no of room types avaliable for reservation
                            if (NewRoomCount > 1 && TablerdCltCode.Rows.Count == 0)
                            {
                                DataTable tblrStay = cDs.Tables["RoomStay"];
                                DataTable tblTimeSpan = cDs.Tables["TimeSpan"];
                                DataTable tblrType = cDs.Tables["RoomType"];

                                for (int i13 = 0; i13 < tblrStay.Rows.Count; i13++)
                                {
                                    DataRow[] foundRowsTimeSpan;
                                    foundRowsTimeSpan = tblTimeSpan.Select("RoomStay_Id=" + tblrStay.Rows[i13]["RoomStay_Id"].ToString().Trim());
                                    if (foundRowsTimeSpan.Length > 0)
                                    {
                                        DataRow[] foundRowsRoomType;
                                        foundRowsRoomType = tblrType.Select("RoomTypes_Id=" + dt.Rows[i13]["RoomTypes_Id"].ToString().Trim());
                                        if (foundRowsRoomType.Length > 0)
                                        {
                                            DataRow dr2 = TablerdCltCode.NewRow();
                                            dr2["ArrivalDt"] = Convert.ToDateTime(foundRowsTimeSpan[0]["Start"].ToString()).ToShortDateString();
                                            dr2["DepartDt"] = Convert.ToDateTime(foundRowsTimeSpan[0]["End"].ToString()).ToShortDateString();
                                            dr2["RoomTyId"] = foundRowsRoomType[0]["RoomTypeCode"].ToString();
                                            TablerdCltCode.Rows.Add(dr2);
                                        }
                                    }
                                }
                            }

                            //---------------------------
                            dt = cDs.Tables["RoomType"];
                            if (dt == null)
                                return false;
                            dr25 = dt.Select("RoomTypes_Id = " + iRoomTypes);
                            if (dr25.Length == 0)
                            {
                                crError = "Element Missing - RoomType";
                                return false;
                            }

                            // NumberOfUnits falls back to 1 when missing or not a number; both the
                            // room type and the unit count are replaced further down from the
                            // first RoomRate row.
                            RoomType = dr25[0]["RoomTypeCode"].ToString();
                            try
                            {
                                iNumberOfUnits = Convert.ToInt16(dr25[0]["NumberOfUnits"]);
                            }
                            catch
                            {
                                iNumberOfUnits = 1;
                            }

                            // Counts the rooms sharing this room's arrival, departure and type,
                            // and flags the first room of each new combination. Example: three
                            // rooms with equal dates and types A, A, B: room 0 finds 2 matches, so
                            // NewRoomCount is 2 and the flag is true; room 1 repeats the
                            // combination, flag false; room 2 finds 1 match, flag true. No match
                            // makes drnew[0] throw into the header row's catch.
                            if (TablerdCltCode.Rows.Count != 0)
                            {
                                DataRow[] drnew = TablerdCltCode.Select("ArrivalDt='" + crArrDt.ToShortDateString() + "' AND DepartDt='" + crDeptDt.ToShortDateString() + "' and RoomTyId='" + RoomType + "'");
                                if (drnew.Length != RoomCount)
                                {
                                    NewRoomCount = drnew.Length;
                                }

                                if (dateCheck != drnew[0]["ArrivalDt"].ToString().Trim() || datecheck1 != drnew[0]["DepartDt"].ToString().Trim() || datecheck2 != drnew[0]["RoomTyId"].ToString().Trim())
                                {
                                    dateCheck = drnew[0]["ArrivalDt"].ToString().Trim();
                                    datecheck1 = drnew[0]["DepartDt"].ToString().Trim();
                                    datecheck2 = drnew[0]["RoomTyId"].ToString().Trim();
                                    IsDiffArrDateCfmLetOrder = true;
                                }
                                else
                                {
                                    IsDiffArrDateCfmLetOrder = false;
                                }
                            }

                            // A rate plan is optional here: when the RatePlans or RatePlan rows
                            // are missing, the code from before remains, and it is overwritten
                            // anyway from the first RoomRate row below.
                            dt = cDs.Tables["RatePlans"];
                            if (dt == null)
                                return false;
                            DataRow[] foundRows32;
                            foundRows32 = dt.Select("RoomStay_Id = " + iChild);
                            if (foundRows32.Length != 0)
                            {
                                int iRatePlans = Convert.ToInt16(foundRows32[0]["RatePlans_Id"]);
                                dt = cDs.Tables["RatePlan"];
                                if (dt == null)
                                    return false;
                                foundRows32 = dt.Select("RatePlans_Id = " + iRatePlans);
                                if (foundRows32.Length != 0)
                                {
                                    RatePlan = foundRows32[0]["RatePlanCode"].ToString();
                                    RatePlan = objCmnData.RemoveSQLInjectionChar(RatePlan, ref vLog);
                                }
                            }

                            // RoomRates and RoomRate rows are required for each room; their
                            // absence ends the call with an Element Missing message.
                            dt = cDs.Tables["RoomRates"];
                            if (dt == null)
                                return false;
                            foundRows32 = dt.Select("RoomStay_Id = " + iChild);
                            if (foundRows32.Length == 0)
                            {
                                crError = "Element Missing - RoomRates";
                                return false;
                            }

                            int iRoomRates11 = Convert.ToInt16(foundRows32[0]["RoomRates_Id"]);

                            dt = cDs.Tables["RoomRate"];
                            if (dt == null)
                                return false;
                            foundRows32 = dt.Select("RoomRates_Id = " + iRoomRates11);
                            if (foundRows32.Length == 0)
                            {
                                crError = "Element Missing - RoomRate";
                                return false;
                            }

                            try
                            {
                                DataTable msrTl;
                                // Optional SourceOfBusiness row under the first TPA_Extensions:
                                // its SecondaryCode becomes CmpnyName, the company name passed to
                                // the booking, and MarketSourceCode replaces the PrimaryCode read
                                // just before it.
                                msrTl = cDs.Tables["SourceOfBusiness"];
                                if (msrTl != null)
                                {
                                    foundRows30 = msrTl.Select("TPA_Extensions_Id=" + 0);
                                    BookingcodeValueArray = foundRows30[0]["PrimaryCode"].ToString();
                                    ConfTypeCodeValueArray = foundRows30[0]["PrimaryID"].ToString();
                                    conftypeArray = foundRows30[0]["SecondaryID"].ToString();
                                    conftypeCodeArr = foundRows30[0]["SecondaryCode"].ToString();
                                    CmpnyName = foundRows30[0]["SecondaryCode"].ToString();
                                    CmpnyName = objCmnData.RemoveSQLInjectionChar(CmpnyName, ref vLog);
                                    chktype = foundRows30[0]["SubSourceID"].ToString();
                                    chktypeCode = foundRows30[0]["SubSourceCode"].ToString();
                                    BookingcodeValueArray = foundRows30[0]["MarketSourceCode"].ToString();
                                }
                            }
                            catch (Exception ex71)
                            {
                            }

                            //---------- Room rate details ------------------
                            int iRoomRateId = Convert.ToInt16(foundRows32[0]["RoomRate_Id"]);
                            DateTime crEffectiveDt = Convert.ToDateTime(foundRows32[0]["EffectiveDate"]);
                            DateTime crExpireDt = Convert.ToDateTime(foundRows32[0]["ExpireDate"]);
                            RoomType = foundRows32[0]["RoomTypeCode"].ToString();
                            iNumberOfUnits = Convert.ToInt16(foundRows32[0]["NumberOfUnits"]);
                            RatePlan = foundRows32[0]["RatePlanCode"].ToString();
                            RatePlan = objCmnData.RemoveSQLInjectionChar(RatePlan, ref vLog);

                            // Only the exact text 'false' in the first RatePlanInclusions row
                            // selects pre-tax amounts; any other value, including empty, selects
                            // after-tax amounts for the nightly table. A message without that
                            // table ends the call with false.
                            bool IsTaxInclusive = false;
                            DataTable dtInclusions = cDs.Tables["RatePlanInclusions"];
                            if (dtInclusions == null)
                                return false;
                            if (dtInclusions.Rows[0]["TaxInclusive"].ToString().Trim() == "false")
                                IsTaxInclusive = false;
                            else
                                IsTaxInclusive = true;

                            // A separate booking object is used only for lookups through the
                            // shared command; its room type and rate code fill the nightly rows.
                            clsBookingSNX objRate = new clsBookingSNX(crCompanyID, crConString, PropertyIdInter);
                            objRate.crConString = crConString;
                            decimal dcOTAPer = 0, dcOTAAmt = 0, dcRateAmt = 0;
                            string strOTAPer = "";
                            // Fetched once per room through the shared command; the value '1'
                            // turns on the OTA markup applied to every nightly amount below.
                            string strIsOTA = objRate.fnGetIsOTA(crWebSource, HotelCode, strGdsCode, oCommand);
                            //---- one tariff row per night of every room rate
                            TableValueArray.Clear();
                            // Each RoomRate row adds one nightly row per day from its
                            // EffectiveDate, for the days up to its ExpireDate but never more than
                            // the stay length; a row ending before it starts is skipped. Example:
                            // a rate row covering 3 days on a 2-night stay adds 2 rows, for the
                            // effective date and the day after.
                            for (int j = 0; j < foundRows32.Length; j++)
                            {
                                DateTime dtEffective = Convert.ToDateTime(foundRows32[j]["EffectiveDate"].ToString());
                                DateTime dtExpire = Convert.ToDateTime(foundRows32[j]["ExpireDate"].ToString());
                                int iDays = dtExpire.Subtract(dtEffective).Days;
                                int iStayDays = crDeptDt.Subtract(crArrDt).Days;
                                if (iDays > iStayDays)
                                    iDays = iStayDays;
                                if (iDays < 0)
                                    continue;
                                // The room type and rate code written into each nightly row are
                                // objRate.crRoomType and crRateCode as they stand after this
                                // lookup for that RoomRate row.
                                crUId = objRate.crGetGDSUserRmRtTrans(crWebSource, HotelCode, foundRows32[j]["RoomTypeCode"].ToString(), foundRows32[j]["RatePlanCode"].ToString(), strGdsCode, oCommand);
                                DataTable dtBase = cDs.Tables["Base"];
                                if (dtBase == null)
                                    return false;
                                // The amount comes from Base under the first Rate of the
                                // RoomRate's first Rates element; a missing Rates or Rate row
                                // makes the [0] index throw into the header row's catch.
                                DataRow[] drRate = cDs.Tables["Rates"].Select("RoomRate_Id = " + foundRows32[j]["RoomRate_Id"]);
                                drRate = cDs.Tables["Rate"].Select("Rates_Id = " + drRate[0]["Rates_Id"]);
                                DataRow[] drBase = dtBase.Select("Rate_Id = " + drRate[0]["Rate_Id"]);
                                if (drBase.Length == 0)
                                {
                                    crError = "Element Missing - Rate/Base";
                                    return false;
                                }
                                if (!IsTaxInclusive)
                                    dcRateAmt = Convert.ToDecimal(drBase[0]["AmountBeforeTax"].ToString().Trim());
                                else
                                    dcRateAmt = Convert.ToDecimal(drBase[0]["AmountAfterTax"].ToString().Trim());
                                decimal dcTrfAmt = dcRateAmt;
                                // OTA markup adds a percentage of the amount. Example: a rate of
                                // 200 with a percent of 10 gives 20 extra and a nightly amount of
                                // 220. An empty percent string keeps the previous percent, which
                                // starts at 0.
                                if (strIsOTA.Trim() == "1")
                                {
                                    strOTAPer = objRate.fnGetOTAPerTrans(crWebSource, HotelCode, strGdsCode, oCommand);
                                    if (strOTAPer != "")
                                        dcOTAPer = Convert.ToDecimal(strOTAPer);
                                    dcOTAAmt = dcOTAPer * dcRateAmt / 100;
                                    dcTrfAmt = dcRateAmt + dcOTAAmt;
                                }
                                for (int iDay = 0; iDay < iDays; iDay++)
                                {
                                    DataRow drValue = TableValueArray.NewRow();
                                    drValue["ClmnArrDt"] = dtEffective;
                                    drValue["ClmnDeptDt"] = Convert.ToDateTime(foundRows32[j]["ExpireDate"].ToString()).ToShortDateString();
                                    drValue["RoomTyId"] = objRate.crRoomType;
                                    drValue["RateTyId"] = objRate.crRateCode;
                                    drValue["TrfAmt"] = dcTrfAmt;
                                    TableValueArray.Rows.Add(drValue);
                                    dtEffective = dtEffective.AddDays(1);
                                }
                            }
                            // Sorted by night date so the booking receives the nights in arrival
                            // order even when RoomRate rows are out of order.
                            if (TableValueArray.Rows.Count > 0)
                            {
                                DataView view3 = TableValueArray.DefaultView;
                                view3.Sort = "ClmnArrDt ASC";
                                TableValueArray = view3.ToTable();
                            }

                            // A second reading of the first RoomRate's Rates and Rate rows builds
                            // the per-rate arrays; these always take AmountBeforeTax, whatever
                            // IsTaxInclusive says.
                            dt = cDs.Tables["Rates"];
                            if (dt == null)
                                return false;
                            DataRow[] drRates = dt.Select("RoomRate_Id = " + iRoomRateId);
                            if (drRates.Length == 0)
                            {
                                crError = "Element Missing - Rates";
                                return false;
                            }
                            int iRatesId = Convert.ToInt16(drRates[0]["Rates_Id"]);
                            dt = cDs.Tables["Rate"];
                            if (dt == null)
                                return false;
                            drRates = dt.Select("Rates_Id = " + iRatesId);
                            if (drRates.Length == 0)
                            {
                                crError = "Element Missing - Rate";
                                return false;
                            }
                            arrEffDt = new DateTime[drRates.Length];
                            arrExpDt = new DateTime[drRates.Length];
                            arrTrfAmt = new decimal[drRates.Length];
                            for (int r = 0; r < drRates.Length; r++)
                            {
                                int iRateId = 0;
                                // When a Rate row's id or dates fail to parse, the id stays 0 and
                                // the Base lookup below uses Rate_Id 0.
                                try
                                {
                                    iRateId = Convert.ToInt16(drRates[r]["Rate_Id"]);
                                    arrEffDt[r] = Convert.ToDateTime(drRates[r]["EffectiveDate"]);
                                    arrExpDt[r] = Convert.ToDateTime(drRates[r]["ExpireDate"]);
                                }
                                catch (Exception exRate)
                                {
                                }
                                dt = cDs.Tables["Base"];
                                if (dt == null)
                                    return false;
                                DataRow[] drRateBase = dt.Select("Rate_Id = " + iRateId);
                                if (drRateBase.Length == 0)
                                {
                                    crError = "Element Missing - Rate/Base";
                                    return false;
                                }
                                arrTrfAmt[r] = Convert.ToDecimal(drRateBase[0]["AmountBeforeTax"]);

                                // The Total, tax, deposit, card and segment reads below sit inside
                                // the Rate loop and run once per Rate row, each time with the same
                                // room and reservation keys.
                                dt = cDs.Tables["Total"];
                                if (dt == null)
                                    return false;
                                DataRow[] drTotal = dt.Select("RoomStay_Id = " + iChild);
                                if (drTotal.Length == 0)
                                {
                                    crError = "Element Missing - Total";
                                    return false;
                                }
                                // Currency is taken from Total only when it has a non-empty
                                // AmountBeforeTax; otherwise crCurrCode keeps its value from an
                                // earlier room or rate.
                                if (drTotal[0]["AmountBeforeTax"].ToString().Trim() != "")
                                {
                                    crCurrCode = drTotal[0]["CurrencyCode"].ToString();
                                }
                                try
                                {
                                    // Without a Portal table, tax and the total passed as crTotTrf
                                    // come from the Total row under the reservation's
                                    // ResGlobalInfo: Tax becomes crTaxAmt and AmountAfterTax
                                    // becomes crDepAmt. With a Portal table only the portal marker
                                    // is set.
                                    DataTable dtPortal = cDs.Tables["Portal"];
                                    if (dtPortal == null)
                                    {
                                        strPortal = "";
                                        DataRow[] drTax = dt.Select("ResGlobalInfo_Id=" + iGlobalId);
                                        if (drTax.Length > 0)
                                        {
                                            crTaxAmt = Convert.ToDouble(drTax[0]["Tax"]);
                                            if (drTax[0]["Deposit"] != null)
                                                crDepAmt = Convert.ToDecimal(drTax[0]["AmountAfterTax"]);
                                        }
                                    }
                                    else
                                    {
                                        strPortal = "Portal";
                                        dtPortal.Select("Comment_Id = " + Limiting);
                                    }
                                }
                                catch (Exception exPortal)
                                {
                                }
                                try
                                {
                                    // Deposit chain: DepositPayments of this room, its
                                    // GuaranteePayment, then AmountPercent; Amount replaces
                                    // crDepAmt and CurrencyCode replaces crCurrCode. Any missing
                                    // link throws and is swallowed, keeping the earlier values.
                                    DataTable dtDeposit = cDs.Tables["DepositPayments"];
                                    if (dtDeposit != null)
                                    {
                                        DataRow[] drDeposit = dtDeposit.Select("RoomStay_Id=" + iChild);
                                        string strDepositId = "";
                                        string strGuaranteeId = "";
                                        if (!string.IsNullOrEmpty(drDeposit[0]["DepositPayments_Id"].ToString()))
                                            strDepositId = drDeposit[0]["DepositPayments_Id"].ToString();
                                        dtDeposit = cDs.Tables["GuaranteePayment"];
                                        drDeposit = dtDeposit.Select("DepositPayments_Id=" + strDepositId.Trim());
                                        if (!string.IsNullOrEmpty(drDeposit[0]["GuaranteePayment_Id"].ToString()))
                                            strGuaranteeId = drDeposit[0]["GuaranteePayment_Id"].ToString();
                                        dt = cDs.Tables["AmountPercent"];
                                        DataRow[] drAmount = dt.Select("GuaranteePayment_Id=" + strGuaranteeId.Trim());
                                        if (drAmount.Length > 0)
                                        {
                                            if (drAmount[0]["Amount"] != null)
                                                crDepAmt = Convert.ToDecimal(drAmount[0]["Amount"]);
                                            crCurrCode = drAmount[0]["CurrencyCode"].ToString();
                                        }
                                    }
                                }
                                catch (Exception exDeposit)
                                {
                                }
                                try
                                {
                                    // Optional PMS card code from the PaymentCardDetails row under
                                    // the first GuaranteeDetails element; a missing table or row
                                    // leaves it as before.
                                    DataTable dtCardDetails = cDs.Tables["PaymentCardDetails"];
                                    if (dtCardDetails != null)
                                    {
                                        DataRow[] drCardDetails = dtCardDetails.Select("GuaranteeDetails_Id=" + 0);
                                        PmsCardCode = drCardDetails[0]["PmsCreditCardCode"].ToString();
                                    }
                                }
                                catch (Exception exCard)
                                {
                                }
                                try
                                {
                                    // Optional market segment code from the MarketSegment row
                                    // under the first TPA_Extensions element, handled the same
                                    // way.
                                    DataTable dtSegment = cDs.Tables["MarketSegment"];
                                    if (dtSegment != null)
                                    {
                                        DataRow[] drSegment = dtSegment.Select("TPA_Extensions_Id=" + 0);
                                        MktSegmentCode = drSegment[0]["MarketSegmentCode"].ToString();
                                    }
                                }
                                catch (Exception exSegment)
                                {
                                }
                            }
                            try
                            {
                                // The voucher number is the ResID_Value of the HotelReservationID
                                // row whose ResID_SourceContext equals the fixed source literal;
                                // with no such row the exception is swallowed and VoucherNo keeps
                                // its previous value.
                                DataTable dtResId = cDs.Tables["HotelReservationID"];
                                string strSourceContext = "Synxis";
                                if (dtResId.Rows.Count > 0)
                                {
                                    DataRow[] drResId = dtResId.Select("ResID_SourceContext='" + strSourceContext + "'");
                                    VoucherNo = drResId[0]["ResID_Value"].ToString().Trim();
                                }
                            }
                            catch (Exception exResId)
                            {
                            }

                            //---- nightly tariff in arrival order
                            DataTable dtTariff = new DataTable();
                            // The per-rate arrays are loaded into a table so they can be sorted by
                            // start date before filling TarifArr.
                            dtTariff.Columns.Add("ArriveDt", System.Type.GetType("System.DateTime"));
                            dtTariff.Columns.Add("DepartDt");
                            dtTariff.Columns.Add("TarifAmt");
                            for (int t = 0; t < arrEffDt.Length; t++)
                            {
                                DataRow drTariff = dtTariff.NewRow();
                                drTariff["ArriveDt"] = arrEffDt[t];
                                drTariff["DepartDt"] = arrExpDt[t];
                                drTariff["TarifAmt"] = arrTrfAmt[t];
                                dtTariff.Rows.Add(drTariff);
                            }
                            DataView viewTariff = dtTariff.DefaultView;
                            viewTariff.Sort = "ArriveDt ASC";
                            dtTariff = viewTariff.ToTable();
                            // Night count for the tariff array, at least 1 so a same-day stay
                            // still gets one slot; crNights in the booking object uses the raw
                            // difference and is 0 in that case.
                            int iNights = (crDeptDt - crArrDt).Days;
                            if (iNights == 0)
                            {
                                iNights = 1;
                            }
                            decimal[] TarifArr = new decimal[iNights];
                            // Slot t takes the t-th sorted Rate amount: slots past the number of
                            // Rate rows stay 0, and Rate rows past the night count throw on the
                            // index and are dropped. Example: 3 nights and 2 Rate rows give [r1,
                            // r2, 0].
                            for (int t = 0; t < viewTariff.Count; t++)
                            {
                                try
                                {
                                    TarifArr[t] = Convert.ToDecimal(dtTariff.Rows[t]["TarifAmt"]);
                                }
                                catch (Exception exTariff)
                                {
                                }
                            }

                            //---------- Guest ------------------
                            crGuestSNX[] guest = new crGuestSNX[1];
                            // One guest record per room, with every date field set to
                            // DateTime.MinValue and identity, contact and card data taken from
                            // slot 0.
                            guest[0].gsDob = DateTime.MinValue;
                            guest[0].gsChild1Dob = DateTime.MinValue;
                            guest[0].gsChild2Dob = DateTime.MinValue;
                            guest[0].gsChild3Dob = DateTime.MinValue;
                            guest[0].gsPassDoi = DateTime.MinValue;
                            guest[0].gsPassDoe = DateTime.MinValue;
                            guest[0].gsVisaDoi = DateTime.MinValue;
                            guest[0].gsVisaDoe = DateTime.MinValue;
                            guest[0].gsCode = 0;
                            guest[0].gsTitle = GTitle[0];
                            string strFName = "", strLName = "";
                            // Empty first or last names are replaced by '.' before they are passed
                            // on or translated.
                            if (string.IsNullOrEmpty(GF_Name[0]))
                                strFName = ".";
                            else
                                strFName = GF_Name[0];
                            if (string.IsNullOrEmpty(GL_Name[0]))
                                strLName = ".";
                            else
                                strLName = GL_Name[0];
                            string strFirstPart = "";
                            string[] arrNameParts;
                            int iLastIdx = 0;
                            // With translation on and othLang non-empty, 'first last' is
                            // translated; the result is split on spaces, the last word becoming
                            // the last name and the others, each followed by a space, the first
                            // name. Example: a result 'w1 w2 w3' gives first 'w1 w2 ' and last
                            // 'w3'. A one-word result keeps the untranslated first name with '.'
                            // as last name, and a failed translation uses the untranslated full
                            // name.
                            if (isLangconvert.Trim() == "1")
                            {
                                try
                                {
                                    LangTransLib.LangTrans objLang = new LangTransLib.LangTrans();
                                    string strFullName = strFName + " " + strLName;
                                    if (othLang != "")
                                    {
                                        try
                                        {
                                            objLang.DetectLangKey = detectLangKey;
                                            strFName = objLang.fnLangTrans(rosettApiKey, strFullName, othLang);
                                        }
                                        catch (Exception exLang)
                                        {
                                            strFName = strFullName;
                                        }
                                        if (strFName != "")
                                        {
                                            if (strFName.Contains(" "))
                                            {
                                                arrNameParts = strFName.Split(' ');
                                                iLastIdx = arrNameParts.Length - 1;
                                                for (int i16 = 0; i16 < arrNameParts.Length; i16++)
                                                {
                                                    if (i16 == iLastIdx)
                                                        strLName = arrNameParts[i16];
                                                    else
                                                        strFirstPart = strFirstPart + arrNameParts[i16] + " ";
                                                }
                                                guest[0].gsFirstName = strFirstPart;
                                                guest[0].gsLastName = strLName;
                                            }
                                            else
                                            {
                                                if (GF_Name[0].ToString() == "")
                                                    GF_Name[0] = ".";
                                                strFName = GF_Name[0];
                                                strLName = GL_Name[0];
                                                guest[0].gsFirstName = strFName;
                                                guest[0].gsLastName = ".";
                                            }
                                        }
                                        else
                                        {
                                            guest[0].gsFirstName = strFName;
                                            guest[0].gsLastName = strLName;
                                        }
                                    }
                                    else
                                    {
                                        guest[0].gsFirstName = strFName;
                                        guest[0].gsLastName = strLName;
                                    }
                                }
                                catch (Exception exLang1)
                                {
                                    guest[0].gsFirstName = strFName;
                                    guest[0].gsLastName = strLName;
                                }
                            }
                            else
                            {
                                guest[0].gsFirstName = strFName;
                                guest[0].gsLastName = strLName;
                            }
                            guest[0].gsGender = crGGender[0];
                            guest[0].gsAdd1Home = GstAdd1;
                            guest[0].gsAdd2Home = GstAdd2;
                            guest[0].gsAdd3Home = GstAdd3;
                            guest[0].gsCityHome = City[0];
                            guest[0].gsZipHome = Zip[0];
                            guest[0].gsCountry = Country[0];
                            guest[0].gsTelRes = TelRes[0];
                            guest[0].gsFax = Fax[0];
                            guest[0].gsEmail1 = Email1[0];
                            guest[0].gsCardType = CardCode[0];
                            guest[0].gsCardNo = CardNum[0];
                            guest[0].gsCardExp = CardExp[0];
                            guest[0].gsCardHolderName = CardHolderName[0];
                            // Pickup and drop are marked as neither requested nor charged; their
                            // date, ID and mode come from TransportInfo indexes 0 and 1.
                            guest[0].gsPickDrop.crPickReq = false;
                            guest[0].gsPickDrop.crPickChr = false;
                            guest[0].gsPickDrop.crPickDtTm = arrDepDt[0];
                            guest[0].gsPickDrop.crPickFl = modenoScd1[0];
                            guest[0].gsPickDrop.crPickMode = modes[0];
                            guest[0].gsPickDrop.crDropReq = false;
                            guest[0].gsPickDrop.crDropChr = false;
                            guest[0].gsPickDrop.crDropDtTm = arrDepDt[1];
                            guest[0].gsPickDrop.crDropFl = modenoScd1[1];
                            guest[0].gsPickDrop.crDropMode = modes[1];

                            //---------- Company ------------------
                            crCompanySNX company = default(crCompanySNX);
                            company.cmCode = haConfNo[1];
                            company.cmName = CmpnyName;
                            company.cmEmail1 = Email1[1];
                            company.cmTel1 = TelRes[1];
                            company.cmFax = Fax[1];
                            company.cmAdd1 = Add1[1];
                            company.cmCity = City[1];
                            company.cmZip = Zip[1];
                            company.cmCountry = Country[1];

                            //---------- Travel Agent ------------------
                            crTrvAgentSNX TravelAgent = default(crTrvAgentSNX);
                            // Travel agent record from slot 2 with no name; its code comes from
                            // the same UniqueID lookup as the company's.
                            TravelAgent.trCode = haConfNo[2];
                            TravelAgent.trName = null;
                            TravelAgent.trEmail1 = Email1[2];
                            TravelAgent.trTel1 = TelRes[2];
                            TravelAgent.trFax = Fax[2];
                            TravelAgent.trAdd1 = Add1[2];
                            TravelAgent.trCity = City[2];
                            TravelAgent.trZip = Zip[2];
                            TravelAgent.trCountry = Country[2];

                            //---------- Group ------------------
                            crGroupSNX group = default(crGroupSNX);
                            // Group record from slot 4 with no name, coded with the Type '9'
                            // UniqueID.
                            group.grCode = haConfNo[4];
                            group.grName = null;
                            group.grEmail1 = Email1[4];
                            group.grTel1 = TelRes[4];
                            group.grFax = Fax[4];
                            group.grAdd1 = Add1[4];
                            group.grCity = City[4];
                            group.grZip = Zip[4];
                            group.grCountry = Country[4];

                            //---------- Booker ------------------
                            crBookerSNX booker = default(crBookerSNX);
                            // Booker record from slot 3 with code 0; when translation is on and at
                            // least one name part is set, the same split rule as for the guest
                            // applies, a one-word result giving '.' as last name. When both parts
                            // are null and translation is on, the name fields stay unset.
                            booker.bkCode = 0;
                            booker.bkTitle = GTitle[3];
                            if (isLangconvert.Trim() == "1")
                            {
                                try
                                {
                                    if (GF_Name[3] != null || GL_Name[3] != null)
                                    {
                                        LangTransLib.LangTrans objLang = new LangTransLib.LangTrans();
                                        strFirstPart = "";
                                        string strFullName = GF_Name[3] + " " + GL_Name[3];
                                        string strTransName = "";
                                        try
                                        {
                                            objLang.DetectLangKey = detectLangKey;
                                            strTransName = objLang.fnLangTrans(rosettApiKey, strFullName, othLang);
                                        }
                                        catch (Exception exLang2)
                                        {
                                            strTransName = strFullName;
                                        }
                                        if (strTransName != "")
                                        {
                                            if (strTransName.Contains(" "))
                                            {
                                                arrNameParts = strTransName.Split(' ');
                                                iLastIdx = arrNameParts.Length - 1;
                                                for (int i16 = 0; i16 < arrNameParts.Length; i16++)
                                                {
                                                    if (i16 == iLastIdx)
                                                        strLName = arrNameParts[i16];
                                                    else
                                                        strFirstPart = strFirstPart + arrNameParts[i16] + " ";
                                                }
                                                booker.bkFirstName = strFirstPart;
                                                booker.bkLastName = strLName;
                                            }
                                            else
                                            {
                                                booker.bkFirstName = GF_Name[3];
                                                booker.bkLastName = ".";
                                            }
                                        }
                                        else
                                        {
                                            booker.bkFirstName = GF_Name[3];
                                            booker.bkLastName = GL_Name[3];
                                        }
                                    }
                                }
                                catch (Exception exLang3)
                                {
                                    booker.bkFirstName = GF_Name[3];
                                    booker.bkLastName = GL_Name[3];
                                }
                            }
                            else
                            {
                                booker.bkFirstName = GF_Name[3];
                                booker.bkLastName = GL_Name[3];
                            }
                            // Booker address lines come from bkAdd1..3, read from the AddressLine
                            // rows of Address_Id 1 in the travel arranger block.
                            booker.bkAdd1 = bkAdd1;
                            booker.bkAdd2 = bkAdd2;
                            booker.bkAdd3 = bkAdd3;
                            booker.bkCity = City[3];
                            booker.bkZip = Zip[3];
                            booker.bkCountry = Country[3];
                            booker.bkTelOff = TelRes[3];
                            booker.bkFax = Fax[3];
                            booker.bkEmail1 = Email1[3];

                            //----------------------------
                            clsBookingSNX objBook = new clsBookingSNX(crCompanyID, crConString, PropertyIdInter)
                            {
                                crProfType = HdCustType,
                                criHResId = CrsConfNo,
                                crPropertyID = PropertyIdInter,
                                crCrsNo = 0,
                                crCrsLineNo = 0,
                                crPmsNo = 0,
                                crPmsLineNo = 0,
                                crCurrency = crCurrCode,
                                crUser = "",
                                crArrival = crArrDt,
                                crDeparture = crDeptDt,
                                ccArrTm = crArrTime,
                                ccDeptTm = crDepTime,
                                crNights = Convert.ToInt16((crDeptDt - crArrDt).Days),
                                crRooms = Convert.ToInt16(iNumberOfUnits),
                                crAdults = AdultQnty,
                                crChild1 = ChildQnty1,
                                crChild2 = ChildQnty2,
                                crChild3 = ChildQnty3,
                                crInfant = InfantQnty,
                                crRoomType = RoomType,
                                crRateCode = RatePlan,
                                crPlanCode = "",
                                crTariffAmt = arrTrfAmt[0],
                                crTariffAmtArr = TarifArr,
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
                                crVouchNo = VoucherNo,
                                crRefNo = "",
                                crResInst = Remarks,
                                crGstSpReq = SpRequests,
                                crStatus = 5,
                                crTntDate = DateTime.MinValue,
                                crDepReqDt = DateTime.MinValue,
                                crDepReqAmt = 0,
                                crPromotion = "",
                                crWebRefPMS = null,
                                crWebRefCRS = null,
                                crWebSource = null,
                                crWebSourceCode = crWebSource,
                                crWebToken = crWebToken,
                                crResGuest = guest,
                                crResCompany = company,
                                crResTrvAgent = TravelAgent,
                                crResGroup = group,
                                crResBooker = booker,
                                crResBooker1 = booker,
                                crRMode = crResMode,
                                crTotTrf = crDepAmt,
                                crTax = crTaxAmt,
                                crEffectiveDateArr = arrEffDt,
                                crExpireDateArr = arrExpDt,
                                crPortal = strPortal,
                                crHotelCode = HotelCode
                            };

                            // The booking object built just above carries status 5 and the stay,
                            // counts, rates, tariff arrays, parties and remarks gathered for this
                            // room, with the same booker as crResBooker and crResBooker1;
                            // crTariffAmt is the first Rate amount in message order, while
                            // crTariffAmtArr is in arrival order.
                            objBook.crConString = crConString;
                            objBook.crIHRateCode = RatePlan;
                            objBook.crIHRateNm = IHRateName;

                            //--------
                            if (strGdsCode == null)
                            {
                                if (Mode == "A")
                                    crError = ex.crError("OTA_HotelResModifyNotifRS", "Invalid Hotel", objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");
                                else
                                    crError = ex.crError("OTA_HotelResNotifRS", "Invalid Hotel", objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");

                                objDb.wsCloseConnection(false, true);
                                return false;
                            }

                            // crUId is refreshed for this room's final room type and rate plan
                            // through the shared command before the GDS log entry is written.
                            crUId = objBook.crGetGDSUserRmRtTrans(crWebSource, HotelCode, RoomType, RatePlan, strGdsCode, oCommand);

                            DateTime sendTime = DateTime.Now;
                            // On this path the log date always uses the D_M_Y format, independent
                            // of the thread culture.
                            crLogDt = csDate.wFormatDate(sendTime, csDate.wDateFormat.D_M_Y, false);

                            clsGDSInterSNX objGDS = new clsGDSInterSNX();
                            objGDS.crConString = crConString;
                            crPropID = objBook.crPropertyID;
                            crGDSCde = objBook.crGdsCode;
                            // The Trans variants run on the shared command: post URL lookup, a new
                            // GDS log row whose serial goes into crGdsSNo, then the data update
                            // that refers to that serial.
                            crPostURL = objGDS.crSelectPostURLTrans(crCompanyID, objBook.crGdsCode, HotelCode.Trim(), "RS", oCommand);
                            crGdsSNo = objGDS.CreateGDSLogTrans
                                (crCompanyID.Trim(), objBook.crGdsCode, HotelCode, crLogDt, "RS", crPostURL,
                                objBook.crWebToken, objBook.crRoomType, objBook.crRateCode, CrsConfNo, GF_Name[0], GL_Name[0],
                                strFromDt, strToDt, oCommand);
                            objGDS.UpdateGDSDataTrans(crCompanyID.Trim(), objBook.crGdsCode, HotelCode, crGdsDataDt,
                                crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, CrsConfNo, 0, oCommand);

                            bool IsPass = false;
                            // The booking goes ahead only when both the booking object's rate code
                            // and room type are non-empty strings; otherwise an Invalid Rate Code
                            // or Invalid Room Type response is returned, the rate code being
                            // checked first.
                            if (objBook.crRateCode != "" && objBook.crRoomType != "")
                            {
                                string strStatus = "";
                                // The arrival date has to pass the account-date check; on failure
                                // a fixed message replaces whatever strStatus returned, crData
                                // gets the response for the mode and the call fails.
                                if (!objBook.crChkAccDtTrans(crArrDt, ref strStatus, oCommand))
                                {
                                    strStatus = "Arrival Date should be greater than or equal to Account Date";

                                    if (Mode == "A")
                                        crData = ex.crError("OTA_HotelResModifyNotifRS", strStatus, objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, "", "");
                                    else
                                        crData = ex.crError("OTA_HotelResNotifRS", strStatus, objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, "", "");
                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                                // Reads the travel agent indicator for the company into
                                // objBook.TrvAgentInd; ISNULL turns a null column into 0, and
                                // Convert.ToInt16 turns a missing row (null scalar) into 0. The
                                // parameter is removed in finally because oCommand is shared with
                                // the booking calls that follow, which would otherwise carry an
                                // extra @TrvAgntCompanyId parameter. A failing query is swallowed
                                // and TrvAgentInd keeps its previous value.
                                SqlParameter prmCompanyId = null;
                                try
                                {
                                    string getTrvAgntIndExStr = "SELECT ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL WHERE COMPANY_ID=@TrvAgntCompanyId";
                                    oCommand.CommandText = getTrvAgntIndExStr;
                                    prmCompanyId = oCommand.Parameters.AddWithValue("@TrvAgntCompanyId", crCompanyID ?? "");
                                    objBook.TrvAgentInd = Convert.ToInt16(oCommand.ExecuteScalar());
                                }
                                catch (Exception ex_trvAgnt)
                                {
                                }
                                finally
                                {
                                    if (prmCompanyId != null)
                                        oCommand.Parameters.Remove(prmCompanyId);
                                }

                                // Mode N creates and any other mode amends; both receive the
                                // shared command, whether an earlier room already went through,
                                // the room counts, the new-combination flag, the room index and
                                // the nightly table. crResult becomes crData, and on failure it is
                                // also copied to crError when non-empty.
                                if (crResMode == "N")
                                {
                                    IsPass = objBook.crCreateBooking(objBook.crWebToken, oCommand, IsTrn, NewRoomCount, RoomCount, IsDiffArrDateCfmLetOrder, i, TableValueArray);
                                    crData = objBook.crResult;
                                    if (!IsPass)
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        if (crData == "")
                                        {
                                            return false;
                                        }
                                        else
                                        {
                                            crError = crData;
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    CrsNo = objBook.crAmendBooking(objBook.crWebToken, oCommand, IsTrn, NewRoomCount, RoomCount, IsDiffArrDateCfmLetOrder, i, TableValueArray);
                                    crData = objBook.crResult;
                                    // crAmendBooking reports success with a positive number; zero
                                    // or a negative value counts as failure.
                                    if (CrsNo > 0) IsPass = true;
                                    else
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        if (crData == "")
                                        {
                                            return false;
                                        }
                                        else
                                        {
                                            crError = crData;
                                            return false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                string errmsg = "";
                                // The message names whichever of rate code and room type is empty,
                                // the rate code being tested first.
                                if (objBook.crRateCode == "")
                                    errmsg = "Invalid Rate Code";
                                else
                                    if (objBook.crRoomType == "")
                                    errmsg = "Invalid Room Type";
                                else
                                    if (objBook.crRateCode == "" && objBook.crRoomType == "")
                                    errmsg = "Invalid Room Type / Rate Code";

                                if (Mode == "C")
                                    crData = ex.crError("OTA_CancelRS", errmsg, objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");
                                else
                                    if (Mode == "A")
                                    crData = ex.crError("OTA_HotelResModifyNotifRS", errmsg, objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");
                                else
                                    crData = ex.crError("OTA_HotelResNotifRS", errmsg, objBook.crWebToken, crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");

                                objDb.wsCloseConnection(false, true);
                                return false;
                            }

                            IsTrn = true;
                            //--------
                        }
                        // Reached only after every RoomStay of the reservation succeeded; this
                        // close uses (true, false), while each failure path in this method uses
                        // (false, true).
                        objDb.wsCloseConnection(true, false);
                    }
                }
                catch (Exception e)
                {
                    // The exception message becomes an error response for the mode with an empty
                    // token, the connection is closed with the failure flags, and the message is
                    // also written to the database log.
                    if (Mode == "C")
                        crError = ex.crError("OTA_CancelRS", e.Message.ToString(), "", crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");
                    else
                        if (Mode == "A")
                        crError = ex.crError("OTA_HotelResModifyNotifRS", e.Message.ToString(), "", crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");
                    else
                        crError = ex.crError("OTA_HotelResNotifRS", e.Message.ToString(), "", crTimeStamp, strGdsUsrId, strGdsPwd, CrsConfNo, "");
                    objDb.wsCloseConnection(false, true);

                    //---FOR INSERTING EXCEPTIONS IN DATABASE----------
                    try
                    {
                        ClsDataBaseLog logtoDB = new ClsDataBaseLog();
                        logtoDB.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                    }
                    catch (Exception ex1)
                    {
                    }
                    //---------------------------------------------------
                    return false;
                }
            }

            // Reached when every header row has been handled without a failing return.
            return true;

        }
        //-------------------------------------------------------------------------
        private bool crGetBookingStatus(DataSet cDs)
        {
            // Always returns false and does not read the DataSet.
            return false;
        }

        public void LogFileErr_1(string Logerrors)
        {
            // Appends to LogFile/clsInterLogFile.txt under the application base directory,
            // creating the folder and the file when needed. A new file starts with the file's last
            // write time, its path and the message; later calls append 'Date :' with the current
            // time, a new line and the message. Any I/O failure is rethrown as a plain Exception
            // whose message joins the original message and stack trace.
            string LogPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + ("/LogFile");
            string logFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + ("/LogFile/clsInterLogFile.txt");
            try
            {
                if (!Directory.Exists(LogPath))
                    Directory.CreateDirectory(LogPath);

                if (!File.Exists(logFile))
                {
                    using (StreamWriter wrtr = File.CreateText(logFile))
                    {
                        wrtr.WriteLine(File.GetLastWriteTime(logFile) + Environment.NewLine + logFile + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    File.AppendAllText(logFile, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }
        private void fnGetUsrIdPwd()
        {
            try
            {
                DataTable dtUtilSlot = objDb.wsGetRows("");
            }
            catch (Exception ex)
            {
            }
        }
    }
}
