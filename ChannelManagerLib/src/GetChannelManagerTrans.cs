/*
 * Saves a channel manager's setup for one company into SQL Server tables. The writes cover the
 * master row, an FO_CONTROL flag, per-hotel property links, room type links, rate plan links and
 * interface URLs. Callers set objChmgrMaster before fnSaveChannelManager, while the four list
 * methods take their rows as arguments and save each one by counting matches on its key, then
 * running an INSERT on zero or an UPDATE otherwise. All SQL is built as text: string values pass
 * through SqlText, and timestamps are spliced in as a server-side expression chosen by glbalTm.
 * Errors raised inside each method's try are caught, the shared objDb connection is closed and the
 * message is returned, with the empty string meaning success; LogFileErr_1 separately appends text
 * to a log file beside the application under a static lock.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
namespace ChannelManagerLib
{
    /// <summary>
    /// Writes channel manager setup rows for one company. Each save method opens the connection
    /// from its crConString argument, runs its statements, and closes the connection at the end of
    /// its own path. Each method returns the empty string on success and the error message on failure.
    /// </summary>
    public class GetChannelManagerTrans
    {
        #region GlobalVariable
        //Class Object To Access database
        private clsDbUtil objDb = new clsDbUtil();
        //CLass Object To Store Channel Manager Detail
        private clsChmgrMaster chmgrMaster = null;
        private clsPropertyLinkData objData = new clsPropertyLinkData();
        private clsRoomTypeLinkData objRoomData = new clsRoomTypeLinkData();
        /// <summary>
        /// Backs crConString. The save methods take a parameter with the same name, which hides
        /// this property inside them, so the string passed in each call is the one opened.
        /// </summary>
        private string conString;
        /// <summary>
        /// Static so every instance shares one lock, keeping writes to the single log file from
        /// interleaving across instances and threads.
        /// </summary>
        private static readonly object logFileLock = new object();
        //Set and Get Database Connection Detail
        public string crConString
        {
            get { return conString; }
            set { conString = value; }
        }
        //Set And Get Channel Manager Object
        public clsChmgrMaster objChmgrMaster
        {
            // Must be set before fnSaveChannelManager, which reads every master value from it.
            get { return chmgrMaster; }
            set { chmgrMaster = value; }
        }
        /// <summary>
        /// Instance field reused by every method to hold the statement it is about to run; each
        /// assignment replaces the previous text.
        /// </summary>
        string crSql = string.Empty;
        string crTimeSpan = string.Empty;
        //Store Property Id
        private string PropId = string.Empty;
        //Store Company Id
        private string compId = string.Empty;
        //Store User Id
        private string UserId = string.Empty;
        //Store Time Zone
        private string glbalTm = string.Empty;
        #endregion

        #region:Save New Master Detail
        /// <summary>
        /// This function is to Save/Update Channel Manager Details
        /// </summary>
        public string fnSaveChannelManager(string CurrMode, string StrUserId, string crConString)
        {
            string result = "";
            string CompanyId = "";
            string ChannelId = "";
            string ChannelName = "";
            string HotelId = "";
            string BaseCurCode = "";
            string ReservationNext = "";
            string Inclusivetax = "";
            string Active = "";
            string WebService = "";
            string LinkCode = "";
            string UserName = "";
            string TimeSpan = "";
            // The connection is opened here and the master fields are read below, both before the
            // try. A failure to open or a null objChmgrMaster therefore throws to the caller
            // instead of coming back as a returned message.
            objDb.wsOpenConnection(crConString);

            CompanyId = objChmgrMaster.CompanyId;
            ChannelId = objChmgrMaster.chmrgCode;
            ChannelName = objChmgrMaster.chmrgName;
            HotelId = objChmgrMaster.HotalCode;
            BaseCurCode = objChmgrMaster.Currency;
            ReservationNext = objChmgrMaster.ReservationNext;
            Inclusivetax = objChmgrMaster.Inclusivetax;
            Active = objChmgrMaster.Active;
            WebService = objChmgrMaster.PMSInvAppl;
            LinkCode = objChmgrMaster.LinkCode;
            UserName = objChmgrMaster.chmrgUser;

            try
            {

                // TimeSpan holds SQL text, not a time, and the server evaluates it inside each
                // statement. Style 101 gives mm/dd/yyyy and style 108 gives hh:mi:ss, joined by a
                // space. With a non-blank glbalTm such as '+05:30', SWITCHOFFSET first shifts the
                // server's current time to that offset, and LEFT(...,8) keeps the hh:mi:ss part.
                if (glbalTm.Trim() == "")
                    TimeSpan = "CONVERT(VARCHAR,GETDATE(),101) + ' '+ CONVERT(VARCHAR,GETDATE(),108)";
                else
                    TimeSpan = "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,108),8) ";


                // Mode "New" inserts a fresh YYINTM0101 row keyed by the upper-cased ChannelId,
                // while mode "Open" updates the row whose CM_ID equals LinkCode. Any other mode
                // runs neither branch and returns the empty string.
                if (CurrMode == "New")
                {
                    // F24_IND becomes 2 only when PMSInvAppl is exactly "2"; any other value,
                    // including "1" or "", writes NULL. This update runs before the channel row is
                    // written, and nothing in this method undoes it if the next statement throws.
                    crSql = "UPDATE FO_CONTROL SET F24_IND = " + (WebService == "2" ? WebService.Trim() : "NULL")
                          + " WHERE COMPANY_ID ='" + SqlText(CompanyId.Trim()) + "' ";
                    // wsInsert is called with UPDATE text as well as INSERT text; it runs whatever
                    // crSql holds.
                    objDb.wsInsert(crSql);
                    // Flag columns follow one rule used across the class: the text "1" writes the
                    // number 1 and anything else writes NULL. For example, Inclusivetax "1" gives
                    // B_IND=1, while "0" gives B_IND=NULL. C_DT receives the TimeSpan expression
                    // unquoted so that SQL Server computes it.
                    crSql = "INSERT INTO YYINTM0101(COMPANY_ID,CM_ID,CM_NM,INT_HOTEL_ID,C_ID,B_IND,A_IND,RES_MAX,L_UID,C_BY,C_DT) VALUES ('" +
                       SqlText(CompanyId.Trim()) + "','" + SqlText(ChannelId.Trim().ToUpper()) + "','" + SqlText(ChannelName.Trim())
                        + "','" + SqlText(HotelId.Trim()) + "','" + SqlText(BaseCurCode.Trim()) + "', " + (Inclusivetax == "1" ? Inclusivetax.Trim() : "NULL") + ","
                         + (Active == "1" ? Active.Trim() : "NULL") + ",'" + SqlText(ReservationNext.Trim()) + "','" + SqlText(UserName.Trim()) + "','" + SqlText(StrUserId) + "'," + TimeSpan + ")";
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }

                // Checked separately from the New test, but CurrMode holds one value, so at most
                // one branch runs.
                if (CurrMode == "Open")
                {
                    crSql = "UPDATE FO_CONTROL SET F24_IND = " + (WebService == "2" ? WebService.Trim() : "NULL")
                          + " WHERE COMPANY_ID ='" + SqlText(CompanyId.Trim()) + "' ";
                    objDb.wsInsert(crSql);
                    // CM_ID is rewritten to LinkCode and the row is matched on that same LinkCode,
                    // so the key does not move. U_DT and U_BY record the edit, while C_BY and C_DT
                    // from the insert are left as they were.
                    crSql = "UPDATE YYINTM0101 SET U_DT=" + TimeSpan + ",CM_NM='" + SqlText(ChannelName.Trim()) + "',CM_ID='" + SqlText(LinkCode) + "',C_ID='" + SqlText(BaseCurCode.Trim()) + "',A_IND=" +
                            (Active == "1" ? Active.Trim() : "NULL") + ",B_IND=" + (Inclusivetax == "1" ? Inclusivetax.Trim() : "NULL") +
                            ",RES_MAX='" + SqlText(ReservationNext.Trim()) + "',U_BY='" + SqlText(StrUserId.Trim()) + "',L_UID='" + SqlText(UserName.Trim()) +
                           "' WHERE COMPANY_ID='" + SqlText(CompanyId.Trim()) + "' AND CM_ID='" + SqlText(LinkCode.Trim()) + "' ";
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }
            }
            catch (Exception e)
            {
                // The message is returned instead of thrown, so callers must test for a non-empty
                // result.
                result = e.Message;
                objDb.wsCloseConnection();
            }
            return result;
        }

        /// <summary>
        /// This function is to Save/Update Link Property
        /// </summary>
        public string fnGetSavePropertyLink(List<clsPropertyLinkData> lstLinkData, string StrUserId, string crConString)
        {
            string result = "";
            string CompanyId = "";
            string HotelId = "";
            string LinkCode = "";
            string ChannelName = "";
            string ChannelId = "";
            string UserName = "";
            string UserPass = "";
            string IDContext = "";
            string Active = "";
            string ResInd = "";
            string InvInd = "";
            string RateInd = "";
            string ChkRatexml = "";
            string ChkBookingModifi = "";
            string ChkOverbkngConsiderInv = "";
            string TimeSpan = "";
            int Exist;
            // The whole list runs on one opened connection. A row that throws ends the loop:
            // earlier rows stay written, later rows are skipped, and the message is returned. An
            // empty list opens and closes the connection and returns the empty string.
            try
            {
                objDb.wsOpenConnection(crConString);
                foreach (clsPropertyLinkData data in lstLinkData)
                {
                    CompanyId = data.CompanyId;
                    LinkCode = data.LinkCode;
                    ChannelName = data.CompanyName;
                    ChannelId = data.ChmgrId;
                    HotelId = data.HotelCode;
                    UserName = data.UserName;
                    UserPass = data.UserPassword;
                    IDContext = data.IDContext;
                    Active = data.Active;
                    ResInd = data.ResInd;
                    InvInd = data.InvInd;
                    RateInd = data.RateInd;
                    ChkRatexml = data.ChkRatexml;
                    ChkBookingModifi = data.ChkBookingModifi;
                    ChkOverbkngConsiderInv = data.ChkOverbkngConsiderInv;


                    // HotelCode serves as both INT_HOTEL_ID and CM_HOTEL_ID, so a property link is
                    // found by company, hotel and channel manager id alone. A count above zero
                    // means the row already exists.
                    crSql = "SELECT COUNT(*) FROM YYINTM0105 WHERE COMPANY_ID='" + SqlText(CompanyId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelId.Trim()) + "' AND CM_ID='" + SqlText(ChannelId.Trim()) + "' AND CM_HOTEL_ID='" + SqlText(HotelId.Trim()) + "'";
                    Exist = objDb.wsGetInt(crSql);

                    // Rebuilt for every row from the same glbalTm, so each statement carries the
                    // same expression text, which the server evaluates at that statement's run
                    // time.
                    if (glbalTm.Trim() == "")
                        TimeSpan = "CONVERT(VARCHAR,GETDATE(),101) + ' '+ CONVERT(VARCHAR,GETDATE(),108)";
                    else
                        TimeSpan = "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,108),8) ";

                    if (Exist > 0)
                    {
                        // Updates the credentials, ID_CONTEXT and six indicator flags in place,
                        // each flag becoming 1 only for the text "1". A_ID is reset to the hotel
                        // code, and U_BY and U_DT record who changed the row.
                        crSql = "UPDATE YYINTM0105 SET G_USR='" + SqlText(UserName.Trim()) + "',  A_ID= '" + SqlText(HotelId.Trim())
                            + "',G_PWD='" + SqlText(UserPass.Trim()) + "',ID_CONTEXT='" + SqlText(IDContext) + "',A_IND=" + (Active == "1" ? Active.Trim() : "NULL")
                            + ",RES_IND=" + (ResInd == "1" ? ResInd.Trim() : "NULL") + " ,INV_IND=" + (InvInd == "1" ? InvInd.Trim() : "NULL")
                            + ",RT_IND=" + (RateInd == "1" ? RateInd.Trim() : "NULL") + ",B_IND=" + (ChkRatexml == "1" ? ChkRatexml.Trim() : "NULL") +
                             ",V1_IND=" + (ChkBookingModifi == "1" ? ChkBookingModifi.Trim() : "NULL") + ",O1_IND=" + (ChkOverbkngConsiderInv == "1" ? ChkOverbkngConsiderInv.Trim() : "NULL")
                            + ",U_BY='" + SqlText(StrUserId) + "',U_DT=" + TimeSpan
                            + "    Where company_id='" + SqlText(CompanyId)
                            + "'  and INT_HOTEL_ID='" + SqlText(HotelId.Trim()) + "' and CM_ID='" + SqlText(ChannelId.Trim()) + "' and CM_HOTEL_ID='" + SqlText(HotelId.Trim()) + "'";
                        objDb.wsInsert(crSql);

                    }
                    else
                    {
                        // New links store the hotel code in INT_HOTEL_ID, A_ID and CM_HOTEL_ID
                        // alike. The column list puts O1_IND before V1_IND, and the values follow
                        // that same order, so each flag lands in its own column.
                        crSql = "INSERT INTO YYINTM0105 (COMPANY_ID,INT_HOTEL_ID,A_ID,CM_ID,CM_HOTEL_ID,A_IND,G_USR,G_PWD,ID_CONTEXT,RES_IND,INV_IND,RT_IND,B_IND,O1_IND,V1_IND,C_BY,C_DT) VALUES('" +
                        SqlText(CompanyId.Trim()) + "','" + SqlText(HotelId.Trim()) + "','" + SqlText(HotelId.Trim()) + "','" + SqlText(ChannelId.Trim()) + "','" + SqlText(HotelId.Trim()) + "'," + (Active == "1" ? Active.Trim() : "NULL") + ",'" +
                        SqlText(UserName.Trim()) + "','" + SqlText(UserPass.Trim()) + "','" + SqlText(IDContext.Trim()) + "'," + (ResInd == "1" ? ResInd.Trim() : "NULL") + "," + (InvInd == "1" ? InvInd.Trim() : "NULL") + "," + (RateInd == "1" ? RateInd.Trim() : "NULL") + "," +
                        (ChkRatexml == "1" ? ChkRatexml.Trim() : "NULL") + "," + (ChkOverbkngConsiderInv == "1" ? ChkOverbkngConsiderInv.Trim() : "NULL") + "," + (ChkBookingModifi == "1" ? ChkBookingModifi.Trim() : "NULL") + ",'" + SqlText(StrUserId) + "'," + TimeSpan + ")";
                        objDb.wsInsert(crSql);
                    }

                }
                // Reached only after every row has been written without an exception; the catch
                // below closes the connection on the other path.
                objDb.wsCloseConnection();
            }
            catch (Exception e)
            {
                result = e.Message;
                objDb.wsCloseConnection();
            }
            return result;
        }

        /// <summary>
        /// This function is to Save/Update Room Type
        /// </summary>
        public string fnGetSaveRoomType(List<clsRoomTypeLinkData> LstRoom, string StrUserId, string crConString)
        {
            string result = "";
            string CompanyId = "";
            string RoomTypeCode = "";
            string Active = "";
            string HotelId = "";
            string ChannelId = "";
            string ChannelName = "";
            string RoomTypeId = "";
            string RoomtypeName = "";
            string TimeSpan = "";

            int Exist;
            try
            {
                objDb.wsOpenConnection(crConString);
                foreach (clsRoomTypeLinkData data in LstRoom)
                {
                    CompanyId = data.CompanyId;
                    RoomTypeCode = data.LinkCode;
                    ChannelName = data.CompanyName;
                    ChannelId = data.ChmgrId;
                    HotelId = data.HotelCode;
                    // This second assignment overwrites the LinkCode value taken a few lines
                    // above, so A_ID is filled from txtRoomTypeCode.
                    RoomTypeCode = data.txtRoomTypeCode;
                    Active = data.Active;
                    RoomTypeId = data.RTypeID;
                    RoomtypeName = data.RTyName;

                    // The key is company, hotel, channel manager and RTypeID in RM_TY. The room
                    // type code goes into A_ID and is not part of the key, so changing it updates
                    // the existing row instead of adding one.
                    crSql = "SELECT COUNT(*) FROM YYINTM0107 WHERE COMPANY_ID='" + SqlText(CompanyId) + "' AND INT_HOTEL_ID='" + SqlText(HotelId) + "' AND CM_ID='" + SqlText(ChannelId) + "' AND RM_TY='" + SqlText(RoomTypeId) + "'";
                    Exist = objDb.wsGetInt(crSql);

                    if (glbalTm.Trim() == "")
                        TimeSpan = "CONVERT(VARCHAR,GETDATE(),101) + ' '+ CONVERT(VARCHAR,GETDATE(),108)";
                    else
                        TimeSpan = "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,108),8) ";

                    // A count of zero inserts with C_BY and C_DT set. Otherwise the existing row
                    // gets the new A_ID and A_IND plus U_BY and U_DT, and its creation columns are
                    // kept.
                    if (Exist == 0)
                    {
                        crSql = "INSERT INTO YYINTM0107 (COMPANY_ID,INT_HOTEL_ID,CM_ID,RM_TY,A_IND,A_ID,C_DT,C_BY) VALUES( '" +
                            SqlText(CompanyId.Trim()) + "','" + SqlText(HotelId.Trim()) + "','" + SqlText(ChannelId.Trim()) + "','" + SqlText(RoomTypeId.Trim()) + "'," + (Active == "1" ? Active.Trim() : "NULL")
                            + ",'" + SqlText(RoomTypeCode) + "', " + TimeSpan + ",'" + SqlText(StrUserId) + "')";
                        objDb.wsInsert(crSql);
                    }
                    else
                    {
                        crSql = "UPDATE YYINTM0107 SET A_ID='" + SqlText(RoomTypeCode.Trim()) + "', A_IND=" + (Active == "1" ? Active.Trim() : "NULL") +
                                ",U_BY='" + SqlText(StrUserId) + "', U_DT=" + TimeSpan +
                                " WHERE COMPANY_ID='" + SqlText(CompanyId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelId.Trim()) +
                                "' AND CM_ID='" + SqlText(ChannelId.Trim()) + "' AND RM_TY='" + SqlText(RoomTypeId.Trim()) + "'";
                        objDb.wsInsert(crSql);
                    }


                }
                // Closing here and in the catch covers both ways out of the try.
                objDb.wsCloseConnection();
            }
            catch (Exception e)
            {
                result = e.Message;
                objDb.wsCloseConnection();
            }

            return result;
        }

        /// <summary>
        /// This function is to Save/Update Rate Plan
        /// </summary>
        public string fnGetSaveRateTypeLink(List<clsRateTypeLinkData> lstRateType, string StrUserId, string crConString)
        {
            string result = "";
            string CompanyId = "";
            string LinkCode = "";
            string ChmgrId = "";
            string HotelId = "";
            string chmgrRateTyp = "";
            string Active = "";
            string RateTypeId = "";
            string RateTypeName = "";
            string TimeSpan = "";

            int Exist;
            try
            {
                objDb.wsOpenConnection(crConString);
                foreach (clsRateTypeLinkData data in lstRateType)
                {
                    CompanyId = data.CompanyId;
                    LinkCode = data.LinkCode;
                    ChmgrId = data.ChmgrId;
                    HotelId = data.HotelCode;
                    chmgrRateTyp = data.chrmgRateType;
                    Active = data.Active;
                    RateTypeId = data.RateTypeID;
                    RateTypeName = data.RateTypeName;

                    // Works the same way as the room types, keyed on RATE_ID from RateTypeID, with
                    // the channel's rate type text chrmgRateType stored in A_ID.
                    crSql = "SELECT COUNT(*) FROM YYINTM0106 WHERE COMPANY_ID='" + SqlText(CompanyId) + "' AND INT_HOTEL_ID='" + SqlText(HotelId) + "' AND CM_ID='" + SqlText(ChmgrId) + "' AND RATE_ID='" + SqlText(RateTypeId) + "'";
                    Exist = objDb.wsGetInt(crSql);

                    if (glbalTm.Trim() == "")
                        TimeSpan = "CONVERT(VARCHAR,GETDATE(),101) + ' '+ CONVERT(VARCHAR,GETDATE(),108)";
                    else
                        TimeSpan = "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,108),8) ";

                    // For example, a row with Active "1" that is not yet present inserts A_IND=1.
                    // Saving it again with Active "" finds a count of 1 and updates A_IND to NULL.
                    if (Exist == 0)
                    {
                        crSql = "INSERT INTO YYINTM0106 (COMPANY_ID,INT_HOTEL_ID,CM_ID,RATE_ID,A_IND,A_ID,C_DT,C_BY) VALUES( '" +
                            SqlText(CompanyId.Trim()) + "','" + SqlText(HotelId.Trim()) + "','" + SqlText(ChmgrId.Trim()) + "','" + SqlText(RateTypeId.Trim()) + "'," + (Active == "1" ? Active.Trim() : "NULL")
                            + ",'" + SqlText(chmgrRateTyp) + "', " + TimeSpan + ",'" + SqlText(StrUserId) + "')";
                        objDb.wsInsert(crSql);
                    }
                    else
                    {
                        crSql = "UPDATE YYINTM0106 SET A_ID='" + SqlText(chmgrRateTyp.Trim()) + "', A_IND=" + (Active == "1" ? Active.Trim() : "NULL") +
                                ",U_BY='" + SqlText(StrUserId) + "', U_DT=" + TimeSpan +
                                " WHERE COMPANY_ID='" + SqlText(CompanyId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelId.Trim()) +
                                "' AND CM_ID='" + SqlText(ChmgrId.Trim()) + "' AND RATE_ID='" + SqlText(RateTypeId.Trim()) + "'";
                        objDb.wsInsert(crSql);
                    }


                }
                objDb.wsCloseConnection();
            }
            catch (Exception e)
            {
                // Rows processed before the failing one remain in the table; the caller only gets
                // this message.
                result = e.Message;
                objDb.wsCloseConnection();
            }

            return result;
        }

        /// <summary>
        /// This function is to Save/Update Interface Detail
        /// </summary>
        public string fnGetInfo(List<clsInfoData> lstInfos, string StrUserId, string crConString)
        {
            string result = "";
            string CompanyId = "";
            string ChannelName = "";
            string ChannelId = "";
            string HotelId = "";
            string InfoName = "";
            string InfoUrl = "";
            string Active = "";
            string TimeSpan = "";

            int Exist;
            try
            {
                objDb.wsOpenConnection(crConString);
                foreach (clsInfoData data in lstInfos)
                {
                    CompanyId = data.CompanyId;
                    ChannelName = data.CompanyName;
                    ChannelId = data.ChmgrId;
                    // The hotel code comes from hdnHotelCode_RS here, whereas the other lists use
                    // HotelCode.
                    HotelId = data.hdnHotelCode_RS;
                    InfoName = data.ddlGdsInf_RS;
                    InfoName = data.ddlGdsInf_RS;
                    InfoUrl = data.txtGdsUrl_RS;
                    Active = data.chk_RS;

                    // Interface rows are keyed by the ddlGdsInf_RS value in I_METH, so each
                    // company, hotel and channel manager keeps one URL per interface name. Saving
                    // the same name again replaces its URL and active flag.
                    crSql = "SELECT COUNT(*) FROM YYINTM0102 WHERE COMPANY_ID='" + SqlText(CompanyId) + "' AND INT_HOTEL_ID='" + SqlText(HotelId) + "' AND CM_ID='" + SqlText(ChannelId) + "' AND I_METH='" + SqlText(InfoName) + "'";
                    Exist = objDb.wsGetInt(crSql);

                    if (glbalTm.Trim() == "")
                        TimeSpan = "CONVERT(VARCHAR,GETDATE(),101) + ' '+ CONVERT(VARCHAR,GETDATE(),108)";
                    else
                        TimeSpan = "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,108),8) ";

                    if (Exist == 0)
                    {
                        crSql = "INSERT INTO YYINTM0102 (COMPANY_ID,INT_HOTEL_ID,CM_ID,I_METH,A_IND,I_URL,C_DT,C_BY) VALUES('" + SqlText(CompanyId.Trim()) + "','" +
                                SqlText(HotelId.Trim()) + "','" + SqlText(ChannelId.Trim()) + "','" + SqlText(InfoName.Trim()) + "'," + (Active == "1" ? Active.Trim() : "NULL") + ",'" + SqlText(InfoUrl.Trim()) + "'," +
                                TimeSpan + ",'" + SqlText(StrUserId.Trim()) + "')";
                        objDb.wsInsert(crSql);
                    }
                    else
                    {
                        // Only I_URL, A_IND and the update audit columns change; I_METH stays as
                        // the key.
                        crSql = "UPDATE YYINTM0102 SET I_URL='" + SqlText(InfoUrl.Trim()) + "', A_IND=" + (Active == "1" ? Active.Trim() : "NULL") + ",U_BY='" + SqlText(StrUserId) + "', U_DT=" + TimeSpan +
                             " WHERE COMPANY_ID='" + SqlText(CompanyId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelId.Trim()) + "' AND CM_ID='" + SqlText(ChannelId.Trim()) + "' AND I_METH='" + SqlText(InfoName.Trim()) + "'";
                        objDb.wsInsert(crSql);
                    }
                }
                objDb.wsCloseConnection();
            }
            catch (Exception e)
            {
                result = e.Message;
                objDb.wsCloseConnection();
            }

            return result;
        }

        /// <summary>
        /// Quotes a value for use inside a SQL string literal
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit between the quotes the callers add,
            // so O'Hara becomes O''Hara. A null passes through as null, which string concatenation
            // turns into an empty literal ''. Most callers Trim first, and Trim on null throws,
            // which their catch turns into a returned message.
            return value == null ? null : value.Replace("'", "''");
        }

        #region :Log Save
        ///  <summary>
        /// Save Log Detail In LogFile
        ///  </summary>
        public void LogFileErr_1(string Logerrors)
        {
            //Create Directory If Not Found
            string directoryPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            //Create File If Not Found
            string filePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/InvSyncLog.txt";

            //Lock The Writing On Both Statement
            try
            {
                // The directory check, file check and write all happen under the lock, so two
                // threads cannot both see the file missing and both create it.
                lock (logFileLock)
                {

                    if (!Directory.Exists(directoryPath))
                        Directory.CreateDirectory(directoryPath);


                    // On first write, File.CreateText makes the file and the header line holds its
                    // last write time and path, then the message. Later calls append a "Date :"
                    // line with the current local time before the message. Any IO error is caught
                    // and dropped, so a failed log write never reaches the caller.
                    if (!File.Exists(filePath))
                    {
                        using (StreamWriter sw = File.CreateText(filePath))
                        {

                            sw.WriteLine(File.GetLastWriteTime(filePath) + Environment.NewLine + filePath + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                        File.AppendAllText(filePath, "Date :" + DateTime.Now.ToString() + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception e)
            { }
        }
        #endregion
        #endregion
    }
}
