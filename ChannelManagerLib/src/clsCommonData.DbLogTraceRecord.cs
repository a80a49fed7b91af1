/*
 * Reads and writes hotel channel-manager data through a caller-supplied SqlCommand or connection.
 * One group counts blocking room-position rows whose time window overlaps a requested window.
 * Another writes log payloads as rows in DB_TEMP_FILES. A third records notification messages in
 * AAFO0M0077, numbered from a per-company counter kept in AAFO0M0075. Small lookups read flags
 * such as room allocation, log target and room type. The parameter helpers set SQL text and
 * parameters on the shared command and clear the parameters again afterwards. Code that sets
 * CommandText directly on that command relies on this clearing, so no stale parameters are sent.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        #region "LOADING BLOCK ROOM "
        /// <summary>
        /// Counts the FO_ROOM_POS rows for one room and room type, dated between vFromdt and vTodt
        /// with status G, M, R, B or V, whose start and end times overlap the requested window.
        /// Times such as "14:30" become doubles by replacing ':' with '.', giving 14.30, so
        /// comparisons run on that hour.minute number. Any exception returns 0, which is the same
        /// value as finding no overlapping rows.
        /// </summary>
        private int fnLoadBlkRooms(string Roomno, string RoomTy, string vFromdt, string vTodt, string Totm, string FromTm, int M1_IND, string CurrDt, string CurrTm, string compId, SqlCommand sCmd)
        {
            double dStartTime = 0; double dEndTime = 0; int iCnt = 0;
            string sSql = "";
            double vFrTme, vToTme, vToTmn;
            try
            {
                vFrTme = Convert.ToDouble(FromTm.Replace(":", "."));
                vToTmn = Convert.ToDouble(Totm.Replace(":", "."));
                vToTme = Convert.ToDouble(Totm.Replace(":", "."));

                // STATUS_DT comes back in style 111 (yyyy/mm/dd). The later string equality tests
                // against vFromdt, vTodt and CurrDt only match when the callers pass dates in that
                // same format.
                sSql = "SELECT START_TM,END_TM,STATUS_IND,CONVERT(VARCHAR(10), STATUS_DT,111) AS STATUS_DT,IN_OUT_IND " +
                       "FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID = @COMPANY_ID AND STATUS_DT  BETWEEN @FROM_DT AND @TO_DT " +
                       "AND ROOM_TY_ID = @ROOM_TY_ID AND  ROOM_RESERVE_NO = @ROOM_RESERVE_NO AND STATUS_IND IN ('G','M','R','B','V')";

                DataTable dt = fnGetParamTable(sCmd, sSql,
                    new SqlParameter("@COMPANY_ID", compId),
                    new SqlParameter("@FROM_DT", vFromdt),
                    new SqlParameter("@TO_DT", vTodt),
                    new SqlParameter("@ROOM_TY_ID", RoomTy),
                    new SqlParameter("@ROOM_RESERVE_NO", Roomno));
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        DataRow dr = dt.Rows[i];
                        string dtdt = dr["STATUS_DT"].ToString().Trim();
                        // The global time is fetched again for every row. Only the part before the
                        // first space, the date, is used.
                        string sGlobalDt = fnGetGlobalTime(sCmd, compId);
                        string[] sDtTm = sGlobalDt.Split(' ');
                        string sGlobalDt1 = sDtTm[0];
                        // An empty START_TM or END_TM counts as 0.
                        dStartTime = dr["START_TM"].ToString() == "" ? 0 : Convert.ToDouble(dr["START_TM"].ToString().Trim().Replace(":", "."));
                        dEndTime = dr["END_TM"].ToString() == "" ? 0 : Convert.ToDouble(dr["END_TM"].ToString().Trim().Replace(":", "."));
                        // The comparison runs on the server and yields "1" when the row's date
                        // text equals the global date, otherwise "0".
                        sSql = "SELECT (CASE WHEN(CONVERT(VARCHAR,@STATUS_DT)=@GLOBAL_DT) THEN '1' ELSE '0' END)AS Chk ";
                        string sCHK = Convert.ToString(fnGetParamScalar(sCmd, sSql,
                            new SqlParameter("@STATUS_DT", dtdt),
                            new SqlParameter("@GLOBAL_DT", sGlobalDt1.Trim()))).Trim();
                        // A 'B' row dated on the global current date whose end time has already
                        // passed is extended to one hour after CurrTm, capped at 23.59. For
                        // example, with CurrTm 15.20 and END_TM 14.00 the end becomes 16.20. With
                        // CurrTm 23.10 the end would be 24.10, so the cap sets it to 23.59. CurrTm
                        // is parsed without replacing ':', so it must already use '.' as the
                        // separator.
                        if (dr["STATUS_IND"].ToString().Trim() == "B" && sCHK.Trim() == "1" && dEndTime < Convert.ToDouble(CurrTm))
                        {
                            dEndTime = Convert.ToDouble(CurrTm) + 1;
                            if (dEndTime > 23.59)
                                dEndTime = 23.59;
                        }
                        // With M1_IND set to 1, a 'B' row marked 'O' and dated on CurrDt blocks
                        // the room until the end of that day.
                        if (M1_IND == 1)
                        {
                            if (dr["STATUS_IND"].ToString().Trim() == "B" && dr["IN_OUT_IND"].ToString().Trim() == "O" && dtdt == CurrDt)
                            {
                                dEndTime = 23.59;
                            }
                        }
                        // Once a row is seen whose date differs from vFromdt, vFrTme is 0 for that
                        // row and for every later row, because it is never reloaded from FromTm.
                        if (vFromdt != dtdt)
                            vFrTme = 0;

                        // The window end is Totm only on the to-date. On any other date it runs to
                        // 23.59.
                        if (vTodt != dtdt)
                            vToTme = Convert.ToDouble("23.59");
                        else
                            vToTme = Convert.ToDouble(Totm.Replace(":", "."));

                        // The two empty branches skip rows that cannot overlap. The first is a row
                        // on the from-date that ends before the window starts. The second is a row
                        // on the to-date that starts after the window ends. Otherwise a row counts
                        // when any of the three overlap tests holds. For example, a window of
                        // 10.00 to 12.00 against a row of 11.00 to 13.00 fails the first test (10
                        // >= 11 is false), but passes the second (10 <= 13 and 12 >= 11).
                        if (dtdt == vFromdt && (vFrTme > dEndTime))
                        {

                        }
                        else if (dtdt == vTodt && (vToTme < dStartTime))
                        {

                        }
                        else if ((vFrTme >= dStartTime && vFrTme <= dEndTime) || (vFrTme <= dEndTime && vToTme >= dStartTime) || (vToTme >= dStartTime && vToTme <= dEndTime))
                        {
                            iCnt = iCnt + 1;
                        }
                    }
                }
                return iCnt;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns "1" when the room type exists for the company with B_Ind = 1, otherwise "0".
        /// There is no try block, so query errors reach the caller.
        /// </summary>
        private string fnRetIsItPMRoom(string pRmTyId, string compId, SqlCommand sCmd, string bObjTrn = "0")
        {
            string sSql = "";
            string bRes = "0";
            DataTable dt = new DataTable();
            sSql = " Select Room_Ty_Id from FO_ROOM_TYPE (NOLOCK) Where Company_Id=@COMPANY_ID and B_Ind=1 And Room_Ty_Id=@ROOM_TY_ID";
            dt = fnGetParamTable(sCmd, sSql,
                new SqlParameter("@COMPANY_ID", compId),
                new SqlParameter("@ROOM_TY_ID", pRmTyId));
            if (dt.Rows.Count > 0)
                bRes = "1";
            return bRes;

        }

        /// <summary>
        /// Called by all three helpers below before they run. It replaces the command's text and
        /// parameter list. A parameter whose Value is null is sent as an empty string rather than
        /// DBNull.
        /// </summary>
        private static void fnPrepareParamCommand(SqlCommand cmd, string sql, SqlParameter[] prms)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = sql;
            foreach (SqlParameter p in prms)
            {
                if (p.Value == null)
                    p.Value = "";
                cmd.Parameters.Add(p);
            }
        }

        /// <summary>
        /// Loads every row of the query's result into a new DataTable. The finally block clears the
        /// parameters even when the query throws, leaving the shared command without parameters for
        /// the next raw CommandText use.
        /// </summary>
        private static DataTable fnGetParamTable(SqlCommand cmd, string sql, params SqlParameter[] prms)
        {
            fnPrepareParamCommand(cmd, sql, prms);
            try
            {
                DataTable dt = new DataTable();
                SqlDataReader sdr = cmd.ExecuteReader();
                dt.Load(sdr);
                return dt;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row, or null when there are no rows.
        /// Callers turn that null into "" with Convert.ToString, or into 0 with Convert.ToInt16.
        /// </summary>
        private static object fnGetParamScalar(SqlCommand cmd, string sql, params SqlParameter[] prms)
        {
            fnPrepareParamCommand(cmd, sql, prms);
            try
            {
                return cmd.ExecuteScalar();
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Returns the number of rows affected. Parameters are cleared afterwards, whatever the
        /// outcome.
        /// </summary>
        private static int fnExecParamNonQuery(SqlCommand cmd, string sql, params SqlParameter[] prms)
        {
            fnPrepareParamCommand(cmd, sql, prms);
            try
            {
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }
        #endregion

        #region "ALETRA"
        /// <summary>
        /// Reads the first row of MST_INST_CONT. It returns "WS" when both C1_IND and J1_IND are 1,
        /// and otherwise returns CompId trimmed. With no rows, or on an exception, sbCompId has not
        /// been set, so the result is "". The query runs through CommandText directly and sends
        /// whatever parameters the command still holds.
        /// </summary>
        private string GetMCompanyId(string CompId, SqlCommand sCmd)
        {
            string sSql = "";
            string sbCompId = "";
            string retval;
            try
            {
                sSql = "SELECT ISNULL(C1_IND,0)AS C1_IND,ISNULL(J1_IND ,0)AS J1_IND  FROM MST_INST_CONT (NOLOCK)";
                sCmd.CommandText = sSql;
                SqlDataReader sdr = sCmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(sdr);
                if (dt.Rows.Count > 0)
                {
                    // ISNULL in the query already maps NULL to 0. The empty-string test covers any
                    // remaining blank value.
                    int C1_IND = dt.Rows[0]["C1_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt.Rows[0]["C1_IND"].ToString());
                    int J1_IND = dt.Rows[0]["J1_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt.Rows[0]["J1_IND"].ToString());
                    if (C1_IND == 1 && J1_IND == 1)
                        sbCompId = "WS";
                    else
                        sbCompId = CompId.Trim();
                }

                retval = sbCompId.Trim();
            }
            catch (Exception)
            {
                retval = sbCompId.Trim();
            }
            return retval;
        }
        #endregion

        #region "FOR AUTO NT NO ALLOCATION"
        /// <summary>
        /// Returns ROOM_ALOC_IND for the company, hotel and channel manager. No matching row gives
        /// a null scalar, which Convert.ToInt16 turns into 0. Errors, including values outside the
        /// Int16 range, also give 0.
        /// </summary>
        public int fnAutoRoomNoAllocation(string CompId, SqlCommand sCmd, string HotelCode, string ChmgrId)
        {
            int iRet = 0;
            try
            {
                string sSql = "SELECT ISNULL(ROOM_ALOC_IND,0) AS ROOM_ALOC_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID " +
                              "AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID";

                iRet = Convert.ToInt16(fnGetParamScalar(sCmd, sSql,
                    new SqlParameter("@COMPANY_ID", CompId),
                    new SqlParameter("@INT_HOTEL_ID", HotelCode),
                    new SqlParameter("@CM_ID", ChmgrId)));
            }
            catch (Exception) { iRet = 0; }


            return iRet;
        }
        #endregion

        #region "CREATE LOG FILE IN DATABSE "
        /// <summary>
        /// Builds a log file name, then stores the bytes through CommonFunction.ClsDataBaseLog, but
        /// only when LogTarget is 0. Dots are removed and the current millisecond (0 to 999) is
        /// appended. For example, "ABC.123" at millisecond 45 becomes "ABC12345". The reference id
        /// is the first 20 characters of that name. The stored name is TrnType, an underscore, the
        /// name, and ".json" for "OP" or ".xml" otherwise, giving "OP_ABC12345.json".
        /// </summary>
        public void fnCreateDBLog(string fname, byte[] xmlByt, string LocCompId, string CHMGRType, string ConStr, int LogTarget, string S3BucketNm, string TrnType)
        {
            string fcnm1 = "";
            fname = fname.Replace(".", "");
            fname = fname + System.DateTime.Now.Millisecond;
            string fname2 = fname.Trim();

            // Only names longer than 20 characters are cut, so Substring(0, 20) stays within
            // range.
            if (fname.Length > 20)
                fcnm1 = fname.Replace(".", "").Substring(0, 20);
            else
                fcnm1 = fname;

            if (TrnType == "OP")
                fname2 = TrnType + "_" + fname2 + ".json";
            else
                fname2 = TrnType + "_" + fname2 + ".xml";

            CommonFunction.ClsDataBaseLog clog1 = new CommonFunction.ClsDataBaseLog();
            string sRet1 = "";
            // Only LogTarget 0 stores anything. For any other value, 2 included, the method
            // returns without writing, and the result of the store is not checked.
            if (LogTarget == 0)
            {
                sRet1 = clog1.fnByteFileToDB(LocCompId, CHMGRType, ConStr, fname2, xmlByt, TrnType, fcnm1);
            }
            else if (LogTarget == 2)
            {
            }

        }

        /// <summary>
        /// Does the same as the overload above, but always uses ".xml" and writes through this
        /// class's fnByteFileToDB on objUtil.wsCon, passing CurDtTime as the creation time.
        /// </summary>
        public void fnCreateDBLog(string fname, byte[] xmlByt, string LocCompId, string CHMGRType, string ConStr, int LogTarget, string S3BucketNm, string TrnType, string CurDtTime, clsDbUtil objUtil)
        {
            string fcnm1 = "";
            string BucketName = "app-file-s3";
            fname = fname.Replace(".", "");
            fname = fname + System.DateTime.Now.Millisecond;
            string fname2 = fname.Trim();

            if (fname.Length > 20)
                fcnm1 = fname.Replace(".", "").Substring(0, 20);
            else
                fcnm1 = fname;

            fname2 = TrnType + "_" + fname2 + ".xml";

            string sRet1 = "";
            if (LogTarget == 0)
            {
                sRet1 = fnByteFileToDB(LocCompId, CHMGRType, ConStr, fname2, xmlByt, TrnType, fcnm1, CurDtTime, objUtil);
            }
            else if (LogTarget == 2)
            {
            }
        }

        /// <summary>
        /// Async form of the logging call. It returns the rows inserted: 1 on success, and 0 when
        /// LogTarget is not 0 or the insert fails.
        /// </summary>
        public async System.Threading.Tasks.Task<int> fnCreateDBLogAsync(string fname, byte[] xmlByt, string LocCompId, string CHMGRType, string ConStr, int LogTarget, string S3BucketNm, string TrnType, string CurDtTime, SqlConnection sConAsync)
        {
            string fcnm1 = "";
            int iret = 0;
            string BucketName = "app-file-s3";
            fname = fname.Replace(".", "");
            fname = fname + System.DateTime.Now.Millisecond;
            string fname2 = fname.Trim();

            if (fname.Length > 20)
                fcnm1 = fname.Replace(".", "").Substring(0, 20);
            else
                fcnm1 = fname;

            fname2 = TrnType + "_" + fname2 + ".xml";

            string sRet1 = "";
            if (LogTarget == 0)
            {
                iret = await fnByteFileToDBAsync(LocCompId, CHMGRType, ConStr, fname2, xmlByt, TrnType, fcnm1, CurDtTime, sConAsync);
            }
            else if (LogTarget == 2)
            {
            }
            return iret;
        }

        /// <summary>
        /// Runs synchronously, despite the name. It returns the rows inserted by
        /// fnByteFileToDBAsync_NEW, or 0 when LogTarget is not 0.
        /// </summary>
        public int fnCreateDBLogAsync_NEW(string fname, byte[] xmlByt, string LocCompId, string CHMGRType, string ConStr, int LogTarget, string S3BucketNm, string TrnType, string CurDtTime, SqlConnection sConAsync)
        {
            string fcnm1 = "";
            int iret = 0;
            string BucketName = "app-file-s3";
            fname = fname.Replace(".", "");
            fname = fname + System.DateTime.Now.Millisecond;
            string fname2 = fname.Trim();

            if (fname.Length > 20)
                fcnm1 = fname.Replace(".", "").Substring(0, 20);
            else
                fcnm1 = fname;

            fname2 = TrnType + "_" + fname2 + ".xml";

            string sRet1 = "";
            if (LogTarget == 0)
            {
                iret = fnByteFileToDBAsync_NEW(LocCompId, CHMGRType, ConStr, fname2, xmlByt, TrnType, fcnm1, CurDtTime, sConAsync);
            }
            else if (LogTarget == 2)
            {
            }
            return iret;
        }
        /// <summary>
        /// Inserts one row into DB_TEMP_FILES with positional VALUES, so the table's column order
        /// must match these nine parameters. The date part of GMTCurDtTm, before the first space,
        /// becomes TRN_DT. A value with no space is used whole. objDbl.wsCon must already be open,
        /// because the command does not open it. Any exception, including a null GMTCurDtTm,
        /// returns "0". Success returns "1".
        /// </summary>
        string fnByteFileToDB(string CompId, string UserId, string Connstring, string FileName, byte[] bytes, string TrnType, string RefId, string GMTCurDtTm, clsDbUtil objDbl)
        {
            try
            {
                string TrnDt = "";
                string[] sDtTm1 = GMTCurDtTm.Split(' ');
                TrnDt = sDtTm1[0];
                string ContType = "text/xml";
                SqlCommand cmdFileIns = new SqlCommand(@"INSERT INTO DB_TEMP_FILES VALUES (@COMPANY_ID,@USER_ID,@CREATE_DT,@TRN_DT,@TRN_TYPE,@REF_ID,@DATA_DET,@FILE_NM,@CONTENT_TYPE)", objDbl.wsCon);
                cmdFileIns.Parameters.AddWithValue("@COMPANY_ID", CompId);
                cmdFileIns.Parameters.AddWithValue("@USER_ID", UserId);
                cmdFileIns.Parameters.AddWithValue("@CREATE_DT", GMTCurDtTm);
                cmdFileIns.Parameters.AddWithValue("@TRN_DT", TrnDt);
                cmdFileIns.Parameters.AddWithValue("@TRN_TYPE", TrnType);
                cmdFileIns.Parameters.AddWithValue("@REF_ID", RefId);
                cmdFileIns.Parameters.AddWithValue("@DATA_DET", bytes);
                cmdFileIns.Parameters.AddWithValue("@FILE_NM", FileName);
                cmdFileIns.Parameters.AddWithValue("@CONTENT_TYPE", ContType);
                cmdFileIns.ExecuteNonQuery();

                return "1";

            }
            catch (Exception)
            {
                return "0";
            }

        }

        /// <summary>
        /// Same insert as fnByteFileToDB, awaited on the caller's sConAsync, which must already be
        /// open. Returns the affected row count, or 0 on any exception.
        /// </summary>
        async System.Threading.Tasks.Task<int> fnByteFileToDBAsync(string CompId, string UserId, string Connstring, string FileName, byte[] bytes, string TrnType, string RefId, string GMTCurDtTm, SqlConnection sConAsync)
        {
            int iret = 0;
            try
            {
                string TrnDt = "";
                string[] sDtTm1 = GMTCurDtTm.Split(' ');
                TrnDt = sDtTm1[0];
                string ContType = "text/xml";
                SqlCommand cmdFileIns = new SqlCommand(@"INSERT INTO DB_TEMP_FILES VALUES (@COMPANY_ID,@USER_ID,@CREATE_DT,@TRN_DT,@TRN_TYPE,@REF_ID,@DATA_DET,@FILE_NM,@CONTENT_TYPE)", sConAsync);
                cmdFileIns.Parameters.AddWithValue("@COMPANY_ID", CompId);
                cmdFileIns.Parameters.AddWithValue("@USER_ID", UserId);
                cmdFileIns.Parameters.AddWithValue("@CREATE_DT", GMTCurDtTm);
                cmdFileIns.Parameters.AddWithValue("@TRN_DT", TrnDt);
                cmdFileIns.Parameters.AddWithValue("@TRN_TYPE", TrnType);
                cmdFileIns.Parameters.AddWithValue("@REF_ID", RefId);
                cmdFileIns.Parameters.AddWithValue("@DATA_DET", bytes);
                cmdFileIns.Parameters.AddWithValue("@FILE_NM", FileName);
                cmdFileIns.Parameters.AddWithValue("@CONTENT_TYPE", ContType);
                iret = await cmdFileIns.ExecuteNonQueryAsync();
            }
            catch (Exception)
            {
                iret = 0;
            }
            return iret;

        }

        /// <summary>
        /// Same insert as fnByteFileToDBAsync, executed synchronously on sConAsync. Returns the
        /// affected row count, or 0 on any exception.
        /// </summary>
        int fnByteFileToDBAsync_NEW(string CompId, string UserId, string Connstring, string FileName, byte[] bytes, string TrnType, string RefId, string GMTCurDtTm, SqlConnection sConAsync)
        {
            int iret = 0;
            try
            {
                string TrnDt = "";
                string[] sDtTm1 = GMTCurDtTm.Split(' ');
                TrnDt = sDtTm1[0];
                string ContType = "text/xml";
                SqlCommand cmdFileIns = new SqlCommand(@"INSERT INTO DB_TEMP_FILES VALUES (@COMPANY_ID,@USER_ID,@CREATE_DT,@TRN_DT,@TRN_TYPE,@REF_ID,@DATA_DET,@FILE_NM,@CONTENT_TYPE)", sConAsync);
                cmdFileIns.Parameters.AddWithValue("@COMPANY_ID", CompId);
                cmdFileIns.Parameters.AddWithValue("@USER_ID", UserId);
                cmdFileIns.Parameters.AddWithValue("@CREATE_DT", GMTCurDtTm);
                cmdFileIns.Parameters.AddWithValue("@TRN_DT", TrnDt);
                cmdFileIns.Parameters.AddWithValue("@TRN_TYPE", TrnType);
                cmdFileIns.Parameters.AddWithValue("@REF_ID", RefId);
                cmdFileIns.Parameters.AddWithValue("@DATA_DET", bytes);
                cmdFileIns.Parameters.AddWithValue("@FILE_NM", FileName);
                cmdFileIns.Parameters.AddWithValue("@CONTENT_TYPE", ContType);
                iret = cmdFileIns.ExecuteNonQuery();
            }
            catch (Exception)
            {
                iret = 0;
            }
            return iret;

        }
        #endregion

        #region "CHECK IS LOG TARGET IND"
        /// <summary>
        /// Reads L1_IND for an active (A_IND=1) row matching the hotel code and channel manager.
        /// The values are placed straight into the SQL text: null becomes "" and each single quote
        /// is doubled. No row, a null result or an error all give 0.
        /// </summary>
        public int fnGetLogTargetInd(clsDbUtil objDb, string strHotelCd, string CHMGRType)
        {
            int iRet = 0;
            try
            {
                string sSql = "SELECT ISNULL(L1_IND,0) AS L1_IND FROM YYINTM0105 (NOLOCK) WHERE A_ID='" + (strHotelCd ?? "").Replace("'", "''") + "' " +
                              "AND CM_ID='" + (CHMGRType ?? "").Replace("'", "''") + "' AND A_IND=1";
                iRet = Convert.ToInt16(objDb.wsGetVal(sSql));

            }
            catch (Exception) { iRet = 0; }


            return iRet;
        }
        #endregion

        #region "Duplicate Booking E-Mail" 

        /// <summary>
        /// Writes one notification row to AAFO0M0077, but only when MAIL_APPL_IND is 2, NOTIFY_IND
        /// is 1 for the company, hotel and channel manager, and MODE is "N". It works on the
        /// caller's command, so every statement runs on that command's connection and transaction.
        /// The message number comes from the company's counter in AAFO0M0075, which is advanced
        /// first. The message is NOTIFY_MSG extended with the room type name, arrival date and
        /// booking id.
        /// </summary>
        public void fnSaveTraceRecord(SqlCommand cmdTran, string crCompanyID, string HotelCode, string GdsCode, string MODE,
           string crConString, DateTime DueDate, Int64 ReserveNo, Int64 RNO, string RoomTyId, string UniqueId)
        {
            try
            {
                int iWBMgr = 0;
                int iCnt = 0;
                bool bMailAppl = false;
                string sNotifyFrmUser = "", sNotifyToDept = "", sNotifMsg = "", sSql = "", strFDId = "";

                sSql = "SELECT ISNULL(MAIL_APPL_IND, 0) AS MAIL_APPL_IND FROM MST_INST_CONT (NOLOCK)";
                cmdTran.CommandText = sSql;
                // Runs directly on cmdTran's CommandText. An empty MST_INST_CONT gives a null
                // scalar, which becomes 0, so no message is written.
                iWBMgr = Convert.ToInt16(cmdTran.ExecuteScalar());

                string sRoomTyNm;
                string sArriDt, strGMTDate, sGMTDate, sGMTDateTime;
                string[] locDtToDt;
                sArriDt = wsInit.csDate.wFormatDate(DueDate, wsInit.csDate.wDateFormat.DTYY);

                sSql = "SELECT ISNULL(NOTIFY_IND,0) AS NOTIFY_IND,NOTIFY_FR_USER, NOTIFY_TO_DEPRT,NOTIFY_MSG " +
                    "FROM YYINTM0101 (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID " +
                    "AND CM_ID=@CM_ID";

                DataTable dtNot = fnGetParamTable(cmdTran, sSql,
                    new SqlParameter("@COMPANY_ID", crCompanyID),
                    new SqlParameter("@INT_HOTEL_ID", HotelCode.Trim()),
                    new SqlParameter("@CM_ID", GdsCode.Trim()));
                if (dtNot.Rows.Count > 0)
                {
                    // ISNULL guarantees a number here when a row exists. Without a row,
                    // notification stays off.
                    int iNI = Convert.ToInt16(dtNot.Rows[0]["NOTIFY_IND"].ToString().Trim());
                    sNotifyFrmUser = dtNot.Rows[0]["NOTIFY_FR_USER"].ToString().Trim();
                    sNotifyToDept = dtNot.Rows[0]["NOTIFY_TO_DEPRT"].ToString().Trim();
                    sNotifMsg = dtNot.Rows[0]["NOTIFY_MSG"].ToString().Trim();

                    if (iNI == 1)
                    {
                        bMailAppl = true;
                    }
                }

                if (iWBMgr == 2 && bMailAppl != false && MODE == "N")
                {
                    sSql = "SELECT ISNULL(S_NO,0) AS S_NO  FROM AAFO0M0075 (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID";
                    DataTable dt11 = fnGetParamTable(cmdTran, sSql,
                        new SqlParameter("@COMPANY_ID", crCompanyID));
                    // A counter row yields S_NO plus one, so 41 becomes 42. Without a row, the
                    // counter starts at 1 and a row is inserted. The UPDATE below then writes the
                    // new value in both cases.
                    if (dt11.Rows.Count > 0)
                    {
                        if (dt11.Rows[0]["S_NO"].ToString() != "")
                        {
                            iCnt = Convert.ToInt32(dt11.Rows[0]["S_NO"].ToString());
                            iCnt = iCnt + 1;
                        }
                    }
                    else
                    {
                        iCnt = 1;
                        // A failed insert is ignored, and the UPDATE below still runs.
                        try
                        {
                            sSql = "INSERT INTO AAFO0M0075 VALUES(@COMPANY_ID, " + iCnt + ",NULL)";
                            fnExecParamNonQuery(cmdTran, sSql,
                                new SqlParameter("@COMPANY_ID", crCompanyID));
                        }
                        catch (Exception)
                        { }
                    }
                    sGMTDate = "";
                    CommonFunction.GreenwichMeanTime cGMT = new CommonFunction.GreenwichMeanTime();
                    strGMTDate = cGMT.fnGetGMTTime(crCompanyID, crConString, "1");
                    // sGMTDateTime is later placed after "SELECT " and executed, so it must be SQL
                    // expression text. The server's result becomes the creation and update time,
                    // and its date part becomes the due date.
                    sGMTDateTime = cGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GCMardT, strGMTDate, ref sGMTDate);

                    sSql = "UPDATE AAFO0M0075 SET S_NO=" + iCnt + " WHERE COMPANY_ID=@COMPANY_ID";
                    fnExecParamNonQuery(cmdTran, sSql,
                        new SqlParameter("@COMPANY_ID", crCompanyID));

                    // Only when ReserveNo is not 9 is the room type name looked up. When it is 9,
                    // RoomTyId itself is shown as the name, and a missing type gives "".
                    if (ReserveNo != 9)
                    {
                        sSql = "SELECT ROOM_TY_NM FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID";
                        sRoomTyNm = Convert.ToString(fnGetParamScalar(cmdTran, sSql,
                            new SqlParameter("@COMPANY_ID", crCompanyID),
                            new SqlParameter("@ROOM_TY_ID", RoomTyId.Trim())));
                    }
                    else
                    {
                        sRoomTyNm = RoomTyId;
                    }

                    // The sending user's department is looked up; an unknown user gives "".
                    sSql = "SELECT DEPART_ID AS F_D_ID FROM MST_USER (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND USER_ID=@USER_ID";
                    strFDId = Convert.ToString(fnGetParamScalar(cmdTran, sSql,
                        new SqlParameter("@COMPANY_ID", crCompanyID),
                        new SqlParameter("@USER_ID", sNotifyFrmUser)));
                    // For example, NOTIFY_MSG "Duplicate" with room type "Deluxe" and booking "X1"
                    // gives "Duplicate - RoomTy: Deluxe - Arrival Date: <sArriDt> - Booking Id:
                    // X1".
                    sNotifMsg = sNotifMsg + " - RoomTy: " + sRoomTyNm + " - Arrival Date: " + sArriDt + " - Booking Id: " + UniqueId;
                    sSql = "SELECT " + sGMTDateTime + "";
                    cmdTran.CommandText = sSql;
                    string strGCurrDate = Convert.ToString(cmdTran.ExecuteScalar());

                    // Splitting at spaces leaves at least one element, so locDtToDt[0] is always
                    // present.
                    locDtToDt = strGCurrDate.Split(' ');

                    // wsInit.cDbUntility.wInsertQry builds the AAFO0M0077 insert from these
                    // key/value pairs. Each key is added once, since Hashtable.Add throws on a
                    // duplicate key.
                    var hWT = new System.Collections.Hashtable();
                    hWT.Add("COMPANY_ID", crCompanyID);
                    hWT.Add("#M_SNO", iCnt);
                    hWT.Add("#S_N", 1);
                    hWT.Add("T_D_ID", sNotifyToDept);
                    hWT.Add("#A_NO", 1);
                    hWT.Add("F_D_ID", strFDId);
                    hWT.Add("M_S", sNotifMsg);
                    hWT.Add("C_DT", strGCurrDate);
                    hWT.Add("C_BY", sNotifyFrmUser);
                    hWT.Add("U_DT", strGCurrDate);
                    hWT.Add("U_BY", sNotifyFrmUser);
                    hWT.Add("#S_IND", 1);
                    hWT.Add("DU_DT", locDtToDt[0]);
                    hWT.Add("#M_TY", 1);
                    hWT.Add("#M_LK", ReserveNo);
                    hWT.Add("#DISP_RESR_NO", RNO);

                    sSql = wsInit.cDbUntility.wInsertQry("AAFO0M0077", hWT);
                    cmdTran.CommandText = sSql;
                    cmdTran.ExecuteNonQuery();

                }
            }
            catch (Exception ex)
            {
                // The caller receives a plain Exception whose message holds the full text of the
                // original, including its stack trace, while the original exception type is lost.
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Failure variant of fnSaveTraceRecord. It opens its own connection from crConString, so
        /// its writes are outside any caller transaction, and it does not check MODE. The message
        /// starts with FailureReason and adds the channel manager name CM_NM. M_LK and DISP_RESR_NO
        /// are left out when their values are 0.
        /// </summary>
        public void fnSaveTraceRecord_Failure(string crCompanyID, string HotelCode, string GdsCode, string MODE,
         string crConString, DateTime DueDate, Int64 ReserveNo, Int64 RNO, string RoomTyId, string UniqueId, string FailureMessage, string FailureReason)
        {
            try
            {
                int iWBMgr = 0;
                int iCnt = 0;
                bool bMailAppl = false;
                string sNotifyFrmUser = "", sNotifyToDept = "", sNotifMsg = "", sSql = "", sArriDt = "", sCMNm = "", strFDId = "";
                using (SqlConnection sShellCon = new SqlConnection(crConString))
                {
                    using (SqlCommand cmdCon11 = new SqlCommand())
                    {
                        sShellCon.Open();
                        cmdCon11.Connection = sShellCon;

                        sSql = "SELECT ISNULL(MAIL_APPL_IND, 0) AS MAIL_APPL_IND FROM MST_INST_CONT (NOLOCK)";
                        cmdCon11.CommandText = sSql;

                        string sRoomTyNm;
                        string strGMTDate, sGMTDate, sGMTDateTime;
                        iWBMgr = Convert.ToInt16(cmdCon11.ExecuteScalar());
                        // For "Mail Not Sent", the booking details come from the first FO_RESERVE
                        // row with this R_NO whose status is not 9. UniqueId, ReserveNo, arrival
                        // date and room type are overwritten from that row. If no row is found,
                        // sArriDt stays "" and the passed values remain.
                        if (FailureReason != "Mail Not Sent")
                            sArriDt = wsInit.csDate.wFormatDate(DueDate, wsInit.csDate.wDateFormat.DTYY);
                        else
                        {
                            // RNO is an Int64, so only its digits and sign go into the SQL text.
                            // Style 103 formats the arrival date as dd/mm/yyyy.
                            sSql = "SELECT TOP 1 RESERVE_NO,O_NM,CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARR_DT,ROOM_TY_ID FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID and R_NO=" + RNO + " and RESERVE_STATUS != 9";
                            DataTable dt11 = fnGetParamTable(cmdCon11, sSql,
                                new SqlParameter("@COMPANY_ID", crCompanyID));
                            if (dt11.Rows.Count > 0)
                            {
                                UniqueId = dt11.Rows[0]["O_NM"].ToString().Trim();
                                ReserveNo = Convert.ToInt64(dt11.Rows[0]["RESERVE_NO"].ToString().Trim());
                                sArriDt = dt11.Rows[0]["ARR_DT"].ToString().Trim();
                                RoomTyId = dt11.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                            }
                        }

                        sSql = "SELECT ISNULL(NOTIFY_IND,0) AS NOTIFY_IND,NOTIFY_FR_USER, NOTIFY_TO_DEPRT,NOTIFY_MSG,CM_NM " +
                            "FROM YYINTM0101 (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID " +
                            "AND CM_ID=@CM_ID";

                        DataTable dt = fnGetParamTable(cmdCon11, sSql,
                            new SqlParameter("@COMPANY_ID", crCompanyID),
                            new SqlParameter("@INT_HOTEL_ID", HotelCode.Trim()),
                            new SqlParameter("@CM_ID", GdsCode.Trim()));
                        if (dt.Rows.Count > 0)
                        {
                            int iNI = Convert.ToInt16(dt.Rows[0]["NOTIFY_IND"].ToString().Trim());
                            sNotifyFrmUser = dt.Rows[0]["NOTIFY_FR_USER"].ToString().Trim();
                            sNotifyToDept = dt.Rows[0]["NOTIFY_TO_DEPRT"].ToString().Trim();
                            sNotifMsg = dt.Rows[0]["NOTIFY_MSG"].ToString().Trim();
                            sCMNm = dt.Rows[0]["CM_NM"].ToString().Trim();

                            if (iNI == 1)
                                bMailAppl = true;
                        }

                        // The numbering and insert steps match fnSaveTraceRecord, run here on the
                        // private connection.
                        if (iWBMgr == 2 && bMailAppl)
                        {
                            sSql = "SELECT ISNULL(S_NO,0) AS S_NO  FROM AAFO0M0075 (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID";
                            DataTable dt11 = fnGetParamTable(cmdCon11, sSql,
                                new SqlParameter("@COMPANY_ID", crCompanyID));
                            if (dt11.Rows.Count > 0)
                            {
                                if (dt11.Rows[0]["S_NO"].ToString() != "")
                                {
                                    iCnt = Convert.ToInt32(dt11.Rows[0]["S_NO"].ToString());
                                    iCnt = iCnt + 1;
                                }
                            }
                            else
                            {
                                iCnt = 1;
                                try
                                {
                                    sSql = "INSERT INTO AAFO0M0075 VALUES(@COMPANY_ID, " + iCnt + ",NULL)";
                                    fnExecParamNonQuery(cmdCon11, sSql,
                                        new SqlParameter("@COMPANY_ID", crCompanyID));
                                }
                                catch (Exception)
                                { }

                            }
                            sGMTDate = "";
                            CommonFunction.GreenwichMeanTime cGMT = new CommonFunction.GreenwichMeanTime();
                            strGMTDate = cGMT.fnGetGMTTime(crCompanyID, crConString, "1");
                            sGMTDateTime = cGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GCMardT, strGMTDate, ref sGMTDate);

                            sSql = "UPDATE AAFO0M0075 SET S_NO=" + iCnt + " WHERE COMPANY_ID=@COMPANY_ID";
                            fnExecParamNonQuery(cmdCon11, sSql,
                                new SqlParameter("@COMPANY_ID", crCompanyID));

                            // With ReserveNo possibly replaced from FO_RESERVE above, this test
                            // uses the reloaded value.
                            if (ReserveNo != 9)
                            {
                                sSql = "SELECT ROOM_TY_NM FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID";
                                sRoomTyNm = Convert.ToString(fnGetParamScalar(cmdCon11, sSql,
                                    new SqlParameter("@COMPANY_ID", crCompanyID),
                                    new SqlParameter("@ROOM_TY_ID", RoomTyId.Trim())));
                            }
                            else
                            {
                                sRoomTyNm = RoomTyId;
                            }


                            sSql = "SELECT DEPART_ID AS F_D_ID FROM MST_USER (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND USER_ID=@USER_ID";
                            strFDId = Convert.ToString(fnGetParamScalar(cmdCon11, sSql,
                                new SqlParameter("@COMPANY_ID", crCompanyID),
                                new SqlParameter("@USER_ID", sNotifyFrmUser)));
                            sNotifMsg = FailureReason + " - RoomTy: " + sRoomTyNm + " - Arrival Date: " + sArriDt + " - " + sCMNm + " - Booking Id: " + UniqueId;
                            sSql = "SELECT " + sGMTDateTime + "";
                            cmdCon11.CommandText = sSql;
                            string strGCurrDate = Convert.ToString(cmdCon11.ExecuteScalar());

                            string[] locDtToDt = strGCurrDate.Split(' ');

                            var hWT = new System.Collections.Hashtable();
                            hWT.Add("COMPANY_ID", crCompanyID);
                            hWT.Add("#M_SNO", iCnt);
                            hWT.Add("#S_N", 1);
                            hWT.Add("T_D_ID", sNotifyToDept);
                            hWT.Add("#A_NO", 1);
                            hWT.Add("F_D_ID", strFDId);
                            hWT.Add("M_S", sNotifMsg);
                            hWT.Add("C_DT", strGCurrDate);
                            hWT.Add("C_BY", sNotifyFrmUser);
                            hWT.Add("U_DT", strGCurrDate);
                            hWT.Add("U_BY", sNotifyFrmUser);
                            hWT.Add("#S_IND", 1);
                            hWT.Add("DU_DT", locDtToDt[0]);
                            hWT.Add("#M_TY", 1);
                            // Skipping a key leaves that column out of the generated insert
                            // entirely.
                            if (ReserveNo != 0)
                                hWT.Add("#M_LK", ReserveNo);
                            if (RNO != 0)
                                hWT.Add("#DISP_RESR_NO", RNO);

                            sSql = wsInit.cDbUntility.wInsertQry("AAFO0M0077", hWT);
                            cmdCon11.CommandText = sSql; cmdCon11.ExecuteNonQuery();

                        }

                        sShellCon.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
        #endregion
    }
}
