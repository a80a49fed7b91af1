/*
 * Takes one inbound hotel-reservation XML message, loads it into a DataSet with ReadXml, and turns
 * it into a booking, cancellation or modification through clsBookingSTM and clsGDSInterSTM.
 * crProcessBooking is the entry point. crValidateBooking sets crResMode from ResStatus and checks
 * that the needed element tables exist. crCreateBooking then walks the tables, checks availability
 * for modifications, and dispatches: a new booking goes to fnCallBook_Modify, a cancellation to
 * fnCallCancelBook, and a modification runs a cancellation followed by a new booking. Results come
 * back through crData and crError, and several fields (crResMode, iHotelCode, iIDHotelMsgID,
 * ExCrsNo, ExPmsNo, the crRpt values) carry state between steps, so the steps depend on running in
 * that order on one instance.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using wsInit;
using Newtonsoft.Json;
using CommonFunction;
using LangTransLib;


namespace ChannelManagerLib
{
    /// <summary>
    /// All per-message state lives in instance fields that each call overwrites. Only the log
    /// writer takes a lock, so concurrent calls on one instance share and overwrite those fields.
    /// </summary>
    public class clsInterSTM
    {
        /// <summary>
        /// Shared database helper. crProcessBooking uses it for a plain query, fnCallBook_Modify
        /// opens a transactional command on it for each room stay, and crCreateBooking's catch
        /// closes it with (false, true).
        /// </summary>
        private clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Static, so LogFileErr_1 serializes writes from every instance of this class in the
        /// process to the single log file.
        /// </summary>
        private static readonly object logFileLock = new object();
        /// <summary>
        /// Backing fields of the public properties below. The private fields declared after the
        /// properties hold the working state of the message being processed.
        /// </summary>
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
        private string _crGdsDataDt;
        private int _crGdsDataSNo;
        private string _strGdsCode;
        private string _isLangconvert;
        private string _msdnClintSecKey;
        private string _othLanglst;
        private string _crSoapUserIdInter;
        private string _crSoapPswInter;
        private string _iIDHotelMsgID;
        private string _crEchoTknInter;
        private string _crRptGstNm;
        private string _crRptGstLastNm;
        private string _crRptArrDt;
        private string _crRptDeptDt;
        private string _crRmNotAvailType;
        private string _detectLangKey;
        private string _rosettApiKey;
        private string _othLang;
        private string _PropertyIdInter;

        /// <summary>
        /// Carries failure text back to the caller: a plain message such as "Element Missing -
        /// RoomStay", full exception text, or the InnerXml of an error document built by
        /// clsExceptionSTM.crError.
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
        /// Reply payload. It is set from clsBookingSTM.crResult after a booking or cancellation, or
        /// to an error document's InnerXml. crProcessBooking clears it at the start of each
        /// message.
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
        /// Must be set before crProcessBooking runs. It is copied into every clsBookingSTM and
        /// clsGDSInterSTM created here and is used to open objDb.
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
        /// Overwritten with the return value of crGetGDSUserRmRt or crGetGDSUserRmRtTran during
        /// processing, then passed on to UpdateGDSData or UpdateGDSDataTrans.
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

        /// <summary>
        /// Caller-supplied hotel code, copied into iHotelCode by crCreateBooking. For non-cancel
        /// messages iHotelCode is later replaced by BasicPropertyInfo/HotelCode, so only a
        /// cancellation keeps relying on this value.
        /// </summary>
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

        /// <summary>
        /// Goes into the CR_GDS query (with quotes doubled), every post-URL, GDS log and tax
        /// lookup, and each database log entry. Trim is called on it in several places, so it needs
        /// a non-null value before a message is processed.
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
        /// Set from the trimmed fLocId by xmlFetch_STMDR, and overwritten from
        /// clsBookingSTM.crPropertyID after each booking or cancellation.
        /// </summary>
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

        /// <summary>
        /// Set to strGdsCode when a booking starts, then to the booking object's crGdsCode. The
        /// database logger receives it as the code in its entries.
        /// </summary>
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
        /// Current date in YYYYMMDD form from csDate.wFormatDate. It is refreshed before each GDS
        /// log row is created.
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
        /// Number returned by CreateGDSLog or CreateGDSLogTran. It is passed back into
        /// UpdateGDSData or UpdateGDSDataTrans for the same message.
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
        /// Post URL chosen by crSelectPostURL or crSelectPostURLTran for the company, code and
        /// hotel with type "RS". It is then written into the GDS log row.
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
        /// Message mode: "N" for ResStatus Book, "C" for Cancel, "A" for Modify, set by
        /// crValidateBooking. During a modification crCreateBooking switches it to "C" for the
        /// cancel step and to "N" for the rebook, because fnCallBook_Modify reads this field to
        /// choose its call. The error path restores actualMode.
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
        /// Supplied by the caller and passed unchanged to UpdateGDSData or UpdateGDSDataTrans,
        /// together with crGdsDataSNo.
        /// </summary>
        public string crGdsDataDt
        {
            get
            {
                return _crGdsDataDt;
            }
            set
            {
                _crGdsDataDt = value;
            }
        }

        /// <summary>
        /// Passed unchanged to UpdateGDSData or UpdateGDSDataTrans, together with crGdsDataDt.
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
        /// Code used for every lookup in this class: post URL, room type id, tax setting and user
        /// mapping. crGDSCde is reset from it when a booking starts.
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
        /// Only the value "1" (after Trim) turns on name translation in fnCallBook_Modify. Trim is
        /// called without a null check, so this must be set before a booking is built.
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

        public string msdnClintSecKey
        {
            get
            {
                return _msdnClintSecKey;
            }
            set
            {
                _msdnClintSecKey = value;
            }
        }

        public string othLanglst
        {
            get
            {
                return _othLanglst;
            }
            set
            {
                _othLanglst = value;
            }
        }

        /// <summary>
        /// Copied into every clsBookingSTM and into each error document built by
        /// clsExceptionSTM.crError.
        /// </summary>
        public string crSoapUserIdInter
        {
            get
            {
                return _crSoapUserIdInter;
            }
            set
            {
                _crSoapUserIdInter = value;
            }
        }

        public string crSoapPswInter
        {
            get
            {
                return _crSoapPswInter;
            }
            set
            {
                _crSoapPswInter = value;
            }
        }

        /// <summary>
        /// Message id taken from the UniqueID row with Type 16, or from the second UniqueID row in
        /// fnCallCancelBook. It is echoed into every error document and booking object.
        /// </summary>
        public string iIDHotelMsgID
        {
            get
            {
                return _iIDHotelMsgID;
            }
            set
            {
                _iIDHotelMsgID = value;
            }
        }

        /// <summary>
        /// Becomes pObjBook.crWebToken for new bookings. That token is then passed to the GDS log
        /// and to the create call.
        /// </summary>
        public string crEchoTknInter
        {
            get
            {
                return _crEchoTknInter;
            }
            set
            {
                _crEchoTknInter = value;
            }
        }

        /// <summary>
        /// The four crRpt values feed the GDS log row. For cancellations crCreateBooking fills the
        /// names and dates from the first PersonName and TimeSpan rows, and fnCallBook_Modify
        /// refreshes the dates for each room stay.
        /// </summary>
        public string crRptGstNm
        {
            get
            {
                return _crRptGstNm;
            }
            set
            {
                _crRptGstNm = value;
            }
        }

        public string crRptGstLastNm
        {
            get
            {
                return _crRptGstLastNm;
            }
            set
            {
                _crRptGstLastNm = value;
            }
        }

        public string crRptArrDt
        {
            get
            {
                return _crRptArrDt;
            }
            set
            {
                _crRptArrDt = value;
            }
        }

        public string crRptDeptDt
        {
            get
            {
                return _crRptDeptDt;
            }
            set
            {
                _crRptDeptDt = value;
            }
        }

        public string crRmNotAvailType
        {
            get
            {
                return _crRmNotAvailType;
            }
            set
            {
                _crRmNotAvailType = value;
            }
        }

        /// <summary>
        /// Assigned to LangTrans.DetectLangKey before each translation call.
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
        /// Target language for fnLangTrans. An empty value skips translation of the guest name, but
        /// it is still passed for the booker name.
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

        /// <summary>
        /// Becomes crPropertyID of each new booking object. crPropID is then read back from that
        /// object.
        /// </summary>
        public string PropertyIdInter
        {
            get
            {
                return _PropertyIdInter;
            }
            set
            {
                _PropertyIdInter = value;
            }
        }


        /// <summary>
        /// Market segment and source of business, read once from the first RoomStay row in
        /// fnCallBook_Modify. Because they are kept in fields, every booking of the message gets
        /// the same pair.
        /// </summary>
        private string strMarkSeg = "";
        private string strBusiSrc = "";
        /// <summary>
        /// Records the mode the message arrived with ("A" or "C") while crResMode is switched
        /// during a modification. It goes to the booking layer as crActualMode and to the error
        /// reply.
        /// </summary>
        private string actualMode = "";
        /// <summary>
        /// Hotel code in use. It is seeded from crHotelCode, then replaced by
        /// BasicPropertyInfo/HotelCode. fnCallCancelBook and crCreateBooking call Trim on it, so a
        /// null value there throws.
        /// </summary>
        private string iHotelCode = null;
        /// <summary>
        /// ExCrsNo and ExPmsNo are the numbers returned by the cancellation step (crCrsNo and
        /// crExPmsRNo). A following rebook hands them to clsBookingSTM as crExCrsNo and crExPmsRNo.
        /// </summary>
        private int ExCrsNo = 0;
        private int ExPmsNo = 0;
        /// <summary>
        /// Added to the deposit amount computed for the first room stay of each booking.
        /// </summary>
        private decimal PreviousDepositAmt = 0;

        public clsInterSTM()
        {
        }

        /// <summary>
        /// Builds a fetch request through clsBookingSTM.xmlBuildFetch_STMDR with this instance's
        /// connection string and strGdsCode, and records the trimmed location id in crPropID. Any
        /// exception, including one from a null fLocId, is written to the database log and the
        /// method returns an empty string, so callers must read "" as failure.
        /// </summary>
        public string xmlFetch_STMDR(string fUsr, string fPwd, string fLocId, string fAid, string FetXmlType, string crEchoTkn)
        {
            string FetXml = "";

            try
            {
                clsBookingSTM objXd = new clsBookingSTM();
                objXd.crConString = crConString;

                crPropID = fLocId.Trim();

                FetXml = objXd.xmlBuildFetch_STMDR(fUsr, fPwd, fLocId, fAid, strGdsCode, FetXmlType, crEchoTkn);

            }
            catch (Exception ex)
            {
                try
                {
                    // A failure while logging is swallowed, so the method still returns its empty
                    // result.
                    CommonFunction.ClsDataBaseLog cdblog = new CommonFunction.ClsDataBaseLog();
                    cdblog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, strGdsCode, crConString, strGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex1) { }
            }

            return FetXml;
        }

        /// <summary>
        /// Entry point for one message. It returns false when the connection string is empty, when
        /// booking fails, when an exception occurs, or when validation fails; on a validation
        /// failure crData holds the validation message.
        /// </summary>
        public bool crProcessBooking(string cData)
        {
            StringReader srI;
            DataSet dsI;
            DataTable dtBook;

            try
            {
                if (crConString == "") { crError = "Connection property Missing"; return false; }

                // Both outputs are cleared first, so a reused instance does not return text left
                // over from an earlier message.
                crError = "";
                crData = "";

                // ReadXml infers one DataTable per nested or repeating element and links each
                // child row to its parent through a generated <Parent>_Id column numbered from 0.
                // Every later Select("X_Id = n") in this class walks those links.
                srI = new StringReader(cData);
                dsI = new DataSet();
                dsI.ReadXml(srI);

                // Validation also sets crResMode, which is then passed to crCreateBooking as its
                // mode.
                if (crValidateBooking(dsI))
                {
                    if (crCreateBooking(dsI, crResMode) == false)
                    {
                        // Keeps any reply document already placed in crData. Only when none was
                        // set does the caller get the plain crError text.
                        if (crData == "") crData = crError;

                        return false;
                    }

                    return true;
                }
                else
                {

                    string strRetMsg = "";
                    clsCommonData objcom = new clsCommonData();

                    crData = crError;

                    dtBook = dsI.Tables["UniqueID"];
                    if (dtBook == null)
                        return false;

                    // When several UniqueID rows exist, the ID of the last row is the one kept.
                    string UNID2 = string.Empty;
                    foreach (DataRow dr in dtBook.Rows)
                    {
                        UNID2 = dr["ID"].ToString();
                        UNID2 = objcom.RemoveSQLInjectionChar(UNID2, ref strRetMsg);
                    }

                    // The company id is trimmed and its single quotes doubled before it goes into
                    // the SQL literal. Only rows with A_IND=1 are read.
                    String strSql = "SELECT G_CODE,L_UID,C_ID FROM CR_GDS" + " WHERE COMPANY_ID='" + crCompanyID.Trim().Replace("'", "''") + "' AND A_IND=1";

                    objDb.wsOpenConnection(crConString);

                    DataTable dtGds;
                    dtGds = objDb.wsGetRows(strSql);
                    if (dtGds.Rows.Count != 0)
                    {
                        clsBookingSTM objBkEdit = new clsBookingSTM();
                        objBkEdit.criHResId = UNID2;
                        objBkEdit.crUser = dtGds.Rows[0]["L_UID"].ToString().Trim();
                        objBkEdit.crGdsCode = dtGds.Rows[0]["G_CODE"].ToString().Trim();
                    }
                    objDb.wsCloseConnection();

                    return false;
                }
            }
            catch (Exception ex)
            {
                clsGDSInterSTM objGds1 = new clsGDSInterSTM();
                objGds1.crConString = crConString;

                // The full exception text, including the stack trace, goes to crError, while only
                // the message goes to the database log.
                crError = ex.ToString();
                try
                {
                    CommonFunction.ClsDataBaseLog cdblog = new CommonFunction.ClsDataBaseLog();
                    cdblog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception ex1) { }

                return false;
            }
        }

        /// <summary>
        /// Sets crResMode from the first HotelReservation row's ResStatus, then checks that the
        /// element tables exist. It stops at the first missing one and names it in crError. A
        /// cancellation needs only HotelReservation, BookingChannel, ResGlobalInfo and UniqueID;
        /// every other mode needs the full room, rate, guest and profile chain. Only table presence
        /// is checked here; whether rows link to the right parents is checked later in
        /// crCreateBooking and fnCallBook_Modify.
        /// </summary>
        private bool crValidateBooking(DataSet cDs)
        {
            DataTable dtNode = new DataTable();
            string str = "";

            dtNode = cDs.Tables["HotelReservation"];
            if (dtNode != null && dtNode.Rows.Count > 0)
            {
                str = dtNode.Rows[0]["ResStatus"].ToString().Trim();

                // Any ResStatus other than these three leaves crResMode unchanged.
                if (str == "Book")
                    crResMode = "N";
                else if (str == "Cancel")
                    crResMode = "C";
                else if (str == "Modify")
                    crResMode = "A";
            }


            if (clsUtil.wsFindTable(cDs, "HotelReservation") == false)
            {
                crError = "Element Missing - HotelReservation";
                return false;
            }

            if (clsUtil.wsFindTable(cDs, "BookingChannel") == false)
            {
                crError = "Element Missing - BookingChannel";
                return false;
            }

            if (clsUtil.wsFindTable(cDs, "ResGlobalInfo") == false)
            {
                crError = "Element Missing - ResGlobalInfo";
                return false;
            }

            if (clsUtil.wsFindTable(cDs, "UniqueID") == false)
            {
                crError = "Element Missing - UniqueID";
                return false;
            }

            // Relies on crResMode having been set above. "C" skips all room, rate and guest
            // checks.
            if ((crResMode != "C"))
            {
                if (clsUtil.wsFindTable(cDs, "RoomStays") == false)
                {
                    crError = "Element Missing - RoomStays";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "RoomStay") == false)
                {
                    crError = "Element Missing - RoomStay";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "RoomTypes") == false)
                {
                    crError = "Element Missing - RoomTypes";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "RoomType") == false)
                {
                    crError = "Element Missing - RoomType";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "RoomRates") == false)
                {
                    crError = "Element Missing - RoomRates";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "RoomRate") == false)
                {
                    crError = "Element Missing - RoomRate";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "Rates") == false)
                {
                    crError = "Element Missing - Rates";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "Rate") == false)
                {
                    crError = "Element Missing - Rate";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "GuestCounts") == false)
                {
                    crError = "Element Missing - GuestCounts";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "GuestCount") == false)
                {
                    crError = "Element Missing - GuestCount";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "TimeSpan") == false)
                {
                    crError = "Element Missing - TimeSpan";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "Total") == false)
                {
                    crError = "Element Missing - Total";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "BasicPropertyInfo") == false)
                {
                    crError = "Element Missing - BasicPropertyInfo";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "ResGuests") == false)
                {
                    crError = "Element Missing - ResGuests";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "ResGuest") == false)
                {
                    crError = "Element Missing - ResGuest";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "Profiles") == false)
                {
                    crError = "Element Missing - Profiles";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "ProfileInfo") == false)
                {
                    crError = "Element Missing - ProfileInfo";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "Profile") == false)
                {
                    crError = "Element Missing - Profile";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "Customer") == false)
                {
                    crError = "Element Missing - Customer";
                    return false;
                }

                if (clsUtil.wsFindTable(cDs, "PersonName") == false)
                {
                    crError = "Element Missing - PersonName";
                    return false;
                }
            }
            return true;
        }

        private string crFindMode(string crTblName)
        {
            string crFindMode = string.Empty;

            switch (crTblName ?? "")
            {
                case "OTA_HotelResNotifRQ":
                    crFindMode = "N";
                    break;
                case "OTA_HotelResModifyNotifRQ":
                    crFindMode = "A";
                    break;
                case "OTA_CancelRQ":
                    crFindMode = "C";
                    break;
                default:
                    crFindMode = "";
                    break;
            }

            return crFindMode;
        }

        /// <summary>
        /// First pass over the message. For each HotelReservation it resolves the UniqueID,
        /// ResGlobalInfo and RoomStays links and gathers report data for cancellations. For
        /// modifications it checks every room stay's room type and availability against the PMS
        /// before anything is changed. A missing link returns false, usually with an "Element
        /// Missing" text. It then dispatches by mode, and any exception becomes an error document
        /// in crError, rolls back objDb and clears crResMode.
        /// </summary>
        private bool crCreateBooking(DataSet cDs, string Mode)
        {
            XmlDocument xmldoc = new XmlDocument();
            clsExceptionSTM objXd1 = new clsExceptionSTM();

            clsCommonData objcom = new clsCommonData();
            string strRetMsg1 = "";
            string tempd = null;
            string strCompName = null;
            string strCmpCode = "";

            DataTable dt1;
            int ParentId1;
            int ParentId2;

            string strHResId = null;
            DateTime dtResDt;
            string strRmType = null;
            int drSingles = 0;
            string strAdCode = null;
            byte intAdults = 0;
            byte bytChild1 = 0;
            byte bytChild2 = 0;
            DateTime dtDocDt;
            DateTime dtDepDt;
            string strArrTm = string.Empty;
            string strDepTm = string.Empty;
            string strPortal = string.Empty;
            string[] strGstNm = new string[5];
            string[] strGstLNm = new string[5];

            DataRow[] dr3;
            int intRoomStayCnt = 0;
            bool blnResult = false;
            clsBookingSTM objBk1;

            try
            {
                // Company name and code come from the first CompanyName row. A table with no rows
                // throws here and ends in the catch below.
                dt1 = cDs.Tables["CompanyName"];
                if (dt1 != null)
                {
                    strCompName = dt1.Rows[0]["CompanyName_Text"].ToString().Trim();
                    strCompName = objcom.RemoveSQLInjectionChar(strCompName, ref strRetMsg1);

                    strCmpCode = dt1.Rows[0]["Code"].ToString().Trim();
                    strCmpCode = objcom.RemoveSQLInjectionChar(strCmpCode, ref strRetMsg1);

                }

                dt1 = cDs.Tables["HotelReservation"];

                // The body reassigns dt1 to other tables. The foreach keeps enumerating the
                // HotelReservation rows it started on, because it holds its own reference to that
                // row collection.
                foreach (DataRow dt in dt1.Rows)
                {
                    ParentId1 = 0;
                    ParentId2 = 0;

                    // Convert.ToInt16 throws for ids above 32767. Here and in every later id
                    // conversion, that exception ends in the catch and becomes an error reply.
                    ParentId1 = Convert.ToInt16(dt["HotelReservation_Id"]);

                    if ((Mode == "N"))
                        dtResDt = Convert.ToDateTime(dt["CreateDateTime"]);

                    //UniqueID
                    dt1 = cDs.Tables["UniqueID"];
                    if (dt1 == null)
                        return false;
                    // The reservation id is the ID of the UniqueID row with Type 14 under this
                    // reservation. Without such a row the message is rejected.
                    var drr2 = dt1.Select("HotelReservation_Id = " + ParentId1 + " and Type=14");
                    if (drr2.Length == 0)
                    {
                        crError = "Element Missing - HotelReservation/UniqueID";
                        return false;
                    }

                    if (drr2.Length > 0)
                    {
                        strHResId = drr2[0]["ID"].ToString().Trim();
                        strHResId = objcom.RemoveSQLInjectionChar(strHResId, ref strRetMsg1);
                    }

                    // A Type 16 row, if present, supplies the message id echoed in replies. A
                    // lookup error keeps the previous value.
                    try
                    {
                        //Message Guid
                        drr2 = dt1.Select("HotelReservation_Id = " + ParentId1 + " and Type=16");
                        if (drr2.Length > 0)
                        {
                            iIDHotelMsgID = drr2[0]["ID"].ToString().Trim();
                            iIDHotelMsgID = objcom.RemoveSQLInjectionChar(iIDHotelMsgID, ref strRetMsg1);
                        }
                    }
                    catch (Exception ex) { }

                    //Mandatory -- start
                    dt1 = cDs.Tables["ResGlobalInfo"];
                    if (dt1 == null)
                        return false;
                    // A reservation without a ResGlobalInfo row returns false with crError still
                    // empty, so crProcessBooking ends up with an empty crData.
                    var drr1 = dt1.Select("HotelReservation_Id = " + ParentId1);
                    if (drr1.Length == 0)
                        return false;
                    ParentId2 = Convert.ToInt16(drr1[0]["ResGlobalInfo_Id"]);
                    //Mandatory -- end

                    //RoomStays
                    dt1 = cDs.Tables["RoomStays"];
                    // A cancellation may omit RoomStays. Every other mode needs the table, and
                    // needs a row under this reservation whenever the table exists.
                    if (dt1 == null)
                    {
                        if ((Mode != "C"))
                            return false;
                    }
                    int ParentId3 = 0;
                    if (dt1 != null)
                    {
                        drr1 = dt1.Select("HotelReservation_Id = " + ParentId1);
                        if (drr1.Length == 0)
                        {
                            crError = "Element Missing - RoomStays";
                            return false;
                        }
                        ParentId3 = Convert.ToInt16(drr1[0]["RoomStays_Id"]);
                    }

                    // For cancellations, the guest name and stay dates are collected only for the
                    // GDS log that fnCallCancelBook writes. The lookups use id 0, the first
                    // Customer and RoomStay ReadXml numbered. Exceptions here are swallowed so a
                    // cancellation goes ahead without report data, but the explicit returns inside
                    // still end the method with false.
                    try
                    {
                        if ((Mode == "C"))
                        {
                            int gs = 0;

                            dt1 = cDs.Tables["PersonName"];
                            if (dt1 == null)
                                return false;
                            var drr7 = dt1.Select("Customer_Id = " + gs);
                            if (drr7.Length == 0)
                                return false;


                            strGstNm[0] = drr7[0]["GivenName"].ToString();
                            strGstNm[0] = objcom.RemoveSQLInjectionChar(strGstNm[0], ref strRetMsg1);

                            // The given name is cut to 30 characters; the surname is not.
                            if (strGstNm[0].Length > 30)
                                strGstNm[0] = strGstNm[0].Substring(0, 30);

                            strGstLNm[0] = drr7[0]["Surname"].ToString();
                            strGstLNm[0] = objcom.RemoveSQLInjectionChar(strGstLNm[0], ref strRetMsg1);

                            crRptGstNm = strGstNm[0];
                            crRptGstLastNm = strGstLNm[0];


                            //TimeSpan
                            dt1 = cDs.Tables["TimeSpan"];
                            if (dt1 != null)
                            {
                                dr3 = dt1.Select("RoomStay_Id = " + gs);
                                if (dr3.Length == 0)
                                {
                                    crError = "Element Missing - TimeSpan";
                                    return false;
                                }
                                // A Start value of the form "<date>T<time>" is split at 'T'. The
                                // date part is converted and kept for the report, and the time
                                // part goes to strArrTm. Without a 'T', the whole value is
                                // converted and reported.
                                var tmp3 = dr3[0]["Start"].ToString().Trim().Split('T');
                                if (tmp3.Length > 1)
                                {
                                    dtDocDt = Convert.ToDateTime(tmp3[0]);
                                    strArrTm = tmp3[1];
                                    crRptArrDt = tmp3[0];
                                }
                                else
                                {
                                    dtDocDt = Convert.ToDateTime(dr3[0]["Start"]);
                                    crRptArrDt = dr3[0]["Start"].ToString();
                                }
                                // End is split the same way as Start: the date part gives the
                                // departure day and the report departure, and the time part goes
                                // to strDepTm.
                                var tmp4 = dr3[0]["End"].ToString().Trim().Split('T');
                                if (tmp4.Length > 1)
                                {
                                    dtDepDt = Convert.ToDateTime(tmp4[0]);
                                    strDepTm = tmp4[1];
                                    crRptDeptDt = tmp4[0];
                                }
                                else
                                {
                                    dtDepDt = Convert.ToDateTime(dr3[0]["End"]);
                                    crRptDeptDt = dr3[0]["End"].ToString();

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    { }

                    //RoomStay
                    dt1 = cDs.Tables["RoomStay"];
                    // The RoomStay rows under the RoomStays found above. Their count decides later
                    // which modify branch runs, and for a cancellation drr1 may be empty or null,
                    // which skips the per-stay checks.
                    if (dt1 == null)
                    {
                        if ((Mode != "C"))
                            return false;
                    }
                    if (dt1 != null)
                    {
                        drr1 = dt1.Select("RoomStays_Id = " + ParentId3);
                        if (drr1.Length == 0)
                        {
                            if ((Mode != "C"))
                            {
                                crError = "Element Missing - RoomStay";
                                return false;
                            }
                        }
                        intRoomStayCnt = drr1.Length;
                    }
                    else
                    {
                        drr1 = null;
                    }

                    clsGDSInterSTM objGds;

                    objBk1 = new clsBookingSTM();
                    objGds = new clsGDSInterSTM();
                    objGds.crConString = crConString;

                    objBk1.crConString = crConString;
                    // Timestamp with milliseconds and UTC offset. The availability error replies
                    // below reuse it.
                    objBk1.crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    objBk1.crSoapUserId = crSoapUserIdInter;
                    objBk1.crSoapPsw = crSoapPswInter;
                    objBk1.criHResId = strHResId;
                    objBk1.criHRMsgId = iIDHotelMsgID;
                    objBk1.crRMode = Mode;

                    // crGDSCde and crLogDt are reset for this message. iHotelCode starts from the
                    // caller's crHotelCode and is replaced further down from BasicPropertyInfo for
                    // non-cancel messages.
                    crGDSCde = strGdsCode;
                    DateTime logDt = DateTime.Now;
                    crLogDt = csDate.wFormatDate(logDt, csDate.wDateFormat.YYYYMMDD, false);
                    iHotelCode = crHotelCode;
                    // crSelectPostURL is called with iHotelCode.Trim(), so a null crHotelCode
                    // throws here and ends in the catch.
                    crPostURL = objGds.crSelectPostURL(crCompanyID, strGdsCode, iHotelCode.Trim(), "RS");

                    if ((drr1 != null))
                    {
                        // Per-stay checks. The guest counts are read here too, but what a
                        // modification needs is the room type, unit count and dates used for the
                        // availability check.
                        for (int lngNtstay = 0; lngNtstay < drr1.Length; lngNtstay++)
                        {
                            int ParentId4 = Convert.ToInt16(drr1[lngNtstay]["RoomStay_Id"]);

                            //GuestCounts
                            dt1 = cDs.Tables["GuestCounts"];
                            if (dt1 != null)
                            {
                                dr3 = dt1.Select("RoomStay_Id = " + ParentId4);
                                if (dr3.Length == 0)
                                {
                                    crError = "Element Missing - GuestCounts";
                                    return false;
                                }

                                int ParentId5 = Convert.ToInt16(dr3[0]["GuestCounts_Id"]);

                                //GuestCount
                                dt1 = cDs.Tables["GuestCount"];
                                if (dt1 == null)
                                    return false;
                                dr3 = dt1.Select("GuestCounts_Id = " + ParentId5);
                                if (dr3.Length == 0)
                                {
                                    crError = "Element Missing - GuestCount";
                                    return false;
                                }

                                // For each AgeQualifyingCode the last GuestCount row wins. Codes
                                // other than 10, 8 and 7 are ignored, and a Count above 255 throws
                                // in Convert.ToByte.
                                for (int i = 0; i < dr3.Length; i++)
                                {
                                    strAdCode = dr3[i]["AgeQualifyingCode"].ToString();
                                    if (strAdCode == "10")
                                        intAdults = Convert.ToByte(dr3[i]["Count"]);
                                    if (strAdCode == "8")
                                        bytChild1 = Convert.ToByte(dr3[i]["Count"]);
                                    if (strAdCode == "7")
                                        bytChild2 = Convert.ToByte(dr3[i]["Count"]);
                                }
                            }

                            //TimeSpan
                            dt1 = cDs.Tables["TimeSpan"];
                            if (dt1 == null)
                                return false;
                            var dr4 = dt1.Select("RoomStay_Id = " + ParentId4);
                            if (dr4.Length == 0)
                            {
                                crError = "Element Missing - TimeSpan";
                                return false;
                            }
                            // Same 'T' split as above. Only the date part is converted, so the
                            // availability check works on whole days.
                            var tmp = dr4[0]["Start"].ToString().Trim().Split('T');
                            if (tmp.Length > 1)
                            {
                                dtDocDt = Convert.ToDateTime(tmp[0]);
                                strArrTm = tmp[1];
                            }

                            else
                                dtDocDt = Convert.ToDateTime(dr4[0]["Start"]);

                            var tmp1 = dr4[0]["End"].ToString().Trim().Split('T');
                            if (tmp1.Length > 1)
                            {
                                dtDepDt = Convert.ToDateTime(tmp1[0]);
                                strDepTm = tmp1[1];
                            }
                            else
                                dtDepDt = Convert.ToDateTime(dr4[0]["End"]);


                            //RoomTypes
                            dt1 = cDs.Tables["RoomTypes"];
                            if (dt1 == null)
                                return false;

                            var dr5 = dt1.Select("RoomStay_Id = " + ParentId4);
                            if (dr5.Length == 0)
                            {
                                crError = "Element Missing - RoomTypes";
                                return false;
                            }

                            int ParentId6 = Convert.ToInt16(dr5[0]["RoomTypes_Id"]);

                            //RoomType
                            dt1 = cDs.Tables["RoomType"];
                            if (dt1 == null)
                                return false;
                            dr3 = dt1.Select("RoomTypes_Id = " + ParentId6);
                            if (dr3.Length == 0)
                            {
                                crError = "Element Missing - RoomType";
                                return false;
                            }
                            strRmType = dr3[0]["RoomTypeCode"].ToString();


                            //RoomRates
                            dt1 = cDs.Tables["RoomRates"];
                            if (dt1 == null)
                                return false;

                            dr3 = dt1.Select("RoomStay_Id = " + ParentId4);
                            if (dr3.Length == 0)
                            {
                                crError = "Element Missing - RoomRates";
                                return false;
                            }
                            int ParentId7 = Convert.ToInt16(dr3[0]["RoomRates_Id"]);

                            //RoomRate
                            dt1 = cDs.Tables["RoomRate"];
                            if (dt1 == null)
                                return false;
                            dr3 = dt1.Select("RoomRates_Id = " + ParentId7);
                            if (dr3.Length == 0)
                            {
                                crError = "Element Missing - RoomRate";
                                return false;
                            }

                            // A missing or non-numeric NumberOfUnits counts as one room.
                            try
                            {
                                drSingles = Convert.ToInt16(dr3[0]["NumberOfUnits"]);
                            }
                            catch
                            {
                                drSingles = 1;
                            }


                            // Only modifications are checked against availability here. Because
                            // this runs before anything is cancelled, a modification that cannot
                            // be met fails while the old booking is still in place.
                            if (Mode == "A")
                            {
                                try
                                {
                                    // When several RoomRate rows in the whole table share this
                                    // room type, their units are summed: rows with 1 and 2 units
                                    // give 3 rooms to check. A single match, or an error during
                                    // the sum, keeps the value read above. The room type code has
                                    // its quotes doubled for the filter literal.
                                    DataRow[] result = dt1.Select("RoomTypeCode='" + (strRmType ?? "").Replace("'", "''") + "'");

                                    if (result.Length > 1)
                                    {
                                        drSingles = 0;
                                        for (int ix = 0; ix < result.Length; ix++)
                                        {
                                            drSingles = (drSingles + Convert.ToInt16(result[ix]["NumberOfUnits"].ToString()));
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {

                                }


                                //Check Room Availability
                                DateTime chkArr;
                                DateTime chkDep;
                                string strRTID;
                                chkArr = dtDocDt;
                                chkDep = dtDepDt;

                                // Maps the channel room type to the PMS room type id. An empty
                                // result means no mapping, and the method returns false with an
                                // error document in both crData and crError.
                                strRTID = objBk1.fnGetRoomTypeID(crConString, crCompanyID, iHotelCode, strGdsCode, strRmType);
                                if (strRTID == "")
                                {
                                    xmldoc = objXd1.crError("Room Type ID Not Available in PMS ", "", objBk1.crTimeSpan, crSoapUserIdInter, objBk1.crSoapPsw, iIDHotelMsgID, Mode);
                                    crData = xmldoc.InnerXml.ToString();
                                    crError = crData;
                                    return false;
                                }

                                string rtnRMMSG = "";
                                objBk1.crCompanyID = crCompanyID;
                                // A non-empty rtnRMMSG selects the "Rooms Not Available in PMS"
                                // reply. An empty one selects the allocation-block reply.
                                if (objBk1.fnChkRoomsAvailability(chkArr, chkDep, strRTID, drSingles, crPropID, crConString, ref rtnRMMSG) == false)
                                {
                                    string strErrMsg;
                                    strErrMsg = "";

                                    if (rtnRMMSG != "")
                                        strErrMsg = "Rooms Not Available in PMS";
                                    else
                                        strErrMsg = "Rooms not available in Allocation Block";

                                    xmldoc = objXd1.crError(strErrMsg + " ", "", objBk1.crTimeSpan, crSoapUserIdInter, objBk1.crSoapPsw, iIDHotelMsgID, Mode);
                                    crData = xmldoc.InnerXml.ToString();
                                    crError = crData;
                                    return false;
                                }
                            }
                        }
                    }

                    //BasicPropertyInfo
                    dt1 = cDs.Tables["BasicPropertyInfo"];
                    // A cancellation may lack BasicPropertyInfo. The lookup below then never runs,
                    // because it is limited to other modes.
                    if (dt1 == null)
                    {
                        if ((Mode != "C"))
                            return false;
                    }
                    if ((Mode != "C"))
                    {
                        // The hotel code is looked up with the RoomStays id as RoomStay_Id. It
                        // replaces the caller's code for the rest of this message.
                        dr3 = dt1.Select("RoomStay_Id = " + ParentId3);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - BasicPropertyInfo";
                            return false;
                        }
                        iHotelCode = dr3[0]["HotelCode"].ToString();
                        iHotelCode = objcom.RemoveSQLInjectionChar(iHotelCode, ref strRetMsg1);
                    }
                }

                try
                {
                    if (Mode == "A")
                    {
                        objBk1 = new clsBookingSTM();
                        objBk1.crConString = crConString;
                        objBk1.criHResId = strHResId;
                        objBk1.crRMode = Mode;
                    }
                }
                catch (Exception ex)
                { }

                // A cancellation passes actualMode "C", which fnCallCancelBook hands to the
                // booking layer as crActualMode.
                if (Mode == "C")
                {
                    actualMode = "C";
                    blnResult = fnCallCancelBook(cDs, Mode, strPortal, actualMode);
                    return blnResult;
                }

                // Operator precedence groups this as (A with one stay) or N. A modification runs
                // as cancel then rebook. crResMode is set to "C" and then "N" because
                // fnCallBook_Modify reads the field, and a failed cancellation stops before
                // anything is rebooked.
                if (Mode == "A" && intRoomStayCnt == 1 || Mode == "N")
                {
                    if (Mode == "N")
                        blnResult = fnCallBook_Modify(cDs);
                    else if (Mode == "A")
                    {
                        actualMode = "A";
                        crResMode = "C";
                        blnResult = fnCallCancelBook(cDs, "C", strPortal, actualMode);
                        if (!blnResult)
                            return blnResult;
                        crResMode = "N";
                        blnResult = fnCallBook_Modify(cDs);
                    }
                    return blnResult;
                }

                // A modification with several room stays follows the same cancel-then-rebook
                // sequence as a single-stay one.
                if (Mode == "A" && intRoomStayCnt > 1)
                {
                    actualMode = "A";
                    crResMode = "C";
                    blnResult = fnCallCancelBook(cDs, "C", strPortal, actualMode);
                    if (!blnResult)
                        return blnResult;
                    crResMode = "N";
                    blnResult = fnCallBook_Modify(cDs);
                    return blnResult;
                }
            }
            catch (Exception ex)
            {
                // Restores the mode the message arrived with, so the error reply carries "A"
                // rather than the intermediate "C" or "N". tempd is null, so no timestamp is
                // passed.
                if ((actualMode != ""))
                    crResMode = actualMode;

                xmldoc = objXd1.crError(ex.Message.ToString(), "", tempd, crSoapUserIdInter, crSoapPswInter, iIDHotelMsgID, crResMode);

                crError = xmldoc.InnerXml.ToString();
                // Closes objDb with (false, true), the same form used on every failure path of
                // fnCallBook_Modify.
                objDb.wsCloseConnection(false, true);

                try
                {
                    CommonFunction.ClsDataBaseLog cdblog = new CommonFunction.ClsDataBaseLog();
                    cdblog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception ex1) { }

                // Clears the mode so the instance does not keep it for the next message.
                crResMode = "";
                return false;
            }
            return true;
        }

        private bool crGetBookingStatus(DataSet cDs)
        {
            return false;
        }

        /// <summary>
        /// Creates the booking in the PMS one room stay at a time. For each RoomStay it opens a
        /// transactional command on objDb and gathers dates, counts, hotel code, guest, company,
        /// travel agent and (first stay only) booker, card and deposit data. It also reads comments
        /// and the rate plan and builds a nightly tariff table, then calls crCreateBooking or
        /// crAmendBooking according to crResMode. Each successful stay is closed with (true, false)
        /// before the next starts, so a later failure closes only its own command with (false,
        /// true). Returns true only after every stay succeeds.
        /// </summary>
        private bool fnCallBook_Modify(DataSet cDs)
        {
            XmlDocument xmldoc = new XmlDocument();
            clsExceptionSTM objXd1 = new clsExceptionSTM();

            clsCommonData objcom = new clsCommonData();
            string strRetMsg2 = "";
            string tempd = null;
            string strCompName = null;
            string strCmpCode = "";

            DataTable dt1;
            int ParentId1;
            int ParentId2;
            int ParentId3;

            string strHResId = null;
            DateTime dtResDt;
            string strRmCode = null;
            string strPlCode = null;
            string crAdd = "";
            string strPlNm = null;
            decimal decTrfAmt = 0;
            double dblTax = 0;
            DateTime[] crEffectiveDateArr;
            DateTime[] crExpireDateArr;
            string[] crRateTypeIdArr = null;
            string[] crRoomTypeIdArr = null;
            int drSingles = 0;
            decimal[] crTariffAmtArr;
            string strGdsCurrency = null;
            string strAdCode = null;
            byte intAdults = 0;
            byte bytChild1 = 0;
            byte bytChild2 = 0;
            DateTime dtDocDt;
            DateTime dtDepDt;
            string strArrTm = string.Empty;
            string strDepTm = string.Empty;
            string strSpReq = null;
            string crResInst = null;
            string strDocNo = null;
            string crProfType = null;
            string strGstZipTyp = null;
            string crPortal = string.Empty;
            string[] strGstCode = new string[5];
            string[] strGstEml = new string[5];
            string[] strGstJobT = new string[5];
            string[] strGstNm = new string[5];
            string[] strGstLNm = new string[5];
            string[] strGstTitle = new string[5];
            string[] strGstPh = new string[5];
            string[] strGstFax = new string[5];
            string[] strGstAdd1 = new string[5];
            string[] strGstAdd1_Id = new string[5];
            string[] strGstCity = new string[5];
            string[] strGstZip = new string[5];
            string[] strGstState = new string[5];
            string[] strGstCountry = new string[5];
            string strGstCardHNm = null;
            string strGstCardType = null;
            string strGstCardCode = null;
            string strGstCardNo = null;
            string strGstCardExDt = null;
            string strWebRefCRS = null;
            string strWebRefPMS = null;
            string strWebSource = null;
            string strGstNm2 = "";

            DataTable dt1_UNID;
            DataRow[] drr1;
            DataRow[] dr3;
            DataRow[] P1;
            DataRow[] DR;
            DataRow[] DR1;
            DataRow[] dr9;

            // Keys (arrival, departure, room type code) of all room stays. The table is built once
            // for a message with several stays and is used to count how many stays share the
            // current stay's key.
            DataTable dtSI = new DataTable();
            dtSI.Columns.Add("ArrivalDt");
            dtSI.Columns.Add("DepartDt");
            dtSI.Columns.Add("RoomTyId");
            // Key of the previous stay. A change in any part sets crNewRmGrp for the booking
            // layer.
            string strComArrDt = string.Empty;
            string strComDepDt = string.Empty;
            string strComRmTyp = string.Empty;
            bool crNewRmGrp = false;
            long RcPmsNo = 0;
            SqlCommand objcmd1;
            bool blnConnOpen = false;

            try
            {
                dt1 = cDs.Tables["CompanyName"];
                if (dt1 != null)
                {
                    strCompName = dt1.Rows[0]["CompanyName_Text"].ToString().Trim();
                    strCompName = objcom.RemoveSQLInjectionChar(strCompName, ref strRetMsg2);

                    strCmpCode = dt1.Rows[0]["Code"].ToString().Trim();
                    strCmpCode = objcom.RemoveSQLInjectionChar(strCmpCode, ref strRetMsg2);
                }

                try
                {
                    // Market code and source of business come from the first RoomStay row only. A
                    // RoomStay table with two or fewer columns, or any read error, leaves the
                    // fields unchanged.
                    DataTable dt1_RoomStay = new DataTable();
                    dt1_RoomStay = cDs.Tables["RoomStay"];
                    if (dt1_RoomStay.Columns.Count > 2)
                    {
                        strMarkSeg = dt1_RoomStay.Rows[0]["MarketCode"].ToString().Trim();
                        strBusiSrc = dt1_RoomStay.Rows[0]["SourceOfBusiness"].ToString().Trim();

                        strMarkSeg = objcom.RemoveSQLInjectionChar(strMarkSeg, ref strRetMsg2);
                        strBusiSrc = objcom.RemoveSQLInjectionChar(strBusiSrc, ref strRetMsg2);
                    }
                }
                catch (Exception ex)
                { }

                dt1 = cDs.Tables["HotelReservation"];
                // As in crCreateBooking, reassigning dt1 inside the body does not disturb this
                // loop over HotelReservation rows.
                foreach (DataRow dt in dt1.Rows)
                {
                    ParentId1 = 0;

                    ParentId1 = (Convert.ToInt16(dt["HotelReservation_Id"]));

                    //UniqueID
                    dt1 = cDs.Tables["UniqueID"];
                    if (dt1 == null)
                        return false;
                    // The reservation id must come from a Type 14 UniqueID row under this
                    // reservation, as in crCreateBooking.
                    var drr2 = dt1.Select("HotelReservation_Id = " + ParentId1 + " and Type=14");
                    if (drr2.Length == 0)
                    {
                        crError = "Element Missing - HotelReservation/UniqueID";
                        return false;
                    }

                    if (drr2.Length > 0)
                    {
                        strHResId = drr2[0]["ID"].ToString().Trim();
                        strHResId = objcom.RemoveSQLInjectionChar(strHResId, ref strRetMsg2);
                    }

                    //Message Guid
                    try
                    {
                        drr2 = dt1.Select("HotelReservation_Id = " + ParentId1 + " and Type=16");
                        if (drr2.Length > 0)
                        {
                            iIDHotelMsgID = drr2[0]["ID"].ToString().Trim();
                            iIDHotelMsgID = objcom.RemoveSQLInjectionChar(iIDHotelMsgID, ref strRetMsg2);
                        }
                    }
                    catch (Exception ex)
                    { }

                    //Mandatory -- start
                    dt1 = cDs.Tables["ResGlobalInfo"];
                    if (dt1 == null)
                        return false;
                    drr1 = dt1.Select("HotelReservation_Id = " + ParentId1);
                    if (drr1.Length == 0)
                        return false;
                    ParentId2 = Convert.ToInt16(drr1[0]["ResGlobalInfo_Id"]);
                    //Mandatory -- end

                    //RoomStays
                    dt1 = cDs.Tables["RoomStays"];
                    if (dt1 == null)
                        return false;
                    drr1 = dt1.Select("HotelReservation_Id = " + ParentId1);
                    if (drr1.Length == 0)
                    {
                        crError = "Element Missing - RoomStays";
                        return false;
                    }
                    ParentId3 = Convert.ToInt16(drr1[0]["RoomStays_Id"]);

                    //RoomStay
                    dt1 = cDs.Tables["RoomStay"];
                    if (dt1 == null)
                        return false;
                    drr1 = dt1.Select("RoomStays_Id = " + ParentId3);
                    if (drr1.Length == 0)
                    {
                        crError = "Element Missing - RoomStay";
                        return false;
                    }

                    // False for the first stay and true for every later one. It is handed to
                    // crCreateBooking or crAmendBooking.
                    bool crChkTotRms = false;

                    for (int iRn = 0; iRn < drr1.Length; iRn++)
                    {
                        // A new transactional command for each stay. blnConnOpen lets the finally
                        // block close it with (false, true) when the stay leaves through a return
                        // or an exception.
                        objcmd1 = objDb.wsOpenConnection(crConString, true);
                        blnConnOpen = true;

                        // Both start as the number of stays. CNtRmStay may be lowered below to the
                        // number of stays sharing this stay's dates and room type.
                        int CoRmStay = drr1.Length;
                        int CNtRmStay = drr1.Length;

                        int ParentId4 = Convert.ToInt16(drr1[iRn]["RoomStay_Id"]);

                        //GuestCounts
                        dt1 = cDs.Tables["GuestCounts"];
                        if (dt1 == null)
                            return false;

                        dr3 = dt1.Select("RoomStay_Id = " + ParentId4);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - GuestCounts";
                            return false;
                        }
                        int ParentId5 = Convert.ToInt16(dr3[0]["GuestCounts_Id"]);

                        //GuestCount
                        dt1 = cDs.Tables["GuestCount"];
                        if (dt1 == null)
                            return false;
                        dr3 = dt1.Select("GuestCounts_Id = " + ParentId5);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - GuestCount";
                            return false;
                        }
                        // Counts are reset for each stay, so a stay without a given code does not
                        // inherit the previous stay's value.
                        intAdults = 0;
                        bytChild1 = 0;
                        bytChild2 = 0;
                        for (int i = 0; i < dr3.Length; i++)
                        {
                            strAdCode = dr3[i]["AgeQualifyingCode"].ToString();
                            if (strAdCode == "10")
                                intAdults = Convert.ToByte(dr3[i]["Count"]);
                            if (strAdCode == "8")
                                bytChild1 = Convert.ToByte(dr3[i]["Count"]);
                            if (strAdCode == "7")
                                bytChild2 = Convert.ToByte(dr3[i]["Count"]);
                        }

                        //TimeSpan
                        dt1 = cDs.Tables["TimeSpan"];
                        if (dt1 == null)
                            return false;
                        var dr4 = dt1.Select("RoomStay_Id = " + ParentId4);
                        if (dr4.Length == 0)
                        {
                            crError = "Element Missing - TimeSpan";
                            return false;
                        }
                        // Dates are split at 'T' as in crCreateBooking. The date parts also
                        // refresh crRptArrDt and crRptDeptDt for this stay's GDS log row.
                        var tmp = dr4[0]["Start"].ToString().Trim().Split('T');
                        if (tmp.Length > 1)
                        {
                            dtDocDt = Convert.ToDateTime(tmp[0]);
                            strArrTm = tmp[1];
                            crRptArrDt = tmp[0];
                        }
                        else
                        {
                            dtDocDt = Convert.ToDateTime(dr4[0]["Start"]);
                            crRptArrDt = dr4[0]["Start"].ToString();
                        }
                        var tmp4 = dr4[0]["End"].ToString().Trim().Split('T');
                        if (tmp4.Length > 1)
                        {
                            dtDepDt = Convert.ToDateTime(tmp4[0]);
                            strDepTm = tmp4[1];
                            crRptDeptDt = tmp4[0];
                        }
                        else
                        {
                            dtDepDt = Convert.ToDateTime(dr4[0]["End"]);
                            crRptDeptDt = dr4[0]["End"].ToString();
                        }

                        //BasicPropertyInfo
                        dt1 = cDs.Tables["BasicPropertyInfo"];
                        if (dt1 == null)
                            return false;

                        dr3 = dt1.Select("RoomStay_Id = " + ParentId4);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - BasicPropertyInfo";
                            return false;
                        }
                        // Each stay's BasicPropertyInfo replaces iHotelCode, so the tax, mapping
                        // and log lookups for the stay use that stay's hotel.
                        iHotelCode = dr3[0]["HotelCode"].ToString();
                        iHotelCode = objcom.RemoveSQLInjectionChar(iHotelCode, ref strRetMsg2);

                        //ResGuests
                        dt1 = cDs.Tables["ResGuests"];
                        if (dt1 == null)
                            return false;
                        // ResGuests is found through the reservation, not the stay, so every stay
                        // starts from the same guest list.
                        dr3 = dt1.Select("HotelReservation_Id = " + ParentId1);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - ResGuests";
                            return false;
                        }
                        int ParentId8 = Convert.ToInt16(dr3[0]["ResGuests_Id"]);

                        int gs = 0;
                        try
                        {
                            // The first choice is the ResGuest with PrimaryIndicator 'true'. If
                            // that column is missing, Select throws and the catch takes the first
                            // ResGuest under the ResGuests row. If the column exists but no row
                            // matches, the method returns false.
                            string psMod = "true";
                            //ResGuest
                            dt1 = cDs.Tables["ResGuest"];
                            if (dt1 == null)
                                return false;

                            dr3 = dt1.Select("PrimaryIndicator = '" + psMod + "'");
                            if (dr3.Length == 0)
                            {
                                crError = "Element Missing - ResGuest";
                                return false;
                            }

                            gs = Convert.ToInt16(dr3[0]["ResGuest_Id"]);
                        }
                        catch (Exception ex)
                        {
                            //ResGuest
                            dt1 = cDs.Tables["ResGuest"];
                            if (dt1 == null)
                                return false;

                            dr3 = dt1.Select("ResGuests_ID = " + ParentId8);
                            if (dr3.Length == 0)
                            {
                                crError = "Element Missing - ResGuest";
                                return false;
                            }
                            gs = Convert.ToInt16(dr3[0]["ResGuest_Id"]);
                        }

                        dt1 = cDs.Tables["Profiles"];
                        if (dt1 == null)
                            return false;
                        dr3 = dt1.Select("ResGuest_Id = " + gs);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - Profiles";
                            return false;
                        }
                        int ParentId9 = Convert.ToInt16(dr3[0]["Profiles_Id"]);

                        dr9 = null;

                        //ProfileInfo
                        dt1 = cDs.Tables["ProfileInfo"];
                        if (dt1 == null)
                            return false;
                        dr9 = dt1.Select("Profiles_Id = " + ParentId9);
                        if (dr9.Length == 0)
                        {
                            crError = "Element Missing - ProfileInfo";
                            return false;
                        }

                        // Kept for the ProfileType 3 and 4 branches, which take a Type 4 UniqueID
                        // from anywhere in the message.
                        dt1_UNID = cDs.Tables["UniqueID"];

                        int ParentId10;
                        // Walks every ProfileInfo of the chosen guest's Profiles and routes each
                        // Profile by ProfileType into a slot of the strGst arrays. Type 1 fills
                        // slot 0 (sent as crResGuest), 3 fills slot 1 (objResCompany), and 4 fills
                        // slot 2 (objResTrvAgent). Other types fill nothing.
                        for (int i1 = 0; i1 < dr9.Length; i1++)
                        {
                            ParentId10 = 0;
                            try
                            {
                                // A missing or unreadable ProfileInfo_Id leaves 0.
                                ParentId10 = Convert.ToInt16(dr9[i1]["ProfileInfo_Id"]);
                            }
                            catch (Exception ex)
                            { }

                            dt1 = cDs.Tables["ResGuestRPH"];

                            // For stays after the first, the ProfileInfo id is replaced by the
                            // number of ResGuestRPH rows under groups 0 to iRn-1. For example, one
                            // RPH under group 0 and two under group 1 give id 3 when iRn is 2.
                            // Without a ResGuestRPH table, Select throws on null and the id read
                            // from the row is kept.
                            try
                            {
                                if ((iRn != 0))
                                {
                                    int Rph_ct1 = 0;
                                    for (int ct1 = 0; ct1 < iRn; ct1++)
                                    {
                                        dr3 = dt1.Select("ResGuestRPHs_Id =" + ct1);
                                        Rph_ct1 = Rph_ct1 + dr3.Length;
                                    }
                                    ParentId10 = Rph_ct1;
                                }
                            }
                            catch (Exception ex)
                            { }

                            //Profile
                            dt1 = cDs.Tables["Profile"];
                            if (dt1 == null)
                                return false;
                            // A missing Profile returns false without setting crError.
                            P1 = dt1.Select("ProfileInfo_Id = " + ParentId10);
                            if (P1.Length == 0)
                                return false;

                            int ParentId11 = Convert.ToInt16(P1[0]["Profile_Id"]);
                            crProfType = P1[0]["ProfileType"].ToString().Trim();
                            crProfType = objcom.RemoveSQLInjectionChar(crProfType, ref strRetMsg2);

                            // The stay's guest is found through its RPH. The ResGuestRPH row whose
                            // ResGuestRPHs_Id equals iRn gives the RPH, or 1 when the table is
                            // absent. The ResGuest with that ResGuestRPH then leads through
                            // Profiles, ProfileInfo, Profile and Customer. When no ResGuest
                            // matches, gs_id stays 0, the first ResGuest ReadXml numbered.
                            if ((crProfType == "1"))
                            {
                                dt1 = cDs.Tables["ResGuestRPH"];
                                int Rph_Id = 1;
                                if (dt1 != null)
                                {
                                    P1 = dt1.Select("ResGuestRPHs_Id = " + iRn);
                                    if (P1.Length == 0)
                                        return false;
                                    Rph_Id = Convert.ToInt16(P1[0]["RPH"]);
                                }
                                int gs_id = 0;

                                try
                                {
                                    dt1 = cDs.Tables["ResGuest"];
                                    if (dt1 == null)
                                        return false;

                                    P1 = dt1.Select("ResGuestRPH = " + Rph_Id);
                                    if (P1.Length == 0)
                                    {
                                        gs_id = 0;
                                    }
                                    else
                                        gs_id = Convert.ToInt16(P1[0]["ResGuest_Id"]);
                                }
                                catch (Exception ex)
                                {

                                }

                                dt1 = cDs.Tables["Profiles"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("ResGuest_Id = " + gs_id);
                                if (P1.Length == 0)
                                    return false;
                                int p_Id = Convert.ToInt16(P1[0]["Profiles_Id"]);

                                dt1 = cDs.Tables["ProfileInfo"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("Profiles_Id = " + p_Id);
                                if (P1.Length == 0)
                                    return false;
                                int pfinfo_Id = Convert.ToInt16(P1[0]["ProfileInfo_Id"]);

                                dt1 = cDs.Tables["Profile"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("ProfileInfo_Id = " + pfinfo_Id);
                                if (P1.Length == 0)
                                    return false;
                                int pf_Id = Convert.ToInt16(P1[0]["Profile_Id"]);

                                dt1 = cDs.Tables["Customer"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("Profile_Id = " + pf_Id);
                                if (P1.Length == 0)
                                    return false;
                                int gs3 = Convert.ToInt16(P1[0]["Customer_Id"]);

                                //Email
                                try
                                {
                                    // The email is read from the Customer row. A missing column
                                    // leaves the slot as it was.
                                    strGstEml[0] = P1[0]["Email"].ToString();
                                    strGstEml[0] = objcom.RemoveSQLInjectionChar(strGstEml[0], ref strRetMsg2);
                                }
                                catch (Exception ex)
                                {

                                }

                                //Name
                                dt1 = cDs.Tables["PersonName"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("Customer_Id = " + gs3);
                                if (P1.Length == 0)
                                    return false;

                                strGstNm[0] = P1[0]["GivenName"].ToString();
                                strGstNm[0] = objcom.RemoveSQLInjectionChar(strGstNm[0], ref strRetMsg2);

                                try
                                {
                                    strGstNm2 = P1[0]["MiddleName"].ToString();

                                }
                                catch (Exception ex) { }

                                // A middle name is appended after a space and the result is cut to
                                // 30 characters: given G and middle M give "G M". strGstNm2 is
                                // then cleared, so the next profile does not reuse it.
                                if (strGstNm2 != "")
                                {
                                    strGstNm[0] = strGstNm[0] + " " + strGstNm2;
                                    if (strGstNm[0].Length > 30)
                                        strGstNm[0] = strGstNm[0].Substring(0, 30);
                                    strGstNm[0] = objcom.RemoveSQLInjectionChar(strGstNm[0], ref strRetMsg2);
                                    strGstNm2 = "";
                                }
                                else
                                {
                                    strGstNm[0] = objcom.RemoveSQLInjectionChar(strGstNm[0], ref strRetMsg2);
                                }

                                // The 30-character limit also applies when there is no middle
                                // name.
                                if (strGstNm[0].Length > 30)
                                    strGstNm[0] = strGstNm[0].Substring(0, 30);

                                strGstLNm[0] = P1[0]["Surname"].ToString();
                                strGstLNm[0] = objcom.RemoveSQLInjectionChar(strGstLNm[0], ref strRetMsg2);

                                dt1 = cDs.Tables["Telephone"];
                                if (dt1 != null)
                                {
                                    P1 = dt1.Select("Customer_Id = " + gs3);
                                    if (P1.Length > 0)
                                    {
                                        // Every Telephone row of the customer is read, and the
                                        // last one of each kind wins. PhoneTechType 1 or 5 fills
                                        // the phone and 3 fills the fax; an unreadable type is
                                        // treated as 1.
                                        for (int i = 0; i < P1.Length; i++)
                                        {
                                            try
                                            {

                                                strGstZipTyp = P1[i]["PhoneTechType"].ToString();
                                                strGstZipTyp = strGstZipTyp.Replace("'", "");
                                            }
                                            catch (Exception ex)
                                            {
                                                strGstZipTyp = "1";
                                            }

                                            try
                                            {
                                                if (strGstZipTyp == "1" || strGstZipTyp == "5")
                                                {
                                                    strGstPh[0] = P1[i]["PhoneNumber"].ToString();
                                                    strGstPh[0] = objcom.RemoveSQLInjectionChar(strGstPh[0], ref strRetMsg2);
                                                }
                                            }
                                            catch (Exception ex)
                                            { }

                                            try
                                            {
                                                if (strGstZipTyp == "3")
                                                {
                                                    strGstFax[0] = P1[i]["PhoneNumber"].ToString();
                                                    strGstFax[0] = objcom.RemoveSQLInjectionChar(strGstFax[0], ref strRetMsg2);
                                                }
                                            }
                                            catch (Exception ex)
                                            { }
                                        }
                                    }
                                }

                                //Address
                                try
                                {
                                    // The first Address row of the customer gives city, postal
                                    // code, and the Address_Id used to find address lines. If that
                                    // fails (no row or a missing column), the lookup is retried
                                    // with Customer_Id 1. A second failure leaves these fields
                                    // unset.
                                    dt1 = cDs.Tables["Address"];

                                    P1 = dt1.Select("Customer_Id = " + gs3);
                                    if (dt1.Columns.Contains("Address_Id"))
                                        strGstAdd1_Id[0] = P1[0]["Address_Id"].ToString();

                                    strGstCity[0] = P1[0]["CityName"].ToString();
                                    strGstCity[0] = objcom.RemoveSQLInjectionChar(strGstCity[0], ref strRetMsg2);

                                    strGstZip[0] = P1[0]["PostalCode"].ToString();
                                    strGstZip[0] = objcom.RemoveSQLInjectionChar(strGstZip[0], ref strRetMsg2);
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        gs3 = 1;
                                        dt1 = cDs.Tables["Address"];

                                        P1 = dt1.Select("Customer_Id = " + gs3);
                                        if (dt1.Columns.Contains("Address_Id"))
                                            strGstAdd1_Id[0] = P1[0]["Address_Id"].ToString();

                                        strGstCity[0] = P1[0]["CityName"].ToString();
                                        strGstCity[0] = objcom.RemoveSQLInjectionChar(strGstCity[0], ref strRetMsg2);

                                        strGstZip[0] = P1[0]["PostalCode"].ToString();
                                        strGstZip[0] = objcom.RemoveSQLInjectionChar(strGstZip[0], ref strRetMsg2);
                                    }
                                    catch (Exception ex2)
                                    {

                                    }
                                }

                                //Country
                                try
                                {
                                    // CountryName is read from the Address row found above, when
                                    // that column exists.
                                    strGstCountry[0] = P1[0]["CountryName"].ToString();
                                    strGstCountry[0] = objcom.RemoveSQLInjectionChar(strGstCountry[0], ref strRetMsg2);
                                }
                                catch (Exception ex)
                                { }

                                //AddressLine
                                try
                                {
                                    // Address lines are read by position (ItemArray[1]), so they
                                    // depend on the column order ReadXml produced. A value of "0"
                                    // is skipped and the others are joined with a trailing space
                                    // each: lines A and B give "A B ".
                                    dt1 = cDs.Tables["AddressLine"];
                                    if (dt1 != null)
                                    {
                                        DR1 = dt1.Select("Address_Id=" + strGstAdd1_Id[0]);
                                        strGstAdd1[0] = "";
                                        for (int f = 0; f < DR1.Length; f++)
                                        {
                                            if (DR1[f].ItemArray[1].ToString().Trim() == "0")
                                            {
                                                strGstAdd1[0] += "";
                                            }
                                            else
                                            {
                                                strGstAdd1[0] += DR1[f].ItemArray[1].ToString().Trim() + " ";
                                            }
                                        }

                                        if ((strGstAdd1[0] != null))
                                        {
                                            strGstAdd1[0] = strGstAdd1[0].Replace("'", "").Replace("&#39;", "");
                                            strGstAdd1[0] = objcom.RemoveSQLInjectionChar(strGstAdd1[0], ref strRetMsg2);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                try
                                {
                                    // When the Address row had no CountryName, CountryName_Text
                                    // from the CountryName table under the same Address_Id is used
                                    // instead.
                                    if ((strGstCountry[0] == null))
                                    {
                                        dt1 = cDs.Tables["CountryName"];
                                        if (dt1 != null)
                                        {
                                            P1 = dt1.Select("Address_Id=" + strGstAdd1_Id[0]);
                                        }
                                        strGstCountry[0] = P1[0]["CountryName_Text"].ToString();
                                        strGstCountry[0] = objcom.RemoveSQLInjectionChar(strGstCountry[0], ref strRetMsg2);
                                    }
                                }
                                catch (Exception ex)
                                { }

                                //PaymentForm
                                try
                                {
                                    // Card data is read only for the first stay, from the
                                    // PaymentCard under GuaranteeAccepted_Id 0. Later stays send
                                    // empty card fields.
                                    if ((iRn == 0))
                                    {
                                        dt1 = cDs.Tables["PaymentCard"];
                                        int intGuarId = 0;

                                        P1 = dt1.Select("GuaranteeAccepted_Id = " + intGuarId);
                                        strGstCardHNm = P1[0]["CardHolderName"].ToString();
                                        strGstCardHNm = objcom.RemoveSQLInjectionChar(strGstCardHNm, ref strRetMsg2);

                                        strGstCardType = P1[0]["CardType"].ToString();
                                        strGstCardCode = P1[0]["CardCode"].ToString();
                                        strGstCardCode = objcom.RemoveSQLInjectionChar(strGstCardCode, ref strRetMsg2);

                                        strGstCardNo = P1[0]["CardNumber"].ToString();
                                        strGstCardNo = objcom.RemoveSQLInjectionChar(strGstCardNo, ref strRetMsg2);

                                        strGstCardExDt = P1[0]["ExpireDate"].ToString();
                                        strGstCardExDt = objcom.RemoveSQLInjectionChar(strGstCardExDt, ref strRetMsg2);

                                        // An ExpireDate in MMYY form becomes MM/01/YY: characters
                                        // 0-1 are the month and 2-3 the year. A value shorter than
                                        // four characters throws in Substring, and the catch keeps
                                        // the card fields read so far.
                                        if (strGstCardExDt.Trim() != "")
                                        {
                                            string crYPrefix1 = "";

                                            crYPrefix1 = strGstCardExDt.Substring(2, 2);
                                            strGstCardExDt = strGstCardExDt.Substring(0, 2) + "/01/" + crYPrefix1;
                                        }
                                    }
                                    else
                                    {
                                        strGstCardHNm = "";
                                        strGstCardType = "";
                                        strGstCardCode = "";
                                        strGstCardNo = "";
                                        strGstCardExDt = "";
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            else if ((crProfType == "3"))
                            {
                                // ProfileType 3: the code comes from the first Type 4 UniqueID row
                                // in the message. Email, gender, name, title, phone, fax, address
                                // and country of the profile's Customer fill slot 1. Most of these
                                // fields only have single quotes removed.
                                DR = dt1_UNID.Select("Type = '4'");
                                if (DR.Length != 0)
                                    strGstCode[1] = DR[0]["ID"].ToString();

                                //Customer
                                dt1 = cDs.Tables["Customer"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("Profile_Id = " + ParentId11);
                                if (P1.Length == 0)
                                    return false;
                                int pf_Id = Convert.ToInt16(P1[0]["Customer_Id"]);

                                //Email
                                try
                                {
                                    strGstEml[1] = P1[0]["Email"].ToString();
                                    strGstEml[1] = strGstEml[1].Replace("'", "");
                                    strGstJobT[1] = P1[0]["Gender"].ToString();
                                }
                                catch (Exception ex)
                                {
                                }

                                //Name
                                dt1 = cDs.Tables["PersonName"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("Customer_Id = " + pf_Id);
                                if (P1.Length == 0)
                                    return false;

                                strGstNm[1] = P1[0]["GivenName"].ToString();
                                strGstNm[1] = strGstNm[1].Replace("'", "");

                                strGstLNm[1] = P1[0]["SurName"].ToString();
                                strGstLNm[1] = strGstLNm[1].Replace("'", "");

                                strGstTitle[1] = P1[0]["NameTitle"].ToString();
                                strGstTitle[1] = objcom.RemoveSQLInjectionChar(strGstTitle[1], ref strRetMsg2);

                                //Telephone
                                try
                                {
                                    dt1 = cDs.Tables["Telephone"];
                                    P1 = dt1.Select("Customer_Id = " + pf_Id);
                                    for (int i = 0; i < P1.Length; i++)
                                    {
                                        // Only types 1 and 3 are taken for this profile, so a type
                                        // 5 number is not used as the phone here.
                                        strGstZipTyp = P1[i]["PhoneTechType"].ToString();

                                        if ((strGstZipTyp == "1"))
                                        {
                                            strGstPh[1] = P1[i]["PhoneNumber"].ToString();
                                            strGstPh[1] = strGstPh[1].Replace("'", "");
                                        }

                                        if ((strGstZipTyp == "3"))
                                        {
                                            strGstFax[1] = P1[i]["PhoneNumber"].ToString();
                                            strGstFax[1] = strGstFax[1].Replace("'", "");
                                        }

                                    }
                                }
                                catch (Exception ex)
                                { }

                                //Address
                                try
                                {
                                    dt1 = cDs.Tables["Address"];
                                    P1 = dt1.Select("Customer_Id = " + pf_Id);

                                    if (dt1.Columns.Contains("Address_Id"))
                                        strGstAdd1_Id[1] = P1[0]["Address_Id"].ToString();

                                    strGstCity[1] = P1[0]["CityName"].ToString();
                                    strGstCity[1] = strGstCity[1].Replace("'", "");

                                    strGstZip[1] = P1[0]["PostalCode"].ToString();
                                    strGstZip[1] = strGstZip[1].Replace("'", "");
                                }
                                catch (Exception ex)
                                {

                                }

                                try
                                {
                                    strGstState[1] = P1[0]["StateProv"].ToString();
                                    strGstState[1] = strGstState[1].Replace("'", "");
                                }
                                catch (Exception ex)
                                {
                                }

                                // If the Address table has an AddressLine column, it is used
                                // directly. Otherwise lines come from the AddressLine table by
                                // Address_Id, read from the first column (ItemArray[0]) with no
                                // "0" filter.
                                try
                                {
                                    if (dt1.Columns.Contains("AddressLine"))
                                    {
                                        strGstAdd1[1] = P1[0]["AddressLine"].ToString();
                                        strGstAdd1[1] = strGstAdd1[1].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        dt1 = cDs.Tables["AddressLine"];
                                        if (dt1 != null)
                                        {
                                            DR1 = dt1.Select("Address_Id=" + strGstAdd1_Id[1]);
                                            if (DR1.Length != 0)
                                            {
                                                for (int i = 0; i < DR1.Length; i++)
                                                {
                                                    strGstAdd1[1] += DR1[i].ItemArray[0].ToString().Trim() + " ";
                                                }

                                                strGstAdd1[1] = strGstAdd1[1].Replace("'", "").Replace("&#39;", "");
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                { }

                                try
                                {

                                    // Country comes from the CountryName table under this
                                    // profile's Address_Id. If the table is missing, P1 still
                                    // holds the Address rows, and reading CountryName_Text from
                                    // them throws and is ignored.
                                    dt1 = cDs.Tables["CountryName"];
                                    if (dt1 != null)
                                    {
                                        P1 = dt1.Select("Address_Id=" + strGstAdd1_Id[1]);
                                    }
                                    strGstCountry[1] = P1[0]["CountryName_Text"].ToString();
                                    strGstCountry[1] = strGstCountry[1].Replace("'", "");
                                }
                                catch (Exception ex)
                                { }
                            }
                            else if ((crProfType == "4"))
                            {
                                // ProfileType 4 follows the same steps as type 3 but fills slot 2,
                                // and it also reads CountryName from the Address row.
                                DR = dt1_UNID.Select("Type = '4'");
                                if (DR.Length != 0)
                                    strGstCode[2] = DR[0]["ID"].ToString();

                                //Customer
                                dt1 = cDs.Tables["Customer"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("Profile_Id = " + ParentId11);
                                if (P1.Length == 0)
                                    return false;

                                int pf_Id1 = Convert.ToInt16(P1[0]["Customer_Id"]);

                                //Email
                                try
                                {
                                    strGstEml[2] = P1[0]["Email"].ToString();
                                    strGstEml[2] = strGstEml[2].Replace("'", "");
                                    strGstJobT[2] = P1[0]["Gender"].ToString();
                                }
                                catch (Exception ex)
                                {
                                }

                                //Name
                                dt1 = cDs.Tables["PersonName"];
                                if (dt1 == null)
                                    return false;

                                P1 = dt1.Select("Customer_Id = " + pf_Id1);
                                if (P1.Length == 0)
                                    return false;

                                strGstNm[2] = P1[0]["GivenName"].ToString();
                                strGstNm[2] = strGstNm[2].Replace("'", "");

                                strGstLNm[2] = P1[0]["SurName"].ToString();
                                strGstLNm[2] = strGstLNm[2].Replace("'", "");

                                strGstTitle[2] = P1[0]["NameTitle"].ToString();

                                //Telephone
                                try
                                {
                                    dt1 = cDs.Tables["Telephone"];
                                    P1 = dt1.Select("Customer_Id = " + pf_Id1);
                                    for (int i = 0; i < P1.Length; i++)
                                    {
                                        strGstZipTyp = P1[i]["PhoneTechType"].ToString();

                                        if ((strGstZipTyp == "1"))
                                        {
                                            strGstPh[2] = P1[i]["PhoneNumber"].ToString();
                                            strGstPh[2] = strGstPh[2].Replace("'", "");
                                        }

                                        if ((strGstZipTyp == "3"))
                                        {
                                            strGstFax[2] = P1[i]["PhoneNumber"].ToString();
                                            strGstFax[2] = strGstFax[2].Replace("'", "");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                { }

                                //Address
                                try
                                {
                                    dt1 = cDs.Tables["Address"];
                                    P1 = dt1.Select("Customer_Id = " + pf_Id1);

                                    if (dt1.Columns.Contains("Address_Id"))
                                        strGstAdd1_Id[2] = P1[0]["Address_Id"].ToString();

                                    strGstCity[2] = P1[0]["CityName"].ToString();
                                    strGstCity[2] = strGstCity[2].Replace("'", "");


                                    strGstZip[2] = P1[0]["PostalCode"].ToString();
                                    strGstZip[2] = strGstZip[2].Replace("'", "");

                                }
                                catch (Exception ex)
                                {

                                }

                                try
                                {
                                    strGstState[2] = P1[0]["StateProv"].ToString();
                                    strGstState[2] = strGstState[2].Replace("'", "");
                                }
                                catch (Exception ex)
                                {
                                }

                                try
                                {
                                    strGstCountry[2] = P1[0]["CountryName"].ToString();
                                    strGstCountry[2] = strGstCountry[2].Replace("'", "");
                                }
                                catch (Exception ex)
                                {
                                }

                                try
                                {
                                    if (dt1.Columns.Contains("AddressLine"))
                                    {
                                        strGstAdd1[2] = P1[0]["AddressLine"].ToString();
                                        strGstAdd1[2] = strGstAdd1[2].Replace("'", "").Replace("&#39;", "");
                                    }
                                    else
                                    {
                                        dt1 = cDs.Tables["AddressLine"];
                                        if (dt1 != null)
                                        {
                                            DR1 = dt1.Select("Address_Id=" + strGstAdd1_Id[2]);

                                            for (int i = 0; i < DR1.Length; i++)
                                            {
                                                strGstAdd1[2] += DR1[i].ItemArray[0].ToString().Trim() + " ";
                                            }

                                            strGstAdd1[2] = strGstAdd1[2].Replace("'", "").Replace("&#39;", "");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                { }
                            }
                        }

                        //Booker Profile
                        if ((iRn == 0))
                        {
                            int pf_Id51 = 0;
                            int pf_Id2;
                            int pf_Id3;
                            int cf_Id4;

                            dt1 = cDs.Tables["ResGlobalInfo"];
                            if (dt1 == null)
                                return false;

                            P1 = dt1.Select("HotelReservation_Id = " + ParentId1);
                            if (P1.Length == 0)
                                return false;
                            cf_Id4 = Convert.ToInt16(P1[0]["ResGlobalInfo_Id"]);

                            try
                            {
                                pf_Id2 = 0;
                                pf_Id3 = 0;
                                try
                                {
                                    //ProfileInfo
                                    dt1 = cDs.Tables["Profiles"];
                                    P1 = dt1.Select("ResGlobalInfo_Id = " + cf_Id4);
                                    pf_Id2 = Convert.ToInt16(P1[0]["Profiles_Id"]);

                                    //Profile
                                    dt1 = cDs.Tables["Profile"];
                                    P1 = dt1.Select("ProfileInfo_Id = " + pf_Id2);
                                    pf_Id3 = Convert.ToInt16(P1[0]["Profile_Id"]);

                                    //Customer
                                    dt1 = cDs.Tables["Customer"];
                                    P1 = dt1.Select("Profile_Id = " + pf_Id3);
                                    pf_Id51 = Convert.ToInt16(P1[0]["Customer_Id"]);

                                    //Email
                                    dt1 = cDs.Tables["Customer"];
                                    P1 = dt1.Select("Customer_Id = " + pf_Id51);

                                    try
                                    {
                                        strGstEml[3] = P1[0]["Email"].ToString();
                                        strGstEml[3] = strGstEml[3].Replace("'", "");
                                    }
                                    catch (Exception ex)
                                    {

                                    }

                                    //Name
                                    dt1 = cDs.Tables["PersonName"];
                                    P1 = dt1.Select("Customer_Id = " + pf_Id51);

                                    strGstNm[3] = P1[0]["GivenName"].ToString();

                                    try
                                    {
                                        strGstNm2 = P1[0]["MiddleName"].ToString();

                                    }
                                    catch (Exception ex) { }

                                    if (strGstNm2 != "")
                                    {
                                        strGstNm[3] = strGstNm[3] + " " + strGstNm2;
                                        if (strGstNm[3].Length > 30)
                                            strGstNm[3] = strGstNm[3].Substring(0, 30);
                                        strGstNm[3] = strGstNm[3].Replace("'", "");
                                        strGstNm2 = "";
                                    }
                                    else
                                    {
                                        strGstNm[3] = strGstNm[3].Replace("'", "");
                                    }

                                    // Single quotes are removed from the given name, including any
                                    // middle name and the 30-character cut, before the surname is
                                    // read.
                                    strGstNm[3] = strGstNm[3].Replace("'", "");

                                    strGstLNm[3] = P1[0]["SurName"].ToString();
                                    strGstLNm[3] = strGstLNm[3].Replace("'", "");
                                }
                                catch (Exception ex)
                                { }
                            }
                            catch (Exception ex)
                            { }

                            //Telephone
                            try
                            {
                                // Takes the first Telephone row of the booker's customer. Whether
                                // it goes to phone or fax follows strGstZipTyp as it stands after
                                // the profile loop above.
                                dt1 = cDs.Tables["Telephone"];
                                P1 = dt1.Select("Customer_Id = " + pf_Id51);

                                if (strGstZipTyp == "1" || strGstZipTyp == "5")
                                {
                                    strGstPh[3] = P1[0]["PhoneNumber"].ToString();
                                    strGstPh[3] = strGstPh[3].Replace("'", "");
                                }

                                if ((strGstZipTyp == "3"))
                                {
                                    strGstFax[3] = P1[0]["PhoneNumber"].ToString();
                                    strGstFax[3] = strGstFax[3].Replace("'", "");
                                }
                            }
                            catch (Exception ex)
                            { }

                            //Address
                            try
                            {
                                // pf_Id51 stays 0 when the chain above failed, so these lookups
                                // then use the first Customer. Fields that cannot be read keep
                                // their previous values.
                                dt1 = cDs.Tables["Address"];
                                P1 = dt1.Select("Customer_Id = " + pf_Id51);

                                if (dt1.Columns.Contains("Address_Id"))
                                {
                                    strGstAdd1_Id[3] = P1[0]["Address_Id"].ToString();
                                    strGstAdd1_Id[3] = strGstAdd1_Id[3].Replace("'", "");
                                }

                                strGstCity[3] = P1[0]["CityName"].ToString();
                                strGstCity[3] = strGstCity[3].Replace("'", "");

                                strGstZip[3] = P1[0]["PostalCode"].ToString();
                                strGstZip[3] = strGstZip[3].Replace("'", "");
                            }
                            catch (Exception ex)
                            {

                            }

                            //CountryName
                            try
                            {
                                strGstCountry[3] = P1[0]["CountryName"].ToString();
                                strGstCountry[3] = strGstCountry[3].Replace("'", "");
                            }
                            catch (Exception ex)
                            {
                            }

                            //AddressLine
                            try
                            {
                                if (dt1.Columns.Contains("AddressLine"))
                                {
                                    strGstAdd1[3] = P1[0]["AddressLine"].ToString();
                                    strGstAdd1[3] = strGstAdd1[3].Replace("'", "").Replace("&#39;", "");

                                }
                                else
                                {
                                    dt1 = cDs.Tables["AddressLine"];
                                    if (dt1 != null)
                                    {
                                        strGstAdd1[3] = "";

                                        // The booker's address lines are looked up with the
                                        // customer id as Address_Id and read from ItemArray[1],
                                        // with "0" values skipped.
                                        DR1 = dt1.Select("Address_Id=" + pf_Id51);

                                        for (int i = 0; i < DR1.Length; i++)
                                        {
                                            if (DR1[i].ItemArray[1].ToString().Trim() == "0")
                                            {
                                                strGstAdd1[3] += "";
                                            }
                                            else
                                            {
                                                strGstAdd1[3] += DR1[i].ItemArray[1].ToString().Trim() + " ";
                                            }
                                        }

                                        if ((strGstAdd1[3] != null))
                                            strGstAdd1[3] = strGstAdd1[3].Replace("'", "").Replace("&#39;", "");

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                        //Currency
                        DataTable chkTotAmt = cDs.Tables["Total"];
                        // The currency comes from the first Total row in the message, whichever
                        // stay it belongs to. A missing table throws, and the catch returns false.
                        strGdsCurrency = chkTotAmt.Rows[0]["CurrencyCode"].ToString().Trim();

                        //Comments
                        int gs4;
                        int gs5;
                        gs4 = 0;
                        gs5 = 0;

                        // strSpReq takes the first Comment text under this stay's Comments.
                        // crResInst joins every Comment text under the ResGlobalInfo Comments with
                        // ";": texts A and B give "A;B". A matching Comments row with no Comment
                        // rows returns false.
                        try
                        {
                            DataTable CM1 = cDs.Tables["Comments"];

                            strSpReq = "";
                            crResInst = "";

                            if ((CM1 != null))
                            {
                                try
                                {
                                    if ((CM1 != null))
                                        dr3 = CM1.Select("RoomStay_Id = " + ParentId4);

                                    if (dr3.Length != 0)
                                    {
                                        gs4 = Convert.ToInt16(dr3[0]["Comments_Id"]);

                                        //Comment
                                        dt1 = cDs.Tables["Comment"];
                                        if (dt1 == null)
                                            return false;

                                        dr3 = dt1.Select("Comments_Id = " + gs4);
                                        if (dr3.Length == 0)
                                            return false;

                                        strSpReq = dr3[0]["Text"].ToString();
                                        strSpReq = objcom.RemoveSQLInjectionChar(strSpReq, ref strRetMsg2);

                                        try
                                        {
                                            // When the Comment row carries a CreateDateTime, it is
                                            // converted; a missing column or bad value is ignored.
                                            if (dr3[0]["CreateDateTime"] != null)
                                                dtResDt = Convert.ToDateTime(dr3[0]["CreateDateTime"]);
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {

                                }

                                if ((CM1 != null))
                                    dr3 = CM1.Select("resglobalinfo_id = " + ParentId2);

                                if (dr3.Length != 0)
                                {
                                    gs4 = Convert.ToInt16(dr3[0]["Comments_Id"]);

                                    //Comment
                                    dt1 = cDs.Tables["Comment"];
                                    if (dt1 == null)
                                        return false;

                                    dr3 = dt1.Select("Comments_Id = " + gs4);
                                    if (dr3.Length == 0)
                                        return false;

                                    for (int i = 0; i < dr3.Length; i++)
                                    {
                                        if ((i > 0))
                                            crResInst += ";";
                                        crResInst += dr3[i]["Text"].ToString().Replace("&#39;", "");

                                    }

                                    if (crResInst != null)
                                        crResInst = objcom.RemoveSQLInjectionChar(crResInst, ref strRetMsg2);

                                    gs5 = Convert.ToInt16(dr3[0]["Comment_Id"]);
                                }
                            }
                        }
                        catch (Exception ex)
                        { }

                        //RatePlan Mandatory
                        dt1 = cDs.Tables["RatePlan"];
                        // RatePlan is looked up with the RoomStay id as RatePlans_Id, which relies
                        // on one RatePlans element per stay numbered in the same order. A missing
                        // rate plan fails the message.
                        if (dt1 == null)
                            return false;

                        dr3 = dt1.Select("RatePlans_Id = " + ParentId4);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - RatePlan";
                            return false;
                        }
                        strPlCode = dr3[0]["RatePlanCode"].ToString().Trim();
                        strPlCode = objcom.RemoveSQLInjectionChar(strPlCode, ref strRetMsg2);

                        try
                        {
                            // Additional detail text is optional, taken with the RoomStay id as
                            // AdditionalDetail_Id, and cut to 300 characters.
                            dt1 = cDs.Tables["DetailDescription"];
                            if (dt1 != null)
                            {
                                dr3 = dt1.Select("AdditionalDetail_Id = " + ParentId4);
                                crAdd = dr3[0]["Text"].ToString().Trim();
                                if (crAdd.Length > 300)
                                {
                                    crAdd = crAdd.Substring(0, 300);
                                }

                            }

                        }
                        catch (Exception ex)
                        { }


                        //RoomTypes
                        dt1 = cDs.Tables["RoomTypes"];
                        if (dt1 == null)
                            return false;

                        dr3 = dt1.Select("RoomStay_Id = " + ParentId4);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - RoomTypes";
                            return false;
                        }
                        int gs6 = Convert.ToInt16(dr3[0]["RoomTypes_Id"]);

                        // dtSI is filled once, on the first stay of a message with several stays.
                        // RoomTypes row k1 is paired with RoomStay row k1 by position. Dates are
                        // stored as short date strings in the current culture, the same form the
                        // lookup below compares against.
                        if (CNtRmStay > 1 && dtSI.Rows.Count == 0)
                        {
                            DataTable CM5 = cDs.Tables["RoomStay"];
                            DataTable ts1 = cDs.Tables["TimeSpan"];
                            DataTable RT5 = cDs.Tables["RoomType"];

                            for (int k1 = 0; k1 < CM5.Rows.Count; k1++)
                            {

                                DataRow[] DRR = ts1.Select(@"RoomStay_Id=" + CM5.Rows[k1]["RoomStay_Id"].ToString().Trim());
                                if (DRR.Length > 0)
                                {
                                    DataRow[] DRR1 = RT5.Select(@"RoomTypes_Id=" + dt1.Rows[k1]["RoomTypes_Id"].ToString().Trim());
                                    if (DRR1.Length > 0)
                                    {
                                        DataRow DR5 = dtSI.NewRow();
                                        DR5["ArrivalDt"] = Convert.ToDateTime(DRR[0]["Start"].ToString()).ToShortDateString();
                                        DR5["DepartDt"] = Convert.ToDateTime(DRR[0]["End"].ToString()).ToShortDateString();
                                        DR5["RoomTyId"] = DRR1[0]["RoomTypeCode"].ToString();
                                        dtSI.Rows.Add(DR5);
                                    }
                                }
                            }

                        }

                        //RoomType
                        dt1 = cDs.Tables["RoomType"];
                        if (dt1 == null)
                            return false;

                        dr3 = dt1.Select("RoomTypes_Id = " + gs6);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - RoomType";
                            return false;
                        }
                        strRmCode = dr3[0]["RoomTypeCode"].ToString();

                        // Counts the stays sharing this stay's arrival, departure and room type.
                        // With three stays, two of type X on the same dates and one of type Y:
                        // stay 0 finds 2 rows, so CNtRmStay becomes 2 and crNewRmGrp is true; stay
                        // 1 has the same key, so crNewRmGrp is false; stay 2 finds 1 row and
                        // starts a new group. No match throws on DT6[0], and the catch returns
                        // false.
                        if (dtSI.Rows.Count != 0)
                        {
                            DataRow[] DT6 = dtSI.Select("ArrivalDt='" + dtDocDt.ToShortDateString() + "'" + " AND DepartDt='" + dtDepDt.ToShortDateString() + "'" + " and RoomTyId='" + (strRmCode ?? "").Replace("'", "''") + "'");

                            if (!(DT6.Length == CoRmStay))
                            {
                                CNtRmStay = DT6.Length;

                            }

                            if ((strComArrDt != DT6[0]["ArrivalDt"].ToString().Trim() || strComDepDt != DT6[0]["DepartDt"].ToString().Trim() || strComRmTyp != DT6[0]["RoomTyId"].ToString().Trim()))
                            {
                                strComArrDt = DT6[0]["ArrivalDt"].ToString().Trim();
                                strComDepDt = DT6[0]["DepartDt"].ToString().Trim();
                                strComRmTyp = DT6[0]["RoomTyId"].ToString().Trim();
                                crNewRmGrp = true;
                            }
                            else
                            {
                                crNewRmGrp = false;
                            }
                        }

                        //Rates
                        dt1 = cDs.Tables["RoomRates"];
                        if (dt1 == null)
                            return false;

                        dr3 = dt1.Select("RoomStay_Id = " + ParentId4);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - RoomRates";
                            return false;
                        }

                        int ParentId7 = Convert.ToInt16(dr3[0]["RoomRates_Id"]);

                        //RoomRate
                        dt1 = cDs.Tables["RoomRate"];
                        if (dt1 == null)
                            return false;

                        dr3 = dt1.Select("RoomRates_Id = " + ParentId7);
                        if (dr3.Length == 0)
                        {
                            crError = "Element Missing - RoomRate";
                            return false;
                        }

                        // An unreadable NumberOfUnits counts as one room, as in crCreateBooking.
                        try
                        {
                            drSingles = Convert.ToInt16(dr3[0]["NumberOfUnits"]);
                        }
                        catch
                        {
                            drSingles = 1;
                        }

                        // Helper booking object used for lookups inside this stay's transaction.
                        // crGetTaxInclId returns the OTATax setting that picks after-tax ("1") or
                        // before-tax amounts below, and crGetGDSUserRmRtTran returns the user id
                        // for this room type and rate plan.
                        clsBookingSTM clsTax = new clsBookingSTM();
                        clsTax.crConString = crConString;
                        clsTax.crCompanyID = crCompanyID;
                        string OTATax = "";
                        OTATax = clsTax.crGetTaxInclId(strGdsCode, iHotelCode, objcmd1);
                        crUId = clsTax.crGetGDSUserRmRtTran(strCompName, iHotelCode, strRmCode, strPlCode, strGdsCode, objcmd1);

                        DateTime clnt;
                        clnt = DateTime.Now;

                        // Runs exactly once, so the Rates and Rate checks use only the first
                        // RoomRate of this stay. The nightly table below is built separately from
                        // all RoomRate rows of this stay's RoomRates.
                        for (int ct = 0; ct < 1; ct++)
                        {
                            int gs_Rate = Convert.ToInt16(dr3[ct]["RoomRate_Id"]);
                            dt1 = cDs.Tables["Rates"];
                            if (dt1 == null)
                                return false;

                            var dr2_1 = dt1.Select("RoomRate_Id = " + gs_Rate);
                            if (dr2_1.Length == 0)
                            {
                                crError = "Element Missing - Rates";
                                return false;
                            }
                            int gs1_1 = Convert.ToInt16(dr2_1[0]["Rates_Id"]);

                            //Rate
                            dt1 = cDs.Tables["Rate"];
                            if (dt1 == null)
                                return false;
                            dr2_1 = dt1.Select("Rates_Id = " + gs1_1);
                            if (dr2_1.Length == 0)
                            {
                                crError = "Element Missing - Rate";
                                return false;
                            }

                            // One row per night for this stay, holding channel codes and both
                            // amounts before any mapping.
                            DataTable RoomRateDT = new DataTable();
                            RoomRateDT.Columns.Add("ArriveDt", System.Type.GetType("System.DateTime"));
                            RoomRateDT.Columns.Add("DepartDt", System.Type.GetType("System.DateTime"));
                            RoomRateDT.Columns.Add("NoUnits");
                            RoomRateDT.Columns.Add("BeforeTrfAmt");
                            RoomRateDT.Columns.Add("AfterTrfAmt");
                            RoomRateDT.Columns.Add("RoomTyId");
                            RoomRateDT.Columns.Add("RateTyId");

                            // Takes the RoomRate rows whose RoomRates_Id equals this stay's
                            // RoomRates id ParentId7. The filter is set on the table's shared DefaultView
                            // and left there. DataTable.Select ignores views, so later Select
                            // calls see all rows. ToTable copies only the filtered rows.
                            DataTable dt1_Rmrate = cDs.Tables["RoomRate"];
                            DataView view1_1 = dt1_Rmrate.DefaultView;
                            view1_1.RowFilter = ("RoomRates_Id = " + ParentId7);
                            dt1_Rmrate = view1_1.ToTable();

                            // Each RoomRate of this stay contributes its own Rate rows, so a stay
                            // priced with several RoomRate elements produces nights from all of
                            // them in table order.
                            for (int rmRate = 0; rmRate < dt1_Rmrate.Rows.Count; rmRate++)
                            {
                                string RmId = dt1_Rmrate.Rows[rmRate]["RoomRate_Id"].ToString().Trim();
                                int RmRt_Id = Convert.ToInt32(RmId);

                                DataTable dt1_rate = cDs.Tables["Rate"];

                                // Rate rows are filtered with this RoomRate's id used as Rates_Id,
                                // relying on ReadXml numbering Rates and RoomRate alike. As above,
                                // the filter stays on the table's DefaultView.
                                DataView view1_2 = dt1_rate.DefaultView;
                                view1_2.RowFilter = ("Rates_Id = " + RmId);
                                dt1_rate = view1_2.ToTable();
                                for (int rmRate1 = 0; rmRate1 < dt1_rate.Rows.Count; rmRate1++)
                                {
                                    string RateVal = dt1_rate.Rows[rmRate1]["Rate_Id"].ToString();
                                    int RateVal_nm = Convert.ToInt32(RateVal);

                                    DateTime StrDate;
                                    DateTime EdDate;
                                    // A Rate runs from EffectiveDate to ExpireDate and expands
                                    // into one row per night. Three nights give rows for nights
                                    // 1→2, 2→3 and 3→4, each with the RoomRate's units and codes
                                    // and the amounts of the first Total row under that Rate. A
                                    // missing Total or amount stores "0".
                                    StrDate = Convert.ToDateTime(dt1_rate.Rows[rmRate1]["EffectiveDate"].ToString().Trim());
                                    EdDate = Convert.ToDateTime(dt1_rate.Rows[rmRate1]["ExpireDate"].ToString().Trim());

                                    TimeSpan Night_cnt;
                                    // Only whole days count. An ExpireDate equal to or before
                                    // EffectiveDate produces no nightly rows.
                                    Night_cnt = EdDate - StrDate;

                                    DataTable dtTrfAmt = cDs.Tables["Total"];
                                    DataView view1_3 = dtTrfAmt.DefaultView;
                                    view1_3.RowFilter = ("Rate_Id=" + RateVal);
                                    dtTrfAmt = view1_3.ToTable();

                                    for (int j = 0; j < Night_cnt.Days; j++)
                                    {
                                        DataRow Trow = RoomRateDT.NewRow();
                                        Trow["ArriveDt"] = StrDate;
                                        Trow["DepartDt"] = StrDate.AddDays(1);
                                        Trow["NoUnits"] = dt1_Rmrate.Rows[rmRate]["NumberOfUnits"].ToString().Trim();

                                        try
                                        {
                                            Trow["BeforeTrfAmt"] = dtTrfAmt.Rows[0]["AmountBeforeTax"].ToString().Trim();

                                        }
                                        catch (Exception ex)
                                        {
                                            Trow["BeforeTrfAmt"] = "0";
                                        }

                                        try
                                        {
                                            Trow["AfterTrfAmt"] = dtTrfAmt.Rows[0]["AmountAfterTax"].ToString().Trim();

                                        }
                                        catch (Exception ex)
                                        {
                                            Trow["AfterTrfAmt"] = "0";
                                        }

                                        Trow["RoomTyId"] = dt1_Rmrate.Rows[rmRate]["RoomTypeCode"].ToString().Trim();
                                        Trow["RateTyId"] = dt1_Rmrate.Rows[rmRate]["RatePlanCode"].ToString().Trim();

                                        RoomRateDT.Rows.Add(Trow);
                                        StrDate = StrDate.AddDays(1);

                                    }
                                }
                            }

                            // The nightly rows are copied into parallel arrays indexed by night.
                            int intRateCnt = RoomRateDT.Rows.Count;
                            crEffectiveDateArr = new DateTime[intRateCnt];
                            crExpireDateArr = new DateTime[intRateCnt];
                            crTariffAmtArr = new decimal[intRateCnt];
                            crRateTypeIdArr = new string[intRateCnt];
                            crRoomTypeIdArr = new string[intRateCnt];

                            for (int j = 0; j < RoomRateDT.Rows.Count; j++)
                            {
                                crEffectiveDateArr[j] = Convert.ToDateTime(RoomRateDT.Rows[j]["ArriveDt"].ToString());
                                crExpireDateArr[j] = Convert.ToDateTime(RoomRateDT.Rows[j]["DepartDt"].ToString());
                                // With OTATax "1", the after-tax amount is used unless it is 0 or
                                // unreadable, then the before-tax amount; otherwise the reverse.
                                // For example, before 100 and after 118 give 118 with "1" and 100
                                // otherwise, while before 0 and after 118 give 118 either way.
                                if (OTATax == "1")
                                {
                                    try
                                    {
                                        if (Convert.ToDecimal(RoomRateDT.Rows[j]["AfterTrfAmt"].ToString()) == 0)
                                        {
                                            crTariffAmtArr[j] = Convert.ToDecimal(RoomRateDT.Rows[j]["BeforeTrfAmt"].ToString());
                                        }
                                        else
                                        {
                                            crTariffAmtArr[j] = Convert.ToDecimal(RoomRateDT.Rows[j]["AfterTrfAmt"].ToString());
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        try
                                        {
                                            crTariffAmtArr[j] = Convert.ToDecimal(RoomRateDT.Rows[j]["BeforeTrfAmt"].ToString());
                                        }
                                        catch (Exception ex1)
                                        { }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (Convert.ToDecimal(RoomRateDT.Rows[j]["BeforeTrfAmt"].ToString()) == 0)
                                        {
                                            crTariffAmtArr[j] = Convert.ToDecimal(RoomRateDT.Rows[j]["AfterTrfAmt"].ToString());
                                        }
                                        else
                                        {
                                            crTariffAmtArr[j] = Convert.ToDecimal(RoomRateDT.Rows[j]["BeforeTrfAmt"].ToString());
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        try
                                        {
                                            crTariffAmtArr[j] = Convert.ToDecimal(RoomRateDT.Rows[j]["AfterTrfAmt"].ToString());
                                        }
                                        catch (Exception ex1)
                                        { }
                                    }
                                }
                                // Rate and room codes are copied unmapped. The mapping to PMS
                                // codes happens per night in the loop below.
                                crRateTypeIdArr[j] = RoomRateDT.Rows[j]["RateTyId"].ToString();
                                crRoomTypeIdArr[j] = RoomRateDT.Rows[j]["RoomTyId"].ToString();
                            }

                            //Deposit
                            if (iRn == 0)
                            {
                                // Only the first stay carries a deposit. An Amount in
                                // AmountPercent is used as it is, and an empty Amount leaves it at
                                // 0.
                                try
                                {
                                    string strAmt1;
                                    decimal Per1 = 0;
                                    decimal TotCres_Amt = 0;
                                    DataTable dt1_DepAmt = new DataTable();

                                    strAmt1 = "";

                                    dt1 = cDs.Tables["AmountPercent"];
                                    if (dt1 != null)
                                    {
                                        try
                                        {

                                            strAmt1 = dt1.Rows[0]["Amount"].ToString().Trim();
                                            if (strAmt1 != "")
                                            {
                                                decTrfAmt = Convert.ToDecimal(strAmt1);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            try
                                            {
                                                // Reached when Amount cannot be read. A Percent
                                                // above 0 is applied to the sum of Totals for
                                                // RoomStay_Id 0 up to the number of RoomStay rows
                                                // minus one, each taken after or before tax by the
                                                // OTATax rule. For example, 10 percent of totals 100
                                                // and 200 gives 30.
                                                Per1 = Convert.ToDecimal(dt1.Rows[0]["Percent"].ToString().Trim());
                                                if (Per1 > 0)
                                                {
                                                    dt1 = cDs.Tables["RoomStay"];
                                                    dt1_DepAmt = cDs.Tables["Total"];
                                                    for (int k = 0; k < dt1.Rows.Count; k++)
                                                    {
                                                        var dr1_DepAmt = dt1_DepAmt.Select(@"RoomStay_Id=" + k);
                                                        if (OTATax == "1")
                                                        {
                                                            try
                                                            {
                                                                TotCres_Amt += Convert.ToDecimal(dr1_DepAmt[0]["AmountAfterTax"].ToString());
                                                            }
                                                            catch (Exception ex2)
                                                            {
                                                                TotCres_Amt = TotCres_Amt + Convert.ToDecimal(dr1_DepAmt[0]["AmountBeforeTax"].ToString());
                                                            }
                                                        }
                                                        else
                                                        {
                                                            try
                                                            {
                                                                TotCres_Amt = TotCres_Amt + Convert.ToDecimal(dr1_DepAmt[0]["AmountBeforeTax"].ToString());
                                                            }
                                                            catch (Exception ex3)
                                                            {
                                                                TotCres_Amt = TotCres_Amt + Convert.ToDecimal(dr1_DepAmt[0]["AmountAfterTax"].ToString());
                                                            }
                                                        }
                                                    }

                                                    decTrfAmt = (TotCres_Amt) * (Per1 / 100);
                                                }
                                            }
                                            catch (Exception ex1)
                                            { }
                                        }
                                    }

                                    // PreviousDepositAmt is added in every case. decTrfAmt is
                                    // reset to 0 after each stay, so only the first stay sends a
                                    // deposit.
                                    decTrfAmt = decTrfAmt + PreviousDepositAmt;
                                }
                                catch (Exception ex)
                                { }
                            }

                            double trfFull = 0;

                            DataTable dtTrfAmt1 = new DataTable();

                            dtTrfAmt1.Columns.Add("ArriveDt", System.Type.GetType("System.DateTime"));
                            dtTrfAmt1.Columns.Add("DepartDt");
                            dtTrfAmt1.Columns.Add("TrfAmt");
                            dtTrfAmt1.Columns.Add("RoomTyId");
                            dtTrfAmt1.Columns.Add("RateTyId");

                            //TariffCompute
                            for (int j = 0; j < crEffectiveDateArr.Length; j++)
                            {

                                // Each night stores the amount chosen above together with the PMS
                                // room type and rate code. crGetGDSUserRmRtTran maps these from
                                // that night's channel codes, and clsTax.crRoomType and crRateCode
                                // are read straight after the call. This table is handed to the
                                // create and amend calls.
                                DataRow Trow = dtTrfAmt1.NewRow();
                                Trow["ArriveDt"] = crEffectiveDateArr[j];
                                Trow["DepartDt"] = crExpireDateArr[j];

                                DataTable GstTaxDT = clsTax.FnGetOTABasedTaxType(crCompanyID, iHotelCode, strGdsCode, strCmpCode, objcmd1);
                                bool ibTaxType_Cen = false;
                                bool ibTaxType_Ste = false;

                                if (GstTaxDT.Rows.Count > 0)
                                {
                                    if (GstTaxDT.Rows[0]["C_IND"].ToString().Trim() == "1")
                                        ibTaxType_Cen = true;

                                    if (GstTaxDT.Rows[0]["D_IND"].ToString().Trim() == "1")
                                        ibTaxType_Ste = true;
                                }

                                trfFull = 0;

                                string frmDateVal;

                                string[] dtVal;
                                string strLdDD1 = "";
                                string strLdMM1 = "";
                                frmDateVal = csDate.wFormatDate(crEffectiveDateArr[j], csDate.wDateFormat.DDMMYYYY, false);
                                dtVal = null;
                                if (frmDateVal.Contains("/"))
                                {
                                    dtVal = frmDateVal.Split('/');
                                }
                                else if (frmDateVal.Contains("-"))
                                {
                                    dtVal = frmDateVal.Split('-');
                                }
                                strLdDD1 = dtVal[0];
                                strLdMM1 = dtVal[1];
                                if (dtVal[0].Length == 1) strLdDD1 = "0" + dtVal[0];
                                if (dtVal[1].Length == 1) strLdMM1 = "0" + dtVal[1];
                                frmDateVal = dtVal[2].Substring(2, 2) + strLdMM1 + strLdDD1;

                                if (trfFull > 0)
                                    crTariffAmtArr[j] = crTariffAmtArr[j] + Convert.ToDecimal(trfFull);
                                Trow["TrfAmt"] = crTariffAmtArr[j];

                                crUId = clsTax.crGetGDSUserRmRtTran(strCompName, iHotelCode, crRoomTypeIdArr[j], crRateTypeIdArr[j], strGdsCode, objcmd1);

                                Trow["RoomTyId"] = clsTax.crRoomType;
                                Trow["RateTyId"] = clsTax.crRateCode;
                                dtTrfAmt1.Rows.Add(Trow);
                            }

                            DataView view1_4 = dtTrfAmt1.DefaultView;

                            // Number of nights of the stay, with a minimum of 1. tmpTrf2 gets one
                            // slot per night, filled in table order. A row past the last slot
                            // throws on the write and the catch skips it.
                            int tempWks;
                            DateTime tempArr = dtDocDt;
                            DateTime tempDepart = dtDepDt;
                            System.TimeSpan totWks = tempDepart.Subtract(tempArr);
                            tempWks = totWks.Days;

                            if (tempWks == 0)
                            {
                                tempWks = 1;
                            }

                            decimal[] tmpTrf2 = new decimal[tempWks];

                            int cctr = 0;
                            decimal TotalTaxVal = 0;
                            decimal taxAmt = 0;
                            string taxTyp = "";
                            string strFirstNm = "";
                            string strLastNm = "";
                            string newStr = "";
                            int Cuc = 0;
                            DateTime tempArr1;
                            DateTime tempDepart1;
                            decimal TempTotalAmount;

                            for (int i = 0; i < view1_4.Count; i++)
                            {
                                try
                                {
                                    tempArr1 = Convert.ToDateTime(dtTrfAmt1.Rows[i]["ArriveDt"]);
                                    tempDepart1 = Convert.ToDateTime(dtTrfAmt1.Rows[i]["DepartDt"]);
                                    TempTotalAmount = Convert.ToDecimal(dtTrfAmt1.Rows[i]["TrfAmt"]);

                                    if (taxTyp.Trim() == "1")
                                        taxAmt = (TotalTaxVal * TempTotalAmount) / 100;

                                    tmpTrf2[i] = TempTotalAmount + taxAmt + Convert.ToDecimal(trfFull);
                                    cctr++;
                                }
                                catch (Exception ex)
                                { }
                            }

                            //BookGuest
                            crGuestSTM[] GstPax = new crGuestSTM[1];
                            // The guest record starts with every date at DateTime.MinValue, code
                            // 0, and no pick-up or drop. Names and contact fields come from slot
                            // 0.
                            GstPax[0].gsDob = DateTime.MinValue;
                            GstPax[0].gsChild1Dob = DateTime.MinValue;
                            GstPax[0].gsChild2Dob = DateTime.MinValue;
                            GstPax[0].gsChild3Dob = DateTime.MinValue;
                            GstPax[0].gsPassDoi = DateTime.MinValue;
                            GstPax[0].gsPassDoe = DateTime.MinValue;
                            GstPax[0].gsVisaDoi = DateTime.MinValue;
                            GstPax[0].gsVisaDoe = DateTime.MinValue;
                            GstPax[0].gsCode = 0;
                            GstPax[0].gsTitle = strGstTitle[0];

                            // An empty surname is sent as ".".
                            if (strGstLNm[0].ToString() == "")
                                strGstLNm[0] = ".";

                            strFirstNm = strGstNm[0];
                            strLastNm = strGstLNm[0];

                            // With translation on, the given name and surname are sent together to
                            // LangTrans.fnLangTrans. A translation error keeps the untranslated
                            // full name in strFirstNm, and the split below then divides that
                            // instead.
                            if (isLangconvert.Trim() == "1")
                            {
                                try
                                {
                                    string STQ1;

                                    LangTrans objTrnasLib1 = new LangTrans();

                                    STQ1 = strFirstNm + " " + strLastNm;
                                    string DetLang = othLang;

                                    // An empty othLang skips translation and keeps the names as
                                    // read.
                                    if (DetLang != "")
                                    {
                                        try
                                        {
                                            objTrnasLib1.DetectLangKey = detectLangKey;
                                            if (STQ1.Trim() != "")
                                            {
                                                strFirstNm = objTrnasLib1.fnLangTrans(rosettApiKey, STQ1, othLang);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            strFirstNm = STQ1;
                                        }

                                        // The translated full name is split on spaces. The last
                                        // word becomes the last name, and the earlier words, each
                                        // followed by a space, become the first name: "w1 w2 w3"
                                        // gives "w1 w2 " and "w3". A result with no space keeps
                                        // the untranslated names.
                                        if (strFirstNm != "")
                                        {
                                            if ((strFirstNm.Contains(" ")))
                                            {
                                                string[] words3;
                                                words3 = strFirstNm.Split(' ');
                                                Cuc = words3.Length - 1;

                                                for (int i = 0; i < words3.Length; i++)
                                                {
                                                    if ((i == Cuc))
                                                        strLastNm = words3[i].ToString();
                                                    else
                                                        newStr = newStr + words3[i].ToString() + " ";

                                                }

                                                GstPax[0].gsFirstName = newStr;
                                                GstPax[0].gsLastName = strLastNm;
                                            }
                                            else
                                            {
                                                GstPax[0].gsFirstName = strGstNm[0];
                                                GstPax[0].gsLastName = strGstLNm[0];
                                            }
                                        }
                                        else
                                        {
                                            GstPax[0].gsFirstName = strFirstNm;
                                            GstPax[0].gsLastName = strLastNm;
                                        }
                                    }
                                    else
                                    {
                                        GstPax[0].gsFirstName = strFirstNm;
                                        GstPax[0].gsLastName = strLastNm;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GstPax[0].gsFirstName = strFirstNm;
                                    GstPax[0].gsLastName = strLastNm;
                                }
                            }
                            else
                            {
                                GstPax[0].gsFirstName = strFirstNm;
                                GstPax[0].gsLastName = strLastNm;
                            }

                            // Slot 0 is also where any gender read for a type 1 profile would be
                            // stored; the address, contact and card fields come from the guest and
                            // first-stay card lookups above.
                            GstPax[0].gsGender = strGstJobT[0];
                            GstPax[0].gsAdd1Home = strGstAdd1[0];
                            GstPax[0].gsCityHome = strGstCity[0];
                            GstPax[0].gsZipHome = strGstZip[0];
                            GstPax[0].gsCountry = strGstCountry[0];
                            GstPax[0].gsTelRes = strGstPh[0];
                            GstPax[0].gsFax = strGstFax[0];
                            GstPax[0].gsEmail1 = strGstEml[0];
                            GstPax[0].gsCardHolderName = strGstCardHNm;
                            GstPax[0].gsCardType = strGstCardType;
                            GstPax[0].gsCardNo = strGstCardNo;
                            GstPax[0].gsCardExp = strGstCardExDt;
                            GstPax[0].gsPickDrop.crPickReq = false;
                            GstPax[0].gsPickDrop.crPickChr = false;
                            GstPax[0].gsPickDrop.crPickDtTm = DateTime.MinValue;
                            GstPax[0].gsPickDrop.crPickFl = "";
                            GstPax[0].gsPickDrop.crPickMode = "";
                            GstPax[0].gsPickDrop.crDropReq = false;
                            GstPax[0].gsPickDrop.crDropChr = false;
                            GstPax[0].gsPickDrop.crDropDtTm = DateTime.MinValue;
                            GstPax[0].gsPickDrop.crDropFl = "";
                            GstPax[0].gsPickDrop.crDropMode = "";

                            // Company data comes from slot 1 (ProfileType 3). The name and short
                            // name come from the CompanyName element instead.
                            crCompanySTM objResCompany = default(crCompanySTM);
                            objResCompany.cmCode = strGstCode[1];
                            objResCompany.cmName = strCompName;
                            objResCompany.cmShrtNm = strCmpCode;
                            objResCompany.cmEmail1 = strGstEml[1];
                            objResCompany.cmTel1 = strGstPh[1];
                            objResCompany.cmFax = strGstFax[1];
                            objResCompany.cmAdd1 = strGstAdd1[1];
                            objResCompany.cmCity = strGstCity[1];
                            objResCompany.cmZip = strGstZip[1];
                            objResCompany.cmCountry = strGstCountry[1];

                            // Travel agent data comes from slot 2 (ProfileType 4), with no name.
                            crTrvAgentSTM objResTrvAgent = default(crTrvAgentSTM);
                            objResTrvAgent.trCode = strGstCode[2];
                            objResTrvAgent.trName = null;
                            objResTrvAgent.trEmail1 = strGstEml[2];
                            objResTrvAgent.trTel1 = strGstPh[2];
                            objResTrvAgent.trFax = strGstFax[2];
                            objResTrvAgent.trAdd1 = strGstAdd1[2];
                            objResTrvAgent.trCity = strGstCity[2];
                            objResTrvAgent.trZip = strGstZip[2];
                            objResTrvAgent.trCountry = strGstCountry[2];

                            crGroupSTM objResGroup = default(crGroupSTM);
                            objResGroup.grCode = strGstCode[4];
                            objResGroup.grName = null;
                            objResGroup.grEmail1 = strGstEml[4];
                            objResGroup.grTel1 = strGstPh[4];
                            objResGroup.grFax = strGstFax[4];
                            objResGroup.grAdd1 = strGstAdd1[4];
                            objResGroup.grCity = strGstCity[4];
                            objResGroup.grZip = strGstZip[4];
                            objResGroup.grCountry = strGstCountry[4];

                            crBookerSTM objResBooker = default(crBookerSTM);
                            objResBooker.bkCode = 0;
                            objResBooker.bkTitle = strGstTitle[3];

                            // Same translation and split as for the guest, except that othLang is
                            // not checked. A translated result without a space sends the
                            // untranslated given name with last name ".", and an empty result
                            // keeps the untranslated names.
                            if (isLangconvert.Trim() == "1")
                            {
                                try
                                {
                                    string bold = "";
                                    string STQ2;

                                    LangTrans objTrnasLib2 = new LangTrans();
                                    // newStr is cleared here because it still holds the guest's
                                    // first name from the split above.
                                    newStr = "";

                                    STQ2 = strGstNm[3] + " " + strGstLNm[3];
                                    bold = "";

                                    try
                                    {
                                        objTrnasLib2.DetectLangKey = detectLangKey;
                                        if (STQ2.Trim() != "")
                                        {
                                            bold = objTrnasLib2.fnLangTrans(rosettApiKey, STQ2, othLang);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        bold = STQ2;
                                    }

                                    if (bold != "")
                                    {
                                        if ((bold.Contains(" ")))
                                        {
                                            string[] words3;
                                            words3 = bold.Split(' ');
                                            Cuc = words3.Length - 1;

                                            for (int i = 0; i < words3.Length; i++)
                                            {
                                                if ((i == Cuc))
                                                    strLastNm = words3[i].ToString();
                                                else
                                                    newStr = newStr + words3[i].ToString() + " ";

                                            }

                                            objResBooker.bkFirstName = newStr;
                                            objResBooker.bkLastName = strLastNm;
                                        }
                                        else
                                        {
                                            objResBooker.bkFirstName = strGstNm[3];
                                            objResBooker.bkLastName = ".";
                                        }
                                    }
                                    else
                                    {
                                        objResBooker.bkFirstName = strGstNm[3];
                                        objResBooker.bkLastName = strGstLNm[3];
                                    }
                                }
                                catch (Exception ex)
                                {
                                    objResBooker.bkFirstName = strGstNm[3];
                                    objResBooker.bkLastName = strGstLNm[3];
                                }
                            }
                            else
                            {
                                objResBooker.bkFirstName = strGstNm[3];
                                objResBooker.bkLastName = strGstLNm[3];
                            }

                            objResBooker.bkAdd1 = strGstAdd1[3];
                            objResBooker.bkCity = strGstCity[3];
                            objResBooker.bkZip = strGstZip[3];
                            // An empty or null booker country falls back to the guest's country.
                            if (strGstCountry[3] == "" || (strGstCountry[3] == null))
                                objResBooker.bkCountry = strGstCountry[0];
                            else
                                objResBooker.bkCountry = strGstCountry[3];
                            objResBooker.bkTelOff = strGstPh[3];
                            objResBooker.bkFax = strGstFax[3];
                            objResBooker.bkEmail1 = strGstEml[3];

                            // crNights counts the whole days between the date parts of arrival and
                            // departure.
                            TimeSpan Diff_days = dtDepDt - dtDocDt;

                            // The booking record. It has crStatus 5, the first night's amount as
                            // crTariffAmt and crTariffForn, nightly amounts in crTariffAmtArr, and
                            // counts for codes 8 and 7 as crChild1 and crInfant. The deposit goes
                            // in as crTotTrf and crRMode comes from crResMode. crSegment and
                            // crBusSource are set empty here and replaced afterwards, because
                            // assignments after an object initializer run after it.
                            clsBookingSTM pObjBook = new clsBookingSTM()
                            {
                                crProfType = crProfType,
                                criHResId = strHResId,
                                criHRMsgId = iIDHotelMsgID,
                                crPropertyID = PropertyIdInter,
                                crCrsNo = 0,
                                crCrsLineNo = 0,
                                crPmsNo = 0,
                                crPmsLineNo = 0,
                                crCurrency = strGdsCurrency,
                                crUser = "",
                                crArrival = dtDocDt,
                                crDeparture = dtDepDt,
                                ccArrTm = strArrTm,
                                ccDeptTm = strDepTm,
                                crNights = Convert.ToInt16(Diff_days.Days),
                                crRooms = Convert.ToInt16(drSingles),
                                crAdults = intAdults,
                                crChild1 = bytChild1,
                                crChild2 = 0,
                                crChild3 = 0,
                                crInfant = bytChild2,
                                crPlanCode = "",
                                crTariffAmt = crTariffAmtArr[0],
                                crTariffAmtArr = tmpTrf2,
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
                                crVouchNo = strDocNo,
                                crRefNo = "",
                                crResInst = crResInst,
                                crGstSpReq = strSpReq,
                                crStatus = 5,
                                crTntDate = DateTime.MinValue,
                                crDepReqDt = DateTime.MinValue,
                                crDepReqAmt = 0,
                                crPromotion = "",
                                crWebRefPMS = strWebRefPMS,
                                crWebRefCRS = strWebRefCRS,
                                crWebSource = strWebSource,
                                crWebSourceCode = strCompName,
                                crResGuest = GstPax,
                                crResCompany = objResCompany,
                                crResTrvAgent = objResTrvAgent,
                                crResGroup = objResGroup,
                                crResBooker = objResBooker,
                                crResBooker1 = objResBooker,
                                crRMode = crResMode,
                                crTotTrf = decTrfAmt,
                                crTax = dblTax,
                                crEffectiveDateArr = crEffectiveDateArr,
                                crExpireDateArr = crExpireDateArr,
                                crPortal = crPortal,
                                crAdditionalDet = crAdd,
                                crTariffForn = crTariffAmtArr[0]
                            };

                            pObjBook.crConString = crConString;
                            pObjBook.crIHRateCode = strPlCode;
                            pObjBook.crIHRateNm = strPlNm;
                            pObjBook.crSegment = strMarkSeg;
                            pObjBook.crBusSource = strBusiSrc;
                            pObjBook.crSoapUserId = crSoapUserIdInter;
                            pObjBook.crSoapPsw = crSoapPswInter;
                            pObjBook.criHRMsgId = iIDHotelMsgID;
                            pObjBook.crWebToken = crEchoTknInter;
                            pObjBook.crCompanyID = crCompanyID;
                            pObjBook.crHotelCode = iHotelCode;

                            // Fills the booking object's mapping; crGdsCode, crRoomType and
                            // crRateCode are read from it afterwards. Both codes must come back
                            // non-empty for the booking to go ahead.
                            crUId = pObjBook.crGetGDSUserRmRtTran(strCompName, iHotelCode, strRmCode, strPlCode, strGdsCode, objcmd1);

                            DateTime logDt1 = DateTime.Now;
                            crLogDt = csDate.wFormatDate(logDt1, csDate.wDateFormat.YYYYMMDD, false);

                            clsGDSInterSTM objGds1 = new clsGDSInterSTM();
                            objGds1.crConString = crConString;

                            crPropID = pObjBook.crPropertyID;
                            crGDSCde = pObjBook.crGdsCode;
                            // The post URL and GDS log rows are written with objcmd1, inside this
                            // stay's transaction. crGdsSNo links the new log row to the update of
                            // the stored message.
                            crPostURL = objGds1.crSelectPostURLTran(crCompanyID, pObjBook.crGdsCode, iHotelCode.Trim(), "RS", objcmd1);
                            crGdsSNo = objGds1.CreateGDSLogTran(crCompanyID.Trim(), pObjBook.crGdsCode, iHotelCode, crLogDt, "RS", crPostURL, pObjBook.crWebToken, pObjBook.crRoomType, pObjBook.crRateCode, strHResId, strFirstNm, strLastNm, crRptArrDt, crRptDeptDt, objcmd1);
                            objGds1.UpdateGDSDataTrans(crCompanyID.Trim(), pObjBook.crGdsCode, iHotelCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, strHResId, 0, objcmd1);

                            //Process GDS Booking
                            bool crRes;
                            crRes = false;

                            if (pObjBook.crRateCode != "" && pObjBook.crRoomType != "")
                            {
                                string rtnL = "";
                                // Arrival must be on or after the account date. Otherwise an error
                                // document goes to crData and the stay's command is closed with
                                // (false, true).
                                if (pObjBook.crChkAccDtTrans(dtDocDt, ref rtnL, objcmd1) == false)
                                {
                                    rtnL = "Arrival Date should be greater than or equal to Account Date";
                                    xmldoc = objXd1.crError(rtnL, pObjBook.crWebToken, tempd, crSoapUserIdInter, crSoapPswInter, iIDHotelMsgID, crResMode);
                                    crData = xmldoc.InnerXml.ToString();
                                    objDb.wsCloseConnection(false, true);
                                    blnConnOpen = false;
                                    return false;
                                }

                                // crResMode is "N" both for a new booking and for the rebook half
                                // of a modification. actualMode and the numbers from the
                                // cancellation step go along as crActualMode, crExCrsNo and
                                // crExPmsRNo, and RcPmsNo receives the number the create call
                                // returns.
                                if (crResMode == "N")
                                {
                                    pObjBook.crActualMode = actualMode;
                                    pObjBook.crExCrsNo = ExCrsNo;
                                    pObjBook.crExPmsRNo = ExPmsNo;
                                    crRes = pObjBook.crCreateBooking(pObjBook.crWebToken, objcmd1, crChkTotRms, CNtRmStay, CoRmStay, crNewRmGrp, iRn, out RcPmsNo, dtTrfAmt1);
                                }
                                else if (crResMode == "C")
                                {
                                    crRes = pObjBook.crCancelBooking(pObjBook.crWebToken);
                                }
                                else if (crResMode == "A")
                                {
                                    // An amendment counts as success only when it returns a number
                                    // above 0.
                                    RcPmsNo = pObjBook.crAmendBooking(pObjBook.crWebToken, objcmd1, crChkTotRms, CNtRmStay, CoRmStay, crNewRmGrp, iRn, dtTrfAmt1);
                                    if (RcPmsNo > 0)
                                        crRes = true;
                                }

                                try
                                {
                                    // Tariff computation runs for create and amend with the
                                    // returned number. Its errors are swallowed, so they do not
                                    // fail the stay.
                                    if (crResMode != "C")
                                    {
                                        pObjBook.fnResTrfCompute(objcmd1, RcPmsNo.ToString());
                                    }
                                }
                                catch (Exception ex)
                                { }

                                // The booking layer's reply becomes crData. On failure it is also
                                // copied into crError, unless it is empty.
                                crData = pObjBook.crResult;
                                if (!(crRes))
                                {
                                    objDb.wsCloseConnection(false, true);
                                    blnConnOpen = false;
                                    if (crData == "")
                                        return false;
                                    crError = crData;
                                    return false;
                                }
                            }
                            else
                            {
                                string strErrMsgs;
                                strErrMsgs = "";

                                // Names which of the two mappings came back empty.
                                if (pObjBook.crRateCode == "" && pObjBook.crRoomType == "")
                                    strErrMsgs = "Invalid Room Type / Rate Code";
                                else if (pObjBook.crRateCode == "")
                                    strErrMsgs = "Invalid Rate Code";
                                else if (pObjBook.crRoomType == "")
                                    strErrMsgs = "Invalid Room Type";

                                xmldoc = objXd1.crError(strErrMsgs, pObjBook.crWebToken, tempd, crSoapUserIdInter, crSoapPswInter, iIDHotelMsgID, crResMode);
                                crError = xmldoc.InnerXml.ToString();
                                objDb.wsCloseConnection(false, true);
                                blnConnOpen = false;

                                return false;
                            }
                        }


                        // Later stays see crChkTotRms as true, and the deposit is not carried into
                        // them.
                        crChkTotRms = true;
                        decTrfAmt = 0;

                        // Each room stay works on the command returned by
                        // wsOpenConnection(crConString, true). It ends here with (true, false),
                        // while every failure path rolls back with (false, true).
                        objDb.wsCloseConnection(true, false);
                        blnConnOpen = false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    CommonFunction.ClsDataBaseLog cdblog = new CommonFunction.ClsDataBaseLog();
                    cdblog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGDSCde, crConString, crGDSCde, "", null, null, null, null, null);
                }
                catch (Exception ex1) { }

                return false;
            }
            finally
            {
                // Runs on every exit. Only a command left open by a return or exception inside a
                // stay is closed here, with (false, true).
                if (blnConnOpen)
                    objDb.wsCloseConnection(false, true);
            }
        }

        /// <summary>
        /// Cancels the reservation through clsBookingSTM.crCancelBooking with crStatus 9, after
        /// writing a GDS log row outside any transaction. That log row uses the crRpt names and
        /// dates gathered earlier. The cancelled reservation's numbers are stored in ExCrsNo and
        /// ExPmsNo for a rebook that may follow, and the booking layer's reply is left in crData.
        /// Errors other than in the UniqueID read propagate to crCreateBooking's catch.
        /// </summary>
        private bool fnCallCancelBook(DataSet cDs, string crResMode, string iPortal, string actMode)
        {
            DataTable dt1;
            DataTable dtUnique;

            string strRetMsg1 = "";
            clsCommonData objcom = new clsCommonData();
            // Token built from the current date and time. Hour, minute, second and millisecond are
            // not padded, so 9:05:07.042 gives the date followed by "95742".
            string Dt_now = DateTime.Now.ToString("yyyyMMdd") + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString();
            string strCmpCode = null;
            string strHResId = null;

            try
            {
                dtUnique = cDs.Tables["UniqueID"];
                if (dtUnique == null)
                    return false;
                // The reservation id and message id are taken from the first and second UniqueID
                // rows by position, not by Type. If the second row is missing, iIDHotelMsgID keeps
                // its previous value.
                strHResId = dtUnique.Rows[0]["ID"].ToString().Trim();
                iIDHotelMsgID = dtUnique.Rows[1]["ID"].ToString().Trim();

                strHResId = objcom.RemoveSQLInjectionChar(strHResId, ref strRetMsg1);
                iIDHotelMsgID = objcom.RemoveSQLInjectionChar(iIDHotelMsgID, ref strRetMsg1);
            }
            catch (Exception ex)
            { }

            dt1 = cDs.Tables["CompanyName"];
            if (dt1 != null)
            {
                // strCmpCode holds the company name text here. It becomes crWebSourceCode and the
                // first argument of crGetGDSUserRmRt.
                strCmpCode = dt1.Rows[0]["CompanyName_Text"].ToString().Trim();
                strCmpCode = objcom.RemoveSQLInjectionChar(strCmpCode, ref strRetMsg1);
            }

            clsBookingSTM objBk1 = new clsBookingSTM()
            {
                criHResId = strHResId,
                criHRMsgId = iIDHotelMsgID,
                crStatus = 9,
                crWebSourceCode = strCmpCode,
                crRMode = crResMode,
                crPortal = iPortal,
                crWebToken = Dt_now
            };

            objBk1.crConString = crConString;

            objBk1.crGdsCode = strGdsCode;
            crGDSCde = strGdsCode;
            objBk1.crCompanyID = crCompanyID;
            DateTime logDt1 = DateTime.Now;
            crLogDt = csDate.wFormatDate(logDt1, csDate.wDateFormat.YYYYMMDD, false);

            clsGDSInterSTM objGds1 = new clsGDSInterSTM();
            objGds1.crConString = crConString;
            // iHotelCode must already be set, from crHotelCode by way of crCreateBooking. A null
            // value throws here.
            crPostURL = objGds1.crSelectPostURL(crCompanyID, strGdsCode, iHotelCode.Trim(), "RS");
            crUId = objBk1.crGetGDSUserRmRt(strCmpCode, iHotelCode, "", "", strGdsCode);

            objBk1.crSoapUserId = crSoapUserIdInter;
            objBk1.crSoapPsw = crSoapPswInter;

            objGds1.crConString = crConString;
            crPropID = objBk1.crPropertyID;
            crGDSCde = objBk1.crGdsCode;
            // The log row takes the guest names and dates that crCreateBooking stored in the crRpt
            // fields. When a modification reaches this step, those values come from its own
            // parsing of the message.
            crGdsSNo = objGds1.CreateGDSLog(crCompanyID.Trim(), objBk1.crGdsCode, iHotelCode, crLogDt, "RS", crPostURL, objBk1.crWebToken, objBk1.crRoomType, objBk1.crRateCode, strHResId, crRptGstNm, crRptGstLastNm, crRptArrDt, crRptDeptDt);
            objGds1.UpdateGDSData(crCompanyID.Trim(), objBk1.crGdsCode, iHotelCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, strHResId, 0);

            bool crRes;

            crRes = false;

            objBk1.crActualMode = actMode;

            // ExCrsNo and ExPmsNo are read back whatever the outcome. crCreateBooking rebooks only
            // when this method returns true.
            crRes = objBk1.crCancelBooking(objBk1.crWebToken);
            ExCrsNo = objBk1.crCrsNo;
            ExPmsNo = objBk1.crExPmsRNo;
            crData = objBk1.crResult;

            if (!(crRes))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes text to LogFile/clsInterLogFile.txt under the application base directory,
        /// creating the folder and file when needed. The first write starts the file with its
        /// last-write time and path; later writes append "Date :" and the current time before the
        /// text. The static lock serializes writers in this process, and any I/O error is rethrown
        /// as a new Exception holding the message and stack trace.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string strLogDir;

            strLogDir = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";

            string AppPath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/clsInterLogFile.txt";

            try
            {
                lock (logFileLock)
                {
                    //Create Directory if it doesn't exist
                    if (!Directory.Exists(strLogDir))
                        Directory.CreateDirectory(strLogDir);

                    if (!File.Exists(AppPath))
                    {
                        // Create a file to write to.
                        using (StreamWriter sw = File.CreateText(AppPath))
                        {
                            // File.GetLastWriteTime runs after CreateText has made the file, so it
                            // returns the file's creation time.
                            sw.WriteLine(File.GetLastWriteTime(AppPath) + System.Environment.NewLine + AppPath + System.Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        File.AppendAllText(AppPath, "Date :" + DateTime.Now + System.Environment.NewLine + Logerrors);
                    }
                }
            }

            catch (Exception Ex)
            {
                throw new Exception(Ex.Message + Ex.StackTrace);
            }
        }
    }
}
