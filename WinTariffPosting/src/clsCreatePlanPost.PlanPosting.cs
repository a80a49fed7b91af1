/*
 * Posts plan charges for one registration or reservation on one accounting date. Outside
 * reservation mode it also writes a departure stamp to FO_CHECKIN.Plan_Chr_Dt. fnNewCreatePlanTrn
 * first reads settings from FO_CONTROL, FO_CONT and MST_COMPANY into locals and into instance
 * fields such as Base_Currency_Id and Y3_Ind. It then loads the stay rows and works through them
 * in order. For each row it settles the amount from the caller's figures, stored tariff edits,
 * weekend tariffs, currency conversion, discount, child rates and a day count, and backs out
 * inclusive tax where configured. It then inserts a room transaction row into a table chosen by
 * the reservation and check-in flags. Every query passes the shared SqlClient and OracleClient
 * connection and command fields, and failures surface as false with ErrMsg set.
 */
namespace WinTariffPosting
{
    #region Selected NameSpaces...
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.OracleClient;
    using System.Linq;
    using wsInit;
    #endregion Selected NameSpaces...

    public partial class clsCreatePlanPost
    {
        #region Selected Method...
        /// <summary>
        /// Returns true when the row loop and the final check-in update finish. It also returns
        /// true early when QQ_IND is 1 and fnGetPlanInclusiveInd reports 1 for the stay's rate
        /// type. It returns false with ErrMsg set when the P serial row is missing or anything
        /// throws. C_REG_NO is a registration number, or a reservation number when
        /// bCreateForReservation is true. bCheckIn 1 posts to FC_ROOM_TRN_RS1 and reservations post
        /// to FC_ROOM_TRN_RS. Otherwise the row goes to FC_ROOM_TRN together with an FC_GUEST_CHR
        /// charge. A non-zero C_CONV_RATE replaces the stored currency rate, and a positive
        /// C_TRF_CHRG_DAYS replaces the computed day count.
        /// </summary>
        public bool fnNewCreatePlanTrn(long C_REG_NO, string C_ROOM_NO, string C_Account_Dt, double C_PLAN_AMT, double C_PLAN_AMT_FORN, string C_Plan_Id,
                                        int C_TRF_CHRG_DAYS, double C_PLAN_AMT_CHILD, double C_PLAN_AMT_FORN_CHILD, int C_NO_OF_CHILD,
                                        double C_PLAN_AMT_CHILD2, double C_PLAN_AMT_FORN_CHILD2, int C_NO_OF_CHILD2,
                                        double C_PLAN_AMT_CHILD3, double C_PLAN_AMT_FORN_CHILD3, int C_NO_OF_CHILD3, bool bCreateForReservation, double C_CONV_RATE, int K_Ind,
                                        int bCheckIn = 0)
        {
            // Set to true only after the loop and the FO_CHECKIN update complete; every other exit
            // returns its own value directly.
            bool functionReturnValue = false;

            // Any exception from a query, a Convert call or an insert lands in the catch below,
            // which stores the message in ErrMsg and returns false. Rows inserted by earlier
            // iterations are not removed by this method.
            try
            {
                // Only one reader type is used per query. Db_Type "1" takes the SqlClient path and
                // any other value the OracleClient path. Each reader is closed and nulled right
                // after its DataTable is loaded, so the shared command can run the next query.
                SqlDataReader myReader = null;
                OracleDataReader myOraReader = null;

                string cmdStr = "";
                string cmdStr2 = "";
                string sGstReveID = "";
                // Copied from QQ_IND. When it is 1, the inclusive-plan check inside the loop can
                // end the whole method with true before anything is posted for that row.
                int CCSPlanIns = 0;
                // Set by the pro-rata step. 1 moves the departure stamp written to Plan_Chr_Dt to
                // the day after the accounting date, and 0 keeps it on the accounting date.
                int iFlg = 0;
                string xDepTime = "";
                // Day multiplier for the plan and child amounts. It is 0, 1 or 2 from the pro-rata
                // step, or C_TRF_CHRG_DAYS when that is positive.
                double iReCount = 0;
                double fTranAmt = 0;
                double fFornAmt = 0;
                double dTmpDiscAmt = 0;
                double dTranDiscAmt = 0;
                // Transaction number used as Ref_Bill_No on the room row and passed to the tax
                // routines. It is 1 in reservation and check-in modes, and the freshly incremented
                // P serial in the plain posting mode.
                long iTrnNo = 0;
                // Next SNo for the room transaction row: the target table's current maximum for
                // this registration plus one, or 1 when the maximum is empty.
                long iRoomNo = 0;
                // True when PRINT_TARIFF_DISC is 2. The name of plan C_Plan_Id is then appended to
                // the revenue name on the room transaction row.
                bool bPlanCngDateChk = false;
                string pQRev = "";
                string sPlnRevStructId = "";
                string sDate = "";
                string sGuestTyId = "", sCurID = "";
                // fPlanAmt is the base-currency amount and fPlanAmtFor the foreign one. dTemp is
                // the conversion rate, which is left at 0 for a base-currency stay.
                double fPlanAmt = 0, fPlanAmtFor = 0, fPlanDiscPer = 0, fPlanDiscAmt = 0, dTemp = 0;
                // Tax_Appl_Ind of the guest type. A value of 1 loads the separate revenue list
                // from fnLoadDiplomatTaxes and skips every tax calculation for the row.
                int iStat = 0;
                int iPax = 0;
                string sRoomTyID = "", sRateTy = "", roundOff = "", xPlanDepRef = "", eqRev = "";
                int iSplCalcType = 0;
                int iNo = 0;
                string sArrTm = "", sArrDt = "", sTmpRoomTy = "", sPlanId = "";
                double dTmpChild = 0, dTmpChildFor = 0, dTmpChild2 = 0, dTmpChildFor2 = 0, dTmpChild3 = 0, dTmpChildFor3 = 0;
                double dTaxAmtSG = 0;
                int iTaxCnt = 0;
                // Counts read from A3_3 and A3_2. Both are taken off Pax, and the child count is
                // then used up against the caller's three child tiers.
                int iAdultCntSp = 0;
                int iChildCntSp = 0;
                int qLen = 0;
                int K_LenSpace1 = 0;
                int K_Limit = 0;
                int iSpSerNo = 0;
                string wkRateChr = "", sMnYr1 = "", sPlnRevId = "", sWkDayPlnRevID = "";
                bool bMonYr = false;
                double dTotAmt = 0;
                double dTaxAmt = 0;
                // Read as minutes from Grace_Tm_Min and turned into whole hours before being added
                // to decimal clock times.
                double fCheckInHrs = 0;
                // xCurTime holds the current date as dd/mm/yyyy and xClearTime the current time as
                // hh:mm. sYrMonth holds the current date and time that goes into Update_Dt. All
                // three come from the FO_CONT query, shifted by the configured offset when there
                // is one.
                string xCurTime = "", xClearTime = "", sYrMonth = "";
                // In_Gst_Ind, k_Tax and m_Tax. iln 1, jln 2 to 4 or illl 2 each open the export
                // tax check for a row.
                int iln = 0, jln = 0, illl = 0;
                int iTariffPstAppl = 0;
                // These start from B2B_RT_APPL and SEZ_RT_APPL. Both are passed by ref to
                // fnIsItSEZ, so a row can change them for the rows that follow.
                int iMinNoOfPax = 0;
                int iMult = 0;
                // Decimal places from VAL_DECIM_LIMIT, used to round posted amounts and to format
                // the tax rounding residue.
                int K_Distance = 0;
                int iMaxLen = 0;
                int iUpdStat = 0;
                string QFlag = "", sRevToPst = "", GstTaxId = "", sSezTaxId = "";
                // Together these decide whether stored per-date tariff edits replace the plan and
                // child amounts in reservation and check-in modes.
                int iTariffEditInd = 0, iF6Ind = 0, iQ19Ind = 0;
                string sDepDt = string.Empty;
                int pCompFlag = 0;
                string sWkPkgType = "";

                // Clock times are kept as decimals in hh.mm form, so 14:30 becomes 14.30. Minutes
                // act as hundredths, and whole grace hours can be added directly.
                double iArrTime = 0, iDepTime = 0, iClrTime = 0, dDiffDays = 0;
                string sStruXml = "", sTaxRevID = "", sDt = "";
                int sno = 0;
                bool Flag90 = false;
                bool bExports = false;
                // Column-to-value map that wsInit.cDbUntility.wInsertQry turns into an insert
                // statement; it is cleared after each insert.
                System.Collections.Hashtable ht = null;

                // objCom rounds converted amounts, objTaxCalc works out inclusive and posted
                // taxes, and objFormat formats the rounding residue to K_Distance decimals.
                Common objCom = new Common();
                clsTaxCalc objTaxCalc = new clsTaxCalc();
                clsFormat objFormat = new clsFormat();

                // Company and user are set on the tax calculator before any of its calculation
                // methods are called.
                objTaxCalc.COMPANY_ID = Company_Id.Trim();
                objTaxCalc.USERID = userid.Trim();

                string offSetStr = string.Empty;

                #region Get FO Config File...

                // ISNULL is used for Db_Type "1" and NVL otherwise, so every setting arrives as 0
                // or empty text instead of null and the Convert calls below get parsable values.
                // Cur_Dt comes back as dd/mm/yyyy (style 103). F21_Ind is aliased SEZ_Appl_Ind and
                // is read under that alias.
                cmdStr2 = "Select " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Forn_Round_Off_Ind,0) AS Forn_Round_Off_Ind, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Def_Tariff_Chrg_ID,'') AS Def_Tariff_Chrg_ID, " +
                                " CONVERT(varchar,Cur_Dt,103) AS Cur_Dt, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Grace_Tm_Min,0) AS Grace_Tm_Min, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Plan_Compute_Type,0) AS Plan_Compute_Type, " +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(Rate_Cat_Appl_Ind,0) AS Rate_Cat_Appl_Ind, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(PLAN_APPL_IND,0) AS PLAN_APPL_IND, " +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(D12_IND,0) AS D12_IND, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Z6_Ind,0) AS Z6_Ind, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(EXT_CHRG_EDIT_IND,0) As EXT_CHRG_EDIT_IND, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(n12_ind,0) AS n12_ind, " +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(k12_Ind,0) AS k12_Ind," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(F8_Id,'') AS F8_Id, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(G8_Id,'') AS G8_Id," +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(H8_Id,'') AS H8_Id," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(x17_ind,0) AS x17_ind, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(B18_Ind,0) AS B18_Ind," +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(PRINT_TARIFF_DISC,0) AS PRINT_TARIFF_DISC, " +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(F21_Ind,0) AS SEZ_Appl_Ind," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(D21_Ind,0) AS D21_Ind," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(X23_Ind,0) AS X23_Ind, " +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(A24_IND,0) AS A24_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(H21_Ind,0) AS H21_Ind," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(F22_IND,0) AS F22_IND," +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(Tariff_Edit_Ind,0) as Tariff_Edit_Ind,  " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(F6_Ind,0) as F6_Ind, " +
                                (Db_Type == "1" ? "ISNULL" : "NVL") + "(Q19_Ind,0) as Q19_Ind From FO_CONTROL Where Company_Id = '" + Company_Id.Trim() + "'";

