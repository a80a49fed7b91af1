/*
 * Checks whether a requested number of rooms of one room type is free on each night of a stay,
 * using the caller's open SqlCommand for every query. It first confirms the room type is active
 * and reads its total rooms and overbooking percentage. It then reads two company-level flags that
 * decide which room-position rows count as occupied. Finally it walks the stay one day at a time,
 * comparing booked rooms against capacity plus the overbooking allowance. Failures become an error
 * XML in crResult.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns true only if RMS rooms fit on every day from ADT up to, but not including, DDT;
        /// Mode and Indx are not read here.
        /// </summary>
        public bool GETPOSITION(DateTime ADT, DateTime DDT, string RTY, int RMS, string LocId, string Mode, int Indx, SqlCommand cmdTran)
        {
            XmlDocument TempXML = new XmlDocument();
            Boolean Status1;
            int AvlbCnt; int RmCnt = 0;
            TimeSpan ts;
            DataTable dtRmType1;
            SqlDataReader drRmType1;
            int AllowForcOverbooking1;
            Int16 TotRms1;
            decimal OverBkPer1;
            int RmCnt1;
            int NewOverBkBal = 0;
            DateTime MaxDtStr;
            string Config;
            int OverBkIND;
            int[] Year;
            Boolean Status=false;
            CommonFunction.ClsDataBaseLog DataBaselog;

            try
            {
                // When crStatus is 7, the whole check is skipped and availability is reported.
                if (crStatus == 7)
                    return true;

                RmCnt = 0;
                ts = DDT.Subtract(ADT);
                // Whole days between the two dates; a zero or negative span skips the day loop and
                // returns true.
                int LoopVal = ts.Days;
                Status1 = true;
                Status = true;
                // cmdTran is shared with the caller, so old parameters are dropped before these
                // two are bound for every query below.
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", RTY ?? "");
                crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS, B_IND,ROOM_TY_ID,ISNULL(OVER_BOOK_TYPE, 0) AS OVER_BOOK_TYPE,ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID AND A_IND IS NULL  AND (C_IND IS NULL OR C_IND <> 1)";
                dtRmType1 = new DataTable();
                cmdTran.CommandText = crSql;
                drRmType1 = cmdTran.ExecuteReader();
                dtRmType1.Load(drRmType1);
                // No row means the room type is missing, flagged by A_IND, or marked with C_IND =
                // 1.
                if (dtRmType1.Rows.Count == 0)
                {
                    crResult = "ROOM TYPE IS NOT ACTIVE";
                    return false;
                }
                foreach (DataRow rwRmType in dtRmType1.Rows)
                {
                    Status1 = true;
                    AllowForcOverbooking1 = Convert.ToInt16(dtRmType1.Rows[0]["OVER_BOOK_TYPE"]);
                    TotRms1 = Convert.ToInt16(dtRmType1.Rows[0]["TOT_ROOMS"]);
                    OverBkPer1 = Convert.ToDecimal(dtRmType1.Rows[0]["OVER_BOOK_PER"]);
                    RmCnt = Convert.ToInt16(dtRmType1.Rows[0]["TOT_ROOMS"]);
                    MaxDtStr = ADT;
                    NewOverBkBal = 0;
                    crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID = @COMPANY_ID";
                    cmdTran.CommandText = crSql;
                    // If FO_CONTROL has no row for the company, ExecuteScalar returns null and
                    // ToString throws, which lands in the general catch.
                    Config = cmdTran.ExecuteScalar().ToString();

                    crSql = "SELECT ISNULL(O1_IND,0) AS OverBkInd FROM YYINTM0105 WHERE COMPANY_ID=@COMPANY_ID";
                    cmdTran.CommandText = crSql;
                    OverBkIND = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                    for (int i = 1; i <= LoopVal; i++)
                    {
                        Year = new int[LoopVal];

                        Status = true;
                        // Both ends of BETWEEN are the same date, so each pass sums a single day.
                        crSql = "SELECT ISNULL(SUM(ROOMS),0) FROM FO_ROOM_POS WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID AND STATUS_DT BETWEEN '" + wsInit.csDate.wFormatDate(MaxDtStr, wsInit.csDate.wDateFormat.wDBStandardFormat) + "' AND '" + wsInit.csDate.wFormatDate(MaxDtStr, wsInit.csDate.wDateFormat.wDBStandardFormat) + "' AND ";
                        // With Config "1", rows with status R count as occupied only when A_IND is
                        // 1.
                        if (Config == "1")
                            crSql += " (STATUS_IND IN ('A', 'M','B') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                        else
                            crSql += " STATUS_IND IN ('A', 'M','B','R') ";

                        crSql += " AND IN_OUT_IND IN (' ', 'I') ";

                        if (OverBkIND == 1)
                            crSql += " AND (W_IND IS NULL) ";
                        else
                            crSql += " AND (W_IND <> 1 OR W_IND IS NULL) ";
                        crSql += " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";
                        cmdTran.CommandText = crSql;
                        // With no matching rows the grouped query returns no row, and
                        // Convert.ToInt16(null) gives 0 booked.
                        AvlbCnt = Convert.ToInt16(cmdTran.ExecuteScalar());
                        NewOverBkBal = 0;
                        // Overbooking allowance is rounded down, e.g. 20 rooms at 10 percent gives
                        // 2, so 18 booked leaves 20 + 2 - 18 = 4 rooms.
                        NewOverBkBal = (Convert.ToInt16(Math.Floor(TotRms1 * OverBkPer1 / 100)));
                        RmCnt1 = TotRms1 + NewOverBkBal - AvlbCnt;
                        // Using the numbers above, a request for 5 rooms fails on that day and
                        // stops the loop.
                        if (RMS <= RmCnt1)
                            Status = true;
                        else
                        {
                            Status = false; break;
                        }
                        // Advance to the next day of the stay.
                        MaxDtStr = MaxDtStr.AddDays(1);
                    }
                }
                return Status;
               
            }
            catch (System.TimeoutException TimeOutEx)
            {
                TempXML = objErr.crError(notifRq, TimeOutEx.Message.ToString(), "", this.crTimeSpan);
                crResult = TempXML.InnerXml.ToString();
                return false;
            }
            catch (Exception ex)
            {
                // The error XML is built from crResult, not the exception message; the exception
                // text goes only to the database log.
                TempXML = objErr.crError(notifRq, crResult, "", this.crTimeSpan);
                crResult = TempXML.InnerXml.ToString();
                // A failure while logging is swallowed so the method still returns false.
                try
                {
                    DataBaselog = new CommonFunction.ClsDataBaseLog();
                    DataBaselog.fnCreateLogtoDB(ex.Message.ToString(), this.crCompanyID, this.crGdsCode, crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {
                }
                return false;
            }
            finally
            {
                // Parameters are cleared on every exit so the caller can reuse cmdTran.
                if (cmdTran != null)
                    cmdTran.Parameters.Clear();
            }
        }

       
    }
}
