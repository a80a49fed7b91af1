/*
 * Moves a reservation's open advance and refund entries (FO_MISC_TRN rows with Misc_Ty_Id 'A' or
 * 'R', Status_Ind 1, F_Id and D1_IND null) onto a room account. Each entry becomes an FC_ROOM_TRN
 * row keyed by the check-in registration number, or by the voucher number when that is zero.
 * Afterwards FO_Reserve.Deposit_Amt is set to 0 and one FO_MISC_ADJ_TRN row records the net total
 * moved. Every statement goes through the shared command scmd on sqlconn, so each step clears its
 * parameters before adding new ones. fnExecInsert turns a Hashtable of column/value pairs into one
 * parameterized INSERT.
 */
using CommonFunction;
using System;
using System.Collections.Generic;
using System.Collections;
using wsInit;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlTypes;
using System.Data.SqlClient;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        /// <summary>
        /// Looks up settings first, then reads the entries, flags them, inserts them one by one,
        /// and writes the adjustment row last, so the adjustment total covers every entry inserted
        /// in the loop.
        /// </summary>
        private void prcDepositAmountDetail(double pDepositAmt, Int64 ChkRegNo, string ResNo, string vGRoom, string vGArrDt, long VouchNo, int Currency_Gain_Appl_Ind, string UserID)
        {
            string vGRevId = "";
            string vGRevName = "";
            string advPayQry = "";
            string curTm = "";
            Int64 PostSno = 0;
            double vGTrnAmt = 0;
            double vGDepositAmt = 0;
            int vGBS = 0;
            int vGBS_new = 0;
            double AdvAmt = 0;
            double TaxAmt = 0;
            int temp = 0;

            int ADV_REFUND_SPLIT_PROCESS = 0;
            int ADV_REFUND_SPLIT_I8_PROCESS = 0;
            Int64 RTrn_No = 0;
            SqlDataReader SQldr = null;
            DataTable dtbl = new DataTable(), dtbl1 = new DataTable(), dtbl2= new DataTable(), dtbl3 = new DataTable(), dtbl34 = new DataTable(), dtbl4 = new DataTable(), dtbl5 = new DataTable();

            // CurDtTm is formatted as mm/dd/yyyy (style 101) followed by hh:mm:ss (first 8
            // characters of style 108). It uses server time when glbalTm is blank, otherwise the
            // current time shifted to offset @GlbalTm. The parameter is added in both cases.
            advPayQry = "select ISNULL(I16_Ind,0) AS I16_Ind, ISNULL(J16_Ind,0) AS J16_Ind, CONVERT(varchar," + (glbalTm.Trim() == "" ? "Getdate()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)") + ",101) + ' ' + LEFT(CONVERT(varchar," + (glbalTm.Trim() == "" ? "Getdate()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)") + ",108),8) AS CurDtTm from FO_Cont Where Company_Id = @CompId";
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@GlbalTm", glbalTm.Trim());
            scmd.Parameters.AddWithValue("@CompId", compId.Trim());
            scmd.CommandText = advPayQry;
            SQldr = scmd.ExecuteReader();
            dtbl.Load(SQldr);
            SQldr.Close();
            SQldr.Dispose();
            SQldr = null;

            // With no FO_Cont row, both split flags stay 0 and curTm stays empty, so every row
            // stamped with curTm gets an empty string.
            if (dtbl != null && dtbl.Rows.Count > 0)
            {
                ADV_REFUND_SPLIT_PROCESS = System.Convert.ToInt32(dtbl.Rows[0]["I16_Ind"].ToString().Trim());
                ADV_REFUND_SPLIT_I8_PROCESS = System.Convert.ToInt32(dtbl.Rows[0]["J16_Ind"].ToString().Trim());
                curTm = dtbl.Rows[0]["CurDtTm"].ToString().Trim();
            }

            // Rev_Id is used as both Revenue_Id and Tax_Id on every posted line and as Rev_Id on
            // the adjustment row.
            advPayQry = "Select Rev_Id From FO_MISC_SNO Where Company_Id = @CompId And Upper(Misc_Ty_Id) = 'A'";
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompId", compId);
            dtbl1 = new DataTable();
            scmd.CommandText = advPayQry;
            SQldr = scmd.ExecuteReader();
            dtbl1.Load(SQldr);
            SQldr.Close();
            SQldr.Dispose();
            SQldr = null;

            if (dtbl1 != null && dtbl1.Rows.Count > 0)
            {
                vGRevId = dtbl1.Rows[0]["Rev_Id"].ToString().Trim();
            }
            // Without a revenue id the method returns before anything is written: no flags, no
            // inserts, and Deposit_Amt is left unchanged.
            if (vGRevId == "")
                return;

            // Loads every settlement mode once, so each entry's mode name can be found in memory
            // with DataTable.Select instead of another query.
            advPayQry = "Select Setl_Mode_Id,Setl_Mode_Nm from fc_bill_settle_mode where company_Id=@CompId";
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompId", compId.Trim());
            dtbl2 = new DataTable();
            scmd.CommandText = advPayQry;
            SQldr = scmd.ExecuteReader();
            dtbl2.Load(SQldr);
            SQldr.Close();
            SQldr.Dispose();
            SQldr = null;

            advPayQry = "Select Revenue_NM from FC_Revenue Where Company_Id = @CompId And Revenue_Id = @RevId";
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompId", compId);
            scmd.Parameters.AddWithValue("@RevId", vGRevId);
            dtbl34 = new DataTable();
            scmd.CommandText = advPayQry;
            SQldr = scmd.ExecuteReader();
            dtbl34.Load(SQldr);
            SQldr.Close();
            SQldr.Dispose();
            SQldr = null;

            if (dtbl34 != null && dtbl34.Rows.Count > 0)
            {
                vGRevName = dtbl34.Rows[0]["Revenue_NM"].ToString().Trim();
            }

            // TRN_DT comes back as dd/mm/yyyy text (style 103), which later becomes the suffix of
            // the line's description. Rows are ordered by type, so all 'A' rows are posted before
            // 'R' rows, each group in disp_sno order.
            advPayQry = "Select Trn_No, disp_sno, convert(varchar,TRN_DT,103) AS TRN_DT, Misc_Ty_Id, Narration, Currency_Id, ISNULL(forn_Amt,0) AS Forn_Amt, Conv_Rate, Amt, Setl_Mode_Id, F_Id, Retention_Amt,C1_Ind, C_By, CONVERT(varchar,C_Dt,101) + ' ' + CONVERT(varchar,C_Dt,108) AS C_Dt, Update_By, CONVERT(varchar,Update_Dt,101) + ' ' + CONVERT(varchar,Update_Dt,108) AS Update_Dt,ISNULL(j_id,0) AS J_ID,B_ID, Adv_Ref_No, Adv_Adj,GS_NO from FO_MISC_TRN where Company_Id = @CompId And Reserve_No=@ResNo And (Misc_Ty_Id = 'A' or Misc_Ty_Id = 'R') And Status_Ind = 1  And F_Id is NULL and D1_IND is null order by Misc_Ty_Id,disp_sno";
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompId", compId.Trim());
            scmd.Parameters.AddWithValue("@ResNo", (object)ResNo ?? DBNull.Value);
            dtbl4 = new DataTable();
            scmd.CommandText = advPayQry;
            SQldr = scmd.ExecuteReader();
            dtbl4.Load(SQldr);
            SQldr.Close();
            SQldr.Dispose();
            SQldr = null;

            // The flag update, the inserts and the adjustment total all depend on this result.
            // With no open entries, the method still zeroes Deposit_Amt and inserts an adjustment
            // row with Adj_Amt 0.
            if (dtbl4 != null && dtbl4.Rows.Count > 0)
            {
                advPayQry = "Select BS from FO_RESERVE Where Company_Id =@CompId and reserve_no =@ResNo";
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@CompId", compId);
                scmd.Parameters.AddWithValue("@ResNo", (object)ResNo ?? DBNull.Value);
                dtbl5 = new DataTable();
                scmd.CommandText = advPayQry;
                SQldr = scmd.ExecuteReader();
                dtbl5.Load(SQldr);
                SQldr.Close();
                SQldr.Dispose();
                SQldr = null;

                if (dtbl5 != null && dtbl5.Rows.Count > 0)
                {
                    // vGBS stays 0 when BS is blank or the reservation row is missing. This limits
                    // which c1_Ind values can become the split bill number below.
                    if (dtbl5.Rows[0]["BS"].ToString().Trim() != "")
                        vGBS = System.Convert.ToInt32(dtbl5.Rows[0]["BS"].ToString().Trim());
                }

                // Uses the same filter as the select, so exactly the rows already loaded into
                // dtbl4 get F_Id = 1. A second call for the same reservation therefore finds none
                // of them again.
                advPayQry = "update FO_MISC_TRN set F_Id =1 where company_id = @CompId And Reserve_No=@ResNo And (Misc_Ty_Id = 'A' or Misc_Ty_Id = 'R') And Status_Ind = 1  And F_Id is NULL and D1_IND is null";
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@CompId", compId.Trim());
                scmd.Parameters.AddWithValue("@ResNo", (object)ResNo ?? DBNull.Value);
                scmd.Connection = sqlconn;
                scmd.CommandText = advPayQry;
                temp = scmd.ExecuteNonQuery();
                scmd.Parameters.Clear();

                // Each row of dtbl4 produces one FC_ROOM_TRN insert and adds its signed amount to
                // vGDepositAmt.
                for (int i = 0; i < dtbl4.Rows.Count; i++)
                {
                    vGTrnAmt = 0; TaxAmt = 0;
                    if (dtbl4.Rows[i]["disp_sno"].ToString().Trim() != "")
                        RTrn_No = System.Convert.ToInt64(dtbl4.Rows[i]["disp_sno"].ToString().Trim());
                    else
                        RTrn_No = 0;

                    // advPayQry is reused here to hold the entry's transaction date text for
                    // building the description. The posted Trn_Dt is the arrival date vGArrDt, not
                    // this date.
                    advPayQry = dtbl4.Rows[i]["TRN_DT"].ToString().Trim();

                    if (dtbl4.Rows[i]["Amt"].ToString().Trim() != "")
                        vGTrnAmt = System.Convert.ToDouble(dtbl4.Rows[i]["Amt"].ToString().Trim());
                    else
                        vGTrnAmt = 0;

                    if (dtbl4.Rows[i]["Retention_Amt"].ToString().Trim() != "")
                        TaxAmt = System.Convert.ToDouble(dtbl4.Rows[i]["Retention_Amt"].ToString().Trim());
                    else
                        TaxAmt = 0;

                    // The line amount is Amt plus Retention_Amt, negated for 'R' rows. Example: an
                    // 'A' row with Amt 1000 and Retention_Amt 50 posts 1050, and an 'R' row with
                    // Amt 200 posts -200, so vGDepositAmt ends at 850.
                    AdvAmt = vGTrnAmt + TaxAmt;
                    if (dtbl4.Rows[i]["Misc_Ty_Id"].ToString().Trim() == "R")
                        AdvAmt = AdvAmt * -1;

                    vGDepositAmt = vGDepositAmt + AdvAmt;
                    Hashtable Hptbl = new Hashtable();
                    Hptbl.Add("Company_Id", compId);
                    // PostSno keeps the number the line was posted under, and fnMoveThaiTaxDets
                    // receives it below. It is overwritten later when the adjustment serial is
                    // computed.
                    if (ChkRegNo != 0)
                    {
                        Hptbl.Add("Reg_No", ChkRegNo);
                        Hptbl.Add("Sno", fnRetMaxSno(ChkRegNo));
                        PostSno = ChkRegNo;
                    }
                    else
                    {
                        Hptbl.Add("Reg_No", VouchNo);
                        Hptbl.Add("Sno", fnRetMaxSno(VouchNo));
                        PostSno = VouchNo;
                    }
                    Hptbl.Add("Split_Sno", "0");
                    Hptbl.Add("Room_No", vGRoom);
                    Hptbl.Add("Trn_Dt", vGArrDt);
                    Hptbl.Add("Trn_Ind", "A");
                    Hptbl.Add("Tax_Id", vGRevId);
                    Hptbl.Add("Revenue_Id", vGRevId);
                    Hptbl.Add("G_TRN_TY", dtbl4.Rows[i]["B_ID"].ToString().Trim());

                    // The description comes from fnRetTrnTy(B_ID) when B_ID is set, otherwise from
                    // the revenue name, with "Rfd" or "Advance Refund" used for 'R' rows. Anything
                    // of 30 or more characters is cut to 30. Example: "Advance Refund-" (15) plus
                    // a 10-character date is 25 and is kept whole.
                    if (dtbl4.Rows[i]["B_ID"].ToString().Trim() != "")
                    {
                        if (dtbl4.Rows[i]["Misc_Ty_Id"].ToString().Trim() == "R")
                        {
                            advPayQry = fnRetTrnTy(dtbl4.Rows[i]["B_ID"].ToString().Trim()) + "-Rfd-" + advPayQry;
                            if (advPayQry.Length < 30)
                                Hptbl.Add("Revenue_NM", advPayQry);
                            else
                                Hptbl.Add("Revenue_NM", advPayQry.Substring(0, 30));
                        }
                        else
                        {
                            advPayQry = fnRetTrnTy(dtbl4.Rows[i]["B_ID"].ToString().Trim()) + "-" + advPayQry;
                            if (advPayQry.Length < 30)
                                Hptbl.Add("Revenue_NM", advPayQry);
                            else
                                Hptbl.Add("Revenue_NM", advPayQry.Substring(0, 30));
                        }
                    }
                    else
                    {
                        if (dtbl4.Rows[i]["Misc_Ty_Id"].ToString().Trim() == "R")
                        {
                            advPayQry = "Advance Refund-" + advPayQry;
                            if (advPayQry.Length < 30)
                                Hptbl.Add("Revenue_NM", advPayQry);
                            else
                                Hptbl.Add("Revenue_NM", advPayQry.Substring(0, 30));
                        }
                        else
                        {
                            advPayQry = vGRevName + "-" + advPayQry;
                            if (advPayQry.Length < 30)
                                Hptbl.Add("Revenue_NM", advPayQry);
                            else
                                Hptbl.Add("Revenue_NM", advPayQry.Substring(0, 30));
                        }
                    }
                    // 'R' rows get Ref_Trn_Ty_ID "Q" and all other rows get "Y".
                    if (dtbl4.Rows[i]["Misc_Ty_Id"].ToString().Trim() == "R")
                        Hptbl.Add("Ref_Trn_Ty_ID", "Q");
                    else
                        Hptbl.Add("Ref_Trn_Ty_ID", "Y");

                    // Split_Bill_SNo defaults to 1, and vGBS_new tracks the same value for
                    // fnMoveThaiTaxDets.
                    Hptbl.Add("DRCR_Ind", "2");
                    Hptbl.Add("Split_Bill_SNo", 1);
                    vGBS_new = 1;

                    // c1_Ind replaces the default only when it is not greater than the
                    // reservation's BS. Example: with BS 3, c1_Ind 2 gives split 2, while c1_Ind 5
                    // keeps 1. Hashtable.Add throws on an existing key, so the default is removed
                    // first.
                    if (dtbl4.Rows[i]["c1_Ind"].ToString().Trim() != "")
                    {
                        if (System.Convert.ToInt32(dtbl4.Rows[i]["c1_Ind"].ToString().Trim()) <= vGBS)
                        {
                            if (Hptbl.Contains("Split_Bill_SNo"))
                                Hptbl.Remove("Split_Bill_SNo");

                            Hptbl.Add("Split_Bill_SNo", dtbl4.Rows[i]["c1_Ind"].ToString().Trim());
                            vGBS_new = System.Convert.ToInt32(dtbl4.Rows[i]["c1_Ind"].ToString().Trim());
                        }
                    }

                    Hptbl.Add("Amt", AdvAmt);

                    // Single quotes are doubled so the value forms a valid string literal inside
                    // the DataTable filter expression. If no mode matches, A_Nr is left out of the
                    // insert.
                    var pSetlName = dtbl2.Select("SETL_MODE_ID='" + dtbl4.Rows[i]["SETL_MODE_ID"].ToString().Trim().Replace("'", "''") + "'");
                    if (pSetlName.Length > 0)
                    {
                        string strNarr = "Setl By- " + pSetlName[0]["SETL_MODE_NM"].ToString().Trim();
                        Hptbl.Add("A_Nr", strNarr);
                    }

                    // The creator stamp prefers the entry's original creator and date, then its
                    // last updater and date, and falls back to the current user and curTm. Each
                    // branch removes the preset keys first because Hashtable.Add rejects
                    // duplicates.
                    Hptbl.Add("C_By", UserID);
                    Hptbl.Add("C_Dt", curTm);

                    if (dtbl4.Rows[i]["C_By"].ToString().Trim() != "")
                    {
                        if (Hptbl.Contains("C_By"))
                            Hptbl.Remove("C_By");

                        if (Hptbl.Contains("C_Dt"))
                            Hptbl.Remove("C_Dt");

                        Hptbl.Add("C_By", dtbl4.Rows[i]["C_By"].ToString().Trim());
                        Hptbl.Add("C_Dt", dtbl4.Rows[i]["C_Dt"].ToString().Trim());
                    }
                    else if (dtbl4.Rows[i]["update_By"].ToString().Trim() != "")
                    {
                        if (Hptbl.Contains("C_By"))
                            Hptbl.Remove("C_By");

                        if (Hptbl.Contains("C_Dt"))
                            Hptbl.Remove("C_Dt");

                        Hptbl.Add("C_By", dtbl4.Rows[i]["update_By"].ToString().Trim());
                        Hptbl.Add("C_Dt", dtbl4.Rows[i]["update_Dt"].ToString().Trim());
                    }
                    else
                    {
                        if (Hptbl.Contains("C_By"))
                            Hptbl.Remove("C_By");

                        if (Hptbl.Contains("C_Dt"))
                            Hptbl.Remove("C_Dt");

                        Hptbl.Add("C_By", UserID);
                        Hptbl.Add("C_Dt", curTm);
                    }

                    Hptbl.Add("Update_By", UserID);
                    Hptbl.Add("Update_Dt", curTm);

                    // A zero or blank disp_sno leaves out both reference columns. Otherwise
                    // Ref_Bill_No is the disp_sno, and Ref_No is GS_NO when present or the
                    // disp_sno when it is not.
                    if (RTrn_No != 0)
                    {
                        Hptbl.Add("Ref_Bill_No", RTrn_No);
                        if (!string.IsNullOrEmpty(dtbl4.Rows[i]["GS_NO"].ToString().Trim()))
                            Hptbl.Add("Ref_No", dtbl4.Rows[i]["GS_NO"].ToString().Trim());
                        else
                            Hptbl.Add("Ref_No", RTrn_No);
                    }
                    // Currency columns are copied only in this mode and only for rows with a
                    // currency id. Forn_Amt is multiplied by J_Id when J_Id is not "0"; for
                    // example, Forn_Amt 100 with J_Id 2 posts 200.
                    if (Currency_Gain_Appl_Ind == 8)
                    {
                        if (dtbl4.Rows[i]["Currency_Id"].ToString().Trim() != "")
                        {
                            Hptbl.Add("Currency_Id", dtbl4.Rows[i]["Currency_Id"].ToString().Trim());
                            Hptbl.Add("Conv_Rate", dtbl4.Rows[i]["Conv_Rate"].ToString().Trim());

                            if (dtbl4.Rows[i]["J_Id"].ToString().Trim() != "0")
                            {
                                Hptbl.Add("Forn_Amt", (System.Convert.ToDouble(dtbl4.Rows[i]["Forn_Amt"].ToString().Trim()) * System.Convert.ToDouble(dtbl4.Rows[i]["J_Id"].ToString().Trim())));
                            }
                            else
                            {
                                Hptbl.Add("Forn_Amt", dtbl4.Rows[i]["Forn_Amt"].ToString().Trim());
                            }
                        }
                    }
                    // Adv_Ref_No and Adv_Adj are copied only when both FO_Cont flags are 1. The
                    // same condition controls the follow-up call after the insert.
                    if (ADV_REFUND_SPLIT_PROCESS == 1 && ADV_REFUND_SPLIT_I8_PROCESS == 1)
                    {
                        Hptbl.Add("Adv_Ref_No", dtbl4.Rows[i]["Adv_Ref_No"].ToString().Trim());
                        Hptbl.Add("Adv_Adj", dtbl4.Rows[i]["Adv_Adj"].ToString().Trim());
                    }                    

                    scmd.Connection = sqlconn;
                    // fnExecInsert clears and rebuilds scmd's parameters, so nothing from earlier
                    // statements carries into the insert.
                    temp = fnExecInsert("FC_ROOM_TRN", Hptbl);
                    Hptbl.Clear();

                    // PostSnos and PostSno hold the same registration or voucher number here. A
                    // blank Trn_No is passed as 0.
                    if (ADV_REFUND_SPLIT_PROCESS == 1 && ADV_REFUND_SPLIT_I8_PROCESS == 1)
                    {
                        long PostSnos = 0;
                        long TrnNos = 0;

                        if (ChkRegNo != 0)
                            PostSnos = System.Convert.ToInt64(ChkRegNo);
                        else
                            PostSnos = System.Convert.ToInt64(VouchNo);

                        if (dtbl4.Rows[i]["Trn_No"].ToString().Trim() != "")
                            TrnNos = System.Convert.ToInt64(dtbl4.Rows[i]["Trn_No"].ToString().Trim());
                        else
                            TrnNos = 0;

                        fnMoveThaiTaxDets(TrnNos, dtbl4.Rows[i]["Misc_Ty_Id"].ToString().Trim(), PostSnos, vGBS_new, PostSno);
                    }
                }
            }
            // Runs whenever a revenue id was found, even when no entries were moved.
            advPayQry = "Update FO_Reserve Set Deposit_Amt = 0 Where Company_Id = @CompId And Reserve_No = @ResNo";
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompId", compId.Trim());
            scmd.Parameters.AddWithValue("@ResNo", (object)ResNo ?? DBNull.Value);
            scmd.Connection = sqlconn;
            scmd.CommandText = advPayQry;
            temp = scmd.ExecuteNonQuery();

            //FO_MISC_ADJ_TRN SNO
            advPayQry = "Select Max(Post_Sno) MaxSno From FO_MISC_ADJ_TRN Where Company_Id = @CompId And Post_Dt = @PostDt";
            // Serials are per posting date. Max over no matching rows returns one row with a null
            // value, which ends up as 0 below, so the first adjustment on a date gets serial 1.
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompId", compId.Trim());
            scmd.Parameters.AddWithValue("@PostDt", vGArrDt ?? "");
            dtbl3 = new DataTable();
            scmd.CommandText = advPayQry;
            SQldr = scmd.ExecuteReader();
            dtbl3.Load(SQldr);
            SQldr.Close();
            SQldr.Dispose();
            SQldr = null;
            scmd.Parameters.Clear();

            if (dtbl3 != null && dtbl3.Rows.Count > 0)
            {
                if (dtbl3.Rows[0]["MaxSno"].ToString().Trim() != "")
                    PostSno = System.Convert.ToInt64(dtbl3.Rows[0]["MaxSno"].ToString().Trim());
                else
                    PostSno = 0;
            }
            // The next free serial is one past the current maximum for vGArrDt.
            PostSno = PostSno + 1;

            // The single adjustment row carries the net of all posted lines (vGDepositAmt),
            // referenced by the reservation number.
            Hashtable Hptbl2 = new Hashtable();
            Hptbl2.Add("Company_Id", compId);
            Hptbl2.Add("Post_Dt", vGArrDt);
            Hptbl2.Add("Post_Sno", PostSno);
            Hptbl2.Add("Misc_Ty_Id", "A");
            Hptbl2.Add("Ref_No", ResNo);
            Hptbl2.Add("Rev_Id", vGRevId);
            Hptbl2.Add("Adj_Amt", vGDepositAmt);
            Hptbl2.Add("Update_By", UserID);
            Hptbl2.Add("Update_Dt", curTm);
            scmd.Connection = sqlconn;
            temp = fnExecInsert("FO_MISC_ADJ_TRN", Hptbl2);
            Hptbl2.Clear();
            // End FO_MISC_ADJ_TRN SNO
        }

        /// <summary>
        /// Builds one INSERT from the Hashtable and runs it on scmd, returning the number of rows
        /// affected. Columns and parameters are added in the same pass, so they line up even though
        /// Hashtable enumeration order is not defined. Null values are sent as DBNull. Parameters
        /// are cleared before and after the insert, so the shared command is left empty for the
        /// next statement.
        /// </summary>
        private int fnExecInsert(string tableName, Hashtable values)
        {
            List<string> cols = new List<string>();
            List<string> pars = new List<string>();
            int n = 0;
            scmd.Parameters.Clear();
            foreach (DictionaryEntry entry in values)
            {
                // Parameter names are @p0, @p1 and so on in enumeration order. Column keys are
                // wrapped in brackets, while tableName is inserted into the SQL as given.
                string pName = "@p" + n++;
                cols.Add("[" + entry.Key.ToString() + "]");
                pars.Add(pName);
                scmd.Parameters.AddWithValue(pName, entry.Value ?? DBNull.Value);
            }
            scmd.CommandText = "INSERT INTO " + tableName + " (" + string.Join(",", cols) + ") VALUES (" + string.Join(",", pars) + ")";
            int rows = scmd.ExecuteNonQuery();
            scmd.Parameters.Clear();
            return rows;
        }
    }
}
