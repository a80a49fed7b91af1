/*
 * Turns an OTA-style hotel booking, modification or cancellation message, given as XML text, into
 * calls on clsBookingTC and log entries through clsGDSInterTC. crProcessBooking parses the text
 * into a DataSet whose inferred tables mirror the XML elements. crValidateBooking picks the mode
 * from the root table through crFindMode and checks that the needed tables exist. crCreateBooking
 * then walks parent and child tables by their generated _Id columns to gather guest, profile, stay
 * and rate data. Results come back through properties as well as the return value: crError holds
 * failure text, crData the response, and crResMode, crUId, crLogDt and crGdsSNo are set along the
 * way.
 */
using System;
using System.Data;
using System.Xml;
using wsInit;
using System.IO;


namespace ChannelManagerLib
{
    /// <summary>
    /// Implements ICRSBooking for inbound reservation messages. Its properties are both the inputs
    /// to crProcessBooking and the outputs it writes, so each call overwrites the outputs left by
    /// the previous call on the same instance.
    /// </summary>
    public class clsInterTC : ICRSBooking
    { 
        #region Properties
        private string _crError;
        /// <summary>
        /// Failure text for the last call, cleared at the start of crProcessBooking. A validation
        /// failure sets an "Element Missing - ..." message, yet crProcessBooking still returns
        /// true, so callers must check this property as well as the return value. Exceptions store
        /// their full ToString text here.
        /// </summary>
        public string crError
        {
            get { return _crError; }
            set { _crError = value; }
        }

        private string _crData;
        /// <summary>
        /// Response text from the last call, cleared at the start of crProcessBooking. It receives
        /// clsBookingTC.crResult after a create, amend or cancel, or the InnerXml of an error
        /// document from clsException. When one message holds several reservations, each later
        /// write replaces the earlier one.
        /// </summary>
        public string crData
        {
            get { return _crData; }
            set { _crData = value; }
        }

        private string _crConString;
        /// <summary>
        /// Connection string handed to every clsBookingTC and clsGDSInterTC this class creates. An
        /// empty string stops crProcessBooking before any parsing, with "Connection property
        /// Missing" as the error.
        /// </summary>
        public string crConString
        {
            get { return _crConString; }
            set { _crConString = value; }
        }

        private string _crUId;
        /// <summary>
        /// Output set from crGetGDSUserRmRt before each booking or cancel call, then passed to
        /// UpdateGDSData for that log entry.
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
        /// Hotel code supplied by the caller. Bookings receive it as clsBookingTC.crHotelCode,
        /// while their user lookup and log use the HotelCode read from BasicPropertyInfo. In cancel
        /// mode this value is used for all three.
        /// </summary>
        public string crHotelCode
        {
            get { return _crHotelCode; }
            set { _crHotelCode = value; }
        }

        private string _crCompanyID;
        /// <summary>
        /// Company id passed to the booking class and the accounting date check. It is trimmed
        /// before it goes to CreateGDSLog and UpdateGDSData, so it must not be null once a booking
        /// or cancel is reached.
        /// </summary>
        public string crCompanyID
        {
            get { return _crCompanyID; }
            set { _crCompanyID = value; }
        }

        private string _crPropID;
        /// <summary>
        /// crPropID and crGDSCde below are outputs: each booking or cancel copies into them the
        /// property id and GDS code it sent to clsBookingTC.
        /// </summary>
        public string crPropID
        {
            get { return _crPropID; }
            set { _crPropID = value; }
        }

        private string _crGDSCde;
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
        /// Output holding the log date: the current local time formatted by
        /// wsInit.csDate.wFormatDate with the wDMY option. CreateGDSLog receives it.
        /// </summary>
        public string crLogDt
        {
            get { return _crLogDt; }
            set { _crLogDt = value; }
        }

        private int _crGdsSNo;
        /// <summary>
        /// Output holding the number returned by CreateGDSLog for the latest log entry. It is
        /// passed straight on to UpdateGDSData.
        /// </summary>
        public int crGdsSNo
        {
            get { return _crGdsSNo; }
            set { _crGdsSNo = value; }
        }

        private string _crPostURL;
        /// <summary>
        /// Set to an empty string before each CreateGDSLog call, which receives it as an argument.
        /// </summary>
        public string crPostURL
        {
            get { return _crPostURL; }
            set { _crPostURL = value; }
        }

        private string _crResMode;
        /// <summary>
        /// Mode letter set by crValidateBooking from the root table: "N" for OTA_HotelResNotifRQ,
        /// "A" for OTA_HotelResModifyNotifRQ, "C" for OTA_CancelRQ, and empty for anything else. In
        /// crCreateBooking, "N" leads to crCreateBooking on the booking class and any other
        /// non-cancel value leads to crAmendBooking.
        /// </summary>
        public string crResMode
        {
            get { return _crResMode; }
            set { _crResMode = value; }
        }

        private string _crGdsDataDt;
        /// <summary>
        /// crGdsDataDt and crGdsDataSNo are never set here. The caller fills them, and every
        /// UpdateGDSData call passes them through unchanged.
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
        /// GDS code copied into clsBookingTC.crGdsCode for bookings and cancels. The user lookup
        /// and the log calls receive that copy.
        /// </summary>
        public string strGdsCode
        {
            get { return _strGdsCode; }
            set { _strGdsCode = value; }
        }

