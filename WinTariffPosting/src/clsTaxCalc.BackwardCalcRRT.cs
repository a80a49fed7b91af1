/*
 * Computes the total tax on a charge from a tax structure, where each tax's base is a sum taken
 * from a running list of earlier amounts. Company settings are read first, and then the
 * structure's taxes are walked in serial order. For each tax, the code looks up its target rows,
 * adds up the matching earlier entries, applies its percent, and appends its own amount to the
 * list so that later taxes can build on it. The list is held in the dtTaxArray field, which is
 * rebuilt on each call and seeded with a VAL row. Display rows may be added to a caller's grid,
 * and the rounded amounts are summed into the return value.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace WinTariffPosting
{
    public partial class clsTaxCalc
    {
        #region function which gets the Tax Amount according to the Basic Amount

        /// <summary>
        /// Returns the sum of every tax amount, each rounded to the company decimal limit. A target
        /// that points at the VAL row uses C_RACK_RATE as its base rather than C_Amt. C_IND "F"
        /// adds display rows. Tax_appl_Ind 1 zeroes every tax whose quoted id appears in
        /// Diplomat_Appl_Taxes.
        /// </summary>
        public double fnTaxCalculationBackwardsRRT(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd,
            string C_Chr_Trn_Ty_Id, string C_IND, string C_Tax_Structure_Id, double C_Amt, string C_Revenue_Id, string C_Account_Dt,
            string C_OUTLET_ID, long C_Ref_Bill_No, string C_ROOM_NO, long C_REG_NO, DataTable dtDispGrd, long C_FOLIO_NO, double C_Disc_Amt, double C_RACK_RATE,
            int Tax_appl_Ind = 0, string Diplomat_Appl_Taxes = "")
        {
            string Sql = "";
            string SysDateTime = "";
            string squery = "";
            string BasCurr = "";
            int D_Lmt = 0;
            int In_Gst_Ind = 0;
            clsCreateTariff objTrf = new clsCreateTariff();
            objTrf.DB_TYPE = Db_Type;

            string sTimeZoneOffSet = String.Empty;
            // An empty offset reads the database server's own clock. Otherwise SWITCHOFFSET shifts
            // the current time to the configured offset.
            sTimeZoneOffSet = objTrf.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());
            if (sTimeZoneOffSet.Trim() == "")
            {
                Sql = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, " +
                    "ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID," +
                    "ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT," +
                    "ISNULL(In_GST_IND,0) AS In_GST_IND" +
                    " FROM MST_COMPANY WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'";
            }
            else
            {
                Sql = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(sTimeZoneOffSet.Trim()) + "')),101) + ' ' + " +
                       "LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(sTimeZoneOffSet.Trim()) + "')),114),12) AS CURDTTM, " +
                       "ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID," +
                       "ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT," +
                       "ISNULL(In_GST_IND,0) AS In_GST_IND" +
                       " FROM MST_COMPANY WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'";
            }

            // If the company row is missing, D_Lmt and In_Gst_Ind stay 0. Amounts then round to
            // whole units and the slab lookup is skipped.
            DataTable dtSysDtTm = objConn.GetDT(Db_Type, Sql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtSysDtTm != null && dtSysDtTm.Rows.Count > 0)
            {
                SysDateTime = dtSysDtTm.Rows[0]["CURDTTM"].ToString().Trim();
                BasCurr = dtSysDtTm.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                D_Lmt = Convert.ToInt32(dtSysDtTm.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                In_Gst_Ind = Convert.ToInt32(dtSysDtTm.Rows[0]["In_GST_IND"].ToString().Trim());
            }

            string RvId = "";
            long Tms = 0;
            double Txamt = 0;
            double Tmp_Txamt = 0;
            double TotTxamt = 0;
            string TxId = "";
            double TxPr = 0;
            int Tx_Strt_Srno = 0;
            string TarTx = "";
            double TarTxPr = 0;
            int TarAind = 0;
            int TarBind = 0;
            double CalTxPer = 0; double Tmp_Per = 0; double TotTrPer = 0;
            RvId = C_Revenue_Id;
            // Tms counts the rows in dtTaxArray. It starts at 1 for the VAL row, and the target
            // scan uses it as its upper bound.
            Tms = 1;
            DataTable dtTaxst = new DataTable();
            DataTable dtTaxsTar = new DataTable();

            if (dtDispGrd != null)
            {
                // DataColumnCollection.Add throws if the grid already has a column of that name,
                // so a grid must not be passed in a second time.
                dtDispGrd.Columns.Add("TAXNM");
                dtDispGrd.Columns.Add("TAXVAL");
            }


            // The field is replaced on every call, so the list holds only the taxes of this
            // calculation.
            dtTaxArray = new DataTable();
            dtTaxArray.Rows.Clear();
            dtTaxArray.Columns.Clear();
            dtTaxArray.Columns.Add("TaxId");
            dtTaxArray.Columns.Add("TaxAmount");

            DataRow dr = null;
            dr = dtTaxArray.NewRow();
            // The VAL row stores C_Amt, but the base calculation reads C_RACK_RATE whenever a
            // target matches this first row.
            dr["TaxId"] = "VAL";
            dr["TaxAmount"] = C_Amt;
            dtTaxArray.Rows.Add(dr);

            // Serial order matters because a tax can only draw on rows already in the list. A
            // target pointing at a later tax finds no match and adds nothing.
            Sql = "SELECT ISNULL(TAX_ID,'') AS TAX_ID,ISNULL(TAX_PER,0) AS TAX_PER, ISNULL(TAX_STRUCT_SRNO,0) AS TAX_STRUCT_SRNO " +
            "FROM FO_TAX_STRUCTURE_DETAIL WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND TAX_STRUCT_ID = '" + fnSqlStr(C_Tax_Structure_Id) + "' ORDER BY TAX_STRUCT_SRNO";
            dtTaxst = objConn.GetDT(Db_Type, Sql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtTaxst != null && dtTaxst.Rows.Count > 0)
            {
                for (int k = 0; k < dtTaxst.Rows.Count; k++)
                {
                    TxId = dtTaxst.Rows[k]["TAX_ID"].ToString().Trim();
                    TxPr = Convert.ToDouble(dtTaxst.Rows[k]["TAX_PER"].ToString().Trim());
                    Tx_Strt_Srno = Convert.ToInt32(dtTaxst.Rows[k]["TAX_STRUCT_SRNO"].ToString().Trim());
                    // Exemption matches when Diplomat_Appl_Taxes contains the quoted id such as
                    // 'T1', alone or within a list of several ids. An exempt tax still
                    // gets a row with amount 0, so later taxes targeting it add 0.
                    if (Tax_appl_Ind == 1)
                    {
                        int t_Indx = Diplomat_Appl_Taxes.IndexOf("'" + TxId + "'", StringComparison.Ordinal);
                        if (t_Indx >= 0)
                        {
                            TxPr = 0;
                        }
                    }
                    Txamt = 0;

                    // Only targets with APPL_IND 1 take part. Each one names an earlier entry, a
                    // share percent (TR_PR) and the B_IND switch.
                    Sql = "SELECT TARGET_TAX_ID, ISNULL(TR_PR,0) AS TR_PR, ISNULL(A_IND,0) AS A_IND, ISNULL(B_IND,0) AS B_IND  " +
                    "FROM FO_TAX_STRUCTURE_TARGET WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND TAX_STRUCT_SRNO = " + Tx_Strt_Srno + " " +
                    "AND TAX_STRUCT_ID = '" + fnSqlStr(C_Tax_Structure_Id) + "' AND APPL_IND = 1";
                    dtTaxsTar = objConn.GetDT(Db_Type, Sql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (dtTaxsTar != null && dtTaxsTar.Rows.Count > 0)
                    {
                        for (int z = 0; z < dtTaxsTar.Rows.Count; z++)
                        {
                            TarTx = dtTaxsTar.Rows[z]["TARGET_TAX_ID"].ToString().Trim();
                            TarTxPr = Convert.ToDouble(dtTaxsTar.Rows[z]["TR_PR"].ToString().Trim());
                            TarAind = Convert.ToInt32(dtTaxsTar.Rows[z]["A_IND"].ToString().Trim());
                            TarBind = Convert.ToInt32(dtTaxsTar.Rows[z]["B_IND"].ToString().Trim());
                            // Every row with a matching TaxId adds to the base, so an id that
                            // appears twice in the structure is counted twice.
                            for (int j = 0; j < Tms; j++)
                            {
                                if (TarTx == dtTaxArray.Rows[j]["TaxId"].ToString().Trim())
                                {
                                    if (TarBind == 1)
                                    {
                                        Tmp_Per = 0;
                                        if (dtTaxArray.Rows[j]["TaxAmount"].ToString().Trim() != "")
                                        {
                                            Tmp_Per = Convert.ToDouble(dtTaxArray.Rows[j]["TaxAmount"].ToString().Trim());
                                        }
                                        if (TarTxPr != 0)
                                        {
                                            // Example: rack rate 1000 with TR_PR 0 gives a base of
                                            // 1000, while TR_PR 50 gives 500. A zero share percent
                                            // means the full amount, not none.
                                            if (j == 0)
                                                CalTxPer = C_RACK_RATE * (TarTxPr / 100);
                                            else
                                                CalTxPer = Tmp_Per * (TarTxPr / 100);
                                        }
                                        else
                                        {
                                            if (j == 0)
                                                CalTxPer = C_RACK_RATE;
                                            else
                                                CalTxPer = Tmp_Per;
                                        }
                                        Txamt = Txamt + CalTxPer;
                                    }
                                    else
                                    {
                                        // A target whose B_IND is not 1 adds nothing to the base.
                                        TarTxPr = 0;
                                    }
                                }
                            }
                        }
                    }

                    if (In_Gst_Ind == 1)
                    {
                        double slrt = 0;
                        // CalTxPer is not cleared for each tax. When this tax matched no target,
                        // the value left over from an earlier tax is what gets passed here.
                        slrt = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, TxId, CalTxPer);
                        // A result of -1 keeps the structure percent. An exempt tax keeps its zero
                        // percent even when a slab rate is found.
                        if (slrt != -1 && !(Tax_appl_Ind == 1 && Diplomat_Appl_Taxes.IndexOf("'" + TxId + "'", StringComparison.Ordinal) >= 0)) TxPr = slrt;
                        TotTrPer = TotTrPer + TxPr;
                    }
                    // Example: T1 at 10% on VAL gives 1000 * 10 / 100 = 100. T2 at 5% on both VAL
                    // and T1 gives (1000 + 100) * 5 / 100 = 55.
                    Tmp_Txamt = Txamt * TxPr / 100;
                    if (C_IND == "F")
                    {
                        if (dtDispGrd != null)
                        {
                            DataRow drDispGrd = dtDispGrd.NewRow();

                            // If no name is found or the short name is blank, TAXNM stays empty
                            // while TAXVAL is still filled.
                            squery = "Select Tax_Shrt_Nm from FO_TAX Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and Tax_Id = '" + fnSqlStr(TxId) + "'";
                            DataTable dtrecTx = objConn.GetDT(Db_Type, squery, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (dtrecTx != null && dtrecTx.Rows.Count > 0)
                            {
                                if (dtrecTx.Rows[0]["Tax_Shrt_Nm"].ToString().Trim() != "")
                                    drDispGrd["TAXNM"] = dtrecTx.Rows[0]["Tax_Shrt_Nm"].ToString().Trim();
                            }
                            // The grid shows the unrounded amount.
                            drDispGrd["TAXVAL"] = Tmp_Txamt;
                            dtDispGrd.Rows.Add(drDispGrd);
                        }
                    }
                    
                    // Tms grows together with the row added below, so the next tax's scan also
                    // sees this one.
                    Tms = Tms + 1;
                    DataRow drTax = dtTaxArray.NewRow();
                    drTax["TaxId"] = TxId.Trim();
                    // The list keeps the unrounded amount, so later taxes build on the exact value
                    // and only the total is rounded.
                    drTax["TaxAmount"] = Tmp_Txamt;
                    dtTaxArray.Rows.Add(drTax);
                    // Each amount is rounded before it is added. With D_Lmt 2, amounts of 33.333
                    // and 16.6665 add as 33.33 + 16.67 = 50.00.
                    TotTxamt = TotTxamt + Math.Round(Tmp_Txamt, D_Lmt);
                }
            }
            // A structure with no detail rows returns 0.
            return TotTxamt;
        }
        #endregion
    }
}
