/*
 * Works out how much of a tax-inclusive amount C_Amt is tax. It walks the tax structure's rows in
 * serial order and builds a running table, dtTaxArray, that starts with a "VAL" entry holding
 * C_Amt. Each tax's base is summed from earlier entries named by its target rows, then multiplied
 * by a percent that may be replaced by a slab percent or set to zero. Each rounded amount is
 * appended to the table, shown in dtDispGrd, or posted to FC_ROOM_TRN and FC_GUEST_CHR_DET when
 * C_IND is "F". After the loop, a net-percent helper gives the combined percent, and the method
 * returns C_Amt minus the amount net of that percent. Company settings read first set the
 * rounding, the timestamp and the GST branch.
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
        /// Every query runs through the same connection and command objects that are passed in.
        /// dtDispGrd is changed in place: two columns are added and one row per tax is appended.
        /// Tax_appl_Ind and Diplomat_Appl_Taxes restrict which taxes keep a percent. iInfant
        /// multiplies fixed amounts on CC_Ind rows; with its default of 0 those amounts become
        /// zero. The return value is in the same units as C_Amt and is rounded to the company's
        /// VAL_DECIM_LIMIT.
        /// </summary>
        public double fnTaxCalculationBackwards(String Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, String C_Chr_Trn_Ty_Id, String C_IND, string C_Tax_Structure_Id, double C_Amt, string C_Revenue_Id, string C_Account_Dt, string C_OUTLET_ID, long C_Ref_Bill_No, string C_ROOM_NO, long C_REG_NO, DataTable dtDispGrd, long C_FOLIO_NO, double C_Disc_Amt, double C_RACK_RATE, bool bSkipRRT, double C_Orginal_Amt, int Tax_appl_Ind = 0, string Diplomat_Appl_Taxes = "", int Tariff_Inclusive_Tax = 0, int iPax = 1, string cDyn1 = "", double dConvRate = 1, int iInfant = 0, int Consider_Taxper_Of_RRT = 0, bool bCreateForReservation = false, int bCheckIn = 0)
        {
            string strsql = ""; string Ucur_Dt = ""; string sShortCode = "";
            int Decim_Limit = 0; int In_GST_IND = 0; int iTaxExemIndFO = 0;
            string cOffSetCode = "";
            clsCreateTariff objTariff = new clsCreateTariff();
            objTariff.DB_TYPE = Db_Type;
            // An empty offset code means the timestamp comes from the server clock as it stands.
            // Otherwise the current time is shifted to that offset before it is formatted.
            cOffSetCode = objTariff.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());



            // Style 101 gives the date as mm/dd/yyyy and style 114 gives the time with
            // milliseconds. In the offset form, LEFT(...,12) trims the time to those 12
            // characters. The result is stored later as UPDATE_DT on posted rows.
            if (cOffSetCode.Trim() == "") strsql = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT,ISNULL(In_GST_IND,0) AS In_GST_IND,ISNULL(K_Tax,0) AS K_Tax FROM MST_COMPANY WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "'";
            else
                strsql = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + EscapeSqlLiteral(cOffSetCode.Trim()) + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + EscapeSqlLiteral(cOffSetCode.Trim()) + "')),114),12) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT,ISNULL(In_GST_IND,0) AS In_GST_IND,ISNULL(K_Tax,0) AS K_Tax FROM MST_COMPANY WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "'";


            DataTable dt = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // With no company row, the defaults stay in force: Decim_Limit 0 rounds every amount
            // to whole units, and the GST flag and k_Tax are both 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                Ucur_Dt = dt.Rows[0]["CURDTTM"].ToString().Trim();
                sShortCode = dt.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                Decim_Limit = Convert.ToInt32(dt.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                In_GST_IND = Convert.ToInt32(dt.Rows[0]["In_GST_IND"].ToString().Trim());
                // The k_Tax value is kept as iTaxExemIndFO. The value 3, together with an
                // FO_CONTROL X23_IND of 0, clears the fixed amounts further down.
                iTaxExemIndFO = Convert.ToInt32(dt.Rows[0]["k_Tax"].ToString().Trim());
            }

            
            
            String TAXid = "";
            String cBaseTaxId = "";
            long iRowCnt = 0;
            double iTotalTax = 0;
            double fTaxAmt = 0;
            double iTotalTx = 0;
            double fTaxPer = 0;
            double fRate = 0;
            double fSlabRate = 0;
            String Target_Tax_Id = "";
            double fTargetPer = 0;
            int A_Ind = 0;
            int B_Ind = 0;
            int EE_Ind = 0;
            Boolean isRevenue_Id_Null = false;
            int bCC_Ind = 0;
            string cCC_Tax_Id = "";
            // decBackCalcAmt holds the current row's A_IND value, used as a fixed amount.
            // dSumOfTaxes totals the fixed amounts of zero-percent rows, and that total is taken
            // out of C_Amt before the final back-calculation.
            Double decBackCalcAmt = 0;
            Double dSumOfTaxes = 0;
            long iRowNum = 0;

            cBaseTaxId = C_Revenue_Id;
            // iRowCnt is kept equal to the number of entries in dtTaxArray: 1 for the VAL seed,
            // plus one for each tax processed. The target loops use it as their bound.
            iRowCnt = 1;
            int iTaxExemInd = 0;

            // X23_IND is read only for types "R" and "G". For every other type iTaxExemInd stays
            // 0, so a k_Tax of 3 alone clears the fixed amounts.
            if (C_Chr_Trn_Ty_Id == "R" || C_Chr_Trn_Ty_Id == "G")
            {
                strsql = " Select ISNULL(X23_IND,0) AS X23_IND from FO_CONTROL Where Company_Id ='" + EscapeSqlLiteral(Company_Id.Trim()) + "'";
                iTaxExemInd = Convert.ToInt32(objConn.GetStr(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd));
            }
            

            DataTable dt1 = new DataTable();
            DataTable dt1Target = new DataTable();


            if (dtDispGrd != null)
            {
                // Precondition: dtDispGrd must not already have TAXNM or TAXVAL columns.
                // DataColumnCollection.Add throws on a duplicate name, so the same table cannot be
                // passed in twice.
                dtDispGrd.Columns.Add("TAXNM");
                dtDispGrd.Columns.Add("TAXVAL");
            }


            // dtTaxArray is a class field, replaced on every call. After the call it holds the VAL
            // seed plus one id/amount entry per tax of the structure.
            dtTaxArray = new DataTable();

            dtTaxArray.Rows.Clear();
            dtTaxArray.Columns.Clear();

            dtTaxArray.Columns.Add("TaxId");
            dtTaxArray.Columns.Add("TaxAmount");


            // Index 0 is always this VAL entry. Targets named "VAL" draw the inclusive amount from
            // it, and the B_Ind branch replaces it with C_RACK_RATE.
            DataRow myNewRow = null; myNewRow = dtTaxArray.NewRow();
            myNewRow["TaxId"] = "VAL";
            myNewRow["TaxAmount"] = C_Amt;
            dtTaxArray.Rows.Add(myNewRow);


            // Ordering by TAX_STRUCT_SRNO matters: a tax can only target entries already appended
            // for earlier rows. In this table A_IND is read as a fixed amount, not as a flag.
            strsql = "SELECT ISNULL(TAX_ID,'') AS TAX_ID,ISNULL(TAX_PER,0) AS TAX_PER, ISNULL(TAX_STRUCT_SRNO,0) AS TAX_STRUCT_SRNO,ISNULL(EE_IND,0) AS EE_IND,ISNULL(CC_Ind,0) AS CC_Ind,ISNULL(A_IND,0) AS A_IND FROM FO_TAX_STRUCTURE_DETAIL "
                  + " WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND TAX_STRUCT_ID = '" + EscapeSqlLiteral(C_Tax_Structure_Id) + "' ORDER BY TAX_STRUCT_SRNO";


            dt1 = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int iRow = 0; iRow < dt1.Rows.Count; iRow++)
                {
                    TAXid = dt1.Rows[iRow]["TAX_ID"].ToString().Trim();
                    fTaxPer = Convert.ToDouble(dt1.Rows[iRow]["TAX_PER"].ToString().Trim());
                    int sr = Convert.ToInt32(dt1.Rows[iRow]["TAX_STRUCT_SRNO"].ToString().Trim());

                    EE_Ind = Convert.ToInt32(dt1.Rows[iRow]["EE_IND"].ToString().Trim());
                    bCC_Ind = Convert.ToInt32(dt1.Rows[iRow]["CC_Ind"].ToString().Trim());

                    // Example: A_IND 50 with iInfant 2 gives a fixed amount of 100. On a row
                    // without CC_Ind the 50 is used as it is.
                    if (bCC_Ind == 1)
                    {
                        decBackCalcAmt = Convert.ToDouble(dt1.Rows[iRow]["A_IND"].ToString().Trim()) * iInfant;
                    }
                    else
                    {
                        decBackCalcAmt = Convert.ToDouble(dt1.Rows[iRow]["A_IND"].ToString().Trim());

                    }

                    // This test runs before the Tax_appl_Ind rule below. So only rows whose stored
                    // percent is zero add their fixed amount, not rows that the rule sets to zero
                    // afterwards.
                    if (fTaxPer == 0) dSumOfTaxes += decBackCalcAmt;

                    // This resets the whole running sum, not just the current row's share. Because
                    // the condition does not change between rows, dSumOfTaxes ends at 0 whenever
                    // it holds.
                    if ((iTaxExemIndFO == 3) && (iTaxExemInd == 0))
                    {
                        decBackCalcAmt = 0;
                        dSumOfTaxes = 0;
                    }


                    fTaxAmt = 0;

                    if (Tax_appl_Ind == 1)
                    {
                        // A tax whose quoted id is in the list keeps its percent. Under
                        // Tax_appl_Ind 1, every other tax gets a zero percent.
                        int i = Diplomat_Appl_Taxes.Contains("'" + TAXid + "'") ? 0 : 1;
                        if (i == 0)
                        {
                            // DONE NOTHING
                        }
                        else
                        {
                            fTaxPer = 0;
                        }
                    }

                    // fRate is reset on every tax row, so the value used after the loop comes from
                    // the last row of the structure only.
                    fRate = 0;


                    // When the tax uses slabs, fRate sums entries added before the most recently
                    // appended one. The loop bound is iRowCnt - 1, so at the third tax row only
                    // the VAL entry and the first tax are scanned. The tests compare the target id
                    // with TAXid and never with each entry's TaxId. So when a test matches, every
                    // scanned entry is added.
                    if (fnRetTaxSlabAppl(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, TAXid))
                    {


                        strsql = "Select Target_Tax_Id, Tr_Pr, A_Ind, B_Ind, C_Ind  from FO_TAX_STRUCTURE_TARGET where Company_Id = '" + EscapeSqlLiteral(Company_Id) + "' and Tax_Struct_SrNo = " + sr + " and Tax_Struct_Id = '" + EscapeSqlLiteral(C_Tax_Structure_Id) + "' and Appl_Ind = 1";
                        dt1Target = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (dt1Target != null && dt1Target.Rows.Count > 0)
                        {
                            for (int iRowT = 0; iRowT < dt1Target.Rows.Count; iRowT++)
                            {
                                Target_Tax_Id = dt1Target.Rows[iRowT]["Target_Tax_Id"].ToString().Trim();


                                for (int iRowA = 0; iRowA < iRowCnt - 1; iRowA++)
                                {
                                    if (Tariff_Inclusive_Tax == 1)
                                    {
                                        if (Target_Tax_Id == "VAL" && TAXid == "VAL")
                                            fRate += Convert.ToDouble(dtTaxArray.Rows[iRowA]["TaxAmount"].ToString().Trim());

                                    }
                                    else
                                    {
                                        if (Target_Tax_Id == TAXid)
                                            fRate += Convert.ToDouble(dtTaxArray.Rows[iRowA]["TaxAmount"].ToString().Trim());
                                    }

                                }
                            }
                        }
                    }

                    iTotalTax = 0;

                    // The same targets are read again with NULLs mapped to 0, this time to build
                    // iTotalTax. iTotalTax is this tax's taxable base, and it is matched against
                    // every entry by TaxId.
                    strsql = "SELECT TARGET_TAX_ID, ISNULL(TR_PR,0) AS TR_PR, ISNULL(A_IND,0) AS A_IND, ISNULL(B_IND,0) AS B_IND,ISNULL(C_Ind,0) AS C_Ind  FROM FO_TAX_STRUCTURE_TARGET "
                           + " WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND TAX_STRUCT_SRNO = " + sr + " AND TAX_STRUCT_ID = '" + EscapeSqlLiteral(C_Tax_Structure_Id) + "' AND APPL_IND = 1";


                    dt1Target = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (dt1Target != null && dt1Target.Rows.Count > 0)
                    {
                        for (int iRowT = 0; iRowT < dt1Target.Rows.Count; iRowT++)
                        {
                            Target_Tax_Id = dt1Target.Rows[iRowT]["TARGET_TAX_ID"].ToString().Trim();
                            fTargetPer = Convert.ToDouble(dt1Target.Rows[iRowT]["TR_PR"].ToString().Trim());
                            A_Ind = Convert.ToInt32(dt1Target.Rows[iRowT]["A_IND"].ToString().Trim());
                            B_Ind = Convert.ToInt32(dt1Target.Rows[iRowT]["B_IND"].ToString().Trim());
                            cCC_Tax_Id = dt1Target.Rows[iRowT]["C_Ind"].ToString().Trim();


                            for (int iRowA = 0; iRowA < iRowCnt; iRowA++)
                            {
                                if (Target_Tax_Id == dtTaxArray.Rows[iRowA]["TaxId"].ToString().Trim())
                                {
                                    Double decTaxAmnt = 0;

                                    if (dtTaxArray.Rows[iRowA]["TaxAmount"].ToString().Trim() != "")
                                    {
                                        decTaxAmnt = Convert.ToDouble(dtTaxArray.Rows[iRowA]["TaxAmount"].ToString().Trim());
                                    }

                                    // B_Ind rows measure the VAL entry against the rack rate
                                    // instead of C_Amt. Example: TR_PR 10 and a rack rate of 2000
                                    // add 200. With TR_PR 0 the whole amount is added. bSkipRRT
                                    // drops these contributions entirely.
                                    if (B_Ind == 1)
                                    {
                                        if (fTargetPer != 0)
                                        {
                                            // Tariff Slabwise % of Tariff ( Rack rate / Revenue )
                                            // ROOM, %x of ROOM RATE , %x of TAX1+TAX2+TAX3
                                            if (iRowA == 0)
                                                fTaxAmt = C_RACK_RATE * (fTargetPer / 100);
                                            else
                                                fTaxAmt = decTaxAmnt * (fTargetPer / 100);
                                        }
                                        else
                                        {
                                            // Tariff Slabwise FIXED AMOUNT
                                            if (iRowA == 0)
                                                fTaxAmt = C_RACK_RATE;
                                            else
                                                fTaxAmt = decTaxAmnt;
                                        }

                                        if (bSkipRRT) fTaxAmt = 0;

                                        iTotalTax += fTaxAmt;
                                    }
                                    else
                                    {
                                        // Example: a VAL target with TR_PR 0 puts the whole of
                                        // C_Amt into the base, while TR_PR 50 on an entry of 120
                                        // adds 60.
                                        if (fTargetPer != 0)
                                        {
                                            fTaxAmt = decTaxAmnt * (fTargetPer / 100);
                                        }
                                        else
                                        {
                                            fTaxAmt = decTaxAmnt;
                                        }

                                        // When the row's C_Ind names this target, its share
                                        // becomes the entry amount less this row's fixed amount.
                                        // Example: 1000 - 100 = 900. This replaces the percent
                                        // result computed just above.
                                        if (cCC_Tax_Id != "")
                                        {
                                            if (Target_Tax_Id == cCC_Tax_Id) fTaxAmt = decTaxAmnt - decBackCalcAmt;
                                        }


                                        // C_Disc_Amt is added once per matching A_Ind target. With
                                        // two such targets, the discount enters the base twice.
                                        if (A_Ind == 1)
                                        {
                                            iTotalTax = iTotalTax + fTaxAmt + C_Disc_Amt;
                                        }
                                        else
                                        {
                                            iTotalTax += fTaxAmt;
                                        }
                                    }
                                }
                            }

                        }
                    }


                    // The slab is looked up on the base plus C_Orginal_Amt; -1 means no slab
                    // applies. Any other value replaces the percent, even one set to zero by the
                    // Tax_appl_Ind rule. It also sets isRevenue_Id_Null, which selects the branch
                    // taken after the loop.
                    if (iTotalTax != 0)
                    {

                        fSlabRate = fnRetTaxPerAsPerSlab(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, TAXid, iTotalTax + C_Orginal_Amt);
                        if (fSlabRate != -1)
                        {
                            isRevenue_Id_Null = true;
                            fTaxPer = fSlabRate;
                        }

                    }


                    // For room charges with a registration, EE_Ind limits the tax to the first
                    // EE_Ind days from arrival. The arrival date is read from FO_RESERVE or
                    // FO_CHECKIN, depending on bCreateForReservation. Example: with EE_Ind 3 the
                    // last taxed day is arrival plus 2 days. An account date one day later gives a
                    // DIFFDATE of -1, which clears both the percent and the fixed sum.
                    if ((C_Chr_Trn_Ty_Id == "R") && (EE_Ind > 0) && (C_REG_NO != 0))
                    {
                        string DTRES = "", ETODT = ""; long DIFFDT = 0;
                        if (bCreateForReservation)
                        {
                            strsql = "SELECT CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT FROM FO_RESERVE WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND RESERVE_NO = " + C_REG_NO;
                        }
                        else
                        {
                            strsql = "SELECT CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT FROM FO_CHECKIN WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND REG_NO = " + C_REG_NO;
                        }

                        DataTable dt1ArrivalDt = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (dt1ArrivalDt != null && dt1ArrivalDt.Rows.Count > 0)
                        {
                            DTRES = dt1ArrivalDt.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                        }

                        strsql = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY," + (EE_Ind - 1) + ",'" + EscapeSqlLiteral(DTRES) + "'),101) AS MNDAY ";
                        DataTable dt2 = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (dt2 != null && dt2.Rows.Count > 0)
                        {
                            ETODT = dt2.Rows[0]["MNDAY"].ToString().Trim();
                        }

                        strsql = "SELECT DATEDIFF(\"d\",'" + EscapeSqlLiteral(C_Account_Dt) + "','" + EscapeSqlLiteral(ETODT) + "') AS DIFFDATE";
                        DataTable dt3 = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if (dt3 != null && dt3.Rows.Count > 0)
                        {
                            if (dt3.Rows[0]["DIFFDATE"].ToString().Trim() != "") DIFFDT = Convert.ToInt64(dt3.Rows[0]["DIFFDATE"].ToString().Trim());
                        }

                        if (DIFFDT >= 0)
                        {
                            //Do nothing
                        }
                        else
                        {
                            dSumOfTaxes = 0;
                            fTaxPer = 0;
                        }
                    }
                    // Example: a base of 1000 at 12 percent with Decim_Limit 2 gives 120.00. A tax
                    // with no matching targets has a base of 0, so its amount is 0.
                    fTaxAmt = Math.Round(iTotalTax * fTaxPer / 100, Decim_Limit);


                    // Display rows are added for every C_IND except "F". TAXNM stays empty when
                    // FO_TAX has no short name for the tax.
                    if (C_IND != "F")
                    {
                        if (dtDispGrd != null)
                        {
                            DataRow drDispGrd = dtDispGrd.NewRow();
                            strsql = "Select Tax_Shrt_Nm from FO_TAX Where Company_Id = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' and Tax_Id = '" + EscapeSqlLiteral(TAXid) + "'";
                            DataTable dt4 = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (dt4 != null && dt4.Rows.Count > 0)
                            {
                                if (dt4.Rows[0]["Tax_Shrt_Nm"].ToString().Trim() != "") drDispGrd["TAXNM"] = dt4.Rows[0]["Tax_Shrt_Nm"].ToString().Trim();
                            }
                            drDispGrd["TAXVAL"] = fTaxAmt;
                            dtDispGrd.Rows.Add(drDispGrd);
                        }
                    }


                    // "C" posts nothing for each tax, and only "F" writes rows. Any other value
                    // skips this switch but still appends the amount below.
                    switch (C_IND)
                    {
                        case "C":
                            break;

                        case "F":
                            strsql = "SELECT ISNULL(REVENUE_ID,'') AS REVENUE_ID FROM FO_TAX WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND TAX_ID = '" + EscapeSqlLiteral(TAXid) + "'";
                            // The C_Revenue_Id parameter is overwritten with this tax's revenue
                            // id, and the new value stays in place for later rows.
                            C_Revenue_Id = objConn.GetStr(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            String StrSQLc = "";
                            int iNoRows = 0;

                            // SNO is one more than the registration's current maximum. When MAX
                            // returns NULL, iRowNum keeps its previous value, which is 0 on the
                            // first posting.
                            if ((C_Chr_Trn_Ty_Id == "G") || (C_Chr_Trn_Ty_Id == "P") || (C_Chr_Trn_Ty_Id == "R"))
                            {
                                strsql = "SELECT MAX(SNO) AS MAXSNO FROM  FC_ROOM_TRN WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND REG_NO = " + C_REG_NO;

                                DataTable dt5 = objConn.GetDT(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (dt5 != null && dt5.Rows.Count > 0)
                                {
                                    if (dt5.Rows[0]["MAXSNO"].ToString().Trim() != "") iRowNum = Convert.ToInt64(dt5.Rows[0]["MAXSNO"].ToString().Trim());
                                }
                                else
                                {
                                    iRowNum = 0;
                                }

                                Hashtable htRoomTrans = new Hashtable();

                                htRoomTrans.Add("COMPANY_ID", Company_Id.Trim());
                                htRoomTrans.Add("REG_NO", C_REG_NO);
                                htRoomTrans.Add("SNO", iRowNum + 1);
                                htRoomTrans.Add("SPLIT_SNO", 0);
                                htRoomTrans.Add("ROOM_NO", C_ROOM_NO);
                                htRoomTrans.Add("TRN_IND", "C");
                                htRoomTrans.Add("TRN_DT", C_Account_Dt);
                                htRoomTrans.Add("OUTLET_ID", C_OUTLET_ID);
                                if (C_FOLIO_NO != 0) htRoomTrans.Add("FOLIO_NO", C_FOLIO_NO);
                                // TAX_ID receives the revenue id the method was called with
                                // (cBaseTaxId). This tax's own revenue id goes into REVENUE_ID.
                                htRoomTrans.Add("TAX_ID", cBaseTaxId);
                                if (C_Revenue_Id != "" && C_Revenue_Id != null) { htRoomTrans.Add("REVENUE_ID", C_Revenue_Id); }

                                strsql = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND REVENUE_ID = '" + EscapeSqlLiteral(C_Revenue_Id) + "'";

                                String sValue = objConn.GetStr(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (sValue != "")
                                {
                                    htRoomTrans.Add("REVENUE_NM", sValue);
                                }
                                htRoomTrans.Add("DRCR_IND", 1);
                                // The amount was already rounded at the same precision, so this
                                // rounding leaves it unchanged.
                                htRoomTrans.Add("AMT", Math.Round(fTaxAmt, Decim_Limit));
                                htRoomTrans.Add("REF_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                                htRoomTrans.Add("REF_BILL_NO", C_Ref_Bill_No);
                                htRoomTrans.Add("SPLIT_BILL_SNO", 1);
                                htRoomTrans.Add("UPDATE_BY", UserID);
                                htRoomTrans.Add("UPDATE_DT", Ucur_Dt);

                                StrSQLc = cDbUntility.wInsertQry("FC_ROOM_TRN", htRoomTrans);
                                iNoRows = objConn.InsUpdDel(Db_Type, StrSQLc, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            }

                            // Charge details are written only outside reservation and check-in,
                            // and only for types "M" and "G". Type "G" therefore gets both the
                            // room row and this detail row.
                            if ((!bCreateForReservation) && (bCheckIn == 0))
                            {
                                if ((C_Chr_Trn_Ty_Id == "M") || (C_Chr_Trn_Ty_Id == "G"))
                                {

                                    Hashtable htChargeDetails = new Hashtable();

                                    htChargeDetails.Add("COMPANY_ID", Company_Id.Trim());
                                    htChargeDetails.Add("CHR_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                                    htChargeDetails.Add("CHR_TRN_NO", C_Ref_Bill_No);
                                    // TRN_SNO follows the tax's position in the structure,
                                    // starting at 1.
                                    htChargeDetails.Add("TRN_SNO", iRow + 1);
                                    htChargeDetails.Add("OUTLET_ID", C_OUTLET_ID);
                                    if (C_Revenue_Id != "")
                                    {
                                        htChargeDetails.Add("REVENUE_ID", C_Revenue_Id);
                                    }
                                    // The revenue name lookup runs even when C_Revenue_Id is
                                    // empty. REVENUE_NM is added only when a name comes back.
                                    strsql = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + EscapeSqlLiteral(Company_Id.Trim()) + "' AND REVENUE_ID = '" + EscapeSqlLiteral(C_Revenue_Id) + "'";
                                    String sValue = objConn.GetStr(Db_Type, strsql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (sValue != "")
                                    {
                                        htChargeDetails.Add("REVENUE_NM", sValue);
                                    }

                                    htChargeDetails.Add("TAX_ID", TAXid);
                                    htChargeDetails.Add("TAX_AMT", fTaxAmt);
                                    htChargeDetails.Add("TRN_DT", C_Account_Dt);


                                    StrSQLc = cDbUntility.wInsertQry("FC_GUEST_CHR_DET", htChargeDetails);
                                    iNoRows = objConn.InsUpdDel(Db_Type, StrSQLc, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                }
                            }

                            break;
                    }

                    // Appending only after the tax is computed keeps iRowCnt equal to the entry
                    // count. It also lets later rows target this tax by its id.
                    iRowCnt++;
                    DataRow r = dtTaxArray.NewRow();
                    r["TaxId"] = TAXid.Trim();
                    r["TaxAmount"] = fTaxAmt;
                    dtTaxArray.Rows.Add(r);

                    iTotalTx += fTaxAmt;

                }
            }



            // Taken for "C" when a slab percent was found and the tariff is not tax-inclusive. The
            // base is fRate, or C_Amt when fRate is 0, plus C_Orginal_Amt.
            if ((C_IND == "C") && (isRevenue_Id_Null != false) && (Tariff_Inclusive_Tax == 0))
            {
                Double dTmpVal = 0;

                fTaxAmt = FnGetNetTaxPerNew(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, false, bSkipRRT, (fRate != 0) ? fRate + C_Orginal_Amt : C_Amt + C_Orginal_Amt, C_Chr_Trn_Ty_Id, C_REG_NO, C_Account_Dt, ref dTmpVal, 0, "", "", false, bCreateForReservation);
                // Example: C_Amt 1120 at a combined 12 percent gives 1120 * 100 / 112 = 1000.
                iTotalTx = Math.Round((C_Amt * 100) / (100 + fTaxAmt), Decim_Limit); 
                if (In_GST_IND == 1)
                {
                    // Do nothing
                }
                else
                {
                     
                    // Outside GST, the percent is fetched again on the net figure plus
                    // C_Orginal_Amt. This lets a slab chosen on the net amount take effect.
                    dTmpVal = 0;
                    fTaxAmt = FnGetNetTaxPerNew(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, false, bSkipRRT, iTotalTx + C_Orginal_Amt, C_Chr_Trn_Ty_Id, C_REG_NO, C_Account_Dt, ref dTmpVal, 0, "", "", false, bCreateForReservation);
                }

            }
            else
            {
                // The GST helper is used only for room charges with a tax-inclusive tariff and a
                // slab hit under "C". Its -1 result is treated as no tax.
                if ((In_GST_IND == 1) && (C_IND == "C") && (isRevenue_Id_Null != false) && (Tariff_Inclusive_Tax == 1) && (C_Chr_Trn_Ty_Id == "R"))
                {
                    fTaxAmt = fnGetNetTaxPerGST(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, false, bSkipRRT, (fRate != 0) ? fRate + C_Orginal_Amt : C_Amt + C_Orginal_Amt, C_Chr_Trn_Ty_Id, C_REG_NO, C_Account_Dt, Tax_appl_Ind, Diplomat_Appl_Taxes, "", false);
                    if (fTaxAmt == -1) fTaxAmt = 0;
                }
                else
                {
                    fTaxAmt = 0;
                    Double dTmpVal = 0;
                    fTaxAmt = FnGetNetTaxPerNew(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, C_Tax_Structure_Id, false, bSkipRRT, (fRate != 0) ? fRate + C_Orginal_Amt : C_Amt + C_Orginal_Amt, C_Chr_Trn_Ty_Id, C_REG_NO, C_Account_Dt, ref dTmpVal, Tax_appl_Ind, Diplomat_Appl_Taxes, "", false, bCreateForReservation);

                }

            }

            // The helper's result is used here as a combined percent. Example: C_Amt 1180, no
            // fixed sum and 18 percent at two places gives a net of 1000.00, so 180 is returned.
            // When the fixed sum is larger than C_Amt the net is negative, and the whole C_Amt is
            // returned.
            iTotalTx = Math.Round((C_Amt - dSumOfTaxes) * 100 / (100 + fTaxAmt), Decim_Limit);

            if (iTotalTx < 0)
            {
                iTotalTx = C_Amt;
            }
            else
            {
                iTotalTx = C_Amt - iTotalTx;
            }

            return iTotalTx;
        }

        /// <summary>
        /// Doubles each single quote so that the value can sit inside a quoted SQL literal; for
        /// example a'b becomes a''b. A null value passes through unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