        private string _PropertyIdInter;
        /// <summary>
        /// Property id copied into clsBookingTC.crPropertyID and then mirrored back into crPropID.
        /// </summary>
        public string PropertyIdInter
        {
            get { return _PropertyIdInter; }
            set { _PropertyIdInter = value; }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Parses cData, validates it and books it. Returns false when the connection string is
        /// empty, when parsing or a later step throws (crError then holds the exception text), or
        /// when crCreateBooking fails. Returns true when validation fails, with the reason in
        /// crError and crData left empty, and also when crCreateBooking succeeds, with the response
        /// in crData.
        /// </summary>
        public bool crProcessBooking(string cData)
        {
            #region Execution Block
            try
            {
                // The connection check runs before crError and crData are cleared, so on this path
                // the error message is the only output written.
                if (crConString == "")

                {
                    crError = "Connection property Missing";
                    return false;
                }
                // Both outputs are reset here, so text from a previous call on this instance
                // cannot appear in this result.
                crError = "";
                crData = "";

                System.IO.StringReader strReader = new System.IO.StringReader(cData);
                DataSet cDs = new DataSet();
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                // With DtdProcessing.Prohibit, a DOCTYPE makes the reader throw, and the catch
                // below turns that into a false result. The null resolver means no external
                // resource is fetched while reading.
                xmlSettings.DtdProcessing = DtdProcessing.Prohibit;
                xmlSettings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(strReader, xmlSettings))
                {
                    // ReadXml infers the schema. Each element with children or attributes becomes
                    // a table named after the element, attributes become columns, and nested
                    // tables gain generated parent id columns such as RoomStays_Id on RoomStay.
                    // Every Select in crCreateBooking relies on these generated columns to move
                    // from a parent to its children.
                    cDs.ReadXml(xmlReader);
                }


                // Validation also sets crResMode, so it must run before crCreateBooking. A failed
                // validation returns true without creating anything, leaving the reason in
                // crError.
                if (crValidateBooking(cDs))

                {
                    if (!crCreateBooking(cDs, crResMode))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    //Validation Error
                    return true;
                }
            }
            catch (Exception ex)
            {
                clsGDSInterTC cClsGDSInter = new clsGDSInterTC();
                cClsGDSInter.crConString = crConString;

                // The full exception text, including the stack trace, becomes the error.
                crError = ex.ToString();
                return false;
            }
            #endregion
        }
        /// <summary>
        /// Walks the parsed tables once per root request row. In cancel mode it gathers the
        /// reservation id, names and dates, logs the request and calls crCancelBooking, returning
        /// after the first root row. Otherwise it loops over each HotelReservation or
        /// HotelResModify row. For each one it follows the child tables down to guest counts,
        /// profiles, comments and nightly rates, fills a clsBookingTC, logs it, and calls
        /// crCreateBooking or crAmendBooking. Most missing tables or rows return false, some with
        /// an "Element Missing" error, while optional parts are read inside empty catches.
        /// </summary>
        private bool crCreateBooking(DataSet cDs, string Mode)
        {
            clsCommonData cclsCD = new clsCommonData();

            #region Variable
            string eToken = null;
            string tStamp = null;
            string cRQType = null;
            decimal lVer = 0;
            string cmCName = null;
            string cHCustType = null;
            DateTime cBillDtTm;
            string cBillUser = null;
            string cPosID = null;
            string cBk_CrsNo = null;
            string cTokenNo = null;
            string cHotMarCode = null;
            string cHotSOB = null;
            string cRtCode = null;
            bool IsAmend = false;
            string cRatePlan = null;
            decimal lTotAmt = 0;
            decimal CommAmt = 0;
            DateTime dFldUserStartRoom;
            dFldUserStartRoom = new DateTime();
            DateTime dFldUserEndRoom;
            dFldUserEndRoom = new DateTime();
            DateTime[] crEffDtRoom;
            DateTime[] crExpDtRoom;

            int lNoOfUnits = 0;
            string[] StrArrSSType;
            int[] cSerType;
            decimal[] lSerPriceArr;

            string CurrencCode = null;
            bool IsPerRoom = false;
            string cHGuesType = null;
            byte crAdults = 0;
            byte crChild1 = 0;
            byte crInfant = 0;
            DateTime cTempStart;
            DateTime cTempEnd;
            DateTime cHGuesStart;
            DateTime cHGuesEnd;
            string cHotCode = null;
            string cHGuesRPH = null;
            string cSSCode = null;
            string cmITxt = null;
            string cSpecialReq = null;
            string cCmtName = null;
            DateTime cHGuesArrivalTime;
            DateTime cHGuesDepartureTime;
            string cHGuesCustType = null;
            string cPhnTechType = null;
            // These two start empty and are only filled in cancel mode from ReservationTimeSpan,
            // so log entries for bookings receive empty start and end strings.
            string cBookTemp = "";
            string cRespCmIdTmEnd = "";

            //Add-on services
            string cmIText = null;
            string cInvCode = null;
            string cAmtSName = null;
            string cICode = null;
            int lQty = 0;

            //Reservation IDs
            string cIDSource = null;
            string cCRSID = null;
            string cPmsID = null;
            string cGScode = null;
            DateTime dResIdDate;
            #endregion

            #region Guest Company Travel Agent And Group
            //Guest
            string bkTitle = null;
            string bkFirstName = null;
            string bkLastName = null;
            string bkGender = null;
            string bkEmail = null;
            string bkTel1 = null;
            string bkFax = null;
            string bkAdd1 = null;
            string cAddress_ID = null;
            string bkCity = null;
            string bkZip = null;
            string bkState = null;
            string bkCountry = null;
            string cHCardHName = null;
            string cHCardType = null;
            string cHCardCode = null;
            string cHCardNo = null;
            string cHCardExp = null;

            //Company
            string cmCode = null;
            string cmTitle = null;
            string cmName = null;
            string cmName_SurN = null;
            string cmGender = null;
            string cmEmail = null;
            string cmTel1 = null;
            string cmFax = null;
            string cmAdd1 = null;
            string cmAddress_ID = null;
            string cmCity = null;
            string cmZip = null;
            string cmState = null;
            string cmCountry = null;

            //Travelagent
            string trCode = null;
            string trTitle = null;
            string trName = null;
            string trName_SurN = null;
            string trGender = null;
            string trEmail = null;
            string trTel1 = null;
            string trFax = null;
            string trAdd1 = null;
            string trAddress_ID = null;
            string trCity = null;
            string trZip = null;
            string trState = null;
            string trCountry = null;

            //Guest Profile
            string guCode = null;
            string guTitle = null;
            string guName = null;
            string guName_SurN = null;
            string guGender = null;
            string guEmail = null;
            string guTel1 = null;
            string guFax = null;
            string guAdd1 = null;
            string guAddress_ID = null;
            string guCity = null;
            string guZip = null;
            string guState = null;
            string guCountry = null;

            //Group
            string grCode = null;
            string grTitle = null;
            string grName = null;
            string grName_SurN = null;
            string grGender = null;
            string grEmail = null;
            string grTel1 = null;
            string grFax = null;
            string grAdd1 = null;
            string grAddress_ID = null;
            string grCity = null;
            string grZip = null;
            string grState = null;
            string grCountry = null;
            #endregion

            #region Customer Execution
            DataTable cProfDt;
            // The root table is chosen from Mode, so Mode must match the table crValidateBooking
            // found. Any value other than "C" or "A" is treated as a new reservation.
            if (Mode == "C") cProfDt = cDs.Tables["OTA_CancelRQ"];
            else if (Mode == "A") cProfDt = cDs.Tables["OTA_HotelResModifyNotifRQ"];
            else cProfDt = cDs.Tables["OTA_HotelResNotifRQ"];

            // A missing root table returns false without setting crError.
            if (cProfDt == null) return false;
            #endregion Customer execute

            foreach (DataRow clDr in cProfDt.Rows)
            {
                // Any exception inside a reservation ends the request with false, its text kept as
                // the error.
                try
                {
                    // Only the id for the current mode is filled. The other two stay 0 during this
                    // pass.
                    int bHRModifies_Id = 0, bHRes_Id = 0, bCancel_Id = 0;
                    #region Basic Element
                    if (Mode == "C")
                    {
                        // The generated id links this root row to its POS child below.
                        // Convert.ToInt16 throws for ids above 32767, and the catch around this
                        // pass turns that into false.
                        bCancel_Id = Convert.ToInt16(clDr["OTA_CancelRQ_Id"]);
                        cRQType = clDr["CancelType"].ToString();
                    }
                    else if (Mode == "A")
                    {
                        bHRModifies_Id = Convert.ToInt16(clDr["OTA_HotelResModifyNotifRQ_Id"]);
                        cRQType = clDr["ResStatus"].ToString();
                    }
                    else
                    {
                        bHRes_Id = Convert.ToInt16(clDr["OTA_HotelResNotifRQ_Id"]);
                        cRQType = "";
                    }
                    eToken = clDr["EchoToken"].ToString();
                    tStamp = clDr["TimeStamp"].ToString();
                    // Version must convert to a decimal. A missing or non-numeric Version throws
                    // and ends the request with false.
                    lVer = Convert.ToDecimal(clDr["Version"]);
                    #endregion

                    #region POS and 'Source'
                    //'POS'
                    DataTable clPOS = cDs.Tables["POS"];
                    if (clPOS == null) return false;
                    DataRow[] crFndRow;
                    if (Mode == "C")
                    {
                        // POS is found through the root id column of the current mode. When no row
                        // matches, the method returns false and crError stays empty.
                        crFndRow = clPOS.Select("OTA_CancelRQ_Id = " + bCancel_Id); if (crFndRow.Length == 0) return false;
                    }
                    else if (Mode == "A")
                    {
                        crFndRow = clPOS.Select("OTA_HotelResModifyNotifRQ_Id = " + bHRModifies_Id); if (crFndRow.Length == 0) return false;
                    }
                    else
                    {
                        crFndRow = clPOS.Select("OTA_HotelResNotifRQ_Id = " + bHRes_Id); if (crFndRow.Length == 0) return false;
                    }
                    // POS leads to Source, and Source to an optional BookingChannel, each found by
                    // its parent's generated id.
                    int lPOS_Id = Convert.ToInt16(crFndRow[0]["POS_Id"]);
                    //'Source'
                    DataTable clSource = cDs.Tables["Source"];
                    if (clSource == null) return false;
                    crFndRow = clSource.Select("POS_Id = " + lPOS_Id); if (crFndRow.Length == 0) return false;
                    int lSource_Id = Convert.ToInt16(crFndRow[0]["Source_Id"]);
                    //'BookingChannel'
                    DataTable clBookChnnel = cDs.Tables["BookingChannel"];
                    // BookingChannel may be absent for a new booking, because validation only
                    // requires it for cancels and amendments. If the table exists but has no row
                    // for this Source, the method returns false.
                    if (clBookChnnel != null)
                    {
                        crFndRow = clBookChnnel.Select("Source_Id = " + lSource_Id);
                        if (crFndRow.Length == 0) return false;
                        cHCustType = crFndRow[0]["Type"].ToString();
                        cmCName = crFndRow[0]["CompanyName"].ToString();
                        // Apostrophes are stripped from this and many other text values taken from
                        // the message before they reach the booking class.
                        cmCName = cmCName.Replace("'", "");
                    }

                    #region CTS 24APR updates
                    // Tries to replace the channel company name with the SurName of the profile
                    // whose ProfileType is 4, reached through Profile, Customer and PersonName.
                    // Any missing table, row or column throws into the empty catch, and cmCName
                    // then keeps the BookingChannel value.
                    try
                    {
                        DataTable dtCTSProfile = cDs.Tables["Profile"];
                        // This Select scans the whole Profile table, not only this request's rows,
                        // and only the first match is used.
                        DataRow[] drFindRow = dtCTSProfile.Select("ProfileType=4");
                        Int32 strCTSProfile_Id = Convert.ToInt16(drFindRow[0]["Profile_Id"].ToString());

                        dtCTSProfile = cDs.Tables["Customer"];
                        drFindRow = dtCTSProfile.Select("Profile_Id=" + strCTSProfile_Id);
                        strCTSProfile_Id = Convert.ToInt16(drFindRow[0]["Customer_Id"].ToString());

                        dtCTSProfile = cDs.Tables["PersonName"];
                        drFindRow = dtCTSProfile.Select("Customer_Id=" + strCTSProfile_Id);
                        cmCName = drFindRow[0]["SurName"].ToString();
                        cmCName = cmCName.Replace("'", "");

                    }
                    catch (Exception ex)
                    {
                    }
                    #endregion CTS 24APR updates


                    #endregion

                    #region Cancel
                    // Cancel path. Every value here is read from whole tables rather than from
                    // rows tied to this request. The method returns inside this block, so only the
                    // first OTA_CancelRQ row is handled.
                    if (Mode == "C")
                    {
                        //'UniqueID'
                        clBookChnnel = cDs.Tables["UniqueID"];
                        if (clBookChnnel == null) return false;
                        // Every UniqueID row is scanned, and the last row with Type "14" wins. If
                        // no row has that type, cBk_CrsNo stays null and becomes the reservation
                        // id given to the booking class.
                        foreach (DataRow clDr0 in clBookChnnel.Rows)
                        {
                            cTokenNo = clDr0["Type"].ToString();
                            if (cTokenNo == "14")
                            {
                                cBk_CrsNo = clDr0["ID"].ToString();
                                cBk_CrsNo = cBk_CrsNo.Replace("'", "");
                            }
                        }
                        //'CompanyName'
                        clBookChnnel = cDs.Tables["CompanyName"];
                        // When a CompanyName table exists, its last row overrides cmCName from the
                        // channel or profile lookup.
                        if (clBookChnnel != null)
                        {
                            foreach (DataRow clDr0 in clBookChnnel.Rows)
                            {
                                cmCName = clDr0["CompanyName"].ToString();
                                cmCName = cmCName.Replace("'", "");
                            }
                        }
                        //'PersonName'
                        clBookChnnel = cDs.Tables["PersonName"];
                        if (clBookChnnel != null)
                        {
                            // Guest names come from the first PersonName row of the whole message.
                            // In this path they are used only for the log entry.
                            bkFirstName = clBookChnnel.Rows[0]["GivenName"].ToString();
                            bkFirstName = bkFirstName.Replace("'", "");
                            bkLastName = clBookChnnel.Rows[0]["SurName"].ToString();
                            bkLastName = bkLastName.Replace("'", "");
                        }
                        //'ReservationTimeSpan'
                        clBookChnnel = cDs.Tables["ReservationTimeSpan"];
                        if (clBookChnnel == null) return false;
                        // ReservationTimeSpan is required here. Start and End must parse as dates
                        // or the pass throws, and their raw strings are also kept for the log
                        // entry.
                        cTempStart = Convert.ToDateTime(clBookChnnel.Rows[0]["Start"]);
                        cTempEnd = Convert.ToDateTime(clBookChnnel.Rows[0]["End"]);
                        cBookTemp = clBookChnnel.Rows[0]["Start"].ToString();
                        cRespCmIdTmEnd = clBookChnnel.Rows[0]["End"].ToString();

                        // A cancel reads no room stay, so the user lookup below gets empty room
                        // type and rate plan codes.
                        cRtCode = "";
                        cRatePlan = "";
                        clsBookingTC cClsBooking = new clsBookingTC();
                        cClsBooking.criHResId = cBk_CrsNo;
                        cClsBooking.crStatus = 9;
                        cClsBooking.crWebSourceCode = cmCName;
                        cClsBooking.crWebToken = eToken;
                        cClsBooking.crTimeSpan = tStamp;
                        cClsBooking.crRMode = crResMode;

                        cClsBooking.crPropertyID = PropertyIdInter;

                        cClsBooking.crConString = crConString;
                        cClsBooking.crGdsCode = strGdsCode;
                        cHotCode = crHotelCode;
                        cClsBooking.crCompanyID = crCompanyID;

                        // The user id is looked up from the company name, hotel, room type, rate
                        // plan and GDS code, then stored in crUId for the log update below.
                        crUId = cClsBooking.crGetGDSUserRmRt(cmCName, cHotCode, cRtCode, cRatePlan, cClsBooking.crGdsCode);

                        DateTime dtLoggedDT = System.DateTime.Now;
                        // crLogDt is stamped with the current local time.
                        crLogDt = wsInit.csDate.wFormatDate(dtLoggedDT, wsInit.csDate.wDateFormat.wDMY, false);
                        clsGDSInterTC cClsGDSInter = new clsGDSInterTC();

                        cClsGDSInter.crConString = crConString;

                        crPropID = cClsBooking.crPropertyID;
                        crGDSCde = cClsBooking.crGdsCode;
                        crPostURL = "";
                        // A "RS" log entry is created first, and its returned number is kept in
                        // crGdsSNo. UpdateGDSData then receives that number, the caller's GDS data
                        // date and number, and the user id. Both calls run before the cancel is
                        // attempted, so they are recorded even when the cancel fails.
                        crGdsSNo = cClsGDSInter.CreateGDSLog(crCompanyID.Trim(), cClsBooking.crGdsCode, cHotCode, crLogDt, "RS", crPostURL, cClsBooking.crWebToken, cClsBooking.crRoomType, cClsBooking.crRateCode, cBk_CrsNo, bkFirstName, bkLastName, cBookTemp, cRespCmIdTmEnd);

                        cClsGDSInter.UpdateGDSData(crCompanyID.Trim(), cClsBooking.crGdsCode, cHotCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, cBk_CrsNo, 0);

                        Boolean bCancel = false;
                        cClsBooking.crHotelCode = cHotCode;
                        // crCancelBooking reports success as a bool and leaves its response in
                        // crResult, which becomes crData.
                        bCancel = cClsBooking.crCancelBooking(cClsBooking.crWebToken);
                        crData = cClsBooking.crResult;

                        // A failed cancel still returns true when it produced response text. Only
                        // a failure with an empty response returns false. crError is not set on
                        // either path.
                        if (bCancel == false)
                        {
                            if (crData == "") return false;
                        }
                        return true;//Status
                    }
                    #endregion Cancel

                    #region HotelResModify/HotelReservations
                    // HotelResModify rows drive the amendment loop and HotelReservation rows the
                    // new-booking loop. Validation has already checked that the right table
                    // exists.
                    if (Mode == "A")
                    {
                        clBookChnnel = cDs.Tables["HotelResModify"];
                    }
                    else
                    {
                        clBookChnnel = cDs.Tables["HotelReservation"];
                    }
                    #endregion

                    #region HotelResModifies/HotelReservation
                    // One pass per HotelResModify or HotelReservation row. Values not reset inside
                    // the loop, such as guest, company and agent fields, carry over from the
                    // previous reservation. The comment, add-on and special request texts start
                    // afresh for each.
                    foreach (DataRow clDr1 in clBookChnnel.Rows)
                    {
                        int lHRes_Id = 0, lHResMod_Id = 0;
                        cmITxt = ""; cmIText = null; cSpecialReq = null;
                        // This reservation's generated id scopes every later Select that filters
                        // by HotelResModify_Id or HotelReservation_Id.
                        if (Mode == "A") lHResMod_Id = Convert.ToInt16(clDr1["HotelResModify_Id"]);
                        else lHRes_Id = Convert.ToInt16(clDr1["HotelReservation_Id"]);
                        // RoomStayReservation must be present and true. False stops the whole
                        // method with an error, and a missing or non-boolean value throws into the
                        // outer catch.
                        bool pGues = Convert.ToBoolean(clDr1["RoomStayReservation"]);
                        if (pGues == false) { crError = "Invalid RoomStayReservation"; return false; }
                        // CreateDateTime is required and fills cBillDtTm. A Comment's own
                        // CreateDateTime may replace it further down.
                        cBillDtTm = Convert.ToDateTime(clDr1["CreateDateTime"]);
                        try { if (clDr1["CreatedID"] != null) cBillUser = clDr1["CreatorID"].ToString(); }
                        catch (Exception ex) { }

                        //'UniqueID'
                        DataTable clResPrfle = cDs.Tables["UniqueID"];
                        if (clResPrfle == null) return false;
                        // Unlike the cancel path, UniqueID rows are now limited to this
                        // reservation, and at least one must exist.
                        if (Mode == "A")
                        {
                            crFndRow = clResPrfle.Select("HotelResModify_Id = " + lHResMod_Id);
                            if (crFndRow.Length == 0)
                            {
                                crError = "Element Missing - HotelResModify/UniqueID"; return false;
                            }
                        }
                        else
                        {
                            crFndRow = clResPrfle.Select("HotelReservation_Id = " + lHRes_Id);
                            if (crFndRow.Length == 0)
                            {
                                crError = "Element Missing - HotelReservation/UniqueID"; return false;
                            }
                        }
                        // Type "10" fills cPosID and type "14" fills cBk_CrsNo. When several rows
                        // share a type the last one wins, and a type that never appears keeps its
                        // value from an earlier reservation.
                        for (int i = 0; i < crFndRow.Length; i++)
                        {
                            cTokenNo = crFndRow[i]["Type"].ToString();
                            if (cTokenNo == "10") { cPosID = crFndRow[i]["ID"].ToString(); }
                            if (cTokenNo == "14") { cBk_CrsNo = crFndRow[i]["ID"].ToString(); }
                        }
                        //'ResGlobalInfo'
                        DataTable clResGloabl = cDs.Tables["ResGlobalInfo"];
                        // ResGlobalInfo, HotelReservationIDs and HotelReservationID are each
                        // followed by their first matching row. A gap anywhere returns false
                        // without an error message.
                        if (clResGloabl == null) return false;
                        if (Mode == "A")
                            crFndRow = clResGloabl.Select("HotelResModify_Id = " + lHResMod_Id);
                        else
                            crFndRow = clResGloabl.Select("HotelReservation_Id = " + lHRes_Id);
                        if (crFndRow.Length == 0) return false;
                        int lResGlbal_Id = Convert.ToInt16(crFndRow[0]["ResGlobalInfo_Id"]);
                        //'HotelReservationIDs'
                        DataTable cHRsIDs = cDs.Tables["HotelReservationIDs"];
                        if (cHRsIDs == null) return false;
                        crFndRow = cHRsIDs.Select("ResGlobalInfo_Id = " + lResGlbal_Id); if (crFndRow.Length == 0) return false;
                        int lHRsIDs_Id = Convert.ToInt16(crFndRow[0]["HotelReservationIDs_Id"]);
                        //'HotelReservationID'
                        DataTable cHRsID = cDs.Tables["HotelReservationID"];
                        if (cHRsID == null) return false;
                        crFndRow = cHRsID.Select("HotelReservationIDs_Id = " + lHRsIDs_Id); if (crFndRow.Length == 0) return false;

                        #region crGSType Token
                        // Only the first HotelReservationID row is read, so a message listing both
                        // kinds of id fills just one of cPmsID and cCRSID.
                        cIDSource = crFndRow[0]["ResID_Type"].ToString();

                        if (cIDSource == "3")
                        {//PMSID.
                            cPmsID = crFndRow[0]["ResID_Value"].ToString();
                        }
                        else if (cIDSource == "8")
                        {//CRSID
                            cCRSID = crFndRow[0]["ResID_Value"].ToString();
                        }
                        #endregion crGSType Token

                        #region crGSType
                        // ResID_Source and ResID_Date are optional. The DataRow indexer throws for
                        // a missing column, the empty catch absorbs it, and the earlier value
                        // stays.
                        try
                        {
                            if (crFndRow[0]["ResID_Source"] != null) cGScode = crFndRow[0]["ResID_Source"].ToString();
                        }
                        catch (Exception ex) { }
                        try
                        {
                            if (crFndRow[0]["ResID_Date"] != null) dResIdDate = Convert.ToDateTime(crFndRow[0]["ResID_Date"]);
                        }
                        catch (Exception ex) { }

                        #endregion crGSType

                        #region If Booking Type == AddOns
                        // Add-on services. Each Service under this reservation's Services element
                        // with a non-zero Quantity has its price and description looked up and
                        // appended to cmIText, which later joins the comment text.
                        clResGloabl = cDs.Tables["Services"];
                        if (clResGloabl != null)
                        {
                            if (Mode == "A") crFndRow = clResGloabl.Select("HotelResModify_Id = " + lHResMod_Id);
                            else crFndRow = clResGloabl.Select("HotelReservation_Id = " + lHRes_Id);
                            if (crFndRow.Length != 0)
                            {
                                int lSers_Id = Convert.ToInt16(crFndRow[0]["Services_Id"]);
                                DataTable clServs = cDs.Tables["Service"];
                                if (clResGloabl != null)
                                {
                                    // The Select is repeated on every pass because crFndRow is
                                    // reused for the Price, Total and ServiceDetails lookups
                                    // inside the loop.
                                    for (int i = 0; i < clServs.Select("Services_Id = " + lSers_Id).Length; i++)
                                    {
                                        crFndRow = clServs.Select("Services_Id = " + lSers_Id);
                                        int lServ_Id = Convert.ToInt16(crFndRow[i]["Service_Id"]);
                                        cInvCode = crFndRow[i]["ServiceInventoryCode"].ToString();
                                        cInvCode = cInvCode.Replace("'", "");
                                        // Quantity 0 skips the service entirely. A missing or
                                        // non-numeric quantity throws into the outer catch.
                                        lQty = Convert.ToInt16(crFndRow[i]["Quantity"]);

                                        if (lQty != 0)
                                        {
                                            // Service to Price to Total gives AmountBeforeTax,
                                            // kept as text. Total is one inferred table shared by
                                            // Price and RoomStay parents, so each lookup filters
                                            // by its own parent column.
                                            clResGloabl = cDs.Tables["Price"];
                                            crFndRow = clResGloabl.Select("Service_Id = " + lServ_Id);
                                            int lPrice_Id = Convert.ToInt16(crFndRow[0]["Price_Id"]);
                                            clResGloabl = cDs.Tables["Total"];
                                            crFndRow = clResGloabl.Select("Price_Id = " + lPrice_Id);
                                            cAmtSName = crFndRow[0]["AmountBeforeTax"].ToString();

                                            clResGloabl = cDs.Tables["ServiceDetails"];
                                            crFndRow = clResGloabl.Select("Service_Id = " + lServ_Id);
                                            int lSrvcDts_Id = Convert.ToInt16(crFndRow[0]["ServiceDetails_Id"]);
                                            clResGloabl = cDs.Tables["Comments"];
                                            if (clResGloabl != null)
                                            {
                                                crFndRow = clResGloabl.Select("ServiceDetails_Id = " + lSrvcDts_Id);
                                                int lComnts_Id = Convert.ToInt16(crFndRow[0]["Comments_Id"]);
                                                clResGloabl = cDs.Tables["Comment"];
                                                crFndRow = clResGloabl.Select("Comments_Id = " + lComnts_Id);
                                                cICode = crFndRow[0]["Text"].ToString();
                                            }
                                            // For two services whose texts are Spa and Dinner,
                                            // priced 40.00 and 25.00, the result is "
                                            // Enhancement:Spa Price-40.00,Dinner Price-25.00",
                                            // with a leading space.
                                            if (i == 0) cmIText = cmIText + " Enhancement:" + cICode + " Price-" + cAmtSName;
                                            else cmIText = cmIText + "," + cICode + " Price-" + cAmtSName;
                                            cmIText = cmIText.Replace("'", "");
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region If Booking Type == RoomStay

                        //'RoomStays'
                        DataTable clRmStay = cDs.Tables["RoomStays"];
                        // Room stay data starts here. Only the first RoomStays row and the first
                        // RoomStay row are used, so a reservation with several room stays is
                        // booked from its first one.
                        if (clRmStay == null) return false;

                        if (Mode == "A") crFndRow = clRmStay.Select("HotelResModify_Id = " + lHResMod_Id);
                        else crFndRow = clRmStay.Select("HotelReservation_Id = " + lHRes_Id);

                        if (crFndRow.Length == 0) { crError = "Element Missing - RoomStays"; return false; }
                        int lRmStays_Id = Convert.ToInt16(crFndRow[0]["RoomStays_Id"]);

                        //'RoomStay'
                        clRmStay = cDs.Tables["RoomStay"];
                        if (clRmStay == null) return false;
                        crFndRow = clRmStay.Select("RoomStays_Id = " + lRmStays_Id);
                        if (crFndRow.Length == 0) { crError = "Element Missing - RoomStay"; return false; }
                        int lRmStay_Id = Convert.ToInt16(crFndRow[0]["RoomStay_Id"]);

                        // MarketCode goes into the instructions text and, cut to two characters,
                        // into the segment. SourceOfBusiness becomes the business source.
                        cHotMarCode = crFndRow[0]["MarketCode"].ToString();
                        cHotSOB = crFndRow[0]["SourceOfBusiness"].ToString();
                        cHotSOB = cHotSOB.Replace("'", "");

                        //'GuestCounts'
                        clRmStay = cDs.Tables["GuestCounts"];
                        if (clRmStay == null) return false;
                        DataRow[] crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - GuestCounts"; return false; }
                        int lGesCnt_Id = Convert.ToInt16(crRmRow[0]["GuestCounts_Id"]);
                        try
                        {
                            if (crRmRow[0]["IsPerRoom"] != null) IsPerRoom = Convert.ToBoolean(crRmRow[0]["IsPerRoom"]);
                        }
                        catch (Exception ex) { }

                        //'GuestCount'
                        clRmStay = cDs.Tables["GuestCount"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("GuestCounts_Id = " + lGesCnt_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - GuestCount"; return false; }

                        // AgeQualifyingCode 10, 8 and 7 set crAdults, crChild1 and crInfant, and
                        // other codes are ignored. Count is converted to a byte, so a value above
                        // 255 or below 0 throws and ends the request with false. A code that does
                        // not appear keeps its count from an earlier reservation.
                        for (int i = 0; i < crRmRow.Length; i++)
                        {
                            cHGuesType = crRmRow[i]["AgeQualifyingCode"].ToString();
                            if (cHGuesType == "10") crAdults = Convert.ToByte(crRmRow[i]["Count"]);
                            if (cHGuesType == "8") crChild1 = Convert.ToByte(crRmRow[i]["Count"]);
                            if (cHGuesType == "7") crInfant = Convert.ToByte(crRmRow[i]["Count"]);
                        }
                        //'TimeSpan'
                        clRmStay = cDs.Tables["TimeSpan"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - TimeSpan"; return false; }
                        // The booking's arrival and departure come from the guest's
                        // InHouseTimeSpan further down. This Start is what the accounting date
                        // check receives.
                        cTempStart = Convert.ToDateTime(crRmRow[0]["Start"]);
                        cTempEnd = Convert.ToDateTime(crRmRow[0]["End"]);
                        //'Total'
                        clRmStay = cDs.Tables["Total"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - Total"; return false; }
                        // The stay Total gives the pre-tax total, sent as crTotTrf, and a currency
                        // code that each Base row read below then replaces.
                        lTotAmt = Convert.ToDecimal(crRmRow[0]["AmountBeforeTax"]);
                        CurrencCode = crRmRow[0]["CurrencyCode"].ToString();

                        //'BasicPropertyInfo'
                        clRmStay = cDs.Tables["BasicPropertyInfo"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - BasicPropertyInfo"; return false; }
                        // HotelCode from the message replaces the caller's hotel code for the user
                        // lookup and the log, but not for clsBookingTC.crHotelCode.
                        cHotCode = crRmRow[0]["HotelCode"].ToString();

                        //'ResGuestRPHs'
                        clRmStay = cDs.Tables["ResGuestRPHs"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - ResGuestRPHs"; return false; }
                        int lRsGsRPHs = Convert.ToInt16(crRmRow[0]["ResGuestRPHs_Id"]);
                        //'ResGuestRPH'
                        clRmStay = cDs.Tables["ResGuestRPH"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("ResGuestRPHs_Id = " + lRsGsRPHs);
                        if (crRmRow.Length == 0) { crError = "Element Missing - ResGuestRPH"; return false; }
                        // The first ResGuestRPH of the room stay decides which ResGuest is treated
                        // as the booking guest.
                        cHGuesRPH = crRmRow[0]["RPH"].ToString();
                        //'ResGuests'
                        clRmStay = cDs.Tables["ResGuests"];
                        if (clRmStay == null) return false;
                        if (Mode == "A") crRmRow = clRmStay.Select("HotelResModify_Id = " + lHResMod_Id);
                        else crRmRow = clRmStay.Select("HotelReservation_Id = " + lHRes_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - ResGuests"; return false; }
                        int lRsGuests = Convert.ToInt16(crRmRow[0]["ResGuests_Id"]);
                        //'ResGuest'
                        clRmStay = cDs.Tables["ResGuest"];
                        if (clRmStay == null) return false;
                        // ResGuest is matched by its RPH attribute among this reservation's own
                        // ResGuests. Quotes are doubled so the value stays a valid DataTable filter literal.
                        crRmRow = clRmStay.Select("ResGuests_Id = " + lRsGuests + " AND ResGuestRPH = '" + cHGuesRPH.Replace("'", "''") + "'");
                        if (crRmRow.Length == 0) { crError = "Element Missing - ResGuest"; return false; }
                        int lRsGuest = Convert.ToInt16(crRmRow[0]["ResGuest_Id"]);
                        cHGuesType = crRmRow[0]["AgeQualifyingCode"].ToString();

                        #region Arrival Departure Time
                        try
                        {
                            cHGuesArrivalTime = Convert.ToDateTime(crRmRow[0]["ArrivalTime"]);
                            cHGuesDepartureTime = Convert.ToDateTime(crRmRow[0]["DepartureTime"]);
                        }
                        catch (Exception ex) { }
                        #endregion

                        //'InHouseTimeSpan'
                        clRmStay = cDs.Tables["InHouseTimeSpan"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("ResGuest_Id = " + lRsGuest); if (crRmRow.Length == 0) return false;

                        // The chosen guest's InHouseTimeSpan gives crArrival, crDeparture and the
                        // night count. Both values must parse as dates.
                        cHGuesStart = Convert.ToDateTime(crRmRow[0]["Start"]);
                        cHGuesEnd = Convert.ToDateTime(crRmRow[0]["End"]);

                        //'Profiles'
                        clRmStay = cDs.Tables["Profiles"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("ResGuest_Id = " + lRsGuest);
                        if (crRmRow.Length == 0) { crError = "Element Missing - Profiles"; return false; }

                        int lProfiles = Convert.ToInt16(crRmRow[0]["Profiles_Id"]);
                        //'ProfileInfo'
                        clRmStay = cDs.Tables["ProfileInfo"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("Profiles_Id = " + lProfiles);
                        if (crRmRow.Length == 0) { crError = "Element Missing - ProfileInfo"; return false; }
                        // UniqueID is kept as a whole table so the company, agent, guest and group
                        // branches can each take their code from the first row of a given Type
                        // anywhere in the message.
                        DataTable cDpUniID = cDs.Tables["UniqueID"];
                        // Each ProfileInfo under the guest's Profiles is visited, and its
                        // Profile's ProfileType picks one branch. Fields for a type with no
                        // profile keep their earlier values, which are null on the first
                        // reservation.
                        for (int i = 0; i < crRmRow.Length; i++)
                        {
                            int lProfInfo = Convert.ToInt16(crRmRow[i]["ProfileInfo_Id"]);
                            //'Profile'
                            clRmStay = cDs.Tables["Profile"];
                            if (clRmStay == null) return false;
                            DataRow[] crFRow1 = clRmStay.Select("ProfileInfo_Id = " + lProfInfo);
                            if (crFRow1.Length == 0) return false;
                            int lProfle = Convert.ToInt16(crFRow1[0]["Profile_Id"]);
                            cHGuesCustType = crFRow1[0]["ProfileType"].ToString();
                            cHGuesCustType = cHGuesCustType.Replace("'", "");

                            #region Profile==Customer
                            // Customer profile. This branch fills the bk fields that become the
                            // booking guest record.
                            if (cHGuesCustType == "1")
                            {
                                //'Customer'
                                clRmStay = cDs.Tables["Customer"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Profile_Id = " + lProfle);
                                if (crFRow1.Length == 0) return false;
                                int cCustomer = Convert.ToInt16(crFRow1[0]["Customer_Id"]);
                                // Email and Gender are optional, and a missing column leaves the
                                // earlier value. The Customer row itself and its PersonName row
                                // are required, or the method returns false.
                                try
                                {
                                    bkEmail = crFRow1[0]["Email"].ToString(); bkEmail = bkEmail.Replace("'", "");
                                    bkGender = crFRow1[0]["Gender"].ToString();
                                }
                                catch (Exception ex) { }
                                //'PersonName'
                                clRmStay = cDs.Tables["PersonName"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                if (crFRow1.Length == 0) { return false; }
                                bkFirstName = crFRow1[0]["GivenName"].ToString();
                                bkFirstName = bkFirstName.Replace("'", "");
                                bkLastName = crFRow1[0]["Surname"].ToString();
                                bkLastName = bkLastName.Replace("'", "");
                                bkTitle = crFRow1[0]["NameTitle"].ToString();
                                bkTitle = bkTitle.Replace("'", "");
                                // This customer's Telephone rows are scanned. PhoneTechType 1
                                // fills the phone and 3 the fax, and with repeats the last row
                                // wins. Each read has its own catch, so one bad row does not stop
                                // the others.
                                try
                                {
                                    //'Telephone'
                                    clRmStay = cDs.Tables["Telephone"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    for (int j = 0; j < crFRow1.Length; j++)
                                    {
                                        try
                                        {
                                            cPhnTechType = crFRow1[j]["PhoneTechType"].ToString(); cPhnTechType = cPhnTechType.Replace("'", "");
                                        }
                                        catch (Exception ex) { }
                                        try
                                        {
                                            if (cPhnTechType == "1")
                                            {
                                                bkTel1 = crFRow1[j]["PhoneNumber"].ToString(); bkTel1 = bkTel1.Replace("'", "");
                                            }
                                        }
                                        catch (Exception ex) { }
                                        try
                                        {
                                            if (cPhnTechType == "3")
                                            {
                                                bkFax = crFRow1[j]["PhoneNumber"].ToString(); bkFax = bkFax.Replace("'", "");
                                            }
                                        }
                                        catch (Exception ex) { }
                                    }
                                }
                                catch (Exception ex) { }
                                try
                                {
                                    //'Address'
                                    clRmStay = cDs.Tables["Address"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    // The first Address row of this customer supplies city and
                                    // postal code. It also supplies its generated Address_Id when
                                    // that column exists, which the AddressLine and CountryName
                                    // lookups below need. With no Address row the indexer throws
                                    // and these fields stay unchanged.
                                    if (clRmStay.Columns.Contains("Address_Id") == true) cAddress_ID = crFRow1[0]["Address_Id"].ToString();
                                    bkCity = crFRow1[0]["CityName"].ToString();
                                    bkCity = bkCity.Replace("'", "");
                                    bkZip = crFRow1[0]["PostalCode"].ToString();
                                    bkZip = bkZip.Replace("'", "");
                                }
                                catch (Exception ex) { }
                                // StateProv and CountryName come from the same first Address row,
                                // each in its own catch. CountryName is a column only when the
                                // element holds plain text; when it has attributes, ReadXml makes
                                // it a table, which the fallback below reads.
                                try { bkState = crFRow1[0]["StateProv"].ToString(); bkState = bkState.Replace("'", ""); } catch (Exception ex) { }
                                try { bkCountry = crFRow1[0]["CountryName"].ToString(); bkCountry = bkCountry.Replace("'", ""); } catch (Exception ex) { }
                                try
                                {
                                    // A single plain AddressLine becomes a column of Address.
                                    // Repeated lines go into their own AddressLine table linked by
                                    // Address_Id, and those are joined below.
                                    if (clRmStay.Columns.Contains("AddressLine") == true)
                                    {
                                        bkAdd1 = crFRow1[0]["AddressLine"].ToString();
                                        bkAdd1 = bkAdd1.Replace("'", "");
                                    }
                                    else
                                    {
                                        clRmStay = cDs.Tables["AddressLine"];
                                        if (clRmStay != null)
                                        {
                                            DataRow[] crFRow2 = clRmStay.Select("Address_Id=" + cAddress_ID);
                                            for (int j = 0; j < crFRow2.Length; j++)
                                            {
                                                // Each line's first column is trimmed and appended
                                                // with a trailing space, so lines "12 Main St" and
                                                // "Floor 3" give "12 Main St Floor 3 ".
                                                bkAdd1 = bkAdd1 + crFRow2[j].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            bkAdd1 = bkAdd1.Replace("'", "");
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                                try
                                {
                                    // When no country was read from the Address row, the Code of
                                    // the CountryName table row for this Address_Id is used
                                    // instead.
                                    if (bkCountry == null)
                                    {
                                        clRmStay = cDs.Tables["CountryName"];
                                        if (clRmStay != null)
                                        {
                                            crFRow1 = clRmStay.Select("Address_Id=" + cAddress_ID);
                                        }
                                        bkCountry = crFRow1[0]["Code"].ToString(); bkCountry = bkCountry.Replace("'", "");
                                    }
                                }
                                catch (Exception ex) { }


                                //'PaymentForm
                                clRmStay = cDs.Tables["PaymentForm"];
                                // Card details are read only when a PaymentForm table exists. The
                                // returns inside this try are not exceptions, so a customer with
                                // no PaymentForm or no PaymentCard ends the whole method with
                                // false.
                                if (clRmStay != null)
                                {
                                    try
                                    {
                                        #region 'PaymentForm'
                                        if (clRmStay == null) return false;
                                        crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                        if (crFRow1.Length == 0) return false;
                                        int lPmtForm = Convert.ToInt16(crFRow1[0]["PaymentForm_Id"]);
                                        //'PaymentCard'
                                        clRmStay = cDs.Tables["PaymentCard"];
                                        if (clRmStay == null) return false;
                                        crFRow1 = clRmStay.Select("PaymentForm_Id = " + lPmtForm);
                                        if (crFRow1.Length == 0) return false;
                                        // CardCode, not CardType, is what the guest record below
                                        // receives as its card type, along with CardNumber and
                                        // ExpireDate.
                                        cHCardHName = crFRow1[0]["CardHolderName"].ToString();
                                        cHCardHName = cHCardHName.Replace("'", "");
                                        cHCardType = crFRow1[0]["CardType"].ToString();
                                        cHCardCode = crFRow1[0]["CardCode"].ToString();
                                        cHCardNo = crFRow1[0]["CardNumber"].ToString();
                                        cHCardExp = crFRow1[0]["ExpireDate"].ToString();
                                        #endregion
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                            #endregion

                            #region  If Profile==Company
                            else if (cHGuesCustType == "3")
                            {
                                // Company profile. cmCode is the ID of the first UniqueID row of
                                // Type 4 anywhere in the message. The other fields follow the same
                                // Customer, PersonName, Telephone and Address steps as the
                                // customer branch.
                                DataRow[] crFRow2 = cDpUniID.Select("Type = '4'"); if (crFRow2.Length != 0) cmCode = crFRow2[0]["ID"].ToString();
                                //'Customer'
                                clRmStay = cDs.Tables["Customer"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Profile_Id = " + lProfle);
                                if (crFRow1.Length == 0) return false;
                                int cCustomer = Convert.ToInt16(crFRow1[0]["Customer_Id"]);
                                try
                                {
                                    cmEmail = crFRow1[0]["Email"].ToString(); cmEmail = cmEmail.Replace("'", "");
                                    cmGender = crFRow1[0]["Gender"].ToString();
                                }
                                catch (Exception ex) { }
                                //'PersonName'
                                clRmStay = cDs.Tables["PersonName"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                if (crFRow1.Length == 0) return false;
                                cmName = crFRow1[0]["GivenName"].ToString();
                                cmName = cmName.Replace("'", "");
                                cmName_SurN = crFRow1[0]["SurName"].ToString();
                                cmName_SurN = cmName_SurN.Replace("'", "");
                                cmTitle = crFRow1[0]["NameTitle"].ToString();
                                try
                                {
                                    //'Telephone'
                                    clRmStay = cDs.Tables["Telephone"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    // Here one catch covers the whole telephone scan, so a row
                                    // that throws stops the remaining rows.
                                    for (int j = 0; j < crFRow1.Length; j++)
                                    {
                                        cPhnTechType = crFRow1[j]["PhoneTechType"].ToString();
                                        if (cPhnTechType == "1") { cmTel1 = crFRow1[j]["PhoneNumber"].ToString(); cmTel1 = cmTel1.Replace("'", ""); }
                                        if (cPhnTechType == "3") { cmFax = crFRow1[j]["PhoneNumber"].ToString(); cmFax = cmFax.Replace("'", ""); }
                                    }
                                }
                                catch (Exception ex) { }
                                try
                                {
                                    //'Address'
                                    clRmStay = cDs.Tables["Address"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    if (clRmStay.Columns.Contains("Address_Id") == true) cmAddress_ID = crFRow1[0]["Address_Id"].ToString();
                                    cmCity = crFRow1[0]["CityName"].ToString();
                                    cmCity = cmCity.Replace("'", "");
                                    cmZip = crFRow1[0]["PostalCode"].ToString();
                                    cmZip = cmZip.Replace("'", "");
                                }
                                catch (Exception ex) { }
                                try { cmState = crFRow1[0]["StateProv"].ToString(); cmState = cmState.Replace("'", ""); } catch (Exception ex) { }
                                try
                                {
                                    if (clRmStay.Columns.Contains("AddressLine") == true)
                                    {
                                        cmAdd1 = crFRow1[0]["AddressLine"].ToString();
                                        cmAdd1 = cmAdd1.Replace("'", "");
                                    }
                                    else
                                    {
                                        clRmStay = cDs.Tables["AddressLine"];
                                        if (clRmStay != null)
                                        {
                                            DataRow[] crFRow3 = clRmStay.Select("Address_Id=" + cmAddress_ID);
                                            if (crFRow3.Length != 0)
                                            {
                                                for (int j = 0; j < crFRow3.Length; j++)
                                                {
                                                    cmAdd1 = cmAdd1 + crFRow3[j].ItemArray[0].ToString().Trim() + " ";
                                                }
                                                cmAdd1 = cmAdd1.Replace("'", "");
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                                // The company country is looked up in every case, including when
                                // the Address row already had a CountryName column.
                                try
                                {
                                    clRmStay = cDs.Tables["CountryName"];
                                    if (clRmStay != null)
                                    {
                                        crFRow1 = clRmStay.Select("Address_Id=" + cmAddress_ID);
                                    }
                                    // When CountryName carries attributes, ReadXml puts its text
                                    // in a CountryName_Text column, and that text becomes the
                                    // company country.
                                    cmCountry = crFRow1[0]["CountryName_Text"].ToString(); cmCountry = cmCountry.Replace("'", "");
                                }
                                catch (Exception ex) { }
                            }
                            #endregion

                            #region  If Profile==Travel Agent
                            else if (cHGuesCustType == "4")
                            {
                                // Travel agent profile. trCode is the ID of the first UniqueID row
                                // of Type 4 in the message, and the tr fields are gathered like
                                // the company ones.
                                DataRow[] crFRow2 = cDpUniID.Select("Type = '4'"); if (crFRow2.Length != 0) trCode = crFRow2[0]["ID"].ToString();
                                //'Customer'
                                clRmStay = cDs.Tables["Customer"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Profile_Id = " + lProfle);
                                if (crFRow1.Length == 0) return false;
                                int cCustomer = Convert.ToInt16(crFRow1[0]["Customer_Id"]);
                                try
                                {
                                    trEmail = crFRow1[0]["Email"].ToString(); trEmail = trEmail.Replace("'", "");
                                    trGender = crFRow1[0]["Gender"].ToString();
                                }
                                catch (Exception ex) { }
                                //'PersonName'
                                clRmStay = cDs.Tables["PersonName"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                if (crFRow1.Length == 0) return false;
                                trName = crFRow1[0]["GivenName"].ToString();
                                trName = trName.Replace("'", "");
                                // The agent's SurName, not GivenName, is what the travel agent
                                // record below receives as its name.
                                trName_SurN = crFRow1[0]["SurName"].ToString();
                                trName_SurN = trName_SurN.Replace("'", "");

                                trTitle = crFRow1[0]["NameTitle"].ToString();
                                try
                                {
                                    //'Telephone'
                                    clRmStay = cDs.Tables["Telephone"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    for (int j = 0; j < crFRow1.Length; j++)
                                    {
                                        cPhnTechType = crFRow1[j]["PhoneTechType"].ToString();
                                        if (cPhnTechType == "1") { trTel1 = crFRow1[j]["PhoneNumber"].ToString(); trTel1 = trTel1.Replace("'", ""); }
                                        if (cPhnTechType == "3") { trFax = crFRow1[j]["PhoneNumber"].ToString(); trFax = trFax.Replace("'", ""); }
                                    }
                                }
                                catch (Exception ex) { }
                                try
                                {
                                    //'Address'
                                    clRmStay = cDs.Tables["Address"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    if (clRmStay.Columns.Contains("Address_Id") == true) trAddress_ID = crFRow1[0]["Address_Id"].ToString();
                                    trCity = crFRow1[0]["CityName"].ToString();
                                    trCity = trCity.Replace("'", "");
                                    trZip = crFRow1[0]["PostalCode"].ToString();
                                    trZip = trZip.Replace("'", "");
                                }
                                catch (Exception ex) { }
                                try { trState = crFRow1[0]["StateProv"].ToString(); trState = trState.Replace("'", ""); } catch (Exception ex) { }
                                try { trCountry = crFRow1[0]["CountryName"].ToString(); trCountry = trCountry.Replace("'", ""); } catch (Exception ex) { }
                                try
                                {
                                    if (clRmStay.Columns.Contains("AddressLine") == true)
                                    {
                                        trAdd1 = crFRow1[0]["AddressLine"].ToString();
                                        trAdd1 = trAdd1.Replace("'", "");
                                    }
                                    else
                                    {
                                        clRmStay = cDs.Tables["AddressLine"];
                                        if (clRmStay != null)
                                        {
                                            DataRow[] crFRow3 = clRmStay.Select("Address_Id=" + trAddress_ID);
                                            for (int j = 0; j < crFRow3.Length; j++)
                                            {
                                                trAdd1 = trAdd1 + crFRow3[j].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            trAdd1 = trAdd1.Replace("'", "");
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                            #endregion

                            #region  If Profile==Guest
                            else if (cHGuesCustType == "5")
                            {
                                // Guest profile. guCode comes from the first UniqueID of Type 7,
                                // and the gu fields are gathered the same way as in the other
                                // branches.
                                DataRow[] crFRow2 = cDpUniID.Select("Type = '7'"); if (crFRow2.Length != 0) guCode = crFRow2[0]["ID"].ToString();
                                //'Customer'
                                clRmStay = cDs.Tables["Customer"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Profile_Id = " + lProfle);
                                if (crFRow1.Length == 0) return false;
                                int cCustomer = Convert.ToInt16(crFRow1[0]["Customer_Id"]);
                                try
                                {
                                    guEmail = crFRow1[0]["Email"].ToString(); guEmail = guEmail.Replace("'", "");
                                    guGender = crFRow1[0]["Gender"].ToString();
                                }
                                catch (Exception ex) { }
                                //'PersonName'
                                clRmStay = cDs.Tables["PersonName"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                if (crFRow1.Length == 0) return false;
                                guName = crFRow1[0]["GivenName"].ToString();
                                guName = guName.Replace("'", "");
                                guName_SurN = crFRow1[0]["SurName"].ToString();
                                guName_SurN = guName_SurN.Replace("'", "");
                                guTitle = crFRow1[0]["NameTitle"].ToString();
                                try
                                {
                                    //'Telephone'
                                    clRmStay = cDs.Tables["Telephone"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    for (int j = 0; j < crFRow1.Length; j++)
                                    {
                                        cPhnTechType = crFRow1[j]["PhoneTechType"].ToString();
                                        if (cPhnTechType == "1") { guTel1 = crFRow1[j]["PhoneNumber"].ToString(); guTel1 = guTel1.Replace("'", ""); }
                                        if (cPhnTechType == "3") { guFax = crFRow1[j]["PhoneNumber"].ToString(); guFax = guFax.Replace("'", ""); }
                                    }
                                }
                                catch (Exception ex) { }
                                try
                                {
                                    //'Address'
                                    clRmStay = cDs.Tables["Address"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    if (clRmStay.Columns.Contains("Address_Id") == true) guAddress_ID = crFRow1[0]["Address_Id"].ToString();
                                    guCity = crFRow1[0]["CityName"].ToString();
                                    guCity = guCity.Replace("'", "");
                                    guZip = crFRow1[0]["PostalCode"].ToString();
                                    guZip = guZip.Replace("'", "");
                                }
                                catch (Exception ex) { }
                                try { guState = crFRow1[0]["StateProv"].ToString(); guState = guState.Replace("'", ""); } catch (Exception ex) { }
                                try { guCountry = crFRow1[0]["CountryName"].ToString(); guCountry = guCountry.Replace("'", ""); } catch (Exception ex) { }
                                try
                                {
                                    if (clRmStay.Columns.Contains("AddressLine") == true)
                                    {
                                        guAdd1 = crFRow1[0]["AddressLine"].ToString();
                                        guAdd1 = guAdd1.Replace("'", "");
                                    }
                                    else
                                    {
                                        clRmStay = cDs.Tables["AddressLine"];
                                        if (clRmStay != null)
                                        {
                                            DataRow[] crFRow3 = clRmStay.Select("Address_Id=" + guAddress_ID);
                                            for (int j = 0; j < crFRow3.Length; j++)
                                            {
                                                guAdd1 = guAdd1 + crFRow3[j].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            guAdd1 = guAdd1.Replace("'", "");
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                            #endregion

                            #region  If Profile==Group
                            else if (cHGuesCustType == "6")
                            {
                                // Group profile. grCode comes from the first UniqueID of Type 9.
                                // Besides the group record, these gr fields also fill the booker
                                // record sent with the booking.
                                DataRow[] crFRow2 = cDpUniID.Select("Type = '9'"); if (crFRow2.Length != 0) grCode = crFRow2[0]["ID"].ToString();
                                //'Customer'
                                clRmStay = cDs.Tables["Customer"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Profile_Id = " + lProfle);
                                if (crFRow1.Length == 0) return false;
                                int cCustomer = Convert.ToInt16(crFRow1[0]["Customer_Id"]);
                                try
                                {
                                    grEmail = crFRow1[0]["Email"].ToString(); grEmail = grEmail.Replace("'", "");
                                    grGender = crFRow1[0]["Gender"].ToString();
                                }
                                catch (Exception ex) { }
                                //'PersonName'
                                clRmStay = cDs.Tables["PersonName"];
                                if (clRmStay == null) return false;
                                crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                if (crFRow1.Length == 0) return false;
                                grName = crFRow1[0]["GivenName"].ToString();
                                grName = grName.Replace("'", "");
                                grName_SurN = crFRow1[0]["SurName"].ToString();
                                grName_SurN = grName_SurN.Replace("'", "");
                                grTitle = crFRow1[0]["NameTitle"].ToString();
                                try
                                {
                                    //'Telephone'
                                    clRmStay = cDs.Tables["Telephone"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    for (int j = 0; j < crFRow1.Length; j++)
                                    {
                                        cPhnTechType = crFRow1[j]["PhoneTechType"].ToString();
                                        if (cPhnTechType == "1") { grTel1 = crFRow1[j]["PhoneNumber"].ToString(); grTel1 = grTel1.Replace("'", ""); }
                                        if (cPhnTechType == "3") { grFax = crFRow1[j]["PhoneNumber"].ToString(); grFax = grFax.Replace("'", ""); }
                                    }
                                }
                                catch (Exception ex) { }
                                try
                                {
                                    //'Address'
                                    clRmStay = cDs.Tables["Address"];
                                    crFRow1 = clRmStay.Select("Customer_Id = " + cCustomer);
                                    if (clRmStay.Columns.Contains("Address_Id") == true) grAddress_ID = crFRow1[0]["Address_Id"].ToString();

                                    grCity = crFRow1[0]["CityName"].ToString();
                                    grCity = grCity.Replace("'", "");
                                    grZip = crFRow1[0]["PostalCode"].ToString();
                                    grZip = grZip.Replace("'", "");
                                }
                                catch (Exception ex) { }
                                try { grState = crFRow1[0]["StateProv"].ToString(); grState = grState.Replace("'", ""); } catch (Exception ex) { }
                                try { grCountry = crFRow1[0]["CountryName"].ToString(); grCountry = grCountry.Replace("'", ""); } catch (Exception ex) { }
                                try
                                {
                                    if (clRmStay.Columns.Contains("AddressLine") == true)
                                    {
                                        grAdd1 = crFRow1[0]["AddressLine"].ToString();
                                        grAdd1 = grAdd1.Replace("'", "");
                                    }
                                    else
                                    {
                                        clRmStay = cDs.Tables["AddressLine"];
                                        if (clRmStay != null)
                                        {
                                            DataRow[] crFRow3 = clRmStay.Select("Address_Id=" + grAddress_ID);
                                            for (int j = 0; j < crFRow3.Length; j++)
                                            {
                                                grAdd1 = grAdd1 + crFRow3[j].ItemArray[0].ToString().Trim() + " ";
                                            }
                                            grAdd1 = grAdd1.Replace("'", "");
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                            #endregion
                        }

                        #region Special Requests
                        // Both ids stay -1 when absent, so selecting by them matches no nested rows
                        // (the generated ids start at 0).
                        int lSpReqsId = -1, lCmntsId = -1;
                        // Special requests under this room stay are optional. A failure before the
                        // texts are read leaves cSpecialReq null, and cSSCode keeps its earlier
                        // value.
                        try
                        {
                            clRmStay = cDs.Tables["SpecialRequests"];
                            if (clRmStay != null)
                            {
                                crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                                if (crRmRow.Length != 0)
                                {
                                    try
                                    {
                                        if (crRmRow[0]["SpecialRequests_Id"] != null) lSpReqsId = Convert.ToInt16(crRmRow[0]["SpecialRequests_Id"]);
                                    }
                                    catch (Exception ex) { }
                                }
                                clRmStay = cDs.Tables["SpecialRequest"];
                                if (clRmStay != null) crRmRow = clRmStay.Select("SpecialRequests_Id = " + lSpReqsId);
                                if (crRmRow.Length != 0)
                                {
                                    for (int i = 0; i < crRmRow.Length; i++)
                                    {
                                        // Texts "Late arrival" and "High floor" give "Service
                                        // :Late arrival,-High floor", with apostrophes removed.
                                        if (i == 0) cSpecialReq = "Service :" + crRmRow[i]["Text"].ToString();
                                        else cSpecialReq = cSpecialReq + ",-" + crRmRow[i]["Text"].ToString();
                                        cSpecialReq = cSpecialReq.Replace("'", "");
                                    }
                                }
                                // RequestCode is taken from the first SpecialRequest row only.
                                cSSCode = crRmRow[0]["RequestCode"].ToString();
                                cSSCode = cSSCode.Replace("'", "");
                            }
                        }
                        catch (Exception ex) { }
                        #endregion

                        #region Comments
                        try
                        {
                            // The first Comments element of this room stay provides one comment
                            // text, "Comment:" plus its first Comment's Text, and the commenter
                            // name.
                            clRmStay = cDs.Tables["Comments"];
                            if (clRmStay != null)
                            {
                                try
                                {
                                    crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                                    if (crRmRow.Length != 0)
                                    {
                                        lCmntsId = Convert.ToInt16(crRmRow[0]["Comments_Id"]);
                                        clRmStay = cDs.Tables["Comment"];
                                        // These returns sit inside a try, but return is not an
                                        // exception. This room stay's Comments without a Comment
                                        // ends the whole method with false.
                                        if (clRmStay == null) return false;
                                        crRmRow = clRmStay.Select("Comments_Id = " + lCmntsId);
                                        if (crRmRow.Length == 0) return false;
                                        cmITxt = "Comment:" + crRmRow[0]["Text"].ToString();
                                        cmITxt = cmITxt.Replace("'", "");
                                        cCmtName = crRmRow[0]["Name"].ToString();
                                    }
                                }
                                catch (Exception ex) { }
                                // Add-on text from the services pass is joined here. It replaces a
                                // blank comment or follows the comment after a semicolon, as in
                                // "Comment:Quiet room; Enhancement:Spa Price-40.00". The merge
                                // only happens when a Comments table exists.
                                if (cmIText != "")
                                {
                                    cmIText = cmIText.Replace("'", "");
                                    if (cmITxt.Trim() == "") cmITxt = cmIText; else cmITxt = cmITxt + ";" + cmIText;
                                }
                                try
                                {
                                    // If the Comment row has a CreateDateTime, it replaces the
                                    // reservation's CreateDateTime in cBillDtTm.
                                    cBillDtTm = Convert.ToDateTime(crRmRow[0]["CreateDateTime"]);
                                }
                                catch (Exception ex) { }
                            }
                        }
                        catch (Exception ex) { }
                        #endregion

                        //'RoomTypes'
                        clRmStay = cDs.Tables["RoomTypes"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                        if (crRmRow.Length == 0) { crError = "Element Missing - RoomTypes"; return false; }
                        // The first RoomType gives the room type code, which the RoomRate loop
                        // below then overwrites with each rate's own RoomTypeCode.
                        int lRTypes = Convert.ToInt16(crRmRow[0]["RoomTypes_Id"]);
                        //'RoomType'
                        clRmStay = cDs.Tables["RoomType"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomTypes_Id = " + lRTypes);
                        if (crRmRow.Length == 0) { crError = "Element Missing - RoomType"; return false; }
                        cRtCode = crRmRow[0]["RoomTypeCode"].ToString();

                        #region Amendred Booking Room Type
                        // A failure reading either NumberOfUnits or IsRoom sets one unit, even
                        // when NumberOfUnits had already been read.
                        try
                        {
                            lNoOfUnits = Convert.ToInt16(crRmRow[0]["NumberOfUnits"]);
                            IsAmend = Convert.ToBoolean(crRmRow[0]["IsRoom"]);
                        }
                        catch { lNoOfUnits = 1; }
                        #endregion Amendred Booking Room Type

                        #region If Booking Type == Commission Amount
                        //'RatePlans'
                        clRmStay = cDs.Tables["RatePlans"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);

                        // RatePlans is optional per room stay. When it is present, the RatePlan
                        // table must exist, and its first row supplies the rate plan code and
                        // dates, which RoomRate values later overwrite.
                        if (crRmRow.Length != 0)
                        {
                            int lRatePlns = Convert.ToInt16(crRmRow[0]["RatePlans_Id"]);
                            //'RatePlan'
                            clRmStay = cDs.Tables["RatePlan"];
                            if (clRmStay == null) return false;
                            crRmRow = clRmStay.Select("RatePlans_Id = " + lRatePlns);
                            try
                            {
                                if (crRmRow.Length != 0)
                                {
                                    cRatePlan = crRmRow[0]["RatePlanCode"].ToString();
                                    dFldUserStartRoom = Convert.ToDateTime(crRmRow[0]["EffectiveDate"]);
                                    dFldUserEndRoom = Convert.ToDateTime(crRmRow[0]["ExpireDate"]);
                                }
                            }
                            catch (Exception ex) { }

                            try
                            {
                                string Comm = "";
                                // Commission is the Amount of the first CommissionPayableAmount
                                // row in the whole message. A blank amount leaves CommAmt
                                // unchanged, and an unreadable one is swallowed.
                                if (cDs.Tables["CommissionPayableAmount"] != null)
                                {
                                    clRmStay = cDs.Tables["CommissionPayableAmount"];
                                    Comm = clRmStay.Rows[0]["Amount"].ToString().Trim();
                                    if (Comm != "") CommAmt = Convert.ToDecimal(Comm);
                                }
                            }
                            catch (Exception ex) { }
                        }
                        #endregion

                        #region If Booking Type == StdRoomType
                        //'RoomRates'
                        clRmStay = cDs.Tables["RoomRates"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomStay_Id = " + lRmStay_Id);
                        // RoomRates and at least one RoomRate are required, and an error is set
                        // when either is missing.
                        if (crRmRow.Length == 0) { crError = "Element Missing - RoomRates"; return false; }
                        int lRtsRate = Convert.ToInt16(crRmRow[0]["RoomRates_Id"]);
                        //'RoomRate'
                        clRmStay = cDs.Tables["RoomRate"];
                        if (clRmStay == null) return false;
                        crRmRow = clRmStay.Select("RoomRates_Id = " + lRtsRate);
                        if (crRmRow.Length == 0) { crError = "Element Missing - RoomRate"; return false; }
                        // Each RoomRate row sets the dates, room type, unit count and rate plan
                        // for its own pass. Everything after this point, up to and including the
                        // booking call, runs once per RoomRate.
                        for (int r = 0; r < crRmRow.Length; r++)
                        {
                            // The RoomRate's generated id links it to its Rates row, whose Rate
                            // rows carry the nightly prices.
                            int lRmRate = Convert.ToInt16(crRmRow[r]["RoomRate_Id"]);
                            dFldUserStartRoom = Convert.ToDateTime(crRmRow[r]["EffectiveDate"]);
                            dFldUserEndRoom = Convert.ToDateTime(crRmRow[r]["ExpireDate"]);
                            cRtCode = crRmRow[r]["RoomTypeCode"].ToString();
                            lNoOfUnits = Convert.ToInt16(crRmRow[r]["NumberOfUnits"]);
                            cRatePlan = crRmRow[r]["RatePlanCode"].ToString();
                            //'Rates'
                            clRmStay = cDs.Tables["Rates"];
                            if (clRmStay == null) return false;
                            DataRow[] crFRow1 = clRmStay.Select("RoomRate_Id = " + lRmRate);
                            if (crFRow1.Length == 0) { crError = "Element Missing - Rates"; return false; }

                            int lRts = Convert.ToInt16(crFRow1[0]["Rates_Id"]);
                            //'Rate'
                            clRmStay = cDs.Tables["Rate"];
                            if (clRmStay == null) return false;
                            crFRow1 = clRmStay.Select("Rates_Id = " + lRts);
                            if (crFRow1.Length == 0) { crError = "Element Missing - Rate"; return false; }

                            // These arrays hold one entry per Rate row of this RoomRate. The date
                            // arrays are sent to the booking as crEffectiveDateArr and
                            // crExpireDateArr.
                            crEffDtRoom = new DateTime[crFRow1.Length];
                            crExpDtRoom = new DateTime[crFRow1.Length];
                            StrArrSSType = new string[crFRow1.Length];
                            cSerType = new int[crFRow1.Length];
                            lSerPriceArr = new decimal[crFRow1.Length];

                            for (int j = 0; j < crFRow1.Length; j++)
                            {
                                int lRat = Convert.ToInt16(crFRow1[j]["Rate_Id"]);
                                crEffDtRoom[j] = Convert.ToDateTime(crFRow1[j]["EffectiveDate"]);
                                crExpDtRoom[j] = Convert.ToDateTime(crFRow1[j]["ExpireDate"]);

                                StrArrSSType[j] = crFRow1[0]["RateTimeUnit"].ToString();
                                try
                                {
                                    // UnitMultiplier is optional, and a missing value leaves 0 in
                                    // its slot.
                                    cSerType[j] = Convert.ToInt16(crFRow1[j]["UnitMultiplier"]);
                                }
                                catch (Exception ex) { }
                                //'Base'
                                clRmStay = cDs.Tables["Base"];
                                if (clRmStay == null) return false;
                                DataRow[] crFRow2 = clRmStay.Select("Rate_Id = " + lRat);
                                if (crFRow2.Length == 0) { crError = "Element Missing - Rate/Base"; return false; }

                                lSerPriceArr[j] = Convert.ToDecimal(crFRow2[0]["AmountBeforeTax"]);
                                //'Total'
                                clRmStay = cDs.Tables["Total"];
                                // Each Base row's CurrencyCode replaces the currency, so the last
                                // Rate's Base decides the booking currency.
                                CurrencCode = crFRow2[0]["CurrencyCode"].ToString();
                            }

                            // ArriveDt is typed DateTime so that the sort below orders by date.
                            // DepartDt and TarifAmt are added without a type and so hold strings.
                            DataTable tblRateArrDep = new DataTable();
                            tblRateArrDep.Columns.Add("ArriveDt", System.Type.GetType("System.DateTime"));
                            tblRateArrDep.Columns.Add("DepartDt");
                            tblRateArrDep.Columns.Add("TarifAmt");
                            try
                            {
                                // CopyToDataTable throws on an empty array, but the Rate check
                                // above guarantees at least one row here.
                                clRmStay = crFRow1.CopyToDataTable();
                                if (clRmStay.Rows.Count > 0)
                                {
                                    // This walks the Rate rows found for this RoomRate above.
                                    for (int i = 0; i < clRmStay.Rows.Count; ++i)
                                    {
                                        DateTime ArrivalDate = new DateTime();
                                        DateTime departdate = new DateTime();

                                        ArrivalDate = Convert.ToDateTime(clRmStay.Rows[i]["EffectiveDate"].ToString().Trim());
                                        departdate = Convert.ToDateTime(clRmStay.Rows[i]["ExpireDate"].ToString().Trim());

                                        // ts.Days counts whole days between EffectiveDate and
                                        // ExpireDate, so a part day is dropped.
                                        TimeSpan ts = departdate.Subtract(ArrivalDate);
                                        int difference_in_days = ts.Days;
                                        DataTable cBase = cDs.Tables["Base"];
                                        // The Base row for each Rate is found again by Rate_Id to
                                        // get the nightly amount. A Rate without a Base was
                                        // already rejected above.
                                        DataRow[] cBase_Row = cBase.Select("Rate_Id = " + clRmStay.Rows[i]["Rate_Id"].ToString().Trim());

                                        // A Rate whose EffectiveDate equals its ExpireDate still
                                        // adds one row for that day. A negative span adds none.
                                        if (difference_in_days == 0)
                                        {
                                            DataRow Arr_Dep_Row = tblRateArrDep.NewRow();
                                            Arr_Dep_Row["ArriveDt"] = ArrivalDate.ToString("yyyy/MM/dd");
                                            Arr_Dep_Row["DepartDt"] = ArrivalDate.ToString("yyyy/MM/dd");
                                            Arr_Dep_Row["TarifAmt"] = cBase_Row[0]["AmountBeforeTax"];
                                            tblRateArrDep.Rows.Add(Arr_Dep_Row);
                                        }
                                        else
                                        {
                                            // Each Rate row is expanded into one row per night
                                            // from EffectiveDate up to, not including, ExpireDate.
                                            // For example, 2024-03-01 to 2024-03-03 gives k = 0..1,
                                            // so two rows each carry that rate's AmountBeforeTax.
                                            // ArriveDt and DepartDt are both set to the same day.
                                            for (int k = 0; k < difference_in_days; ++k)
                                            {
                                                DataRow Arr_Dep_Row = tblRateArrDep.NewRow();
                                                Arr_Dep_Row["ArriveDt"] = ArrivalDate.ToString("yyyy/MM/dd");
                                                Arr_Dep_Row["DepartDt"] = ArrivalDate.ToString("yyyy/MM/dd");
                                                Arr_Dep_Row["TarifAmt"] = cBase_Row[0]["AmountBeforeTax"];
                                                tblRateArrDep.Rows.Add(Arr_Dep_Row);
                                                ArrivalDate = ArrivalDate.AddDays(1);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { }

                            DataView dataView = tblRateArrDep.DefaultView;
                            // Sorting by ArriveDt puts the nightly rows from all Rate rows in date
                            // order before the table goes to the booking call.
                            dataView.Sort = "ArriveDt ASC";
                            tblRateArrDep = dataView.ToTable();

                            Int32 NoOfTotalAmounts = 0;
                            // Nights come from the guest's InHouseTimeSpan: from the 1st to the
                            // 4th of a month gives 3. A same-day stay is raised to 1 so the tariff
                            // array has at least one slot. An end before the start gives a
                            // negative size, and creating the array throws.
                            TimeSpan tsResults = cHGuesEnd.Subtract(cHGuesStart);
                            NoOfTotalAmounts = tsResults.Days;

                            if (NoOfTotalAmounts == 0)
                            {
                                NoOfTotalAmounts = 1;
                            }

                            // One slot per night. The booking receives the whole array, and its
                            // first slot as crTariffAmt.
                            decimal[] lTotAmts = new decimal[NoOfTotalAmounts];

                            for (int i = 0; i < dataView.Count; ++i)
                            {
                                DateTime ArrivalDate = new DateTime();
                                DateTime departdate = new DateTime();

                                ArrivalDate = Convert.ToDateTime(tblRateArrDep.Rows[i]["ArriveDt"]);
                                departdate = Convert.ToDateTime(tblRateArrDep.Rows[i]["DepartDt"]);
                                decimal TarifAmt2 = Convert.ToDecimal(tblRateArrDep.Rows[i]["TarifAmt"]);

                                int NoOfTotalAmounts1 = 0;

                                TimeSpan ts1 = departdate.Subtract(ArrivalDate);
                                NoOfTotalAmounts1 = ts1.Days + 1;

                                if (NoOfTotalAmounts1 == 0)
                                {
                                    NoOfTotalAmounts1 = 1;
                                }

                                if (i == 0)
                                    lTotAmts[0] = Convert.ToDecimal(TarifAmt2);
                            }

                            // A market code longer than two characters is kept in full in the
                            // instructions and cut to two characters for the segment: "CORP"
                            // appends ",CORP" to cmITxt and sends "CO".
                            if (cHotMarCode.Length > 2) cmITxt = cmITxt + "," + cHotMarCode;
                            //Guest
                            crGuest[] cHotelGuests = new crGuest[1];
                            // The guest record starts with every date set to DateTime.MinValue and
                            // then takes the bk fields from the customer branch. When this
                            // reservation has no customer profile, those fields keep their values
                            // from an earlier one.
                            cHotelGuests[0].gsDob = DateTime.MinValue;
                            cHotelGuests[0].gsChild1Dob = DateTime.MinValue;
                            cHotelGuests[0].gsChild2Dob = DateTime.MinValue;
                            cHotelGuests[0].gsChild3Dob = DateTime.MinValue;
                            cHotelGuests[0].gsPassDoi = DateTime.MinValue;
                            cHotelGuests[0].gsPassDoe = DateTime.MinValue;
                            cHotelGuests[0].gsVisaDoi = DateTime.MinValue;
                            cHotelGuests[0].gsVisaDoe = DateTime.MinValue;

                            cHotelGuests[0].gsCode = 0;
                            cHotelGuests[0].gsTitle = bkTitle;
                            cHotelGuests[0].gsFirstName = bkFirstName;
                            cHotelGuests[0].gsLastName = bkLastName;
                            cHotelGuests[0].gsGender = bkGender;

                            cHotelGuests[0].gsAdd1Home = bkAdd1;
                            cHotelGuests[0].gsCityHome = bkCity;
                            cHotelGuests[0].gsZipHome = bkZip;
                            cHotelGuests[0].gsCountry = bkCountry;

                            cHotelGuests[0].gsTelRes = bkTel1;
                            cHotelGuests[0].gsFax = bkFax;
                            cHotelGuests[0].gsEmail1 = bkEmail;

                            cHotelGuests[0].gsCardType = cHCardCode;
                            cHotelGuests[0].gsCardNo = cHCardNo;
                            cHotelGuests[0].gsCardExp = cHCardExp;

                            // No pick-up or drop-off is requested: both flags are false, the times
                            // are empty, and the flight and mode are blank.
                            cHotelGuests[0].gsPickDrop.crPickReq = false;
                            cHotelGuests[0].gsPickDrop.crPickChr = false;
                            cHotelGuests[0].gsPickDrop.crPickDtTm = DateTime.MinValue;
                            cHotelGuests[0].gsPickDrop.crPickFl = "";
                            cHotelGuests[0].gsPickDrop.crPickMode = "";
                            cHotelGuests[0].gsPickDrop.crDropReq = false;
                            cHotelGuests[0].gsPickDrop.crDropChr = false;
                            cHotelGuests[0].gsPickDrop.crDropDtTm = DateTime.MinValue;
                            cHotelGuests[0].gsPickDrop.crDropFl = "";
                            cHotelGuests[0].gsPickDrop.crDropMode = "";
                            //Company

                            crCompany cCompany = new crCompany();
                            // The company record takes cmCName, the channel or source name worked
                            // out earlier, rather than the company profile's GivenName.
                            cCompany.cmCode = cmCode;
                            cCompany.cmName = cmCName;
                            cCompany.cmEmail1 = cmEmail;
                            cCompany.cmTel1 = cmTel1;
                            cCompany.cmFax = cmFax;
                            cCompany.cmAdd1 = cmAdd1;
                            cCompany.cmCity = cmCity;
                            cCompany.cmZip = cmZip;
                            cCompany.cmCountry = cmCountry;
                            //TravelAgent
                            crTrvAgent cTrvAgt = new crTrvAgent();
                            // The travel agent record, like the group record below, takes its name
                            // from the profile SurName.
                            cTrvAgt.trCode = trCode;
                            cTrvAgt.trName = trName_SurN;
                            cTrvAgt.trEmail1 = trEmail;
                            cTrvAgt.trTel1 = trTel1;
                            cTrvAgt.trFax = trFax;
                            cTrvAgt.trAdd1 = trAdd1;
                            cTrvAgt.trCity = trCity;
                            cTrvAgt.trZip = trZip;
                            cTrvAgt.trCountry = trCountry;
                            //Group
                            crGroup cGrp = new crGroup();
                            cGrp.grCode = grCode;
                            cGrp.grName = grName_SurN;
                            cGrp.grEmail1 = grEmail;
                            cGrp.grTel1 = grTel1;
                            cGrp.grFax = grFax;
                            cGrp.grAdd1 = grAdd1;
                            cGrp.grCity = grCity;
                            cGrp.grZip = grZip;
                            cGrp.grCountry = grCountry;

                            //Booker
                            crBooker cBookr = new crBooker();
                            cBookr.bkCode = 0;
                            cBookr.bkTitle = grTitle;
                            cBookr.bkFirstName = grName;
                            cBookr.bkLastName = grName_SurN;
                            cBookr.bkGender = grGender;
                            cBookr.bkAdd1 = grAdd1;
                            cBookr.bkCity = grCity;
                            cBookr.bkZip = grZip;
                            cBookr.bkCountry = grCountry;
                            cBookr.bkTelRes = grTel1;
                            cBookr.bkFax = grFax;
                            cBookr.bkEmail1 = grEmail;

                            if (cHotMarCode.Length > 2) cHotMarCode = cHotMarCode.Substring(0, 2);

                            TimeSpan ts3 = cHGuesEnd - cHGuesStart;

                            clsBookingTC clsBooking = new clsBookingTC();
                            #region Booking Details
                            clsBooking.crProfType = cHGuesCustType;  // 3  = Company,4  = Travel Agent,6  = Group,5/1  = Guest
                            clsBooking.criHResId = cBk_CrsNo;
                            clsBooking.crPropertyID = PropertyIdInter;
                            clsBooking.crCrsNo = 0;
                            clsBooking.crCrsLineNo = 0;
                            clsBooking.crPmsNo = 0;
                            clsBooking.crPmsLineNo = 0;
                            clsBooking.crCurrency = CurrencCode;
                            clsBooking.crUser = "";
                            clsBooking.crArrival = cHGuesStart;
                            clsBooking.crDeparture = cHGuesEnd;
                            // Nights and rooms are narrowed to Int16. A same-day stay sends 0
                            // nights while the tariff array still has one slot.
                            clsBooking.crNights = Convert.ToInt16(ts3.Days);
                            clsBooking.crRooms = Convert.ToInt16(lNoOfUnits);
                            clsBooking.crAdults = crAdults;
                            clsBooking.crChild1 = crChild1;
                            clsBooking.crChild2 = 0;
                            clsBooking.crChild3 = 0;
                            clsBooking.crInfant = crInfant;
                            clsBooking.crPlanCode = "";
                            clsBooking.crTariffAmtArr = lTotAmts;
                            clsBooking.crTariffAmt = lTotAmts[0];
                            clsBooking.crDiscPer = 0;
                            clsBooking.crDiscAmt = 0;
                            clsBooking.crDiscRes = "";
                            clsBooking.crDiscType = "";
                            clsBooking.crSegment = cHotMarCode;
                            clsBooking.crBusSource = cHotSOB;
                            clsBooking.crChannel = "";
                            clsBooking.crGstType = "";
                            clsBooking.crGstStatus = "";
                            clsBooking.crBillInst = "";
                            clsBooking.crPayMode = "";
                            clsBooking.crResMode = "";
                            clsBooking.crSalePers = "";
                            clsBooking.crUpgRmTy = "";
                            clsBooking.crUpgType = "";
                            clsBooking.crUpgReason = "";
                            clsBooking.crSharer = false;
                            clsBooking.crRateFix = false;
                            clsBooking.crGroupCode = "";
                            clsBooking.crCompanyCode = "";
                            clsBooking.crTrvAgentCode = "";
                            clsBooking.crSourceCode = "";
                            clsBooking.crVouchNo = "";
                            clsBooking.crRefNo = "";
                            // Reservation instructions combine the comment, add-on and market code
                            // texts built above. Special requests go separately as crGstSpReq.
                            clsBooking.crResInst = cmITxt;
                            clsBooking.crGstSpReq = cSpecialReq;
                            clsBooking.crStatus = 5;
                            clsBooking.crTntDate = DateTime.MinValue;
                            clsBooking.crDepReqDt = DateTime.MinValue;
                            clsBooking.crDepReqAmt = 0;
                            clsBooking.crPromotion = "";
                            // PMS and CRS references come from the first HotelReservationID, and
                            // crWebSource comes from its ResID_Source.
                            clsBooking.crWebRefPMS = cPmsID;
                            clsBooking.crWebRefCRS = cCRSID;
                            clsBooking.crWebSource = cGScode;
                            clsBooking.crWebSourceCode = cmCName;
                            clsBooking.crWebToken = eToken;
                            clsBooking.crTimeSpan = tStamp;
                            clsBooking.crResGuest = cHotelGuests;
                            clsBooking.crResCompany = cCompany;
                            clsBooking.crResTrvAgent = cTrvAgt;
                            clsBooking.crResGroup = cGrp;
                            clsBooking.crResBooker = cBookr;
                            clsBooking.crResBooker1 = cBookr;
                            clsBooking.crRMode = crResMode;
                            clsBooking.crTotTrf = lTotAmt;


                            clsBooking.crEffectiveDateArr = crEffDtRoom;
                            clsBooking.crExpireDateArr = crExpDtRoom;
                            clsBooking.crCommsAmt = CommAmt;
                            #endregion

                            // Connection, GDS, hotel and company settings come from this
                            // instance's properties, not from the message.
                            clsBooking.crConString = crConString;
                            clsBooking.crGdsCode = strGdsCode;
                            clsBooking.crHotelCode = crHotelCode;
                            clsBooking.crCompanyID = crCompanyID;

                            // As in the cancel path, the user id is looked up and a log entry is
                            // created and updated before the booking is attempted, so the log
                            // records the request even when the booking fails. Here the hotel code
                            // is the one from BasicPropertyInfo.
                            crUId = clsBooking.crGetGDSUserRmRt(cmCName, cHotCode, cRtCode, cRatePlan, clsBooking.crGdsCode);

                            DateTime dtLoggedDT = System.DateTime.Now;
                            crLogDt = wsInit.csDate.wFormatDate(dtLoggedDT, wsInit.csDate.wDateFormat.wDMY, false);
                            clsGDSInterTC cClsGDSInter = new clsGDSInterTC();
                            cClsGDSInter.crConString = crConString;
                            crPropID = clsBooking.crPropertyID;
                            crGDSCde = clsBooking.crGdsCode;
                            crPostURL = "";
                            crGdsSNo = cClsGDSInter.CreateGDSLog(crCompanyID.Trim(), clsBooking.crGdsCode, cHotCode, crLogDt, "RS", crPostURL, clsBooking.crWebToken, clsBooking.crRoomType, clsBooking.crRateCode, cBk_CrsNo, bkFirstName, bkLastName, cBookTemp, cRespCmIdTmEnd);
                            cClsGDSInter.UpdateGDSData(crCompanyID.Trim(), clsBooking.crGdsCode, cHotCode, crGdsDataDt, crGdsDataSNo, 0, "", crUId, false, 0, crGdsSNo, cBk_CrsNo, 0);


                            Boolean bCreate = false;
                            clsException cClsError = new clsException();
                            XmlDocument clsErrXml = new XmlDocument();
                            bool crCROTA = false;

                            int AmendTarrayCount = crFndRow.Length;

                            int NewTarrayCount = crFndRow.Length;

                            Boolean amend_flag = false;
                            int lasttariff = 0;


                            // The booking is attempted only when clsBooking holds both a rate code
                            // and a room type. Otherwise an invalid room or rate response is
                            // built.
                            if (clsBooking.crRateCode != "" && clsBooking.crRoomType != "")
                            {
                                string cAcknowType = "";
                                //Acknowledgement For Accounting Date
                                if (clsBooking.crChkAccDt(cTempStart, crCompanyID) == false)
                                {
                                    // If the accounting date check fails for the room stay start,
                                    // an error response for the request type is built with an
                                    // empty acknowledgement text. The method then returns true at
                                    // once, skipping any rates or reservations after this one.
                                    if (Mode == "A") clsErrXml = cClsError.crError("OTA_HotelResModifyNotifRS", cAcknowType, clsBooking.crWebToken, tStamp); else clsErrXml = cClsError.crError("OTA_HotelResNotifRS", cAcknowType, clsBooking.crWebToken, tStamp);
                                    crData = clsErrXml.InnerXml.ToString();
                                    return true;
                                }

                                // Mode "N" creates the booking, and "A" or any other value amends
                                // it. The sorted nightly table and the count arguments go to
                                // either call unchanged.
                                if (crResMode == "N")
                                    bCreate = clsBooking.crCreateBooking(clsBooking.crWebToken, crCROTA, NewTarrayCount, AmendTarrayCount, amend_flag, lasttariff, tblRateArrDep);
                                else
                                    bCreate = clsBooking.crAmendBooking(clsBooking.crWebToken, crCROTA, NewTarrayCount, AmendTarrayCount, amend_flag, lasttariff, tblRateArrDep);

                                crData = clsBooking.crResult;

                                // A failed create or amend returns false. Its response text also
                                // becomes crError, and when there is no response text, crError
                                // keeps whatever it already held.
                                if (bCreate == false)
                                {
                                    if (crData == "") return false;
                                    crError = crData;
                                    return false;
                                }
                            }
                            else
                            {
                                // Invalid room or rate data does not stop the loop. The error
                                // response is stored in crData and the next rate or reservation is
                                // processed, so a later pass may replace it.
                                if (Mode == "C") clsErrXml = cClsError.crError("OTA_CancelRS", "Room type / Rate type is invalid ", clsBooking.crWebToken, tStamp); else if (Mode == "A") clsErrXml = cClsError.crError("OTA_HotelResModifyNotifRS", "Room type / Rate type is invalid ", clsBooking.crWebToken, tStamp); else clsErrXml = cClsError.crError("OTA_HotelResNotifRS", "Room type / Rate type is invalid ", clsBooking.crWebToken, tStamp);
                                crData = clsErrXml.InnerXml.ToString();
                            }
                        }
                        #endregion
                        #endregion
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    crError = ex.ToString();
                    return false;
                }
            }
            // Reached when all reservations were processed.
            return true;
        }
        /// <summary>
        /// Sets crResMode from the name of the first table, normally the root element's table, then
        /// uses clsUtil.wsFindTable to check that each table the chosen mode needs exists. Only the
        /// presence of tables is checked, not rows or the links between them. The first missing
        /// table is named in crError and false is returned.
        /// </summary>
        private bool crValidateBooking(DataSet cDs)
        {
            #region Execution Block
            //Find booking mode
            crResMode = crFindMode(cDs.Tables[0].TableName.ToString());

            //'Basic element checks
            if (!clsUtil.wsFindTable(cDs, "POS"))
            {
                // POS and Source are required in every mode and are checked first.
                crError = "Element Missing - POS";
                return false;
            }
            else if (!clsUtil.wsFindTable(cDs, "Source"))
            {
                crError = "Element Missing - Source";
                return false;
            }
            else if (crResMode == "C")
            {   //No reservation type for cancellation
                // Cancels need the root, BookingChannel, UniqueID, Verification and PersonName
                // tables. Room and rate tables are not checked for them.
                if (!clsUtil.wsFindTable(cDs, "OTA_CancelRQ"))
                {
                    crError = "Element Missing - OTA_CancelRQ";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "BookingChannel"))
                {
                    crError = "Element Missing - BookingChannel";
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
                else return true;
            }
            else
            {
                if (crResMode == "A")
                {//Amendment
                    // Amendments need their root, BookingChannel, HotelResModifies and
                    // HotelResModify. New bookings below need their root, HotelReservations and
                    // HotelReservation, but not BookingChannel.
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
                }
                else
                {
                    //New Booking

                    if (!clsUtil.wsFindTable(cDs, "OTA_HotelResNotifRQ"))
                    {
                        // An unrecognised root leaves the mode empty and also lands here. It fails
                        // on this check unless an OTA_HotelResNotifRQ table exists elsewhere in
                        // the message.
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

                // Amendments and new bookings then both need the reservation id, room stay, rate,
                // guest and profile tables that crCreateBooking walks. Tables it treats as
                // optional, such as Services, Comments and SpecialRequests, are not checked here.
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
                else if (!clsUtil.wsFindTable(cDs, "ResGuestRPHs"))
                {
                    crError = "Element Missing - ResGuestRPHs";
                    return false;
                }
                else if (!clsUtil.wsFindTable(cDs, "ResGuestRPH"))
                {
                    crError = "Element Missing - ResGuestRPH";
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
                else if (!clsUtil.wsFindTable(cDs, "InHouseTimeSpan"))
                {
                    crError = "Element Missing - InHouseTimeSpan";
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
                else return true;
            }
            #endregion
        }
        /// <summary>
        /// Maps the root table name to its mode letter. The match is exact and case-sensitive, so
        /// any other name returns an empty string.
        /// </summary>
        private string crFindMode(string crTblName)
        {
            string cRes = string.Empty;
            #region Execution Block
            switch (crTblName)
            {
                case "OTA_HotelResNotifRQ":
                    cRes = "N";
                    break;
                case "OTA_HotelResModifyNotifRQ":
                    cRes = "A";
                    break;
                case "OTA_CancelRQ":
                    cRes = "C";
                    break;
                default:
                    cRes = "";
                    break;
            }
            return cRes;
            #endregion
        }
        /// <summary>
        /// Writes Logerrors to LogFile/clsInterLogFile.txt under the application base directory,
        /// creating the folder and the file when needed.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string AppLocation = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string LocationFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/clsInterLogFile.txt";
            try
            {
                // The folder is created on first use, and CreateDirectory also builds any missing
                // parent folders.
                if (!Directory.Exists(AppLocation)) Directory.CreateDirectory(AppLocation);
                if (!File.Exists(LocationFile))
                {
                    // A new file starts with its own last write time, its path and the message,
                    // each on its own line.
                    using (StreamWriter sw = File.CreateText(LocationFile)) { sw.WriteLine(File.GetLastWriteTime(LocationFile) + @Environment.NewLine + LocationFile + @Environment.NewLine + Logerrors); }
                }
                else
                {
                    // Later entries are appended with a "Date :" header and the current local time
                    // before the message.
                    File.AppendAllText(LocationFile, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception ex)
            {
                // Any file failure is rethrown as a plain Exception whose message carries the
                // original message and stack trace. The original exception type is not kept.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }
        #endregion
    }
}