                DataTable foConfig = new DataTable();

                // Same load pattern as every direct query here: execute on the shared command,
                // load the DataTable, then close and dispose the reader.
                if (Db_Type == "1")
                {
                    objSqlCmd.CommandText = cmdStr2;
                    myReader = objSqlCmd.ExecuteReader();
                    foConfig.Load(myReader);
                    myReader.Close();
                    myReader.Dispose();
                    myReader = null;
                }
                else
                {
                    objOrlCmd.CommandText = cmdStr2;
                    myOraReader = objOrlCmd.ExecuteReader();
                    foConfig.Load(myOraReader);
                    myOraReader.Close();
                    myOraReader.Dispose();
                    myOraReader = null;
                }

                // Only the first row is read. Without a row every setting keeps its initial value.
                // eqRev then stays empty, so no day multiplier is applied and Plan_Chr_Dt is
                // written empty.
                if (foConfig != null && foConfig.Rows.Count > 0)
                {
                    sDate = foConfig.Rows[0]["Cur_Dt"].ToString().Trim();
                    // K12_IND 1 turns on the plan revenue lookup through FO_P and FC_REVENUE for
                    // every row.
                    K_Limit = Convert.ToInt32(foConfig.Rows[0]["K12_IND"].ToString().Trim());
                    // Z6_Ind 1 together with EXT_CHRG_EDIT_IND 8 makes the conversion rate come
                    // from C_S_A instead of Sale_Conv_Rate.
                    qLen = Convert.ToInt32(foConfig.Rows[0]["Z6_Ind"].ToString().Trim());
                    K_LenSpace1 = Convert.ToInt32(foConfig.Rows[0]["EXT_CHRG_EDIT_IND"].ToString().Trim());
                    // Later passed through Convert.ToInt32 as the rounding mode for amounts
                    // converted from foreign currency.
                    roundOff = foConfig.Rows[0]["Forn_Round_Off_Ind"].ToString().Trim();
                    // Selects the departure reference time below. Codes E, N, Q, R and U also
                    // enable the day multiplier, and H builds the departure stamp from the arrival
                    // time.
                    eqRev = foConfig.Rows[0]["Def_Tariff_Chrg_Id"].ToString().Trim();
                    fCheckInHrs = Convert.ToDouble(foConfig.Rows[0]["Grace_Tm_Min"].ToString().Trim());
                    // 1 prices the plan per person, with pax multiplication and child tiers priced
                    // apart. Any other value treats the plan amount as a room total and adds each
                    // child amount once.
                    iSplCalcType = Convert.ToInt32(foConfig.Rows[0]["Plan_Compute_Type"].ToString().Trim());
                    // D12_IND 1 takes the dated rate from MST_CURRENCY1 instead of the single rate
                    // in MST_CURRENCY.
                    iNo = Convert.ToInt32(foConfig.Rows[0]["D12_IND"].ToString().Trim());
                    if (Convert.ToInt32(foConfig.Rows[0]["PRINT_TARIFF_DISC"].ToString().Trim()) == 2)
                        bPlanCngDateChk = true;

                    // F21_Ind read through its SEZ_Appl_Ind alias. It must be 1 for party or guest
                    // rows to count as exports in the tax step.
                    iTariffPstAppl = Convert.ToInt32(foConfig.Rows[0]["SEZ_Appl_Ind"].ToString().Trim());
                    // H21_Ind 1 or 2 loads a package type per row. It also chooses whether
                    // tax_appl_tariff or Tariff is handed to the tax routines as the amount to
                    // check.
                    pCompFlag = Convert.ToInt32(foConfig.Rows[0]["H21_Ind"].ToString().Trim());
                    // The per-date tariff edit lookup runs only when Tariff_Edit_Ind is 1 or
                    // F6_Ind is 2, and Q19_Ind is also 1.
                    iTariffEditInd = Convert.ToInt32(foConfig.Rows[0]["Tariff_Edit_Ind"].ToString().Trim());
                    iF6Ind = Convert.ToInt32(foConfig.Rows[0]["F6_Ind"].ToString().Trim());
                    iQ19Ind = Convert.ToInt32(foConfig.Rows[0]["Q19_Ind"].ToString().Trim());
                }

                #endregion Get FO Config File...

                #region Check Config File (41)

                // FO_CONT settings. The select list ends with a comma because the current date and
                // time columns are appended next.
                cmdStr2 = "SELECT " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(B3_IND,0) AS B3_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(L1_IND,0) AS L1_IND, " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(D2_IND,0) AS D2_IND, " +
                          (Db_Type == "1" ? "ISNULL" : "NVL") + "(R3_IND,0) AS R3_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(C3_IND,0) AS C3_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(M10_IND,0) AS M10_IND, " +
                          (Db_Type == "1" ? "ISNULL" : "NVL") + "(D11_IND,0) AS D11_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(R11_IND,0) AS R11_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(C15_IND,0) AS C15_IND, " +
                          (Db_Type == "1" ? "ISNULL" : "NVL") + "(CC15_PER,0) AS CC15_PER," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(S14_IND,0) AS S14_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(A14_IND,0) AS A14_IND, " +
                          (Db_Type == "1" ? "ISNULL" : "NVL") + "(QQ_IND,0) AS QQ_IND," + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Y3_IND,0) AS Y3_IND,";

                DataTable controlFile = new DataTable();

                // This helper is only used here to read the company's time-zone offset setting.
                clsCreateTariff objCrtTar41 = new clsCreateTariff();
                objCrtTar41.COMPANY_ID = Company_Id.Trim();
                objCrtTar41.DB_TYPE = "1";
                objCrtTar41.CONSTR = constr;
                objCrtTar41.USERID = userid;
                objCrtTar41.OBJSQLCON = objSqlCon;
                objCrtTar41.OBJSQLCMD = objSqlCmd;

                // An empty offset makes the query read the server clock. Otherwise the clock is
                // moved to the configured offset with SWITCHOFFSET.
                offSetStr = objCrtTar41.fnGetOffSetSetting(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Company_Id.Trim());
                if (offSetStr.Trim() == "")
                {
                    // Style 103 gives dd/mm/yyyy. SUBSTRING of style 114 with start 0 and length 6
                    // keeps five characters, so 14:35:12:123 yields 14:35. CURDTTM joins style 101
                    // mm/dd/yyyy with the full time.
                    cmdStr2 += " CONVERT(VARCHAR,GETDATE(),103) AS CURDT,SUBSTRING(CONVERT(VARCHAR,GETDATE(),114),0,6) AS CURTM, " +
                               "CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM";
                }
                else
                {
                    // The same three columns computed on the shifted clock; LEFT of 12 characters
                    // keeps hh:mi:ss:mmm.
                    cmdStr2 += " CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSetStr.Trim() + "'),103) AS CURDT," +
                               "SUBSTRING(CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSetStr.Trim() + "'),114),0,6) AS CURTM, " +
                               "CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSetStr.Trim() + "'),101) + ' ' + " +
                               "LEFT(CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + offSetStr.Trim() + "'),114),12) AS CURDTTM";
                }

                cmdStr2 += " FROM FO_CONT WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
                if (Db_Type == "1")
                {
                    objSqlCmd.CommandText = cmdStr2;
                    myReader = objSqlCmd.ExecuteReader();
                    controlFile.Load(myReader);
                    myReader.Close();
                    myReader.Dispose();
                    myReader = null;
                }
                else
                {
                    objOrlCmd.CommandText = cmdStr2;
                    myOraReader = objOrlCmd.ExecuteReader();
                    controlFile.Load(myOraReader);
                    myOraReader.Close();
                    myOraReader.Dispose();
                    myOraReader = null;
                }

                // CURDT, CURTM and CURDTTM feed xCurTime, xClearTime and sYrMonth. Y3_Ind and
                // CCSPlanIns come from the same row.
                if (controlFile != null && controlFile.Rows.Count > 0)
                {
                    Y3_Ind = Convert.ToInt32(controlFile.Rows[0]["Y3_IND"].ToString().Trim());
                    CCSPlanIns = Convert.ToInt32(controlFile.Rows[0]["QQ_IND"].ToString().Trim());
                    xCurTime = controlFile.Rows[0]["CURDT"].ToString().Trim();
                    xClearTime = controlFile.Rows[0]["CURTM"].ToString().Trim();
                    sYrMonth = controlFile.Rows[0]["CURDTTM"].ToString().Trim();

                }
                #endregion Check Config File (41)

                #region Get Base Currency...

                // Company settings: base currency, the decimal limit for amounts, and the GST and
                // SEZ switches used by the export tax check.
                cmdStr = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT,ISNULL(In_Gst_Ind,0) AS In_Gst_Ind," +
                         "ISNULL(k_Tax,0) AS k_Tax,ISNULL(m_Tax,0) AS m_Tax, POS_SEZ_TAX" +
                        ",ISNULL(SEZ_RT_APPL,0) AS 'SEZ_RT_APPL',  ISNULL(B2B_RT_APPL,0) AS 'B2B_RT_APPL'  FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";

                DataTable companyFile = new DataTable();
                companyFile = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                if (companyFile != null && companyFile.Rows.Count > 0)
                {
                    // Base_Currency_Id is an instance field. Every foreign-currency decision below
                    // compares the row's Currency_Id with it.
                    Base_Currency_Id = companyFile.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                    K_Distance = Convert.ToInt32(companyFile.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());

                    iln = Convert.ToInt32(companyFile.Rows[0]["In_Gst_Ind"].ToString().Trim());
                    jln = Convert.ToInt32(companyFile.Rows[0]["k_Tax"].ToString().Trim());
                    illl = Convert.ToInt32(companyFile.Rows[0]["m_Tax"].ToString().Trim());

                    // This company-level value is cleared at the start of each row's inclusive-tax
                    // step, so only fnIsItSEZ can supply it there.
                    sSezTaxId = companyFile.Rows[0]["POS_SEZ_TAX"].ToString().Trim();
                    iMult = Convert.ToInt32(companyFile.Rows[0]["SEZ_RT_APPL"].ToString().Trim());
                    iMinNoOfPax = Convert.ToInt32(companyFile.Rows[0]["B2B_RT_APPL"].ToString().Trim());
                }

