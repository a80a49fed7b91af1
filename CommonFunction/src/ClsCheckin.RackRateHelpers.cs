/*
 * Looks up a room's rack-rate tariff for a room type, rate type and currency and picks the price
 * tier that fits the guest count. It also holds the helpers a check-in uses: a pay-master room
 * test, folio number allocation, a bar-posting reset, a declared-tariff lookup, the server's
 * current date and time, and a per-user error log. Most database helpers share the scmd command
 * field. Each one sets CommandText, clears and refills Parameters, loads the reader into a
 * DataTable and clears Parameters again, so calls must run one at a time on a command whose
 * connection is already open. The date and time helpers open their own DBCon on cmnConString
 * instead. The D21_ind field widens the tariff choice from four to six occupancy tiers.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json.Linq;
using System.Xml;
using Newtonsoft.Json;
using System.IO;
using System.Xml.Serialization;
using ChannelManagerLib.DAL;
using DBCon = ChannelManagerLib.DAL.DBCon;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        /// <summary>
        /// Static, so one lock is shared by every instance in the process and serializes writes to
        /// the per-user log files.
        /// </summary>
        private static readonly object logFileLock = new object();
        #region FINIT2K1 CheckIn

        /// <summary>
        /// Returns the tariff chosen for pax, writes it to taxTariff and the tier used (1 to 6) to
        /// New_Tariff_Count, and copies B_IND into bInd. It returns 0 and leaves these outputs
        /// untouched when no tariff row matches.
        /// </summary>
        private double fnGetDefaultRackRateTrf(string vRoomTyId, int pax, ref double taxTariff, ref int New_Tariff_Count, string currencyId, string vRateTyId, string cArrDt, ref int bInd, string upgRmTyId, int d2Ind, string rateCat, string cFrmDt, string cToDt, int eInd)
        {
            double R1Tariff, R2Tariff, R3Tariff, R4Tariff, R5Tariff, R6Tariff;
            R1Tariff = R2Tariff = R3Tariff = R4Tariff = R5Tariff = R6Tariff = 0;
            // A blank rate type is looked up as "R".
            if (vRateTyId.Trim() == "")
                vRateTyId = "R";

            if (upgRmTyId.Trim() != "")
                upgRmTyId = vRoomTyId;

            string strSql = string.Empty;
            string[] chkInDate;
            string chkIn;
            // The date-ranged table is queried only when d2Ind is 1 and rateCat is "V". The method
            // returns 0 only when both dates are blank; if only one is blank it still runs the
            // query.
            if (d2Ind == 1 && rateCat.Trim() == "V")
            {
                if (cFrmDt.Trim() == "" && cToDt.Trim() == "")
                    return 0;

                // The row must start exactly on the from date and cover the to date up to E_DT,
                // with AP_IND 1. An empty RM_TY matches any room type.
                strSql = "SELECT RT_TY AS RATE_TY_ID, RT_1 AS TARIFF_SINGLE, RT_2 AS TARIFF_DOUBLE,RT_3 AS TARIFF_TRIPLE,TAR_QUIN,TAR_HEX " +
                        ",RT_4 AS TARIFF_QUADRUPLE,EA_6 AS EXTRA_ADULT, EC_7 AS EXTRA_CHILD, PL_ID AS PLAN_ID,PA_AM AS PLAN_AMT, " +
                        "PC_AM AS TARIFF_FIVE, PK_IND AS B_IND, E_IND FROM AAFO0M0006 WHERE UPPER(COMPANY_ID) = @COMPANY_ID" +
                        " AND RT_TY = @RT_TY AND (UPPER(RM_TY) = @RM_TY OR RM_TY='')" +
                        " AND UPPER(CR_ID) = @CR_ID AND ( @FRM_DT  >= RT_DT"
                        + " AND @TO_DT <= E_DT ) AND RT_DT = @FRM_DT AND AP_IND =1";
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@COMPANY_ID", compId.Trim());
                scmd.Parameters.AddWithValue("@RT_TY", vRateTyId);
                scmd.Parameters.AddWithValue("@RM_TY", vRoomTyId.Trim().ToUpper());
                scmd.Parameters.AddWithValue("@CR_ID", currencyId.Trim().ToUpper());
                // Surrounding single quotes are stripped, so a date already quoted for SQL text
                // binds as a bare value.
                scmd.Parameters.AddWithValue("@FRM_DT", cFrmDt.Trim().Trim('\''));
                scmd.Parameters.AddWithValue("@TO_DT", cToDt.Trim().Trim('\''));
            }
            else
            {
                // The caller's cArrDt is discarded here and replaced by the server's today in
                // mm/dd/yyyy form (style 101).
                cArrDt = GetCurDtOnly("M");
                chkInDate = cArrDt.Split('/');
                // Reorders mm/dd/yyyy into yymmdd: the last two digits of the year, then month,
                // then day. That string is bound as @CHK_IN and compared against FROM_DT and
                // TO_DT.
                chkIn = chkInDate[2].Substring(2, 2) + chkInDate[0] + chkInDate[1];

                #region
                strSql = "SELECT TAR_SINGLE AS TARIFF_SINGLE, TAR_DOUBLE AS TARIFF_DOUBLE,TAR_TRIPLE AS TARIFF_TRIPLE,TAR_QUIN,TAR_HEX" +
                        ",  TAR_QUADR AS TARIFF_QUADRUPLE,EXTRA_ADULT, EXTRA_CHILD, B_IND, E_IND FROM FO_ROOM_TYPE_TARIFF WHERE " +
                        " COMPANY_ID = @COMPANY_ID AND (ROOM_TY_ID = @ROOM_TY_ID OR ROOM_TY_ID = ' ') " +
                        "AND RATE_TY_ID = @RATE_TY_ID AND CURRENCY_ID = @CURRENCY_ID" +
                        " AND @CHK_IN >= FROM_DT AND @CHK_IN <= TO_DT";
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@COMPANY_ID", compId.Trim());
                scmd.Parameters.AddWithValue("@ROOM_TY_ID", vRoomTyId.Trim());
                scmd.Parameters.AddWithValue("@RATE_TY_ID", vRateTyId);
                scmd.Parameters.AddWithValue("@CURRENCY_ID", currencyId.Trim());
                scmd.Parameters.AddWithValue("@CHK_IN", chkIn);
                #endregion
            }

            // Only the first row is read. The query has no ORDER BY, so when a specific row and a
            // wildcard row both match, nothing fixes which one comes first.
            System.Data.DataTable dt = new System.Data.DataTable();
            scmd.CommandText = strSql;
            SqlDataReader sdr = scmd.ExecuteReader();
            dt.Load(sdr);
            sdr.Close();
            sdr.Dispose();
            sdr = null;
            // Clearing here lets the next user of the shared scmd start without leftover
            // parameters.
            scmd.Parameters.Clear();

            if (dt.Rows.Count != 0)
            {
                // A blank or NULL column (DBNull gives "" from ToString) leaves its tier at 0. The
                // fallback chains below treat 0 as no rate for that tier.
                if (dt.Rows[0]["TARIFF_SINGLE"].ToString().Trim() != "")
                    R1Tariff = Convert.ToDouble(dt.Rows[0]["TARIFF_SINGLE"].ToString().Trim());

                if (dt.Rows[0]["TARIFF_DOUBLE"].ToString().Trim() != "")
                    R2Tariff = Convert.ToDouble(dt.Rows[0]["TARIFF_DOUBLE"].ToString().Trim());

                if (dt.Rows[0]["TARIFF_TRIPLE"].ToString().Trim() != "")
                    R3Tariff = Convert.ToDouble(dt.Rows[0]["TARIFF_TRIPLE"].ToString().Trim());

                if (dt.Rows[0]["TARIFF_QUADRUPLE"].ToString().Trim() != "")
                    R4Tariff = Convert.ToDouble(dt.Rows[0]["TARIFF_QUADRUPLE"].ToString().Trim());

                if(dt.Rows[0]["B_IND"].ToString().Trim() != "")
                    bInd = Convert.ToInt32(dt.Rows[0]["B_IND"].ToString().Trim());

                if (dt.Rows[0]["E_IND"].ToString().Trim() != "")
                    eInd = Convert.ToInt32(dt.Rows[0]["E_IND"].ToString().Trim());

                // This reads the D21_ind field, not the d2Ind parameter. The five- and six-person
                // tiers are loaded only when it is 1; otherwise they stay 0.
                if (D21_ind == 1)
                {
                    if (dt.Rows[0]["TAR_QUIN"].ToString().Trim() != "")
                        R5Tariff = Convert.ToDouble(dt.Rows[0]["TAR_QUIN"].ToString().Trim());

                    if (dt.Rows[0]["TAR_HEX"].ToString().Trim() != "")
                        R6Tariff = Convert.ToDouble(dt.Rows[0]["TAR_HEX"].ToString().Trim());

                }
            }
            else
            {
                return 0;
            }

            // Each case tries the exact tier first, then larger tiers upward, then smaller tiers
            // downward, and takes the first non-zero one. For example, with pax 2, R2 = 0, R3 = 0,
            // R4 = 1500 and R1 = 1000, the result is 1500 with New_Tariff_Count 4.
            switch (pax)
            {
                // One guest tries single, then double, triple and quadruple.
                case 1:
                    if (R1Tariff != 0)
                    {
                        taxTariff = R1Tariff;
                        New_Tariff_Count = 1;
                    }
                    else if (R2Tariff != 0)
                    {
                        taxTariff = R2Tariff;
                        New_Tariff_Count = 2;
                    }
                    else if (R3Tariff != 0)
                    {
                        taxTariff = R3Tariff;
                        New_Tariff_Count = 3;
                    }
                    else if (R4Tariff != 0)
                    {
                        taxTariff = R4Tariff;
                        New_Tariff_Count = 4;
                    }
                    break;
                case 2:
                    if (R2Tariff != 0)
                    {
                        taxTariff = R2Tariff;
                        New_Tariff_Count = 2;
                    }
                    else if (R3Tariff != 0)
                    {
                        taxTariff = R3Tariff;
                        New_Tariff_Count = 3;
                    }
                    else if (R4Tariff != 0)
                    {
                        taxTariff = R4Tariff;
                        New_Tariff_Count = 4;
                    }
                    else if (R1Tariff != 0)
                    {
                        taxTariff = R1Tariff;
                        New_Tariff_Count = 1;
                    }
                    break;
                // Three guests try triple, then quadruple, then double, then single.
                case 3:
                    if (R3Tariff != 0)
                    {
                        taxTariff = R3Tariff;
                        New_Tariff_Count = 3;
                    }
                    else if (R4Tariff != 0)
                    {
                        taxTariff = R4Tariff;
                        New_Tariff_Count = 4;
                    }
                    else if (R2Tariff != 0)
                    {
                        taxTariff = R2Tariff;
                        New_Tariff_Count = 2;
                    }
                    else if (R1Tariff != 0)
                    {
                        taxTariff = R1Tariff;
                        New_Tariff_Count = 1;
                    }
                    break;
                default:
                    // && binds tighter than ||. So this branch covers pax of 4 or more when
                    // D21_ind is 0, and exactly 4 when it is 1. A pax of 0 or less matches no
                    // branch.
                    if (pax >= 4 && D21_ind == 0 || pax == 4 && D21_ind == 1)
                    {
                        if (R4Tariff != 0)
                        {
                            taxTariff = R4Tariff;
                            New_Tariff_Count = 4;
                        }
                        else if (R3Tariff != 0)
                        {
                            taxTariff = R3Tariff;
                            New_Tariff_Count = 3;
                        }
                        else if (R2Tariff != 0)
                        {
                            taxTariff = R2Tariff;
                            New_Tariff_Count = 2;
                        }
                        else if (R1Tariff != 0)
                        {
                            taxTariff = R1Tariff;
                            New_Tariff_Count = 1;
                        }
                    }
                    else if (pax == 5 && D21_ind == 1)
                    {
                        if (R5Tariff != 0)
                        {
                            taxTariff = R5Tariff;
                            New_Tariff_Count = 5;
                        }
                        else if (R4Tariff != 0)
                        {
                            taxTariff = R4Tariff;
                            New_Tariff_Count = 4;
                        }
                        else if (R3Tariff != 0)
                        {
                            taxTariff = R3Tariff;
                            New_Tariff_Count = 3;
                        }
                        else if (R2Tariff != 0)
                        {
                            taxTariff = R2Tariff;
                            New_Tariff_Count = 2;
                        }
                        else if (R1Tariff != 0)
                        {
                            taxTariff = R1Tariff;
                            New_Tariff_Count = 1;
                        }
                    }
                    else if (pax >= 6 && D21_ind == 1)
                    {
                        if (R6Tariff != 0)
                        {
                            taxTariff = R6Tariff;
                            New_Tariff_Count = 6;
                        }
                        else if (R5Tariff != 0)
                        {
                            taxTariff = R5Tariff;
                            New_Tariff_Count = 5;
                        }
                        else if (R4Tariff != 0)
                        {
                            taxTariff = R4Tariff;
                            New_Tariff_Count = 4;
                        }
                        else if (R3Tariff != 0)
                        {
                            taxTariff = R3Tariff;
                            New_Tariff_Count = 3;
                        }
                        else if (R2Tariff != 0)
                        {
                            taxTariff = R2Tariff;
                            New_Tariff_Count = 2;
                        }
                        else if (R1Tariff != 0)
                        {
                            taxTariff = R1Tariff;
                            New_Tariff_Count = 1;
                        }
                    }
                    break;
            }
            // When pax matched no branch or every candidate tier was 0, this returns whatever
            // taxTariff held on entry, and New_Tariff_Count is unchanged.
            return taxTariff;
        }

        private bool fnIsItPayMst(string pRoomNo)
        {
            #region
            //Act-   To get Pay master details

            //Input-  PayMst = Pay master pRoomNo
            //Returns - TRUE or FALSE
            #endregion
            bool isItPayMst = false;
            // A room counts as a pay master when its FO_ROOM row for the current compId has
            // category 'P'. pRoomNo is bound as given, without trimming.
            string strChkPayMst = "Select Room_No from FO_ROOM Where Company_Id = @COMPANY_ID " +
                                " and Room_Cat_Id = 'P' and Room_No=@ROOM_NO";
            System.Data.DataTable dtChkPayMst = new System.Data.DataTable();
            SqlDataReader sdrChk = null;
            scmd.CommandText = strChkPayMst;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@COMPANY_ID", compId.Trim());
            scmd.Parameters.AddWithValue("@ROOM_NO", pRoomNo);
            sdrChk = scmd.ExecuteReader();
            dtChkPayMst.Load(sdrChk);
            sdrChk.Close();
            sdrChk.Dispose();
            sdrChk = null;
            scmd.Parameters.Clear();
            if (dtChkPayMst != null && dtChkPayMst.Rows.Count > 0)
            {
                isItPayMst = true;
            }
            return isItPayMst;
        }

        /// <summary>
        /// "D" yields dd/mm/yyyy (style 103) and any other value yields mm/dd/yyyy (style 101). A
        /// non-blank glbalTm shifts the server's clock by that offset before formatting.
        /// </summary>
        public string GetCurDtOnly(string Fmt)
        {
            DBCon obj = new DBCon(cmnConString);
            string strCurDt = "";
            if (Fmt == "D")
            {
                // With no offset set, the server's local GETDATE() is used unchanged.
                if (glbalTm.Trim() == "")
                    strCurDt = "SELECT CONVERT(VARCHAR,GETDATE(),103) AS CURDT";
                else
                    strCurDt = "SELECT CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "'),103) AS CURDT";
            }
            else
            {
                if (glbalTm.Trim() == "")
                    strCurDt = "SELECT CONVERT(VARCHAR,GETDATE(),101) AS CURDT";
                else
                    strCurDt = "SELECT CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "'),101) AS CURDT";
            }
            // Runs on a separate DBCon built from cmnConString, so it does not disturb the shared
            // scmd parameters or text.
            string strCurdtFmt = obj.Getstringvalue(strCurDt);
            return strCurdtFmt.Trim();
        }

        /// <summary>
        /// Resets the bar posting for a registration. It removes existing 'B' rows, inserts one
        /// fresh row with S_NO 5, and sets Post_Bar_Id to 1 on the check-in. compId here is the
        /// parameter, which hides the class field of the same name. A regNo of "0" returns false
        /// with no database work; otherwise the method returns true.
        /// </summary>
        private bool PrcUpdateBarPost(string compId, string regNo, string userId)
        {
            if (regNo == "0")
            {
                return false;
            }
            bool isPostFSPresent = false;
            SqlDataReader sdrChk = null;
            System.Data.DataTable dtPostChk = new System.Data.DataTable();
            string strPostChk;
            strPostChk = " SELECT COUNT(*) FROM AAFO0M0178 WHERE COMPANY_ID=@COMPANY_ID" +
                        " AND R_NO=@R_NO AND (TRN = 'B')";

            scmd.Connection = sqlconn;
            scmd.CommandText = strPostChk;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@COMPANY_ID", compId.Trim());
            scmd.Parameters.AddWithValue("@R_NO", regNo);
            sdrChk = scmd.ExecuteReader();
            dtPostChk.Load(sdrChk);
            sdrChk.Close();
            sdrChk.Dispose();
            sdrChk = null;
            if (dtPostChk.Rows.Count != 0)
            {
                if (Convert.ToInt32(dtPostChk.Rows[0][0].ToString().Trim() == "" ? "0" : dtPostChk.Rows[0][0].ToString().Trim()) > 0)
                    isPostFSPresent = true;
            }

            // The delete runs with the @COMPANY_ID and @R_NO parameters still attached from the
            // count query; they are cleared only afterwards.
            strPostChk = " Delete from AAFO0M0178 WHERE COMPANY_ID=@COMPANY_ID" +
                        " AND R_NO=@R_NO AND (TRN = 'B')";
            scmd.CommandText = strPostChk;
            scmd.ExecuteNonQuery();
            scmd.Parameters.Clear();

            // Delete-then-insert leaves exactly one 'B' row for this registration, whatever was
            // there before. C_Dt and U_Dt take separate GetCurDt calls.
            Hashtable htPostBar = new Hashtable();
            htPostBar.Add("COMPANY_ID", compId);
            htPostBar.Add("R_NO", regNo);
            htPostBar.Add("S_NO", 5);
            htPostBar.Add("TRN", "B");
            htPostBar.Add("C_By", userId);
            htPostBar.Add("C_Dt", GetCurDt());
            htPostBar.Add("U_By", userId);
            htPostBar.Add("U_Dt", GetCurDt());
            // The insert text comes from wInsertQry built on the hashtable and runs with no bound
            // parameters, since Parameters was just cleared.
            string strInsPayPost = wsInit.cDbUntility.wInsertQry("AAFO0M0178", htPostBar);

            scmd.Connection = sqlconn;
            scmd.CommandText = strInsPayPost;
            int objInsPayPost = scmd.ExecuteNonQuery();
            strPostChk = " Update FO_CHECKIN Set Post_Bar_Id = 1 WHERE COMPANY_ID=@COMPANY_ID" +
                         " AND R_NO=@R_NO";

            scmd.Connection = sqlconn;
            scmd.CommandText = strPostChk;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@COMPANY_ID", compId.Trim());
            scmd.Parameters.AddWithValue("@R_NO", regNo);
            objInsPayPost = scmd.ExecuteNonQuery();
            scmd.Parameters.Clear();

            return true;
        }

        /// <summary>
        /// Hands out the next folio number from a per-company counter row and stores it back. A
        /// stored F_N of 41 returns 42. With no counter row, it inserts one holding 1 and returns
        /// 1. UserID is only written as C_By on that insert.
        /// </summary>
        private long fnGetMaxFolioNo(string UserID)
        {
            SqlDataReader sdr = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            string strSql = "";
            long maxFno = 0;

            strSql = "Select * from  AAFO0M0034 where Company_Id=@COMPANY_ID";
            scmd.CommandText = strSql;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@COMPANY_ID", compId);
            sdr = scmd.ExecuteReader();
            dt.Load(sdr);
            sdr.Close();
            sdr.Dispose();
            sdr = null;
            scmd.Parameters.Clear();

            if (dt != null && dt.Rows.Count > 0)
            {
                // F_N must hold a number; a blank value makes Convert.ToInt64 throw a
                // FormatException.
                maxFno = Convert.ToInt64(dt.Rows[0]["F_N"].ToString().Trim());
                maxFno = maxFno + 1;
                strSql = "Update AAFO0M0034 set F_N = @F_N where company_id = @COMPANY_ID";
                scmd.Connection = sqlconn;
                scmd.CommandText = strSql;
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@F_N", maxFno);
                scmd.Parameters.AddWithValue("@COMPANY_ID", compId);
                int iFN = scmd.ExecuteNonQuery();
                scmd.Parameters.Clear();
            }
            else
            {
                maxFno = 1;
                Hashtable htFolioNo = new Hashtable();
                htFolioNo.Add("Company_Id", compId);
                htFolioNo.Add("F_N", maxFno);
                htFolioNo.Add("C_By", UserID);
                htFolioNo.Add("C_Dt", GetCurDt());
                string strFolioNo = wsInit.cDbUntility.wInsertQry("AAFO0M0034", htFolioNo);

                scmd.Connection = sqlconn;
                scmd.CommandText = strFolioNo;
                int iFN = scmd.ExecuteNonQuery();
                htFolioNo.Clear();
            }
            return maxFno;
        }

        /// <summary>
        /// Finds the declared-tariff type (DD_TY_ID) for a room type, rate type and currency on the
        /// arrival key, then prices it through fnDeclareTariff. It returns 0 when no type is found.
        /// </summary>
        private double fnSetDecalreTariffForPxWs(string vRoomTyId, string vRateTyId, string vCurrencyId, string vArrDt)
        {
            string strRetDD_TY_ID = "";
            SqlDataReader sdr = null;
            string chkIn = "";
            string strSql = "";
            double taxTariff = 0;
            string cFrmDt = "";
            string cArrDt = "";
            int d2Ind = 0;
            string rateCat = "";

            // ISNULL turns a NULL D2_IND into 0. With no FO_CONT row, d2Ind stays 0.
            strSql = "select ISNULL(D2_IND,0) AS D2_IND from FO_CONT Where Company_Id = @COMPANY_ID";
            System.Data.DataTable dtCtrl21 = new System.Data.DataTable();
            scmd.CommandText = strSql;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@COMPANY_ID", compId);
            sdr = scmd.ExecuteReader();
            dtCtrl21.Load(sdr);
            sdr.Close();
            sdr.Dispose();
            sdr = null;
            scmd.Parameters.Clear();
            if (dtCtrl21 != null && dtCtrl21.Rows.Count > 0)
            {
                d2Ind = Convert.ToInt32(dtCtrl21.Rows[0]["D2_IND"].ToString().Trim());
            }

            // The business current date comes from FO_CONTROL in mm/dd/yyyy form. With no row,
            // cArrDt stays "".
            strSql = "SELECT CONVERT(VARCHAR,CUR_DT,101) AS CURDT FROM FO_CONTROL WHERE COMPANY_ID = @COMPANY_ID";
            System.Data.DataTable dtCurDT = new System.Data.DataTable();
            scmd.CommandText = strSql;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@COMPANY_ID", compId);
            sdr = scmd.ExecuteReader();
            dtCurDT.Load(sdr);
            sdr.Close();
            sdr.Dispose();
            sdr = null;
            scmd.Parameters.Clear();
            if (dtCurDT != null && dtCurDT.Rows.Count > 0)
            {
                cArrDt = dtCurDT.Rows[0]["CURDT"].ToString().Trim();
            }

            // Joins the first two slash-separated parts, so "a/b/c" gives "ab". An empty vArrDt
            // leaves chkIn as "". A non-empty value with no slash throws IndexOutOfRangeException.
            if (vArrDt != "")
            {
                string[] chkInDate = vArrDt.Split('/');
                chkIn = chkInDate[0].Trim() + chkInDate[1].Trim();
            }

            if (d2Ind == 1 && rateCat == "V")
            {
                strSql = "Select TAX_RK_RT as DD_TY_ID FROM AAFO0M0005 Where Company_Id  = @COMPANY_ID "
                        + "And Rm_Ty = @RM_TY And "
                        + "Rt_Ty = @RT_TY And Cr_Id = @CR_ID And "
                        + "Sno = (Select Distinct Sno from AAFO0M0006 Where Company_Id  = @COMPANY_ID "
                        + "And Rm_Ty = @RM_TY And Rt_Ty = @RT_TY And "
                        + "  Cr_Id = @CR_ID And  RT_DT = @RT_DT And Ap_Ind = 1 )";
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@COMPANY_ID", compId);
                scmd.Parameters.AddWithValue("@RM_TY", vRoomTyId);
                scmd.Parameters.AddWithValue("@RT_TY", vRateTyId);
                scmd.Parameters.AddWithValue("@CR_ID", vCurrencyId);
                scmd.Parameters.AddWithValue("@RT_DT", cArrDt);
            }
            else
            {
                // Uses the same inclusive FROM_DT to TO_DT window test as the rack-rate lookup,
                // keyed on the chkIn string built above.
                strSql = "Select DD_TY_ID FROM FO_ROOM_TYPE_TARIFF Where Company_Id  = @COMPANY_ID And"
                        + "     Room_Ty_Id  = @ROOM_TY_ID And "
                        + "Rate_Ty_Id  = @RATE_TY_ID And Currency_Id = @CURRENCY_ID And @CHK_IN >= FROM_DT And "
                        + "@CHK_IN <= TO_DT";
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@COMPANY_ID", compId);
                scmd.Parameters.AddWithValue("@ROOM_TY_ID", vRoomTyId);
                scmd.Parameters.AddWithValue("@RATE_TY_ID", vRateTyId);
                scmd.Parameters.AddWithValue("@CURRENCY_ID", vCurrencyId);
                scmd.Parameters.AddWithValue("@CHK_IN", chkIn);
            }

            System.Data.DataTable dtTrfDD = new System.Data.DataTable();
            scmd.CommandText = strSql;
            sdr = scmd.ExecuteReader();
            dtTrfDD.Load(sdr);
            sdr.Close();
            sdr.Dispose();
            sdr = null;
            scmd.Parameters.Clear();
            if (dtTrfDD != null && dtTrfDD.Rows.Count > 0)
            {
                // Only the first matching row's type is used. A blank type skips the tariff call
                // and the method returns 0.
                strRetDD_TY_ID = dtTrfDD.Rows[0]["DD_TY_ID"].ToString().Trim();
            }
            if (strRetDD_TY_ID != "")
            {
                // cArrDt is passed both as the arrival argument and as the last argument, cFrmDt
                // is "", and "1" is passed as a literal.
                taxTariff = fnDeclareTariff(vRoomTyId, strRetDD_TY_ID, vCurrencyId, cArrDt, "1", d2Ind, cFrmDt, cArrDt);
            }

            return taxTariff;
        }

        /// <summary>
        /// Returns the server time as hh:mi. Style 108 gives hh:mi:ss, and SQL Server's SUBSTRING
        /// with start 0 and length 6 returns only the first five characters. Unlike GetCurDtOnly,
        /// the result is not trimmed.
        /// </summary>
        public string GetCurTm()
        {
            string strCurDt = "";
            DBCon obj = new DBCon(cmnConString);
            if (glbalTm.Trim() == "")
                strCurDt = "SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),108),0,6) AS CURTM";
            else
                strCurDt = "SELECT SUBSTRING(CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "'),108),0,6) AS CURTM";
            return obj.Getstringvalue(strCurDt);
        }
        #endregion FINIT2K1 CheckIn

        /// <summary>
        /// Appends a message to a per-user text file, named from UserId plus GstChkin.txt, in a
        /// GstCardLog folder under the application base directory.
        /// </summary>
        public void LogFileErr(string Logerrors)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + @"GstCardLog\";
            string filepath = AppDomain.CurrentDomain.BaseDirectory + @"GstCardLog\" + UserId + "GstChkin.txt";
            try
            {
                // The folder check sits outside the lock; Directory.CreateDirectory does nothing
                // when the folder already exists.
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                // The check-then-create or append runs under the static lock, so concurrent
                // callers in this process cannot both create the file. Other processes are not
                // covered by this lock.
                lock (logFileLock)
                {
                    if (!File.Exists(filepath))
                    {
                        using (StreamWriter sw = File.CreateText(filepath))
                        {
                            // The first entry is headed by the new file's own last-write time and
                            // its path, and carries no "Date :" prefix.
                            sw.WriteLine(File.GetLastWriteTime(filepath) + System.Environment.NewLine + filepath + System.Environment.NewLine + Logerrors + System.Environment.NewLine);
                        }
                    }
                    else
                    {
                        // Later entries are stamped with the machine's local DateTime.Now, not the
                        // glbalTm-adjusted server time.
                        File.AppendAllText(filepath, "Date :" + DateTime.Now + System.Environment.NewLine + Logerrors + System.Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message holds the original
                // message and stack trace. The original exception type and the inner exception are
                // not kept.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        private XmlDocument Sxdoc = new XmlDocument();
        private XmlElement SxFoGst = null;
        private XmlElement Sxhead = null;
        private XmlElement Sxelem = null;
        private XmlElement eWinHms = null;
        /// <summary>
        /// Several methods assign this to scmd.Connection before running statements. ExecuteReader
        /// and ExecuteNonQuery need it to be open.
        /// </summary>
        private SqlConnection sqlconn = null;
        /// <summary>
        /// The one command shared by all the database helpers above. Its Parameters collection is
        /// cleared before and after each use.
        /// </summary>
        private SqlCommand scmd = null;
        private SqlDataAdapter sda = null;
        private SqlTransaction sqlTrans = null;
        /// <summary>
        /// When set to 1, fnGetDefaultRackRateTrf reads the five- and six-person tiers and chooses
        /// among six tiers instead of four.
        /// </summary>
        private int D21_ind = 0;
        private Hashtable HtCHKIn = new Hashtable();
        private Common objCmn = new Common();

    }
}
