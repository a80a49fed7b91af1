/*
 * Turns a channel-manager reservation message, given as XML text, into PMS bookings, amendments or
 * cancellations, and separately formats and sends failure mails. crProcessBooking loads the XML
 * into a DataSet. crValidateBooking checks that the elements needed for the mode in crResMode are
 * present. crCreateBooking then walks the parent-child *_Id keys from HotelReservation down
 * through room stays, guests, profiles, requests, comments and daily rates. For each RoomRate row
 * it fills a clsBookingCHMGR and creates or amends one booking on a connection opened through
 * objDb. Callers set crConString, crCompanyID, crResMode, strGdsCode and the language settings
 * before the call, and read crError, crData, crUId, crGdsSNo and crPostURL afterwards;
 * fnBuildFailureMail and SendMail build an HTML notice from the sm* properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Xml;
using CommonFunction;
using System.Text.RegularExpressions;

namespace ChannelManagerLib
{
    /// <summary>
    /// Instance state is reused across calls on the same object: the objDb connection wrapper,
    /// strMarkSeg, strBusiSrc, MailErrMessage and every property value. Anything left by one
    /// crProcessBooking call is still there when the next call on this object starts, unless that
    /// call overwrites it.
    /// </summary>
    public class clsInterRTR
    {
        /// <summary>
        /// Owns the database connection. crCreateBooking opens it once per HotelReservation before
        /// the room loop. It closes it with wsCloseConnection(true, false) after all room stays
        /// succeed, and with (false, true) on the failure paths. crProcessBooking also closes it
        /// when crCreateBooking returns false while the connection is still open.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();

        /// <summary>
        /// Passed by ref to every CommDa.RemoveSQLInjectionChar call in this class, so whatever
        /// those calls write to it is shared across all fields of a message and across calls on
        /// this instance.
        /// </summary>
        string MailErrMessage = "";
        int authenInd = 0;
        /// <summary>
        /// Mail helper used by SendMail for every isTLS value other than "2".
        /// </summary>
        WinMail.ClsMail objMail = new WinMail.ClsMail();

        /// <summary>
        /// Market code and source of business, read from the first RoomStay row and copied onto
        /// book1.crSegment and book1.crBusSource. Because they are fields, they keep any value from
        /// an earlier message on this instance when the current message leaves them unset.
        /// </summary>
        string strMarkSeg = "";
        string strBusiSrc = "";

        private string _crError;
        private string _crData;
        private string _crConString;
        private string _crUId;
        private string _crFdt;
        private string _crTdt;
        private string _crHotelCode;
        private string _crCompanyID;
        private string _crPropID;
        private string _crGDSCde;
        private string _crGdsCurrency;
        private string _crLogDt;
        private int _crGdsSNo;
        private string _crPostURL;
        private string _crResMode;
        private int _crGdsDataSNo;
        private string _strGdsCode;
        private string _smResSts;
        private string _smgstNm;
        private string _smChnlCRSNo;
        private string _smrmType;
        private string _smrtType;
        private string _smchkIn;
        private string _smchkOut;
        private string _smHotelNm;

        /// <summary>
        /// Error text for the caller. It can be a plain "Element Missing - &lt;name&gt;" from
        /// validation, raw exception text, or XML built by clsException.crError. crProcessBooking
        /// resets it to "" at the start of each call.
        /// </summary>
        public string crError
        {
            get
            {
                return _crError;
            }
            set
            {
                _crError = value;
            }
        }

        /// <summary>
        /// Result payload: the booking object's crResult after a create, amend or cancel, an XML
        /// error document from the account-date check, or the error text when validation fails.
        /// </summary>
        public string crData
        {
            get
            {
                return _crData;
            }
            set
            {
                _crData = value;
            }
        }

        /// <summary>
        /// Must be set before crProcessBooking. Only the empty string is rejected up front. It is
        /// passed on to every booking, GDS and log object this class creates.
        /// </summary>
        public string crConString
        {
            get
            {
                return _crConString;
            }
            set
            {
                _crConString = value;
            }
        }

        /// <summary>
        /// Output that is overwritten by each crGetGDSUserRmRt result, so after a multi-room
        /// message it holds the value for the last rate processed.
        /// </summary>
        public string crUId
        {
            get
            {
                return _crUId;
            }
            set
            {
                _crUId = value;
            }
        }

        public string crFdt
        {
            get
            {
                return _crFdt;
            }
            set
            {
                _crFdt = value;
            }
        }

        public string crTdt
        {
            get
            {
                return _crTdt;
            }
            set
            {
                _crTdt = value;
            }
        }

        public string crHotelCode
        {
            get
            {
                return _crHotelCode;
            }
            set
            {
                _crHotelCode = value;
            }
        }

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

        public string crPropID
        {
            get
            {
                return _crPropID;
            }
            set
            {
                _crPropID = value;
            }
        }

        public string crGDSCde
        {
            get
            {
                return _crGDSCde;
            }
            set
            {
                _crGDSCde = value;
            }
        }

        public string crGdsCurrency
        {
            get
            {
                return _crGdsCurrency;
            }
            set
            {
                _crGdsCurrency = value;
            }
        }

        /// <summary>
        /// Input passed unchanged to CreateGDSLog and UpdateGDSData, in both their plain and Trans
        /// forms, as the log date.
        /// </summary>
        public string crLogDt
        {
            get
            {
                return _crLogDt;
            }
            set
            {
                _crLogDt = value;
            }
        }

        /// <summary>
        /// Output of CreateGDSLog or CreateGDSLogTrans, fed straight back into the UpdateGDSData
        /// call for the same booking.
        /// </summary>
        public int crGdsSNo
        {
            get
            {
                return _crGdsSNo;
            }
            set
            {
                _crGdsSNo = value;
            }
        }

        /// <summary>
        /// Output of crSelectPostURL or crSelectPostURLTrans for the company, GDS code and hotel
        /// with the "RS" argument; it is also written into the GDS log row.
        /// </summary>
        public string crPostURL
        {
            get
            {
                return _crPostURL;
            }
            set
            {
                _crPostURL = value;
            }
        }


        /// <summary>
        /// Mode set by the caller. "C" takes the cancel path, "N" creates bookings, and any other
        /// value, such as "A", amends. crProcessBooking passes it to crCreateBooking as Mode, and
        /// crCreateBooking also reads it directly when choosing between create and amend.
        /// </summary>
        public string crResMode
        {
            get
            {
                return _crResMode;
            }
            set
            {
                _crResMode = value;
            }
        }

        /// <summary>
        /// Input passed as-is to UpdateGDSData and UpdateGDSDataTrans.
        /// </summary>
        public int crGdsDataSNo
        {
            get
            {
                return _crGdsDataSNo;
            }
            set
            {
                _crGdsDataSNo = value;
            }
        }

        /// <summary>
        /// GDS code passed to the user, tax-inclusion, multi-row-amend and OTA lookups, and to the
        /// cancel booking object. crGDSCde, by contrast, is filled from the booking object's
        /// crGdsCode.
        /// </summary>
        public string strGdsCode
        {
            get
            {
                return _strGdsCode;
            }
            set
            {
                _strGdsCode = value;
            }
        }

        /// <summary>
        /// Only compared with "" in fnBuildFailureMail. An empty value adds the row saying the
        /// booking will be processed later; a null value does not add it.
        /// </summary>
        public string smResSts
        {
            get
            {
                return _smResSts;
            }
            set
            {
                _smResSts = value;
            }
        }

        /// <summary>
        /// This and the other sm* values fill the reservation-details rows of the failure mail,
        /// each HTML-encoded before insertion.
        /// </summary>
        public string smgstNm
        {
            get
            {
                return _smgstNm;
            }
            set
            {
                _smgstNm = value;
            }
        }

        public string smChnlCRSNo
        {
            get
            {
                return _smChnlCRSNo;
            }
            set
            {
                _smChnlCRSNo = value;
            }
        }

        public string smrmType
        {
            get
            {
                return _smrmType;
            }
            set
            {
                _smrmType = value;
            }
        }

        public string smrtType
        {
            get
            {
                return _smrtType;
            }
            set
            {
                _smrtType = value;
            }
        }

        public string smchkIn
        {
            get
            {
                return _smchkIn;
            }
            set
            {
                _smchkIn = value;
            }
        }

        public string smchkOut
        {
            get
            {
                return _smchkOut;
            }
            set
            {
                _smchkOut = value;
            }
        }

        public string smHotelNm
        {
            get
            {
                return _smHotelNm;
            }
            set
            {
                _smHotelNm = value;
            }
        }
        /// <summary>
        /// Must be non-null whenever bookings are created, because it is trimmed before each
        /// comparison. Only "1" turns on name translation for the guest and the booker.
        /// </summary>
        public string isLangconvert
        {
            get
            {
                return _isLangconvert;
            }
            set
            {
                _isLangconvert = value;
            }

        }
            

        /// <summary>
        /// Copied to LangTrans.DetectLangKey before each translation call.
        /// </summary>
        public string detectLangKey
        {
            get
            {
                return _detectLangKey;
            }
            set
            {
                _detectLangKey = value;
            }

        }

        /// <summary>
        /// Passed as the first argument of LangTrans.fnLangTrans.
        /// </summary>
        public string rosettApiKey
        {
            get
            {
                return _rosettApiKey;
            }
            set
            {
                _rosettApiKey = value;
            }

        }

        /// <summary>
        /// Target language for fnLangTrans. An empty value skips guest-name translation, but the
        /// booker path still calls the translator with it.
        /// </summary>
        public string othLang
        {
            get
            {
                return _othLang;
            }
            set
            {
                _othLang = value;
            }

        }
        private string _isLangconvert;
        private string _detectLangKey;
        private string _rosettApiKey;
        private string _othLang;

        /// <summary>
        /// Returns false only when the connection string is empty, crCreateBooking fails, or an
        /// exception escapes. A message that fails validation returns true with crData holding the
        /// error, so callers must check crError or crData as well as the result.
        /// </summary>
        public bool crProcessBooking(string cData)
        {
            clsException objError;
            DataSet cDs;
            String cMode;
            DataSet ChmgrExt;
            System.IO.StringReader sr;
            String errShortText;

            try
            {
                objError = new clsException();

                // Only the empty string is caught here; a null connection string passes this check
                // and fails later.
                if (crConString == "")
                {
                    crError = "Connection property Missing";
                    return false;
                }

                // Cleared so that error or result text from an earlier call on this instance is
                // not returned again.
                crError = "";
                crData = "";
                // ReadXml infers one DataTable per element and links parent and child rows through
                // generated <Element>_Id columns. All the Select filters in crCreateBooking rely
                // on those generated key columns.
                sr = new System.IO.StringReader(cData);
                cDs = new DataSet();
                cDs.ReadXml(sr);

                // Validation runs first so crCreateBooking can assume the required tables exist.
                // crCreateBooking still checks each lookup, because a table can exist without any
                // rows for a given parent.
                if (crValidateBooking(cDs) == true)
                {
                    cMode = crResMode;

                    if (crCreateBooking(cDs, cMode) == false)
                    {
                        // Several false returns inside crCreateBooking leave the connection open,
                        // and closing it here with the failure flags covers all of them.
                        if (objDb.wsCon.State == ConnectionState.Open) objDb.wsCloseConnection(false, true);
                        return false;
                    }

                    return true;
                }

                // Reached only when validation failed; crError already names the first missing
                // element.
                try
                {
                    ChmgrExt = new DataSet();
                    System.IO.StringReader esr = new System.IO.StringReader(crData);
                    cDs.ReadXml(sr);

                    foreach (DataTable dt in cDs.Tables)
                    {
                        if (dt.TableName.Trim().Equals("Error"))
                        {
                            errShortText = dt.Rows[0]["ShortText"].ToString().Trim();
                        }
                    }
                }
                catch (Exception e)
                {
                    // If reading the error details throws, crError is wrapped into XML under the
                    // "ErrorM" name before it is copied to crData.
                    XmlDocument ex = objError.crError("ErrorM", crError, "", "test");
                    crError = ex.InnerXml.ToString();

                    try
                    {
                        // Logging failures are swallowed so that they never replace the error
                        // being reported; the same pattern recurs wherever ClsDataBaseLog is used
                        // below.
                        ClsDataBaseLog DbLog = new ClsDataBaseLog();
                        DbLog.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                    }
                    catch (Exception ex1) { }

                }

                // Validation failure still returns true, and crData carries the error text, plain
                // or XML, back to the caller.
                crData = crError;
                return true;
            }
            catch (Exception Ex)
            {
                var clsGdsInt = new clsGDSInterRTR();
                clsGdsInt.crConString = crConString;

                // Exceptions whose text mentions a file being in use are reported only as
                // "Reservation Error". All others put the full Exception.ToString(), including the
                // stack trace, into crError.
                if (Ex.ToString().Contains("The process cannot access the file"))
                    crError = "Reservation Error";
                else
                    crError = Ex.ToString();
                try
                {
                    ClsDataBaseLog DbLog = new ClsDataBaseLog();
                    DbLog.fnCreateLogtoDB(Ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception exl) { }
                return false;
            }
        }

        /// <summary>
        /// Checks element presence only, in a fixed order, and stops at the first missing one with
        /// crError set to "Element Missing - &lt;name&gt;". POS and Source are required in every
        /// mode. "C" additionally needs only HotelReservation, while every other mode needs the
        /// full chain down to ResGlobalInfo. Example: a new-booking message that has every element
        /// up to GuestCounts but no GuestCount fails with "Element Missing - GuestCount".
        /// </summary>
        private bool crValidateBooking(DataSet cDs)
        {
            if (clsUtil.wsFindTable(cDs, "POS") == false)
            {
                crError = "Element Missing - POS";
                return false;
            }

            else if (clsUtil.wsFindTable(cDs, "Source") == false)
            {
                crError = "Element Missing - Source";
                return false;
            }

            else if (crResMode == "C")
            {
                if (clsUtil.wsFindTable(cDs, "HotelReservation") == false)
                {
                    crError = "Element Missing - HotelReservation";
                    return false;
                }
                return true;
            }

            else
            {
                // Both branches require HotelReservation, after which every non-cancel mode shares
                // the same list of checks below.
                if (crResMode == "A")
                {
                    if (clsUtil.wsFindTable(cDs, "HotelReservation") == false)
                    {
                        crError = "Element Missing - HotelReservation";
                        return false;
                    }
                }
                else
                {
                    if (clsUtil.wsFindTable(cDs, "HotelReservation") == false)
                    {
                        crError = "Element Missing - HotelReservation";
                        return false;
                    }
                }

                if (clsUtil.wsFindTable(cDs, "UniqueID") == false)
                {
                    crError = "Element Missing - UniqueID";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "RoomStays") == false)
                {
                    crError = "Element Missing - RoomStays";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "RoomStay") == false)
                {
                    crError = "Element Missing - RoomStay";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "RoomRates") == false)
                {
                    crError = "Element Missing - RoomRates";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "RoomRate") == false)
                {
                    crError = "Element Missing - RoomRate";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "Rates") == false)
                {
                    crError = "Element Missing - Rates";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "Rate") == false)
                {
                    crError = "Element Missing - Rate";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "Base") == false)
                {
                    crError = "Element Missing - Base";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "GuestCounts") == false)
                {
                    crError = "Element Missing - GuestCounts";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "GuestCount") == false)
                {
                    crError = "Element Missing - GuestCount";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "TimeSpan") == false)
                {
                    crError = "Element Missing - TimeSpan";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "Total") == false)
                {
                    crError = "Element Missing - Total";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "BasicPropertyInfo") == false)
                {
                    crError = "Element Missing - BasicPropertyInfo";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "ResGuestRPHs") == false)
                {
                    crError = "Element Missing - ResGuestRPHs";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "ResGuestRPH") == false)
                {
                    crError = "Element Missing - ResGuestRPH";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "ResGuests") == false)
                {
                    crError = "Element Missing - ResGuests";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "ResGuest") == false)
                {
                    crError = "Element Missing - ResGuest";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "Profiles") == false)
                {
                    crError = "Element Missing - Profiles";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "ProfileInfo") == false)
                {
                    crError = "Element Missing - ProfileInfo";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "Profile") == false)
                {
                    crError = "Element Missing - Profile";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "Customer") == false)
                {
                    crError = "Element Missing - Customer";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "PersonName") == false)
                {
                    crError = "Element Missing - PersonName";
                    return false;
                }

                else if (clsUtil.wsFindTable(cDs, "ResGlobalInfo") == false)
                {
                    crError = "Element Missing - ResGlobalInfo";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Maps a request root element name to a mode letter: OTA_HotelResNotifRQ to "N",
        /// OTA_HotelResModifyNotifRQ to "A", OTA_CancelRQ to "C", and anything else to "". These
        /// are the same letters that crResMode is compared against.
        /// </summary>
        private string crFindMode(String crTblName)
        {
            String iMode = String.Empty;


            switch (crTblName)
            {
                case "OTA_HotelResNotifRQ":

                    iMode = "N";
                    break;

                case "OTA_HotelResModifyNotifRQ":
                    iMode = "A";
                    break;

                case "OTA_CancelRQ":
                    iMode = "C";
                    break;

                default:
                    iMode = "";
                    break;
            }
            return iMode;
        }

        /// <summary>
        /// Processes each HotelReservation row in turn. For Mode "C" it cancels through
        /// clsBookingRTR and returns after the first reservation. Otherwise it opens one connection
        /// per reservation and, for each RoomStay and each of its RoomRate rows, gathers guest
        /// counts, dates, profiles, requests, comments and daily tariffs, then creates or amends
        /// one booking. It returns false at the first missing row or failed booking, and true when
        /// every reservation succeeds.
        /// </summary>
        private bool crCreateBooking(DataSet cDs, String Mode)
        {

            XmlDocument cError = new XmlDocument();
            clsException ErrException = new clsException();
            clsCommonData CommDa = new clsCommonData();
            string strGuestPrefLang = null;
            string webToken = null;
            string webSrc = null;
            string goxRef = null;
            string strTimeSpan = null;
            DateTime dtCreateDttm;
            string crsId = null;
            string pmsId = null;
            string idType = null;
            string ihRateNm = null;
            string resLang = "";
            decimal bkDtTrfAmt = 0;
            double bkDtVat = 0;
            DateTime[] effeDateArr, expDateArr;
            int roomNo = 0;
            int[] aduts;
            decimal[] trfAmts = null;
            string currency = null;
            string ageCode = null;
            byte adutsIds = 0;
            byte childIds = 0;
            byte infantIds = 0;
            DateTime adArr, adDept;
            string amArr = string.Empty;
            string amDept = string.Empty;
            string brInst = null;
            string webRefPms = null;
            string webRefCrs = null;
            string brPkgDesc = null;
            string portRef = string.Empty;
            string voucherId = "";
            string guestSpReq = null;
            string Telephone = null;
            string profType = null;
            // Five profile slots: index 0 is the guest (profile type "1"), 1 the company ("3"), 2
            // the travel agent ("4"), 3 the booker ("5") and 4 the group ("6"). Each slot later
            // feeds its own struct or the guest record.
            String[] gstNmAr = new string[5];
            String[] emAddArr = new string[5];
            String[] ntTitleArr = new string[5];
            String[] trCodeArr = new string[5];
            String[] teleresAddArr = new string[5];
            String[] faxAddArr = new string[5];
            String[] genderArr = new string[5];
            String[] add1AddArr = new string[5];
            String[] cityAddArr = new string[5];
            String[] zipAddArr = new string[5];
            String[] stateAddArr = new string[5];
            String[] cntryAddArr = new string[5];
            String[] crdHldNmArr = new string[5];
            String[] crdNoArr = new string[5];
            String[] crdTypArr = new string[5];
            String[] crdExpArr = new string[5];
            String[] cuCodeArr = new string[5];
            String[] addrIdArr = new string[5];
            String[] lsNmAr = new string[5];

            String strResHNotes = null;
            String strResHSpl = null;

            DateTime dtArrFinal, dtDeptFinal;
            string chkInDt = "", chkOutDt = "";

            int cAddress_Id = 0;
            int mbrDiscount = 0, mbrDtlNo = 0, brPkgDetailNo = 0;

            DataRow myDataRow;
            DataTable dtComments;

            string chmgrMode = "", chmgrResId = "";

            // Room reservation ids of every RoomStay in the message, gathered only in mode "A" and
            // passed to each booking as crLstChmgrIds.
            List<string> gfsList = new List<string>();
            // Arrival, departure and room type of every RoomStay, built once when a reservation
            // has more than one room stay. It is used to count rooms that share the same stay and
            // to detect when consecutive rooms differ.
            DataTable rooms = new DataTable();
            rooms.Columns.Add("ArrivalDt");
            rooms.Columns.Add("DepartDt");
            rooms.Columns.Add("RoomTyId");
            string ArrivalDt = string.Empty;
            string DepartDt = string.Empty;
            string RoomTyId = string.Empty;
            bool amendInd = false;
            long gfsId = 0;
            DataTable myTable;

            // With an empty HotelReservation table the loop never runs and the method returns
            // true.
            myTable = cDs.Tables["HotelReservation"];
            if (myTable == null) return false;

            foreach (DataRow myDataRow1 in myTable.Rows)
            {
                int HotelReservation_Id = 0, i = 0, j, p = 0;
                DataTable myTable1, myTable2;
                DataRow[] myRows, myRows1, myRowsT;
                myRows = null;
                myRows1 = null;
                myRowsT = null;
                try
                {
                    // Convert.ToInt16 throws for ids above 32767, which lands in the catch at the
                    // end and fails the reservation; the same holds for every other *_Id
                    // conversion below.
                    HotelReservation_Id = Convert.ToInt16(myDataRow1["HotelReservation_Id"]);

                    // Only new bookings require CreateDateTime; a missing or unparsable value
                    // throws into the outer catch.
                    if (Mode == "N")
                        dtCreateDttm = Convert.ToDateTime(myDataRow1["CreateDateTime"]);

                    //get the POS 
                    myTable = cDs.Tables["POS"];
                    if (myTable == null)
                        return false;

                    i = HotelReservation_Id;

                    //get Source_Id of the POS
                    myTable = cDs.Tables["Source"];
                    if (myTable == null)
                        return false;

                    // The Source row is looked up with POS_Id equal to the HotelReservation id, so
                    // the two id sequences must line up. When no such row exists the method
                    // returns false with crError left as it was.
                    myRows = myTable.Select("POS_Id = " + i);
                    if (myRows.Length == 0)
                        return false;
                    p = Convert.ToInt16(myRows[0]["Source_Id"]);


                    //get company name
                    myTable = cDs.Tables["CompanyName"];
                    if (myTable != null)
                    {
                        // The first CompanyName text becomes both resLang, which is passed on as
                        // the web source code, and strGuestPrefLang, which is used as the OTA
                        // short name and as the company name.
                        resLang = myTable.Rows[0]["CompanyName_Text"].ToString().Trim();
                        resLang = CommDa.RemoveSQLInjectionChar(resLang, ref MailErrMessage);
                        strGuestPrefLang = resLang;

                    }
                    // Cancel path: it gathers only ids, the first guest name and the stay dates,
                    // logs the request, cancels, and returns without touching the room tables.
                    if (Mode == "C")
                    {
                        myTable = cDs.Tables["UniqueID"];
                        if (myTable == null)
                            return false;

                        // Scans every UniqueID row. The last one with Type "14" supplies crsId; if
                        // no row has that type, crsId stays null.
                        foreach (DataRow idRow in myTable.Rows)
                        {
                            idType = idRow["Type"].ToString();

                            if (idType == "14")
                            {
                                crsId = idRow["ID"].ToString();
                                crsId = CommDa.RemoveSQLInjectionChar(crsId, ref MailErrMessage);
                            }

                        }

                        myTable = cDs.Tables["RequestorID"];
                        if (myTable != null)
                        {
                            // The ID of the last RequestorID row replaces the CompanyName value in
                            // resLang. If the table has no rows, resLang keeps the CompanyName
                            // value.
                            foreach (DataRow reqRow in myTable.Rows)
                            {
                                resLang = reqRow["ID"].ToString();
                                resLang = resLang.Replace("'", "");
                            }
                            if (!resLang.Equals(""))
                                resLang = CommDa.RemoveSQLInjectionChar(resLang, ref MailErrMessage);
                        }

                        myTable = cDs.Tables["PersonName"];
                        if (myTable != null)
                        {

                            // The cancel path uses the first PersonName row in the whole message
                            // and caps the given name at 30 characters.
                            gstNmAr[0] = myTable.Rows[0]["GivenName"].ToString();
                            gstNmAr[0] = CommDa.RemoveSQLInjectionChar(gstNmAr[0], ref MailErrMessage);
                            if (gstNmAr[0].Length > 30)
                                gstNmAr[0] = gstNmAr[0].Substring(0, 30);

                            try
                            {
                                // A missing SurName column throws here, and the catch leaves an
                                // empty surname.
                                if (!string.IsNullOrEmpty(myTable.Rows[0]["SurName"].ToString()))
                                {
                                    lsNmAr[0] = myTable.Rows[0]["SurName"].ToString();
                                    lsNmAr[0] = CommDa.RemoveSQLInjectionChar(lsNmAr[0], ref MailErrMessage);
                                }
                                else
                                    lsNmAr[0] = "";
                            }
                            catch (Exception ex)
                            {
                                lsNmAr[0] = "";
                            }
                        }

                        try
                        {

                            // A Start or End value of the form date'T'time splits into a date part
                            // for adArr/adDept and a time part for amArr/amDept, and
                            // chkInDt/chkOutDt keep both parts joined by a space. Without a 'T',
                            // the whole value is parsed and the time defaults to "12:00". Any
                            // failure, including a missing ReservationTimeSpan table, is ignored
                            // and the check-in and check-out strings stay empty.
                            myTable = cDs.Tables["ReservationTimeSpan"];


                            String[] dateArr = myTable.Rows[0]["Start"].ToString().Trim().Split('T');
                            if (dateArr.Length > 1)
                            {
                                adArr = Convert.ToDateTime(dateArr[0]);
                                amArr = dateArr[1];
                                chkInDt = dateArr[0] + " " + dateArr[1];
                            }
                            else
                            {
                                adArr = Convert.ToDateTime(myTable.Rows[0]["Start"]);
                                chkInDt = myTable.Rows[0]["Start"].ToString().Trim();
                                amArr = "12:00";
                            }


                            String[] dateArrd = myTable.Rows[0]["End"].ToString().Trim().Split('T');
                            if (dateArrd.Length > 1)
                            {
                                adDept = Convert.ToDateTime(dateArrd[0]);
                                amDept = dateArrd[1];
                                chkOutDt = dateArrd[0] + " " + dateArrd[1];
                            }
                            else
                            {
                                adDept = Convert.ToDateTime(myTable.Rows[0]["End"]);
                                chkOutDt = myTable.Rows[0]["End"].ToString().Trim();
                                amDept = "12:00";
                            }


                        }
                        catch
                        {
                        }
                        strResHNotes = "";
                        strResHSpl = "";
                        ihRateNm = "";

                        // The cancel booking object is built with crStatus 9, the reservation id
                        // taken from UniqueID, and resLang as the web source code.
                        clsBookingRTR book3 = new clsBookingRTR() { crCompanyID = crCompanyID, criHResId = crsId, crStatus = 9, crWebSourceCode = resLang, crWebToken = webToken, crTimeSpan = strTimeSpan, crRMode = crResMode };

                        book3.crConString = crConString;
                        book3.crGdsCode = strGdsCode;
                        book3.crCompanyID = crCompanyID;
                        try
                        {
                            // Hotel code from the first BasicPropertyInfo row; if reading it
                            // fails, pmsId stays null and is passed on as null.
                            myTable = cDs.Tables["BasicPropertyInfo"];
                            pmsId = myTable.Rows[0]["HotelCode"].ToString().Trim();
                            pmsId = CommDa.RemoveSQLInjectionChar(pmsId, ref MailErrMessage);
                        }
                        catch (Exception exl)
                        {

                        }
                        // strResHNotes and strResHSpl were just set to "", so this lookup runs
                        // without a room type or rate plan.
                        crUId = book3.crGetGDSUserRmRt(resLang, pmsId, strResHNotes, strResHSpl, crsId, strGdsCode);
                        // Sets the static IsDBool from the first letter of the current thread
                        // culture's short date pattern. A pattern starting with M, as in
                        // "M/d/yyyy", gives false; one starting with D gives true; any other first
                        // letter leaves the previous value.
                        string sDateFrmt = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                        //DB Date Format
                        if (sDateFrmt.Substring(0, 1).ToString().ToUpper() == "M")
                            IsDBool = false;
                        else if (sDateFrmt.Substring(0, 1).ToString().ToUpper() == "D")
                            IsDBool = true;

                        clsGDSInterCHMGR GdsInt3 = new clsGDSInterCHMGR();
                        GdsInt3.crConString = crConString;

                        crPropID = book3.crPropertyID;
                        crGDSCde = book3.crGdsCode;
                        // crPropertyID is copied to crPropID first and only then defaulted to "",
                        // so the Trim call below cannot throw.
                        if (book3.crPropertyID == null)
                            book3.crPropertyID = "";

                        // Post URL, log row and data update use the calls that take no connection
                        // argument, unlike the per-room path, which passes conn.
                        crPostURL = GdsInt3.crSelectPostURL(crCompanyID, book3.crGdsCode, book3.crPropertyID.Trim(), "RS");

                        // The log row records the first guest's given name and surname and the
                        // check-in and check-out strings built above.
                        crGdsSNo = GdsInt3.CreateGDSLog(crCompanyID.Trim(), book3.crGdsCode, pmsId, crLogDt, "RS", crPostURL, book3.crWebToken, book3.crRoomType, book3.crRateCode, crsId, gstNmAr[0], lsNmAr[0], chkInDt, chkOutDt);

                        GdsInt3.UpdateGDSData(crCompanyID.Trim(), book3.crGdsCode, pmsId, crLogDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, crsId, 0);

                        bool cnlBkg = false;

                        cnlBkg = book3.crCancelBooking(book3.crWebToken, pmsId);

                        crData = book3.crResult;

                        // A failed cancel returns false only when crResult is empty. When crResult
                        // has any text, the method returns true and that text goes back through
                        // crData.
                        if (cnlBkg == false)
                        {
                            if (crData == "")
                                return false;
                        }

                        else
                        {
                        }
                        return true;

                    }

                    myTable = cDs.Tables["HotelReservation"];

                    try
                    {

                        // MarketCode and SourceOfBusiness are read only when RoomStay has more
                        // than two columns. A missing column throws, and the catch keeps whatever
                        // strMarkSeg and strBusiSrc already held.
                        DataTable markBus = new DataTable();
                        markBus = cDs.Tables["RoomStay"];
                        if (markBus.Columns.Count > 2)
                        {
                            if (markBus.Rows[0]["MarketCode"] != null)
                                strMarkSeg = markBus.Rows[0]["MarketCode"].ToString().Trim();
                            if (markBus.Rows[0]["SourceOfBusiness"] != null)
                                strBusiSrc = markBus.Rows[0]["SourceOfBusiness"].ToString().Trim();
                            if (!strMarkSeg.Equals(""))
                                strMarkSeg = CommDa.RemoveSQLInjectionChar(strMarkSeg, ref MailErrMessage);
                            if (!strBusiSrc.Equals(""))
                                strBusiSrc = CommDa.RemoveSQLInjectionChar(strBusiSrc, ref MailErrMessage);

                        }
                    }
                    catch (Exception exTC) { }

                    foreach (DataRow myDataRow2 in myTable.Select("HotelReservation_Id = " + HotelReservation_Id))
                    {

                        int globalResId = 0, HotelResGlobalInfoId = 0, HotelResTPAExtension_Id = 0;
                        int el = 0, s = 0, v = 0;
                        DataTable myTable3, myTable4;
                        DataRow[] myRowsH, myRows3, myRowsR, myRows2, myRows4;

                        globalResId = HotelReservation_Id;
                        HotelResTPAExtension_Id = 0;
                        myRowsH = null;
                        myRows2 = null;
                        myRows3 = null;
                        myRows4 = null;
                        myTable3 = null;
                        myTable4 = null;

                        HotelReservation_Id = Convert.ToInt16(myDataRow1["HotelReservation_Id"]);


                        myTable4 = cDs.Tables["UniqueID"];
                        if (myTable4 == null)
                            return false;

                        // The first UniqueID of this reservation gives crsId; with none, indexing
                        // [0] throws into the outer catch.
                        crsId = myTable4.Select("HotelReservation_Id = " + HotelReservation_Id)[0]["ID"].ToString();
                        crsId = CommDa.RemoveSQLInjectionChar(crsId, ref MailErrMessage);

                        myTable4 = cDs.Tables["ResGlobalInfo"];
                        if (myTable4 == null)
                            return false;

                        myRowsH = myTable4.Select("HotelReservation_Id = " + globalResId);
                        if (myRowsH.Length == 0)
                            return false;
                        // ResGlobalInfo_Id links the Total rows and the reservation-level Comments
                        // rows read later.
                        HotelResGlobalInfoId = Convert.ToInt16(myRowsH[0]["ResGlobalInfo_Id"]);            //get HotelResGlobalInfo_Id


                        myTable = cDs.Tables["RoomStays"];
                        if (myTable == null)
                            return false;

                        myRows = myTable.Select("HotelReservation_Id = " + HotelReservation_Id);
                        if (myRows.Length == 0)
                        {
                            crError = "Element Missing - RoomStays";
                            return false;
                        }

                        // RoomStays_Id ties this reservation to its RoomStay rows, which drive the
                        // room loop below.
                        Int16 RoomStaysId = Convert.ToInt16(myRows[0]["RoomStays_Id"]);      //get RoomStays_Id of the RoomStays




                        myTable1 = cDs.Tables["RoomStay"];
                        if (myTable1 == null)
                            return false;

                        myRows = myTable1.Select("RoomStays_Id = " + RoomStaysId);
                        if (myRows.Length == 0)
                        {
                            crError = "Element Missing - RoomStay";
                            return false;
                        }

                        if (Mode == "A")
                        {
                            try
                            {
                                // Collects from every RoomStay row in the table, not only this
                                // reservation's. A missing roomreservation_id column throws, and
                                // the catch keeps the ids gathered so far.
                                for (int intRms = 0; intRms < myTable1.Rows.Count; intRms++)
                                {
                                    if (myTable1.Rows[intRms]["roomreservation_id"] != null)
                                        gfsList.Add(myTable1.Rows[intRms]["roomreservation_id"].ToString().Trim());
                                }
                            }
                            catch (Exception exL)
                            {

                            }
                        }

                        String resStatusNew = "1";//1.Reserved

                        // False only while the first room stay of this reservation is booked. It
                        // is set to true after each room and passed to every booking call.
                        bool flgInsert = false;
                        // One connection per HotelReservation, shared by every booking call for
                        // its room stays. It is closed after the loop with (true, false), or on a
                        // failure with (false, true).
                        SqlCommand conn = objDb.wsOpenConnection(crConString, true);

                        for (j = 0; j < myRows.Length; j++)
                        {
                            // rStalen1 keeps the number of room stays in this RoomStays.
                            // rmStayLen1 starts equal to it and may be narrowed below to the
                            // number of rooms sharing the same dates and room type.
                            int rStalen1 = myRows.Length;
                            int rmStayLen1 = myRows.Length;

                            int RoomStay_Id = Convert.ToInt16(myRows[j]["RoomStay_Id"]);

                            try
                            {
                                chmgrResId = ""; chmgrMode = "";
                                // A missing column makes the indexer throw rather than return
                                // null. The catch then leaves both values empty, or leaves the id
                                // set with the status empty when only roomstaystatus is missing.
                                if (myRows[j]["roomreservation_id"] != null)
                                    chmgrResId = myRows[j]["roomreservation_id"].ToString().Trim();
                                if (myRows[j]["roomstaystatus"] != null)
                                    chmgrMode = myRows[j]["roomstaystatus"].ToString().Trim();
                                if (!chmgrResId.Equals(""))
                                    chmgrResId = CommDa.RemoveSQLInjectionChar(chmgrResId, ref MailErrMessage);
                            }
                            catch (Exception exM)
                            {

                            }

                            myTable = cDs.Tables["GuestCounts"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("RoomStay_Id = " + RoomStay_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - GuestCounts";
                                return false;
                            }
                            int GuestCnts_Id = Convert.ToInt16(myRows4[0]["GuestCounts_Id"]);	//get GuestCnts_Id

                            myTable = cDs.Tables["GuestCount"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("GuestCounts_Id = " + GuestCnts_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - GuestCount";
                                return false;
                            }

                            // Reset for each room so counts never carry over from the previous
                            // room. An age code that appears twice keeps its last count, and a
                            // count above 255 makes Convert.ToByte throw, which leaves that count
                            // at its prior value.
                            adutsIds = 0; childIds = 0; infantIds = 0;
                            for (v = 0; v < myRows4.Length; v++)
                            {

                                try
                                {

                                    ageCode = myRows4[v]["AgeQualifyingCode"].ToString();
                                    if (ageCode == "10")
                                        adutsIds = Convert.ToByte(myRows4[v]["Count"]);		//get adults count
                                    if (ageCode == "8")
                                        childIds = Convert.ToByte(myRows4[v]["Count"]);      //get no.of children                       
                                    if (ageCode == "7")
                                        infantIds = Convert.ToByte(myRows4[v]["Count"]);      //get no.of infants               
                                }
                                catch (Exception e)
                                {

                                }
                            }
                            myTable = cDs.Tables["TimeSpan"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("RoomStay_Id = " + RoomStay_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - TimeSpan";
                                return false;
                            }



                            // Uses the same date'T'time split as the cancel path, but here chkInDt
                            // and chkOutDt keep only the date part. A value that does not parse
                            // throws into the outer catch.
                            String[] dateArr = myRows4[0]["Start"].ToString().Trim().Split('T');
                            if (dateArr.Length > 1)
                            {
                                adArr = Convert.ToDateTime(dateArr[0]);
                                amArr = dateArr[1];
                                chkInDt = dateArr[0];
                            }
                            else
                            {
                                adArr = Convert.ToDateTime(myRows4[0]["Start"]);
                                chkInDt = myRows4[0]["Start"].ToString();
                                amArr = "12:00";
                            }

                            String[] dateArrd = myRows4[0]["End"].ToString().Trim().Split('T');
                            if (dateArrd.Length > 1)
                            {
                                adDept = Convert.ToDateTime(dateArrd[0]);
                                chkOutDt = dateArrd[0];
                                amDept = dateArrd[1];

                            }
                            else
                            {
                                adDept = Convert.ToDateTime(myRows4[0]["End"]);
                                chkOutDt = myRows4[0]["End"].ToString();
                                amDept = "12:00";
                            }



                            myTable = cDs.Tables["BasicPropertyInfo"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("RoomStay_Id = " + RoomStay_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - BasicPropertyInfo";
                                return false;
                            }
                            // Hotel code for this room stay, taken as-is without the cleaning call
                            // that most other fields get.
                            pmsId = myRows4[0]["HotelCode"].ToString();

                            myTable = cDs.Tables["ResGuests"];
                            if (myTable == null)
                                return false;

                            // Guests are found through the reservation id, so every room stay of a
                            // reservation draws from the same ResGuest list.
                            myRows4 = myTable.Select("HotelReservation_Id = " + globalResId);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - ResGuests";
                                return false;
                            }

                            int ResGuests_Id = Convert.ToInt16(myRows4[0]["ResGuests_Id"]);

                            myTable = cDs.Tables["ResGuest"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("ResGuests_ID = " + ResGuests_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - ResGuest";
                                return false;
                            }
                            int ResGuest_Id = Convert.ToInt16(myRows4[j < myRows4.Length ? j : 0]["ResGuest_Id"]);   // the room's own guest of this reservation, else its first

                            myTable = cDs.Tables["Profiles"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("ResGuest_Id = " + ResGuest_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - Profiles";
                                return false;
                            }
                            // Profiles_Id leads to ProfileInfo, Profile, Customer and, from there,
                            // the name, phone, address and payment rows.
                            int Profiles_Id = Convert.ToInt16(myRows4[0]["Profiles_Id"]);


                            myTable = cDs.Tables["ProfileInfo"];
                            myTable1 = cDs.Tables["ProfileInfo"];
                            if (myTable == null)
                                return false;
                            myRows4 = myTable.Select("Profiles_Id = " + Profiles_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - ProfileInfo";
                                return false;
                            }
                            myTable2 = cDs.Tables["UniqueID"];
                            foreach (String[] prfArr in new[] { gstNmAr, lsNmAr, ntTitleArr, genderArr, emAddArr, teleresAddArr, faxAddArr, addrIdArr, add1AddArr, cityAddArr, zipAddArr, stateAddArr, cntryAddArr, trCodeArr, crdHldNmArr, crdNoArr, crdTypArr, crdExpArr, cuCodeArr })
                                Array.Clear(prfArr, 0, prfArr.Length);      // each room keeps only what its own profile gives, not an earlier room's

                            for (cAddress_Id = 0; cAddress_Id < myTable1.Rows.Count; cAddress_Id++)
                            {
                                int Profileinfo_Id = Convert.ToInt16(myTable1.Select("Profiles_Id = " + Profiles_Id)[0]["ProfileInfo_Id"]);

                                myTable = cDs.Tables["Profile"];
                                if (myTable == null)
                                    return false;

                                // When no Profile row hangs off this ProfileInfo, the row with
                                // ProfileInfo_Id 0 is used instead. If that is missing too, [0]
                                // throws into the outer catch.
                                myRows4 = myTable.Select("ProfileInfo_Id = " + Profileinfo_Id);
                                if (myRows4.Length == 0)
                                {
                                    Profileinfo_Id = 0;
                                    myRows4 = myTable.Select("ProfileInfo_Id = " + Profileinfo_Id);
                                }

                                int Profile_Id = Convert.ToInt16(myRows4[0]["Profile_Id"]);

                                profType = myRows4[0]["ProfileType"].ToString();
                                profType = CommDa.RemoveSQLInjectionChar(profType, ref MailErrMessage);

                                // The guest profile fills slot 0 of every array, which becomes the
                                // guest record and the name written to the GDS log.
                                if (profType == "1")
                                {
                                    myTable = cDs.Tables["Customer"];
                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Profile_Id = " + Profile_Id);
                                    // A guest profile without a Customer row, or without a
                                    // PersonName row below, ends the whole reservation with false
                                    // and leaves crError unchanged.
                                    if (myRows4.Length == 0)
                                        return false;
                                    int Customer_Id = Convert.ToInt16(myRows4[0]["Customer_Id"]);

                                    try
                                    {
                                        emAddArr[0] = myRows4[0]["Email"].ToString();
                                        emAddArr[0] = CommDa.RemoveSQLInjectionChar(emAddArr[0], ref MailErrMessage);
                                    }
                                    catch (Exception e)
                                    {
                                    }

                                    myTable = cDs.Tables["PersonName"];
                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Customer_Id = " + Customer_Id);
                                    if (myRows4.Length == 0)
                                        return false;

                                    gstNmAr[0] = myRows4[0]["GivenName"].ToString();

                                    // Inside the room loop, names lose apostrophes through Replace
                                    // rather than RemoveSQLInjectionChar, and only the guest's
                                    // given name is capped at 30 characters.
                                    gstNmAr[0] = gstNmAr[0].Replace("'", "");
                                    if (gstNmAr[0].Length > 30)
                                        gstNmAr[0] = gstNmAr[0].Substring(0, 30);

                                    try
                                    {
                                        if (!string.IsNullOrEmpty(myRows4[0]["Surname"].ToString()))
                                        {
                                            lsNmAr[0] = myRows4[0]["Surname"].ToString();
                                            lsNmAr[0] = lsNmAr[0].Replace("'", "");
                                        }
                                        else
                                            lsNmAr[0] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        lsNmAr[0] = "";
                                    }

                                    try
                                    {
                                        myTable = cDs.Tables["Telephone"];

                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        for (v = 0; v < myRows4.Length; v++)
                                        {
                                            // If PhoneTechType cannot be read, the catch stores
                                            // the row's number as the residence phone.
                                            try
                                            {
                                                Telephone = myRows4[v]["PhoneTechType"].ToString();
                                                Telephone = Telephone.Replace("'", "");


                                            }
                                            catch (Exception e)
                                            {
                                                teleresAddArr[0] = myRows4[v]["PhoneNumber"].ToString();
                                                teleresAddArr[0] = CommDa.RemoveSQLInjectionChar(teleresAddArr[0], ref MailErrMessage);
                                            }

                                            try
                                            {
                                                // PhoneTechType "1" fills the residence-phone slot
                                                // and "3" the fax slot; other types are ignored, and
                                                // a later row of the same type overwrites an earlier
                                                // one.
                                                if (Telephone == "1")
                                                {
                                                    teleresAddArr[0] = myRows4[v]["PhoneNumber"].ToString();
                                                    teleresAddArr[0] = CommDa.RemoveSQLInjectionChar(teleresAddArr[0], ref MailErrMessage);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                teleresAddArr[0] = "";
                                            }

                                            try
                                            {
                                                if (Telephone == "3")
                                                {
                                                    faxAddArr[0] = myRows4[v]["PhoneNumber"].ToString();
                                                    faxAddArr[0] = CommDa.RemoveSQLInjectionChar(faxAddArr[0], ref MailErrMessage);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                            }
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        // Any failure reading the Telephone table, including its
                                        // absence, blanks the phone in all five slots, not just
                                        // the guest's.
                                        teleresAddArr[0] = "";
                                        teleresAddArr[1] = "";
                                        teleresAddArr[2] = "";
                                        teleresAddArr[3] = "";
                                        teleresAddArr[4] = "";
                                    }

                                    //add1
                                    try
                                    {
                                        myTable = cDs.Tables["Address"];
                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        // Address_Id is read only when the Address table has that
                                        // column; it is the key for the AddressLine and
                                        // CountryName lookups below.
                                        if (myTable.Columns.Contains("Address_Id"))
                                            addrIdArr[0] = myRows4[0]["Address_Id"].ToString();

                                        cityAddArr[0] = myRows4[0]["CityName"].ToString(); //CIty
                                        cityAddArr[0] = CommDa.RemoveSQLInjectionChar(cityAddArr[0], ref MailErrMessage);
                                        zipAddArr[0] = myRows4[0]["PostalCode"].ToString();  //zip
                                        zipAddArr[0] = CommDa.RemoveSQLInjectionChar(zipAddArr[0], ref MailErrMessage);
                                    }
                                    catch (Exception exr)
                                    {
                                    }

                                    try
                                    {
                                        // When Address has its own AddressLine column, that value
                                        // is used. Otherwise all AddressLine rows for that
                                        // Address_Id are joined, each followed by a space,
                                        // skipping any equal to "0". Example: lines A and B give
                                        // "A B " with a trailing space.
                                        if (myTable.Columns.Contains("AddressLine"))
                                        {
                                            add1AddArr[0] = myRows4[0]["AddressLine"].ToString();
                                            add1AddArr[0] = add1AddArr[0].Replace("'", "").Replace("&#39;", "");
                                            add1AddArr[0] = CommDa.RemoveSQLInjectionChar(add1AddArr[0], ref MailErrMessage);
                                        }
                                        else
                                        {
                                            myTable = cDs.Tables["AddressLine"];
                                            if (myTable != null)
                                            {
                                                add1AddArr[0] = "";
                                                myRowsR = myTable.Select("Address_Id=" + addrIdArr[0]);
                                                for (el = 0; el < myRowsR.Length; el++)
                                                {
                                                    if (myRowsR[el].ItemArray[0].ToString() != "0")
                                                        add1AddArr[0] += myRowsR[el].ItemArray[0].ToString().Trim() + " ";
                                                }

                                                if (add1AddArr[0] != null)
                                                    add1AddArr[0] = add1AddArr[0].Replace("'", "").Replace("&#39;", "");
                                                add1AddArr[0] = CommDa.RemoveSQLInjectionChar(add1AddArr[0], ref MailErrMessage);
                                            }
                                        }

                                    }
                                    catch (Exception exa)
                                    { }

                                    try
                                    {
                                        // Takes the first column of the matching CountryName row;
                                        // if that throws, it takes the second column instead.
                                        myTable = cDs.Tables["CountryName"];

                                        myRows4 = myTable.Select("Address_Id = " + addrIdArr[0]);
                                        try
                                        {
                                            cntryAddArr[0] = myRows4[0][0].ToString();
                                            cntryAddArr[0] = CommDa.RemoveSQLInjectionChar(cntryAddArr[0], ref MailErrMessage);
                                        }
                                        catch (Exception e)
                                        {
                                            cntryAddArr[0] = myRows4[0][1].ToString();
                                            cntryAddArr[0] = CommDa.RemoveSQLInjectionChar(cntryAddArr[0], ref MailErrMessage);
                                        }
                                    }
                                    catch (Exception ext)
                                    { }

                                    try
                                    {
                                        // Fallback used when both attempts above left the country
                                        // unset: it reads CountryName_Text by column name.
                                        if (cntryAddArr[0] == null)
                                        {
                                            myTable = cDs.Tables["CountryName"];
                                            if (myTable != null)
                                            {
                                                myRows4 = myTable.Select("Address_Id=" + addrIdArr[0]);
                                            }
                                            cntryAddArr[0] = myRows4[0]["CountryName_Text"].ToString();
                                            cntryAddArr[0] = CommDa.RemoveSQLInjectionChar(cntryAddArr[0], ref MailErrMessage);
                                        }
                                    }
                                    catch (Exception exc)
                                    { }


                                    try
                                    {
                                        // Payment details are optional: no PaymentForm table, or
                                        // no row for this customer, skips them. A PaymentForm
                                        // without a PaymentCard table or row, however, returns
                                        // false.
                                        myTable = cDs.Tables["PaymentForm"];
                                        if (myTable != null)
                                        {
                                            myRows4 = myTable.Select("Customer_Id = " + Customer_Id);
                                            if (myRows4.Length != 0)
                                            {
                                                int PaymentForm_Id = Convert.ToInt16(myRows4[0]["PaymentForm_Id"]);

                                                myTable = cDs.Tables["PaymentCard"];
                                                if (myTable == null)
                                                    return false;

                                                myRows4 = myTable.Select("PaymentForm_Id = " + PaymentForm_Id);
                                                if (myRows4.Length == 0)
                                                    return false; //error

                                                crdHldNmArr[0] = myRows4[0]["CardHolderName"].ToString();
                                                crdHldNmArr[0] = CommDa.RemoveSQLInjectionChar(crdHldNmArr[0], ref MailErrMessage);

                                                crdTypArr[0] = myRows4[0]["CardType"].ToString();

                                                crdNoArr[0] = myRows4[0]["CardCode"].ToString();
                                                crdNoArr[0] = CommDa.RemoveSQLInjectionChar(crdNoArr[0], ref MailErrMessage);


                                                crdExpArr[0] = myRows4[0]["CardNumber"].ToString();
                                                crdExpArr[0] = CommDa.RemoveSQLInjectionChar(crdExpArr[0], ref MailErrMessage);


                                                cuCodeArr[0] = myRows4[0]["ExpireDate"].ToString();
                                                cuCodeArr[0] = CommDa.RemoveSQLInjectionChar(cuCodeArr[0], ref MailErrMessage);


                                                // A four-character ExpireDate in MMYY form is
                                                // reshaped to MM/01/YY. A value shorter than four
                                                // characters makes Substring throw, and the catch
                                                // leaves the raw value in place.
                                                if (cuCodeArr[0].Trim() != "")
                                                {
                                                    cuCodeArr[0] = cuCodeArr[0].Substring(0, 2) + "/01/" + cuCodeArr[0].Substring(2, 2);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    { }

                                }

                                else if (profType == "3")
                                {
                                    // Company and travel agent both take their code from the first
                                    // UniqueID row with Type '4', and the group takes it from Type
                                    // '9'. myTable2 is the whole UniqueID table, not limited to
                                    // this reservation.
                                    myRows3 = myTable2.Select("Type = '4'");

                                    if (myRows3.Length != 0)
                                        trCodeArr[1] = myRows3[0]["ID"].ToString();

                                    myTable = cDs.Tables["Customer"];
                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Profile_Id = " + Profile_Id);
                                    if (myRows4.Length == 0)
                                        return false;

                                    int Customer_Id = Convert.ToInt16(myRows4[0]["Customer_Id"]);



                                    try
                                    {
                                        emAddArr[1] = myRows4[0]["Email"].ToString();
                                        emAddArr[1] = emAddArr[1].Replace("'", "");
                                        genderArr[1] = myRows4[0]["Gender"].ToString();
                                    }
                                    catch (Exception e)
                                    {
                                    }

                                    myTable = cDs.Tables["PersonName"];
                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Customer_Id = " + Customer_Id);
                                    if (myRows4.Length == 0)
                                        return false;

                                    gstNmAr[1] = myRows4[0]["GivenName"].ToString();
                                    gstNmAr[1] = gstNmAr[1].Replace("'", "");


                                    try
                                    {
                                        if (!string.IsNullOrEmpty(myRows4[0]["SurName"].ToString()))
                                        {
                                            lsNmAr[1] = myRows4[0]["SurName"].ToString();
                                            lsNmAr[1] = lsNmAr[1].Replace("'", "");
                                        }
                                        else
                                            lsNmAr[1] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        lsNmAr[1] = "";
                                    }


                                    ntTitleArr[1] = myRows4[0]["NameTitle"].ToString();

                                    try
                                    {
                                        myTable = cDs.Tables["Telephone"];
                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        for (v = 0; v < myRows4.Length; v++)
                                        {
                                            Telephone = myRows4[v]["PhoneTechType"].ToString();

                                            if (Telephone == "1")
                                            {
                                                teleresAddArr[1] = myRows4[v]["PhoneNumber"].ToString();
                                                teleresAddArr[1] = teleresAddArr[1].Replace("'", "");
                                            }

                                            if (Telephone == "3")
                                            {
                                                faxAddArr[1] = myRows4[v]["PhoneNumber"].ToString();
                                                faxAddArr[1] = faxAddArr[1].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        teleresAddArr[1] = "";
                                    }

                                    try
                                    {
                                        myTable = cDs.Tables["Address"];
                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        if (myTable.Columns.Contains("Address_Id"))
                                            addrIdArr[1] = myRows4[0]["Address_Id"].ToString();

                                        cityAddArr[1] = myRows4[0]["CityName"].ToString();
                                        cityAddArr[1] = cityAddArr[1].Replace("'", "");
                                        zipAddArr[1] = myRows4[0]["PostalCode"].ToString();
                                        zipAddArr[1] = zipAddArr[1].Replace("'", "");
                                    }
                                    catch (Exception exr)
                                    { }

                                    try
                                    {
                                        stateAddArr[1] = myRows4[0]["StateProv"].ToString();
                                        stateAddArr[1] = stateAddArr[1].Replace("'", "");
                                    }
                                    catch (Exception exs)
                                    { }

                                    // This check is not wrapped in a try. With no Address table,
                                    // myTable is null here and the exception reaches the outer
                                    // catch, failing the reservation; the booker branch checks for
                                    // null first.
                                    if (myTable.Columns.Contains("AddressLine"))
                                    {
                                        add1AddArr[1] = myRows4[0]["AddressLine"].ToString();
                                        add1AddArr[1] = add1AddArr[1].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        myTable = cDs.Tables["AddressLine"];
                                        if (myTable != null)
                                        {
                                            add1AddArr[1] = "";
                                            myRowsR = myTable.Select("Address_Id=" + addrIdArr[1]);
                                            if (myRowsR.Length != 0)
                                            {
                                                for (el = 0; el < myRowsR.Length; el++)
                                                {
                                                    // Unlike the guest and booker branches, lines equal
                                                    // to "0" are kept here.
                                                    add1AddArr[1] += myRowsR[el].ItemArray[0].ToString().Trim() + " ";
                                                }

                                                add1AddArr[1] = add1AddArr[1].Replace("'", "");
                                            }
                                        }
                                    }

                                    try
                                    {
                                        myTable = cDs.Tables["CountryName"];

                                        if (myTable != null)
                                            myRows4 = myTable.Select("Address_Id=" + addrIdArr[1]);

                                        cntryAddArr[1] = myRows4[0]["CountryName_Text"].ToString();
                                        cntryAddArr[1] = cntryAddArr[1].Replace("'", "");
                                    }
                                    catch (Exception exc)
                                    { }
                                }
                                else if (profType == "4")
                                {
                                    myRows3 = myTable2.Select("Type = '4'");

                                    if (myRows3.Length != 0)
                                        trCodeArr[2] = myRows3[0]["ID"].ToString();

                                    myTable = cDs.Tables["Customer"];
                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Profile_Id = " + Profile_Id);
                                    if (myRows4.Length == 0)
                                        return false;

                                    int Customer_Id = Convert.ToInt16(myRows4[0]["Customer_Id"]);

                                    try
                                    {
                                        emAddArr[2] = myRows4[0]["Email"].ToString();
                                        emAddArr[2] = emAddArr[2].Replace("'", "");
                                        genderArr[2] = myRows4[0]["Gender"].ToString();
                                    }
                                    catch (Exception e)
                                    {
                                    }

                                    myTable = cDs.Tables["PersonName"];
                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Customer_Id = " + Customer_Id);
                                    if (myRows4.Length == 0)
                                        return false;

                                    gstNmAr[2] = myRows4[0]["GivenName"].ToString();
                                    gstNmAr[2] = gstNmAr[2].Replace("'", "");

                                    try
                                    {
                                        if (!string.IsNullOrEmpty(myRows4[0]["SurName"].ToString()))
                                        {
                                            lsNmAr[2] = myRows4[0]["SurName"].ToString();
                                            lsNmAr[2] = lsNmAr[2].Replace("'", "");
                                        }
                                        else
                                            lsNmAr[2] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        lsNmAr[2] = "";
                                    }

                                    ntTitleArr[2] = myRows4[0]["NameTitle"].ToString();

                                    try
                                    {
                                        myTable = cDs.Tables["Telephone"];

                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        for (v = 0; v < myRows4.Length; v++)
                                        {
                                            Telephone = myRows4[v]["PhoneTechType"].ToString();

                                            if (Telephone == "1")
                                            {
                                                teleresAddArr[2] = myRows4[v]["PhoneNumber"].ToString();
                                                teleresAddArr[2] = teleresAddArr[2].Replace("'", "");
                                            }

                                            if (Telephone == "3")
                                            {
                                                faxAddArr[2] = myRows4[v]["PhoneNumber"].ToString();
                                                faxAddArr[2] = faxAddArr[2].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        teleresAddArr[2] = "";
                                    }

                                    try
                                    {
                                        myTable = cDs.Tables["Address"];

                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        if (myTable.Columns.Contains("Address_Id"))
                                            addrIdArr[2] = myRows4[0]["Address_Id"].ToString();

                                        cityAddArr[2] = myRows4[0]["CityName"].ToString();
                                        cityAddArr[2] = cityAddArr[2].Replace("'", "");
                                        zipAddArr[2] = myRows4[0]["PostalCode"].ToString();
                                        zipAddArr[2] = zipAddArr[2].Replace("'", "");
                                    }
                                    catch (Exception exr)
                                    { }

                                    try
                                    {
                                        stateAddArr[2] = myRows4[0]["StateProv"].ToString();
                                        stateAddArr[2] = stateAddArr[2].Replace("'", "");
                                    }
                                    catch (Exception exs)
                                    { }

                                    if (myTable.Columns.Contains("AddressLine"))
                                    {
                                        add1AddArr[2] = myRows4[0]["AddressLine"].ToString();
                                        add1AddArr[2] = add1AddArr[2].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        myTable = cDs.Tables["AddressLine"];
                                        if (myTable != null)
                                        {
                                            add1AddArr[2] = "";
                                            myRowsR = myTable.Select("Address_Id=" + addrIdArr[2]);

                                            for (el = 0; el < myRowsR.Length; el++)
                                            {
                                                add1AddArr[2] += myRowsR[el].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            add1AddArr[2] = add1AddArr[2].Replace("'", "").Replace("&#39;", "");

                                        }
                                    }

                                    try
                                    {
                                        myTable = cDs.Tables["CountryName"];

                                        if (myTable != null)
                                            myRows4 = myTable.Select("Address_Id=" + addrIdArr[2]);

                                        // Travel agent, booker and group read the second column of
                                        // the matching CountryName row.
                                        cntryAddArr[2] = myRows4[0][1].ToString();
                                        cntryAddArr[2] = cntryAddArr[2].Replace("'", "");
                                    }
                                    catch (Exception e)
                                    { }
                                }
                                else if (profType == "5")
                                {
                                    myTable = cDs.Tables["Customer"];

                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Profile_Id = " + Profile_Id);
                                    if (myRows4.Length == 0)
                                        return false;

                                    int Customer_Id = Convert.ToInt16(myRows4[0]["Customer_Id"]);

                                    try
                                    {
                                        emAddArr[3] = myRows4[0]["Email"].ToString();
                                        emAddArr[3] = emAddArr[3].Replace("'", "");
                                    }
                                    catch (Exception e)
                                    {
                                    }


                                    myTable = cDs.Tables["PersonName"];

                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                    if (myRows4.Length == 0)
                                    {
                                        return false;
                                    }

                                    gstNmAr[3] = myRows4[0]["GivenName"].ToString();
                                    gstNmAr[3] = gstNmAr[3].Replace("'", "");

                                    try
                                    {
                                        if (!string.IsNullOrEmpty(myRows4[0]["SurName"].ToString()))
                                        {
                                            lsNmAr[3] = myRows4[0]["SurName"].ToString();
                                            lsNmAr[3] = lsNmAr[3].Replace("'", "");
                                        }
                                        else
                                            lsNmAr[3] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        lsNmAr[3] = "";
                                    }



                                    try
                                    {
                                        myTable = cDs.Tables["Telephone"];
                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        for (v = 0; v < myRows4.Length; v++)
                                        {
                                            Telephone = myRows4[v]["PhoneTechType"].ToString();

                                            if (Telephone == "1")
                                            {
                                                teleresAddArr[3] = myRows4[v]["PhoneNumber"].ToString();
                                                teleresAddArr[3] = teleresAddArr[3].Replace("'", "");
                                            }

                                            if (Telephone == "3")
                                            {
                                                faxAddArr[3] = myRows4[v]["PhoneNumber"].ToString();
                                                faxAddArr[3] = faxAddArr[3].Replace("'", "");
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        teleresAddArr[3] = "";
                                    }

                                    try
                                    {

                                        myTable = cDs.Tables["Address"];
                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);
                                        if (myTable.Columns.Contains("Address_Id"))
                                        {
                                            addrIdArr[3] = myRows4[0]["Address_Id"].ToString();
                                            addrIdArr[3] = addrIdArr[3].Replace("'", "");
                                        }
                                        cityAddArr[3] = myRows4[0]["CityName"].ToString();
                                        cityAddArr[3] = cityAddArr[3].Replace("'", "");
                                        zipAddArr[3] = myRows4[0]["PostalCode"].ToString();
                                        zipAddArr[3] = zipAddArr[3].Replace("'", "");
                                    }
                                    catch (Exception exr)
                                    { }

                                    // Guards the AddressLine and country reads for the booker when
                                    // the Address table is absent.
                                    if (myTable != null)
                                    {
                                        if (myTable.Columns.Contains("AddressLine"))
                                        {
                                            add1AddArr[3] = myRows4[0]["AddressLine"].ToString();
                                            add1AddArr[3] = add1AddArr[3].Replace("'", "");
                                        }
                                        else
                                        {
                                            myTable = cDs.Tables["AddressLine"];
                                            if (myTable != null)
                                            {
                                                add1AddArr[3] = "";
                                                myRowsR = myTable.Select("Address_Id=" + addrIdArr[3]);
                                                for (el = 0; el < myRowsR.Length; el++)
                                                {
                                                    if (myRowsR[el].ItemArray[0].ToString() != "0")
                                                        add1AddArr[3] += myRowsR[el].ItemArray[0].ToString().Trim() + " ";

                                                }
                                                if (add1AddArr[3] != null)
                                                    add1AddArr[3] = add1AddArr[3].Replace("'", "").Replace("&#39;", "");
                                            }
                                        }

                                        try
                                        {
                                            myTable = cDs.Tables["CountryName"];

                                            if (myTable != null)
                                                myRows4 = myTable.Select("Address_Id=" + addrIdArr[3]);
                                            cntryAddArr[3] = myRows4[0][1].ToString();
                                            cntryAddArr[3] = cntryAddArr[3].Replace("'", "");
                                        }
                                        catch (Exception e)
                                        { }
                                    }
                                }
                                else if (profType == "6")
                                {
                                    myRows3 = myTable2.Select("Type = '9'");

                                    if (myRows3.Length != 0)
                                        trCodeArr[4] = myRows3[0]["ID"].ToString();

                                    myTable = cDs.Tables["Customer"];

                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Profile_Id = " + Profile_Id);
                                    if (myRows4.Length == 0)
                                        return false;

                                    int Customer_Id = Convert.ToInt16(myRows4[0]["Customer_Id"]);

                                    try
                                    {
                                        emAddArr[4] = myRows4[0]["Email"].ToString();
                                        emAddArr[4] = emAddArr[4].Replace("'", "");
                                        genderArr[4] = myRows4[0]["Gender"].ToString();
                                    }
                                    catch (Exception e)
                                    {
                                    }

                                    myTable = cDs.Tables["PersonName"];

                                    if (myTable == null)
                                        return false;

                                    myRows4 = myTable.Select("Customer_Id = " + Customer_Id);
                                    if (myRows4.Length == 0)
                                        return false; //error

                                    gstNmAr[4] = myRows4[0]["GivenName"].ToString();
                                    gstNmAr[4] = gstNmAr[4].Replace("'", "");


                                    try
                                    {
                                        if (!string.IsNullOrEmpty(myRows4[0]["SurName"].ToString()))
                                        {
                                            lsNmAr[4] = myRows4[0]["SurName"].ToString();
                                            lsNmAr[4] = lsNmAr[4].Replace("'", "");
                                        }
                                        else
                                            lsNmAr[4] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        lsNmAr[4] = "";
                                    }

                                    ntTitleArr[4] = myRows4[0]["NameTitle"].ToString();

                                    try
                                    {
                                        myTable = cDs.Tables["Telephone"];

                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        for (v = 0; v < myRows4.Length; v++)
                                        {
                                            Telephone = myRows4[v]["PhoneTechType"].ToString();

                                            if (Telephone == "1")
                                                teleresAddArr[4] = myRows4[v]["PhoneNumber"].ToString();
                                            // This Replace runs even when no type "1" phone has
                                            // been found. On a null slot it throws, and the catch
                                            // sets the group phone to "".
                                            teleresAddArr[4] = teleresAddArr[4].Replace("'", "");

                                            if (Telephone == "3")
                                                faxAddArr[4] = myRows4[v]["PhoneNumber"].ToString();
                                            faxAddArr[4] = faxAddArr[4].Replace("'", "");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        teleresAddArr[4] = "";
                                    }

                                    try
                                    {

                                        myTable = cDs.Tables["Address"];
                                        myRows4 = myTable.Select("Customer_Id = " + Customer_Id);

                                        if (myTable.Columns.Contains("Address_Id"))
                                            addrIdArr[4] = myRows4[0]["Address_Id"].ToString();

                                        cityAddArr[4] = myRows4[0]["CityName"].ToString();
                                        cityAddArr[4] = cityAddArr[4].Replace("'", "");
                                        zipAddArr[4] = myRows4[0]["PostalCode"].ToString();
                                        zipAddArr[4] = zipAddArr[4].Replace("'", "");
                                    }
                                    catch (Exception exr)
                                    { }

                                    try
                                    {
                                        stateAddArr[4] = myRows4[0]["StateProv"].ToString();
                                        stateAddArr[4] = stateAddArr[4].Replace("'", "");
                                    }
                                    catch (Exception exs)
                                    { }

                                    if (myTable.Columns.Contains("AddressLine"))
                                    {
                                        add1AddArr[4] = myRows4[0]["AddressLine"].ToString();
                                        add1AddArr[4] = add1AddArr[4].Replace("'", "");
                                    }
                                    else
                                    {
                                        myTable = cDs.Tables["AddressLine"];
                                        if (myTable != null)
                                        {
                                            add1AddArr[4] = "";
                                            myRowsR = myTable.Select("Address_Id=" + addrIdArr[4]);

                                            for (el = 0; el < myRowsR.Length; el++)
                                            {
                                                add1AddArr[4] += myRowsR[el].ItemArray[0].ToString().Trim() + " ";

                                            }
                                            add1AddArr[4] = add1AddArr[4].Replace("'", "");
                                        }
                                    }

                                    try
                                    {
                                        myTable = cDs.Tables["CountryName"];
                                        if (myTable != null)
                                            myRows4 = myTable.Select("Address_Id=" + addrIdArr[4]);

                                        cntryAddArr[4] = myRows4[0][1].ToString();
                                        cntryAddArr[4] = cntryAddArr[4].Replace("'", "");
                                    }
                                    catch (Exception e)
                                    { }

                                }
                            }

                            // Start-of-room values meaning "not found": mbrDiscount and mbrDtlNo
                            // are reused to hold the SpecialRequests_Id and Comments_Id, and
                            // brPkgDetailNo holds the reservation-level Comment_Id that is later
                            // matched against Portal rows.
                            mbrDiscount = -1;
                            mbrDtlNo = 0;
                            brPkgDetailNo = -1;
                            guestSpReq = "";

                            try
                            {
                                myTable = cDs.Tables["SpecialRequests"];

                                if (myTable != null)
                                {
                                    if (myTable != null)
                                        myRows4 = myTable.Select("RoomStay_Id = " + RoomStay_Id);      //to get the RoomStay_Id
                                    if (myRows4.Length != 0)
                                    {
                                        try
                                        {
                                            if (myRows4[0]["SpecialRequests_Id"] != null)
                                                mbrDiscount = Convert.ToInt16(myRows4[0]["SpecialRequests_Id"]);
                                        }
                                        catch (Exception e) { }
                                    }


                                    myTable = cDs.Tables["SpecialRequest"];
                                    if (myTable != null)
                                        myRows4 = myTable.Select("SpecialRequests_Id = " + mbrDiscount);
                                    if (myRows4.Length != 0)
                                    {
                                        for (v = 0; v < myRows4.Length; v++)
                                        {
                                            if (v == 0)
                                            {
                                                // Texts are joined as "Service :" followed by ",-"
                                                // between items; for example, requests X and Y give
                                                // "Service :X,-Y".
                                                guestSpReq = "Service :" + myRows4[v]["Text"].ToString();
                                                guestSpReq = guestSpReq.Replace("'", "");
                                            }
                                            else
                                            {
                                                guestSpReq = guestSpReq + ",-" + myRows4[v]["Text"].ToString();

                                                guestSpReq = guestSpReq.Replace("'", "");
                                            }
                                        }

                                        if ((!string.IsNullOrEmpty(guestSpReq)) && guestSpReq != "")
                                            guestSpReq = CommDa.RemoveSQLInjectionChar(guestSpReq, ref MailErrMessage);
                                    }

                                    // RequestCode of the first matching row; with no rows, the
                                    // index throws and the catch skips it.
                                    brPkgDesc = myRows4[0]["RequestCode"].ToString();
                                    brPkgDesc = brPkgDesc.Replace("'", "");
                                }
                            }
                            catch (Exception exm)
                            {
                            }

                            try
                            {
                                dtComments = cDs.Tables["Comments"];
                                brInst = "";

                                if (dtComments != null)
                                {
                                    try
                                    {
                                        if (dtComments != null)
                                            myRows4 = dtComments.Select("RoomStay_Id = " + RoomStay_Id);
                                        if (myRows4.Length != 0)
                                        {
                                            mbrDtlNo = Convert.ToInt16(myRows4[0]["Comments_Id"]);      //get the comments_id

                                            myTable = cDs.Tables["Comment"];

                                            // A Comments row without a Comment table, or without
                                            // matching Comment rows, ends the reservation with
                                            // false.
                                            if (myTable == null)
                                                return false;

                                            myRows4 = myTable.Select("Comments_Id = " + mbrDtlNo);

                                            if (myRows4.Length == 0)
                                                return false;

                                            // With exactly three Comment columns, the text has
                                            // HTML apostrophe entities stripped and is cleaned
                                            // once at the end. Otherwise the growing text is
                                            // cleaned after each append.
                                            if (myTable.Columns.Count == 3)
                                            {
                                                for (v = 0; v < myRows4.Length; v++)
                                                    brInst = brInst + " " + myRows4[v]["Text"].ToString().Replace("&#39;", "");
                                                brInst = CommDa.RemoveSQLInjectionChar(brInst, ref MailErrMessage);
                                            }

                                            else
                                            {
                                                for (v = 0; v < myRows4.Length; v++)
                                                {
                                                    brInst = brInst + " " + myRows4[v]["Text"].ToString();
                                                    brInst = CommDa.RemoveSQLInjectionChar(brInst, ref MailErrMessage);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e1)
                                    {

                                    }

                                    try
                                    {
                                        if (goxRef != "" && goxRef != null)
                                        {
                                            goxRef = goxRef.Replace("'", "");
                                            brInst = brInst + ";" + goxRef;
                                        }
                                    }
                                    catch (Exception e)
                                    {

                                    }

                                    try
                                    {
                                        if (myRows4[0]["CreateDateTime"] != null)
                                            dtCreateDttm = Convert.ToDateTime(myRows4[0]["CreateDateTime"]);
                                    }
                                    catch (Exception e)
                                    {
                                    }

                                    // Reservation-level comments are appended to guestSpReq, which
                                    // becomes crResInst, after any special requests. The first
                                    // Comment_Id is kept so that a Portal row can be matched to it
                                    // later.
                                    if (dtComments != null)
                                        myRows4 = dtComments.Select("resglobalinfo_id = " + HotelResGlobalInfoId);
                                    if (myRows4.Length != 0)
                                    {
                                        mbrDtlNo = Convert.ToInt16(myRows4[0]["Comments_Id"]);

                                        myTable = cDs.Tables["Comment"];

                                        if (myTable == null)
                                            return false;

                                        myRows4 = myTable.Select("Comments_Id = " + mbrDtlNo);
                                        if (myRows4.Length == 0)
                                            return false;

                                        for (v = 0; v < myRows4.Length; v++)
                                        {
                                            guestSpReq = guestSpReq + " " + myRows4[v]["Text"].ToString().Replace("&#39;", "");
                                        }
                                        guestSpReq = CommDa.RemoveSQLInjectionChar(guestSpReq, ref MailErrMessage);
                                        brPkgDetailNo = Convert.ToInt16(myRows4[0]["Comment_Id"]);
                                    }
                                }
                            }
                            catch (Exception e2)
                            {
                            }

                            myTable = cDs.Tables["RoomRate"];
                            if (myTable == null)
                                return false;

                            // This RoomRate is picked by RoomRates_Id equal to the RoomStay_Id and
                            // supplies the room type code, rate plan and unit count for this stay.
                            myRows4 = myTable.Select("RoomRates_Id =" + RoomStay_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - RoomRate";
                                return false;
                            }

                            strResHNotes = myRows4[0]["RoomTypeCode"].ToString();
                            strResHSpl = myRows4[0]["RatePlanCode"].ToString();
                            roomNo = Convert.ToInt16(myRows4[0]["NumberOfUnits"]);

                            // Filled once per call, on the first room stay of a reservation that
                            // has more than one, from every RoomStay and its TimeSpan in the
                            // message.
                            if (rmStayLen1 > 1 && rooms.Rows.Count == 0) //Mutiple RoomStays and table zero 
                            {
                                DataTable rmStayArr = cDs.Tables["RoomStay"];
                                DataTable timeArr = cDs.Tables["TimeSpan"];

                                for (i = 0; i < rmStayArr.Rows.Count; i++)
                                {
                                    myRows2 = null;
                                    myRows2 = timeArr.Select("RoomStay_Id=" + rmStayArr.Rows[i]["RoomStay_Id"].ToString().Trim());
                                    if (myRows2.Length > 0)
                                    {
                                        myDataRow = null;
                                        myDataRow = rooms.NewRow();
                                        myDataRow["ArrivalDt"] = Convert.ToDateTime(myRows2[0]["Start"].ToString()).ToShortDateString();
                                        myDataRow["DepartDt"] = Convert.ToDateTime(myRows2[0]["End"].ToString()).ToShortDateString();
                                        myDataRow["RoomTyId"] = myTable.Select("RoomRates_Id =" + rmStayArr.Rows[i]["RoomStay_Id"].ToString().Trim())[0]["RoomTypeCode"].ToString();
                                        rooms.Rows.Add(myDataRow);
                                    }
                                }

                            }
                            if (rooms.Rows.Count != 0) //Mutiple RoomStays 
                            {
                                myRows2 = null;
                                // Counts the rooms whose arrival, departure and room type match
                                // this one. Example: with three room stays where two share dates
                                // and type, rStalen1 is 3 and rmStayLen1 becomes 2 for those two.
                                // amendInd is true when this room's stay differs from the previous
                                // room's in loop order, so the first room always sets it. No match
                                // makes [0] throw into the outer catch.
                                myRows2 = rooms.Select("ArrivalDt='" + adArr.ToShortDateString() + "' AND DepartDt='" + adDept.ToShortDateString() + "' and RoomTyId='" + strResHNotes + "'");

                                if (!(myRows2.Length == rStalen1))
                                {
                                    rmStayLen1 = myRows2.Length;
                                }
                                if (ArrivalDt != myRows2[0]["ArrivalDt"].ToString().Trim() || DepartDt != myRows2[0]["DepartDt"].ToString().Trim() || RoomTyId != myRows2[0]["RoomTyId"].ToString().Trim())
                                {
                                    ArrivalDt = myRows2[0]["ArrivalDt"].ToString().Trim();
                                    DepartDt = myRows2[0]["DepartDt"].ToString().Trim();
                                    RoomTyId = myRows2[0]["RoomTyId"].ToString().Trim();
                                    amendInd = true;
                                }
                                else
                                {
                                    amendInd = false;
                                }
                            }





                            myTable = cDs.Tables["RoomRates"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("RoomStay_Id = " + RoomStay_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - RoomRates";
                                return false;
                            }

                            int RoomRates_Id = Convert.ToInt16(myRows4[0]["RoomRates_Id"]);


                            myTable = cDs.Tables["RoomRate"];
                            if (myTable == null)
                                return false;

                            myRows4 = myTable.Select("RoomRates_Id = " + RoomRates_Id);
                            if (myRows4.Length == 0)
                            {
                                crError = "Element Missing - RoomRate";
                                return false;
                            }


                            // This booking object is used only for the user, tax-inclusion,
                            // multi-row and OTA lookups on conn; the booking itself goes through
                            // book1.
                            clsBookingCHMGR book = new clsBookingCHMGR();
                            book.crCompanyID = crCompanyID;
                            book.crConString = crConString;

                            crUId = book.crGetGDSUserRmRt(resLang, pmsId, strResHNotes, strResHSpl, strGdsCode,conn);
                            String taxInc = book.crGetTaxInclId(strGdsCode, pmsId,conn);

                            // One booking is created or amended for each RoomRate row of this room
                            // stay.
                            for (i = 0; i < myRows4.Length; i++)
                            {
                                int RoomRate_Id = Convert.ToInt16(myRows4[i]["RoomRate_Id"]);

                                myTable = cDs.Tables["Rates"];
                                if (myTable == null)
                                    return false;

                                myRows1 = myTable.Select("RoomRate_Id = " + RoomRate_Id);
                                if (myRows1.Length == 0)
                                {
                                    crError = "Element Missing - Rates";
                                    return false;
                                }

                                int Rates_Id = Convert.ToInt16(myRows1[0]["Rates_Id"]);

                                myTable = cDs.Tables["Rate"];
                                if (myTable == null)
                                    return false;

                                myRows1 = myTable.Select("Rates_Id = " + Rates_Id);
                                if (myRows1.Length == 0)
                                {
                                    crError = "Element Missing - Rate";
                                    return false;
                                }

                                // The number of days between EffectiveDate and ExpireDate sizes
                                // the arrays, and a same-day rate gives 0, which is raised to 1.
                                // Example: a rate effective on day 1 and expiring on day 4 gives
                                // three entries, for days 1, 2 and 3.
                                DateTime EffDate = Convert.ToDateTime(myRows1[0]["EffectiveDate"].ToString());	//get rate EffDate

                                DateTime ToDate = Convert.ToDateTime(myRows1[0]["ExpireDate"].ToString());		//get rate ToDate



                                TimeSpan ts;

                                ts = ToDate.Subtract(EffDate);		//get date duration

                                int btwnDays = ts.Days;		//date duration

                                if (btwnDays == 0)
                                    btwnDays = 1;


                                effeDateArr = new DateTime[btwnDays];

                                expDateArr = new DateTime[btwnDays];

                                aduts = new int[btwnDays];

                                trfAmts = new decimal[btwnDays];


                                for (v = 0; v < btwnDays; v++)	//reservation dates increment
                                {
                                    try
                                    {
                                        effeDateArr[v] = EffDate;
                                    }
                                    catch (Exception e)
                                    {

                                    }

                                    myTable = cDs.Tables["Base"];
                                    if (myTable == null)
                                        return false;

                                    // Every day reads the first Base row of the same Rate, so each
                                    // night gets the same amount.
                                    myRows2 = myTable.Select("Rate_Id = " + myRows1[0]["Rate_Id"]);
                                    if (myRows2.Length == 0)
                                    {
                                        crError = "Element Missing - Rate/Base";
                                        return false;
                                    }
                                    // With taxInc "1" the after-tax amount is preferred and
                                    // before-tax is the fallback when it is missing or not
                                    // convertible; otherwise the preference is reversed.
                                    // ExtraGuestRate is added only when it converts. Example: 100
                                    // after tax plus 20 extra-guest rate gives 120 for that night.
                                    if (taxInc == "1")
                                    {
                                        try
                                        {
                                            trfAmts[v] = Convert.ToDecimal(myRows2[0]["AmountAfterTax"]);

                                            try
                                            {
                                                trfAmts[v] += Convert.ToDecimal(myRows2[0]["ExtraGuestRate"]); //ExtraGuestRate
                                            }
                                            catch (Exception es)
                                            {

                                            }
                                        }

                                        catch (Exception e)
                                        {
                                            trfAmts[v] = Convert.ToDecimal(myRows2[0]["AmountBeforeTax"]);  //get Tariff
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            trfAmts[v] = Convert.ToDecimal(myRows2[0]["AmountBeforeTax"]);
                                            try
                                            {
                                                trfAmts[v] += Convert.ToDecimal(myRows2[0]["ExtraGuestRate"]); //ExtraGuestRate
                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            trfAmts[v] = Convert.ToDecimal(myRows2[0]["AmountAfterTax"]);  //get Tariff
                                        }
                                    }

                                   
                                    myTable = cDs.Tables["Total"];
                                    try
                                    {
                                        myTable3 = cDs.Tables["Portal"];

                                        // Without a Portal table, the reservation total comes from
                                        // the Total row for this ResGlobalInfo. A missing Deposit
                                        // or AmountAfterTax column throws, and the catch leaves
                                        // the previous total.
                                        if (myTable3 == null)
                                        {
                                            portRef = "";
                                            myRowsT = myTable.Select("ResGlobalInfo_Id=" + HotelResGlobalInfoId);

                                            if (myRowsT.Length > 0)
                                            {
                                                if (myRowsT[0]["Deposit"] != null)
                                                bkDtTrfAmt = Convert.ToDecimal(myRowsT[0]["AmountAfterTax"]);
                                            }
                                        }
                                        else
                                        {
                                            portRef = "Portal";
                                            myRowsT = myTable3.Select("Comment_Id = " + brPkgDetailNo);
                                            if (myRowsT.Length > 0)
                                            {
                                                // Only the first room stay appends the OTA
                                                // reference, as "OTA:" followed by the Portal
                                                // RefName on a new line.
                                                if (j == 0)
                                                    guestSpReq = guestSpReq + System.Environment.NewLine + "OTA:" + myRowsT[0]["RefName"].ToString();
                                            }

                                            if ((!string.IsNullOrEmpty(guestSpReq)) && guestSpReq != "")
                                                guestSpReq = CommDa.RemoveSQLInjectionChar(guestSpReq, ref MailErrMessage);

                                        }
                                    }

                                    catch (Exception e)
                                    {
                                    }
                                    string tax1;
                                    try
                                    {
                                        myTable3 = cDs.Tables["Tax"];
                                        tax1 = "0";
                                        if (myTable3 != null)
                                        {
                                            myRowsT = null;
                                            // Takes the Tax row whose Taxes_Id is 0 as the VAT
                                            // amount. No Tax table leaves bkDtVat unchanged.
                                            myRowsT = myTable3.Select("Taxes_Id=" + tax1);
                                            bkDtVat = Convert.ToDouble(myRowsT[0]["Amount"]); //get VAT
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                    }

                                    try
                                    {
                                        // Follows DepositPayments, then GuaranteePayment, then
                                        // AmountPercent for this room stay. When the chain
                                        // resolves, its Amount replaces the total taken from the
                                        // Total table; any missing link throws and is ignored.
                                        myTable3 = cDs.Tables["DepositPayments"];
                                        if (myTable3 != null)
                                        {
                                            myRowsT = null;
                                            myRowsT = myTable3.Select("RoomStay_Id=" + RoomStay_Id);
                                            string dPsId = "", gntPmt = "";
                                            if (!string.IsNullOrEmpty(myRowsT[0]["DepositPayments_Id"].ToString()))
                                                dPsId = myRowsT[0]["DepositPayments_Id"].ToString();

                                            myTable3 = cDs.Tables["GuaranteePayment"];
                                            myRows2 = myTable3.Select("DepositPayments_Id=" + dPsId.Trim());
                                            if (!string.IsNullOrEmpty(myRows2[0]["GuaranteePayment_Id"].ToString()))
                                                gntPmt = myRows2[0]["GuaranteePayment_Id"].ToString();

                                            myTable = cDs.Tables["AmountPercent"];
                                            myRowsT = myTable.Select("GuaranteePayment_Id=" + gntPmt.Trim());
                                            if (myRowsT.Length > 0)
                                            {
                                                if (myRowsT[0]["Amount"] != null)
                                                    bkDtTrfAmt = Convert.ToDecimal(myRowsT[0]["Amount"]);
                                            }
                                        }


                                    }
                                    catch (Exception e) { }

                                    // Advances one day so that effeDateArr ends up holding
                                    // consecutive dates starting at EffectiveDate.
                                    EffDate = EffDate.AddDays(1);		//increment date by One
                                }


                                //Create Table and assign the arrival, dept dates and Tarif
                                DataTable dtt = new DataTable();
                                // ArriveDt is typed DateTime so that the sort below is
                                // chronological rather than textual.
                                dtt.Columns.Add("ArriveDt", System.Type.GetType("System.DateTime"));
                                dtt.Columns.Add("DepartDt");
                                dtt.Columns.Add("TarifAmt");

                                int u; DataRow myDataRow4;
                                for (u = 0; u < effeDateArr.Length; u++)
                                {
                                    myDataRow4 = dtt.NewRow();
                                    myDataRow4["ArriveDt"] = effeDateArr[u];
                                    myDataRow4["DepartDt"] = expDateArr[u];
                                    myDataRow4["TarifAmt"] = trfAmts[u];
                                    dtt.Rows.Add(myDataRow4);
                                }


                                // Sort it by datetime field ASC
                                DataView dv = dtt.DefaultView;
                                dv.Sort = "ArriveDt ASC";
                                DataTable sortedDt = dv.ToTable();



                                //ArriveDate decrement
                                int btwnDaysNew = 0;
                                // Nights in the stay, from this room's own arrival and departure
                                // dates, with 0 raised to 1. This count sizes trfAmts1, which is
                                // passed as crTariffAmtArr.
                                DateTime qadArr = adArr;
                                DateTime qadDept = adDept;
                                TimeSpan ts1 = qadDept.Subtract(qadArr);
                                btwnDaysNew = ts1.Days;		//date duration

                                if (btwnDaysNew == 0)
                                {
                                    btwnDaysNew = 1;
                                }

                                decimal[] trfAmts1 = new decimal[btwnDaysNew];
                                int v3 = 0;
                                decimal rAmt = 0;
                                decimal bkgTotTrf = 0, bkgOTAAmt = 0;
                                string bkgOTChk = "";
                                int m = 0, n = 0;

                                int iRAIsMulrowAmend = book.fnGetMultiRowAmendInd(strGdsCode, pmsId,conn);

                                string isOTA = book.fnGetIsOTA(resLang, pmsId, strGdsCode, conn);

                                // When fnGetIsOTA returns a positive number, fnGetOTAPer supplies
                                // a percentage added on top of each night's rate. A non-numeric
                                // isOTA makes the conversion throw into the outer catch.
                                if (Convert.ToInt32(isOTA.Trim()) > 0)
                                {
                                    bkgOTChk = book.fnGetOTAPer(resLang, pmsId, strGdsCode, conn);
                                    if (bkgOTChk != "")
                                        bkgTotTrf = Convert.ToDecimal(bkgOTChk);
                                }

                                // Example: with a percentage of 10 and a night at 200, bkgOTAAmt
                                // is 20 and trfAmts1 holds 220. Rate days beyond the stay's night
                                // count fall outside trfAmts1, and the catch skips them.
                                for (v = 0; v < dv.Count; v++) 
                                {
                                    try
                                    {
                                        dtArrFinal = Convert.ToDateTime(sortedDt.Rows[v]["ArriveDt"]);
                                        dtDeptFinal = Convert.ToDateTime(sortedDt.Rows[v]["DepartDt"]);
                                        rAmt = Convert.ToDecimal(sortedDt.Rows[v]["TarifAmt"]); 
                                        s = 0;
                                        if (Convert.ToInt32(isOTA.Trim()) > 0)
                                            bkgOTAAmt = bkgTotTrf * rAmt / 100;
                                        trfAmts1[v] = rAmt + bkgOTAAmt; 
                                        
                                        v3 = v3 + 1;
                                    }
                                    catch (Exception esc)
                                    {
                                    }

                                }

                                // The headline tariff is the earliest night's amount plus the
                                // uplift last computed in the loop above.
                                trfAmts[0] = Convert.ToDecimal(sortedDt.Rows[0]["TarifAmt"].ToString().Trim()) + bkgOTAAmt;

                                crGuestCHMGR[] strGuestC = new crGuestCHMGR[1];
                                strGuestC[0].gsDob = DateTime.MinValue;
                                strGuestC[0].gsChild1Dob = DateTime.MinValue;
                                strGuestC[0].gsChild2Dob = DateTime.MinValue;
                                strGuestC[0].gsChild3Dob = DateTime.MinValue;
                                strGuestC[0].gsPassDoi = DateTime.MinValue;
                                strGuestC[0].gsPassDoe = DateTime.MinValue;
                                strGuestC[0].gsVisaDoi = DateTime.MinValue;
                                strGuestC[0].gsVisaDoe = DateTime.MinValue;
                                strGuestC[0].gsCode = 0;


                                strGuestC[0].gsTitle = ntTitleArr[0];
                                string xMailNm = "";
                                string chkFnm = "";
                                string chkLnm = "";
                                // Empty or null names become "." so the booking never receives a
                                // blank first or last name.
                                if (gstNmAr[0] == null)
                                    chkFnm = ".";
                                else
                                {
                                    if (gstNmAr[0] == "")
                                        chkFnm = ".";
                                    else
                                        chkFnm = gstNmAr[0];
                                }

                                if (lsNmAr[0] == null)
                                    chkLnm = ".";
                                else
                                {
                                    if (lsNmAr[0] == "")
                                        chkLnm = ".";
                                    else
                                        chkLnm = lsNmAr[0];
                                }
                                // The translated full name is split on spaces: the last word
                                // becomes the last name, and the earlier words, each followed by a
                                // space, become the first name. Example: "A B C" gives first "A B
                                // " and last "C". If translation throws, the untranslated "first
                                // last" text is split the same way.
                                if (isLangconvert.Trim() == "1")
                                {
                                    try
                                    {
                                        LangTransLib.LangTrans lt = new LangTransLib.LangTrans();
                                        string fnln = "";
                                        fnln = chkFnm + " " + chkLnm;
                                        if (othLang != "")
                                        {
                                            try
                                            {
                                                lt.DetectLangKey = detectLangKey;
                                                chkFnm = lt.fnLangTrans(rosettApiKey, fnln, othLang);
                                            }
                                            catch (Exception ext)
                                            {
                                                chkFnm = fnln;
                                            }
                                            if (chkFnm != "")
                                            {
                                                if (chkFnm.Contains(" "))
                                                {
                                                    string[] fnlnArr = chkFnm.Split(' ');
                                                    m = fnlnArr.Length - 1;
                                                    for (n = 0; n < fnlnArr.Length; n++)
                                                    {
                                                        if (n == m)
                                                            chkLnm = fnlnArr[n].ToString();
                                                        else
                                                        xMailNm += fnlnArr[n].ToString() + " ";
                                                    }
                                                    strGuestC[0].gsFirstName = xMailNm;
                                                    strGuestC[0].gsLastName = chkLnm;
                                                }
                                                else
                                                {
                                                    strGuestC[0].gsFirstName = chkFnm;
                                                    strGuestC[0].gsLastName = chkLnm;
                                                }
                                            }
                                            else
                                            {
                                                strGuestC[0].gsFirstName = chkFnm;
                                                strGuestC[0].gsLastName = chkLnm;
                                            }

                                        }
                                        else
                                        {
                                            strGuestC[0].gsFirstName = chkFnm;
                                            strGuestC[0].gsLastName = chkLnm;
                                        }
                                    }
                                    catch (Exception ex7)
                                    {
                                        strGuestC[0].gsFirstName = chkFnm;
                                        strGuestC[0].gsLastName = chkLnm;
                                    }
                                }
                                else
                                {
                                    strGuestC[0].gsFirstName = chkFnm;
                                    strGuestC[0].gsLastName = chkLnm;
                                }

                                strGuestC[0].gsGender = genderArr[0];
                                strGuestC[0].gsAdd1Home = add1AddArr[0];
                                strGuestC[0].gsCityHome = cityAddArr[0];
                                strGuestC[0].gsZipHome = zipAddArr[0];
                                strGuestC[0].gsCountry = cntryAddArr[0];
                                strGuestC[0].gsTelRes = teleresAddArr[0];
                                strGuestC[0].gsFax = faxAddArr[0];
                                strGuestC[0].gsEmail1 = emAddArr[0];

                                strGuestC[0].gsCardHolderName = crdHldNmArr[0];             //card Holdr name
                                strGuestC[0].gsCardType = crdNoArr[0];             // Card Type
                                strGuestC[0].gsCardNo = crdExpArr[0];             	//cardNo
                                strGuestC[0].gsCardExp = cuCodeArr[0];             // cardExp
                                strGuestC[0].gsPickDrop.crPickReq = false;
                                strGuestC[0].gsPickDrop.crPickChr = false;
                                strGuestC[0].gsPickDrop.crPickDtTm = DateTime.MinValue;
                                strGuestC[0].gsPickDrop.crPickFl = "";
                                strGuestC[0].gsPickDrop.crPickMode = "";
                                strGuestC[0].gsPickDrop.crDropReq = false;
                                strGuestC[0].gsPickDrop.crDropChr = false;
                                strGuestC[0].gsPickDrop.crDropDtTm = DateTime.MinValue;
                                strGuestC[0].gsPickDrop.crDropFl = "";
                                strGuestC[0].gsPickDrop.crDropMode = "";

                                // Company  
                                crCompany strResCompany = default(crCompany);
                                // The company name is the CompanyName text of the message rather
                                // than a profile name; the travel agent and group names stay null.
                                strResCompany.cmCode = trCodeArr[1];
                                strResCompany.cmName = strGuestPrefLang;
                                strResCompany.cmEmail1 = emAddArr[1];
                                strResCompany.cmTel1 = teleresAddArr[1];
                                strResCompany.cmFax = faxAddArr[1];
                                strResCompany.cmAdd1 = add1AddArr[1];
                                strResCompany.cmCity = cityAddArr[1];
                                strResCompany.cmZip = zipAddArr[1];
                                strResCompany.cmCountry = cntryAddArr[1];

                                // TA
                                crTrvAgent strResTrvAgent = default(crTrvAgent);
                                strResTrvAgent.trCode = trCodeArr[2];
                                strResTrvAgent.trName = null;
                                strResTrvAgent.trEmail1 = emAddArr[2];
                                strResTrvAgent.trTel1 = teleresAddArr[2];
                                strResTrvAgent.trFax = faxAddArr[2];
                                strResTrvAgent.trAdd1 = add1AddArr[2];
                                strResTrvAgent.trCity = cityAddArr[2];
                                strResTrvAgent.trZip = zipAddArr[2];
                                strResTrvAgent.trCountry = cntryAddArr[2];

                                // Group
                                crGroup strResGroup = default(crGroup);
                                strResGroup.grCode = trCodeArr[4];
                                strResGroup.grName = null;
                                strResGroup.grEmail1 = emAddArr[4];
                                strResGroup.grTel1 = teleresAddArr[4];
                                strResGroup.grFax = faxAddArr[4];
                                strResGroup.grAdd1 = add1AddArr[4];
                                strResGroup.grCity = cityAddArr[4];
                                strResGroup.grZip = zipAddArr[4];
                                strResGroup.grCountry = cntryAddArr[4];

                                //booker
                                crBooker strResBooker = default(crBooker);
                                strResBooker.bkCode = 0;
                                strResBooker.bkTitle = ntTitleArr[3];

                                // Booker translation differs from the guest's in three ways. It
                                // runs even when othLang is empty. It is skipped when the given
                                // name and surname concatenate to "". A single-word result keeps
                                // the original given name with "." as the last name.
                                if (isLangconvert.Trim() == "1")
                                {
                                    try
                                    {
                                        LangTransLib.LangTrans lt = new LangTransLib.LangTrans();
                                        xMailNm = "";
                                        string fnln = "";
                                        fnln = gstNmAr[3] + " " + lsNmAr[3];
                                        string bkXname2 = gstNmAr[3] + lsNmAr[3];
                                        string fnln1 = "";
                                        try
                                        {
                                            lt.DetectLangKey = detectLangKey;
                                            if (bkXname2 != "")
                                                fnln1 = lt.fnLangTrans(rosettApiKey, fnln, othLang);
                                            else
                                                fnln1 = "";
                                        }
                                        catch (Exception ext)
                                        {
                                            fnln1 = fnln;
                                        }
                                        if (fnln1 != "")
                                        {
                                            if (fnln1.Contains(" "))
                                            {
                                                string[] fnlnArr = fnln1.Split(' ');
                                                m = fnlnArr.Length - 1;
                                                for (n = 0; n < fnlnArr.Length; n++)
                                                {
                                                    if (n == m)
                                                        chkLnm = fnlnArr[n].ToString();
                                                    else
                                                        xMailNm += fnlnArr[n].ToString() + " ";
                                                }
                                                strResBooker.bkFirstName = xMailNm;
                                                strResBooker.bkLastName = chkLnm;
                                            }
                                            else
                                            {
                                                strResBooker.bkFirstName = gstNmAr[3];
                                                strResBooker.bkLastName = ".";

                                            }
                                        }
                                        else
                                        {
                                            strResBooker.bkFirstName = gstNmAr[3];
                                            strResBooker.bkLastName = lsNmAr[3];
                                        }
                                    }
                                    catch (Exception ex7)
                                    {
                                        strResBooker.bkFirstName = gstNmAr[3];
                                        strResBooker.bkLastName = lsNmAr[3];

                                    }
                                }
                                else
                                {
                                    strResBooker.bkFirstName = gstNmAr[3];
                                    strResBooker.bkLastName = lsNmAr[3];
                                }

                                strResBooker.bkAdd1 = add1AddArr[3];
                                strResBooker.bkCity = cityAddArr[3];
                                strResBooker.bkZip = zipAddArr[3];
                                strResBooker.bkCountry = cntryAddArr[3];
                                strResBooker.bkTelOff = teleresAddArr[3];
                                strResBooker.bkFax = faxAddArr[3];
                                strResBooker.bkEmail1 = emAddArr[3];


                                //book

                                 TimeSpan tsP = adDept - adArr;


                                // Built with crStatus 5, nights taken from departure minus
                                // arrival, and rooms taken from NumberOfUnits. The empty crSegment
                                // and crBusSource set here are overwritten just below with the
                                // market code and source of business.
                                clsBookingCHMGR book1 = new clsBookingCHMGR() { crCompanyID = crCompanyID, crProfType = profType, criHResId = crsId, crPropertyID = "", crCrsNo = 0, crCrsLineNo = 0, crPmsNo = 0, crPmsLineNo = 0, crCurrency = currency, crUser = "", crArrival = adArr, crDeparture = adDept, ccArrTm = amArr, ccDeptTm = amDept, crNights = Convert.ToInt16(tsP.Days), crRooms = Convert.ToInt16(roomNo), crAdults = adutsIds, crChild1 = childIds, crChild2 = 0, crChild3 = 0, crInfant = infantIds, crPlanCode = "", crTariffAmt = trfAmts[0], crTariffAmtArr = trfAmts1, crDiscPer = 0, crDiscAmt = 0, crDiscRes = "", crDiscType = "", crSegment = "", crBusSource = "", crChannel = "", crGstType = "", crGstStatus = "", crBillInst = "", crPayMode = "", crResMode = "", crSalePers = "", crUpgRmTy = "", crUpgType = "", crUpgReason = "", crSharer = false, crRateFix = false, crGroupCode = "", crCompanyCode = "", crTrvAgentCode = "", crSourceCode = "", crVouchNo = voucherId, crRefNo = "", crResInst = guestSpReq, crGstSpReq = brInst, crStatus = 5, crTntDate = DateTime.MinValue, crDepReqDt = DateTime.MinValue, crDepReqAmt = 0, crPromotion = "", crWebRefPMS = webRefPms, crWebRefCRS = webRefCrs, crWebSource = webSrc, crWebSourceCode = resLang, crWebToken = webToken, crResGuest = strGuestC, crResCompany = strResCompany, crResTrvAgent = strResTrvAgent, crResGroup = strResGroup, crResBooker = strResBooker, crResBooker1 = strResBooker, crRMode = crResMode, crTotTrf = bkDtTrfAmt, crTax = bkDtVat, crEffectiveDateArr = effeDateArr, crExpireDateArr = expDateArr, crPortal = portRef, crOtaShrtNm = strGuestPrefLang, crChmgrMode = chmgrMode, crChmgrResId = chmgrResId, crLstChmgrIds = gfsList, crHotelCode = pmsId};


                                book1.crConString = crConString;
                                book1.crIHRateCode = strResHSpl;
                                book1.crIHRateNm = ihRateNm;


                                book1.crSegment = strMarkSeg;
                                book1.crBusSource = strBusiSrc;

                                book1.crCompanyID = crCompanyID;


                                // crPropertyID, crGdsCode, crRoomType and crRateCode are read from
                                // book1 only after this call has run on it.
                                crUId = book1.crGetGDSUserRmRt(resLang, pmsId, strResHNotes, strResHSpl, strGdsCode,conn);

                                clsGDSInterCHMGR GdsInt = new clsGDSInterCHMGR();
                                GdsInt.crConString = crConString;

                                crPropID = book1.crPropertyID;
                                crGDSCde = book1.crGdsCode;

                                // Follows the same post-URL, log and data-update sequence as the
                                // cancel path, but on conn, and logs the guest name from slot 0.
                                crPostURL = GdsInt.crSelectPostURLTrans(crCompanyID, book1.crGdsCode, pmsId.Trim(), "RS", conn);
                                crGdsSNo = GdsInt.CreateGDSLogTrans(crCompanyID.Trim(), book1.crGdsCode, pmsId, crLogDt, "RS", crPostURL, book1.crWebToken, book1.crRoomType, book1.crRateCode, crsId, gstNmAr[0], lsNmAr[0], chkInDt, chkOutDt, conn);
                                GdsInt.UpdateGDSDataTrans(crCompanyID.Trim(), book1.crGdsCode, pmsId, crLogDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, crsId, 0,conn);

                                bool books = false;

                                // A booking is attempted only when both the rate code and the room
                                // type are non-empty after the lookup.
                                if (book1.crRateCode != "" && book1.crRoomType != "")
                                {
                                    string strMsg = "";
                                    // An arrival before the account date fails the reservation
                                    // with an OTA_ResRetrieveRS error document in crData, leaving
                                    // crError unchanged.
                                    if (!book1.crChkAccDt(adArr, ref strMsg,conn))
                                    {
                                        strMsg = "Arrival Date should be greater than or equal to Account Date";
                                        XmlDocument cErrors = ErrException.crError("OTA_ResRetrieveRS", strMsg, book1.crWebToken, strTimeSpan);
                                        crData = cErrors.InnerXml.ToString();
                                        objDb.wsCloseConnection(false, true);
                                        return false;
                                    }

                                    // crResMode "N" creates the booking. Otherwise, for GDS code
                                    // RESAV with the multi-row amend indicator set, chmgrMode
                                    // MODIFY amends and NEW creates through the multi-row calls;
                                    // every other case uses the plain amend. Amend calls return an
                                    // id, and a positive id counts as success.
                                    if (crResMode == "N")
                                    {
                                        books = book1.crCreateBooking(book1.crWebToken, conn, flgInsert, rmStayLen1, rStalen1, amendInd, j, out gfsId, sortedDt, "");
                                    }
                                    else
                                    {
                                        if (crGDSCde == "RESAV" && iRAIsMulrowAmend != 0)
                                        {
                                            if (chmgrMode.ToUpper() == "MODIFY")
                                                gfsId = book1.crAmendBookingMultiRow(book1.crWebToken, conn, flgInsert, rmStayLen1, rStalen1, amendInd, j, sortedDt, pmsId, "");
                                            if (chmgrMode.ToUpper() == "NEW")
                                            {
                                                books = book1.crCreateBooking_MultiRow(book1.crWebToken, conn, flgInsert, rmStayLen1, rStalen1, amendInd, j, out gfsId, sortedDt, pmsId, "");
                                            }

                                            if (gfsId > 0)
                                                books = true;

                                        }
                                        else
                                        {
                                            gfsId = book1.crAmendBooking(book1.crWebToken, conn, flgInsert, rmStayLen1, rStalen1, amendInd, j, sortedDt, "");
                                            if (gfsId > 0)
                                                books = true;
                                        }
                                    }

                                    crData = book1.crResult;

                                    // On failure, the booking's crResult is copied to crError when
                                    // it has text. Either way the connection is closed with the
                                    // failure flags and false is returned.
                                    if (books == false)
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        if (crData == "")
                                            return false;

                                        if (crData != "")
                                        {
                                            crError = crData;
                                            return false;
                                        }
                                        else
                                            return false;
                                    }
                                }

                                else
                                {
                                    // The rate code is checked before the room type, so when both
                                    // are empty the message names the rate code.
                                    string strMsg = "";
                                    if (book1.crRateCode == "")
                                        strMsg = "Invalid Rate Code";
                                    else if (book1.crRoomType == "")
                                        strMsg = "Invalid Room Type";
                                    else if (book1.crRateCode == "" && book1.crRoomType == "")
                                        strMsg = "Invalid Room Type / Rate Code";
                                    XmlDocument cErrors = ErrException.crError("OTA_ResRetrieveRS", strMsg, book1.crWebToken, strTimeSpan);
                                    crError = cErrors.InnerXml.ToString();
                                    crData = crError;
                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                            }
                            flgInsert = true;

                        }
                        // Reached only after every room stay and rate of this reservation has
                        // succeeded.
                        objDb.wsCloseConnection(true, false);

                    }
                }
                catch (Exception e)
                {
                    // Any exception aborts the reservation. crError gets the same file-in-use
                    // mapping as in crProcessBooking, is wrapped as OTA_ResRetrieveRS XML, and the
                    // connection is closed with the failure flags.
                    if (e.ToString().Contains("The process cannot access the file"))
                        crError = "Reservation Error";
                    else
                        crError = e.ToString();
                    XmlDocument cErrors = ErrException.crError("OTA_ResRetrieveRS", crError, "", strTimeSpan);
                    crError = cErrors.InnerXml.ToString();
                    objDb.wsCloseConnection(false, true);
                    try
                    {
                        ClsDataBaseLog DbLog = new ClsDataBaseLog();
                        DbLog.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                    }
                    catch (Exception exl) { }

                    return false;
                }
            }
            // Every HotelReservation row was processed without a failure, or the table had no
            // rows.
            return true;
        }

        private bool crGetBookingStatus(DataSet cDs)
        {
            return false;
        }

        /// <summary>
        /// Builds the HTML body. Two known reason texts are replaced by shorter ones, the reason
        /// and every sm* value are HTML-encoded, and the subject line depends on whether strMode is
        /// "C". The received time is the local clock formatted dd/MM/yyyy hh:mm:ss, a 12-hour clock
        /// with no AM/PM marker. On an exception, such as a null failedRsn, the error is logged and
        /// the HTML built so far, possibly empty, is returned.
        /// </summary>
        public string fnBuildFailureMail(string failedRsn, string strMode)
        {
            StringBuilder _strMsgBldr = new StringBuilder();
            string strSubject = "";
            try
            {
                // Matched by substring, so any longer text containing these phrases is also
                // replaced.
                if (failedRsn.Contains("Reservation Error:CR_RES table doesn't have a row in wsCrsBooking method at"))
                {
                    failedRsn = "Reservation Error";
                }
                else if (failedRsn.Contains("Block Rooms not available"))
                {
                    failedRsn = "Block Rooms not available in Travel Agent Block";
                }
                if (strMode == "C")
                    strSubject = "Channel Manager Reservation failed to cancel in PMS";
                else
                    strSubject = "Channel Manager Reservation failed to create in PMS";

                _strMsgBldr.Append("<table style='width:600px;font-size:13px;'>" + "<tr>" +
                        "<td colspan='5' style='padding-bottom:20px'>" +
                            "<table style='width:100%;font-size:13px;text-align:left;'>" +
                                "<tr>" +
                                    "<td style='font-weight:bold'>Message: </td><td>" + strSubject + "</td>" +
                                "</tr>" +
                                "<tr>" +
                                    "<td style='font-weight:bold'>Failure reason: </td><td>" + System.Net.WebUtility.HtmlEncode(failedRsn) + ".</td>" +
                                "</tr>");

                if (smResSts == "")
                    _strMsgBldr.Append("<tr><td style='font-weight:bold'>Additional Info: </td><td>The system will process the booking in PMS when the issue is resolved</td></tr>");

                _strMsgBldr.Append("</table>" + "</td>" + "</tr>" + "<tr>" +
                        "<td colspan='5' style='font-weight:bold;padding-bottom:20px;text-align:center;'>" +
                            "Reservation Details" +
                        "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td style='font-weight:bold'>Guest Name:</td>" +
                        "<td colspan='4'>" + System.Net.WebUtility.HtmlEncode(smgstNm) + "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td style='font-weight:bold'>Channel Res. No.:</td>" +
                        "<td>" + System.Net.WebUtility.HtmlEncode(smChnlCRSNo) + "</td>" +
                        "<td style='width=30px;'></td>" +
                        "<td style='font-weight:bold;padding-left:10px;'>OTA Booking No.:</td>" +
                        "<td> </td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td style='font-weight:bold'>Room Type:</td>" +
                        "<td>" + System.Net.WebUtility.HtmlEncode(smrmType) + "</td>" +
                        "<td style='width=30px;'></td>" +
                        "<td style='font-weight:bold;padding-left:10px;'>Rate Type: </td>" +
                        "<td>" + System.Net.WebUtility.HtmlEncode(smrtType) + "</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td style='font-weight:bold'>Check-in: </td>" +
                    "<td>" + System.Net.WebUtility.HtmlEncode(smchkIn) + "</td>" +
                    "<td style='width=30px;'></td>" +
                    "<td style='font-weight:bold;padding-left:10px;'>Check-Out:</td><td>" + System.Net.WebUtility.HtmlEncode(smchkOut) + "</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td style='font-weight:bold'>Hotel Code/Name:</td><td>" + System.Net.WebUtility.HtmlEncode(smHotelNm) + "</td>" +
                    "<td style='width=30px;'></td>" +
                    "<td style='font-weight:bold;padding-left:10px;'>Booking Recd. On:</td><td>" + System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + "</td>" +
                    "</tr>" +
                    "<tr><td colspan='5' style='padding-top:40px'>Note: This is a system generated email </td></tr>" +
                    " </table>");
            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog DbLog = new ClsDataBaseLog();
                    DbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception exl) { }
            }

            return _strMsgBldr.ToString();
        }

        /// <summary>
        /// A non-blank WPosting replaces ErrMsg as the failure reason. isTLS "2" sends directly
        /// through System.Net.Mail with SSL, and any other value goes through objMail.wMailVB with
        /// SSLInd. Errors are logged, not rethrown, so the caller gets no signal that a send
        /// failed.
        /// </summary>
        public void SendMail(string ErrMsg, string WPosting, string SMTPIP, int SMTPPort, bool mailAuth, string AuthUserID, string AuthPwd, string FromEmailID, string ToEmailID, string CC1, string BCC, int SSLInd, string strMode,string isTLS)
        {
            string strSubject = "";
            try
            {
                // WPosting must be non-null: Trim on null throws, the error is logged, and no mail
                // is sent.
                if (WPosting.Trim().Length > 0)
                {
                    ErrMsg = WPosting;
                }

                if (strMode == "C")
                    strSubject = "Channel Manager Reservation failed to cancel in PMS";
                else
                    strSubject = "Channel Manager Reservation failed to create in PMS";
                if (isTLS != "2")
                {
                    objMail.wMailVB(SMTPIP.Trim(), SMTPPort, mailAuth, AuthUserID, AuthPwd, FromEmailID, ToEmailID, CC1.Trim(), BCC.Trim(), strSubject, fnBuildFailureMail(ErrMsg, strMode), SSLInd);
                }
                else if (isTLS == "2")
                {
                    string body = "";
                    body = fnBuildFailureMail(ErrMsg, strMode);
                    // MailMessage(string, string) accepts several recipients only when they are
                    // comma-separated, so semicolons are converted.
                    if(ToEmailID.Contains(";")) 
                        ToEmailID = ToEmailID.Replace(";", ",");
                    System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(FromEmailID, ToEmailID);
                    message.Subject = strSubject;
                    message.IsBodyHtml = true;
                    // The body is attached as a text/html alternate view, in addition to
                    // IsBodyHtml being set.
                    System.Net.Mail.AlternateView htmlView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(body.ToString(), null, "text/html");
                    message.AlternateViews.Add(htmlView);
                    System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(SMTPIP.Trim(), Convert.ToInt32(SMTPPort));
                    smtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    smtp.Credentials = new System.Net.NetworkCredential(AuthUserID, AuthPwd);
                    smtp.EnableSsl = true;
                    // ServicePointManager settings are process-wide, so these lines change the
                    // allowed TLS versions and certificate checking for every later connection in
                    // the process. The callback accepts a certificate only when there are no
                    // policy errors.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

                    smtp.Send(message); 
                }
            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog DbLog = new ClsDataBaseLog();
                    DbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception exl) { }
            }
        }

        /// <summary>
        /// Writes to LogFile/clsInterLogFile.txt under the application base directory, creating the
        /// folder and the file when they are missing. The first write heads the file with its own
        /// last-write time and its path; later writes append "Date :" with the current time and the
        /// message. Failures are rethrown as a new Exception carrying the original message and
        /// stack trace.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {

            string strPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string logfilename = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/clsInterLogFile.txt";

            try
            {

                if (!System.IO.Directory.Exists(strPath))
                {
                    System.IO.Directory.CreateDirectory(strPath);
                }


                if (!System.IO.File.Exists(logfilename))
                {
                    using (System.IO.StreamWriter sw = System.IO.File.CreateText(logfilename))
                    {
                        sw.WriteLine(System.IO.File.GetLastWriteTime(logfilename) + Environment.NewLine + logfilename + Environment.NewLine + Logerrors);
                    }
                }

                else
                {
                    System.IO.File.AppendAllText(logfilename, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception exf)
            {
                throw new Exception(exf.Message + exf.StackTrace);
            }
        }

        /// <summary>
        /// Static, so one value is shared by every instance and thread. It is set only on the
        /// cancel path, from the current culture's short date pattern.
        /// </summary>
        private static bool IsDBool = false;
    }
}