                #endregion Get Base Currency...

                // Starting amounts come from the caller. The loop can replace them from the stay
                // row, a stored tariff edit or a weekend tariff.
                fPlanAmt = C_PLAN_AMT;
                fPlanAmtFor = C_PLAN_AMT_FORN;


                // Math.Round with zero decimals rounds halves to even, so 90 minutes give 2 hours,
                // 150 give 2 and 30 give 0.
                if (fCheckInHrs > 0)
                    fCheckInHrs = Math.Round(fCheckInHrs / 60, 0);

                // Reference departure times. Both dot and colon forms appear here. They are turned
                // into decimals for comparisons and into hh:mm for the stamp.
                if (eqRev == "E")
                    xPlanDepRef = "11.00";
                else if (eqRev == "N")
                    xPlanDepRef = "12.00";
                else if (eqRev == "Q")
                    xPlanDepRef = "14:00";
                else if (eqRev == "R")
                    xPlanDepRef = "15:00";
                else if (eqRev == "U")
                    xPlanDepRef = "13:00";

                // Check-in mode reads FO_CHECKIN with its own Plan_Amt columns, and Guest_Sno is
                // fixed to 1.
                if (bCreateForReservation == false && bCheckIn == 1)
                    cmdStr = "Select convert(varchar,departure_dt,101) as 'DepDt',CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT,ARRIVAL_TM,Guest_Ty_Id,Currency_Id,Pax,Plan_Disc_Per,Plan_Disc_Amt, Room_Ty_Id,upgrade_room_ty_id,"
                       + "Rate_Ty_Id, Plan_Id, A3_3, A3_2, 1 as Guest_Sno,Plan_Amt,Plan_Amt_Forn,Party_id,Guest_Id,ISNULL(tax_appl_tariff,0) AS 'tax_appl_tariff',(ISNULL(Tariff,0)-ISNULL(Tariff_Disc_Amt,0)) as Tariff From FO_CHECKIN Where Company_Id = '" +
                              Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                else
                {
                    // K_Ind 1 joins FO_CHECKIN_DET, giving one row per detail entry with its own
                    // rate type, plan, amounts and folio. Pax is forced to 1 and both discounts to
                    // 0. Otherwise FO_CHECKIN is read without plan amounts, so the caller's
                    // amounts stay in use.
                    if (bCreateForReservation == false && K_Ind == 1)
                        cmdStr = "Select convert(varchar,departure_dt,101) as 'DepDt',CONVERT(VARCHAR,A.ARRIVAL_DT,103) AS ARRIVAL_DT,A.ARRIVAL_TM,A.Guest_Ty_Id,A.Currency_Id,1 as Pax,0 as Plan_Disc_Per, 0 as Plan_Disc_Amt, A.Room_Ty_Id,"
                                + "A.upgrade_room_ty_id,B.R_Ty as Rate_Ty_Id, B.P_Id as Plan_Id, B.Folio_No,B.P_A as Plan_Amt,B.FP_A as Plan_Amt_Forn, A.A3_3, A.A3_2, B.Guest_Sno,A.Party_id,A.Guest_Id,ISNULL(A.tax_appl_tariff,0) AS 'tax_appl_tariff',(ISNULL(A.Tariff,0)-ISNULL(A.Tariff_Disc_Amt,0)) as Tariff From FO_CHECKIN A Inner Join"
                                  + " FO_CHECKIN_DET B On A.Company_Id=B.Company_Id and A.Reg_No=B.Reg_No Where A.Company_Id = '" + Company_Id.Trim() + "' And B.Reg_No = " + C_REG_NO;
                    else
                        cmdStr = "Select convert(varchar,departure_dt,101) as 'DepDt',CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT,ARRIVAL_TM,Guest_Ty_Id,Currency_Id,Pax,Plan_Disc_Per,Plan_Disc_Amt,"
                           + " Room_Ty_Id,upgrade_room_ty_id,Rate_Ty_Id, Plan_Id, A3_3, A3_2, 1 as Guest_Sno,Party_id,Guest_Id,ISNULL(tax_appl_tariff,0) AS 'tax_appl_tariff',(ISNULL(Tariff,0)-ISNULL(Tariff_Disc_Amt,0)) as Tariff"
                              + " From FO_CHECKIN Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                }

                // Reservation mode replaces whichever query was built above and reads FO_RESERVE
                // by Reserve_No. REGN_ID is selected as upgrade_room_ty_id, and the split counts
                // and tax_appl_tariff are selected as 0.
                if (bCreateForReservation == true)
                    cmdStr = "Select convert(varchar,departure_dt,101) as 'DepDt',CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT,ARRIVAL_TM,Guest_Ty_Id,Currency_Id,Pax,Plan_Disc_Per,Plan_Disc_Amt,"
                       + " Room_Ty_Id,REGN_ID as upgrade_room_ty_id,Rate_Ty_Id,0 as Folio_No,Plan_Amt,Plan_Amt_Forn, Plan_Id,0 as A3_3,  0 as A3_2,DEPARTURE_DT,Guest_Party_Id as  PARTY_ID,1 as Guest_Sno,Guest_Id,0 as Tax_Appl_Tariff, (ISNULL(Tariff,0)-ISNULL(Tariff_Disc_Amt,0)) as Tariff  From FO_RESERVE Where Company_Id = '"
                           + Company_Id.Trim() + "' And Reserve_No = " + C_REG_NO;


                DataTable getPlans = new DataTable();

                if (Db_Type == "1")
                {
                    objSqlCmd.CommandText = cmdStr;
                    myReader = objSqlCmd.ExecuteReader();
                    getPlans.Load(myReader);
                    myReader.Close();
                    myReader.Dispose();
                    myReader = null;
                }
                else
                {
                    objOrlCmd.CommandText = cmdStr;
                    myOraReader = objOrlCmd.ExecuteReader();
                    getPlans.Load(myOraReader);
                    myOraReader.Close();
                    myOraReader.Dispose();
                    myOraReader = null;
                }

                // With no stay rows nothing is posted, but the departure stamp and the FO_CHECKIN
                // update after the loop still run.
                if (getPlans != null && getPlans.Rows.Count > 0)
                {

                    // Snapshot of the caller's child amounts. The loop overwrites and multiplies
                    // those parameters, so each row restores them first. The adult amounts and the
                    // three child counts are not restored and carry over between rows.
                    double dChildIn = C_PLAN_AMT_CHILD, dChildFornIn = C_PLAN_AMT_FORN_CHILD, dChild2In = C_PLAN_AMT_CHILD2, dChildForn2In = C_PLAN_AMT_FORN_CHILD2, dChild3In = C_PLAN_AMT_CHILD3, dChildForn3In = C_PLAN_AMT_FORN_CHILD3;
                    for (int r = 0; r < getPlans.Rows.Count; r++)
                    {
                        // sDepDt is mm/dd/yyyy (style 101) and is compared with the accounting
                        // date in the tariff edit step.
                        sDepDt = getPlans.Rows[r]["DepDt"].ToString().Trim();
                        sCurID = getPlans.Rows[r]["Currency_Id"].ToString().Trim();
                        C_PLAN_AMT_CHILD = dChildIn; C_PLAN_AMT_FORN_CHILD = dChildFornIn;
                        C_PLAN_AMT_CHILD2 = dChild2In; C_PLAN_AMT_FORN_CHILD2 = dChildForn2In;
                        C_PLAN_AMT_CHILD3 = dChild3In; C_PLAN_AMT_FORN_CHILD3 = dChildForn3In;

                        #region Update CheckIn Plan Changed Tariff If Found...

                        // Reservation and check-in modes take Plan_Amt and Plan_Amt_Forn from the
                        // row, with empty values becoming 0, and post with split number 1.
                        if (bCreateForReservation == true || bCheckIn == 1)
                        {
                            if (getPlans.Rows[r]["Plan_Amt"].ToString().Trim() != "")
                                fPlanAmt = Convert.ToDouble(getPlans.Rows[r]["Plan_Amt"].ToString().Trim());
                            else
                                fPlanAmt = 0;

                            if (getPlans.Rows[r]["Plan_Amt_Forn"].ToString().Trim() != "")
                                fPlanAmtFor = Convert.ToDouble(getPlans.Rows[r]["Plan_Amt_Forn"].ToString().Trim());
                            else
                                fPlanAmtFor = 0;

                            sno = 0;
                            if (getPlans.Rows[r]["Guest_Sno"].ToString().Trim() != "")
                                sno = Convert.ToInt32(getPlans.Rows[r]["Guest_Sno"].ToString().Trim());

                            iSpSerNo = 1;

                        }
                        else
                        {
                            // Detail rows also take their amounts from the row, and their split
                            // number comes from fnRetSplitNo for the registration and Guest_Sno.
                            // In the plain mode fPlanAmt keeps its current value, which on the
                            // first row is the caller's C_PLAN_AMT.
                            if (K_Ind == 1)
                            {
                                if (getPlans.Rows[r]["Plan_Amt"].ToString().Trim() != "")
                                    fPlanAmt = Convert.ToDouble(getPlans.Rows[r]["Plan_Amt"].ToString().Trim());
                                else
                                    fPlanAmt = 0;

                                if (getPlans.Rows[r]["Plan_Amt_Forn"].ToString().Trim() != "")
                                    fPlanAmtFor = Convert.ToDouble(getPlans.Rows[r]["Plan_Amt_Forn"].ToString().Trim());
                                else
                                    fPlanAmtFor = 0;

                                sno = 0;
                                if (getPlans.Rows[r]["Guest_Sno"].ToString().Trim() != "")
                                    sno = Convert.ToInt32(getPlans.Rows[r]["Guest_Sno"].ToString().Trim());


                                iSpSerNo = fnRetSplitNo(C_REG_NO, sno);
                            }

                            else
                                iSpSerNo = 1;
                        }

                        #endregion Update CheckIn Plan Changed Tariff If Found...

                        #region Update Check-Out Plan Changed Tariff If Found...

                        // AAFO0M0018 is read for reservations and AAFO0M0019 for check-ins,
                        // filtered to rows whose P_I is set.
                        if (bCreateForReservation == true || bCheckIn == 1)
                        {
                            if ((iTariffEditInd == 1 || iF6Ind == 2) && iQ19Ind == 1)
                            {
                                // DATEDIFF counts days from departure to the accounting date. One
                                // day past departure gives 1, and any positive result makes the
                                // lookup use the departure date's row instead of the accounting
                                // date's.
                                cmdStr = "SELECT DATEDIFF(D,'" + sDepDt + "','" + C_Account_Dt + "')";
                                String nxtDay = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                                cmdStr = " SELECT P_I, A_P as Plan_Amt, C1_P as Extra_Child, C2_P as Extra_Child2, C3_P as Extra_Child3 FROM " +
                                            (bCreateForReservation == true ? "AAFO0M0018" : "AAFO0M0019") + " WHERE COMPANY_ID ='" + Company_Id.Trim() + "' AND R_NO=" + C_REG_NO +
                                            " And T_Dt ='" + (Convert.ToInt32(nxtDay) > 0 ? sDepDt : C_Account_Dt) + "' and P_I is not null";
                                DataTable dtPlanAm = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                                // Only the first matching row is used. A foreign-currency stay
                                // fills the foreign parameters and a base-currency stay the base
                                // ones. Empty columns keep the previous value.
                                if (dtPlanAm.Rows.Count > 0)
                                {
                                    if (sCurID.Trim() != "" && sCurID.Trim() != Base_Currency_Id.Trim())
                                    {
                                        if (dtPlanAm.Rows[0]["Plan_Amt"].ToString().Trim() != "")
                                            C_PLAN_AMT_FORN = Convert.ToDouble(dtPlanAm.Rows[0]["Plan_Amt"].ToString().Trim());

                                        if (dtPlanAm.Rows[0]["Extra_Child"].ToString().Trim() != "")
                                            C_PLAN_AMT_FORN_CHILD = Convert.ToDouble(dtPlanAm.Rows[0]["Extra_Child"].ToString().Trim());

                                        if (dtPlanAm.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                                            C_PLAN_AMT_FORN_CHILD2 = Convert.ToDouble(dtPlanAm.Rows[0]["Extra_Child2"].ToString().Trim());

                                        if (dtPlanAm.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                                            C_PLAN_AMT_FORN_CHILD3 = Convert.ToDouble(dtPlanAm.Rows[0]["Extra_Child3"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (dtPlanAm.Rows[0]["Plan_Amt"].ToString().Trim() != "")
                                            C_PLAN_AMT = Convert.ToDouble(dtPlanAm.Rows[0]["Plan_Amt"].ToString().Trim());

                                        if (dtPlanAm.Rows[0]["Extra_Child"].ToString().Trim() != "")
                                            C_PLAN_AMT_CHILD = Convert.ToDouble(dtPlanAm.Rows[0]["Extra_Child"].ToString().Trim());

                                        if (dtPlanAm.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                                            C_PLAN_AMT_CHILD2 = Convert.ToDouble(dtPlanAm.Rows[0]["Extra_Child2"].ToString().Trim());

                                        if (dtPlanAm.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                                            C_PLAN_AMT_CHILD3 = Convert.ToDouble(dtPlanAm.Rows[0]["Extra_Child3"].ToString().Trim());
                                    }

                                    // In the foreign branch C_PLAN_AMT is unchanged, but fPlanAmt
                                    // is recomputed from fPlanAmtFor and the rate before posting.
                                    fPlanAmt = C_PLAN_AMT;
                                    fPlanAmtFor = C_PLAN_AMT_FORN;


                                }

                            }
                        }

                        #endregion Update Check-Out Plan Changed Tariff If Found...

                        sPlanId = getPlans.Rows[r]["Plan_Id"].ToString().Trim();
                        sArrDt = getPlans.Rows[r]["ARRIVAL_DT"].ToString().Trim();
                        // The colon is replaced by a dot so the time can be parsed as a decimal
                        // later, so 14:30 becomes 14.30. An empty time leaves sArrTm empty and the
                        // arrival time 0.
                        if (getPlans.Rows[r]["ARRIVAL_TM"].ToString().Trim() != "")
                        {
                            sArrTm = getPlans.Rows[r]["ARRIVAL_TM"].ToString().Trim();
                            sArrTm = getPlans.Rows[r]["ARRIVAL_TM"].ToString().Trim().Replace(":", ".");
                        }
                        else
                            sArrTm = "";
                        sGuestTyId = getPlans.Rows[r]["Guest_Ty_Id"].ToString().Trim();
                        sCurID = getPlans.Rows[r]["Currency_Id"].ToString().Trim();
                        if (getPlans.Rows[r]["Pax"].ToString().Trim() != "")
                            iPax = Convert.ToInt32(getPlans.Rows[r]["Pax"].ToString().Trim());
                        else
                            iPax = 0;

                        if (getPlans.Rows[r]["A3_3"].ToString().Trim() != "")
                            iAdultCntSp = Convert.ToInt32(getPlans.Rows[r]["A3_3"].ToString().Trim());
                        else
                            iAdultCntSp = 0;
                        if (getPlans.Rows[r]["A3_2"].ToString().Trim() != "")
                            iChildCntSp = Convert.ToInt32(getPlans.Rows[r]["A3_2"].ToString().Trim());
                        else
                            iChildCntSp = 0;

                        // Pax excludes the split adults and children. Pax 4 with A3_3 1 and A3_2 1
                        // leaves 2.
                        iPax = iPax - (iAdultCntSp + iChildCntSp);

                        // Split children are taken from the tiers in the order third, second,
                        // first. With C_NO_OF_CHILD3 1, C_NO_OF_CHILD2 2 and A3_2 2, the third
                        // tier drops to 0 with 1 left over, which lowers the second tier to 1.
                        if (C_NO_OF_CHILD3 > 0 && iChildCntSp > 0)
                        {
                            if (C_NO_OF_CHILD3 > iChildCntSp)
                            {
                                C_NO_OF_CHILD3 = C_NO_OF_CHILD3 - iChildCntSp;
                                iChildCntSp = 0;
                            }
                            else
                            {
                                iChildCntSp = iChildCntSp - C_NO_OF_CHILD3;
                                C_NO_OF_CHILD3 = 0;
                            }

                        }

                        if (C_NO_OF_CHILD2 > 0 && iChildCntSp > 0)
                        {
                            if (C_NO_OF_CHILD2 > iChildCntSp)
                            {
                                C_NO_OF_CHILD2 = C_NO_OF_CHILD2 - iChildCntSp;
                                iChildCntSp = 0;
                            }
                            else
                            {
                                iChildCntSp = iChildCntSp - C_NO_OF_CHILD2;
                                C_NO_OF_CHILD2 = 0;
                            }

                        }

                        if (C_NO_OF_CHILD > 0 && iChildCntSp > 0)
                        {
                            if (C_NO_OF_CHILD > iChildCntSp)
                            {
                                C_NO_OF_CHILD = C_NO_OF_CHILD - iChildCntSp;
                                iChildCntSp = 0;
                            }
                            else
                            {
                                iChildCntSp = iChildCntSp - C_NO_OF_CHILD;
                                C_NO_OF_CHILD = 0;
                            }
                        }


                        // Empty discount columns become 0.
                        if (getPlans.Rows[r]["Plan_Disc_Per"].ToString().Trim() != "")
                            fPlanDiscPer = Convert.ToDouble(getPlans.Rows[r]["Plan_Disc_Per"].ToString().Trim());
                        else
                            fPlanDiscPer = 0;
                        if (getPlans.Rows[r]["Plan_Disc_Amt"].ToString().Trim() != "")
                            fPlanDiscAmt = Convert.ToDouble(getPlans.Rows[r]["Plan_Disc_Amt"].ToString().Trim());
                        else
                            fPlanDiscAmt = 0;

                        // An upgrade room type, when present, replaces the booked type in the
                        // inclusive check, package lookup, weekend tariff and inclusive-tax check.
                        sRoomTyID = getPlans.Rows[r]["Room_Ty_Id"].ToString().Trim();
                        sTmpRoomTy = "";
                        if (getPlans.Rows[r]["upgrade_room_ty_id"].ToString().Trim() != "")
                            sTmpRoomTy = getPlans.Rows[r]["upgrade_room_ty_id"].ToString().Trim();

                        sRateTy = getPlans.Rows[r]["Rate_Ty_Id"].ToString().Trim();

                        // A rate type that fnGetPlanInclusiveInd reports as 1, for the room type
                        // or for the blank room type, ends the method with true. Nothing is posted
                        // for this or any later row, and FO_CHECKIN is not updated.
                        if (CCSPlanIns == 1)
                        {
                            if (sTmpRoomTy != "")
                            {
                                if (fnGetPlanInclusiveInd(sTmpRoomTy, sRateTy, sCurID) == 1)
                                {
                                    return true;
                                }
                                else if (fnGetPlanInclusiveInd("", sRateTy, sCurID) == 1)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (fnGetPlanInclusiveInd(sRoomTyID, sRateTy, sCurID) == 1)
                                {
                                    return true;
                                }
                                else if (fnGetPlanInclusiveInd("", sRateTy, sCurID) == 1)
                                {
                                    return true;
                                }

                            }

                        }

                        #region PkgType ...
                        // Package type wk_id is fetched only when H21_Ind is 1 or 2. Rows whose
                        // Room_Ty_Id is a single space match any room type. The value is passed to
                        // the tax routines.
                        sWkPkgType = "";
                        if (pCompFlag == 1 || pCompFlag == 2)
                        {
                            string sPkgCmd = "Select wk_id  From FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And (Room_Ty_Id = '" + (sTmpRoomTy != "" ? sTmpRoomTy : sRoomTyID) + "' OR Room_Ty_Id = ' ') And Rate_Ty_Id = '" + sRateTy +
                                     "' And Currency_ID = '" + sCurID + "'";
                            sWkPkgType = objConn.GetStr(Db_Type, sPkgCmd, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        }

                        #endregion PkgType ...

                        // Weekend tariffs apply only to guest types that are neither complimentary
                        // nor house use. fnChkWeekEndTariffAppl must also accept the room type,
                        // currency, rate type and accounting date.
                        if (fnCheckIsItCompliment(sGuestTyId) == false && fnCheckIsItHouseUse(sGuestTyId) == false)
                        {
                            String swkTyId = "";
                            if (sTmpRoomTy != "")
                                swkTyId = sTmpRoomTy;
                            else
                                swkTyId = sRoomTyID;

                            if (fnChkWeekEndTariffAppl(swkTyId, sCurID, sRateTy, C_Account_Dt))
                            {
                                bMonYr = false;

                                // Any AAFO0M0019 row for the registration sets bMonYr, which skips
                                // the weekend tariff lookup.
                                cmdStr = "Select COunt(*) As TotCnt from AAFO0M0019 Where Company_Id = '" + Company_Id.Trim() + "' and R_No = " + C_REG_NO;

                                DataTable dtMonCnt = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                                if (dtMonCnt != null && dtMonCnt.Rows.Count > 0)
                                {
                                    if (dtMonCnt.Rows[0]["TotCnt"].ToString().Trim() != "")
                                    {
                                        if (Convert.ToInt64(dtMonCnt.Rows[0]["TotCnt"].ToString().Trim()) > 0)
                                            bMonYr = true;
                                    }
                                }

                                // fnRetRateType returns the rate type's character through
                                // wkRateChr. A value of V also skips the weekend lookup.
                                fnRetRateType(sRateTy, ref wkRateChr);

                                if (wkRateChr != "V" && bMonYr == false)
                                {

                                    // C_Account_Dt is split on '/' as MM/DD/YYYY, giving the key
                                    // MMDD. When Y3_IND is 1 the key is YYMMDD, using the last two
                                    // digits of the year.
                                    string[] sMonthYr = C_Account_Dt.Split('/');

                                    if (sMonthYr.Length > 0)
                                        sMnYr1 = sMonthYr[0].Trim() + sMonthYr[1].Trim();
                                    if (Y3_IND == 1)
                                    {
                                        if (sMonthYr.Length > 0)
                                            sMnYr1 = sMonthYr[2].Trim().Substring(2, 2) + sMonthYr[0].Trim() + sMonthYr[1].Trim();
                                    }


                                    #region Fetch Tariff Amt C For Last Night

                                    // The range test compares text, so the key's layout must match
                                    // the stored FROM_DT and TO_DT values.
                                    cmdStr = "Select W_ADLPL as Plan_Amt,W_CHLPL11 as Extra_Child, W_CHLPL12 as Extra_Child2, W_CHLPL13 as Extra_Child3 From FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And (Room_Ty_Id = '" + swkTyId + "' OR Room_Ty_Id = ' ') And Rate_Ty_Id = '" + sRateTy.Trim() + "' And Currency_ID = '" + sCurID + "' And '" + sMnYr1 + "' >= FROM_DT AND '" + sMnYr1 + "' <= TO_DT";
                                    DataTable dtWeekEn = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                                    // Unlike the tariff edit step, empty weekend columns set the
                                    // amount to 0. Only the stay currency's set is replaced.
                                    if (dtWeekEn != null && dtWeekEn.Rows.Count > 0)
                                    {

                                        if (sCurID != "" && sCurID != Base_Currency_Id)
                                        {
                                            if (dtWeekEn.Rows[0]["Plan_Amt"].ToString().Trim() != "")
                                                C_PLAN_AMT_FORN = Convert.ToDouble(dtWeekEn.Rows[0]["Plan_Amt"].ToString().Trim());
                                            else
                                                C_PLAN_AMT_FORN = 0;

                                            if (dtWeekEn.Rows[0]["Extra_Child"].ToString().Trim() != "")
                                                C_PLAN_AMT_FORN_CHILD = Convert.ToDouble(dtWeekEn.Rows[0]["Extra_Child"].ToString().Trim());
                                            else
                                                C_PLAN_AMT_FORN_CHILD = 0;

                                            if (dtWeekEn.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                                                C_PLAN_AMT_FORN_CHILD2 = Convert.ToDouble(dtWeekEn.Rows[0]["Extra_Child2"].ToString().Trim());
                                            else
                                                C_PLAN_AMT_FORN_CHILD2 = 0;

                                            if (dtWeekEn.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                                                C_PLAN_AMT_FORN_CHILD3 = Convert.ToDouble(dtWeekEn.Rows[0]["Extra_Child3"].ToString().Trim());
                                            else
                                                C_PLAN_AMT_FORN_CHILD3 = 0;
                                        }
                                        else
                                        {
                                            if (dtWeekEn.Rows[0]["Plan_Amt"].ToString().Trim() != "")
                                                C_PLAN_AMT = Convert.ToDouble(dtWeekEn.Rows[0]["Plan_Amt"].ToString().Trim());
                                            else
                                                C_PLAN_AMT = 0;

                                            if (dtWeekEn.Rows[0]["Extra_Child"].ToString().Trim() != "")
                                                C_PLAN_AMT_CHILD = Convert.ToDouble(dtWeekEn.Rows[0]["Extra_Child"].ToString().Trim());
                                            else
                                                C_PLAN_AMT_CHILD = 0;

                                            if (dtWeekEn.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                                                C_PLAN_AMT_CHILD2 = Convert.ToDouble(dtWeekEn.Rows[0]["Extra_Child2"].ToString().Trim());
                                            else
                                                C_PLAN_AMT_CHILD2 = 0;

                                            if (dtWeekEn.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                                                C_PLAN_AMT_CHILD3 = Convert.ToDouble(dtWeekEn.Rows[0]["Extra_Child3"].ToString().Trim());
                                            else
                                                C_PLAN_AMT_CHILD3 = 0;

                                        }
                                        fPlanAmt = C_PLAN_AMT;
                                        fPlanAmtFor = C_PLAN_AMT_FORN;



                                    }

                                    #endregion Fetch Tariff Amt C For Last Night

                                }
                            }
                        }

                        #region Plan Revenue Id

                        // Reset per row. With K12_IND 1, FO_P supplies the plan's revenue id,
                        // which replaces PLN. FC_REVENUE then supplies that revenue's tax
                        // structure, which replaces the FO_PLAN structure.
                        sPlnRevId = "";
                        sWkDayPlnRevID = "";

                        if (K_Limit == 1)
                        {
                            cmdStr = "Select RTrim(IsNull(Rv_Id,'')) from FO_P Where Company_Id='" + Company_Id.Trim() + "' and P_Id ='" + sPlanId + "'";
                            sPlnRevId = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            if (sPlnRevId != "" && sPlnRevId != null)
                            {
                                cmdStr = "Select Tax_structure_Id from FC_REVENUE Where Company_Id='" + Company_Id.Trim() + "' and Revenue_Id ='" + sPlnRevId + "'";
                                sWkDayPlnRevID = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            }
                        }



                        #endregion


                        // Stays 0 for a base-currency stay. That also skips the foreign discount
                        // and tax conversions further down.
                        dTemp = 0;

                        // Case-insensitive test here. The later foreign-field checks compare the
                        // strings as they are.
                        if (sCurID.Trim() != "" && sCurID.ToUpper() != Base_Currency_Id.ToUpper())
                        {
                            // A non-zero C_CONV_RATE from the caller takes precedence over the
                            // stored rates.
                            if (C_CONV_RATE != 0)
                            {
                                dTemp = C_CONV_RATE;
                            }
                            else
                            {
                                // With D12_IND 1 the newest rate dated on or before the accounting
                                // date is used; otherwise the currency's single stored rate.
                                if (iNo == 1)
                                    cmdStr = "SELECT TOP 1 SALE_CONV_RATE, CURRENCY_NM, C_S_A FROM MST_CURRENCY1 WHERE CURRENCY_ID = '" + sCurID + "' AND E_DT <='" + C_Account_Dt + "' ORDER BY E_DT DESC";
                                else
                                    cmdStr = "Select Sale_Conv_Rate,Currency_Id, Currency_Nm, Val_Decim_Limit, C_S_A From MST_CURRENCY where Currency_Id = '" + sCurID + "'";

                                DataTable curRate = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                                if (curRate != null && curRate.Rows.Count > 0)
                                {
                                    // Without a currency row dTemp stays 0, so the base amount
                                    // computed below becomes 0.
                                    if (qLen == 1 && K_LenSpace1 == 8)
                                    {
                                        if (curRate.Rows[0]["C_S_A"].ToString().Trim() != "")
                                            dTemp = Convert.ToDouble(curRate.Rows[0]["C_S_A"].ToString().Trim());
                                        else
                                            dTemp = 0;
                                    }
                                    else
                                    {
                                        if (curRate.Rows[0]["Sale_Conv_Rate"].ToString().Trim() != "")
                                            dTemp = Convert.ToDouble(curRate.Rows[0]["Sale_Conv_Rate"].ToString().Trim());
                                        else
                                            dTemp = 0;
                                    }

                                }

                            }



                            // The base amount is derived from the foreign amount: 100 at 82.5
                            // gives 8250. fnGetRoundOffAmt then applies the roundOff mode, and the
                            // result is read back from WHOLEAMT, with empty text meaning 0.
                            fPlanAmt = fPlanAmtFor * dTemp;

                            objCom.fnGetRoundOffAmt(fPlanAmt, Convert.ToInt32(roundOff));
                            if (objCom.WHOLEAMT != "")
                                fPlanAmt = Convert.ToDouble(objCom.WHOLEAMT);
                            else
                                fPlanAmt = 0;
                        }

                        #region Exemption...

                        // iStat is assigned only when a guest-information row is found for the
                        // guest type.
                        if (sGuestTyId != "")
                        {
                            cmdStr = "Select Tax_Appl_Ind From FO_GUEST_INFORM Where Company_Id = '" + Company_Id.Trim() + "' And Guest_Inform_Ty_Id = 'G' And Guest_Inform_Id = '" + sGuestTyId + "'";
                            DataTable guestInfo = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            if (guestInfo != null && guestInfo.Rows.Count > 0)
                            {
                                if (guestInfo.Rows[0]["Tax_Appl_Ind"].ToString().Trim() != "")
                                    iStat = Convert.ToInt32(guestInfo.Rows[0]["Tax_Appl_Ind"].ToString().Trim());
                                else
                                    iStat = 0;
                            }
                            if (iStat == 1) //Diplomat
                            {
                                sGstReveID = fnLoadDiplomatTaxes(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, sGuestTyId);

                                if (sGstReveID != "")
                                {
                                    // The comma list from fnLoadDiplomatTaxes becomes a quoted
                                    // list for the tax routine, so A,B becomes 'A','B'.
                                    sGstReveID = sGstReveID.Replace(",", "','");
                                    sGstReveID = "'" + sGstReveID + "'";
                                }
                            }


                        }
                        #endregion Exemption...

                        #region Standard Calc - check-in pro-rata plan calc...

                        // The pro-rata day count applies only to departure reference codes E, N,
                        // Q, R and U.
                        Flag90 = (eqRev == "E" || eqRev == "N" || eqRev == "Q" || eqRev == "R" || eqRev == "U") ? true : false;
                        if (Flag90)
                        {
                            iArrTime = 0;
                            iDepTime = 0;
                            iClrTime = 0;
                            dDiffDays = 0;

                            // Arrival, reference departure and current clock times are parsed as
                            // decimal hh.mm values for the comparisons below.
                            if (sArrTm != "")
                                iArrTime = Convert.ToDouble(sArrTm.Replace(':', '.'));
                            if (xPlanDepRef != "")
                            {
                                if (xPlanDepRef.Contains(':'))
                                    iDepTime = Convert.ToDouble(xPlanDepRef.Replace(':', '.'));
                                else
                                    iDepTime = Convert.ToDouble(xPlanDepRef);
                            }
                            iClrTime = Convert.ToDouble(xClearTime.Trim().Replace(':', '.'));
                            // Reservation and check-in modes charge one day and move the stamp to
                            // the next day.
                            if (bCreateForReservation == true)
                            {
                                iReCount = 1;
                                iFlg = 1;
                            }
                            else
                            {
                                if (bCreateForReservation == false && bCheckIn == 1)
                                {
                                    iReCount = 1;
                                    iFlg = 1;
                                }
                                else
                                {
                                    // The arrival date is reformatted from dd/mm/yyyy to
                                    // MM/DD/YYYY to test whether this posting falls on the arrival
                                    // day.
                                    if (wsInit.csDate.wFormatDate(sArrDt, wsInit.csDate.wDateFormat.MMDDYYYY, true).Trim() == C_Account_Dt)
                                    {
                                        // dDiffDays receives the day gap from the current date to
                                        // the accounting date.
                                        cmdStr = "SELECT DATEDIFF(\"d\",'" + wsInit.csDate.wFormatDate(xCurTime, wsInit.csDate.wDateFormat.MMDDYYYY, true).Trim() + "','" + C_Account_Dt + "') AS CURRDIFFDATE";
                                        DataTable diffData = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                                        if (diffData != null && diffData.Rows.Count > 0)
                                        {
                                            dDiffDays = Convert.ToDouble(diffData.Rows[0]["CURRDIFFDATE"].ToString().Trim());
                                        }

                                        // Example with reference 12.00 and grace 2 hours, for a
                                        // guest arriving today at 9.30. At clock 14.10, 11.30 is
                                        // before 12 and 14 is before 14.10, so one day is charged
                                        // and the stamp stays on the accounting date. At clock
                                        // 13.00 two days are charged. Arriving at 10.30 charges
                                        // one day.
                                        if (((iArrTime + fCheckInHrs) < iDepTime) && ((iDepTime + fCheckInHrs) < iClrTime) && (sArrDt == xCurTime))
                                        {
                                            iReCount = 1;
                                            iFlg = 0;
                                        }
                                        else if (((iArrTime + fCheckInHrs) < iDepTime))
                                        {
                                            iReCount = 2;
                                            iFlg = 1;
                                        }
                                        else
                                        {
                                            iReCount = 1;
                                            iFlg = 1;
                                        }

                                    }
                                    else
                                    {
                                        // On a later day, if the accounting date is today and the
                                        // clock is before reference plus grace, nothing is
                                        // charged. With reference 12.00, grace 1 and clock 12.40,
                                        // the count is 0 and the stamp stays on the accounting
                                        // date. Otherwise one day is charged.
                                        if ((C_Account_Dt == wsInit.csDate.wFormatDate(xCurTime, wsInit.csDate.wDateFormat.MMDDYYYY, true).Trim()) && (iClrTime < (fCheckInHrs + iDepTime)))
                                        {
                                            iReCount = 0;
                                            iFlg = 0;
                                        }
                                        else
                                        {
                                            iReCount = 1;
                                            iFlg = 1;
                                        }
                                    }
                                }
                            }
                        }

                        #endregion Standard Calc - check-in pro-rata plan calc...

                        #region Update Trn Tables

                        // Amounts are multiplied by the day count only for the five reference
                        // codes. With count 2 a plan amount of 2000 becomes 4000, and with count 0
                        // every amount becomes 0.
                        if (eqRev == "E" || eqRev == "N" || eqRev == "Q" || eqRev == "R" || eqRev == "U")
                        {
                            if (C_TRF_CHRG_DAYS > 0)
                                iReCount = C_TRF_CHRG_DAYS;

                            #region Extra Child...

                            fPlanAmt = fPlanAmt * iReCount;
                            fPlanAmtFor = fPlanAmtFor * iReCount;
                            C_PLAN_AMT_CHILD = C_PLAN_AMT_CHILD * iReCount;
                            C_PLAN_AMT_FORN_CHILD = C_PLAN_AMT_FORN_CHILD * iReCount;
                            C_PLAN_AMT_CHILD2 = C_PLAN_AMT_CHILD2 * iReCount;
                            C_PLAN_AMT_CHILD3 = C_PLAN_AMT_CHILD3 * iReCount;
                            C_PLAN_AMT_FORN_CHILD2 = C_PLAN_AMT_FORN_CHILD2 * iReCount;
                            C_PLAN_AMT_FORN_CHILD3 = C_PLAN_AMT_FORN_CHILD3 * iReCount;

                            #endregion Extra Child...
                        }




                        fTranAmt = 0;
                        fFornAmt = 0;
                        // A discount needs a non-zero Plan_Disc_Amt. A zero amount posts the full
                        // plan even when a percentage is set.
                        if (fPlanDiscAmt == 0)
                        {
                            fTranAmt = fPlanAmt;
                            fFornAmt = fPlanAmtFor;
                        }
                        else
                        {
                            // Flat discount: the base amount drops by the discount, and the
                            // foreign amount by the discount divided by the rate. For a
                            // base-currency stay dTemp is 0 and fFornAmt stays 0.
                            if (fPlanDiscPer == 0)
                            {
                                fTranAmt = fPlanAmt - fPlanDiscAmt;
                                dTmpDiscAmt = fPlanDiscAmt;
                                if (dTemp != 0)
                                {
                                    fFornAmt = fPlanAmtFor - (fPlanDiscAmt / dTemp);
                                    dTranDiscAmt = fPlanDiscAmt / dTemp;
                                }
                            }
                            else
                            {
                                // Percentage discount on both amounts: 10 percent of 4000 gives a
                                // discount of 400 and a net of 3600.
                                dTmpDiscAmt = fPlanAmt * fPlanDiscPer / 100;
                                fTranAmt = fPlanAmt - dTmpDiscAmt;
                                dTranDiscAmt = fPlanAmtFor * fPlanDiscPer / 100;
                                fFornAmt = fPlanAmtFor - dTranDiscAmt;
                            }
                        }
                        // Per-person pricing. A tier with a child amount and count keeps its
                        // children in pax and later subtracts the gap to the adult rate. At adult
                        // 3000, pax 3 and one child at 1000: 3000 × 3 minus 2000 gives 7000. A
                        // tier without a child amount removes its children from pax, so they add
                        // nothing.
                        if (iSplCalcType == 1)
                        {
                            if (C_PLAN_AMT_CHILD > 0 && C_NO_OF_CHILD > 0)
                            {
                                dTmpChild = (fTranAmt - C_PLAN_AMT_CHILD) * C_NO_OF_CHILD;
                                dTmpChildFor = (fFornAmt - C_PLAN_AMT_FORN_CHILD) * C_NO_OF_CHILD;
                            }
                            else
                                iPax = iPax - C_NO_OF_CHILD;
                            if (C_PLAN_AMT_CHILD2 > 0 && C_NO_OF_CHILD2 > 0)
                            {
                                dTmpChild2 = (fTranAmt - C_PLAN_AMT_CHILD2) * C_NO_OF_CHILD2;
                                dTmpChildFor2 = (fFornAmt - C_PLAN_AMT_FORN_CHILD2) * C_NO_OF_CHILD2;
                            }
                            else
                                iPax = iPax - C_NO_OF_CHILD2;
                            if (C_PLAN_AMT_CHILD3 > 0 && C_NO_OF_CHILD3 > 0)
                            {
                                dTmpChild3 = (fTranAmt - C_PLAN_AMT_CHILD3) * C_NO_OF_CHILD3;
                                dTmpChildFor3 = (fFornAmt - C_PLAN_AMT_FORN_CHILD3) * C_NO_OF_CHILD3;
                            }
                            else
                                iPax = iPax - C_NO_OF_CHILD3;


                            fTranAmt = fTranAmt * iPax;
                            fFornAmt = fFornAmt * iPax;

                            if (C_PLAN_AMT_CHILD > 0 && C_NO_OF_CHILD > 0)
                            {
                                fTranAmt = fTranAmt - dTmpChild;
                                fFornAmt = fFornAmt - dTmpChildFor;
                            }
                            if (C_PLAN_AMT_CHILD2 > 0 && C_NO_OF_CHILD2 > 0)
                            {
                                fTranAmt = fTranAmt - dTmpChild2;
                                fFornAmt = fFornAmt - dTmpChildFor2;
                            }
                            if (C_PLAN_AMT_CHILD3 > 0 && C_NO_OF_CHILD3 > 0)
                            {
                                fTranAmt = fTranAmt - dTmpChild3;
                                fFornAmt = fFornAmt - dTmpChildFor3;
                            }
                        }
                        else
                        {
                            // Room-total pricing adds each tier's child amount once, whatever the
                            // count, as long as amount and count are both positive.
                            if (C_PLAN_AMT_CHILD > 0 && C_NO_OF_CHILD > 0)
                            {
                                fTranAmt = fTranAmt + C_PLAN_AMT_CHILD;
                                fFornAmt = fFornAmt + C_PLAN_AMT_FORN_CHILD;
                            }
                            if (C_PLAN_AMT_CHILD2 > 0 && C_NO_OF_CHILD2 > 0)
                            {
                                fTranAmt = fTranAmt + C_PLAN_AMT_CHILD2;
                                fFornAmt = fFornAmt + C_PLAN_AMT_FORN_CHILD2;
                            }
                            if (C_PLAN_AMT_CHILD3 > 0 && C_NO_OF_CHILD3 > 0)
                            {
                                fTranAmt = fTranAmt + C_PLAN_AMT_CHILD3;
                                fFornAmt = fFornAmt + C_PLAN_AMT_FORN_CHILD3;
                            }
                        }

                        // dTotAmt keeps the gross amount so the rounding gap after tax extraction
                        // can be restored.
                        dTotAmt = fTranAmt;

                        sTaxRevID = "";
                        if (sTmpRoomTy != "")
                            sTaxRevID = sTmpRoomTy;
                        else
                            sTaxRevID = sRoomTyID;

                        // A result of 1 from fnPlanIncsvTax means the amount includes tax, which
                        // is extracted before posting.
                        iTaxCnt = fnPlanIncsvTax(sTaxRevID, sRateTy, sCurID);

                        // The row column chosen by H21_Ind is passed to every tax call as the
                        // amount to check; otherwise it is 0.
                        double fTariffAmtToChk = 0;
                        if (pCompFlag == 1)
                            fTariffAmtToChk = Convert.ToDouble(getPlans.Rows[r]["tax_appl_tariff"].ToString().Trim());
                        else if (pCompFlag == 2)
                            fTariffAmtToChk = Convert.ToDouble(getPlans.Rows[r]["Tariff"].ToString().Trim());

                        if (iTaxCnt == 1)
                        {
                            // With K12_IND 1 the structure found through FO_P and FC_REVENUE is
                            // used; otherwise the plan's Tax_Struct_Id from FO_PLAN for this
                            // currency.
                            sPlnRevStructId = "";
                            if (K_Limit == 1 && sWkDayPlnRevID != "")
                                sPlnRevStructId = sWkDayPlnRevID;
                            else
                            {
                                cmdStr = "Select ISNULL(Tax_Struct_Id,'') AS Tax_Struct_Id from FO_PLAN Where Company_Id = '" + Company_Id.Trim() + "' And Plan_Id = '" + sPlanId + "' And Currency_Id ='" + sCurID + "'";
                                sPlnRevStructId = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            }


                            sSezTaxId = "";

                            bExports = false;
                            // Exports are only considered when one of the company GST switches is
                            // on and SEZ_Appl_Ind is 1.
                            if (iln == 1 || jln == 2 || jln == 3 || jln == 4 || illl == 2)
                            {
                                if (iTariffPstAppl == 1)
                                {
                                    // A stay counts as an export when it has a party, or when it
                                    // has a guest and B2B_RT_APPL (iMinNoOfPax) is 1.
                                    bExports = (getPlans.Rows[r]["Party_Id"].ToString().Trim() != "" || (iMinNoOfPax == 1 && getPlans.Rows[r]["Guest_Id"].ToString().Trim() != "")) ? true : false;
                                }

                            }


                            if (bExports == true)
                            {
                                // fnIsItSEZ fills sSezTaxId and QFlag and may change iMult and
                                // iMinNoOfPax through its ref arguments.
                                if (fnIsItSEZ(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, (getPlans.Rows[r]["Party_Id"].ToString().Trim()), ref sSezTaxId, ref QFlag, ref iMult, ref iMinNoOfPax, (getPlans.Rows[r]["Guest_Id"].ToString().Trim())) == true)
                                {

                                    // A SEZ tax id replaces the structure unless QFlag is F.
                                    if (iTariffPstAppl == 1 && sSezTaxId != "" && QFlag != "F")
                                    {
                                        sPlnRevStructId = sSezTaxId;
                                    }
                                    else
                                    {

                                        sRevToPst = "";
                                        // QFlag F with SEZ_RT_APPL 1, and QFlag B with B2B_RT_APPL
                                        // 1, ask fnRetAltTax for an alternate structure. A
                                        // non-empty return makes sRevToPst the structure.
                                        if (iTariffPstAppl == 1 && QFlag == "F" && iMult == 1)
                                        {
                                            if (fnRetAltTax(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, (sSezTaxId != "" ? sSezTaxId : GstTaxId), ref sRevToPst, false) != "")
                                            {
                                                sPlnRevStructId = sRevToPst;
                                            }
                                        }

                                        if (iTariffPstAppl == 1 && QFlag == "B" && iMinNoOfPax == 1)
                                        {
                                            if (fnRetAltTax(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, GstTaxId, ref sRevToPst, true) != "")
                                            {
                                                sPlnRevStructId = sRevToPst;
                                            }
                                        }
                                    }

                                }
                            }

                            // fnTaxCalculationExcl works out the tax contained in fTranAmt, using
                            // the discount, package type and exemption list. It does not run when
                            // iStat is 1 or no structure was found, and dTaxAmtSG then keeps its
                            // earlier value.
                            if (iStat != 1)
                            {
                                if (sPlnRevStructId != "" && sPlnRevStructId != null)
                                {
                                    sStruXml = "";
                                    if (sPlnRevId != "")
                                        sStruXml = sPlnRevId;
                                    else
                                        sStruXml = "PLN";

                                    dTaxAmtSG = objTaxCalc.fnTaxCalculationExcl(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "P", "C", sPlnRevStructId, fTranAmt, sStruXml, C_Account_Dt, "", 0, C_ROOM_NO, C_REG_NO, null, 0, dTmpDiscAmt, iStat, sGstReveID, fTariffAmtToChk, sWkPkgType, false, 0);
                                }
                            }

                            // Tax is backed out only when it is positive and smaller than the
                            // amount, so fTranAmt then becomes the net amount.
                            if (dTaxAmtSG > 0 && fTranAmt > dTaxAmtSG)
                            {
                                fTranAmt = fTranAmt - dTaxAmtSG;
                                if (iStat != 1)
                                {
                                    if (sPlnRevStructId != "" && sPlnRevStructId != null)
                                    {
                                        sStruXml = "";
                                        if (sPlnRevId != "")
                                            sStruXml = sPlnRevId;
                                        else
                                            sStruXml = "PLN";

                                        // The two calls differ only in the reservation flag
                                        // argument. Both compute dTaxAmt on the net amount with
                                        // code C.
                                        if (bCreateForReservation == false)
                                        {

                                            dTaxAmt = objTaxCalc.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "P", "C", sPlnRevStructId, fTranAmt, sStruXml, C_Account_Dt, " ", iTrnNo,
                                                       C_ROOM_NO, C_REG_NO, null, 0, dTmpDiscAmt, fTariffAmtToChk, false, 0.0, 0, 0, "", 1, "", 1.0, "", 0, false,
                                                       sWkPkgType, 0, 0.0, bCheckIn);
                                        }
                                        else
                                        {

                                            dTaxAmt = objTaxCalc.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "P", "C", sPlnRevStructId, fTranAmt, sStruXml, C_Account_Dt, " ", iTrnNo,
                                                       C_ROOM_NO, C_REG_NO, null, 0, dTmpDiscAmt, fTariffAmtToChk, bCreateForReservation, 0.0, 0, 0, "", 1, "", 1.0, "", 0, false,
                                                       sWkPkgType, 0, 0.0, bCheckIn);
                                        }


                                    }
                                }

                                // If gross minus net minus tax is non-zero once formatted to
                                // K_Distance decimals, the gap is added to the net amount. Gross
                                // 1000 with net 847.46 and tax 152.53 leaves 0.01, so the net
                                // becomes 847.47.
                                if (objFormat.FloatFormat(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, dTotAmt - (fTranAmt + dTaxAmt), "", Base_Currency_Id, K_Distance) != "")
                                {
                                    if (Convert.ToDouble(objFormat.FloatFormat(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, dTotAmt - (fTranAmt + dTaxAmt), "", Base_Currency_Id, K_Distance)) != 0)
                                    {
                                        fTranAmt = fTranAmt + Convert.ToDouble(objFormat.FloatFormat(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, dTotAmt - (fTranAmt + dTaxAmt), "", Base_Currency_Id, K_Distance));
                                    }
                                }
                            }

                            // The foreign amount is reduced by the extracted tax converted at the
                            // rate: 180 at a rate of 90 removes 2.
                            if (Base_Currency_Id != sCurID)
                            {
                                if (dTemp != 0)
                                    fFornAmt = fFornAmt - (dTaxAmtSG / dTemp);
                            }
                        }

                        // Defaults for reservation and check-in modes. The plain mode replaces
                        // both below.
                        iTrnNo = 1;
                        iRoomNo = 1;
                        if (bCreateForReservation == true)
                        {

                            // The next SNo in FC_ROOM_TRN_RS is the current maximum for the
                            // reservation plus one, or 1 when none exists.
                            cmdStr = "Select Max(SNo) as MaxSno from FC_ROOM_TRN_RS Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                            DataTable maxData = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                            if (maxData != null && maxData.Rows.Count > 0)
                            {
                                if (maxData.Rows[0]["MaxSno"].ToString().Trim() != "")
                                    iRoomNo = Convert.ToInt64(maxData.Rows[0]["MaxSno"].ToString().Trim()) + 1;
                                else
                                    iRoomNo = 1;
                            }

                        }
                        else
                        {
                            if (bCheckIn == 1)
                            {

                                // The same next-number rule applied to FC_ROOM_TRN_RS1 for
                                // check-in mode.
                                cmdStr = "Select Max(SNo) as MaxSno from FC_ROOM_TRN_RS1 Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                                DataTable maxData = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);


                                if (maxData != null && maxData.Rows.Count > 0)
                                {
                                    if (maxData.Rows[0]["MaxSno"].ToString().Trim() != "")
                                        iRoomNo = Convert.ToInt64(maxData.Rows[0]["MaxSno"].ToString().Trim()) + 1;
                                    else
                                        iRoomNo = 1;
                                }
                            }
                            else
                            {
                                // Plain mode reads the P serial from FC_TRN_SNO, adds one and
                                // writes it back. The new number becomes the guest charge number
                                // and Ref_Bill_No.
                                cmdStr = "Select Trn_SNo from FC_TRN_SNO Where Company_Id = '" + Company_Id.Trim() + "' and Upper(Trn_Ty_Id) = 'P'";
                                DataTable serNoData = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                                if (serNoData != null && serNoData.Rows.Count > 0)
                                {
                                    iTrnNo = 0;
                                    if (serNoData.Rows[0]["Trn_SNo"].ToString().Trim() != "")
                                        iTrnNo = Convert.ToInt64(serNoData.Rows[0]["Trn_SNo"].ToString().Trim());

                                    iTrnNo = iTrnNo + 1;
                                    cmdStr = "Update FC_TRN_SNO Set Trn_SNo = " + iTrnNo + " Where Company_Id = '" + Company_Id.Trim() + "' And Upper(Trn_Ty_Id) = 'P'";
                                    iUpdStat = objConn.InsUpdDel(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                                }
                                else
                                {
                                    // Without a P serial row the method stops with false and this
                                    // text in ErrMsg. Rows posted for earlier stay rows remain.
                                    ErrMsg = "Transaction Serial No for [P]";
                                    return (false);
                                }

                                // Guest charge row in FC_GUEST_CHR with the same revenue, amount
                                // and currency data as the room transaction row.
                                ht = new System.Collections.Hashtable();
                                ht.Add("Company_Id", Company_Id.Trim());
                                ht.Add("Chr_Trn_Ty_Id", "P");
                                ht.Add("Chr_Trn_No", iTrnNo);
                                ht.Add("Trn_Dt", C_Account_Dt);
                                ht.Add("Outlet_Id", "FO");

                                // PLN is the revenue id whenever no plan revenue id was found.
                                String sCHRevId = "";
                                if (sPlnRevId != "")
                                    sCHRevId = sPlnRevId;
                                else
                                    sCHRevId = "PLN";

                                ht.Add("Revenue_Id", sCHRevId);

                                cmdStr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + sCHRevId + "'";
                                String sRevenue_Nm = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                                // Revenue_Nm is added only when FC_REVENUE has a name for the id.
                                if (sRevenue_Nm != null && sRevenue_Nm != "")
                                    ht.Add("Revenue_Nm", sRevenue_Nm);


                                ht.Add("Room_No", C_ROOM_NO);
                                ht.Add("Reg_No", C_REG_NO);

                                // The posted amount is rounded to VAL_DECIM_LIMIT decimals.
                                ht.Add("Amt", Math.Round(fTranAmt, K_Distance));

                                // Currency, rate and foreign amount are added only for a
                                // foreign-currency stay.
                                if (sCurID.Trim() != Base_Currency_Id.Trim())
                                {
                                    ht.Add("Currency_Id", sCurID);
                                    ht.Add("Conv_Rate", dTemp);
                                    ht.Add("Forn_Amt", fFornAmt);
                                }
                                ht.Add("Status", 1);
                                ht.Add("Audit_Ind", 0);
                                ht.Add("Update_By", userid);
                                ht.Add("Update_Dt", sYrMonth);

                                cmdStr = wsInit.cDbUntility.wInsertQry("FC_GUEST_CHR", ht);
                                iMaxLen = objConn.InsUpdDel(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                                ht.Clear();

                                // The room row's SNo is taken from FC_ROOM_TRN after the guest
                                // charge insert.
                                cmdStr = "Select Max(SNo) as MaxSno from FC_ROOM_TRN Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                                DataTable maxData = objConn.GetDT(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                                if (maxData != null && maxData.Rows.Count > 0)
                                {
                                    if (maxData.Rows[0]["MaxSno"].ToString().Trim() != "")
                                        iRoomNo = Convert.ToInt64(maxData.Rows[0]["MaxSno"].ToString().Trim()) + 1;
                                    else
                                        iRoomNo = 1;
                                }
                            }

                        }

                        // The plan name comes from the caller's C_Plan_Id, not from the row's
                        // Plan_Id.
                        pQRev = "";
                        if (bPlanCngDateChk == true)
                        {
                            cmdStr = "Select plan_nm from FO_PLAN Where Company_Id = '" + Company_Id.Trim() + "' And  Plan_Id = '" + C_Plan_Id + "'";
                            cmdStr = cmdStr + " And Currency_Id ='" + sCurID + "'";
                            pQRev = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        }
                        // Room transaction row. Its target table is chosen by mode just before the
                        // insert.
                        ht = new System.Collections.Hashtable();
                        ht.Add("Company_Id", Company_Id);
                        ht.Add("Reg_No", C_REG_NO);
                        ht.Add("SNo", iRoomNo);
                        // Split_SNo is 0 here, while Split_Bill_SNo carries the split number
                        // worked out earlier.
                        ht.Add("Split_SNo", 0);
                        ht.Add("Room_No", C_ROOM_NO);
                        ht.Add("Trn_Dt", C_Account_Dt);
                        ht.Add("Trn_Ind", "C");
                        ht.Add("Outlet_Id", " ");
                        string sRvId;
                        if (sPlnRevId != "")
                            sRvId = sPlnRevId;
                        else
                            sRvId = "PLN";
                        ht.Add("Revenue_Id", sRvId);
                        ht.Add("Tax_Id", sRvId);

                        cmdStr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + sRvId + "'";
                        String sRevenue_Nm1 = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        if (sRevenue_Nm1 != null && sRevenue_Nm1 != "")
                        {
                            if (pQRev != "" && pQRev != null)
                            {
                                // The combined name is cut to 30 characters. A 20-character
                                // revenue name, the dash and a 12-character plan name make 33, of
                                // which the first 30 are kept.
                                if ((sRevenue_Nm1 + "-" + pQRev).Length >= 30)
                                    ht.Add("Revenue_Nm", (sRevenue_Nm1 + "-" + pQRev).Substring(0, 30));
                                else
                                    ht.Add("Revenue_Nm", (sRevenue_Nm1 + "-" + pQRev));
                            }
                            else
                                ht.Add("Revenue_Nm", sRevenue_Nm1);
                        }

                        ht.Add("DrCr_Ind", 1);
                        ht.Add("Amt", Math.Round(fTranAmt, K_Distance));

                        if (sCurID != Base_Currency_Id)
                        {
                            ht.Add("Currency_ID", sCurID);
                            ht.Add("Conv_Rate", dTemp);
                            ht.Add("Forn_Amt", fFornAmt);
                        }
                        // Per-person pricing stores the discount times the pax left after child
                        // adjustments.
                        if (iSplCalcType == 1)
                            ht.Add("Disc_Amt", (dTmpDiscAmt * iPax));
                        else
                            ht.Add("Disc_Amt", dTmpDiscAmt);


                        ht.Add("Ref_Trn_Ty_Id", "P");
                        ht.Add("Ref_Bill_No", iTrnNo);
                        ht.Add("Split_Bill_SNo", iSpSerNo);

                        ht.Add("Update_By", userid);
                        ht.Add("Update_Dt", sYrMonth);

                        if (sPlanId != "")
                            ht.Add("Class_Rev_Id", sPlanId);

                        // FOLIO_NO is added only for detail rows. DataColumnCollection.Contains
                        // matches Folio_No without regard to case.
                        if (K_Ind == 1 && getPlans.Columns.Contains("FOLIO_NO"))
                            ht.Add("FOLIO_NO", getPlans.Rows[r]["FOLIO_NO"].ToString().Trim());


                        // The reservation, check-in and plain modes write to FC_ROOM_TRN_RS,
                        // FC_ROOM_TRN_RS1 and FC_ROOM_TRN respectively.
                        if (bCreateForReservation == true)
                            cmdStr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", ht);
                        else if (bCreateForReservation == false && bCheckIn == 1)
                            cmdStr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", ht);
                        else
                            cmdStr = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", ht);

                        iMaxLen = objConn.InsUpdDel(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        ht.Clear();

                        // A revenue structure found through FO_P wins; otherwise the plan's
                        // Tax_Struct_Id from FO_PLAN for this currency is used.
                        sPlnRevStructId = "";
                        if (sWkDayPlnRevID != "")
                            sPlnRevStructId = sWkDayPlnRevID;
                        else
                        {
                            cmdStr = "Select ISNULL(Tax_Struct_Id,'') AS Tax_Struct_Id from FO_PLAN Where Company_Id = '" + Company_Id.Trim() + "' And Plan_Id = '" + sPlanId + "' And Currency_Id ='" + sCurID + "'";
                            sPlnRevStructId = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        }

                        // Tax for the posted net amount with code F. The call passes the split
                        // number, pax, rate and currency, and it does not run for exempt guest
                        // types or rows without a structure.
                        if (iStat != 1)
                        {
                            if (sPlnRevStructId != "" && sPlnRevStructId != null)
                            {
                                sStruXml = "";
                                if (sPlnRevId != "")
                                    sStruXml = sPlnRevId;
                                else
                                    sStruXml = "PLN";

                                if (bCreateForReservation == false)
                                {

                                    // Both branches pass identical arguments, including the
                                    // reservation flag variable itself.
                                    dTaxAmt = objTaxCalc.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "P", "F", sPlnRevStructId, fTranAmt, sStruXml, C_Account_Dt, " ", iTrnNo, C_ROOM_NO,
                                               C_REG_NO, null, 0, dTmpDiscAmt, fTariffAmtToChk, bCreateForReservation, 0.0, iSpSerNo, 0, "", iPax, "", dTemp, sCurID, 0, false, sWkPkgType, 0, 0.0, bCheckIn);
                                }
                                else
                                {

                                    dTaxAmt = objTaxCalc.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "P", "F", sPlnRevStructId, fTranAmt, sStruXml, C_Account_Dt, " ", iTrnNo, C_ROOM_NO,
                                               C_REG_NO, null, 0, dTmpDiscAmt, fTariffAmtToChk, bCreateForReservation, 0.0, iSpSerNo, 0, "", iPax, "", dTemp, sCurID, 0, false, sWkPkgType, 0, 0.0, bCheckIn);
                                }
                            }
                        }

                        #endregion Update Trn Tables
                    }
                }

                #region Checkout Date change as per chrg day
                // Code H stamps the day after the accounting date with the arrival time of the
                // last row processed, its dot turned back into a colon, such as 14.30 becoming
                // 14:30.
                if (eqRev == "H")
                {
                    cmdStr = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + C_Account_Dt + "'),101) AS CURDT";
                    xDepTime = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    sDt = "";
                    if (sArrTm.Contains('.'))
                        sDt = sArrTm.Replace('.', ':');
                    else
                        sDt = sArrTm;

                    xDepTime = xDepTime + " " + sDt;
                }
                else
                {
                    // The five reference codes stamp the next day when the pro-rata flag is 1,
                    // otherwise the accounting date, followed by the reference time in hh:mm form.
                    // Any other code leaves the stamp empty.
                    if (eqRev == "E" || eqRev == "N" || eqRev == "Q" || eqRev == "R" || eqRev == "U")
                    {
                        if (iFlg == 1)
                        {
                            cmdStr = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + C_Account_Dt + "'),101) AS CURDT";
                            xDepTime = objConn.GetStr(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        }
                        else
                        {
                            xDepTime = C_Account_Dt;
                        }

                        sDt = "";
                        if (xPlanDepRef.Contains('.'))
                            sDt = xPlanDepRef.Replace('.', ':');
                        else
                            sDt = xPlanDepRef;

                        xDepTime = xDepTime + " " + sDt;
                    }
                }
                #endregion Checkout Date change as per chrg day

                // Only registrations get Plan_Chr_Dt updated; reservations skip this write.
                if (bCreateForReservation == false)
                {
                    cmdStr = "update FO_CHECKIN set Plan_Chr_Dt = '" + xDepTime + "' where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                    iUpdStat = objConn.InsUpdDel(Db_Type, cmdStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                }

                functionReturnValue = true;

            }
            catch (Exception ex)
            {
                // The exception text is the only failure detail returned to the caller.
                ErrMsg = ex.Message;
                return (false);
            }
            return (functionReturnValue);
        }
        #endregion Selected Method...
    }
}
