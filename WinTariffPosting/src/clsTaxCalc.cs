/*
 * Computes the taxes on a charge from a company tax structure, where each tax is levied on the
 * charge value or on taxes computed before it, and can post each tax as a transaction row.
 * fnTaxCalculationExcl walks the structure's taxes in serial order and keeps a running table of
 * amounts: the charge as "VAL" plus every tax so far. Later taxes draw their base from that table,
 * and fnRetTaxPerAsPerSlab can swap in a slab rate for that base. At the end it calls
 * FnGetNetTaxPerNewExcl, which turns the same structure into one effective percentage, and uses it
 * to split the tax out of the amount as if the amount included tax. All methods read COMPANY_ID,
 * so it must be set first, and all database access goes through the connection and command objects
 * the caller passes in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Collections;
using wsInit;

namespace WinTariffPosting
{
    public partial class clsTaxCalc
    {
        /// <summary>
        /// Company key used in every query; it must be set before any method runs, since each
        /// method calls Trim on it.
        /// </summary>
        string Company_Id;
        /// <summary>
        /// Written as UPDATE_BY on the room transaction rows posted by fnTaxCalculationExcl.
        /// </summary>
        string UserID;
        /// <summary>
        /// Running amount table that each fnTaxCalculationExcl call builds afresh: the charge as
        /// row VAL, then one row per tax in structure order with its computed amount. Read it
        /// through DTTAXARRAY after the call.
        /// </summary>
        DataTable dtTaxArray;
        DataTable dtTRoomTax, dtTExtra, dtTRoom, dtSpItemTax;
        public string COMPANY_ID
        {
            get { return Company_Id; }
            set { Company_Id = value; }
        }
        public string USERID
        {
            get { return UserID; }
            set { UserID = value; }
        }
        public DataTable DTTAXARRAY
        {
            get { return dtTaxArray; }
            set { dtTaxArray = value; }
        }

        public DataTable DTTROOMTAX
        {
            get { return dtTRoomTax; }
            set { dtTRoomTax = value; }
        }
        public DataTable DTTEXTRA
        {
            get { return dtTExtra; }
            set { dtTExtra = value; }
        }
        public DataTable DTTROOM
        {
            get { return dtTRoom; }
            set { dtTRoom = value; }
        }
        public DataTable DTSPITEMTAX
        {
            get { return dtSpItemTax; }
            set { dtSpItemTax = value; }
        }
        /// <param name="C_Chr_Trn_Ty_Id">TransactionType (R/M/P/C)</param>
        /// <param name="C_IND">Indicator (F/C)</param>
        /// <param name="C_Tax_Structure_Id">Tax structure id</param>
        /// <param name="C_Amt">Charge amount</param>
        /// <param name="C_Revenue_Id">Revenue id</param>
        /// <param name="C_Account_Dt">Account date</param>
        /// <param name="C_OUTLET_ID">Outlet id</param>
        /// <param name="C_Ref_Bill_No">Reference bill no</param>      
        /// <param name="C_ROOM_NO">Room no.</param>
        /// <param name="C_REG_NO">Registration no.</param>
        /// <param name="C_FOLIO_NO">Folio no.</param>
        /// <param name="Tax_App_Ind">Indicator for AR/AP, 0-AR, 1-AP</param>
        /// <param name="sDipTaxs">Applicable Tax Details for which tax per will be considered as 0, e.g., 'HBC','KKC'</param>
        /// <param name="C_RRT_AMT">Room rent for which (Rack rate amount)RRT amount needs to be applied along with taxes of charge</param>
        /// <param name="Consider_Taxper_Of_RRT_TaxStId">Tax Structure Id In Which tax per needs to be fetch based upon RRT</param>
        /// <param name="C_Disc_Amt">Charge discount amount</param>
        /// <param name="bCreateForReservation">Boolean value to determine whether called from reservation or not</param>
        /// <param name="bCheckIn">Integer value to determine whether called from checkin or not, 0 - Check in - 1  Pre check in or walk in , 2 - Not generated throgh check in and it would be check in later, used in RS_PRECHK_INV.aspx.cs and not used anywhere else, should not be used anywhere else</param>

        public double fnTaxCalculationExcl(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Chr_Trn_Ty_Id, string C_IND, string C_Tax_Structure_Id, double C_Amt, string C_Revenue_Id, string C_Account_Dt, string C_OUTLET_ID, Int64 C_Ref_Bill_No, string C_ROOM_NO, Int64 C_REG_NO, DataTable dtDispGrd, Int64 C_FOLIO_NO, double C_Disc_Amt, int Tax_App_Ind = 0, string sDipTaxs = "", double C_RRT_AMT = 0, string Consider_Taxper_Of_RRT_TaxStId = "", bool bCreateForReservation = false, int bCheckIn = 0)
        {
            // Returns the tax share of C_Amt as if C_Amt already included tax, capped by the sum
            // of the per-tax amounts computed here. With C_IND "F" it also posts each tax as a
            // database row; otherwise it can fill dtDispGrd with one name/value line per tax.
            string strSQL = "";
            string C_Tax_ID = "", cTemp = "";
            double C_Tax_Per = 0, NTAX_AMT = 0;
            int C_Srno = 0;
            //For offset currdtm
            string cOffset = string.Empty;

            clsCreateTariff objclsCreateTariff = new clsCreateTariff();
            objclsCreateTariff.DB_TYPE = Db_Type;
            // The company's offset setting decides which clock stamps UPDATE_DT: an empty offset
            // means the database server's local time, otherwise the server time shifted to that
            // offset.
            cOffset = objclsCreateTariff.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());

            if (cOffset.Trim() == "")
            {
                // Style 101 gives mm/dd/yyyy and style 114 gives hh:mi:ss:mmm, so CURDTTM is a
                // date, a space and a time with milliseconds.
                strSQL = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
            }
            else
            {
                strSQL = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + cOffset.Trim() + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + cOffset.Trim() + "')),114),12) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
            }

            DataTable dt = objConn.GetDT(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
            string currdate = "";
            string base_currency_id = "";
            int val_amt_decimal_places = 0;

            // With no company row, currdate stays empty and amounts round to whole units, because
            // the decimal count stays 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                currdate = dt.Rows[0]["CURDTTM"].ToString().Trim();
                base_currency_id = dt.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                val_amt_decimal_places = Convert.ToInt32(dt.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            string sTAX_ID = "";
            Int64 C_SNO = 0;
            double C_T_A = 0;
            double TAX_AMT = 0;
            double C_T_P = 0;
            string C_Revenue_Nm = "";
            double C_Temp_Per = 0;
            int C_BInD = 0;
            Int64 C_MaxSno = 0;
            string C_Target_Tax_ID = "";


            // sTAX_ID keeps the caller's revenue id, because C_Revenue_Id is later overwritten
            // with each tax's own revenue id.
            sTAX_ID = C_Revenue_Id;
            // C_SNO counts the rows in dtTaxArray, starting at 1 for the VAL row, so the target
            // search below scans only amounts already computed.
            C_SNO = 1;

            DataTable dtTaxStruc = new DataTable();
            DataTable dtTaxtarget = new DataTable();
            // The grid must not already hold TAXNM or TAXVAL, since adding a column with an
            // existing name throws.
            if (dtDispGrd != null)
            {
                dtDispGrd.Columns.Add("TAXNM");
                dtDispGrd.Columns.Add("TAXVAL");
            }

            // Row VAL carries the charge itself, so taxes levied on the charge find their base
            // under that id.
            dtTaxArray = new DataTable();
            dtTaxArray.Rows.Clear();
            dtTaxArray.Columns.Clear();
            dtTaxArray.Columns.Add("TaxId");
            dtTaxArray.Columns.Add("TaxAmount");
            DataRow dr1 = null;
            dr1 = dtTaxArray.NewRow();
            dr1["TaxId"] = "VAL";
            dr1["TaxAmount"] = C_Amt;
            dtTaxArray.Rows.Add(dr1);

            // Taxes are taken in TAX_STRUCT_SRNO order, and the order matters: a tax can draw only
            // on amounts of taxes placed before it.
            strSQL = "SELECT ISNULL(TAX_ID,'') AS TAX_ID,ISNULL(TAX_PER,0) AS TAX_PER, ISNULL(TAX_STRUCT_SRNO,0) AS TAX_STRUCT_SRNO FROM FO_TAX_STRUCTURE_DETAIL WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND TAX_STRUCT_ID = '" + C_Tax_Structure_Id + "' ORDER BY TAX_STRUCT_SRNO";
            dtTaxStruc = objConn.GetDT(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);

            if (dtTaxStruc != null && dtTaxStruc.Rows.Count > 0)
            {
                for (int i = 0; i < dtTaxStruc.Rows.Count; i++)
                {
                    C_Tax_ID = dtTaxStruc.Rows[i]["TAX_ID"].ToString().Trim();
                    C_Tax_Per = Convert.ToDouble(dtTaxStruc.Rows[i]["TAX_PER"].ToString().Trim());
                    C_Srno = Convert.ToInt32(dtTaxStruc.Rows[i]["TAX_STRUCT_SRNO"].ToString().Trim());

                    // For AP (Tax_App_Ind 1), a tax whose id appears quoted in sDipTaxs gets rate
                    // 0. The quotes stop partial ids from matching, so KK does not match 'KKC'.
                    if (Tax_App_Ind == 1)
                    {
                        cTemp = sDipTaxs;

                        int ipos = sDipTaxs.IndexOf("'" + C_Tax_ID + "'", StringComparison.Ordinal);
                        if (ipos >= 0)
                        {
                            C_Tax_Per = 0;
                        }
                    }

                    // C_T_A is the taxable base of this tax and is rebuilt from zero for each tax.
                    C_T_A = 0;

                    // Each applicable target row names an amount this tax is levied on (VAL or an
                    // earlier tax) and the share of it to use.
                    strSQL = "SELECT TARGET_TAX_ID, ISNULL(TR_PR,0) AS TR_PR, ISNULL(A_IND,0) AS A_IND, ISNULL(B_IND,0) AS B_IND  FROM FO_TAX_STRUCTURE_TARGET WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND TAX_STRUCT_SRNO = " + C_Srno + " AND TAX_STRUCT_ID = '" + C_Tax_Structure_Id + "' AND APPL_IND = 1";
                    dtTaxtarget = objConn.GetDT(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (dtTaxtarget != null && dtTaxtarget.Rows.Count > 0)
                    {
                        for (int j = 0; j < dtTaxtarget.Rows.Count; j++)
                        {
                            C_Target_Tax_ID = dtTaxtarget.Rows[j]["TARGET_TAX_ID"].ToString().Trim();
                            C_Temp_Per = Convert.ToDouble(dtTaxtarget.Rows[j]["TR_PR"].ToString().Trim());
                            C_BInD = Convert.ToInt32(dtTaxtarget.Rows[j]["A_IND"].ToString().Trim());

                            // Every row with a matching id adds its amount scaled by TR_PR, or the
                            // full amount when TR_PR is 0, and A_IND 1 adds C_Disc_Amt once per
                            // match. Example: VAL 1000 with TR_PR 50 adds 500 to the base.
                            for (int M = 0; M < C_SNO; M++)
                            {
                                if (C_Target_Tax_ID == dtTaxArray.Rows[M]["TaxId"].ToString().Trim())
                                {
                                    double qty = 0;
                                    if (dtTaxArray.Rows[M]["TaxAmount"].ToString().Trim() != "")
                                    {
                                        qty = Convert.ToDouble(dtTaxArray.Rows[M]["TaxAmount"].ToString().Trim());
                                    }

                                    if (C_Temp_Per != 0)
                                    {
                                        TAX_AMT = qty * (C_Temp_Per / 100);
                                    }
                                    else
                                    {
                                        TAX_AMT = qty;
                                    }

                                    if (C_BInD == 1)
                                    {
                                        C_T_A += TAX_AMT + C_Disc_Amt;
                                    }
                                    else
                                    {
                                        C_T_A += TAX_AMT;
                                    }
                                }
                            }

                        }
                    }

                    // TAX_PER AS PER SLAB 
                    if (C_T_A != 0)
                    {
                        // A slab is looked up only for a nonzero base, and -1 means no slab
                        // applies. An excluded tax keeps its rate of 0 even when a slab matches.
                        double dTaxPerSlap = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, C_Tax_ID, C_T_A);
                        if (dTaxPerSlap != -1 && !(Tax_App_Ind == 1 && sDipTaxs.IndexOf("'" + C_Tax_ID + "'", StringComparison.Ordinal) >= 0))
                            C_Tax_Per = dTaxPerSlap;
                    }

                    // Example: base 1000 at 10% with 2 decimals gives 100.00; a following 5% tax
                    // that targets it in full gets base 100 and amount 5.00.
                    C_T_P = Math.Round(C_T_A * C_Tax_Per / 100, val_amt_decimal_places);

                    // Outside posting mode the result goes only to the display grid, labelled with
                    // the tax's short name; when that name is missing or blank, TAXNM is left
                    // unset.
                    if (C_IND != "F")
                    {
                        if ((dtDispGrd != null))
                        {
                            DataRow drr = dtDispGrd.NewRow();

                            strSQL = "Select Tax_Shrt_Nm from FO_TAX Where Company_Id = '" + Company_Id.Trim() + "' and Tax_Id = '" + C_Tax_ID + "'";
                            DataTable dtTaxShrtNm = null;
                            dtTaxShrtNm = objConn.GetDT(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);

                            if (dtTaxShrtNm != null && dtTaxShrtNm.Rows.Count > 0)
                            {
                                if (dtTaxShrtNm.Rows[0]["Tax_Shrt_Nm"].ToString().Trim() != "")
                                    drr["TAXNM"] = dtTaxShrtNm.Rows[0]["Tax_Shrt_Nm"].ToString().Trim();
                            }
                            drr["TAXVAL"] = C_T_P;
                            dtDispGrd.Rows.Add(drr);
                        }
                    }

                    // Posting mode writes the tax as its own transaction, using the revenue id
                    // looked up from the tax.
                    if (C_IND == "F")
                    {
                        //fetch C_Revenue_Id AS PER TAX_ID

                        strSQL = "SELECT ISNULL(REVENUE_ID,'') AS REVENUE_ID FROM FO_TAX WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND TAX_ID = '" + C_Tax_ID + "'";
                        // This replaces the parameter for the rest of the call, so the rows below
                        // and later taxes use the tax's revenue, not the charge's.
                        C_Revenue_Id = objConn.GetStr(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);

                        string strSqlQry = "";
                        int RetVal = 0;
                        // Types G, P and R post to a room transaction table, and G also gets a
                        // guest charge row below; other types post nothing here.
                        if ((C_Chr_Trn_Ty_Id == "G" || C_Chr_Trn_Ty_Id == "P" || C_Chr_Trn_Ty_Id == "R"))
                        {
                            // The flags pick the table. Neither reservation nor check-in gives
                            // FC_ROOM_TRN, check-in 1 gives FC_ROOM_TRN_RS1, and anything else
                            // (reservation, or check-in 2) gives FC_ROOM_TRN_RS. The insert below
                            // makes the same choice, so both must stay in step.
                            if (bCreateForReservation == false && bCheckIn == 0)
                            {
                                strSQL = "SELECT MAX(SNO) AS MAXSNO FROM  FC_ROOM_TRN WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND REG_NO = " + C_REG_NO + "";
                            }
                            else if (bCreateForReservation == false && bCheckIn == 1)
                            {
                                strSQL = "SELECT MAX(SNO) AS MAXSNO FROM  FC_ROOM_TRN_RS1 WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND REG_NO = " + C_REG_NO + "";
                            }
                            else
                            {
                                strSQL = "SELECT MAX(SNO) AS MAXSNO FROM  FC_ROOM_TRN_RS WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND REG_NO = " + C_REG_NO + "";
                            }

                            DataTable dtMaxSno = objConn.GetDT(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            // The new row takes the next serial number after the highest one for
                            // this registration. With no rows MAX is null, the value stays at its
                            // prior value (0 at first), and the row gets SNO 1.
                            if (dtMaxSno != null && dtMaxSno.Rows.Count > 0)
                            {
                                if (dtMaxSno.Rows[0]["MAXSNO"].ToString().Trim() != "")
                                    C_MaxSno = Convert.ToInt64(dtMaxSno.Rows[0]["MAXSNO"].ToString().Trim());
                            }
                            else
                            {
                                C_MaxSno = 0;
                            }

                            Hashtable htInsRec = new Hashtable();
                            htInsRec.Add("COMPANY_ID", Company_Id.Trim());
                            htInsRec.Add("REG_NO", C_REG_NO);
                            htInsRec.Add("SNO", C_MaxSno + 1);
                            htInsRec.Add("SPLIT_SNO", 0);
                            htInsRec.Add("ROOM_NO", C_ROOM_NO);
                            htInsRec.Add("TRN_IND", "C");
                            htInsRec.Add("TRN_DT", C_Account_Dt);
                            // Outlet and folio are included only when given, meaning a non-empty
                            // outlet id and a non-zero folio number.
                            if (C_OUTLET_ID != "")
                            {
                                htInsRec.Add("OUTLET_ID", C_OUTLET_ID);
                            }
                            if (C_FOLIO_NO != 0)
                                htInsRec.Add("FOLIO_NO", C_FOLIO_NO);
                            htInsRec.Add("TAX_ID", sTAX_ID);
                            // T_Id is written only for the ordinary check-in mode 0.
                            if (bCheckIn == 0)
                                htInsRec.Add("T_Id", C_Tax_ID);
                            // T_P holds the rate actually used (after exclusion and slab), T_A the
                            // base and AMT the rounded tax amount.
                            htInsRec.Add("T_P", C_Tax_Per);
                            htInsRec.Add("T_A", C_T_A);
                            if (C_Revenue_Id != "" && C_Revenue_Id != null)
                            {
                                htInsRec.Add("REVENUE_ID", C_Revenue_Id);
                            }
                            strSQL = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND REVENUE_ID = '" + C_Revenue_Id + "'";
                            C_Revenue_Nm = objConn.GetStr(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (C_Revenue_Nm != "")
                            {
                                htInsRec.Add("REVENUE_NM", C_Revenue_Nm);
                            }
                            htInsRec.Add("DRCR_IND", 1);
                            htInsRec.Add("AMT", Math.Round(C_T_P, val_amt_decimal_places));

                            htInsRec.Add("REF_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                            htInsRec.Add("REF_BILL_NO", C_Ref_Bill_No);
                            htInsRec.Add("SPLIT_BILL_SNO", 1);


                            htInsRec.Add("UPDATE_BY", UserID);
                            htInsRec.Add("UPDATE_DT", currdate);
                            if (bCreateForReservation == false && bCheckIn == 0)
                            {
                                strSqlQry = cDbUntility.wInsertQry("FC_ROOM_TRN", htInsRec);
                            }
                            else if (bCreateForReservation == false && bCheckIn == 1)
                            {
                                strSqlQry = cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", htInsRec);
                            }
                            else
                            {
                                strSqlQry = cDbUntility.wInsertQry("FC_ROOM_TRN_RS", htInsRec);
                            }

                            RetVal = objConn.InsUpdDel(Db_Type, strSqlQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        }

                        if (bCreateForReservation == false && bCheckIn == 0)
                        {
                            // Only the ordinary mode records a guest charge detail, and only for M
                            // and G; TRN_SNO is the tax's 1-based position in the structure.
                            if ((C_Chr_Trn_Ty_Id == "M" || C_Chr_Trn_Ty_Id == "G"))
                            {
                                Hashtable htdata = new Hashtable();
                                htdata.Add("COMPANY_ID", Company_Id.Trim());
                                htdata.Add("CHR_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                                htdata.Add("CHR_TRN_NO", C_Ref_Bill_No);
                                htdata.Add("TRN_SNO", i + 1);
                                htdata.Add("OUTLET_ID", C_OUTLET_ID);

                                if (C_Revenue_Id != "")
                                {
                                    htdata.Add("REVENUE_ID", C_Revenue_Id);
                                }
                                strSQL = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND REVENUE_ID = '" + C_Revenue_Id + "'";
                                C_Revenue_Nm = objConn.GetStr(Db_Type, strSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (C_Revenue_Nm != "")
                                {
                                    htdata.Add("REVENUE_NM", C_Revenue_Nm);
                                }

                                htdata.Add("TAX_ID", C_Tax_ID);
                                htdata.Add("TAX_AMT", C_T_P);
                                htdata.Add("TRN_DT", C_Account_Dt);
                                strSqlQry = cDbUntility.wInsertQry("FC_GUEST_CHR_DET", htdata);
                                RetVal = objConn.InsUpdDel(Db_Type, strSqlQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            }
                        }
                    }

                    // Appending the amount lets later taxes in the structure use this tax as their
                    // target, and NTAX_AMT sums the rounded amounts.
                    C_SNO++;
                    DataRow dr = dtTaxArray.NewRow();
                    dr["TaxId"] = C_Tax_ID.Trim();
                    dr["TaxAmount"] = C_T_P;
                    dtTaxArray.Rows.Add(dr);

                    NTAX_AMT = NTAX_AMT + Math.Round(C_T_P, val_amt_decimal_places);
                }
            }

            double CONSIDER_RRT_TAX_FOR_INC_TOT = 0;
            // sVall is the effective rate of the whole structure as a percentage of the base, for
            // example 10.5 for a 10% tax plus a 5% tax on it.
            double sVall = FnGetNetTaxPerNewExcl(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, C_Amt, Tax_App_Ind, sDipTaxs, "");

            // When a rack-rate structure and amount are given, the rate comes from that structure
            // at C_RRT_AMT, and the result is not capped by NTAX_AMT.
            if (Consider_Taxper_Of_RRT_TaxStId != "" && C_RRT_AMT != 0)
            {
                sVall = FnGetNetTaxPerNewExcl(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Consider_Taxper_Of_RRT_TaxStId, C_RRT_AMT, Tax_App_Ind, sDipTaxs, Consider_Taxper_Of_RRT_TaxStId);
                // C_Amt is treated as tax-inclusive: with C_Amt 1180 and sVall 18, 1180*100/118 =
                // 1000, so 180 is returned.
                CONSIDER_RRT_TAX_FOR_INC_TOT = Math.Round(C_Amt * 100 / (100 + sVall), val_amt_decimal_places);
                CONSIDER_RRT_TAX_FOR_INC_TOT = C_Amt - CONSIDER_RRT_TAX_FOR_INC_TOT;
                return CONSIDER_RRT_TAX_FOR_INC_TOT;
            }
            else
            {
                CONSIDER_RRT_TAX_FOR_INC_TOT = Math.Round(C_Amt * 100 / (100 + sVall), val_amt_decimal_places);
                CONSIDER_RRT_TAX_FOR_INC_TOT = C_Amt - CONSIDER_RRT_TAX_FOR_INC_TOT;
                // The inclusive split is capped at the tax summed above; in the example, a summed
                // tax of 150 makes the method return 150, not 180.
                if (CONSIDER_RRT_TAX_FOR_INC_TOT > NTAX_AMT)
                    CONSIDER_RRT_TAX_FOR_INC_TOT = NTAX_AMT;

                return Math.Round(CONSIDER_RRT_TAX_FOR_INC_TOT, val_amt_decimal_places);
            }

        }

        /// <summary>
        /// Returns the TAX_PER of the slab that contains C_Temp_Amt for this tax. It returns -1
        /// when the structure has no E_ID, no slab matches, the slab rate is blank or any step
        /// throws, and callers treat -1 as "keep the structure rate".
        /// </summary>
        public double fnRetTaxPerAsPerSlab(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Tax_Structure_Id, string TaxId, double C_Temp_Amt)
        {
            string strSqlQry = "";
            DataTable dtTax = new DataTable();
            DataTable dtTaxSlap = new DataTable();
            double Rtax = -1;

            try
            {
                strSqlQry = " SELECT ISNULL(E_ID,'') AS E_ID FROM FO_TAX_STRUCTURE WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND TAX_STRUCT_ID ='" + C_Tax_Structure_Id + "'";

                dtTax = objConn.GetDT(Db_Type, strSqlQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
                // Slabs are consulted only when the structure has a non-blank E_ID.
                if ((dtTax != null) && dtTax.Rows.Count > 0 && dtTax.Rows[0]["E_Id"].ToString().Trim() != "")
                {
                    // BETWEEN includes both ends, so 1000 falls in a 0 to 1000 slab, and the
                    // amount is written into the SQL as text. With overlapping slabs the first row
                    // returned wins, and the query sets no order.
                    strSqlQry = "SELECT TAX_PER AS TAX_PER, TAX_AMT AS TAX_AMT FROM FO_TAX_STRUCTURE_SLB WHERE COMPANY_ID ='" + Company_Id.Trim() + "' AND STR_ID ='" + C_Tax_Structure_Id.Trim() + "' AND TAX_ID ='" + TaxId.Trim() + "' and " + C_Temp_Amt + " BETWEEN  SLB_FR AND SLB_TO ";
                    dtTaxSlap = objConn.GetDT(Db_Type, strSqlQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if ((dtTaxSlap != null) && dtTaxSlap.Rows.Count > 0)
                    {
                        if (dtTaxSlap.Rows[0]["Tax_Per"].ToString().Trim() != "")
                        {
                            Rtax = Convert.ToDouble(dtTaxSlap.Rows[0]["Tax_Per"].ToString().Trim());
                        }
                        return Rtax;
                    }
                    //Tax amount of the slab is not considered, only the tax percentage is used
                }
                return Rtax;
            }
            catch (Exception)
            {
                // Any failure, such as a bad value in TAX_PER, yields -1, so the caller falls back
                // to the structure rate.
                return Rtax = -1;
            }
        }

        /// <summary>
        /// Works out the effective tax rate of structure cTiD as a percentage of the base by
        /// chaining each tax's rate through its targets, not by computing amounts.
        /// fnTaxCalculationExcl divides by 100 plus this rate.
        /// </summary>
        public double FnGetNetTaxPerNewExcl(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string cTiD, double dTariffChargeAmt, int Tax_App_Ind = 0, string sDipTaxs = "", string Consider_Taxper_Of_RRT_TaxStId = "")
        {

            string sQry = "";
            double C_Tax_Per = 0, C_Tax_Amt = 0, dGrossTax = 0, dNetTax = 0, dTaxPer = 0;
            string sCurrId = "";
            int iCurrDecimalPl = 0;
            int EnableGst = 0;

            // Only IN_GST_IND affects the result here; it enables the rack-rate GST lookup below.
            sQry = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT,ISNULL(IN_GST_IND,0) AS IN_GST_IND  FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
            DataTable dttemp = objConn.GetDT(Db_Type, sQry, SqlCon, SqlCmd, OrlCon, OrlCmd);

            if ((dttemp != null) && dttemp.Rows.Count > 0)
            {
                sCurrId = dttemp.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                iCurrDecimalPl = Convert.ToInt32(dttemp.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                EnableGst = Convert.ToInt32(dttemp.Rows[0]["IN_GST_IND"].ToString().Trim());
            }

            sQry = " Select Tax_Struct_id, Tax_Id,Tax_per,tax_struct_srno " + " From FO_Tax_Structure_Detail" + " where  company_id = '" + Company_Id.Trim() + "'" + " and tax_struct_id = '" + cTiD.Trim() + "' Order by tax_struct_srno";
            DataTable dtTax = objConn.GetDT(Db_Type, sQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if ((dtTax != null) && dtTax.Rows.Count > 0)
            {
                for (int i = 0; i < dtTax.Rows.Count; i++)
                {
                    string ctaxid = dtTax.Rows[i]["TAX_ID"].ToString().Trim();
                    dGrossTax = 0;
                    if (dtTax.Rows[i]["TAX_PER"].ToString().Trim() != "")
                    {
                        dGrossTax = Convert.ToDouble(dtTax.Rows[i]["TAX_PER"].ToString().Trim());
                    }

                    // Rates are swapped for slab or GST rates only when an amount is given. The
                    // slab is picked by the whole charge amount, not by a per-tax base as in
                    // fnTaxCalculationExcl.
                    if (dTariffChargeAmt != 0)
                    {
                        C_Tax_Amt = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, cTiD.Trim(), ctaxid, dTariffChargeAmt);
                        if (C_Tax_Amt != -1)
                            dGrossTax = C_Tax_Amt;

                        if (EnableGst == 1 && Consider_Taxper_Of_RRT_TaxStId != "")
                        {
                            // When fnGetNetTaxPerGST returns anything but -1, that value becomes
                            // this tax's rate.
                            double dTaxPerForRRT = fnGetNetTaxPerGST(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Consider_Taxper_Of_RRT_TaxStId, false, true, dTariffChargeAmt, "R", 0, "", 0, "", ctaxid, false);
                            if (dTaxPerForRRT != -1)
                                dGrossTax = dTaxPerForRRT;
                        }
                    }

                    // Exclusion comes last, so an excluded tax stays at 0 whatever slab or GST
                    // rate was found.
                    if (Tax_App_Ind == 1)
                    {
                        int ipos = sDipTaxs.IndexOf("'" + ctaxid + "'", StringComparison.Ordinal);
                        if (ipos >= 0)
                        {
                            dGrossTax = 0;
                        }
                    }

                    // C_Tax_Amt collects this tax's effective percentage; a tax with no applicable
                    // targets adds 0.
                    C_Tax_Amt = 0;

                    string strQry = "select target_tax_id,tr_pr,b_ind from FO_Tax_Structure_target " + " where company_id = '" + Company_Id.Trim() + "'" + " and tax_struct_id = '" + (dtTax.Rows[i]["Tax_Struct_id"].ToString().Trim()) + "'" + " and tax_struct_srno = '" + (dtTax.Rows[i]["tax_struct_srno"].ToString().Trim()) + "'" + " and appl_ind = 1 order by tax_struct_srno ";

                    DataTable dttaxper = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);

                    if ((dttaxper != null) && dttaxper.Rows.Count > 0)
                    {
                        for (int j = 0; j < dttaxper.Rows.Count; j++)
                        {
                            C_Tax_Per = 0;
                            if (dttaxper.Rows[j]["tr_pr"].ToString().Trim() != "")
                                dTaxPer = Convert.ToDouble(dttaxper.Rows[j]["tr_pr"].ToString().Trim());

                            // A zero share means the full target, which matches how
                            // fnTaxCalculationExcl treats TR_PR 0.
                            if (dTaxPer == 0)
                                dTaxPer = 100;

                            if (dttaxper.Rows[j]["target_tax_id"].ToString().Trim() == "VAL")
                            {
                                // On VAL the rate applies directly: 10% with TR_PR 100 gives 10.
                                C_Tax_Per = dGrossTax * dTaxPer / 100;
                                C_Tax_Per = Math.Round(C_Tax_Per, 2);
                                C_Tax_Amt = C_Tax_Amt + (C_Tax_Per);
                            }
                            else
                            {
                                // On another tax, the target's rate comes from its structure
                                // detail row, not from any slab, giving a rate of a rate. Example:
                                // 5% on a 10% tax with TR_PR 100 gives 10*5*100/100/100 = 0.5.
                                DataRow[] cDTROW = (dtTax.Select("Tax_Id='" + (dttaxper.Rows[j]["target_tax_id"].ToString().Trim()) + "'"));
                                if (cDTROW.Length > 0)
                                {
                                    double dXtraTax = 0;
                                    if (cDTROW[0]["Tax_per"].ToString().Trim() != "")
                                        dXtraTax = Convert.ToDouble(cDTROW[0]["Tax_per"].ToString().Trim());

                                    C_Tax_Per = dXtraTax * dGrossTax * dTaxPer / 100 / 100;
                                    // Each contribution is rounded to 2 places whatever the
                                    // company's VAL_DECIM_LIMIT is.
                                    C_Tax_Per = Math.Round(C_Tax_Per, 2);
                                    C_Tax_Amt = C_Tax_Amt + (C_Tax_Per);
                                }
                            }
                        }
                    }

                    dGrossTax = C_Tax_Amt;
                    // dNetTax sums the effective percentages of all taxes, for example 10 + 0.5 =
                    // 10.5.
                    dNetTax = dNetTax + (C_Tax_Amt);
                }
            }

            return dNetTax;
        }

    }
}
