/*
 * Recomputes the stored tariff revenue for one reservation inside the caller's command and
 * connection, which it reuses for every statement. It deletes the reservation's FC_ROOM_TRN_RS
 * rows and loads its AAFO0M0018 rows. It finds a UTC offset for the company's location, preferring
 * a daylight-saving offset when one is active. For each row it either recomputes amounts through
 * clsCreateTariff or reuses the previous row's amounts. It writes REVENUE, PKG_REV, EXT_REV and a
 * REV_UPD stamp back per date, and copies the first row's amounts onto FO_RESERVE.
 */
using System;
using WinTariffPosting;

namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        public string fnResTrfCompute(System.Data.SqlClient.SqlCommand cmdTran, string lResNo)
        {
            // Stays empty on success or when no rows are found; it becomes "Failed" only when an
            // exception is caught inside the row loop.
            string functionReturnValue = "";

            System.Text.StringBuilder stbCmd = new System.Text.StringBuilder();
            System.Data.SqlClient.SqlConnection conLocal = new System.Data.SqlClient.SqlConnection();
            string strSql = "";

            string strBDT = "";
            string strCheckResDate = "";

            // Runs before the try block, so a failure here propagates to the caller rather than
            // producing "Failed".
            string strDelCmd = "DELETE FROM FC_ROOM_TRN_RS WHERE COMPANY_ID=@COMPANY_ID AND REG_NO=@RES_NO";
            fnSetResParams(cmdTran, crCompanyID.Trim(), lResNo);
            cmdTran.CommandText = strDelCmd.ToString();
            cmdTran.ExecuteNonQuery();
            // The command object is shared by every statement, so parameters are cleared after
            // each use to keep later statements from inheriting them.
            cmdTran.Parameters.Clear();

            stbCmd.Clear();
            stbCmd.Append(" SELECT CONVERT(VARCHAR, T_DT,101) AS T_DT, R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,A_P,CHD1,");
            stbCmd.Append(" CHD2,CHD3,C1_P,C2_P,C3_P,P_I FROM AAFO0M0018 WHERE COMPANY_ID =@COMPANY_ID AND R_NO=@RES_NO ");
            fnSetResParams(cmdTran, crCompanyID.Trim(), lResNo);
            cmdTran.CommandText = stbCmd.ToString();
            System.Data.SqlClient.SqlDataReader objSqlDr = cmdTran.ExecuteReader();
            System.Data.DataTable objDT = new System.Data.DataTable();
            // Loading into a DataTable reads the reader to its end, so the same command and
            // connection can run the next statement.
            objDT.Load(objSqlDr);
            cmdTran.Parameters.Clear();

            string strExTrfCd = "";

            string lcConStr = crConString;
            string[] arrStr;
            string[] arrConStr;

            arrStr = lcConStr.Split(';');
            // Takes the value of the second semicolon-separated segment, e.g.
            // "Server=a;Database=Hotel" gives "Hotel"; a connection string with fewer than two
            // segments, or a second segment without "=", throws here, outside the try.
            arrConStr = arrStr[1].Trim().Split('=');
            strExTrfCd = arrConStr[1].Trim();
            string strDaylight = string.Empty;
            strSql = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
            fnSetResParams(cmdTran, crCompanyID.Trim(), lResNo);
            cmdTran.CommandText = strSql.ToString();
            // ISNULL maps a null LOC_SEQ_NO to 0; if the company has no row, ExecuteScalar yields
            // null and Convert.ToString turns it into "".
            string strSeqNo = Convert.ToString(cmdTran.ExecuteScalar());
            cmdTran.Parameters.Clear();

            strSql = "SELECT UTC_TM FROM MST_UTC WHERE LOC_SEQ_NO='" + strSeqNo.Trim() + "'";
            cmdTran.CommandText = strSql.ToString();
            string strService = Convert.ToString(cmdTran.ExecuteScalar());
            if ((strService.Trim() != ""))
            {
                // Looks for a daylight-saving row whose FROM_DT..TO_DATE range contains the
                // current time shifted to the base offset and formatted as date (style 101) plus
                // hh:mm:ss (style 108).
                strSql = "SELECT UTC_TM FROM MST_DST WHERE LOC_SEQ_NO='" + strSeqNo + "' AND (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + strService.Trim() + "')) ,101))" + "+' '+" + "LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   '" + strService.Trim() + "')) ,108),8)" + " between FROM_DT and TO_DATE ";
                cmdTran.CommandText = strSql.ToString();
                strDaylight = Convert.ToString(cmdTran.ExecuteScalar());
            }
            // The daylight offset wins when found, otherwise the base offset is used; when both
            // are empty, REV_UPD later falls back to server GETDATE().
            if (strDaylight.Trim() != "")
                strDaylight = strDaylight.Trim();
            else
                strDaylight = strService.Trim();

            if ((objDT != null) && (objDT.Rows.Count > 0))
            {
                // A single instance serves every row, and its RevenueAmt, PackageAmt and
                // ExtraRevAmt persist between iterations; the else branch below depends on this.
                clsCreateTariff objTrf = new clsCreateTariff();
                objTrf.DB_TYPE = "1";
                objTrf.COMPANY_ID = crCompanyID.Trim();
                objTrf.USERID = CRSUserID.Trim();
                objTrf.CONSTR = crConString;
                objTrf.OBJSQLCON = cmdTran.Connection;
                objTrf.OBJSQLCMD = cmdTran;
                try
                {
                    for (int i = 0; i <= (objDT.Rows.Count - 1); i++)
                    {
                        // Builds a comparison key from every column except T_DT, so consecutive
                        // nights that differ only by date produce equal keys; the "|" separators
                        // make the key non-empty, so row 0 never matches the initial "".
                        strBDT = objDT.Rows[i]["R_TY"].ToString().Trim() + objDT.Rows[i]["RM_TY"].ToString().Trim() + objDT.Rows[i]["T_PX"].ToString().Trim() + objDT.Rows[i]["C_ID"].ToString().Trim() + objDT.Rows[i]["A_DT"].ToString().Trim() + objDT.Rows[i]["D_DT"].ToString().Trim() + objDT.Rows[i]["T_TR"].ToString().Trim() + objDT.Rows[i]["T_TR2"].ToString().Trim() + objDT.Rows[i]["T_TR3"].ToString().Trim() + objDT.Rows[i]["T_TR4"].ToString().Trim() + objDT.Rows[i]["T_C1"].ToString().Trim() + objDT.Rows[i]["T_C2"].ToString().Trim() + objDT.Rows[i]["T_C3"].ToString().Trim() + objDT.Rows[i]["T_EA"].ToString().Trim() + objDT.Rows[i]["RT_T"].ToString().Trim() + objDT.Rows[i]["D_P"].ToString().Trim() + objDT.Rows[i]["D_A"].ToString().Trim()
                            + "|" + objDT.Rows[i]["A_P"].ToString().Trim() + "|" + objDT.Rows[i]["CHD1"].ToString().Trim() + "|" + objDT.Rows[i]["CHD2"].ToString().Trim() + "|" + objDT.Rows[i]["CHD3"].ToString().Trim() + "|" + objDT.Rows[i]["C1_P"].ToString().Trim() + "|" + objDT.Rows[i]["C2_P"].ToString().Trim() + "|" + objDT.Rows[i]["C3_P"].ToString().Trim() + "|" + objDT.Rows[i]["P_I"].ToString().Trim();

                        // Only the immediately preceding row is compared. For rows A, A, B, A,
                        // recomputation happens on the first, third and fourth rows, and the
                        // second reuses the first row's amounts.
                        if ((strBDT != strCheckResDate))
                        {
                            stbCmd.Clear();
                            stbCmd.Append(" SELECT CONV_RATE,BLOCK_ROOM_NO AS ROOM_NO,K_IND FROM FO_RESERVE WHERE COMPANY_ID =@COMPANY_ID AND RESERVE_NO=@RES_NO ");
                            fnSetResParams(cmdTran, crCompanyID, lResNo);
                            cmdTran.CommandText = stbCmd.ToString();
                            // Fetched again on every recomputation; if FO_RESERVE has no matching
                            // row, Rows[0] throws and the catch returns "Failed".
                            System.Data.SqlClient.SqlDataReader objSqlDrRes = cmdTran.ExecuteReader();
                            System.Data.DataTable objDTRes = new System.Data.DataTable();
                            objDTRes.Load(objSqlDrRes);
                            cmdTran.Parameters.Clear();
                            bool blnRmArr = false;

                            double dbC2Rate = 0;
                            double dbC3Rate = 0;
                            double dbC2RateX = 0;
                            double dbC3RateX = 0;

                            // Empty strings become 0, but non-numeric text makes Convert throw,
                            // which is caught below.
                            double dbTrfTot = (string.IsNullOrEmpty(objDT.Rows[i]["T_TR"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["T_TR"].ToString().Trim()));
                            double dbPxRoomRate = (string.IsNullOrEmpty(objDT.Rows[i]["T_TR"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["T_TR"].ToString().Trim()));
                            double dbRoomExRate = (string.IsNullOrEmpty(objDTRes.Rows[0]["CONV_RATE"].ToString().Trim()) ? 0 : Convert.ToDouble(objDTRes.Rows[0]["CONV_RATE"].ToString().Trim()));
                            string strRoomNo = objDTRes.Rows[0]["ROOM_NO"].ToString().Trim();
                            double dbAvgPrice = (string.IsNullOrEmpty(objDT.Rows[i]["A_P"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["A_P"].ToString().Trim()));
                            double dbPxAvgPrice = (string.IsNullOrEmpty(objDT.Rows[i]["A_P"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["A_P"].ToString().Trim()));
                            string strResDate = objDT.Rows[i]["T_DT"].ToString().Trim();
                            int intCHD1 = (string.IsNullOrEmpty(objDT.Rows[i]["CHD1"].ToString().Trim()) ? 0 : Convert.ToInt32(objDT.Rows[i]["CHD1"].ToString().Trim()));
                            int intCHD2 = (string.IsNullOrEmpty(objDT.Rows[i]["CHD2"].ToString().Trim()) ? 0 : Convert.ToInt32(objDT.Rows[i]["CHD2"].ToString().Trim()));
                            int intCHD3 = (string.IsNullOrEmpty(objDT.Rows[i]["CHD3"].ToString().Trim()) ? 0 : Convert.ToInt32(objDT.Rows[i]["CHD3"].ToString().Trim()));
                            double dbC1RateX = (string.IsNullOrEmpty(objDT.Rows[i]["C1_P"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["C1_P"].ToString().Trim()));
                            double dbC1RateXX = (string.IsNullOrEmpty(objDT.Rows[i]["C1_P"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["C1_P"].ToString().Trim()));
                            dbC2Rate = (string.IsNullOrEmpty(objDT.Rows[i]["C2_P"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["C2_P"].ToString().Trim()));
                            dbC3Rate = (string.IsNullOrEmpty(objDT.Rows[i]["C3_P"].ToString().Trim()) ? 0 : Convert.ToDouble(objDT.Rows[i]["C3_P"].ToString().Trim()));
                            int intKIND = (string.IsNullOrEmpty(objDTRes.Rows[0]["K_IND"].ToString().Trim()) ? 0 : Convert.ToInt32(objDTRes.Rows[0]["K_IND"].ToString().Trim()));
                            // Pickup indicator
                            string strPickup = objDT.Rows[i]["P_I"].ToString().Trim();
                            string isNightStay = objDT.Rows[i]["T_DT"].ToString().Trim();
                            System.Text.StringBuilder objExTrfCode = new System.Text.StringBuilder();
                            dbC2RateX = dbC2Rate;
                            dbC3RateX = dbC3Rate;
                            // Convert.ToInt64 throws for a non-numeric reservation number; on a
                            // false result no row is updated, yet strCheckResDate still advances,
                            // so a following identical row writes whatever amounts the instance
                            // currently holds.
                            if ((objTrf.fnResTarCmp(Convert.ToInt64(lResNo), dbTrfTot, dbPxRoomRate, dbRoomExRate, strRoomNo, dbAvgPrice, dbPxAvgPrice, strPickup, dbC1RateX, dbC1RateXX, intCHD1, dbC2RateX, dbC2RateX, intCHD2, dbC3Rate, dbC3RateX, intCHD3, intKIND, 0, isNightStay, isNightStay, true, "1", false)))
                            {
                                stbCmd.Clear();
                                stbCmd.Append("  UPDATE AAFO0M0018 SET  REVENUE = " + objTrf.RevenueAmt + " , PKG_REV = " + objTrf.PackageAmt + " ,  EXT_REV = " + objTrf.ExtraRevAmt + " ,  ");
                                // Both stamp forms produce "mm/dd/yyyy" plus a time, but the
                                // offset branch converts to VARCHAR(5) and keeps only hh:mm, while
                                // the GETDATE branch keeps hh:mm:ss.
                                if (strDaylight.Trim() == "")
                                    stbCmd.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                                else
                                    stbCmd.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strDaylight.Trim() + "')) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + strDaylight.Trim() + "')) ,108),8)");
                                // T_DT was selected as style-101 text, so the filter matches every
                                // AAFO0M0018 row of this reservation on that calendar date.
                                stbCmd.Append("  WHERE COMPANY_ID =@COMPANY_ID " + "AND R_NO =@RES_NO " + "AND  T_Dt='" + objDT.Rows[i]["T_DT"].ToString().Trim() + "' ");
                                fnSetResParams(cmdTran, crCompanyID, lResNo);
                                cmdTran.CommandText = stbCmd.ToString();
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();
                            }
                            strCheckResDate = strBDT;
                        }
                        else
                        {
                            // The amounts left on objTrf by the last computed row are written for
                            // this date without calling the tariff routine again.
                            stbCmd.Clear();
                            stbCmd.Append("  UPDATE AAFO0M0018 SET  REVENUE = " + objTrf.RevenueAmt + " , PKG_REV = " + objTrf.PackageAmt + " ,  EXT_REV = " + objTrf.ExtraRevAmt + " ,  ");
                            if (strDaylight.Trim() == "")
                                stbCmd.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                            else
                                stbCmd.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strDaylight.Trim() + "')) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + strDaylight.Trim() + "')) ,108),8)");
                            stbCmd.Append("  WHERE COMPANY_ID =@COMPANY_ID " + "AND R_NO =@RES_NO " + "AND  T_Dt='" + objDT.Rows[i]["T_DT"].ToString().Trim() + "' ");
                            fnSetResParams(cmdTran, crCompanyID, lResNo);
                            cmdTran.CommandText = stbCmd.ToString();
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }
                        // Row 0 always takes the compute branch, so FO_RESERVE receives the
                        // amounts computed for the first row returned, not a total over all rows.
                        if ((i == 0))
                        {
                            //'UPDATE REVENUE IN RESERVATION TABLE
                            stbCmd.Clear();
                            stbCmd.Append("  UPDATE FO_RESERVE SET  REVENUE = " + objTrf.RevenueAmt + " , PKG_REV = " + objTrf.PackageAmt + " ,  EXT_REV = " + objTrf.ExtraRevAmt + "  " + "WHERE COMPANY_ID =@COMPANY_ID " + "AND RESERVE_NO=@RES_NO ");
                            fnSetResParams(cmdTran, crCompanyID, lResNo);
                            cmdTran.CommandText = stbCmd.ToString();
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }
                    }
                }
                catch (Exception)
                {
                    // Statements already executed through cmdTran are not reversed here; whether
                    // they persist depends on the transaction the caller attached to the command.
                    functionReturnValue = "Failed";
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Clears before adding so each call leaves exactly these two parameters; null arguments
        /// are sent as DBNull.Value instead of being left unset. Some callers pass the company ID
        /// trimmed and others untrimmed.
        /// </summary>
        private static void fnSetResParams(System.Data.SqlClient.SqlCommand cmdTran, string strCompanyID, string lResNo)
        {
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@COMPANY_ID", (object)strCompanyID ?? DBNull.Value);
            cmdTran.Parameters.AddWithValue("@RES_NO", (object)lResNo ?? DBNull.Value);
        }

        private static bool IsDBool = false;

        /// <summary>
        /// Explicit values 0, 1 and 2 fix the integer each mode converts to and from.
        /// </summary>
        private enum opBookingMode
        {
            bmNew = 0,
            bmAmend = 1,
            bmCancel = 2
        }
    }
}
