/*
 * Issues per-company running numbers from FO_TRN_TYPE, with type 'R' for reservations and 'F' for
 * events, and logs room-type overbooking night by night. Each counter is read under
 * UPDLOCK/HOLDLOCK and written back through the caller's SqlCommand, so the read, the lock and the
 * update all run in that command's transaction. fnRoomPosLog reads flags and the business date
 * from FO_CONTROL. It then compares room-type capacity with the summed FO_ROOM_POS rooms for each
 * night and writes a row to AAMST0M888 for each overbooked night. Every method clears and refills
 * cmdTran's parameters, so callers must not expect their own parameters to survive.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
namespace ChannelManagerLib
{
    public partial class clsBookingTC
    {
        private long fnGetNewFOReserveNo(SqlCommand cmdTran)
        {
            // Returns the next reservation number and stores it as the new counter value
            string wsSqlText = string.Empty;
            cmdTran.Parameters.Clear();
            // @COMPANY_ID is added once and used by both the SELECT and the later UPDATE, because
            // the parameters are not cleared in between.
            cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
            wsSqlText = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE "
                      + "COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";
            // The counter row is read with an update lock held to the end of the transaction
            // cmdTran carries, so a second caller waits until this number is written back.
            cmdTran.CommandText = wsSqlText;
            //update TRN_SNO with new sequence number-------
            long wsNewSqNo;
            // Convert.ToString turns a missing row (null) or a DBNull value into an empty string,
            // which the check below relies on.
            string strTemp = System.Convert.ToString(cmdTran.ExecuteScalar());
            // With no counter row the method returns 1 and writes nothing back.
            wsNewSqNo = 1;
            if (strTemp != "")
            {
                // Example: a stored TRN_SNO of 41 makes 42, which is both written back and
                // returned.
                wsNewSqNo = System.Convert.ToInt64(strTemp) + 1;
                wsSqlText = "update FO_TRN_TYPE set "
                          + "TRN_SNO= " + wsNewSqNo + " WHERE "
                          + "COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";
                cmdTran.CommandText = wsSqlText;
                cmdTran.ExecuteNonQuery();
            }
            return wsNewSqNo;
        }

        /// <summary>
        /// Same read-lock-increment-write sequence as fnGetNewFOReserveNo, but for the 'F' counter
        /// row.
        /// </summary>
        private long fnGetNewFOEventNo(SqlCommand cmdTran)
        {
            // Returns the next event number and stores it as the new counter value
            long wsNewSqNo = 1;
            string wsSqlText;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
            wsSqlText = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) "
                      + " WHERE  COMPANY_ID = @COMPANY_ID "
                      + "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = wsSqlText;
            string strTemp = System.Convert.ToString(cmdTran.ExecuteScalar());
            // An empty result, meaning no 'F' row for the company, leaves the default of 1 and
            // issues no UPDATE.
            if (strTemp != "")
            {
                wsNewSqNo = System.Convert.ToInt64(strTemp) + 1;
                //-----------------------------------------------
                wsSqlText = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + wsNewSqNo
                          + " WHERE COMPANY_ID = @COMPANY_ID "
                          + "AND TRN_TY_ID = 'F' ";
                cmdTran.CommandText = wsSqlText;
                cmdTran.ExecuteNonQuery();
            }
            //-------------------------------------------------
            return wsNewSqNo;
        }

        /// <summary>
        /// The strUpdRes test is case-sensitive after trimming. Example: with TRN_SNO 17, "False"
        /// stores and returns 18, while "True" returns 17 unchanged. Any other text, or a missing
        /// row, returns 1. The update lock is taken in every case and lasts until the transaction
        /// ends.
        /// </summary>
        private long fnGetNewFOEventNo(string strUpdRes, SqlCommand cmdTran)
        {
            // strUpdRes "False": take the next event number and store it
            // strUpdRes "True" : reuse the current event number without updating it
            long wsNewSqNo = 1;
            string wsSqlText;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
            wsSqlText = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) "
                      + " WHERE  COMPANY_ID = @COMPANY_ID "
                      + "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = wsSqlText;
            string strTemp = System.Convert.ToString(cmdTran.ExecuteScalar());
            if (strTemp != "")
            {
                if (strUpdRes.Trim() == "False")
                {
                    wsNewSqNo = System.Convert.ToInt64(strTemp) + 1;
                    //-----------------------------------------------
                    wsSqlText = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + wsNewSqNo
                              + " WHERE COMPANY_ID = @COMPANY_ID "
                              + "AND TRN_TY_ID = 'F' ";
                    cmdTran.CommandText = wsSqlText;

                    cmdTran.ExecuteNonQuery();
                }
                else if (strUpdRes.Trim() == "True")
                {
                    wsNewSqNo = System.Convert.ToInt64(strTemp);
                }
            }
            return wsNewSqNo;
        }

        private bool fnRoomPosLog(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, int cRegBlockNo, int cResSts, string strLogTy, SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime)
        {
            DateTime wdtAvlFromDt, wdtCurrDt;


            SqlDataAdapter da;
            DataSet ds;

            string strA_Ind, strN6_Ind, strCurDt, strSql, strGMT;
            int intTotRooms = 0, intRooms = 0;
            string rGMTTime = string.Empty;
            string strGMTRef = string.Empty;
            TimeSpan daydiff, dayDiff;
            int noOfDays = 0, totDays = 0;
            string strPosStr, strLogNarr;
            try
            {
                //----------------------------------------------------------------------------------------------------
                // Define the logic here.Log should be generate only if rooms are over booking for the specific period
                //----------------------------------------------------------------------------------------------------
                da = new SqlDataAdapter();
                ds = new DataSet();
                strA_Ind = "";
                strN6_Ind = "";
                strCurDt = "";
                strGMT = "";
                intTotRooms = 0;
                intRooms = 0;
                strGMTRef = "";
                // The GMT time text from this call is later inserted as raw SQL for LOG_TM, not as
                // a parameter.
                rGMTTime = objGlobTime.fnGetGMTTime(this.crCompanyID, this.crConString, "1");
                strGMT = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMTTIME, rGMTTime, ref strGMTRef);
                // Style 103 formats CUR_DT as dd/mm/yyyy, which wFormatDate parses below. ISNULL
                // makes missing flags read as "0".
                strSql = "SELECT ISNULL(T17_IND,0) AS T17_IND,ISNULL(N6_IND,0) AS N6_IND, "
                       + "CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE "
                       + "COMPANY_ID=@COMPANY_ID";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
                cmdTran.CommandText = strSql;
                da = new SqlDataAdapter(cmdTran);
                da.Fill(ds);
                // If FO_CONTROL has no row, strCurDt stays empty and the method returns false
                // before any checking.
                if (ds.Tables[0].Rows.Count != 0)
                {
                    //Getting for Availability Allow  /overbooking
                    strA_Ind = ds.Tables[0].Rows[0]["T17_IND"].ToString();
                    strN6_Ind = ds.Tables[0].Rows[0]["N6_IND"].ToString();
                    strCurDt = ds.Tables[0].Rows[0]["CUR_DT"].ToString();

                }
                //-------------
                if (strCurDt != "")
                {
                    wdtCurrDt = wsInit.csDate.wFormatDate(strCurDt);
                }
                else
                {
                    return false;
                }
                // Checking starts from whichever is later, the arrival date or the business date.
                // Example: an arrival two days before the business date gives a negative
                // difference, so the business date is used.
                daydiff = cFromDt - wdtCurrDt;
                if (Convert.ToInt32(daydiff.TotalDays) > 0)
                {
                    wdtAvlFromDt = cFromDt; //if arrival then we are doing below process from arrival date other wise current date
                }
                else
                {
                    wdtAvlFromDt = wdtCurrDt;
                }
                dayDiff = cToDt - cFromDt;

                //find total no of rooms Reserved for the specific reservation
                //get total no of rooms  for the room type
                totDays = Convert.ToInt32(dayDiff.TotalDays.ToString().Replace('-', ' '));
                noOfDays = 0;   //To add for 1 more day from room Pos From date
                // When T17_IND is not "1", the method does no room checks and returns true.
                if (strA_Ind == "1")
                {
                    // The do-while runs at least once, even for a zero-night stay. Example: a
                    // three-night stay gives TotalDays 3, so the loop runs for noOfDays 0, 1 and
                    // 2. The count always comes from cFromDt to cToDt, even when the start date
                    // was moved to the business date.
                    do
                    {
                        // The capacity lookup is repeated each night because the parameters were
                        // cleared by the log insert at the end of the previous pass.
                        strSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID"
                               + " AND ROOM_TY_ID=@ROOM_TY_ID";
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
                        cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", cRoomType ?? string.Empty);
                        cmdTran.CommandText = strSql;
                        // If the room type has no row, ExecuteScalar gives null and
                        // Convert.ToInt32 turns it into 0 rooms.
                        intTotRooms = Convert.ToInt32(cmdTran.ExecuteScalar());
                        strSql = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE "
                               + "COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID"
                               + " AND STATUS_DT=@STATUS_DT";
                        // With N6_IND "1", 'R' rows count only when A_IND is 1. Otherwise all 'R'
                        // rows count toward occupancy.
                        if (strN6_Ind == "1")
                            strSql = strSql + " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                        else
                            strSql = strSql + " AND STATUS_IND IN ('A','M','B','R')";
                        // Only rows with IN_OUT_IND blank or 'I' are counted, and rows with W_IND
                        // = 1 are excluded. Grouping by date and room type leaves at most one sum
                        // row.
                        strSql = strSql + " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL)" + " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                        // @STATUS_DT is added next to the two parameters still present, and is
                        // passed as a DD_MM_YYYY string.
                        cmdTran.Parameters.AddWithValue("@STATUS_DT", wsInit.csDate.wFormatDate(wdtAvlFromDt, wsInit.csDate.wDateFormat.DD_MM_YYYY));
                        cmdTran.CommandText = strSql;
                        // A night with no matching rows returns null, which becomes 0 rooms used.
                        intRooms = Convert.ToInt32(cmdTran.ExecuteScalar());
                        // Example: 20 rooms in the type and 22 booked gives -2, so that night is
                        // logged as overbooked.
                        if (intTotRooms - intRooms < 0)
                        {
                            //--Set Over Booking
                            strPosStr = "";
                            // The log text joins the request type, reservation type, the stay
                            // dates, the night checked (all MM_DD_YYYY), then room type, status,
                            // block, reservation number, rooms and reservation status, all
                            // separated by commas.
                            strPosStr = wsReqTy + "," + wsResty.Trim() + ","
                                      + wsInit.csDate.wFormatDate(cFromDt, wsInit.csDate.wDateFormat.MM_DD_YYYY) + ""
                                      + ","
                                      + wsInit.csDate.wFormatDate(cToDt, wsInit.csDate.wDateFormat.MM_DD_YYYY) + ""
                                      + ","
                                      + wsInit.csDate.wFormatDate(wdtAvlFromDt, wsInit.csDate.wDateFormat.MM_DD_YYYY) + ""
                                      + ","
                                      + cRoomType + "," + cStatus + "," + cRegBlockNo + "" + "," + cRoomReserveNo + ","
                                      + cRooms + ","
                                      + cResSts + "";
                            strLogNarr = "";
                            strLogNarr = "Insert into AAMST0M888(COMPANY_ID,LOG_TY,LOG_TM,LOG_NAR,C_BY) VALUES(@LOG_COMPANY_ID,"
                                       + "@LOG_TY," + strGMT + ",@LOG_NAR,@C_BY)";
                            // Clearing here removes @COMPANY_ID and @ROOM_TY_ID, which the next
                            // pass adds again.
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@LOG_COMPANY_ID", cCompanyID ?? string.Empty);
                            cmdTran.Parameters.AddWithValue("@LOG_TY", strLogTy ?? string.Empty);
                            cmdTran.Parameters.AddWithValue("@LOG_NAR", strPosStr.Trim());
                            cmdTran.Parameters.AddWithValue("@C_BY", this.CRSUserID.Trim());
                            cmdTran.CommandText = strLogNarr;
                            cmdTran.ExecuteNonQuery();
                            // For log type "010", the method stops at the first overbooked night
                            // and returns false. Other log types log every overbooked night and
                            // still return true.
                            if (strLogTy == "010") //Back Date Reservation 
                                return false;
                        }
                        wdtAvlFromDt = wdtAvlFromDt.AddDays(1);
                        noOfDays = noOfDays + 1;
                    }
                    while (noOfDays < dayDiff.TotalDays);

                }
                // Reached when the availability flag is off or when every night has been checked
                // without an early return.
                return true;
            }
            catch (Exception e)
            {
                // LogErr keeps the full error detail. The exception thrown next carries only the
                // message and stack trace text, so callers receive a plain Exception.
                this.LogErr = e.Message + "<br>" + e.InnerException + "<br>" + e.Source + "<br>" + e.StackTrace + "<br>" + e.TargetSite;
                throw new Exception(e.Message + e.StackTrace);
            }
        }
    }
}
