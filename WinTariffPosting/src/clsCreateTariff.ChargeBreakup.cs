/*
 * Rebuilds the stored charge and tax breakup for one reservation number, using one of two sets of
 * tables chosen by vResTy. ComputeChargeBreakup opens a SQL Server connection and reads the tariff
 * rows. It clears FC_ROOM_TRN_RS or FC_ROOM_TRN_RS1, then hands each tariff row whose key changed
 * to fnResTarCmp on a second clsCreateTariff that shares the same open connection and command.
 * After every tariff row it calls fnCreateResChrgTaxComp, which deletes the reservation's
 * AAFC0M0543 rows and re-inserts them from grouped FC_ROOM_TRN_RS sums, tagging each with a REV_GR
 * of 1, 2 or 3 by transaction type. ComputeChargeBreakup owns the connection and disposes it in
 * its finally block.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace WinTariffPosting
{
    public partial class clsCreateTariff
    {
        /// <summary>
        /// Used for every query and write in fnCreateResChrgTaxComp; each call passes along the
        /// caller's Db_Type and its connection and command objects.
        /// </summary>
        clsConn objConn = new clsConn();

        /// <summary>
        /// Groups FC_ROOM_TRN_RS for the reservation by revenue, transaction type, bill reference
        /// and T_Id, and deletes the reservation's AAFC0M0543 rows. It then inserts one row per
        /// group in four passes: 'R' groups in blocks, then 'P', 'N' and 'G' groups.
        /// </summary>
        bool fnCreateResChrgTaxComp(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Company_Id, long Reserve_No, bool bCreateForReservation = false, int bCheckIn = 0)
        {
            string strOffSet = fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());
            // Doubles single quotes so the id can sit inside the quoted literals of the SQL
            // strings built below; the offset lookup above receives the trimmed value before this
            // escaping.
            Company_Id = Company_Id.Replace("'", "''");
            string strSysDate = "";

            if (strOffSet == "")
                strSysDate = "CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)";
            else
                strSysDate = "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffSet.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + strOffSet.Trim() + "')) ,108),8)";



            string strSql = "";
            strSql = "Select Sum(IsNull(Reserve_Rooms,0)) FROM FO_RESERVE Where Company_Id='" + Company_Id + "' AND RESERVE_NO=" + Reserve_No + "";
            string strRooms = objConn.GetStr(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

            // Reg_No is matched against Reserve_No. IsNull turns a missing T_Id into '', which the
            // RowFilter below relies on to separate groups with and without a T_Id; min(sno) gives
            // each group a position, so the 'R' groups can be cut into blocks in their original
            // order.
            strSql = "select A.revenue_id,A.ref_trn_ty_id,A.REF_BILL_NO,IsNull(A.T_Id,'') As T_Id,sum(A.amt) As Amt,min(sno) as sno from fc_room_trn_rs A Where Company_Id='" + Company_Id + "' And Reg_No=" + Reserve_No + " group by A.revenue_id,A.ref_trn_ty_id,A.REF_BILL_NO,t_id Order By Sno";
            DataTable dtTarCmp = objConn.GetDT(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

            //Delete All Charge/Tax Entries
            strSql = "Delete From AAFC0M0543 Where Company_Id='" + Company_Id + "' And Reserve_No=" + Reserve_No + "";
            // Clearing first makes the method rerunnable: each call replaces the reservation's
            // rows instead of adding to them. This matters because ComputeChargeBreakup calls it
            // once per tariff row.
            objConn.InsUpdDel(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // With the reservation's rows just deleted, Max is null and this yields 1 unless rows
            // were left behind. The value is read once, and every insert in this call uses it as
            // SNO.
            strSql = "select (IsNull(Max(Sno),0) + 1) SNo from AAFC0M0543  Where Company_Id='" + Company_Id + "' And Reserve_No=" + Reserve_No + "";
            DataTable dtChrg = objConn.GetDT(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

            // Amount, strRef, strRevenue_Id and strTax_Id are reused by all four passes; each pass
            // sets strRef again before it inserts.
            decimal Amount = -1;
            string strRef = "2";
            string strRevenue_Id = "";
            string strTax_Id = "";
            // DefaultView returns the same DataView each time, so dvTarCmp and every later view
            // variable share one filter and sort. Each RowFilter assignment replaces the previous
            // one, which is why iRow is copied into an int before the filter is widened.
            DataView dvTarCmp = dtTarCmp.DefaultView;
            dvTarCmp.RowFilter = "Ref_Trn_Ty_Id='R' And T_Id=''";
            // iRow counts the 'R' groups without a T_Id and serves as the number of blocks the 'R'
            // groups are split into.
            int iRow = dvTarCmp.Count;
            if (iRow > 0)
            {
                dvTarCmp = dtTarCmp.DefaultView;
                dvTarCmp.RowFilter = "Ref_Trn_Ty_Id='R'";
                dvTarCmp.Sort = "Sno Asc";
                int ss = 0;
                // bb is both the block size and the exclusive end of the current block; ss is its
                // start. The widened filter holds every row the narrow one did, so Count >= iRow
                // and bb is at least 1. Example: 3 rows without T_Id and 6 with give 9 rows, iRow
                // 3, and blocks [0,3), [3,6), [6,9). Integer division drops any remainder, so with
                // 10 rows the tenth is not visited.
                int bb = (dvTarCmp.Count / iRow);

                for (int ltr = 0; ltr < iRow; ltr++)
                {

                    // The first block is inserted with REV_GR 1; every later block uses 2.
                    if (ltr == 0)
                    {
                        Amount = -1;
                        string SNo = "";
                        strRef = "1";
                        if (dtChrg.Rows.Count > 0)
                        {
                            SNo = dtChrg.Rows[0][0].ToString().Trim();
                        }
                        else
                        {
                            SNo = "1";
                        }
                        for (int ltr1 = ss; ltr1 < bb; ltr1++)
                        {
                            //Charge Code
                            strRevenue_Id = dvTarCmp[ltr1]["Revenue_Id"].ToString().Trim();
                            strTax_Id = dvTarCmp[ltr1]["T_Id"].ToString().Trim();
                            Amount = Convert.ToDecimal(dvTarCmp[ltr1]["Amt"].ToString().Trim());

                            string strCols = "";
                            string strVals = "";
                            strCols = "COMPANY_ID,RESERVE_NO,REV_ID,TAX_ID,SNO,CREATE_DT,ROOM_COUNT,REV_GR";
                            strVals = "'" + Company_Id + "'," + Reserve_No + ",'" + strRevenue_Id + "','" + strTax_Id + "'," + SNo + ",getdate(),1," + strRef + "";

                            // Amount was just read from the row, so it is -1 here only when the
                            // grouped sum is exactly -1; in that case AMOUNT and NIGHTS are left
                            // out of the insert.
                            if (Amount != -1)
                            {
                                strCols = strCols + ",AMOUNT";
                                strVals = strVals + "," + Amount;
                            }
                            if (Amount != -1)
                            {
                                strCols = strCols + ",NIGHTS";
                                strVals = strVals + ",1";
                            }

                            strSql = "insert into AAFC0M0543(" + strCols + ") Values (" + strVals + ")";
                            int iIns = objConn.InsUpdDel(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

                            // Fires on the block's last row and moves the window to the next
                            // block. Because bb equals the block size on this pass, this is the
                            // loop's final step anyway; for example, with block size 3, ltr1 = 2
                            // sets ss to 3 and bb to 6.
                            if (ltr1 == (dvTarCmp.Count / iRow) - 1)
                            {
                                ss = ltr1 + 1;
                                bb = ss + (dvTarCmp.Count / iRow);
                                break;
                            }


                        }
                    }

#region CHECK ROOM CHARGES WITH TAX

                    // Every block after the first is inserted in Sno order with REV_GR 2, after
                    // which the window advances by one block size.
                    if (ltr >= 1)
                    {
                        for (int ltr1 = ss; ltr1 < bb; ltr1++)
                        {
                            //Charge Code
                            strRevenue_Id = dvTarCmp[ltr1]["Revenue_Id"].ToString().Trim();
                            strTax_Id = dvTarCmp[ltr1]["T_Id"].ToString().Trim();
                            Amount = -1;
                            strRef = "2";
                            string SNo = "";
                            if (dtChrg.Rows.Count > 0)
                            {
                                SNo = dtChrg.Rows[0][0].ToString().Trim();
                            }
                            else
                            {
                                SNo = "1";
                            }

                            //sum(A.amt) As Amt
                            Amount = Convert.ToDecimal(dvTarCmp[ltr1]["Amt"].ToString().Trim());
                            string strCols = "";
                            string strVals = "";
                            strCols = "COMPANY_ID,RESERVE_NO,REV_ID,TAX_ID,SNO,CREATE_DT,ROOM_COUNT,REV_GR";
                            strVals = "'" + Company_Id + "'," + Reserve_No + ",'" + strRevenue_Id + "','" + strTax_Id + "'," + SNo + ",getdate(),1," + strRef + "";

                            if (Amount != -1)
                            {
                                strCols = strCols + ",AMOUNT";
                                strVals = strVals + "," + Amount;
                            }

                            if (Amount != -1)
                            {
                                strCols = strCols + ",NIGHTS";
                                strVals = strVals + ",1";
                            }

                            strSql = "insert into AAFC0M0543(" + strCols + ") Values (" + strVals + ")";

                            int iIns = objConn.InsUpdDel(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        }
                        // Advancing here, after the whole block, lets the next ltr pass start
                        // exactly where this block ended, e.g. moving from [3,6) to [6,9).
                        ss = bb;
                        bb = ss + (dvTarCmp.Count / iRow);
                        //END FOR LOOP- CHECK ROOM CHARGES WITH TAX
                    }
#endregion

                }
                //END FOR LOOP- ROOM CHARGES
            }

#region EXTRA CHARGE PAYMENT START

            Amount = -1;

            strRef = "2";
            DataView dvTarCmpPayment = dtTarCmp.DefaultView;
            // Reassigns the shared view's filter, which the finished 'R' pass no longer needs. 'P'
            // groups are inserted one per group with REV_GR 2, whatever their T_Id.
            dvTarCmpPayment.RowFilter = "Ref_Trn_Ty_Id='P'";
            dvTarCmpPayment.Sort = "Sno Asc";
            for (int ltr = 0; ltr < dvTarCmpPayment.Count; ltr++)
            {
                //Charge Code
                string SNo = "";
                if (dtChrg.Rows.Count > 0)
                {
                    SNo = dtChrg.Rows[0][0].ToString().Trim();
                }
                else
                {
                    SNo = "1";
                }

                strRevenue_Id = dvTarCmpPayment[ltr]["Revenue_Id"].ToString().Trim();
                strTax_Id = dvTarCmpPayment[ltr]["T_Id"].ToString().Trim();

                // A group whose amt values are all null yields an empty string here, which
                // Convert.ToDecimal rejects with a FormatException.
                Amount = Convert.ToDecimal(dvTarCmpPayment[ltr]["Amt"].ToString().Trim());
                string strCols = "";
                string strVals = "";
                strCols = "COMPANY_ID,RESERVE_NO,REV_ID,TAX_ID,SNO,CREATE_DT,ROOM_COUNT,REV_GR";
                strVals = "'" + Company_Id + "'," + Reserve_No + ",'" + strRevenue_Id + "','" + strTax_Id + "'," + SNo + ",getdate(),1," + strRef + "";

                if (Amount != -1)
                {
                    strCols = strCols + ",AMOUNT";
                    strVals = strVals + "," + Amount;
                }

                if (Amount != -1)
                {
                    strCols = strCols + ",NIGHTS";
                    strVals = strVals + ",1";
                }

                strSql = "insert into AAFC0M0543(" + strCols + ") Values (" + strVals + ")";

                int iIns = objConn.InsUpdDel(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            }

#endregion EXTRA CHARGE PAYMENT END

#region ADVANCE PAYMENT

            Amount = -1;

            // 'N' groups are inserted one per group with REV_GR 3.
            strRef = "3";
            DataView dvTarCmpPayment1 = dtTarCmp.DefaultView;
            dvTarCmpPayment1.RowFilter = "Ref_Trn_Ty_Id='N'";
            dvTarCmpPayment1.Sort = "Sno Asc";
            for (int ltr = 0; ltr < dvTarCmpPayment1.Count; ltr++)
            {
                //Charge Code
                string SNo = "";
                if (dtChrg.Rows.Count > 0)
                {
                    SNo = dtChrg.Rows[0][0].ToString().Trim();
                }
                else
                {
                    SNo = "1";
                }

                strRevenue_Id = dvTarCmpPayment1[ltr]["Revenue_Id"].ToString().Trim();
                strTax_Id = dvTarCmpPayment1[ltr]["T_Id"].ToString().Trim();

                Amount = Convert.ToDecimal(dvTarCmpPayment1[ltr]["Amt"].ToString().Trim());
                string strCols = "";
                string strVals = "";
                strCols = "COMPANY_ID,RESERVE_NO,REV_ID,TAX_ID,SNO,CREATE_DT,ROOM_COUNT,REV_GR";
                strVals = "'" + Company_Id + "'," + Reserve_No + ",'" + strRevenue_Id + "','" + strTax_Id + "'," + SNo + ",getdate(),1," + strRef + "";

                if (Amount != -1)
                {
                    strCols = strCols + ",AMOUNT";
                    strVals = strVals + "," + Amount;
                }

                if (Amount != -1)
                {
                    strCols = strCols + ",NIGHTS";
                    strVals = strVals + ",1";
                }

                strSql = "insert into AAFC0M0543(" + strCols + ") Values (" + strVals + ")";

                int iIns = objConn.InsUpdDel(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            }


            // 'G' groups also get REV_GR 3, so in AAFC0M0543 they are told apart from 'N' rows
            // only by REV_ID, TAX_ID and AMOUNT, since the transaction type itself is not stored.
            strRef = "3";

            //Adjustment Entry On checkout/Reservation
            Amount = -1;

            DataView dvTarCmpPayment2 = dtTarCmp.DefaultView;
            dvTarCmpPayment2.RowFilter = "Ref_Trn_Ty_Id='G'";
            dvTarCmpPayment2.Sort = "Sno Asc";
            for (int ltr = 0; ltr < dvTarCmpPayment2.Count; ltr++)
            {
                //Charge Code
                string SNo = "";
                if (dtChrg.Rows.Count > 0)
                {
                    SNo = dtChrg.Rows[0][0].ToString().Trim();
                }
                else
                {
                    SNo = "1";
                }

                strRevenue_Id = dvTarCmpPayment2[ltr]["Revenue_Id"].ToString().Trim();
                strTax_Id = dvTarCmpPayment2[ltr]["T_Id"].ToString().Trim();

                Amount = Convert.ToDecimal(dvTarCmpPayment2[ltr]["Amt"].ToString().Trim());
                string strCols = "";
                string strVals = "";
                strCols = "COMPANY_ID,RESERVE_NO,REV_ID,TAX_ID,SNO,CREATE_DT,ROOM_COUNT,REV_GR";
                strVals = "'" + Company_Id + "'," + Reserve_No + ",'" + strRevenue_Id + "','" + strTax_Id + "'," + SNo + ",getdate(),1," + strRef + "";

                if (Amount != -1)
                {
                    strCols = strCols + ",AMOUNT";
                    strVals = strVals + "," + Amount;
                }

                if (Amount != -1)
                {
                    strCols = strCols + ",NIGHTS";
                    strVals = strVals + ",1";
                }

                strSql = "insert into AAFC0M0543(" + strCols + ") Values (" + strVals + ")";

                int iIns = objConn.InsUpdDel(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            }
#endregion ADVANCE PAYTMENT DONE HERE

            // Returns true once all four passes finish. This includes the case where
            // FC_ROOM_TRN_RS has no rows for the reservation and nothing is inserted.
            return true;
        }

        /// <summary>
        /// vResTy "C" selects AAFO0M0019, FO_CHECKIN and FC_ROOM_TRN_RS1; any other value selects
        /// AAFO0M0018, FO_RESERVE and FC_ROOM_TRN_RS. Returns false if any step throws and true
        /// otherwise, including when no tariff rows exist.
        /// </summary>
        public bool ComputeChargeBreakup(string compId, string vResNo, string UserId, string connstring, string vResTy = "R")
        {
            SqlConnection OBJSQLCON = null;
            try
            {
                DataTable dtResChrg = new DataTable();
                string strSql = "";
                // This connection is also handed to objTariff and to fnCreateResChrgTaxComp, so
                // all the work in this call runs on it.
                OBJSQLCON = OBJSQLCON = new System.Data.SqlClient.SqlConnection(connstring);
                SqlCommand OBJSQLCMD;

                if (OBJSQLCON.State == ConnectionState.Closed)
                    OBJSQLCON.Open();

                OBJSQLCMD = new System.Data.SqlClient.SqlCommand();

                SqlDataReader sdrResChrg;
                if (vResTy == "C")
                {
                    // T_DT comes back as mm/dd/yyyy text (style 101). That text is used both in
                    // the row key below and as the date string passed to fnResTarCmp.
                    strSql = @" SELECT CONVERT(VARCHAR, T_DT,101) AS T_DT, R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,A_P,CHD1, CHD2,CHD3,C1_P,C2_P,C3_P,P_I FROM AAFO0M0019 WHERE COMPANY_ID =@CompId AND R_NO=@ResNo ";
                }
                else
                {
                    strSql = @" SELECT CONVERT(VARCHAR, T_DT,101) AS T_DT, R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,A_P,CHD1, CHD2,CHD3,C1_P,C2_P,C3_P,P_I FROM AAFO0M0018 WHERE COMPANY_ID =@CompId AND R_NO=@ResNo ";
                }
                OBJSQLCMD = new SqlCommand(strSql.ToString(), OBJSQLCON);
                OBJSQLCMD.Parameters.AddWithValue("@CompId", compId ?? "");
                OBJSQLCMD.Parameters.AddWithValue("@ResNo", vResNo ?? "");

                sdrResChrg = OBJSQLCMD.ExecuteReader();
                dtResChrg.Load(sdrResChrg);
                string strTmpDt, strCon, strTmpID;
                strTmpDt = "";
                strCon = "";
                strTmpID = "";
                string[] arrCon, arrDB;
                strCon = connstring;
                // Requires a connection string with at least two ';'-separated parts, the second
                // containing '='; otherwise the indexing throws and the catch returns false.
                arrCon = strCon.Split(';');
                string strTmpDB = arrCon[1].Trim();
                arrDB = strTmpDB.Split('=');
                strCon = arrDB[1].Trim();

                // With no tariff rows, nothing is deleted or recomputed and the method still
                // returns true.
                if (dtResChrg != null && dtResChrg.Rows.Count > 0)
                {
                    // A second tariff object, configured with DB_TYPE "1" and the already open
                    // connection and command, so fnResTarCmp runs on the same connection as the
                    // reads and deletes here.
                    var objTariff = new clsCreateTariff();
                    objTariff.DB_TYPE = "1";
                    objTariff.COMPANY_ID = compId;
                    objTariff.USERID = UserId;
                    objTariff.CONSTR = connstring;
                    objTariff.OBJSQLCON = OBJSQLCON;
                    objTariff.OBJSQLCMD = OBJSQLCMD;

                    if (vResTy == "C")
                        strSql = "DELETE FROM FC_ROOM_TRN_RS1 WHERE COMPANY_ID=@CompId AND REG_NO=@ResNo";
                    else
                        strSql = "DELETE FROM FC_ROOM_TRN_RS WHERE COMPANY_ID=@CompId AND REG_NO=@ResNo";

                    // The command still carries @CompId and @ResNo from the tariff query, and this
                    // delete reuses them; the parameters are cleared only after it runs.
                    OBJSQLCMD.CommandText = strSql;
                    OBJSQLCMD.ExecuteNonQuery();
                    OBJSQLCMD.Parameters.Clear();

                    for (int l = 0; l < dtResChrg.Rows.Count; l++)
                    {
                        // The row key is the listed columns joined without separators. fnResTarCmp
                        // runs only when the key differs from the previous row's, so back-to-back
                        // rows with equal values here are computed once, while equal rows
                        // separated by a different one are computed again. Columns such as A_P,
                        // CHD1 and P_I are not part of the key.
                        strTmpDt = dtResChrg.Rows[l]["R_TY"].ToString().Trim() + dtResChrg.Rows[l]["RM_TY"].ToString().Trim() + dtResChrg.Rows[l]["T_PX"].ToString().Trim() + dtResChrg.Rows[l]["C_ID"].ToString().Trim() + dtResChrg.Rows[l]["T_DT"].ToString().Trim() + dtResChrg.Rows[l]["T_TR"].ToString().Trim() + dtResChrg.Rows[l]["T_TR2"].ToString().Trim() + dtResChrg.Rows[l]["T_TR3"].ToString().Trim() + dtResChrg.Rows[l]["T_TR4"].ToString().Trim() + dtResChrg.Rows[l]["T_C1"].ToString().Trim() + dtResChrg.Rows[l]["T_C2"].ToString().Trim() + dtResChrg.Rows[l]["T_C3"].ToString().Trim() + dtResChrg.Rows[l]["T_EA"].ToString().Trim() + dtResChrg.Rows[l]["RT_T"].ToString().Trim() + dtResChrg.Rows[l]["D_P"].ToString().Trim() + dtResChrg.Rows[l]["D_A"].ToString().Trim();
                        if (strTmpDt != strTmpID)
                        {
                            DataTable dtCurConv = new DataTable();
                            if (vResTy == "C")
                                strSql = " SELECT CURRENCY_ID, ROOM_NO,* FROM FO_CHECKIN WHERE COMPANY_ID =@CompId AND REG_NO=@ResNo ";
                            else
                                strSql = " SELECT CURRENCY_ID,BLOCK_ROOM_NO AS ROOM_NO,* FROM FO_RESERVE WHERE COMPANY_ID =@CompId AND RESERVE_NO=@ResNo ";

                            OBJSQLCMD.CommandText = strSql;
                            OBJSQLCMD.Parameters.Clear();
                            OBJSQLCMD.Parameters.AddWithValue("@CompId", compId ?? "");
                            OBJSQLCMD.Parameters.AddWithValue("@ResNo", vResNo ?? "");
                            // Rows[0] below requires this query to return a row; with none, the
                            // index throws and the method returns false.
                            using (SqlDataReader sdrCurConv = OBJSQLCMD.ExecuteReader())
                            {
                                dtCurConv.Load(sdrCurConv);
                            }
                            OBJSQLCMD.Parameters.Clear();

                            double T_C1, T_C2, T_C3, T_TR, T_TR1, CvRate, A_P, A_P1, C1_P, C2_P, C3_P;
                            string strT_DT;
                            int CHD1, CHD2, CHD3, KInd;
                            string RoomNo;
                            T_C1 = 0;
                            T_C2 = 0;
                            T_C3 = 0;
                            // Empty values become 0; any other non-numeric text makes Convert
                            // throw, which the catch turns into false.
                            T_TR = (dtResChrg.Rows[l]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["T_TR"].ToString().Trim()));
                            T_TR1 = (dtResChrg.Rows[l]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["T_TR"].ToString().Trim()));
                            CvRate = (dtCurConv.Rows[0]["CONV_RATE"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtCurConv.Rows[0]["CONV_RATE"].ToString().Trim()));
                            RoomNo = dtCurConv.Rows[0]["ROOM_NO"].ToString().Trim();
                            A_P = (dtResChrg.Rows[l]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["A_P"].ToString().Trim()));
                            A_P1 = (dtResChrg.Rows[l]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["A_P"].ToString().Trim()));
                            strT_DT = dtResChrg.Rows[l]["T_DT"].ToString().Trim();
                            CHD1 = (dtResChrg.Rows[l]["CHD1"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtResChrg.Rows[l]["CHD1"].ToString().Trim()));
                            CHD2 = (dtResChrg.Rows[l]["CHD2"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtResChrg.Rows[l]["CHD2"].ToString().Trim()));
                            CHD3 = (dtResChrg.Rows[l]["CHD3"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtResChrg.Rows[l]["CHD3"].ToString().Trim()));
                            T_C1 = (dtResChrg.Rows[l]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["C1_P"].ToString().Trim()));
                            C2_P = (dtResChrg.Rows[l]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["C1_P"].ToString().Trim()));
                            C1_P = (dtResChrg.Rows[l]["C2_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["C2_P"].ToString().Trim()));
                            C3_P = (dtResChrg.Rows[l]["C3_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dtResChrg.Rows[l]["C3_P"].ToString().Trim()));
                            KInd = (dtCurConv.Rows[0]["K_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dtCurConv.Rows[0]["K_IND"].ToString().Trim()));
                            string strPack = dtResChrg.Rows[l]["P_I"].ToString().Trim();
                            string strAD = dtResChrg.Rows[l]["T_DT"].ToString().Trim();
                            StringBuilder objRoomRent = new StringBuilder();
                            T_C2 = C1_P;
                            T_C3 = C3_P;
                            double T_RoomRentWithoutDisc = 0;

                            // The two calls differ only in the 1/0 and false/true arguments chosen
                            // by vResTy.
                            if (vResTy == "C")
                            {
                                objTariff.fnResTarCmp(Convert.ToInt64(vResNo), T_TR, T_TR1, CvRate, RoomNo, A_P - T_RoomRentWithoutDisc, A_P1 - T_RoomRentWithoutDisc, strPack, T_C1, C2_P, CHD1, C1_P, T_C2, CHD2, C3_P, T_C3, CHD3, KInd, 1, strAD, strAD, false, "skip", true);
                            }
                            else
                            {
                                objTariff.fnResTarCmp(Convert.ToInt64(vResNo), T_TR, T_TR1, CvRate, RoomNo, A_P - T_RoomRentWithoutDisc, A_P1 - T_RoomRentWithoutDisc, strPack, T_C1, C2_P, CHD1, C1_P, T_C2, CHD2, C3_P, T_C3, CHD3, KInd, 0, strAD, strAD, true, "skip", true);
                            }
                            // Remembering the key is what lets the next identical row skip the
                            // recomputation.
                            strTmpID = strTmpDt;
                        }
                        bool Ret = false;
                        // Runs for every tariff row, including rows whose key matched. Each call
                        // deletes and rebuilds the reservation's AAFC0M0543 rows from
                        // FC_ROOM_TRN_RS, whatever vResTy is, so the table ends up reflecting the
                        // last call.
                        Ret = fnCreateResChrgTaxComp("1", OBJSQLCON, OBJSQLCMD, null, null, compId.Trim(), Convert.ToInt64(vResNo), true, 0);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception, including the parsing and indexing ones noted above, ends the
                // work with false.
                return false;
            }
            finally
            {
                // Disposing also closes the connection that objTariff was given.
                if (OBJSQLCON != null)
                    OBJSQLCON.Dispose();
            }
            return true;
        }
    }
}
