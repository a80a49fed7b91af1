/*
 * Writes day-by-day room position rows into FO_ROOM_POS for one reservation or block, inside the
 * caller's open transaction. fnRoomPosCreate reads the company's current business date, starts the
 * range at the later of that date and the requested start, and builds one insert per day. Inserts
 * are gathered into a text batch that is run through the caller's command in groups. fnGetTime
 * supplies a clock time when a start or end time is blank, and it runs its own query on that same
 * command object.
 */
using System;
using System.Collections;
using System.Data.SqlClient;


namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {

        #region

        /// <summary>
        /// Returns false only when no current date is found for the company; otherwise returns true
        /// or throws. Every query and the batched inserts use cmdTran's connection and transaction,
        /// so the rows are committed or rolled back by the caller.
        /// </summary>
        private Boolean fnRoomPosCreate(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, Int32 cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cSrNo, string cWLInd, SqlCommand cmdTran)
        {
            Boolean fnRoomPosCreate = false;

            DateTime dFromDt, dCurDate;

            string cStTm = String.Empty;
            string cETm = String.Empty;
            string cInOutInd = String.Empty;
            short rTrnInd = 0;
            string cSTm = String.Empty;
            string cETmm = String.Empty;
            short cURRESNextSrNo = 0;
            string cSr = "";
            string cWlInd = String.Empty;
            TimeSpan tDiffFmDt, tDiff;
            int nDay;
            string sql;
            int sqlCount = 0;
            Hashtable ht;
            string tSql;
            string tExcSql;

            try
            {
                // Style 103 gives the date as text in day/month/year order, which wFormatDate then
                // turns back into a DateTime.
                sql = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";

                string lsCurDateStr;
                using (SqlCommand cmdQuery = new SqlCommand(sql, cmdTran.Connection, cmdTran.Transaction))
                {
                    cmdQuery.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                    lsCurDateStr = Convert.ToString(cmdQuery.ExecuteScalar());
                }

                if (lsCurDateStr != "")
                {
                    dCurDate = wsInit.csDate.wFormatDate(lsCurDateStr);
                }
                else
                {
                    return false;
                }

                tDiffFmDt = (cFromDt) - (dCurDate);

                // TotalDays is rounded to the nearest whole number, so the requested start is kept
                // only when it lies at least about one day after the business date. Earlier start
                // dates are clamped to the business date, so no rows are written for past days.
                if (Convert.ToInt32(tDiffFmDt.TotalDays) > 0)
                {
                    dFromDt = cFromDt;
                }
                else
                {
                    dFromDt = dCurDate;
                }
                // tDiff drives the loop. For example, a stay from the 10th to the 12th with a
                // business date of the 9th gives 2 days, so rows are written for cnt 0, 1 and 2,
                // which is three days.
                tDiff = (cToDt) - (dFromDt);

                nDay = Convert.ToInt32(tDiff.TotalDays.ToString().Replace('-', ' '));

                tSql = "";
                sqlCount = 0;
                ht = null;

                int cnt = 0;

                {
                    do
                    {
                        // The string forms of the dates are compared, so the caller's start time
                        // applies only on the day that exactly matches cFromDt. Every other day
                        // starts at 00:00.
                        if (Convert.ToString(cFromDt).Trim() != Convert.ToString(dFromDt).Trim())
                            cStTm = "00:00";
                        else
                            cStTm = cStartTm.Trim();

                        // In the same way, the caller's end time applies only on the cToDt day,
                        // and every other day ends at 23:59.
                        if (Convert.ToString(cToDt).Trim() != Convert.ToString(dFromDt).Trim())
                            cETm = "23:59";
                        else
                            cETm = cEndTm.Trim();

                        if (cTrnInd.Trim() != "")
                            rTrnInd = Convert.ToInt16(cTrnInd);
                        else
                            rTrnInd = 1;

                        switch (cStatus.ToUpper().Trim())
                        {
                            case "A":
                                if (cFromDt == cToDt)
                                {
                                    cInOutInd = "B";
                                }
                                else
                                {
                                    if (dFromDt == cFromDt)
                                        cInOutInd = "I";
                                    else if (dFromDt == cToDt)
                                        cInOutInd = "O";
                                    else
                                        cInOutInd = " ";
                                }
                                break;
                            case "B":
                                if (dFromDt == cToDt)
                                {
                                    cInOutInd = "O";
                                }
                                else
                                {
                                    cInOutInd = " ";
                                }
                                break;
                            default:
                                cInOutInd = " ";
                                break;
                        }

                        // Blank times fall back to the current time from fnGetTime. Colons are
                        // turned into dots before the value is stored.
                        if (cStTm.Trim() != "")
                            cSTm = cStTm.Replace(":", ".");
                        else
                            cSTm = Convert.ToString(fnGetTime(cmdTran)).Replace(":", ".");

                        if (cETm.Trim() != "")
                            cETmm = cETm.Replace(":", ".");
                        else
                            cETmm = Convert.ToString(fnGetTime(cmdTran)).Replace(":", ".");

                        // The serial number depends on the transaction type. Type 2 reuses the
                        // caller's number, type 4 takes the next number per day, and all other
                        // types use 0.
                        if (cTrnInd.Trim() == "2")
                        {
                            cSr = cSrNo.ToString();
                        }
                        else if (cTrnInd.Trim() == "4")
                        {
                            // The date and the transaction type are built into the SQL text, while
                            // the other keys are passed as parameters. The company parameter is
                            // taken from crCompanyID, not from cCompanyID.
                            sql = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @CompanyId And Status_Dt = '" + wsInit.csDate.wFormatDate(dFromDt, wsInit.csDate.wDateFormat.cMONTH_DATE) + "' And Room_Ty_Id = @RoomTyId And Status_Ind = @StatusInd And Room_Reserve_No = @RoomReserveNo And Trn_Ind = " + Convert.ToInt16(cTrnInd) + "";
                            using (SqlCommand cmdQuery = new SqlCommand(sql, cmdTran.Connection, cmdTran.Transaction))
                            {
                                cmdQuery.Parameters.AddWithValue("@CompanyId", (object)crCompanyID ?? DBNull.Value);
                                cmdQuery.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                                cmdQuery.Parameters.AddWithValue("@StatusInd", cStatus.Trim());
                                cmdQuery.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                                cSr = Convert.ToString(cmdQuery.ExecuteScalar());
                            }
                            // When no earlier row exists, MAX returns NULL, which converts to an
                            // empty string, so the first serial for that day becomes 1.
                            if (cSr.Trim() == "")
                                cSr = "0";
                            cSr = Convert.ToString(Convert.ToInt16(cSr) + 1);
                        }
                        else
                        {
                            cSr = "0";
                        }

                        if (cSr.Trim() != "")
                            cURRESNextSrNo = Convert.ToInt16(cSr);
                        else
                            cURRESNextSrNo = 0;


                        // When no indicator is given, the four-letter text NULL is put in the row
                        // instead.
                        if (cWLInd.Trim() != "")
                            cWlInd = cWLInd.ToString();
                        else
                            cWlInd = "NULL";

                        // A new table is built for each day. The key names match the FO_ROOM_POS
                        // column names, some with a leading # as given.
                        ht = new Hashtable();
                        ht.Add("COMPANY_ID", cCompanyID);
                        ht.Add("STATUS_DT", wsInit.csDate.wFormatDate(dFromDt, wsInit.csDate.wDateFormat.cMONTH_DATE));
                        ht.Add("ROOM_TY_ID", cRoomType.Trim());
                        ht.Add("STATUS_IND", cStatus.Trim());
                        ht.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                        ht.Add("#ROOMS", cRooms.ToString().Trim());
                        ht.Add("#TRN_IND", rTrnInd);
                        ht.Add("IN_OUT_IND", cInOutInd);
                        ht.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
                        ht.Add("#START_TM", cSTm);
                        ht.Add("#END_TM", cETmm);
                        ht.Add("SR_NO", cURRESNextSrNo);
                        ht.Add("#W_IND", cWlInd);

                        // Insert_DataBulk receives the batch built so far and returns it with this
                        // day's insert added. tSql grows until it is run.
                        tSql = clsCommonData.Insert_DataBulk("FO_ROOM_POS", ht, tSql);

                        // The batch runs when the counter hits 100 or on the last day. sqlCount is
                        // counted after this check, so the first batch holds 101 rows and later
                        // batches hold 100. CommandText is set here each time because fnGetTime
                        // replaces it.
                        if (sqlCount == 100 || tDiff.TotalDays == cnt)
                        {
                            tExcSql = "";
                            tExcSql = tSql + ";";

                            if (tExcSql != "")
                            {
                                cmdTran.CommandText = tExcSql;
                                cmdTran.ExecuteNonQuery();
                            }
                            sqlCount = 0;
                            tSql = "";
                        }
                        // Moving to the next day after the flush check keeps the check based on
                        // the day just added.
                        dFromDt = dFromDt.AddDays(1);
                        sqlCount = sqlCount + 1;
                        cnt++;

                    }
                    while (cnt <= tDiff.TotalDays);
                }

                return true;
            }
            catch (Exception ex)
            {

                // The full diagnostic text is kept in LogErr. The caller then receives a plain
                // Exception carrying only the message and stack trace.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite + "";
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        #endregion

        #region



        /// <summary>
        /// Runs the SQL expression from fnGetGMT through cmdTran and leaves that SELECT in
        /// cmdTran.CommandText. Any later use of the command has to set its own text first.
        /// </summary>
        private string fnGetTime(SqlCommand cmdTran)
        {
            CommonFunction.GreenwichMeanTime gmtTime = new CommonFunction.GreenwichMeanTime();
            string lsGMTDate = gmtTime.fnGetGMTTime(crCompanyID, crConString, "1");
            string lsGMTTime = "";
            string bsqlStmt;
            string bGMTMode;

            bGMTMode = gmtTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.cHH_MM, lsGMTDate, ref lsGMTTime);

            bsqlStmt = "SELECT " + bGMTMode + "";
            cmdTran.CommandText = bsqlStmt;
            string bGMTTime = Convert.ToString(cmdTran.ExecuteScalar());
            // Removes the last three characters of the returned text. A result shorter than three
            // characters makes Remove throw ArgumentOutOfRangeException.
            bGMTTime = bGMTTime.Remove(bGMTTime.Length - 3);

            return bGMTTime;
        }

    }
        #endregion
}
