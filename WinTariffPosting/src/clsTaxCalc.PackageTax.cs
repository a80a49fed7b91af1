/*
 * Works out the taxes on a package amount from a tax structure and posts them as room and guest
 * charge rows. fnNewTaxCalculationPkg walks the structure's tax rows in serial order. It computes
 * each tax as a percentage of the summed amounts of its target taxes, where the base amount sits
 * under "VAL", and records each result in the shared dtTaxArray table so later taxes can build on
 * it. When C_IND is not "F" it also gathers per-tax totals in dtSpItemTax, which
 * fnFinalTaxCalculation later reads to insert one posting per tax. The remaining helpers look up
 * revenue ids, tax groups, slab rows and amounts in dtTRoom, and escape quotes for the hand-built
 * SQL text.
 */
using System;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data;
using System.Linq;
using wsInit;
using System.Collections;
namespace WinTariffPosting
{
    public partial class clsTaxCalc
    {
        /// <summary>
        /// Returns the sum of all taxes in structure C_Tax_Structure_Id for base C_Amt, rounded to
        /// the company's VAL_DECIM_LIMIT. For example, with base 1000, tax A at 10% targeting VAL,
        /// and tax B at 5% targeting A, A = 1000 * 10 / 100 = 100 and B = 100 * 5 / 100 = 5, so the
        /// method returns 105. It replaces dtTaxArray and dtSpItemTax on every call. With C_IND "F"
        /// it also inserts room and guest charge rows for each tax.
        /// </summary>
        public double fnNewTaxCalculationPkg(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Chr_Trn_Ty_Id, string C_IND, string C_Tax_Structure_Id, double C_Amt, string C_Revenue_Id, string C_Account_Dt, string C_OUTLET_ID, long C_Ref_Bill_No, string C_ROOM_NO, long C_REG_NO, bool bCreateForReservation = false, int bCheckIn = 0)
        {
            string str, CurrentDtTm = "", Currency_Id = "", Irevid = "";
            long IGSTSrNo = 0, SrNo = 0;
            double dblTaxOnTax = 0, dblTaxAmt = 0, dblAmt = 0, TaxPer = 0;
            int iTaxSrNo = 0;
            string Tax_Id = "", Target_Tax_Id = "", RevenueNm = "";
            // Counts the rows in dtTaxArray, which is how far the target search below scans. It
            // starts at 1 for the VAL row and goes up by one after each tax row is appended.
            IGSTSrNo = 1;
            long iRows = 0;
            DataTable dtTax = new DataTable(), dt = new DataTable();
            // dtTaxArray is a class field rebuilt here, so only the base and the taxes computed in
            // this call can be matched as targets.
            dtTaxArray = new DataTable();
            dtTaxArray.Rows.Clear();
            dtTaxArray.Columns.Clear();
            dtTaxArray.Columns.Add("TaxId");
            dtTaxArray.Columns.Add("TaxAmount");
            DataRow oDataRow = null;
            oDataRow = dtTaxArray.NewRow();

            // The "VAL" row carries the base amount, so a target row naming VAL taxes the original
            // C_Amt.
            oDataRow["TaxId"] = "VAL";
            oDataRow["TaxAmount"] = C_Amt;
            dtTaxArray.Rows.Add(oDataRow);

            // dtSpItemTax is replaced on each call. It only receives rows when C_IND is not "F",
            // and fnFinalTaxCalculation later reads whatever this call left in it.
            dtSpItemTax = new DataTable();
            dtSpItemTax.Columns.Add("Tax_Id");
            dtSpItemTax.Columns.Add("Tax_Amt");

            int iDecPlaces = 0;
            string strOffSet = string.Empty;
            clsCreateTariff newclsCreateTariff = new clsCreateTariff();
            newclsCreateTariff.DB_TYPE = Db_Type;
            // An empty offset setting uses the server clock as it is, while any other value shifts
            // SYSDATETIMEOFFSET to that offset. Styles 101 and 114 give mm/dd/yyyy and
            // hh:mi:ss:mmm, and LEFT(..., 12) keeps the time at that length.
            strOffSet = newclsCreateTariff.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());
            //Current Date and validation amount rounding
            if (strOffSet.Trim() == "")
            {
                str = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "'";
            }
            else
            {
                str = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnEscSql(strOffSet.Trim()) + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnEscSql(strOffSet.Trim()) + "')),114),12) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "'";
            }
            DataTable oDataTableCurDTTM = objConn.GetDT(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // If no company row comes back, CurrentDtTm stays empty and iDecPlaces stays 0, so all
            // rounding goes to whole units.
            if (oDataTableCurDTTM != null)
            {
                if (oDataTableCurDTTM.Rows.Count > 0)
                {
                    CurrentDtTm = oDataTableCurDTTM.Rows[0]["CURDTTM"].ToString().Trim();
                    Currency_Id = oDataTableCurDTTM.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                    // ISNULL turns a missing limit into 0, but a non-numeric value would make
                    // Convert.ToInt32 throw.
                    iDecPlaces = Convert.ToInt32(oDataTableCurDTTM.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                }

            }

            // Ordering by TAX_STRUCT_SRNO is what lets a tax target an earlier one: a target is
            // only found once its row has been added to dtTaxArray. A target that names a later
            // serial contributes nothing.
            str = "SELECT ISNULL(TAX_ID,'') AS TAX_ID,ISNULL(TAX_PER,0) AS TAX_PER, ISNULL(TAX_STRUCT_SRNO,0) AS TAX_STRUCT_SRNO,ISNULL(EE_IND,0) AS EE_IND FROM FO_TAX_STRUCTURE_DETAIL WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND TAX_STRUCT_ID = '" + fnEscSql(C_Tax_Structure_Id) + "' ORDER BY TAX_STRUCT_SRNO";

            dtTax = objConn.GetDT(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);

            if (dtTax != null)
            {
                if (dtTax.Rows.Count > 0)
                {
                    // The loop index i is also used as the guest charge TRN_SNO (i + 1), so each
                    // tax's position in the structure becomes its detail serial.
                    for (int i = 0; i < dtTax.Rows.Count; i++)
                    {
                        Irevid = ""; RevenueNm = "";
                        Tax_Id = dtTax.Rows[i]["TAX_ID"].ToString().Trim();
                        TaxPer = Convert.ToDouble(dtTax.Rows[i]["TAX_PER"].ToString().Trim());
                        iTaxSrNo = Convert.ToInt32(dtTax.Rows[i]["TAX_STRUCT_SRNO"].ToString().Trim());

                        // dblTaxOnTax is reset per tax, so each tax adds up only its own target
                        // amounts.
                        dblTaxOnTax = 0;
                        // Only target rows with APPL_IND = 1 feed the tax base. When there are
                        // none, the tax comes out as 0.
                        str = "SELECT TARGET_TAX_ID, ISNULL(TR_PR,0) AS TR_PR, ISNULL(A_IND,0) AS A_IND, ISNULL(B_IND,0) AS B_IND  FROM FO_TAX_STRUCTURE_TARGET WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND TAX_STRUCT_SRNO = " + iTaxSrNo + " AND TAX_STRUCT_ID = '" + fnEscSql(C_Tax_Structure_Id) + "' AND APPL_IND = 1";
                        dt = objConn.GetDT(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                for (int j = 0; j < dt.Rows.Count; j++)
                                {
                                    Target_Tax_Id = dt.Rows[j]["Target_Tax_Id"].ToString().Trim();
                                    // Every row in dtTaxArray whose id matches the target is
                                    // added. If a tax id appears twice in the structure, both of
                                    // its amounts count toward any tax that targets it.
                                    for (int k = 0; k < IGSTSrNo; k++)
                                    {
                                        if (Target_Tax_Id == dtTaxArray.Rows[k]["TaxId"].ToString().Trim())
                                        {
                                            double TaxAmt = 0;
                                            if (dtTaxArray.Rows[k]["TaxAmount"].ToString().Trim() != "")
                                            {
                                                TaxAmt = Convert.ToDouble(dtTaxArray.Rows[k]["TaxAmount"].ToString().Trim());
                                            }
                                            dblTaxOnTax = dblTaxOnTax + TaxAmt;
                                        }
                                    }

                                }
                            }
                        }
                        // For example, targets summing to 1100 at TaxPer 12 give 1100 * 12 / 100 =
                        // 132. The value is kept unrounded for the later taxes that target it.
                        dblTaxAmt = dblTaxOnTax * TaxPer / 100;

                        // Outside "F" mode the tax is only gathered per tax id, for
                        // fnFinalTaxCalculation to post later. A new id is stored rounded to
                        // iDecPlaces, and a repeated id has the new unrounded amount added to its
                        // stored total.
                        if (C_IND != "F")
                        {
                            if (dtSpItemTax != null)
                            {
                                if (dtSpItemTax.Rows.Count > 0)
                                {
                                    // Select returns every row for this Tax_Id, and only the first
                                    // is updated. Because ids are merged as they come, there is at
                                    // most one row per id.
                                    DataRow[] oDataRowEx = dtSpItemTax.Select("Tax_Id='" + Tax_Id.Trim() + "'");
                                    if (oDataRowEx.Length > 0)
                                    {
                                        double Amtnew = 0;
                                        if (oDataRowEx[0]["Tax_Amt"].ToString().Trim() != "")
                                            Amtnew = Convert.ToDouble(oDataRowEx[0]["Tax_Amt"].ToString().Trim());
                                        Amtnew = Amtnew + dblTaxAmt;
                                        oDataRowEx[0]["Tax_Amt"] = Amtnew;
                                    }
                                    else
                                    {
                                        DataRow oDataRowItem = dtSpItemTax.NewRow();
                                        oDataRowItem["Tax_Id"] = Tax_Id;
                                        oDataRowItem["Tax_Amt"] = Math.Round(dblTaxAmt, iDecPlaces);
                                        dtSpItemTax.Rows.Add(oDataRowItem);
                                    }
                                }
                                else
                                {
                                    DataRow oDataRowItem = dtSpItemTax.NewRow();
                                    oDataRowItem["Tax_Id"] = Tax_Id;
                                    oDataRowItem["Tax_Amt"] = Math.Round(dblTaxAmt, iDecPlaces);
                                    dtSpItemTax.Rows.Add(oDataRowItem);
                                }
                            }
                        }
                        // Only C_IND "F" writes to the database in this method. Every other value
                        // falls through to the default case and only computes amounts.
                        switch (C_IND)
                        {
                            case "F":
                                // For charge types G and P, the tax is posted as a room
                                // transaction under the registration C_REG_NO, with SNO set to the
                                // highest existing SNO plus one.
                                if ((C_Chr_Trn_Ty_Id == "G" || C_Chr_Trn_Ty_Id == "P"))
                                {
                                    str = "SELECT MAX(SNO) AS MAXSNO FROM  FC_ROOM_TRN WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND REG_NO = " + C_REG_NO;
                                    DataTable dtMaxSno = objConn.GetDT(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (dtMaxSno != null)
                                    {
                                        if (dtMaxSno.Rows.Count > 0)
                                        {
                                            // MAX over no rows yields a single empty value, and in
                                            // that case SrNo keeps its earlier value, which is 0
                                            // on the first tax. For example, an existing maximum
                                            // of 7 gives SNO 8 for this tax.
                                            if (dtMaxSno.Rows[0]["MAXSNO"].ToString().Trim() != "")
                                                SrNo = Convert.ToInt64(dtMaxSno.Rows[0]["MAXSNO"].ToString().Trim());
                                        }
                                        else
                                            SrNo = 0;
                                    }
                                    else
                                    {
                                        SrNo = 0;
                                    }
                                    Hashtable htRoomTrn = new Hashtable();
                                    htRoomTrn.Add("COMPANY_ID", Company_Id.Trim());
                                    htRoomTrn.Add("REG_NO", C_REG_NO);
                                    htRoomTrn.Add("SNO", SrNo + 1);
                                    htRoomTrn.Add("SPLIT_SNO", 0);
                                    htRoomTrn.Add("ROOM_NO", C_ROOM_NO);

                                    htRoomTrn.Add("TRN_IND", "C");
                                    htRoomTrn.Add("TRN_DT", C_Account_Dt);
                                    htRoomTrn.Add("TAX_ID", Tax_Id);
                                    // REVENUE_ID and REVENUE_NM are added only when the lookups
                                    // return text, so the insert leaves out those columns
                                    // otherwise.
                                    Irevid = fnGetTaxRevenueId(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Tax_Id);
                                    if (Irevid != "" && Irevid != null)
                                    {
                                        htRoomTrn.Add("REVENUE_ID", Irevid);
                                    }

                                    str = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND REVENUE_ID = '" + fnEscSql(Irevid) + "'";
                                    RevenueNm = objConn.GetStr(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (RevenueNm != "" && RevenueNm != null)
                                    {
                                        htRoomTrn.Add("REVENUE_NM", RevenueNm);
                                    }
                                    htRoomTrn.Add("DRCR_IND", 1);
                                    // AMT is the unrounded tax amount. Only the returned total is
                                    // rounded.
                                    htRoomTrn.Add("AMT", dblTaxAmt);
                                    htRoomTrn.Add("REF_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                                    htRoomTrn.Add("REF_BILL_NO", C_Ref_Bill_No);
                                    htRoomTrn.Add("SPLIT_BILL_SNO", 1);
                                    htRoomTrn.Add("UPDATE_BY", UserID);
                                    htRoomTrn.Add("UPDATE_DT", CurrentDtTm);
                                    // The hashtable is passed to cDbUntility.wInsertQry for
                                    // FC_ROOM_TRN, and the resulting statement is run through
                                    // InsUpdDel. iRows is not checked afterwards.
                                    str = cDbUntility.wInsertQry("FC_ROOM_TRN", htRoomTrn);
                                    iRows = objConn.InsUpdDel(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    htRoomTrn.Clear();
                                }
                                // The guest charge detail row is written only outside reservation
                                // and check-in mode, and only for types M and G. Type G therefore
                                // gets both a room row and a detail row.
                                if (bCreateForReservation == false && bCheckIn == 0)
                                {
                                    if (C_Chr_Trn_Ty_Id == "M" || C_Chr_Trn_Ty_Id == "G")
                                    {
                                        Hashtable htChrRoomTrn = new Hashtable();
                                        htChrRoomTrn.Add("COMPANY_ID", Company_Id.Trim());
                                        htChrRoomTrn.Add("CHR_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                                        htChrRoomTrn.Add("CHR_TRN_NO", C_Ref_Bill_No);
                                        htChrRoomTrn.Add("TRN_SNO", i + 1);
                                        htChrRoomTrn.Add("OUTLET_ID", C_OUTLET_ID);
                                        if (Irevid != "")
                                        {
                                            htChrRoomTrn.Add("REVENUE_ID", Irevid);
                                        }
                                        if (RevenueNm != "" && RevenueNm != null)
                                        {
                                            htChrRoomTrn.Add("REVENUE_NM", RevenueNm);
                                        }
                                        htChrRoomTrn.Add("TAX_ID", Tax_Id);
                                        htChrRoomTrn.Add("TAX_AMT", dblTaxAmt);
                                        htChrRoomTrn.Add("TRN_DT", C_Account_Dt);
                                        str = cDbUntility.wInsertQry("FC_GUEST_CHR_DET", htChrRoomTrn);
                                        iRows = objConn.InsUpdDel(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                        htChrRoomTrn.Clear();
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        // The new tax is appended after it is computed, so later serials can
                        // target it. IGSTSrNo is kept equal to the row count.
                        IGSTSrNo += 1;
                        DataRow drnew = dtTaxArray.NewRow();
                        drnew["TaxId"] = Tax_Id.Trim();
                        drnew["TaxAmount"] = dblTaxAmt;
                        dtTaxArray.Rows.Add(drnew);

                        // dblAmt adds up the unrounded taxes and is rounded only once, at the end.
                        dblAmt += dblTaxAmt;
                    }
                }
            }
            // Math.Round with no mode rounds halves to even. For example, 100.456 + 5.0228 =
            // 105.4788 with two decimal places gives 105.48.
            dblAmt = Math.Round(dblAmt, iDecPlaces);
            return dblAmt;
        }
        /// <summary>
        /// Posts the per-tax amounts that fnNewTaxCalculationPkg gathered in dtSpItemTax, and only
        /// when C_IND is "F". It needs dtSpItemTax to exist, and it is filled only by a
        /// fnNewTaxCalculationPkg call made with C_IND other than "F". The value returned is
        /// dblTaxOnTax, which this method never assigns, so it returns 0.
        /// </summary>
        public double fnFinalTaxCalculation(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Chr_Trn_Ty_Id, string C_IND, string C_Tax_Structure_Id, double C_Amt, string C_Revenue_Id, string C_Account_Dt, string C_OUTLET_ID, long C_Ref_Bill_No, string C_ROOM_NO, long C_REG_NO, bool bCreateForReservation, int bCheckIn = 0)
        {
            clsFormat objcFormat = new clsFormat();
            int iRows = 0;
            string str, CurrentDtTm = "", Currency_Id = "";
            long SrNo = 0;
            double dblTaxOnTax = 0, dblTaxAmt = 0, dblAmt = 0;
            string RevenueNm = "";
            string NewRevenue_Id = "";
            dtTaxArray = new DataTable();
            dtTaxArray.Rows.Clear();
            dtTaxArray.Columns.Clear();
            dtTaxArray.Columns.Add("TaxId");
            dtTaxArray.Columns.Add("TaxAmount");
            DataRow oDataRow = null;
            oDataRow = dtTaxArray.NewRow();

            oDataRow["TaxId"] = "VAL";
            oDataRow["TaxAmount"] = C_Amt;
            dtTaxArray.Rows.Add(oDataRow);
            int iDecPlaces = 0;
            string strOffSet = string.Empty;
            clsCreateTariff newclsCreateTariff = new clsCreateTariff();
            newclsCreateTariff.DB_TYPE = Db_Type;
            strOffSet = newclsCreateTariff.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());
            //Current Date and validation amount rounding
            if (strOffSet.Trim() == "")
            {
                // This is the same clock and rounding lookup as in fnNewTaxCalculationPkg. It
                // supplies UPDATE_DT, the currency for the T_A formatting and the rounding places.
                str = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "'";
            }
            else
            {
                str = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnEscSql(strOffSet.Trim()) + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnEscSql(strOffSet.Trim()) + "')),114),12) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "'";
            }
            DataTable oDataTableCurDTTM = objConn.GetDT(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (oDataTableCurDTTM != null)
            {
                if (oDataTableCurDTTM.Rows.Count > 0)
                {
                    CurrentDtTm = oDataTableCurDTTM.Rows[0]["CURDTTM"].ToString().Trim();
                    Currency_Id = oDataTableCurDTTM.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                    iDecPlaces = Convert.ToInt32(oDataTableCurDTTM.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                }

            }
            // Each gathered tax id gives one posting. The row index i + 1 becomes TRN_SNO in the
            // guest charge detail.
            for (int i = 0; i < dtSpItemTax.Rows.Count; i++)
            {
                string Tax_Id = dtSpItemTax.Rows[i]["Tax_Id"].ToString().Trim();
                if (dtSpItemTax.Rows[i]["Tax_Amt"].ToString().Trim() != "")
                    dblTaxAmt = Convert.ToDouble(dtSpItemTax.Rows[i]["Tax_Amt"].ToString().Trim());
                else
                    dblTaxAmt = 0;

                // dblAmt holds only this tax's amount here, not a running total.
                dblAmt = dblTaxAmt;
                NewRevenue_Id = Tax_Id.Trim();

                // Rows with an empty tax id are skipped entirely.
                if (NewRevenue_Id.Trim() != "")
                {
                    switch (C_IND)
                    {
                        case "F":
                            // Unlike the first method, type N also gets a room transaction here.
                            if ((C_Chr_Trn_Ty_Id == "G" || C_Chr_Trn_Ty_Id == "P" || C_Chr_Trn_Ty_Id == "N"))
                            {
                                // The target table depends on the flags. Not a reservation with
                                // bCheckIn 0 uses FC_ROOM_TRN, not a reservation with bCheckIn 1
                                // uses FC_ROOM_TRN_RS1, and anything else uses FC_ROOM_TRN_RS. The
                                // insert below picks its table with the same test, so SNO is
                                // counted in the table that receives the row.
                                if (bCreateForReservation == false && bCheckIn == 0)
                                {
                                    str = "SELECT MAX(SNO) AS SNO FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND REG_NO = " + C_REG_NO;
                                }
                                else if (bCreateForReservation == false && bCheckIn == 1)
                                {
                                    str = "SELECT MAX(SNO) AS SNO FROM FC_ROOM_TRN_RS1 WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND REG_NO = " + C_REG_NO;
                                }
                                else
                                {
                                    str = "SELECT MAX(SNO) AS SNO FROM FC_ROOM_TRN_RS WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND REG_NO = " + C_REG_NO;
                                }

                                DataTable dtMaxSno = objConn.GetDT(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (dtMaxSno != null)
                                {
                                    if (dtMaxSno.Rows.Count > 0)
                                    {
                                        // Here an empty MAX explicitly resets SrNo to 0, so the
                                        // first row for a registration gets SNO 1.
                                        if (dtMaxSno.Rows[0]["SNO"].ToString().Trim() != "")
                                            SrNo = Convert.ToInt64(dtMaxSno.Rows[0]["SNO"].ToString().Trim());
                                        else
                                            SrNo = 0;
                                    }
                                    else
                                    {
                                        SrNo = 0;
                                    }
                                }
                                else
                                {
                                    SrNo = 0;
                                }
                                Hashtable htRoomTrn = new Hashtable();
                                htRoomTrn.Add("COMPANY_ID", Company_Id.Trim());
                                htRoomTrn.Add("REG_NO", C_REG_NO);
                                htRoomTrn.Add("SNO", SrNo + 1);
                                htRoomTrn.Add("SPLIT_SNO", 0);
                                htRoomTrn.Add("ROOM_NO", C_ROOM_NO);

                                htRoomTrn.Add("TRN_IND", "C");
                                htRoomTrn.Add("TRN_DT", C_Account_Dt);
                                htRoomTrn.Add("OUTLET_ID", C_OUTLET_ID);
                                htRoomTrn.Add("TAX_ID", C_Revenue_Id);
                                // Tax_Id is already known to be non-empty from the check above, so
                                // REVENUE_ID is always added here, holding whatever the FO_TAX
                                // lookup returned.
                                if (Tax_Id != "" && Tax_Id != null)
                                {
                                    NewRevenue_Id = fnGetTaxRevenueId(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Tax_Id);
                                    htRoomTrn.Add("REVENUE_ID", NewRevenue_Id);
                                }

                                str = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND REVENUE_ID = '" + fnEscSql(NewRevenue_Id) + "'";
                                RevenueNm = objConn.GetStr(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (RevenueNm != "" && RevenueNm != null)
                                {
                                    htRoomTrn.Add("REVENUE_NM", RevenueNm);
                                }
                                htRoomTrn.Add("DRCR_IND", 1);
                                // The stored amount is rounded here, while dblAmt itself stays
                                // unrounded for the T_A calculation.
                                htRoomTrn.Add("AMT", Math.Round(dblAmt, iDecPlaces));
                                htRoomTrn.Add("REF_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                                htRoomTrn.Add("REF_BILL_NO", C_Ref_Bill_No);
                                htRoomTrn.Add("SPLIT_BILL_SNO", 1);
                                htRoomTrn.Add("UPDATE_BY", UserID);
                                htRoomTrn.Add("UPDATE_DT", CurrentDtTm);

                                double dblTaxPer = 0;
                                // The tax's percentage is read back from the structure detail,
                                // taking the first row if the tax appears more than once. It stays
                                // 0 when no row or a blank value is found.
                                str = "Select Tax_Per from FO_TAX_STRUCTURE_DETAIL Where Company_Id='" + fnEscSql(Company_Id.Trim()) + "' and Tax_Struct_Id ='" + fnEscSql(C_Tax_Structure_Id.Trim()) + "' and Tax_Id ='" + fnEscSql(Tax_Id.Trim()) + "'";
                                DataTable dtTaxper = objConn.GetDT(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (dtTaxper != null)
                                {
                                    if (dtTaxper.Rows.Count > 0)
                                    {
                                        if (dtTaxper.Rows[0]["Tax_Per"].ToString().Trim() != "")
                                            dblTaxPer = Convert.ToDouble(dtTaxper.Rows[0]["Tax_Per"].ToString().Trim());
                                    }
                                }
                                htRoomTrn.Add("T_P", dblTaxPer);
                                // T_A is the base taken back from the tax, amount * 100 /
                                // percentage. For example, 120 at 12% gives 1000. It is left out
                                // when the percentage is 0, which would otherwise divide by zero.
                                if (dblTaxPer != 0)
                                {
                                    htRoomTrn.Add("T_A", objcFormat.FloatFormat(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, (dblAmt * 100 / dblTaxPer), "", Currency_Id, iDecPlaces));
                                }
                                if (bCreateForReservation == false && bCheckIn == 0)
                                    str = cDbUntility.wInsertQry("FC_ROOM_TRN", htRoomTrn);
                                else if (bCreateForReservation == false && bCheckIn == 1)
                                    str = cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", htRoomTrn);
                                else
                                    str = cDbUntility.wInsertQry("FC_ROOM_TRN_RS", htRoomTrn);
                                iRows = objConn.InsUpdDel(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                htRoomTrn.Clear();
                            }
                            // This guest charge rule matches the first method: outside reservation
                            // and check-in, types M and G get a detail row. The revenue id and
                            // name are looked up again for it.
                            if (bCreateForReservation == false && bCheckIn == 0)
                            {
                                if (C_Chr_Trn_Ty_Id == "M" || C_Chr_Trn_Ty_Id == "G")
                                {
                                    Hashtable htChrRoomTrn = new Hashtable();
                                    htChrRoomTrn.Add("COMPANY_ID", Company_Id.Trim());
                                    htChrRoomTrn.Add("CHR_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                                    htChrRoomTrn.Add("CHR_TRN_NO", C_Ref_Bill_No);
                                    htChrRoomTrn.Add("TRN_SNO", i + 1);
                                    htChrRoomTrn.Add("OUTLET_ID", C_OUTLET_ID);
                                    if (Tax_Id != "" && Tax_Id != null)
                                    {
                                        NewRevenue_Id = fnGetTaxRevenueId(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Tax_Id);
                                        htChrRoomTrn.Add("REVENUE_ID", NewRevenue_Id);
                                    }

                                    str = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND REVENUE_ID = '" + fnEscSql(NewRevenue_Id) + "'";
                                    RevenueNm = objConn.GetStr(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (RevenueNm != "" && RevenueNm != null)
                                    {
                                        htChrRoomTrn.Add("REVENUE_NM", RevenueNm);
                                    }
                                    htChrRoomTrn.Add("TAX_ID", Tax_Id);
                                    // TAX_AMT is rounded to the company's decimal limit before the
                                    // insert.
                                    htChrRoomTrn.Add("TAX_AMT", Math.Round(Convert.ToDouble(dblTaxAmt), iDecPlaces));

                                    htChrRoomTrn.Add("TRN_DT", C_Account_Dt);
                                    str = cDbUntility.wInsertQry("FC_GUEST_CHR_DET", htChrRoomTrn);
                                    iRows = objConn.InsUpdDel(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    htChrRoomTrn.Clear();
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            return dblTaxOnTax;
        }

        /// <summary>
        /// Reads the revenue id mapped to a tax in FO_TAX. When no row matches, the result is
        /// whatever objConn.GetStr returns.
        /// </summary>
        private string fnGetTaxRevenueId(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Tax_Id)
        {
            string str, Irevid;
            str = " SELECT REVENUE_ID FROM FO_TAX WHERE COMPANY_ID = '" + fnEscSql(Company_Id.Trim()) + "' AND TAX_ID = '" + fnEscSql(C_Tax_Id.Trim()) + "'";
            Irevid = objConn.GetStr(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd);
            return Irevid;
        }
        /// <summary>
        /// Returns the Tax_Amt of the first dtTRoom row for the given tax id. It returns 0 when
        /// dtTRoom is null or empty, when nothing matches, or when the amount is blank.
        /// </summary>
        private double fnGetTRAmt(string Target_Tax_ID)
        {
            double TRAmt = 0;
            if (dtTRoom != null)
            {
                if (dtTRoom.Rows.Count > 0)
                {
                    DataRow[] oDataRowArr = dtTRoom.Select("Tax_Id='" + Target_Tax_ID.Trim() + "'");
                    if (oDataRowArr.Length > 0)
                    {
                        if (oDataRowArr[0]["Tax_Amt"].ToString().Trim() != "")
                            TRAmt = Convert.ToDouble(oDataRowArr[0]["Tax_Amt"].ToString().Trim());
                    }
                }
            }

            return TRAmt;
        }
        /// <summary>
        /// Returns true when FO_TAX_STRUCTURE_SLB holds at least one row for this structure and
        /// tax. Convert.ToInt32 turns a null result into 0, but non-numeric text would throw.
        /// </summary>
        public bool fnRetTaxSlabAppl(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Tax_Structure_Id, string TaxId)
        {
            string str;
            int Ct;
            str = " Select count(*) from FO_TAX_STRUCTURE_SLB Where Company_Id='" + fnEscSql(COMPANY_ID) + "' and Str_Id='" + fnEscSql(C_Tax_Structure_Id) + "' and Tax_Id='" + fnEscSql(TaxId) + "'";
            Ct = Convert.ToInt32(objConn.GetStr(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd));
            if (Ct > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns the gst_tax_id of the tax as text. A null in the database comes back as 0, and
        /// whatever objConn.GetStr returns is passed through when no row matches.
        /// </summary>
        private string fnGetTaxGrp(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string TaxId)
        {
            string str, Grp;
            str = "select isnull(gst_tax_id,0) as gst_tax_id from fo_tax where company_id='" + fnEscSql(COMPANY_ID) + "' and tax_id='" + fnEscSql(TaxId) + "'";
            Grp = Convert.ToString(objConn.GetStr(Db_Type, str, SqlCon, SqlCmd, OrlCon, OrlCmd));
            return Grp;
        }
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal. A null input
        /// comes back as null, which string concatenation then treats as empty.
        /// </summary>
        private static string fnEscSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
