/*
 * Posts one plan charge for a check-in or reservation, and the tax on it, to the SQL Server or
 * Oracle database that Db_Type selects. It first reads company settings from FO_CONTROL, FO_CONT
 * and MST_COMPANY, then reads the stay row. From these it works out the tax structure, the tax
 * list for the guest type and the conversion rate, and these locals drive every write that
 * follows. A first tax calculation gives a small rounding adjustment. For an in-house posting it
 * then takes the next serial from FC_TRN_SNO and writes FC_GUEST_CHR. It then writes the debit
 * line, runs the tax routine again with that serial and sets the plan charge date on FO_CHECKIN.
 * Each query is handed the class's shared connection and command objects, so the steps run in the
 * order written.
 */
namespace WinTariffPosting
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.OracleClient;
    using System.Data.SqlClient;
    using wsInit;

    public partial class clsCreatePlanPost
    {
        /// <summary>
        /// Returns true only when every step has run. Any exception returns false, and only the
        /// serial lookup sets ErrMsg. C_REG_NO is a registration number, or a reservation number
        /// when bCreateForReservation is true. bCheckin set to 1 sends the debit line to
        /// FC_ROOM_TRN_RS1 and skips the guest charge. Org_Tariff_Amt and Org_Plan_Amt use -1 to
        /// mean "not supplied". When they are supplied, they replace the stored
        /// tariff-minus-discount and feed the second tax call.
        /// </summary>
        public bool fnNewCreatePlanTrnTax(long C_REG_NO, string C_ROOM_NO, string C_Account_Dt, double C_PLAN_AMT, double C_PLAN_AMT_FORN, string C_Plan_Id, int C_TRF_CHRG_DAYS, double C_PLAN_TAX_AMT, double C_PLAN_DISC_AMT, bool bCreateForReservation, int lShrSplitNo, int bCheckin = 0, double Org_Tariff_Amt = -1, double Org_Plan_Amt = -1)
        {
            // Result flag. It becomes true just before the try block ends.
            bool a = false;
            try
            {
                // One reader per provider. Each is closed, disposed and nulled right after it is
                // loaded into a DataTable, because the next query reuses the same command object.
                SqlDataReader objSqlDR = null;
                OracleDataReader oRd = null;
                string sqlStr = "";
                string Plan_Id = "";

                string Guest_Ty_Id = "";
                string Party_Id = "";

                bool isPrintTariffDisc = false;

                double dbl_Plan_Amt = 0.0;
                double NetVal = 0;

                int Plan_Compute_Type = 0;
                int Val_Decim_Limit = 0;
                int D12_IND = 0;
                int Z6_Ind = 0;
                int EXT_CHRG_EDIT_IND = 0;
                int Rate_Cat_Appl_Ind = 0;
                int Inclusive_Rate_Cat_Appl_Ind = 0;
                int Next_Day_Chrg_Ind = 0;
                int K12_Ind = 0, In_Gst_Ind = 0, K_Tax = 0, M_Tax = 0, H21_Ind = 0, F21_Ind = 0;

                // Trn_SNo is the FC_TRN_SNO serial used as the bill reference. curMaxSno is the
                // next SNo in the room transaction table that this call writes to.
                long Trn_SNo = 0, curMaxSno = 0;

                string Forn_Round_Off_Ind = "";
                string Tax_Struct_Id = "", Revenue_Id = "", TariffRev_Id = "";
                string Cur_Dt = "", trf_chrg_dt = "", Party_Tax_Struct_Id = "";
                string Currency_Id = "", DBTariff_RoomTy_Id = "", Upgrade_RoomTy_Id = "", Ratety_Id = "", Def_Tariff_Chrg_Id = "";
                double Grace_Time = 0;
                string Pay_text = "";
                string strCurrent_Dt = "", strCurrent_Time = "", strCurrent_DTTM = "", tax_calc_based_on_ind = "";

                double Currency_Conv_Rate = 0;
                double V_Tax_Amt = 0;
                double NewAdJAmt = 0;
                double Tariff_Minus_Disc_Amt = 0;
                int iReturn = 0;
                double Tariff_Amt_Tax_Appl = 0;

                int pos_tax_ind = 0, non_pos_tax_ind = 0, tax_appl_ind = 0;
                string arv_dt = "", arv_tm = "", tax_appl_guest = "", Guest_Id = "";
                string AppTaxes = "";
                Common cmnFunc = new Common();
                clsTaxCalc TaxClsnew = new clsTaxCalc();
                clsFormat objFormBLL = new clsFormat();
                // The tax calculator is scoped to this company before either fnTaxCalculation call
                // uses it.
                TaxClsnew.COMPANY_ID = Company_Id.Trim();

                string strCheckOutTime = string.Empty;

                #region ...Fetching Control Table Ind...

                sqlStr = "Select " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Forn_Round_Off_Ind,0) AS Forn_Round_Off_Ind, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Def_Tariff_Chrg_ID,'') AS Def_Tariff_Chrg_ID,  CONVERT(varchar,Cur_Dt,103) AS Cur_Dt, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Grace_Tm_Min,0) AS Grace_Tm_Min, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Plan_Compute_Type,0) AS Plan_Compute_Type, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Rate_Cat_Appl_Ind,0) AS Rate_Cat_Appl_Ind, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(PLAN_APPL_IND,0) AS PLAN_APPL_IND, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(D12_IND,0) AS D12_IND, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Z6_Ind,0) AS Z6_Ind, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(EXT_CHRG_EDIT_IND,0) As EXT_CHRG_EDIT_IND, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(n12_ind,0) AS n12_ind, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(k12_Ind,0) AS k12_Ind,"
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(F8_Id,'') AS F8_Id, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(G8_Id,'') AS G8_Id,"
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(H8_Id,'') AS H8_Id,"
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(x17_ind,0) AS x17_ind, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(B18_Ind,0) AS B18_Ind,"
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(PRINT_TARIFF_DISC,0) AS PRINT_TARIFF_DISC, "
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(A22_IND,0) AS A22_IND,"
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(H21_Ind,0) AS H21_Ind,"
                      + (Db_Type == "1" ? "ISNULL" : "NVL") + "(F21_Ind,0) AS F21_Ind" +
                      " From FO_CONTROL" +
                      " Where Company_Id = '" + Company_Id.Trim() + "'";

                // The whole result is loaded into a DataTable so the reader can be released before
                // any other query runs on the shared command.
                DataTable dtFO_CONTROL = new DataTable();

                if (Db_Type == "1")
                {
                    objSqlCmd.CommandText = sqlStr;
                    objSqlDR = objSqlCmd.ExecuteReader();

                    dtFO_CONTROL.Load(objSqlDR);

                    objSqlDR.Close();
                    objSqlDR.Dispose();
                    objSqlDR = null;
                }
                else
                {
                    objOrlCmd.CommandText = sqlStr;
                    oRd = objOrlCmd.ExecuteReader();

                    dtFO_CONTROL.Load(oRd);

                    oRd.Close();
                    oRd.Dispose();
                    oRd = null;
                }


                // Only the first FO_CONTROL row for the company is used. With no row, every
                // indicator keeps its 0 or empty default, and Def_Tariff_Chrg_Id stays empty, so
                // no charge time is set later.
                if (dtFO_CONTROL != null && dtFO_CONTROL.Rows.Count > 0)
                {
                    Cur_Dt = dtFO_CONTROL.Rows[0]["Cur_Dt"].ToString().Trim();
                    K12_Ind = Convert.ToInt32(dtFO_CONTROL.Rows[0]["K12_IND"].ToString().Trim());
                    Z6_Ind = Convert.ToInt32(dtFO_CONTROL.Rows[0]["Z6_Ind"].ToString().Trim());
                    EXT_CHRG_EDIT_IND = Convert.ToInt32(dtFO_CONTROL.Rows[0]["EXT_CHRG_EDIT_IND"].ToString().Trim());
                    Forn_Round_Off_Ind = dtFO_CONTROL.Rows[0]["Forn_Round_Off_Ind"].ToString().Trim();
                    Def_Tariff_Chrg_Id = dtFO_CONTROL.Rows[0]["Def_Tariff_Chrg_Id"].ToString().Trim();
                    Grace_Time = Convert.ToDouble(dtFO_CONTROL.Rows[0]["Grace_Tm_Min"].ToString().Trim());
                    Plan_Compute_Type = Convert.ToInt32(dtFO_CONTROL.Rows[0]["Plan_Compute_Type"].ToString().Trim());
                    D12_IND = Convert.ToInt32(dtFO_CONTROL.Rows[0]["D12_IND"].ToString().Trim());

                    H21_Ind = Convert.ToInt32(dtFO_CONTROL.Rows[0]["H21_Ind"].ToString().Trim());
                    F21_Ind = Convert.ToInt32(dtFO_CONTROL.Rows[0]["F21_Ind"].ToString().Trim());

                    // The plan name is appended to the revenue name on the debit line only when
                    // PRINT_TARIFF_DISC equals 2.
                    if (Convert.ToInt32(dtFO_CONTROL.Rows[0]["PRINT_TARIFF_DISC"].ToString().Trim()) == 2)
                        isPrintTariffDisc = true;
                }

                #endregion

                #region ...Fetching Control Table Ind Into Variable

                // The select list ends with a comma on purpose, because the date and time columns
                // chosen below are appended after it.
                sqlStr = "SELECT " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(B3_IND,0) AS B3_IND,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(L1_IND,0) AS L1_IND, "
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(D2_IND,0) AS D2_IND, "
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(R3_IND,0) AS R3_IND,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(C3_IND,0) AS C3_IND,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(M10_IND,0) AS M10_IND, "
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(D11_IND,0) AS D11_IND,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(R11_IND,0) AS R11_IND,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(C15_IND,0) AS C15_IND, "
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(CC15_PER,0) AS CC15_PER,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(S14_IND,0) AS S14_IND,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(A14_IND,0) AS A14_IND, "
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(QQ_IND,0) AS QQ_IND,"
                            + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Y3_IND,0) AS Y3_IND,";

                clsCreateTariff objTar = new clsCreateTariff(); //Folio Amendment
                objTar.DB_TYPE = Db_Type;
                string csOffSetTime = "";

                // An empty offset means the database server clock is used as it is. Otherwise the
                // current time is shifted to the stored offset.
                csOffSetTime = objTar.fnGetOffSetSetting(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Company_Id.Trim()); //Folio Amendment

                if (csOffSetTime.Trim() == "")
                {
                    // CURDT is dd/mm/yyyy (style 103). CURTM takes the first five characters of
                    // hh:mi:ss:mmm (style 114), for example "14:05". CURDTTM is mm/dd/yyyy
                    // followed by the time, and it becomes Update_Dt on every row inserted here.
                    sqlStr = sqlStr + " CONVERT(VARCHAR,GETDATE(),103) AS CURDT,SUBSTRING(CONVERT(VARCHAR,GETDATE(),114),0,6) AS CURTM, CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM";
                }
                else
                {
                    // The same three columns, taken from SYSDATETIMEOFFSET shifted by
                    // csOffSetTime. LEFT(...,12) keeps the full hh:mi:ss:mmm time.
                    sqlStr = sqlStr +
                                      " CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + csOffSetTime.Trim() + "')),103) AS CURDT,SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + csOffSetTime.Trim() + "')),114),0,6) AS CURTM, CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + csOffSetTime.Trim() + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + csOffSetTime.Trim() + "')),114),12) AS CURDTTM";
                }

                sqlStr += " FROM FO_CONT WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";

                DataTable dtFO_CONT = new DataTable();

                if (Db_Type == "1")
                {
                    objSqlCmd.CommandText = sqlStr;
                    objSqlDR = objSqlCmd.ExecuteReader();

                    dtFO_CONT.Load(objSqlDR);

                    objSqlDR.Close();
                    objSqlDR.Dispose();
                    objSqlDR = null;
                }
                else
                {
                    objOrlCmd.CommandText = sqlStr;
                    oRd = objOrlCmd.ExecuteReader();

                    dtFO_CONT.Load(oRd);

                    oRd.Close();
                    oRd.Dispose();
                    oRd = null;
                }


                // Y3_Ind and the current date and time strings are set only when FO_CONT has a row
                // for the company. Otherwise Update_Dt is written as an empty string.
                if (dtFO_CONT != null && dtFO_CONT.Rows.Count > 0)
                {
                    Y3_Ind = Convert.ToInt32(dtFO_CONT.Rows[0]["Y3_IND"].ToString().Trim());
                    strCurrent_Dt = dtFO_CONT.Rows[0]["CURDT"].ToString().Trim();
                    strCurrent_Time = dtFO_CONT.Rows[0]["CURTM"].ToString().Trim();
                    strCurrent_DTTM = dtFO_CONT.Rows[0]["CURDTTM"].ToString().Trim();
                }

                #endregion

                #region ...Fetching Currency ...

                // Base currency, the decimal places used by every Math.Round below, and the three
                // indicators that together decide whether the party/guest tax handling and the
                // rounding adjustment apply.
                sqlStr = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT,ISNULL(In_Gst_Ind,0) AS In_Gst_Ind, ISNULL(K_TAX,0) AS K_TAX, ISNULL(M_TAX,0) AS M_TAX FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
                DataTable dtMST_COMPANY = objConn.GetDT(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                if (dtMST_COMPANY != null && dtMST_COMPANY.Rows.Count > 0)
                {
                    Base_Currency_Id = dtMST_COMPANY.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                    Val_Decim_Limit = Convert.ToInt32(dtMST_COMPANY.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                    In_Gst_Ind = Convert.ToInt32(dtMST_COMPANY.Rows[0]["In_Gst_Ind"].ToString().Trim());
                    K_Tax = Convert.ToInt32(dtMST_COMPANY.Rows[0]["k_Tax"].ToString().Trim());
                    M_Tax = Convert.ToInt32(dtMST_COMPANY.Rows[0]["m_Tax"].ToString().Trim());
                }

                // Copies of the incoming amounts. The inserts below use the parameters directly.
                dbl_Plan_Amt = C_PLAN_AMT;
                NetVal = C_PLAN_AMT_FORN;

                #endregion

                #region ...Getting Grace_Time...

                // Minutes become whole hours with Math.Round's default to-even rounding: 90 gives
                // 1.5 and rounds to 2, while 30 gives 0.5 and rounds to 0.
                if (Grace_Time > 0)
                    Grace_Time = Math.Round(Grace_Time / 60, 0);  //Grace To Convert in Hour...

                #endregion

                #region ...Getting Check out time based on Def_Tariff_Chrg_Id...
                //E-11.00, N-12.00, Q-14.00, R-15.00, U-13.00

                if (Def_Tariff_Chrg_Id == "E")
                    strCheckOutTime = "11.00";
                else if (Def_Tariff_Chrg_Id == "N")
                    strCheckOutTime = "12.00";
                else if (Def_Tariff_Chrg_Id == "Q")
                    strCheckOutTime = "14:00";
                else if (Def_Tariff_Chrg_Id == "R")
                    strCheckOutTime = "15:00";
                else if (Def_Tariff_Chrg_Id == "U")
                    strCheckOutTime = "13:00";

                #endregion

                #region ...Fetching Registration Details from Check In / Reservation Table...

                // The reservation query renames its columns (REGN_ID as upgrade_room_ty_id,
                // guest_party_id as party_id, a constant 0 as tax_appl_tariff) so one set of
                // column reads below serves both sources. Tariff_Minus_Disc is the tariff less its
                // discount, with nulls treated as 0.
                if (bCreateForReservation == false)
                    sqlStr = "Select CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT,ARRIVAL_TM,Guest_Ty_Id,Currency_Id,Pax,Plan_Disc_Per,Plan_Disc_Amt, Room_Ty_Id,upgrade_room_ty_id,Rate_Ty_Id, Plan_Id, A3_3, A3_2,tax_appl_tariff, Tariff, party_id, (" + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Tariff,0)-" + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Tariff_Disc_Amt,0)) as Tariff_Minus_Disc, Guest_Id From FO_CHECKIN Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                else
                    sqlStr = "Select CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT,ARRIVAL_TM,Guest_Ty_Id,Currency_Id,Pax,Plan_Disc_Per,Plan_Disc_Amt, Room_Ty_Id,REGN_ID as upgrade_room_ty_id,Rate_Ty_Id, Plan_Id,0 as tax_appl_tariff, Tariff, guest_party_id as party_id, (" + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Tariff,0)-" + (Db_Type == "1" ? "ISNULL" : "NVL") + "(Tariff_Disc_Amt,0)) as Tariff_Minus_Disc, Guest_Id From FO_RESERVE Where Company_Id = '" + Company_Id.Trim() + "' And Reserve_No = " + C_REG_NO;

                DataTable dtRegDetails = objConn.GetDT(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                // With no stay row, Plan_Id, Currency_Id and the room and rate types stay empty,
                // so the lookups that follow run with empty keys.
                if (dtRegDetails != null && dtRegDetails.Rows.Count > 0)
                {
                    Plan_Id = dtRegDetails.Rows[0]["Plan_Id"].ToString().Trim();
                    arv_dt = dtRegDetails.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                    arv_tm = dtRegDetails.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                    // Arrival time is kept with '.' instead of ':', for example "14:30" becomes
                    // "14.30". The "H" charge-date step turns it back.
                    arv_tm = arv_tm.Replace(":", ".");
                    // Guest type and currency are taken only when non-blank, so a blank column
                    // leaves the empty default.
                    if (dtRegDetails.Rows[0]["Guest_Ty_Id"].ToString().Trim() != "")
                        Guest_Ty_Id = dtRegDetails.Rows[0]["Guest_Ty_Id"].ToString().Trim();
                    if (dtRegDetails.Rows[0]["Currency_Id"].ToString().Trim() != "")
                        Currency_Id = dtRegDetails.Rows[0]["Currency_Id"].ToString().Trim();

                    Party_Id = dtRegDetails.Rows[0]["Party_Id"].ToString().Trim();
                    Guest_Id = dtRegDetails.Rows[0]["Guest_Id"].ToString().Trim();
                    DBTariff_RoomTy_Id = dtRegDetails.Rows[0]["Room_Ty_Id"].ToString().Trim();
                    Upgrade_RoomTy_Id = "";
                    Upgrade_RoomTy_Id = dtRegDetails.Rows[0]["upgrade_room_ty_id"].ToString().Trim();
                    Ratety_Id = dtRegDetails.Rows[0]["Rate_Ty_Id"].ToString().Trim();

                    Tariff_Amt_Tax_Appl = 0;

                    if (dtRegDetails.Rows[0]["tax_appl_tariff"].ToString().Trim() != "")
                    {
                        Tariff_Amt_Tax_Appl = Convert.ToDouble(dtRegDetails.Rows[0]["tax_appl_tariff"].ToString().Trim());
                    }
                    Tariff_Minus_Disc_Amt = 0;
                    if (dtRegDetails.Rows[0]["tariff_minus_disc"].ToString().Trim() != "")
                    {
                        Tariff_Minus_Disc_Amt = Convert.ToDouble(dtRegDetails.Rows[0]["tariff_minus_disc"].ToString().Trim());
                    }

                    // A caller-supplied original tariff replaces the stored tariff-minus-discount.
                    // This value reaches the tax routine only when H21_Ind is 1 or 2.
                    if (Org_Tariff_Amt != -1) //folio Amendment
                        Tariff_Minus_Disc_Amt = Org_Tariff_Amt;

                    tax_calc_based_on_ind = "";
                    // When H21_Ind is 1 or 2, wk_id is read from the tariff row for the upgraded
                    // room type if one is set, otherwise for the booked type. A row whose room
                    // type is a single space also matches. The value is later passed to both tax
                    // calls.
                    if (H21_Ind == 1 || H21_Ind == 2)
                    {
                        sqlStr = "Select wk_id  From FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And (Room_Ty_Id = '" +
                            ((Upgrade_RoomTy_Id != "") ? Upgrade_RoomTy_Id : DBTariff_RoomTy_Id) + "' OR Room_Ty_Id = ' ') And Rate_Ty_Id = '" + Ratety_Id + "' And Currency_ID = '" + Currency_Id + "'";
                        tax_calc_based_on_ind = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    }

                    // The inclusive indicator and, through ref, Rate_Cat_Appl_Ind come from the
                    // same room type choice: the upgraded type when present, otherwise the booked
                    // one.
                    if (Upgrade_RoomTy_Id != "")
                        Inclusive_Rate_Cat_Appl_Ind = fnGetTariffInclusiveInd(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Upgrade_RoomTy_Id, Ratety_Id, Currency_Id, ref Rate_Cat_Appl_Ind);
                    else
                        Inclusive_Rate_Cat_Appl_Ind = fnGetTariffInclusiveInd(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, DBTariff_RoomTy_Id, Ratety_Id, Currency_Id, ref Rate_Cat_Appl_Ind);
                }

                TariffRev_Id = Revenue_Id = "";
                // With K12_Ind equal to 1, the plan's revenue id comes from FO_P, and that
                // revenue's tax structure, when found, takes priority over the plan's own
                // structure.
                if (K12_Ind == 1)
                {
                    sqlStr = "Select RTrim(IsNull(Rv_Id,'')) from FO_P Where Company_Id='" + Company_Id.Trim() + "' and P_Id ='" + Plan_Id + "'";
                    Revenue_Id = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    if (Revenue_Id != "" && Revenue_Id != null)
                    {
                        sqlStr = "Select Tax_structure_Id from FC_REVENUE Where Company_Id='" + Company_Id.Trim() + "' and Revenue_Id ='" + Revenue_Id + "'";
                        TariffRev_Id = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    }
                }
                Tax_Struct_Id = "";

                // Fallback is the FO_PLAN tax structure for the stay's plan and currency. Note
                // that Plan_Id here is the one on the stay row, while the C_Plan_Id parameter is
                // used only for the plan name and Class_Rev_Id.
                if (TariffRev_Id != "")
                    Tax_Struct_Id = TariffRev_Id;
                else
                {
                    sqlStr = "Select ISNULL(Tax_Struct_Id,'') AS Tax_Struct_Id from FO_PLAN Where Company_Id = '" + Company_Id.Trim() + "' And Plan_Id = '" + Plan_Id + "' And Currency_Id ='" + Currency_Id + "'";
                    Tax_Struct_Id = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                }

                Party_Tax_Struct_Id = "";

                //If Handle_GST_In_And_Out_Scenarios is enabled
                if (In_Gst_Ind == 1 || K_Tax == 2 || K_Tax == 3 || K_Tax == 4 || M_Tax == 2)
                    if (F21_Ind == 1)
                        if (Party_Id != "" || Guest_Id != "")
                            if (fnIsItSEZ(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Party_Id, ref Party_Tax_Struct_Id, ref Pay_text, ref pos_tax_ind, ref non_pos_tax_ind, Guest_Id)) //2649
                            {
                            }


                // The choice of tax structure depends on the outputs that fnIsItSEZ left in the
                // ref variables; its boolean result is not used. A party structure wins whenever
                // one was found and Pay_text is not "F". At most one of the two alternative-tax
                // branches can run, because Pay_text cannot be both "F" and "B".
                if (In_Gst_Ind == 1 || K_Tax == 2 || K_Tax == 3 || M_Tax == 2 || K_Tax == 4)
                {
                    if ((F21_Ind == 1 && Party_Tax_Struct_Id != "") && Pay_text != "F") Tax_Struct_Id = Party_Tax_Struct_Id;
                    else
                    {
                        AppTaxes = "";
                        // For Pay_text "F" with pos_tax_ind 1, the alternative is looked up from
                        // the party structure if there is one, otherwise from the plan structure.
                        // It replaces Tax_Struct_Id only when fnRetAltTax returns a non-empty
                        // value.
                        if ((F21_Ind == 1 && Pay_text == "F") && pos_tax_ind == 1)
                            if (fnRetAltTax(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, ((Party_Tax_Struct_Id != "") ? Party_Tax_Struct_Id : Tax_Struct_Id), ref AppTaxes, false) != "")
                                Tax_Struct_Id = AppTaxes;

                        if ((F21_Ind == 1 && Pay_text == "B") && non_pos_tax_ind == 1)
                            if (fnRetAltTax(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Tax_Struct_Id, ref AppTaxes, true) != "")
                                Tax_Struct_Id = AppTaxes;
                    }
                }
                // A guest type with Tax_Appl_Ind 1 limits tax to the list that fnLoadDiplomatTaxes
                // returns. If that list is empty, both tax calculations below are skipped.
                if ((Guest_Ty_Id != "" && Guest_Ty_Id != null))
                {
                    sqlStr = "Select Tax_Appl_Ind From FO_GUEST_INFORM Where Company_Id = '" + Company_Id.Trim() + "' And Guest_Inform_Ty_Id = 'G' And Guest_Inform_Id = '" + Guest_Ty_Id + "'";
                    DataTable dtFO_GUEST_INFORM = objConn.GetDT(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    if (dtFO_GUEST_INFORM != null && dtFO_GUEST_INFORM.Rows.Count > 0)
                    {
                        if (dtFO_GUEST_INFORM.Rows[0]["Tax_Appl_Ind"].ToString().Trim() != "")
                            tax_appl_ind = Convert.ToInt32(dtFO_GUEST_INFORM.Rows[0]["Tax_Appl_Ind"].ToString().Trim());
                    }

                    if (tax_appl_ind == 1)
                    {
                        tax_appl_guest = fnLoadDiplomatTaxes(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Guest_Ty_Id);
                        if (tax_appl_guest != "")
                        {
                            // Turns a comma list into a quoted SQL list: A,B becomes 'A','B'.
                            tax_appl_guest = tax_appl_guest.Replace(",", "','");
                            tax_appl_guest = "'" + tax_appl_guest + "'";
                        }
                    }
                }

                // Currency ids are compared here ignoring case. With the base currency, the rate
                // stays 0.
                if (Currency_Id.ToUpper() != Base_Currency_Id.ToUpper())
                {
                    // With D12_IND equal to 1, the rate comes from the latest MST_CURRENCY1 row
                    // whose effective date is on or before the account date. Otherwise it comes
                    // from the single MST_CURRENCY row.
                    if (D12_IND == 1) //MCom Rate By Date
                        sqlStr = "SELECT TOP 1 SALE_CONV_RATE, CURRENCY_NM, C_S_A FROM MST_CURRENCY1 WHERE CURRENCY_ID = '" + Currency_Id + "' AND E_DT <='" + C_Account_Dt + "' ORDER BY E_DT DESC";
                    else
                        sqlStr = "Select Sale_Conv_Rate,Currency_Id, Currency_Nm, Val_Decim_Limit, C_S_A From MST_CURRENCY where Currency_Id = '" + Currency_Id + "'";

                    DataTable dtMST_CURRENCY = objConn.GetDT(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                    if (dtMST_CURRENCY != null && dtMST_CURRENCY.Rows.Count > 0)
                    {
                        // The C_S_A column is used only when Z6_Ind is 1 and EXT_CHRG_EDIT_IND is
                        // 8. In every other case Sale_Conv_Rate is used. A blank value gives a
                        // rate of 0.
                        if (Z6_Ind == 1 && EXT_CHRG_EDIT_IND == 8)
                        {
                            if (dtMST_CURRENCY.Rows[0]["C_S_A"].ToString().Trim() != "")
                                Currency_Conv_Rate = Convert.ToDouble(dtMST_CURRENCY.Rows[0]["C_S_A"].ToString().Trim());
                            else
                                Currency_Conv_Rate = 0;
                        }
                        else
                        {
                            if (dtMST_CURRENCY.Rows[0]["Sale_Conv_Rate"].ToString().Trim() != "")
                                Currency_Conv_Rate = Convert.ToDouble(dtMST_CURRENCY.Rows[0]["Sale_Conv_Rate"].ToString().Trim());
                            else
                                Currency_Conv_Rate = 0;
                        }
                    }
                }//currency

                #endregion

                #region ..Calc of Exact Tax Adj...
                // The adjustment stays 0 unless In_Gst_Ind is 1 and a tax is actually computed.
                V_Tax_Amt = NewAdJAmt = 0;
                if (In_Gst_Ind == 1)
                {
                    if (!(tax_appl_ind == 1 && tax_appl_guest == ""))
                    {
                        if (Tax_Struct_Id != "")
                        {
                            // The "C" call returns the tax the routine computes for C_PLAN_AMT,
                            // and its result is compared with the tax the caller expects.
                            // Tariff-minus-discount and wk_id are passed only when H21_Ind is 1 or
                            // 2. Trn_SNo is still 0 here, because the serial is allocated
                            // afterwards.
                            V_Tax_Amt = TaxClsnew.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "R", "C",
                                                                Tax_Struct_Id, C_PLAN_AMT, "AMT", C_Account_Dt, " ", Trn_SNo,
                                                                C_ROOM_NO, C_REG_NO, null, 0, C_PLAN_DISC_AMT, ((H21_Ind == 1 || H21_Ind == 2) ? Tariff_Minus_Disc_Amt : 0), bCreateForReservation, 0,
                                                                lShrSplitNo, tax_appl_ind, tax_appl_guest, 1, "", Currency_Conv_Rate, Currency_Id, Inclusive_Rate_Cat_Appl_Ind, false,
                                                                (H21_Ind == 1 || H21_Ind == 2) ? tax_calc_based_on_ind : "", 0, 0, 0
                                                                );
                        }

                        // The difference is rounded to Val_Decim_Limit places. For example, an
                        // expected tax of 180.40 against a computed 180.00 gives 0.40.
                        NewAdJAmt = Math.Round(C_PLAN_TAX_AMT - V_Tax_Amt, Val_Decim_Limit);

                        // Only a difference strictly between -1 and 1 is kept as a rounding
                        // adjustment. A difference such as 2.50 is reset to 0, so the posted
                        // amount stays C_PLAN_AMT.
                        if (NewAdJAmt < 1 && NewAdJAmt > -1)
                        {
                        }
                        else
                        {
                            NewAdJAmt = 0;
                        }
                    }
                }
                #endregion

                #region ...Get CurrentSno for FC_GUEST_CHR...
                // Reservation and bCheckin postings keep serial 1 and skip the guest charge. That
                // 1 then becomes Ref_Bill_No on the debit line.
                Trn_SNo = 1;

                // Allocates the next "R" serial with a read, increment and write back on
                // FC_TRN_SNO. A stored 41 becomes 42, and a blank value becomes 1.
                if (bCreateForReservation == false && bCheckin == 0)
                {
                    sqlStr = "Select Trn_SNo from FC_TRN_SNO Where Company_Id = '" + Company_Id.Trim() + "' and Upper(Trn_Ty_Id) = 'R'";
                    DataTable dtFC_TRN_SNO = objConn.GetDT(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                    if (dtFC_TRN_SNO != null && dtFC_TRN_SNO.Rows.Count > 0)
                    {
                        Trn_SNo = 0;
                        if (dtFC_TRN_SNO.Rows[0]["Trn_SNo"].ToString().Trim() != "")
                            Trn_SNo = Convert.ToInt64(dtFC_TRN_SNO.Rows[0]["Trn_SNo"].ToString().Trim());

                        Trn_SNo = Trn_SNo + 1;

                        sqlStr = "Update FC_TRN_SNO Set Trn_SNo = " + Trn_SNo + " Where Company_Id = '" + Company_Id.Trim() + "' And Upper(Trn_Ty_Id) = 'R'";

                        iReturn = objConn.InsUpdDel(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    }
                    else
                    {
                        // With no FC_TRN_SNO row for the company, the call stops before any charge
                        // is written, and the error text is left for the caller.
                        ErrMsg = "Transaction Serial No for [P]";
                        return false;
                    }

                    #endregion

                    #region ...Guest Charges...

                    // The guest charge row. Its keys become the columns of the SQL that wInsertQry
                    // builds.
                    Hashtable htInsert = new System.Collections.Hashtable();
                    htInsert.Add("Company_Id", Company_Id.Trim());
                    htInsert.Add("Chr_Trn_Ty_Id", "R");
                    htInsert.Add("Chr_Trn_No", Trn_SNo);
                    htInsert.Add("Trn_Dt", C_Account_Dt);
                    htInsert.Add("Outlet_Id", "FO");

                    string Chr_Revenue_Id = "";

                    // Without a plan revenue id from FO_P, the charge is booked under the revenue
                    // "PLN".
                    if (Revenue_Id != "")
                        Chr_Revenue_Id = Revenue_Id;
                    else
                        Chr_Revenue_Id = "PLN";

                    htInsert.Add("Revenue_Id", Chr_Revenue_Id);

                    sqlStr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + Chr_Revenue_Id + "'";
                    string Revenue_Nm = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                    // Revenue_Nm is included only when a name was found, so a missing FC_REVENUE
                    // row leaves that column out.
                    if (Revenue_Nm != "" && Revenue_Nm != null)
                        htInsert.Add("Revenue_Nm", Revenue_Nm);

                    htInsert.Add("Room_No", C_ROOM_NO);
                    htInsert.Add("Reg_No", C_REG_NO);

                    // Posted amount is the plan amount plus the rounding adjustment: 1000 plus
                    // 0.40 gives 1000.40.
                    htInsert.Add("Amt", Math.Round(C_PLAN_AMT + NewAdJAmt, Val_Decim_Limit)); //v2.0.24 for positve values
                    // The foreign-currency columns are written only when the stay's currency
                    // differs from the base currency. The foreign amount is the caller's own
                    // figure, not a conversion done here.
                    if (Currency_Id.Trim() != Base_Currency_Id.Trim())
                    {
                        htInsert.Add("Currency_Id", Currency_Id);
                        htInsert.Add("Conv_Rate", Currency_Conv_Rate);
                        htInsert.Add("Forn_Amt", C_PLAN_AMT_FORN);
                    }
                    htInsert.Add("Status", 1);
                    htInsert.Add("Audit_Ind", 0);
                    htInsert.Add("Update_By", userid);
                    htInsert.Add("Update_Dt", strCurrent_DTTM);

                    sqlStr = cDbUntility.wInsertQry("FC_GUEST_CHR", htInsert);

                    iReturn = objConn.InsUpdDel(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    htInsert.Clear();

                }
                #endregion

                #region ...Debit Posting in FC_ROOM_TRN_RS / ROOM_TRN / TRN For PLAN...

                // Get Current Trn_SNo for FC_ROOM_TRN_RS / FC_ROOM_TRN / FC_TRN for PLAN.
                curMaxSno = 1;
                // The SNo counter is read from the same table that the insert below targets. These
                // three branches must stay matched with the branches at the insert.
                if (bCreateForReservation == true)
                    sqlStr = "Select Max(SNo) as MaxSno from FC_ROOM_TRN_RS Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                else if (bCreateForReservation == false && bCheckin == 1)
                    sqlStr = "Select Max(SNo) as MaxSno from FC_ROOM_TRN_RS1 Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;
                else
                    sqlStr = "Select Max(SNo) as MaxSno from FC_ROOM_TRN Where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;

                DataTable dtResChgSno = objConn.GetDT(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                // MAX on an empty set returns one row with a null value, so the first line for a
                // registration gets SNo 1.
                if (dtResChgSno != null && dtResChgSno.Rows.Count > 0)
                {
                    if (dtResChgSno.Rows[0]["MaxSno"].ToString().Trim() != "")
                        curMaxSno = Convert.ToInt64(dtResChgSno.Rows[0]["MaxSno"].ToString().Trim()) + 1;
                    else
                        curMaxSno = 1;
                }

                //Get Plan Desc
                string curPlan_Desc = "";
                // The plan name is fetched only when PRINT_TARIFF_DISC is 2. It is looked up by
                // C_Plan_Id in the stay's currency.
                if (isPrintTariffDisc)
                {
                    sqlStr = "Select plan_nm from FO_PLAN Where Company_Id = '" + Company_Id.Trim() + "' And  Plan_Id = '" + C_Plan_Id + "'";
                    sqlStr = sqlStr + " And Currency_Id ='" + Currency_Id + "'";

                    curPlan_Desc = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                }


                // The debit line for the plan. DrCr_Ind 1 and Trn_Ind "C" are fixed here, and its
                // amount matches the guest charge row.
                Hashtable htInsert1 = new System.Collections.Hashtable();
                htInsert1.Add("Company_Id", Company_Id);
                htInsert1.Add("Reg_No", C_REG_NO);
                htInsert1.Add("SNo", curMaxSno);
                htInsert1.Add("Split_SNo", 0);
                htInsert1.Add("Room_No", C_ROOM_NO);
                htInsert1.Add("Trn_Dt", C_Account_Dt);
                htInsert1.Add("Trn_Ind", "C");
                htInsert1.Add("Outlet_Id", " ");

                string Trn_Revenue_Id = "";

                // The revenue fallback is the same as for the guest charge, so both rows carry the
                // same revenue id.
                if (Revenue_Id != "")
                    Trn_Revenue_Id = Revenue_Id;
                else
                    Trn_Revenue_Id = "PLN";

                htInsert1.Add("Revenue_Id", Trn_Revenue_Id);
                htInsert1.Add("Tax_Id", "AMT");


                sqlStr = "select Revenue_Nm from FC_REVENUE Where Company_Id = '" + Company_Id.Trim() + "' and Revenue_Id = '" + Trn_Revenue_Id + "'";
                string curRevenue_Nm = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                if (curRevenue_Nm != "" && curRevenue_Nm != null)
                {
                    if (curPlan_Desc != "" && curPlan_Desc != null)
                    {
                        // The combined name is cut to 30 characters. For example, a 20-character
                        // revenue name, "-" and a 15-character plan name make 36 characters, and
                        // only the first 30 are stored.
                        if ((curRevenue_Nm + "-" + curPlan_Desc).Length >= 30)
                            htInsert1.Add("Revenue_Nm", (curRevenue_Nm + "-" + curPlan_Desc).Substring(0, 30));
                        else
                            htInsert1.Add("Revenue_Nm", (curRevenue_Nm + "-" + curPlan_Desc));
                    }
                    else
                        htInsert1.Add("Revenue_Nm", curRevenue_Nm);
                }
                htInsert1.Add("DrCr_Ind", 1);
                htInsert1.Add("Amt", Math.Round(C_PLAN_AMT + NewAdJAmt, Val_Decim_Limit)); //v2.0.24 for positve values
                // This check is case-sensitive and untrimmed, unlike the one for the guest charge
                // row.
                if (Currency_Id != Base_Currency_Id)
                {
                    htInsert1.Add("Currency_ID", Currency_Id);
                    htInsert1.Add("Conv_Rate", Currency_Conv_Rate);
                    htInsert1.Add("Forn_Amt", C_PLAN_AMT_FORN);
                }
                htInsert1.Add("Ref_Trn_Ty_Id", "R");
                // Links the line to the FC_TRN_SNO serial used on FC_GUEST_CHR, or to 1 when no
                // guest charge was written.
                htInsert1.Add("Ref_Bill_No", Trn_SNo);
                htInsert1.Add("Split_Bill_SNo", lShrSplitNo);
                htInsert1.Add("Update_By", userid);
                htInsert1.Add("Update_Dt", strCurrent_DTTM);

                // The plan id is stored on the line only when the caller passed one.
                if (C_Plan_Id != "")
                    htInsert1.Add("Class_Rev_Id", C_Plan_Id);

                // The target table must be the same one whose MAX(SNo) was read above.
                if (bCreateForReservation == true)
                    sqlStr = cDbUntility.wInsertQry("FC_ROOM_TRN_RS", htInsert1);
                else if (bCreateForReservation == false && bCheckin == 1)
                    sqlStr = cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", htInsert1);
                else
                    sqlStr = cDbUntility.wInsertQry("FC_ROOM_TRN", htInsert1);

                iReturn = objConn.InsUpdDel(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                htInsert1.Clear();
                #endregion

                #region ...Tax Posting...
                // Same skip rule as the adjustment step: no tax when the guest type limits tax to
                // an empty list, or when no tax structure was found.
                if (!(tax_appl_ind == 1 && tax_appl_guest == ""))
                {
                    if (!(Tax_Struct_Id == "" || Tax_Struct_Id == null))
                    {
                        // Second tax call, in "F" mode, now with the allocated serial and
                        // bCheckin, and its return value is ignored. Org_Plan_Amt and the "PLN"
                        // tag are passed only when the caller supplied Org_Plan_Amt. Otherwise 0
                        // and an empty string are passed.
                        TaxClsnew.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "R", "F", Tax_Struct_Id,
                        C_PLAN_AMT, "AMT", C_Account_Dt, " ", Trn_SNo, C_ROOM_NO, C_REG_NO, null, 0, C_PLAN_DISC_AMT, ((H21_Ind == 1 || H21_Ind == 2) ? Tariff_Minus_Disc_Amt : 0),
                        bCreateForReservation, (Org_Plan_Amt != -1 ? Org_Plan_Amt : 0),
                        lShrSplitNo, tax_appl_ind, tax_appl_guest, 1, ((Org_Plan_Amt != -1) ? "PLN" : ""), Currency_Conv_Rate, Currency_Id, Inclusive_Rate_Cat_Appl_Ind, false,
                        ((H21_Ind == 1 || H21_Ind == 2) ? tax_calc_based_on_ind : ""),
                        0, 0, bCheckin);
                    }
                }
                #endregion

                #region ...Trf Chg Dt...

                // Charge code "H" moves the date to the day after the account date, with the time
                // set to the arrival time. For example, account date 03/14/2024 with arrival 14.30
                // gives "03/15/2024 14:30".
                if (Def_Tariff_Chrg_Id == "H")
                {
                    sqlStr = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + C_Account_Dt + "'),101) AS CURDT";
                    trf_chrg_dt = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    string tarchktm = "";
                    // Changes '.' back to ':' so the time can be joined onto the mm/dd/yyyy date.
                    if (Array.IndexOf(arv_tm.ToCharArray(), '.') > -1)
                        tarchktm = arv_tm.Replace('.', ':');
                    else
                        tarchktm = arv_tm;
                    trf_chrg_dt = trf_chrg_dt + ' ' + tarchktm;
                }
                else if (Def_Tariff_Chrg_Id == "E" || Def_Tariff_Chrg_Id == "N" || Def_Tariff_Chrg_Id == "Q" || Def_Tariff_Chrg_Id == "R" || Def_Tariff_Chrg_Id == "U")
                {
                    if (Next_Day_Chrg_Ind == 1)
                    {
                        sqlStr = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + C_Account_Dt + "'),101) AS CURDT";
                        trf_chrg_dt = objConn.GetStr(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    }
                    else
                    {
                        trf_chrg_dt = C_Account_Dt;
                    }
                    string tarchktm = "";
                    // The checkout times mix '.' and ':' forms, so both are turned into ':'. For
                    // example, "11.00" becomes "11:00".
                    if (Array.IndexOf(strCheckOutTime.ToCharArray(), '.') > -1)
                        tarchktm = strCheckOutTime.Replace('.', ':');
                    else
                        tarchktm = strCheckOutTime;
                    trf_chrg_dt = trf_chrg_dt + ' ' + tarchktm;
                }
                #endregion

                #region ...Update Trf_Chg_Dt...

                // Only non-reservation postings update FO_CHECKIN, and that includes bCheckin
                // calls. With any charge code other than those handled above, trf_chrg_dt is still
                // empty and Plan_Chr_Dt is set to ''.
                if (bCreateForReservation == false)
                {
                    sqlStr = "update FO_CHECKIN set Plan_Chr_Dt = '" + trf_chrg_dt + "' where Company_Id = '" + Company_Id.Trim() + "' And Reg_No = " + C_REG_NO;

                    iReturn = objConn.InsUpdDel(Db_Type, sqlStr, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                }
                #endregion

                a = true;
            }
            catch (Exception)
            {
                // Any exception ends the call with false, after whatever writes had already run.
                return false;
            }
            return a;
        }
    }
}
