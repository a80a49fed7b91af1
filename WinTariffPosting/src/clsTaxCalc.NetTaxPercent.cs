/*
 * Computes effective tax percentages and room-tax amounts for tariff charges from database tables,
 * read through objConn.GetDT with whichever SQL Server or Oracle connection and command the caller
 * passes. FnGetNetTaxPerNew walks one tax structure's detail rows in serial order. It adjusts each
 * rate for diplomat exemption, amount slabs and a stay-day limit, then turns the row's target rows
 * into percent-of-value or tax-on-tax contributions and returns their sum. FnGetNetTaxPerNewRRT
 * and FnGetNetTaxPerNew1 walk the company's room taxes in display order and rebuild the shared
 * dtTRoomTax field as they go, so that fnGetTRAmtTax can read the base and percent of a tax listed
 * earlier. Those two methods take slab rates from fnGetApplTaxPercent and round to the company's
 * decimal limit.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

  namespace WinTariffPosting
{
   public partial class clsTaxCalc
       {
        /// <summary>
        /// Returns the net tax percent that structure cTiD puts on a charge: the sum of every
        /// detail row's effective percent, where a row with no applicable target rows adds 0.
        /// Example: ST at 10% targeting VAL adds 10, and a 2% tax targeting ST adds 10*2*100/10000
        /// = 0.2, so 10.2 is returned. sRetFirstSlabPer is written only when sFirstTaxId matches a
        /// row's Tax_Id; otherwise the caller's value stays as passed.
        /// </summary>
        public double FnGetNetTaxPerNew(string Db_Type,SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string cTiD, bool bRRTperOnly, bool bRRTskip,double dTariffChargeAmt, string C_Chr_Trn_Ty_Id, Int64 C_REG_NO, string C_Account_Dt, ref double sRetFirstSlabPer, int Tax_appl_Ind = 0,string Diplomat_Appl_Taxes="",string sFirstTaxId="",bool bCallfrmSlbChk=false,bool bCreateForReservation=false,int bCheckIn=0)
        {
            string SSQL = "";
            double dNetTaxPer = 0, CTaxAmt = 0, dTaxSum = 0,sTaxSum=0;
            double TaxPercent = 0;
            double i = 0;

            double Prog_Val = 0, sTotTaxTarget = 0;
            string sTaxTarget = "";
            int nEE_Ind = 0;
            // Holds each processed structure row's id and rate so that later rows can target
            // earlier taxes; Tax_Amt is stored as 0.
            DataTable dtStructTax = new DataTable();
            dtStructTax.Columns.Add("Tax_Id");
            dtStructTax.Columns.Add("Tax_per");
            dtStructTax.Columns.Add("Tax_Amt");
            #region LOCAL DECLR
            DataTable DtBase;
            string strBaseCurr;
            int nVal_Decim = 0;
            #endregion
            // ISNULL turns a missing decimal limit into 0, so Convert.ToInt32 never sees an empty
            // string; if no company row comes back, the defaults stay.
            SSQL = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT "
    + "FROM MST_COMPANY WHERE COMPANY_ID = '" + System.Convert.ToString(fnSqlStr(Company_Id.Trim())) + "'";
            DtBase = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (DtBase != null && (DtBase.Rows.Count > 0))
            {
                strBaseCurr = DtBase.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                nVal_Decim = System.Convert.ToInt32(DtBase.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            DataTable TaxDT;
            // The order by tax_struct_srno matters: a row can only target taxes already added to
            // dtStructTax, which are those with a lower serial number.
            SSQL = " Select Tax_Struct_id, Tax_Id,Tax_per,tax_struct_srno,Ee_Ind  From FO_Tax_Structure_Detail where " +
            " company_id = '" + fnSqlStr(Company_Id.Trim()) + "' and tax_struct_id = '" + fnSqlStr(cTiD.Trim()) + "' Order by tax_struct_srno";
            TaxDT = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (TaxDT != null && (TaxDT.Rows.Count > 0))
            {
                for (int LoopCount = 0; LoopCount <= TaxDT.Rows.Count - 1; LoopCount++)
                {


                    string sTypeOfTax = TaxDT.Rows[LoopCount]["TAX_ID"].ToString().Trim();

                    double nTaxPer = 0;
                    if (TaxDT.Rows[LoopCount]["TAX_PER"].ToString().Trim() != "")
                    {
                        nTaxPer = System.Convert.ToDouble(TaxDT.Rows[LoopCount]["TAX_PER"].ToString().Trim());
                    }
                    DataRow dRow;

                    double sTaxAmt = 0;

                    dRow = dtStructTax.NewRow();
                    dRow["Tax_Id"] = sTypeOfTax;
                    dRow["Tax_per"] = nTaxPer;
                    dRow["Tax_Amt"] = sTaxAmt;

                    // Diplomat handling looks for the quoted id, as in 'ST', within the list.
                    // Only a tax whose quoted id is in the list keeps this tax. Every other
                    // tax drops to zero.
                    if (Tax_appl_Ind == 1)
                    {
                        if (Diplomat_Appl_Taxes.Contains("'" + sTypeOfTax + "'"))
                        {
                        }
                        else
                        {
                            nTaxPer = 0;
                        }
                    }

                    // The slab lookup runs only for a non-zero charge; with a zero charge the
                    // structure percent stands.
                    if (dTariffChargeAmt != 0)
                    {
                        if (bCallfrmSlbChk == false)
                        {
                            sTotTaxTarget = 0;
                            SSQL = "Select Target_Tax_Id, Tr_Pr, A_Ind, B_Ind, C_Ind " +
                            " from FO_TAX_STRUCTURE_TARGET where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and  Tax_Struct_SrNo = " + TaxDT.Rows[LoopCount]["tax_struct_srno"].ToString().Trim() +
                            " and  Tax_Struct_Id = '" + fnSqlStr(cTiD) + "' and  Appl_Ind = 1";


                            DataTable TRATaxTypeDT = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);

                            for (int RowCountTRA = 0; RowCountTRA <= TRATaxTypeDT.Rows.Count - 1; RowCountTRA++)
                            {
                                sTaxTarget = TRATaxTypeDT.Rows[RowCountTRA]["Target_Tax_Id"].ToString().Trim();
                                if (sTaxTarget == dRow["Tax_Id"].ToString().Trim())
                                {

                                    sTaxSum = System.Convert.ToDouble(dRow["Tax_Amt"].ToString().Trim());
                                    sTotTaxTarget = sTotTaxTarget + sTaxSum;
                                }

                            }
                        }
                        TaxPercent = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd,cTiD.Trim(), dRow["Tax_Id"].ToString().Trim(), dTariffChargeAmt);
                        // A -1 from fnRetTaxPerAsPerSlab is taken as no matching slab and keeps
                        // the current rate. A diplomat-exempt tax stays at 0 even when a slab
                        // fits. Otherwise dRow's Tax_per is updated, so later rows that target
                        // this tax see the slab rate.
                        if (TaxPercent != -1 && !(Tax_appl_Ind == 1 && !Diplomat_Appl_Taxes.Contains("'" + sTypeOfTax + "'")))
                        {
                            nTaxPer = TaxPercent;
                            dRow["Tax_per"] = TaxPercent;
                        }
                    }

                    // The first-tax rate is captured here, after the diplomat and slab adjustments
                    // but before the stay-day check and the target summation below, so neither of
                    // those changes it.
                    if (sFirstTaxId==dRow["Tax_Id"].ToString().Trim())
                    {
                        sRetFirstSlabPer = nTaxPer;
                    }

                    // A blank Ee_Ind means this tax has no day limit.
                    if (TaxDT.Rows[LoopCount]["Ee_Ind"].ToString().Trim() != "")
                        nEE_Ind = System.Convert.ToInt32(TaxDT.Rows[LoopCount]["Ee_Ind"].ToString().Trim());
                    else
                        nEE_Ind = 0;

                    // The day limit applies only to charge type R with a positive Ee_Ind and a
                    // non-zero registration number. The tax is kept while the account date falls
                    // within the first Ee_Ind days of the stay, with the arrival day counted as
                    // day 1.
                    if (C_Chr_Trn_Ty_Id == "R" && nEE_Ind > 0 && C_REG_NO != 0)
                    {
                        string sARRIVAL_DT = "";
                        string sMNDay = "";
                        Int64 nBILL_DIFF = 0;

                        // bCreateForReservation decides whether C_REG_NO is looked up as a
                        // reservation number or as a check-in registration number.
                        if (bCreateForReservation)
                        {
                        SSQL = "SELECT CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT " +
                        "FROM FO_RESERVE WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND RESERVE_NO = " + C_REG_NO;
                        }
                        else
                        {
                        SSQL = "SELECT CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT " +
                        "FROM FO_CHECKIN WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND REG_NO = " + C_REG_NO;

                        }
                        DataTable tmpDT = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (tmpDT != null && (tmpDT.Rows.Count > 0))
                        {
                            sARRIVAL_DT = tmpDT.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                        }
                        // Style 101 gives mm/dd/yyyy strings. The last taxable day is arrival plus
                        // Ee_Ind - 1 days; for example, arrival on day 10 with Ee_Ind 3 gives day
                        // 12.
                        SSQL = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY," + (nEE_Ind - 1) + ",'" + fnSqlStr(sARRIVAL_DT) + "'),101) AS MNDAY ";

                        DataTable tmpDT1 = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (tmpDT1 != null && (tmpDT1.Rows.Count > 0))
                        {
                            sMNDay = tmpDT1.Rows[0]["MNDAY"].ToString().Trim();
                        }

                        // DATEDIFF counts days from the account date to the last taxable day, so
                        // it turns negative once the account date passes that day. Account day 13
                        // against last day 12 gives -1 and zeroes the tax, while day 12 gives 0
                        // and keeps it. An empty result leaves nBILL_DIFF at 0, which keeps the
                        // tax.
                        SSQL = "SELECT DATEDIFF(\"d\",'" + fnSqlStr(C_Account_Dt) + "','" + fnSqlStr(sMNDay) + "') AS DIFFDATE";

                        DataTable tmpDT2 = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (tmpDT2 != null && (tmpDT2.Rows.Count > 0))
                        {
                            if (tmpDT2.Rows[0]["DIFFDATE"].ToString().Trim() != "")
                                nBILL_DIFF = System.Convert.ToInt64(tmpDT2.Rows[0]["DIFFDATE"].ToString().Trim());
                        }

                        if (nBILL_DIFF < 0)
                        {
                            nTaxPer = 0;
                            dRow["Tax_per"] = 0;
                        }

                    }

                    dTaxSum = 0;
                    // Target rows say what this tax is charged on: VAL means the charge value
                    // itself, and any other id means an earlier tax in the same structure.
                    SSQL = " select target_tax_id,tr_pr,b_ind from FO_Tax_Structure_target " +
                    " where company_id = '" + fnSqlStr(Company_Id.Trim()) + "' and tax_struct_id = '" + fnSqlStr(TaxDT.Rows[LoopCount]["Tax_Struct_id"].ToString().Trim()) + "' and tax_struct_srno = '" + fnSqlStr(TaxDT.Rows[LoopCount]["tax_struct_srno"].ToString().Trim()) + "' and appl_ind = 1 order by tax_struct_srno ";
                    DataTable TaxTypeDT = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (TaxTypeDT != null && (TaxTypeDT.Rows.Count > 0))
                    {
                        for (i = 0; i <= TaxTypeDT.Rows.Count - 1; i++)
                        {
                            CTaxAmt = 0;

                            if (TaxTypeDT.Rows[(int)i]["tr_pr"].ToString().Trim() != "")
                                Prog_Val = System.Convert.ToDouble(TaxTypeDT.Rows[(int)i]["tr_pr"].ToString().Trim());

                            // A tr_pr of 0 is read as 100, so the whole target counts; any other
                            // tr_pr scales the contribution, and 50 halves it.
                            if (Prog_Val == 0) Prog_Val = 100;

                            if (TaxTypeDT.Rows[(int)i]["target_tax_id"].ToString().Trim() == "VAL")
                            {
                                // Example: nTaxPer 12 with Prog_Val 100 adds 12 to the sum; with
                                // tr_pr 50 it adds 6.
                                CTaxAmt = (nTaxPer * Prog_Val) / 100;
                                dTaxSum = dTaxSum + CTaxAmt;
                            }
                            else
                            {
                                if (dtStructTax != null && (dtStructTax.Rows.Count > 0))
                                {

                                    // Only rows already added to dtStructTax can match. A target
                                    // with a higher serial number, or one not in the structure,
                                    // adds nothing.
                                    DataRow[] dtRoomRaxrow = dtStructTax.Select("Tax_Id='" + fnSqlStr(TaxTypeDT.Rows[(int)i]["target_tax_id"].ToString().Trim()) + "'");
                                    if (dtRoomRaxrow.Length > 0)
                                    {
                                        double nTmpTP = 0;
                                        if (dtRoomRaxrow[0]["Tax_per"].ToString().Trim() != "")
                                            nTmpTP = System.Convert.ToDouble(dtRoomRaxrow[0]["Tax_per"].ToString().Trim());

                                        // Tax on tax: the target's stored rate times this rate,
                                        // scaled by Prog_Val. Example: target 10%, this tax 5% and
                                        // Prog_Val 100 give 10*5*100/10000 = 0.5 percent of the
                                        // charge.
                                        CTaxAmt = (nTmpTP * nTaxPer * Prog_Val) / (100 * 100);
                                        dTaxSum = dTaxSum + CTaxAmt;
                                    }
                                }
                            }
                            // With bRRTperOnly, a target row whose B_Ind is not 1 sets dTaxSum,
                            // the sum so far for this tax, to 0. bRRTskip does the reverse and
                            // clears it on rows flagged 1.
                            if (bRRTperOnly == true)
                            {
                                if (TaxTypeDT.Rows[(int)i]["B_Ind"].ToString().Trim() != "1")
                                {
                                    dTaxSum = 0;
                                }
                            }
                            if (bRRTskip == true)
                            {
                                if (TaxTypeDT.Rows[(int)i]["B_Ind"].ToString().Trim() == "1")
                                {
                                    dTaxSum = 0;
                                }
                            }
                        }
                    }
                    nTaxPer = dTaxSum;

                    sTaxAmt = (dTariffChargeAmt * dTaxSum) / 100;

                    // The effective percent dTaxSum goes into the net total, while dRow keeps the
                    // rate set before the summation. A later row that targets this tax therefore
                    // multiplies by that rate, not by this effective percent.
                    dNetTaxPer = dNetTaxPer + dTaxSum;

                    // The row is added only now, so a tax whose target is its own id finds no
                    // match in its own lookup.
                    dtStructTax.Rows.Add(dRow);
                }


            }
            return dNetTaxPer;

        }

        /// <summary>
        /// Returns the room-tax amount on the RRT value Temp_RRT. The percents of the room taxes
        /// that target RRT are summed, applied to Temp_RRT, rounded to the company's decimal limit
        /// and capped at Temp_Amt. Example: RRT 1000 with RRT-targeting taxes at 12 and 6 gives
        /// round(1000*18/100) = 180, or Temp_Amt if that is smaller. It also rebuilds dtTRoomTax
        /// with one row per tax that contributed a positive percent.
        /// </summary>
        public double FnGetNetTaxPerNewRRT(string Db_Type,SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Tax_Appl_Ind, double Temp_Amt, double Temp_RRT, double Temp_Extra, double Temp_Disc_Amt)
        {
            double CTaxAmt = 0, Temp_Per = 0, Temp_Taxes = 0, Temp_TaxAmt = 0, nTAmt = 0;
            string sTypeOfTax = "", sTaxTarget = "";

            #region LOCAL DECLR
            DataTable DtBase;
            int nVal_Decim = 0;
            #endregion
            string SSQL = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT "
    + "FROM MST_COMPANY WHERE COMPANY_ID = '" + System.Convert.ToString(fnSqlStr(Company_Id.Trim())) + "'";
            DtBase = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (DtBase != null && (DtBase.Rows.Count > 0))
            {
                nVal_Decim = System.Convert.ToInt32(DtBase.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            // dtTRoomTax is a shared field, and this replaces whatever an earlier call built, so
            // fnGetTRAmtTax afterwards sees only this run's rows. Each row keeps its base in
            // Tax_Amt and Tax_On_Amt and its percent in Tax_Per.
            dtTRoomTax = new DataTable();

            dtTRoomTax.Rows.Clear();
            dtTRoomTax.Columns.Clear();
            dtTRoomTax.Columns.Add("Key");
            dtTRoomTax.Columns.Add("Tax_Id");
            dtTRoomTax.Columns.Add("Tax_Amt");
            dtTRoomTax.Columns.Add("Dummy");
            dtTRoomTax.Columns.Add("Tax_Per");
            dtTRoomTax.Columns.Add("Tax_On_Amt");
            dtTRoomTax.Columns.Add("sKey");
            DataTable tmpDT;
            // Only taxes with Room_Extra_Ind R or B are read, in Display_SNo order, which also
            // sets the order in which rows enter dtTRoomTax.
            SSQL = "Select Tax_Id,Room_Extra_Ind,Tax_Per_Indian,Tax_Per_Fornr,Target_Tax_Id "
       + ",Tax_Slab_Ind, Tax_Disc_Ind From FO_ROOM_TAX "
       + "Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' "
       + "And (Room_Extra_Ind = 'R' Or Room_Extra_Ind = 'B') Order By Display_SNo";
            tmpDT = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (tmpDT != null && (tmpDT.Rows.Count > 0))
            {
                for (int LoopCount = 0; LoopCount <= tmpDT.Rows.Count - 1; LoopCount++)
                {
                    if (tmpDT.Rows[LoopCount]["Tax_Per_Indian"].ToString().Trim() != "")
                        Temp_Per = System.Convert.ToDouble(tmpDT.Rows[LoopCount]["Tax_Per_Indian"].ToString().Trim());
                    else
                        Temp_Per = 0;
                    // sTaxTarget ends up as the first non-blank target id, because a blank target
                    // on an early row leaves it open for the next row. It only decides at the end
                    // whether the total is computed.
                    if (sTaxTarget == "")
                    {

                        if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() != "")
                            sTaxTarget = tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim();
                        else
                            sTaxTarget = "";
                    }
                    // nTAmt is set only for RRT rows; for any other target it keeps the previous
                    // row's value, which is 0 before the first RRT row, and the slab lookup below
                    // uses that value.
                    if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "AMT")
                    {
                    }
                    else if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "RRT")
                    {
                        nTAmt = Temp_RRT;
                    }

                    #region Slab Calc
                    // A slabbed tax takes its rate from the band its base falls in, and for B rows
                    // Temp_Extra is added to the base first. A -1 from fnGetApplTaxPercent means
                    // no band fits and keeps Tax_Per_Indian.
                    if (tmpDT.Rows[LoopCount]["Tax_Slab_Ind"].ToString().Trim() == "1")
                    {
                        SSQL = "Select Distinct Tax_Id From FO_ROOM_TAX_SLAB Where "
                   + "Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and tax_id = '" + fnSqlStr(tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim()) + "'";
                        DataTable tmpDT1 = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (tmpDT1 != null && (tmpDT1.Rows.Count > 0))
                        {
                            if (tmpDT.Rows[LoopCount]["Room_Extra_Ind"].ToString().Trim() == "B")
                            {
                                CTaxAmt = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd,tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim(), nTAmt + Temp_Extra, "0");
                            }
                            else
                            {
                                CTaxAmt = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd,tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim(), nTAmt, "0");
                            }
                            if (CTaxAmt >= 0)
                                Temp_Per = CTaxAmt;
                        }
                    }
                    #endregion

                    // Tax_Appl_Ind "1" zeroes every room tax, so when any target id was found the
                    // result is 0 and dtTRoomTax stays empty.
                    if (Tax_Appl_Ind == "1")
                        CTaxAmt = 0;
                    else
                        CTaxAmt = Temp_Per;

                    if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "AMT" || tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "RRT")
                    {
                        Temp_TaxAmt = CTaxAmt;
                    }
                    else
                    {
                        Temp_TaxAmt = 0;
                    }

                    // AMT rows are cleared after the shared assignment above, so only
                    // RRT-targeting rows add to Temp_Taxes.
                    if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "AMT")
                        Temp_TaxAmt = 0;

                    // A row targeting something other than AMT or RRT adds nothing to this
                    // total.
                    Temp_Per = 0;
                    // Only positive percents are stored, so a zero-rated tax cannot be found later
                    // by fnGetTRAmtTax.
                    if (Temp_TaxAmt > 0)
                    {
                        sTypeOfTax = tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim();
                        DataRow dRow = dtTRoomTax.NewRow();
                        dRow["Key"] = sTypeOfTax;
                        dRow["Tax_Id"] = sTypeOfTax;
                        dRow["Tax_Amt"] = nTAmt;
                        dRow["Dummy"] = "";
                        dRow["Tax_Per"] = Temp_TaxAmt;
                        dRow["Tax_On_Amt"] = nTAmt;
                        dRow["sKey"] = sTypeOfTax;
                        dtTRoomTax.Rows.Add(dRow);
                    }

                    Temp_Taxes = Temp_Taxes + Temp_TaxAmt;

                }
            }


            // If there are no room taxes or none has a target id, nTAmt is never set and 0 is
            // returned.
            if (sTaxTarget != "")
            {
                // nVal_Decim comes from VAL_DECIM_LIMIT, and Math.Round throws when the digit
                // count is outside 0 to 15.
                nTAmt = System.Math.Round((Temp_RRT * Temp_Taxes) / 100, nVal_Decim);

            }

            if (nTAmt > Temp_Amt) nTAmt = Temp_Amt;

            return nTAmt;

        }

         #region

        /// <summary>
        /// Returns the slab rate for C_Tax_Id at amount C_Amt, taken from the first slab row whose
        /// inclusive range holds C_Amt. It uses Tax_Per_Fornr when Fornr_Ind is "1" and
        /// Tax_Per_Indian otherwise, and a blank rate gives 0. It returns -1 when no row fits or no
        /// slab rows exist, and the callers here then keep their default rate.
        /// </summary>
        public double fnGetApplTaxPercent(string Db_Type,SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Tax_Id, double C_Amt, string Fornr_Ind)
        {
            double RetTaxAmt = 0;
            string C_Sql = "Select Tax_Id, Slab_From_Amt,Slab_To_Amt,Tax_Per_Indian,Tax_Per_Fornr "
           + "From FO_ROOM_TAX_SLAB Where  "
           + "Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and Tax_Id = '" + fnSqlStr(C_Tax_Id) + "'";
            DataTable tmpDT = objConn.GetDT(Db_Type, C_Sql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (tmpDT != null && (tmpDT.Rows.Count > 0))
            {
                for (int LoopCount = 0; LoopCount <= tmpDT.Rows.Count - 1; LoopCount++)
                {
                    double dFromAmt = 0, dTOAmt = 0;
                    if (tmpDT.Rows[LoopCount]["Slab_From_Amt"].ToString().Trim() != "")
                        dFromAmt = System.Convert.ToDouble(tmpDT.Rows[LoopCount]["Slab_From_Amt"].ToString().Trim());

                    if (tmpDT.Rows[LoopCount]["Slab_To_Amt"].ToString().Trim() != "")
                        dTOAmt = System.Convert.ToDouble(tmpDT.Rows[LoopCount]["Slab_To_Amt"].ToString().Trim());

                    // Both limits are inclusive and the query has no ORDER BY, so where two bands
                    // share an edge, the row the database returns first wins: with 0–2500 at 12
                    // and 2500–7500 at 18, an amount of 2500 may get either rate. A blank limit
                    // reads as 0.
                    if (C_Amt >= dFromAmt && C_Amt <= dTOAmt)
                    {
                        if (Fornr_Ind == "1")
                        {
                            if (tmpDT.Rows[LoopCount]["Tax_Per_Fornr"].ToString().Trim() != "")
                                RetTaxAmt = System.Convert.ToDouble(tmpDT.Rows[LoopCount]["Tax_Per_Fornr"].ToString().Trim());
                            else
                                RetTaxAmt = 0;
                        }
                        else
                        {
                            if (tmpDT.Rows[LoopCount]["Tax_Per_Indian"].ToString().Trim() != "")
                                RetTaxAmt = System.Convert.ToDouble(tmpDT.Rows[LoopCount]["Tax_Per_Indian"].ToString().Trim());
                            else
                                RetTaxAmt = 0;
                        }
                        return RetTaxAmt;
                    }
                }
            }

            return -1;
        }
        #endregion

        /// <summary>
        /// Returns the room-tax amount for a charge and builds dtTRoomTax as it goes, so that a tax
        /// can be charged on an earlier tax. Each room tax gets a base and a percent. The base is
        /// Temp_Amt for AMT, plus Temp_Disc_Amt when Tax_Disc_Ind is 1; it is Temp_RRT for RRT, or
        /// the targeted earlier tax's base otherwise. The percent is the tax's own rate, or for tax
        /// on tax its rate times the target's percent over 100. The summed percent is applied to
        /// Temp_RRT when the chosen target is RRT; otherwise it is extracted from Temp_Amt as a
        /// tax-inclusive amount.
        /// </summary>
        public double FnGetNetTaxPerNew1(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Tax_Appl_Ind, double Temp_Amt, double Temp_RRT, double Temp_Extra, double Temp_Disc_Amt,bool bSkipRRT,bool bConsiderRRTasChrgAmt)
        {
            double CTaxAmt = 0, Temp_Per = 0, Temp_Taxes = 0, Temp_TaxAmt = 0, nTAmt = 0, nTaxP = 0;
            string sTypeOfTax = "", sTaxTarget = "";
            #region LOCAL DECLR
            DataTable DtBase;
            int nVal_Decim = 0;
            #endregion
            string SSQL = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT "
  + "FROM MST_COMPANY WHERE COMPANY_ID = '" + System.Convert.ToString(fnSqlStr(Company_Id.Trim())) + "'";
            DtBase = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (DtBase != null && (DtBase.Rows.Count > 0))
            {
                nVal_Decim = System.Convert.ToInt32(DtBase.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            dtTRoomTax = new DataTable();

            dtTRoomTax.Rows.Clear();
            dtTRoomTax.Columns.Clear();
            dtTRoomTax.Columns.Add("Key");
            dtTRoomTax.Columns.Add("Tax_Id");
            dtTRoomTax.Columns.Add("Tax_Amt");
            dtTRoomTax.Columns.Add("Dummy");
            dtTRoomTax.Columns.Add("Tax_Per");
            dtTRoomTax.Columns.Add("Tax_On_Amt");
            dtTRoomTax.Columns.Add("sKey");

            DataTable tmpDT;
            SSQL = "Select Tax_Id,Room_Extra_Ind,Tax_Per_Indian,Tax_Per_Fornr,Target_Tax_Id "
           + ",Tax_Slab_Ind, Tax_Disc_Ind From FO_ROOM_TAX "
           + "Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' "
           + "And (Room_Extra_Ind = 'R' Or Room_Extra_Ind = 'B') Order By Display_SNo";
            tmpDT = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (tmpDT != null && (tmpDT.Rows.Count > 0))
            {
                for (int LoopCount = 0; LoopCount <= tmpDT.Rows.Count - 1; LoopCount++)
                {
                    if (tmpDT.Rows[LoopCount]["Tax_Per_Indian"].ToString().Trim() != "")
                        Temp_Per = System.Convert.ToDouble(tmpDT.Rows[LoopCount]["Tax_Per_Indian"].ToString().Trim());
                    else
                        Temp_Per = 0;
                    if (sTaxTarget == "")
                    {

                        if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() != "")
                            sTaxTarget = tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim();
                        else
                            sTaxTarget = "";
                    }
                    // With either flag, sTaxTarget follows every row and so ends as the last row's
                    // target id; without them it is the first non-blank one. This choice picks the
                    // final formula below.
                    if (bSkipRRT == true || bConsiderRRTasChrgAmt == true)
                        sTaxTarget = tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim();
                    if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "AMT")
                    {
                        if (tmpDT.Rows[LoopCount]["Tax_Disc_Ind"].ToString().Trim() == "1")
                            nTAmt = Temp_Amt + Temp_Disc_Amt;
                        else
                            nTAmt = Temp_Amt;
                    }
                    else if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "RRT")
                    {
                        nTAmt = Temp_RRT;
                    }

                    else
                    {
                        // The tax-on-tax base is the Tax_Amt stored for the targeted tax earlier
                        // in this loop. It is 0 if that tax comes later in Display_SNo order or
                        // had no positive percent.
                        nTAmt = fnGetTRAmtTax(tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim(), true, false);
                    }

                    #region Slab Calc
                    if (tmpDT.Rows[LoopCount]["Tax_Slab_Ind"].ToString().Trim() == "1")
                    {
                        SSQL = "Select Distinct Tax_Id From FO_ROOM_TAX_SLAB Where "
                   + "Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and tax_id = '" + fnSqlStr(tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim()) + "'";
                        DataTable tmpDT1 = objConn.GetDT(Db_Type, SSQL, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (tmpDT1 != null && (tmpDT1.Rows.Count > 0))
                        {
                            if (tmpDT.Rows[LoopCount]["Room_Extra_Ind"].ToString().Trim() == "B")
                            {
                                CTaxAmt = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd,tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim(), nTAmt + Temp_Extra, "0");
                            }
                            else
                            {
                                CTaxAmt = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd,tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim(), nTAmt, "0");
                            }
                            if (CTaxAmt >= 0)
                                Temp_Per = CTaxAmt;
                        }
                    }
                    #endregion

                    if (Tax_Appl_Ind == "1")
                        CTaxAmt = 0;
                    else
                        CTaxAmt = Temp_Per;

                    if (tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "AMT" || tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "RRT")
                    {
                        Temp_TaxAmt = CTaxAmt;
                    }
                    else
                    {
                        // Example: ST stored earlier at 10%, and a 2% tax targeting ST, gives
                        // 10*2/100 = 0.2 percent.
                        nTaxP = fnGetTRAmtTax(tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim(), false, true);

                        Temp_TaxAmt = (nTaxP * CTaxAmt) / 100;
                    }

                    // bSkipRRT drops RRT-targeting taxes from both the total and dtTRoomTax.
                    if (bSkipRRT == true && tmpDT.Rows[LoopCount]["Target_Tax_ID"].ToString().Trim() == "RRT")
                        Temp_TaxAmt = 0;

                        Temp_Per = 0;
                    if (Temp_TaxAmt > 0)
                    {
                        sTypeOfTax = tmpDT.Rows[LoopCount]["Tax_Id"].ToString().Trim();
                        DataRow dRow = dtTRoomTax.NewRow();
                        dRow["Key"] = sTypeOfTax;
                        dRow["Tax_Id"] = sTypeOfTax;
                        dRow["Tax_Amt"] = nTAmt;
                        dRow["Dummy"] = "";
                        dRow["Tax_Per"] = Temp_TaxAmt;
                        dRow["Tax_On_Amt"] = nTAmt;
                        dRow["sKey"] = sTypeOfTax;
                        dtTRoomTax.Rows.Add(dRow);
                    }

                    Temp_Taxes = Temp_Taxes + Temp_TaxAmt;
                }
            }


            if (sTaxTarget == "RRT")
            {

                nTAmt = System.Math.Round((Temp_RRT * Temp_Taxes) / 100, nVal_Decim);

            }
            else
            {
                // Otherwise Temp_Amt is taken as already including tax. With a total of 18,
                // 1180*100/118 = 1000 net, so the tax is 1180 - 1000 = 180. Both steps round to
                // nVal_Decim.
                nTAmt = System.Math.Round((Temp_Amt * 100 / (100 + Temp_Taxes)), nVal_Decim);
                nTAmt = System.Math.Round((Temp_Amt - nTAmt), nVal_Decim);
            }

            // The tax returned never exceeds Temp_Amt.
            if (nTAmt > Temp_Amt) nTAmt = Temp_Amt;
            return nTAmt;

        }

        /// <summary>
        /// Looks up a tax id in dtTRoomTax and returns its base (Tax_Amt) when bAmt is true, or
        /// else its percent (Tax_Per) when bTaxp is true. With neither flag, an empty table, no
        /// match or a blank cell, it returns 0, and when ids repeat the first row found is used. It
        /// reads whatever the latest FnGetNetTaxPerNew1 or FnGetNetTaxPerNewRRT run left in the
        /// field.
        /// </summary>
        public double fnGetTRAmtTax(string Target_Tax_ID, bool bAmt, bool bTaxp)
        {
            double RAmt = 0;
            if (bAmt == true)
            {
                if (dtTRoomTax != null && (dtTRoomTax.Rows.Count > 0))
                {
                    DataRow[] dtTRoTaxrow = dtTRoomTax.Select("Tax_Id='" + fnSqlStr(Target_Tax_ID.Trim()) + "'");
                    if (dtTRoTaxrow.Length > 0)
                    {
                        if (dtTRoTaxrow[0]["Tax_Amt"].ToString().Trim() != "")
                            RAmt = System.Convert.ToDouble(dtTRoTaxrow[0]["Tax_Amt"].ToString().Trim());
                    }
                }
            }
            else if (bTaxp == true)
            {
                if (dtTRoomTax != null && (dtTRoomTax.Rows.Count > 0))
                {
                    DataRow[] dtTRoTaxrow = dtTRoomTax.Select("Tax_Id='" + fnSqlStr(Target_Tax_ID.Trim()) + "'");
                    if (dtTRoTaxrow.Length > 0)
                    {
                        if (dtTRoTaxrow[0]["Tax_Per"].ToString().Trim() != "")
                            RAmt = System.Convert.ToDouble(dtTRoTaxrow[0]["Tax_Per"].ToString().Trim());
                    }
                }
            }
            return RAmt;
        }
    }
}
