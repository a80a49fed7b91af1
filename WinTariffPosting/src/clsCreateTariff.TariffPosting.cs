/*
 * Posts one accounting date's room tariff for the registrations that clsPostTariff loads. Rows go
 * to the live folio tables, or to the reservation or check-in staging tables. CreateTariff first
 * reads company and front-office control flags, then walks each loaded check-in row and each
 * charge day. For each day it derives a net tariff by applying weekend, pax, foreign-currency,
 * discount, plan, package and inclusive-tax steps in a fixed order. Tax amounts computed along the
 * way stay in clsTaxCalc's result tables, which the posting regions read afterwards, so each
 * calculation must run before the inserts that use it. Serial numbers come from FC_TRN_SNO and
 * from the current maximum SNo per registration, and FO_CHECKIN's next tariff time is written last
 * for each row.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Linq;

using wsInit;

namespace WinTariffPosting
{

    public partial class clsCreateTariff
    {

        /// <summary>
        /// Returns true when the row loop completes, including when no rows are loaded. It returns
        /// false with ErrMsg set when a row has no currency, a required bifurcation revenue id is
        /// missing, plan posting fails, the stored tariff time no longer matches sTariffChrDt, or
        /// any exception is thrown. bCreateForReservation and bCheckIn pick the target tables:
        /// reservation staging, check-in staging when bCheckIn is 1, or otherwise the live tables.
        /// C_TARIFF stays unchanged and is reused later as the gross figure in tax rounding and
        /// extra-charge basis calculations.
        /// </summary>
        private bool CreateTariff(SqlConnection SqlCon, SqlCommand SqlCmd,
                                OracleConnection OrlCon, OracleCommand OrlCmd,
                                string C_Reg_Nos, string c_Ac_Dt,
                                double C_TARIFF, double C_FORN_TARIFF,
                                int C_TRF_CHRG_DAYS, double C_CONV_RATE, bool bCreateForReservation, int K_Ind, bool bPostTarifSingle, string sTariffChrDt, int bCheckIn = 0, bool bPaxWise = false)
        {

            // Only set to true after the outer loop finishes, so every early return and the catch
            // block report failure without touching it again.
            bool blnRetVal = false;

            // Both readers are reused for several queries; each is closed, disposed and nulled as
            // soon as its DataTable is loaded, because a command cannot run its next query while a
            // reader on the same connection is still open.
            SqlDataReader SqlDtr = null;
            OracleDataReader OrlDtr = null;

            // Holds every SQL text built in this method, so its value is only meaningful right
            // after it is assigned and before the matching execute call.
            string sqlstr = "";
            // Receives the null-substitution function name for the active database, so the control
            // queries below can turn NULL columns into 0 or '' before the values are parsed.
            string Str = "";
            /////
            double tariff = 0, tariffAmt = 0, finalAmt = 0, graceTimeMin = 0;
            int taxApplInd = 0, planApplInd = 0, qqInd = 0, planInclusiveInd = 0;
            double roomTaxAmt = 0, chargeDays = 0;
            int nextDayInd = 0, sezApplInd = 0, gstApp = 0;
            string tarTime = "", taxApplKey = "", taxIdExempted = "", taxPerm = "";
            double extraChildChrg = 0, extraAdultChrg = 0, convRate = 0;
            string fornRoundOffInd = "", defTariffChrgId = "";
            int rateCatApplInd = 0;
            double discAmt = 0, planAmt = 0, planFornAmt = 0, planRackAmt = 0, taxApplTariff = 0;
            string planId = "", roomTyId = "", rateTyId = "", roomNo = "", diplomatId = "";
            long foreignerInd = 0, tariffOccupFor = 0, paxWiseCharge = 0;
            string curId = "", rateCat = "", revId = "", revNm = "";
            long regNo = 0;
            double tarDiscAmt = 0, extraChrg = 0, taxableTariff = 0, rackTariff = 0, discPer = 0;
            string curDt = "", curTm = "", curDtTm = "", tariffChrDt = "", arrivalTm = "", arrivalDt = "";
            long sno = 0, regBillNo = 0, extraBillNo = 0;
            int taxDetailInd = 0, dayNo = 0, upgradeRackInd = 0;
            double noOfDays = 0;
            int l1Ind = 0, d2Ind = 0;
            double extraAdultRack = 0, extraChildRack = 0, extraChild2Rack = 0, extraChild3Rack = 0;
            double extraRackAmt = 0, upgRackAmt = 0;
            int z6Ind = 0, extChrgEditInd = 0;
            double checkinTariff = 0, extraChild2Chrg = 0, extraChild3Chrg = 0;
            int childCatInd = 0, m10Ind = 0, tariffInclusiveInd = 0;
            double pkgAmt = 0;
            bool discLiqrAppl = false;
            string planTaxStructId = "";
            double planTaxAmt = 0;
            int planTaxInd = 0, r11Ind = 0;
            string planRevId = "", taxStructId = "", extraTaxStructId = "";
            int lastTaxIdx = 0, k12Ind = 0, f22Ind = 0;
            double planChrgAmt = 0, planRackFornAmt = 0, planRackBkdAmt = 0;
            double mealsPlanAmt = 0, mealsPlanFornAmt = 0, mealsPlanBkdAmt = 0, mealsPlanRackAmt = 0;
            string f8RevId = "";
            int c15Ind = 0, gstInd = 0, kTax = 0, mTax = 0;
            double c15Per = 0, bifurcationAmt = 0;
            string g8RevId = "", h8RevId = "";
            double slabAmt = 0, savedAmt = 0, savedFornAmt = 0;
            int s14Ind = 0, calcMode = 0;
            double rackTax = 0, taxDiff = 0;
            int a14Ind = 0, x17Ind = 0, splitBillNo = 0, d12Ind = 0, d21Ind = 0, x23Ind = 0;
            double extraAdultForn = 0, extraChildForn = 0, extraChild2Forn = 0, extraChild3Forn = 0;
            double extraTaxAmt = 0;
            // Keeps the caller's foreign tariff so that each charge day can start from it again;
            // C_FORN_TARIFF itself is reduced in place by discounts, plans, packages and taxes.
            double fornTariffIn = C_FORN_TARIFF;
            int msgCnt = 0, valDecimLimit = 0, x20Ind = 0, z18Ind = 0;
            double roomTaxCalcAmt = 0, roundVariance = 0, exemptTaxAmt = 0;
            string offSet = string.Empty;
            int h21Ind = 0;
            string permType = "", convertTax = "", dipRoomTyId = "";
            int sezRtAppl = 0, b2bRtAppl = 0, a24Ind = 0;
            short ddInd = 0, n18Ind = 0;
            // Marks that the fallback room type has already been tried in the tax-structure
            // lookup, which limits that lookup to at most two passes.
            bool found;
            // Set once from the company row and then used throughout to decide whether
            // GST-specific bases, zero-amount tax rows and rounding variances apply.
            bool gstTaxAppl;
            Hashtable Hash_Table;

            // Db_Type "1" selects ISNULL; any other value selects NVL. The same Db_Type test also
            // decides whether the SqlClient or OracleClient objects run each query.
            if (Db_Type == "1")
                Str = "ISNULL";
            else
                Str = "NVL";

            try
            {
                // The plan helper is given the instance-level connection and command objects and a
                // fixed DB_TYPE of "1", not the SqlCon/OrlCon parameters. Plan amounts, SEZ
                // checks, alternate taxes, package amounts and plan posting all go through it.
                clsCreatePlanPost cls_CrPln = new clsCreatePlanPost();
                cls_CrPln.DB_TYPE = "1";
                cls_CrPln.COMPANY_ID = COMPANY_ID;
                cls_CrPln.USERID = userid.Trim();
                cls_CrPln.CONSTR = constr.Trim();
                cls_CrPln.OBJSQLCON = objSqlCon;
                cls_CrPln.OBJSQLCMD = objSqlCmd;
                cls_CrPln.OBJORLCON = objOrlCon;
                cls_CrPln.OBJORLCMD = objOrlCmd;

                // A single tax calculator is shared by every room, plan and extra-charge
                // calculation in this run; each call replaces its result tables, which is why the
                // code re-reads them immediately after each call.
                clsTaxCalc objTaxCalc = new clsTaxCalc();

                objTaxCalc.COMPANY_ID = Company_Id.Trim();
                objTaxCalc.USERID = userid.Trim();

                // fnGetRoundOffAmt does not return the rounded value; it leaves it in WHOLEAMT as
                // a string. Every call below therefore reads WHOLEAMT straight away and treats an
                // empty string as zero.
                Common cls_Com = new Common();

                // Local references to the calculator's result tables. DtTaxArry is used for
                // structure-based taxes, DtTRoom and DtTRoomTax for room taxes without a
                // structure, and DT_TExtraTax for extra-person taxes. They are reassigned after
                // each calculation, so the posting code reads the latest results.
                DataTable DtTaxArry = objTaxCalc.DTTAXARRAY;
                DataTable DtTRoom = objTaxCalc.DTTROOM;
                DataTable DT_TExtraTax = objTaxCalc.DTTEXTRA;
                DataTable DtTRoomTax = objTaxCalc.DTTROOMTAX;

                fnLoadBaseCurId();

                // cls_PostT supplies the rows to post (DTCHECKININFO) and the guest-type tax
                // applicability lookup (DTTAXAPPL) used inside the loop.
                clsPostTariff cls_PostT = new clsPostTariff();
                cls_PostT.COMPANY_ID = Company_Id;
                cls_PostT.ACDT = c_Ac_Dt;
                cls_PostT.REGNOS = C_Reg_Nos;

                // Reservations load from FO_RESERVE with a zero K_Ind; check-in mode loads with a
                // blank source and zero K_Ind; only live posting passes the caller's K_Ind, which
                // also controls split-bill numbering further down.
                if (bCreateForReservation)
                    cls_PostT.fnLoadCheckinInfo(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "FO_RESERVE", 0, c_Ac_Dt);
                else
                {
                    if (!bCreateForReservation && bCheckIn == 1)
                        cls_PostT.fnLoadCheckinInfo(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "", 0, c_Ac_Dt);
                    else
                        cls_PostT.fnLoadCheckinInfo(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "", K_Ind, c_Ac_Dt);
                }

                // All FO_CONT flags are reset before the query, so a missing FO_CONT row leaves
                // them at 0 and turns those features off instead of keeping values from an earlier
                // call.
                taxDetailInd = 0;
                l1Ind = 0;
                d2Ind = 0;
                upgradeRackInd = 0;
                childCatInd = 0;
                m10Ind = 0;
                discLiqrAppl = false;
                r11Ind = 0;
                c15Ind = 0;
                c15Per = 0;
                f8RevId = "";
                g8RevId = "";
                h8RevId = "";
                s14Ind = 0;
                a14Ind = 0;

                // Each flag column is wrapped in the null function, so every value read below
                // parses as a number; the current date and time columns are appended next.
                sqlstr = "SELECT " + Str + "(B3_IND,0) AS B3_IND," + Str + "(L1_IND,0) AS L1_IND, " + Str + "(D2_IND,0) AS D2_IND, " + Str + "(R3_IND,0) AS R3_IND," +
                    Str + "(C3_IND,0) AS C3_IND," + Str + "(M10_IND,0) AS M10_IND, " +
                    Str + "(D11_IND,0) AS D11_IND," + Str + "(R11_IND,0) AS R11_IND," +
                    Str + "(C15_IND,0) AS C15_IND, " + Str + "(CC15_PER,0) AS CC15_PER," +
                    Str + "(S14_IND,0) AS S14_IND," + Str + "(A14_IND,0) AS A14_IND, " +
                    Str + "(QQ_IND,0) AS QQ_IND," + Str + "(Y3_IND,0) AS Y3_IND," + Str + "(DD_IND,0) AS DD_IND,";

                // An empty offset setting means the database server's own clock is used for CURDT,
                // CURTM and CURDTTM; otherwise the time is shifted to that offset first.
                offSet = fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());

                if (offSet.Trim() == "")
                {
                    // Style 103 gives dd/mm/yyyy for CURDT. SUBSTRING of style 114 from position 0
                    // with length 6 yields only five characters, so "13:45:10:123" becomes "13:45"
                    // for CURTM. CURDTTM joins the style-101 date with the full time and is later
                    // stamped into Update_Dt.
                    sqlstr = sqlstr + " CONVERT(VARCHAR,GETDATE(),103) AS CURDT,SUBSTRING(CONVERT(VARCHAR,GETDATE(),114),0,6) AS CURTM, CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM";
                }
                else
                {
                    // Same three columns as the server-clock branch, computed from
                    // SYSDATETIMEOFFSET after SWITCHOFFSET moves it to the configured offset
                    // string; LEFT(...,12) keeps hh:mi:ss:mmm for CURDTTM.
                    sqlstr = sqlstr + " CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSet.Trim() + "')),103) AS CURDT,SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSet.Trim() + "')),114),0,6) AS CURTM, CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSet.Trim() + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSet.Trim() + "')),114),12) AS CURDTTM";
                }

                sqlstr = sqlstr + " FROM FO_CONT WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";

                // Loaded through whichever provider Db_Type selects; only the first row is used.
                DataTable DtFOCont = new DataTable();

                if (Db_Type == "1")
                {
                    SqlCmd.CommandText = sqlstr;
                    SqlDtr = SqlCmd.ExecuteReader();
                    DtFOCont.Load(SqlDtr);
                    SqlDtr.Close(); SqlDtr.Dispose(); SqlDtr = null;
                }
                else
                {
                    OrlCmd.CommandText = sqlstr;
                    OrlDtr = OrlCmd.ExecuteReader();
                    DtFOCont.Load(OrlDtr);
                    OrlDtr.Close(); OrlDtr.Dispose(); OrlDtr = null;
                }

                if (DtFOCont != null && DtFOCont.Rows.Count > 0)
                {
                    // a14Ind later switches the per-row lookup of Wk_Id and DP_id tax structures;
                    // s14Ind lets plan and package deductions apply even to guest types that
                    // fnCheckComplimentary reports as complimentary.
                    a14Ind = Convert.ToInt32(DtFOCont.Rows[0]["A14_Ind"].ToString().Trim());
                    s14Ind = Convert.ToInt32(DtFOCont.Rows[0]["S14_Ind"].ToString().Trim());

                    // c15Ind turns on the bifurcation split of the row tariff by c15Per percent,
                    // which also requires the G8 and H8 revenue ids checked further down.
                    c15Ind = Convert.ToInt32(DtFOCont.Rows[0]["C15_Ind"].ToString().Trim());
                    c15Per = Convert.ToDouble(DtFOCont.Rows[0]["CC15_PER"].ToString().Trim());

                    Y3_Ind = Convert.ToInt32(DtFOCont.Rows[0]["Y3_IND"].ToString().Trim());
                    // D11_Ind of 1 makes the row's disc_liqr value override the discount amount,
                    // after conversion by convRate.
                    if (Convert.ToInt32(DtFOCont.Rows[0]["D11_Ind"].ToString().Trim()) == 1)
                        discLiqrAppl = true;
                    else
                        discLiqrAppl = false;

                    // m10Ind enables the package deduction for rows flagged DISC_FOOD and the
                    // posting of a negative final amount as Tips_Amt and as a separate f8RevId
                    // charge.
                    m10Ind = Convert.ToInt32(DtFOCont.Rows[0]["M10_Ind"].ToString().Trim());

                    // taxDetailInd of 1 adds the tax base and percentage to each posted tax row.
                    taxDetailInd = Convert.ToInt32(DtFOCont.Rows[0]["B3_Ind"].ToString().Trim());
                    l1Ind = Convert.ToInt32(DtFOCont.Rows[0]["L1_IND"].ToString().Trim());
                    d2Ind = Convert.ToInt32(DtFOCont.Rows[0]["D2_IND"].ToString().Trim());

                    // upgradeRackInd of 1 makes rows with an upgrade room type use that type's
                    // rack amount as the tax basis.
                    upgradeRackInd = Convert.ToInt32(DtFOCont.Rows[0]["R3_IND"].ToString().Trim());
                    // childCatInd of 2 or 3 brings the second and third child categories into
                    // every extra-charge sum.
                    childCatInd = Convert.ToInt32(DtFOCont.Rows[0]["C3_Ind"].ToString().Trim());

                    // r11Ind of 0 allows extra-person charges to be posted as their own rows and
                    // taxed; any other value suppresses those postings.
                    r11Ind = Convert.ToInt32(DtFOCont.Rows[0]["R11_Ind"].ToString().Trim());

                    // qqInd, together with PLAN_APPL_IND from FO_CONTROL, enables the inclusive
                    // plan deduction and plan posting.
                    qqInd = Convert.ToInt32(DtFOCont.Rows[0]["QQ_IND"].ToString().Trim());

                    // curDt is dd/mm/yyyy and curTm is hh:mi; both feed the charge-day decision,
                    // and curDtTm is written as Update_Dt on every inserted row.
                    curDt = DtFOCont.Rows[0]["CURDT"].ToString().Trim();
                    curTm = DtFOCont.Rows[0]["CURTM"].ToString().Trim();
                    curDtTm = DtFOCont.Rows[0]["CURDTTM"].ToString().Trim();

                    // ddInd of 1 makes the discounted tariff amount, instead of the row's
                    // Tax_Appl_Tariff, the taxable base.
                    ddInd = Convert.ToInt16(DtFOCont.Rows[0]["DD_IND"].ToString().Trim());
                }

                // Reset before FO_CONTROL is read, so a missing FO_CONTROL row leaves these
                // features off.
                k12Ind = 0;
                f22Ind = 0;
                z6Ind = 0;
                extChrgEditInd = 0;

                // Reads the tariff charging mode (Def_Tariff_Chrg_ID), grace minutes, rounding
                // mode and the remaining posting flags. F21_Ind is aliased to SEZ_Appl_Ind and
                // read under that name.
                sqlstr = "Select " + Str + "(Forn_Round_Off_Ind,0) AS Forn_Round_Off_Ind, " + Str + "(Def_Tariff_Chrg_ID,'') AS Def_Tariff_Chrg_ID,  CONVERT(varchar,Cur_Dt,103) AS Cur_Dt, " +
                    Str + "(Grace_Tm_Min,0) AS Grace_Tm_Min, " + Str + "(Plan_Compute_Type,0) AS Plan_Compute_Type, " + Str + "(Rate_Cat_Appl_Ind,0) AS Rate_Cat_Appl_Ind, " + Str + "(PLAN_APPL_IND,0) AS PLAN_APPL_IND, " +
                    Str + "(D12_IND,0) AS D12_IND, " + Str + "(Z6_Ind,0) AS Z6_Ind, " + Str + "(EXT_CHRG_EDIT_IND,0) As EXT_CHRG_EDIT_IND, " + Str + "(n12_ind,0) AS n12_ind, " + Str + "(k12_Ind,0) AS k12_Ind," + Str + "(F8_Id,'') AS F8_Id, " + Str + "(G8_Id,'') AS G8_Id," + Str + "(H8_Id,'') AS H8_Id," + Str + "(x17_ind,0) AS x17_ind, " + Str + "(x20_ind,0) AS x20_ind," +
                    Str + "(B18_Ind,0) AS B18_Ind," +
                    Str + "(Z18_Ind,0) AS Z18_Ind, " +
                    Str + "(F21_Ind,0) AS SEZ_Appl_Ind," +
                    Str + "(D21_Ind,0) AS D21_Ind," +
                    Str + "(X23_Ind,0) AS X23_Ind, " +
                    Str + "(A24_IND,0) AS A24_IND," +
                    Str + "(H21_Ind,0) AS H21_Ind," +
                    Str + "(F22_IND,0) AS F22_IND, " +
                    Str + "(P22_IND,0) AS P22_IND," +
                    Str + "(N18_Ind,0) AS N18_Ind " +

                    "From FO_CONTROL Where Company_Id = '" + Company_Id.Trim() + "'";

                // A separate table from DtFOCont, loaded the same way through the provider chosen
                // by Db_Type.
                DataTable DtFoCont = new DataTable();

                if (Db_Type == "1")
                {
                    SqlCmd.CommandText = sqlstr;
                    SqlDtr = SqlCmd.ExecuteReader();
                    DtFoCont.Load(SqlDtr);
                    SqlDtr.Close(); SqlDtr.Dispose(); SqlDtr = null;
                }
                else
                {
                    OrlCmd.CommandText = sqlstr;
                    OrlDtr = OrlCmd.ExecuteReader();
                    DtFoCont.Load(OrlDtr);
                    OrlDtr.Close(); OrlDtr.Dispose(); OrlDtr = null;
                }

                if (DtFoCont != null && DtFoCont.Rows.Count > 0)
                {
                    // fornRoundOffInd stays a string and is converted with Convert.ToInt32 at
                    // every rounding call; the query substitutes 0 for NULL.
                    fornRoundOffInd = DtFoCont.Rows[0]["Forn_Round_Off_Ind"].ToString().Trim();
                    // defTariffChrgId selects the charging mode: E and N use arrival-time rules
                    // and may charge several days, while Q, R and U use fixed charge times. H
                    // takes its end time from the arrival time, and any other value posts one day.
                    defTariffChrgId = DtFoCont.Rows[0]["Def_Tariff_Chrg_Id"].ToString().Trim();

                    // Still the raw value here; it is turned into whole units just below, before
                    // any time comparison.
                    graceTimeMin = Convert.ToDouble(DtFoCont.Rows[0]["Grace_Tm_Min"].ToString().Trim());

                    rateCatApplInd = Convert.ToInt32(DtFoCont.Rows[0]["Rate_Cat_Appl_Ind"].ToString().Trim());
                    // planApplInd must be 1, together with qqInd, before plan inclusion is
                    // considered for any row.
                    planApplInd = Convert.ToInt32(DtFoCont.Rows[0]["PLAN_APPL_IND"].ToString().Trim());

                    // d12Ind of 1 makes the conversion rate come from the dated MST_CURRENCY1
                    // history instead of MST_CURRENCY, and it is also passed on to the rack and
                    // package helpers.
                    d12Ind = Convert.ToInt32(DtFoCont.Rows[0]["D12_IND"].ToString().Trim());

                    // x17Ind of 1 suppresses the rounding variance on the tariff row and instead
                    // folds the leftover difference into the last tax row of an inclusive tariff.
                    x17Ind = Convert.ToInt32(DtFoCont.Rows[0]["X17_ind"].ToString().Trim());
                    // g8RevId and h8RevId are only checked for presence, as a precondition when
                    // c15Ind is 1.
                    g8RevId = DtFoCont.Rows[0]["G8_Id"].ToString().Trim();
                    h8RevId = DtFoCont.Rows[0]["H8_Id"].ToString().Trim();
                    // z6Ind of 1 combined with EXT_CHRG_EDIT_IND 8 makes the currency's C_S_A
                    // column, not Sale_Conv_Rate, the conversion rate.
                    z6Ind = Convert.ToInt32(DtFoCont.Rows[0]["Z6_Ind"].ToString().Trim());

                    // f8RevId is the revenue id used when a negative final amount is posted; an
                    // empty value falls back to AMT at that point.
                    f8RevId = DtFoCont.Rows[0]["F8_Id"].ToString().Trim();

                    extChrgEditInd = Convert.ToInt32(DtFoCont.Rows[0]["EXT_CHRG_EDIT_IND"].ToString().Trim());
                    // k12Ind of 1 makes the plan tax structure come from the plan's revenue in
                    // FO_P and FC_REVENUE before falling back to FO_PLAN.
                    k12Ind = Convert.ToInt32(DtFoCont.Rows[0]["k12_Ind"].ToString().Trim());

                    // z18Ind of 1 suppresses the separate negative final-amount posting even when
                    // m10Ind is 1.
                    z18Ind = Convert.ToInt32(DtFoCont.Rows[0]["Z18_Ind"].ToString().Trim());
                    // x20Ind, when GST applies, controls how extra-person charges relate to the
                    // room tax: 1 or 2 make extras use the room's tax structure, and 2 also adds
                    // the extra charge into the room tax basis.
                    x20Ind = Convert.ToInt32(DtFoCont.Rows[0]["x20_ind"].ToString().Trim());

                    // sezApplInd of 1 enables the party-based SEZ and B2B tax structure
                    // substitutions.
                    sezApplInd = Convert.ToInt32(DtFoCont.Rows[0]["SEZ_Appl_Ind"].ToString().Trim());

                    // d21Ind is passed to the first upgrade rack lookup only; the later lookup
                    // passes 0.
                    d21Ind = Convert.ToInt32(DtFoCont.Rows[0]["D21_Ind"].ToString().Trim());

                    // x23Ind of 0 lets exempt tax amounts count in the last-row rounding
                    // adjustment.
                    x23Ind = Convert.ToInt32(DtFoCont.Rows[0]["X23_Ind"].ToString().Trim());

                    // a24Ind of 1 with r11Ind of 0 folds extra-person charges into the room tariff
                    // instead of posting them separately.
                    a24Ind = Convert.ToInt32(DtFoCont.Rows[0]["A24_IND"].ToString().Trim());

                    // n18Ind of 1 allows the tax-structure lookup to retry with the room type of
                    // the FO_ROOM row linked through Btb_Reg_No when the first lookup finds no
                    // Wk_Id.
                    n18Ind = Convert.ToInt16(DtFoCont.Rows[0]["N18_Ind"].ToString().Trim());

                    // h21Ind chooses the tariff basis handed to plan tax calculations: 1 uses
                    // taxableTariff and 2 uses tariffAmt.
                    h21Ind = Convert.ToInt32(DtFoCont.Rows[0]["H21_Ind"].ToString().Trim());

                    // f22Ind of 1 stops taxableTariff from being raised to the net tariff when the
                    // net tariff is larger.
                    f22Ind = Convert.ToInt32(DtFoCont.Rows[0]["F22_IND"].ToString().Trim());
                }

                // Reads the company's base currency, decimal limit and GST-related switches.
                // POS_SEZ_TAX is selected without null substitution, so it can come back as an
                // empty string.
                sqlstr = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT, ISNULL(In_Gst_Ind,0) AS In_Gst_Ind,ISNULL(k_Tax,0) AS k_Tax,ISNULL(m_Tax,0) AS m_Tax, POS_SEZ_TAX,ISNULL(SEZ_RT_APPL,0) AS 'SEZ_RT_APPL',  ISNULL(B2B_RT_APPL,0) AS 'B2B_RT_APPL'  FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";

                DataTable DtComp = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                // If MST_COMPANY returns no row, Base_Currency_Id keeps whatever value was loaded
                // before, and the GST switches stay 0.
                if (DtComp != null && DtComp.Rows.Count > 0)
                {
                    Base_Currency_Id = DtComp.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                    // valDecimLimit is the number of decimals every posted amount is rounded to
                    // with Math.Round.
                    valDecimLimit = Convert.ToInt32(DtComp.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());

                    gstInd = Convert.ToInt32(DtComp.Rows[0]["In_Gst_Ind"].ToString().Trim());
                    kTax = Convert.ToInt32(DtComp.Rows[0]["k_Tax"].ToString().Trim());
                    mTax = Convert.ToInt32(DtComp.Rows[0]["m_Tax"].ToString().Trim());

                    // taxPerm is cleared again for every row before it is used, so only a value
                    // filled by fnIsItSEZ takes part in tax choices.
                    taxPerm = DtComp.Rows[0]["POS_SEZ_TAX"].ToString().Trim();

                    // Both values are also passed by ref to fnIsItSEZ, which may overwrite them
                    // for the rest of the run.
                    sezRtAppl = Convert.ToInt32(DtComp.Rows[0]["SEZ_RT_APPL"].ToString().Trim());
                    b2bRtAppl = Convert.ToInt32(DtComp.Rows[0]["B2B_RT_APPL"].ToString().Trim());
                }

                // GST handling applies when In_Gst_Ind is 1, k_Tax is 2, 3 or 4, or m_Tax is 2; it
                // changes tax bases, forces zero-amount tax rows to be posted and enables the
                // rounding variance.
                gstTaxAppl = (gstInd == 1 || kTax == 2 || kTax == 3 || kTax == 4 || mTax == 2);

                // Bifurcation needs both revenue ids, so the whole run stops before any row is
                // posted when c15Ind is 1 and either id is empty.
                if (c15Ind == 1 && (g8RevId == "" || h8RevId == ""))
                {
                    ErrMsg = "Bifurcation Revenue Id not set";
                    return blnRetVal = false;
                }

                // The grace value is divided by 60 and rounded to a whole number with .NET's
                // default round-half-to-even, so 90 gives 2, 150 gives 2 and 30 gives 0; it is
                // then added directly to hour.minute time values.
                if (graceTimeMin > 0)
                    graceTimeMin = Math.Round(graceTimeMin / 60, 0);

                // E and N keep a dotted time and Q, R and U keep a colon time; later code parses
                // both forms and turns dots into colons for the end date-time. Any other mode
                // leaves tarTime empty.
                if (defTariffChrgId == "E") { tarTime = "11.00"; }
                else if (defTariffChrgId == "N") { tarTime = "12.00"; }
                else if (defTariffChrgId == "Q") { tarTime = "14:00"; }
                else if (defTariffChrgId == "R") { tarTime = "15:00"; }
                else if (defTariffChrgId == "U") { tarTime = "13:00"; }

                // An empty or missing check-in table skips all posting, and the method still
                // returns true.
                DataTable Tariff_DtChkInfo = cls_PostT.DTCHECKININFO;
                if (Tariff_DtChkInfo != null && Tariff_DtChkInfo.Rows.Count > 0)
                {
                    // Each loaded row is one registration; everything from the tariff start value
                    // through the FO_CHECKIN update is recomputed per row, while the control flags
                    // read above are shared.
                    for (int tc = 0; tc < Tariff_DtChkInfo.Rows.Count; tc++)
                    {
                        DataRow chkRow = Tariff_DtChkInfo.Rows[tc];

                        // A row without a currency stops the whole method at that row with an
                        // error naming its room number.
                        if (chkRow["Currency_Id"].ToString().Trim() == "")
                        {
                            ErrMsg = "Currency not defined for Room No " + chkRow["Room_No"].ToString().Trim();
                            return blnRetVal = false;
                        }

                        // Each row starts from the caller's tariff unless the row is marked for
                        // weekend tariff, in which case its own Tariff column replaces it.
                        tariff = C_TARIFF;
                        if (chkRow["WeekEndTariff_Appl"].ToString().Trim() == "1")
                            tariff = Convert.ToDouble(chkRow["Tariff"].ToString().Trim());

                        // sDate becomes the date key compared against FROM_DT and TO_DT in
                        // FO_ROOM_TYPE_TARIFF.
                        string sDate = string.Empty;
                        if (sDate.Trim() == "")
                        {
                            // c_Ac_Dt is split on '/'; by default the key is the first two parts
                            // joined without padding.
                            string[] sDtSeperate = c_Ac_Dt.Split('/');
                            if (sDtSeperate.Length > 0)
                                sDate = sDtSeperate[0].Trim() + sDtSeperate[1].Trim();

                            // When Y3_IND is 1 the key becomes the last two digits of the third
                            // part followed by the first and second parts, each padded to two
                            // digits, which gives a six-character key.
                            if (Y3_IND == 1)
                            {
                                if (sDtSeperate.Length > 0)
                                    sDate = sDtSeperate[2].Trim().Substring(2, 2) + (sDtSeperate[0].Trim().Length == 1 ? "0" + sDtSeperate[0].Trim() : sDtSeperate[0].Trim()) + (sDtSeperate[1].Trim().Length == 1 ? "0" + sDtSeperate[1].Trim() : sDtSeperate[1].Trim());
                            }
                        }

                        // Uses the upgrade room type when one is set, otherwise the booked type,
                        // and also matches tariff rows with a blank room type; the date key is
                        // compared as a string against FROM_DT and TO_DT.
                        sqlstr = "Select SING_ADCH_IND From FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And (Room_Ty_Id = '" + (chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() == "" ? chkRow["Room_Ty_Id"].ToString().Trim() : chkRow["Upgrade_Room_Ty_Id"].ToString().Trim()) + "' OR Room_Ty_Id = '')  And Rate_Ty_Id = '" + chkRow["Rate_Ty_Id"].ToString().Trim() + "' And Currency_ID = '" + chkRow["Currency_Id"].ToString().Trim() + "' And '" + sDate + "' >= FROM_DT AND '" + sDate + "' <= TO_DT";
                        SqlCmd.CommandText = sqlstr;
                        // Convert.ToString turns a null scalar, such as when no tariff row
                        // matches, into an empty string, so no match leaves the tariff unchanged.
                        string seltaxid = Convert.ToString(SqlCmd.ExecuteScalar());
                        // A SING_ADCH_IND of 1 makes the tariff per person: 1500 with Pax 2
                        // becomes 3000. A blank Pax multiplies by 0.
                        if (seltaxid.Trim() == "1")
                            tariff = tariff * (chkRow["Pax"].ToString().Trim() == "" ? 0 : Convert.ToDouble(chkRow["Pax"].ToString().Trim()));

                        // Both are cleared for every row; bifurcationAmt is later used as the slab
                        // amount when the slab indicator is on and no tax structure applies.
                        slabAmt = 0;
                        bifurcationAmt = 0;
                        // Bifurcation replaces the tariff with the row's Tariff less c15Per
                        // percent: a row tariff of 2000 with c15Per 10 gives a tariff of 1800 and
                        // a bifurcation amount of 200.
                        if (c15Ind == 1)
                        {
                            double nrTariff = 0;
                            if (chkRow["Tariff"].ToString().Trim() != "")
                                nrTariff = Convert.ToDouble(chkRow["Tariff"].ToString().Trim());

                            tariff = nrTariff - (nrTariff * (c15Per / 100));
                            bifurcationAmt = nrTariff - tariff;
                        }

                        // rateCat is cleared for each row and filled only when rate categories
                        // apply; its M, Y or W value later spreads the amounts over days.
                        rateCat = "";
                        arrivalDt = chkRow["Arrival_dt"].ToString().Trim();
                        arrivalTm = chkRow["Arrival_Tm"].ToString().Trim();

                        // Only modes E and N work out a charge-day count from arrival and current
                        // times; other modes post exactly one day.
                        if (defTariffChrgId == "E" || defTariffChrgId == "N")
                        {
                            // Times are handled as hour.minute decimals, so "10:30" becomes 10.30
                            // and "11.00" becomes 11.0. Adding the whole-hour grace value keeps
                            // comparisons consistent only because grace is an integer.
                            double arrTmVal = 0, tarTmVal = 0, curTmVal = 0, dayDiff = 0;

                            if (arrivalTm != "")
                                arrTmVal = Convert.ToDouble(arrivalTm.Replace(':', '.'));

                            if (tarTime != "")
                            {
                                if (tarTime.Contains(':'))
                                    tarTmVal = Convert.ToDouble(tarTime.Replace(':', '.'));
                                else
                                    tarTmVal = Convert.ToDouble(tarTime);
                            }

                            curTmVal = Convert.ToDouble(curTm.Trim().Replace(':', '.'));

                            // The arrival day gets special handling: it compares the arrival date,
                            // reformatted to MMDDYYYY, with the account date string.
                            if (wsInit.csDate.wFormatDate(arrivalDt, wsInit.csDate.wDateFormat.MMDDYYYY, true).Trim() == c_Ac_Dt)
                            {
                                // DATEDIFF in days from the current date to the account date; a
                                // negative value means the account date is earlier than today.
                                sqlstr = "SELECT DATEDIFF(\"d\",'" + wsInit.csDate.wFormatDate(curDt, wsInit.csDate.wDateFormat.MMDDYYYY, true).Trim() + "','" + c_Ac_Dt + "') AS CURRDIFFDATE";

                                DataTable dtDiff = new DataTable();
                                if (Db_Type == "1")
                                {
                                    SqlCmd.CommandText = sqlstr;
                                    SqlDtr = SqlCmd.ExecuteReader();
                                    dtDiff.Load(SqlDtr);
                                    SqlDtr.Close(); SqlDtr.Dispose(); SqlDtr = null;
                                }
                                else
                                {
                                    OrlCmd.CommandText = sqlstr;
                                    OrlDtr = OrlCmd.ExecuteReader();
                                    dtDiff.Load(OrlDtr);
                                    OrlDtr.Close(); OrlDtr.Dispose(); OrlDtr = null;
                                }

                                // If the query returns no row, dayDiff stays 0, so only the
                                // same-day rule can produce two charge days.
                                if (dtDiff != null && dtDiff.Rows.Count > 0)
                                    dayDiff = Convert.ToDouble(dtDiff.Rows[0]["CURRDIFFDATE"].ToString().Trim());

                                // Two days are charged when the guest arrived before the charge
                                // time (with grace), the current time is already past charge time
                                // plus grace, and arrival is today. Example: charge time 11.0,
                                // grace 1, arrival 8.15, now 13.40 gives 9.15 < 11 and 12 < 13.40,
                                // so two days.
                                if ((arrTmVal + graceTimeMin < tarTmVal && tarTmVal + graceTimeMin < curTmVal) && arrivalDt == curDt)
                                {
                                    chargeDays = 2;
                                    nextDayInd = 1;
                                }
                                else if (arrTmVal + graceTimeMin < tarTmVal && dayDiff < 0)
                                {
                                    // The second two-day case is an early arrival whose account
                                    // date is already in the past relative to the current date.
                                    chargeDays = 2;
                                    nextDayInd = 1;
                                }
                                else
                                {
                                    // One day on the arrival date; nextDayInd decides whether the
                                    // next charge time falls on the following day. Arrival before
                                    // charge time minus grace keeps it on the same day.
                                    chargeDays = 1;
                                    if (arrTmVal < tarTmVal - graceTimeMin)
                                        nextDayInd = 0;
                                    else
                                        nextDayInd = 1;
                                }
                            }
                            else
                            {
                                // Reservation and check-in runs always charge one day and move the
                                // next charge to the following day.
                                if (bCreateForReservation)
                                {
                                    chargeDays = 1;
                                    nextDayInd = 1;
                                }
                                else if (!bCreateForReservation && bCheckIn == 1)
                                {
                                    chargeDays = 1;
                                    nextDayInd = 1;
                                }
                                else if (c_Ac_Dt == wsInit.csDate.wFormatDate(curDt, wsInit.csDate.wDateFormat.MMDDYYYY, true).Trim() && curTmVal < graceTimeMin + tarTmVal)
                                {
                                    // A live run for today before charge time plus grace charges
                                    // zero days, so the day loop below posts nothing for this row;
                                    // only the end-time and FO_CHECKIN updates still run.
                                    chargeDays = 0;
                                    nextDayInd = 0;
                                }
                                else
                                {
                                    // Any other non-arrival day charges one day and moves the next
                                    // charge time to the following day.
                                    chargeDays = 1;
                                    nextDayInd = 1;
                                }
                            }
                        }

                        // For E and N, a positive C_TRF_CHRG_DAYS from the caller overrides the
                        // computed count; every other mode posts one day.
                        if (defTariffChrgId == "E" || defTariffChrgId == "N")
                        {
                            if (C_TRF_CHRG_DAYS > 0)
                                chargeDays = C_TRF_CHRG_DAYS;
                        }
                        else
                            chargeDays = 1;

                        // The day count goes to noOfDays, which sets how many passes the posting
                        // loop makes, and chargeDays is then set to 1 so each pass handles a
                        // single day's amounts.
                        noOfDays = chargeDays;
                        chargeDays = 1;

                        // Each pass recomputes the full charge for one day and inserts its rows,
                        // so three charge days insert three tariff rows with consecutive SNo
                        // values.
                        for (dayNo = 1; dayNo <= noOfDays; dayNo++)
                        {
                            // A blank Foreigner_Ind counts as 0; the value is passed as text to
                            // the room and extra tax helpers.
                            if (chkRow["Foreigner_Ind"].ToString().Trim() != "")
                                foreignerInd = Convert.ToInt64(chkRow["Foreigner_Ind"].ToString().Trim());
                            else
                                foreignerInd = 0;

                            curId = chkRow["Currency_Id"].ToString().Trim();
                            roomNo = chkRow["Room_No"].ToString().Trim();
                            planId = chkRow["Plan_Id"].ToString().Trim();

                            // A blank Reg_No gives 0, which is then used in every SNo lookup and
                            // insert for this row.
                            if (chkRow["Reg_No"].ToString().Trim() != "")
                                regNo = Convert.ToInt64(chkRow["Reg_No"].ToString().Trim());
                            else
                                regNo = 0;

                            // Per-room pax-wise charging and the actual room type come from
                            // FO_ROOM when a room number is present.
                            if (roomNo != "")
                            {
                                sqlstr = "SELECT PAXWISE_CHARGE,ROOM_NO,ROOM_TY_ID FROM FO_ROOM WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND ROOM_NO = '" + roomNo + "'";

                                DataTable dtRoom = new DataTable();
                                if (Db_Type == "1")
                                {
                                    SqlCmd.CommandText = sqlstr;
                                    SqlDtr = SqlCmd.ExecuteReader();
                                    dtRoom.Load(SqlDtr);
                                    SqlDtr.Close(); SqlDtr.Dispose(); SqlDtr = null;
                                }
                                else
                                {
                                    OrlCmd.CommandText = sqlstr;
                                    OrlDtr = OrlCmd.ExecuteReader();
                                    dtRoom.Load(OrlDtr);
                                    OrlDtr.Close(); OrlDtr.Dispose(); OrlDtr = null;
                                }

                                if (dtRoom != null && dtRoom.Rows.Count > 0)
                                {
                                    // A blank PAXWISE_CHARGE, a missing room row or a blank room
                                    // number all count as pax-wise charging (1), which enables the
                                    // separate extra-person charge calculation.
                                    if (dtRoom.Rows[0]["PAXWISE_CHARGE"].ToString().Trim() != "")
                                        paxWiseCharge = Convert.ToInt64(dtRoom.Rows[0]["PAXWISE_CHARGE"].ToString().Trim());
                                    else
                                        paxWiseCharge = 1;
                                    // The room type stored on FO_ROOM replaces the booked type for
                                    // rack, inclusive-indicator and tax-structure lookups.
                                    roomTyId = dtRoom.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                                }
                                else
                                {
                                    paxWiseCharge = 1;
                                    roomTyId = chkRow["Room_Ty_Id"].ToString().Trim();
                                }
                            }
                            else
                            {
                                paxWiseCharge = 1;
                                roomTyId = chkRow["Room_Ty_Id"].ToString().Trim();
                            }

                            // Discount amount and percentage are read separately; a nonzero
                            // percentage takes precedence over the amount in the discount step.
                            if (chkRow["Tariff_Disc_Amt"].ToString().Trim() != "")
                                discAmt = Convert.ToDouble(chkRow["Tariff_Disc_Amt"].ToString().Trim());
                            else
                                discAmt = 0;

                            if (chkRow["Tariff_Disc_Per"].ToString().Trim() != "")
                                discPer = Convert.ToDouble(chkRow["Tariff_Disc_Per"].ToString().Trim());
                            else
                                discPer = 0;

                            // tariffOccupFor is passed to the upgrade rack lookups as an int.
                            if (chkRow["Tariff_Occup_For"].ToString().Trim() != "")
                                tariffOccupFor = Convert.ToInt64(chkRow["Tariff_Occup_For"].ToString().Trim());
                            else
                                tariffOccupFor = 0;

                            // taxApplTariff is the row's taxable rack figure and becomes
                            // taxableTariff unless ddInd is 1.
                            if (chkRow["Tax_Appl_Tariff"].ToString().Trim() != "")
                                taxApplTariff = Convert.ToDouble(chkRow["Tax_Appl_Tariff"].ToString().Trim());
                            else
                                taxApplTariff = 0;

                            rateTyId = chkRow["Rate_Ty_Id"].ToString().Trim();

                            // Extra-person rack rates are fetched only for live postings with
                            // l1Ind on; reservation and check-in runs use zero rack amounts.
                            if (l1Ind == 1 && !bCreateForReservation && bCheckIn == 0)
                            {
                                fnGetExtraRack(SqlCon, SqlCmd, OrlCon, OrlCmd, d2Ind, c_Ac_Dt, roomTyId, rateTyId, curId, ref extraAdultRack, ref extraChildRack, ref extraChild2Rack, ref extraChild3Rack);
                            }
                            else
                            {
                                extraAdultRack = extraChildRack = extraChild2Rack = extraChild3Rack = 0;
                            }

                            // Second and third child charges are cleared for each day so values
                            // from the previous row cannot leak in when childCatInd is off.
                            extraChild2Chrg = 0;
                            extraChild3Chrg = 0;

                            // In the base currency the stored extra charges are used directly; for
                            // other currencies they are rebuilt from foreign amounts times the
                            // conversion rate.
                            if (Base_Currency_Id == curId)
                            {
                                if (chkRow["Extra_Adult_Chrg"].ToString().Trim() != "")
                                    extraAdultChrg = Convert.ToDouble(chkRow["Extra_Adult_Chrg"].ToString().Trim());
                                else
                                    extraAdultChrg = 0;

                                if (chkRow["Extra_Child_Chrg"].ToString().Trim() != "")
                                    extraChildChrg = Convert.ToDouble(chkRow["Extra_Child_Chrg"].ToString().Trim());
                                else
                                    extraChildChrg = 0;

                                // The second and third child categories only contribute when
                                // childCatInd is 2 or 3.
                                if (childCatInd == 2 || childCatInd == 3)
                                {
                                    if (chkRow["Extra_Child2_Chrg"].ToString().Trim() != "")
                                        extraChild2Chrg = Convert.ToDouble(chkRow["Extra_Child2_Chrg"].ToString().Trim());
                                    else
                                        extraChild2Chrg = 0;
                                    if (chkRow["Extra_Child3_Chrg"].ToString().Trim() != "")
                                        extraChild3Chrg = Convert.ToDouble(chkRow["Extra_Child3_Chrg"].ToString().Trim());
                                    else
                                        extraChild3Chrg = 0;
                                }
                            }
                            else
                            {
                                // A nonzero caller-supplied rate wins; otherwise the rate is read
                                // from the currency tables. If that query returns no row, convRate
                                // keeps its previous value.
                                if (C_CONV_RATE != 0)
                                {
                                    convRate = C_CONV_RATE;
                                }
                                else
                                {
                                    if (d12Ind == 1)
                                    {
                                        // The dated history takes the latest rate whose E_DT is on
                                        // or before the account date.
                                        sqlstr = "SELECT TOP 1 SALE_CONV_RATE, CURRENCY_NM, C_S_A FROM MST_CURRENCY1 WHERE CURRENCY_ID = '" + curId + "' AND E_DT <='" + c_Ac_Dt + "' " +
                                            "ORDER BY E_DT DESC";
                                    }
                                    else
                                    {
                                        sqlstr = "Select Sale_Conv_Rate,Currency_Id, Currency_Nm, Val_Decim_Limit, C_S_A From MST_CURRENCY where Currency_Id = '" + curId + "'";
                                    }

                                    DataTable Dt = new DataTable();

                                    if (Db_Type == "1")
                                    {
                                        SqlCmd.CommandText = sqlstr;
                                        SqlDtr = SqlCmd.ExecuteReader();
                                        Dt.Load(SqlDtr);
                                        SqlDtr.Close(); SqlDtr.Dispose(); SqlDtr = null;
                                    }
                                    else
                                    {
                                        OrlCmd.CommandText = sqlstr;
                                        OrlDtr = OrlCmd.ExecuteReader();
                                        Dt.Load(OrlDtr);
                                        OrlDtr.Close(); OrlDtr.Dispose(); OrlDtr = null;
                                    }

                                    if (Dt != null && Dt.Rows.Count > 0)
                                    {
                                        // The C_S_A column is used only when z6Ind is 1 and
                                        // EXT_CHRG_EDIT_IND is 8; an empty value gives a rate of
                                        // 0, which makes every converted amount 0.
                                        if (z6Ind == 1 && extChrgEditInd == 8)
                                        {
                                            if (Dt.Rows[0]["C_S_A"].ToString().Trim() != "")
                                                convRate = Convert.ToDouble(Dt.Rows[0]["C_S_A"].ToString().Trim());
                                            else
                                                convRate = 0;
                                        }
                                        else
                                        {
                                            if (Dt.Rows[0]["Sale_Conv_Rate"].ToString().Trim() != "")
                                                convRate = Convert.ToDouble(Dt.Rows[0]["Sale_Conv_Rate"].ToString().Trim());
                                            else
                                                convRate = 0;
                                        }
                                    }
                                }

                                // Restored from the entry value on each pass because the steps
                                // below reduce C_FORN_TARIFF in place.
                                C_FORN_TARIFF = fornTariffIn;
                                // A zero caller value, or pax-wise posting, takes the row's own
                                // Tariff_Forn instead.
                                if (C_FORN_TARIFF == 0 || bPaxWise == true)
                                {
                                    if (chkRow["Tariff_Forn"].ToString().Trim() != "")
                                        C_FORN_TARIFF = Convert.ToDouble(chkRow["Tariff_Forn"].ToString().Trim());
                                    else
                                        C_FORN_TARIFF = 0;
                                }

                                // The local tariff is the foreign tariff times the rate, rounded
                                // by the configured mode: 100 at a rate of 82.5 gives 8250 before
                                // rounding.
                                cls_Com.fnGetRoundOffAmt(C_FORN_TARIFF * convRate, Convert.ToInt32(fornRoundOffInd));
                                if (cls_Com.WHOLEAMT != "")
                                    tariff = Convert.ToDouble(cls_Com.WHOLEAMT);
                                else
                                    tariff = 0;

                                // Each foreign extra charge and extra rack rate is converted and
                                // rounded the same way, so local extra amounts always follow the
                                // current rate.
                                if (chkRow["Extra_Adult_Forn"].ToString().Trim() != "")
                                    extraAdultForn = Convert.ToDouble(chkRow["Extra_Adult_Forn"].ToString().Trim());
                                else
                                    extraAdultForn = 0;

                                cls_Com.fnGetRoundOffAmt(extraAdultForn * convRate, Convert.ToInt32(fornRoundOffInd));
                                if (cls_Com.WHOLEAMT != "")
                                    extraAdultChrg = Convert.ToDouble(cls_Com.WHOLEAMT);
                                else
                                    extraAdultChrg = 0;

                                if (chkRow["Extra_Child_Forn"].ToString().Trim() != "")
                                    extraChildForn = Convert.ToDouble(chkRow["Extra_Child_Forn"].ToString().Trim());
                                else
                                    extraChildForn = 0;

                                cls_Com.fnGetRoundOffAmt(extraChildForn * convRate, Convert.ToInt32(fornRoundOffInd));
                                if (cls_Com.WHOLEAMT != "")
                                    extraChildChrg = Convert.ToDouble(cls_Com.WHOLEAMT);
                                else
                                    extraChildChrg = 0;

                                cls_Com.fnGetRoundOffAmt(extraAdultRack * convRate, Convert.ToInt32(fornRoundOffInd));
                                if (cls_Com.WHOLEAMT != "")
                                    extraAdultRack = Convert.ToDouble(cls_Com.WHOLEAMT);
                                else
                                    extraAdultRack = 0;

                                cls_Com.fnGetRoundOffAmt(extraChildRack * convRate, Convert.ToInt32(fornRoundOffInd));
                                if (cls_Com.WHOLEAMT != "")
                                    extraChildRack = Convert.ToDouble(cls_Com.WHOLEAMT);
                                else
                                    extraChildRack = 0;

                                // The second and third child categories are converted only when
                                // childCatInd enables them.
                                if (childCatInd == 2 || childCatInd == 3)
                                {
                                    if (chkRow["Extra_Child2_Forn"].ToString().Trim() != "")
                                        extraChild2Forn = Convert.ToDouble(chkRow["Extra_Child2_Forn"].ToString().Trim());
                                    else
                                        extraChild2Forn = 0;

                                    if (chkRow["Extra_Child3_Forn"].ToString().Trim() != "")
                                        extraChild3Forn = Convert.ToDouble(chkRow["Extra_Child3_Forn"].ToString().Trim());
                                    else
                                        extraChild3Forn = 0;

                                    cls_Com.fnGetRoundOffAmt(extraChild2Forn * convRate, Convert.ToInt32(fornRoundOffInd));
                                    if (cls_Com.WHOLEAMT != "")
                                        extraChild2Chrg = Convert.ToDouble(cls_Com.WHOLEAMT);
                                    else
                                        extraChild2Chrg = 0;

                                    cls_Com.fnGetRoundOffAmt(extraChild3Forn * convRate, Convert.ToInt32(fornRoundOffInd));
                                    if (cls_Com.WHOLEAMT != "")
                                        extraChild3Chrg = Convert.ToDouble(cls_Com.WHOLEAMT);
                                    else
                                        extraChild3Chrg = 0;

                                    cls_Com.fnGetRoundOffAmt(extraChild2Rack * convRate, Convert.ToInt32(fornRoundOffInd));
                                    if (cls_Com.WHOLEAMT != "")
                                        extraChild2Rack = Convert.ToDouble(cls_Com.WHOLEAMT);
                                    else
                                        extraChild2Rack = 0;

                                    cls_Com.fnGetRoundOffAmt(extraChild3Rack * convRate, Convert.ToInt32(fornRoundOffInd));
                                    if (cls_Com.WHOLEAMT != "")
                                        extraChild3Rack = Convert.ToDouble(cls_Com.WHOLEAMT);
                                    else
                                        extraChild3Rack = 0;
                                }
                            }

                            // Keeps the undiscounted per-day tariff; it is written back to
                            // FO_CHECKIN when the conversion rate has changed.
                            checkinTariff = tariff;

                            // Tax applicability is looked up by guest type under a key of "G~"
                            // plus the guest type id; a missing entry or blank guest type means 0.
                            if (chkRow["Guest_Ty_Id"].ToString().Trim() != "")
                            {
                                taxApplKey = "G~" + chkRow["Guest_Ty_Id"].ToString().Trim();
                                DataTable dtTaxAppl = cls_PostT.DTTAXAPPL;
                                DataRow[] dr = dtTaxAppl.Select("Key = '" + taxApplKey + "'");
                                if (dr.Length > 0)
                                {
                                    if (dr[0]["TaxApplInd"].ToString().Trim() != "")
                                        taxApplInd = Convert.ToInt32(dr[0]["TaxApplInd"].ToString().Trim());
                                    else
                                        taxApplInd = 0;
                                }
                                else
                                    taxApplInd = 0;

                                if (taxApplInd == 1)
                                {
                                    // When the guest type is marked for tax applicability, the
                                    // exempt tax ids come from fnLoadDiplomatTaxes as a comma
                                    // list.
                                    taxIdExempted = cls_CrPln.fnLoadDiplomatTaxes(SqlCon, SqlCmd, OrlCon, OrlCmd, diplomatId);
                                    if (taxIdExempted != "")
                                    {
                                        // The comma list is turned into a quoted SQL list, so A,B
                                        // becomes 'A','B'. Later checks treat taxApplInd 1 with an
                                        // empty list as fully exempt, and then no tax is
                                        // calculated.
                                        taxIdExempted = taxIdExempted.Replace(",", "','");
                                        taxIdExempted = "'" + taxIdExempted + "'";
                                    }
                                }
                            }
                            else
                            {
                                taxApplInd = 0;
                            }

                            // Extra-person counts are reread at each stage from the row, with
                            // blanks counting as 0.
                            double xA = 0, xC = 0, xC1 = 0, xC2 = 0;

                            // Under GST, or when extras are folded into the tariff, the extra
                            // charge is computed before the tax working so it can be passed into
                            // the inclusive room-tax calculation. Example: 2 extra adults at 500
                            // plus 1 child at 300 gives 1300.
                            if ((gstInd == 1 || (a24Ind == 1 && r11Ind == 0)) && paxWiseCharge == 1)
                            {
                                xA = 0; xC = 0; xC1 = 0; xC2 = 0;

                                if (chkRow["Extra_Adult_Nos"].ToString().Trim() != "")
                                    xA = Convert.ToDouble(chkRow["Extra_Adult_Nos"].ToString().Trim());

                                if (chkRow["Extra_Child_No"].ToString().Trim() != "")
                                    xC = Convert.ToDouble(chkRow["Extra_Child_No"].ToString().Trim());

                                extraChrg = (xA * extraAdultChrg) + (xC * extraChildChrg);
                                extraRackAmt = (xA * extraAdultRack) + (xC * extraChildRack);

                                // The second and third child counts and rates are added only when
                                // childCatInd is 2 or 3.
                                if (childCatInd == 2 || childCatInd == 3)
                                {
                                    if (chkRow["Extra_Child2_No"].ToString().Trim() != "")
                                        xC1 = Convert.ToDouble(chkRow["Extra_Child2_No"].ToString().Trim());

                                    if (chkRow["Extra_Child3_No"].ToString().Trim() != "")
                                        xC2 = Convert.ToDouble(chkRow["Extra_Child3_No"].ToString().Trim());

                                    extraChrg = extraChrg + (xC1 * extraChild2Chrg) + (xC2 * extraChild3Chrg);
                                    extraRackAmt = extraRackAmt + (xC1 * extraChild2Rack) + (xC2 * extraChild3Rack);
                                }
                            }

                            // With a24Ind on and r11Ind off, extra persons are charged inside the
                            // room tariff: their foreign amounts are added to C_FORN_TARIFF and
                            // the local extra charge to tariff.
                            if (a24Ind == 1 && r11Ind == 0)
                            {
                                xA = 0; xC = 0; xC1 = 0; xC2 = 0;

                                if (chkRow["Extra_Adult_Nos"].ToString().Trim() != "")
                                    xA = Convert.ToDouble(chkRow["Extra_Adult_Nos"].ToString().Trim());

                                if (chkRow["Extra_Child_No"].ToString().Trim() != "")
                                    xC = Convert.ToDouble(chkRow["Extra_Child_No"].ToString().Trim());

                                if (chkRow["Extra_Child2_No"].ToString().Trim() != "")
                                    xC1 = Convert.ToDouble(chkRow["Extra_Child2_No"].ToString().Trim());

                                if (chkRow["Extra_Child3_No"].ToString().Trim() != "")
                                    xC2 = Convert.ToDouble(chkRow["Extra_Child3_No"].ToString().Trim());

                                if (chkRow["Extra_Adult_Forn"].ToString().Trim() != "")
                                    extraAdultForn = Convert.ToDouble(chkRow["Extra_Adult_Forn"].ToString().Trim());
                                else
                                    extraAdultForn = 0;

                                if (chkRow["Extra_Child_Forn"].ToString().Trim() != "")
                                    extraChildForn = Convert.ToDouble(chkRow["Extra_Child_Forn"].ToString().Trim());
                                else
                                    extraChildForn = 0;

                                if (chkRow["Extra_Child2_Forn"].ToString().Trim() != "")
                                    extraChild2Forn = Convert.ToDouble(chkRow["Extra_Child2_Forn"].ToString().Trim());
                                else
                                    extraChild2Forn = 0;

                                if (chkRow["Extra_Child3_Forn"].ToString().Trim() != "")
                                    extraChild3Forn = Convert.ToDouble(chkRow["Extra_Child3_Forn"].ToString().Trim());
                                else
                                    extraChild3Forn = 0;

                                // The foreign tariff grows by count times foreign rate for each
                                // category, keeping it in step with the local tariff.
                                C_FORN_TARIFF = C_FORN_TARIFF + (xA * extraAdultForn) + (xC * extraChildForn);

                                if (childCatInd == 2 || childCatInd == 3)
                                {
                                    C_FORN_TARIFF = C_FORN_TARIFF + (xC1 * extraChild2Forn) + (xC2 * extraChild3Forn);
                                }

                                // The folded extra charge was computed just above; tariff 3000
                                // with extras of 1300 becomes 4300.
                                tariff = tariff + extraChrg;
                                // Setting paxWiseCharge to 0 and clearing the extra amounts stops
                                // the extra-charge section from charging or posting these persons
                                // a second time.
                                paxWiseCharge = 0;
                                extraChrg = 0;
                                extraRackAmt = 0;
                            }

                            if (defTariffChrgId == "E" || defTariffChrgId == "N")
                            {
                                tariff = tariff * chargeDays;
                                C_FORN_TARIFF = C_FORN_TARIFF * chargeDays;
                            }

                            // Without a discount amount, both the net tariff and the final amount
                            // equal the tariff.
                            if (discAmt == 0)
                            {
                                tariffAmt = tariff;
                                finalAmt = tariffAmt;
                            }
                            else
                            {
                                // A zero percentage means a flat discount amount; otherwise the
                                // percentage branch below applies.
                                if (discPer == 0)
                                {
                                    if (defTariffChrgId == "E" || defTariffChrgId == "N")
                                    {
                                        if (chargeDays > 1)
                                            discAmt = discAmt * chargeDays;
                                    }

                                    // With D11_Ind on, a nonzero disc_liqr value, times the
                                    // conversion rate, replaces the flat discount.
                                    if (discLiqrAppl)
                                    {
                                        if (chkRow["disc_liqr"].ToString().Trim() != "")
                                        {
                                            if (Convert.ToDouble(chkRow["disc_liqr"].ToString().Trim()) != 0)
                                                discAmt = Convert.ToDouble(chkRow["disc_liqr"].ToString().Trim()) * convRate;
                                        }
                                    }

                                    // A stored discount of -1 counts as no discount.
                                    if (discAmt == -1)
                                        discAmt = 0;

                                    // A discount larger than the tariff is ignored entirely: a
                                    // tariff of 1000 with a discount of 1200 posts 1000 with no
                                    // discount.
                                    if (discAmt <= tariff)
                                    {
                                        tarDiscAmt = discAmt;
                                        if (discLiqrAppl)
                                        {
                                            if (chkRow["disc_liqr"].ToString().Trim() != "")
                                            {
                                                if (Convert.ToDouble(chkRow["disc_liqr"].ToString().Trim()) != 0)
                                                    tarDiscAmt = Convert.ToDouble(chkRow["disc_liqr"].ToString().Trim()) * convRate;
                                            }
                                        }

                                        tariffAmt = tariff - tarDiscAmt;
                                        finalAmt = tariffAmt;
                                    }
                                    else
                                    {
                                        // tarDiscAmt is set to 0 here so the posted Disc_Amt and
                                        // the foreign adjustment below match the undiscounted
                                        // tariff.
                                        tariffAmt = tariff;
                                        tarDiscAmt = 0;
                                        finalAmt = tariff - tarDiscAmt;
                                    }

                                    // The foreign tariff is reduced by the local discount divided
                                    // by the rate; a zero rate leaves it unchanged.
                                    if (Base_Currency_Id != curId)
                                    {
                                        if (convRate != 0)
                                            C_FORN_TARIFF = C_FORN_TARIFF - (tarDiscAmt / convRate);
                                    }
                                }
                                else
                                {
                                    // The percentage discount is taken from the local tariff: 2000
                                    // at 10 percent gives 200 off and a net of 1800.
                                    tarDiscAmt = tariff * discPer / 100;
                                    // With D11_Ind and a nonzero disc_liqr, the percentage is
                                    // applied to the foreign tariff and converted instead.
                                    if (discLiqrAppl)
                                    {
                                        if (chkRow["disc_liqr"].ToString().Trim() != "")
                                        {
                                            if (Convert.ToDouble(chkRow["disc_liqr"].ToString().Trim()) != 0)
                                                tarDiscAmt = C_FORN_TARIFF * (discPer / 100) * convRate;
                                        }
                                    }

                                    tariffAmt = tariff - tarDiscAmt;
                                    finalAmt = tariff - tarDiscAmt;
                                    if (Base_Currency_Id != curId)
                                    {
                                        if (convRate != 0)
                                            C_FORN_TARIFF = C_FORN_TARIFF - (tarDiscAmt / convRate);
                                    }
                                }
                            }

                            // taxableTariff starts as the row's taxable tariff; ddInd 1 replaces
                            // it with the discounted tariff amount.
                            taxableTariff = taxApplTariff;
                            if (ddInd == 1)
                            {
                                taxableTariff = tariffAmt;
                            }

                            // For upgraded rooms the upgrade rack defaults to the taxable tariff,
                            // and with upgradeRackInd on it is looked up for the upgrade room
                            // type.
                            if (chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                            {
                                upgRackAmt = taxableTariff;
                                if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                {
                                    // If the rate-type specific lookup fails, the same lookup is
                                    // retried with rate type "R".
                                    if (!fnGetUpgradeRmTyRack(SqlCon, SqlCmd, OrlCon, OrlCmd, d2Ind, c_Ac_Dt, chkRow["Upgrade_Room_Ty_Id"].ToString().Trim(), rateTyId, curId, Convert.ToInt32(tariffOccupFor), ref upgRackAmt, d21Ind))
                                        fnGetUpgradeRmTyRack(SqlCon, SqlCmd, OrlCon, OrlCmd, d2Ind, c_Ac_Dt, chkRow["Upgrade_Room_Ty_Id"].ToString().Trim(), "R", curId, Convert.ToInt32(tariffOccupFor), ref upgRackAmt, d21Ind);
                                }
                            }

                            // Rate categories convert a period rate into a daily one before any
                            // tax working, when the feature is on and the row has a rate type.
                            if (rateCatApplInd == 1 && rateTyId != "")
                            {
                                sqlstr = "Select Rate_Cat From FO_ROOM_RATE_TYPE Where Company_Id = '" + Company_Id.Trim() + "' And Rate_Ty_Id = '" + rateTyId + "'";
                                rateCat = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                // Category M divides by the positive value fnRetNoofDays returns
                                // for the account date; the foreign tariff is divided only in this
                                // branch.
                                if (rateCat == "M")
                                {
                                    if (fnRetNoofDays(c_Ac_Dt) > 0)
                                    {
                                        tariffAmt = tariffAmt / fnRetNoofDays(c_Ac_Dt);
                                        tarDiscAmt = tarDiscAmt / fnRetNoofDays(c_Ac_Dt);
                                        rackTariff = rackTariff / fnRetNoofDays(c_Ac_Dt);
                                        extraChrg = extraChrg / fnRetNoofDays(c_Ac_Dt);
                                        extraRackAmt = extraRackAmt / fnRetNoofDays(c_Ac_Dt);
                                        C_FORN_TARIFF = C_FORN_TARIFF / fnRetNoofDays(c_Ac_Dt);
                                    }
                                }
                                else
                                {
                                    // Category Y divides by 365 and W by 7; a weekly rate of 70000
                                    // becomes 10000 per day.
                                    if (rateCat == "Y")
                                    {
                                        tariffAmt = tariffAmt / 365;
                                        tarDiscAmt = tarDiscAmt / 365;
                                        rackTariff = rackTariff / 365;
                                        extraChrg = extraChrg / 365;
                                        extraRackAmt = extraRackAmt / 365;
                                    }
                                    else
                                    {
                                        if (rateCat == "W")
                                        {
                                            tariffAmt = tariffAmt / 7;
                                            tarDiscAmt = tarDiscAmt / 7;
                                            rackTariff = rackTariff / 7;
                                            extraChrg = extraChrg / 7;
                                            extraRackAmt = extraRackAmt / 7;
                                        }
                                    }
                                }
                            }

                            // The inclusive indicator decides whether tax is taken out of the
                            // tariff (1) or added on top; planTaxInd is filled by the same call
                            // through its ref argument.
                            if (chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                tariffInclusiveInd = fnGetTariffInclusiveInd(SqlCon, SqlCmd, OrlCon, OrlCmd, chkRow["Upgrade_Room_Ty_Id"].ToString().Trim(), rateTyId, curId, ref planTaxInd);
                            else
                                tariffInclusiveInd = fnGetTariffInclusiveInd(SqlCon, SqlCmd, OrlCon, OrlCmd, roomTyId, rateTyId, curId, ref planTaxInd);

                            // Both structures start empty for each day; they remain empty when
                            // a14Ind is off, which routes the tax working to the structure-less
                            // calculations.
                            taxStructId = "";
                            extraTaxStructId = "";

                            if (a14Ind == 1)
                            {
                                found = false;
                                // The lookup room type is the upgrade type when present, otherwise
                                // the room type found above.
                                dipRoomTyId = (chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "" ? chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() : roomTyId);
                                // At most two passes run: the first uses dipRoomTyId, and the
                                // second, only when n18Ind allows, uses the room type linked
                                // through Btb_Reg_No.
                                while (true)
                                {
                                    // Wk_Id gives the room tax structure and DP_id the
                                    // extra-person structure; a blank DP_id makes extras use the
                                    // room structure.
                                    sqlstr = "Select Wk_Id, DP_id from  FO_ROOM_TYPE_TARIFF where company_id= '" + Company_Id.Trim() + "' and RATE_TY_ID ='" + rateTyId + "' AND CURRENCY_ID='" + curId + "' and Wk_Id is not null";
                                    sqlstr = sqlstr + " And ROOM_TY_ID= '" + dipRoomTyId + "'";

                                    DataTable dttaxid = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (dttaxid != null && dttaxid.Rows.Count > 0)
                                    {
                                        if (dttaxid.Rows[0]["Wk_Id"].ToString().Trim() != "")
                                            taxStructId = dttaxid.Rows[0]["Wk_Id"].ToString().Trim();

                                        if (dttaxid.Rows[0]["DP_id"].ToString().Trim() != "")
                                            extraTaxStructId = dttaxid.Rows[0]["DP_id"].ToString().Trim();
                                        else
                                            extraTaxStructId = taxStructId;
                                    }

                                    // The loop stops once a structure is found, when n18Ind is not
                                    // 1, or after the fallback pass has run.
                                    if (!(taxStructId == "" && n18Ind == 1) || found)
                                        break;

                                    // The fallback takes the room type of the FO_ROOM row whose
                                    // Btb_Reg_No equals this registration; an empty result ends
                                    // the search with no structure.
                                    sqlstr = " Select Room_Ty_Id from FO_ROOM Where Company_id='" + Company_Id + "' and Btb_Reg_No=" + regNo;
                                    string dbo_room_ty_id = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                    if (dbo_room_ty_id == "")
                                        break;

                                    dipRoomTyId = dbo_room_ty_id;
                                    found = true;
                                }
                            }

                            // Under GST with x20Ind 1 or 2, extra persons are taxed with the
                            // room's structure.
                            if (gstTaxAppl && (x20Ind == 1 || x20Ind == 2))
                            {
                                extraTaxStructId = taxStructId;
                            }

                            // Cleared for each day so the SEZ choices below depend only on what
                            // fnIsItSEZ returns for this row's party or guest.
                            taxPerm = "";

                            // The SEZ and B2B substitution is tried only under GST with sezApplInd
                            // on, and only when the row has a party, or a guest with B2B rates
                            // enabled.
                            if (gstTaxAppl && sezApplInd == 1 && (chkRow["Party_Id"].ToString().Trim() != "" || (b2bRtAppl == 1 && chkRow["Guest_Id"].ToString().Trim() != "")))
                            {
                                if (cls_CrPln.fnIsItSEZ(SqlCon, SqlCmd, OrlCon, OrlCmd, chkRow["Party_Id"].ToString().Trim(), ref taxPerm, ref permType, ref sezRtAppl, ref b2bRtAppl, chkRow["Guest_Id"].ToString().Trim()))
                                {
                                    // A direct permission structure that is not of type F replaces
                                    // both the room and the extra structures.
                                    if (sezApplInd == 1 && taxPerm != "" && permType != "F")
                                    {
                                        taxStructId = taxPerm;
                                        extraTaxStructId = taxPerm;
                                    }
                                    else
                                    {
                                        convertTax = "";
                                        // Type F with SEZ rates takes the alternate structure that
                                        // fnRetAltTax returns (with the false flag) for the
                                        // permission structure, or else for the current one; an
                                        // empty return keeps the current structure.
                                        if (sezApplInd == 1 && permType == "F" && sezRtAppl == 1)
                                        {
                                            if (cls_CrPln.fnRetAltTax(SqlCon, SqlCmd, OrlCon, OrlCmd, taxPerm != "" ? taxPerm : taxStructId, ref convertTax, false) != "")
                                            {
                                                taxStructId = convertTax;
                                            }
                                            if (cls_CrPln.fnRetAltTax(SqlCon, SqlCmd, OrlCon, OrlCmd, taxPerm != "" ? taxPerm : extraTaxStructId, ref convertTax, false) != "")
                                            {
                                                extraTaxStructId = convertTax;
                                            }
                                        }

                                        // Type B with B2B rates takes the alternate structure
                                        // returned with the true flag.
                                        if (sezApplInd == 1 && permType == "B" && b2bRtAppl == 1)
                                        {
                                            if (cls_CrPln.fnRetAltTax(SqlCon, SqlCmd, OrlCon, OrlCmd, taxStructId, ref convertTax, true) != "")
                                            {
                                                taxStructId = convertTax;
                                            }
                                            if (cls_CrPln.fnRetAltTax(SqlCon, SqlCmd, OrlCon, OrlCmd, extraTaxStructId, ref convertTax, true) != "")
                                            {
                                                extraTaxStructId = convertTax;
                                            }
                                        }
                                    }
                                }
                            }
                            /////
                            if (planApplInd == 1 && qqInd == 1)
                            {
                                // Plan inclusion is checked for the upgrade or actual room type
                                // first, then for a blank room type when that returns 0.
                                if (chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                    planInclusiveInd = fnGetPlanInclusiveInd(SqlCon, SqlCmd, OrlCon, OrlCmd, chkRow["Upgrade_Room_Ty_Id"].ToString().Trim(), rateTyId, curId);
                                else
                                    planInclusiveInd = fnGetPlanInclusiveInd(SqlCon, SqlCmd, OrlCon, OrlCmd, roomTyId, rateTyId, curId);

                                if (planInclusiveInd == 0)
                                    planInclusiveInd = fnGetPlanInclusiveInd(SqlCon, SqlCmd, OrlCon, OrlCmd, "", rateTyId, curId);

                                // An inclusive plan is carved out of the tariff: its amounts are
                                // recalculated for this registration before anything is posted.
                                if (planInclusiveInd == 1)
                                {
                                    planAmt = 0; planFornAmt = 0; planRackAmt = 0; planRackFornAmt = 0; planRackBkdAmt = 0;
                                    mealsPlanAmt = 0; mealsPlanFornAmt = 0; mealsPlanBkdAmt = 0; mealsPlanRackAmt = 0; planChrgAmt = 0;

                                    // prcCalculatePlanAmt fills the plan, rack and meal amounts
                                    // through its ref arguments; c_Ac_Dt is also passed by ref.
                                    cls_CrPln.prcCalculatePlanAmt(regNo, ref planAmt, ref planFornAmt, Convert.ToInt32(chargeDays), ref planRackAmt, ref planRackFornAmt, ref planRackBkdAmt, ref mealsPlanAmt, ref mealsPlanFornAmt, ref mealsPlanBkdAmt, ref mealsPlanRackAmt, ref planChrgAmt, ref c_Ac_Dt, bCreateForReservation, K_Ind, chkRow["key"].ToString().Trim());

                                    // planChrgAmt is set to the gross plan amount here, before any
                                    // plan tax is removed, and is used later in the x17 rounding
                                    // check and plan posting.
                                    planChrgAmt = planAmt;

                                    // When the tariff covers the plan, the plan is subtracted from
                                    // the net and foreign tariffs: 3000 less a plan of 500 leaves
                                    // 2500, rounded to valDecimLimit.
                                    if (planAmt > 0 && tariffAmt > planAmt)
                                    {
                                        tariffAmt = Math.Round(tariffAmt - planAmt, valDecimLimit);
                                        C_FORN_TARIFF = C_FORN_TARIFF - planFornAmt;

                                        // The final amount drops by the plan only for guest types
                                        // that fnCheckComplimentary rejects, or when s14Ind is
                                        // set.
                                        if (!fnCheckComplimentary(SqlCon, SqlCmd, OrlCon, OrlCmd, chkRow["Guest_Ty_Id"].ToString().Trim()) || s14Ind != 0)
                                            finalAmt = finalAmt - planAmt;
                                    }
                                    else if (planAmt > 0)
                                    {
                                        // A plan that equals or exceeds the tariff zeroes the
                                        // tariff, foreign tariff and final amount.
                                        finalAmt = 0;
                                        C_FORN_TARIFF = 0;
                                        tariffAmt = 0;
                                    }

                                    // With planTaxInd on, the plan's own tax is computed so the
                                    // posted plan amount can be net of it.
                                    if (planTaxInd == 1)
                                    {
                                        planTaxStructId = "";
                                        // k12Ind first takes the structure from the plan's
                                        // revenue; an empty result falls back to FO_PLAN for the
                                        // plan and currency.
                                        if (k12Ind == 1)
                                        {
                                            sqlstr = "Select RTrim(IsNull(Rv_Id,'')) from FO_P Where Company_Id='" + Company_Id.Trim() + "' and P_Id ='" + planId + "'";
                                            planRevId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                            if (planRevId != "" && planRevId != null)
                                            {
                                                sqlstr = "Select Tax_structure_Id from FC_REVENUE Where Company_Id='" + Company_Id.Trim() + "' and Revenue_Id ='" + planRevId + "'";
                                                planTaxStructId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                            }
                                        }

                                        // GetStr can evidently return null here, so null is
                                        // normalised to an empty string before the fallback test.
                                        if (planTaxStructId == null)
                                            planTaxStructId = "";

                                        if (planTaxStructId == "")
                                        {
                                            sqlstr = "Select Tax_Struct_Id from FO_PLAN Where Company_Id = '" + Company_Id.Trim() + "' And Plan_Id = '" + planId + "'";
                                            sqlstr = sqlstr + " And Currency_Id = '" + curId + "'";
                                            planTaxStructId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                        }

                                        // The same SEZ permission and alternate-structure rules
                                        // used for room tax are applied to the plan structure.
                                        if (gstTaxAppl)
                                        {
                                            if (sezApplInd == 1 && taxPerm != "" && permType != "F")
                                            {
                                                planTaxStructId = taxPerm;
                                            }
                                            else
                                            {
                                                convertTax = "";
                                                if (sezApplInd == 1 && permType == "F" && sezRtAppl == 1)
                                                {
                                                    if (cls_CrPln.fnRetAltTax(SqlCon, SqlCmd, OrlCon, OrlCmd, taxPerm != "" ? taxPerm : planTaxStructId, ref convertTax, false) != "")
                                                    {
                                                        planTaxStructId = convertTax;
                                                    }
                                                }

                                                if (sezApplInd == 1 && permType == "B" && b2bRtAppl == 1)
                                                {
                                                    if (cls_CrPln.fnRetAltTax(SqlCon, SqlCmd, OrlCon, OrlCmd, planTaxStructId, ref convertTax, true) != "")
                                                    {
                                                        planTaxStructId = convertTax;
                                                    }
                                                }
                                            }
                                        }

                                        // Plan tax is calculated unless the guest is
                                        // tax-applicable with no exempt list; a zero plan amount
                                        // gives zero tax.
                                        if (!(taxApplInd == 1 && taxIdExempted == ""))
                                        {
                                            if (planTaxStructId != "" && planTaxStructId != null)
                                            {
                                                if (planAmt != 0)
                                                {
                                                    double planTaxOnTariff = 0;
                                                    // h21Ind picks the tariff basis for the plan tax, 1
                                                    // for taxableTariff and 2 for tariffAmt, and makes
                                                    // the room structure available to the calculation;
                                                    // other values pass 0 and an empty structure.
                                                    if (h21Ind == 1)
                                                        planTaxOnTariff = taxableTariff;
                                                    else if (h21Ind == 2)
                                                        planTaxOnTariff = tariffAmt;

                                                    string planTaxStruct = "";
                                                    if (h21Ind == 1 || h21Ind == 2)
                                                        planTaxStruct = taxStructId;

                                                    // An exclusive calculation of the plan tax, whose
                                                    // detail rows are left in DTTAXARRAY.
                                                    planTaxAmt = objTaxCalc.fnTaxCalculationExcl(Db_Type, SqlCon, SqlCmd,
                                                                                            OrlCon, OrlCmd, "P", "C", planTaxStructId, planAmt,
                                                                                            "PLN", c_Ac_Dt, "", 0L, roomNo, regNo,
                                                                                            null, 0L, planRackAmt, taxApplInd,
                                                                                            taxIdExempted, planTaxOnTariff,
                                                                                            planTaxStruct, bCreateForReservation,
                                                                                            bCheckIn);

                                                    DtTaxArry = new DataTable();
                                                    DtTaxArry = objTaxCalc.DTTAXARRAY;
                                                }
                                                else
                                                {
                                                    planTaxAmt = 0;
                                                }
                                            }
                                        }

                                        // The plan amount becomes net of its tax when the tax is
                                        // positive and smaller: 1180 with 180 tax leaves 1000.
                                        if (planTaxAmt > 0 && planAmt > planTaxAmt)
                                            planAmt = planAmt - planTaxAmt;

                                        // The foreign plan amount loses the tax divided by the
                                        // rate, when the rate is not zero.
                                        if (Base_Currency_Id != curId)
                                        {
                                            if (convRate != 0)
                                                planFornAmt = planFornAmt - (planTaxAmt / convRate);
                                        }
                                    }
                                }
                            }

                            // Package deduction applies to non-complimentary guest types, or when
                            // s14Ind is set, and only for rows with DISC_FOOD equal to "1" while
                            // m10Ind is on.
                            if (!fnCheckComplimentary(SqlCon, SqlCmd, OrlCon, OrlCmd, chkRow["Guest_Ty_Id"].ToString().Trim()) || s14Ind != 0)
                            {
                                if (m10Ind == 1 && chkRow["DISC_FOOD"].ToString().Trim() == "1")
                                {
                                    // Live and check-in runs count package rows with B_Ind 1 in
                                    // AAFO0M0122; reservations use AAFO0M0121.
                                    if (bCreateForReservation == false && bCheckIn == 0)
                                    {
                                        sqlstr = "Select Count(*) As TotCnt from AAFO0M0122 Where Company_Id ='" + Company_Id.Trim() + "' and B_Ind =1 and R_No =" + regNo;
                                    }
                                    else if (bCreateForReservation == false && bCheckIn == 1)
                                    {
                                        sqlstr = "Select Count(*) As TotCnt from AAFO0M0122 Where Company_Id ='" + Company_Id.Trim() + "' and B_Ind =1 and R_No =" + regNo;
                                    }
                                    else
                                    {
                                        sqlstr = "Select Count(*) As TotCnt from AAFO0M0121 Where Company_Id ='" + Company_Id.Trim() + "' and B_Ind =1 and R_No =" + regNo;
                                    }

                                    DataTable dtcountchks = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (dtcountchks != null && dtcountchks.Rows.Count > 0)
                                    {
                                        if (dtcountchks.Rows[0]["TotCnt"].ToString().Trim() != "")
                                        {
                                            // A positive count means packages exist for this
                                            // registration, so their amount is fetched and taken
                                            // out of the tariff.
                                            if (Convert.ToInt64(dtcountchks.Rows[0]["TotCnt"].ToString().Trim()) > 0)
                                            {
                                                pkgAmt = 0;
                                                // pkgAmt is compared with local amounts in the base
                                                // currency and with C_FORN_TARIFF in other
                                                // currencies.
                                                pkgAmt = cls_CrPln.fnGetPckgAmt(roomNo, regNo, c_Ac_Dt, roomTyId, rateTyId, curId, 0, 0, convRate, d12Ind, z6Ind, extChrgEditInd, bCreateForReservation);

                                                // The tariff is clamped at zero, but finalAmt always
                                                // drops by the full package, so it can become
                                                // negative; a negative final amount is later posted
                                                // as Tips_Amt and as an f8RevId charge.
                                                if (Base_Currency_Id == curId)
                                                {
                                                    if (pkgAmt > 0 && tariffAmt > pkgAmt)
                                                    {
                                                        tariffAmt = tariffAmt - pkgAmt;
                                                        finalAmt = finalAmt - pkgAmt;
                                                    }
                                                    else if (pkgAmt > 0 && tariffAmt <= pkgAmt)
                                                    {
                                                        tariffAmt = 0;
                                                        finalAmt = finalAmt - pkgAmt;
                                                    }
                                                }
                                                else
                                                {
                                                    // In a foreign currency the package is taken from
                                                    // the foreign tariff directly and from the local
                                                    // amounts after conversion: 10 at a rate of 80
                                                    // removes 800 locally.
                                                    if (pkgAmt > 0 && C_FORN_TARIFF > pkgAmt)
                                                    {
                                                        C_FORN_TARIFF = C_FORN_TARIFF - pkgAmt;
                                                        tariffAmt = tariffAmt - (pkgAmt * convRate);
                                                        finalAmt = finalAmt - (pkgAmt * convRate);
                                                    }
                                                    else if (pkgAmt > 0 && C_FORN_TARIFF <= pkgAmt)
                                                    {
                                                        C_FORN_TARIFF = 0;
                                                        tariffAmt = 0;
                                                        finalAmt = finalAmt - (pkgAmt * convRate);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Scratch holders for rounded converted rack amounts passed to the tax
                            // routines in the tax working below.
                            string convrateValue = "";
                            double tmpConvRate = 0;

                            /////Tax Working
                            if (tariffAmt > 0 && tariffInclusiveInd == 1)
                            {
                                // Inclusive tariffs must have their tax taken out; roomTaxAmt
                                // collects the amount removed at each stage.
                                roomTaxAmt = 0;
                                // A base-currency row may still have a zero rate, so it is set to
                                // 1 to keep rate products and divisions neutral.
                                if (Base_Currency_Id == curId)
                                {
                                    if (convRate == 0)
                                        convRate = 1;
                                }

                                // Upgraded rooms with upgradeRackInd on take tax out in two stages
                                // using the upgrade rack as the basis, with no retry.
                                if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                {
                                    if (taxStructId != "")
                                    {
                                        roomTaxAmt = 0;
                                        // No tax is removed when the guest is tax-applicable with
                                        // no exempt list.
                                        if (!(taxApplInd == 1 && taxIdExempted == ""))
                                        {
                                            // First stage: a backwards calculation on the current
                                            // tariff, with the upgrade rack converted at the rate.
                                            roomTaxAmt = objTaxCalc.fnTaxCalculationBackwardsRRT(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, tarDiscAmt, upgRackAmt * convRate, taxApplInd, taxIdExempted);
                                            DtTaxArry = new DataTable();
                                            DtTaxArry = objTaxCalc.DTTAXARRAY;

                                            // A first-stage tax that reaches or exceeds the tariff
                                            // zeroes the tariff, while finalAmt still drops by the
                                            // tax.
                                            if (tariffAmt > roomTaxAmt)
                                            {
                                                tariffAmt = tariffAmt - roomTaxAmt;
                                                finalAmt = finalAmt - roomTaxAmt;
                                                if (Base_Currency_Id != curId)
                                                {
                                                    if (convRate != 0)
                                                        C_FORN_TARIFF = C_FORN_TARIFF - (roomTaxAmt / convRate);
                                                }
                                            }
                                            else
                                            {
                                                tariffAmt = 0;
                                                finalAmt = finalAmt - roomTaxAmt;
                                            }

                                            // Second stage; under GST with x20Ind 2 the extra
                                            // charge is included in the basis, otherwise 0 is
                                            // passed.
                                            if (gstTaxAppl && x20Ind == 2)
                                                roomTaxAmt = objTaxCalc.fnTaxCalculationBackwards(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, " ", 0L, roomNo, regNo, null, 0L, tarDiscAmt, upgRackAmt * convRate, true, extraChrg, taxApplInd, taxIdExempted, 0, 1, "", 1d, 0, 0, bCreateForReservation, 0);
                                            else
                                                roomTaxAmt = objTaxCalc.fnTaxCalculationBackwards(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, " ", 0L, roomNo, regNo, null, 0L, tarDiscAmt, upgRackAmt * convRate, true, 0d, taxApplInd, taxIdExempted, 0, 1, "", 1d, 0, 0, bCreateForReservation, 0);

                                            DtTaxArry = new DataTable();
                                            DtTaxArry = objTaxCalc.DTTAXARRAY;
                                        }
                                    }
                                    else
                                    {
                                        // Without a structure, the rounded converted upgrade rack
                                        // feeds the structure-less first- and second-stage
                                        // routines, whose results land in DTTROOMTAX.
                                        cls_Com.fnGetRoundOffAmt(upgRackAmt * convRate, Convert.ToInt32(fornRoundOffInd));
                                        convrateValue = cls_Com.WHOLEAMT;
                                        tmpConvRate = 0;
                                        if (convrateValue != "")
                                            tmpConvRate = Convert.ToDouble(convrateValue);

                                        roomTaxAmt = objTaxCalc.FnGetNetTaxPerNewRRT(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, tmpConvRate, extraChrg, tarDiscAmt);
                                        DtTRoomTax = new DataTable();
                                        DtTRoomTax = objTaxCalc.DTTROOMTAX;

                                        if (tariffAmt > roomTaxAmt)
                                        {
                                            tariffAmt = tariffAmt - roomTaxAmt;
                                            finalAmt = finalAmt - roomTaxAmt;
                                            if (Base_Currency_Id != curId)
                                            {
                                                if (convRate != 0)
                                                    C_FORN_TARIFF = C_FORN_TARIFF - (roomTaxAmt / convRate);
                                            }
                                        }
                                        else
                                        {
                                            tariffAmt = 0;
                                            finalAmt = finalAmt - roomTaxAmt;
                                        }

                                        // The second-stage amount is deducted by the shared step
                                        // just after this branch.
                                        roomTaxAmt = objTaxCalc.FnGetNetTaxPerNew1(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, tmpConvRate, extraChrg, tarDiscAmt, true, false);
                                        DtTRoomTax = new DataTable();
                                        DtTRoomTax = objTaxCalc.DTTROOMTAX;
                                    }

                                    // Removes the second-stage tax from either branch; a first
                                    // stage of 100 and second stage of 20 on 1200 leave 1080.
                                    if (tariffAmt > roomTaxAmt)
                                    {
                                        tariffAmt = tariffAmt - roomTaxAmt;
                                        finalAmt = finalAmt - roomTaxAmt;
                                        if (Base_Currency_Id != curId)
                                        {
                                            if (convRate != 0)
                                                C_FORN_TARIFF = C_FORN_TARIFF - (roomTaxAmt / convRate);
                                        }
                                    }
                                    else
                                    {
                                        tariffAmt = 0;
                                        finalAmt = finalAmt - roomTaxAmt;
                                    }
                                }
                                else
                                {
                                    // Non-upgrade inclusive tariffs may be recalculated once:
                                    // regenerateTaxApp drives the structure path and NrRMTMP the
                                    // structure-less path.
                                    bool regenerateTaxApp = false;
                                    bool NrRMTMP = false;
                                    // Each pass saves the starting amounts; if the net tariff ends
                                    // above the rack amount, it restores them and repeats in the
                                    // alternate mode, then stops.
                                    while (true)
                                    {
                                        if (taxStructId != "")
                                        {
                                            // Mode 8 is the normal structure calculation and mode
                                            // 9 is the retry, which skips the first stage and
                                            // disables the flag passed to the second.
                                            if (regenerateTaxApp)
                                                calcMode = 9;
                                            else
                                                calcMode = 8;

                                            // Saved so that a retry restarts from the amounts
                                            // before this pass's deductions.
                                            savedAmt = tariffAmt;
                                            savedFornAmt = C_FORN_TARIFF;
                                            roomTaxAmt = 0;

                                            if (!(taxApplInd == 1 && taxIdExempted == ""))
                                            {
                                                // Mode 9 removes no first-stage tax; mode 8 computes
                                                // it on the rounded converted taxable tariff.
                                                if (calcMode == 9)
                                                    roomTaxAmt = 0;
                                                else
                                                {
                                                    tmpConvRate = 0;
                                                    convrateValue = "";
                                                    cls_Com.fnGetRoundOffAmt(taxableTariff * convRate, Convert.ToInt32(fornRoundOffInd));
                                                    convrateValue = cls_Com.WHOLEAMT;
                                                    if (convrateValue != "")
                                                        tmpConvRate = Convert.ToDouble(convrateValue);

                                                    roomTaxAmt = objTaxCalc.fnTaxCalculationBackwardsRRT(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, tarDiscAmt, tmpConvRate, taxApplInd, taxIdExempted);
                                                    DtTaxArry = new DataTable();
                                                    DtTaxArry = objTaxCalc.DTTAXARRAY;
                                                }

                                                // The first-stage tax is removed here, while the
                                                // second-stage amount is removed by the shared step
                                                // after the branches.
                                                if (tariffAmt > roomTaxAmt)
                                                {
                                                    tariffAmt = tariffAmt - roomTaxAmt;
                                                    finalAmt = finalAmt - roomTaxAmt;
                                                    if (Base_Currency_Id != curId)
                                                    {
                                                        if (convRate != 0)
                                                            C_FORN_TARIFF = C_FORN_TARIFF - (roomTaxAmt / convRate);
                                                    }
                                                }
                                                else
                                                {
                                                    tariffAmt = 0;
                                                    finalAmt = finalAmt - roomTaxAmt;
                                                }

                                                tmpConvRate = 0;
                                                convrateValue = "";
                                                cls_Com.fnGetRoundOffAmt(taxableTariff * convRate, Convert.ToInt32(fornRoundOffInd));
                                                convrateValue = cls_Com.WHOLEAMT;
                                                if (convrateValue != "")
                                                    tmpConvRate = Convert.ToDouble(convrateValue);

                                                // Second stage, with pax, infant and Dyn1 values
                                                // from the row. Mode 9 passes false for the flag and
                                                // 0 for h21Ind, and the extra charge is included
                                                // only under GST with x20Ind 2.
                                                roomTaxAmt = objTaxCalc.fnTaxCalculationBackwards(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, tarDiscAmt, tmpConvRate, calcMode != 9,
                                                                        (gstTaxAppl && x20Ind == 2) ? extraChrg : 0d, taxApplInd, taxIdExempted, tariffInclusiveInd, Convert.ToInt32(chkRow["PAX"].ToString().Trim()),
                                                                        chkRow["Dyn1"].ToString().Trim(), convRate, Convert.ToInt32(chkRow["Infant"].ToString().Trim()) - Convert.ToInt32(chkRow["InfantOnly"].ToString().Trim()),
                                                                        calcMode == 9 ? 0 : h21Ind, bCreateForReservation, 0);
                                                DtTaxArry = new DataTable();
                                                DtTaxArry = objTaxCalc.DTTAXARRAY;

                                                // For monthly rates the backwards tax is swapped for
                                                // a forward tax on the remaining amount. Together
                                                // with the shared deduction below, the net effect is
                                                // that rackTax is removed instead of roomTaxAmt:
                                                // 1000 + 100 - 120 = 980, then 980 - 100 = 880.
                                                if (taxStructId != "" && tariffAmt > roomTaxAmt && rateCat == "M")
                                                {
                                                    double xS_A = 0;
                                                    convrateValue = "";
                                                    // The forward tax basis is the tariff itself when
                                                    // inclusive, otherwise the rounded taxable tariff.
                                                    if (tariffInclusiveInd == 1)
                                                        xS_A = tariffAmt;
                                                    else
                                                    {
                                                        cls_Com.fnGetRoundOffAmt(taxableTariff, Convert.ToInt32(fornRoundOffInd));
                                                        convrateValue = cls_Com.WHOLEAMT;
                                                        if (convrateValue != "")
                                                            xS_A = Convert.ToDouble(convrateValue);
                                                    }

                                                    rackTax = objTaxCalc.fnTaxCalculation(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt - roomTaxAmt, "AMT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, tarDiscAmt,
                                                                                tariffInclusiveInd == 1 ? tariffAmt : xS_A, bCreateForReservation, 0d, 0, taxApplInd, taxIdExempted, Convert.ToInt32(chkRow["PAX"].ToString().Trim()),
                                                                                chkRow["Dyn1"].ToString().Trim(), convRate, "", tariffInclusiveInd, false, "", Convert.ToInt32(chkRow["Infant"].ToString().Trim()), 0d, bCheckIn);
                                                    DtTaxArry = new DataTable();
                                                    DtTaxArry = objTaxCalc.DTTAXARRAY;

                                                    tariffAmt = tariffAmt + roomTaxAmt - rackTax;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no structure, mode 1 runs both structure-less
                                            // stages and mode 2, the retry, skips the first.
                                            if (NrRMTMP)
                                                calcMode = 2;
                                            else
                                                calcMode = 1;

                                            savedAmt = tariffAmt;
                                            savedFornAmt = C_FORN_TARIFF;

                                            if (calcMode == 2)
                                                roomTaxAmt = 0;
                                            else
                                            {
                                                tmpConvRate = 0;
                                                convrateValue = "";
                                                cls_Com.fnGetRoundOffAmt(taxableTariff * convRate, Convert.ToInt32(fornRoundOffInd));
                                                convrateValue = cls_Com.WHOLEAMT;
                                                if (convrateValue != "")
                                                    tmpConvRate = Convert.ToDouble(convrateValue);

                                                // First stage of the structure-less path on the
                                                // rounded converted taxable tariff; its detail is
                                                // read from DTTROOMTAX.
                                                roomTaxAmt = objTaxCalc.FnGetNetTaxPerNewRRT(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, tmpConvRate, extraChrg, tarDiscAmt);
                                                DtTRoomTax = new DataTable();
                                                DtTRoomTax = objTaxCalc.DTTROOMTAX;
                                            }

                                            if (tariffAmt > roomTaxAmt)
                                            {
                                                tariffAmt = tariffAmt - roomTaxAmt;
                                                finalAmt = finalAmt - roomTaxAmt;
                                                if (Base_Currency_Id != curId)
                                                {
                                                    if (convRate != 0)
                                                        C_FORN_TARIFF = C_FORN_TARIFF - (roomTaxAmt / convRate);
                                                }
                                            }
                                            else
                                            {
                                                tariffAmt = 0;
                                                finalAmt = finalAmt - roomTaxAmt;
                                            }

                                            tmpConvRate = 0;
                                            convrateValue = "";
                                            cls_Com.fnGetRoundOffAmt(taxableTariff * convRate, Convert.ToInt32(fornRoundOffInd));
                                            convrateValue = cls_Com.WHOLEAMT;
                                            if (convrateValue != "")
                                                tmpConvRate = Convert.ToDouble(convrateValue);

                                            // The last two flags are true/false in mode 1 and
                                            // false/true in mode 2, so the routine knows whether
                                            // this is the retry.
                                            roomTaxAmt = objTaxCalc.FnGetNetTaxPerNew1(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, tmpConvRate, extraChrg, tarDiscAmt, calcMode != 2, calcMode == 2);
                                            DtTRoomTax = new DataTable();
                                            DtTRoomTax = objTaxCalc.DTTROOMTAX;
                                        }

                                        // This deduction serves both branches and removes the
                                        // second-stage tax they computed.
                                        if (tariffAmt > roomTaxAmt)
                                        {
                                            tariffAmt = tariffAmt - roomTaxAmt;
                                            finalAmt = finalAmt - roomTaxAmt;
                                            if (Base_Currency_Id != curId)
                                            {
                                                if (convRate != 0)
                                                    C_FORN_TARIFF = C_FORN_TARIFF - (roomTaxAmt / convRate);
                                            }
                                        }
                                        else
                                        {
                                            tariffAmt = 0;
                                            finalAmt = finalAmt - roomTaxAmt;
                                        }

                                        // The rounded converted taxable tariff is the ceiling the
                                        // net tariff should not exceed after tax removal.
                                        double rackAmt = 0;
                                        convrateValue = "";
                                        cls_Com.fnGetRoundOffAmt(taxableTariff * convRate, Convert.ToInt32(fornRoundOffInd));
                                        convrateValue = cls_Com.WHOLEAMT;
                                        if (convrateValue != "")
                                            rackAmt = Convert.ToDouble(convrateValue);

                                        // The structure-less path is retried once in mode 2. It
                                        // restores the saved amounts and clears taxStructId, so
                                        // the retry and the later posting use the structure-less
                                        // tables.
                                        if (tariffAmt > rackAmt && calcMode == 1)
                                        {
                                            calcMode = 2;
                                            tariffAmt = savedAmt;
                                            C_FORN_TARIFF = savedFornAmt;
                                            taxStructId = "";
                                            NrRMTMP = true;
                                        }
                                        else
                                        {
                                            // Only a mode 8 result above the rack triggers a
                                            // retry; any other outcome, including either retry
                                            // mode, ends the loop.
                                            if (!(tariffAmt > rackAmt && calcMode == 8))
                                                break;

                                            // The retry restores the amounts and switches to mode
                                            // 9 for the structure path.
                                            calcMode = 9;
                                            tariffAmt = savedAmt;
                                            C_FORN_TARIFF = savedFornAmt;
                                            regenerateTaxApp = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Exclusive or zero tariffs skip tax removal, but a base-currency
                                // row with a zero rate still gets a rate of 1.
                                if (Base_Currency_Id == curId)
                                {
                                    if (convRate == 0)
                                        convRate = 1;
                                }
                            }
                            /////Tax Working

                            /////Extra Charge Tax Working
                            if (paxWiseCharge == 1)
                            {
                                // Pax-wise rows recompute the extra charge and its rack from the
                                // counts; when folding was applied, paxWiseCharge is 0 and the
                                // else branch clears them.
                                xA = 0; xC = 0; xC1 = 0; xC2 = 0;

                                if (chkRow["Extra_Adult_Nos"].ToString().Trim() != "")
                                    xA = Convert.ToDouble(chkRow["Extra_Adult_Nos"].ToString().Trim());

                                if (chkRow["Extra_Child_No"].ToString().Trim() != "")
                                    xC = Convert.ToDouble(chkRow["Extra_Child_No"].ToString().Trim());

                                extraChrg = (xA * extraAdultChrg) + (xC * extraChildChrg);
                                extraRackAmt = (xA * extraAdultRack) + (xC * extraChildRack);

                                if (childCatInd == 2 || childCatInd == 3)
                                {
                                    if (chkRow["Extra_Child2_No"].ToString().Trim() != "")
                                        xC1 = Convert.ToDouble(chkRow["Extra_Child2_No"].ToString().Trim());

                                    if (chkRow["Extra_Child3_No"].ToString().Trim() != "")
                                        xC2 = Convert.ToDouble(chkRow["Extra_Child3_No"].ToString().Trim());

                                    extraChrg = extraChrg + (xC1 * extraChild2Chrg) + (xC2 * extraChild3Chrg);
                                    extraRackAmt = extraRackAmt + (xC1 * extraChild2Rack) + (xC2 * extraChild3Rack);
                                }

                                // Without rack rates, the extra charge itself serves as its rack.
                                if (extraRackAmt == 0)
                                    extraRackAmt = extraChrg;

                                // An inclusive tariff with a positive extra charge also has tax
                                // taken out of the extra charge.
                                if (tariffInclusiveInd == 1 && extraChrg > 0)
                                {
                                    // With an extra structure, mode 12 is the normal pass and mode
                                    // 13 the single retry used when the net extra stays above its
                                    // rack.
                                    if (extraTaxStructId != "")
                                    {
                                        calcMode = 12;
                                        savedAmt = extraChrg;
                                        // The rack is raised to the charge so that the retry test
                                        // compares against at least the gross extra.
                                        if (extraRackAmt < extraChrg)
                                            extraRackAmt = extraChrg;

                                        while (true)
                                        {
                                            extraTaxAmt = 0;
                                            // Extra-charge tax is skipped entirely for
                                            // tax-applicable guest types.
                                            if (taxApplInd != 1)
                                            {
                                                double extraRackConv = 0;

                                                if (calcMode == 13)
                                                    extraTaxAmt = 0;
                                                else
                                                {
                                                    convrateValue = "";
                                                    cls_Com.fnGetRoundOffAmt(extraRackAmt * convRate, Convert.ToInt32(fornRoundOffInd));
                                                    convrateValue = cls_Com.WHOLEAMT;
                                                    if (convrateValue != "")
                                                        extraRackConv = Convert.ToDouble(convrateValue);

                                                    // When the room structure is marked for rack-rate
                                                    // tax, the basis is the taxable tariff under GST
                                                    // with x20Ind 1, otherwise the rounded converted
                                                    // extra rack.
                                                    if (fnConsiderRackRateForTaxCalculation(SqlCon, SqlCmd, OrlCon, OrlCmd, taxStructId))
                                                        extraTaxAmt = objTaxCalc.fnTaxCalculationBackwardsRRT(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "E", "C", extraTaxStructId, extraChrg, "EXT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d, (gstTaxAppl && x20Ind == 1) ? taxableTariff : extraRackConv, 0, "");
                                                    else
                                                        extraTaxAmt = objTaxCalc.fnTaxCalculationBackwardsRRT(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "E", "C", extraTaxStructId, extraChrg, "EXT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d, extraRackConv, 0, "");

                                                    DtTaxArry = new DataTable();
                                                    DtTaxArry = objTaxCalc.DTTAXARRAY;
                                                }

                                                // The extra charge is clamped at zero if the tax
                                                // reaches it.
                                                if (extraChrg > extraTaxAmt)
                                                    extraChrg = extraChrg - extraTaxAmt;
                                                else
                                                    extraChrg = 0;

                                                extraRackConv = 0;
                                                convrateValue = "";
                                                cls_Com.fnGetRoundOffAmt(extraRackAmt * convRate, Convert.ToInt32(fornRoundOffInd));
                                                convrateValue = cls_Com.WHOLEAMT;
                                                if (convrateValue != "")
                                                    extraRackConv = Convert.ToDouble(convrateValue);

                                                // The GST basis for the second stage is C_TARIFF
                                                // less the current extra charge for x20Ind 1, and
                                                // the full C_TARIFF for x20Ind 2.
                                                double extraTaxOnAmt = 0;
                                                if (gstTaxAppl)
                                                {
                                                    if (x20Ind == 1)
                                                        extraTaxOnAmt = C_TARIFF - extraChrg;
                                                    else if (x20Ind == 2)
                                                        extraTaxOnAmt = C_TARIFF;
                                                }

                                                // Second stage of the extra tax; mode 13 passes
                                                // false for the flag.
                                                extraTaxAmt = objTaxCalc.fnTaxCalculationBackwards(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "E", "C", extraTaxStructId, extraChrg, "EXT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d, extraRackConv, calcMode != 13, extraTaxOnAmt, 0, "", 0, 1, "", 1d, 0, 0, bCreateForReservation, 0);
                                                DtTaxArry = new DataTable();
                                                DtTaxArry = objTaxCalc.DTTAXARRAY;

                                                if (extraChrg > extraTaxAmt)
                                                    extraChrg = extraChrg - extraTaxAmt;
                                                else
                                                    extraChrg = 0;

                                                // Monthly rates swap the backwards tax for a forward
                                                // tax on the remaining extra, in the same way as the
                                                // room tax.
                                                if (extraTaxStructId != "" && extraChrg > extraTaxAmt && rateCat == "M")
                                                {
                                                    extraRackConv = 0;
                                                    convrateValue = "";
                                                    if (tariffInclusiveInd == 1)
                                                        extraRackConv = extraChrg;
                                                    else
                                                    {
                                                        cls_Com.fnGetRoundOffAmt(extraRackAmt * convRate, Convert.ToInt32(fornRoundOffInd));
                                                        convrateValue = cls_Com.WHOLEAMT;
                                                        if (convrateValue != "")
                                                            extraRackConv = Convert.ToDouble(convrateValue);
                                                    }

                                                    rackTax = objTaxCalc.fnTaxCalculation(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "E", "C", extraTaxStructId, extraChrg - extraTaxAmt, "EXT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d, extraRackConv, bCreateForReservation, 0d, 0, 0, "", 1, "", 1d, "", 0, false, "", 0, 0d, bCheckIn);
                                                    // The tax removed just above is added back and the
                                                    // forward rack tax is removed instead.
                                                    extraChrg = extraChrg + extraTaxAmt - rackTax;
                                                    DtTaxArry = new DataTable();
                                                    DtTaxArry = objTaxCalc.DTTAXARRAY;
                                                }
                                            }

                                            // Only a mode 12 result above the rack retries, from
                                            // the saved gross extra, in mode 13.
                                            if (!(extraChrg > extraRackAmt && calcMode == 12))
                                                break;

                                            calcMode = 13;
                                            extraChrg = savedAmt;
                                        }
                                    }
                                    else
                                    {
                                        // Without an extra structure, mode 1 uses the
                                        // structure-less extra tax routines, and mode 2, the
                                        // retry, skips the first stage.
                                        calcMode = 1;
                                        savedAmt = extraChrg;
                                        while (true)
                                        {
                                            if (calcMode == 2)
                                                extraTaxAmt = 0;
                                            else
                                            {
                                                extraTaxAmt = 0;
                                                // First stage; its detail is read from DTTEXTRA.
                                                extraTaxAmt = objTaxCalc.fnCalExtraTaxRRT(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, extraRackAmt, foreignerInd.ToString(), extraChrg, tarDiscAmt, true, extraTaxAmt);
                                                DT_TExtraTax = new DataTable();
                                                DT_TExtraTax = objTaxCalc.DTTEXTRA;
                                            }

                                            if (extraChrg > extraTaxAmt)
                                                extraChrg = extraChrg - extraTaxAmt;
                                            else
                                                extraChrg = 0;

                                            // Mode 2 calls the second stage with the retry flags;
                                            // mode 1 passes l1Ind and the tariff for rack
                                            // handling.
                                            if (calcMode == 2)
                                            {
                                                extraTaxAmt = objTaxCalc.fnCalExtraTax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, extraRackAmt, foreignerInd.ToString(), extraChrg, tarDiscAmt, true, extraTaxAmt, false, true, false, 0d);
                                            }
                                            else
                                            {
                                                bool extraRackAppl = (l1Ind == 1);
                                                extraTaxAmt = objTaxCalc.fnCalExtraTax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, extraRackAmt, foreignerInd.ToString(), extraChrg, tarDiscAmt, true, extraTaxAmt, true, false, extraRackAppl, tariffAmt);
                                            }

                                            if (extraChrg > extraTaxAmt)
                                                extraChrg = extraChrg - extraTaxAmt;
                                            else
                                                extraChrg = 0;

                                            // Only mode 1 retries, when the net extra is still
                                            // above the extra rack.
                                            if (!(extraChrg > extraRackAmt && calcMode == 1))
                                                break;

                                            calcMode = 2;
                                            extraChrg = savedAmt;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Non-pax-wise rows have no extra charge, which also skips all
                                // extra postings and extra taxes later.
                                extraChrg = 0;
                                extraRackAmt = 0;
                            }

                            // The upgrade rack is fetched again, with d21Ind replaced by 0, before
                            // the forward tax calculation.
                            if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                            {
                                if (!fnGetUpgradeRmTyRack(SqlCon, SqlCmd, OrlCon, OrlCmd, d2Ind, c_Ac_Dt, chkRow["Upgrade_Room_Ty_Id"].ToString().Trim(), rateTyId, curId, Convert.ToInt32(tariffOccupFor), ref upgRackAmt, 0))
                                {
                                    fnGetUpgradeRmTyRack(SqlCon, SqlCmd, OrlCon, OrlCmd, d2Ind, c_Ac_Dt, chkRow["Upgrade_Room_Ty_Id"].ToString().Trim(), "R", curId, Convert.ToInt32(tariffOccupFor), ref upgRackAmt, 0);
                                }
                            }

                            if (defTariffChrgId == "E" || defTariffChrgId == "N")
                            {
                                taxableTariff = taxableTariff * chargeDays;
                                if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                    upgRackAmt = upgRackAmt * chargeDays;
                            }

                            // rackTariff is taken before currency conversion and is posted as
                            // Final_Amt in the guest charge row.
                            rackTariff = taxableTariff;

                            // For foreign currencies, the taxable tariff and upgrade rack are
                            // converted to local money and rounded by the configured mode.
                            if (curId != Base_Currency_Id)
                            {
                                cls_Com.fnGetRoundOffAmt(taxableTariff * convRate, Convert.ToInt32(fornRoundOffInd));
                                if (cls_Com.WHOLEAMT != "")
                                    taxableTariff = Convert.ToDouble(cls_Com.WHOLEAMT);
                                else
                                    taxableTariff = 0;

                                if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                {
                                    cls_Com.fnGetRoundOffAmt(upgRackAmt * convRate, Convert.ToInt32(fornRoundOffInd));
                                    if (cls_Com.WHOLEAMT != "")
                                        upgRackAmt = Convert.ToDouble(cls_Com.WHOLEAMT);
                                    else
                                        upgRackAmt = 0;
                                }
                            }

                            if (defTariffChrgId == "E" || defTariffChrgId == "N")
                            {
                                extraChrg = extraChrg * chargeDays;
                                extraRackAmt = extraRackAmt * chargeDays;
                            }

                            // Unless f22Ind is 1, the taxable tariff is raised to the net tariff:
                            // a rack of 2000 with a net of 2500 gives 2500.
                            if (f22Ind != 1)
                            {
                                if (tariffAmt > taxableTariff)
                                    taxableTariff = tariffAmt;
                            }

                            // The upgrade rack is raised to the net tariff in the same way.
                            if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                            {
                                if (tariffAmt > upgRackAmt)
                                    upgRackAmt = tariffAmt;
                            }

                            /////Tax Calculation
                            roomTaxCalcAmt = 0;
                            // The forward tax calculation fills the result tables that the posting
                            // regions read. Structure-based results go to DtTaxArry, and
                            // structure-less ones to DtTRoom and DT_TExtraTax.
                            if (taxStructId != "")
                            {
                                if (!(taxApplInd == 1 && taxIdExempted == ""))
                                {
                                    double taxOnRack = 0;
                                    // Structures marked for rack-rate tax use the rack as the
                                    // basis; the others use the slab path further down.
                                    if (fnConsiderRackRateForTaxCalculation(SqlCon, SqlCmd, OrlCon, OrlCmd, taxStructId))
                                    {
                                        // Upgraded rooms use the upgrade rack, or the net tariff
                                        // for inclusive tariffs, as the rack basis.
                                        if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                        {
                                            taxOnRack = 0;
                                            if (tariffInclusiveInd == 1)
                                                taxOnRack = tariffAmt;
                                            else
                                            {
                                                cls_Com.fnGetRoundOffAmt(upgRackAmt, Convert.ToInt32(fornRoundOffInd));
                                                if (cls_Com.WHOLEAMT != "")
                                                    taxOnRack = Convert.ToDouble(cls_Com.WHOLEAMT);
                                            }

                                            // For inclusive tariffs the basis passed is the
                                            // upgrade rack, or the net tariff when that rack is 0.
                                            double upgTaxOnAmt = 0;
                                            if (tariffInclusiveInd == 1)
                                            {
                                                if (upgRackAmt != 0)
                                                    upgTaxOnAmt = upgRackAmt;
                                                else
                                                    upgTaxOnAmt = tariffAmt;
                                            }
                                            else
                                                upgTaxOnAmt = taxOnRack;

                                            objTaxCalc.fnTaxCalculation(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d, upgTaxOnAmt, bCreateForReservation, 0d, 0, taxApplInd, taxIdExempted,
                                                                        Convert.ToInt32(chkRow["PAX"].ToString().Trim()), chkRow["Dyn1"].ToString().Trim(), convRate, "", tariffInclusiveInd, false, "", Convert.ToInt32(chkRow["Infant"].ToString().Trim()), 0d, bCheckIn);
                                            DtTaxArry = new DataTable();
                                            DtTaxArry = objTaxCalc.DTTAXARRAY;
                                        }
                                        else
                                        {
                                            // Non-upgraded rooms use the taxable tariff directly
                                            // for inclusive tariffs, or its rounded value
                                            // otherwise, and pass the complimentary check.
                                            taxOnRack = 0;
                                            if (tariffInclusiveInd == 1)
                                                taxOnRack = taxableTariff;
                                            else
                                            {
                                                cls_Com.fnGetRoundOffAmt(taxableTariff, Convert.ToInt32(fornRoundOffInd));
                                                if (cls_Com.WHOLEAMT != "")
                                                    taxOnRack = Convert.ToDouble(cls_Com.WHOLEAMT);
                                            }

                                            objTaxCalc.fnTaxCalculation(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d, taxOnRack, bCreateForReservation, 0d, 0, taxApplInd, taxIdExempted,
                                                                        Convert.ToInt32(chkRow["PAX"].ToString().Trim()), chkRow["Dyn1"].ToString().Trim(), convRate, "", tariffInclusiveInd,
                                                                        fnCheckComplimentary(SqlCon, SqlCmd, OrlCon, OrlCmd, chkRow["Guest_Ty_Id"].ToString().Trim()), "", Convert.ToInt32(chkRow["Infant"].ToString().Trim()), 0d, bCheckIn);
                                            DtTaxArry = new DataTable();
                                            DtTaxArry = objTaxCalc.DTTAXARRAY;
                                        }
                                    }
                                    else
                                    {
                                        // The slab path: only its result is kept in roomTaxCalcAmt
                                        // for the rounding variance.
                                        taxOnRack = 0;
                                        if (tariffInclusiveInd == 1)
                                            taxOnRack = tariffAmt;
                                        else
                                        {
                                            cls_Com.fnGetRoundOffAmt(taxableTariff, Convert.ToInt32(fornRoundOffInd));
                                            if (cls_Com.WHOLEAMT != "")
                                                taxOnRack = Convert.ToDouble(cls_Com.WHOLEAMT);
                                        }

                                        // With slab structures and inclusive tariffs, the
                                        // inclusive tax already removed is passed as a slab
                                        // amount; under GST with x20Ind 2 the extra charge and its
                                        // tax are added.
                                        double slabTaxAmt = 0;
                                        if (fncheckSlabAppl(SqlCon, SqlCmd, OrlCon, OrlCmd, taxStructId) && tariffInclusiveInd == 1)
                                            slabTaxAmt = roomTaxAmt;
                                        if (gstTaxAppl && x20Ind == 2)
                                            slabTaxAmt = slabTaxAmt + extraChrg + extraTaxAmt;

                                        roomTaxCalcAmt = objTaxCalc.fnTaxCalculation(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "C", taxStructId, tariffAmt, "AMT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, tarDiscAmt, taxOnRack, bCreateForReservation, slabTaxAmt, 0, taxApplInd, taxIdExempted,
                                                                    Convert.ToInt32(chkRow["PAX"].ToString().Trim()), chkRow["Dyn1"].ToString().Trim(), convRate, "", tariffInclusiveInd,
                                                                    fnCheckComplimentary(SqlCon, SqlCmd, OrlCon, OrlCmd, chkRow["Guest_Ty_Id"].ToString().Trim()), "", Convert.ToInt32(chkRow["Infant"].ToString().Trim()), 0d, bCheckIn);
                                        DtTaxArry = new DataTable();
                                        DtTaxArry = objTaxCalc.DTTAXARRAY;
                                    }
                                }
                            }
                            else
                            {
                                // Without a structure, the room tax goes through fnCalRoomTax into
                                // DtTRoom; upgraded rooms pass the upgrade rack.
                                if (upgradeRackInd == 1 && chkRow["Upgrade_Room_Ty_Id"].ToString().Trim() != "")
                                {
                                    objTaxCalc.fnCalRoomTax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, upgRackAmt, foreignerInd.ToString(), extraChrg, tarDiscAmt, 0d, 0d);
                                    DtTRoom = new DataTable();
                                    DtTRoom = objTaxCalc.DTTROOM;
                                }
                                else
                                {
                                    // When the slab indicator is on, the removed inclusive tax and
                                    // the bifurcation amount are passed as well.
                                    if (fnCheckTaxSlabInd(SqlCon, SqlCmd, OrlCon, OrlCmd, false))
                                    {
                                        slabAmt = bifurcationAmt;
                                        objTaxCalc.fnCalRoomTax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, taxableTariff, foreignerInd.ToString(), extraChrg, tarDiscAmt, roomTaxAmt, slabAmt);
                                        DtTRoom = new DataTable();
                                        DtTRoom = objTaxCalc.DTTROOM;
                                    }
                                    else
                                    {
                                        objTaxCalc.fnCalRoomTax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), tariffAmt, taxableTariff, foreignerInd.ToString(), extraChrg, tarDiscAmt, 0d, 0d);
                                        DtTRoom = new DataTable();
                                        DtTRoom = objTaxCalc.DTTROOM;
                                    }
                                }

                                // Extra-person tax is only calculated when extras are posted
                                // separately, and only when there is a charge or, with l1Ind, a
                                // rack amount.
                                if (r11Ind == 0)
                                {
                                    if (extraChrg > 0 || (l1Ind == 1 && extraRackAmt > 0))
                                    {
                                        bool extraRackAppl = (l1Ind == 1);
                                        // With l1Ind, the rack amount is passed in place of the
                                        // charge, and the extra rack flag is set.
                                        if (l1Ind == 1)
                                            objTaxCalc.fnCalExtraTax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), extraChrg, taxableTariff, foreignerInd.ToString(), extraRackAmt, 0d, false, 0d, false, false, extraRackAppl, tariffAmt);
                                        else
                                            objTaxCalc.fnCalExtraTax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, taxApplInd.ToString(), extraChrg, taxableTariff, foreignerInd.ToString(), extraChrg, 0d, false, 0d, false, false, extraRackAppl, tariffAmt);
                                        DT_TExtraTax = new DataTable();
                                        DT_TExtraTax = objTaxCalc.DTTEXTRA;
                                    }
                                }
                            }
                            /////Tax Calculation

                            rateCat = "";

                            #region insert Query  -- FC_GUEST_CHR

                            // Guest charge rows are written only for live postings; reservation
                            // and check-in runs only fetch the next serial number.
                            string strRevenue = "";

                            if (!bCreateForReservation && bCheckIn == 0)
                            {
                                // The room bill number is read, incremented and written back in
                                // FC_TRN_SNO for type R; if no counter row exists, regBillNo keeps
                                // its previous value.
                                sqlstr = "Select Trn_SNo from FC_TRN_SNO Where Company_Id = '" + Company_Id.Trim() + "' And Upper(Trn_Ty_Id) = 'R'";
                                DataTable objTrnsNoGstRoom = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                if (objTrnsNoGstRoom != null && objTrnsNoGstRoom.Rows.Count > 0)
                                {
                                    regBillNo = 0;

                                    if (objTrnsNoGstRoom.Rows[0]["Trn_SNo"].ToString().Trim() != "")
                                        regBillNo = Convert.ToInt64(objTrnsNoGstRoom.Rows[0]["Trn_SNo"].ToString().Trim());

                                    regBillNo = regBillNo + 1;
                                    sqlstr = "update FC_TRN_SNO set Trn_SNo = " + regBillNo + " where company_id = '" + Company_Id.Trim() + "' And Upper(Trn_Ty_Id) = 'R'";

                                    msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                }

                                // The columns are collected in a Hashtable for wInsertQry; Add
                                // throws on a duplicate key, so each column is added only once.
                                Hash_Table = new Hashtable();

                                Hash_Table.Add("Company_Id", Company_Id.Trim());
                                Hash_Table.Add("Chr_Trn_Ty_Id", "R");
                                Hash_Table.Add("Chr_Trn_No", regBillNo);
                                Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                Hash_Table.Add("Revenue_Id", "AMT");
                                sqlstr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = 'AMT'";
                                strRevenue = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                // Revenue_Nm is added only when FC_REVENUE has a non-empty name
                                // for AMT.
                                if (strRevenue != null && strRevenue != "")
                                    Hash_Table.Add("Revenue_Nm", strRevenue);

                                Hash_Table.Add("Room_No", roomNo);
                                Hash_Table.Add("Reg_No", regNo);
                                roundVariance = 0;
                                // Under GST, the gap between the removed inclusive tax and the
                                // forward tax is kept only when it lies strictly between -1 and 1:
                                // 180.40 against 180.00 adds 0.40, while a gap of 2.5 is dropped.
                                if (gstTaxAppl && roomTaxAmt != 0 && roomTaxCalcAmt != 0)
                                {
                                    roundVariance = roomTaxAmt - roomTaxCalcAmt;

                                    if (!(roundVariance < 1 && roundVariance > -1))
                                        roundVariance = 0;
                                }

                                // Amounts are rounded to the company decimal limit; Amt includes
                                // the rounding variance.
                                Hash_Table.Add("Discount_Amt", Math.Round(tarDiscAmt, valDecimLimit));
                                Hash_Table.Add("Amt", Math.Round(tariffAmt + roundVariance, valDecimLimit));
                                Hash_Table.Add("Final_Amt", Math.Round(rackTariff, valDecimLimit));

                                // Currency, rate and foreign amount are written only for non-base
                                // currencies.
                                if (curId.Trim() != Base_Currency_Id.Trim())
                                {
                                    Hash_Table.Add("Currency_Id", curId);
                                    Hash_Table.Add("Conv_Rate", convRate);
                                    Hash_Table.Add("Forn_Amt", C_FORN_TARIFF);
                                }

                                Hash_Table.Add("Update_By", userid);
                                Hash_Table.Add("Update_Dt", curDtTm);
                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_GUEST_CHR", Hash_Table);

                                msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                Hash_Table.Clear();

                                // A separate extra-charge bill with its own type E counter is
                                // written only when extras are posted separately and are positive.
                                if (r11Ind == 0 && extraChrg > 0)
                                {
                                    sqlstr = "Select Trn_SNo from FC_TRN_SNO Where Company_Id = '" + Company_Id.Trim() + "' And Upper(Trn_Ty_Id) = 'E'";
                                    DataTable objTrnsNoGstExtraChrg = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                    if (objTrnsNoGstExtraChrg != null && objTrnsNoGstExtraChrg.Rows.Count > 0)
                                    {
                                        extraBillNo = 0;
                                        if (objTrnsNoGstExtraChrg.Rows[0]["Trn_SNo"].ToString().Trim() != "")
                                            extraBillNo = Convert.ToInt64(objTrnsNoGstExtraChrg.Rows[0]["Trn_SNo"].ToString().Trim());

                                        extraBillNo = extraBillNo + 1;

                                        sqlstr = "update FC_TRN_SNO set Trn_SNo = " + extraBillNo + " where company_id = '" + Company_Id.Trim() + "' And Upper(Trn_Ty_Id) = 'E'";

                                        msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    }

                                    Hash_Table = new Hashtable();

                                    Hash_Table.Add("Company_Id", Company_Id.Trim());
                                    Hash_Table.Add("Chr_Trn_Ty_Id", "E");
                                    Hash_Table.Add("Chr_Trn_No", extraBillNo);
                                    Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                    Hash_Table.Add("Revenue_Id", "EXT");
                                    sqlstr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = 'EXT'";
                                    strRevenue = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (strRevenue != null && strRevenue != "")
                                        Hash_Table.Add("Revenue_Nm", strRevenue);

                                    Hash_Table.Add("Room_No", roomNo);
                                    Hash_Table.Add("Reg_No", regNo);
                                    Hash_Table.Add("Amt", Math.Round(extraChrg, valDecimLimit));

                                    if (curId.Trim() != Base_Currency_Id.Trim())
                                    {
                                        Hash_Table.Add("Currency_Id", curId);
                                        Hash_Table.Add("Conv_Rate", convRate);

                                        // The foreign extra amount counts only adults and
                                        // first-category children, using their counts and foreign
                                        // rates from the row.
                                        double Extra_Adult_Frn_Chr = 0, Extra_Child_Frn_Chr = 0;
                                        xA = 0;
                                        xC = 0;

                                        if (chkRow["Extra_Adult_Forn"].ToString().Trim() != "")
                                            Extra_Adult_Frn_Chr = Convert.ToDouble(chkRow["Extra_Adult_Forn"].ToString().Trim());

                                        if (chkRow["Extra_Adult_Nos"].ToString().Trim() != "")
                                            xA = Convert.ToDouble(chkRow["Extra_Adult_Nos"].ToString().Trim());

                                        if (chkRow["Extra_Child_Forn"].ToString().Trim() != "")
                                            Extra_Child_Frn_Chr = Convert.ToDouble(chkRow["Extra_Child_Forn"].ToString().Trim());

                                        if (chkRow["Extra_Child_No"].ToString().Trim() != "")
                                            xC = Convert.ToDouble(chkRow["Extra_Child_No"].ToString().Trim());

                                        Hash_Table.Add("Forn_Amt", Extra_Adult_Frn_Chr * xA + Extra_Child_Frn_Chr * xC);
                                    }
                                    Hash_Table.Add("Update_By", userid);
                                    Hash_Table.Add("Update_Dt", curDtTm);
                                    sqlstr = wsInit.cDbUntility.wInsertQry("FC_GUEST_CHR", Hash_Table);

                                    msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    Hash_Table.Clear();
                                }

                                // The next folio SNo continues from the highest SNo already on
                                // this registration in the live table, or from 0.
                                sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;
                                DataTable checkmaxsno = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (checkmaxsno != null && checkmaxsno.Rows.Count > 0)
                                {
                                    if (checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim() != "")
                                        sno = Convert.ToInt64(checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim());
                                    else
                                        sno = 0;
                                }
                            }
                            else if (bCreateForReservation == false && bCheckIn == 1)
                            {
                                // Check-in runs number their rows from FC_ROOM_TRN_RS1.
                                sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS1 Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;
                                DataTable checkmaxsno = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (checkmaxsno != null && checkmaxsno.Rows.Count > 0)
                                {
                                    if (checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim() != "")
                                        sno = Convert.ToInt64(checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim());
                                    else
                                        sno = 0;
                                }
                            }
                            else
                            {
                                // Reservation runs number from FC_ROOM_TRN_RS and recompute the
                                // rounding variance here, since they skip the guest charge block.
                                sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;
                                DataTable checkmaxsno = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                if (checkmaxsno != null && checkmaxsno.Rows.Count > 0)
                                {
                                    if (checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim() != "")
                                        sno = Convert.ToInt64(checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim());
                                    else
                                        sno = 0;
                                }

                                roundVariance = 0;
                                if (gstTaxAppl && roomTaxAmt != 0 && roomTaxCalcAmt != 0)
                                {
                                    roundVariance = roomTaxAmt - roomTaxCalcAmt;

                                    if (!(roundVariance < 1 && roundVariance > -1))
                                        roundVariance = 0;
                                }
                            }

                            #endregion insert Query  -- FC_GUEST_CHR

                            #region insert Query  -- FC_ROOM_TRN

                            // Every inserted folio row takes the next SNo in sequence; tax, plan
                            // and extra rows continue from this one.
                            sno = sno + 1;

                            Hash_Table = new Hashtable();

                            Hash_Table.Add("Company_Id", Company_Id);
                            Hash_Table.Add("Reg_No", regNo);
                            Hash_Table.Add("SNo", sno);
                            Hash_Table.Add("Split_SNo", 0);
                            Hash_Table.Add("Room_No", roomNo);
                            Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                            Hash_Table.Add("Trn_Ind", "C");
                            Hash_Table.Add("Tax_Id", "AMT");
                            Hash_Table.Add("Revenue_ID", "AMT");
                            sqlstr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = 'AMT'";
                            strRevenue = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (strRevenue != null && strRevenue != "")
                                Hash_Table.Add("Revenue_Nm", strRevenue);

                            // The first day of a multi-day posting carries a note with the number
                            // of days in B_NR.
                            if (dayNo == 1)
                            {
                                if (noOfDays > 1)
                                    Hash_Table.Add("B_NR", "Tariff  posted  for " + noOfDays + " Days");
                            }
                            Hash_Table.Add("DrCr_Ind", 1);

                            // x17Ind moves rounding to the last tax row, so the tariff row carries
                            // no variance.
                            if (x17Ind == 1)
                                roundVariance = 0;

                            // A negative variance is dropped when the net tariff is zero or below,
                            // so Amt is not pushed below zero by rounding.
                            if (roundVariance < 0 && tariffAmt <= 0)
                                roundVariance = 0;

                            Hash_Table.Add("Amt", Math.Round(tariffAmt + roundVariance, valDecimLimit));
                            Hash_Table.Add("Disc_Amt", Math.Round(tarDiscAmt, valDecimLimit));
                            // A negative final amount is recorded as Tips_Amt, as a positive
                            // value, when m10Ind is on.
                            if (finalAmt < 0 && m10Ind == 1)
                            {
                                Hash_Table.Add("Tips_Amt", Math.Round(Math.Abs(finalAmt), valDecimLimit));
                            }
                            Hash_Table.Add("Ref_Trn_Ty_Id", "R");
                            Hash_Table.Add("Ref_Bill_No", regBillNo);

                            // With K_Ind 1, the split bill number comes from the row key: the part
                            // before the first 'G', so "3G12" gives 3; an empty part gives 0.
                            if (K_Ind == 1)
                            {
                                string ssLect = chkRow["Key"].ToString().Trim();
                                string[] varSplit;
                                varSplit = ssLect.Split('G');
                                int splBillKey = 0;
                                if (varSplit.Length > 0)
                                {
                                    if (varSplit[0].Trim() != "")
                                        splBillKey = Convert.ToInt32(varSplit[0].Trim());
                                }

                                splitBillNo = fnRetSplitNo(SqlCon, SqlCmd, OrlCon, OrlCmd, regNo, splBillKey);
                                Hash_Table.Add("Split_Bill_SNo", splitBillNo);
                            }
                            else
                            {
                                // Without split billing, every row goes to split bill 1.
                                splitBillNo = 1;
                                Hash_Table.Add("Split_Bill_SNo", 1);
                            }

                            if (curId != Base_Currency_Id)
                            {
                                Hash_Table.Add("Currency_ID", curId);
                                Hash_Table.Add("Conv_Rate", convRate);
                                Hash_Table.Add("Forn_Amt", C_FORN_TARIFF);
                            }

                            Hash_Table.Add("Update_By", userid);
                            Hash_Table.Add("Update_Dt", curDtTm);
                            // The target table follows the run type: FC_ROOM_TRN_RS for
                            // reservations, FC_ROOM_TRN_RS1 for check-in runs, and FC_ROOM_TRN
                            // otherwise.
                            if (bCreateForReservation)
                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                            else if (bCreateForReservation == false && bCheckIn == 1)
                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                            else
                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);

                            msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            Hash_Table.Clear();

                            #endregion insert Query  -- FC_ROOM_TRN

                            #region insert Query  -- FC_ROOM_TRN - TAX

                            // Holds each tax row's amount before rounding; it is also the source
                            // of the foreign amount.
                            double Tmp_Amt = 0;

                            // Structure-based taxes are posted from DtTaxArry, the
                            // exempt-without-list case from DtTRoom, and the structure-less case
                            // from DtTRoom with its own column names.
                            if (taxStructId != "")
                            {
                                if (!(taxApplInd == 1 && taxIdExempted == ""))
                                {
                                    if (DtTaxArry != null && DtTaxArry.Rows.Count > 0)
                                    {
                                        // lastTaxIdx is the last row with a tax id; that row
                                        // receives the x17 rounding adjustment.
                                        for (int tax = 0; tax < DtTaxArry.Rows.Count; tax++)
                                        {
                                            if (DtTaxArry.Rows[tax]["TaxId"].ToString().Trim() != "")
                                            {
                                                lastTaxIdx = tax;
                                            }
                                        }

                                        for (int tax = 0; tax < DtTaxArry.Rows.Count; tax++)
                                        {
                                            double rowTaxAmt = 0;
                                            if (DtTaxArry.Rows[tax]["TaxAmount"].ToString().Trim() != "")
                                                rowTaxAmt = Convert.ToDouble(DtTaxArry.Rows[tax]["TaxAmount"].ToString().Trim());

                                            // Rows are posted when they have a tax id and a
                                            // nonzero amount; under GST every row is posted,
                                            // including zero amounts.
                                            if ((DtTaxArry.Rows[tax]["TaxId"].ToString().Trim() != "" && rowTaxAmt != 0) || gstTaxAppl)
                                            {
                                                sno = sno + 1;
                                                Hash_Table = new Hashtable();

                                                Hash_Table.Add("Company_Id", Company_Id.Trim());
                                                Hash_Table.Add("REg_No", regNo);
                                                Hash_Table.Add("SNo", sno);
                                                Hash_Table.Add("Split_SNo", 0);
                                                Hash_Table.Add("Room_No", roomNo);
                                                Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                                Hash_Table.Add("Trn_Ind", "C");
                                                Hash_Table.Add("Tax_Id", "AMT");

                                                // T_Id is written only when bCheckIn is 0.
                                                if (bCheckIn == 0)
                                                    Hash_Table.Add("T_Id", DtTaxArry.Rows[tax]["TaxId"].ToString().Trim());

                                                // The tax's revenue id and name are looked up per
                                                // row and written as Revenue_ID and Revenue_Nm.
                                                sqlstr = "Select Revenue_Id From FO_TAX Where Company_Id = '" + Company_Id.Trim() + "' and Tax_Id = '" + DtTaxArry.Rows[tax]["TaxId"].ToString().Trim() + "'";
                                                revId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                                sqlstr = "Select Revenue_Nm From FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + revId + "'";
                                                revNm = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                                // When BB_Ind is "1", the row's Tax_Id becomes the
                                                // tax's revenue id; the existing key is removed
                                                // first so Add does not throw.
                                                if (DtTaxArry.Rows[tax]["BB_Ind"].ToString().Trim() == "1")
                                                {
                                                    if (Hash_Table.Contains("Tax_Id"))
                                                        Hash_Table.Remove("Tax_Id");
                                                    Hash_Table.Add("Tax_Id", revId);
                                                }

                                                Hash_Table.Add("Revenue_ID", revId);
                                                Hash_Table.Add("Revenue_Nm", revNm);
                                                Hash_Table.Add("DrCr_Ind", 1);
                                                Tmp_Amt = 0;

                                                if (DtTaxArry.Rows[tax]["TaxAmount"].ToString().Trim() != "")
                                                    Tmp_Amt = Convert.ToDouble(DtTaxArry.Rows[tax]["TaxAmount"].ToString().Trim());

                                                // For an inclusive tariff with x17Ind on, the last
                                                // tax row absorbs the leftover so that tariff,
                                                // taxes, plan and package add back up to the gross
                                                // C_TARIFF.
                                                if (tariffInclusiveInd == 1 && x17Ind == 1 && tax == lastTaxIdx)
                                                {
                                                    // Tax ids with Tax_Per 0 and nonzero A_Ind in this
                                                    // structure count as exempt in the leftover sum.
                                                    sqlstr = "select tax_Id from FO_TAX_STRUCTURE_DETAIL Where Company_Id='" + Company_Id.Trim() + "' and Tax_Struct_Id ='" + taxStructId + "' and Tax_Per = 0 and isnull(A_Ind,0) <> 0";
                                                    DataTable dt = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                                    double Tdiff = 0;
                                                    // Tdiff sums the rounded tax amounts up to and
                                                    // including the last row.
                                                    for (int i = 0; i <= tax; i++)
                                                    {
                                                        Tdiff += Math.Round(Convert.ToDouble(DtTaxArry.Rows[i]["TaxAmount"].ToString().Trim()), valDecimLimit);

                                                        if (x23Ind == 0)
                                                        {
                                                            DataView dv = new DataView(dt);
                                                            dv.RowFilter = "tax_id='" + DtTaxArry.Rows[i]["TaxId"].ToString().Trim() + "'";

                                                            if (dv.Count > 0)
                                                            {
                                                                exemptTaxAmt = exemptTaxAmt + Math.Round(Convert.ToDouble(DtTaxArry.Rows[i]["TaxAmount"].ToString().Trim()), valDecimLimit);
                                                            }
                                                        }
                                                    }
                                                    // Example: with C_TARIFF 2360, no discount, a net of
                                                    // 2000 and taxes of 359.98, the leftover is 0.02 and
                                                    // is added to the last row.
                                                    taxDiff = Math.Round(C_TARIFF + exemptTaxAmt - tarDiscAmt - (tariffAmt + Tdiff + (qqInd == 1 ? planChrgAmt : 0) + (m10Ind == 1 ? pkgAmt : 0)), valDecimLimit);
                                                    // Only a leftover strictly between -2 and 2 is
                                                    // absorbed; larger gaps post the plain rounded tax.
                                                    if (taxDiff > -2 && taxDiff < 2)
                                                    {
                                                        Hash_Table.Add("Amt", Math.Round(Tmp_Amt, valDecimLimit) + taxDiff);
                                                    }
                                                    else
                                                    {
                                                        Hash_Table.Add("Amt", Math.Round(Tmp_Amt, valDecimLimit));
                                                    }
                                                }
                                                else
                                                {
                                                    Hash_Table.Add("Amt", Math.Round(Tmp_Amt, valDecimLimit));
                                                }

                                                Hash_Table.Add("Ref_Trn_Ty_Id", "R");
                                                Hash_Table.Add("Ref_Bill_No", regBillNo);
                                                Hash_Table.Add("Split_Bill_SNo", splitBillNo);
                                                Hash_Table.Add("Update_By", userid);
                                                Hash_Table.Add("Update_Dt", curDtTm);

                                                // With taxDetailInd on, the tax base is also written
                                                // into Forn_Amt along with the percentage.
                                                if (taxDetailInd == 1)
                                                {
                                                    Hash_Table.Add("Forn_Amt", DtTaxArry.Rows[tax]["TaxOnAmount"].ToString().Trim());
                                                    Hash_Table.Add("T_P", DtTaxArry.Rows[tax]["TaxPer"].ToString().Trim());
                                                }

                                                // For a foreign currency, the detail values are
                                                // replaced with the currency, rate and tax divided
                                                // by the rate, or a null foreign amount when the
                                                // rate is 0.
                                                if (curId != Base_Currency_Id)
                                                {
                                                    if (Hash_Table.Contains("Currency_Id"))
                                                        Hash_Table.Remove("Currency_Id");
                                                    if (Hash_Table.Contains("Conv_Rate"))
                                                        Hash_Table.Remove("Conv_Rate");
                                                    if (Hash_Table.Contains("Forn_Amt"))
                                                        Hash_Table.Remove("Forn_Amt");
                                                    Hash_Table.Add("Currency_Id", curId);
                                                    Hash_Table.Add("Conv_Rate", convRate);
                                                    if (convRate != 0)
                                                    {
                                                        Hash_Table.Add("Forn_Amt", Tmp_Amt / convRate);
                                                    }
                                                    else
                                                    {
                                                        Hash_Table.Add("Forn_Amt", null);
                                                    }
                                                }

                                                // The tax base and percentage are always recorded;
                                                // T_P is removed first because taxDetailInd may
                                                // already have added it.
                                                Hash_Table.Add("T_A", DtTaxArry.Rows[tax]["TaxOnAmount"].ToString().Trim());
                                                if (Hash_Table.Contains("T_P"))
                                                    Hash_Table.Remove("T_P");
                                                Hash_Table.Add("T_P", DtTaxArry.Rows[tax]["TaxPer"].ToString().Trim());
                                                // Outside reservations, TAR_TAX_ID is written when
                                                // fnGetGSTApp returns 1 for the row's target tax id.
                                                if (!bCreateForReservation)
                                                {
                                                    gstApp = 0;
                                                    if (DtTaxArry.Rows[tax]["TargetTaxId"].ToString().Trim() != "")
                                                    {
                                                        gstApp = fnGetGSTApp(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, DtTaxArry.Rows[tax]["TargetTaxId"].ToString().Trim());
                                                    }

                                                    if (gstApp == 1)
                                                    {
                                                        if (Hash_Table.Contains("TAR_TAX_ID"))
                                                            Hash_Table.Remove("TAR_TAX_ID");
                                                        Hash_Table.Add("TAR_TAX_ID", DtTaxArry.Rows[tax]["TargetTaxId"].ToString().Trim());
                                                    }
                                                }

                                                // For tax-applicable guests with k_Tax 4, the row is
                                                // posted with a zero amount, a zero percentage and
                                                // TAX_EXMP_TY 2.
                                                if (taxApplInd == 1 && kTax == 4)
                                                {
                                                    if (Hash_Table.Contains("Amt"))
                                                        Hash_Table.Remove("Amt");
                                                    if (Hash_Table.Contains("T_P"))
                                                        Hash_Table.Remove("T_P");
                                                    if (Hash_Table.Contains("TAX_EXMP_TY"))
                                                        Hash_Table.Remove("TAX_EXMP_TY");
                                                    Hash_Table.Add("Amt", 0);
                                                    Hash_Table.Add("T_P", 0);
                                                    Hash_Table.Add("TAX_EXMP_TY", 2);
                                                }
                                                if (bCreateForReservation)
                                                    sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                                                else if (bCreateForReservation == false && bCheckIn == 1)
                                                    sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                                                else
                                                    sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);
                                                msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                                Hash_Table.Clear();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Here the structure exists but the guest is exempt with no
                                    // list, so the rows come from DtTRoom, read with the TaxId and
                                    // TaxAmount column names.
                                    if (DtTRoom != null && DtTRoom.Rows.Count > 0)
                                    {
                                        for (int tax = 0; tax < DtTRoom.Rows.Count; tax++)
                                        {
                                            sno = sno + 1;
                                            Hash_Table = new Hashtable();

                                            Hash_Table.Add("Company_Id", Company_Id);
                                            Hash_Table.Add("REg_No", regNo);
                                            Hash_Table.Add("SNo", sno);
                                            Hash_Table.Add("Split_SNo", 0);
                                            Hash_Table.Add("Room_No", roomNo);
                                            Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                            Hash_Table.Add("Trn_Ind", "C");
                                            Hash_Table.Add("Tax_Id", "AMT");

                                            sqlstr = "Select Revenue_Id From FO_TAX Where Company_Id = '" + Company_Id.Trim() + "' and Tax_Id = '" + DtTRoom.Rows[tax]["TaxId"].ToString().Trim() + "'";
                                            revId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                            sqlstr = "Select Revenue_Nm From FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + revId + "'";
                                            revNm = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                            Hash_Table.Add("Revenue_ID", revId);
                                            Hash_Table.Add("Revenue_Nm", revNm);
                                            Hash_Table.Add("DrCr_Ind", 1);

                                            Tmp_Amt = 0;
                                            if (DtTRoom.Rows[tax]["TaxAmount"].ToString().Trim() != "")
                                                Tmp_Amt = Convert.ToDouble(DtTRoom.Rows[tax]["TaxAmount"].ToString().Trim());

                                            Hash_Table.Add("Amt", Math.Round(Tmp_Amt, valDecimLimit));

                                            Hash_Table.Add("Ref_Trn_Ty_Id", "R");
                                            Hash_Table.Add("Ref_Bill_No", regBillNo);
                                            Hash_Table.Add("Split_Bill_SNo", splitBillNo);
                                            Hash_Table.Add("Update_By", userid);
                                            Hash_Table.Add("Update_Dt", curDtTm);

                                            // The detail columns follow the same rules as the
                                            // structure rows; T_A and T_P are written only for
                                            // live postings.
                                            if (taxDetailInd == 1)
                                            {
                                                Hash_Table.Add("Forn_Amt", DtTRoom.Rows[tax]["Tax_On_Amt"].ToString().Trim());
                                                Hash_Table.Add("T_P", DtTRoom.Rows[tax]["Tax_Per"].ToString().Trim());
                                            }

                                            if (!bCreateForReservation && bCheckIn == 0)
                                            {
                                                Hash_Table.Add("T_A", DtTRoom.Rows[tax]["Tax_On_Amt"].ToString().Trim());
                                                if (Hash_Table.Contains("T_P"))
                                                    Hash_Table.Remove("T_P");
                                                Hash_Table.Add("T_P", DtTRoom.Rows[tax]["Tax_Per"].ToString().Trim());
                                            }

                                            if (bCreateForReservation)
                                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                                            else if (bCreateForReservation == false && bCheckIn == 1)
                                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                                            else
                                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);

                                            msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                            Hash_Table.Clear();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Structure-less room taxes are posted from DtTRoom using its
                                // Tax_Id and Tax_Amt columns.
                                if (DtTRoom != null && DtTRoom.Rows.Count > 0)
                                {
                                    for (int tax = 0; tax < DtTRoom.Rows.Count; tax++)
                                    {
                                        sno = sno + 1;
                                        Hash_Table = new Hashtable();

                                        Hash_Table.Add("Company_Id", Company_Id);
                                        Hash_Table.Add("REg_No", regNo);
                                        Hash_Table.Add("SNo", sno);
                                        Hash_Table.Add("Split_SNo", 0);
                                        Hash_Table.Add("Room_No", roomNo);
                                        Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                        Hash_Table.Add("Trn_Ind", "C");
                                        Hash_Table.Add("Tax_Id", "AMT");

                                        sqlstr = "Select Revenue_Id From FO_TAX Where Company_Id = '" + Company_Id.Trim() + "' and Tax_Id = '" + DtTRoom.Rows[tax]["Tax_Id"].ToString().Trim() + "'";
                                        revId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                        sqlstr = "Select Revenue_Nm From FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + revId + "'";
                                        revNm = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                        Hash_Table.Add("Revenue_ID", revId);
                                        Hash_Table.Add("Revenue_Nm", revNm);
                                        Hash_Table.Add("DrCr_Ind", 1);
                                        // The first day of a multi-day posting also notes the
                                        // number of days on these tax rows.
                                        if (dayNo == 1)
                                        {
                                            if (noOfDays > 1)
                                                Hash_Table.Add("B_NR", "Tariff  posted for " + noOfDays + " Days");
                                        }

                                        Tmp_Amt = 0;
                                        if (DtTRoom.Rows[tax]["Tax_Amt"].ToString().Trim() != "")
                                            Tmp_Amt = Convert.ToDouble(DtTRoom.Rows[tax]["Tax_Amt"].ToString().Trim());

                                        Hash_Table.Add("Amt", Math.Round(Tmp_Amt, valDecimLimit));
                                        Hash_Table.Add("Ref_Trn_Ty_Id", "R");
                                        Hash_Table.Add("Ref_Bill_No", regBillNo);
                                        Hash_Table.Add("Split_Bill_SNo", splitBillNo);
                                        Hash_Table.Add("Update_By", userid);
                                        Hash_Table.Add("Update_Dt", curDtTm);

                                        if (taxDetailInd == 1)
                                        {
                                            Hash_Table.Add("Forn_Amt", DtTRoom.Rows[tax]["Tax_On_Amt"].ToString().Trim());
                                            Hash_Table.Add("T_P", DtTRoom.Rows[tax]["Tax_Per"].ToString().Trim());
                                        }

                                        if (!bCreateForReservation && bCheckIn == 0)
                                        {
                                            Hash_Table.Add("T_A", DtTRoom.Rows[tax]["Tax_On_Amt"].ToString().Trim());
                                            if (Hash_Table.Contains("T_P"))
                                                Hash_Table.Remove("T_P");
                                            Hash_Table.Add("T_P", DtTRoom.Rows[tax]["Tax_Per"].ToString().Trim());
                                        }
                                        if (bCreateForReservation)
                                            sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                                        else if (bCreateForReservation == false && bCheckIn == 1)
                                            sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                                        else
                                            sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);

                                        msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                        Hash_Table.Clear();
                                    }
                                }
                            }

                            #endregion insert Query  -- FC_ROOM_TRN - TAX

                            #region Plan Posting

                            // Inclusive plans are posted by the plan helper after the room rows,
                            // only when a positive plan amount remains.
                            if (planApplInd == 1 && qqInd == 1)
                            {
                                if (planInclusiveInd == 1 && planAmt > 0)
                                {
                                    // The plan tax basis is the taxable tariff for h21Ind 1. Under
                                    // GST with qqInd, it is the net tariff plus the removed slab
                                    // tax and, for x20Ind 2, the extra charge and its tax.
                                    double planTaxOnAmt = 0;
                                    if (h21Ind == 1)
                                        planTaxOnAmt = taxableTariff;
                                    else if (qqInd == 1 && gstInd == 1)
                                        planTaxOnAmt = tariffAmt + ((fncheckSlabAppl(SqlCon, SqlCmd, OrlCon, OrlCmd, taxStructId) && tariffInclusiveInd == 1) ? roomTaxAmt : 0) + ((gstTaxAppl && x20Ind == 2) ? extraChrg + extraTaxAmt : 0);

                                    // x17Ind passes the gross plan charge for rounding; otherwise
                                    // -1 is passed. A false result stops the method.
                                    if (!cls_CrPln.fnNewCreatePlanTrnTax(regNo, roomNo, c_Ac_Dt, planAmt, planFornAmt, planId, C_TRF_CHRG_DAYS, planTaxAmt, planRackAmt, bCreateForReservation, splitBillNo, bCheckIn, planTaxOnAmt, x17Ind == 1 ? planChrgAmt : -1d))
                                    {
                                        return blnRetVal = false;
                                    }

                                    // The plan helper inserts its own rows, so the maximum SNo is
                                    // reread so that the extra rows continue after them.
                                    if (bCreateForReservation)
                                        sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;
                                    else if (bCreateForReservation == false && bCheckIn == 1)
                                        sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS1 Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;
                                    else
                                        sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;

                                    DataTable checkmaxsno = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (checkmaxsno != null && checkmaxsno.Rows.Count > 0)
                                    {
                                        if (checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim() != "")
                                            sno = Convert.ToInt64(checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim());
                                        else
                                            sno = 0;
                                    }
                                }
                            }

                            #endregion Plan Posting

                            #region Extra Charge Posting

                            // Extra charges and their taxes are posted only when r11Ind is 0.
                            if (r11Ind == 0)
                            {
                                if (extraChrg > 0)
                                {
                                    sno = sno + 1;
                                    Hash_Table = new Hashtable();

                                    Hash_Table.Add("Company_Id", Company_Id.Trim());
                                    Hash_Table.Add("Reg_No", regNo);
                                    Hash_Table.Add("SNo", sno);
                                    Hash_Table.Add("Split_SNo", 0);
                                    Hash_Table.Add("Room_No", roomNo);
                                    Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                    Hash_Table.Add("Trn_Ind", "C");
                                    Hash_Table.Add("Tax_Id", "EXT");
                                    Hash_Table.Add("Revenue_ID", "EXT");
                                    sqlstr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = 'EXT'";
                                    strRevenue = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    if (strRevenue != null && strRevenue != "")
                                        Hash_Table.Add("Revenue_Nm", strRevenue);

                                    Hash_Table.Add("DrCr_Ind", 1);
                                    Hash_Table.Add("Amt", Math.Round(extraChrg, valDecimLimit));
                                    // Extra rows reference the type E bill number obtained
                                    // earlier; in reservation and check-in runs that number is not
                                    // renewed.
                                    Hash_Table.Add("Ref_Trn_Ty_Id", "E");
                                    Hash_Table.Add("Ref_Bill_No", extraBillNo);
                                    Hash_Table.Add("Split_Bill_SNo", splitBillNo);

                                    // The foreign amount again counts only adults and
                                    // first-category children.
                                    if (curId.Trim() != Base_Currency_Id.Trim())
                                    {
                                        Hash_Table.Add("Currency_Id", curId);
                                        Hash_Table.Add("Conv_Rate", convRate);

                                        double Extra_Adult_Frn_Chr = 0, Extra_Child_Frn_Chr = 0;
                                        xA = 0;
                                        xC = 0;

                                        if (chkRow["Extra_Adult_Forn"].ToString().Trim() != "")
                                            Extra_Adult_Frn_Chr = Convert.ToDouble(chkRow["Extra_Adult_Forn"].ToString().Trim());

                                        if (chkRow["Extra_Adult_Nos"].ToString().Trim() != "")
                                            xA = Convert.ToDouble(chkRow["Extra_Adult_Nos"].ToString().Trim());

                                        if (chkRow["Extra_Child_Forn"].ToString().Trim() != "")
                                            Extra_Child_Frn_Chr = Convert.ToDouble(chkRow["Extra_Child_Forn"].ToString().Trim());

                                        if (chkRow["Extra_Child_No"].ToString().Trim() != "")
                                            xC = Convert.ToDouble(chkRow["Extra_Child_No"].ToString().Trim());

                                        Hash_Table.Add("Forn_Amt", Extra_Adult_Frn_Chr * xA + Extra_Child_Frn_Chr * xC);
                                    }
                                    Hash_Table.Add("Update_By", userid);
                                    Hash_Table.Add("Update_Dt", curDtTm);
                                    if (bCreateForReservation)
                                        sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                                    else if (bCreateForReservation == false && bCheckIn == 1)
                                        sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                                    else
                                        sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);

                                    msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                    Hash_Table.Clear();
                                }

                                #region Extra Charge Tax

                                // Extra taxes use the extra structure when there is one, otherwise
                                // the DT_TExtraTax results.
                                if (extraChrg > 0)
                                {
                                    if (extraTaxStructId != "")
                                    {
                                        // Tax-applicable guest types get no structure-based extra
                                        // tax.
                                        if (taxApplInd != 1)
                                        {
                                            // Rack-rate structures use the taxable tariff under
                                            // GST with x20Ind 1, otherwise the extra rack, as the
                                            // basis.
                                            if (fnConsiderRackRateForTaxCalculation(SqlCon, SqlCmd, OrlCon, OrlCmd, extraTaxStructId))
                                            {
                                                objTaxCalc.fnTaxCalculation(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "E", "C", extraTaxStructId, extraChrg, "EXT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d,
                                                                            (gstTaxAppl && x20Ind == 1) ? taxableTariff : extraRackAmt, bCreateForReservation, 0d, 0, 0, "", 1, "", 1d, "", 0, false, "", 0, 0d, bCheckIn);
                                                DtTaxArry = new DataTable();
                                                DtTaxArry = objTaxCalc.DTTAXARRAY;
                                            }
                                            else
                                            {
                                                // Otherwise the additional amount passed is the net
                                                // tariff; under GST it is the tariff less the extra
                                                // charge for x20Ind 1, and 0 for x20Ind 0.
                                                double extraTaxOnAmt = tariffAmt;
                                                if (gstTaxAppl && x20Ind == 1)
                                                    extraTaxOnAmt = tariff - extraChrg;
                                                else if (gstTaxAppl && x20Ind == 0)
                                                    extraTaxOnAmt = 0d;

                                                objTaxCalc.fnTaxCalculation(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "E", "C", extraTaxStructId, extraChrg, "EXT", c_Ac_Dt, "", 0L, roomNo, regNo, null, 0L, 0d,
                                                                            extraChrg, bCreateForReservation, extraTaxOnAmt, 0, 0, "", 1, "", 1d, "", 0, false, "", 0, 0d, bCheckIn);
                                                DtTaxArry = new DataTable();
                                                DtTaxArry = objTaxCalc.DTTAXARRAY;
                                            }

                                            // Only rows with a tax id are posted; zero amounts are
                                            // allowed here.
                                            if (DtTaxArry != null && DtTaxArry.Rows.Count > 0)
                                            {
                                                for (int tax = 0; tax < DtTaxArry.Rows.Count; tax++)
                                                {
                                                    if (DtTaxArry.Rows[tax]["TaxId"].ToString().Trim() != "")
                                                    {
                                                        sno = sno + 1;

                                                        Hash_Table = new Hashtable();

                                                        Hash_Table.Add("Company_Id", Company_Id.Trim());
                                                        Hash_Table.Add("REg_No", regNo);
                                                        Hash_Table.Add("SNo", sno);
                                                        Hash_Table.Add("Split_SNo", 0);
                                                        Hash_Table.Add("Room_No", roomNo);
                                                        Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                                        Hash_Table.Add("Trn_Ind", "C");
                                                        Hash_Table.Add("Tax_Id", "EXT");

                                                        if (bCheckIn == 0)
                                                            Hash_Table.Add("T_Id", DtTaxArry.Rows[tax]["TaxId"].ToString().Trim());

                                                        sqlstr = "Select Revenue_Id From FO_TAX Where Company_Id = '" + Company_Id.Trim() + "' and Tax_Id = '" + DtTaxArry.Rows[tax]["TaxId"].ToString().Trim() + "'";
                                                        revId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                                        sqlstr = "Select Revenue_Nm From FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + revId + "'";
                                                        revNm = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                                        if (DtTaxArry.Rows[tax]["BB_Ind"].ToString().Trim() == "1")
                                                        {
                                                            if (Hash_Table.Contains("Tax_Id"))
                                                                Hash_Table.Remove("Tax_Id");
                                                            Hash_Table.Add("Tax_Id", revId);
                                                        }

                                                        Hash_Table.Add("Revenue_ID", revId);
                                                        Hash_Table.Add("Revenue_Nm", revNm);
                                                        Hash_Table.Add("DrCr_Ind", 1);
                                                        Tmp_Amt = 0;

                                                        if (DtTaxArry.Rows[tax]["TaxAmount"].ToString().Trim() != "")
                                                            Tmp_Amt = Convert.ToDouble(DtTaxArry.Rows[tax]["TaxAmount"].ToString().Trim());

                                                        Hash_Table.Add("Amt", Math.Round(Tmp_Amt, valDecimLimit));

                                                        Hash_Table.Add("Ref_Trn_Ty_Id", "E");
                                                        Hash_Table.Add("Ref_Bill_No", extraBillNo);
                                                        Hash_Table.Add("Split_Bill_SNo", splitBillNo);
                                                        Hash_Table.Add("Update_By", userid);
                                                        Hash_Table.Add("Update_Dt", curDtTm);

                                                        if (taxDetailInd == 1)
                                                        {
                                                            Hash_Table.Add("Forn_Amt", DtTaxArry.Rows[tax]["TaxOnAmount"].ToString().Trim());
                                                            Hash_Table.Add("T_P", DtTaxArry.Rows[tax]["TaxPer"].ToString().Trim());
                                                        }

                                                        // Staging tables skip T_A, T_P and Tar_Tax_Id; the
                                                        // live table gets all three.
                                                        if (bCreateForReservation)
                                                            sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                                                        else if (bCreateForReservation == false && bCheckIn == 1)
                                                            sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                                                        else
                                                        {
                                                            Hash_Table.Add("T_A", DtTaxArry.Rows[tax]["TaxOnAmount"].ToString().Trim());
                                                            if (Hash_Table.Contains("T_P"))
                                                                Hash_Table.Remove("T_P");
                                                            Hash_Table.Add("T_P", DtTaxArry.Rows[tax]["TaxPer"].ToString().Trim());

                                                            if (DtTaxArry.Rows[tax]["TargetTaxId"].ToString().Trim() != "")
                                                                Hash_Table.Add("Tar_Tax_Id", DtTaxArry.Rows[tax]["TargetTaxId"].ToString().Trim());

                                                            sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);
                                                        }

                                                        msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                                        Hash_Table.Clear();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Structure-less extra taxes are posted from the DTTEXTRA
                                        // results, with their Tax_Id and Tax_Amt columns.
                                        if (DT_TExtraTax != null && DT_TExtraTax.Rows.Count > 0)
                                        {
                                            for (int tax = 0; tax < DT_TExtraTax.Rows.Count; tax++)
                                            {
                                                sno = sno + 1;
                                                Hash_Table = new Hashtable();

                                                Hash_Table.Add("Company_Id", Company_Id.Trim());
                                                Hash_Table.Add("REg_No", regNo);
                                                Hash_Table.Add("SNo", sno);
                                                Hash_Table.Add("Split_SNo", 0);
                                                Hash_Table.Add("Room_No", roomNo);
                                                Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                                                Hash_Table.Add("Trn_Ind", "C");
                                                Hash_Table.Add("Tax_Id", "EXT");

                                                sqlstr = "Select Revenue_Id From FO_TAX Where Company_Id = '" + Company_Id.Trim() + "' and Tax_Id = '" + DT_TExtraTax.Rows[tax]["Tax_Id"].ToString().Trim() + "'";
                                                revId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                                sqlstr = "Select Revenue_Nm From FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + revId + "'";
                                                revNm = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                                Hash_Table.Add("Revenue_ID", revId);
                                                Hash_Table.Add("Revenue_Nm", revNm);
                                                Hash_Table.Add("DrCr_Ind", 1);
                                                Tmp_Amt = 0;
                                                if (DT_TExtraTax.Rows[tax]["Tax_Amt"].ToString().Trim() != "")
                                                    Tmp_Amt = Convert.ToDouble(DT_TExtraTax.Rows[tax]["Tax_Amt"].ToString().Trim());

                                                Hash_Table.Add("Amt", Math.Round(Tmp_Amt, valDecimLimit));

                                                Hash_Table.Add("Ref_Trn_Ty_Id", "E");
                                                Hash_Table.Add("Ref_Bill_No", extraBillNo);
                                                Hash_Table.Add("Split_Bill_SNo", splitBillNo);
                                                Hash_Table.Add("Update_By", userid);
                                                Hash_Table.Add("Update_Dt", curDtTm);

                                                if (taxDetailInd == 1)
                                                {
                                                    Hash_Table.Add("Forn_Amt", DT_TExtraTax.Rows[tax]["Tax_On_Amt"].ToString().Trim());
                                                    Hash_Table.Add("T_P", DT_TExtraTax.Rows[tax]["Tax_Per"].ToString().Trim());
                                                }

                                                if (bCreateForReservation)
                                                    sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                                                else if (bCreateForReservation == false && bCheckIn == 1)
                                                    sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                                                else
                                                    sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);

                                                msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                                Hash_Table.Clear();
                                            }
                                        }
                                    }
                                }

                                #endregion Extra Charge Tax
                            }

                            #endregion Extra Charge Posting
                        }

                        #region Update End time of  Tariff

                        #region Calculate End Date Time

                        // After the day loop, the next tariff time is worked out once per row.
                        // Mode H uses the day after the account date plus the arrival time.
                        if (defTariffChrgId == "H")
                        {
                            sqlstr = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + c_Ac_Dt + "'),101) AS CURDT";
                            tariffChrDt = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            // The date comes back from CONVERT style 101, so the result is
                            // mm/dd/yyyy followed by the arrival time.
                            tariffChrDt = tariffChrDt + " " + arrivalTm;
                        }
                        else if (defTariffChrgId == "E" || defTariffChrgId == "N" || defTariffChrgId == "Q" || defTariffChrgId == "R" || defTariffChrgId == "U")
                        {
                            // nextDayInd is only assigned in the E and N branch above, so for Q, R
                            // and U the account date is used. Any other mode leaves tariffChrDt as
                            // it was.
                            if (nextDayInd == 1)
                            {
                                sqlstr = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + c_Ac_Dt + "'),101) AS CURDT";
                                tariffChrDt = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            }
                            else
                            {
                                tariffChrDt = c_Ac_Dt;
                            }

                            string chrTime = "";

                            // A dotted time such as "11.00" is written as "11:00".
                            if (tarTime.Contains('.'))
                                chrTime = tarTime.Replace('.', ':');
                            else
                                chrTime = tarTime;

                            tariffChrDt = tariffChrDt + " " + chrTime;
                        }

                        #endregion Calculate End Date Time

                        // A negative final amount from the last pass is posted as its own charge
                        // under f8RevId when m10Ind is on and z18Ind is off.
                        if (finalAmt < 0 && m10Ind == 1 && z18Ind == 0)
                        {
                            if (f8RevId == "")
                                f8RevId = "AMT";

                            // The SNo continues from the current maximum on the table for this run
                            // type.
                            if (bCreateForReservation == false && bCheckIn == 0)
                                sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;
                            else if (bCreateForReservation == false && bCheckIn == 1)
                                sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS1 Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;
                            else
                                sqlstr = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + regNo;

                            DataTable checkmaxsno = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (checkmaxsno != null && checkmaxsno.Rows.Count > 0)
                            {
                                if (checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim() != "")
                                    sno = Convert.ToInt64(checkmaxsno.Rows[0]["MaxSNo"].ToString().Trim());
                                else
                                    sno = 0;
                            }

                            sno = sno + 1;

                            Hash_Table = new Hashtable();

                            Hash_Table.Add("Company_Id", Company_Id.Trim());
                            Hash_Table.Add("Reg_No", regNo);
                            Hash_Table.Add("SNo", sno);
                            Hash_Table.Add("Split_SNo", 0);
                            Hash_Table.Add("Room_No", roomNo);
                            Hash_Table.Add("Trn_Dt", c_Ac_Dt);
                            Hash_Table.Add("Trn_Ind", "C");
                            Hash_Table.Add("Tax_Id", "AMT");
                            Hash_Table.Add("Revenue_ID", f8RevId);
                            sqlstr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + f8RevId + "'";
                            string strRevenue = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (strRevenue != null && strRevenue != "")
                                Hash_Table.Add("Revenue_Nm", strRevenue);

                            Hash_Table.Add("DrCr_Ind", 1);
                            // The posted amount is negative, rounded to valDecimLimit; in a
                            // foreign currency it is divided by the rate when the rate is not 0.
                            Hash_Table.Add("Amt", Math.Round(finalAmt, valDecimLimit));
                            Hash_Table.Add("Ref_Trn_Ty_Id", "R");
                            Hash_Table.Add("Ref_Bill_No", regBillNo);
                            Hash_Table.Add("Split_Bill_SNo", splitBillNo);

                            if (curId.Trim() != Base_Currency_Id.Trim())
                            {
                                Hash_Table.Add("Currency_Id", curId);
                                Hash_Table.Add("Conv_Rate", convRate);
                                if (convRate != 0)
                                    Hash_Table.Add("Forn_Amt", Math.Round(finalAmt / convRate, valDecimLimit));
                            }

                            Hash_Table.Add("Update_By", userid);
                            Hash_Table.Add("Update_Dt", curDtTm);
                            if (bCreateForReservation)
                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", Hash_Table);
                            else if (bCreateForReservation == false && bCheckIn == 1)
                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", Hash_Table);
                            else
                                sqlstr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", Hash_Table);

                            msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            Hash_Table.Clear();

                            // If f8RevId's revenue has a tax structure, an exclusive tax is
                            // calculated on the negative amount, with its results left in
                            // DTTAXARRAY.
                            sqlstr = "Select Tax_structure_Id from FC_REVENUE Where Company_Id='" + Company_Id.Trim() + "' and Revenue_Id ='" + f8RevId + "'";
                            planTaxStructId = objConn.GetStr(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                            if (planTaxStructId != "" && planTaxStructId != null)
                            {
                                objTaxCalc.fnTaxCalculationExcl(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, "R", "F", planTaxStructId, finalAmt, "AMT", c_Ac_Dt, "", regBillNo, roomNo, regNo, null, 0L,
                                                    0d, 0, "", 0d, "", bCreateForReservation, bCheckIn);
                                DtTaxArry = new DataTable();
                                DtTaxArry = objTaxCalc.DTTAXARRAY;
                            }
                        }

                        // FO_CHECKIN is updated only for live postings.
                        if (bCreateForReservation == false && bCheckIn == 0)
                        {
                            // The stored tariff time is formatted as mm/dd/yyyy hh:mi:ss so it can
                            // be compared as a string with sTariffChrDt.
                            sqlstr = " Select convert(varchar,Tariff_Chr_Dt,101) + ' ' + convert(varchar,Tariff_Chr_Dt,108) AS Tariff_Chr_Dt,  Tariff, Conv_Rate, Extra_Adult_Chr,Extra_Child_Chr, Extra_Adult_forn, Extra_Child_forn from FO_CHECKIN where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + regNo;

                            DataTable dtcheckout = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                            if (dtcheckout != null && dtcheckout.Rows.Count > 0)
                            {
                                // For a single posting without split billing, a stored time that
                                // differs from the caller's means another posting has already
                                // moved it, so the method stops.
                                if (bPostTarifSingle && K_Ind != 1)
                                {
                                    if (sTariffChrDt != dtcheckout.Rows[0]["Tariff_Chr_Dt"].ToString().Trim())
                                    {
                                        ErrMsg = "Tariff posted already by other user. Pl Check Again.";
                                        return blnRetVal = false;
                                    }
                                }

                                // Tariff_Chr_Dt is always updated; rate, tariff and extra charges
                                // are added only when the rate has changed.
                                Hash_Table = new Hashtable();

                                Hash_Table.Add("Tariff_Chr_Dt", tariffChrDt);
                                // A blank stored rate counts as 1.
                                double DefConvRt = 1;

                                if (dtcheckout.Rows[0]["Conv_Rate"].ToString().Trim() != "")
                                    DefConvRt = Convert.ToDouble(dtcheckout.Rows[0]["Conv_Rate"].ToString().Trim());

                                // For a foreign currency whose rate has changed, the stored tariff
                                // becomes checkinTariff, the undiscounted daily tariff at the new
                                // rate, and the extras are recomputed from their foreign values.
                                if (Base_Currency_Id != curId && DefConvRt != convRate)
                                {
                                    Hash_Table.Add("Conv_Rate", convRate);
                                    Hash_Table.Add("Tariff", checkinTariff);

                                    if (dtcheckout.Rows[0]["Extra_Adult_forn"].ToString().Trim() != "")
                                    {
                                        Hash_Table.Add("Extra_Adult_Chr", Convert.ToDouble(dtcheckout.Rows[0]["Extra_Adult_forn"].ToString().Trim()) * convRate);
                                    }

                                    if (dtcheckout.Rows[0]["Extra_Child_forn"].ToString().Trim() != "")
                                    {
                                        Hash_Table.Add("Extra_Child_Chr", Convert.ToDouble(dtcheckout.Rows[0]["Extra_Child_forn"].ToString().Trim()) * convRate);
                                    }

                                    // The second and third child extras in FO_CHECKIN_C are
                                    // reconverted only when childCatInd is 2 or 3.
                                    if (childCatInd == 2 || childCatInd == 3)
                                    {
                                        sqlstr = "Select E_C2, E_C3, E_C2_F, E_C3_F from FO_CHECKIN_C where Company_Id = '" + Company_Id.Trim() + "' And R_No = " + regNo;
                                        DataTable dt = objConn.GetDT(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);

                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            if (Base_Currency_Id != curId && DefConvRt != convRate)
                                            {
                                                double Ex_AdChild2_Frn_Chr = 0;
                                                double Ex_AdChild3_Frn_Chr = 0;

                                                if (dt.Rows[0]["E_C2_F"].ToString().Trim() != "")
                                                {
                                                    Ex_AdChild2_Frn_Chr = Convert.ToDouble(dt.Rows[0]["E_C2_F"].ToString().Trim()) * convRate;
                                                }
                                                if (dt.Rows[0]["E_C3_F"].ToString().Trim() != "")
                                                {
                                                    Ex_AdChild3_Frn_Chr = Convert.ToDouble(dt.Rows[0]["E_C3_F"].ToString().Trim()) * convRate;
                                                }
                                                // A blank foreign value gives a local value of 0.
                                                sqlstr = "update FO_CHECKIN_C set E_C2 = " + Ex_AdChild2_Frn_Chr + ", E_C3 = " + Ex_AdChild3_Frn_Chr + " where Company_Id = '" + Company_Id.Trim() + "' and R_No = " + regNo;

                                                msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                            }
                                        }
                                    }
                                }

                                // The update is limited to this company and registration.
                                string str = " Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + regNo;
                                sqlstr = wsInit.cDbUntility.wUpdateQry("FO_CHECKIN", Hash_Table, str);
                                msgCnt = objConn.InsUpdDel(Db_Type, sqlstr, SqlCon, SqlCmd, OrlCon, OrlCmd);
                                Hash_Table.Clear();
                            }
                        }

                        #endregion Update End time of  Tariff
                    }
                }

                // Reached only when every row has been processed without an early return.
                blnRetVal = true;
            }

            catch (Exception ex)
            {
                // Any exception, including a parse failure in a Convert call, ends processing at
                // that point, and only its message is kept in ErrMsg.
                ErrMsg = ex.Message;
            }

            // False unless the loop completed.
            return blnRetVal;

        }
    }
}
