/*
 * Calculates the taxes due on one charge amount under a tax structure and returns their sum; when
 * C_IND is "F" it also writes each tax as room and charge transactions. Company settings are read
 * first. Each structure detail row is then evaluated in serial order against the shared table
 * dtTaxArray, which is seeded with the base amount under the ID "VAL", so a tax can be levied on
 * the base, on the rack rate or on taxes computed before it. Taxes in a tax group other than "0",
 * when GST is on, are computed inside the per-target loop, with slab and net-GST percentages
 * replacing the structure percentage. All other taxes take one slab lookup, an EE_IND day cut-off,
 * minimum or per-infant amounts and a last-line rounding adjustment. Before returning, the seed
 * row is removed, so dtTaxArray holds only the computed tax rows for later use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace WinTariffPosting
{
    public partial class clsTaxCalc
    {
        public double fnTaxCalculation(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon,
                OracleCommand OrlCmd, string C_Chr_Trn_Ty_Id, string C_IND, string C_Tax_Structure_Id, double C_Amt,
            string C_Revenue_Id, string C_Account_Dt, string C_OUTLET_ID, long C_Ref_Bill_No, string C_ROOM_NO,
            long C_REG_NO, DataTable dtDispGrd, long C_FOLIO_NO, double C_Disc_Amt, double C_RACK_RATE,
            bool bCreateForReservation, double C_Original_Amt, int lShrSplitNo, int Tax_appl_Ind = 0,
            string Diplomat_Appl_Taxes = "", int iPax = 1,
            string cDyn1 = "", double dConvRate = 1, string sF_Curr_Id = "", int Tariff_Inclusive_Tax = 0, bool bCompliOrHouseUse = false,
            string Consider_Taxper_Of_RRT_TaxStId = "", int iInfant = 0, double Consider_Taxper_Of_RRT_TaxStId_RRT = 0, int bCheckIn = 0)
        {
            string SqlStr;
            // A split number of 0 is treated as split 1, so every posted transaction carries a
            // split number of at least 1.
            if (lShrSplitNo == 0)
                lShrSplitNo = 1;

            string strOffSetStr = "";
            clsCreateTariff clsCrt = new clsCreateTariff();
            clsCrt.DB_TYPE = Db_Type;
            // The offset setting decides how the current date-time is read: a blank setting uses
            // the server clock as is, and any other value is passed to SWITCHOFFSET as the target
            // offset.
            strOffSetStr = clsCrt.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());

            // Style 101 gives mm/dd/yyyy and style 114 gives hh:mi:ss:mmm. The offset branch keeps
            // only the first 12 characters of the time part so that it has the same shape as the
            // GETDATE branch.
            if (strOffSetStr.Trim() == "")
                SqlStr = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM,";
            else
                SqlStr = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffSetStr.Trim() + "')),101) + ' ' + " +
                         "LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffSetStr.Trim() + "')),114),12) AS CURDTTM,";

            SqlStr = SqlStr + " ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT, " +
                              " ISNULL(In_GST_IND,0) AS In_GST_IND,ISNULL(K_Tax,0) AS K_Tax FROM MST_COMPANY WHERE " +
                              " COMPANY_ID = '" + Company_Id.Trim() + "'";

            // One query returns both the timestamp and the company settings, so a missing
            // MST_COMPANY row leaves every setting at its default.
            DataTable Curdt = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
            string curdtm = "", basecur = "";
            int ValDecLmt = 0, iGST = 0, iK_Tax = 0;
            // With no company row, ValDecLmt stays 0, so the Math.Round calls below round tax
            // amounts to whole units, and GST handling stays off because iGST is 0.
            if (Curdt != null && Curdt.Rows.Count > 0)
            {
                curdtm = Curdt.Rows[0]["CURDTTM"].ToString().Trim();
                basecur = Curdt.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                // The ISNULL defaults in the query keep these conversions from seeing DBNull, but
                // a stored value that is not an integer would make Convert.ToInt32 throw.
                ValDecLmt = Convert.ToInt32(Curdt.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                iGST = Convert.ToInt32(Curdt.Rows[0]["In_GST_IND"].ToString().Trim());
                iK_Tax = Convert.ToInt32(Curdt.Rows[0]["k_Tax"].ToString().Trim());
            }

            short iL21_Ind = 0;
            bool bNoTaxOnTax = false;
            double dblSGST = 0;
            iL21_Ind = 0;
            // L21_Ind is read only for complimentary or house-use charges; in every other case it
            // stays 0, so the rack-rate override of the taxable amount further down cannot apply.
            if (bCompliOrHouseUse == true)
            {
                SqlStr = " Select IsNull(L21_Ind,0) As L21_Ind from FO_CONTROL Where Company_Id ='" + Company_Id.Trim() + "'";
                iL21_Ind = Convert.ToInt16(objConn.GetStr(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd));
            }

            string Reve_id = "", str = "";
            long lChrg_Srl_No = 0;
            double dTaxVal = 0, prop_val = 0, debit_amt = 0;
            double dTaxOnAmt = 0, dTargetAmt = 0, dL21_TaxAmount = 0;
            string TaxID = "";
            double Taxper = 0;
            int TaxStSrno = 0, bTr_Pr = 0, iTarget_Appl = 0;
            long lCount = 0;
            int EE_IND = 0, bb_Ind = 0;
            int cc_Ind = 0;
            string sTaxGrp = "", sTargetTaxId = "";
            double dTaxExcForTarget = 0;
            bool bSplRoomTaxPerApp = false;
            Reve_id = C_Revenue_Id;
            // lCount mirrors the number of rows in dtTaxArray. It starts at 1 for the "VAL" seed
            // row and is incremented each time a tax row is added, which is what bounds the k
            // loops that scan earlier amounts.
            lCount = 1;
            DataTable dtTaxStru = new DataTable();
            DataTable dtTarget = new DataTable();
            // The caller's grid must not already have TAXNM or TAXVAL columns, because
            // DataColumnCollection.Add throws on a duplicate name, so the same grid cannot be
            // passed to two calls.
            if (dtDispGrd != null)
            {
                dtDispGrd.Columns.Add("TAXNM");
                dtDispGrd.Columns.Add("TAXVAL");
            }

            dtTaxArray = new DataTable();
            dtTaxArray.Rows.Clear();
            dtTaxArray.Columns.Clear();
            dtTaxArray.Columns.Add("TaxId"); dtTaxArray.Columns.Add("TaxAmount"); dtTaxArray.Columns.Add("TaxOnAmount"); dtTaxArray.Columns.Add("TaxPer");
            dtTaxArray.Columns.Add("BB_Ind");
            dtTaxArray.Columns.Add("TargetTaxId");

            DataRow drtax = null;
            drtax = dtTaxArray.NewRow();
            // The seed row lets structure targets name "VAL" to mean the charge amount itself. For
            // example, with C_Amt 1000, a tax targeting "VAL" at TR_PR 0 is levied on 1000.
            drtax["TaxId"] = "VAL"; drtax["TaxAmount"] = C_Amt;

            dtTaxArray.Rows.Add(drtax);



            // These are the tax IDs flagged with c_ind = 1. They are checked only in posting mode,
            // when Tax_appl_Ind is 1 and K_Tax is 4, to zero those taxes.
            SqlStr = " select ISNULL(tax_id,'') AS TAXID from fo_tax where company_id='" + Company_Id + "' and c_ind=1";
            DataTable dtctax = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
            SqlStr = "SELECT ISNULL(TAX_ID,'') AS TAX_ID,ISNULL(TAX_PER,0) AS TAX_PER, ISNULL(TAX_STRUCT_SRNO,0) AS TAX_STRUCT_SRNO," +
                "ISNULL(A_IND,0) AS A_IND,ISNULL(BB_IND,0) AS BB_IND,ISNULL(EE_IND,0) AS EE_IND, ISNULL(CC_Ind,0) AS CC_Ind FROM FO_TAX_STRUCTURE_DETAIL WHERE " +
                "COMPANY_ID = '" + Company_Id.Trim() + "' AND TAX_STRUCT_ID = '" + C_Tax_Structure_Id + "' ORDER BY TAX_STRUCT_SRNO";

            // Ordering by TAX_STRUCT_SRNO matters: a tax can target only amounts already in
            // dtTaxArray, so a tax levied on another tax must come after it in the structure.
            dtTaxStru = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtTaxStru != null && dtTaxStru.Rows.Count > 0)
            {
                for (int i = 0; i <= dtTaxStru.Rows.Count - 1; i++)
                {
                    TaxID = dtTaxStru.Rows[i]["TAX_ID"].ToString().Trim();
                    Taxper = Convert.ToDouble(dtTaxStru.Rows[i]["TAX_PER"].ToString().Trim());
                    TaxStSrno = Convert.ToInt32(dtTaxStru.Rows[i]["TAX_STRUCT_SRNO"].ToString().Trim());
                    EE_IND = Convert.ToInt32(dtTaxStru.Rows[i]["EE_IND"].ToString().Trim());
                    bb_Ind = Convert.ToInt32(dtTaxStru.Rows[i]["BB_IND"].ToString().Trim());
                    cc_Ind = Convert.ToInt32(dtTaxStru.Rows[i]["CC_Ind"].ToString().Trim());
                    // The tax group chooses the path below. A group other than "0", when iGST is
                    // 1, is handled inside the target loop; group "0", or any group when GST is
                    // off, falls to the block after the loop.
                    sTaxGrp = fnGetTaxGrp(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, TaxID);
                    // Diplomat_Appl_Taxes is matched against the tax ID wrapped in single quotes,
                    // so a list such as 'A','B' zeroes tax A but not a tax named AB. The zero
                    // percentage is protected from the slab overrides further down.
                    if (Tax_appl_Ind == 1)
                    {
                        int iDiffDip = Diplomat_Appl_Taxes.Contains("'" + TaxID + "'") ? 0 : 1;
                        if (iDiffDip != 0)
                        {

                        }
                        else
                            Taxper = 0;
                    }

                    dTaxExcForTarget = 0;

                    bNoTaxOnTax = false;
                    // The excluded amount is gathered only for taxes that have slab rates. It
                    // feeds the slab lookup in the GST path in place of the taxable amount
                    // whenever it is nonzero.
                    if (fnRetTaxSlabAppl(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, TaxID))
                    {
                        SqlStr = "Select Target_Tax_Id, Tr_Pr, A_Ind, B_Ind, C_Ind  from FO_TAX_STRUCTURE_TARGET " +
                                 "where Company_Id = '" + COMPANY_ID + "' and Tax_Struct_SrNo = " + TaxStSrno + " " +
                                 "and Tax_Struct_Id = '" + C_Tax_Structure_Id + "' and Appl_Ind = 1";
                        dtTarget = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (dtTarget != null && dtTarget.Rows.Count > 0)
                        {
                            for (int j = 0; j <= dtTarget.Rows.Count - 1; j++)
                            {
                                sTargetTaxId = dtTarget.Rows[j]["Target_Tax_Id"].ToString().Trim();
                                // When any target of this tax is "VAL", bNoTaxOnTax makes the GST
                                // slab lookups add C_Original_Amt to the amount they test.
                                if (sTargetTaxId == "VAL") bNoTaxOnTax = true;
                                // The k loop stops one short of the last row in dtTaxArray. Its
                                // test does not depend on k, so when the test holds, the TaxAmount
                                // of every earlier row except the last is summed once for each
                                // matching target.
                                for (int k = 0; k <= lCount - 2; k++)
                                {
                                    if (Tariff_Inclusive_Tax == 1)
                                    {
                                        if (sTargetTaxId == "VAL" && TaxID == "VAL")
                                            dTaxExcForTarget = dTaxExcForTarget + Convert.ToDouble(dtTaxArray.Rows[k]["TaxAmount"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (sTargetTaxId == TaxID)
                                            dTaxExcForTarget = dTaxExcForTarget + Convert.ToDouble(dtTaxArray.Rows[k]["TaxAmount"].ToString().Trim());
                                    }
                                }
                            }
                        }
                    }
                    //End of Tax Structure Tax amt calculation

                    //Calculating Tax Amt

                    dTaxOnAmt = 0;
                    // The targets are read again with ISNULL defaults. Each target contributes a
                    // base: the rack rate for a revenue target, or else the amount already
                    // recorded in dtTaxArray under that target's ID.
                    SqlStr = "SELECT TARGET_TAX_ID, ISNULL(TR_PR,0) AS TR_PR, ISNULL(A_IND,0) AS A_IND, ISNULL(B_IND,0) AS B_IND  FROM FO_TAX_STRUCTURE_TARGET WHERE " +
                            "COMPANY_ID = '" + Company_Id.Trim() + "' AND TAX_STRUCT_SRNO = " + TaxStSrno + " AND TAX_STRUCT_ID = '" + C_Tax_Structure_Id + "' AND APPL_IND = 1";

                    dtTarget = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (dtTarget != null && dtTarget.Rows.Count > 0)
                    {
                        for (int j = 0; j <= dtTarget.Rows.Count - 1; j++)
                        {
                            sTargetTaxId = dtTarget.Rows[j]["TARGET_TAX_ID"].ToString().Trim();
                            prop_val = Convert.ToDouble(dtTarget.Rows[j]["TR_PR"].ToString().Trim());
                            bTr_Pr = Convert.ToInt32(dtTarget.Rows[j]["A_IND"].ToString().Trim());
                            iTarget_Appl = Convert.ToInt32(dtTarget.Rows[j]["B_IND"].ToString().Trim());

                            // This scan covers every row, including the seed, and stops at the
                            // first row whose TaxId equals the target. A target with no matching
                            // row adds nothing.
                            for (int k = 0; k <= lCount - 1; k++)
                            {
                                if (sTargetTaxId == dtTaxArray.Rows[k]["TaxId"].ToString().Trim())
                                {

                                    double Target_Amt = 0;
                                    if (dtTaxArray.Rows[k]["TaxAmount"].ToString().Trim() != "")
                                    {
                                        Target_Amt = Convert.ToDouble(dtTaxArray.Rows[k]["TaxAmount"].ToString().Trim());
                                    }

                                    // A revenue target (B_IND 1) on "VAL" bases the tax on the
                                    // rack rate instead of the posted amount, except for P and N
                                    // transaction types. For example, a rack rate of 2000 with
                                    // TR_PR 50 and a discount of 100 adds 1100.
                                    if (iTarget_Appl == 1 && sTargetTaxId == "VAL" && C_Chr_Trn_Ty_Id != "P" && C_Chr_Trn_Ty_Id != "N")
                                    {
                                        //Revenue Target

                                        if (prop_val != 0)
                                            dTargetAmt = C_RACK_RATE * (prop_val / 100);
                                        else
                                            dTargetAmt = C_RACK_RATE;

                                        dTaxOnAmt = dTaxOnAmt + dTargetAmt + C_Disc_Amt;
                                    }
                                    else
                                    {
                                        // TR_PR is a percentage of the target amount, and 0 means
                                        // the full amount. For example, a target amount of 500
                                        // with TR_PR 40 gives 200. When A_IND is 1, the discount
                                        // is added to the base as well.
                                        if (prop_val != 0)
                                            dTargetAmt = Target_Amt * (prop_val / 100);
                                        else
                                            dTargetAmt = Target_Amt;

                                        if (bTr_Pr == 1)
                                            dTaxOnAmt = dTaxOnAmt + dTargetAmt + C_Disc_Amt;
                                        else
                                            dTaxOnAmt = dTaxOnAmt + dTargetAmt;
                                    }

                                    // In the GST path the accumulated sum is discarded and the
                                    // taxable amount becomes the matched target's own amount. This
                                    // path records a tax row for each matched target and ends with
                                    // a break, so the per-tax block after the loop is skipped.
                                    if (sTaxGrp != "0" && iGST == 1)
                                    {
                                        dTaxOnAmt = Target_Amt;
                                        if (iTarget_Appl == 1 && C_Chr_Trn_Ty_Id != "P" && C_Chr_Trn_Ty_Id != "N")
                                        {
                                            if (prop_val != 0)
                                                dTargetAmt = C_RACK_RATE * (prop_val / 100);
                                            else
                                                dTargetAmt = C_RACK_RATE;

                                            // For a complimentary or house-use charge with L21_Ind
                                            // 1, the tax is levied on the rack-rate base instead
                                            // of the posted amount. The slab rate is always looked
                                            // up on the rack-rate base.
                                            if (bCompliOrHouseUse == true && iL21_Ind == 1)
                                                dTaxOnAmt = dTargetAmt;
                                            dL21_TaxAmount = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd
                                                , C_Tax_Structure_Id, TaxID, dTargetAmt);
                                        }
                                        else
                                        {
                                            // fnRetTaxPerAsPerSlab returns -1 when no slab rate
                                            // applies, and any other value is used as the
                                            // percentage. The amount tested is the excluded sum
                                            // when nonzero, otherwise the taxable amount, plus
                                            // C_Original_Amt when a target is "VAL".
                                            if (bNoTaxOnTax == true)
                                                dL21_TaxAmount = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd
                                                    , C_Tax_Structure_Id, TaxID, dTaxExcForTarget != 0 ? dTaxExcForTarget + C_Original_Amt : dTaxOnAmt + C_Original_Amt);
                                            else
                                                dL21_TaxAmount = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd
                                                    , C_Tax_Structure_Id, TaxID, dTaxExcForTarget != 0 ? dTaxExcForTarget : dTaxOnAmt);


                                            bool bSlabTaxPerApp = false;
                                            if (dL21_TaxAmount != -1)
                                            {
                                                bSlabTaxPerApp = true;
                                            }

                                            // For room charges (R) with C_IND "C" and
                                            // tax-inclusive tariffs, a slab hit is replaced by the
                                            // net GST percentage. The last argument follows
                                            // bNoTaxOnTax, just as C_Original_Amt is added to the
                                            // tested amount.
                                            if (iGST == 1 && C_IND == "C" && C_Chr_Trn_Ty_Id == "R" && Tariff_Inclusive_Tax == 1 && bSlabTaxPerApp == true)
                                            {
                                                if (bNoTaxOnTax == true)
                                                    dL21_TaxAmount = fnGetNetTaxPerGST(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, false, true
                                                        , dTaxExcForTarget != 0 ? dTaxExcForTarget + C_Original_Amt : dTaxOnAmt + C_Original_Amt
                                                        , C_Chr_Trn_Ty_Id, C_REG_NO, C_Account_Dt, Tax_appl_Ind, Diplomat_Appl_Taxes, TaxID, true);
                                                else
                                                    dL21_TaxAmount = fnGetNetTaxPerGST(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, false, true
                                                        , dTaxExcForTarget != 0 ? dTaxExcForTarget : dTaxOnAmt
                                                        , C_Chr_Trn_Ty_Id, C_REG_NO, C_Account_Dt, Tax_appl_Ind, Diplomat_Appl_Taxes, TaxID, false);
                                            }



                                        }

                                        // For tax groups 2 and 3 on P or R charges, when an RRT
                                        // structure ID is given, the rate comes from that
                                        // structure. It is looked up on the override rate if
                                        // nonzero, else on the rack rate, scaled by TR_PR.
                                        if ((sTaxGrp == "2" || sTaxGrp == "3") && (C_Chr_Trn_Ty_Id == "P" || C_Chr_Trn_Ty_Id == "R")
                                            && (C_RACK_RATE != 0 || Consider_Taxper_Of_RRT_TaxStId_RRT != 0) && Consider_Taxper_Of_RRT_TaxStId != "")
                                        {
                                            if (prop_val != 0)
                                                dTargetAmt = (Consider_Taxper_Of_RRT_TaxStId_RRT != 0 ? Consider_Taxper_Of_RRT_TaxStId_RRT : C_RACK_RATE) * (prop_val / 100);
                                            else
                                                dTargetAmt = Consider_Taxper_Of_RRT_TaxStId_RRT != 0 ? Consider_Taxper_Of_RRT_TaxStId_RRT : C_RACK_RATE;

                                            dL21_TaxAmount = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd
                                                , Consider_Taxper_Of_RRT_TaxStId, TaxID, dTargetAmt);

                                            // iGST is already 1 on this path, so this test is
                                            // effectively whether the tariff is tax-exclusive.
                                            // Exclusive tariffs keep the slab rate; inclusive ones
                                            // go on to the net GST percentage of the RRT
                                            // structure's first tax.
                                            if (iGST == 1 && Tariff_Inclusive_Tax == 0 && Consider_Taxper_Of_RRT_TaxStId != "")
                                            {
                                            }
                                            else
                                            {
                                                if (iGST == 1 && Consider_Taxper_Of_RRT_TaxStId != "")
                                                {
                                                    dblSGST = fnGetNetTaxPerGST(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Consider_Taxper_Of_RRT_TaxStId, false, true,
                                                        dTargetAmt, C_Chr_Trn_Ty_Id, C_REG_NO,
                                                C_Account_Dt, Tax_appl_Ind, Diplomat_Appl_Taxes, fnRetFirstTax(Db_Type, SqlCon, SqlCmd, OrlCon,OrlCmd ,Consider_Taxper_Of_RRT_TaxStId), false);
                                                    // A net GST result of -1 means none was found, so
                                                    // the slab rate from the RRT structure is kept.
                                                    if (dblSGST != -1)
                                                        dL21_TaxAmount = dblSGST;
                                                }
                                            }
                                        }

                                        // The looked-up rate replaces the structure percentage
                                        // unless it is -1, or unless the tax is in the applicable
                                        // list when Tax_appl_Ind is 1, which keeps the zero set
                                        // earlier.
                                        if (dL21_TaxAmount != -1 && !(Tax_appl_Ind == 1 && Diplomat_Appl_Taxes.Contains("'" + TaxID + "'")))
                                            Taxper = dL21_TaxAmount;

                                        // The amount is rounded to the company's decimal limit.
                                        // For example, 1000 at 12 percent with a limit of 2 gives
                                        // 120.00.
                                        debit_amt = System.Math.Round(((dTaxOnAmt * Taxper) / 100), ValDecLmt);

                                        // The row's TargetTaxId is blank for a "VAL" target, with
                                        // the comparison ignoring case, and otherwise names the
                                        // tax it was levied on.
                                        lCount = lCount + 1;
                                        drtax = null;
                                        drtax = dtTaxArray.NewRow();
                                        drtax["TaxId"] = TaxID.Trim(); drtax["TaxAmount"] = debit_amt;
                                        drtax["TaxOnAmount"] = dTaxOnAmt; drtax["TaxPer"] = Taxper;
                                        drtax["TargetTaxId"] = (sTargetTaxId.ToUpper() == "VAL" ? "" : sTargetTaxId);
                                        dtTaxArray.Rows.Add(drtax);

                                        // In posting mode each GST tax row is written at once as a
                                        // room transaction and a charge transaction, and the
                                        // charge line serial rises by one for each posted tax.
                                        if (C_IND == "F")
                                        {
                                            prcFoRmTrnCreate(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Chr_Trn_Ty_Id
                                            , bCreateForReservation, C_REG_NO, C_ROOM_NO, C_OUTLET_ID, C_FOLIO_NO, Reve_id, TaxID, debit_amt
                                            , C_Ref_Bill_No, lShrSplitNo, dTaxOnAmt, Taxper, sF_Curr_Id, ref  dConvRate, C_Account_Dt
                                            , (sTargetTaxId == "VAL" ? "" : sTargetTaxId), Convert.ToString(Tax_appl_Ind), bCheckIn);

                                            lChrg_Srl_No = lChrg_Srl_No + 1;

                                            prcFoChrTrnCreate(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Chr_Trn_Ty_Id
                                                , C_Ref_Bill_No, lChrg_Srl_No, C_OUTLET_ID, C_Revenue_Id, TaxID, debit_amt, C_Account_Dt, bCreateForReservation, bCheckIn);
                                        }
                                        // The running total adds each GST tax rounded to 2
                                        // decimals, while the other path rounds to ValDecLmt.
                                        dTaxVal = dTaxVal + System.Math.Round(debit_amt, 2);
                                        // The break leaves only the k scan, so the next target of
                                        // the same tax is still processed and can add another row.
                                        break;
                                    }
                                }
                            }

                            str = "";

                        }
                    }


                    //--------------------------------------------------------------------------------------------------
                    // END IF FOR COMPOUND TAX SLAB TAX


                    if (sTaxGrp != "0" && iGST == 1)
                    {
                        //Nothing
                    }
                    else
                    {
                        // Outside the GST path the slab is tested once per tax, on the full
                        // accumulated taxable amount plus C_Original_Amt.
                        dL21_TaxAmount = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd
                            , C_Tax_Structure_Id, TaxID, dTaxOnAmt + C_Original_Amt);
                        //Bug-70711
                        if (dL21_TaxAmount != -1 && !(Tax_appl_Ind == 1 && Diplomat_Appl_Taxes.Contains("'" + TaxID + "'")))
                            Taxper = dL21_TaxAmount;

                        bSplRoomTaxPerApp = false;


                        // For room charges with EE_IND greater than 0, the tax stops EE_IND - 1
                        // days after arrival. Arrival is read from the reservation when posting
                        // for a reservation outside check-in, and from the check-in record
                        // otherwise.
                        if (C_Chr_Trn_Ty_Id == "R" && EE_IND > 0 && C_REG_NO != 0)
                        {
                            string SqlStr1 = "";
                            string ARRIVAL_DT = "", STRT_DATE = "";
                            long ldiff = 0;
                            DataTable dtc = new DataTable();
                            if (bCreateForReservation == true && bCheckIn == 0)
                                SqlStr = "SELECT CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT FROM FO_RESERVE WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND RESERVE_NO = " + C_REG_NO + "";
                            else
                                SqlStr = "SELECT CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT FROM FO_CHECKIN WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND REG_NO = " + C_REG_NO + "";

                            dtc = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (dtc != null && dtc.Rows.Count > 0)
                            {
                                ARRIVAL_DT = dtc.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                            }

                            // The start date is the arrival date moved forward by EE_IND - 1 days.
                            // For example, EE_IND 3 and arrival on day D give a start on day D+2.
                            SqlStr = " SELECT CONVERT(VARCHAR(10), DATEADD(DAY," + (EE_IND - 1) + ",'" + ARRIVAL_DT + "'),101) AS MNDAY ";


                            dtc = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (dtc != null && dtc.Rows.Count > 0)
                            {
                                STRT_DATE = dtc.Rows[0]["MNDAY"].ToString().Trim();
                            }


                            dtc = null;
                            // The difference is the start date minus the account date in days. An
                            // account date of D+3 against a start of D+2 gives -1; an empty result
                            // leaves ldiff at 0, which keeps the tax.
                            SqlStr1 = "SELECT DATEDIFF(\"d\",'" + C_Account_Dt + "','" + STRT_DATE + "') AS DIFFDATE";
                            dtc = objConn.GetDT(Db_Type, SqlStr1, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (dtc != null && dtc.Rows.Count > 0)
                            {
                                if (dtc.Rows[0]["DIFFDATE"].ToString().Trim() != "")
                                    ldiff = Convert.ToInt64(dtc.Rows[0]["DIFFDATE"].ToString().Trim());
                            }


                            if (ldiff >= 0)
                            {

                            }
                            else
                            {
                                // A negative difference zeroes the percentage and sets
                                // bSplRoomTaxPerApp. That skips the minimum and infant amounts and
                                // keeps this tax out of dtTaxArray, so later taxes cannot target
                                // it.
                                Taxper = 0;
                                bSplRoomTaxPerApp = true;
                            }
                        }
                        // The amount here is not rounded until it is added to the total. For
                        // example, 200 at 5 percent gives 10.
                        debit_amt = dTaxOnAmt * Taxper / 100;
                        // When CC_Ind is 1, A_IND is a flat amount per infant that replaces the
                        // percentage result. For example, A_IND 15 with 2 infants gives 30, and
                        // with no infants it gives 0.
                        if (cc_Ind == 1)
                        {
                            if (bSplRoomTaxPerApp == false)
                            {
                                if (dtTaxStru.Rows[i]["A_IND"].ToString().Trim() != "")
                                {
                                    debit_amt = Convert.ToDouble(dtTaxStru.Rows[i]["A_IND"].ToString().Trim()) * iInfant;
                                }
                            }
                        }
                        else
                        {
                            // Otherwise A_IND acts as a minimum. A computed 10 against A_IND 15
                            // becomes 15, and A_IND 0 changes nothing.
                            if (debit_amt < Convert.ToDouble(dtTaxStru.Rows[i]["A_IND"].ToString().Trim()) && bSplRoomTaxPerApp == false)
                            {
                                debit_amt = Convert.ToDouble(dtTaxStru.Rows[i]["A_IND"].ToString().Trim());
                            }
                        }

                        // Outside posting mode, each tax becomes a display row holding its short
                        // name from FO_TAX and its amount. The name stays empty when FO_TAX has no
                        // name for the tax.
                        if (C_IND != "F")
                        {
                            if (dtDispGrd != null)
                            {
                                DataRow dr = dtDispGrd.NewRow();
                                SqlStr = "Select Tax_Shrt_Nm from FO_TAX Where Company_Id = '" + Company_Id.Trim() + "' and Tax_Id = '" + TaxID + "'";
                                DataTable dttax = objConn.GetDT(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (dttax != null && dttax.Rows.Count > 0)
                                {
                                    if (dttax.Rows[0]["Tax_Shrt_Nm"].ToString().Trim() != "")
                                        dr["TAXNM"] = dttax.Rows[0]["Tax_Shrt_Nm"].ToString().Trim();
                                }
                                dr["TAXVAL"] = debit_amt;
                                dtDispGrd.Rows.Add(dr);
                            }
                        }

                        switch (C_IND)
                        {
                            case "C":
                                break;

                            case "F":

                                // C_Revenue_Id is replaced with the tax's own revenue ID for the
                                // charge transaction, while the room transaction keeps the
                                // original revenue ID through Reve_id.
                                SqlStr = "SELECT ISNULL(REVENUE_ID,'') AS REVENUE_ID FROM FO_TAX WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND TAX_ID = '" + TaxID + "'";
                                C_Revenue_Id = objConn.GetStr(Db_Type, SqlStr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                // When Tax_appl_Ind is 1 and K_Tax is 4, taxes flagged c_ind = 1
                                // are zeroed after the display and minimum steps, so they post as
                                // 0.
                                if (Tax_appl_Ind == 1 && (iK_Tax == 4))
                                {
                                    DataView dView = new DataView(dtctax);
                                    dView.RowFilter = "tax_id='" + TaxID + "'";
                                    if (dView.Count > 0)
                                    {
                                        Taxper = 0;
                                        debit_amt = 0;
                                    }
                                }

                                // On the last structure row of an automatic N or G posting with a
                                // tax-inclusive tariff, a residual between -1 and 1 is folded into
                                // this tax so that the parts add up to C_Original_Amt. For
                                // example, original 1120, amount 1000, earlier taxes 60 and this
                                // tax 59.996 leave 0.004, which gives 60.
                                if (i == dtTaxStru.Rows.Count - 1 && (C_Chr_Trn_Ty_Id == "N" || C_Chr_Trn_Ty_Id == "G") && C_IND == "F" && cDyn1 == "AUTO" && Tariff_Inclusive_Tax == 1)
                                {
                                    //for splitting amt between room charge and tax in last line
                                    if (C_Original_Amt - (C_Amt + dTaxVal + debit_amt) != 0)
                                    {
                                        if (C_Original_Amt - (C_Amt + dTaxVal + debit_amt) > -1 && C_Original_Amt - (C_Amt + dTaxVal + debit_amt) < 1)
                                        {
                                            debit_amt = debit_amt + C_Original_Amt - (C_Amt + dTaxVal + debit_amt);
                                        }
                                    }
                                }
                                else if (i == dtTaxStru.Rows.Count - 1 && C_Chr_Trn_Ty_Id == "R" && C_IND == "F" && C_Original_Amt != 0 && cDyn1 == "PLN")
                                {
                                    //for splitting amt between room charge and tax in last line for Restaurant Posting
                                    debit_amt = System.Math.Round(debit_amt, ValDecLmt);
                                    // This branch does the same for R postings marked PLN. It
                                    // rounds the tax to the decimal limit first, so the residual
                                    // absorbs the rounding difference.
                                    if (C_Original_Amt - (C_Amt + dTaxVal + debit_amt) != 0)
                                    {
                                        if (C_Original_Amt - (C_Amt + dTaxVal + debit_amt) > -1 && C_Original_Amt - (C_Amt + dTaxVal + debit_amt) < 1)
                                        {
                                            debit_amt = debit_amt + C_Original_Amt - (C_Amt + dTaxVal + debit_amt);
                                        }
                                    }
                                }

                                // Room transactions written here carry a blank target tax ID,
                                // unlike the GST path, which passes the target.
                                prcFoRmTrnCreate(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Chr_Trn_Ty_Id, bCreateForReservation, C_REG_NO,
                                      C_ROOM_NO, C_OUTLET_ID, C_FOLIO_NO, Reve_id, TaxID, debit_amt, C_Ref_Bill_No, lShrSplitNo, dTaxOnAmt,
                                      Taxper, sF_Curr_Id, ref  dConvRate, C_Account_Dt, "", Convert.ToString(Tax_appl_Ind), bCheckIn);

                                lChrg_Srl_No = lChrg_Srl_No + 1;
                                prcFoChrTrnCreate(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Chr_Trn_Ty_Id
                                    , C_Ref_Bill_No, lChrg_Srl_No, C_OUTLET_ID, C_Revenue_Id, TaxID, debit_amt, C_Account_Dt, bCreateForReservation, bCheckIn);

                                break;
                        }

                        // Only rows from this path record BB_Ind; GST-path rows leave it empty.
                        if (!bSplRoomTaxPerApp)
                        {
                            lCount = lCount + 1;
                            drtax = null;
                            drtax = dtTaxArray.NewRow();
                            drtax["TaxId"] = TaxID.Trim(); drtax["TaxAmount"] = debit_amt;
                            drtax["TaxOnAmount"] = dTaxOnAmt; drtax["TaxPer"] = Taxper;
                            drtax["BB_Ind"] = bb_Ind;
                            dtTaxArray.Rows.Add(drtax);
                        }
                        dTaxVal = dTaxVal + System.Math.Round(debit_amt, ValDecLmt);
                    }
                }
            }
            // The "VAL" seed is removed last, because every target lookup above needs it. Callers
            // reading dtTaxArray then see only tax rows.
            if (dtTaxArray != null && dtTaxArray.Rows.Count > 0)
                dtTaxArray.Rows.Remove(dtTaxArray.Rows[0]);

            // The returned total is the sum of the rounded tax amounts, and it includes amounts
            // raised to a minimum or adjusted on the last line.
            return dTaxVal;
        }
    }
}
