/*
 * Loads room-rate details for a list of reservation or check-in numbers into an in-memory table,
 * running every query either through SqlClient (Db_Type "1") or through the Oracle client. The
 * caller sets COMPANY_ID, REGNOS, ACDT and BASECURID and then calls fnLoadCheckinInfo. That method
 * first fills DTTAXAPPL through fnLoadTaxApplInd and reads the company control flags. For each
 * source row it then applies per-date tariff edits and weekend rates before appending a row to
 * DTCHECKININFO. The helper methods resolve rate categories, declared tariffs, weekday flags,
 * guest-type checks and a taxable pax count, all through the caller's command objects and the
 * shared Company_Id and Y3_Ind fields. prcCalcPayMasterChrAmt separately recomputes a stored
 * balance from two sums.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data;
using System.Data.Common;

namespace WinTariffPosting
{
    /// <summary>
    /// Holds the inputs and outputs of one tariff load as plain fields. Every query quotes
    /// Company_Id directly, so one instance works for one company at a time, and the fields keep
    /// their values between calls.
    /// </summary>
    public class clsPostTariff
    {
        /// <summary>
        /// Company key placed as a quoted literal in every query. It must be non-null before
        /// fnLoadCheckinInfo runs, because fnLoadTaxApplInd calls Trim on it as the first step.
        /// </summary>
        string Company_Id;
        /// <summary>
        /// Accounting date text in month/day/year order. fnChkWeekEndTariffAppl and fnDeclareTariff
        /// take its first part as the month and its second as the day, so mm/dd/yyyy becomes the
        /// key "mmdd", or "yymmdd" when Y3_Ind is 1.
        /// </summary>
        string acdt;
        /// <summary>
        /// Comma-separated registration or reservation numbers pasted straight into an IN (...)
        /// list. An empty string makes fnLoadCheckinInfo stop before any source query runs.
        /// </summary>
        string RegNos;
        /// <summary>
        /// Overwritten from FO_CONT inside fnLoadCheckinInfo. When it is 1, every date key gains a
        /// two-digit year prefix (yymmdd instead of mmdd). When FO_CONT has no row for the company,
        /// the value from before the call stays.
        /// </summary>
        int Y3_Ind;
        /// <summary>
        /// Loaded from FO_CONT together with Y3_Ind and exposed through D2_IND. Inside
        /// fnDeclareTariff, a parameter with the same name hides the property.
        /// </summary>
        int D2_Ind;
        /// <summary>
        /// Base currency id supplied by the caller. A row whose Currency_Id is non-empty and
        /// differs from it is priced in foreign amounts, which are multiplied by Conv_Rate to get
        /// local ones.
        /// </summary>
        string BaseCurId;
        /// <summary>
        /// Result of fnLoadCheckinInfo. It is replaced by a new empty table at the start of every
        /// call, even when the call returns early.
        /// </summary>
        DataTable dtCheckinInfo;
        /// <summary>
        /// Result of fnLoadTaxApplInd, keyed "type~id". It is replaced only when FO_GUEST_INFORM
        /// returns rows for the company; otherwise the earlier table, or null, stays.
        /// </summary>
        DataTable dtTaxAppl;

        /// <summary>
        /// The properties pass straight through to the fields. Setting one triggers no reload, so
        /// changes take effect on the next fnLoadCheckinInfo call.
        /// </summary>
        public string COMPANY_ID
        {
            get
            {
                return Company_Id;
            }
            set
            {
                Company_Id = value;
            }
        }
        public string ACDT
        {
            get
            {
                return acdt;
            }
            set
            {
                acdt = value;
            }
        }
        public string REGNOS
        {
            get
            {
                return RegNos;
            }
            set
            {
                RegNos = value;
            }
        }
        /// <summary>
        /// Writable from outside, but fnLoadCheckinInfo overwrites it from FO_CONT whenever that
        /// table has a row for the company. A value set by the caller therefore only survives when
        /// that row is absent.
        /// </summary>
        public int Y3_IND
        {
            get
            {
                return Y3_Ind;
            }
            set
            {
                Y3_Ind = value;
            }
        }
        public int D2_IND
        {
            get
            {
                return D2_Ind;
            }
            set
            {
                D2_Ind = value;
            }
        }
        public string BASECURID
        {
            get
            {
                return BaseCurId;
            }
            set
            {
                BaseCurId = value;
            }
        }
        public DataTable DTCHECKININFO
        {
            get
            {
                return dtCheckinInfo;
            }
            set
            {
                dtCheckinInfo = value;
            }
        }
        public DataTable DTTAXAPPL
        {
            get
            {
                return dtTaxAppl;
            }
            set
            {
                dtTaxAppl = value;
            }
        }
        /// <summary>
        /// Fills DTCHECKININFO with one row per source row for the numbers in REGNOS. sTableName
        /// only matters as empty or non-empty: non-empty reads FO_RESERVE, and empty reads
        /// FO_CHECKIN, which K_Ind 1 expands to one row per FO_CHECKIN_DET entry. c_Ac_Dt drives
        /// the Dyn1 time rules and the choice of tariff-edit date. The return value is false on
        /// every path, so the outcome is read from DTCHECKININFO.
        /// </summary>
        public bool fnLoadCheckinInfo(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string sTableName, int K_Ind, string c_Ac_Dt = "")
        {
            // Columns added by name default to the string type, so every amount and count written
            // below is stored as text. Readers of DTCHECKININFO must convert the values back to
            // numbers.
            dtCheckinInfo = new DataTable();
            dtCheckinInfo.Columns.Add("Key");
            dtCheckinInfo.Columns.Add("Reg_No");
            dtCheckinInfo.Columns.Add("Tariff");
            dtCheckinInfo.Columns.Add("Tariff_Disc_Per");
            dtCheckinInfo.Columns.Add("Tariff_Disc_Amt");
            dtCheckinInfo.Columns.Add("Plan_Id");
            dtCheckinInfo.Columns.Add("Plan_Amt");
            dtCheckinInfo.Columns.Add("Extra_Adult_Chrg");
            dtCheckinInfo.Columns.Add("Extra_Child_Chrg");
            dtCheckinInfo.Columns.Add("Tariff_Chrg_Dt");
            dtCheckinInfo.Columns.Add("Foreigner_Ind");
            dtCheckinInfo.Columns.Add("Room_Ty_Id");
            dtCheckinInfo.Columns.Add("Room_No");
            dtCheckinInfo.Columns.Add("Guest_Ty_Id");
            dtCheckinInfo.Columns.Add("Currency_Id");
            dtCheckinInfo.Columns.Add("Tariff_Forn");
            dtCheckinInfo.Columns.Add("Extra_Adult_Forn");
            dtCheckinInfo.Columns.Add("Extra_Child_Forn");
            dtCheckinInfo.Columns.Add("Tariff_Occup_For");
            dtCheckinInfo.Columns.Add("Rate_Ty_Id");
            dtCheckinInfo.Columns.Add("Extra_Adult_Nos");
            dtCheckinInfo.Columns.Add("Extra_Child_No");
            dtCheckinInfo.Columns.Add("Arrival_Tm");
            dtCheckinInfo.Columns.Add("Tax_Appl_Tariff");
            dtCheckinInfo.Columns.Add("Arrival_dt");
            dtCheckinInfo.Columns.Add("Upgrade_Room_Ty_Id");
            dtCheckinInfo.Columns.Add("Extra_Child2_Chrg");
            dtCheckinInfo.Columns.Add("Extra_Child3_Chrg");
            dtCheckinInfo.Columns.Add("Extra_Child2_Forn");
            dtCheckinInfo.Columns.Add("Extra_Child3_Forn");
            dtCheckinInfo.Columns.Add("Extra_Child2_No");
            dtCheckinInfo.Columns.Add("Extra_Child3_No");
            dtCheckinInfo.Columns.Add("disc_liqr");
            dtCheckinInfo.Columns.Add("WeekEndTariff_Appl");
            // sKey differs from Key only when K_Ind is 1. In that case Key numbers rows by their
            // position in the result, while sKey uses the detail row's Guest_Sno.
            dtCheckinInfo.Columns.Add("sKey");
            dtCheckinInfo.Columns.Add("Pax");
            dtCheckinInfo.Columns.Add("Dyn1");
            dtCheckinInfo.Columns.Add("Departure_Dt");
            dtCheckinInfo.Columns.Add("Party_Id");
            dtCheckinInfo.Columns.Add("DISC_FOOD");
            // Infant later receives the pax count returned by fnComputePax, and InfantOnly
            // receives the raw infant value, whatever the names suggest.
            dtCheckinInfo.Columns.Add("Infant");
            dtCheckinInfo.Columns.Add("InfantOnly");
            dtCheckinInfo.Columns.Add("GUEST_ID");

            // Runs before the REGNOS check, so DTTAXAPPL is refreshed even when no registration
            // numbers are given.
            fnLoadTaxApplInd(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd);

            bool flag = false;
            string sqlCmdTxt = "";
            string sqlNVL = "";

            // The two reader variables are reused for every query. Each is closed, disposed and
            // set to null before the next ExecuteReader call.
            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;
            // Working values for one source row. Most of them are reset at the top of each loop
            // pass and then filled from the row's columns.
            double iTariff = 0;
            double iDiscPer = 0;
            double iDiscAmt = 0;
            double iPlanAmt = 0;
            double iExtraAdl = 0;
            double iExtraChild = 0;
            double iTaxTariff = 0;
            double iExtraAdlFor = 0;
            double iExtraChildFor = 0;
            double iTariffForn = 0;
            double dDiscFood = 0;
            double dDiscLiqr = 0;
            double dConvRate = 0;
            int iInfant = 0;
            int iInfantOnly = 0;
            int iComputedPax = 0;
            string sPlanId = "";
            string sTariffChrDt = "";
            string sForeignerInd = "";
            string sRoomTyId = "";
            string sRoomNo = "";
            string sGuestTyId = "";
            string sCurrencyId = "";
            string sRateTyId = "";
            string sArrTm = "";
            string sUpGrdRoomTyId = "";
            string sArrDt = "";
            string sDeptDt = "";
            string sDyn1 = "";
            string sGuestId = "";
            string sPartyId = "";
            string szRateCatgory = "";
            long lExtraAdlNos = 0, lExtraChildNos = 0;
            long lTariffOccupFor = 0, lRegNo = 0;
            long lExtraChild2No = 0;
            long lExtraChild3No = 0;
            int iPax = 0;
            int iChargeTariff = 0;
            int S19_Ind = 0;
            int iTrfEdit_Ind = 0;
            int iD21_Ind = 0;

            // bWeekEndTariff records that weekend rates exist for the date. bWeekEndTariffApply
            // records that date-table rows exist for the registration, which stops weekend rates
            // from replacing them.
            bool bWeekEndTariff = false;
            bool bWeekEndTariffApply = false;

            string strOffSet = "";

            // Only an empty string stops here. The output table has already been replaced with an
            // empty one, so callers see no rows.
            if (RegNos == "")
                return flag = false;

            strOffSet = "";
            // Db_Type "1" selects the SqlClient objects and T-SQL ISNULL. Any other value selects
            // the Oracle objects and NVL.
            if (Db_Type == "1") sqlNVL = "ISNULL"; else sqlNVL = "NVL";

            // Reads three company flags. Each NULL becomes 0 through the chosen null function, so
            // the Convert.ToInt32 calls below receive a number.
            sqlCmdTxt = "Select " + sqlNVL + "(C3_Ind,0) AS C3_Ind," + sqlNVL + "(Y3_IND,0) AS Y3_IND," + sqlNVL + "(D2_IND,0) AS D2_IND from FO_CONT Where Company_ID = '" + Company_Id + "'";

            DataTable dt_Cont = new DataTable();
            // Closing the reader before the next query matters: a SqlConnection without MARS
            // refuses to run another command while a data reader is still open on it. The same
            // close-dispose pattern follows every query in this class.
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt_Cont.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dt_Cont.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }
            // Only the first row is read. With no row, iChargeTariff stays 0, which turns off the
            // child 2 and 3 charge lookups, and the Y3_Ind and D2_Ind fields keep their earlier
            // values.
            if (dt_Cont != null && dt_Cont.Rows.Count > 0)
            {
                iChargeTariff = Convert.ToInt32(dt_Cont.Rows[0]["C3_Ind"].ToString().Trim());
                Y3_Ind = Convert.ToInt32(dt_Cont.Rows[0]["Y3_IND"].ToString().Trim());
                D2_Ind = Convert.ToInt32(dt_Cont.Rows[0]["D2_IND"].ToString().Trim());
            }


            // By their use below, S19_Ind gates the Dyn1 rules, Tariff_Edit_Ind turns on the
            // per-date override lookup, and D21_Ind adds the fifth and sixth occupancy tariff
            // columns.
            sqlCmdTxt = "Select " + sqlNVL + "(S19_Ind,0) AS S19_Ind," + sqlNVL + "(Tariff_Edit_Ind,0) AS Tariff_Edit_Ind," + sqlNVL + "(D21_Ind,0) AS D21_Ind from FO_CONTROL Where Company_ID = '" + Company_Id + "'";

            DataTable dt_Cont1 = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt_Cont1.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dt_Cont1.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }
            // With no FO_CONTROL row, all three values stay 0. Dyn1 is then always blanked, the
            // per-date lookup is skipped, and only four occupancy columns are read.
            if (dt_Cont1 != null && dt_Cont1.Rows.Count > 0)
            {
                S19_Ind = Convert.ToInt32(dt_Cont1.Rows[0]["S19_Ind"].ToString().Trim());
                iTrfEdit_Ind = Convert.ToInt32(dt_Cont1.Rows[0]["Tariff_Edit_Ind"].ToString().Trim());
                iD21_Ind = Convert.ToInt32(dt_Cont1.Rows[0]["D21_Ind"].ToString().Trim());
            }



            // The reservation query renames its columns to match the check-in names, so one loop
            // handles both sources. It fixes Foreigner_Ind, Extra_Adult_Nos, Extra_Child_Nos and
            // Tax_Appl_Tariff at 0 and Guest_Sno at 1. Tariff_Chr_Dt and Arrival_Dt come back as
            // dd/mm/yyyy (style 103), and DEPARTURE_DT as mm/dd/yyyy (style 101).
            if (sTableName != "")
            {
                sqlCmdTxt = "Select Tariff,Tariff_Disc_Per,Tariff_Disc_Amt,  Plan_Id,Plan_Amt,Extra_Adl_Chr as Extra_Adult_Chr,Extra_Child_Chr,  CONVERT(varchar,Arrival_Dt,103) as Tariff_Chr_Dt,0 as Foreigner_Ind,Room_Ty_Id,Block_Room_No as Room_No, Guest_Ty_Id,Currency_Id,Tariff_Forn,Extra_Adult_Forn, Extra_Child_Forn,Tariff_Occup_For,Rate_Ty_ID, Reserve_No as Reg_No,  0 as Extra_Adult_Nos,0 as Extra_Child_Nos,Arrival_Tm,0 as Tax_Appl_Tariff,  CONVERT(varchar,Arrival_Dt,103) AS Arrival_Dt, Regn_Id as Upgrade_Room_Ty_Id, Ch_2, Ch_3, disc_liqr, Conv_Rate, 1 as Guest_Sno, Pax,Dyn1,CONVERT(VARCHAR, DEPARTURE_DT,101) AS DEPARTURE_DT, GUEST_PARTY_ID AS PARTY_ID,ISNULL(DISC_FOOD,0) AS DISC_FOOD,A4_Ind as Infant,guest_id  From FO_RESERVE Where Company_ID = '" + Company_Id.Trim() + "' And Reserve_No In (" + RegNos + ")";
            }
            else
            {
                // With K_Ind 1, the join returns one row per FO_CHECKIN_DET entry. Tariff, plan,
                // foreign tariff and rate type come from the detail row, and extra-person charges
                // are zeroed. Otherwise there is one row per FO_CHECKIN record, with Guest_Sno
                // fixed at 1.
                if (K_Ind == 1)
                    sqlCmdTxt = "Select B.Tr as Tariff,0 as Tariff_Disc_Per,0 as Tariff_Disc_Amt,  B.P_Id as Plan_Id, B.P_A as Plan_Amt, 0 as Extra_Adult_Chr, 0 as Extra_Child_Chr,  CONVERT(varchar,A.Tariff_Chr_Dt,103) AS Tariff_Chr_Dt,A.Foreigner_Ind,A.Room_Ty_Id,A.Room_No, A.Guest_Ty_Id,A.Currency_Id,B.Ftr as Tariff_Forn,0 as Extra_Adult_Forn, 0 as Extra_Child_Forn, 1 as Tariff_Occup_For,B.R_Ty as Rate_Ty_ID,A.Reg_No,  0 as Extra_Adult_Nos,0 as Extra_Child_Nos,Arrival_Tm,B.Tr as Tax_Appl_Tariff,  CONVERT(varchar,A.Arrival_Dt,103) AS Arrival_Dt, A.Upgrade_Room_Ty_Id, 0 as Ch_2, 0 as Ch_3, 0 as disc_liqr, A.Conv_Rate,B.Guest_Sno, A.pax,A.Dyn1, CONVERT(VARCHAR, A.DEPARTURE_DT,101) AS DEPARTURE_DT , PARTY_ID,ISNULL(DISC_FOOD,0) AS DISC_FOOD,B3_Ind as Infant,A.Guest_Id From FO_CHECKIN A INNER JOIN FO_CHECKIN_DET B On A.Company_Id =B.Company_Id and A.Reg_No=B.Reg_No Where A.Company_ID = '" + Company_Id.Trim() + "' And A.Reg_No In (" + RegNos + ")";
                else
                    sqlCmdTxt = "Select Tariff,Tariff_Disc_Per,Tariff_Disc_Amt,  Plan_Id,Plan_Amt,Extra_Adult_Chr,Extra_Child_Chr,  CONVERT(varchar,Tariff_Chr_Dt,103) AS Tariff_Chr_Dt,Foreigner_Ind,Room_Ty_Id,Room_No, Guest_Ty_Id,Currency_Id,Tariff_Forn,Extra_Adult_Forn, Extra_Child_Forn,Tariff_Occup_For,Rate_Ty_ID,Reg_No,  Extra_Adult_Nos,Extra_Child_Nos,Arrival_Tm, Tax_Appl_Tariff,  CONVERT(varchar,Arrival_Dt,103) AS Arrival_Dt, Upgrade_Room_Ty_Id, Ch_2, Ch_3, disc_liqr, Conv_Rate, 1 as Guest_Sno, pax,Dyn1,CONVERT(VARCHAR, DEPARTURE_DT,101) AS DEPARTURE_DT , PARTY_ID,ISNULL(DISC_FOOD,0) AS DISC_FOOD,B3_Ind as Infant,Guest_Id From FO_CHECKIN Where Company_ID = '" + Company_Id.Trim() + "' And Reg_No In (" + RegNos + ")";
            }

            // dt holds the source rows under the aliases above. The loop reads its columns by
            // those names, so any new alias must appear in all three queries.
            DataTable dt = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dt.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            // The time-zone offset is read once per call. It is only used on the SQL Server path,
            // to shift the server's current time in the Dyn1 departure-day rule.
            clsCreateTariff objCT = new clsCreateTariff();
            objCT.DB_TYPE = Db_Type;
            strOffSet = objCT.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());

            if (dt != null && dt.Rows.Count > 0)
            {                
                // For each source row: read its values, optionally override them from the per-date
                // table, then from weekend rates, and finally append one output row.
                for (int I = 0; I < dt.Rows.Count; I++)
                {                    
                    // These resets make a blank column in the current row read as 0 for each
                    // listed value.
                    iInfantOnly = 0;
                    iTariff = 0;
                    dConvRate = 0;
                    iDiscPer = 0;
                    iDiscAmt = 0;
                    iPlanAmt = 0;
                    iExtraAdl = 0;
                    iExtraChild = 0;
                    iTaxTariff = 0;
                    iTariffForn = 0;
                    iExtraAdlFor = 0;
                    iExtraChildFor = 0;
                    lTariffOccupFor = 0;
                    lExtraAdlNos = 0;
                    lExtraChildNos = 0;
                    lRegNo = 0;
                    lExtraChild2No = 0;
                    dDiscLiqr = 0;
                    sPartyId = "";

                    // Guest_Sno is stored in iInfantOnly. It is only used to build sKey when K_Ind
                    // is 1.
                    if (dt.Rows[I]["Guest_Sno"].ToString().Trim() != "")
                        iInfantOnly = Convert.ToInt32(dt.Rows[I]["Guest_Sno"].ToString().Trim());

                    if (dt.Rows[I]["Tariff"].ToString().Trim() != "")
                        iTariff = Convert.ToDouble(dt.Rows[I]["Tariff"].ToString().Trim());

                    // Conv_Rate multiplies foreign amounts into local ones later. If it is blank
                    // it stays 0, and every converted amount in that row becomes 0.
                    if (dt.Rows[I]["Conv_Rate"].ToString().Trim() != "")
                        dConvRate = Convert.ToDouble(dt.Rows[I]["Conv_Rate"].ToString().Trim());

                    if (dt.Rows[I]["Tariff_Disc_Per"].ToString().Trim() != "")
                        iDiscPer = Convert.ToDouble(dt.Rows[I]["Tariff_Disc_Per"].ToString().Trim());

                    if (dt.Rows[I]["Tariff_Disc_Amt"].ToString().Trim() != "")
                        iDiscAmt = Convert.ToDouble(dt.Rows[I]["Tariff_Disc_Amt"].ToString().Trim());

                    sPlanId = dt.Rows[I]["Plan_Id"].ToString().Trim();

                    if (dt.Rows[I]["Plan_Amt"].ToString().Trim() != "")
                        iPlanAmt = Convert.ToDouble(dt.Rows[I]["Plan_Amt"].ToString().Trim());

                    if (dt.Rows[I]["Extra_Adult_Chr"].ToString().Trim() != "")
                        iExtraAdl = Convert.ToDouble(dt.Rows[I]["Extra_Adult_Chr"].ToString().Trim());

                    if (dt.Rows[I]["Extra_Child_Chr"].ToString().Trim() != "")
                        iExtraChild = Convert.ToDouble(dt.Rows[I]["Extra_Child_Chr"].ToString().Trim());

                    if (dt.Rows[I]["Tax_Appl_Tariff"].ToString().Trim() != "")
                        iTaxTariff = Convert.ToDouble(dt.Rows[I]["Tax_Appl_Tariff"].ToString().Trim());

                    sTariffChrDt = dt.Rows[I]["Tariff_Chr_Dt"].ToString().Trim();
                    sForeignerInd = dt.Rows[I]["Foreigner_Ind"].ToString().Trim();
                    sRoomTyId = dt.Rows[I]["Room_Ty_Id"].ToString().Trim();
                    sRoomNo = dt.Rows[I]["Room_No"].ToString().Trim();
                    sGuestTyId = dt.Rows[I]["Guest_Ty_Id"].ToString().Trim();
                    sCurrencyId = dt.Rows[I]["Currency_Id"].ToString().Trim();

                    if (dt.Rows[I]["Tariff_Forn"].ToString().Trim() != "")
                        iTariffForn = Convert.ToDouble(dt.Rows[I]["Tariff_Forn"].ToString().Trim());

                    if (dt.Rows[I]["Extra_Adult_Forn"].ToString().Trim() != "")
                        iExtraAdlFor = Convert.ToDouble(dt.Rows[I]["Extra_Adult_Forn"].ToString().Trim());

                    if (dt.Rows[I]["Extra_Child_Forn"].ToString().Trim() != "")
                        iExtraChildFor = Convert.ToDouble(dt.Rows[I]["Extra_Child_Forn"].ToString().Trim());

                    // Tariff_Occup_For chooses which occupancy column a later lookup reads: 1 for
                    // single, 2 for double, and so on. A blank or zero value matches no branch.
                    if (dt.Rows[I]["Tariff_Occup_For"].ToString().Trim() != "")
                        lTariffOccupFor = Convert.ToInt64(dt.Rows[I]["Tariff_Occup_For"].ToString().Trim());

                    if (dt.Rows[I]["Extra_Adult_Nos"].ToString().Trim() != "")
                        lExtraAdlNos = Convert.ToInt64(dt.Rows[I]["Extra_Adult_Nos"].ToString().Trim());

                    if (dt.Rows[I]["Extra_Child_Nos"].ToString().Trim() != "")
                        lExtraChildNos = Convert.ToInt64(dt.Rows[I]["Extra_Child_Nos"].ToString().Trim());

                    // Arrival time text is later turned into an hh.mm decimal by replacing ':'
                    // with '.'.
                    sArrTm = dt.Rows[I]["Arrival_Tm"].ToString().Trim();
                    sArrDt = dt.Rows[I]["Arrival_Dt"].ToString().Trim();
                    sDeptDt = dt.Rows[I]["Departure_Dt"].ToString().Trim();
                    if (dt.Rows[I]["Pax"].ToString().Trim() != "")
                        iPax = Convert.ToInt32(dt.Rows[I]["Pax"].ToString().Trim());

                    // The company record is re-read on every row. Only K_Tax is used from it, and
                    // the value 2 turns on the pax computation.
                    sqlCmdTxt = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT, ISNULL(In_Gst_Ind,0) AS In_Gst_Ind, ISNULL(K_Tax,0) AS K_Tax FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";

                    int iKTax = 0;
                    DataTable dt_BaseCurr = new DataTable();
                    if (Db_Type == "1")
                    {
                        SqlCmd.CommandText = sqlCmdTxt;
                        SqlReq = SqlCmd.ExecuteReader();
                        dt_BaseCurr.Load(SqlReq);
                        SqlReq.Close();
                        SqlReq.Dispose();
                        SqlReq = null;
                    }
                    else
                    {
                        OrlCmd.CommandText = sqlCmdTxt;
                        OrlReq = OrlCmd.ExecuteReader();
                        dt_BaseCurr.Load(OrlReq);
                        OrlReq.Close();
                        OrlReq.Dispose();
                        OrlReq = null;
                    }

                    if (dt_BaseCurr != null && dt_BaseCurr.Rows.Count > 0)
                    {
                        // The lowercase "k_Tax" still finds the K_Tax column, because a DataRow
                        // lookup by name falls back to a case-insensitive match when no exact
                        // match exists.
                        iKTax = Convert.ToInt32(dt_BaseCurr.Rows[0]["k_Tax"].ToString().Trim());
                    }

                    if (dt.Rows[I]["Infant"].ToString().Trim() != "")
                        iInfant = Convert.ToInt32(dt.Rows[I]["Infant"].ToString().Trim());

                    if (dt.Rows[I]["Guest_Id"].ToString().Trim() != "")
                        sGuestId = dt.Rows[I]["Guest_Id"].ToString().Trim();

                    // Reservation rows look up their guests in FO_RESERVE_DET (ind 1) and check-in
                    // rows in FO_CHECKIN_DET (ind 0). In both cases the row's own number is passed
                    // as text for the IN list.
                    if (iKTax == 2)
                    {
                        if (sTableName != "")
                        {
                            iComputedPax = fnComputePax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, 1, iPax, ref iInfant, dt.Rows[I]["Reg_No"].ToString().Trim());
                        }
                        else
                        {
                            iComputedPax = fnComputePax(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, 0, iPax, ref iInfant, dt.Rows[I]["Reg_No"].ToString().Trim());
                        }
                    }

                    sDyn1 = dt.Rows[I]["Dyn1"].ToString().Trim();
                    sPartyId = dt.Rows[I]["Party_Id"].ToString().Trim();
                    if (dt.Rows[I]["DISC_FOOD"].ToString().Trim() != "")
                    {
                        dDiscFood = Convert.ToDouble(dt.Rows[I]["DISC_FOOD"].ToString().Trim());
                    }

                    // Dyn1 is blanked when S19_Ind is 0. With S19_Ind 1, the value "01" and a
                    // non-empty c_Ac_Dt, two time rules below may still blank it.
                    if (S19_Ind == 0)
                        sDyn1 = "";
                    if (S19_Ind == 1 && sDyn1 == "01" && c_Ac_Dt != "")
                    {
                        // Times are compared as hh.mm decimals, not as minutes: "14:30" becomes
                        // 14.30. The threshold is 12.00.
                        string strTm = "12.00";
                        string strCTime = "";
                        double dblTm = 0;

                        // SQL Server returns the first five characters of style 114 (hh:mi),
                        // shifted by the configured offset when there is one. Oracle reads SYSDATE
                        // as HH24:MI.
                        if (Db_Type == "1")
                        {
                            if (strOffSet.Trim() == "")
                            {
                                sqlCmdTxt = "SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),114),0,6) AS CURTM ";
                            }
                            else
                            {
                                sqlCmdTxt = "SELECT SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffSet.Trim() + "')),114),0,6) AS CURTM ";
                            }
                            SqlCmd.CommandText = sqlCmdTxt;
                            strCTime = Convert.ToString(SqlCmd.ExecuteScalar());
                        }
                        else
                        {
                            sqlCmdTxt = "SELECT TO_CHAR(SYSDATE,'HH24:MI') AS CURTM FROM DUAL ";
                            OrlCmd.CommandText = sqlCmdTxt;
                            strCTime = Convert.ToString(OrlCmd.ExecuteScalar());
                        }

                        // On the arrival day, the time left until 23.59 decides. Arrival 14:30
                        // gives 23.59 - 14.30 = 9.29, which is under 12, so Dyn1 is cleared.
                        // Arrival 10:15 gives 13.44, so Dyn1 stays.
                        if (wsInit.csDate.wFormatDate(sArrDt, wsInit.csDate.wDateFormat.dd_mm_yyyy, false) == c_Ac_Dt)
                        {
                            dblTm = (23.59 - Convert.ToDouble(sArrTm.Replace(":", ".")));
                            if (dblTm < Convert.ToDouble(strTm))
                            {
                                sDyn1 = "";
                            }
                        }
                        // On the departure day, the time since arrival decides. A current time of
                        // 18:20 and arrival at 09:40 give 18.20 - 9.40 = 8.80, which is under 12,
                        // so Dyn1 is cleared. sDeptDt is in mm/dd/yyyy form, so c_Ac_Dt must use
                        // the same form to match.
                        if (sDeptDt == c_Ac_Dt)
                        {
                            if ((Convert.ToDouble(strCTime.Replace(":", ".")) - Convert.ToDouble(sArrTm.Replace(":", "."))) < Convert.ToDouble(strTm))
                            {
                                sDyn1 = "";
                            }
                        }
                    }


                    // Room type and rate type are re-read here. sRateTyId may still be replaced by
                    // the per-date table's RT_T before the weekend lookup uses it.
                    sRoomTyId = dt.Rows[I]["Room_Ty_Id"].ToString().Trim();
                    sRateTyId = dt.Rows[I]["Rate_Ty_Id"].ToString().Trim();
                    // Reg_No must be numeric. It becomes part of Key and sKey and of the later
                    // R_No filters.
                    if (dt.Rows[I]["Reg_No"].ToString().Trim() != "")
                        lRegNo = Convert.ToInt64(dt.Rows[I]["Reg_No"].ToString().Trim());

                    if (dt.Rows[I]["Party_Id"].ToString().Trim() != "")
                        sPartyId = dt.Rows[I]["Party_Id"].ToString().Trim();

                    sRoomNo = dt.Rows[I]["Room_No"].ToString().Trim();
                    sUpGrdRoomTyId = dt.Rows[I]["Upgrade_Room_Ty_Id"].ToString().Trim();

                    // Ch_2 and Ch_3 fill Extra_Child2_No and Extra_Child3_No in the output row.
                    if (dt.Rows[I]["Ch_2"].ToString().Trim() != "")
                        lExtraChild2No = Convert.ToInt64(dt.Rows[I]["Ch_2"].ToString().Trim());
                    if (dt.Rows[I]["Ch_3"].ToString().Trim() != "")
                        lExtraChild3No = Convert.ToInt64(dt.Rows[I]["Ch_3"].ToString().Trim());

                    if (dt.Rows[I]["disc_liqr"].ToString().Trim() != "")
                    {
                        dDiscLiqr = Convert.ToDouble(dt.Rows[I]["disc_liqr"].ToString().Trim());
                    }

                    // Second and third child charges start at 0 for each row. They are filled only
                    // when C3_Ind is 2 or 3.
                    double iExChld2 = 0;
                    double iExChld2For = 0;
                    double iExChld3 = 0;
                    double iExChld3For = 0;
                    iExChld2 = 0;
                    iExChld2For = 0;
                    iExChld3 = 0;
                    iExChld3For = 0;

                    // FO_CHECKIN_C is read only when K_Ind is 0, filtered by the row's number in
                    // R_No. The first matching row supplies both the local and the foreign
                    // amounts.
                    if ((iChargeTariff == 2 || iChargeTariff == 3) && K_Ind == 0)
                    {
                        sqlCmdTxt = " Select E_C2, E_C3, E_C2_F, E_C3_F from FO_CHECKIN_C Where Company_ID = '" + Company_Id.Trim() + "' And R_No=" + lRegNo;

                        DataTable dt_CheckC = new DataTable();
                        if (Db_Type == "1")
                        {
                            SqlCmd.CommandText = sqlCmdTxt;
                            SqlReq = SqlCmd.ExecuteReader();
                            dt_CheckC.Load(SqlReq);
                            SqlReq.Close();
                            SqlReq.Dispose();
                            SqlReq = null;
                        }
                        else
                        {
                            OrlCmd.CommandText = sqlCmdTxt;
                            OrlReq = OrlCmd.ExecuteReader();
                            dt_CheckC.Load(OrlReq);
                            OrlReq.Close();
                            OrlReq.Dispose();
                            OrlReq = null;
                        }


                        if (dt_CheckC != null && dt_CheckC.Rows.Count > 0)
                        {
                            if (dt_CheckC.Rows[0]["E_C2"].ToString().Trim() != "")
                                iExChld2 = Convert.ToDouble(dt_CheckC.Rows[0]["E_C2"].ToString().Trim());

                            if (dt_CheckC.Rows[0]["E_C3"].ToString().Trim() != "")
                                iExChld3 = Convert.ToDouble(dt_CheckC.Rows[0]["E_C3"].ToString().Trim());

                            if (dt_CheckC.Rows[0]["E_C2_F"].ToString().Trim() != "")
                                iExChld2For = Convert.ToDouble(dt_CheckC.Rows[0]["E_C2_F"].ToString().Trim());

                            if (dt_CheckC.Rows[0]["E_C3_F"].ToString().Trim() != "")
                                iExChld3For = Convert.ToDouble(dt_CheckC.Rows[0]["E_C3_F"].ToString().Trim());

                        }
                    }


                    // Reservation rows take their tax-applicable tariff from the declared tariff.
                    // When that is 0, they fall back to the foreign tariff for a non-base
                    // currency, or to the local tariff otherwise.
                    if (sTableName != "")
                    {
                        iTaxTariff = 0;
                        iTaxTariff = prcSetDecalreTariffFor(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, sRoomTyId, sRateTyId, sCurrencyId, sArrDt, sUpGrdRoomTyId, lTariffOccupFor, iD21_Ind);
                        if (iTaxTariff == 0)
                        {
                            if (sCurrencyId != BaseCurId)
                            {
                                iTaxTariff = iTariffForn;
                            }
                            else
                            {
                                iTaxTariff = iTariff;
                            }
                        }
                    }

                    // When tariff editing is on, values from a per-date table replace the row's
                    // amounts, if that table holds an entry for this registration on the chosen
                    // date.
                    if (iTrfEdit_Ind == 1)
                    {
                        // DATEDIFF counts the days from departure to c_Ac_Dt. A result of 0 or
                        // more picks the departure date and a negative one picks c_Ac_Dt, so the
                        // earlier date is looked up. A departure two days before c_Ac_Dt gives 2
                        // and uses the departure date.
                        sqlCmdTxt = "SELECT DATEDIFF(d,'" + sDeptDt + "','" + c_Ac_Dt + "') AS DateDiff";

                        DataTable dt_DateDiff = new DataTable();
                        if (Db_Type == "1")
                        {
                            SqlCmd.CommandText = sqlCmdTxt;
                            SqlReq = SqlCmd.ExecuteReader();
                            dt_DateDiff.Load(SqlReq);
                            SqlReq.Close();
                            SqlReq.Dispose();
                            SqlReq = null;
                        }
                        else
                        {
                            OrlCmd.CommandText = sqlCmdTxt;
                            OrlReq = OrlCmd.ExecuteReader();
                            dt_DateDiff.Load(OrlReq);
                            OrlReq.Close();
                            OrlReq.Dispose();
                            OrlReq = null;
                        }


                        // Every nullable amount becomes 0; T_DT and RT_T are left as they are. A
                        // non-empty sTableName reads AAFO0M0018 and an empty one reads AAFO0M0019.
                        sqlCmdTxt = "SELECT isnull(T_C1,0) as Extra_Child, isnull(T_C2,0) as Extra_Child2, isnull(T_C3,0) as Extra_Child3, isnull(T_EA,0) as Extra_Adult, T_DT, isnull(T_TR,0) as Tar_Single, isnull(T_TR2,0) as Tar_Double,isnull(T_TR3,0) as Tar_Triple, isnull(T_TR4,0) as Tar_Quadr,";
                        if (iD21_Ind == 1)
                        {
                            sqlCmdTxt = sqlCmdTxt + " isnull(T_TR5,0) as TAR_QUIN,isnull(T_TR6,0) as TAR_HEX,";
                        }
                        // dt_DateDiff.Rows[0] is read without checking the row count, which relies
                        // on a SELECT without FROM returning exactly one row when it succeeds.
                        sqlCmdTxt = sqlCmdTxt + " isnull( D_A,0) as D_A, Isnull(D_P,0) as  D_P, RT_T FROM " + ((sTableName != "") ? "AAFO0M0018" : "AAFO0M0019") + " WHERE COMPANY_ID ='" + Company_Id + "' AND R_NO = " + lRegNo + " And T_Dt ='"
                                + ((Convert.ToDouble(dt_DateDiff.Rows[0]["DateDiff"].ToString().Trim()) >= 0) ? sDeptDt : c_Ac_Dt) + "'";

                        DataTable dt_TED = new DataTable();
                        if (Db_Type == "1")
                        {
                            SqlCmd.CommandText = sqlCmdTxt;
                            SqlReq = SqlCmd.ExecuteReader();
                            dt_TED.Load(SqlReq);
                            SqlReq.Close();
                            SqlReq.Dispose();
                            SqlReq = null;
                        }
                        else
                        {
                            OrlCmd.CommandText = sqlCmdTxt;
                            OrlReq = OrlCmd.ExecuteReader();
                            dt_TED.Load(OrlReq);
                            OrlReq.Close();
                            OrlReq.Dispose();
                            OrlReq = null;
                        }

                        // When a date row exists, child 2 and 3 charges are cleared first. Values
                        // from FO_CHECKIN_C are discarded, and the date row's own amounts fill
                        // them only when C3_Ind is 2 or 3.
                        if (dt_TED.Rows.Count > 0)
                        {
                            iExChld2 = 0;
                            iExChld3 = 0;
                            iExChld2For = 0;
                            iExChld3For = 0;
                            if (dt_TED.Rows[0]["RT_T"].ToString().Trim() != "")
                                sRateTyId = dt_TED.Rows[0]["RT_T"].ToString().Trim();

                            // A blank currency is treated as base currency. Foreign rows take the
                            // table values as foreign amounts and derive local ones through
                            // Conv_Rate. Occupancy 2, Tar_Double 100 and rate 80 give Tariff_Forn
                            // 100 and Tariff 8000.
                            if (sCurrencyId != "" && sCurrencyId != BaseCurId)
                            {
                                // With D21_Ind 1, occupancy 5 reads TAR_QUIN and 6 or more reads
                                // TAR_HEX. Without it, 4 or more all read Tar_Quadr. An occupancy
                                // below 1 matches nothing and keeps the earlier tariff.
                                if (iD21_Ind == 1)
                                {
                                    if (lTariffOccupFor == 1)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Single"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 2)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Double"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 3)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Triple"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 4)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Quadr"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 5)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["TAR_QUIN"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor >= 6)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["TAR_HEX"].ToString().Trim());
                                    }
                                }
                                else
                                {
                                    if (lTariffOccupFor == 1)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Single"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 2)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Double"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 3)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Triple"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor >= 4)
                                    {
                                        iTariffForn = Convert.ToDouble(dt_TED.Rows[0]["Tar_Quadr"].ToString().Trim());
                                    }
                                }
                                iExtraAdlFor = Convert.ToDouble(dt_TED.Rows[0]["Extra_Adult"].ToString().Trim());
                                iExtraChildFor = Convert.ToDouble(dt_TED.Rows[0]["Extra_Child"].ToString().Trim());
                                if (iChargeTariff == 2 || iChargeTariff == 3)
                                {
                                    iExChld2For = Convert.ToDouble(dt_TED.Rows[0]["Extra_Child2"].ToString().Trim());
                                    iExChld3For = Convert.ToDouble(dt_TED.Rows[0]["Extra_Child3"].ToString().Trim());
                                }

                                // The discount percentage is taken as it is. A zero D_A is stored
                                // as -1 rather than 0, and a non-zero D_A is converted through
                                // Conv_Rate on this foreign branch.
                                iDiscPer = Convert.ToDouble(dt_TED.Rows[0]["D_P"].ToString().Trim());

                                if (Convert.ToDouble(dt_TED.Rows[0]["D_A"].ToString().Trim()) != 0)
                                {
                                    iDiscAmt = Convert.ToDouble(dt_TED.Rows[0]["D_A"].ToString().Trim());
                                    iDiscAmt = iDiscAmt * dConvRate;
                                }
                                else
                                {
                                    iDiscAmt = -1;
                                }

                                // The converted local charges overwrite whatever came from the
                                // source row. The child 2 and 3 local charges become 0 whenever
                                // their foreign values stay 0.
                                iTariff = iTariffForn * dConvRate;
                                iExtraAdl = iExtraAdlFor * dConvRate;
                                iExtraChild = iExtraChildFor * dConvRate;
                                iExChld2 = iExChld2For * dConvRate;
                                iExChld3 = iExChld3For * dConvRate;
                            }
                            else
                            {
                                // Base-currency branch: the same occupancy columns feed the local
                                // amounts directly. The foreign tariff and extra-person fields
                                // keep the source row's values.
                                if (iD21_Ind == 1)
                                {
                                    if (lTariffOccupFor == 1)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Single"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 2)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Double"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 3)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Triple"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 4)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Quadr"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 5)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["TAR_QUIN"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor >= 6)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["TAR_HEX"].ToString().Trim());
                                    }
                                }
                                else
                                {
                                    if (lTariffOccupFor == 1)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Single"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 2)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Double"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor == 3)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Triple"].ToString().Trim());
                                    }
                                    else if (lTariffOccupFor >= 4)
                                    {
                                        iTariff = Convert.ToDouble(dt_TED.Rows[0]["Tar_Quadr"].ToString().Trim());
                                    }
                                }

                                iExtraAdl = Convert.ToDouble(dt_TED.Rows[0]["Extra_Adult"].ToString().Trim());
                                iExtraChild = Convert.ToDouble(dt_TED.Rows[0]["Extra_Child"].ToString().Trim());
                                if (iChargeTariff == 2 || iChargeTariff == 3)
                                {
                                    iExChld2 = Convert.ToDouble(dt_TED.Rows[0]["Extra_Child2"].ToString().Trim());
                                    iExChld3 = Convert.ToDouble(dt_TED.Rows[0]["Extra_Child3"].ToString().Trim());
                                }

                                iDiscPer = Convert.ToDouble(dt_TED.Rows[0]["D_P"].ToString().Trim());

                                // As on the foreign branch, a zero D_A becomes -1, here without
                                // conversion.
                                if (Convert.ToDouble(dt_TED.Rows[0]["D_A"].ToString().Trim()) != 0)
                                {
                                    iDiscAmt = Convert.ToDouble(dt_TED.Rows[0]["D_A"].ToString().Trim());
                                }
                                else
                                {
                                    iDiscAmt = -1;
                                }

                            } // Check for Localcurrency

                        } // Check for the specific date availability

                    } // Check for Tariff changes


                    // The flags restart for each row. WeekEndTariff_Appl records whether weekend
                    // rates exist for the date, even when they end up not being applied.
                    bWeekEndTariff = false;
                    bWeekEndTariffApply = false;
                    // Weekend pricing is skipped for any guest type that either
                    // fnCheckIsItCompliment or fnCheckIsItHouseUse matches.
                    if (fnCheckIsItCompliment(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, sGuestTyId) == false && fnCheckIsItHouseUse(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, sGuestTyId) == false)
                    {
                        string superRmTy;
                        // When an upgraded room type is present, that type is the one checked and
                        // priced for weekends.
                        if (sUpGrdRoomTyId != "")
                            superRmTy = sUpGrdRoomTyId;
                        else
                            superRmTy = sRoomTyId;
                        // The weekend check uses the acdt field in month/day/year order, not the
                        // c_Ac_Dt argument.
                        if (fnChkWeekEndTariffAppl(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, superRmTy, sCurrencyId, sRateTyId, acdt) == true)
                        {
                            bWeekEndTariff = true;
                            bWeekEndTariffApply = false;
                            // Any row for this registration in the per-date table blocks weekend
                            // rates, so date-specific edits take precedence over them.
                            sqlCmdTxt = "Select COunt(*) As TotCnt from " + ((sTableName != "") ? "AAFO0M0018" : "AAFO0M0019") + " Where Company_Id = '" + Company_Id.Trim() + "' and R_No = " + lRegNo;
                            DataTable dt_Tot = new DataTable();
                            if (Db_Type == "1")
                            {
                                SqlCmd.CommandText = sqlCmdTxt;
                                SqlReq = SqlCmd.ExecuteReader();
                                dt_Tot.Load(SqlReq);
                                SqlReq.Close();
                                SqlReq.Dispose();
                                SqlReq = null;
                            }
                            else
                            {
                                OrlCmd.CommandText = sqlCmdTxt;
                                OrlReq = OrlCmd.ExecuteReader();
                                dt_Tot.Load(OrlReq);
                                OrlReq.Close();
                                OrlReq.Dispose();
                                OrlReq = null;
                            }


                            if (dt_Tot != null && dt_Tot.Rows.Count > 0)
                            {
                                if (dt_Tot.Rows[0]["TotCnt"].ToString().Trim() != "")
                                {
                                    if (Convert.ToInt64(dt_Tot.Rows[0]["TotCnt"].ToString().Trim()) > 0)
                                    {
                                        bWeekEndTariffApply = true;
                                    }
                                }
                            }

                            // Rate category "V" also blocks weekend rates. The category is looked
                            // up for the current sRateTyId, which may already have been replaced
                            // by RT_T.
                            fnRetRateType(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, sRateTyId, ref szRateCatgory);


                            if (szRateCatgory != "V" && bWeekEndTariffApply == false)
                            {
                                // Builds the key from acdt in month/day/year order: mm/dd/yyyy
                                // gives "mmdd", or "yymmdd" with Y3_IND 1. Split always returns at
                                // least one part, so the Length check always passes. acdt
                                // therefore needs two parts, or three with Y3_IND 1, or the
                                // indexing throws.
                                string dbDate = "";
                                string strDate = acdt;
                                string[] strPart;
                                strPart = strDate.Split('/');
                                if (strPart.Length > 0) dbDate = strPart[0].Trim() + strPart[1].Trim();
                                if (Y3_IND == 1)
                                {
                                    if (strPart.Length > 0) dbDate = strPart[2].Trim().Substring(2, 2) + strPart[0].Trim() + strPart[1].Trim();
                                }

                                string weRmTy;
                                if (sUpGrdRoomTyId != "")
                                    weRmTy = sUpGrdRoomTyId;
                                else
                                    weRmTy = sRoomTyId;

                                // Both SQL dialects accept either the room type or a row without a
                                // room type. SQL Server compares against a single space, while
                                // Oracle tests for empty text because it stores '' as null.
                                DataTable dtWE = new DataTable();
                                if (Db_Type == "1")
                                {
                                    sqlCmdTxt = "Select W_Adl1 as Tar_Single, W_Adl2 as Tar_Double, W_Adl3 as Tar_Triple,W_Adl4 as Tar_Quadr,";

                                    if (iD21_Ind == 1)
                                    {
                                        sqlCmdTxt = sqlCmdTxt + "W_ADL5 as TAR_QUIN,W_ADL6 as TAR_HEX,";
                                    }
                                    sqlCmdTxt = sqlCmdTxt + " W_EAdl as Extra_Adult, W_Echl1 as Extra_Child, W_Echl2 as Extra_Child2, W_Echl3 as Extra_Child3 From FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And (Room_Ty_Id = '" + weRmTy + "' OR Room_Ty_Id = ' ') And Rate_Ty_Id = '" + sRateTyId + "' And Currency_ID = '" + sCurrencyId + "' And '" + dbDate + "' >= FROM_DT AND '" + dbDate + "' <= TO_DT";

                                    SqlCmd.CommandText = sqlCmdTxt;
                                    SqlReq = SqlCmd.ExecuteReader();
                                    dtWE.Load(SqlReq);
                                    SqlReq.Close();
                                    SqlReq.Dispose();
                                    SqlReq = null;
                                }
                                else
                                {
                                    sqlCmdTxt = "Select W_Adl1 as Tar_Single, W_Adl2 as Tar_Double, W_Adl3 as Tar_Triple,W_Adl4 as Tar_Quadr,";

                                    if (iD21_Ind == 1)
                                    {
                                        sqlCmdTxt = sqlCmdTxt + "W_ADL5 as TAR_QUIN,W_ADL6 as TAR_HEX,";
                                    }
                                    sqlCmdTxt = sqlCmdTxt + "  W_EAdl as Extra_Adult, W_Echl1 as Extra_Child, W_Echl2 as Extra_Child2,  W_Echl3 as Extra_Child3 From FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And (Room_Ty_Id = '" + weRmTy + "' OR NVL(LENGTH(TRIM(Room_Ty_Id)),0) = 0) And Rate_Ty_Id = '" + sRateTyId + "' And Currency_ID = '" + sCurrencyId + "' And '" + dbDate + "' >= FROM_DT AND '" + dbDate + "' <= TO_DT";

                                    OrlCmd.CommandText = sqlCmdTxt;
                                    OrlReq = OrlCmd.ExecuteReader();
                                    dtWE.Load(OrlReq);
                                    OrlReq.Close();
                                    OrlReq.Dispose();
                                    OrlReq = null;
                                }

                                // Only row 0 is used. Child 2 and 3 charges are cleared before
                                // filling, as in the date-table branch.
                                if (dtWE != null && dtWE.Rows.Count > 0)
                                {
                                    iExChld2 = 0;
                                    iExChld3 = 0;
                                    iExChld2For = 0;
                                    iExChld3For = 0;

                                    // On this branch a blank weekend column reads as 0, whereas
                                    // the date-table branch converts its values directly.
                                    if (sCurrencyId != "" && sCurrencyId != BaseCurId)
                                    {
                                        if (iD21_Ind == 1)
                                        {
                                            if (lTariffOccupFor == 1)
                                            {
                                                if (dtWE.Rows[0]["Tar_Single"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Single"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor == 2)
                                            {
                                                if (dtWE.Rows[0]["Tar_Double"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Double"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor == 3)
                                            {
                                                if (dtWE.Rows[0]["Tar_Triple"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Triple"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor == 4)
                                            {
                                                if (dtWE.Rows[0]["Tar_Quadr"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Quadr"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor == 5)
                                            {
                                                if (dtWE.Rows[0]["TAR_QUIN"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["TAR_QUIN"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor >= 6)
                                            {
                                                // The alias is TAR_HEX. "Tar_Hex" still matches
                                                // through the case-insensitive fallback of the
                                                // DataRow lookup.
                                                if (dtWE.Rows[0]["Tar_Hex"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Hex"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (lTariffOccupFor == 1)
                                            {
                                                if (dtWE.Rows[0]["Tar_Single"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Single"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor == 2)
                                            {
                                                if (dtWE.Rows[0]["Tar_Double"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Double"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor == 3)
                                            {
                                                if (dtWE.Rows[0]["Tar_Triple"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Triple"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                            else if (lTariffOccupFor >= 4)
                                            {
                                                if (dtWE.Rows[0]["Tar_Quadr"].ToString().Trim() != "")
                                                    iTariffForn = Convert.ToDouble(dtWE.Rows[0]["Tar_Quadr"].ToString().Trim());
                                                else
                                                    iTariffForn = 0;
                                            }
                                        }

                                        if (dtWE.Rows[0]["Extra_Adult"].ToString().Trim() != "")
                                            iExtraAdlFor = Convert.ToDouble(dtWE.Rows[0]["Extra_Adult"].ToString().Trim());
                                        else
                                            iExtraAdlFor = 0;

                                        if (dtWE.Rows[0]["Extra_Child"].ToString().Trim() != "")
                                            iExtraChildFor = Convert.ToDouble(dtWE.Rows[0]["Extra_Child"].ToString().Trim());
                                        else
                                            iExtraChildFor = 0;

                                        if (iChargeTariff == 2 || iChargeTariff == 3)
                                        {
                                            if (dtWE.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                                                iExChld2For = Convert.ToDouble(dtWE.Rows[0]["Extra_Child2"].ToString().Trim());
                                            else
                                                iExChld2For = 0;
                                            
                                            if (dtWE.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                                                iExChld3For = Convert.ToDouble(dtWE.Rows[0]["Extra_Child3"].ToString().Trim());
                                            else
                                                iExChld3For = 0;
                                        }

                                        // Weekend foreign amounts become local through Conv_Rate
                                        // and replace any date-table or source values for this
                                        // row. Discounts are left untouched by the weekend step.
                                        iTariff = iTariffForn * dConvRate;
                                        iExtraAdl = iExtraAdlFor * dConvRate;
                                        iExtraChild = iExtraChildFor * dConvRate;
                                        iExChld2 = iExChld2For * dConvRate;
                                        iExChld3 = iExChld3For * dConvRate;
                                    }
                                    else
                                    {
                                        // The base-currency branch handles occupancies 1 to 4
                                        // only, whatever D21_Ind is. Any other occupancy keeps the
                                        // tariff set earlier.
                                        if (lTariffOccupFor == 1)
                                        {
                                            if (dtWE.Rows[0]["Tar_Single"].ToString().Trim() != "")
                                                iTariff = Convert.ToDouble(dtWE.Rows[0]["Tar_Single"].ToString().Trim());
                                            else
                                                iTariff = 0;
                                        }
                                        else if (lTariffOccupFor == 2)
                                        {
                                            if (dtWE.Rows[0]["Tar_Double"].ToString().Trim() != "")
                                                iTariff = Convert.ToDouble(dtWE.Rows[0]["Tar_Double"].ToString().Trim());
                                            else
                                                iTariff = 0;
                                        }
                                        else if (lTariffOccupFor == 3)
                                        {
                                            if (dtWE.Rows[0]["Tar_Triple"].ToString().Trim() != "")
                                                iTariff = Convert.ToDouble(dtWE.Rows[0]["Tar_Triple"].ToString().Trim());
                                            else
                                                iTariff = 0;
                                        }
                                        else if (lTariffOccupFor == 4)
                                        {
                                            if (dtWE.Rows[0]["Tar_Quadr"].ToString().Trim() != "")
                                                iTariff = Convert.ToDouble(dtWE.Rows[0]["Tar_Quadr"].ToString().Trim());
                                            else
                                                iTariff = 0;
                                        }

                                        if (dtWE.Rows[0]["Extra_Adult"].ToString().Trim() != "")
                                            iExtraAdl = Convert.ToDouble(dtWE.Rows[0]["Extra_Adult"].ToString().Trim());
                                        else
                                            iExtraAdl = 0;

                                        if (dtWE.Rows[0]["Extra_Child"].ToString().Trim() != "")
                                            iExtraChild = Convert.ToDouble(dtWE.Rows[0]["Extra_Child"].ToString().Trim());
                                        else
                                            iExtraChild = 0;

                                        if (iChargeTariff == 2 || iChargeTariff == 3)
                                        {
                                            if (dtWE.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                                                iExChld2 = Convert.ToDouble(dtWE.Rows[0]["Extra_Child2"].ToString().Trim());
                                            else
                                                iExChld2 = 0;

                                            if (dtWE.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                                                iExChld3 = Convert.ToDouble(dtWE.Rows[0]["Extra_Child3"].ToString().Trim());
                                            else
                                                iExChld3 = 0;
                                        }
                                    }

                                }

                            } //Week End.

                        } // Check if Week End Tariff is Available.

                    } // Check if the guest is a compliment or House Use.

                    // Appends the row. Every number is stored as text in the untyped columns.
                    DataRow dr;
                    dr = dtCheckinInfo.NewRow();
                    // With K_Ind 1, Key uses I, the position across the whole result rather than
                    // within one registration. Registration 1005 in the third row gives "1005G3",
                    // while sKey below uses Guest_Sno, for example "1005G4". Otherwise both keys
                    // are the bare number.
                    if (K_Ind == 1)
                        dr["Key"] = lRegNo + "G" + (I + 1);
                    else
                        dr["Key"] = lRegNo;
                    dr["Reg_No"] = lRegNo;
                    dr["Tariff"] = iTariff;
                    dr["Tariff_Disc_Per"] = iDiscPer;
                    dr["Tariff_Disc_Amt"] = iDiscAmt;
                    dr["Plan_Id"] = sPlanId;
                    dr["Plan_Amt"] = iPlanAmt;
                    dr["Extra_Adult_Chrg"] = iExtraAdl;
                    dr["Extra_Child_Chrg"] = iExtraChild;
                    dr["Tariff_Chrg_Dt"] = sTariffChrDt;
                    dr["Foreigner_Ind"] = sForeignerInd;
                    dr["Room_Ty_Id"] = sRoomTyId;
                    dr["Room_No"] = sRoomNo;
                    dr["Guest_Ty_Id"] = sGuestTyId;
                    dr["Currency_Id"] = sCurrencyId;
                    dr["Tariff_Forn"] = iTariffForn;
                    dr["Extra_Adult_Forn"] = iExtraAdlFor;
                    dr["Extra_Child_Forn"] = iExtraChildFor;
                    dr["Tariff_Occup_For"] = lTariffOccupFor;
                    dr["Rate_Ty_Id"] = sRateTyId;
                    dr["Extra_Adult_Nos"] = lExtraAdlNos;
                    dr["Extra_Child_No"] = lExtraChildNos;
                    dr["Arrival_Tm"] = sArrTm;
                    dr["Tax_Appl_Tariff"] = iTaxTariff;
                    dr["Arrival_dt"] = sArrDt;
                    dr["Upgrade_Room_Ty_Id"] = sUpGrdRoomTyId;
                    dr["Extra_Child2_Chrg"] = iExChld2;
                    dr["Extra_Child3_Chrg"] = iExChld3;
                    dr["Extra_Child2_Forn"] = iExChld2For;
                    dr["Extra_Child3_Forn"] = iExChld3For;
                    dr["Extra_Child2_No"] = lExtraChild2No;
                    dr["Extra_Child3_No"] = lExtraChild3No;
                    dr["disc_liqr"] = dDiscLiqr;
                    // Written as the text "1" or "0".
                    if (bWeekEndTariff == true)
                    {
                        dr["WeekEndTariff_Appl"] = "1";
                    }
                    else
                    {
                        dr["WeekEndTariff_Appl"] = "0";
                    }
                    if (K_Ind == 1)
                        dr["sKey"] = lRegNo + "G" + iInfantOnly;
                    else
                        dr["sKey"] = lRegNo;
                    dr["Pax"] = iPax;
                    dr["Dyn1"] = sDyn1;
                    dr["Departure_Dt"] = sDeptDt;
                    // Party_id, INFANT and INFANTONLY differ in case from the declared columns.
                    // They resolve through the case-insensitive column lookup.
                    dr["Party_id"] = sPartyId;
                    dr["DISC_FOOD"] = dDiscFood;
                    dr["INFANT"] = iComputedPax;
                    dr["INFANTONLY"] = iInfant;
                    // Rows are added in source order. Repeating a number in REGNOS does not repeat
                    // rows, because an IN list returns each matching record once.
                    dtCheckinInfo.Rows.Add(dr);

                }
            }
            return flag;
        }
        /// <summary>
        /// Finds the DD_TY_ID rate type attached to this room type, rate type, currency and arrival
        /// date. It then prices the same occupancy under that rate type through fnDeclareTariff. A
        /// positive tariff is returned; anything else returns 0, which makes the caller fall back
        /// to the row's own tariff.
        /// </summary>
        double prcSetDecalreTariffFor(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string vRoomTyId, string vRateTyId, string vCurrencyId, string vArrDt, string vUpGrdRoomTyId, long vTariffCount, int D21_Ind = 0)
        {
            double a = 0;
            string szTDt = "";
            string rateGrp = "";
            string defTy = "";
            string gvcurr = "";
            double iTariff=0;

            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;

            // vArrDt is in dd/mm/yyyy form, so its parts are swapped: dd/mm/yyyy gives "mmdd", or
            // "yymmdd" with Y3_IND 1. This matches the month-first keys built from acdt.
            string strDate = vArrDt;
            string[] strPart;
            strPart = strDate.Split('/');            
            if (strPart.Length > 0) szTDt = strPart[1].Trim() + strPart[0].Trim();
            if (Y3_IND == 1)
            {
                if (strPart.Length > 0) szTDt = strPart[2].Trim().Substring(2, 2) + strPart[1].Trim() + strPart[0].Trim();
            }

            fnRetRateType(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, vRateTyId, ref rateGrp);

          // The lookup uses the booked room type even when an upgrade exists. Rows with a non-null
          // D_IND are excluded.
          string mySql= " Select DD_TY_ID FROM FO_ROOM_TYPE_TARIFF Where Company_Id = '"
                +Company_Id.Trim()+"' And Room_Ty_Id = '"+vRoomTyId+"' And Rate_Ty_Id = '"
                +vRateTyId+"' And Currency_Id = '"+vCurrencyId+"' And '"+szTDt+"' >= FROM_DT "
                +"And '"+szTDt+"' <= TO_DT  And D_IND is null";
            DataTable dtTemp = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = mySql;
                SqlReq = SqlCmd.ExecuteReader();
                dtTemp.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = mySql;
                OrlReq = OrlCmd.ExecuteReader();
                dtTemp.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            // If several rows match, only the first DD_TY_ID is used.
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                defTy = dtTemp.Rows[0]["DD_TY_ID"].ToString().Trim();
            }

            // Without a DD_TY_ID, iTariff stays 0 and the caller falls back to the row's own
            // tariff.
            if (defTy != "" && (defTy != null))
            {
                fnRetRateType(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, defTy, ref gvcurr);
                if (vUpGrdRoomTyId != "")
                {
                    // Passing acdt as C_From_Dt makes fnDeclareTariff key on the accounting date
                    // whenever acdt is non-empty. vArrDt is used only when acdt is empty.
                    iTariff = fnDeclareTariff(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, vUpGrdRoomTyId, defTy, vCurrencyId, vArrDt, vTariffCount.ToString(), 0, gvcurr, acdt, D21_Ind);
                }
                else
                {
                    iTariff = fnDeclareTariff(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, vRoomTyId, defTy, vCurrencyId, vArrDt, vTariffCount.ToString(), 0, gvcurr, acdt, D21_Ind);
                }

            }

            // A zero or negative result becomes 0.
            if (iTariff > 0)
            {
                a = iTariff;
            }
            return a;

        }

        /// <summary>
        /// Writes RATE_CAT for the given rate type into szRateCat. When no row matches, szRateCat
        /// keeps the value the caller passed in.
        /// </summary>
        public void fnRetRateType(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string szRateTyId, ref string szRateCat)
        {
            string sqlCmdTxt = "";
            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;


            // RATE_TY_NM is selected, but only RATE_CAT is copied out.
            sqlCmdTxt = "SELECT RATE_TY_NM, RATE_CAT FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + Company_Id.Trim() + "' AND RATE_TY_ID = '" + szRateTyId + "'";
            DataTable dt = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dt.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                szRateCat = dt.Rows[0]["RATE_CAT"].ToString().Trim();
            }

        }

        /// <summary>
        /// Returns one occupancy column of FO_ROOM_TYPE_TARIFF for the room type, rate type,
        /// currency and date key. No row, a blank column or an unmatched occupancy string gives 0.
        /// </summary>
        public double fnDeclareTariff(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string vRoomTyId, string vDefTyId, string vCurrencyId, string vArrDt, string vTrfOccFor, int D2_IND, string RateCat, string C_From_Dt, int D21_Ind = 0)
        {
            double a = 0;
            string maySql = "";
            string szTDt = "";

            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;

            // C_From_Dt is in month/day/year order and vArrDt in day/month/year order. The two
            // branches therefore take the parts in different orders to produce the same mmdd or
            // yymmdd key.
            if (C_From_Dt != "")
            {
                string strDate1 = C_From_Dt;
                string[] strPart1;
                strPart1 = strDate1.Split('/');
                if (strPart1.Length > 0) szTDt = strPart1[0].Trim() + strPart1[1].Trim();
                if (Y3_IND == 1)
                {
                    if (strPart1.Length > 0) szTDt = strPart1[2].Trim().Substring(2, 2) + strPart1[0].Trim() + strPart1[1].Trim();
                }
            }
            else
            {
                string strDate = vArrDt;
                string[] strPart;
                strPart = strDate.Split('/');
                if (strPart.Length > 0) szTDt = strPart[1].Trim() + strPart[0].Trim();
                if (Y3_IND == 1)
                {
                    if (strPart.Length > 0) szTDt = strPart[2].Trim().Substring(2, 2) + strPart[1].Trim() + strPart[0].Trim();
                }
            }

            
            // TAR_QUIN and TAR_HEX are selected only with D21_Ind 1. Reading a column that was not
            // selected would throw, so the branches below follow the same choice.
            maySql = "Select TAR_SINGLE, TAR_DOUBLE, TAR_TRIPLE, TAR_QUADR";

            if (D21_Ind == 1)
            {
                maySql = maySql + " , TAR_QUIN, TAR_HEX";
            }

            // The date key is compared as text against FROM_DT and TO_DT, so both bounds must use
            // the same mmdd or yymmdd layout.
            maySql = maySql + " FROM FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And Room_Ty_Id  = '" + vRoomTyId + "' And Rate_Ty_Id = '" + vDefTyId + "' And Currency_Id = '" + vCurrencyId + "' And '" + szTDt + "' >= FROM_DT And '" + szTDt + "' <= TO_DT  And D_IND is null";

            DataTable dtQvRoomTariff = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = maySql;
                SqlReq = SqlCmd.ExecuteReader();
                dtQvRoomTariff.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = maySql;
                OrlReq = OrlCmd.ExecuteReader();
                dtQvRoomTariff.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            // Only row 0 is priced.
            if (dtQvRoomTariff != null && dtQvRoomTariff.Rows.Count > 0)
            {
                if (D21_Ind == 1)
                {
                    // vTrfOccFor is matched as exact text. "2" with TAR_DOUBLE 4500 returns 4500,
                    // while "02" or "7" match nothing and return 0.
                    if (vTrfOccFor == "1")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_SINGLE"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_SINGLE"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "2")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_DOUBLE"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_DOUBLE"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "3")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_TRIPLE"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_TRIPLE"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "4")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_QUADR"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_QUADR"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "5")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_QUIN"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_QUIN"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "6")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_HEX"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_HEX"].ToString().Trim());
                    }
                } // D21 Ind
                else
                {
                    // Without D21_Ind, only "1" to "4" are priced.
                    if (vTrfOccFor == "1")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_SINGLE"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_SINGLE"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "2")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_DOUBLE"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_DOUBLE"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "3")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_TRIPLE"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_TRIPLE"].ToString().Trim());
                    }
                    else if (vTrfOccFor == "4")
                    {
                        if (dtQvRoomTariff.Rows[0]["TAR_QUADR"].ToString().Trim() != "")
                            a = Convert.ToDouble(dtQvRoomTariff.Rows[0]["TAR_QUADR"].ToString().Trim());
                    }
                }
            }
            return a;
        }

        /// <summary>
        /// Returns true when FO_Guest_Inform has a 'G' entry for pID with Tariff_Appl_Ind 1 and a
        /// null Tax_appl_ind. fnCheckIsItHouseUse requires Tax_appl_ind 1 instead, so one entry
        /// satisfies at most one of the two checks.
        /// </summary>
        bool fnCheckIsItCompliment(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pID)
        {
            bool flag = false;

            string sqlCmdTxt = "";
            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;
            sqlCmdTxt = "Select Guest_Inform_Id From FO_Guest_Inform Where Company_ID = '" + Company_Id.Trim() + "' And Guest_Inform_Ty_Id = 'G' And Tariff_Appl_Ind = 1 And Tax_appl_ind is null And Guest_Inform_Id ='" + pID + "'";
            DataTable dt_cmp = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt_cmp.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dt_cmp.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }
            // The presence of any row is the whole test; no column value is inspected.
            if (dt_cmp != null && dt_cmp.Rows.Count > 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// The same lookup as fnCheckIsItCompliment, except that Tax_appl_ind must equal 1. Any
        /// matching row returns true.
        /// </summary>
        bool fnCheckIsItHouseUse(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pID)
        {
            bool flag = false;

            string sqlCmdTxt = "";
            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;
            sqlCmdTxt = "Select Guest_Inform_Id From FO_Guest_Inform Where Company_ID = '" + Company_Id.Trim() + "' And Guest_Inform_Ty_Id = 'G' And Tariff_Appl_Ind = 1 And Tax_appl_ind = 1 And Guest_Inform_Id ='" + pID + "'";
            DataTable dt_cmp = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt_cmp.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dt_cmp.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }
            if (dt_cmp != null && dt_cmp.Rows.Count > 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Decides whether c_Ac_Dt falls on a weekday flagged in the tariff row for this room type,
        /// currency and rate type. The row must have W_IND 1, cover the date key, and have at least
        /// one of W_Adl1 to W_Adl4 set.
        /// </summary>
        bool fnChkWeekEndTariffAppl(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pRoom_Ty_Id, string pCurrencyId, string pRate_Ty_Id, string c_Ac_Dt)
        {
            bool flag = false;

            string sqlCmdTxt = "";
            string vTDt = "";
            string DateDay="";
            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;

            string strDate = c_Ac_Dt;
            string[] strPart;
            strPart = strDate.Split('/');
            // c_Ac_Dt is in month/day/year order: mm/dd/yyyy gives "mmdd", or "yymmdd" with Y3_IND
            // 1.
            if (strPart.Length > 0) vTDt = strPart[0].Trim() + strPart[1].Trim();
            if (Y3_IND == 1)
            {
                if (strPart.Length > 0) vTDt = strPart[2].Trim().Substring(2, 2) + strPart[0].Trim() + strPart[1].Trim();
            }


            // SQL Server gives the weekday name in the session language. The three-letter
            // comparisons below therefore expect English names.
            sqlCmdTxt = "SELECT LEFT(DATENAME(WEEKDAY,'"+c_Ac_Dt+"'),3) AS DATNM";
            DataTable dt_DateName = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt_DateName.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                // Oracle parses c_Ac_Dt as MM/DD/YYYY through a bind parameter and formats the
                // weekday as a three-letter English abbreviation.
                sqlCmdTxt = "SELECT SUBSTR(TO_CHAR(TO_DATE(:AC_DT,'MM/DD/YYYY'),'DY','NLS_DATE_LANGUAGE=ENGLISH'),1,3) AS DATNM FROM DUAL";
                OrlCmd.CommandText = sqlCmdTxt;
                OrlCmd.Parameters.Add("AC_DT", OracleType.VarChar).Value = c_Ac_Dt;
                OrlReq = OrlCmd.ExecuteReader();
                dt_DateName.Load(OrlReq);
                // The parameters are cleared so the shared command does not carry AC_DT into the
                // next query.
                OrlCmd.Parameters.Clear();
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            if (dt_DateName != null && dt_DateName.Rows.Count > 0)
            {
                DateDay = dt_DateName.Rows[0]["DATNM"].ToString().Trim();
            }

            // The date key is compared as text against FROM_DT and TO_DT, as in the other tariff
            // lookups.
            sqlCmdTxt = "Select W_1,W_2,W_3,W_4,W_5,W_6,W_7 FROM FO_ROOM_TYPE_TARIFF WHERE Company_Id ='"+Company_Id.Trim()+"' and Room_Ty_Id ='"+pRoom_Ty_Id+"' and Currency_Id ='"+pCurrencyId+"' and Rate_Ty_Id ='"+pRate_Ty_Id+"' and W_IND = 1 and '"+vTDt+"' >= FROM_DT and '"+vTDt+"' <= TO_DT and  (W_Adl1 is not null Or W_Adl2 is not null Or W_Adl3 is not null Or W_Adl4 is not null )";

            DataTable dt_WE = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dt_WE.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dt_WE.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            // W_1 stands for Monday through W_7 for Sunday. Only the column for the matched day
            // equal to "1" returns true; a Saturday checks W_6. No row, or an unrecognised day
            // name, returns false.
            if (dt_WE != null && dt_WE.Rows.Count > 0)
            {
                if (DateDay.ToUpper() == "MON" && dt_WE.Rows[0]["W_1"].ToString().Trim() == "1")
                    flag = true;
                else if (DateDay.ToUpper() == "TUE" && dt_WE.Rows[0]["W_2"].ToString().Trim() == "1")
                    flag = true;
                else if (DateDay.ToUpper() == "WED" && dt_WE.Rows[0]["W_3"].ToString().Trim() == "1")
                    flag = true;
                else if (DateDay.ToUpper() == "THU" && dt_WE.Rows[0]["W_4"].ToString().Trim() == "1")
                    flag = true;
                else if (DateDay.ToUpper() == "FRI" && dt_WE.Rows[0]["W_5"].ToString().Trim() == "1")
                    flag = true;
                else if (DateDay.ToUpper() == "SAT" && dt_WE.Rows[0]["W_6"].ToString().Trim() == "1")
                    flag = true;
                else if (DateDay.ToUpper() == "SUN" && dt_WE.Rows[0]["W_7"].ToString().Trim() == "1")
                    flag = true;
            }

            return flag;

        }

        /// <summary>
        /// Copies every FO_GUEST_INFORM row for the company into DTTAXAPPL, keyed by type and id
        /// joined with "~". A blank Tax_Appl_Ind becomes 0.
        /// </summary>
        void fnLoadTaxApplInd(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd)
        {
            string sqlCmdTxt = "";
            int inValue;
            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;
            sqlCmdTxt = "Select Guest_Inform_Ty_Id,Guest_Inform_Id,Tax_Appl_Ind  From FO_GUEST_INFORM Where Company_Id = '" + Company_Id.Trim() + "'";
            DataTable dtTaxAppInd = new DataTable();

            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlReq = SqlCmd.ExecuteReader();
                dtTaxAppInd.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlReq = OrlCmd.ExecuteReader();
                dtTaxAppInd.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            // The table is rebuilt only when rows exist. With no rows, the earlier DTTAXAPPL stays
            // in place.
            if (dtTaxAppInd != null && dtTaxAppInd.Rows.Count > 0)
            {
                dtTaxAppl = new DataTable();
                dtTaxAppl.Columns.Add("Key");
                dtTaxAppl.Columns.Add("TaxApplInd");
                dtTaxAppl.Columns.Add("GuestInformType");
                dtTaxAppl.Columns.Add("GuestInform");

                // Each source row produces exactly one output row.
                for (int i = 0; i < dtTaxAppInd.Rows.Count;i++ )
                {
                    if (dtTaxAppInd.Rows[i]["Tax_Appl_Ind"].ToString().Trim() != "")
                        inValue = Convert.ToInt32(dtTaxAppInd.Rows[i]["Tax_Appl_Ind"].ToString().Trim());
                    else
                        inValue = 0;
                    DataRow dr = dtTaxAppl.NewRow();
                    // Type "G" and id "X1" give the key "G~X1". Key is not declared unique, so
                    // repeated source pairs give repeated keys.
                    dr["Key"] = dtTaxAppInd.Rows[i]["Guest_Inform_Ty_Id"].ToString().Trim() + "~" + dtTaxAppInd.Rows[i]["Guest_Inform_Id"].ToString().Trim();
                    dr["TaxApplInd"] = inValue;
                    dr["GuestInformType"] = dtTaxAppInd.Rows[i]["Guest_Inform_Ty_Id"].ToString().Trim();
                    dr["GuestInform"] = dtTaxAppInd.Rows[i]["Guest_Inform_Id"].ToString().Trim();
                    dtTaxAppl.Rows.Add(dr);

                }
            }
            

        }

        /// <summary>
        /// Recomputes the stored charge amount for one number: the DrCr_Ind 1 sum minus the
        /// DrCr_Ind 2 sum is written to FO_PM_C.Chr_Amt. Sums of 5000 and 3200 store 1800.
        /// </summary>
        void prcCalcPayMasterChrAmt(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, long pPmNo)
        {
            string sqlCmdTxt = "";
            double dbAmt, crAmt, BalAmt;

            // Each sum is read with ExecuteScalar and converted to double before the subtraction.
            sqlCmdTxt = "Select Sum(Amt) from AAFO0M0080 Where Company_Id = '" + Company_Id + "' and DrCr_Ind = 1 and Reg_No =" + pPmNo;
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                crAmt = Convert.ToDouble(SqlCmd.ExecuteScalar());
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                crAmt = Convert.ToDouble(OrlCmd.ExecuteScalar());
            }

            sqlCmdTxt = " Select Sum(Amt) from AAFO0M0080 Where Company_Id = '" + Company_Id + "' and DrCr_Ind = 2 and Reg_No =" + pPmNo;
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                dbAmt = Convert.ToDouble(SqlCmd.ExecuteScalar());
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                dbAmt = Convert.ToDouble(OrlCmd.ExecuteScalar());
            }

            // The balance is overwritten, not added to. Repeated calls store the same value as
            // long as the summed amounts do not change.
            BalAmt = crAmt - dbAmt;

            // BalAmt is concatenated as text, so its string form is what the database parses.
            sqlCmdTxt = " Update FO_PM_C set Chr_Amt =" + BalAmt + " Where Company_Id = '" + Company_Id + "' and Reg_No =" + pPmNo;
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = sqlCmdTxt;
                SqlCmd.ExecuteNonQuery();
            }
            else
            {
                OrlCmd.CommandText = sqlCmdTxt;
                OrlCmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Counts the pax left after removing guests from the company's own country or flagged with
        /// GRTX_IND 1, then adds the infants. ind 1 reads reservation guests and ind 0 check-in
        /// guests, in Guest_Sno order, limited to the first iPax of them.
        /// </summary>
        int fnComputePax(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, short ind, int iPax, ref int iInfant, string lRegNo)
        {
            SqlDataReader SqlReq = null;
            OracleDataReader OrlReq = null;

            string szSQL="";
            string szLoalCountry="";
            int i,iComputedPax;

            iComputedPax = iPax + iInfant;

            szLoalCountry="";
            // With no company row, Convert.ToString turns the null scalar into an empty string. In
            // that case only GRTX_IND can exclude guests.
            szSQL=" Select Country_Id from MST_COMPANY Where Company_Id ='"+Company_Id+"'" ;
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = szSQL;
                szLoalCountry=Convert.ToString(SqlCmd.ExecuteScalar());
            }
            else
            {
                OrlCmd.CommandText = szSQL;
                szLoalCountry=Convert.ToString(OrlCmd.ExecuteScalar());
            }

            // Top iPax limits the scan to the booked pax count. With iPax 0, no guest is read.
            if (ind == 1)
                szSQL = " Select Top " + iPax + " B.Guest_Id ,B.Country_Id,ISNULL(B.GRTX_IND,0) AS GRTX_IND from FO_RESERVE_DET A inner join FO_GUEST B on A.Company_Id =B.Company_Id and A.G_Id=B.Guest_Id  Where A.Company_Id ='" + Company_Id + "' and A.Reserve_no in(" + lRegNo + ") order by Guest_Sno";
            else
                szSQL = " Select Top " + iPax + " B.Guest_Id ,B.Country_Id,ISNULL(B.GRTX_IND,0) AS GRTX_IND from FO_CHECKIN_DET A inner join FO_GUEST B on A.Company_Id =B.Company_Id and A.Guest_Id=B.Guest_Id  Where A.Company_Id ='" + Company_Id + "' and A.Reg_no in (" + lRegNo + ") order by Guest_Sno";

            DataTable dt_Paxsplit = new DataTable();
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = szSQL;
                SqlReq = SqlCmd.ExecuteReader();
                dt_Paxsplit.Load(SqlReq);
                SqlReq.Close();
                SqlReq.Dispose();
                SqlReq = null;
            }
            else
            {
                OrlCmd.CommandText = szSQL;
                OrlReq = OrlCmd.ExecuteReader();
                dt_Paxsplit.Load(OrlReq);
                OrlReq.Close();
                OrlReq.Dispose();
                OrlReq = null;
            }

            if (dt_Paxsplit != null && dt_Paxsplit.Rows.Count >0)
            {
                for (i = 0;i < dt_Paxsplit.Rows.Count; i++)
                {
                    // Each local or flagged guest lowers iPax by one. With pax 3 and 1 infant,
                    // where two guests are local and one is foreign without the flag, iPax becomes
                    // 1 and the result is 2.
                    if (dt_Paxsplit.Rows[i]["Country_Id"].ToString().Trim() == szLoalCountry.Trim() || Convert.ToInt16(dt_Paxsplit.Rows[i]["GRTX_IND"].ToString().Trim()) == 1)
                    {
                        iPax--;
                    }
                    
                }
            }

            // iInfant is passed by reference but only read, so the caller's infant count is
            // unchanged.
            iComputedPax = iPax + iInfant;

            return iComputedPax;

        }
    }
}
