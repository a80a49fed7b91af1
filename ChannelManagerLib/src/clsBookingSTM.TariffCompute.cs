/*
 * Recomputes the stored revenue of each night of one reservation inside the caller's SQL
 * transaction. fnResTrfCompute deletes the reservation's FC_ROOM_TRN_RS rows and loads its nightly
 * tariff rows from AAFO0M0018. It also works out a local time offset from the company's UTC and
 * daylight-saving tables. It then walks the nights, asking clsCreateTariff to price a night only
 * when its tariff columns differ from the previous night's, and writes revenue, package and extra
 * amounts plus a local update time to the nights. The amounts held after the first night also go
 * onto FO_RESERVE. All queries share one SqlCommand whose named parameters are refilled between
 * statements.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Http;
using System.Data.SqlClient;
using WinTariffPosting;



namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {
        private static bool IsDBool = false;
        /// <summary>
        /// Returns "" after a normal run, or "Failed" if any step inside the pricing loop throws;
        /// exceptions from the setup queries before the loop reach the caller. Nothing is rolled
        /// back here, so the DELETE and any updates already made stay in the caller's transaction
        /// for it to commit or undo.
        /// </summary>
        public string fnResTrfCompute(SqlCommand cmdTran, string lResNo)
        {
            string strSql;
            StringBuilder sb = new StringBuilder();
            string strTrfKey = "";

            // Tariff key of the last priced night; it starts empty so the first row is always
            // priced.
            string strPrevTrfKey = "";

            long lResNoVal;
            // Shares connection, transaction and timeout with cmdTran. SqlClient rejects a command
            // on a connection with a pending transaction unless its Transaction is set, and
            // sharing it lets reads see rows this method has already changed.
            SqlCommand cmdQry = new SqlCommand();
            cmdQry.Connection = cmdTran.Connection;
            cmdQry.Transaction = cmdTran.Transaction;
            cmdQry.CommandTimeout = cmdTran.CommandTimeout;
            // @COMPANY_ID_T carries the trimmed ID and @COMPANY_ID the raw one, or DBNull if it is
            // null. A lResNo that is not a whole number becomes DBNull, which matches no row, so
            // dt comes back empty and the method returns "".
            cmdQry.Parameters.AddWithValue("@COMPANY_ID_T", crCompanyID.Trim());
            cmdQry.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            cmdQry.Parameters.AddWithValue("@RES_NO", long.TryParse(lResNo, out lResNoVal) ? (object)lResNoVal : DBNull.Value);
            // Placeholders are added now so later steps only set .Value by name; each query text
            // uses just the ones it needs.
            cmdQry.Parameters.AddWithValue("@LOC_SEQ_NO", "");
            cmdQry.Parameters.AddWithValue("@UTC_TM", "");
            cmdQry.Parameters.AddWithValue("@DST_TM", "");
            cmdQry.Parameters.AddWithValue("@T_DT", "");

            strSql = "DELETE FROM FC_ROOM_TRN_RS WHERE COMPANY_ID=@COMPANY_ID_T AND REG_NO=@RES_NO";
            cmdQry.CommandText = strSql;
            cmdQry.ExecuteNonQuery();

            sb.Clear();
            // Style 101 renders T_DT as mm/dd/yyyy text; that same text is later bound to @T_DT to
            // find the night row again on update.
            sb.Append(" SELECT CONVERT(VARCHAR, T_DT,101) AS T_DT, R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,A_P,CHD1,");
            sb.Append(" CHD2,CHD3,C1_P,C2_P,C3_P,P_I FROM AAFO0M0018 WHERE COMPANY_ID =@COMPANY_ID_T AND R_NO=@RES_NO ");

            cmdQry.CommandText = sb.ToString();
            SqlDataReader ODR = cmdQry.ExecuteReader();
            DataTable dt = new DataTable();
            // Load drains the reader before the next command runs, since a connection serves one
            // open reader at a time unless multiple active result sets are enabled.
            dt.Load(ODR);

            string lsDSN = "";
            string[] tmpiDSN;

            string strLOC_SEQ_NO = "";
            string strUTC_TM = "";
            string strDST_TM = "";
            lsDSN = crConString;
            // Takes the second ';'-separated part of the connection string, then the second
            // '='-separated piece of it. A string with fewer parts throws IndexOutOfRangeException
            // before any pricing.
            tmpiDSN = lsDSN.Split(';');
            string isDB = tmpiDSN[1].Trim();
            tmpiDSN = isDB.Split('=');
            isDB = tmpiDSN[1].Trim();

            strDST_TM = "";
            // ISNULL makes a company with no location yield 0 rather than null; a missing company
            // row gives null, which Convert.ToString turns into "".
            strSql = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID_T";
            cmdQry.CommandText = strSql.ToString();
            strLOC_SEQ_NO = System.Convert.ToString(cmdQry.ExecuteScalar());

            cmdQry.Parameters["@LOC_SEQ_NO"].Value = strLOC_SEQ_NO.Trim();
            strSql = "SELECT UTC_TM FROM MST_UTC WHERE LOC_SEQ_NO=@LOC_SEQ_NO";
            cmdQry.CommandText = strSql.ToString();
            strUTC_TM = System.Convert.ToString(cmdQry.ExecuteScalar());

            // The daylight-saving ranges can only be tested once a base offset gives the current
            // local time.
            if (strUTC_TM.Trim() != "")
            {
                cmdQry.Parameters["@LOC_SEQ_NO"].Value = strLOC_SEQ_NO;
                cmdQry.Parameters["@UTC_TM"].Value = strUTC_TM.Trim();
                // Shifts the server's current time by the base offset and formats it as mm/dd/yyyy
                // hh:mi:ss. It then returns the offset of the MST_DST row whose FROM_DT to TO_DATE
                // range contains that time.
                strSql = "SELECT UTC_TM FROM MST_DST WHERE LOC_SEQ_NO=@LOC_SEQ_NO AND (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @UTC_TM)) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   @UTC_TM)) ,108),8) between FROM_DT and TO_DATE ";
                cmdQry.CommandText = strSql.ToString();
                strDST_TM = System.Convert.ToString(cmdQry.ExecuteScalar());
            }

            // The effective offset is the DST one when a range matched, otherwise the base one,
            // otherwise empty.
            if (strDST_TM.Trim() != "")
                strDST_TM = strDST_TM.Trim();
            else
                strDST_TM = strUTC_TM.Trim();
            cmdQry.Parameters["@DST_TM"].Value = strDST_TM.Trim();

            // With no night rows nothing is priced and the method returns "".
            if (dt != null && dt.Rows.Count > 0)
            {
                // The pricing object is given the caller's connection and command, plus company,
                // user and connection string.
                clsCreateTariff oTarRat = new clsCreateTariff();
                oTarRat.DB_TYPE = "1";
                oTarRat.COMPANY_ID = crCompanyID.Trim();
                oTarRat.USERID = CRSUserID.Trim();
                oTarRat.CONSTR = crConString;
                oTarRat.OBJSQLCON = cmdTran.Connection;
                oTarRat.OBJSQLCMD = cmdTran;

                try
                {
                    for (int h = 0; h < dt.Rows.Count; h++)
                    {
                        // Concatenates every tariff column except the date, trimmed and with no
                        // separator; nights with equal keys are priced alike. For three nights
                        // where only the third changes rate, rows 0 and 2 are priced and row 1
                        // reuses row 0's amounts. Only adjacent rows are compared, so the row
                        // order returned by the query matters.
                        strTrfKey = dt.Rows[h]["R_TY"].ToString().Trim()
                                + dt.Rows[h]["RM_TY"].ToString().Trim()
                                + dt.Rows[h]["T_PX"].ToString().Trim()
                                + dt.Rows[h]["C_ID"].ToString().Trim()
                                + dt.Rows[h]["A_DT"].ToString().Trim()
                                + dt.Rows[h]["D_DT"].ToString().Trim()
                                + dt.Rows[h]["T_TR"].ToString().Trim()
                                + dt.Rows[h]["T_TR2"].ToString().Trim()
                                + dt.Rows[h]["T_TR3"].ToString().Trim()
                                + dt.Rows[h]["T_TR4"].ToString().Trim()
                                + dt.Rows[h]["T_C1"].ToString().Trim()
                                + dt.Rows[h]["T_C2"].ToString().Trim()
                                + dt.Rows[h]["T_C3"].ToString().Trim()
                                + dt.Rows[h]["T_EA"].ToString().Trim()
                                + dt.Rows[h]["RT_T"].ToString().Trim()
                                + dt.Rows[h]["D_P"].ToString().Trim()
                                + dt.Rows[h]["D_A"].ToString().Trim()
                                + dt.Rows[h]["A_P"].ToString().Trim()
                                + dt.Rows[h]["CHD1"].ToString().Trim()
                                + dt.Rows[h]["CHD2"].ToString().Trim()
                                + dt.Rows[h]["CHD3"].ToString().Trim()
                                + dt.Rows[h]["C1_P"].ToString().Trim()
                                + dt.Rows[h]["C2_P"].ToString().Trim()
                                + dt.Rows[h]["C3_P"].ToString().Trim()
                                + dt.Rows[h]["P_I"].ToString().Trim()
                                ;

                        // Set before either branch so each UPDATE targets this night's row.
                        cmdQry.Parameters["@T_DT"].Value = dt.Rows[h]["T_DT"].ToString().Trim();

                        if (strTrfKey != strPrevTrfKey)
                        {

                            sb.Clear();
                            // Reads the reservation-level conversion rate, blocked room and K_IND.
                            // Rows[0] below throws if the reservation row is missing, which ends
                            // in "Failed".
                            sb.Append(" SELECT CONV_RATE,BLOCK_ROOM_NO AS ROOM_NO,K_IND FROM FO_RESERVE WHERE COMPANY_ID =@COMPANY_ID AND RESERVE_NO=@RES_NO ");

                            cmdQry.CommandText = sb.ToString();
                            SqlDataReader ODR_TA = cmdQry.ExecuteReader();
                            DataTable dt_TAR = new DataTable();
                            dt_TAR.Load(ODR_TA);

                            double dblC2_P = 0;
                            double dblC3_P = 0;
                            double dblC2_P_TMP = 0;
                            double dblC3_P_TMP = 0;

                            // Blank columns count as zero; text that does not parse throws
                            // FormatException, which is caught below as "Failed". Each amount is
                            // passed twice, as the value and as its _TMP copy.
                            double dblT_TR = dt.Rows[h]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["T_TR"].ToString().Trim());
                            double dblT_TR_TMP = dt.Rows[h]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["T_TR"].ToString().Trim());
                            double dblCONV_RATE = dt_TAR.Rows[0]["CONV_RATE"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt_TAR.Rows[0]["CONV_RATE"].ToString().Trim());
                            string strROOM_NO = dt_TAR.Rows[0]["ROOM_NO"].ToString().Trim();
                            double dblA_P = dt.Rows[h]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["A_P"].ToString().Trim());
                            double dblA_P_TMP = dt.Rows[h]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["A_P"].ToString().Trim());
                            string strT_DT = dt.Rows[h]["T_DT"].ToString().Trim();
                            int iCHD1 = dt.Rows[h]["CHD1"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt.Rows[h]["CHD1"].ToString().Trim());
                            int iCHD2 = dt.Rows[h]["CHD2"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt.Rows[h]["CHD2"].ToString().Trim());
                            int iCHD3 = dt.Rows[h]["CHD3"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt.Rows[h]["CHD3"].ToString().Trim());
                            double dblC1_P = dt.Rows[h]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["C1_P"].ToString().Trim());
                            double dblC1_P_TMP = dt.Rows[h]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["C1_P"].ToString().Trim());
                            dblC2_P = dt.Rows[h]["C2_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["C2_P"].ToString().Trim());
                            dblC3_P = dt.Rows[h]["C3_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[h]["C3_P"].ToString().Trim());
                            int iK_IND = dt_TAR.Rows[0]["K_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt_TAR.Rows[0]["K_IND"].ToString().Trim());
                            string strP_I = dt.Rows[h]["P_I"].ToString().Trim();
                            string strT_DT1 = dt.Rows[h]["T_DT"].ToString().Trim();



                            dblC2_P_TMP = dblC2_P;
                            dblC3_P_TMP = dblC3_P;
                            // The night date is passed as both date arguments. On true, the
                            // amounts then on RevenueAmt, PackageAmt and ExtraRevAmt are written
                            // to this night; on false the night row keeps its earlier values.
                            if (oTarRat.fnResTarCmp(Convert.ToInt64(lResNo), dblT_TR, dblT_TR_TMP, dblCONV_RATE, strROOM_NO, dblA_P, dblA_P_TMP, strP_I, dblC1_P, dblC1_P_TMP, iCHD1, dblC2_P, dblC2_P_TMP, iCHD2, dblC3_P, dblC3_P_TMP, iCHD3, iK_IND, 0, strT_DT1, strT_DT1, true, "1", false))
                            {
                                sb.Clear();
                                sb.Append("  UPDATE AAFO0M0018 SET  " +
                                        "REVENUE = " + oTarRat.RevenueAmt + " , " +
                                        "PKG_REV = " + oTarRat.PackageAmt + " , " +
                                        " EXT_REV = " + oTarRat.ExtraRevAmt + " , " +
                                         " ");
                                // Without an offset the server clock is used. With one, the
                                // shifted time is written, and VARCHAR(5) keeps only hh:mi of its
                                // time part.
                                if (strDST_TM.Trim() == "")
                                    sb.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                                else
                                    sb.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @DST_TM)) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @DST_TM)) ,108),8)");

                                sb.Append("  WHERE COMPANY_ID =@COMPANY_ID AND R_NO =@RES_NO AND  T_Dt=@T_DT ");
                                cmdQry.CommandText = sb.ToString();
                                cmdQry.ExecuteNonQuery();

                            }
                            // Recorded even when pricing returned false, so following nights with
                            // the same key still write whatever amounts oTarRat holds.
                            strPrevTrfKey = strTrfKey;
                        }
                        else
                        {

                            // This night has the same key as the one before, so there is no new
                            // pricing; the amounts from the last fnResTarCmp call are written to
                            // it.
                            sb.Clear();
                            sb.Append("  UPDATE AAFO0M0018 SET  " +
                                    "REVENUE = " + oTarRat.RevenueAmt + " , " +
                                    "PKG_REV = " + oTarRat.PackageAmt + " , " +
                                    " EXT_REV = " + oTarRat.ExtraRevAmt + " , " +
                                     " ");
                            if (strDST_TM.Trim() == "")
                                sb.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                            else
                                sb.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @DST_TM)) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @DST_TM)) ,108),8)");

                            sb.Append("  WHERE COMPANY_ID =@COMPANY_ID AND R_NO =@RES_NO AND  T_Dt=@T_DT ");
                            cmdQry.CommandText = sb.ToString();
                            cmdQry.ExecuteNonQuery();
                        }

                        // FO_RESERVE gets the amounts present after the first night, once per run.
                        if (h == 0)
                        {
                            sb.Clear();
                            sb.Append("  UPDATE FO_RESERVE SET  " +
                                    "REVENUE = " + oTarRat.RevenueAmt + " , " +
                                    "PKG_REV = " + oTarRat.PackageAmt + " , " +
                                    " EXT_REV = " + oTarRat.ExtraRevAmt +
                                    "  WHERE COMPANY_ID =@COMPANY_ID AND RESERVE_NO=@RES_NO ");
                            cmdQry.CommandText = sb.ToString();
                            cmdQry.ExecuteNonQuery();
                        }


                    }
                }
                catch (System.Exception)
                {
                    // The exception detail is dropped; callers see only this string.
                    return "Failed";

                }

            }

            return "";
        }
        /// <summary>
        /// Explicit values fix new, amend and cancel at 0, 1 and 2.
        /// </summary>
        private enum opBookingMode
        {
            bmNew = 0,
            bmAmend = 1,
            bmCancel = 2
        }



    }
}
