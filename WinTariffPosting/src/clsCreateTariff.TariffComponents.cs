/*
 * Posts a room tariff for one registration or reservation and then derives that day's revenue
 * totals from the staged room-transaction rows. fnResTarCmp reads two company control flags and,
 * for a check-in, refuses to post unless the arrival date is later than the last room transaction.
 * It then clears the staging rows and calls fnCreateTariff, followed by plan, package and
 * auto-charge postings that share this class's open SQL connection and command. Next it sums the
 * staged amounts by revenue class into class members and, when enabled, backs included tax out of
 * them. fnBindParam and fnClearParams manage the single bound parameter on the shared command,
 * fnGetOffSetSetting resolves the company's UTC offset, and fnLogFile appends messages to a text
 * log.
 */
using System;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data;

namespace WinTariffPosting
{
    public partial class clsCreateTariff
    {
        #region "New tariff with child (adult with child)"
        /// <summary>
        /// Returns true once fnCreateTariff succeeds, even if the plan, package or auto-charge
        /// posting then fails; those failures only set ErrMsg. It returns false when the check-in
        /// date test rejects the posting, when fnCreateTariff fails, or on any exception. Besides
        /// the return value, the totals are left in the class members revenueAmt, pkgAmt,
        /// extRevAmt, revenue1Amt to revenue3Amt, planAmt and netAmt.
        /// </summary>
        public bool fnResTarCmp(Int64 regNo, double tariff, double tariffForn, double convRt, string roomNo,
 double planAmt, double planFornAmt, string planId, double planAmtChild, double planAmtFornChild, int child, double planAmtChild2,
double planAmtFornChild2, int child2, double planAmtChild3, double planAmtFornChild3, int child3, int kInd, int bCheckIn, string arrDt = "", string curDt = "",

 bool bCreateReservation = false, string DeleteSkip = "", bool bSummary = false)
        {
            try
            {
                // A value of 1 enables plan posting below. If FO_CONTROL has no row for the
                // company, ExecuteScalar returns null and Convert.ToInt32 turns that into 0, so
                // plan posting is skipped.
                int plan_appl_ind = 0;
                string strSql = "";

                strSql = "SELECT ISNULL(PLAN_APPL_IND,0) AS PLAN_APPL_IND From FO_CONTROL WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
                if (Db_Type == "1")
                {
                    objSqlCmd.CommandText = strSql;
                    plan_appl_ind = Convert.ToInt32(objSqlCmd.ExecuteScalar());
                }
                else
                {
                    objOrlCmd.CommandText = strSql;
                    plan_appl_ind = Convert.ToInt32(objOrlCmd.ExecuteScalar());
                }
                // A value of 1 enables the auto-charge posting further down; a missing row gives 0
                // in the same way as above.
                strSql = "SELECT ISNULL(I10_Ind,0) AS I10_Ind From FO_CONT WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
                int iAut_Post = 0;
                if (Db_Type == "1")
                {
                    objSqlCmd.CommandText = strSql;
                    iAut_Post = Convert.ToInt32(objSqlCmd.ExecuteScalar());
                }
                else
                {
                    objOrlCmd.CommandText = strSql;
                    iAut_Post = Convert.ToInt32(objOrlCmd.ExecuteScalar());
                }
                // The date test applies only to a check-in posting, not to creating a reservation.
                // It takes the latest room transaction of reference type R, E or P, formatted by
                // CONVERT style 103.
                if (!bCreateReservation && bCheckIn == 1)
                {
                    strSql = "SELECT CONVERT(VARCHAR, MAX(TRN_DT),103) FROM FC_ROOM_TRN WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND REG_NO=" + regNo + " AND REF_TRN_TY_ID IN ('R','E','P')";
                    string lastTranDt = "";
                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        lastTranDt = Convert.ToString(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        lastTranDt = Convert.ToString(objOrlCmd.ExecuteScalar());
                    }
                    // With no earlier transactions MAX returns NULL, Convert.ToString gives an
                    // empty string, and the date test is skipped.
                    if (lastTranDt != "")
                    {
                        int days = 0;
                        string arrDtParam = fnBindParam("ARR_DT", arrDt);
                        // The last transaction date is reformatted to yyyyMMdd, and the arrival
                        // date goes in as the bound parameter. DATEDIFF counts days from the last
                        // transaction to arrival. For example, last 10th and arrival 12th gives 2,
                        // so posting goes ahead; the same day or an earlier arrival gives 0 or
                        // less and returns false without setting ErrMsg.
                        strSql = "SELECT DATEDIFF(\"d\",'" + wsInit.csDate.wFormatDate(lastTranDt, wsInit.csDate.wDateFormat.yyyyMMdd, true).Trim() + "'," + arrDtParam + ") AS DIFFDATE";
                        if (Db_Type == "1")
                        {
                            objSqlCmd.CommandText = strSql;
                            days = Convert.ToInt32(objSqlCmd.ExecuteScalar());
                        }
                        else
                        {
                            objOrlCmd.CommandText = strSql;
                            days = Convert.ToInt32(objOrlCmd.ExecuteScalar());
                        }
                        // The command object is reused for every later statement, so the bound
                        // arrival parameter is removed here.
                        fnClearParams();
                        if (days <= 0)
                        {
                            return false;
                        }
                    }
                }
                // A non-empty DeleteSkip keeps the rows already staged for this registration.
                // Otherwise the staging table for this mode is emptied before the tariff is
                // created again.
                if (DeleteSkip == "")
                {
                    if (bCreateReservation)
                    {
                        strSql = "DELETE FROM FC_ROOM_TRN_RS WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND REG_NO=" + regNo;
                    }
                    else
                    {
                        strSql = "DELETE FROM FC_ROOM_TRN_RS1 WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND REG_NO=" + regNo;
                    }
                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        objSqlCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        objOrlCmd.ExecuteNonQuery();
                    }
                }

                // The registration number is passed as trimmed text, with the other arguments
                // fixed. Every later step runs only when this call reports success.
                bool blResult = fnCreateTariff(regNo.ToString().Trim(), curDt, tariff, tariffForn, 0, convRt, bCreateReservation, 0, true, "", bCheckIn);
                if (blResult)
                {
                    // Plan posting reuses the open SQL connection and command of this class, so it
                    // runs against the same session as the tariff rows.
                    if (plan_appl_ind == 1)
                    {
                        clsCreatePlanPost objCP = new clsCreatePlanPost();
                        objCP = new clsCreatePlanPost();
                        objCP.COMPANY_ID = Company_Id.Trim();
                        objCP.DB_TYPE = "1";
                        objCP.CONSTR = constr;
                        objCP.USERID = userid;
                        objCP.OBJSQLCON = objSqlCon;
                        objCP.OBJSQLCMD = objSqlCmd;

                        // A false result is recorded in ErrMsg but does not stop the package and
                        // auto-charge postings.
                        bool bResult = objCP.fnNewCreatePlanTrn(regNo, roomNo, curDt, planAmt, planFornAmt, planId, 0, planAmtChild, planAmtFornChild, child, planAmtChild2,
                            planAmtFornChild2, child2, planAmtChild3, planAmtFornChild3, child3, bCreateReservation, convRt, kInd, bCheckIn);
                        if (!bResult)
                        {
                            ErrMsg = "Plan Posting failed";
                        }
                    }

                    // Package posting runs after every successful tariff creation, whatever the
                    // control flags say.
                    clsPackagePosting objPP = new clsPackagePosting();
                    objPP.COMPANY_ID = Company_Id.Trim();
                    objPP.DB_TYPE = "1";
                    objPP.CONSTR = constr;
                    objPP.USERID = userid;
                    objPP.OBJSQLCON = objSqlCon;
                    objPP.OBJSQLCMD = objSqlCmd;
                    bool blPpResult = false;
                    if (bCreateReservation)
                    {
                        // For a reservation the registration number is matched against RESERVE_NO
                        // in FO_RESERVE; otherwise it is matched against REG_NO in FO_CHECKIN.
                        strSql = "SELECT ROOM_TY_ID,RATE_TY_ID,CURRENCY_ID,ISNULL(ADULT,0) AS ADULT " +
                                                      " FROM FO_RESERVE WHERE COMPANY_ID='" + Company_Id + "' AND RESERVE_NO=" + regNo;
                    }
                    else
                    {
                        strSql = "SELECT ROOM_TY_ID,RATE_TY_ID,CURRENCY_ID,ISNULL(ADULT,0) AS ADULT " +
                                                " FROM FO_CHECKIN WHERE COMPANY_ID='" + Company_Id + "' AND REG_NO=" + regNo;
                    }
                    System.Data.DataTable objTable = new DataTable();

                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        SqlDataReader drGet = objSqlCmd.ExecuteReader();
                        objTable.Load(drGet);
                        drGet.Dispose();
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        OracleDataReader drGet = objOrlCmd.ExecuteReader();
                        objTable.Load(drGet);
                        drGet.Dispose();
                    }

                    string roomTyId = string.Empty;
                    string rateTyId = string.Empty;
                    string currencyId = string.Empty;
                    int adult = 0;
                    // If no row is found, empty room type, rate type and currency with zero adults
                    // are passed to package posting.
                    if (objTable.Rows.Count != 0)
                    {
                        roomTyId = objTable.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                        rateTyId = objTable.Rows[0]["RATE_TY_ID"].ToString().Trim();
                        currencyId = objTable.Rows[0]["CURRENCY_ID"].ToString().Trim();
                        adult = Convert.ToInt32(objTable.Rows[0]["ADULT"].ToString().Trim());
                    }

                    // Head count is adults plus the three child counts; for example 2 adults with
                    // children 1, 0 and 1 gives 4.
                    blPpResult = objPP.PckgPosting(roomNo, regNo, curDt, roomTyId, rateTyId, currencyId, (adult + child + child2 + child3), 0,
                        bCreateReservation, bCheckIn);
                    if (!blPpResult)
                    {
                        // ErrMsg holds one message, so a later failure overwrites the text of an
                        // earlier one.
                        ErrMsg = "Plan Posting failed";
                    }

                    // Auto-charge posting also gets the base currency in addition to the shared
                    // connection and command.
                    if (iAut_Post == 1)
                    {
                        clsAutoChargePosting objACP = new clsAutoChargePosting();
                        objACP.COMPANY_ID = Company_Id.Trim();
                        objACP.DB_TYPE = "1";
                        objACP.CONSTR = constr;
                        objACP.USERID = userid;
                        objACP.OBJSQLCON = objSqlCon;
                        objACP.OBJSQLCMD = objSqlCmd;
                        objACP.BASE_CURRENCY_ID = Base_Currency_Id;
                        bool blAcpResult = false;
                        blAcpResult = objACP.FN_AUTO_CHRG_POST(curDt, regNo, bCreateReservation, bCheckIn);
                        if (!blAcpResult)
                        {
                            ErrMsg = "AutoCharge Posting failed";
                        }
                    }


                    #region "To Get Total Amount"

                    System.Data.DataTable dtTaxable = new DataTable();

                    double withRevenueAmt = 0.00, pkgAmount = 0.00, ExtRevAmount = 0.00, withRevenue1Amt = 0.00, withRevenue2Amt = 0.00, withRevenue3Amt = 0.00, withPlanAmt = 0.00;
                    // The transaction date is the arrival date when one is given, otherwise curDt.
                    // It is bound once and reused by all eight sums below until fnClearParams runs
                    // after the last one.
                    string trnDtParam = fnBindParam("TRN_DT", (arrDt.Trim() == "") ? curDt : arrDt.Trim());
                    // Room revenue is the sum of charge rows (TRN_IND 'C') for revenue AMT with a
                    // non-zero amount, or revenue EXT, that have no B_IND. Only a check-in posting
                    // reads FC_ROOM_TRN_RS1; every other case reads FC_ROOM_TRN_RS.
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '" + Company_Id + "' AND  TRN_IND = 'C' AND ((REVENUE_ID = 'AMT' AND AMT <> 0) OR (REVENUE_ID = 'EXT')) AND B_IND IS NULL AND REG_NO=" + regNo + " AND TRN_DT =" + trnDtParam;
                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        revenueAmt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        revenueAmt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }
                    // Package revenue adds up revenues flagged A_ID '1' in FC_REVENUE, taking rows
                    // that belong to the registration either directly or through B_IND. The next
                    // query does the same for A_ID '2'.
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '" + Company_Id + "' AND  REVENUE_ID IN (SELECT REVENUE_ID FROM FC_REVENUE WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND A_ID = '1') AND ( REG_NO=" + regNo + " OR B_IND =" + regNo + " ) AND TRN_DT =" + trnDtParam;

                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        pkgAmt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        pkgAmt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '" + Company_Id + "' AND  REVENUE_ID IN (SELECT REVENUE_ID FROM FC_REVENUE WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND A_ID = '2') AND ( REG_NO=" + regNo + " OR B_IND =" + regNo + " ) AND TRN_DT =" + trnDtParam;

                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        extRevAmt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        extRevAmt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }
                    // The next three sums take revenues flagged RV_ID1, RV_ID2 and RV_ID3 in turn,
                    // over the same rows and date.
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '" + Company_Id + "' AND  REVENUE_ID IN (SELECT REVENUE_ID FROM FC_REVENUE WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND ISNULL(RV_ID1,0) = 1) AND ( REG_NO=" + regNo + " OR B_IND =" + regNo + " ) AND TRN_DT =" + trnDtParam;

                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        revenue1Amt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        revenue1Amt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '" + Company_Id + "' AND  REVENUE_ID IN (SELECT REVENUE_ID FROM FC_REVENUE WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND ISNULL(RV_ID2,0) = 1) AND ( REG_NO=" + regNo + " OR B_IND =" + regNo + " ) AND TRN_DT =" + trnDtParam;

                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        revenue2Amt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        revenue2Amt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '" + Company_Id + "' AND  REVENUE_ID IN (SELECT REVENUE_ID FROM FC_REVENUE WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND ISNULL(RV_ID3,0) = 1) AND ( REG_NO=" + regNo + " OR B_IND =" + regNo + " ) AND TRN_DT =" + trnDtParam;

                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        revenue3Amt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        revenue3Amt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }
                    // The result goes to the class member this.planAmt, not to the planAmt
                    // parameter, which it shadows.
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '" + Company_Id + "' AND  REVENUE_ID IN (SELECT REVENUE_ID FROM FC_REVENUE WHERE COMPANY_ID='" + Company_Id.Trim() + "' AND ISNULL(RV_Plan_IND,0) = 1) AND ( REG_NO=" + regNo + " OR B_IND =" + regNo + " ) AND TRN_DT =" + trnDtParam;

                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        this.planAmt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        this.planAmt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }


                    // Net amount is every staged row for the registration on that date, with no
                    // revenue filter.
                    strSql = "SELECT ISNULL(SUM(AMT),0) AS AMT FROM " + ((!bCreateReservation && bCheckIn == 1) ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN_RS") + " WHERE COMPANY_ID = '"
                        + Company_Id + "' AND  ( REG_NO=" + regNo + " OR B_IND =" + regNo + " ) AND TRN_DT =" + trnDtParam;
                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        netAmt = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        netAmt = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                    }
                    fnClearParams();

                    #endregion

                    #region "To Insert Tax"

                    // When V12_Ind is 1, the amounts just summed are treated as including tax, and
                    // the tax part is subtracted from each one. Otherwise they are left as summed.
                    strSql = "SELECT ISNULL(V12_Ind,0) AS V12_IND From FO_CONTROL WHERE COMPANY_ID = '"
                            + Company_Id.Trim() + "'";
                    int AppUndWholeAmt = 0;
                    if (Db_Type == "1")
                    {
                        objSqlCmd.CommandText = strSql;
                        AppUndWholeAmt = Convert.ToInt32(objSqlCmd.ExecuteScalar());
                    }
                    else
                    {
                        objOrlCmd.CommandText = strSql;
                        AppUndWholeAmt = Convert.ToInt32(objOrlCmd.ExecuteScalar());
                    }

                    double surCharge = 0;

                    if (AppUndWholeAmt == 1)
                    {
                        // ExecuteScalar takes the TAX_PER of the first matching row. It becomes
                        // the divisor base 100 + surCharge for tax rows that have no TAX_ON_PER.
                        strSql = "SELECT ISNULL(TAX_PER,0) AS TAX_PER FROM FC_REV_T WHERE COMPANY_ID='"
                            + Company_Id.Trim() + "' AND T_TYPE='R' AND  REV_ID='AMT'";

                        if (Db_Type == "1")
                        {
                            objSqlCmd.CommandText = strSql;
                            surCharge = Convert.ToDouble(objSqlCmd.ExecuteScalar());
                        }
                        else
                        {
                            objOrlCmd.CommandText = strSql;
                            surCharge = Convert.ToDouble(objOrlCmd.ExecuteScalar());
                        }

                        // Only tax rows without B_IND are applied, and each one adds its own tax
                        // part to the running totals.
                        strSql = "SELECT ISNULL(TAX_PER,0) AS TAX_PER, RND_IND,  TAX_ID, IsNull(TAX_ON_PER,0) As TAX_ON_PER FROM FC_REV_T WHERE COMPANY_ID='" + Company_Id + "' AND T_TYPE='R' AND  REV_ID='AMT' and B_IND IS NULL";

                        dtTaxable = new DataTable();
                        if (Db_Type == "1")
                        {
                            objSqlCmd.CommandText = strSql;
                            SqlDataReader drGet = objSqlCmd.ExecuteReader();
                            dtTaxable.Load(drGet);
                            drGet.Dispose();
                        }
                        else
                        {
                            objOrlCmd.CommandText = strSql;
                            OracleDataReader drGet = objOrlCmd.ExecuteReader();
                            dtTaxable.Load(drGet);
                            drGet.Dispose();
                        }
                        for (int cbTax = 0; cbTax < dtTaxable.Rows.Count; cbTax++)
                        {
                            double taxPer = Convert.ToDouble(dtTaxable.Rows[cbTax]["TAX_PER"].ToString().Trim());
                            String taxId = dtTaxable.Rows[cbTax]["TAX_ID"].ToString().Trim();
                            String rndInd = dtTaxable.Rows[cbTax]["RND_IND"].ToString().Trim();
                            double taxon_per = Convert.ToDouble(dtTaxable.Rows[cbTax]["TAX_ON_PER"].ToString().Trim());
                            double transAmt = 0.00;
                            double PkgAmt = 0.00;
                            double ExtraAmt = 0.00;
                            double PlanAmt = 0.00;
                            double mRevenue1Amt = 0.00;
                            double mRevenue2Amt = 0.00;
                            double mRevenue3Amt = 0.00;
                            // Each tax part is the amount times taxPer over taxon_per, or over 100
                            // + surCharge when taxon_per is zero. For example, revenueAmt 1120
                            // with taxPer 12 and surCharge 12 gives 1120 × 12 / 112 = 120. If 100
                            // + surCharge is zero, the parts stay 0.
                            if (taxon_per != 0.00)
                            {
                                transAmt = revenueAmt * taxPer / taxon_per;
                                PkgAmt = pkgAmt * taxPer / taxon_per;
                                ExtraAmt = extRevAmt * taxPer / taxon_per;
                                PlanAmt = this.planAmt * taxPer / taxon_per;
                                mRevenue1Amt = revenue1Amt * taxPer / taxon_per;
                                mRevenue2Amt = revenue2Amt * taxPer / taxon_per;
                                mRevenue3Amt = revenue3Amt * taxPer / taxon_per;
                            }
                            else
                            {
                                if ((100 + surCharge) != 0)
                                {
                                    transAmt = revenueAmt * taxPer / (100 + surCharge);
                                    PkgAmt = pkgAmt * taxPer / (100 + surCharge);
                                    ExtraAmt = extRevAmt * taxPer / (100 + surCharge);
                                    PlanAmt = this.planAmt * taxPer / (100 + surCharge);
                                    mRevenue1Amt = revenue1Amt * taxPer / (100 + surCharge);
                                    mRevenue2Amt = revenue2Amt * taxPer / (100 + surCharge);
                                    mRevenue3Amt = revenue3Amt * taxPer / (100 + surCharge);
                                }
                            }
                            Common objCom = new Common();
                            // Rounding through Common.fnGetRoundOffAmt, read back from WHOLEAMT,
                            // applies only to the room, package, extra and plan parts; the three
                            // RV parts are never rounded. A blank or non-numeric RND_IND makes
                            // Convert.ToInt32 throw, which lands in the catch and returns false.
                            if (rndInd.Trim() != "1")
                            {
                                objCom.fnGetRoundOffAmt(transAmt, Convert.ToInt32(rndInd));
                                transAmt = Convert.ToDouble(objCom.WHOLEAMT);
                                objCom.fnGetRoundOffAmt(PkgAmt, Convert.ToInt32(rndInd));
                                PkgAmt = Convert.ToDouble(objCom.WHOLEAMT);
                                objCom.fnGetRoundOffAmt(ExtraAmt, Convert.ToInt32(rndInd));
                                ExtraAmt = Convert.ToDouble(objCom.WHOLEAMT);
                                objCom.fnGetRoundOffAmt(PlanAmt, Convert.ToInt32(rndInd));
                                PlanAmt = Convert.ToDouble(objCom.WHOLEAMT);
                            }
                            // The parts are summed across all tax rows and subtracted only after
                            // the loop. This way each tax is worked out from the gross amount, not
                            // from an amount already reduced by an earlier tax.
                            withRevenueAmt += transAmt;
                            pkgAmount += PkgAmt;
                            ExtRevAmount += ExtraAmt;
                            withPlanAmt += PlanAmt;
                            withRevenue1Amt += mRevenue1Amt;
                            withRevenue2Amt += mRevenue2Amt;
                            withRevenue3Amt += mRevenue3Amt;
                        }
                        // Continuing the example, revenueAmt 1120 less 120 leaves 1000 as the
                        // amount without tax.
                        revenueAmt = revenueAmt - withRevenueAmt;
                        pkgAmt = pkgAmt - pkgAmount;
                        extRevAmt = extRevAmt - ExtRevAmount;
                        this.planAmt = this.planAmt - withPlanAmt;
                        revenue1Amt = revenue1Amt - withRevenue1Amt;
                        revenue2Amt = revenue2Amt - withRevenue2Amt;
                        revenue3Amt = revenue3Amt - withRevenue3Amt;
                    }
                    #endregion
                    #region "To CreateResChrgTaxComp"
                    // Charge and tax components are built only for a reservation that is not
                    // checked in and only in summary mode. The call gets the SQL objects and null
                    // Oracle objects, and its result does not change the return value.
                    if (bCreateReservation && (bCheckIn == 0) && bSummary)
                    {
                        bool blResultChrgTaxComp = false;
                        blResultChrgTaxComp = fnCreateResChrgTaxComp("1", objSqlCon, objSqlCmd, null, null, Company_Id.Trim(), regNo, bCreateReservation, bCheckIn);
                    }
                    #endregion
                    // A true result can still come with a plan, package or auto-charge failure
                    // message in ErrMsg.
                    return true;
                }
                return false;
            }
            catch (Exception Excep)
            {
                // Any exception, including one from the helper postings, ends the method with its
                // message in ErrMsg and a false result.
                ErrMsg = Excep.Message.ToString();
                return false;
            }
        }

        /// <summary>
        /// Clears all parameters on the shared command before adding this one, so a statement can
        /// use only one bound value. A second call drops the first binding. A null value is stored
        /// as an empty string. For SQL Server the parameter is named with an @ prefix and that name
        /// is returned. For Oracle the parameter is added without a prefix and ":" plus the name is
        /// returned as the placeholder.
        /// </summary>
        private string fnBindParam(string name, string value)
        {
            fnClearParams();
            if (Db_Type == "1")
            {
                objSqlCmd.Parameters.Add("@" + name, SqlDbType.VarChar).Value = value ?? string.Empty;
                return "@" + name;
            }
            objOrlCmd.Parameters.Add(name, OracleType.VarChar).Value = value ?? string.Empty;
            return ":" + name;
        }

        /// <summary>
        /// Removes the parameters from whichever command Db_Type selects. Callers run it after a
        /// bound statement so later statements on the shared command start with none.
        /// </summary>
        private void fnClearParams()
        {
            if (Db_Type == "1")
                objSqlCmd.Parameters.Clear();
            else
                objOrlCmd.Parameters.Clear();
        }

        /// <summary>
        /// Looks up the company's location sequence, then its base UTC offset in MST_UTC. If a base
        /// offset exists, it looks in MST_DST for a row whose FROM_DT to TO_DATE range contains the
        /// current time at that offset. The DST value is returned when found, otherwise the base
        /// offset. An empty base offset skips the DST lookup and gives an empty result, and any
        /// exception also returns an empty string.
        /// </summary>
        public string fnGetOffSetSetting(SqlConnection SqlCon, SqlCommand SqlCmd,
                                    OracleConnection OrlCon, OracleCommand OrlCmd,
                                        String compId)
        {
            try
            {
                String UTCOffsetTM = String.Empty;
                string strSql = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY WHERE COMPANY_ID='" + compId.Trim() + "'";
                string LocSeqNo = objConn.GetStr(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                strSql = "SELECT UTC_TM FROM MST_UTC WHERE LOC_SEQ_NO='" + LocSeqNo.Trim() + "'";
                string UTCTm = objConn.GetStr(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                if (UTCTm.Trim() != "")
                {
                    // Builds the current local time as text: CONVERT style 101 gives mm/dd/yyyy,
                    // then a space, then the first 12 characters of style 114 (hh:mi:ss:mmm). That
                    // text is compared with the range using BETWEEN.
                    strSql = "SELECT UTC_TM FROM MST_DST WHERE LOC_SEQ_NO='" + LocSeqNo + "' " +
                            " AND (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + UTCTm.Trim() + "')) ,101))+' '+" +
                            " LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   '" + UTCTm.Trim() + "')) ,114),12)" +
                            " between FROM_DT and TO_DATE ";
                    UTCOffsetTM = objConn.GetStr(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                }

                if (UTCOffsetTM.Trim() != "")
                    return UTCOffsetTM.Trim();
                else
                    return UTCTm.Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// Writes to LogFile\LogFile.txt under the application base directory, creating the folder
        /// when it is missing. The first write creates the file with a header of the file's
        /// last-write time and path. Each later call appends "Date :" and the current time before
        /// the message.
        /// </summary>
        public void fnLogFile(string Logerrors)
        {
            string dirPath = AppDomain.CurrentDomain.BaseDirectory + "\\LogFile";
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "\\LogFile\\LogFile.txt";
            System.IO.FileInfo objAuditTrail = new System.IO.FileInfo(filePath);
            try
            {
                if (!System.IO.Directory.Exists(dirPath))
                {
                    System.IO.Directory.CreateDirectory(dirPath);
                }
                if (!System.IO.File.Exists(filePath))
                {
                    // Create a file to write to.

                    using (System.IO.StreamWriter sw = System.IO.File.CreateText(filePath))
                    {
                        // The file was just created, so its last-write time is roughly the moment
                        // of this first entry.
                        sw.WriteLine(System.IO.File.GetLastWriteTime(filePath) + Environment.NewLine + filePath + Environment.NewLine + Logerrors);
                    }

                }
                else
                {

                    System.IO.File.AppendAllText(filePath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception)
            {
                // This append can fail again, for example when access to the folder is denied;
                // that second failure is ignored so logging never throws.
                try
                {
                    System.IO.File.AppendAllText(filePath, "Date :" + DateTime.Now + Environment.NewLine + "Give Access permission to LogFile");
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
