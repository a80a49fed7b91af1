/*
 * Collects queued reservation markers for one company and turns each into a booking object built
 * from the reservation, check-in, guest and tariff tables. It then posts all of them as one JSON
 * array to the URL stored in the interface settings. fnPostResData drives the run: it can first
 * queue in-house copies through fnPostInHouseBookCopy_Ixtenix, then maps each marker's type and
 * status to a mode letter. fnCreateDataIxtenix uses that letter to choose its query and the
 * booking status. LocConStr must be set before any call, because each method opens its own
 * connection from it and passes it to the log helpers. Markers are rewritten and removed only
 * after the upload returns without an exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;

namespace ChannelManagerLib.Ixtenix
{
    public class clsPostIxtenix
    {
        private string strConStr;
        /// <summary>
        /// Connection string used for every DBConn and clsDbUtil opened here and for each log call;
        /// nothing checks it, so an unset value surfaces only when a connection is opened.
        /// </summary>
        public string LocConStr
        {
            get { return strConStr; }
            set { strConStr = value; }
        }
        clsRes objRes = new clsRes();
        /// <summary>
        /// Returns a status text rather than throwing: a settings or no-reservation message,
        /// "Success:- " plus the remote response, an empty-URL error, or the full exception text
        /// when anything in the run fails.
        /// </summary>
        public string fnPostResData(string LocCompId, string InterfaceType, string HotelCode, bool InhouseAmend)
        {
            string gstrrest = "";
            string REMARKS = "";
            string CAM_RES_NO = "";
            string STATUS_IND = "";
            string TAX_CALCULATION_BASIS = "";
            DBConn Local_DB = null;
            DataTable loDt = new DataTable();
            string strur = "";
            try
            {
                // This connection reads the settings and markers and runs the marker updates.
                // Helper calls such as fnCreateDataIxtenix open their own connections alongside
                // it.
                Local_DB = new DBConn();
                Local_DB.wsConString = LocConStr;
                Local_DB.wsOpenConnection();

                // Runs before the marker query below, so the type 06 markers it inserts are picked
                // up and posted in this same run.
                if (InhouseAmend == true)
                {
                    fnPostInHouseBookCopy_Ixtenix(LocCompId);
                }

                // Settings are matched on company, hotel and interface id together; a missing row
                // ends the run before any marker is touched.
                string str = "SELECT * FROM  ZZINTM0102 WHERE COMPANY_ID='" + fnSqlText(LocCompId) + "' AND HOTEL_CODE='" + fnSqlText(HotelCode) + "' AND INTERFACE_ID='" + fnSqlText(InterfaceType) + "'";
                loDt = Local_DB.wsGetRows(str);
                if (loDt.Rows.Count > 0)
                {
                    // Only the first matching settings row is used. An empty URL still lets the
                    // queue be read, but nothing is posted and the markers stay queued.
                    strur = loDt.Rows[0]["POST_RES_URL"].ToString().Trim();
                }
                else
                {
                    Local_DB.wsCloseConnection();
                    return gstrrest = "Ixtenix Interface settings not available";
                }


                // Only marker types 06, 04 and 09 are read. DISTINCT collapses repeated rows with
                // the same number, status and type, but one reservation that has two different
                // statuses or types still yields two entries and two booking objects.
                str = "SELECT DISTINCT(G_N) As RNO, R_S,T_TY FROM ZACRSM0001 WHERE COMPANY_ID='" + fnSqlText(LocCompId) + "' AND T_TY IN('06','04','09')";
                DataTable rt = new DataTable();
                DataTable rt1 = new DataTable();
                rt = Local_DB.wsGetRows(str);
                if (rt.Rows.Count > 0)
                {
                    List<clsRes> response = new List<clsRes>();
                    List<string> doneQry = new List<string>();
                    clsRes res = null;
                    for (int i1 = 0; i1 < rt.Rows.Count; i1++)
                    {
                        res = null;
                        STATUS_IND = "";
                        CAM_RES_NO = rt.Rows[i1]["RNO"].ToString().Trim();
                        STATUS_IND = rt.Rows[i1]["R_S"].ToString().Trim();
                        REMARKS = rt.Rows[i1]["T_TY"].ToString().Trim();
                        // Type 04 always becomes a check-out. In that mode fnCreateDataIxtenix
                        // looks the number up as a registration number (REG_NO), not as a
                        // reservation number.
                        if (REMARKS == "04")
                        {
                            res = fnCreateDataIxtenix(LocCompId, CAM_RES_NO, "O", REMARKS, HotelCode);
                            str = "DELETE FROM ZACRSM0001 WHERE COMPANY_ID='WS' AND G_N=" + CAM_RES_NO + " AND T_TY='" + REMARKS + "'";
                        }
                        else
                        {
                            if (STATUS_IND == "1")
                            {
                                int StatInd = 0;
                                // fnGetStatus reads STATUS_IND from FO_CHECKIN for this
                                // reservation number, so it decides whether a status-1 marker is
                                // already checked in.
                                string strStatus = fnGetStatus(LocCompId, CAM_RES_NO, Local_DB);
                                // An empty status leaves StatInd at 0, so a reservation with no
                                // check-in row falls through to the history check below.
                                if (strStatus != "") StatInd = Convert.ToInt32(strStatus);

                                // A check-in status of 1 or 5 means the guest is in the house, so
                                // the marker is sent as in-house even though its own status is 1.
                                if (StatInd == 1 || StatInd == 5)
                                {
                                    res = fnCreateDataIxtenix(LocCompId, CAM_RES_NO, "I", REMARKS, HotelCode);
                                }
                                else
                                {
                                    // Looks for the latest row in FO_RESERVE1 that is not status
                                    // 9. No such row means the reservation has never been sent, so
                                    // it goes out as a new booking (N); otherwise as an amendment
                                    // (A).
                                    str = "SELECT TOP 1 * FROM FO_RESERVE1 WHERE COMPANY_ID='" + fnSqlText(LocCompId) + "' AND R_NO=" + CAM_RES_NO + " AND RESERVE_STATUS !=9 ORDER BY UPDATE_DT DESC";
                                    DataTable dtRes = new DataTable();
                                    dtRes = Local_DB.wsGetRows(str);
                                    if (dtRes.Rows.Count == 0)
                                    {
                                        res = fnCreateDataIxtenix(LocCompId, CAM_RES_NO, "N", REMARKS, HotelCode);
                                    }
                                    else
                                    {
                                        res = fnCreateDataIxtenix(LocCompId, CAM_RES_NO, "A", REMARKS, HotelCode);
                                    }
                                }
                            }
                            else if (STATUS_IND == "2")
                            {
                                res = fnCreateDataIxtenix(LocCompId, CAM_RES_NO, "W", REMARKS, HotelCode);
                                str = "DELETE FROM ZACRSM0001 WHERE COMPANY_ID='WS' AND G_N=" + CAM_RES_NO + " AND T_TY='" + REMARKS + "'";
                            }
                            else if (STATUS_IND == "5")
                            {
                                res = fnCreateDataIxtenix(LocCompId, CAM_RES_NO, "I", REMARKS, HotelCode);
                                str = "DELETE FROM ZACRSM0001 WHERE COMPANY_ID='WS' AND G_N=" + CAM_RES_NO + " AND T_TY='" + REMARKS + "'";
                            }
                            else if (STATUS_IND == "9")
                            {
                                res = fnCreateDataIxtenix(LocCompId, CAM_RES_NO, "C", REMARKS, HotelCode);
                                str = "DELETE FROM ZACRSM0001 WHERE COMPANY_ID='WS' AND G_N=" + CAM_RES_NO + " AND T_TY='" + REMARKS + "' ";
                            }
                            else
                            {
                                // Any other status is deleted at once and no booking object is
                                // built. Its number is still queued below for the type 05 copy and
                                // the second delete after a successful post.
                                str = "DELETE FROM ZACRSM0001 WHERE COMPANY_ID='" + fnSqlText(LocCompId) + "' AND G_N=" + CAM_RES_NO + " AND T_TY='" + fnSqlText(REMARKS) + "'";
                                Local_DB.wsExecuteQry(str);
                            }
                        }

                        // fnCreateDataIxtenix returns an object even when no rows were found; only
                        // those whose booking_id was filled from a row go into the request.
                        if (res != null && !string.IsNullOrEmpty(res.booking_id))
                        {
                            response.Add(res);
                        }
                        // Once the post has succeeded, each handled marker is written back as type 05
                        // with its status, and only then is the original marker deleted. If the insert
                        // fails, the delete is skipped and the marker stays queued for the next run.
                        str = "INSERT INTO ZACRSM0001(COMPANY_ID,T_TY,G_N,R_S,U_BY,U_DT) VALUES('" + fnSqlText(LocCompId) + "','05'," + CAM_RES_NO +
                            "," + STATUS_IND + ",'IXTENIX',GETDATE())";
                        doneQry.Add(str);

                        str = "DELETE FROM ZACRSM0001 WHERE COMPANY_ID='" + fnSqlText(LocCompId) + "' AND G_N=" + CAM_RES_NO +
                            " AND T_TY='" + fnSqlText(REMARKS) + "'";
                        doneQry.Add(str);
                    }
                    // All bookings go in one request body, so a single failed post, or an empty URL,
                    // leaves every marker of this run queued for the next run.
                    string json = JsonConvert.SerializeObject(response);

                    // Both the request body and the target URL go to the log before the upload.
                    // When no marker produced a booking, the body is the empty array "[]" and is
                    // still posted.
                    fnCreateTextLog("Request Json:- " + json, LocCompId, InterfaceType, LocConStr);
                    fnCreateTextLog("Post Url:- " + strur, LocCompId, InterfaceType, LocConStr);



                    // Stores a copy of the request body in the database log. Any failure here is
                    // swallowed, so logging never blocks the post.
                    try
                    {
                        clsCommonData objComm = new clsCommonData();
                        byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(json);
                        string strErrMsg = "";

                        // The log key is the "OQ_" prefix followed by the local time, formatted
                        // with the 12-hour hour field.
                        string strCreateDt = DateTime.Now.ToString("yyyyMMddhhmmss");

                        clsDbUtil objDBUtil = new clsDbUtil();
                        objDBUtil.wsOpenConnection(LocConStr);

                        objComm.fnCreateDBLog("OQ_" + strCreateDt, byteArray, LocCompId, InterfaceType, LocConStr, 0, strErrMsg, "OQ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), objDBUtil);

                        objDBUtil.wsCloseConnection();
                    }
                    catch (Exception ex)
                    {
                    }

                    // With an empty URL nothing is sent, doneQry is never run, and every marker
                    // read in this run stays queued.
                    if (strur != "")
                    {
                        WebClientEx client = new WebClientEx();

                        // Declares the body as JSON and sends the string as UTF-8, matching the
                        // bytes that were logged above.
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        client.Encoding = System.Text.Encoding.UTF8;
                        client.Timeout = 900000;

                        // Posts the JSON string to the URL. An exception from the upload jumps to
                        // the outer catch, which skips doneQry, so the markers are retried on the
                        // next run.
                        string gstrrest1 = client.UploadString(strur, json);

                        string responseData = gstrrest1.ToString();
                        fnCreateTextLog("Response Json:- " + responseData, LocCompId, InterfaceType, LocConStr);

                        gstrrest = "Success:- " + responseData;
                        // The queued INSERT and DELETE statements run in pair order, marker by
                        // marker, on the main connection. They are not run inside a transaction
                        // here, so a failure part way leaves the earlier markers already moved.
                        foreach (string qry in doneQry) Local_DB.wsExecuteQry(qry);


                        // Stores the response body under an "OS_" key, again ignoring any logging
                        // failure so the success result is still returned.
                        try
                        {
                            clsCommonData objComm = new clsCommonData();
                            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(responseData);
                            string strErrMsg = "";

                            string strCreateDt = DateTime.Now.ToString("yyyyMMddhhmmss");

                            clsDbUtil objDBUtil = new clsDbUtil();
                            objDBUtil.wsOpenConnection(LocConStr);

                            objComm.fnCreateDBLog("OS_" + strCreateDt, byteArray, LocCompId, InterfaceType, LocConStr, 0, strErrMsg, "OS", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), objDBUtil);

                            objDBUtil.wsCloseConnection();
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else
                    {
                        gstrrest = "Error:- Post Url should not be empty";
                    }
                }
                else
                {
                    Local_DB.wsCloseConnection();
                    // No markers of the three types means nothing is posted and the settings URL
                    // is not used.
                    return gstrrest = "Reservation not available";
                }
                Local_DB.wsCloseConnection();
            }
            catch (Exception ex)
            {
                // Any failure, including an upload error or a failing marker statement, is logged
                // and returned as text. The connection is closed only when it was created.
                fnCreateTextLog("Error:- " + ex.ToString(), LocCompId, InterfaceType, LocConStr);
                gstrrest = ex.ToString();
                if (Local_DB != null) Local_DB.wsCloseConnection();
            }

            return gstrrest;

        }

        /// <summary>
        /// Queues a type 06, status 1 marker dated now for each reservation whose registration is
        /// in a room with status O. fnPostResData will then resend those reservations, and the
        /// check-in status lookup turns them into in-house bookings.
        /// </summary>
        public void fnPostInHouseBookCopy_Ixtenix(string LocCompId)
        {
            string gstrrest = "";
            DBConn LocalConn = null;
            try
            {
                gstrrest = "";
                LocalConn = new DBConn();
                LocalConn.wsConString = LocConStr;
                LocalConn.wsOpenConnection();

                DataTable loDt = new DataTable();
                // The subquery limits check-in rows to registrations in occupied rooms. GROUP BY
                // gives one row per reservation, booking and registration combination, ordered by
                // registration.
                gstrrest = "SELECT R_NO,RESERVE_NO,REG_NO FROM FO_CHECKIN  WHERE COMPANY_ID = '" + fnSqlText(LocCompId) + "' AND REG_NO IN(SELECT REG_NO FROM FO_ROOM WHERE COMPANY_ID = '" + fnSqlText(LocCompId) + "' AND ROOM_STATUS_IND = 'O') GROUP BY R_NO,RESERVE_NO,REG_NO ORDER BY REG_NO";
                loDt = LocalConn.wsGetRows(gstrrest);
                if (loDt.Rows.Count > 0)
                {
                    string R_NO = "";
                    string RESERVE_NO = "";
                    string REG_NO = "";
                    int nSNo = 1;
                    for (int i = 0; i < loDt.Rows.Count; i++)
                    {
                        R_NO = "";
                        RESERVE_NO = "";
                        REG_NO = "";
                        R_NO = loDt.Rows[i]["R_NO"].ToString().Trim();
                        RESERVE_NO = loDt.Rows[i]["RESERVE_NO"].ToString().Trim();
                        REG_NO = loDt.Rows[i]["REG_NO"].ToString().Trim();

                        // The next S_NO is one more than the highest S_NO among today's type 06,
                        // status 5 markers for this reservation, or 1 when there are none. For
                        // example, existing numbers 1 and 2 give 3.
                        gstrrest = "SELECT ISNULL(MAX(S_NO),0) + 1 FROM ZACRSM0001 WHERE COMPANY_ID='" + fnSqlText(LocCompId) + "' AND T_TY='06' AND G_N=" + R_NO + "  AND R_S=5 AND U_DT = CONVERT(VARCHAR,GETDATE(),111)";
                        nSNo = Convert.ToInt32(LocalConn.wsGetVal(gstrrest));

                        // The marker's U_DT comes from the company's configured clock rather than
                        // the database clock. An empty string comes back if that lookup fails.
                        string strCurDt = fnGetCurGlobalTime(LocalConn, LocCompId);

                        // R_NO and RESERVE_NO are written unquoted, so both must be numeric text;
                        // a failing insert aborts the remaining rows, but the rows already
                        // inserted stay.
                        gstrrest = "INSERT INTO ZACRSM0001(COMPANY_ID,T_TY,S_NO,G_N,R_N,R_S,U_BY,U_DT) VALUES('" + fnSqlText(LocCompId) + "','06'," + nSNo + "," + R_NO + "," + RESERVE_NO + ",1,'ADM','" + fnSqlText(strCurDt) + "')";
                        LocalConn.wsExecuteQry(gstrrest);
                    }
                }

                LocalConn.wsCloseConnection();
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller's run continues with whatever markers exist.
                fnCreateTextLog("Error:- " + ex.ToString(), LocCompId, "IXTENIX", LocConStr);
                if (LocalConn != null) LocalConn.wsCloseConnection();
            }
        }

        /// <summary>
        /// Gets the company's current time from the GreenwichMeanTime helper as a SQL expression
        /// and selects it, so the text returned is in the database's own format. Any failure
        /// returns an empty string.
        /// </summary>
        private string fnGetCurGlobalTime(DBConn objDb, string LocCompId)
        {
            string gMeanTiem = "";
            try
            {
                CommonFunction.GreenwichMeanTime gObjGt = new CommonFunction.GreenwichMeanTime();
                string glocDtWIP = gObjGt.fnGetGMTTime(LocCompId, LocConStr, "2");
                string gCParam = "";

                string gQry = gObjGt.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GmtDdMmYYyyWithT, glocDtWIP, ref gCParam);
                gQry = "SELECT " + gQry + " AS CURDT";

                gMeanTiem = objDb.wsGetVal(gQry);
            }
            catch (Exception ex)
            {
            }
            return gMeanTiem;
        }

        /// <summary>
        /// Returns STATUS_IND of the check-in row for a reservation number, with NULL read as 0.
        /// The DataTable read first is not used for the result; the value comes from wsGetVal on
        /// the same query.
        /// </summary>
        private string fnGetStatus(string strCompId, string RsrNo, DBConn objDB)
        {
            string strStatus = "";

            string str = "SELECT ISNULL(STATUS_IND,0) AS STATUS_IND FROM FO_CHECKIN WHERE COMPANY_ID='" + fnSqlText(strCompId) + "' AND R_NO=" + RsrNo;
            DataTable dt = new DataTable();
            dt = objDB.wsGetRows(str);

            strStatus = objDB.wsGetVal(str).ToString().Trim();

            return strStatus;
        }

        /// <summary>
        /// Same lookup as fnGetStatus but keyed by registration number. Check-out markers (type 04)
        /// carry a registration number in G_N.
        /// </summary>
        private string fnGetStatus_checkout(string strCompId, string RsrNo, DBConn objDB)
        {
            string strStatus = "";

            string str = "SELECT ISNULL(STATUS_IND,0) AS STATUS_IND FROM FO_CHECKIN WHERE COMPANY_ID='" + fnSqlText(strCompId) + "' AND REG_NO=" + RsrNo;
            DataTable dt = new DataTable();
            dt = objDB.wsGetRows(str);

            strStatus = objDB.wsGetVal(str).ToString().Trim();

            return strStatus;
        }


        /// <summary>
        /// Builds one booking object for a reservation or registration number. Mode picks the
        /// source: N, A and C read FO_RESERVE, while I, W and O read FO_CHECKIN according to the
        /// current check-in status. Room stays, guest, address and nightly prices are added from
        /// each result row. The object is returned on every path; booking_id stays unset when no
        /// row was found, and the caller relies on that to skip it.
        /// </summary>
        private clsRes fnCreateDataIxtenix(string strCompID, string strRNO, string Mode, string strT_Ty, string HotelCode)
        {
            DataTable recordSet;
            DBConn objDb = new DBConn();
            objDb.wsConString = LocConStr;

            string strErrMsg = "";
            clsRes response = new clsRes();

            string str = "", strQry = "";

            string strRoomNo = "", strGuestNm = "";
            string strgNo = "", strresNo = "";
            string strLocCompId = "WS";
            string INST_CD = "";

            try
            {
                objDb.wsOpenConnection();

                // The first row of MST_INST_CONT decides which company id guest rows are joined
                // under. When both flags are 1, guests are shared under the fixed id in
                // strLocCompId; otherwise the reservation's own company is used. An empty table
                // throws before any booking data is read.
                strQry = "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND FROM MST_INST_CONT";
                DataTable ltDTgroup = new DataTable();
                ltDTgroup = objDb.wsGetRows(strQry);
                int C_GChain = Convert.ToInt16(ltDTgroup.Rows[0]["C1_IND"].ToString().Trim());
                int J_GChain = Convert.ToInt16(ltDTgroup.Rows[0]["J1_IND"].ToString().Trim());

                if (C_GChain == 1 && J_GChain == 1)
                    INST_CD = strLocCompId;
                else
                    INST_CD = strCompID;

                strQry = "";
                // Reservation modes read FO_RESERVE with inner joins to room type and rate type. A
                // reservation missing either master row returns no rows and so produces no
                // booking.
                if (Mode == "N" || Mode == "A" || Mode == "C")
                {
                    strQry = "SELECT R_NO,RESERVE_NO as bookingNo,B.CNTRY_RES_ID as nationalityCode,CONVERT(VARCHAR,ARRIVAL_DT,111) checkInDate, "
                           + " CONVERT(VARCHAR,DEPARTURE_DT,111) checkOutDate ,DATEDIFF(DAY,ARRIVAL_DT,DEPARTURE_DT) AS totalDurationDays,"
                           + " A.BLOCK_ROOM_NO as allotedRoomNo,TARIFF as dailyRoomRate,B.GEND_ID as gender,"
                           + " ARRIVAL_TM checkInTime,DEPARTURE_TM as checkOutTime,a.guest_ty_id as customerType,PAX as noOfGuest,A.ROOM_TY_ID as roomType,"
                           + " CONVERT(VARCHAR,B.DOB,112) as dateOfBirth,A.PAYMENT_MODE_ID AS paymentType,RESERVE_ROOMS as noOfRooms,'1' as cuFlag,"
                           + " CONVERT(VARCHAR,ARRIVAL_DT,111) ArrDt, CONVERT(VARCHAR,DEPARTURE_DT,111) DeptDt  "
                           + " ,isnull(MARK_SEGMNT_ID,'') as MARK_SEGMNT,isnull(BUSIN_SOURCE_ID,'') as BUSIN_SOURCE,isnull(SP_MESSAGE,'') as SplRequest,"
                           + " CONVERT(VARCHAR,RESERVE_DT,111) + ' ' + CONVERT(VARCHAR,RESERVE_TM) + ':00' AS BOOKINGDATE,isnull(m_ind,'') as Channel,"
                           + " ISNULL(B.PLACE,'') AS CITY,  B.COUNTRY_ID,ISNULL(B.ADD1,'') AS LINE1,ISNULL(B.PIN_CD,'')AS ZIPCODE,ISNULL(B.EMAIL,'')AS EMAIL,"
                           + " ISNULL(B.O1_NM,'')AS FNM,ISNULL(B.P1_NM,'')AS lNM,ISNULL(B.RES_TEL,'') AS PHONE,  CURRENCY_ID,C.ROOM_TY_NM,D.RATE_TY_NM, ISNULL(ADULT,0) AS ADULT,"
                           + " ISNULL(CHILD,0)AS CHILD,A.RATE_TY_ID,ISNULL(A.O_NM,'') AS O_NM,ISNULL(A.GUEST_PARTY_NM,'') AS PARTY_NM,A.GUEST1_TITLE_ID"
                           + " FROM FO_RESERVE A "
                           + " LEFT OUTER JOIN FO_GUEST B ON A.COMPANY_ID=B.COMPANY_ID "
                           + " AND A.GUEST_ID=B.GUEST_ID "
                           + " INNER JOIN FO_ROOM_TYPE C ON A.COMPANY_ID=C.COMPANY_ID "
                           + " AND A.ROOM_TY_ID=C.ROOM_TY_ID "
                           + " INNER JOIN FO_ROOM_RATE_TYPE D ON A.COMPANY_ID=D.COMPANY_ID AND A.RATE_TY_ID=D.RATE_TY_ID "
                           + " WHERE A.COMPANY_ID='" + fnSqlText(strCompID) + "' AND R_NO = " + strRNO;
                }
                else if (Mode == "I" || Mode == "W" || Mode == "O")
                {
                    // For check-out the status is read by registration number; for in-house and
                    // status-2 marks it is read by reservation number.
                    string strStatus = "";
                    if (Mode == "O")
                        strStatus = fnGetStatus_checkout(strCompID, strRNO, objDb);
                    else
                        strStatus = fnGetStatus(strCompID, strRNO, objDb);

                    // An empty status, or one other than 1 or 5, leaves strQry empty, so no rows
                    // are read and the booking is skipped by the caller.
                    if (strStatus != "")
                    {
                        int StatInd = Convert.ToInt16(strStatus);

                        // Status 1 selects every check-in row of the reservation, one per room,
                        // or the registration for check-out marks.
                        // Status 5 selects by the single registration.
                        if (StatInd == 1)
                        {
                            strQry = "SELECT A.R_NO,A.RESERVE_NO as bookingNo,B.CNTRY_RES_ID as nationalityCode,CONVERT(VARCHAR,A.ARRIVAL_DT,111) checkInDate, "
                          + " CONVERT(VARCHAR,A.DEPARTURE_DT,111) checkOutDate,DATEDIFF(DAY,A.ARRIVAL_DT,A.DEPARTURE_DT) "
                          + " AS totalDurationDays,Room_No as allotedRoomNo,A.TARIFF as dailyRoomRate,B.GEND_ID as gender,A.ARRIVAL_TM checkInTime,"
                          + " A.DEPARTURE_TM as checkOutTime,a.guest_ty_id as customerType,A.PAX as noOfGuest,A.ROOM_TY_ID as roomType,"
                          + " CONVERT(VARCHAR,B.DOB,112) as dateOfBirth,A.PAYMENT_MODE_ID AS paymentType,'1' as noOfRooms,'1' as cuFlag,"
                          + " CONVERT(VARCHAR,A.ARRIVAL_DT,111) ArrDt, CONVERT(VARCHAR,A.DEPARTURE_DT,111) DeptDt, "
                          + " isnull(C.MARK_SEGMNT_ID,'') as MARK_SEGMNT,isnull(C.BUSIN_SOURCE_ID,'') as BUSIN_SOURCE,isnull(C.SP_MESSAGE,'') as SplRequest, "
                          + " CONVERT(VARCHAR,C.RESERVE_DT,111) + ' ' + CONVERT(VARCHAR,C.RESERVE_TM) + ':00' AS BOOKINGDATE,isnull(c.m_ind,'') as Channel,"
                          + " ISNULL(B.PLACE,'') AS CITY,  B.COUNTRY_ID,ISNULL(B.ADD1,'') AS LINE1,ISNULL(B.PIN_CD,'')AS ZIPCODE,ISNULL(B.EMAIL,'')AS EMAIL,"
                          + " ISNULL(B.O1_NM,'')AS FNM,ISNULL(B.P1_NM,'')AS lNM,ISNULL(B.RES_TEL,'') AS PHONE,  a.CURRENCY_ID,"
                          + " ISNULL(a.ADULT,0) AS ADULT, ISNULL(a.CHILD,0)AS CHILD,A.RATE_TY_ID,ISNULL(C.O_NM,'') AS O_NM,"
                          + " ISNULL(C.GUEST_PARTY_NM,'') AS PARTY_NM,C.GUEST1_TITLE_ID "
                          + " FROM FO_checkin A "
                          + " LEFT OUTER JOIN FO_GUEST B ON B.COMPANY_ID='" + fnSqlText(INST_CD) + "' "
                          + " AND A.GUEST_ID=B.GUEST_ID "
                          + " LEFT OUTER JOIN FO_RESERVE C ON A.COMPANY_ID=C.COMPANY_ID "
                          + " AND A.RESERVE_NO=C.RESERVE_NO "
                          + " WHERE A.COMPANY_ID='" + fnSqlText(strCompID) + "' AND " + (Mode == "O" ? "A.REG_NO =" : "A.R_NO =") + strRNO;
                        }
                        else if (StatInd == 5)
                        {
                            strQry = "SELECT A.R_NO,A.RESERVE_NO as bookingNo,B.CNTRY_RES_ID as nationalityCode,CONVERT(VARCHAR,A.ARRIVAL_DT,111) checkInDate, "
                          + " CONVERT(VARCHAR,A.DEPARTURE_DT,111) checkOutDate,DATEDIFF(DAY,A.ARRIVAL_DT,A.DEPARTURE_DT) AS totalDurationDays,Room_No as allotedRoomNo,"
                          + " A.TARIFF as dailyRoomRate,B.GEND_ID as gender,A.ARRIVAL_TM checkInTime,A.DEPARTURE_TM as checkOutTime,a.guest_ty_id as customerType,"
                          + " A.PAX as noOfGuest,A.ROOM_TY_ID as roomType,CONVERT(VARCHAR,B.DOB,112) as dateOfBirth,A.PAYMENT_MODE_ID AS paymentType,'1' as noOfRooms,'1' as cuFlag,"
                          + " A.REG_NO,CONVERT(VARCHAR,A.ARRIVAL_DT,111) ArrDt, CONVERT(VARCHAR,A.DEPARTURE_DT,111) DeptDt,"
                          + " isnull(C.MARK_SEGMNT_ID,'') as MARK_SEGMNT,isnull(C.BUSIN_SOURCE_ID,'') as BUSIN_SOURCE,isnull(C.SP_MESSAGE,'') as SplRequest,"
                          + " CONVERT(VARCHAR,C.RESERVE_DT,111) + ' ' + CONVERT(VARCHAR,C.RESERVE_TM) + ':00' AS BOOKINGDATE,isnull(c.m_ind,'') as Channel,"
                          + " ISNULL(B.PLACE,'') AS CITY,  B.COUNTRY_ID,ISNULL(B.ADD1,'') AS LINE1,ISNULL(B.PIN_CD,'')AS ZIPCODE,ISNULL(B.EMAIL,'')AS EMAIL,"
                          + " ISNULL(B.O1_NM,'')AS FNM,ISNULL(B.P1_NM,'')AS lNM,ISNULL(B.RES_TEL,'') AS PHONE,  a.CURRENCY_ID,"
                          + " ISNULL(a.ADULT,0) AS ADULT, ISNULL(a.CHILD,0)AS CHILD,A.RATE_TY_ID,ISNULL(C.O_NM,'') AS O_NM,ISNULL(C.GUEST_PARTY_NM,'') AS PARTY_NM,"
                          + " C.GUEST1_TITLE_ID "
                          + " FROM FO_checkin A "
                          + " LEFT OUTER JOIN FO_GUEST B ON B.COMPANY_ID='" + fnSqlText(INST_CD) + "' "
                          + " AND A.GUEST_ID=B.GUEST_ID "
                          + " LEFT OUTER JOIN FO_RESERVE C ON A.COMPANY_ID=C.COMPANY_ID "
                          + " AND A.RESERVE_NO=C.RESERVE_NO "
                          + " WHERE A.COMPANY_ID='" + fnSqlText(strCompID) + "' AND REG_NO =" + strRNO;
                        }
                    }
                }
                else if (Mode == "O")
                {

                }

                // recordSet is always a table, empty when no query was built, so the row check
                // below handles both cases.
                recordSet = new DataTable();
                if (strQry != "")
                    recordSet = objDb.wsGetRows(strQry);
                List<clsRoomStay> roomStayList = new List<clsRoomStay>();
                clsRoomStay roomStay = null;
                clsPrimaryGuest primaryGuest = null;
                if (recordSet.Rows.Count > 0)
                {
                    for (int i = 0; i < recordSet.Rows.Count; i++)
                    {
                        roomStay = new clsRoomStay();
                        // Booking-level fields are taken once, from the first row. Every row after
                        // it only adds a room stay.
                        if (i == 0)
                        {
                            str = "";
                            strgNo = "";
                            strresNo = "";
                            if (Mode == "N")
                                response.booking_status = "book";
                            else if (Mode == "A")
                                response.booking_status = "modify";
                            else if (Mode == "C")
                                response.booking_status = "cancel";
                            else if (Mode == "I" || Mode == "W")
                                response.booking_status = "In-house";
                            else if (Mode == "O")
                                response.booking_status = "Check-out";

                            // Market segment and business source codes are turned into names from
                            // FO_GUEST_INFORM (types M and B). The names are held in str and
                            // strresNo and copied into every room stay; an unknown code gives
                            // whatever wsGetVal returns for no row.
                            if (recordSet.Rows[0]["MARK_SEGMNT"].ToString().Trim() != "")
                            {
                                strQry = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND GUEST_INFORM_TY_ID='M' AND GUEST_INFORM_ID='" + fnSqlText(recordSet.Rows[0]["MARK_SEGMNT"].ToString().Trim()) + "'";
                                str = objDb.wsGetVal(strQry);
                            }

                            if (recordSet.Rows[0]["BUSIN_SOURCE"].ToString().Trim() != "")
                            {
                                strQry = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND GUEST_INFORM_TY_ID='B' AND GUEST_INFORM_ID='" + fnSqlText(recordSet.Rows[0]["BUSIN_SOURCE"].ToString().Trim()) + "'";
                                strresNo = objDb.wsGetVal(strQry);
                            }

                            // A non-empty O_NM marks an outside booking: the party name becomes
                            // the channel code and O_NM the reference. Otherwise a fixed
                            // booking-engine reference is sent with an empty channel code.
                            if (recordSet.Rows[0]["O_NM"].ToString().Trim() != "")
                            {
                                response.channel_code = recordSet.Rows[0]["PARTY_NM"].ToString().Trim();
                                response.booking_ref_id = recordSet.Rows[0]["O_NM"].ToString().Trim();
                            }
                            else
                            {
                                response.channel_code = "";
                                response.booking_ref_id = "booking engine / website";
                            }
                            response.booking_comment = recordSet.Rows[0]["SplRequest"].ToString().Trim();
                            // BOOKINGDATE is a yyyy/MM/dd date, a space, the stored time and
                            // ":00". Slashes become dashes and dots become colons, so a stored
                            // time such as 14.30 is sent as 14:30:00.
                            response.booked_on = recordSet.Rows[0]["BOOKINGDATE"].ToString().Trim().Replace("/", "-").Replace(".", ":");

                            // Setting booking_id is what makes the caller include this object; it
                            // is the R_NO from the first row.
                            response.booking_id = recordSet.Rows[0]["R_NO"].ToString().Trim();
                            response.hotel_id = HotelCode;
                        }

                        roomStay = new clsRoomStay();
                        // internal_id is the booking number of each row, so in-house bookings with
                        // several rooms give several stays under one booking_id.
                        roomStay.internal_id = recordSet.Rows[i]["bookingNo"].ToString().Trim();
                        roomStay.segment = str;
                        roomStay.source = strresNo;
                        roomStay.room_code = recordSet.Rows[i]["roomType"].ToString().Trim();
                        roomStay.rate_code = recordSet.Rows[i]["RATE_TY_ID"].ToString().Trim();
                        roomStay.no_of_rooms = recordSet.Rows[i]["noOfRooms"].ToString().Trim();
                        roomStay.room_no = recordSet.Rows[i]["allotedRoomNo"].ToString().Trim();
                        roomStay.arrival = recordSet.Rows[i]["checkInDate"].ToString().Trim().Replace("/", "-");
                        roomStay.departure = recordSet.Rows[i]["checkOutDate"].ToString().Trim().Replace("/", "-");
                        roomStay.guest_comment = "";
                        clsOccupancy occupancy = new clsOccupancy();
                        occupancy.adults = Convert.ToInt16(recordSet.Rows[i]["ADULT"].ToString().Trim());
                        occupancy.childrens = Convert.ToInt16(recordSet.Rows[i]["CHILD"].ToString().Trim());
                        roomStay.occupancy = occupancy;

                        clsPrimaryGuest objGuest = new clsPrimaryGuest();
                        objGuest.title = recordSet.Rows[i]["GUEST1_TITLE_ID"].ToString().Trim();
                        // Only the code M (any case) maps to Male; every other value, including
                        // empty, is sent as Female.
                        if (recordSet.Rows[i]["gender"].ToString().Trim().ToUpper() == "M")
                            objGuest.gender = "Male";
                        else
                            objGuest.gender = "Female";
                        objGuest.first_name = recordSet.Rows[i]["FNM"].ToString().Trim();
                        objGuest.last_name = recordSet.Rows[i]["LNM"].ToString().Trim();
                        objGuest.email = recordSet.Rows[i]["EMAIL"].ToString().Trim();
                        objGuest.phone = recordSet.Rows[i]["PHONE"].ToString().Trim();

                        clsAddress objAddress = new clsAddress();
                        objAddress.address_line1 = recordSet.Rows[i]["LINE1"].ToString().Trim();
                        objAddress.postal_code = recordSet.Rows[i]["ZIPCODE"].ToString().Trim();
                        objAddress.city = recordSet.Rows[i]["CITY"].ToString().Trim();

                        string cntryId = recordSet.Rows[i]["COUNTRY_ID"].ToString().Trim();
                        // The country is sent as its two-letter ISO code from MST_COUNTRY.
                        string cntryCode = objDb.wsGetVal("SELECT ISO_CD2 FROM MST_COUNTRY WHERE COUNTRY_ID='" + fnSqlText(cntryId) + "'").Trim();
                        string stateName = "";

                        // The state is looked up from the first row's city, used with this row's
                        // country, for every room stay; an empty city leaves the state empty.
                        if (recordSet.Rows[0]["CITY"].ToString().Trim() != "")
                        {
                            strGuestNm = fnGetStateNm(strCompID, cntryId, recordSet.Rows[0]["CITY"].ToString().Trim(), objDb);
                            if (strGuestNm != "")
                            {
                                stateName = strGuestNm;
                            }
                        }
                        objAddress.state = stateName;
                        objAddress.country_code = cntryCode;

                        objGuest.address = objAddress;

                        roomStay.primary_guest = objGuest;

                        // Uses the three-letter ISO currency code when MST_COUNTRY has one,
                        // otherwise falls back to the internal currency id.
                        strQry = "SELECT ISNULL(ISO_CD3,'') AS ISO_CD3 FROM MST_CURRENCY WHERE CURRENCY_ID='" + fnSqlText(recordSet.Rows[i]["CURRENCY_ID"].ToString().Trim()) + "'";
                        string currId = objDb.wsGetVal(strQry).Trim();
                        if (currId == "")
                            currId = recordSet.Rows[i]["CURRENCY_ID"].ToString().Trim();

                        List<clsPrices> prices = new List<clsPrices>();

                        // Nightly tariff rows in AAFO0M0018 are matched on the booking number.
                        // When any exist, they replace the flat daily rate below.
                        strQry = "SELECT COUNT(*) FROM AAFO0M0018 WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND R_NO=" + recordSet.Rows[i]["bookingNo"].ToString().Trim();
                        int ResCnt = Convert.ToInt32(objDb.wsGetVal(strQry));
                        if (ResCnt > 0)
                        {
                            // Each tariff row gives one price: T_TR rounded to two decimals and
                            // the yyyy/MM/dd date rewritten with dashes. Both tax branches write
                            // the same values.
                            strQry = "SELECT CONVERT(VARCHAR,T_DT,111) T_DT,CONVERT(VARCHAR,DATEADD(DAY,1,T_DT),111) AS D_DT,T_PX,ISNULL(T_TR,0) AS T_TR FROM AAFO0M0018 WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND R_NO=" + recordSet.Rows[i]["bookingNo"].ToString().Trim();
                            DataTable rTariff = objDb.wsGetRows(strQry);

                            for (int ks = 0; ks < rTariff.Rows.Count; ks++)
                            {
                                clsPrices priceNew = new clsPrices();

                                int recTax = fnIsInclTax(strCompID, rTariff.Rows[ks]["T_DT"].ToString().Replace("/", "-"), recordSet.Rows[i]["roomType"].ToString().Trim(), recordSet.Rows[i]["RATE_TY_ID"].ToString().Trim(), recordSet.Rows[i]["CURRENCY_ID"].ToString().Trim(), objDb);

                                if (recTax == 0)
                                {
                                    string strrt = Convert.ToDecimal(rTariff.Rows[ks]["T_TR"]).ToString("0.00");
                                    priceNew.sell_rate = strrt;
                                    priceNew.currency = currId;
                                    priceNew.date = rTariff.Rows[ks]["T_DT"].ToString().Replace("/", "-");
                                }
                                else
                                {
                                    string strrt = Convert.ToDecimal(rTariff.Rows[ks]["T_TR"]).ToString("0.00");
                                    priceNew.sell_rate = strrt;
                                    priceNew.currency = currId;
                                    priceNew.date = rTariff.Rows[ks]["T_DT"].ToString().Replace("/", "-");
                                }
                                prices.Add(priceNew);
                            }
                        }
                        else
                        {
                            // With no stored tariff, one price is built per night from
                            // dailyRoomRate. Check-in and check-out three days apart give three
                            // prices dated check-in, check-in plus one and check-in plus two.
                            DateTime stDate = Convert.ToDateTime(recordSet.Rows[i]["checkInDate"].ToString().Trim());
                            DateTime edDate = Convert.ToDateTime(recordSet.Rows[i]["checkOutDate"].ToString().Trim());
                            TimeSpan ts = edDate.Subtract(stDate);
                            int totNight = ts.Days;
                            // A same-day stay still gets one price, for the check-in date.
                            if (totNight == 0) totNight = 1;
                            for (int ks = 0; ks < totNight; ks++)
                            {
                                int recTax = fnIsInclTax(strCompID, stDate.ToString("yyyy-MM-dd"), recordSet.Rows[i]["roomType"].ToString().Trim(), recordSet.Rows[i]["RATE_TY_ID"].ToString().Trim(), recordSet.Rows[i]["CURRENCY_ID"].ToString().Trim(), objDb);
                                clsPrices priceNew = new clsPrices();
                                priceNew.date = stDate.ToString("yyyy-MM-dd");
                                priceNew.currency = currId;
                                if (recTax == 0)
                                {
                                    string strrt = Convert.ToDecimal(recordSet.Rows[i]["dailyRoomRate"]).ToString("0.00");
                                    priceNew.sell_rate = strrt;
                                }
                                else
                                {
                                    // Nights covered by a tax-inclusive tariff are sent with the
                                    // daily rate as well.
                                    string strrt = Convert.ToDecimal(recordSet.Rows[i]["dailyRoomRate"]).ToString("0.00");
                                    priceNew.sell_rate = strrt;
                                }
                                prices.Add(priceNew);
                                // Advances the date so each price carries the night it covers, and
                                // fnIsInclTax checks that same date.
                                stDate = stDate.AddDays(1);
                            }
                        }

                        roomStay.prices = prices;

                        roomStayList.Add(roomStay);
                    }
                    // rooms_stay is set only when rows were found; otherwise it stays as clsRes
                    // left it.
                    response.rooms_stay = roomStayList;
                }
                else strErrMsg = "Reservation not available";

                // Closed here on success; the catch below closes it on failure, so the connection
                // never outlives this call.
                objDb.wsCloseConnection();
            }
            catch (Exception ex)
            {
                // A failure after the first row has set booking_id still returns that partly
                // filled object, and the caller then includes it in the request.
                objDb.wsCloseConnection();
                strErrMsg = ex.ToString();
                fnCreateTextLog("Error:- " + ex.ToString(), strCompID, "IXTENIX", LocConStr);
            }
            return response;
        }
        /// <summary>
        /// Resolves a state name in two steps: the city's region id from MST_COUNTRY_CITY by
        /// country and exact city name, then that region's name in ZAMSTM0012 with type R. Returns
        /// an empty string when no region id is found.
        /// </summary>
        private string fnGetStateNm(string CompID, string CntryId, string CityName, DBConn objDb)
        {
            DataTable RecordSet = new DataTable();
            string GstrState = "";
            string strQry = "";

            string strGStateRG = objDb.wsGetVal(" SELECT RG_ID FROM MST_COUNTRY_CITY WHERE COUNTRY_ID ='" + fnSqlText(CntryId) + "'" +
                                       " AND CITY_NM ='" + fnSqlText(CityName) + "'");

            if (strGStateRG != "")
            {
                strQry = " SELECT SR_NM FROM ZAMSTM0012 WHERE COMPANY_ID ='" + fnSqlText(CompID) + "' AND COUNTRY_ID ='" + fnSqlText(CntryId) + "'" +
                         " AND TY_ID ='R' AND SR_ID ='" + fnSqlText(strGStateRG) + "'";
                GstrState = objDb.wsGetVal(strQry);
            }
            return GstrState;
        }
        /// <summary>
        /// Returns the count of tax-inclusive (A5_ID=1) tariff rows for the room type, rate type
        /// and currency whose range covers the given date. Callers only test whether it is 0.
        /// </summary>
        private int fnIsInclTax(string CompID, string ArrDt, string RmTyId, string RtTyId, string CurrId, DBConn objDb)
        {
            int nReturn = 0;

            string ArDt = ArrDt.Replace("-", "");

            // The date arrives as yyyy-MM-dd; with dashes removed it is yyyyMMdd, and the six
            // characters from index 2 give yyMMdd, the format compared with FROM_DT and TO_DT.
            // Shorter input throws.
            ArDt = ArDt.Substring(2, 6);

            string str = "SELECT COUNT(*) FROM FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID ='" + fnSqlText(CompID) + "' AND ROOM_TY_ID='" + fnSqlText(RmTyId) +
                         "' AND CURRENCY_ID='" + fnSqlText(CurrId) + "' AND RATE_TY_ID='" + fnSqlText(RtTyId) + "' AND A5_ID=1" +
                         " AND '" + fnSqlText(ArDt) + "'  BETWEEN FROM_DT AND TO_DT";

            // The count goes through Convert.ToInt16, so it must fit in a short.
            nReturn = Convert.ToInt16(objDb.wsGetVal(str));

            return nReturn;
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; a value such as
        /// it's becomes it''s, and null becomes an empty string. Numbers concatenated without
        /// quotes do not pass through it.
        /// </summary>
        private static string fnSqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        /// <summary>
        /// Writes one log entry for the interface and never throws: every failure is swallowed.
        /// </summary>
        public void fnCreateTextLog(string strText, string crCompId, string crGDSCode, string crConString)
        {
            string TxtOrDb = "DB";
            string strDate = DateTime.Now.ToString("yyyyMMdd");
            string strInterfaceNm = "IXTENIX";
            // Year followed by the month without padding, so March gives the year then 3 and
            // November gives the year then 11.
            string strMonth = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString();
            string strFolderPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/" + strInterfaceNm + "/LogFile_" + strMonth;
            string strFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/" + strInterfaceNm + "/LogFile_" + strMonth + "//Log_" + strDate + ".txt";
            try
            {
                // With TxtOrDb set to DB, the text goes to the database log helper, and crGDSCode
                // is passed in two of its arguments.
                if (TxtOrDb == "DB")
                {
                    CommonFunction.ClsDataBaseLog loClass = new CommonFunction.ClsDataBaseLog();
                    loClass.fnCreateLogtoDB(strText, crCompId, crGDSCode, crConString, crGDSCode, "");
                }
                else
                {
                    if (!System.IO.Directory.Exists(strFolderPath))
                        System.IO.Directory.CreateDirectory(strFolderPath);
                    if (!System.IO.File.Exists(strFilePath))
                    {
                        using (System.IO.StreamWriter sw = System.IO.File.CreateText(strFilePath))
                        {
                            // A new file starts with its own last-write time and path before the
                            // text; later entries are appended with the current time.
                            sw.WriteLine(System.IO.File.GetLastWriteTime(strFilePath) + System.Environment.NewLine + strFilePath + System.Environment.NewLine + strText);
                        }
                    }
                    else
                    {
                        {
                            System.IO.File.AppendAllText(strFilePath, "Date :" + System.DateTime.Now + System.Environment.NewLine + strText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
